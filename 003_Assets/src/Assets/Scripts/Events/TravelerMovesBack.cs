/// <summary>
/// Event carrying a distance, dispatched as TravelerMovesBack.
/// </summary>
public class TravelerMovesBack : CustomEvent
{
	public float distance;

	public TravelerMovesBack()
	{
		type = EventManager.EventName.TravelerMovesBack;
	}
}
