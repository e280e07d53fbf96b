/// <summary>
/// Event naming the two ship views involved in a collision.
/// </summary>
public class ShipsCollision : CustomEvent
{
	public ShipView ship1;
	public ShipView ship2;

	public ShipsCollision()
	{
		type = EventManager.EventName.ShipsCollision;
	}
}
