/// <summary>
/// Event pairing an owner id with a repair value, dispatched as RepairSpecial.
/// </summary>
public class RepairSpecial : CustomEvent
{
	public long owner;
	public int repairValue;

	public RepairSpecial()
	{
		type = EventManager.EventName.RepairSpecial;
	}
}
