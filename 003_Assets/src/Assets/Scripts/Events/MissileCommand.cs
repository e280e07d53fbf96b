/// <summary>
/// Event reporting a missile's command, from START to MISSED, via ECommand.
/// </summary>
public class MissileCommand : CustomEvent
{
	public Missile missile;
	public ECommand command;

	public MissileCommand()
	{
		type = EventManager.EventName.MissileCommand;
	}

	public enum ECommand { START, DESTROY, INTERCEPTED, BLOCKED, MISSED }
}
