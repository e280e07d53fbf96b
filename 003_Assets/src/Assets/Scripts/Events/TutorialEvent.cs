/// <summary>
/// Announces that a tutorial has started or finished; FlowManager both dispatches it and listens to
/// it, which keeps its current tutorial in sync.
/// </summary>
public class TutorialEvent : CustomEvent
{
	public EAction action;
	public FlowManager.ETutorialType tutorialType;

	public TutorialEvent()
	{
		type = EventManager.EventName.TutorialEvent;
	}

	public enum EAction { Start, Finish }

	public void Setup(EAction _action, FlowManager.ETutorialType _tutorialType)
	{
		action = _action;
		tutorialType = _tutorialType;
	}
}
