/// <summary>
/// Ship selection event; setShipToUserData defaults to true and forceReload to false.
/// </summary>
public class ShipSlotSelected : CustomEvent
{
	public ShipData ship;
	public bool setShipToUserData = true;
	public bool forceReload;

	public ShipSlotSelected()
	{
		type = EventManager.EventName.ShipSlotSelected;
	}
}
