/// <summary>
/// Popup subclass that declares no members of its own, so everything it does comes from Popup.
/// </summary>
public class PopupCommunity : Popup
{
}
