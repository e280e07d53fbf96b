/*
 * Fade request event: SetupStartOut fills StartOut with a dispatcher and a loading flag, while
 * FinishOut has no setup helper.
 */
using UnityEngine;

public class UIFadeEvent : CustomEvent
{
	public EAction action;
	public MonoBehaviour dispatcher;
	public bool showLoading;

	public UIFadeEvent()
	{
		type = EventManager.EventName.UIFadeEvent;
	}

	public enum EAction { StartOut, FinishOut }

	public void SetupStartOut(MonoBehaviour _dispatcher, bool _showLoading)
	{
		action = EAction.StartOut;
		dispatcher = _dispatcher;
		showLoading = _showLoading;
	}
}
