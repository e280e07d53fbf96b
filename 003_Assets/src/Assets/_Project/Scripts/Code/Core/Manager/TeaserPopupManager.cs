/*
 * Decides whether to show a teaser popup that sums up four features (system packs, pirate arena
 * daily missions, tavern side missions and fleet explorations), builds that popup, and handles its
 * buttons, reporting each outcome to metrics. NeedsToShowPopup runs a chain of gates: the config
 * switch, a one-shot flag, all four features unlocked, at least one showable, and at least one new
 * thing. GetShowPopupTask wraps GetShowPopup, which takes a popup from the factory and passes it
 * to InitTeaserUI to fill only the showable sections. The private rule helpers read live state
 * from the InstanceManager managers on every call and cache nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class TeaserPopupManager
{
    /// <summary>
    /// When true, NeedsToShowPopup logs each feature's unlock state and the showable result.
    /// </summary>
    bool debug = false;

    /// <summary>
    /// Set by NeedsToShowPopup and by GetShowPopup, so once either has run, NeedsToShowPopup
    /// returns false for the rest of this instance's life.
    /// </summary>
    bool alreadyProcessed = false;
    public TeaserPopupManager() { }

    /// <summary>
    /// Returns true only when every gate passes; each early rejection logs its reason to metrics
    /// before returning false.
    /// </summary>
    public bool NeedsToShowPopup()
    {
        if (!InstanceManager.Config.UseTeaserPopup())
            return false;

        if (alreadyProcessed)
            return false;

        // Set before any rule is evaluated, so a rejected or throwing check is not repeated on a
        // later call.
        alreadyProcessed = true;
        bool needToBeShowable = false;

        try
        {
            if (debug)
            {
                Debug.Log("[TEASER] systemPack: " + SystemPack_IsUnlocked());
                Debug.Log("[TEASER] pirateArena: " + PirateArena_IsUnlocked());
                Debug.Log("[TEASER] tavern: " + Tavern_IsUnlocked());
                Debug.Log("[TEASER] FleetExploration: " + FleetExploration_IsUnlocked());
                Debug.Log("[TEASER] -----------------------");
            }


            //if something is locked...return false
            if (!SystemPack_IsUnlocked() || !PirateArena_IsUnlocked() || !Tavern_IsUnlocked() || !FleetExploration_IsUnlocked())
            {
                // A single locked feature blocks the whole popup, even if the other three have
                // content.
                InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.notOpennedByLock);
                return false;
            }


            //If everything is unlocked, we check we have something showable
            needToBeShowable = SystemPack_IsShowable() ||  PirateArena_IsShowable() ||  Tavern_IsShowable() ||  FleetExploration_IsShowable();
            if (debug)
                Debug.Log("[TEASER] needToBeShowable: " + needToBeShowable);

            if (!needToBeShowable)
            {
                InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.notOpennedByNoInfo);
                return false;
            }


            //If we have something showable, we need something new...
            bool needNewThings = false;
            // Fleet content never counts as new here. For example, a pack wait clamped to 0 or one
            // running daily mission is enough, while ready fleet missions alone are not.
            if (SystemPack_TimeForAvailableForFree() == 0f || 
                PirateArena_GetDailyMissionsAvailable() > 0 ||
                Tavern_GetSideMissionsAvailable() > 0)
            {
                needNewThings = true;
            }

            if (needNewThings)
            {
                needToBeShowable = true;
            }
            else
            {
                InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.notOpennedByNoNewThings);
                return false;
            }

        }
        catch (Exception ex)
        {
            // After a crash is reported, the method returns whatever needToBeShowable held at that
            // point instead of rethrowing.
            InstanceManager.MetricsManager.TeaserPopupCrash(ex.ToString());
        }

        return needToBeShowable;
    }

    /// <summary>
    /// Returns null if building the popup or the task throws. GetShowPopup can also hand a null
    /// popup to GetOpenPopupTask when the config switch is off.
    /// </summary>
    public Task GetShowPopupTask()
    {
        try
        {
            return InstanceManager.TaskManager.GetOpenPopupTask(this.GetShowPopup(), true);
        }
        catch (Exception ex)
        {
            InstanceManager.MetricsManager.TeaserPopupCrash(ex.ToString());
        }

        return null;

    }

    public PopupTeaserUI GetShowPopup()
    {
        //keep in case we need to lock this whole popup with rules in the future
        if (!InstanceManager.Config.UseTeaserPopup())
            return null;

        // Marks the popup as handled so a later NeedsToShowPopup will not offer it again.
        this.alreadyProcessed = true;
        PopupTeaserUI popupTeaser = InstanceManager.PopupFactory.GetPopupTeaser();
        return this.InitTeaserUI(popupTeaser);
    }

    /// <summary>
    /// Init runs before any Populate call. Each section is filled only when its IsShowable rule
    /// holds. The last argument is inCity when the section has something ready, and false when it
    /// only shows a wait time.
    /// </summary>
    public PopupTeaserUI InitTeaserUI(PopupTeaserUI popupTeaserUI)
    {
        popupTeaserUI.Init();
        bool inCity = (InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.City);

        if (this.SystemPack_IsShowable())
        {
            float timeLeft = this.SystemPack_TimeForAvailableForFree();
            // A zero wait gives the available text with no time. Otherwise the remaining seconds
            // are formatted into the text.
            if (timeLeft == 0f)
                popupTeaserUI.Populate_SystemPack(Localization.Get("TID_JOURNAL_PACKS_AVAILABLE"), inCity);
            else
                popupTeaserUI.Populate_SystemPack(Localization.Get("TID_JOURNAL_NO_PACKS_AVAILABLE",MyUtils.formatTime(timeLeft, 2, false)), false);
        }


        if (this.PirateArena_IsShowable())
        {
            // These defaults are used when daily missions are empty or expired, which still count
            // as showable. In that case the section shows the available text with 86400 seconds
            // and 3 missions.
            float timeLeft = 24 * 60 * 60;
            int numOfMissions = 3;

            if (InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.running)
            {
                timeLeft = this.PirateArena_GetTimeLeftForDailyMissionsAvailable();
                numOfMissions = this.PirateArena_GetDailyMissionsAvailable();
            }

            // While missions are running, zero running missions falls back to the not-available
            // text with the time left.
            if (numOfMissions > 0)
                popupTeaserUI.Populate_PirateArena(Localization.Get("TID_JOURNAL_DAILY_MISSIONS_AVAILABLE", MyUtils.formatTime(timeLeft, 2, false), "" + numOfMissions), inCity);
            else
                popupTeaserUI.Populate_PirateArena(Localization.Get("TID_JOURNAL_DAILY_MISSIONS_NOT_AVAILABLE", MyUtils.formatTime(timeLeft, 2, false)), false);

        }

        if (this.Tavern_IsShowable())
        {
            int amount = this.Tavern_GetSideMissionsAvailable();
            if (amount > 0)
            {
                popupTeaserUI.Populate_Tavern(Localization.Get("TID_JOURNAL_SIDE_MISSIONS_AVAILABLE", "" + amount), inCity);
            }
            else
            {
                // With no pickable missions and no positive wait, the tavern section is left
                // unfilled.
                float timeLeft = this.Tavern_GetTimeLeftForNewSideMissionsAvailable();
                if (timeLeft > 0f)
                    popupTeaserUI.Populate_Tavern(Localization.Get("TID_JOURNAL_SIDE_MISSIONS_NOT_AVAILABLE", MyUtils.formatTime(timeLeft, 2, false)), false);
            }
        }

        if (this.FleetExploration_IsShowable())
        {
            // The fleet text is chosen in priority order: loot to collect, then missions the spare
            // ships can start, then an exploration in progress. If none applies, nothing is
            // filled.
            if (this.FleetExploration_AnyPendingRewardToCollect())
            {
                popupTeaserUI.Populate_Fleet(Localization.Get("TID_JOURNAL_FLEET_LOOT"), inCity);
            }
            else
            {
                int numAvailable = this.FleetExploration_GetNumOfMissionsAvailableToExploreWithAvailableShips();

                if (numAvailable>0)
                {
                    popupTeaserUI.Populate_Fleet(Localization.Get("TID_JOURNAL_FLEET_MISSION_AVAILABLE", "" + numAvailable), inCity);
                }
                else
                {
                    if (InstanceManager.FleetManager.GetNumOfCurrentExplorations()>0)
                        popupTeaserUI.Populate_Fleet(Localization.Get("TID_JOURNAL_FLEET_SHIP_EXPLORING"), inCity);
                }
            }
        }


        // Runs after all sections are filled. Outside the City scene every button is disabled,
        // matching the false flags passed above.
        popupTeaserUI.ReorganizePivots();
        if (!inCity)
            popupTeaserUI.DisableAllButtons();

        return popupTeaserUI;

    }

    public void Close()
    {
        // Reports only the close action; the popup itself is not touched here.
        InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.closed);
    }

    public void OpenSystemPacks()
    {
        // Sets the store pre-path before opening the shop so that the shop visit is attributed to
        // this popup.
        InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.openSystemPack);
        InstanceManager.MetricsManager.parameters.SetStorePrePath(Metrics.Parameters.StorePrePath.captainsLog);
        InstanceManager.PopupManager.OpenShop("shop_category_6", ShopUI.ShopType.Whole, false);
    }
    public void OpenPirateArena()
    {
        InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.openPirateArena);        
        // Opens the inbox on its daily missions tab through the popup queue rather than showing it
        // directly.
        PopupInbox popup = InstanceManager.PopupFactory.GetPopupInbox(PopupInbox.EdefaultTab.DailyMissions);
        InstanceManager.PopupManager.EnqueuePopup(popup);
    }
    public void OpenTavern()
    {
        InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.openTavern);     
        // Starts a scene change to the Tavern.
        UISceneController.Instance.FlowStartGoingToScene(FlowManager.EScene.Tavern, true);
    }
    public void OpenFleet()
    {
        InstanceManager.MetricsManager.TeaserPopupAction(MetricsManager.ETeaserPopupAction.openFleet);       
        InstanceManager.PopupFactory.OpenPopupFleet();
    }


    //
    // RULES CHECKS FUNCTIONS
    // 

    //SYSTEM PACKS


    bool SystemPack_IsUnlocked()
    {
        return InstanceManager.FlowManager.IsShopUnlocked();
    }



    bool SystemPack_IsShowable()
    {
        // Packs are showable only when unlocked and when the shop tutorial type is RoomsPackages.
        if (!this.SystemPack_IsUnlocked())
            return false;
        else
            return RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.RoomsPackages;
    }

    /// <summary>
    /// Returns the time needed to wait for getting a system pack for free.In seconds. 0f if available for free
    /// </summary>
    float SystemPack_TimeForAvailableForFree()
    {
        // For example, with a free pack time of 86400 seconds and the last free pack bought 3600
        // seconds ago, this returns 82800. Any negative result is clamped to 0.
        double currentTimeStamp = InstanceManager.RequestNetwork.GetServerTime();
        double lastTimeStampBoughtAtTimeStamp = InstanceManager.ShopManager.LastFreeRoomPackBoughtAtTimeStamp;

        float timeLeft = (float)(RulesManager.Instance.GetFreeRoomPackTime() - (currentTimeStamp - lastTimeStampBoughtAtTimeStamp));
        return Mathf.Max(0f,timeLeft);
    }

    //Pirate Arena
    bool PirateArena_IsUnlocked()
    {
        return InstanceManager.FlowManager.IsArenaUnlocked();
    }

    bool PirateArena_IsShowable()
    {
        // Showable for the running, empty or expired statuses; any other status hides the section.
        if (!this.PirateArena_IsUnlocked())
            return false;
        else
            return InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.running ||  InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.empty || InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.expired;
    }

    /// <summary>
    /// How many active daily missions there are.
    /// </summary>
    int PirateArena_GetDailyMissionsAvailable()
    {
        // Counts only missions whose own state is running. Any engine status other than running
        // gives 0.
        if (InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.running)
        {
            List<DailyMission> list = InstanceManager.DailyMissionsController.GetDailyMissions();
            int amount = 0;

            foreach (var item in list)
            {
                if (item.state == DailyMission.EState.running)
                    amount++;
            }
            return amount;
        }
        return 0;
    }

    //If there isn't any missions, this is the time left to wait for having daily missions
    //It can return 0 even when there isn't any missions if it has just expired
    //for those cases the PirateArena_GetDailyMissionsAvailable will still return 0 missions
    float PirateArena_GetTimeLeftForDailyMissionsAvailable()
    {
        if (InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.running)
        {
            return (float)InstanceManager.DailyMissionsController.GetTimeLeft();
        }
        return 0f;
    }








    //TAVERN
    bool Tavern_IsUnlocked()
    {
        return InstanceManager.FlowManager.IsTavernUnlocked();
    }


    bool Tavern_IsShowable()
    {
        // Showable when a side mission can be picked now or a positive wait remains.
        if (!this.Tavern_IsUnlocked())
            return false;
        else
            return this.Tavern_GetSideMissionsAvailable() > 0 || this.Tavern_GetTimeLeftForNewSideMissionsAvailable() > 0f;

    }

    //Howmany missions is allowed to pick right now
    int Tavern_GetSideMissionsAvailable()
    {
        UserData myUserData = InstanceManager.MyUserData;
        // A missing user or missing mission data counts as no missions.
        if (myUserData != null && myUserData.missionData != null)
            return myUserData.missionData.GetAmountOfNewSideMissionAllowedToBePicked();

        return 0;
    }


    //If we don't have any missions, this returns the time left for waiting to pick new ones
    float Tavern_GetTimeLeftForNewSideMissionsAvailable()
    {
        UserData myUserData = InstanceManager.MyUserData;
        if (myUserData != null && myUserData.missionData != null)
        {
            float timeLeftEasy = (float)myUserData.missionData.GetTimeLeftForPickingNextMissionOfDifficulty(Mission.EDifficulty.Easy);
            float timeLeftMid = (float)myUserData.missionData.GetTimeLeftForPickingNextMissionOfDifficulty(Mission.EDifficulty.Mid);
            float timeLeftHard = (float)myUserData.missionData.GetTimeLeftForPickingNextMissionOfDifficulty(Mission.EDifficulty.Hard);

            // Returns the shortest positive wait across the three difficulties, treating 0 as no
            // wait. For example, easy 0, mid 300 and hard 120 give 120; all zero gives 0.
            float shortestTime = 0f;
            if (timeLeftEasy > 0f)
                shortestTime = timeLeftEasy;
            if (timeLeftMid > 0f){
                if (shortestTime == 0f)
                    shortestTime = timeLeftMid;
                else
                    shortestTime = Mathf.Min(shortestTime, timeLeftMid);
            }
            if (timeLeftHard > 0f){
                if (shortestTime == 0f)
                    shortestTime = timeLeftHard;
                else
                    shortestTime = Mathf.Min(shortestTime, timeLeftHard);
            }

            return shortestTime;    
        }
        return 0f;
    }

    //FLEET
    bool FleetExploration_IsUnlocked()
    {
        // The fleet is never locked, so it never blocks the gate in NeedsToShowPopup.
        return true;
    }


    bool FleetExploration_IsShowable()
    {
        // Requires fleet management enabled and at least two available ships before any content is
        // checked.
        if (InstanceManager.Config.UseFleetManagement() 
            && this.FleetExploration_IsUnlocked() 
            && InstanceManager.MyUserData.availableShips.Count >= 2){
            return this.FleetExploration_AnyPendingRewardToCollect() || this.FleetExploration_GetNumOfMissionsAvailableToExploreWithAvailableShips()>0 || InstanceManager.FleetManager.GetNumOfCurrentExplorations() > 0;
        }

        return false;
    }



    //Finished exploring mission...
    bool FleetExploration_AnyPendingRewardToCollect()
    {
        // Returns true as soon as any exploration is COMPLETED; with fleet management off it
        // returns false.
        if (InstanceManager.Config.UseFleetManagement())
        {
            FleetManager.ExplorationData[] list = InstanceManager.FleetManager.GetAllExplorationsDatas();
            for (int i = 0; i < list.Length; i++)
                if (list[i].state == FleetManager.EExplorationState.COMPLETED)
                    return true;
        }
        return false;
    }

    //This are just the missions, so if you have 10 missions available but only 1 ship...we'll return 0
    int FleetExploration_GetNumOfMissionsAvailableToExploreWithAvailableShips()
    {
        // Counts READY explorations, then caps the count at one less than the ships available for
        // exploring.
        int count = 0;
        if (InstanceManager.Config.UseFleetManagement())
        {
            FleetManager.ExplorationData[] list = InstanceManager.FleetManager.GetAllExplorationsDatas();
            for (int i = 0; i < list.Length; i++)
                if (list[i].state == FleetManager.EExplorationState.READY)
                    count++;

            // For example, 10 ready with 1 ship gives 0, and 3 ready with 3 ships gives 2. With no
            // ships the result is -1, which callers treat as none because they test for values
            // above 0.
            count = Mathf.Min(count, InstanceManager.FleetManager.GetShipsAvailableForExploring() - 1);
        }

        return count;
    }



}
