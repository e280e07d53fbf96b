/// <summary>
/// Event naming a cancelled mission by id and whether the user cancelled it.
/// </summary>
public class MissionCancel : CustomEvent
{
	public long id;
	public bool byUser;

	public MissionCancel()
	{
		type = EventManager.EventName.MissionCancel;
	}

	public void Setup(long _id, bool _byUser)
	{
		id = _id;
		byUser = _byUser;
	}
}
