/*
 * Invite-friends popup: Start fills the localized texts and subscribes to the login success and
 * error events of either the Facebook or the Weibo manager, whichever isUsingFacebook selects.
 * Pressing OK closes the popup and sends the invite at once when already logged in; otherwise it
 * starts a login whose success callback sends it. Every exit path (close, success, error) runs
 * unregisterDelegates, which must pick the same manager as Start so that the handlers it removes
 * are the ones that were added.
 */
using UnityEngine;

public class PopupFriends : Popup 
{
	public UILabel 	popupTitle;
	public UILabel	popupText;
	public UILabel	buttonLabel;
	
	protected override void Start()
    {
		base.Start();
		
		popupTitle.text = Localization.Get("TID_FB_INVITE");
		popupText.text = Localization.Get("TID_FB_INVITE_DESC_POPUP");
		
		buttonLabel.text = Localization.Get("TID_FB_INVITE");
		if(InstanceManager.SocialPlatfomsManager != null)
		{
			if(InstanceManager.SocialPlatfomsManager.isUsingFacebook())
			{
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin += OnFacebookLogin;
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLoginError += OnFacebookLoginError;
			}
			else{
				// The Weibo success event is wired to the same OnFacebookLogin handler, so invites
				// go through SocialPlatfomsManager on either platform.
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed += OnFacebookLogin;
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginErrorCallBack += OnFacebookLoginError;
			}
		}
	}
	
	public void OnButtonOkClick()
	{	
		Close(false);
		
		if (InstanceManager.SocialPlatfomsManager.IsLoggedIn())
		{
			OnFacebookLogin();
		}
		else
		{
			InstanceManager.SocialPlatfomsManager.Login();
		}
	}
	
	public void OnCloseClicked()
	{
		Close(false);
		unregisterDelegates();
	}
	
	public void OnFacebookLogin()
	{
		unregisterDelegates();
		InstanceManager.SocialPlatfomsManager.InviteFriends(Localization.Get("TID_FB_INVITE_REQUEST_SEND_DESC"), 
			Localization.Get("TID_FB_INVITE_REQUEST_RECEIVED_DESC"));
	}
	
	public void OnFacebookLoginError()
	{
		unregisterDelegates();
	}
	
	private void unregisterDelegates()
	{
		if(InstanceManager.SocialPlatfomsManager != null)
		{
			if(InstanceManager.SocialPlatfomsManager.isUsingFacebook())
			{
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin -= OnFacebookLogin;
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLoginError -= OnFacebookLoginError;
			}
			else{
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed -= OnFacebookLogin;
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginErrorCallBack -= OnFacebookLoginError;
			}
		}
	}
}
