/// <summary>
/// Event carrying an upgrade ShipData, dispatched as HangarUpgradeShip.
/// </summary>
public class HangarUpgradeShip : CustomEvent
{
	public ShipData upgrade;

	public HangarUpgradeShip()
	{
		type = EventManager.EventName.HangarUpgradeShip;
	}
}
