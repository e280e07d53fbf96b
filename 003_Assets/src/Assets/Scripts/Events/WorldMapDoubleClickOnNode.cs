/// <summary>
/// Event carrying the sku of a double-clicked world map node.
/// </summary>
public class WorldMapDoubleClickOnNode : CustomEvent
{
	public string nodeSku;

	public WorldMapDoubleClickOnNode()
	{
		type = EventManager.EventName.WorldMapDoubleClickOnNode;
	}
}
