/*
 * Runs the battle's overlay UI: it listens to battle-scene events, spawns a context HUD over each
 * started ship, each non-empty non-special room slot and each started drone, and counts how often
 * each side activates its rooms. Between the countdown or intro tweens and the end of the fight,
 * it gates player input through IsReady and handles the pause and retreat popups. NotifyEndFight
 * starts a coroutine that opens the PvP or PvE results, then the plunder popup, and finally
 * EndBattle. EndBattle either fades back to the scene that started the PvP battle or notifies the
 * world map controller. Tutorial helpers find room buttons by their on-screen HUD order and point
 * arrows, fingers and focus circles at them or at context HUDs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Main battle UI. Sideview of user + enemies ship
/// </summary>
public class ExternalViewUI : MonoBehaviour, EventListener {

    // CONSTANTS -----------------------------------------------
    private const bool USE_MORE_PLUNDER = true;

    // Transitions
    private const float TRANSITION_TO_RESULTS_TIME = 0.3f;
    /// <summary>
    /// Together with the time above, this is the peak alpha of the bottom curtain that
    /// DelayedEndGame fades in before the results popup. That happens only when the local player
    /// did not win and a results popup applies.
    /// </summary>
    private const float TRANSITION_TO_RESULTS_MAX_ALPHA = 0.6f;
    /// <summary>
    /// Tint passed to ShowPopupsCurtainBottom for that defeat curtain; the alpha channel here is 1,
    /// and the visible opacity is capped by the max alpha above.
    /// </summary>
    private static Color TRANSITION_TO_RESULTS_DEFEAT_COLOR = new Color(0.478431372f, 0.0235294118f, 0.0235294118f, 1f);

    // Tutorial Focus
    private const float TUTORIAL_FOCUS_RADIUS = 120f;
    /// <summary>
    /// Added to the world Y of a context HUD's life-and-icon transform when focusing it. A negative
    /// value moves the focus circle below the HUD, e.g. a Y of 1.0 becomes 0.8.
    /// </summary>
    private const float TUTORIAL_FOCUS_CONTEXT_HUD_OFFSET_Y = -0.2f;

    // Main Feedback Text
    private const float MAIN_FEEDBACK_TEXT_TIME = 3f;
    /// <summary>
    /// While true, hazard icons are stored per hazard sku in mainFeedbackIcons and reused. The
    /// feedback controller is told it does not own them, so they live until ClearMainFeedbackIcons
    /// or a replacing StoreMainFeedbackIcon destroys them.
    /// </summary>
    private const bool CACHE_MAIN_FEEDBACK_ICONS = true;



    // ATTRIBUTES ----------------------------------------------
    private Camera m_uiCamera;

    /// <summary>
    /// Parent for every context HUD and every raising-text instance created here.
    /// DestroyAllContextHUDs destroys only the HUDs recorded in contextHUDs; raising texts are not
    /// tracked.
    /// </summary>
    public GameObject slotContextsRoot;
    public GameObject contextHUDPrefab;
    public GameObject raisingTextPrefab;

    /// <summary>
    /// Located in Awake when not assigned in the inspector. Every context HUD binds its tap and
    /// drag-over handlers to it, so it must exist before ShipStart, SlotStart or DroneCommand
    /// events arrive.
    /// </summary>
    private ShipControl shipControl;

    /// <summary>
    /// Countdown panel driven by StartCountdown, SetCountdown and StopCountdown. It is hidden in
    /// Start, and StartCountdown and StopCountdown use it without a null check.
    /// </summary>
    public GameObject countdown;
    public UILabel countdownText;
    public UILabel countdownNumber;

    public GameObject battleUIRoot;
    public GameObject controlRoot;
    public GameObject pauseButtonRoot;
    public GameObject playerInfoRoot;
    public GameObject enemyInfoRoot;


    /// <summary>
    /// Hidden in Awake and by DeactivateControls; StopCountdown slides it in only when
    /// showRetreatBtn is true, which Setup limits to the PvP flow.
    /// </summary>
    public GameObject retreatBtn;
    public GameObject pauseBtn;

    
    public ShipBarsUpdater playerBarsUpdater;
    public ShipBarsUpdater enemyBarsUpdated;

    /// <summary>
    /// Set only in onEndGameEvent by comparing the fight's winner uid with the local uid.
    /// </summary>
    private bool won;
    /// <summary>
    /// Static scale that Awake applies uniformly to battleUIRoot. Because it is read only in Awake,
    /// it must be set before the component awakes, and it is shared by every instance.
    /// </summary>
    public static float rootSize = 1f;

    public GameObject touchBackground;


    /// <summary>
    /// Callback stored by SkipBattle and run by OnSkipBattleDone after the exit steps; Clear drops
    /// it.
    /// </summary>
    private EventDelegate.Callback onSkipBattleDone;
    private Transform specialRoomButtonRoot;
    /// <summary>
    /// Lazy cache of every RoomButton in the scene, special ones included, filled by the
    /// RoomButtons property. The next field caches the filtered, HUD-ordered list. Clear nulls
    /// both, so the next lookup rescans the scene.
    /// </summary>
    private RoomButton[] roomButtons;
    private List<RoomButton> roomButtonsSortedInHud;


    /// <summary>
    /// Created on the first StoreContextHUD call; null means no HUD has been stored since the last
    /// DestroyAllContextHUDs, and every lookup then returns null.
    /// </summary>
    private List<ContextHUD> contextHUDs;
    /// <summary>
    /// Activation count per RoomData for rooms owned by the current player; enemyRoomsUsage counts
    /// every other owner. Both are filled from RoomActivated events and emptied by Clear.
    /// </summary>
    private Dictionary<RoomData, int> roomsUsage = new Dictionary<RoomData, int>();
    private Dictionary<RoomData, int> enemyRoomsUsage = new Dictionary<RoomData, int>();

    // when user click it says yes to play extra plunder, it will be shown after end battle popup
    private bool showExtraPlunder;
    /// <summary>
    /// showRetreatBtn is true only in the PvP flow. showSkull is passed to the plunder popup: it is
    /// set true after a PvE win and false after a PvP win.
    /// </summary>
    private bool showExtraPlunderTutorial;
    private bool showRetreatBtn;
    private bool showSkull;

    public GameObject playerEnergyBar;

    public GameObject aimingObject;
    /// <summary>
    /// One-shot callback set by StartCountdown or StartFight. OnIntroShipControl fires it when the
    /// control-root intro tween finishes, then clears it.
    /// </summary>
    private EventDelegate.Callback onStartFightDone;

    /// <summary>
    /// Full-screen flash textures, disabled in Awake. RoomDestroyedFlash and ShipCollisionFlash
    /// enable them and fade them out.
    /// </summary>
    public UITexture whiteFlash;
    public UITexture redFlash;
    private TopUI topUI;

    /// <summary>
    /// Enemy ship level as text, captured when results are built and passed to the plunder popup;
    /// Awake resets it to null.
    /// </summary>
    private string shipLevelForNewsFeed;

    /// <summary>
    /// Pooled daily-missions task, created on the first PvP EndBattle that has rewards pending and
    /// reused on later calls. OnDestroy clears it and returns it to the TaskManager.
    /// </summary>
    private Task dailyMissionsAutoFlowTask;


    // REFERENCES ----------------------------------------------
    private WorldMapAndNavigationController worldMapAndNavigationController;


    /// <summary>
    /// Built on the first retreat click only and kept afterwards. retreatAccepted is set by the
    /// confirm button and read when that popup or the pause menu closes.
    /// </summary>
    private PopupMessage retreatPopup;
    private bool retreatAccepted;

    // Tutorial stuff

    // - Arrow
    public Transform arrowAnchor;

    // - Finger
    private Transform fingerAnchor;

    // - Speech
    private SpeechTask speechTask;
    /// <summary>
    /// Caller's callback for the current speech; OnSpeechDone invokes it before ClearSpeech returns
    /// the task to the pool.
    /// </summary>
    private EventDelegate.Callback onSpeechDone;

    // - Plunder
    private bool speechExtraPlunderShown;


    // NEW! local share because this could be the last battle or in a chain of stages. We should check before plunder or battle over popup
    private bool shareInPlunderIsAllowed;

    /// <summary>
    /// Plunder popup received from the asynchronous factory call; EnqueuePlunder enqueues this
    /// instance once the pause menu closes.
    /// </summary>
    private PopupPlunder plunder;


    // FADE
    private EFadeReason fadeReason;


    // MAIN FEEDBACK TEXT
    private MainFeedBackTextController mainFeedbackText;
    /// <summary>
    /// Pooled string reused by the tid overload of ShowMainFeedbackText; OnDestroy returns it to
    /// the pool.
    /// </summary>
    private SSString mainFeedbackSSString;
    private Dictionary<string, GameObject> mainFeedbackIcons;



    // AUXILIAR STRUCTURES -------------------------------------
    private enum EFadeReason {
        /// <summary>
        /// Remembered by StartFadeOut and acted on in OnEndFadeOut; None means no action when the
        /// fade finishes.
        /// </summary>
        None = 0,
        GoToSceneThatTriggeredPvPBattle
    }




    // C.L.A.S.S. ----------------------------------------------

    void Awake() {
        // Scales the battle root uniformly, e.g. a rootSize of 0.8 gives (0.8, 0.8, 0.8).
        battleUIRoot.transform.localScale = new Vector3(rootSize, rootSize, rootSize);

        // These four listeners are registered in Awake, before any Start runs; the other five wait
        // until Start. OnDestroy removes all nine.
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipBehaviourStart, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.SlotStart, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipStart, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipsCollision, this, false);

        // The flashes start hidden; each flash method re-enables its texture only for the duration
        // of its fade tween.
        if (whiteFlash != null) {
            whiteFlash.enabled = false;
        }

        if (redFlash != null) {
            redFlash.enabled = false;
        }

        if (shipControl == null) {
            // The scene is searched only when the inspector left shipControl empty; the HUD
            // factory methods below call into it directly.
            shipControl = FindObjectOfType(typeof(ShipControl)) as ShipControl;
        }

        topUI = UnityEngine.Object.FindObjectOfType<TopUI>();
        shipLevelForNewsFeed = null;
        // The retreat button is hidden here without a null check, whereas pauseBtn is checked.
        retreatBtn.SetActive(false);

        if (pauseBtn != null) {
            pauseBtn.SetActive(false);
        }
    }

    /// <summary>
    /// True only when a pause button root is assigned.
    /// </summary>
    private bool ICanShowSettingButton() {
        return pauseButtonRoot != null;
    }

    /// <summary>
    /// Hides the top UI at once in the PvP flow; Setup later dispatches the same event for every
    /// flow.
    /// </summary>
    void Start() {
        if (InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP) {
            EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideTop);
        }

        // The UI camera is taken from a parent object. This assumes the component sits under a
        // Camera, which OnExitSceneTransitionDone and the HUD Follow3D setup also rely on.
        if (m_uiCamera == null) {
            m_uiCamera = gameObject.GetComponentInParent<Camera>();

            UICamera uiCam = m_uiCamera.GetComponent<UICamera>();
            if (uiCam != null) {
                uiCam.raycastAll = true;
            }
        }

        // The remaining event listeners are added here; OnCustomEvent dispatches all of them by
        // event name.
        EventManager.Instance.AddEventListener(EventManager.EventName.DroneCommand, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.RoomActivated, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.RoomDestroyed, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.MissileCommand, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIFadeEvent, this, false);

        if (countdown != null) {
            countdown.SetActive(false);
        }

        // Controls stay hidden until IntroFightControl slides them in from off-screen.
        DeactivateControls();

        if (topUI == null) {
            topUI = UnityEngine.Object.FindObjectOfType<TopUI>();
        }

        // Loads and parents the main feedback text controller. If the prefab is missing, every
        // feedback text call becomes a no-op.
        GetMainFeedBackText();
    }

    /// <summary>
    /// Listeners are removed only while the EventManager singleton still exists, because it may
    /// already be gone when the scene unloads. References are then dropped and pooled objects
    /// returned.
    /// </summary>
    void OnDestroy() {
        // Remove Events
        if (EventManager.Instance != null) {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipBehaviourStart, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SlotStart, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipStart, this);

            EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneCommand, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomActivated, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomDestroyed, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.MissileCommand, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIFadeEvent, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipsCollision, this);
        }

        // Clear references
        m_uiCamera = null;

        slotContextsRoot = null;
        contextHUDPrefab = null;
        raisingTextPrefab = null;

        shipControl = null;

        countdown = null;
        countdownText = null;
        countdownNumber = null;

        battleUIRoot = null;
        controlRoot = null;
        pauseButtonRoot = null;
        playerInfoRoot = null;
        enemyInfoRoot = null;

        retreatBtn = null;
        pauseBtn = null;

        playerBarsUpdater = null;
        enemyBarsUpdated = null;

        roomsUsage = null;
        enemyRoomsUsage = null;

        touchBackground = null;

        onSkipBattleDone = null;
        specialRoomButtonRoot = null;
        roomButtons = null;
        roomButtonsSortedInHud = null;

        // shipControl is already null at this point, so DestroyAllContextHUDs skips its
        // tap-handler unsubscription here and only clears drag-over delegates and destroys the HUD
        // objects.
        DestroyAllContextHUDs();
        specialRoomButtonRoot = null;

        playerEnergyBar = null;

        aimingObject = null;

        onStartFightDone = null;

        whiteFlash = null;
        redFlash = null;

        topUI = null;
        retreatPopup = null;

        arrowAnchor = null;

        mainFeedbackText = null;
        // Returns the pooled string before dropping the reference, so a later
        // GetMainFeedbackSSString on this component would take a fresh one.
        if (mainFeedbackSSString != null) {
            SSString.ReturnSSString(mainFeedbackSSString);
            mainFeedbackSSString = null;
        }

        plunder = null;

        ClearSpeech();
        ClearMainFeedbackIcons();

        // The task is cleared first and returned to the pool only if the TaskManager still exists;
        // the field is nulled either way.
        if (dailyMissionsAutoFlowTask != null) {
            dailyMissionsAutoFlowTask.Clear();
            if (InstanceManager.TaskManager != null) {
                InstanceManager.TaskManager.ReturnTask(dailyMissionsAutoFlowTask);
            }
            dailyMissionsAutoFlowTask = null;
        }
    }

    /// <summary>
    /// Hides every battle control group. When a pause root exists, the top UI's settings button is
    /// shown in its place until the intro brings the in-battle pause back.
    /// </summary>
    private void DeactivateControls() {
        if (controlRoot != null) {
            controlRoot.SetActive(false);
        }
        if (pauseButtonRoot != null) {
            pauseButtonRoot.SetActive(false);

            if (topUI != null) {
                topUI.SetSettingsIsVisible(true);
            }
        }
        if (playerInfoRoot != null) {
            playerInfoRoot.SetActive(false);
        }
        if (enemyInfoRoot != null) {
            enemyInfoRoot.SetActive(false);
        }

        if (retreatBtn != null) {
            retreatBtn.SetActive(false);
        }

        if (pauseBtn != null) {
            pauseBtn.SetActive(false);
        }
    }

    /// <summary>
    /// Stores the plunder flags for later results. The retreat option survives only in the PvP
    /// flow: Setup(false, false, true) in PvE leaves showRetreatBtn false.
    /// </summary>
    public void Setup(bool _showExtraPlunder, bool _showExtraPlunderTutorial, bool _showRetreatBtn) {
        EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideTop);

        showExtraPlunder = _showExtraPlunder;
        showExtraPlunderTutorial = _showExtraPlunderTutorial;

        showRetreatBtn = _showRetreatBtn && InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP;

        IsReady = false;
    }

    /// <summary>
    /// Input gate read outside this code. It is false from Setup, Clear, pause, a retreat click and
    /// the end of the fight. It becomes true when the intro tween completes or when the pause menu
    /// or retreat popup closes without a confirmed retreat.
    /// </summary>
    public bool IsReady { get; set; }

    /// <summary>
    /// Resets the UI for another battle. It destroys the HUDs, re-shows battleUIRoot (which
    /// DelayedEndGame hid), hides the controls, empties the room button containers and the special
    /// dots, clears the bars, and drops the cached buttons and usage counts.
    /// </summary>
    public void Clear() {
        DestroyAllContextHUDs();

        battleUIRoot.SetActive(true);

        DeactivateControls();

        if (controlRoot != null) {
            Transform buttonsRoot = controlRoot.transform.FindChild("ButtonsRoot");
            if (buttonsRoot != null) {
                // Only the grandchildren are destroyed: each direct child of ButtonsRoot stays as
                // a slot container, and only the buttons inside it are removed.
                int n = buttonsRoot.childCount;
                for (int i = 0; i < n; i++) {
                    NGUITools.DestroyAllChildren(buttonsRoot.GetChild(i), false);
                }
            }

            Transform specialDotsRoot = SpecialRoomButtonRoot;
            if (specialDotsRoot != null) {
                NGUITools.DestroyAllChildren(specialDotsRoot, false);
            }
        }

        if (playerBarsUpdater != null) {
            playerBarsUpdater.Clear();
        }

        if (enemyBarsUpdated != null) {
            enemyBarsUpdated.Clear();
        }

        IsReady = false;

        onSkipBattleDone = null;
        roomButtons = null;
        roomButtonsSortedInHud = null;

        roomsUsage.Clear();
        enemyRoomsUsage.Clear();
    }

    /// <summary>
    /// Looks up and caches the SpecialButtonRoot child of controlRoot on first use; it stays null
    /// while controlRoot is null or has no such child.
    /// </summary>
    private Transform SpecialRoomButtonRoot {
        get {
            if (specialRoomButtonRoot == null && controlRoot != null) {
                if (controlRoot != null) {
                    specialRoomButtonRoot = controlRoot.transform.FindChild("SpecialButtonRoot");
                }
            }
            return specialRoomButtonRoot;
        }
    }

    /// <summary>
    /// Shows or hides the special room button container; nothing happens if the container cannot be
    /// found.
    /// </summary>
    public void SetSpecialRoomIsVisible(bool _value) {
        Transform t = SpecialRoomButtonRoot;
        if (t != null) {
            NGUITools.SetActiveSelf(t.gameObject, _value);
        }
    }

    /// <summary>
    /// True when uid equals the local network uid.
    /// </summary>
    private bool IsMe(long uid) {
        return uid == InstanceManager.RequestNetwork.i_uid;
    }


    /// <summary>
    /// Returns false only for reason 2 (retreat) outside the PvP flow; winner is not consulted. For
    /// example, reason 2 in PvE gives false, so the end-of-fight path skips the wait, the curtain
    /// and the popup and goes straight to EndBattle.
    /// </summary>
    bool NeedsToShowPopupResults(int reason, long winner) {
        bool ret = true;

        if (reason == 2) {  // RETREAT
            if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP) {
                ret = false;
            }
        }

        return ret;
    }

    /// <summary>
    /// Coroutine started by NotifyEndFight. It hides the battle UI at once, waits 4 seconds when
    /// results will be shown, plays the defeat curtain when the local player lost, and then hands
    /// over to onEndGameEvent.
    /// </summary>
    IEnumerator DelayedEndGame(int reason, long winner, SceneManager.PvPPlayerInfo pvpUserInfo, SceneManager.PvPPlayerInfo pvpRivalInfo) {
        // Hide battle UI
        battleUIRoot.SetActive(false);

        // With a PvE retreat, nothing before onEndGameEvent yields, so the whole coroutine
        // completes inside the StartCoroutine call.
        if (NeedsToShowPopupResults(reason, winner)) {
            yield return new WaitForSeconds(4f);
        }

        // Apply interrogation flash, when defeated
        if (winner != InstanceManager.RequestNetwork.i_uid) {
            // The curtain is shown only when the player lost and results apply. The loop polls the
            // completion flag once per frame until the curtain callback sets it.
            if (NeedsToShowPopupResults(reason, winner)) {
                bool isDone = false;
                UISceneController.Instance.ShowPopupsCurtainBottom(TRANSITION_TO_RESULTS_DEFEAT_COLOR, TRANSITION_TO_RESULTS_TIME, TRANSITION_TO_RESULTS_MAX_ALPHA, () => { isDone = true; });
                while (!isDone) {
                    yield return null;
                }
            }
        }

        // Open end battle popup
        onEndGameEvent(reason, winner, pvpUserInfo, pvpRivalInfo);
    }

    /// <summary>
    /// Scans the whole scene once and caches the result until Clear. Buttons created after the
    /// first access are not seen, and special buttons are included.
    /// </summary>
    private RoomButton[] RoomButtons {
        get {
            if (roomButtons == null) {
                // We get the context here to avoid data searching when not needed
                roomButtons = FindObjectsOfType<RoomButton>();
            }
            return roomButtons;
        }
    }

    /// <summary>
    /// Records the outcome and the enemy level, then branches. PvP opens the ranked results popup.
    /// PvE either shows the epic-battle share popup, whose close callback shows the results, or
    /// asks the world map controller for results directly. When no results apply, the battle ends
    /// at once.
    /// </summary>
    void onEndGameEvent(int reason, long winner, SceneManager.PvPPlayerInfo pvpUserInfo, SceneManager.PvPPlayerInfo pvpRivalInfo) {
        if (NeedsToShowPopupResults(reason, winner)) {
            if (winner == InstanceManager.RequestNetwork.i_uid) {
                won = true;
            } else {
                won = false;
            }

            // The ship is looked up as the enemy of the local uid, so the level recorded is the
            // opponent's.
            ShipController enemyCtrl = InstanceManager.CurrentSceneManager.GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
            if (enemyCtrl != null) {
                shipLevelForNewsFeed = enemyCtrl.model.shipData.level.ToString();
            }

            if (InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP) {
                OpenPopupPvPBattleResults(won, reason, pvpUserInfo, pvpRivalInfo);
            } else {
                // When the share popup is shown, the results call is deferred to
                // OnEveryPlayHypeDone rather than made here, so the results appear only once.
                bool battleResultsPopupHasNotBeenShown = true;

                if (won && NeedsToShowEveryPlayHype()) {
                    battleResultsPopupHasNotBeenShown = false;

                    // Show some hype for the victory!
                    ShowEveryPlayHype();
                }

                if (battleResultsPopupHasNotBeenShown) {
                    if (worldMapAndNavigationController != null) {
                        worldMapAndNavigationController.Battle_ShowResults();
                    }
                }
            }
        } else {
            EndBattle();
        }
    }

    /// <summary>
    /// True only when sharing in battle is configured, recording is enabled, the feature is
    /// unlocked, the fight manager has an epic condition state, and that state's result is anything
    /// other than NON_EPIC.
    /// </summary>
    bool NeedsToShowEveryPlayHype() {
        if (InstanceManager.Config.UseShareInBattle() && RecordingManager.Instance.IsRecordingEnabled) {
            if (InstanceManager.FlowManager.IsShowEveryPlayUnlocked()) {
                PvPFightManager pvpFightManager = FindObjectOfType<PvPFightManager>();
                if (pvpFightManager.GetEpicBattleConditionState() != null) {
                    return (pvpFightManager.GetEpicBattleConditionState().GetResult() != BattleCondition.eResult.NON_EPIC);
                }
            }
        }

        return false;
    }

    // Opens Epic Battle popup if condition is met
    public void ShowEveryPlayHype() {
        // Builds the share popup from the recording thumbnail and the epic result's text id;
        // closing it runs OnEveryPlayHypeDone.
        PvPFightManager pvpFightManager = FindObjectOfType<PvPFightManager>();
        PopupEveryplay recordingPopup;
        recordingPopup = InstanceManager.PopupFactory.GetEveryplaySharePopup(RecordingManager.Instance.GetThumbnailTexture(), pvpFightManager.GetEpicBattleConditionState().GetResultTid(), OnEveryPlayHypeDone);
        InstanceManager.PopupManager.EnqueuePopup(recordingPopup);
    }

    /// <summary>
    /// Asks for PvE results once the share popup closes, guarded against a missing controller,
    /// missing user data or the PvP flow.
    /// </summary>
    void OnEveryPlayHypeDone(Popup _popup) {
        if (worldMapAndNavigationController != null && InstanceManager.MyUserData != null && InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP) {
            worldMapAndNavigationController.Battle_ShowResults();
        }
    }

    /// <summary>
    /// PvE entry point. A win resets the plunders used and opens the plunder popup with the skull
    /// shown. A loss enqueues the PvE results popup, whose close ends the battle. The top UI is
    /// shown in both cases because showLightsAndSound is never set false.
    /// </summary>
    public void ShowPvEResults(bool _won, ShipData enemyShip, bool _showExtraPlunder, bool _showExtraPlunderTutorial, bool _shareIsAllowed) {
        showExtraPlunder = _showExtraPlunder;
        showExtraPlunderTutorial = _showExtraPlunderTutorial;

        shipLevelForNewsFeed = enemyShip.level.ToString();

        bool showLightsAndSound = true;
        if (_won) {
            showSkull = true;
            InstanceManager.PlunderManager.ResetPlundersUsed();
            ShowPlunderPopup(showExtraPlunder || showExtraPlunderTutorial, _shareIsAllowed);
        } else {
            PopupPvEBattleResults pvpResultPopup = InstanceManager.PopupFactory.GetPopupPvEBattleResults();

            if (pvpResultPopup != null) {
                pvpResultPopup.onClosed += OnClosePopupPveBattleResult;

                // Every room each side activated is passed here, in dictionary order, unlike the
                // PvP popup, which gets only the three most used.
                List<RoomData> roomDataList = new List<RoomData>(roomsUsage.Keys);
                pvpResultPopup.SetPlayer1ShipInfo(InstanceManager.MyUserData.currentShip, roomDataList);

                roomDataList = new List<RoomData>(enemyRoomsUsage.Keys);
                pvpResultPopup.SetPlayer2ShipInfo(enemyShip, roomDataList);

                pvpResultPopup.SetupDefeat();

                InstanceManager.PopupManager.EnqueuePopup(pvpResultPopup);
            }
        }

        if (showLightsAndSound) {
            EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowTop);
        }
    }

    /// <summary>
    /// Unsubscribes itself first, so each popup ends the battle once.
    /// </summary>
    void OnClosePopupPveBattleResult(Popup p) {
        p.onClosed -= OnClosePopupPveBattleResult;
        EndBattle();
    }

    /// <summary>
    /// Picks up to _amount non-special rooms by descending use. The strict &gt; keeps the
    /// first-enumerated room on ties, and the -1 start lets a zero count qualify. For {A:5, B:2,
    /// C:5}, an amount of 3 gives [A, C, B].
    /// </summary>
    private List<RoomData> GetMostUsedRooms(Dictionary<RoomData, int> _rooms, int _amount) {
        List<RoomData> ret = new List<RoomData>();

        if (_rooms != null) {
            if (_rooms.Count < _amount) {
                _amount = _rooms.Count;
            }

            // Each pass adds at most one room. Passes that find only special or already-chosen
            // rooms still count down, so {A:1, S(special):4} with an amount of 3 is capped to 2
            // passes and returns [A].
            while (_amount > 0) {
                int mostUsedRoomCount = -1;
                RoomData mostUsedRoomData = null;

                foreach (RoomData rd in _rooms.Keys) {
                    if (_rooms[rd] > mostUsedRoomCount) {
                        if (!ret.Contains(rd)) {
                            if (!rd.IsSpecial()) {
                                mostUsedRoomCount = _rooms[rd];
                                mostUsedRoomData = rd;
                            }
                        }
                    }
                }

                if (mostUsedRoomData != null) {
                    ret.Add(mostUsedRoomData);
                }

                --_amount;
            }
        }

        return ret;
    }

    /// <summary>
    /// Fills the PvP results popup with both players' identity, ship, top three rooms, rank and
    /// score, then sets it up as a victory or a defeat with the mapped reason and enqueues it.
    /// </summary>
    private void OpenPopupPvPBattleResults(bool won, int _reason, SceneManager.PvPPlayerInfo pvpUserInfo, SceneManager.PvPPlayerInfo pvpRivalInfo) {
        PopupPvPBattleResults pvpResultPopup = InstanceManager.PopupFactory.GetPopupPvPBattleResults();

        // Player info
        string facebookId = string.Empty;
        // The player's social user id comes from the login platform on one build platform,
        // otherwise from the social manager when logged in. If neither applies, it stays an empty
        // string.
        if (BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK) {
            facebookId = LoginPlatform.Instance.GetUserId();
        } else {
            if (InstanceManager.SocialPlatfomsManager.IsLoggedIn()) {
                facebookId = InstanceManager.SocialPlatfomsManager.GetUserId();
            }
        }

        string name = InstanceManager.MyUserData.userName;
        ShipData shipData = InstanceManager.MyUserData.currentShip;

        pvpResultPopup.SetPlayer1Info(name, facebookId);
        pvpResultPopup.SetPlayer1ShipInfo(shipData, GetMostUsedRooms(roomsUsage, 3));

        if (pvpUserInfo != null) {
            // Player rank
            pvpResultPopup.SetPlayer1Rank(pvpUserInfo.GetRank(), pvpUserInfo.HasPromoted(), pvpUserInfo.HasDemoted());

            // Player score
            pvpResultPopup.SetPlayer1Score(pvpUserInfo.GetCurrentScore(), pvpUserInfo.GetDeltaScore());
        }

        //Enemy player info
        PvPFlowManager.EnemyPlayerConfig enemyConfig = InstanceManager.PvPFlowManager.enemyPlayerConfig;
        facebookId = enemyConfig.facebookId;
        name = enemyConfig.name;

        shipData = enemyConfig.ship;
        pvpResultPopup.SetPlayer2Info(name, facebookId, enemyConfig.pictureUrl);
        pvpResultPopup.SetPlayer2ShipInfo(shipData, GetMostUsedRooms(enemyRoomsUsage, 3));

        if (pvpRivalInfo != null) {
            // Enemy rank
            pvpResultPopup.SetPlayer2Rank(pvpRivalInfo.GetRank(), pvpRivalInfo.HasPromoted(), pvpRivalInfo.HasDemoted());

            // Enemy score
            pvpResultPopup.SetPlayer2Score(pvpRivalInfo.GetCurrentScore(), pvpRivalInfo.GetDeltaScore());
        }

        // Maps the numeric end reason: 2 becomes Retreat, 3 becomes Disconnected, and any other
        // value, such as 1, stays KO.
        PopupPvPBattleResults.EReason reason = PopupPvPBattleResults.EReason.KO;

        switch(_reason) {
            case 2:     // RETREAT
                reason = PopupPvPBattleResults.EReason.Retreat;
                break;
            case 3:     // DISCONNECTED
                reason = PopupPvPBattleResults.EReason.Disconnected;
                break;
        }

        if (won) {
            string endOfBattleWonRawTransaction = null;
            // The league bonus transaction is requested only for a real (non-fake) PvP match while
            // the league manager is in its fighting state.
            if (!InstanceManager.PvPFlowManager.IsFakePvP && InstanceManager.LeaguesManager.GetState() == LeaguesManager.EState.FIGHTING_IN_A_LEAGUE) {
                endOfBattleWonRawTransaction = InstanceManager.LeaguesManager.GetBonusRawTransactionOfEndOfBattleWon();
            }

            long scoreEarned = 0;
            string factionSku = null;
            FactionsManager fm = InstanceManager.FactionsManager;
            if (InstanceManager.Config.IsFactionsEnabled() && fm != null) {
                if (fm.UserWar_IsRunning) {
                    // The faction score earned is the war score now minus the snapshot from
                    // PrepareFactionWar. For example, 1350 - 1200 = 150. A zero or negative
                    // difference is reported as 0 with no faction sku.
                    scoreEarned = fm.UserWar_GetWar().UserScore - UserFactionScoreBeforeBattle;
                    if (scoreEarned > 0) {
                        factionSku = fm.UserWar_GetWar().UserFactionSku;
                        // If the rank level rose against the snapshot (say 3 before, 4 now), the
                        // sku is kept so the rank-up notification runs after the popup closes. A
                        // snapshot of -1 makes any level of 0 or more count as a rise.
                        if (fm.Profile_GetFactionRankLevel(factionSku) - UserFactionRankLevelBeforeBattle > 0) {
                            UserFactionSkuToShowRankLevelUp = factionSku;
                        }
                    } else {
                        scoreEarned = 0;
                    }
                }
            }

            pvpResultPopup.SetupVictory(reason, endOfBattleWonRawTransaction, scoreEarned, factionSku);

            // The top UI is shown only when a league bonus transaction exists, presumably so the
            // added currency is visible.
            if (!string.IsNullOrEmpty(endOfBattleWonRawTransaction)) {
                EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowTop);
            }
        } else {
            pvpResultPopup.SetupDefeat(reason);
        }

        // Plain assignment replaces any handlers already on the popup, whereas the PvE popup and
        // the pause menu use +=.
        pvpResultPopup.onClosed = OnPopupPvPBattleResultsClosed;
        InstanceManager.PopupManager.EnqueuePopup(pvpResultPopup);
    }

    /// <summary>
    /// A victory opens the plunder popup with sharing allowed and no skull; a defeat ends the
    /// battle. Afterwards, a pending faction rank-up notification is launched once and its sku
    /// cleared, whichever way the popup closed.
    /// </summary>
    void OnPopupPvPBattleResultsClosed(Popup popup) {
        if (popup != null) {
            PopupPvPBattleResults popupPvPBattleResults = popup as PopupPvPBattleResults;
            if (popupPvPBattleResults != null) {
                if (popupPvPBattleResults.IsVictory) {
                    if (InstanceManager.PlunderManager != null) {
                        showSkull = false;
                        InstanceManager.PlunderManager.ResetPlundersUsed();
                        shareInPlunderIsAllowed = true;
                        ShowPlunderPopup(showExtraPlunder || showExtraPlunderTutorial, shareInPlunderIsAllowed);
                        EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowTop);
                    }
                } else {
                    EndBattle();
                }

                popupPvPBattleResults = null;
            }
        }

        FactionsManager fm = InstanceManager.FactionsManager;
        if (InstanceManager.Config.IsFactionsEnabled() && !string.IsNullOrEmpty(UserFactionSkuToShowRankLevelUp) && fm != null) {
            InstanceManager.FastNotificationsManager.Launch_FactionsRankLevelUp(UserFactionSkuToShowRankLevelUp, fm.Profile_GetFactionRankLevel(UserFactionSkuToShowRankLevelUp));
            UserFactionSkuToShowRankLevelUp = null;
        }
    }

    /// <summary>
    /// Shared exit steps for skip and the end of PvP: restore NGUI input on the UI camera, drop the
    /// real-time connection, and put the user back in hangar mode.
    /// </summary>
    void OnExitSceneTransitionDone() {
        // Restore UICamera events
        UICamera uiCam = m_uiCamera.GetComponent<UICamera>();
        if (uiCam != null) {
            uiCam.EnableAllInput();
        }

        if (RealTimeNetwork.Instance != null) {
            RealTimeNetwork.Instance.Disconnect();
        }

        if (InstanceManager.MyUserData != null) {
            InstanceManager.MyUserData.mode = UserData.EGameMode.HANGAR;
        }
    }

    /// <summary>
    /// Runs the exit steps before the caller's callback, so the callback sees the hangar mode and
    /// the disconnected network.
    /// </summary>
    void OnSkipBattleDone() {
        OnExitSceneTransitionDone();

        if (onSkipBattleDone != null) {
            onSkipBattleDone();
        }
    }

    /// <summary>
    /// Blocks input, closes an open retreat confirmation, switches the pause menu to map mode,
    /// starts the results coroutine and updates the local win and loss totals.
    /// </summary>
    public void NotifyEndFight(EndFight ef) {
        IsReady = false;

        if (retreatPopup != null && !retreatPopup.IsClosed()) {
            retreatPopup.Close(false);
        }

        if (topUI != null) {
            topUI.SetPauseMenuMode(SettingsUI.EMode.Map);
        }

        // StartCoroutine runs DelayedEndGame up to its first yield immediately. When no results
        // apply, the whole path, including EndBattle, finishes before the totals below are
        // updated.
        StartCoroutine(DelayedEndGame(ef.reason, ef.winner, ef.pvpUserInfo, ef.pvpRivalInfo));

        // Any winner other than the local uid counts as a loss, including disconnects and
        // retreats.
        if (ef.winner == InstanceManager.RequestNetwork.i_uid) {
            InstanceManager.MyUserData.totalWins++;
        } else {
            InstanceManager.MyUserData.totalLosses++;
        }
    }


    /// <summary>
    /// Routes every subscribed event by name; each branch casts the event to its concrete type.
    /// </summary>
    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
        switch (type) {
            case EventManager.EventName.ShipBehaviourStart:
            {
                ShipControllerStart shipStart = (ShipControllerStart)ev;
                if (shipStart.ship.model.owner == InstanceManager.RequestNetwork.i_uid) {
                }
            }
            break;
            case EventManager.EventName.ShipStart: {
                ShipStart shipStart = (ShipStart)ev;
                CreateShipContextHUD(shipStart.ship);
                break;
            }
            case EventManager.EventName.SlotStart: {
                SlotStart startSlot = (SlotStart)ev;
                // Slot HUDs are created only for slots that have a room view whose room is neither
                // EMPTY nor special.
                if (startSlot.slot.roomView != null && startSlot.slot.roomView.model.roomData.type != RoomData.ERoomType.EMPTY && !startSlot.slot.roomView.model.IsSpecial()) {
                    CreateSlotContextHUD(startSlot.slot);
                }
                break;
            }
            case EventManager.EventName.DroneCommand: {
                DroneCommand dc = (DroneCommand)ev;
                // Only the "start" command creates a drone HUD; other drone commands are ignored
                // here.
                if (dc.command == "start") {
                    CreateDroneContextHUD(dc.drone);
                }
                break;
            }
            case EventManager.EventName.RoomActivated: {
                RoomActivated ra = (RoomActivated)ev;
                RoomData rd = ra.room.model.roomData;
                // Ownership is compared with the scene manager's current player id, not the
                // network uid used elsewhere in this class.
                if (InstanceManager.CurrentSceneManager.GetCurrentPlayerId() == ra.room.model.owner) {
                    if (!roomsUsage.ContainsKey(rd)) {
                        roomsUsage.Add(rd, 0);
                    }
                    // A first activation creates the entry at 0 and then increments it, so one
                    // activation records 1.
                    roomsUsage[rd]++;
                } else {
                    if (!enemyRoomsUsage.ContainsKey(rd)) {
                        enemyRoomsUsage.Add(rd, 0);
                    }
                    enemyRoomsUsage[rd]++;
                }

                break;
            }
            case EventManager.EventName.MissileCommand: {
                MissileCommand mc = (MissileCommand)ev;
                switch (mc.command) {
                    case MissileCommand.ECommand.BLOCKED:
                        if (Camera.main != null) {
                            // The missile's world position is projected through the main camera to
                            // screen space and back through the UI camera, so the raising text
                            // appears over the missile. Nothing is shown when there is no main
                            // camera.
                            GameObject cont = NGUITools.AddChild(slotContextsRoot, raisingTextPrefab);
                            // note that the screenPos Z coordinate will be used for a distance from the camera for a world point
                        Vector2 screenPos = Camera.main.WorldToScreenPoint(mc.missile.transform.position);
                            cont.transform.position = m_uiCamera.ScreenToWorldPoint(screenPos);
                            RaisingText raising = cont.GetComponent<RaisingText>();
                            raising.SetMode(RaisingText.Mode.BLOCKED);
                        }
                        break;
                    case MissileCommand.ECommand.INTERCEPTED:
                        if (Camera.main != null) {
                            GameObject cont = NGUITools.AddChild(slotContextsRoot, raisingTextPrefab);
                            // note that the screenPos Z coordinate will be used for a distance from the camera for a world point
                        Vector2 screenPos = Camera.main.WorldToScreenPoint(mc.missile.transform.position);
                            cont.transform.position = m_uiCamera.ScreenToWorldPoint(screenPos);
                            RaisingText raising = cont.GetComponent<RaisingText>();
                            raising.SetMode(RaisingText.Mode.INTERCEPTED);
                        }
                        break;
                    case MissileCommand.ECommand.MISSED:
                        if (Camera.main != null) {
                            GameObject cont = NGUITools.AddChild(slotContextsRoot, raisingTextPrefab);
                            // note that the screenPos Z coordinate will be used for a distance from the camera for a world point
                        Vector2 screenPos = Camera.main.WorldToScreenPoint(mc.missile.transform.position);
                            cont.transform.position = m_uiCamera.ScreenToWorldPoint(screenPos);
                            RaisingText raising = cont.GetComponent<RaisingText>();
                            raising.SetMode(RaisingText.Mode.MISSED);
                        }
                        break;
                }
                break;
            }
            case EventManager.EventName.RoomDestroyed: {
                RoomDestroyed rd = (RoomDestroyed)ev;
                if (rd.room != null) {
                    RoomDestroyedFlash();
                }
                break;
            }
            case EventManager.EventName.UIFadeEvent :
            {
                // A safe cast is used here, so a UIFadeEvent-named event of another type is
                // ignored instead of throwing.
                UIFadeEvent e = ev as UIFadeEvent;
                if (e != null) {
                    OnCustomFadeEvent(e);
                }
            }
            break;
            case EventManager.EventName.ShipsCollision: {
                ShipsCollision sc = (ShipsCollision)ev;
                // Show collision damage effect
                if (sc.ship2.model.owner == InstanceManager.RequestNetwork.i_uid) {
                    ShipCollisionFlash();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Enables the white flash and tweens its alpha from 1 to 0 over 0.5 s. The one-shot finish
    /// delegate disables it again and is removed after firing.
    /// </summary>
    public void RoomDestroyedFlash() {
        whiteFlash.enabled = true;
        TweenAlpha t = TweenAlpha.Begin(whiteFlash.gameObject, 0.5f, 0);
        t.from = 1;
        EventDelegate.Add(t.onFinished, () => { whiteFlash.enabled = false; }, true);
    }

    /// <summary>
    /// Same fade as the room flash, in red, with a caller-chosen duration that defaults to 0.5 s.
    /// </summary>
    public void ShipCollisionFlash(float time = 0.5f) {
        redFlash.enabled = true;
        TweenAlpha t = TweenAlpha.Begin(redFlash.gameObject, time, 0);
        t.from = 1;
        EventDelegate.Add(t.onFinished, () => { redFlash.enabled = false; }, true);
    }

    /// <summary>
    /// Skips straight to the exit steps and then runs the given callback; no results or plunder
    /// popups are shown.
    /// </summary>
    public void SkipBattle(EventDelegate.Callback _onSkipBattleDone) {
        onSkipBattleDone = _onSkipBattleDone;
        OnSkipBattleDone();
    }

    /// <summary>
    /// PvP runs the daily-missions auto flow first when it is enabled and has rewards, then
    /// EndPvPFlow. PvE announces that plunder finished and notifies the world map. In every case
    /// the feedback texts are reset and the cached icons destroyed.
    /// </summary>
    public void EndBattle() {
        if (InstanceManager.MyUserData != null) {
            if (InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP) {
                // The pooled task is fetched only once and reused on later EndBattle calls; it
                // calls EndPvPFlow when it completes.
                if (InstanceManager.Config.UseDailyMissionsAutoFlow() && InstanceManager.DailyMissionsController.IsThereAnyDailyMissionsToReward()) {
                    if (dailyMissionsAutoFlowTask == null) {
                        dailyMissionsAutoFlowTask = InstanceManager.TaskManager.GetDailyMissionAutoFlowTask();
                    }

                    dailyMissionsAutoFlowTask.Perform(EndPvPFlow);
                } else {
                    EndPvPFlow();
                }
            } else {
                // PlunderFinished is dispatched only while the scene controller singleton exists.
                if (UISceneController.Instance != null) {
                    EventManager.Instance.DispatchEvent(EventManager.EventName.PlunderFinished);
                }

                if (worldMapAndNavigationController != null) {
                    worldMapAndNavigationController.Battle_NotifyResultsIsOver();
                }
            }

            if (topUI != null) {
                topUI.SetPauseMenuMode(SettingsUI.EMode.Map);
            }
        }

        HideMainFeedbackText();
        ClearMainFeedbackIcons();
    }

    /// <summary>
    /// Leaves the battle and starts a fade; the actual scene change waits for the fade's FinishOut
    /// event in OnEndFadeOut.
    /// </summary>
    void EndPvPFlow() {
        OnExitSceneTransitionDone();
        StartFadeOut(EFadeReason.GoToSceneThatTriggeredPvPBattle);
    }

    /// <summary>
    /// Shows the countdown with the study-opponent text and passes t as the intro delay, so the
    /// controls slide in as the countdown runs out. It also stores the start callback and snapshots
    /// the faction war state.
    /// </summary>
    public void StartCountdown(float t, EventDelegate.Callback onStartFightDone = null) {
        countdown.SetActive(true);
        countdownText.Tid = "TID_BATTLE_STUDY_OPPONENT";
        SetCountdown(t);
        this.onStartFightDone = onStartFightDone;
        IntroFightControl(t);

        PrepareFactionWar();
    }

    /// <summary>
    /// Snapshots the faction score and rank level before the fight for comparison when the results
    /// open. Without a running war it stores 0 and the -1 sentinel, and it always clears any
    /// pending rank-up sku.
    /// </summary>
    private void PrepareFactionWar() {
        FactionsManager fm = InstanceManager.FactionsManager;
        if (InstanceManager.Config.IsFactionsEnabled() && fm != null && fm.UserWar_IsRunning) {
            FactionsManager.War war = fm.UserWar_GetWar();
            UserFactionScoreBeforeBattle = war.UserScore;
            UserFactionRankLevelBeforeBattle = fm.Profile_GetFactionRankLevel(war.UserFactionSku);
        } else {
            UserFactionScoreBeforeBattle = 0;
            UserFactionRankLevelBeforeBattle = -1;
        }
        UserFactionSkuToShowRankLevelUp = null;
    }

    /// <summary>
    /// Faction snapshot values written by PrepareFactionWar and read in
    /// OnPopupPvPBattleResultsClosed and OpenPopupPvPBattleResults.
    /// </summary>
    private long UserFactionScoreBeforeBattle { get; set; }
    private int UserFactionRankLevelBeforeBattle { get; set; }
    private string UserFactionSkuToShowRankLevelUp { get; set; }

    /// <summary>
    /// Starts without a countdown. The top UI is activated in PvE pause mode, and the controls
    /// slide in with no delay.
    /// </summary>
    public void StartFight(EventDelegate.Callback onStartFightDone = null) {
        this.onStartFightDone = onStartFightDone;

        if (topUI != null) {
            topUI.gameObject.SetActive(true);
            topUI.SetPauseMenuMode(SettingsUI.EMode.Pve);
            topUI.SetPauseIsVisible(true, true);
            topUI.SetDangerLevelIsVisible(false);
        }

        IntroFightControl(0);

        PrepareFactionWar();
    }

    /// <summary>
    /// Moves the control, pause, player and enemy roots off-screen and tweens them back over 0.5 s
    /// after the delay. Only the control-root tween calls OnIntroShipControl, and with
    /// ignoreTimeScale false the tweens stop while Time.timeScale is 0.
    /// </summary>
    private void IntroFightControl(float delay = 0) {
        UIRoot root =  NGUITools.FindInParents<UIRoot>(this.gameObject);
        // The active height times the screen aspect ratio. For example, 640 with a 1136x640 screen
        // gives 1136 UI units, the offset used for the two info roots.
        int halfWidth = (int)(root.activeHeight * ((float) Screen.width / Screen.height));
        
        controlRoot.SetActive(true);
        Vector3 controlPos = controlRoot.transform.localPosition;
        // The control root starts 700 units below the position captured just above and is tweened
        // back to it. The info and pause roots are tweened to local zero instead.
        controlRoot.transform.localPosition += Vector3.down * 700;

        if (pauseButtonRoot != null) {
            pauseButtonRoot.transform.localPosition = Vector3.up * root.activeHeight;
        }
        if (playerInfoRoot != null) {
            playerInfoRoot.transform.localPosition = Vector3.left * halfWidth;
        }
        enemyInfoRoot.transform.localPosition = Vector3.right * halfWidth;

        float d1 = delay, d2 = delay, d3 = delay;
        float t = 0.5f;
        TweenPosition tp = TweenPosition.Begin(controlRoot, t, controlPos);
        tp.delay = d1;
        tp.ignoreTimeScale = false;
        EventDelegate.Add(tp.onFinished, OnIntroShipControl, true);

        if (pauseButtonRoot != null) {
            if (topUI != null) {
                topUI.SetPauseIsVisible(false, true);
            }
            
            if (pauseBtn != null) {
                // The pause button is shown only when no retreat button will replace it.
                pauseBtn.SetActive(!showRetreatBtn);
            }

            pauseButtonRoot.SetActive(true);
            tp = TweenPosition.Begin(pauseButtonRoot, t, Vector3.zero);
            tp.delay = d3;
            tp.ignoreTimeScale = false;
        }

        if (playerInfoRoot != null) {
            playerInfoRoot.SetActive(true);
            tp = TweenPosition.Begin(playerInfoRoot, t, Vector3.zero);
            tp.delay = d2;
            tp.ignoreTimeScale = false;
        }

        enemyInfoRoot.SetActive(true);
        tp = TweenPosition.Begin(enemyInfoRoot, t, Vector3.zero);
        tp.delay = d2;
        tp.ignoreTimeScale = false;
    }

    /// <summary>
    /// Marks the battle as ready for input and fires the stored start callback once.
    /// </summary>
    public void OnIntroShipControl() {
        IsReady = true;

        if (onStartFightDone != null) {
            onStartFightDone();
            onStartFightDone = null;
        }
    }

    /// <summary>
    /// Casting to int truncates before adding 1. For example, 2.3 shows "3", 0.2 shows "1", and an
    /// exact 2.0 shows "3".
    /// </summary>
    public void SetCountdown(float f) {
        countdownNumber.text = ((int) f + 1) + "";
    }

    /// <summary>
    /// Hides the countdown. When retreat is allowed, the retreat button drops into place from 200
    /// units above over 0.5 s, and the top UI's pause is hidden.
    /// </summary>
    public void StopCountdown() {
        countdown.SetActive(false);

        if (retreatBtn != null && showRetreatBtn) {
            retreatBtn.SetActive(true);
            Transform rt = retreatBtn.transform;
            Vector3 finalPos = rt.localPosition;
            Vector3 startPos = finalPos + Vector3.up * 200;
            rt.localPosition = startPos;
            TweenPosition tp = TweenPosition.Begin(retreatBtn, 0.5f, finalPos);
            tp.ignoreTimeScale = false;

            if (topUI != null) {
                topUI.SetPauseIsVisible(false, false);
            }
        }
    }

    /// <summary>
    /// For each stored HUD, this unsubscribes the three tap handlers (only while shipControl is
    /// set) and empties onDragOver by removing index 0 once per entry. It then destroys the object
    /// and forgets the list.
    /// </summary>
    private void DestroyAllContextHUDs() {
        List<ContextHUD> allContextHUDs = GetAllContextHUDs();

        if (allContextHUDs != null) {
            ContextHUD arrow;
            for (int i = 0; i < allContextHUDs.Count; i++) {
                arrow = allContextHUDs[i];
                if (arrow != null) {
                    if (shipControl != null) {
                        UIEventListener.Get(arrow.gameObject).onClick -= shipControl.OnTapShip;
                        UIEventListener.Get(arrow.gameObject).onClick -= shipControl.OnTapRoom;
                        UIEventListener.Get(arrow.gameObject).onClick -= shipControl.OnTapDrone;
                    }

                    UIEventTrigger eventTrigger = arrow.GetComponent<UIEventTrigger>();
                    if (eventTrigger != null) {
                        for (int j = eventTrigger.onDragOver.Count; j > 0; j--) {
                            eventTrigger.onDragOver.RemoveAt(0);
                        }
                    }

                    Destroy(arrow.gameObject);
                }
            }

            allContextHUDs = null;
        }

        contextHUDs = null;
    }

    /// <summary>
    /// Creates the list on first use. Duplicates are not checked, so every created HUD is added
    /// exactly once by its factory method.
    /// </summary>
    private void StoreContextHUD(ContextHUD contextHUD) {
        if (contextHUDs == null) {
            contextHUDs = new List<ContextHUD>();
        }

        contextHUDs.Add(contextHUD);
    }

    /// <summary>
    /// Creates a HUD that tracks the ship's shield target when it has one, otherwise the ship
    /// itself. Taps go to OnTapShip, and drag-over calls OnDragOverShip on shipControl with the
    /// HUD's GameObject bound as its "go" argument.
    /// </summary>
    private void CreateShipContextHUD(ShipView ship) {
        GameObject go = NGUITools.AddChild(slotContextsRoot, contextHUDPrefab);

        Follow3D follow = go.GetComponent<Follow3D>();

        // RECOLOCAMOS EL HUD si está dentro de un contenedor de escudo...
        if (ship.shipTarget != null) {      // ESCUDO?
            // A ship inside a shield container is tracked through that container so the HUD sits
            // on the shield.
            follow.follow = ship.shipTarget.transform;
        } else {
            follow.follow = ship.transform;
        }

        follow.uiCam = m_uiCamera;

        ContextHUD contextHUD = go.GetComponent<ContextHUD>();
        StoreContextHUD(contextHUD);
        contextHUD.SetShip(ship);

        UIEventListener.Get(go).onClick += shipControl.OnTapShip;
        UIEventTrigger uiET = go.GetComponent<UIEventTrigger>();
        EventDelegate ed = new EventDelegate(shipControl, "OnDragOverShip");
        // The delegate resolves the method by name on shipControl; its first parameter is bound to
        // the HUD's own GameObject.
        ed.parameters[0] = new EventDelegate.Parameter(contextHUD.gameObject, "go");
        uiET.onDragOver.Add(ed);
    }

    private void CreateSlotContextHUD(SlotView slot) {
        GameObject go = NGUITools.AddChild(slotContextsRoot, contextHUDPrefab);

        Follow3D follow = go.GetComponent<Follow3D>();
        follow.follow = slot.roomAnchor;
        // Attack slots float the HUD 0.45 units above the room anchor and defense slots 0.45
        // below; other slot types keep the prefab's offset.
        switch (slot.slotType) {
            case SlotView.ESlotType.ATTACK:
                follow.offset = Vector3.up * 0.45f;
                break;

            case SlotView.ESlotType.DEFENSE:
                follow.offset = Vector3.down * 0.45f;
                break;
        }
        follow.uiCam = m_uiCamera;

        ContextHUD contextHUD = go.GetComponent<ContextHUD>();
        StoreContextHUD(contextHUD);

        contextHUD.SetRoom(slot.roomView);
        contextHUD.SetDistanceToSlot(slot.contextDistance);


        UIEventListener.Get(go).onClick += shipControl.OnTapRoom;
        UIEventTrigger uiET = go.GetComponent<UIEventTrigger>();
        EventDelegate ed = new EventDelegate(shipControl, "OnDragOverRoom");
        ed.parameters[0] = new EventDelegate.Parameter(contextHUD.gameObject, "go");
        uiET.onDragOver.Add(ed);
    }

    /// <summary>
    /// Creates a HUD for a drone. It copies shipControl's currently saved room selection so the HUD
    /// shows the drone's target at once, then follows the drone and binds the drone tap and
    /// drag-over handlers.
    /// </summary>
    private void CreateDroneContextHUD(DroneView dr) {
        // se crea el contextHUD del DR
        GameObject go = NGUITools.AddChild(slotContextsRoot, contextHUDPrefab);
        ContextHUD contextHUD = go.GetComponent<ContextHUD>();
        StoreContextHUD(contextHUD);
        contextHUD.SetDrone(dr);
        ShipControl shipCtrl = shipControl.GetComponent<ShipControl>();

        if (shipCtrl != null) {
            contextHUD.OnRoomSelected(shipCtrl.savedRoom);
            contextHUD.CheckTargetView();
        }

        Follow3D follow = go.GetComponent<Follow3D>();
        follow.follow = dr.transform;
        follow.uiCam = m_uiCamera;

        UIEventListener.Get(go).onClick += shipControl.OnTapDrone;
        UIEventTrigger uiET = go.GetComponent<UIEventTrigger>();
        EventDelegate ed = new EventDelegate(shipControl, "OnDragOverDrone");
        ed.parameters[0] = new EventDelegate.Parameter(contextHUD.gameObject, "go");
        uiET.onDragOver.Add(ed);
    }

    /* New Tutorial Functions */
    public void SetWorldMapAndNavigationController(WorldMapAndNavigationController _value) {
        // PvE results, the end-of-battle notification and the reward notification all go through
        // this controller; while it is null those calls are skipped.
        worldMapAndNavigationController = _value;
    }

    /// <summary>
    /// The special room button as exposed by shipControl, or null without one.
    /// </summary>
    public RoomButtonSpecial GetRoomButtonSpecial() {
        return shipControl != null ? shipControl.SpecialRoom : null;
    }

    /// <summary>
    /// Looks up a button by its position in HUD order, where 0 is the top-left non-special button.
    /// A negative index returns null.
    /// </summary>
    public RoomButton GetRoomButtonByHudIndex(int _index) {
        RoomButton rb = null;

        RoomButton[] rbs = RoomButtons;
        if (rbs != null) {
            if (_index > -1 && _index < rbs.Length) {
                List<RoomButton> buttonsSorted = GetRoomButtonsSortedInHud();
                rb = buttonsSorted[_index];
            }
        }

        return rb;
    }

    /// <summary>
    /// Builds the list once, keeping non-null buttons whose room exists and is not special. It
    /// sorts them by their parent's local position with SortPositions, so rows run from top to
    /// bottom and each row from left to right.
    /// </summary>
    public List<RoomButton> GetRoomButtonsSortedInHud() {
        if (roomButtonsSortedInHud == null) {
            RoomButton[] rbs = RoomButtons;
            if (rbs != null) {
                roomButtonsSortedInHud = new List<RoomButton>();
                for (int i = 0, n = rbs.Length; i < n; i++) {
                    if (rbs[i] != null) {
                        if (rbs[i].room != null) {
                            if (!rbs[i].room.IsSpecial()) {
                                roomButtonsSortedInHud.Add(rbs[i]);
                            }
                        }
                    }
                }

                // Parents at (0,50), (-100,0) and (100,0) sort as (0,50), (-100,0), (100,0): the
                // higher Y comes first, then lower X.
                roomButtonsSortedInHud.Sort((RoomButton r1, RoomButton r2) => {
                    return SortPositions(r1.transform.parent.transform.localPosition, r2.transform.parent.transform.localPosition);
                });
            }
        }

        return roomButtonsSortedInHud;
    }

    /// <summary>
    /// Returns the HUD-order index of the first button whose room has this id, or -1 when none
    /// does.
    /// </summary>
    public int GetHudIndexByRoomId(int _roomId) {
        int ret = -1;

        List<RoomButton> buttonsSorted = GetRoomButtonsSortedInHud();
        if (buttonsSorted != null) {
            for (int i = 0, n = buttonsSorted.Count; i < n && ret == -1; ++i) {
                if (buttonsSorted[i].room.roomId == _roomId) {
                    ret = i;
                }
            }
        }

        return ret;
    }



    /// <summary>
    /// Matches by reference against each button's room model and returns the first match or null;
    /// special rooms are never found because the sorted list excludes them.
    /// </summary>
    public RoomButton RoomModelToRoomButton(RoomModel roomModel) {
        RoomButton ret = null;

        List<RoomButton> buttonsSorted = GetRoomButtonsSortedInHud();
        if (buttonsSorted != null) {
            for (int i = 0, n = buttonsSorted.Count; i < n && ret == null; ++i) {
                if (buttonsSorted[i].room == roomModel) {
                    ret = buttonsSorted[i];
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Returns the live list, which may be null.
    /// </summary>
    private List<ContextHUD> GetAllContextHUDs() {
        return contextHUDs;
    }

    /// <summary>
    /// Returns the first HUD in SHIP mode whose object owner matches, or null.
    /// </summary>
    public ContextHUD GetShipContextHud(long owner) {
        ContextHUD playerShipHUD = null;

        List<ContextHUD> allContextHUDs = GetAllContextHUDs();
        if (allContextHUDs != null) {
            for (int i = 0, n = allContextHUDs.Count; i < n && playerShipHUD == null; i++) {
                if (allContextHUDs[i] != null) {
                    if (allContextHUDs[i].GetObjectOwner() == owner) {
                        if (allContextHUDs[i].mode == ContextHUD.EMode.SHIP) {
                            playerShipHUD = allContextHUDs[i];
                        }
                    }
                }
            }
        }

        return playerShipHUD;
    }

    /// <summary>
    /// Collects SLOT-mode HUDs whose room belongs to the owner, sorts them left to right by local
    /// X, and returns the index-th one. For example, index 0 is the leftmost slot, and an index
    /// past the owner's slot count gives null.
    /// </summary>
    public ContextHUD GetSlotContextByHudIndex(long owner, int index) {
        ContextHUD context = null;

        List<ContextHUD> allContextHUDs = GetAllContextHUDs();
        if (allContextHUDs != null) {
            if (index > -1 && index < allContextHUDs.Count) {
                List<ContextHUD> huds = new List<ContextHUD>();
                for (int i = 0, n = allContextHUDs.Count; i < n; i++) {
                    if (allContextHUDs[i].room != null) {
                        if (allContextHUDs[i].mode == ContextHUD.EMode.SLOT) {
                            if (allContextHUDs[i].room != null) {
                                if (allContextHUDs[i].room.model.owner == owner) {
                                    huds.Add(allContextHUDs[i]);
                                }
                            }
                        }
                    }
                }
                huds.Sort((ContextHUD x, ContextHUD y) => {
                    return SortPositionsHorizontally(x.transform.localPosition, y.transform.localPosition);
                });
                if (index > -1 && index < huds.Count) {
                    context = huds[index];
                }
            }
        }

        return context;
    }

    /// <summary>
    /// Returns the first SLOT-mode HUD bound to exactly this room model, or null for a null model
    /// or no match.
    /// </summary>
    public ContextHUD GetSlotContextByRoomModel(RoomModel roomModel) {
        ContextHUD huds = null;

        if (roomModel != null) {
            List<ContextHUD> allContextHUDs = GetAllContextHUDs();
            if (allContextHUDs != null) {
                ContextHUD aux;
                for (int i = 0, n = allContextHUDs.Count; i < n; i++) {
                    aux = allContextHUDs[i];
                    if (aux != null) {
                        if (aux.mode == ContextHUD.EMode.SLOT && aux.room != null && aux.room.model == roomModel) {
                            huds = aux;
                            break;
                        }
                    }
                }
            }
        }

        return huds;
    }

    /// <summary>
    /// Comparison for List.Sort: a higher Y sorts first (-1), and equal Y falls back to ascending
    /// X.
    /// </summary>
    private int SortPositions(Vector3 _pos1, Vector3 _pos2) {
        int ret = 0;
        float y1 = _pos1.y;
        float y2 = _pos2.y;

        if (y1 > y2) {
            ret = -1;
        } else if (y1 < y2) {
            ret = 1;
        } else {
            ret = SortPositionsHorizontally(_pos1, _pos2);
        }

        return ret;
    }

    /// <summary>
    /// Ascending X comparison; returns 0 only for exactly equal X values.
    /// </summary>
    private int SortPositionsHorizontally(Vector3 _pos1, Vector3 _pos2) {
        int ret = 0;
        float x1 = _pos1.x;
        float x2 = _pos2.x;

        if (x1 < x2) {
            ret = -1;
        } else if (x1 > x2) {
            ret = 1;
        }

        return ret;
    }

    /// <summary>
    /// Enables or disables each button's BoxCollider so taps stop or resume reaching it. Special
    /// rooms are affected only when the second flag is set.
    /// </summary>
    public void SetAllRoomButtonsAreClickable(bool _value, bool _alsoSpecialRoom) {
        RoomButton[] rbs = RoomButtons;
        if (rbs != null) {
            for (int i = 0, n = rbs.Length; i < n; i++) {
                if (_alsoSpecialRoom || !rbs[i].room.IsSpecial()) {
                    BoxCollider bc = rbs[i].GetComponent<BoxCollider>();
                    if (bc != null) {
                        bc.enabled = _value;
                    }
                }
            }
        }
    }


    // -------------------------------------------------------------------------------------
    // PAUSE
    // -------------------------------------------------------------------------------------
    public void OnPauseBtnClicked() {
        // Input is blocked only when the top UI exists to open the pause menu.
        if (topUI != null) {
            topUI.OpenPause(OnPauseMenuClosed);

            IsReady = false;
        }
    }

    /// <summary>
    /// After a confirmed retreat, readiness stays off because the fight is ending.
    /// </summary>
    void OnPauseMenuClosed(Popup popup) {
        if (!retreatAccepted) {
            IsReady = true;
        }
    }

    // -------------------------------------------------------------------------------------
    // RETREAT
    // -------------------------------------------------------------------------------------
    public void OnRetreatBtnClicked() {
        // Blocks input and shows the retreat confirmation; the popup is built only while
        // retreatPopup is null. Outside PvP, the game freezes with Time.timeScale 0 until the
        // popup closes.
        IsReady = false;

        if (retreatPopup == null) {
            string title = Localization.Get("TID_UI_POPUP_RETREAT_TITLE");
            string description = Localization.Get("TID_UI_POPUP_RETREAT_DESC");
            string confirmBtn = Localization.Get("TID_BUTTON_CONFIRM");

            {
                bool dimBackground = false;
                // The background is not dimmed; confirming calls OnAcceptRetreat before the
                // popup's close handler runs.
                retreatPopup = InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, description, confirmBtn, string.Empty, OnAcceptRetreat, null, null, dimBackground);
                retreatPopup.onClosed += OnRetreatPopupClosed;
            }
        }

        retreatAccepted = false;

        if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP) {
            Time.timeScale = 0f;
        }
    }

    /// <summary>
    /// Restores normal time outside PvP. A confirmed retreat clears the flag and dispatches
    /// RetreatFight; otherwise input is re-enabled.
    /// </summary>
    void OnRetreatPopupClosed(Popup _popup) {
        if (InstanceManager.MyUserData != null && InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP) {
            Time.timeScale = 1.0f;
        }

        if (retreatAccepted) {
            IsReady = false;

            retreatAccepted = false;
            EventManager.Instance.DispatchEvent(EventManager.EventName.RetreatFight);
        } else {
            IsReady = true;
        }
    }

    /// <summary>
    /// Only records the choice; the retreat event itself is sent when the popup closes.
    /// </summary>
    void OnAcceptRetreat() {
        retreatAccepted = true;
    }

    /// <summary>
    /// Hides the tutorial arrow shown by any of the arrow helpers below.
    /// </summary>
    public void HideArrow() {
        UISceneController.Instance.HideTutorialArrow();
    }

    /// <summary>
    /// Points the tutorial arrow at a room button by HUD index. The lazily created anchor is offset
    /// by half the ready sprite's scaled height; for example, an 80-unit sprite at scale 1 gives
    /// 40.
    /// </summary>
    public void ArrowToRoomButton(int index) {
        RoomButton rb = GetRoomButtonByHudIndex(index);
        if (rb != null) {
            if (arrowAnchor == null) {
                arrowAnchor = new GameObject().transform;
            }
            Vector3 apos = Vector3.zero;
            apos.y = (rb.readySprite.localSize.y * rb.readySprite.transform.localScale.y) / 2f;
            arrowAnchor.localPosition = apos;
            arrowAnchor.localRotation = Quaternion.identity;
            UISceneController.Instance.ShowTutorialArrow();
            UISceneController.Instance.SetTutorialArrowAtWorldPosition(rb.transform.position, arrowAnchor);
        }
    }

    /// <summary>
    /// Points the arrow at a context HUD. The anchor is offset down by a quarter of the target
    /// sprite's scaled height and rotated 180 degrees. It is attached to the 3D object the HUD
    /// follows when there is one, else to the HUD's current position.
    /// </summary>
    public void ArrowToContextHud(ContextHUD target) {
        if (target != null) {
            if (arrowAnchor == null) {
                arrowAnchor = new GameObject().transform;
            }
            Vector3 rot = Vector3.zero;
            Vector3 localPos = Vector3.zero;
            localPos.y = -(target.sqTarget.localSize.y * target.sqTarget.transform.localScale.y) / 4f;
            arrowAnchor.localPosition = localPos;
            rot.z = 180f;
            arrowAnchor.localEulerAngles = rot;
            UISceneController.Instance.ShowTutorialArrow();
            Follow3D cf = target.GetComponent<Follow3D>();
            if (cf != null) {
                UISceneController.Instance.SetTutorialArrowAtTransform(cf.follow, arrowAnchor);
            } else {
                UISceneController.Instance.SetTutorialArrowAtWorldPosition(target.transform.position, arrowAnchor);
            }
        }
    }

    public void UpdateArrowPosInContextHud(ContextHUD target) {
    }

    /// <summary>
    /// Shows the arrow at the special room button, using its own arrow anchor when set and the
    /// button transform otherwise; nothing happens when that room is not special.
    /// </summary>
    public void ArrowToSpecialRoom() {
        if (shipControl != null) {
            RoomButtonSpecial rb = shipControl.SpecialRoom;
            if (rb != null) {
                if (rb.room.IsSpecial()) {
                    UISceneController.Instance.ShowTutorialArrow();
                    Transform arrowTransform = rb.arrowAnchor;
                    if (arrowTransform == null) {
                        arrowTransform = rb.transform;
                    }
                    UISceneController.Instance.SetTutorialArrowAtWorldPosition(rb.transform.position, arrowTransform);
                }
            }
        }
    }

    /// <summary>
    /// Puts the tutorial finger 0.08 world units above the room button at that HUD index; an
    /// unknown index does nothing.
    /// </summary>
    public void FingerToRoomButton(int index, bool _showClickableEffect = true) {
        RoomButton rb = GetRoomButtonByHudIndex(index);
        if (rb != null) {
            if (fingerAnchor == null) {
                fingerAnchor = new GameObject().transform;
            }
            Vector3 fapos = rb.transform.position;
            fapos.y += 0.08f;
            fingerAnchor.position = fapos;
            UISceneController.Instance.SetFingerAtTransform(fingerAnchor, fingerAnchor);
            UISceneController.Instance.ShowFinger(_showClickableEffect);
        }
    }

    /// <summary>
    /// Places the finger at the special button's tutorial focus anchor, or at the button itself
    /// when that anchor is unset.
    /// </summary>
    public void FingerToSpecialRoom(bool _showClickableEffect = true) {
        if (shipControl != null) {
            RoomButtonSpecial rb = shipControl.SpecialRoom;
            if (rb != null) {
                if (rb.room.IsSpecial()) {
                    if (fingerAnchor == null) {
                        fingerAnchor = new GameObject().transform;
                    }
                    Transform fingerAnchorTransform = rb.tutorialFocusAnchor;
                    if (fingerAnchorTransform == null) {
                        fingerAnchorTransform = rb.transform;
                    }
                    fingerAnchor.position = fingerAnchorTransform.position;
                    UISceneController.Instance.SetFingerAtTransform(fingerAnchor, fingerAnchor);
                    UISceneController.Instance.ShowFinger(_showClickableEffect);
                }
            }
        }
    }

    /// <summary>
    /// Hides the finger placed by any of the finger helpers.
    /// </summary>
    public void HideFinger() {
        UISceneController.Instance.HideFinger();

    }

    /// <summary>
    /// Moves the finger anchor onto the HUD and shows the finger.
    /// </summary>
    public void FingerToContextHud(ContextHUD target, bool _showClickableEffect = true) {
        if (target != null) {
            SetFingerAnchorPosition(target);
            UISceneController.Instance.SetFingerAtTransform(fingerAnchor, fingerAnchor);
            UISceneController.Instance.ShowFinger(_showClickableEffect);
        }
    }

    /// <summary>
    /// Repositions the finger on the HUD without calling ShowFinger again, for a HUD that has moved
    /// after FingerToContextHud.
    /// </summary>
    public void UpdateFingerPosInContextHud(ContextHUD target) {
        if (target != null) {
            SetFingerAnchorPosition(target);
            UISceneController.Instance.SetFingerAtTransform(fingerAnchor, fingerAnchor);
        }
    }

    /// <summary>
    /// Creates the shared finger anchor on first use and copies the HUD's world position onto it.
    /// </summary>
    private void SetFingerAnchorPosition(ContextHUD target) {
        if (target != null) {
            if (fingerAnchor == null) {
                fingerAnchor = new GameObject().transform;
            }
            Vector3 fapos = target.transform.position;
            fingerAnchor.position = fapos;
        }
    }

    /// <summary>
    /// Returns any pending speech task to the pool, if the TaskManager still exists, and drops the
    /// callback.
    /// </summary>
    private void ClearSpeech() {
        if (speechTask != null) {
            if (InstanceManager.TaskManager != null) {
                InstanceManager.TaskManager.ReturnTask(speechTask);
            }
            speechTask = null;
        }

        onSpeechDone = null;
    }

    /// <summary>
    /// Cancels any previous speech first. A speech sku that yields no task stores the callback but
    /// never calls it.
    /// </summary>
    public void ShowSpeech(string _speechSku, EventDelegate.Callback _onSpeechDone = null) {
        ClearSpeech();
        onSpeechDone = _onSpeechDone;
        speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(_speechSku, RulesManager.ESpeechPage.P1);
        if (speechTask != null) {
            speechTask.Perform(OnSpeechDone);
        }
    }

    /// <summary>
    /// Runs the caller's callback before ClearSpeech returns the task.
    /// </summary>
    void OnSpeechDone() {
        if (onSpeechDone != null) {
            onSpeechDone();
        }
        ClearSpeech();
    }

    /// <summary>
    /// The first time the extra-plunder tutorial applies, the tutorial speech plays first and the
    /// popup follows from OnSpeechExtraPlunderDone. The popup setup later reads the current
    /// showExtraPlunder, showExtraPlunderTutorial, showSkull and shareInPlunderIsAllowed fields.
    /// </summary>
    public void ShowPlunderPopup(bool _reopen, bool _shareIsAllowed) {
        shareInPlunderIsAllowed = _shareIsAllowed;

        if (showExtraPlunderTutorial && !speechExtraPlunderShown) {
            ShowSpeech("speech_tutorial_extra_plunder", OnSpeechExtraPlunderDone);
        } else {
            bool extraPlunder = showExtraPlunder;
            DoShowPlunderPopup(_reopen, extraPlunder);
        }
    }
    /// <summary>
    /// Requests the popup asynchronously; OnPopupPlunder configures and queues it when it arrives.
    /// </summary>
    private void DoShowPlunderPopup(bool _reopen, bool _showExtraPlunder) {
        if (InstanceManager.PopupFactory != null) {
            InstanceManager.PopupFactory.GetPopupPlunderAsync(OnPopupPlunder);

        }
    }

    /// <summary>
    /// Configures the arriving popup as instantiated and links it back to this UI. If the pause
    /// menu is open, queuing is deferred until it closes; otherwise the popup is enqueued at once.
    /// </summary>
    private void OnPopupPlunder(Popup _popup) {
        plunder = _popup as PopupPlunder;
        plunder.SetCreationMode(Popup.ECreationMode.Instantiated);
        plunder.SetupPlunder(showExtraPlunder, showExtraPlunderTutorial, shipLevelForNewsFeed, showSkull, shareInPlunderIsAllowed);
        plunder.ExternalViewUI = this;

        SettingsUI pauseSettingsPopup = InstanceManager.PopupManager.GetPopupPauseIsOpened() as SettingsUI;
        if (pauseSettingsPopup != null) {
            pauseSettingsPopup.onClosed += EnqueuePlunder;
        } else {
            InstanceManager.PopupManager.EnqueuePopup(plunder);
        }
    }

    /// <summary>
    /// Unsubscribes from the pause menu before enqueuing, so the plunder is queued once.
    /// </summary>
    void EnqueuePlunder(Popup p) {
        p.onClosed -= EnqueuePlunder;

        InstanceManager.PopupManager.EnqueuePopup(plunder);
    }

    /// <summary>
    /// The flag is never reset, not even by Clear, so the extra-plunder speech plays at most once
    /// per component lifetime.
    /// </summary>
    void OnSpeechExtraPlunderDone() {
        speechExtraPlunderShown = true;
        DoShowPlunderPopup(true, true);
    }

    /// <summary>
    /// Reports the collected reward to the world map outside PvP only.
    /// </summary>
    public void OnPlunderClicked() {
        if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP && worldMapAndNavigationController != null) {
            worldMapAndNavigationController.Battle_NotifyRewardCollected();
        }
    }

    /// <summary>
    /// Highlights the button's parent container, the same object whose position sets the HUD order.
    /// </summary>
    public void TutorialHighlightRoom(int index) {
        RoomButton rb = GetRoomButtonByHudIndex(index);
        if (rb != null) {
            Transform buttonParent = rb.transform.parent;
            if (buttonParent != null) {
                UISceneController.Instance.TutorialHighlightGameObject(buttonParent.gameObject);
            }
        }
    }

    /// <summary>
    /// Removes the highlight added by TutorialHighlightRoom for the same index.
    /// </summary>
    public void TutorialUnhighlightRoom(int index) {
        RoomButton rb = GetRoomButtonByHudIndex(index);
        if (rb != null) {
            Transform buttonParent = rb.transform.parent;
            if (buttonParent != null) {
                UISceneController.Instance.TutorialUnhighlightGameObject(buttonParent.gameObject);
            }
        }
    }

    /// <summary>
    /// Shows a round focus of the given radius at a world position. When unlocking, it unlocks the
    /// target's parent rather than the target; a null target shows nothing.
    /// </summary>
    private void PlayTutorialFocus(Transform target, Vector3 position, bool unlock, float radius = TUTORIAL_FOCUS_RADIUS, float focusAnimTime = 0f) {
        if (target != null) {
            UISceneController.Instance.ShowTutorialFocusInWorldPos(position, radius, radius, focusAnimTime, 0.7f);

            if (unlock) {
                Transform unlockTarget = target.parent;
                if (unlockTarget != null) {
                    UISceneController.Instance.UnlockGO(unlockTarget.gameObject, true);
                }
            }
        }
    }

    /// <summary>
    /// World position 0.06 units above the button at that HUD index, or Vector3.zero for an unknown
    /// index.
    /// </summary>
    public Vector3 GetTutorialFocusRoomPosition(int index) {
        Vector3 tfPos = Vector3.zero;

        RoomButton rb = GetRoomButtonByHudIndex(index);
        if (rb != null) {
            Transform target = rb.transform;
            tfPos = target.position;
            tfPos.y += 0.06f;

        }

        return tfPos;
    }

    /// <summary>
    /// Focuses the room button at that HUD index with the standard radius; unlocking frees the
    /// button's parent container.
    /// </summary>
    public void TutorialFocusRoom(int index, bool unlock, float focusAnimTime = 0f) {
        RoomButton rb = GetRoomButtonByHudIndex(index);
        if (rb != null) {
            Transform target = rb.transform;
            Vector3 tfPos = GetTutorialFocusRoomPosition(index);
            PlayTutorialFocus(target, tfPos, unlock, TUTORIAL_FOCUS_RADIUS, focusAnimTime);
        }
    }

    /// <summary>
    /// Centers on the special button's tutorial focus anchor when set, else on the button.
    /// </summary>
    public void TutorialFocusRoomSpecial(bool unlock, float focusAnimTime = 0f) {
        if (shipControl != null) {
            RoomButtonSpecial rb = shipControl.SpecialRoom;
            if (rb != null) {
                Vector3 v = (rb.tutorialFocusAnchor != null) ? rb.tutorialFocusAnchor.position : rb.transform.position;
                PlayTutorialFocus(rb.transform, v, unlock, TUTORIAL_FOCUS_RADIUS, focusAnimTime);
            }
        }
    }

    /// <summary>
    /// Uses the energy bar's tutorial anchor, or the bars updater's own transform when that anchor
    /// is unset.
    /// </summary>
    public Vector3 GetTutorialFocusEnergyPosition() {
        Transform target = playerBarsUpdater.energyTutorialFocusAnchor;
        if (target == null) {
            target = playerBarsUpdater.transform;
        }
        return (target == null) ? Vector3.zero : target.position;
    }

    /// <summary>
    /// Focuses the energy bar with the standard radius; unlocking frees the parent of the chosen
    /// target.
    /// </summary>
    public void TutorialFocusEnergy(bool unlock, float focusAnimTime = 0f) {
        if (playerBarsUpdater != null) {
            Transform target = playerBarsUpdater.energyTutorialFocusAnchor;
            if (target == null) {
                target = playerBarsUpdater.transform;
            }
            float s = TUTORIAL_FOCUS_RADIUS;
            PlayTutorialFocus(target, target.position, unlock, s, focusAnimTime);
        }
    }

    /// <summary>
    /// When unlocking, the HUD's follower is forced to a Z of -10 before the focus is played.
    /// </summary>
    public void TutorialFocusContextHUD(ContextHUD contextHud, bool unlock, float focusAnimTime = 0f, float _offsetY = TUTORIAL_FOCUS_CONTEXT_HUD_OFFSET_Y) {
        if (unlock && contextHud != null) {
            Follow3D follow = contextHud.GetFollow3D();
            if (follow != null) {
                follow.SetZForced(true, -10f);
            }
        }
        DoTutorialFocusContextHUD(contextHud, false, unlock, focusAnimTime, _offsetY);
    }

    /// <summary>
    /// Moves an existing focus to the HUD's current position without replaying the animation or
    /// unlocking anything.
    /// </summary>
    public void TutorialUpdateFocusContextHUD(ContextHUD contextHud, float _offsetY = TUTORIAL_FOCUS_CONTEXT_HUD_OFFSET_Y) {
        DoTutorialFocusContextHUD(contextHud, true, false, 0f, _offsetY);
    }

    /// <summary>
    /// Centers a focus of radius 80 on the HUD's life-and-icon transform, shifted by _offsetY.
    /// Since target becomes that transform's parent, unlocking frees the grandparent of the
    /// life-and-icon transform.
    /// </summary>
    private void DoTutorialFocusContextHUD(ContextHUD contextHud, bool onlyUpdate, bool unlock = false, float focusAnimTime = 0f, float _offsetY = TUTORIAL_FOCUS_CONTEXT_HUD_OFFSET_Y) {
        if (contextHud != null) {
            if (contextHud.lifeAndIconTransform != null) {
                Transform target = contextHud.lifeAndIconTransform.transform;
                Vector3 position = target.position;
                position.y += _offsetY;

                float tfR = 80f;

                target = target.parent;
                if (onlyUpdate) {
                    UISceneController.Instance.UpdateTutorialFocusWorldPosition(position);
                } else {
                    PlayTutorialFocus(target, position, unlock, tfR, focusAnimTime);
                }
            }
        }
    }



    // FADE

    private void StartFadeOut(EFadeReason _fadeReason = EFadeReason.None) {
        // Takes a fade event from the pool, marks this component as its dispatcher and broadcasts
        // it. The remembered reason is acted on when the matching FinishOut arrives.
        fadeReason = _fadeReason;

        UIFadeEvent ev = UISceneController.GetUIFadeEvent();
        ev.SetupStartOut(this, true);
        EventManager.Instance.DispatchEvent(ev);
    }

    /// <summary>
    /// Acts only on fades this component started, then resets the reason, so a later unrelated fade
    /// does not change scene.
    /// </summary>
    private void OnEndFadeOut(bool _dispatchedByThis) {
        if (_dispatchedByThis) {
            switch (fadeReason) {
                case EFadeReason.GoToSceneThatTriggeredPvPBattle:
                    if (InstanceManager.FlowManager != null) {
                        InstanceManager.FlowManager.GoToSceneThatTriggeredPvPBattle();
                    }
                    break;
            }

            fadeReason = EFadeReason.None;
        }
    }

    /// <summary>
    /// Only the FinishOut action is handled; every other fade action is ignored.
    /// </summary>
    private void OnCustomFadeEvent(UIFadeEvent _ev) {
        switch (_ev.action) {
            case UIFadeEvent.EAction.FinishOut:
                OnEndFadeOut(_ev.dispatcher == this);
                break;
        }
    }



    // MAIN FEEDBACK TEXT

    private SSString GetMainFeedbackSSString() {
        // One pooled string serves every tid-based feedback call; each call clears it, so the
        // previous text's content is overwritten.
        if (mainFeedbackSSString == null) {
            mainFeedbackSSString = SSString.GetSSString();
        } else {
            mainFeedbackSSString.Clear();
        }

        return mainFeedbackSSString;
    }

    /// <summary>
    /// Loads the controller prefab from Resources, parents an instance under this object and keeps
    /// its controller component. If the prefab is absent, the field stays null.
    /// </summary>
    private void GetMainFeedBackText() {
        GameObject o = Resources.Load("Prefabs/UI/Battle/MainFeedBackTextController") as GameObject;
        if (o != null) {
            GameObject go = NGUITools.AddChild(this.gameObject, o);
            mainFeedbackText = go.GetComponentInChildren<MainFeedBackTextController>();
            o = null;
        }
    }

    /// <summary>
    /// Fills the shared pooled string with the text id and shows it through the overload below.
    /// </summary>
    public void ShowMainFeedbackText(string _tid, GameObject _item = null, bool _ownsItem = false) {
        SSString sss = GetMainFeedbackSSString();
        sss.Tid = _tid;

        ShowMainFeedbackText(sss, _item, _ownsItem);
    }

    /// <summary>
    /// Every message is shown for MAIN_FEEDBACK_TEXT_TIME, 3 seconds; nothing happens without a
    /// loaded controller.
    /// </summary>
    public void ShowMainFeedbackText(SSString _value, GameObject _item = null, bool _ownsItem = false) {
        if (mainFeedbackText != null) {
            mainFeedbackText.ShowMainFeedBackText(_value, _item, _ownsItem, MAIN_FEEDBACK_TEXT_TIME);
        }
    }

    /// <summary>
    /// Asks the controller to clear the messages that use this text id.
    /// </summary>
    public void ClearMainFeedbackTexts(string _tid) {
        if (mainFeedbackText != null) {
            mainFeedbackText.ClearMainFeedbackTexts(_tid);
        }
    }

    /// <summary>
    /// Resets all feedback texts at the end of the battle.
    /// </summary>
    private void HideMainFeedbackText() {
        if (mainFeedbackText != null) {
            mainFeedbackText.ResetMainFeedbackTexts();
        }
    }

    private void OnMainFeedbackDone() {
    }


    /// <summary>
    /// Destroys each cached icon and empties the dictionary while keeping the dictionary instance
    /// for reuse.
    /// </summary>
    private void ClearMainFeedbackIcons() {
        if (mainFeedbackIcons != null) {
            foreach (KeyValuePair<string, GameObject> go in mainFeedbackIcons) {
                if (go.Value != null) {
                    Destroy(go.Value);
                }
            }

            mainFeedbackIcons.Clear();
        }
    }

    /// <summary>
    /// Returns the cached icon for the key, or null when there is none or the cache was never
    /// created.
    /// </summary>
    private GameObject GetMainFeedbackIcon(string _key) {
        GameObject ret = null;
        if (mainFeedbackIcons != null) {
            if (mainFeedbackIcons.ContainsKey(_key)) {
                ret = mainFeedbackIcons[_key];
            }
        }
        return ret;
    }

    /// <summary>
    /// A second icon for the same key destroys the previous one before replacing it, so each key
    /// holds at most one live icon.
    /// </summary>
    private void StoreMainFeedbackIcon(string _key, GameObject _go) {
        if (mainFeedbackIcons == null) {
            mainFeedbackIcons = new Dictionary<string, GameObject>();
        }

        if (mainFeedbackIcons.ContainsKey(_key)) {
            Destroy(mainFeedbackIcons[_key]);
            mainFeedbackIcons[_key] = _go;
        } else {
            mainFeedbackIcons.Add(_key, _go);
        }
    }

    /// <summary>
    /// Works only for skus defined in the hazards category. It reuses the cached icon or creates a
    /// world map hazard signal, then shows the hazard's name text in a temporary pooled string with
    /// the icon, not owned by the controller while caching is on.
    /// </summary>
    public void ShowMainFeedbackIconForHazard(string _hazardSku) {
        DefinitionNode dn = DefinitionsManager.Instance.GetDefinitionFromCategory("hazards", _hazardSku);
        if (dn != null) {
            GameObject go = GetMainFeedbackIcon(_hazardSku);

            if (go == null) {
                go = InstanceManager.ResourcesCatalog.CreateWorldMapHazardSignal(_hazardSku, true, false);

                if (CACHE_MAIN_FEEDBACK_ICONS) {
                    StoreMainFeedbackIcon(_hazardSku, go);
                }
            }

            SSString sss = SSString.GetSSStringTemp(0);
            sss.Tid = RulesManager.Instance.GetHazardTidName(dn);

            ShowMainFeedbackText(sss, go, !CACHE_MAIN_FEEDBACK_ICONS);
        }
    }
}
