/// <summary>
/// Event carrying the sku of the world map node to go to.
/// </summary>
public class WorldMapGoToNode : CustomEvent
{
	public string nodeSku;

	public WorldMapGoToNode()
	{
		type = EventManager.EventName.WorldMapGoToNode;
	}
}
