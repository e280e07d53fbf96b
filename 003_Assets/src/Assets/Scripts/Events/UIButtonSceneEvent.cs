/// <summary>
/// Event asking scene buttons to be taught, unlocked, activated, shown or hidden, with an optional
/// completion callback.
/// </summary>
public class UIButtonSceneEvent : CustomEvent
{
	public EAction action;
	public UIMonoBehaviour.EButtonSceneId buttonId;
	public EventDelegate.Callback onDone;
	public bool disableOtherButtons;

	public UIButtonSceneEvent()
	{
		type = EventManager.EventName.UIButtonSceneEvent;
	}

	public enum EAction { Teach, Unlock, SetActive, SetInactive, SetVisible, SetInvisible, SetVisibleAll, SetInvisibleAll }

	/// <summary>
	/// onDone defaults to null and disableOtherButtons to true; ButtonTask passes its completion
	/// callback here.
	/// </summary>
	public void Setup(EAction _action, UIMonoBehaviour.EButtonSceneId _buttonId, EventDelegate.Callback _onDone = null, bool _disableOtherButtons = true)
	{
		action = _action;
		buttonId = _buttonId;
		onDone = _onDone;
		disableOtherButtons = _disableOtherButtons;
	}
}
