/// <summary>
/// Event pairing a hazard command with the hazard's definition node.
/// </summary>
public class HazardEvent : CustomEvent
{
	public SceneManager.HazardCommand command;
	public DefinitionNode hazard;

	public HazardEvent()
	{
		type = EventManager.EventName.HazardEvent;
	}
}
