/// <summary>
/// Event carrying the ship sku and AI sku for a world map battle.
/// </summary>
public class WorldMapGoToBattle : CustomEvent
{
	public string shipSku;
	public string aiSku;

	public WorldMapGoToBattle()
	{
		type = EventManager.EventName.WorldMapGoToBattle;
	}
}
