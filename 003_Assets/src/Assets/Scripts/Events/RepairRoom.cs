/// <summary>
/// Event pairing a room view with a repair value, dispatched as RepairRoom.
/// </summary>
public class RepairRoom : CustomEvent
{
	public RoomView rv;
	public int repairValue;

	public RepairRoom()
	{
		type = EventManager.EventName.RepairRoom;
	}
}
