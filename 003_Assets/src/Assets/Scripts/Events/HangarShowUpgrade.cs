/// <summary>
/// Event carrying an upgrade's ShipData for the hangar to show.
/// </summary>
public class HangarShowUpgrade : CustomEvent
{
	public ShipData shipUpgrade;

	public HangarShowUpgrade()
	{
		type = EventManager.EventName.HangarShowUpgrade;
	}
}
