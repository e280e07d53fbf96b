/*
 * Confirmation popup for cancelling a fleet exploration. Populate fills the reward labels for
 * explorationIndex. Accept closes the popup, then forwards the index to whichever of fleetUI and
 * hangarUI is set.
 */
using UnityEngine;

public class FleetCancelConfirmationPopup : Popup {
	public UITexture shipGraphicTexture;
	public UILabel messageLabel;
	public UILabel messageAlertLabel;
	public UILabel rewardSCLabel;
	public UILabel rewardRxLabel;

	[HideInInspector]
	public FleetUI fleetUI;
	[HideInInspector]
	public NewHangarUI hangarUI;
	[HideInInspector]
	public int explorationIndex = -1;
	
	public void Populate(ShipData shipData, int shipPower, FleetRewardsDef fleetRewardsDef)
	{		
		rewardSCLabel.text = string.Empty + fleetRewardsDef.lootSC[explorationIndex];
		string[] tids = new string[]{"TID_FLEET_POPUP_LOW", "TID_FLEET_POPUP_MEDIUM", "TID_FLEET_POPUP_HIGH"};
		// Clamped into 0..2, so index 4 shows the HIGH text and -1 the LOW one. The lootSC lookup
		// above still needs a valid index.
		int tidIndex = Mathf.Min(explorationIndex, tids.Length-1);
		rewardRxLabel.Tid = tids[Mathf.Max(0, tidIndex)];
	}
		
	public void OnCloseButton()
	{
		Close(false);
	}
	
	public void OnCancelButton()
	{
		Close(false);
	}
	
	public void OnAcceptButton()
	{		
		Close(false);
		
		if (fleetUI != null)
		{
			fleetUI.OnCancelExploration(explorationIndex);
		}
		if (hangarUI != null)
		{
			hangarUI.FleetManager_OnCancelExploration(explorationIndex);
		}
	}	
}
