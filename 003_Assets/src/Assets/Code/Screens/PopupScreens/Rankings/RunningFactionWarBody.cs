/*
 * Page for the user's own war in its running, over and confirmed stages. SwitchBody reads the user
 * war, creates the user frame once and rebuilds the ranked faction grid, except on confirmation.
 * It also sets buttons, labels, grid position and timer for each stage. Claiming the reward locks
 * the popup tabs and the UI and plays the frame's reward animation. When that ends, the tabs
 * unlock and the container is told the rewards are collected, so its next evaluation yields
 * WAR_OVER_CONFIRMED, where Continue finishes the war-over flow.
 */
using UnityEngine;

public class RunningFactionWarBody : FactionsWarBody
{
    public UILabel  warIsOverLabel; 
    public UILabel  victoryLabel;
    public UILabel  winnerLabel;
    public UILabel  rewardDescLabel;
    public UILabel  rewardEndLabel;

    public Transform        runningWarGridAnchor;
    public Transform        victoryGridAnchor;

    public VALLARAButton        fightBtn;
    public VALLARAButton        claimRewardBtn;
    public VALLARAButton        continueBtn;

    public GameObject       userFramePrefab;
    public UserFrame        userFrame;
    public GameObject       userFrameAnchor;

    /// <summary>
    /// Guards OnClaimReward against starting a second animation; reset on each SwitchBody.
    /// </summary>
    public bool IsRewardAnimationPlaying { get; set; }

    public override void Hide()
    {
        base.Hide();

        // The frame is destroyed on hide, and SwitchBody creates a new one on the next show.
        if (userFrame != null)
        {
            GameObject.Destroy(userFrame.gameObject);
        }
        userFrame = null;
    }

    public override bool OnBackPressed()
    {
        // The back press is consumed only while the frame animation runs: the animation is skipped
        // and true tells the caller it was handled.
        bool result = userFrame != null && userFrame.IsAnimationRunning();
        if (result)
        {
            userFrame.SkipAnimation();
        }

        return result;
    }

    protected override void ExtendedOnDestroy()
    {
        fightBtn = null;
        claimRewardBtn = null;
        continueBtn = null;
    }

    FactionsManager.War War
    {
        get 
        {
            return InstanceManager.FactionsManager.UserWar_GetWar();
        }
    }

    protected override void SwitchBody(FactionsWarBodyContainer.EBody _oldBody, FactionsWarBodyContainer.EBody _newBody)
    { 
        FactionsManager.War war = InstanceManager.FactionsManager.UserWar_GetWar();
        if (war == null)
        {
            FactionsManager.LogError("No war found");
        }
        else
        {
            IsRewardAnimationPlaying = false;

            TimeOverAt = war.TimeOverAt;

            // Created once and kept across state switches until Hide destroys it.
            if (userFrame == null)
            {
                GameObject go = NGUITools.AddChild(userFrameAnchor, userFramePrefab);
                if (go != null)
                {
                    userFrame = go.GetComponent<UserFrame>();
                }
            }

            // WAR_OVER_CONFIRMED keeps the grid built for WAR_OVER instead of rebuilding it.
            if (_newBody != FactionsWarBodyContainer.EBody.WAR_OVER_CONFIRMED)
            {
                FactionOptions_SetParticipants(war.GetParticipantsSortedByAscendentScore(), war.GetAllFactionsScore());
            }

            switch (_newBody)
            {
                case FactionsWarBodyContainer.EBody.RUNNING_WAR:
                {
                    // RUNNING_WAR shows the fight button and hides the claim and continue buttons.
                    if (fightBtn != null) NGUITools.SetActive(fightBtn.gameObject, true);
                    if (claimRewardBtn != null) NGUITools.SetActive(claimRewardBtn.gameObject, false);
                    if (continueBtn != null) NGUITools.SetActive(continueBtn.gameObject, false);

                    // The fight button is handed to the container here; WAR_OVER passes null
                    // instead.
                    if (FactionsWarBody.Container != null)
                    {
                        FactionsWarBody.Container.SetFightButton(fightBtn);
                    }

                    if (warIsOverLabel != null) NGUITools.SetActive(warIsOverLabel.gameObject, true);
                    if (winnerLabel != null) NGUITools.SetActive(winnerLabel.gameObject, false);
                    if (victoryLabel != null) NGUITools.SetActive(victoryLabel.gameObject, false);
                    if (rewardDescLabel != null)
                    {
                        NGUITools.SetActive(rewardDescLabel.gameObject, true);
                        rewardDescLabel.Tid = "TID_FACTION_WAR_REWARD_DESC";
                        // The rules' win factor fills parameter 0 of the reward description.
                        rewardDescLabel.SetUParamTid(0, RulesManager.Instance.FactionSettings_GetWinFactor().ToString(), true);
                    }
                    if (rewardEndLabel != null) NGUITools.SetActive(rewardEndLabel.gameObject, true);

                    if (runningWarGridAnchor != null)
                    {
                        // The same grid is moved to a different anchor for each stage.
                        FactionOptionsGridParent.transform.localPosition = runningWarGridAnchor.localPosition;
                    }

                    SetTimeLeftVisible(true);
                } break;

                case FactionsWarBodyContainer.EBody.WAR_OVER:
                {
                    // WAR_OVER shows only the claim button; continue appears after claiming.
                    if (fightBtn != null) NGUITools.SetActive(fightBtn.gameObject, false);
                    if (claimRewardBtn != null) NGUITools.SetActive(claimRewardBtn.gameObject, true);
                    if (continueBtn != null) NGUITools.SetActive(continueBtn.gameObject, false);

                    if (FactionsWarBody.Container != null)
                    {
                        FactionsWarBody.Container.SetFightButton(null);
                    }

                    if (warIsOverLabel != null) NGUITools.SetActive(warIsOverLabel.gameObject, false);
                    if (victoryLabel != null)
                    {
                        NGUITools.SetActive(victoryLabel.gameObject, true);
                        // The victory title is shown only when the current winner's sku equals the
                        // user's faction sku; otherwise the loser text is used.
                        victoryLabel.Tid = (war != null && war.GetCurrentWinnerFactionSku() == war.UserFactionSku) ? "TID_BATTLE_SUMMARY_VICTORY_TITLE" : "TID_FACTION_WAR_END_LOSER";
                    }

                    if (winnerLabel != null)
                    {
                        NGUITools.SetActive(winnerLabel.gameObject, true);

                        // The winner's faction definition gives the localized name placed in
                        // parameter 0 of the winner label.
                        DefinitionNode currentFaction = DefinitionsManager.Instance.GetDefinitionFromCategory("factions", war.GetCurrentWinnerFactionSku());

                        winnerLabel.Tid = "TID_FACTION_WAR_END_WINNER";
                        winnerLabel.SetUParamTid(0, RulesManager.Instance.Factions_GetTidName(currentFaction), true);
                    }

                    if (rewardDescLabel != null) NGUITools.SetActive(rewardDescLabel.gameObject, false);
                    if (rewardEndLabel != null) NGUITools.SetActive(rewardEndLabel.gameObject, false);

                    if (victoryGridAnchor != null)
                    {
                        FactionOptionsGridParent.transform.localPosition = victoryGridAnchor.localPosition;
                    }

                    // The countdown is hidden once the war is over.
                    SetTimeLeftVisible(false);
                } break;

                case FactionsWarBodyContainer.EBody.WAR_OVER_CONFIRMED:
                {
                    // Re-enables the continue button that OnClaimReward disabled, so Continue
                    // works only after the rewards are reported collected.
                    if (continueBtn != null) continueBtn.isEnabled = true;
                } break;
            }
        }
    }

    public void OnClaimReward()
    {
        // Claiming needs the WAR_OVER state, a container, a user frame and no animation already
        // playing.
        if (body == FactionsWarBodyContainer.EBody.WAR_OVER && FactionsWarBody.Container != null && userFrame != null && !IsRewardAnimationPlaying)
        {
            if (claimRewardBtn != null) NGUITools.SetActive(claimRewardBtn.gameObject, false);
            if (continueBtn != null)
            {
                NGUITools.SetActive(continueBtn.gameObject, true);
                continueBtn.isEnabled = false;
            }

            // Tabs are locked so the user cannot leave the tab while the rewards animation plays.
            if (FactionsWarBody.Container.PopupTabsContainer != null)
            {
                FactionsWarBody.Container.PopupTabsContainer.SetIsLocked(true);
			}

			if(UISceneController.Instance != null)
			{
				UISceneController.Instance.LockUI();
			}

            IsRewardAnimationPlaying = true;
            // OnClaimAnimationDone runs when the frame's rewards bar animation ends.
            userFrame.StartRewardsBarAnimation(OnClaimAnimationDone);
        }
    }

    void OnClaimAnimationDone()
    {
        IsRewardAnimationPlaying = false;

        if (FactionsWarBody.Container.PopupTabsContainer != null)
        {
            FactionsWarBody.Container.PopupTabsContainer.SetIsLocked(false);
        }

        // The container then holds WAR_OVER_CONFIRMED, whose switch enables the continue button.
        FactionsWarBody.Container.UserWar_NotifyAllRewardsCollected();
    }

    public void OnContinue()
    {
        if (body == FactionsWarBodyContainer.EBody.WAR_OVER_CONFIRMED && FactionsWarBody.Container != null)
        {
            // Clears the container's waiting flag; its next Update picks the state from the
            // manager's data.
            FactionsWarBody.Container.WarOver_Finish();
        }
    }

    /// <summary>
    /// Same rebuild as the base, but with position widget names and each widget's index in the
    /// ascending-score list passed to its FactionPositionWidget. Example: scores A 10, B 30, C 50
    /// give positions 0, 1 and 2.
    /// </summary>
    protected override void FactionOptions_SetParticipants(System.Collections.Generic.List<FactionsManager.War.Participant> _participants, long _maxScore)
    {
        FactionOptions_ClearWidgets();

        if (_participants != null)
        {
            int count = _participants.Count;
            for (int i = 0; i < count; ++i)
            {
                FactionWidget fw = FactionOptions_GetWidget();
                fw.name = "FactionPositionWidget_" + _participants[i].Sku;
                GameObject fwgo = fw.gameObject;
                NGUITools.SetActiveSelf(fwgo, true);
                NGUITools.SetParentToChild(FactionOptionsGridParent, fwgo);

                if (factionOptionWidgetsInGrid == null) factionOptionWidgetsInGrid = new System.Collections.Generic.List<FactionWidget>();
                factionOptionWidgetsInGrid.Add(fw);

                FactionPositionWidget fpw = fwgo.GetComponent<FactionPositionWidget>();
                if (fpw != null)
                {
                    fpw.SetPosition(i);
                }

                fw.Setup(_participants[i].Sku, _participants[i].Score, _maxScore, true, FactionOptions_OnOptionClicked);
            }

            if (factionOptionsGrid != null)
            {
                factionOptionsGrid.repositionNow = true;
            }
        }
    }
}
