/*
 * Shows a cross-promotion interstitial after the open animation and locks the UI behind it until
 * the popup is destroyed.
 */
using UnityEngine;

public class PopupCrossPromo : Popup
{
	protected override void Awake()
	{
		// Set before base.Awake runs.
		this.SetUsesBackCurtain(false);
		
		base.Awake();
	}
	
	protected override void OnOpenAnimationDone ()
	{
		base.OnOpenAnimationDone();
		CrosspromotionManager.ShowInterstitial(this);
		
		// Lock all buttons behind
		UISceneController.Instance.LockUI();
	}
	
	public override void OnBackPressed ()
	{
		// Close!
		CrosspromotionManager.CloseInsterstitial();
		base.OnBackPressed();
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		if(UISceneController.Instance != null)
		{
			UISceneController.Instance.UnlockUI();
		}
	}
}
