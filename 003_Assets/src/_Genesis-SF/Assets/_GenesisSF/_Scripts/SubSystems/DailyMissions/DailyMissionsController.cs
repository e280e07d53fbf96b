/*
 * Sits between the network layer and a DailyMissionsEngine, and swaps that engine for a new one
 * whenever server data arrives. OnLogin and OnRenovateDailyMissions reset the flags, put in a
 * placeholder engine and request data. OnDailyMissionsReceived builds the real engine, schedules
 * or clears push notifications and compares the new data against a snapshot taken by
 * ServerOverwriteSync. Gameplay calls go through the Notify_ methods into the engine's
 * CheckForEvent. Update polls for expiry every frame. The minor, major and expired flags are what
 * the UI reads to show pending news.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class DailyMissionsController 
{
    #region Public properties

    public bool IsThereMinorUpdatePending {
        get {
            return isThereMinorUpdatePending;
        }
        set {
            isThereMinorUpdatePending = value;
        }
    }
    /// <summary>
    /// The setter refreshes every exclamation-mark view on each assignment, even when the value
    /// does not change.
    /// </summary>
    public bool IsThereMajorUpdatePending { get {
            return isThereMajorUpdatePending;
        }
        set {
            isThereMajorUpdatePending = value;
            ExclamationMarkController.UpdateAllExclamationsMarkViews();
        }
        }

    public bool IsThereAnyUpdatePending
    {
        get
        {
            return (IsThereMinorUpdatePending || IsThereMajorUpdatePending);
        }
    }

    /// <summary>
    /// Stops Update from handling the same expiry again on later frames. Only OnLogin and
    /// OnRenovateDailyMissions clear it.
    /// </summary>
    private bool IsThereMissionsExpiredUpdatePending
    {
        get
        {
            return isThereMissionsExpiredUpdatePending;
        }
        set
        {
            isThereMissionsExpiredUpdatePending = value;
        }
    }

    #endregion

    #region Private members

    /// <summary>
    /// Set by CheatReset and used once by the next OnDailyMissionsReceived to raise the minor flag.
    /// </summary>
    private bool notifyNewInformation = false;
    /// <summary>
    /// True between a renewal request and its reply. That reply then schedules fresh notifications
    /// and start metrics instead of only refreshing them.
    /// </summary>
    private bool waitingForRenovate = false;
    /// <summary>
    /// False while a Get or Renew request is outstanding, and set back to true when a reply
    /// arrives.
    /// </summary>
    private bool informationReady = true;
    /// <summary>
    /// A none engine is neither ready nor running, so event, reward and expiry handling do nothing
    /// until server data arrives.
    /// </summary>
    private DailyMissionsEngine engine = new DailyMissionsEngine(DailyMissionsEngine.EStatus.none);
    private bool isThereMissionsExpiredUpdatePending;
    private bool isThereMinorUpdatePending;
    private bool isThereMajorUpdatePending;

    #endregion

    #region Public methods and functions

    public DailyMissionsController()
    {
    }

    /// <summary>
    /// Most members read this.engine without a null check, so nothing else should be called after
    /// Destroy.
    /// </summary>
    public void Destroy()
    {
        this.engine = null;
    }

    public bool IsInformationReady()
    {
        return this.informationReady;
    }

    public void NotifyUserIsUpToDate()
    {
        this.IsThereMinorUpdatePending = false;
        this.IsThereMajorUpdatePending = false;
    }

    public DailyMissionsEngine.EStatus GetStatus()
    {
        return this.engine.status;
    }

    public List<DailyMission> GetDailyMissions()
    {
        return this.engine.dailyMissions;
    }

    public long GetTimeOver()
    {
        return this.engine.timeOver;
    }

    public double GetTimeLeft()
    {
        long timeOver = GetTimeOver();
        // timeOver is in milliseconds and is cut down to whole seconds before the server time is
        // subtracted. For example, 90500 ms becomes 90, and with a server time of 30 that leaves
        // 60.
        return (timeOver / 1000) - InstanceManager.RequestNetwork.GetServerTime();
    }

    public bool HasExpired()
    {
        double timeLeft = GetTimeLeft();
        // A result of exactly zero already counts as expired.
        return (timeLeft <= 0);
    }

    public void Update()
    {
        if (this.engine.status == DailyMissionsEngine.EStatus.empty) {
            // While the engine is empty, this is recomputed every frame. It is true only once the
            // TeachArena tutorial has been played and is not the current one.
            IsThereMajorUpdatePending = InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachArena) && (InstanceManager.FlowManager.CurrentTutorialType != FlowManager.ETutorialType.TeachArena);
        }

        // If our information is ready and the time is out
        if (this.engine.IsReady()
            && HasExpired()
            && !IsThereMissionsExpiredUpdatePending
            ) {
            // Only a running engine tells the server and switches to expired. An engine that was
            // received already expired skips straight to raising the flags.
            if (this.engine.status == DailyMissionsEngine.EStatus.running) {
                InstanceManager.RequestNetwork.DailyMissions_NotifyHasExpired();

                this.engine.status = DailyMissionsEngine.EStatus.expired;

                // The first pass counts the unfinished missions and the second reports each of
                // them as not completed with that count. For example, with 3 missions of which 2
                // are running, there are two metric calls, each with 2 and false.
                int missionsNeeded = 0;
                List<DailyMission> dailyMissions = GetDailyMissions();
                if (dailyMissions != null) {
                    foreach (DailyMission dMission in dailyMissions) {
                        if (dMission.state == DailyMission.EState.running) {
                            missionsNeeded++;
                        }
                    }
                    foreach (DailyMission dMission in dailyMissions) {
                        if (dMission.state == DailyMission.EState.running) {
                            InstanceManager.MetricsManager.DailyMissionCompleted(dMission.sku, missionsNeeded, false);
                        }
                    }
                }
            }

            // Setting this flag keeps the condition above false on the following frames until a
            // reset clears it.
            IsThereMissionsExpiredUpdatePending = true;
            IsThereMajorUpdatePending = true;
        }
    }

    public void CheckAutomaticRenovation()
    {
        // Renews automatically only when auto-flow is on, the engine is ready and expired, and no
        // completed mission is still waiting for its reward.
        if (InstanceManager.Config.UseDailyMissionsAutoFlow()
            && this.engine.IsReady()
            && HasExpired()
            && !IsThereAnyDailyMissionsToReward()) {
            OnRenovateDailyMissions();
            EventManager.Instance.DispatchEvent(EventManager.EventName.DailyMissionsReseted);
        }
    }

    public void ServerOverwriteSync()
    {
        if (InstanceManager.Config.UseDailyMissions()) {
            // The current engine is kept as a snapshot before OnLogin replaces this.engine.
            // OnDailyMissionsReceived later compares the fresh server missions against it.
            this.SyncEngine = this.engine;
            OnLogin();
        }
    }

    private DailyMissionsEngine SyncEngine { get; set; }

    public void SyncWithServer()
    {
        if (InstanceManager.Config.UseDailyMissions()) {
            // Only a running engine is pushed to the server.
            if (this.engine.status == DailyMissionsEngine.EStatus.running) {
                JSONNode node = this.engine.ToJSON();
                if (node == null) {
                    Debug.LogError("The engine doesn't return a json to sync");
                } else {
                    Debug.Log(node.ToString());
                    InstanceManager.RequestNetwork.DailyMissions_Sync(node);
                }
            }
        }
    }

    public void CheatReset()
    {
        if (InstanceManager.Config.UseDailyMissions()) {
            if (this.engine.IsReady()) {
                // Makes the reply to the following OnLogin request raise the minor update flag.
                this.notifyNewInformation = true;
                InstanceManager.RequestNetwork.SendCheat("reset_daily_missions");
                OnLogin();
                EventManager.Instance.DispatchEvent(EventManager.EventName.DailyMissionsReseted);
            }
        }
    }

    public void OnPopupOpened()
    {
        Debug.Log("[DailyMission] Daily-Missions POPUP OPENED");
        // Opening the popup starts a renewal only when the engine is empty.
        if (this.engine.status == DailyMissionsEngine.EStatus.empty) {
            InstanceManager.RequestNetwork.DebugAction("debug/daily/create-onPopupOpened", null);
            OnRenovateDailyMissions();
        }
    }

    public void OnDailyMissionsReceived(JSONNode json)
    {
        Debug.Log("[DailyMission] Daily-Missions RECEIVED " + json.ToString());

        // Any completion callback fired from inside the engine constructor on the next line runs
        // before this.engine is replaced, so there GetDailyMissions still returns the previous
        // engine's list.
        this.informationReady = true;
        if (notifyNewInformation) {
            notifyNewInformation = false;
            IsThereMinorUpdatePending = true;
        }

        this.engine = new DailyMissionsEngine(json, OnDailyMissionCompleted);

        if (this.waitingForRenovate) {
            this.waitingForRenovate = false;
            // On the renewal path the old notifications are dropped first, so only the ones
            // scheduled below remain.
            this.ClearAllPushNotifications();
            if (this.engine.status == DailyMissionsEngine.EStatus.running) {
                double timeLeft = GetTimeLeft();
                if (timeLeft > 0) {
                    NotificationsManager.Instance.SetDailyMissionsAvailableNotification(timeLeft);
                }

                // we want the second notification to fire always before than the other one, so timeLeft will always have bigger value than almostExpireNotif.when.
                int almostExpireNotif_When = RulesManager.Instance.GetSettingsDailyMissionsAlmostExpireNotifWhen();
                // For example, with 86400 s left and a setting of 7200, the almost-expired
                // notification fires after 79200 s and is given 7200 / 3600 = 2 hours. Integer
                // division turns 5400 into 1 hour.
                timeLeft = timeLeft - almostExpireNotif_When;

                if (timeLeft > 0) {
                    int almostExpireNotif_AmountOfHours = almostExpireNotif_When / 3600;
                    NotificationsManager.Instance.SetDailyMissionsAlmostExpiredNotification(timeLeft, almostExpireNotif_AmountOfHours);
                }

                int missionsNeeded = 0;
                List<DailyMission> dailyMissions = GetDailyMissions();

                if (dailyMissions != null) {
                    foreach (DailyMission dMission in dailyMissions) {
                        if (dMission.state == DailyMission.EState.running) {
                            missionsNeeded++;
                        }
                    }
                }
                // A start metric is sent for every mission, whatever its state, each with the
                // number of missions still running.
                foreach (DailyMission dailyMission in dailyMissions) {
                    InstanceManager.MetricsManager.DailyMissionStart(dailyMission.sku, missionsNeeded);
                }
            }
        } else {
            // Outside a renewal, the only effect is clearing the almost-expired notification once
            // no mission is running.
            UpdatePushNotifications(GetDailyMissions());
        }

        // Runs once after ServerOverwriteSync. For each new mission with a matching sku in the
        // snapshot, higher server progress raises the minor flag. A server-side completion that
        // the snapshot had not seen is then marked on the snapshot and handled. The snapshot is
        // dropped afterwards.
        if (this.SyncEngine != null && this.engine != null) {
            List<DailyMission> syncDailyMissions = this.SyncEngine.dailyMissions;
            if (syncDailyMissions != null && syncDailyMissions.Count > 0) {
                List<DailyMission> ourDailyMissions = this.engine.dailyMissions;
                if (ourDailyMissions != null) {
                    int i = 0;
                    int len = ourDailyMissions.Count;
                    while (i < len) {
                        DailyMission dm = ourDailyMissions[i];
                        if (dm != null) {
                            DailyMission syncDM = this.SyncEngine.FindDailyMission(dm.sku);
                            //no lo mirem nomes si hi ha mes progress, pq pot ser que la court, en aquest cas, li hagin donat mes temps, y ha de notificar
                            if (syncDM != null && syncDM.progressStep < dm.progressStep) {
                                //es posa si els daily missions estan igual amb event, perque es pot donar el cas de que la tenim mes avall
                                IsThereMinorUpdatePending = true;
                                if (dm.state == DailyMission.EState.completed) {
                                    if (syncDM.state != dm.state) {
                                        syncDM.state = DailyMission.EState.completed;
                                        // The running count is taken from the snapshot list, where
                                        // this mission is now already marked completed.
                                        OnDailyMissionCompletedStuff(dm.sku, syncDailyMissions);
                                    }
                                }
                            }
                        }
                        ++i;
                    }
                }
            }

            this.SyncEngine = null;
        }
    }

    public void OnDailyMissionCompleted(string sku)
    {
        OnDailyMissionCompletedStuff(sku, GetDailyMissions());
    }

    /// <summary>
    /// Shared completion handling: it raises the major flag, records the metric with the number of
    /// missions still running in the given list and updates the push notifications for that list.
    /// </summary>
    void OnDailyMissionCompletedStuff(string sku, List<DailyMission> dailyMissions)
    {
        Debug.Log("[DailyMission] COMPLETED: " + sku);
        IsThereMajorUpdatePending = true;

        int missionsNeeded = 0;

        if (dailyMissions != null) {
            foreach (DailyMission dMission in dailyMissions) {
                if (dMission.state == DailyMission.EState.running) {
                    missionsNeeded++;
                }
            }
        }
        // We need to take into account what has not being completed yet too.
        InstanceManager.MetricsManager.DailyMissionCompleted(sku, missionsNeeded, true);

        UpdatePushNotifications(dailyMissions);
    }

    public void OnDailyMissionRewarded(string sku)
    {
        Debug.Log("[DailyMission] REWARDED: " + sku);
        // Nothing happens unless the engine is ready and holds the sku. When it does, the reward
        // is granted locally through a transaction and reported to the server, and only after that
        // is the mission marked rewarded.
        if (this.engine.IsReady()) {
            DailyMission dMission = this.engine.FindDailyMission(sku);
            if (dMission != null) {
                DailyMissionDef definition = Rules.GetDailyMissionDef(sku);
                string rawReward = definition.rawReward;

                Transaction tr = Transaction.GetTransactionTemp();
                tr.JoinRaw(rawReward, false);
                tr.Metrics_NotifyReward(MetricsManager.ERewardType.dailyMission);
                tr.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.dailyMission);
                tr.Perform(false);

                InstanceManager.RequestNetwork.DailyMissions_SetDailyMissionRewarded(sku, rawReward);

                // we need to do it after send the network messages
                engine.SetDailyMissionRewarded(sku);
            }
        }
    }

    public void OnRenovateDailyMissions()
    {
        // A disabled engine is never renewed. Otherwise a none placeholder goes in, so IsReady
        // stays false until the Renew reply arrives.
        if (this.engine.status != DailyMissionsEngine.EStatus.disabled) {
            Debug.Log("[DailyMission] RENOVATE");
            this.IsThereMissionsExpiredUpdatePending = false;
            this.informationReady = false;
            this.engine = new DailyMissionsEngine(DailyMissionsEngine.EStatus.none);
            this.waitingForRenovate = true;

            InstanceManager.RequestNetwork.DailyMissions_Renew();
        }
    }

    public bool IsThereAnyDailyMissionsToReward()
    {
        bool missionAvailable = false;
        List<DailyMission> dailyMissions = GetDailyMissions();

        if (dailyMissions != null) {
            int i = 0;
            int len = dailyMissions.Count;
            // Stops at the first mission that is completed but not yet rewarded.
            while (i < len && !missionAvailable) {
                if (dailyMissions[i].state == DailyMission.EState.completed) {
                    missionAvailable = true;
                }

                i++;
            }
        }

        return missionAvailable;
    }

    #endregion

    #region Notifiers

    public void OnLogin()
    {
        // With daily missions on, this clears all three flags, marks the information as not ready
        // and requests fresh data. With them off, it installs a disabled engine, which renewal
        // later refuses.
        if (InstanceManager.Config.UseDailyMissions()) {
            IsThereMinorUpdatePending = false;
            IsThereMajorUpdatePending = false;
            IsThereMissionsExpiredUpdatePending = false;
            this.informationReady = false;
            if (this.engine.status != DailyMissionsEngine.EStatus.none) {
                this.engine = new DailyMissionsEngine(DailyMissionsEngine.EStatus.none);
            }
            InstanceManager.RequestNetwork.DailyMissions_Get();
        } else {
            this.engine = new DailyMissionsEngine(DailyMissionsEngine.EStatus.disabled); // aixi per defecte no hi ha eventes ni res!
        }
    }

    public void Notify_PvPMatchStarted()
    {
    }

    public void Notify_PvPBattleDone(bool won, string opponentShipSku = null)
    {
    }

    public void Notify_PvESideMissionDone()
    {
        Notify_ReceiveEvent(DailyMissionsEngine.EEvent.pve_sm_done, null, 1);
    }

    public void Notify_PvECollectFleetReward()
    {
        Notify_ReceiveEvent(DailyMissionsEngine.EEvent.pve_collect_fleet_reward, null, 1);
    }

    public void Notify_CollectPlunder(string sku)
    {
        // Empty or unknown item skus send no event.
        if (!string.IsNullOrEmpty(sku)) {
            DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", sku);
            if (def != null) {
                // The event amount is 3 for a JunkyardPC item, 2 for a JunkyardSC item and 1 for
                // anything else.
                int amount = 1;
                RulesManager rules = RulesManager.Instance;
                if (rules.IsJunkyardPC(def)) {
                    amount = 3;
                } else if (rules.IsJunkyardSC(def)) {
                    amount = 2;
                }
                Notify_ReceiveEvent(DailyMissionsEngine.EEvent.collect_plunder, null, amount);
            }
        }
    }

    public void Notify_DestroySystems(int amount)
    {
        Notify_ReceiveEvent(DailyMissionsEngine.EEvent.destroy_system, null, amount);
    }

    #endregion

    #region Private methods and functions

    private void Notify_ReceiveEvent(DailyMissionsEngine.EEvent dmEvent, string conditions, int amount)
    {
        Notify_ProcessEvent(dmEvent, conditions, amount);
    }

    private void Notify_ProcessEvent(DailyMissionsEngine.EEvent dmEvent, string conditions, int amount)
    {
        // Plunder collection still counts after expiry. Every other event needs a running engine.
        bool validEngine = (dmEvent == DailyMissionsEngine.EEvent.collect_plunder)
            ? this.engine.IsReady()
            : this.engine.IsRunning();

        if (validEngine) {
            // now search for the specific event (because you can have multiple daily missions with the same event)!
            bool progressed = this.engine.CheckForEvent(dmEvent, null, amount);
            // Only the minor flag is raised here. Completions go through the engine callback
            // instead.
            OnDailyMissionProgress(progressed);
        }
    }

    private void OnDailyMissionProgress(bool progress)
    {
        if (progress) {
            IsThereMinorUpdatePending = true;
        }
    }

    public void CheatEvent(string eventName)
    {
        // "dm.step" calls the PvP notifiers and "dm.sync" pushes the engine to the server. Any
        // other name is ignored.
        switch (eventName) {
            case "dm.step":
                Notify_PvPMatchStarted();
                Notify_PvPBattleDone(true, null);
                break;
            case "dm.sync":
                if (this.engine != null) {
                    SyncWithServer();
                }
                break;
        }
    }

    void UpdatePushNotifications(List<DailyMission> dailyMissions)
    {
        // Acts only on a running engine, and clears the almost-expired notification once no
        // mission is left running.
        if (this.engine != null && this.engine.status == DailyMissionsEngine.EStatus.running) {
            int missionsNeeded = 0;

            if (dailyMissions != null) {
                foreach (DailyMission dMission in dailyMissions) {
                    if (dMission.state == DailyMission.EState.running) {
                        missionsNeeded++;
                    }
                }
            }

            if (missionsNeeded == 0) {
                NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED", null);
            }
        }
    }

    void ClearAllPushNotifications()
    {
        NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_DAILY_MISSIONS_AVAILABLE", null);
        NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_DAILY_MISSIONS_ALMOST_EXPIRED", null);
    }

    #endregion
}
