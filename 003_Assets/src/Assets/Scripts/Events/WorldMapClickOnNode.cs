/// <summary>
/// Event carrying the sku of a clicked world map node.
/// </summary>
public class WorldMapClickOnNode : CustomEvent
{
	public string nodeSku;

	public WorldMapClickOnNode()
	{
		type = EventManager.EventName.WorldMapClickOnNode;
	}
}
