/*
 * Test helper: when playTest is ticked, fills the linked PopupMessage with placeholder title and
 * body, queues it with the popup manager and logs when it closes.
 */
using UnityEngine;

public class PopupSceneTest : MonoBehaviour
{
	public bool playTest = false;
	public PopupMessage popup;

	// Use this for initialization
	void Awake ()
	{		
	}

	// Update is called once per frame
	void Update ()
	{
		if (playTest)
		{
			PopupMessage messagePopup = popup;
			SSString title = SSString.GetSSStringTemp(0);
			title.Text = "TITLE";
			SSString body = SSString.GetSSStringTemp(1);
			body.Text = "Body";
			messagePopup.SetupMessage(title, body);
			messagePopup.onClosed += OnClosed;
			InstanceManager.PopupManager.EnqueuePopup(messagePopup);
			// Reset so each tick queues exactly one popup.
			playTest = false;
		}
	}

	private void OnClosed(Popup _popup)
	{
		// Unsubscribes so later test runs do not stack extra log handlers.
		_popup.onClosed -= OnClosed;
		Debug.Log("OnClosed");
	}
}
