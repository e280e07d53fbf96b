/// <summary>
/// Task that dispatches a UIButtonSceneEvent with its stored action and button, passing
/// NotifyTaskIsDone as the event's completion callback.
/// </summary>
public class ButtonTask : Task
{
	private UIButtonSceneEvent.EAction action;
	private UIMonoBehaviour.EButtonSceneId buttonId;

	public void Setup(UIButtonSceneEvent.EAction _action, UIMonoBehaviour.EButtonSceneId _buttonId)
	{
		action = _action;
		buttonId = _buttonId;
	}

	protected override void ExtendedPerform()
	{
		UIButtonSceneEvent evt = UISceneController.GetUIButtonSceneEvent();
		evt.Setup(action, buttonId, NotifyTaskIsDone);
		EventManager.Instance.DispatchEvent(evt);
	}
}
