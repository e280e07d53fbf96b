/*
 * Runs the factions-war tab of the rankings popup as a state machine over EBody. Every frame,
 * Update asks Bodies_GetBodyNeeded which state the faction manager's data calls for. The
 * CurrentBody setter then hides the previous page, shows or re-sets the page mapped to the new
 * state, and toggles the loading indicator for REQUESTING and JOINING_WAR. It also sends the open
 * metric once per Show. While REQUESTING, Update issues the user-war and next-war requests whose
 * answers move the state on. Pages call back through the static FactionsWarBody.Container, which
 * Init sets, to join a war, report rewards collected and finish the war-over screen.
 */
using System.Collections.Generic;
using UnityEngine;

public class FactionsWarBodyContainer : RankingsPopupTabBody
{
    /// <summary>
    /// NONE, REQUESTING and JOINING_WAR have no page in bodies; the two middle states only show the
    /// loading indicator.
    /// </summary>
    public enum EBody
    {
        NONE = 0,
        REQUESTING,
        JOINING_WAR,
        JOIN_WAR,
        JOIN_WAR_NOT_ALLOWED,
        RUNNING_WAR,
        WAR_OVER,
        WAR_OVER_CONFIRMED,
        NOT_AVAILABLE_WAR
    }

    public GameObject       factionsBackground;

    public FactionsWarBody  joinWarBody;
    public FactionsWarBody  joinWarNotAllowedBody;
    public FactionsWarBody  runningWarBody;
    public FactionsWarBody  warOverBody;
    public FactionsWarBody  warOverConfirmedBody;
    public FactionsWarBody  notAvailableWarBody;

    /// <summary>
    /// Maps each state to its page; built in Bodies_Awake, and states without a page are not keys.
    /// </summary>
    Dictionary<EBody, FactionsWarBody>      bodies;
    /// <summary>
    /// Backing field; change it only through CurrentBody so pages, loading indicator and metric
    /// stay in step.
    /// </summary>
    EBody currentBody;

    bool HasBeenInitialized { get; set; }
    /// <summary>
    /// Reset on each Show and set once the metric is sent, limiting it to one send per Show.
    /// </summary>
    bool HasOpenMetricBeingSent { get; set; }

    public void Awake()
    {
        Init();
    }

    public override void OnDestroy()
    {
        // Cleared so pages no longer reach this container once it is being destroyed.
        FactionsWarBody.Container = null;

        base.OnDestroy();

        Bodies_Destroy();

        HasBeenInitialized = false;
    }

    void Init()
    {
        // The guard makes Init safe to call from both Awake and Show.
        if (!HasBeenInitialized)
        {
            FactionsWarBody.Container = this;

            Bodies_Awake();

            HasBeenInitialized = true;
        }
    }

    public override void Show(UIPanel _panelParent)
    {
        Init();

        base.Show(_panelParent);

        if (factionsBackground != null)
        {
            factionsBackground.SetActive(true);
        }

        // Cleared so the first state after this Show that qualifies for the metric sends it.
        HasOpenMetricBeingSent = false;

        // Example: if the data says NOT_AVAILABLE_WAR, the cached next war is reset and the state
        // moves to REQUESTING, so Update asks for fresh data instead of leaving the not-available
        // page up.
        CurrentBody = Bodies_GetBodyNeeded();
        if (CurrentBody == EBody.NOT_AVAILABLE_WAR)
        {
            InstanceManager.FactionsManager.NextAvailableWar_Reset();
            CurrentBody = EBody.REQUESTING;
        }
    }

    public void Update()
    {
        FactionsManager manager = InstanceManager.FactionsManager;

        switch (CurrentBody)
        {
            case EBody.REQUESTING:
            {
                // With fresh user-war data and no user war, the next available war is fetched
                // unless it is already loaded or a request is in flight; otherwise the user war is
                // requested unless already pending.
                if (manager.UserWar_IsReady && !manager.UserWar_IsCacheObsolete())
                {
                    if (manager.UserWar_IsNone && !manager.NextAvailableWar_IsReady && !manager.NextAvailableWar_IsWaitingForRequest)
                    {
                        manager.NextAvailableWar_Request();
                    }
                }
                else
                {
                    if (!manager.UserWar_IsWaitingForRequest)
                    {
                        manager.UserWar_Request();
                    }                    
                }

                // Re-evaluated every frame; the state stays REQUESTING until the data that
                // Bodies_GetBodyNeeded needs has arrived.
                CurrentBody = Bodies_GetBodyNeeded();
            } break;

            case EBody.JOIN_WAR:
            case EBody.JOIN_WAR_NOT_ALLOWED:
            {
                // An expired next war is reset before re-evaluation, so Bodies_GetBodyNeeded reads
                // the manager after the reset.
                if (manager.NextAvailableWar_IsReady)
                {
                    FactionsManager.War war = manager.NextAvailableWar_GetWar();
                    if (war != null)
                    {
                        FactionsManager.War.EState state = war.GetEState();
                        if (state == FactionsManager.War.EState.Expired)
                        {
                            manager.NextAvailableWar_Reset();
                        }
                    }
                }

                CurrentBody = Bodies_GetBodyNeeded();
            } break;

            default:
            {
                //REQUESTING is handled by other block
                if (CurrentBody != EBody.NONE)
                {
                    CurrentBody = Bodies_GetBodyNeeded();
                }
            } break;
        }
    }

    public override void Hide()
    {
        base.Hide();

        // The tab may be hidden while in a loading state, so the indicator is turned off
        // explicitly.
        if (IsLoadingOn())
        {
            HideLoading();
        }

        if (bodies.ContainsKey(CurrentBody))
        {
            bodies[CurrentBody].Hide();
        }

        // Going through the setter hides the current page; REQUESTING and JOINING_WAR have no page
        // to hide.
        CurrentBody = EBody.NONE;

        // Reset so reopening the tab does not land on WAR_OVER_CONFIRMED.
        WarOver_IsWaitingForFinish = false;

        if (factionsBackground != null)
        {
            factionsBackground.SetActive(false);
        }
    }

    public override bool OnBackPressed()
    {
        bool result = false;

        // Returns false when the current state has no page, leaving back handling to the caller.
        FactionsWarBody body = Bodies_GetBody(CurrentBody);
        if (body != null)
        {
            result = body.OnBackPressed();
        }

        return result;
    }

    public void JoinWar_Request(string _sku)
    {
        // The state switches to JOINING_WAR, which shows loading, before the request is sent;
        // Bodies_GetBodyNeeded keeps returning JOINING_WAR while the manager reports a join in
        // progress.
        CurrentBody = EBody.JOINING_WAR;

        InstanceManager.FactionsManager.NextAvailableWar_RequestJoinWar(_sku);
    }

    /// <summary>
    /// While true, Bodies_GetBodyNeeded returns WAR_OVER_CONFIRMED whatever the war data says,
    /// unless a join is in progress; cleared by WarOver_Finish or Hide.
    /// </summary>
    bool WarOver_IsWaitingForFinish { get; set; }
    public void UserWar_NotifyAllRewardsCollected()
    {
        InstanceManager.FactionsManager.UserWar_NotifyAllRewardsCollected();
        WarOver_IsWaitingForFinish = true;
    }

    public void WarOver_Finish()
    {
        // The next Update then picks the state from the manager's data again.
        WarOver_IsWaitingForFinish = false;
    }

    #region BODIES

    EBody CurrentBody
    {
        get
        {
            return currentBody;
        }
        set
        {
            // Assigning the same value does nothing, so Update can assign every frame without
            // re-showing pages.
            if (value != currentBody)
            {
                // The loading indicator is turned off when leaving REQUESTING or JOINING_WAR.
                if (Bodies_RequireLoading(currentBody) && IsLoadingOn())
                {
                    HideLoading();
                }

                FactionsWarBody oldBody = null;
                if (bodies.ContainsKey(currentBody))
                {
                    oldBody = bodies[currentBody];
                }

                FactionsWarBody newBody = null;
                if (bodies.ContainsKey(value))
                {
                    newBody = bodies[value];
                }

                // If both states map to the same page object, it stays visible and only receives
                // SetBody; otherwise the old page hides and the new one gets Show.
                if (oldBody != null && oldBody != newBody)
                {
                    oldBody.Hide();
                }

                // Assigned before the loading check and the page calls so they work on the new
                // state.
                currentBody = value;

                if (Bodies_RequireLoading(currentBody) && !IsLoadingOn())
                {
                    ShowLoading();
                }

                if (newBody != null)
                {
                    if (oldBody == newBody)
                    {
                        newBody.SetBody(currentBody);
                    }
                    else
                    {
                        newBody.Show(currentBody);
                    }
                }
                {
                    // Only JOIN_WAR, JOIN_WAR_NOT_ALLOWED, RUNNING_WAR and WAR_OVER send the
                    // metric; other states leave the flag false so a later qualifying state sends
                    // it.
                    if (!HasOpenMetricBeingSent)
                    {
                        bool shouldSendMetrics = false;
                        MetricsManager.FactionInWar type = MetricsManager.FactionInWar.no;

                        switch (currentBody)
                        {
                            case EBody.JOIN_WAR:                type = MetricsManager.FactionInWar.no;      shouldSendMetrics = true; break;
                            case EBody.JOIN_WAR_NOT_ALLOWED:    type = MetricsManager.FactionInWar.late;    shouldSendMetrics = true; break;
                            case EBody.RUNNING_WAR:             
                            case EBody.WAR_OVER:                type = MetricsManager.FactionInWar.yes;     shouldSendMetrics = true; break;
                        }

                        if (shouldSendMetrics)
                        {
                            // The first-open flag is stored in the user's flags, so only the first
                            // qualifying open ever is reported as the first time.
                            bool isFirstTimeBeingOpen = false;
                            UserData user = InstanceManager.MyUserData;
                            if (user != null)
                            {
                                FlagsData flagsData = user.FlagsData;
                                if (flagsData != null)
                                {
                                    const string factionsWarOpened = "factionsWarsOpened";
                                    if (!flagsData.GetFlagAsBool("default", factionsWarOpened))
                                    {
                                        isFirstTimeBeingOpen = true;
                                        flagsData.SetFlagAsBool("default", factionsWarOpened, true, false);
                                    }
                                }
                            }

                            HasOpenMetricBeingSent = true;
                            InstanceManager.MetricsManager.FactionShowPopup(isFirstTimeBeingOpen, type);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// These states have no page and only show the loading indicator.
    /// </summary>
    bool Bodies_RequireLoading(EBody _body)
    {
        return _body == EBody.REQUESTING || _body == EBody.JOINING_WAR;
    }

    void Bodies_Awake()
    {
        bodies = new Dictionary<EBody, FactionsWarBody>();
        // NONE, REQUESTING and JOINING_WAR are deliberately left out of the map.
        bodies.Add(EBody.JOIN_WAR, joinWarBody);
        bodies.Add(EBody.JOIN_WAR_NOT_ALLOWED, joinWarNotAllowedBody);
        bodies.Add(EBody.RUNNING_WAR, runningWarBody);
        bodies.Add(EBody.WAR_OVER, warOverBody);
        bodies.Add(EBody.WAR_OVER_CONFIRMED, warOverConfirmedBody);
        bodies.Add(EBody.NOT_AVAILABLE_WAR, notAvailableWarBody);

        // Every page starts hidden; entries can be null when a field is left unassigned.
        foreach (var body in bodies)
        {
            if (body.Value != null)
            {
                body.Value.Hide();
            }
        }

        CurrentBody = EBody.NONE;
    }

    void Bodies_Destroy()
    {
        bodies = null;

        joinWarBody = null;
        joinWarNotAllowedBody = null;
        runningWarBody = null;
        warOverBody = null;
        warOverConfirmedBody = null;
        notAvailableWarBody = null;
    }

    /// <summary>
    /// Checks run in priority order: a join in progress, then waiting for finish, then user-war
    /// expired, running, or no war with a next war. Anything unresolved falls back to REQUESTING.
    /// Example: a running user war with an obsolete cache yields REQUESTING when opened, so Update
    /// refreshes it, but stays RUNNING_WAR if that page is already showing.
    /// </summary>
    EBody Bodies_GetBodyNeeded()
    {
        EBody result = EBody.REQUESTING;

        FactionsManager manager = InstanceManager.FactionsManager;
        if (manager.NextAvailableWar_IsJoiningWar)
        {
            result = EBody.JOINING_WAR;
        }
        else
        {
            if (WarOver_IsWaitingForFinish)
            {
                result = EBody.WAR_OVER_CONFIRMED;
            }
            else
            {
                if (manager.UserWar_IsReady)
                {
                    if (manager.UserWar_IsExpired)
                    {
                        result = EBody.WAR_OVER;
                    }
                    else if (manager.UserWar_IsRunning)
                    {
                        if (CurrentBody == EBody.RUNNING_WAR || !manager.UserWar_IsCacheObsolete())
                        {
                            result = EBody.RUNNING_WAR;
                        }
                    }
                    else
                    {
                        if (manager.NextAvailableWar_IsReady)
                        {
                            if (manager.NextAvailableWar_IsRunning)
                            {
                                result = manager.NextAvailableWar_JoinWarIsAllowed() ? EBody.JOIN_WAR : EBody.JOIN_WAR_NOT_ALLOWED;
                            }
                            else
                            {
                                result = EBody.NOT_AVAILABLE_WAR;
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    FactionsWarBody Bodies_GetBody(EBody _value)
    {
        FactionsWarBody result = null;

        // The null check covers calls after Bodies_Destroy has dropped the map.
        if (bodies != null && bodies.ContainsKey(_value))
        {
            result = bodies[_value];
        }

        return result;
    }
    #endregion
}
