/// <summary>
/// Event carrying a room view, dispatched as RoomDestroyed.
/// </summary>
public class RoomDestroyed : CustomEvent
{
	public RoomView room;

	public RoomDestroyed()
	{
		type = EventManager.EventName.RoomDestroyed;
	}
}
