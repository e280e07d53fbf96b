/*
 * Event carrying a screen position, dispatched as UINoButton.
 */
using UnityEngine;

public class UINoButton : CustomEvent
{
	public Vector3 screenPosition;

	public UINoButton()
	{
		type = EventManager.EventName.UINoButton;
	}
}
