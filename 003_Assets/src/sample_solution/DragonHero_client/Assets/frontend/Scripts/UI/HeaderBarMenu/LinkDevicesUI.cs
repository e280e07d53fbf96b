/*
 * A popup that shows its root together with an input-blocking collider when it opens, and hides
 * both once the close animation ends.
 */
using UnityEngine;

public class LinkDevicesUI : Popup
{
	public Collider inputBloquer;
	
	protected override void ExtendedOpen()
	{
		root.SetActive(true);
		
		inputBloquer.gameObject.SetActive(true);
	}
	
	protected override void OnCloseAnimationDone()
	{
		root.SetActive(false);
		
		inputBloquer.gameObject.SetActive(false);
		
		base.OnCloseAnimationDone();
	}

	public void OnClosePopup()
	{
		Close(false);
	}
}
