/*
 * Runs the city scene's interface: the placed scene buttons, the camera moves between the main
 * view and the hangar, a welcome label, a map overlay, a timed hint that points at the map button,
 * and a step machine that walks the player through several tutorials. ExtendedAwake fetches the
 * shared flow scene controller and resets the map hint. ExtendedStart builds the map controller,
 * registers buttons and event listeners, and enters InitCamera. ExtendedUpdate then ticks the
 * camera state machine, tutorial polling, label timer, map hint and global flow each frame.
 * FlowManager.IsInHangar and currentTutorialStep are the shared state most methods read or change,
 * and tutorial progress arrives through button handlers and callbacks from the flow scene
 * controller.
 */
using System.Collections.Generic;
using UnityEngine;

public class CityUI : UIMonoBehaviour
{    
    /// <summary>
    /// Scene start-up states: the default None holds until Start, InitCamera waits for the city
    /// camera and keeps the interface in minimum mode, and Running keeps the flow task's enabled
    /// flag in step with camera and tutorial activity.
    /// </summary>
    private enum EState
    {
        None,
        InitCamera,
        Running
    }

    /// <summary>
    /// Seconds for the button fades when entering or leaving the hangar; the camera move itself
    /// takes 1 second in OnHangarBtn and OnBackFronHangarBtn.
    /// </summary>
    private const float TRANSITION_DURATION = 0.25f;

    CityCamera cityCamera;
    Popup popup;

    /// <summary>
    /// Every button in this list gets the visibility, enable and fade passes below, whether or not
    /// it is also assigned to one of the named fields.
    /// </summary>
    public List<SSButtonScene> mainButtons = new List<SSButtonScene>();
    public SSButtonScene arenaButton;
    public SSButtonScene hangarButton;
    public SSButtonScene tavernButton;
    public SSButtonScene mapButton;
    public BoxCollider noButtonCollider;
    public AudioClip music;    
    /// <summary>
    /// Set in ExtendedStart from the current node, and left true when there is no node; it decides
    /// whether ship repair states are checked on entry.
    /// </summary>
    bool hasHangar = false;

    public UILabel cityNameLabel;
    /// <summary>
    /// Seconds since the welcome text finished typing; the label is hidden once this passes 2.
    /// </summary>
    float cityNameTimer;
    /// <summary>
    /// Becomes true only after the typewriter reports it is done, so the 2 second countdown starts
    /// after the full text is shown.
    /// </summary>
    bool cityNameStartCount;
    TypewriterEffect cityNameTypeWritter;

    /// <summary>
    /// Remembers an arena request made while in the hangar; OnBackFromHangarDone consumes it once
    /// the camera is back in the main view.
    /// </summary>
    bool needsToOpenArena = false;

    /// <summary>
    /// Armed by OnFlowTasksDone and cleared on the first frame the daily missions data is ready and
    /// a flow scene controller exists, so the completion check runs once per arming.
    /// </summary>
    bool checkDailyMissionsAutoFlow = false;

    FlowSceneController flowSceneController = null;

    ETutorialStep currentTutorialStep = ETutorialStep.None;
    SpeechTask tutorialSpeechTask = null;
    /// <summary>
    /// Countdown in seconds for steps that advance on a timer; SetTutorialStep zeroes it, so only
    /// steps that set it on entry ever time out.
    /// </summary>
    float tutorialTime;
    /// <summary>
    /// Steps are changed only through SetTutorialStep. InHangar, InMap, WaitForArenaFight,
    /// WaitForUserInTavern and WaitForEnterInMainView have no successor in AdvanceTutorialStep and
    /// are left only by callbacks, events or the tutorial ending.
    /// </summary>
    enum ETutorialStep
    {
        None,
        WaitForEnterInMainView,
        GoToHangarAutomatically,
        TeachHangarButton,
        InHangar,
        PresentMap,
        TeachMapButton,
        InMap,
        TeachShopButton,
        TeachArenaButton,
        OpeningArenaRanking,
        ShowArenaRanking,
        PresentArenaRules,
        TeachArenaFightButton,
        WaitForArenaFight,
        CongratsArenaFight,
        FinishArenaTutorial,
        TeachTavernButton,
        WaitForUserInTavern
    }

    WorldMapLightController mapLightController = null;
    public GameObject mapAndNavigationPrefab;

    EState state;

    /// <summary>
    /// Hint state: enabled when the flow manager returns a wait time of zero or more, allowed while
    /// the map button can actually be used, and running while the arrow is shown.
    /// </summary>
    bool leadToMapIsEnabled;
    /// <summary>
    /// Counts down only while the hint is allowed and not yet running; it is refilled from
    /// leadToMapTimeToTrigger each time the hint becomes allowed.
    /// </summary>
    float leadToMapTimeLeftToTrigger;
    float leadToMapTimeToTrigger;
    bool leadToMapIsAllowed;
    bool leadToMapIsRunning;


    #region VIRTUAL_METHODS
    /// <summary>
    /// Fetching the flow scene controller here, before ExtendedStart, means its hangar, post-battle
    /// and open-map callbacks are set up before anything can trigger them.
    /// </summary>
    protected override void ExtendedAwake()
    {
        SetupDefaultUserDataUI();

        LeadToMap_Reset();

        FlowSceneController_Awake();
    }

    /// <summary>
    /// The map controller is created first because OpenMap, which the flow scene controller may
    /// call back, relies on it. The state change to InitCamera comes last, after buttons and ship
    /// states are ready.
    /// </summary>
    protected override void ExtendedStart()
    {
        CreateMapLightController();

        SetupFlowTask(FlowManager.EScene.City);

        // Camera.main is expected to carry a CityCamera; later camera moves and ray casts go
        // through it.
        cityCamera = Camera.main.GetComponent<CityCamera>();
        AntialiasingAsPostEffect antialias = cityCamera.gameObject.GetComponent<AntialiasingAsPostEffect>();
        if (antialias != null)
        {
            // Antialiasing stays on only when the configured factor is above zero.
            antialias.enabled = (InstanceManager.CustomSettings.AntialiasingFactor > 0);
            antialias.mode = AAMode.FXAA3Console;
        }

        EventManager.Instance.AddEventListener(EventManager.EventName.CityUIGoToHangar, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.CityUIGoToArena, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.HangarLeadUserToCity, this);
        

        InstanceManager.AudioManager.MusicCrossFade(music, 0.1f);

        // Each named button is registered only when assigned in the inspector, so an unassigned
        // slot is skipped.
        if (mapButton != null)
        {
            RegisterButtonScene(EButtonSceneId.Map, mapButton);
        }

        if (tavernButton != null)
        {
            RegisterButtonScene(EButtonSceneId.Tavern, tavernButton);
        }

        if (hangarButton != null)
        {
            RegisterButtonScene(EButtonSceneId.Hangar, hangarButton);
        }

        if (arenaButton != null)
        {        
            RegisterButtonScene(EButtonSceneId.Arena, arenaButton);
        }

        // With no node, as when the node string is null or empty, the city is treated as having
        // both a tavern and a hangar and the welcome label stays hidden.
        bool hasTavern = true;
        hasHangar = true;
        string nodeSku = Session.Instance.NodeSku;
        WorldMapManager worldMapManager = InstanceManager.WorldMapManager;
        if (!string.IsNullOrEmpty(nodeSku))
        {
            hasTavern = worldMapManager.HasTavern(nodeSku);
            hasHangar = worldMapManager.HasHangar(nodeSku);           

            FlowManager.EScene scenePrevType = InstanceManager.FlowManager.GetPreviousScene();
            Debug.Log("scenePrevType: "+scenePrevType);
            // The welcome label is shown only on arrival from the world map navigation scene, not
            // when returning from any other scene.
            if (scenePrevType == FlowManager.EScene.WorldMapAndNavigation)            
            {
                ShowCityName();
            }
            else
            {
                HideCityName();
            }
        }
        else
        {
            HideCityName();
        }

        Debug.Log("nodeSku = " + nodeSku + " hasTavern = " + hasTavern + " hasHangar = " + hasHangar);

        UpdateButtonsLook();

        // OnRepair state == IDLE transition if needed:        
        if (hasHangar)
        {
            // Each ship's state is read before and after SetHP; a REPAIRING before and IDLE after
            // means the repair finished while the player was away, so the end is logged locally
            // and sent to the server with the ship's current HP and its time to change state.
            ShipData.EState currentShipState;
            UserData p = InstanceManager.MyUserData;
            foreach (ShipData sd in p.availableShips)
            {
                currentShipState = sd.CurrentState;
                sd.SetHP(sd.currentHP); // refresh CanNotRepair if needed

                if(currentShipState == ShipData.EState.REPAIRING && sd.CurrentState == ShipData.EState.IDLE)
                {
                    sd.Debug_RepairEnd("Changes state to IDLE");// transition REPAIRING -> IDLE
                    InstanceManager.RequestNetwork.RepairShip(sd.sid, sd.currentHP, (int)sd.GetTimeToChageState());                                                            
                }
            }
        }
        // Entering InitCamera disables the flow task and turns on minimum interface mode until
        // UpdateState sees the camera ready.
        SetState(EState.InitCamera);
    }


    /// <summary>
    /// Only arms a flag here; the actual daily missions check waits in ExtendedUpdate until the
    /// missions data reports ready.
    /// </summary>
    protected override void OnFlowTasksDone()
    {
        base.OnFlowTasksDone();

        if (InstanceManager.Config.UseDailyMissions() && InstanceManager.Config.UseDailyMissionsAutoFlow())
        {
            checkDailyMissionsAutoFlow = true;
        }
    }

    /// <summary>
    /// Builds the localized welcome line with the city's name inserted, drops every space followed
    /// by a newline so the text stays on one line, and restarts the typewriter on it. If the label
    /// has no TypewriterEffect, the countdown in ExtendedUpdate never starts and the label stays
    /// shown.
    /// </summary>
    void ShowCityName()
    {
        if (cityNameLabel != null)
        {
            cityNameLabel.gameObject.SetActive(true);
            cityNameLabel.width = 900;
            string cityTidId = InstanceManager.WorldMapManager.GetNodeTidName(Session.Instance.NodeSku);
            if (!string.IsNullOrEmpty(cityTidId))
            {
                string cityWelcome = Localization.ReplaceParameters("TID_UI_CITY_WELCOME", new string[] { Localization.Get(cityTidId) });

                cityWelcome = cityWelcome.Replace(" \n", string.Empty);
                
                cityNameTypeWritter = cityNameLabel.GetComponent<TypewriterEffect>();
                cityNameLabel.text = cityWelcome;
                if (cityNameTypeWritter != null)
                {                    
                    cityNameTypeWritter.Reset(cityWelcome);
                }

                cityNameTimer = 0;
                cityNameStartCount = false;
            }
            else
            {
                Debug.Log("[BUG] Don't exist cityTid for node: "+ Session.Instance.NodeSku);
            }
        }
    }

    void HideCityName()
    {
        if (cityNameLabel != null)
        {
            cityNameLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Listener removal is skipped when no EventManager instance exists. The map controller is
    /// built with new rather than as a component, so its OnDestroy is called by hand here.
    /// </summary>
    protected override void ExtendedOnDestroy()
    {
        if(EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.CityUIGoToHangar, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.CityUIGoToArena, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarLeadUserToCity, this);
        }       

        if(mapLightController != null)
        {
            mapLightController.OnDestroy();
            mapLightController = null;
        }

        cityCamera = null;
        mainButtons = null;
        popup = null;
        arenaButton = null;
        hangarButton = null;
        tavernButton = null;
        mapButton = null;
        noButtonCollider = null;
        music = null;
        cityNameLabel = null;
        cityNameTypeWritter = null;
        tutorialSpeechTask = null;
        mapAndNavigationPrefab = null;
        flowSceneController = null;
    }

    /// <summary>
    /// An arena request made inside the hangar is turned into a return to the city: the flag is set
    /// and HangarLeadUserToCity is sent, which this class also handles by leaving the hangar; the
    /// arena then opens once the camera has arrived.
    /// </summary>
    protected override void ExtendedOnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch(type)
        {
            case EventManager.EventName.CityUIGoToHangar: OnHangarBtn(); break;
            case EventManager.EventName.CityUIGoToArena: if(InstanceManager.FlowManager.IsInHangar) { needsToOpenArena = true; EventManager.Instance.DispatchEvent(EventManager.EventName.HangarLeadUserToCity); } else { OnArenaBtn(); } break;
            case EventManager.EventName.HangarLeadUserToCity: if(InstanceManager.FlowManager.IsInHangar) { OnBackFronHangarBtn(); } break;
        }
    }

    /// <summary>
    /// Order per frame: camera state machine, tutorial polling, welcome label timer, map
    /// controller, keyboard shortcut, daily missions check, map hint, and finally the global flow
    /// when no hangar or popup is in the way.
    /// </summary>
    protected override void ExtendedUpdate()
    {
        UpdateState();

        TutorialUpdate();

        if (cityNameLabel.gameObject.activeSelf && !cityNameStartCount && cityNameTypeWritter != null && cityNameTypeWritter.IsOver())
        {
            cityNameStartCount = true;
        }

        if (cityNameStartCount)
        {
            cityNameTimer += Time.deltaTime;
            // For example, once typing ends the label stays up until the summed deltaTime passes
            // 2, about 2 seconds later.
            if (cityNameTimer > 2f)
            {
                HideCityName();
                cityNameStartCount = false;
            }
        }

        if(mapLightController != null)
        {
            mapLightController.Update();            
        }


        // With keyboard input enabled in the config, H toggles between the hangar and the main
        // view.
        if(InstanceManager.Config.UseKeyboard() && Input.GetKeyDown(KeyCode.H))
        {
            if (InstanceManager.FlowManager.IsInHangar)
            {                
                OnBackFronHangarBtn();
            }
            else
            {                
                OnHangarBtn();
            }
        }

        if (checkDailyMissionsAutoFlow && InstanceManager.DailyMissionsController.IsInformationReady())
        {
            if(flowSceneController != null)
            {
                checkDailyMissionsAutoFlow = false;
                flowSceneController.CheckDailyMissionsCompleted();
            }
        }

        LeadToMap_Update();

        // if we are not in the hangar and not in a popup, update the flow:        
        if (!InstanceManager.FlowManager.IsInHangar && InstanceManager.PopupManager.GetPopupsCount() == 0)
        {            
            InstanceManager.FlowManager.UpdateFlowSafe();
        }
    }
    #endregion

    #region VisibleButtons
    private bool IsButtonIdInThisSettlement(EButtonSceneId id)
    {
        bool result = true;

        switch (id)
        {
            case EButtonSceneId.Hangar: result = hasHangar; break;
            case EButtonSceneId.Tavern:
                result = true;
                string nodeSku = Session.Instance.NodeSku;
                if (!string.IsNullOrEmpty(nodeSku))
                {
                    result = InstanceManager.WorldMapManager.HasTavern(nodeSku);                    
                }
                break;
        }
        return result;
    }

    /// <summary>
    /// Makes every listed button visible unconditionally; which ones can be pressed is decided
    /// separately by UpdateButtonsDisability.
    /// </summary>
    private void UpdateButtonsVisibility()
    {
        int nButtons = mainButtons.Count;
        SSButtonScene s;        
        for (int i = 0; i < nButtons; i++)
        {
            s = mainButtons[i];            
            s.SetIsVisible(true);            
        }
    }

    /// <summary>
    /// In editor mode every button is enabled. Otherwise a button is enabled when the flow manager
    /// reports it unlocked, and the arena button also needs the arena enabled in the config or the
    /// game offline; an unlocked arena with arena disabled while online ends up disabled.
    /// </summary>
    private void UpdateButtonsDisability()
    {
        int nButtons = mainButtons.Count;
        SSButtonScene s;
        FlowManager fm = InstanceManager.FlowManager;
        EButtonSceneId bId;
        bool isEnabled;
        for (int i = 0; i < nButtons; i++)
        {
            s = mainButtons[i];

            bId = GetButtonSceneId(s);

            if (IsEditorModeEnabled())
            {
                isEnabled = true;
            }
            else
            {
                isEnabled = fm.IsButtonUnlocked(bId);

                switch(bId)                
                {
                    case EButtonSceneId.Arena:
                        if(isEnabled)
                        {
                            isEnabled = InstanceManager.Config.IsArenaEnabled() || !InstanceManager.RequestNetwork.IsOnline();
                        }
                        break;
                }
            }

            s.IsEnabled = isEnabled;
        }
    }


    private void UpdateButtonsLook()
    { 
        UpdateButtonsVisibility();
        UpdateButtonsDisability();
    }
    #endregion

    #region LISTENERS

    /// <summary>
    /// Reports the click to the base class before opening the map overlay.
    /// </summary>
    void OnMapBtn()
    {
        NotifyButtonSceneClicked(mapButton);
        OpenMap();
    }

    /// <summary>
    /// Handles a tap that hit no button. With the city camera active, it casts a ray from the last
    /// touch position and reacts only to objects on the Ship or ShipRoom layers: outside the hangar
    /// it goes there if the hangar button is enabled, inside it sends HangarShipTouched. With the
    /// camera inactive, the tap position is forwarded as a UINoButton event instead.
    /// </summary>
    public void OnNoBtn()
    {
        Vector2 clickPos = UICamera.lastTouchPosition;
        if (cityCamera.isActiveAndEnabled)
        {
            Ray ray = cityCamera.GetComponent<Camera>().ScreenPointToRay(new Vector3(clickPos.x, clickPos.y, 0));
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit))
            {
                int layer = hit.collider.gameObject.layer;
                if (layer == LayerMask.NameToLayer("Ship") || layer == LayerMask.NameToLayer("ShipRoom"))
                {
                    if (!InstanceManager.FlowManager.IsInHangar)
                    {
                        if (hangarButton.IsEnabled)
                        {
                            OnHangarBtn();
                        }
                    }
                    else if (InstanceManager.FlowManager.IsInHangar)
                    {
                        EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipTouched);
                    }
                }
            }
        }
        else
        {
            UINoButton ev = new UINoButton();            
            ev.screenPosition = clickPos;
            EventManager.Instance.DispatchEvent(ev);
        }
    }

    /// <summary>
    /// Also reached from the hangar event, the H key, the automatic tutorial step and the flow
    /// scene controller. An open map is closed first so the hangar is not entered underneath it,
    /// and the hangar tutorial step advances before the 1 second camera move starts.
    /// </summary>
    public void OnHangarBtn()
    {
        if (IsMapOpen())
        {
            CloseMap();
        }

        if (currentTutorialStep == ETutorialStep.TeachHangarButton)
        {
            AdvanceTutorialStep();
        }

        NotifyButtonSceneClicked(hangarButton);
        GoToHangar(1f, TRANSITION_DURATION);
    }

    /// <summary>
    /// IsInHangar is set before the camera moves and before HangarStart is sent, so anything
    /// reacting to the event already sees the new state. UpdateState passes zero durations to jump
    /// straight into the hangar when the scene starts there.
    /// </summary>
    private void GoToHangar(float _cameraTransitionTime, float _buttonsTransitionTime)
    {
        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.EnterHangar);

        InstanceManager.FlowManager.IsInHangar = true;

        cityCamera.GotoHangarView(_cameraTransitionTime);
        int nButtons = mainButtons.Count;
        SSButtonScene mainBtn;
        for (int i = 0; i < nButtons; i++)
        {
            mainBtn = mainButtons[i];
            mainBtn.PlayTransitionToInvisible(_buttonsTransitionTime);
        }

        EventManager.Instance.DispatchEvent(EventManager.EventName.HangarStart);        
    }

    /// <summary>
    /// Buttons fade in but are all disabled until the 1 second camera move ends;
    /// OnBackFromHangarDone then applies the real enable rules. Exclamation marks for the city are
    /// also held off for the length of the move.
    /// </summary>
    public void OnBackFronHangarBtn()
    {
        InstanceManager.FlowManager.IsInHangar = false;

        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.EnterCity);

        cityCamera.GotoMainView(1f, new EventDelegate.Callback(OnBackFromHangarDone));

        int nButtons = mainButtons.Count;
        SSButtonScene mainBtn;
        for (int i = 0; i < nButtons; i++)
        {
            mainBtn = mainButtons[i];
            mainBtn.PlayTransitionToVisible(TRANSITION_DURATION);
        }
        UpdateButtonsVisibility();
        SetAllButtonsSceneAreEnabled(false);


        EventManager.Instance.DispatchEvent(EventManager.EventName.HangarEnd);

        HangarToCity_SetExclamationMarksAvailability(false);
    }

    /// <summary>
    /// Runs when the camera reaches the main view: restores button enables, starts the tutorial
    /// that was waiting for this view, shows the exclamation marks again, and opens the arena if
    /// that was requested from inside the hangar.
    /// </summary>
    private void OnBackFromHangarDone()
    {        
        UpdateButtonsDisability();

        if (currentTutorialStep == ETutorialStep.WaitForEnterInMainView && InstanceManager.FlowManager.IsATutorialRunning())
        {
            SetTutorialStep(GetTutorialStepAccordingToTutorialType(InstanceManager.FlowManager.CurrentTutorialType));
        }

        HangarToCity_SetExclamationMarksAvailability(true);

        if(needsToOpenArena)
        {
            needsToOpenArena = false;
            OnArenaBtn();
        }
    }

    /// <summary>
    /// Toggles the three city marks together: hangar icon, map button and daily missions.
    /// </summary>
    void HangarToCity_SetExclamationMarksAvailability(bool _value)
    {
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.CITY_GO_TO_HANGAR_ICON, _value);
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.GO_TO_MAP_BUTTON, _value);
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.DAILY_MISSIONS_MAJOR_UPDATE, _value);
    }

    /// <summary>
    /// Advances the tavern tutorial before the scene change starts, so the step is already
    /// WaitForUserInTavern when leaving.
    /// </summary>
    void OnTavernBtn()
    {
        if (currentTutorialStep == ETutorialStep.TeachTavernButton)
        {
            AdvanceTutorialStep();
        }

        Debug.Log("OnTavernBtn");
        NotifyButtonSceneClicked(tavernButton);
        UISceneController.Instance.FlowStartGoingToScene(FlowManager.EScene.Tavern);
    }

    /// <summary>
    /// Null when there is no flow scene controller; TutorialUpdate polls it to learn when the
    /// ranking popup has opened.
    /// </summary>
    RankingsPopup ArenaRankingPopup
    {
        get
        {
            RankingsPopup result = null;
            if (flowSceneController != null)
            {
                result = flowSceneController.PvP_ArenaRankingPopup;
            }
            return result;
        }
    }


    /// <summary>
    /// The flow scene controller opens the arena and calls back on matchmaking start or cancel. The
    /// tutorial moves on to OpeningArenaRanking, which waits in TutorialUpdate until the ranking
    /// popup exists.
    /// </summary>
    void OnArenaBtn()
    {
        NotifyButtonSceneClicked(arenaButton);
        if (flowSceneController != null)
        {
            flowSceneController.PvP_OnArenaBtn(new EventDelegate.Callback(Arena_OnGoToMatchMaking), new EventDelegate.Callback(Arena_OnCancelMatchMaking));
        }
        if (currentTutorialStep == ETutorialStep.TeachArenaButton)
        {            
            AdvanceTutorialStep();
        }
    }

    /// <summary>
    /// Starting matchmaking during the fight lesson moves the tutorial on to WaitForArenaFight.
    /// </summary>
    void Arena_OnGoToMatchMaking()
    {
        if(currentTutorialStep == ETutorialStep.TeachArenaFightButton)
        {
            AdvanceTutorialStep();
        }
    }

    /// <summary>
    /// Cancelling matchmaking while waiting for the fight sends the tutorial back to the fight
    /// button lesson so it is taught again.
    /// </summary>
    void Arena_OnCancelMatchMaking()
    {
        if (currentTutorialStep == ETutorialStep.WaitForArenaFight)
        {
            SetTutorialStep(ETutorialStep.TeachArenaFightButton);
        }
    }

    /// <summary>
    /// Called by the flow scene controller after a battle; during the arena tutorial it moves to
    /// the congratulation speech.
    /// </summary>
    void Arena__OnResumeFlowAfterBattle()
    {
        if (InstanceManager.FlowManager != null)
        {
            if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachArena)
            {
                SetTutorialStep(ETutorialStep.CongratsArenaFight);
            }
        }
    }
    #endregion

    #region FLOW_SCENE_CONTROLLER
    /// <summary>
    /// Runs at most once per instance and only when a flow manager exists; the controller is given
    /// this scene plus three callbacks: go to hangar, resume after battle and open the map.
    /// </summary>
    void FlowSceneController_Awake()
    {
        if (flowSceneController == null && InstanceManager.FlowManager != null)
        {
            flowSceneController = InstanceManager.FlowManager.GetFlowSceneController();            
            flowSceneController.Setup(FlowManager.EScene.City, new EventDelegate.Callback(OnHangarBtn), new EventDelegate.Callback(Arena__OnResumeFlowAfterBattle), new EventDelegate.Callback(OpenMap));
        }        
    }

    void PvP_OnFight()
    {
        if (flowSceneController != null)
        {
            flowSceneController.PvP_OnFight();
        }
    }

    /// <summary>
    /// Handed to the map controller as its ready-to-sail check; with no flow scene controller
    /// nothing is called, so _onReady is not invoked.
    /// </summary>
    void PvE_CheckIfShipIsReady(EventDelegate.Callback _onReady)
    {
        if (flowSceneController != null)
        {
            flowSceneController.PvE_CheckIfShipIsReadyToFight(_onReady);            
        }
    }
    #endregion

    void OnCloseNoConnectionPopup(Popup _popup)
    {
        _popup.onClosed -= OnCloseNoConnectionPopup;                        
    }

    void OnProfileBtn()
    {
    }

    #region TUTORIAL
    /// <summary>
    /// While a speech plays, scene buttons are deactivated so taps cannot reach them, and they are
    /// reactivated when it ends.
    /// </summary>
    protected override void OnSpeechOn()
    {
        SetAllButtonsSceneAreActive(false);
    }

    protected override void OnSpeechOff()
    {
        SetAllButtonsSceneAreActive(true);
    }

    /// <summary>
    /// Works in two phases: first the leaving step's cleanup, such as returning its speech task to
    /// the task manager and undoing UI locks or popup modes, then the new step's entry actions. The
    /// timer is zeroed between them, so only an entry that sets it gets a timeout.
    /// </summary>
    void SetTutorialStep(ETutorialStep _value)
    {
        switch(currentTutorialStep)
        {
            case ETutorialStep.PresentArenaRules:
            case ETutorialStep.PresentMap:
                if (tutorialSpeechTask != null)
                {
                    InstanceManager.TaskManager.ReturnTask(tutorialSpeechTask);
                    tutorialSpeechTask = null;
                }
                break;
            case ETutorialStep.CongratsArenaFight:
                if (tutorialSpeechTask != null)
                {
                    InstanceManager.TaskManager.ReturnTask(tutorialSpeechTask);
                    tutorialSpeechTask = null;
                }

                if (ArenaRankingPopup != null)
                {
                    ArenaRankingPopup.SetMode(RankingsPopup.EMode.Normal);
                    UISceneController.Instance.UnlockUI();
                }
                break;
            case ETutorialStep.ShowArenaRanking:
                UISceneController.Instance.UnlockUI();
                break;
            case ETutorialStep.TeachArenaFightButton:
                UISceneController.Instance.UnlockUI();
                UISceneController.Instance.UndoUnlockAllGOs();
                break;
        }
        
        currentTutorialStep = _value;
        tutorialTime = 0;

        switch (currentTutorialStep)
        {
            case ETutorialStep.TeachHangarButton:
                TeachButton(EButtonSceneId.Hangar, new EventDelegate.Callback(AdvanceTutorialStep));          
                break;
            case ETutorialStep.TeachMapButton:
                TeachButton(EButtonSceneId.Map, new EventDelegate.Callback(AdvanceTutorialStep));
                break;
            case ETutorialStep.TeachShopButton:                
                {
                    SetAllButtonsSceneAreEnabled(false);       
                }
                break;
            case ETutorialStep.TeachArenaButton:
                InstanceManager.FastNotificationsManager.Launch_FeatureUnlocked_Arena();                
                TeachButton(EButtonSceneId.Arena, null);
                TutorialArena_SetExclamationMarksAvailability(false);
                break;            
            case ETutorialStep.ShowArenaRanking:
                if (ArenaRankingPopup != null)
                {
                    ArenaRankingPopup.SetMode(RankingsPopup.EMode.Locked);
                }
                // Gives the ranking two seconds on screen; TutorialUpdate advances to the rules
                // speech when it runs out.
                tutorialTime = 2;
                break;
            case ETutorialStep.PresentMap:
                // The speech advances the tutorial when it ends; if no speech task is returned the
                // step stays at PresentMap.
                tutorialSpeechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_tutorial_go_to_map", RulesManager.ESpeechPage.P1);
                if (tutorialSpeechTask != null)
                {
                    Mission mainMission = InstanceManager.MyUserData.missionData.GetMainMission();
                    if(mainMission != null)
                    {
                        mainMission.ProcessTags(tutorialSpeechTask);
                    }
                    tutorialSpeechTask.Perform(new EventDelegate.Callback(AdvanceTutorialStep));
                }
                break;
            case ETutorialStep.PresentArenaRules:
                tutorialSpeechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_tutorial_pvp_fight", RulesManager.ESpeechPage.P1);
                if (tutorialSpeechTask != null)
                {
                    tutorialSpeechTask.CurtainType = SpeechPlayerMission.ECurtainType.BlurFade;
                    tutorialSpeechTask.Perform(new EventDelegate.Callback(AdvanceTutorialStep));
                }
                break;
            case ETutorialStep.TeachArenaFightButton:
                if (ArenaRankingPopup != null)
                {
                    ArenaRankingPopup.SetMode(RankingsPopup.EMode.TeachFight);                    
                }
                break;
            case ETutorialStep.WaitForArenaFight:
                if (popup != null)
                {
                }
                break;            
            case ETutorialStep.CongratsArenaFight:
                InstanceManager.FlowManager.PersistFinishTutorial(FlowManager.ETutorialType.TeachArena);
                if (ArenaRankingPopup != null)
                {
                    ArenaRankingPopup.SetMode(RankingsPopup.EMode.Locked);         
                    UISceneController.Instance.LockUI();

                }                
                // The closing speech differs depending on whether the last arena battle was won.
                string contentId = InstanceManager.PvPFlowManager.WasLastBattleAVictory() ? "speech_tutorial_pvp_end" : "speech_tutorial_pvp_end_v2";
                tutorialSpeechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(contentId, RulesManager.ESpeechPage.P1);
                if (tutorialSpeechTask != null)
                {
                    tutorialSpeechTask.CurtainType = SpeechPlayerMission.ECurtainType.BlurFade;
                    tutorialSpeechTask.Perform(new EventDelegate.Callback(AdvanceTutorialStep));
                }
                TutorialArena_SetExclamationMarksAvailability(false);
                break;
            // Finishing the arena tutorial immediately moves to None, which runs no cleanup for
            // this step.
            case ETutorialStep.FinishArenaTutorial:                
                FinishTutorial(FlowManager.ETutorialType.TeachArena);
                TutorialArena_SetExclamationMarksAvailability(true);
                SetTutorialStep(ETutorialStep.None);
                break;
            case ETutorialStep.TeachTavernButton:
                InstanceManager.FastNotificationsManager.Launch_FeatureUnlocked_Tavern();
                TeachButton(EButtonSceneId.Tavern, null);
                TutorialTavern_SetExclamationMarksAvailability(false);
                break;
        }        
    }

    void TutorialArena_SetExclamationMarksAvailability(bool _value)
    {
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.CITY_GO_TO_HANGAR_ICON, _value);
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.GO_TO_MAP_BUTTON, _value);
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.DAILY_MISSIONS_MAJOR_UPDATE, _value);
    }

    /// <summary>
    /// Same as the arena version but leaves the daily missions mark alone.
    /// </summary>
    void TutorialTavern_SetExclamationMarksAvailability(bool _value)
    {
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.CITY_GO_TO_HANGAR_ICON, _value);
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.GO_TO_MAP_BUTTON, _value);
    }

    /// <summary>
    /// Maps each step to its next one; steps with no case here, such as InHangar or
    /// WaitForArenaFight, are left unchanged. For the arena the chain is TeachArenaButton,
    /// OpeningArenaRanking, ShowArenaRanking, PresentArenaRules, TeachArenaFightButton,
    /// WaitForArenaFight. PresentMap moves on only when the running tutorial is TeachMap.
    /// </summary>
    void AdvanceTutorialStep()
    {
        switch(currentTutorialStep)
        {
            case ETutorialStep.GoToHangarAutomatically:
            case ETutorialStep.TeachHangarButton: SetTutorialStep(ETutorialStep.InHangar); break;
            case ETutorialStep.TeachMapButton: SetTutorialStep(ETutorialStep.InMap); break;
            case ETutorialStep.PresentMap:
                {
                    FlowManager.ETutorialType type = InstanceManager.FlowManager.CurrentTutorialType;
                    switch(type)
                    {
                        case FlowManager.ETutorialType.TeachMap: SetTutorialStep(ETutorialStep.TeachMapButton); break;
                    }
                }
                break;
            case ETutorialStep.TeachArenaButton: SetTutorialStep(ETutorialStep.OpeningArenaRanking); break;
            case ETutorialStep.OpeningArenaRanking: SetTutorialStep(ETutorialStep.ShowArenaRanking); break;
            case ETutorialStep.ShowArenaRanking: SetTutorialStep(ETutorialStep.PresentArenaRules); break;
            case ETutorialStep.PresentArenaRules: SetTutorialStep(ETutorialStep.TeachArenaFightButton); break;
            case ETutorialStep.TeachArenaFightButton: SetTutorialStep(ETutorialStep.WaitForArenaFight); break;
            case ETutorialStep.CongratsArenaFight: SetTutorialStep(ETutorialStep.FinishArenaTutorial); break;
            case ETutorialStep.TeachTavernButton: SetTutorialStep(ETutorialStep.WaitForUserInTavern); break;

        }
    }

    /// <summary>
    /// The camera position is settled first: an EditShip tutorial outside the hangar teaches the
    /// hangar button, other hangar tutorials outside it go there automatically, and main view
    /// tutorials started inside the hangar wait for the return. Only when none of these apply is
    /// the step taken from the tutorial type.
    /// </summary>
    protected override void OnTutorialStarted(FlowManager.ETutorialType _tutorialType)
    {
        FlowManager fm = InstanceManager.FlowManager;
        ETutorialStep step = ETutorialStep.None;
        if (_tutorialType == FlowManager.ETutorialType.EditShip && !fm.IsInHangar)
        {
            step = ETutorialStep.TeachHangarButton;
        }
        else if (fm.IsTutorialTypeRelatedToHangar(_tutorialType) && !fm.IsInHangar)
        {
            step = ETutorialStep.GoToHangarAutomatically;
        }
        else if (fm.IsTutorialTypeRelatedToMainView(_tutorialType) && fm.IsInHangar)
        {
            step = ETutorialStep.WaitForEnterInMainView;
        }

        if (step == ETutorialStep.None)
        {
            step = GetTutorialStepAccordingToTutorialType(_tutorialType);
        }

        SetTutorialStep(step);
    }

    /// <summary>
    /// Tutorial types with no case, for example EditShip, return None.
    /// </summary>
    ETutorialStep GetTutorialStepAccordingToTutorialType(FlowManager.ETutorialType _tutorialType)
    {
        ETutorialStep result = ETutorialStep.None;
        switch (_tutorialType)
        {
            case FlowManager.ETutorialType.TeachMap: result = ETutorialStep.PresentMap; break;
            case FlowManager.ETutorialType.TeachShop: result = ETutorialStep.TeachShopButton; break;
            case FlowManager.ETutorialType.TeachArena: result = ETutorialStep.TeachArenaButton;  break;
            case FlowManager.ETutorialType.TeachTavern: result = ETutorialStep.TeachTavernButton;  break;            
        }
        return result;
    }

    /// <summary>
    /// The shop lesson disabled every button, so enables are recomputed when it ends outside the
    /// hangar; inside the hangar the return to the main view recomputes them later.
    /// </summary>
    protected override void OnTutorialFinished(FlowManager.ETutorialType _tutorialType)
    {
        switch (_tutorialType)
        {
            case FlowManager.ETutorialType.TeachShop:
                {
                    if (!InstanceManager.FlowManager.IsInHangar)
                    {                        
                        UpdateButtonsDisability();
                    }
                }
                break;
        }

        SetTutorialStep(ETutorialStep.None);
    }

    /// <summary>
    /// Handles steps that advance by polling rather than by callback: the automatic hangar trip,
    /// waiting for the ranking popup, and the ranking timeout.
    /// </summary>
    void TutorialUpdate()
    {
        if (currentTutorialStep != ETutorialStep.None)
        {
            bool isTutorialTimeOut = false;

            if (tutorialTime > 0)
            {
                tutorialTime -= Time.deltaTime;
                if (tutorialTime <= 0)
                {
                    isTutorialTimeOut = true;
                }
            }

            switch (currentTutorialStep)
            {
                case ETutorialStep.GoToHangarAutomatically:
                    // OnHangarBtn does not advance this step because it only reacts to
                    // TeachHangarButton, so AdvanceTutorialStep is called here to reach InHangar.
                    if (InstanceManager.FlowManager.CurrentTutorialType != FlowManager.ETutorialType.None)
                    {
                        OnHangarBtn();
                        AdvanceTutorialStep();
                    }
                    break;
                case ETutorialStep.OpeningArenaRanking:
                    if (ArenaRankingPopup != null)
                    {
                        AdvanceTutorialStep();
                    }
                    break;
                case ETutorialStep.ShowArenaRanking:
                    if (isTutorialTimeOut)
                    {
                        AdvanceTutorialStep();
                    }
                    break;
            }
        }
    }
    #endregion

    #region MAP    
    /// <summary>
    /// Turning the hint off also stops it running, which hides the arrow.
    /// </summary>
    bool LeadToMapIsEnabled
    {
        get { return leadToMapIsEnabled; }
        set
        {
            if (leadToMapIsEnabled != value)
            {
                leadToMapIsEnabled = value;
                if(!leadToMapIsEnabled)
                {
                    LeadToMapIsRunning = false;
                }
            }
        }
    }

    /// <summary>
    /// Each time the hint becomes allowed again the countdown restarts from the full wait, so any
    /// interruption, such as opening the map, resets the delay.
    /// </summary>
    bool LeadToMapIsAllowed    
    {
        get { return leadToMapIsAllowed; }
        set
        {
            if (leadToMapIsAllowed != value)
            {
                leadToMapIsAllowed = value;
                if(leadToMapIsAllowed)
                {
                    leadToMapTimeLeftToTrigger = leadToMapTimeToTrigger;
                }
            }
        }
    }

    /// <summary>
    /// Starting shows the tutorial arrow on the map button, blinking only when ship customizing is
    /// not allowed and the current ship is at full HP; stopping hides the arrow.
    /// </summary>
    bool LeadToMapIsRunning
    {
        get { return leadToMapIsRunning; }
        set
        {
            if (leadToMapIsRunning != value)
            {
                leadToMapIsRunning = value;
                if (leadToMapIsRunning)
                {
                    bool blink = false;
                    UserData u = InstanceManager.MyUserData;
                    if(InstanceManager.FlowManager != null && !InstanceManager.FlowManager.IsCustomizeShipAllowed() && u.currentShip != null && u.currentShip.currentHP == u.currentShip.GetMaxHP())
                    {
                        blink = true;
                    }
                    TeachButton(EButtonSceneId.Map, null, blink);
                }
                else
                {
                    UISceneController.Instance.HideTutorialArrow();
                }
            }
        }
    }

    /// <summary>
    /// Writes the backing fields directly so no arrow is shown or hidden during reset; the running
    /// flag is not touched here.
    /// </summary>
    void LeadToMap_Reset()
    {
        leadToMapTimeLeftToTrigger = 0;
        leadToMapTimeToTrigger = 0;
        leadToMapIsEnabled = false;
        leadToMapIsAllowed = false;
    }

    /// <summary>
    /// The wait is read from the flow manager every frame, and a negative value turns the hint off.
    /// For example, with a wait of 10 and the map button usable, the countdown starts at 10 and the
    /// arrow appears after about ten seconds. Opening the map makes it not allowed, which hides the
    /// arrow, and closing it restarts the count at 10.
    /// </summary>
    void LeadToMap_Update()
    {
        leadToMapTimeToTrigger = InstanceManager.FlowManager.TimeToWaitBeforeLeadingUserToMap();
        LeadToMapIsEnabled = leadToMapTimeToTrigger >= 0;
        if (LeadToMapIsEnabled)
        {            
            bool mapEnabled = InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.None && !InstanceManager.FlowManager.IsInHangar && cityCamera != null && !cityCamera.IsInTransition() && mapButton != null && mapButton.IsEnabled && mapButton.GetIsVisible() && !IsMapOpen();
            
            if (mapEnabled != LeadToMapIsAllowed)
            {
                LeadToMapIsAllowed = mapEnabled;
            }

            if (LeadToMapIsAllowed)
            {
                if (!LeadToMapIsRunning)
                {
                    leadToMapTimeLeftToTrigger -= Time.deltaTime;
                    if (leadToMapTimeLeftToTrigger <= 0)
                    {
                        LeadToMapIsRunning = true;
                    }
                }
            }
            else
            {
                LeadToMapIsRunning = false;
            }
        }
    }
    #endregion

    #region MAP_INTEGRATION
    /// <summary>
    /// Built once, anchored on this object's transform, with the map prefab and a check for whether
    /// the ship is ready to sail.
    /// </summary>
    void CreateMapLightController()
    {        
        if (mapLightController == null)
        {
            mapLightController = new WorldMapLightController();
            mapLightController.Setup(transform, mapAndNavigationPrefab, new WorldMapLightController.CheckIfShipIsReadyToSail(PvE_CheckIfShipIsReady));
        }        
    }

    /// <summary>
    /// Relies on the controller made in ExtendedStart; OnCloseMap runs when the map is closed.
    /// </summary>
    void OpenMap()
    {
        mapLightController.OpenMap(new EventDelegate.Callback(OnCloseMap));
    }    

    void CloseMap()
    {
        if(mapLightController != null)
        {
            mapLightController.CloseMap();
        }
    }

    /// <summary>
    /// Closing the map during its lesson sends the tutorial back to teaching the map button, so the
    /// hint is shown again.
    /// </summary>
    void OnCloseMap()
    {
        if (currentTutorialStep == ETutorialStep.InMap)
        {            
            SetTutorialStep(ETutorialStep.TeachMapButton);
        }
    }

    bool IsMapOpen()
    {
        return mapLightController != null && mapLightController.IsMapOpen();
    }
    #endregion

    #region STATE_MACHINE
    /// <summary>
    /// Leaving InitCamera turns minimum interface mode off. Entering Running calls UpdateState at
    /// once, so the flow task is brought in line in the same frame.
    /// </summary>
    void SetState(EState _value)
    {
        switch(state)
        {
            case EState.InitCamera: EventManager.Instance.DispatchEvent(EventManager.EventName.UIMinimumModeOff); break;
        }                

        state = _value;

        switch(state)
        {
            case EState.InitCamera: 
                SetFlowTaskIsEnabled(false); 
                EventManager.Instance.DispatchEvent(EventManager.EventName.UIMinimumModeOn); 
                break;
            case EState.Running: 
                UpdateState();
                break;
        }
    }

    void UpdateState()
    {
        switch(state)
        {
            // Waits for the camera to report ready, then jumps with no transition to the hangar or
            // the main view, following the IsInHangar flag kept by the flow manager.
            case EState.InitCamera:
                {
                    if (cityCamera.IsReadyToBeStarted)
                    {
                        if(InstanceManager.FlowManager.IsInHangar)
                        {
                            GoToHangar(0, 0);
                        }
                        else
                        {
                            cityCamera.GotoMainView(0);
                        }                        
                        SetState(EState.Running);
                    }
                }
                break;
            case EState.Running:
                {
                    UISceneController uiSceneController = UISceneController.Instance;
                    if(uiSceneController != null)
                    {                        
                        bool areUIActionsAllowed = uiSceneController.GetFlowTaskIsEnabled();

                        // The flow task is allowed only while the camera is not moving and no
                        // tutorial is running; it is written only when it differs from the current
                        // value.
                        bool shouldTaskBeRunning = !cityCamera.IsInTransition() && !InstanceManager.FlowManager.IsATutorialRunning();

                        if(areUIActionsAllowed != shouldTaskBeRunning)
                        {
                            uiSceneController.SetFlowTaskIsEnabled(shouldTaskBeRunning);
                        }
                    }
                }
                break;
        }
    }
    #endregion
}
