/*
 * Policy prompt: the link opens the policy, and accepting runs the optional callback, then closes.
 */
using UnityEngine;

public class PopupPolicy : Popup
{
	private EventDelegate.Callback onAccept;
	
	public void OnPolicyLink()
	{
		MyUtils.OpenPolicy();
	}
	
	public void Setup(EventDelegate.Callback _onAccept)
	{
		onAccept = _onAccept;
	}
	
	public void OnAccept()
	{
		if(onAccept != null)
		{
			onAccept();
		}
		
		Close();
	}
}
