/// <summary>
/// Event carrying a ship view and a flare amount, dispatched as FlaresEvent.
/// </summary>
public class FlaresEvent : CustomEvent
{
	public ShipView ship;
	public int ammount;

	public FlaresEvent()
	{
		type = EventManager.EventName.FlaresEvent;
	}
}
