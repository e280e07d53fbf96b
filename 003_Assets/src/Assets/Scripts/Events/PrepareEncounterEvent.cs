/// <summary>
/// Event dispatched as PrepareEncounter, carrying a single front flag.
/// </summary>
public class PrepareEncounterEvent : CustomEvent
{
	public bool front;

	public PrepareEncounterEvent()
	{
		type = EventManager.EventName.PrepareEncounter;
	}
}
