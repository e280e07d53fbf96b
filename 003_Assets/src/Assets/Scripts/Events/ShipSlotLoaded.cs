/// <summary>
/// Event carrying a ship view, dispatched as ShipSlotLoaded.
/// </summary>
public class ShipSlotLoaded : CustomEvent
{
	public ShipView sv;

	public ShipSlotLoaded()
	{
		type = EventManager.EventName.ShipSlotLoaded;
	}
}
