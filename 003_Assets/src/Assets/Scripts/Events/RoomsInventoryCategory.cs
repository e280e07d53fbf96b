/// <summary>
/// Event carrying a selected room category and a flipped flag.
/// </summary>
public class RoomsInventoryCategory : CustomEvent
{
	public RoomData.ERoomCategory selectedCategory;
	public bool flipped;

	public RoomsInventoryCategory()
	{
		type = EventManager.EventName.RoomsInventoryCategory;
	}
}
