/// <summary>
/// Event carrying a room view, dispatched as RoomPreActivated.
/// </summary>
public class RoomPreActivated : CustomEvent
{
	public RoomView room;

	public RoomPreActivated()
	{
		type = EventManager.EventName.RoomPreActivated;
	}
}
