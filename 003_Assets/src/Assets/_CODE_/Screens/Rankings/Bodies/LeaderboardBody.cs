/*
 * Runs the leaderboard tab of the rankings popup with global and region sub-tabs. A toggle handler
 * records the chosen sub-tab, then its Set method clears the ranking lines, shows "--" for rank
 * next to the player's elo, and requests that leaderboard. A request goes out only while the tab
 * is shown and the recorded sub-tab matches. Start sets up the region flag and the fight button.
 */
using UnityEngine;

public class LeaderboardBody : RankingsPopupTabBody, EventListener {

    public enum ESubTab {
        NONE = 0,
        GLOBAL,
        REGION
    }

    public GameObject topPlayerOptions;
    public GameObject yourPositionPanel;
    public UILabel rankValue;
    public UILabel eloValue;

    /// <summary>
    /// Starts as NONE, so Show requests nothing until a toggle picks a sub-tab.
    /// </summary>
    ESubTab subTab;
    bool beingShown;
    RankingsPopup rankingsPopup { get { return popupTabsContainer as RankingsPopup; } } // the popup that set the body up

    public UITexture regionFlag;
    public VALLARAButton goToHangarBtn;
    public VALLARAButton fightBtn;

    #region MONOBEHAVIOUR_METHODS

    public void Start(){
		Texture2D regionTex = MyUtils.GetFlagTexture( InstanceManager.MyUserData.country );
		if(regionTex != null){
			regionFlag.enabled = true;
			regionFlag.mainTexture = regionTex;
			regionFlag.MakePixelPerfect();
			// Applied after MakePixelPerfect, so the flag shows at 60% of its native size.
			regionFlag.transform.localScale = Vector3.one*0.6f;
		}else{
			regionFlag.enabled = false;
		}

		SetFightButton(fightBtn);
	}

    public override void OnDestroy() {
        base.OnDestroy();

        topPlayerOptions = null;
        yourPositionPanel = null;
        rankValue = null;
        eloValue = null;
        regionFlag = null;
        goToHangarBtn = null;
        fightBtn = null;
    }

    private void Update() {
        if(rankingsPopup.roomsScrollPanelBack.activeSelf) {
            rankingsPopup.UpdateRankingLinesVisibility();
        }
    }

    #endregion

    #region EVENTS

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
    }

    #endregion

    public ESubTab GetSubTab() {
        return subTab;
    }

    #region VISIBLE_METHODS

    public override void Show(UIPanel _panelParent) {
        beingShown = true;
        base.Show(_panelParent);
        topPlayerOptions.SetActive(true);
        switch(subTab) {
            case ESubTab.GLOBAL: {
                    SetGlobalTap();
                    break;
                }
            case ESubTab.REGION: {
                    SetRegionTab();
                    break;
                }
        }
        rankingsPopup.roomsScrollPanelBack.SetActive(true);
        yourPositionPanel.SetActive(true);
    }


    public void OnGlobalTab() {
        // UIToggle fires on both check and uncheck; only the newly checked toggle goes on.
        if(!UIToggle.current.value)
            return;
        subTab = ESubTab.GLOBAL;
        SetGlobalTap();
    }

    public void SetGlobalTap(){
        Debug.Log("OnGlobalTab");
		// Skips the request while hidden or when another sub-tab is selected.
		if(beingShown && subTab == ESubTab.GLOBAL) {
			rankingsPopup.HideAllRankingLines();
			// Rank shows "--" until the leaderboard response fills it.
			SetRank("--");
			SetElo(InstanceManager.MyUserData.elo.ToString());
			RequestNetwork rn = InstanceManager.RequestNetwork;
			if(rn != null) {
				ShowLoading();
				rn.RequestGlobalLeaderboard();
			} else {
        		HideLoading();
			}
		}
    }

    public void SetRegionTab(){
		// Uses the same guard as the global tab, but when the network is missing it leaves the
		// loading state unchanged.
		if(beingShown && subTab == ESubTab.REGION) {
			rankingsPopup.HideAllRankingLines();
			SetRank("--");
			SetElo(InstanceManager.MyUserData.elo.ToString());
			RequestNetwork rn = InstanceManager.RequestNetwork;
			if(rn != null) {
				ShowLoading();
				rn.RequestRegionLeaderboard(string.Empty);
			}
		}
    }

    public void SetSubTab()
    {
    }

    public void OnRegionTab() {
        if(!UIToggle.current.value)
            return;
        subTab = ESubTab.REGION;
        SetRegionTab();
    }

    public void SetRank(string rank)
    {
        rankValue.text = rank;
    }

    public void SetElo(string elo)
    {
        eloValue.text = elo;
    }

	public override void Hide() {
        beingShown = false;
        base.Hide();
        topPlayerOptions.SetActive(false);

        rankingsPopup.HideAllRankingLines();

        rankingsPopup.roomsScrollPanelBack.SetActive(false);
        yourPositionPanel.SetActive(false);
    }

    /// <summary>
    /// Locking the tab also disables the hangar button, and unlocking re-enables it.
    /// </summary>
    public override void SetIsLocked(bool _value) {
        base.SetIsLocked(_value);

        if(goToHangarBtn != null) {
            goToHangarBtn.isEnabled = !_value;
        }
    }

    #endregion
}
