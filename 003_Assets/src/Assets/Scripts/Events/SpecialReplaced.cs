/// <summary>
/// Event pairing a ship view with a room model, dispatched as SpecialReplaced.
/// </summary>
public class SpecialReplaced : CustomEvent
{
	public ShipView ship;
	public RoomModel room;

	public SpecialReplaced()
	{
		type = EventManager.EventName.SpecialReplaced;
	}
}
