/// <summary>
/// Event carrying a ship view and a shield amount, dispatched as ShieldEvent.
/// </summary>
public class ShieldEvent : CustomEvent
{
	public ShipView ship;
	public int ammount;

	public ShieldEvent()
	{
		type = EventManager.EventName.ShieldEvent;
	}
}
