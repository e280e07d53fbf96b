/// <summary>
/// Event carrying a drone view and a command string, dispatched as DroneCommand.
/// </summary>
public class DroneCommand : CustomEvent
{
	public DroneView drone;
	public string command;

	public DroneCommand()
	{
		type = EventManager.EventName.DroneCommand;
	}
}
