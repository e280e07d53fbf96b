/*
 * Card for one fleet exploration slot, with three mutually exclusive roots: ready to launch,
 * running, and completed with rewards. Each Populate_ method hides all roots, fills one root's
 * labels and then shows it. Update_Running refreshes only the countdown. Button handlers pass
 * explorationIndex to fleetUI, so both must be set before the buttons are used.
 */
using UnityEngine;

public class FleetExploreWidget : MonoBehaviour {
	public GameObject RootReadyGO;
	public GameObject RootRunningGO;
	public GameObject RootCompletedGO;
	
	public UITexture Ready_ImageTexture;
	public UILabel Ready_LootRewardSCLabel;
	public UILabel Ready_LootRewardRxLabel;
	public UILabel Ready_MinutesLabel;
	
	public UITexture Running_ShipTexture;
	public UILabel Running_TimeLeftLabel;

	public UILabel Completed_RewardSCLabel;
	public UILabel Completed_RewardR1Label;
	public UILabel Completed_RewardR2Label;
	public UILabel Completed_RewardR3Label;

	public VALLARAButton buttonAccept;
	public VALLARAButton buttonCollect;

	[HideInInspector]
	public FleetUI fleetUI;
	[HideInInspector]
	public int explorationIndex = -1;
		
	// Use this for initialization
	void Awake () {
		DisableAllRoots();
	}
		
	public void Populate_Ready(FleetRewardsDef fleetRewardsDef, bool available)
	{
		DisableAllRoots();
		
		string[] assetPaths = new string[]{"Textures/UI/Fleet/explore_1", "Textures/UI/Fleet/explore_2","Textures/UI/Fleet/explore_3"};								   
		// The index is clamped only from above. explorationIndex 7 uses explore_3, but the index
		// must not be negative.
		MyUtils.LoadTexture(assetPaths[Mathf.Min(explorationIndex, assetPaths.Length-1)], Ready_ImageTexture);
		
		Ready_LootRewardSCLabel.text = string.Empty + fleetRewardsDef.lootSC[explorationIndex];
		string[] tids = new string[]{"TID_FLEET_POPUP_LOW", "TID_FLEET_POPUP_MEDIUM", "TID_FLEET_POPUP_HIGH"};
		int tidIndex = Mathf.Min(explorationIndex, tids.Length-1);
		Ready_LootRewardRxLabel.Tid = tids[Mathf.Max(0, tidIndex)];
		
		float time = fleetRewardsDef.timer[explorationIndex];
		string timeStr = string.Empty;
		
		// Picks the unit from the duration in seconds: 1800 shows in minutes, 5400 in hours, and
		// 90000 (over 86400) in days.
		if (time < 3600f)
		{
			timeStr = Localization.Get("TID_FLEET_TIME_MINUTES", MyUtils.FormatMinutesLeft(time, false));
		}
		else if (time < 24 * 3600f)
		{
			timeStr = Localization.Get("TID_FLEET_TIME_HOURS", MyUtils.FormatHoursLeft(time, false));
		}
		else
		{
			timeStr = Localization.Get("TID_FLEET_TIME_DAYS", MyUtils.FormatDaysLeft(time, false));
		}
		
		Ready_MinutesLabel.text = timeStr;
		
		RootReadyGO.SetActive(true);	
			
		// The duration label sits on the accept button, so its parent's VALLARAButton is enabled
		// only when the exploration is available.
		Ready_MinutesLabel.transform.parent.GetComponent<VALLARAButton>().isEnabled = available;
	}
	
	/// <summary>
	/// Looks up the ship definition by sku to load its icon, then shows the running root with the
	/// countdown filled.
	/// </summary>
	public void Populate_Running (float timeLeft, string shipSku)
	{
		DisableAllRoots();
		
		DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", shipSku);
		
		MyUtils.LoadTexture(RulesManager.Instance.GetShipIconTexturePath(shipDef), Running_ShipTexture);
		Running_ShipTexture.MakePixelPerfect();
		
		Update_Running(timeLeft);
		
		RootRunningGO.SetActive(true);	
	}
	
	public void Update_Running (float timeLeft)
	{		
		// Negative remaining time shows as zero.
		Running_TimeLeftLabel.text = MyUtils.formatTime(Mathf.Max (0, timeLeft), 3, false);
	}
		
	public void Populate_CollectReward(int lootSC, int lootR1, int lootR2, int lootR3)
	{
		DisableAllRoots();
		
		Completed_RewardSCLabel.text = string.Empty + lootSC;
		Completed_RewardR1Label.text = string.Empty + lootR1;
		Completed_RewardR2Label.text = string.Empty + lootR2;
		Completed_RewardR3Label.text = string.Empty + lootR3;
		
		RootCompletedGO.SetActive(true);			
		
		// The collect button is re-enabled every time rewards are shown.
		buttonCollect.isEnabled = true;
	}	
	
	private void DisableAllRoots()
	{
		RootReadyGO.SetActive(false);	
		RootRunningGO.SetActive(false);	
		RootCompletedGO.SetActive(false);	
	}
	
	public void OnButtonAccept()
    {
		fleetUI.OnAcceptExploration(explorationIndex);
    }
	
	public void OnButtonCancel()
    {
		fleetUI.OnAskForCancelExploration(explorationIndex);
    }
	
	public void OnButtonCollectReward()
    {                
		fleetUI.OnCollectExplorationReward(explorationIndex);		
    }
    
    public void SetButtonAcceptIsEnabled(bool value)
    {
    	// buttonAccept may be left unassigned, in which case the call does nothing.
    	if (buttonAccept != null)
    	{
    		buttonAccept.isEnabled = value;
		}
    }
}
