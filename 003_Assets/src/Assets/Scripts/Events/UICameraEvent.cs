/// <summary>
/// Event carrying a UICamera; it is constructed with type UIRegisterCamera.
/// </summary>
public class UICameraEvent : CustomEvent
{
	public UICamera UICamera;

	public UICameraEvent()
	{
		type = EventManager.EventName.UIRegisterCamera;
	}
}
