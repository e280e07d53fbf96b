/// <summary>
/// Event carrying a popup; it is constructed with type PopupOpen.
/// </summary>
public class PopupEvent : CustomEvent
{
	public Popup popup;

	public PopupEvent()
	{
		type = EventManager.EventName.PopupOpen;
	}
}
