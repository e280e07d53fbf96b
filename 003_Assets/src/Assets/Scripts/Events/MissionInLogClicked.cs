/// <summary>
/// Event naming a mission clicked in the log by id, plus a byUser flag.
/// </summary>
public class MissionInLogClicked : CustomEvent
{
	public long id;
	public bool byUser;

	public MissionInLogClicked()
	{
		type = EventManager.EventName.MissionInLogClicked;
	}

	public void Setup(long _id, bool _byUser)
	{
		id = _id;
		byUser = _byUser;
	}
}
