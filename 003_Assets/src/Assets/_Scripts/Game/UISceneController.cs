/*
 * Singleton MonoBehaviour that runs the scene's UI layer: popups and their curtains, screen fades
 * and the scene changes they lead to, flow tasks, speech players, tutorial aids (arrow, finger,
 * focus circle, input lock), fast notifications, currency particles and time-scale pause. Awake
 * subscribes to EventManager events and OnDestroy removes them again; OnCustomEvent routes each
 * event to curtain, depth, camera or error-popup handling. Update drives the per-frame work: flow
 * task stepping, a deferred reload, fast notifications, the tutorial focus animation and keyboard
 * debug keys. Popup, speech and TopUI currency depths are kept in step, so popup open and close
 * events re-sort the popups and move the speech panel one above the last popup. A fade-out started
 * with this controller as dispatcher ends in FlowGoToScene, so scene changes run
 * FlowStartGoingToScene first and OnEndFadeOut later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Implements EventListener so EventManager can deliver the events registered in Awake to
/// OnCustomEvent; all state lives in this one instance, reached through Instance.
/// </summary>
public class UISceneController : MonoBehaviour, EventListener {
    /// <summary>
    /// Vertical distance, in UI units, of the tutorial arrow's bounce: SetTutorialArrowScreenOffset
    /// tweens the arrow between local (0,0,0) and (0,30,0).
    /// </summary>
    private const float TUTORIAL_MOVE_AMPLITUDE = 30f;
    /// <summary>
    /// Default alpha for the tutorial curtain outside the focus circle; ShowTutorialCurtain and
    /// ShowTutorialFocusInWorldPos pass it to the shader's _MaxAlpha.
    /// </summary>
    public const float TUTORIAL_FOCUS_MAX_ALPHA = 0.7f;
    /// <summary>
    /// Focus open animation time used until InitTutorialDefaultValues replaces it with the value
    /// read from RulesManager.
    /// </summary>
    private const float TUTORIAL_FOCUS_OPEN_ANIM = 1.5f;

    private const string CHANNEL_LOG = "[UI] ";

    /// <summary>
    /// Cached singleton, filled lazily by Instance and set back to null in OnDestroy so a destroyed
    /// controller is not returned.
    /// </summary>
    private static UISceneController uiSceneController = null;

    /// <summary>
    /// Depth of TopUI's "Currencies" panel, captured the first time GetTopUI finds an active TopUI;
    /// restored when a blur curtain hides. Stays 1 if no such panel is found.
    /// </summary>
    private int originalTopUIDepth = 1;
    /// <summary>
    /// Alpha of the top popup curtain read in Awake; ChangePopupsCurtainTop uses it while at most
    /// one popup is open and 0.85 once there are more.
    /// </summary>
    private float originalAlpha = 0.5f;
    public float fadeDuration = 0.5f;
    /// <summary>
    /// Counted down every Update. The first PlaySpeechMission waits whatever is left, then sets it
    /// to 0 so later speeches start at once. Example: with 2 s and a speech requested 0.5 s after
    /// load, about 1.5 s remain.
    /// </summary>
    public float delayBeforeSpeech = 2f;
    private bool allInputsEnabled = true;

    /// <summary>
    /// UI cameras added and removed through UIRegisterCamera and UIUnregisterCamera events;
    /// EnableAllInputs and DisableAllInputs act on every camera in this list.
    /// </summary>
    public List<UICamera> uiCameras;

    /// <summary>
    /// Set when a net error popup is closed and consumed by the next Update, which clears it and
    /// calls FlowManager.GoToLoading, so the reload happens outside the popup's close callback.
    /// </summary>
    bool needsToReload;
    /// <summary>
    /// Seconds accumulated in Update; reset to 0 in Start and in Clear.
    /// </summary>
    float timeSinceStarted;

    #region Popups
    public GameObject popupsParent;
    private Transform popupsParentTransform;
    /// <summary>
    /// Saved when a popup opens during a speech and written back once the popup count falls to the
    /// count recorded when the speech started.
    /// </summary>
    private float popupsParentOrigZ;     // Used by speech to change popup position on the Z axis
    public GameObject popupsCurtainTop;
    public GameObject popupsCurtainTopCollider;
    public GameObject popupsCurtainBottom;
    public FadeController popupsCurtainBottomFade;
    /// <summary>
    /// Callback given to HidePopupsCurtainBottom, held until the fade-in ends in
    /// OnHidePopupsCurtainBottom; a second hide call before then replaces it.
    /// </summary>
    private EventDelegate.Callback onPopupsCurtainBottomFadeFinished;
    /// <summary>
    /// Parent of the top curtain at Awake; the curtain is put back here, hidden, whenever no popup
    /// holds it. Assigned only when PopupManager exists.
    /// </summary>
    private GameObject popupsCurtainsParent;
    #endregion

    // TopUI
    private TopUI topUI;

    // Speech Popups
    private int popupsOpenWhenOpeningSpeech = 0;

    /// <summary>
    /// Cameras turned off by SwitchCameras(false), kept so SwitchCameras(true) can turn the same
    /// ones back on.
    /// </summary>
    List<Camera> disabledCams;
    /// <summary>
    /// The waiting popup currently handed to PopupManager; OpenWaitingPopup creates one only while
    /// this is null.
    /// </summary>
    Popup waitingPopup;

    // CURRENCY LAYER
    private GameObject currenciesParticlesControllerPrefab;

    /// <summary>
    /// Each of these factories returns a fresh event object per call; callers fill it in and
    /// dispatch it through EventManager.
    /// </summary>
    public static UIFadeEvent GetUIFadeEvent() {
        return new UIFadeEvent();
    }

    public static UIButtonSceneEvent GetUIButtonSceneEvent() {
        return new UIButtonSceneEvent();
    }

    public static TutorialEvent GetTutorialEvent() {
        return new TutorialEvent();
    }

    /// <summary>
    /// Looks the controller up with FindObjectOfType on first use after a null cache; returns null
    /// when no UISceneController exists in the scene.
    /// </summary>
    public static UISceneController Instance
    {
        get
        {
            if (uiSceneController == null) {
                uiSceneController = GameObject.FindObjectOfType(typeof(UISceneController)) as UISceneController;
            }
            return uiSceneController;
        }
    }

    /// <summary>
    /// ScreenInit runs first so screen sizes are ready before tutorial code uses them. The whole UI
    /// root is placed at local z -20 and popups at the parent's origin.
    /// </summary>
    void Awake() {
        ScreenInit();
        
        transform.localPosition = new Vector3(0f, 0f, -20f);

        // Popup System
        if (popupsParent != null) {
            popupsParentTransform = popupsParent.transform;
            popupsParentTransform.localPosition = Vector3.zero;
        }

        // Listeners are registered only when a PopupManager exists; OnDestroy removes the same
        // thirteen events whenever EventManager still exists, so any event added here must also be
        // removed there.
        if (InstanceManager.PopupManager != null) {
            EventManager.Instance.AddEventListener(EventManager.EventName.PopupOpen, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.PopupClosed, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIShowBlurFadeCurtain, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIHideBlurFadeCurtain, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIFadeEvent, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIRegisterCamera, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIUnregisterCamera, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.NetError, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.PvPBattleDisabled, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.PvPCannotConnect, this);

            // Remembers the curtain's starting parent so PopupClosed and RefreshPopupsCurtainTop
            // can return it there.
            popupsCurtainsParent = popupsCurtainTop.transform.parent.gameObject;
        }

        // FastNotifications
        FastNotifications_Awake();

        // TUTORIAL
        TutorialAwake();

        // PopupsCurtainTop original color
        UIWidget popupsCurtainTopSprite = popupsCurtainTop.GetComponent<UIWidget>();
        if (popupsCurtainTopSprite != null) {
            // Read before any ChangePopupsCurtainTop call has changed the widget, so it holds the
            // designer's alpha.
            originalAlpha = popupsCurtainTopSprite.alpha;
        }

        if (popupsCurtainBottomFade != null) {
            // Keeps the bottom curtain from running a fade-in on start; it only appears through
            // ShowPopupsCurtainBottom.
            popupsCurtainBottomFade.NeedsToStartWithFadeIn = false;
        }

        // Selects the quality level first, then applies the shadow distance for that level.
        InstanceManager.CustomSettings.SelectSettingsLevel();
        InstanceManager.CustomSettings.ApplyShadowDistance();
    }

    void Start() {
        timeSinceStarted = 0;
    }

    /// <summary>
    /// Searches every loaded TopUI, inactive ones included, via Resources.FindObjectsOfTypeAll and
    /// keeps the last one that is active and enabled. The result is cached; if none qualifies, null
    /// is returned and the search repeats on the next call.
    /// </summary>
    public TopUI GetTopUI() {
        if (topUI == null) {
            TopUI[] topUICandidates = Resources.FindObjectsOfTypeAll<TopUI>();
            if (topUICandidates != null && topUICandidates.Length > 0) {
                for (int i = 0; i < topUICandidates.Length; ++i) {
                    if (topUICandidates[i].isActiveAndEnabled) {
                        topUI = topUICandidates[i];
                    }
                }
            }

            if (topUI != null) {
                // The currency panel depth is read once, at the moment the TopUI is first found,
                // and becomes the depth restored later by the blur curtain hide events.
                Transform currencies = topUI.transform.FindChild("Currencies");
                if (currencies != null) {
                    UIPanel currencyPanel = currencies.GetComponent<UIPanel>();
                    if (currencyPanel != null) {
                        originalTopUIDepth = currencyPanel.depth;
                    }
                }
            }
        }

        return topUI;
    }

    /// <summary>
    /// Creates the list on demand and ignores a camera already present; each newly registered
    /// camera has multi-touch turned off.
    /// </summary>
    void RegisterUICamera(UICamera _camera) {
        if (uiCameras == null) {
            uiCameras = new List<UICamera>();
        }

        if (!uiCameras.Contains(_camera)) {
            _camera.allowMultiTouch = false;
            uiCameras.Add(_camera);
        }
    }

    void UnregisterUICamera(UICamera _camera) {
        if (uiCameras != null && uiCameras.Contains(_camera)) {
            uiCameras.Remove(_camera);
        }
    }

    // CURRENCY PANEL DEPTH

    public int GetOriginalCurrenciesPanelDepth() {
        return originalTopUIDepth;
    }

    public void SetDangerLevelsVisible(bool value) {
        TopUI topUI = GetTopUI();
        if (topUI != null) {
            topUI.SetDangerLevelIsVisible(value);
        }
    }

    /// <summary>
    /// Resets the blur curtain, the pending fade event, the pending scene target, the queued
    /// speech, the flow state and the pooled feedback string, then restarts the elapsed-time
    /// counter.
    /// </summary>
    public void Clear() {
        ClearBlurFrom3DCurtain();
        ClearFade();
        ClearFlowGoToScene();
        ClearSpeechMission();
        ClearFlow();
        ClearSpeechBattleFeedback();

        timeSinceStarted = 0f;
    }

    /// <summary>
    /// The singleton reference is dropped first so Instance cannot hand out this object while it is
    /// being torn down; then state is cleared and listeners removed.
    /// </summary>
    void OnDestroy() {
        uiSceneController = null;

        Clear();

        // POPUPS
        if (EventManager.Instance != null) {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PopupOpen, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PopupClosed, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowBlurFrom3DCurtain, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideBlurFrom3DCurtain, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowBlurFadeCurtain, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideBlurFadeCurtain, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIFadeEvent, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIRegisterCamera, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIUnregisterCamera, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.NetError, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PvPBattleDisabled, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PvPCannotConnect, this);
        }

        // References are nulled after the listeners are removed so no event can arrive into a
        // half-cleared controller.
        popupsParent = null;
        popupsParentTransform = null;
        uiCameras = null;
        popupsCurtainTop = null;
        popupsCurtainTopCollider = null;
        popupsCurtainBottom = null;
        popupsCurtainBottomFade = null;
        onPopupsCurtainBottomFadeFinished = null;
        popupsCurtainsParent = null;
        topUI = null;
        blurFrom3DCurtain = null;
        blurFadeCurtain = null;
        fadeController = null;
        speechPlayerMissionRoot = null;
        speechPlayerMission = null;
        speechTask = null;
        onPlaySequenceDone = null;
        speechPlayerBattleFeedback = null;
        tutorialArrowPrefab = null;
        tutorialArrow = null;
        tutorialArrowRoot = null;
        tutorialHighlightedParent = null;
        tutorialCurtain = null;
        tutorialCurtainMaterial = null;
        tutorialTexture = null;
        gosHighlighted = null;
        lockParent = null;
        unlockGOs = null;
        fingerPrefab = null;
        finger = null;
        fastNotificationPrefab = null;
        fastNotificationsPanel = null;
        uiRoot = null;
        sceneTouchController = null;
    }

    /// <summary>
    /// Forwards Unity's level-loaded message to FlowManager.
    /// </summary>
    void OnLevelWasLoaded() {
        InstanceManager.FlowManager.OnLevelWasLoaded();
    }

    /// <summary>
    /// Per-frame order: timers, flow task stepping, metrics delta, deferred reload, fast
    /// notifications, tutorial defaults, tutorial focus, then debug keys.
    /// </summary>
    void Update() {
        timeSinceStarted += Time.deltaTime;

        if (delayBeforeSpeech > 0f) {
            delayBeforeSpeech -= Time.deltaTime;
        }

        // UPDATE FLOW TASKS
        if (flowTaskIsEnabled) {
            if (flowTask != null) {
                flowTask.Update();
            }

            if (needsToCalculateNextFlowTask) {
                CalculateNextFlowTaskToPerform();
            }
        }

        if (InstanceManager.MetricsManager != null) {
            InstanceManager.MetricsManager.parameters.SetCurrentDeltaTime(Time.deltaTime);
        }

        // Cleared before GoToLoading so the reload is requested only once even if loading takes
        // several frames.
        if (needsToReload) {
            needsToReload = false;
            InstanceManager.FlowManager.GoToLoading();
        }

        FastNotifications_Update();

        // Tutorial defaults wait until DefinitionsManager reports ready, then load once.
        if(!tutorialDefaultValuesLoaded) {
            if(DefinitionsManager.Instance != null && DefinitionsManager.Instance.IsReady()) {
                InitTutorialDefaultValues();
            }
        }

        TutorialFocusUpdate();

        if(InstanceManager.Config.UseKeyboard()) {
            if(Input.GetKeyDown(KeyCode.O)) {
                InstanceManager.RequestNetwork.ForceOutOfSync();
            }
            else if(Input.GetKeyDown(KeyCode.F)) {
                InstanceManager.Instance.FreeMemory();
            }
            else if(Input.GetKeyDown(KeyCode.I)) {
                if(allInputsEnabled) {
                    DisableAllInputs();
                }
                else {
                    EnableAllInputs();
                }
            }
        }
    }

    /// <summary>
    /// Seconds since Start or the last Clear, accumulated from Time.deltaTime, so it follows
    /// Time.timeScale.
    /// </summary>
    public float TimeSinceStarted {
        get {
            return timeSinceStarted;
        }
    }

    //--------------------------------------------------
    #region Back Button
    public bool NeedsToProcessBack() {
        // True while an ad is being processed, any popup is open, or a speech mission is flagged
        // as playing; OnBackPressed then decides which of them takes the back press.
        return AdFlowController.Manager_IsProcessingAnAd() 
            || InstanceManager.PopupManager.GetPopupsCount() > 0 
            || IsASpeechMissionBeingPlayed();
    }

    /// <summary>
    /// Priority is ad, then popups, then speech. Popups win only when more are open than when the
    /// speech began. Example: speech started with 1 popup open; with 1 open the speech gets the
    /// back press, with 2 open PopupManager does.
    /// </summary>
    public void OnBackPressed() {
        if(AdFlowController.Manager_IsProcessingAnAd()) {
            Debug.Log("[BACK] " + Time.timeSinceLevelLoad);
            AdFlowController.Manager_CancelAd();
        }
        else if(InstanceManager.PopupManager.GetPopupsCount() > popupsOpenWhenOpeningSpeech) {
            InstanceManager.PopupManager.OnBackPressed();
        }
        else if(IsASpeechMissionBeingPlayed()) {
            OnSpeechPlayerMissionBack();
        }
    }
    #endregion

    #region Popups Curtain Bottom
    /// <summary>
    /// Only activates and colours the curtain when it is present and not already on; otherwise the
    /// callback, if any, runs at once, so callers always get their callback.
    /// </summary>
    public void ShowPopupsCurtainBottom(Color _color, float _duration, float _maxAlpha, EventDelegate.Callback _onTransitionFinished = null) {
        if (popupsCurtainBottom != null && !IsPopupsCurtainBottomOn()) {
            popupsCurtainBottom.SetActive(true);
            UITexture texture = popupsCurtainBottom.GetComponent<UITexture>();
            if (texture != null) {
                texture.color = _color;
            }

            // The caller's callback is handed straight to the fade controller together with
            // duration and max alpha.
            popupsCurtainBottomFade.StartFadeOut(_onTransitionFinished, false, _duration, _maxAlpha);
        }
        else if (_onTransitionFinished != null) {
            _onTransitionFinished();
        }
    }

    /// <summary>
    /// Hides only when the curtain is on. The caller's callback is stored and the fade ends in
    /// OnHidePopupsCurtainBottom, which runs it before deactivating the curtain; when already off
    /// the callback runs at once.
    /// </summary>
    public void HidePopupsCurtainBottom(float _duration, EventDelegate.Callback _onTransitionFinished = null) {
        if (popupsCurtainBottom != null && IsPopupsCurtainBottomOn()) {
            onPopupsCurtainBottomFadeFinished = _onTransitionFinished;
            popupsCurtainBottomFade.StartFadeIn(OnHidePopupsCurtainBottom, _duration);
        }
        else if (_onTransitionFinished != null) {
            _onTransitionFinished();
        }
    }

    /// <summary>
    /// The stored callback is cleared after it runs so a later fade cannot fire it twice.
    /// </summary>
    void OnHidePopupsCurtainBottom() {
        if (onPopupsCurtainBottomFadeFinished != null) {
            onPopupsCurtainBottomFadeFinished();
            onPopupsCurtainBottomFadeFinished = null;
        }

        if (popupsCurtainBottom != null) {
            popupsCurtainBottom.SetActive(false);
        }
    }

    /// <summary>
    /// Reports the curtain's own active flag, not whether its parents are active; false when no
    /// curtain is set.
    /// </summary>
    public bool IsPopupsCurtainBottomOn() {
        return popupsCurtainBottom != null ? popupsCurtainBottom.activeSelf : false;
    }
    #endregion

    #region Popups Curtain Top
    /// <summary>
    /// Moves the top curtain under the given parent at local z 1 and puts the separate collider at
    /// the same world point. Both are deactivated during the change and end in the requested state.
    /// </summary>
    void ChangePopupsCurtainTop(GameObject parent, bool value) {
        if (popupsCurtainTop != null) {
            // Reparenting
            NGUITools.SetParentToChild(parent, popupsCurtainTop, true);
            popupsCurtainTop.transform.localPosition = new Vector3(0f, 0f, 1f);

            // Secondary collider reparenting
            Vector3 worldPos = parent.transform.TransformPoint(popupsCurtainTop.transform.localPosition);
            popupsCurtainTopCollider.transform.position = worldPos;
            popupsCurtainTop.SetActive(false);
            popupsCurtainTopCollider.SetActive(false);

            // Widget changes (global depth)
            UIWidget widget = popupsCurtainTop.GetComponent<UIWidget>();
            // Depth -1000 places the curtain below the popup's own widgets.
            widget.depth = -1000;
            widget.enabled = true;
            
            // Alpha
            if (InstanceManager.PopupManager.GetPopupsCount() > 1) {
                widget.alpha = 0.85f;
            }
            else {
                widget.alpha = originalAlpha;
            }

            // Event
            popupsCurtainTop.SetActive(value);
            popupsCurtainTopCollider.SetActive(value);
        }
    }

    /// <summary>
    /// With no popups the curtain returns, hidden, to its starting parent; otherwise it moves under
    /// the last popup and is shown only if that popup uses a back curtain.
    /// </summary>
    public void RefreshPopupsCurtainTop() {
        if (InstanceManager.PopupManager.GetPopupsCount() == 0) {
            ChangePopupsCurtainTop(popupsCurtainsParent, false);
        }
        else {
            Popup lastPopup = InstanceManager.PopupManager.GetLastPopup();
            if (lastPopup != null) {
                ChangePopupsCurtainTop(lastPopup.gameObject, lastPopup.UsesBackCurtain());
            }
        }

        // At the end we move the collider
        if (popupsCurtainTop != null && popupsCurtainTopCollider != null) {
            popupsCurtainTopCollider.transform.position = popupsCurtainTop.transform.position;
        }
    }

    /// <summary>
    /// Switches only the curtain; the collider keeps its current state.
    /// </summary>
    public void EnablePopupTopCurtain(bool value) {
        popupsCurtainTop.SetActive(value);
    }

    #endregion

    #region Topui
    public void SetPauseButtonEnabled(bool value) {
        TopUI topUI = GetTopUI();
        if (topUI != null) {
            topUI.SetPauseIsEnabled(value);
        }
    }
    #endregion

    #region Events Listeners
    // CurrencyButtons, BackCurtain ...
    void OnPopupOpened(Popup _popup) {
        // Called back by a popup once it has opened, moving the top curtain onto that popup.
        ChangePopupsCurtainTop(_popup.gameObject, _popup.UsesBackCurtain());
    }

    /// <summary>
    /// Single entry point for every event registered in Awake; each case casts the event to its
    /// concrete type.
    /// </summary>
    public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev) {
        switch (_type) {
            case EventManager.EventName.PopupOpen:
                // Opened popup is placed under popupsParent and the curtain and collider are
                // switched on. A popup marked ShowOnTheTopOfEverything gets a depth of fade panel
                // depth plus 100 (1500 without a fade controller); any other popup triggers a
                // re-sort and a speech depth update.
                PopupEvent openEvent = _ev as PopupEvent;
                Popup openedPopup = openEvent.popup;
                if (popupsParent != null) {
                    openedPopup.SetParent(popupsParent);

                    if (popupsCurtainTop != null) {
                        popupsCurtainTop.SetActive(true);
                    }

                    if (popupsCurtainTopCollider != null) {
                        popupsCurtainTopCollider.SetActive(true);
                    }

                    if (openedPopup.ShowOnTheTopOfEverything) {
                        UIPanel panel = openedPopup.GetComponent<UIPanel>();
                        if (panel != null) {
                            if (fadeController != null) {
                                panel.depth = fadeController.GetPanelDepth() + 100;
                            } else {
                                panel.depth = 1500;
                            }
                        }
                    }
                    else {
                        InstanceManager.PopupManager.SortPopupsByDepth();
                        UpdateSpeechDepth();
                    }
                }
                // onOpenedPopup is set before Open so the curtain moves to this popup when it
                // finishes opening. Arrow and finger are hidden but their active flags are kept,
                // so the close path can bring them back.
                openedPopup.onOpenedPopup = OnPopupOpened;
                openedPopup.Open();
                SetTutorialArrowIsVisible(false);
                SetFingerIsVisible(false);

                //currency buttons
                TopUI topUI = GetTopUI();
                if (topUI != null)
                {
                    topUI.SetCurrencyButtonsVisible(false);
                }

                // Change popups origin if speech is playing
                if (speechPlayerMission != null && IsASpeechMissionBeingPlayed() && popupsParentTransform != null) {
                    
                    // Pushes popups in front of the playing speech: the current z is saved and
                    // replaced by the speech's minimum z less 10. Example: a minimum z of -500
                    // puts popups at -510.
                    Vector3 localPos = popupsParentTransform.localPosition;
                    popupsParentOrigZ = localPos.z;
                    localPos.z = speechPlayerMission.GetMinZ() - 10f;
                    popupsParentTransform.localPosition = localPos;
                }

                break;

            case EventManager.EventName.PopupClosed:
                // Curtain is parked, hidden, under its starting parent; this handler does not
                // reattach it to the popups that remain.
                ChangePopupsCurtainTop(popupsCurtainsParent, false);

                PopupEvent closeEvent = _ev as PopupEvent;
                Popup p = closeEvent.popup;
                InstanceManager.PopupManager.OnPopupClosed(p);

                //currency buttons
                topUI = GetTopUI();
                // Currency buttons come back only when the last popup has closed.
                if (InstanceManager.PopupManager.GetPopupsCount() == 0)
                {
                    if (topUI != null)
                    {
                        topUI.SetCurrencyButtonsVisible(true);
                    }
                }

                // Counted after PopupManager has processed the close, so it excludes the popup
                // just closed.
                int remainingPopups = InstanceManager.PopupManager.GetPopupsCount();

                // Change popups origin if speech is playing
                if (speechPlayerMission != null && IsASpeechMissionBeingPlayed()
                    && remainingPopups <= popupsOpenWhenOpeningSpeech
                    && popupsParentTransform != null) {
                    // Popups return to their saved z once no more are open than when the speech
                    // started. Example: speech began with 1 popup, a second opened (z moved),
                    // closing it leaves 1, so z is restored.
                    Vector3 localPos = popupsParentTransform.localPosition;
                    localPos.z = popupsParentOrigZ;
                    popupsParentTransform.localPosition = localPos;
                }

                // Depth of the popups
                InstanceManager.PopupManager.SortPopupsByDepth();
                UpdateSpeechDepth();

                // Arrow and finger reappear only when no popups remain and they were active; the
                // arrow additionally needs the popup count it was shown with.
                if (remainingPopups <= 0) {
                    if (tutorialArrowIsActive) {
                        SetTutorialArrowIsVisible(true);
                    }

                    if (tutorialFingerIsActive) {
                        SetFingerIsVisible(true);
                    }
                }

                break;
                
            case EventManager.EventName.UIShowBlurFrom3DCurtain:
                ShowBlurFrom3DCurtain();
                break;

            case EventManager.EventName.UIHideBlurFrom3DCurtain:
                // Hiding a blur curtain puts the currency panel back at its captured depth,
                // undoing the raise applied in DoPlaySpeechMission.
                HideBlurFrom3DCurtain();
                // Curency buttons depth
                topUI = GetTopUI();
                if (topUI != null) {
                    topUI.SetCurrencyDepth(originalTopUIDepth);
                }
                break;

            case EventManager.EventName.UIShowBlurFadeCurtain:
                ShowBlurFadeCurtain();
                break;

            case EventManager.EventName.UIHideBlurFadeCurtain:
                HideBlurFadeCurtain();
                topUI = GetTopUI();
                if (topUI != null) {
                    topUI.SetCurrencyDepth(originalTopUIDepth);
                }
                break;

            case EventManager.EventName.UIFadeEvent:
                UIFadeEvent fadeEvent = _ev as UIFadeEvent;
                if (fadeEvent != null) {
                    OnCustomFadeEvent(fadeEvent);
                }
                break;

            case EventManager.EventName.NetError:
                // Builds one message popup for the error. Messages longer than 255 characters are
                // cut before being logged and shown.
                NetError netError = _ev as NetError;
                if (netError != null) {
                    PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessage();
                    popup.onClosed += NetErrorClosed;

                    SSString title = SSString.GetSSStringTemp();
                    SSString desc = SSString.GetSSStringTemp(1);
                    title.Text = "NetError";
                    if (netError.error_msg != null && netError.error_msg.Length > 255) {
                        netError.error_msg = netError.error_msg.Substring(0, 255);
                    }
                    desc.Text = netError.error_msg;
                    Debug.Log("NetError msg:" + netError.error_msg);
                    // Out-of-sync errors pick title, text and a single centre button by response
                    // code; every branch here hides the close button.
                    if (netError.isOutOfSync) {
                        switch (netError.response_code) {
                            case 1337: //banned
                                popup.closeButton.SetActive(false);
                                title.Text = Localization.Get("TID_POPUP_WARNING_BANNED_NAME");
                                desc.Text = Localization.Get("TID_POPUP_WARNING_BANNED_DESC");
                                SSString bannedButton = new SSString();
                                bannedButton.Tid = Localization.Get("TID_UI_SUPPORT");
                                popup.EnableCenterButton(bannedButton);
                                // The support button's yes response opens the support page through
                                // OpenCustomerSupport.
                                popup.onResponseYes += OpenCustomerSupport;
                                break;

                            case 60: //wrong accountId
                            case 61: //wrong deviceId
                                popup.closeButton.SetActive(false);
                                title.Text = Localization.Get("TID_POPUP_WARNING_ACCOUNT_OPEN_IN_OTHER_DEVICE_TITLE");
                                desc.Text = Localization.Get("TID_POPUP_WARNING_ACCOUNT_OPEN_IN_OTHER_DEVICE_BODY");
                                SSString reloadButton = new SSString();
                                reloadButton.Tid = Localization.Get("TID_BUTTON_RELOAD");
                                popup.EnableCenterButton(reloadButton);
                                break;

                            case 90: //boards version has changed
                                popup.closeButton.SetActive(false);
                                title.Text = Localization.Get("TID_POPUP_WARNING_LOAD_NEW_RULES_NAME");
                                desc.Text = Localization.Get("TID_POPUP_WARNING_LOAD_NEW_RULES_DESC");
                                SSString accept = new SSString();
                                accept.Tid = Localization.Get("TID_BUTTON_RELOAD");
                                popup.EnableCenterButton(accept);
                                break;

                            default:
                                popup.closeButton.SetActive(false);
                                title.Text = Localization.Get("TID_POPUP_WARNING_OOS_GENERAL_NAME");
                                // The code and the RequestNetwork uid are inserted as "[code:uid]"
                                // only when verbose debug is off; with it on, the raw error
                                // message set above stays as the description.
                                if (!InstanceManager.Config.UseDebugVerbose()) {
                                    desc.Text = Localization.Get("TID_POPUP_WARNING_OOS_GENERAL_DESC", new string[] { "[" + netError.response_code + ":" + InstanceManager.RequestNetwork.uid + "]" });
                                }
                                SSString reloadDefaultButton = new SSString();
                                reloadDefaultButton.Tid = Localization.Get("TID_BUTTON_RELOAD");
                                popup.EnableCenterButton(reloadDefaultButton);
                                break;
                        }
                        popup.SetupMessage(title, desc);
                    }
                    else {
                        if (netError.response_code == 426) { // 426 is the official Upgrade Required code                            
                            popup.closeButton.SetActive(false);
                            popup.title.gameObject.SetActive(false);
                            desc.Text = Localization.Get("TID_NOTIFICATION_NEW_VERSION");
                            // The updateVersionReward setting is passed to SetupNewVersionMessage
                            // together with the update button; the yes response opens the platform
                            // store.
                            string g = RulesManager.Instance.settings.Get("updateVersionReward");
                            popup.onResponseYes += OpenAppStore;
                            SSString gemsReward = new SSString();
                            gemsReward.Tid = Localization.Get("TID_BUTTON_UPDATE_TO_NEW_VERSION");
                            popup.SetupNewVersionMessage(desc, g, gemsReward);
                        }
                        else if(netError.response_code == -1001) { // This error is owned by the device customizer module, corrupted file
                            popup.closeButton.SetActive(false);
                            title.Text = "Customizer validation error"; // Localization not working during loading
                            desc.Text = netError.error_msg;
                            SSString accept = new SSString();
                            accept.Tid = Localization.Get("TID_GENERAL_ACCEPT");
                            popup.EnableCenterButton(accept);
                            popup.SetupMessage(title, desc);
                        }
                        else {
                            popup.closeButton.SetActive(false);
                            title.Text = Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_NAME");
                            // The response code and RequestNetwork uid are appended as "
                            // [code:uid]" so the failure can be identified from the message.
                            desc.Text = Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_DESC") + " [" + netError.response_code + ":" + InstanceManager.RequestNetwork.uid + "]";
                            SSString accept = new SSString();
                            accept.Tid = Localization.Get("TID_GENERAL_ACCEPT");
                            popup.EnableCenterButton(accept);
                            popup.SetupMessage(title, desc);
                        }
                    }
 
                    // The popup is forced on top (depth rule in the PopupOpen case), cameras named
                    // Over2D are switched off, and NetErrorClosed later restores them and
                    // schedules the reload.
                    popup.ShowOnTheTopOfEverything = true;
                    SwitchCameras(false);
                    InstanceManager.PopupManager.EnqueuePopup(popup);
                }
                break;
            case EventManager.EventName.PvPBattleDisabled:
                ShowPvPDisabled();
                break;

            case EventManager.EventName.PvPCannotConnect:
                ShowCannotConnectToPvPServer();
                break;

            case EventManager.EventName.SpeechExitSequenceDone:
                // Speech finished: scene touch is re-enabled, the speech flag cleared and the
                // popup baseline reset to 0, so back presses go to popups again.
                SetSceneTouchControllerIsEnabled(true);
                isSpeechPlayerMissionPlayed = false;
                popupsOpenWhenOpeningSpeech = 0;
                break;

            case EventManager.EventName.UIRegisterCamera:
            case EventManager.EventName.UIUnregisterCamera:
                // Both camera events share one case; the event's own type field decides between
                // register and unregister.
                UICameraEvent uie = _ev as UICameraEvent;
                if (uie != null) {
                    if (uie.type == EventManager.EventName.UIRegisterCamera) {
                        RegisterUICamera(uie.UICamera);
                    }
                    else {
                        UnregisterUICamera(uie.UICamera);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Queues a maintenance message built from localization ids; title and description use separate
    /// temporary strings.
    /// </summary>
    public void ShowPvPDisabled() {
        PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessage();

        SSString title = SSString.GetSSStringTemp();
        SSString desc = SSString.GetSSStringTemp(1);
        title.Tid = "TID_PVP_SERVER_MAINTENANCE_TITLE";
        desc.Tid = "TID_PVP_SERVER_MAINTENANCE_BODY";
        popup.SetupMessage(title, desc);
        InstanceManager.PopupManager.EnqueuePopup(popup);
    }

    public void ShowCannotConnectToPvPServer() {
        PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessage();

        SSString title = SSString.GetSSStringTemp();
        SSString desc = SSString.GetSSStringTemp(1);
        title.Tid = "TID_PVP_NO_CONNECTION_TITLE";
        desc.Tid = "TID_PVP_NO_CONNECTION_BODY";
        popup.SetupMessage(title, desc);
        InstanceManager.PopupManager.EnqueuePopup(popup);
    }

    public void ShowPvPMatchLost() {
        PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessage();

        SSString title = SSString.GetSSStringTemp();
        SSString desc = SSString.GetSSStringTemp(1);
        title.Tid = "TID_PVP_WARNING_MATCH_LOST_TITLE";
        desc.Tid = "TID_PVP_WARNING_MATCH_LOST_BODY";
        popup.SetupMessage(title, desc);
        InstanceManager.PopupManager.EnqueuePopup(popup);
    }

    #endregion

    /// <summary>
    /// Removes the handlers added for the error popup, flags a reload for the next Update and
    /// reactivates the cameras turned off when it opened.
    /// </summary>
    void NetErrorClosed(Popup p) {
        PopupMessage popup = p as PopupMessage;
        popup.onClosed -= NetErrorClosed;
        popup.onResponseYes -= OpenAppStore;
        needsToReload = true;
        SwitchCameras(true);
    }

    /// <summary>
    /// Opens the store URL the config returns for the current platform.
    /// </summary>
    public void OpenAppStore() {
        string appStoreLocation = InstanceManager.Config.GetPlatformStoreUrl();
        Application.OpenURL(appStoreLocation);
    }

    public void OpenCustomerSupport() {
        Application.OpenURL("http://support.example");
    }

    /// <summary>
    /// With false, every active camera whose name contains "Over2D" is deactivated and remembered;
    /// FindObjectsOfType skips inactive objects, so a second false call adds none twice. With true,
    /// the remembered cameras still alive are reactivated and the list is emptied.
    /// </summary>
    public void SwitchCameras(bool value) {
        if (disabledCams == null) {
            disabledCams = new List<Camera>();
        }

        if (!value) {
            //Find all current cameras, and store a reference to the ones that belong to the bg
            Camera[] allActiveCams = GameObject.FindObjectsOfType<Camera>();
            
            for (int i = 0, max = allActiveCams.Length; i < max; ++i) {
                Camera current = allActiveCams[i];
                if (current.name.Contains("Over2D"))
                {
                    current.gameObject.SetActive(false);
                    disabledCams.Add(current);
                }
            }
        }
        else {
            for (int i = 0, max = disabledCams.Count; i < max; ++i) {
                Camera camera = disabledCams[i];
                if (camera != null) {
                    camera.gameObject.SetActive(true);
                }
            }
            disabledCams.Clear();
        }
    }

    /// <summary>
    /// Creates and queues the waiting popup only if none is held; hideCircle deactivates the first
    /// UISprite found under it.
    /// </summary>
    public void OpenWaitingPopup(bool hideCircle = false) {
        if (waitingPopup == null) {
            waitingPopup = InstanceManager.PopupFactory.GetWaitingPopup();
            if (waitingPopup != null) {
                if (hideCircle) {
                    UISprite circle = waitingPopup.gameObject.GetComponentInChildren<UISprite>();
                    if (circle != null) {
                        circle.gameObject.SetActive(false);
                    }
                }
                InstanceManager.PopupManager.EnqueuePopup(waitingPopup);
            }
        }
    }

    /// <summary>
    /// Closes the held waiting popup if any; with finish true it also calls the shop's
    /// OnFinishBuyProcess with null when that callback is set.
    /// </summary>
    public void CloseWaitingPopup(bool finish = true) {
        if (waitingPopup != null) {
            waitingPopup.Close(false);
        }

        if(finish && InstanceManager.ShopManager.OnFinishBuyProcess != null ) {
            InstanceManager.ShopManager.OnFinishBuyProcess(null);
        }
    }

    #region BlurFrom3DCurtain
    /// <summary>
    /// Null-safe wrappers around the blur curtain; the show and hide forms are reached through UI
    /// events.
    /// </summary>
    public void ClearBlurFrom3DCurtain() {
        if (blurFrom3DCurtain != null) {
            blurFrom3DCurtain.Clear();
        }
    }

    void ShowBlurFrom3DCurtain() {
        if (blurFrom3DCurtain != null) {
            blurFrom3DCurtain.Show();
        }
    }

    void HideBlurFrom3DCurtain() {
        if (blurFrom3DCurtain != null) {
            blurFrom3DCurtain.Hide();
        }
    }

    public bool BlurFrom3DCurtainIsOn {
        get {
            return blurFrom3DCurtain != null ? blurFrom3DCurtain.IsOn : false;
        }
    }

    #endregion

    #region BlurFadeCurtain
    /// <summary>
    /// The fade-style curtain is a plain GameObject toggled with NGUITools.SetActiveSelf.
    /// </summary>
    void ShowBlurFadeCurtain() {
        if (blurFadeCurtain != null) {
            NGUITools.SetActiveSelf(blurFadeCurtain, true);
        }
    }

    void HideBlurFadeCurtain() {
        if (blurFadeCurtain != null) {
            NGUITools.SetActiveSelf(blurFadeCurtain, false);
        }
    }
    #endregion

    #region fade
    public BlurFrom3DCurtain blurFrom3DCurtain;
    public GameObject blurFadeCurtain;
    public FadeController fadeController;

    /// <summary>
    /// Fade event currently being served; kept until OnEndFadeOut re-dispatches it and ClearFade
    /// drops it.
    /// </summary>
    UIFadeEvent fadeEvent;

    void ClearFade() {
        fadeEvent = null;
    }

    /// <summary>
    /// Only StartOut is acted on: inputs are disabled and the fade controller fades out over
    /// fadeDuration to full alpha, with the event's showLoading flag, ending in OnEndFadeOut.
    /// </summary>
    void OnCustomFadeEvent(UIFadeEvent _fadeEvent) {
        fadeEvent = _fadeEvent;
        switch (fadeEvent.action) {
            case UIFadeEvent.EAction.StartOut: {
                    if (fadeController != null) {
                        DisableAllInputs();
                        fadeController.StartFadeOut(OnEndFadeOut, 
                            fadeEvent.showLoading, fadeDuration, 1f);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// When a scene change was requested during a running fade, the event is claimed by this
    /// controller so the change still happens. The same event object is then re-dispatched as
    /// FinishOut and forgotten.
    /// </summary>
    void OnEndFadeOut() {
        if (fadeEvent != null) {
            if (forceFlowGoToScene) {
                fadeEvent.dispatcher = this;
            }
            if (fadeEvent.dispatcher == this) {
                FlowGoToScene();
            }
            fadeEvent.action = UIFadeEvent.EAction.FinishOut;
            EventManager.Instance.DispatchEvent(fadeEvent);
            ClearFade();
        }
    }

    /// <summary>
    /// Marks the fade controller so it does not start with a fade-in.
    /// </summary>
    public void ShowFadeStill() {
        if (fadeController != null) {
            fadeController.NeedsToStartWithFadeIn = false;
        }
    }

    public void HideFade() {
        if (fadeController != null) {
            fadeController.Hide();
        }
    }

    #endregion

    #region flow
    /// <summary>
    /// Scene requested by FlowStartGoingToScene, consumed and reset to None by FlowGoToScene.
    /// </summary>
    FlowManager.EScene flowSceneTo;

    /// <summary>
    /// Scene key passed to FlowManager.GetCurrentFlowTask when fetching the next task.
    /// </summary>
    FlowManager.EScene flowCurrentScene;
    Task flowTask;

    bool flowTaskIsEnabled;
    bool needsToCalculateNextFlowTask;

    /// <summary>
    /// Invoked once when a fetch finds no further flow task, then cleared.
    /// </summary>
    EventDelegate.Callback onFlowTasksDone;

    /// <summary>
    /// Set when a scene change is requested while a fade-out is already playing, so OnEndFadeOut
    /// performs it.
    /// </summary>
    bool forceFlowGoToScene = false;
    /// <summary>
    /// Passed to GoToCurrentCity; FlowStartGoingToCity sets it from its argument.
    /// </summary>
    bool flowSceneToInHangar = true;

    /// <summary>
    /// Returns the held task and resets enablement, scene key, the fetch request, the forced scene
    /// change and the hangar flag.
    /// </summary>
    void ClearFlow() {
        ClearFlowTask();

        flowTaskIsEnabled = false;
        flowCurrentScene = FlowManager.EScene.None;

        needsToCalculateNextFlowTask = false;

        forceFlowGoToScene = false;
        flowSceneToInHangar = true;
    }

    /// <summary>
    /// The task goes back to TaskManager's pool and the reference is dropped; without a TaskManager
    /// the reference is kept.
    /// </summary>
    void ClearFlowTask() {
        if (flowTask != null && InstanceManager.TaskManager != null) {
            InstanceManager.TaskManager.ReturnTask(flowTask);
            flowTask = null;
        }
    }

    /// <summary>
    /// Only records the scene key and completion callback; nothing runs until
    /// SetFlowTaskIsEnabled(true).
    /// </summary>
    public void SetupFlowTask(FlowManager.EScene _scene, EventDelegate.Callback _onFlowTasksDone = null) {
        flowCurrentScene = _scene;
        onFlowTasksDone = _onFlowTasksDone;
    }

    /// <summary>
    /// Enabling resumes a held task, or fetches and performs the next one at once. Disabling stops
    /// Update from stepping tasks and from chaining to the next.
    /// </summary>
    public void SetFlowTaskIsEnabled(bool _value) {
        Log("SetFlowTaskIsEnabled " + _value);
        flowTaskIsEnabled = _value;
        if (flowTaskIsEnabled) {
            if (flowTask != null) {
                PerformCurrentFlowTask();
            }
            else {
                needsToCalculateNextFlowTask = true;
                CalculateNextFlowTaskToPerform();
            }
        }
    }

    public bool GetFlowTaskIsEnabled() {
        return flowTaskIsEnabled;
    }

    /// <summary>
    /// Has a side effect: when no task is held it fetches and keeps the current one, which a later
    /// enable then performs.
    /// </summary>
    public bool IsThereFlowTasksPending() {
        bool value = flowTask != null;
        if (value == false) {
            flowTask = InstanceManager.FlowManager.GetCurrentFlowTask(flowCurrentScene);
            value = flowTask != null;
        }

        return value;
    }

    public Task GetFlowTaskPending() {
        Task task = null;
        if (IsThereFlowTasksPending()) {
            task = flowTask;
        }
        return task;
    }

    /// <summary>
    /// Acts only when enabled and a fetch was requested. The old task is returned before the new
    /// one is fetched, and a null result runs the completion callback through
    /// PerformCurrentFlowTask.
    /// </summary>
    void CalculateNextFlowTaskToPerform() {
        if (flowTaskIsEnabled && needsToCalculateNextFlowTask) {
            needsToCalculateNextFlowTask = false;

            ClearFlowTask();

            flowTask = InstanceManager.FlowManager.GetCurrentFlowTask(flowCurrentScene);
            PerformCurrentFlowTask();
        }
    }

    /// <summary>
    /// A task already performing is not started again, so toggling enablement does not run it
    /// twice. With no task, onFlowTasksDone fires once and is cleared.
    /// </summary>
    void PerformCurrentFlowTask() {
        string msg = "PerformCurrentFlowTask " + flowTask;
        if(flowTask != null) {
            msg = msg + " type = " + flowTask.Type;
        }

        Log(msg);

        if (flowTask != null) {
            if (!flowTask.IsPerforming) {
                flowTask.Perform(OnFlowTaskDone);
            }
        }
        else {
            if (onFlowTasksDone != null) {
                onFlowTasksDone();
                onFlowTasksDone = null;
            }
        }
    }

    /// <summary>
    /// Trace: task A finishes, is returned to the pool, the fetch flag is raised; next Update
    /// fetches task B, or none, which fires onFlowTasksDone. If disabled meanwhile, no fetch is
    /// requested.
    /// </summary>
    void OnFlowTaskDone() {
        Log("OnFlowTaskDone " + flowTaskIsEnabled);
        ClearFlowTask();

        if (flowTaskIsEnabled) {
            needsToCalculateNextFlowTask = true;
        }
    }

    void ClearFlowGoToScene() {
        flowSceneTo = FlowManager.EScene.None;
    }

    /// <summary>
    /// Does nothing beyond storing the target when there is no fade controller. If a fade-out is
    /// already playing the change is forced at its end; otherwise a StartOut fade event is
    /// dispatched with this as dispatcher. Flow tasks are then disabled.
    /// </summary>
    public void FlowStartGoingToScene(FlowManager.EScene _flowSceneTo, bool _needsToWrapDotsInLoading = true) {
        flowSceneTo = _flowSceneTo;
        if (fadeController != null) {
            if (flowSceneTo == FlowManager.EScene.City) {
                flowSceneToInHangar = true;
            }

            if (fadeController.IsPlayingFadeOut()) {
                forceFlowGoToScene = true;
            }
            else {
                UIFadeEvent fadeEvent = UISceneController.GetUIFadeEvent();
                fadeEvent.SetupStartOut(this, 
                    _flowSceneTo != FlowManager.EScene.OutOfSyncScene);
                EventManager.Instance.DispatchEvent(fadeEvent);
            }
            
            SetFlowTaskIsEnabled(false);
        }
    }

    /// <summary>
    /// The hangar flag is set after the call; this works because the scene change happens later,
    /// when the fade-out ends.
    /// </summary>
    public void FlowStartGoingToCity(bool _startInHangarView, bool _needsToWrapDotsInLoading = true) {
        FlowStartGoingToScene(FlowManager.EScene.City, _needsToWrapDotsInLoading);
        flowSceneToInHangar = _startInHangarView;
    }

    /// <summary>
    /// Maps the stored target to a FlowManager call; targets without a case do nothing, but the
    /// target is cleared either way.
    /// </summary>
    void FlowGoToScene() {
        if (flowSceneTo != FlowManager.EScene.None) {
            FlowManager flowManager = InstanceManager.FlowManager;
            switch (flowSceneTo) {
                case FlowManager.EScene.Tavern:
                    flowManager.GoToCurrentTavern();
                    break;

                case FlowManager.EScene.City:
                    flowManager.GoToCurrentCity(flowSceneToInHangar);
                    break;
                    
                case FlowManager.EScene.WorldMapAndNavigation:
                    flowManager.GoToWorldMapAndNavigation();
                    break;

                case FlowManager.EScene.PvPLoading:
                    flowManager.GoToPvPLoading();
                    break;
                    
                case FlowManager.EScene.PvPBattle:
                    flowManager.GoToPvPBattle();
                    break;

                case FlowManager.EScene.OutOfSyncScene:
                    flowManager.GoToOutOfSyncScene();
                    break;
            }
            ClearFlowGoToScene();
        }        
    }
    #endregion

    #region speech mission
    public Transform speechPlayerMissionRoot;
    public SpeechPlayerMission speechPlayerMission;

    SpeechTask speechTask;
    SpeechPlayer.OnPlaySequenceDone onPlaySequenceDone;

    /// <summary>
    /// Set by the first PlaySpeechMission and cleared by SpeechExitSequenceDone;
    /// SpeechMissionStarted is dispatched only on the false-to-true change.
    /// </summary>
    bool isSpeechPlayerMissionPlayed = false;

    void ClearSpeechMission() {
        speechTask = null;
        onPlaySequenceDone = null;
    }

    /// <summary>
    /// Puts the speech panel one above the last popup, or one above the blur curtain when it is on.
    /// Example: last popup depth 40 gives 41; a visible blur curtain at 60 gives 61.
    /// </summary>
    void UpdateSpeechDepth() {
        int depth = InstanceManager.PopupManager.GetLastPopupDepth();
        if (blurFrom3DCurtain != null && blurFrom3DCurtain.IsOn) {
            depth = blurFrom3DCurtain.Depth;
        }
        SetSpeechDepth(depth + 1);
    }

    /// <summary>
    /// Requires speechPlayerMission to be set but writes the depth to the UIPanel on
    /// speechPlayerMissionRoot.
    /// </summary>
    void SetSpeechDepth(int depth) {
        if (speechPlayerMission != null) {
            UIPanel panel = speechPlayerMissionRoot.GetComponent<UIPanel>();
            if (panel != null) {
                panel.depth = depth;
            }
        }
    }

    /// <summary>
    /// Stores the task and callback, turns scene touch off, then plays now or after the remaining
    /// delayBeforeSpeech through Invoke. In the delayed path inputs stay disabled until
    /// DoPlaySpeechMission re-enables them.
    /// </summary>
    public void PlaySpeechMission(SpeechTask _speechTask, SpeechPlayer.OnPlaySequenceDone _onPlaySequenceDone = null) {
        ClearSpeechMission();

        SetSceneTouchControllerIsEnabled(false);

        if (!isSpeechPlayerMissionPlayed) {
            isSpeechPlayerMissionPlayed = true;
            EventManager.Instance.DispatchEvent(EventManager.EventName.SpeechMissionStarted);
        }

        speechTask = _speechTask;
        onPlaySequenceDone = _onPlaySequenceDone;

        if (delayBeforeSpeech > 0f) {
            DisableAllInputs();
            Invoke("DoPlaySpeechMission", delayBeforeSpeech);
            delayBeforeSpeech = 0f;
        } else {
            DoPlaySpeechMission();
        }
    }

    public bool IsASpeechMissionBeingPlayed() {
        return isSpeechPlayerMissionPlayed;
    }

    void OnSpeechPlayerMissionBack() {
        if (speechPlayerMission != null) {
            speechPlayerMission.OnBack();
        }
    }

    /// <summary>
    /// Runs only with a stored task. The curtain chosen by the task's type is lifted one above the
    /// last popup, currencies one above that, and the speech plays at that panel depth. Example:
    /// last popup 10 gives curtain 11, currencies and speech 12; with no curtain both are 11.
    /// </summary>
    void DoPlaySpeechMission() {
        if (speechTask != null) {
            EnableAllInputs();
            GameObject curtainGo = null;
            switch (speechTask.CurtainType) {
                case SpeechPlayerMission.ECurtainType.BlurFrom3D:
                    if (blurFrom3DCurtain != null) {
                        curtainGo = blurFrom3DCurtain.gameObject;
                    }
                    break;
                case SpeechPlayerMission.ECurtainType.BlurFade:
                    if (blurFadeCurtain != null) {
                        curtainGo = blurFadeCurtain;
                    }
                    break;
                case SpeechPlayerMission.ECurtainType.None:
                    break;
            }

            int topUIDepth = InstanceManager.PopupManager.GetLastPopupDepth() + 1;
            if (curtainGo != null) {
                UIPanel curtainPanel = curtainGo.GetComponentInParent<UIPanel>();
                if (curtainPanel != null) {
                    curtainPanel.depth = InstanceManager.PopupManager.GetLastPopupDepth() + 1;
                    topUIDepth = curtainPanel.depth + 1;
                }
            }

            TopUI topUI = GetTopUI();
            if (topUI != null) {
                topUI.SetCurrencyDepth(topUIDepth);
            }

            speechPlayerMission.Play(speechTask, onPlaySequenceDone, _depth:-500f, panelDepth:topUIDepth);

            // This count is the baseline OnBackPressed and PopupClosed compare against while the
            // speech plays.
            popupsOpenWhenOpeningSpeech = InstanceManager.PopupManager.GetPopupsCount();

            // The task is dropped once handed to the player, so a second delayed invoke finds
            // nothing to play.
            ClearSpeechMission();
        }
    }

    public void ResetDelayBeforeSpeech() {
        delayBeforeSpeech = 0f;
    }

    /// <summary>
    /// Sets only the z of the speech root's local position.
    /// </summary>
    public void SetPlayerMissionRootZ(float _value) {
        Transform t = speechPlayerMissionRoot.transform;
        if (t != null) {
            Vector3 localPos = t.localPosition;
            localPos.z = _value;
            t.localPosition = localPos;
        }
    }
    #endregion

    #region speech battle feedback
    public SpeechPlayerBattleFeedback speechPlayerBattleFeedback;

    /// <summary>
    /// Pooled string reused by the text and tid helpers; returned to the pool in Clear.
    /// </summary>
    SSString speechSSString;

    void ClearSpeechBattleFeedback() {
        if (speechSSString != null) {
            SSString.ReturnSSString(speechSSString);
            speechSSString = null;
        }
    }

    /// <summary>
    /// Every call reuses the one pooled string, setting its Text before playing it on the battle
    /// feedback player.
    /// </summary>
    public void PlaySpeechBattleFeedbackText(string _text, float _timeShowingText = -1, 
        SpeechPlayer.OnPlaySequenceDone _onPlaySequenceDone = null) {

        if (speechSSString == null) {
            speechSSString = SSString.GetSSString();
        }
        speechSSString.Text = _text;

        PlaySpeechBattleFeedback(speechSSString, _timeShowingText, _onPlaySequenceDone);
    }

    /// <summary>
    /// Same as the text form but sets a localization id on the shared pooled string.
    /// </summary>
    public void PlaySpeechBattleFeedbackTid(string _tid, float _timeShowingText = -1,
        SpeechPlayer.OnPlaySequenceDone _onPlaySequenceDone = null) {

        if (speechSSString == null) {
            speechSSString = SSString.GetSSString();
        }
        speechSSString.Tid = _tid;

        PlaySpeechBattleFeedback(speechSSString, _timeShowingText, _onPlaySequenceDone);
    }

    /// <summary>
    /// No-op without a battle feedback player; the -1 default time is passed through unchanged.
    /// </summary>
    public void PlaySpeechBattleFeedback(SSString _text, float _timeShowingText = -1, 
        SpeechPlayer.OnPlaySequenceDone _onPlaySequenceDone = null) {

        if (speechPlayerBattleFeedback != null) {
            speechPlayerBattleFeedback.Play(_text, _timeShowingText, _onPlaySequenceDone);
        }
    }

    public void ExitSpeechBattleFeedback() {
        if (speechPlayerBattleFeedback != null) {
            speechPlayerBattleFeedback.Exit();
        }
    }
    #endregion

    #region inputs
    /// <summary>
    /// Re-enables every registered UI camera and puts the scene touch controller back in the state
    /// recorded by the last DisableAllInputs, then announces the change.
    /// </summary>
    public void EnableAllInputs() {
        if (uiCameras != null) {
            int uiCameraCount = uiCameras.Count;

            for (int i = 0; i < uiCameraCount; ++i)
            {
                uiCameras[i].EnableAllInput();
            }
        }

        allInputsEnabled = true;
        SetSceneTouchControllerIsEnabled(sceneTouchControllerWasEnabled);

        EventManager.Instance.DispatchEvent(EventManager.EventName.UIEnableAllInput);
    }

    /// <summary>
    /// The touch controller state is read before disabling and stored after, because
    /// SetSceneTouchControllerIsEnabled(false) overwrites sceneTouchControllerWasEnabled with
    /// false.
    /// </summary>
    public void DisableAllInputs() {
        if (uiCameras != null) {
            int uiCameraCount = uiCameras.Count;

            for (int i = 0; i < uiCameraCount; ++i)
            {
                uiCameras[i].DisableAllInput();
            }
        }

        allInputsEnabled = false;
        bool wasEnabled = IsSceneTouchControllerEnabled();
        SetSceneTouchControllerIsEnabled(false);
        sceneTouchControllerWasEnabled = wasEnabled;

        EventManager.Instance.DispatchEvent(EventManager.EventName.UIDisableAllInput);
    }

    public bool AreAllInputsEnabled {
        get {
            return allInputsEnabled;
        }
    }
    #endregion

    #region Tutorial
    public GameObject tutorialArrowPrefab;
    private GameObject tutorialArrow;
    private Transform tutorialArrowRoot;
    private bool tutorialArrowIsActive;
    /// <summary>
    /// Popup count at the moment the arrow was shown; the arrow is only made visible again while
    /// the count matches.
    /// </summary>
    private int tutorialArrowPopupsOpen;

    public GameObject tutorialHighlightedParent;
    public GameObject tutorialCurtain;
    private Material tutorialCurtainMaterial;
    private UITexture tutorialTexture;
    private bool isTutorialCurtainOn;
    /// <summary>
    /// Focus parameters are fractions of the UI screen size, fed to the curtain shader by
    /// PaintTutorialFocus.
    /// </summary>
    private float tutorialFocusAnimSpeed;
    private float tutorialFocusCenterX;
    private float tutorialFocusCenterY;
    private float tutorialFocusRadiusX;
    private float tutorialFocusRadiusY;
    private Vector3 tutorialFocusMoveVelocity = Vector3.zero;
    private Vector3 tutorialFocusCurrentCenterWorldPosition;
    private Vector3 tutorialFocusMoveTargetWorldPosition = Vector3.zero;
    /// <summary>
    /// Multiplier on both radii; the open animation runs it from 10 down to 1.
    /// </summary>
    private float tutorialFocusScale;
    private float tutorialFocusMaxAlpha;
    /// <summary>
    /// Dirty flag for PaintTutorialFocus; it stays set until a material exists to receive the
    /// values.
    /// </summary>
    private bool tutorialFocusNeedsToRender;
    /// <summary>
    /// Smoothing time for the focus move; any value above 0 means the focus is moving.
    /// </summary>
    private float tutorialFocusMoveTime;
    private bool tutorialDefaultValuesLoaded = false;
    private float tutorialFocusOpenAnimDefault = TUTORIAL_FOCUS_OPEN_ANIM;

    ClipboardGOs gosHighlighted;

    public GameObject lockParent;
    ClipboardGOs unlockGOs;

    public GameObject fingerPrefab;
    Finger finger;
    /// <summary>
    /// Finger TweenPosition duration as first seen, used when a caller passes a duration of 0.
    /// </summary>
    private float tweenPositionOrigDuration = 0;

    private bool tutorialFingerIsActive;

    private UIRoot uiRoot;
    private float screenWidth;
    private float screenHeight;

    public SceneTouchController sceneTouchController;
    /// <summary>
    /// Touch controller state to restore in EnableAllInputs; also overwritten by every
    /// SetSceneTouchControllerIsEnabled call.
    /// </summary>
    private bool sceneTouchControllerWasEnabled;
    /// <summary>
    /// Ratio of UIRoot manual height to screen height, turning screen pixels into UI units.
    /// </summary>
    private float screenMultiplier = 1f;

    /// <summary>
    /// Instantiates the arrow prefab on first use as a child of this controller at unit scale; its
    /// first child is the root that anchors rotate and offset.
    /// </summary>
    UnityEngine.GameObject TutorialArrow {
        get {
            if (tutorialArrow == null && tutorialArrowPrefab != null) {
                tutorialArrow = UnityEngine.Object.Instantiate(tutorialArrowPrefab);
                Transform tutorialArrowTransform = tutorialArrow.transform;
                tutorialArrowTransform.parent = this.transform;
                tutorialArrowTransform.localScale = Vector3.one;
                tutorialArrowRoot = tutorialArrowTransform.GetChild(0);
            }
            return tutorialArrow;
        }
    }

    /// <summary>
    /// Re-reads the root from the arrow's first child when the cached one is null, returning null
    /// when the arrow has no children.
    /// </summary>
    Transform TutorialArrowRoot {
        get {
            GameObject tutorialArrow = TutorialArrow;
            if(tutorialArrow != null) {
                if(tutorialArrowRoot == null) {
                    Transform tutorialArrowTransform = tutorialArrow.transform;
                    tutorialArrowRoot = tutorialArrowTransform.childCount > 0 ? tutorialArrowTransform.GetChild(0) : null;
                }
            }
            return tutorialArrowRoot;
        }
    }

    /// <summary>
    /// With -1 the current popup count is recorded, so the arrow hides as soon as another popup
    /// opens and returns when the count falls back.
    /// </summary>
    public void ShowTutorialArrow(int _popupsOpen = -1) {
        if (_popupsOpen == -1) {
            tutorialArrowPopupsOpen = InstanceManager.PopupManager.popupCount;
        } else {
            tutorialArrowPopupsOpen = _popupsOpen;
        }
        SetTutorialArrowIsActive(true);
        SetTutorialArrowIsVisible(true);
    }

    public void HideTutorialArrow() {
        SetTutorialArrowIsActive(false);
        SetTutorialArrowIsVisible(false);
    }

    public bool TutorialArrowIsActive {
        get {
            return tutorialArrowIsActive;
        }
    }

    public bool TutorialArrowIsVisible {
        get {
            return TutorialArrow != null ? TutorialArrow.activeSelf : false;
        }
    }

    /// <summary>
    /// The active flag only changes when an arrow exists; PopupClosed uses it to decide whether to
    /// show the arrow again.
    /// </summary>
    void SetTutorialArrowIsActive(bool _value) {
        if (TutorialArrow != null) {
            tutorialArrowIsActive = _value;
        }
    }

    /// <summary>
    /// Example: arrow shown with 0 popups; a popup opens and hides it; showing it with 1 popup open
    /// is refused; after the close the count is 0 again and it appears.
    /// </summary>
    void SetTutorialArrowIsVisible(bool _value) {
        if (TutorialArrow != null) {
            // If we didn't close the popups yet, do not show the arrow again
            if(_value && tutorialArrowPopupsOpen != InstanceManager.PopupManager.popupCount) {
                return;
            }

            NGUITools.SetActive(TutorialArrow, _value);
        }
    }

    /// <summary>
    /// Makes the arrow track a transform through Follow3D, then applies the anchor's rotation and
    /// offset.
    /// </summary>
    public void SetTutorialArrowAtTransform(Transform _where, Transform _anchor) {
        if (TutorialArrow != null) {
            Follow3D followScript = TutorialArrow.GetComponent<Follow3D>();
            if (followScript != null) {
                followScript.enabled = true;
                followScript.follow = _where;
            }
            SetTutorialArrowAnchor(_anchor);
        }
    }

    /// <summary>
    /// Follow3D is turned off so the arrow stays at the given world point; the anchor and bounce
    /// are reset only when _resetBounce is true.
    /// </summary>
    public void SetTutorialArrowAtWorldPosition(Vector3 _worldPos, Transform _anchor, bool _resetBounce = true) {
        if (TutorialArrow != null) {
            Follow3D followScript = TutorialArrow.GetComponent<Follow3D>();
            if (followScript != null) {
                followScript.enabled = false;
            }
            TutorialArrow.transform.position = _worldPos;

            if (_resetBounce) {
                SetTutorialArrowAnchor(_anchor);
            }
        }
    }

    /// <summary>
    /// Without an anchor the root gets identity rotation and a zero offset.
    /// </summary>
    void SetTutorialArrowAnchor(Transform _anchor) {
        Quaternion rotation = Quaternion.identity;
        Vector3 localPosition = Vector3.zero;

        if (_anchor != null) {
            rotation = _anchor.localRotation;
            localPosition = _anchor.localPosition;
        }

        Transform tutorialArrowRoot = TutorialArrowRoot;
        if (tutorialArrowRoot != null) {
            tutorialArrowRoot.transform.localRotation = rotation;
        }

        SetTutorialArrowScreenOffset(localPosition);
    }

    /// <summary>
    /// Restarts the bounce tween between local (0,0,0) and (0,30,0), then moves the arrow root by
    /// the anchor's offset.
    /// </summary>
    void SetTutorialArrowScreenOffset(Vector3 _screenOffset) {
        if (TutorialArrow != null) {
            TweenPosition moveTween = TutorialArrow.GetComponentInChildren<TweenPosition>();
            if (moveTween != null) {
                Vector3 center = Vector3.zero;
                Vector3 offsetTo = center;
                offsetTo.y += TUTORIAL_MOVE_AMPLITUDE;

                moveTween.from = center;
                moveTween.to = offsetTo;
                moveTween.transform.localPosition = offsetTo;
                moveTween.ResetToBeginning();
            }

            Transform tutorialArrowRoot = TutorialArrowRoot;

            if (tutorialArrowRoot != null) {
                tutorialArrowRoot.localPosition = _screenOffset;
            }
        }
    }

    /// <summary>
    /// Sizes the highlight parent and the input lock to the curtain widget, with box colliders of
    /// the same size at z 1; the lock's auto resize is turned off so that size holds. The lock and
    /// curtain start hidden.
    /// </summary>
    void TutorialAwake() {
        if (tutorialCurtain != null) {
            tutorialTexture = tutorialCurtain.GetComponent<UITexture>();
            UIWidget widget = tutorialCurtain.GetComponent<UIWidget>();

            if (widget != null) {
                if (tutorialHighlightedParent != null) {
                    UIWidget highlightedParent = tutorialHighlightedParent.GetComponent<UIWidget>();
                    if (highlightedParent != null) {
                        highlightedParent.SetDimensions(widget.width, widget.height);
                        BoxCollider collider = tutorialHighlightedParent.GetComponent<BoxCollider>();
                        if (collider != null) {
                            collider.center = new Vector3(0f, 0f, 1f);
                            collider.size = new Vector3(widget.width, widget.height, 1f);
                        }
                    }
                }

                if (lockParent != null) {
                    UIWidget inputLock = lockParent.GetComponent<UIWidget>();
                    if (inputLock != null) {
                        inputLock.SetDimensions(widget.width, widget.height);
                        inputLock.autoResizeBoxCollider = false;
                        BoxCollider collider = lockParent.GetComponent<BoxCollider>();
                        if (collider != null) {
                            collider.center = new Vector3(0f, 0f, 1f);
                            collider.size = new Vector3(widget.width, widget.height, 1f);
                        }
                    }
                    NGUITools.SetActiveSelf(lockParent, false);
                }
            }

            HideTutorialCurtain();
        }
    }

    /// <summary>
    /// Replaces the built-in open animation time with the RulesManager value and marks defaults as
    /// loaded so Update stops checking.
    /// </summary>
    void InitTutorialDefaultValues() {
        RulesManager rulesManager = RulesManager.Instance;
        tutorialFocusOpenAnimDefault = rulesManager.UISettings_GetCircleAnimTime();
        tutorialDefaultValuesLoaded = true;
    }

    public float TutorialFocusOpenAnimDefault {
        get {
            return tutorialFocusOpenAnimDefault;
        }
    }

    /// <summary>
    /// Shows the curtain with a closed focus (both radii 0) at the world origin, so the whole
    /// screen is dimmed.
    /// </summary>
    public void ShowTutorialCurtain() {
        if (tutorialCurtain != null) {
            NGUITools.SetActiveSelf(tutorialCurtain, true);
            isTutorialCurtainOn = true;
            ShowTutorialFocusInWorldPos(Vector3.zero, 0f, 0f, 0f, TUTORIAL_FOCUS_MAX_ALPHA);
        }
    }

    /// <summary>
    /// Hides the curtain and stops any focus movement and pending repaint.
    /// </summary>
    public void HideTutorialCurtain() {
        NGUITools.SetActiveSelf(tutorialCurtain, false);
        isTutorialCurtainOn = false;
        tutorialFocusNeedsToRender = false;
        tutorialFocusMoveTime = 0f;
        tutorialFocusMoveVelocity = Vector3.zero;
        tutorialFocusMoveTargetWorldPosition = Vector3.zero;
    }

    public bool IsTutorialCurtainOn {
        get {
            return isTutorialCurtainOn;
        }
    }

    /// <summary>
    /// Both radii are divided by screenWidth. With an open time the scale starts at 10 and falls at
    /// 9 per time unit. Example: 1.5 s gives a speed of 6 per second, reaching 1 after 1.5 s; with
    /// 0 the scale is 1 at once.
    /// </summary>
    public void ShowTutorialFocusInWorldPos(Vector3 _centerPos, 
            float _radiusX, float _radiusY, float _timeOpenAnim = 0f,
            float _maxAlpha = TUTORIAL_FOCUS_MAX_ALPHA) {

        tutorialFocusCurrentCenterWorldPosition = _centerPos;
        if (IsTutorialFocusMoving()) {
            StopMovingTutorialFocusWorldPosition();
        }

        if (tutorialTexture != null) {
            UpdateTutorialFocusWorldPosition(_centerPos);
            tutorialFocusRadiusX = _radiusX / screenWidth;
            tutorialFocusRadiusY = _radiusY / screenWidth;
            tutorialFocusMaxAlpha = _maxAlpha;

            if (_timeOpenAnim > 0f) {
                tutorialFocusScale = 10f;
                tutorialFocusAnimSpeed = (tutorialFocusScale - 1f) / _timeOpenAnim;
            }
            else {
                tutorialFocusAnimSpeed = 0;
                tutorialFocusScale = 1f;
            }

            PaintTutorialFocus();
        }
    }

    /// <summary>
    /// Converts the world point through the current UI camera to viewport, then to screen pixels,
    /// then to UI units and finally to fractions of the UI screen. Nothing changes when there is no
    /// current UI camera.
    /// </summary>
    public void UpdateTutorialFocusWorldPosition(Vector3 _centerPos) {
        tutorialFocusCurrentCenterWorldPosition = _centerPos;

        ScreenInit();

        if (UICamera.currentCamera != null) {
            Vector3 screenPos = UICamera.currentCamera.WorldToViewportPoint(tutorialFocusCurrentCenterWorldPosition);
            Vector3 cameraPos = UICamera.currentCamera.ViewportToScreenPoint(screenPos);
            // Example: 1920x1080 screen, activeHeight and manualHeight 720: screenWidth 1280,
            // multiplier 0.667; pixel x 960 becomes 640 UI units, giving 0.5.
            tutorialFocusCenterX = cameraPos.x * screenMultiplier / screenWidth;
            tutorialFocusCenterY = cameraPos.y * screenMultiplier / screenHeight;

            tutorialFocusCenterX = (cameraPos.x * screenMultiplier) / screenWidth;
            tutorialFocusCenterY = (cameraPos.y * screenMultiplier) / screenHeight;
            tutorialFocusNeedsToRender = true;
        }
    }

    /// <summary>
    /// Advances one SmoothDamp step toward the target using the move time as smoothing time; within
    /// epsilon it snaps to the target and stops.
    /// </summary>
    public void MoveTutorialFocusWorldPosition() {
        if (IsTutorialFocusMoving()) {
            Vector3 newTarget = Vector3.SmoothDamp(tutorialFocusCurrentCenterWorldPosition, tutorialFocusMoveTargetWorldPosition,
                ref tutorialFocusMoveVelocity, tutorialFocusMoveTime);

            if ((tutorialFocusMoveTargetWorldPosition - newTarget).sqrMagnitude <= Mathf.Epsilon) { // We consider is close enough
                newTarget = tutorialFocusMoveTargetWorldPosition;
                StopMovingTutorialFocusWorldPosition();
            }

            Instance.UpdateTutorialFocusWorldPosition(newTarget);
        }
    }

    /// <summary>
    /// Only sets the target and time; the motion happens in TutorialFocusUpdate each frame.
    /// </summary>
    public void StartMovingTutorialFocusWorldPosition(Vector3 _toCenterPos, float _time) {
        tutorialFocusMoveVelocity = Vector3.zero;
        tutorialFocusMoveTime = _time;
        tutorialFocusMoveTargetWorldPosition = _toCenterPos;
    }

    public bool IsTutorialFocusMoving() {
        return tutorialFocusMoveTime > 0f;
    }

    public void StopMovingTutorialFocusWorldPosition() {
        tutorialFocusMoveTime = 0f;
        tutorialFocusMoveVelocity = Vector3.zero;
        tutorialFocusMoveTargetWorldPosition = Vector3.zero;
    }

    public void RefreshTutorialFocus() {
        tutorialFocusNeedsToRender = true;
    }

    /// <summary>
    /// Per frame: shrink the open animation scale, step any move, keep requesting a repaint while
    /// no material exists and a radius is set, then paint.
    /// </summary>
    void TutorialFocusUpdate() {
        if (tutorialFocusAnimSpeed > 0f) {
            tutorialFocusScale -= tutorialFocusAnimSpeed * Time.deltaTime;
            if (tutorialFocusScale < 1f) {
                tutorialFocusScale = 1f;
                tutorialFocusAnimSpeed = 0f;
            }
            tutorialFocusNeedsToRender = true;
        }

        if (IsTutorialFocusMoving()) {
            MoveTutorialFocusWorldPosition();
        }

        if (tutorialCurtainMaterial == null && tutorialFocusRadiusX > 0f && tutorialFocusRadiusX > 0f) {
            tutorialFocusNeedsToRender = true;    
        }
        PaintTutorialFocus();
    }

    /// <summary>
    /// The material comes from the texture's draw call; until it exists the curtain's parent is
    /// scaled to zero, keeping it invisible. Once found, the centre, scaled radii and alpha are
    /// written to the shader and the dirty flag cleared.
    /// </summary>
    void PaintTutorialFocus() {
        if (tutorialFocusNeedsToRender) {
            if (tutorialCurtainMaterial == null) {
                if (tutorialTexture.drawCall != null) {
                    tutorialCurtainMaterial = tutorialTexture.drawCall.dynamicMaterial;
                }

                if (tutorialCurtainMaterial == null) {
                    tutorialCurtain.transform.parent.localScale = Vector3.zero;
                }
                else {
                    tutorialCurtain.transform.parent.localScale = Vector3.one;
                }
            }

            if (tutorialCurtainMaterial != null) {
                tutorialCurtainMaterial.SetFloat("_CenterX", tutorialFocusCenterX);
                tutorialCurtainMaterial.SetFloat("_CenterY", tutorialFocusCenterY);
                tutorialCurtainMaterial.SetFloat("_RadiusX", tutorialFocusRadiusX * tutorialFocusScale);
                tutorialCurtainMaterial.SetFloat("_RadiusY", tutorialFocusRadiusY * tutorialFocusScale);
                tutorialCurtainMaterial.SetFloat("_MaxAlpha", tutorialFocusMaxAlpha);
                tutorialFocusNeedsToRender = false;
            }
        }
    }

    /// <summary>
    /// Ignores null objects or a missing highlight parent; the clipboard is created on first use
    /// under the highlight parent.
    /// </summary>
    public void TutorialHighlightGameObject(GameObject _value) {
        if (_value == null || tutorialHighlightedParent == null) {
            return;
        }

        if (gosHighlighted == null) {
            gosHighlighted = new ClipboardGOs();
            gosHighlighted.Setup(tutorialHighlightedParent);
        }

        gosHighlighted.AddGO(_value, true);
    }

    public void TutorialUnhighlightGameObject(GameObject _value) {
        if (gosHighlighted != null) {
            gosHighlighted.RemoveGO(_value);
        }
    }

    public void TutorialUnhighlightAllGameObjects(){
        if (gosHighlighted != null) {
            gosHighlighted.RemoveAllGOs();
        }
    }

    /// <summary>
    /// Activating the full-screen lock widget blocks input except on objects moved under it with
    /// UnlockGO.
    /// </summary>
    public void LockUI() {
        Log("LockUI");
        if (lockParent != null) {
            NGUITools.SetActiveSelf(lockParent, true);
        }
    }

    public void UnlockUI() {
        Log("UnlockUI");
        if (lockParent != null) {
            NGUITools.SetActiveSelf(lockParent, false);
        }
    }

    public bool IsUILocked() {
        bool value = false;
        if (lockParent != null) {
            value = lockParent.activeSelf;
        }
        return value;
    }

    /// <summary>
    /// Lazily sets up a clipboard under the lock parent and adds the object to it.
    /// </summary>
    public void UnlockGO(GameObject _value, bool _markParentAsChanged = true) {
        if (unlockGOs == null) {
            unlockGOs = new ClipboardGOs();
            unlockGOs.Setup(lockParent);
        }

        unlockGOs.AddGO(_value, _markParentAsChanged);
    }

    public void UndoUnlockGO(GameObject _value) {
        if (unlockGOs != null) {
            unlockGOs.RemoveGO(_value);
        }
    }

    public void UndoUnlockAllGOs() {
        if (unlockGOs != null) {
            unlockGOs.RemoveAllGOs();
        }
    }

    public bool IsGOUnlocked(GameObject _value) {
        return unlockGOs != null ? unlockGOs.ContainsGO(_value) : false;
    }

    GameObject FingerGO {
        get {
            Finger fingerScript = Finger;
            return fingerScript != null ? fingerScript.gameObject : null;
        }
    }

    /// <summary>
    /// Instantiates the finger prefab on first use as a child of this controller at unit scale.
    /// </summary>
    Finger Finger {
        get {
            if (finger == null && fingerPrefab != null) {
                GameObject fingerGO = (GameObject)UnityEngine.Object.Instantiate(fingerPrefab);
                if (fingerGO != null) {
                    finger = fingerGO.GetComponent<Finger>();
                    fingerGO.transform.parent = this.transform;
                    fingerGO.transform.localScale = Vector3.one;
                }
            }
            return finger;
        }
    }

    /// <summary>
    /// Shows the finger, then marks it active so it comes back after popups close.
    /// </summary>
    public void ShowFinger(bool _useClickableEffect = false) {
        Finger finger = Finger;
        if (finger != null) {
            finger.Show(_useClickableEffect);
        }

        SetFingerIsActive(true);
        SetFingerIsVisible(true);
    }

    public void HideFinger() {
        SetFingerIsActive(false);
        SetFingerIsVisible(false);
    }

    /// <summary>
    /// The active flag only changes when a finger exists; PopupClosed reads it.
    /// </summary>
    void SetFingerIsActive(bool _value) {
        GameObject go = FingerGO;
        if (go != null) {
            tutorialFingerIsActive = _value;
        }
    }

    void SetFingerIsVisible(bool _value) {
        GameObject go = FingerGO;
        if (go != null) {
            NGUITools.SetActive(go, _value);
        }
    }

    /// <summary>
    /// Plays a single move from where the finger is now to the target.
    /// </summary>
    public void SetFingerFromCurrentPositionToWorldPosition(Vector3 _worldPosTo, float _duration)
	{
		GameObject go = FingerGO;
		
		if (go != null) {
			SetFingerAtWorldPositions(go.transform.position, _worldPosTo, UITweener.Style.Once, _duration);
		}
	}
	
	/// <summary>
	/// Switches the finger from transform tweening to position tweening in world space. The first
	/// duration seen is kept, and 0 uses it. Example: a prefab tween of 1 s stays 1 s when 0 is
	/// passed.
	/// </summary>
	public void SetFingerAtWorldPositions(Vector3 _worldPosFrom, Vector3 _worldPosTo, UITweener.Style _style=UITweener.Style.PingPong, float _duration=0f)
	{
		GameObject go = FingerGO;
		if (go != null) {
			
			TweenTransform moveTransform = go.GetComponentInChildren<TweenTransform>();
			if (moveTransform != null) {
				moveTransform.enabled = false;
			}
			
			TweenPosition movePosition = go.GetComponentInChildren<TweenPosition>();
			if (movePosition != null) {
				if ( tweenPositionOrigDuration == 0f ) {
					tweenPositionOrigDuration = movePosition.duration;
				}

                if ( _duration == 0f ) {
                    _duration = tweenPositionOrigDuration;
                }
                	
				movePosition.enabled = true;
				movePosition.worldSpace = true;
				movePosition.style = _style;
				movePosition.duration = _duration;
				Vector3 targetPosition = _worldPosTo;
				Vector3 originalPosition = _worldPosFrom;
				movePosition.from = originalPosition;
				movePosition.to = targetPosition;
				movePosition.ResetToBeginning();
			}
		}		
	}
	
	/// <summary>
	/// The opposite mode: position tween off, transform tween from one transform to another with
	/// the given delay.
	/// </summary>
	public void SetFingerAtTransform(Transform _from, Transform  _to, float _delay = 0f)
	{
		GameObject go = FingerGO;
		
		if (go != null) {
			go.transform.position = _from.position;
			
			TweenPosition moveScript = go.GetComponentInChildren<TweenPosition>();
            if (moveScript != null) {
				moveScript.enabled = false;
			}
			
			TweenTransform moveTransform = go.GetComponentInChildren<TweenTransform>();
            if (moveTransform != null) {
				moveTransform.enabled = true;
				moveTransform.from = _from;
				moveTransform.to = _to;
				moveTransform.tweenFactor = 0f;
                moveTransform.delay = _delay;
			}
		}	
	}

	public TweenTransform GetFingerTweenTransform() {
		GameObject fingerGO = FingerGO;
		return fingerGO == null ? null : fingerGO.GetComponentInChildren<TweenTransform>();
	}

	/// <summary>
	/// The done callback is added as one-shot, so it fires once per fade; the alpha tween then
	/// plays forward after the delay.
	/// </summary>
	public void StartFingerFade(EventDelegate.Callback _onDone, float _delay = 0f) {
		TweenAlpha tweenAlpha = GetFingerTweenAlpha();

		if (tweenAlpha != null) {
			tweenAlpha.delay = _delay;
			if (_onDone != null) {
				EventDelegate.Add(tweenAlpha.onFinished, _onDone, true);
			}
			tweenAlpha.PlayForward();
		}
	}

	TweenAlpha GetFingerTweenAlpha() {
		TweenAlpha tweenAlpha = null;
		GameObject fingerGO = FingerGO;

		if (fingerGO != null) {
			tweenAlpha= fingerGO.GetComponentInChildren<TweenAlpha>();
		}

		return tweenAlpha;
	}

	/// <summary>
	/// Stops the alpha tween and rewinds it so the next fade starts from the beginning.
	/// </summary>
	public void ResetFingerFade() {
		TweenAlpha tweenAlpha = GetFingerTweenAlpha();

		if (tweenAlpha != null) {
			tweenAlpha.enabled = false;
			tweenAlpha.ResetToBeginning();
		}
	}
    #endregion

    #region FastNotifications
    public GameObject fastNotificationPrefab;
    public GameObject fastNotificationsPanel;
    /// <summary>
    /// Notifications go to the dedicated panel when set, otherwise under this controller.
    /// </summary>
    void FastNotifications_Awake() {
        if (fastNotificationsPanel != null) {
            InstanceManager.FastNotificationsManager.Awake(fastNotificationPrefab, fastNotificationsPanel);
        }
        else {
            InstanceManager.FastNotificationsManager.Awake(fastNotificationPrefab, this.gameObject);
        }
    }

    void FastNotifications_Update() {
        InstanceManager.FastNotificationsManager.Update();
    }
    #endregion

    /// <summary>
    /// Runs its body only while uiRoot is unset; if no UIRoot is found in the parents, it tries
    /// again on the next call.
    /// </summary>
    void ScreenInit() {
        if (uiRoot == null) {
            uiRoot = NGUITools.FindInParents<UIRoot>(this.gameObject);
            if (uiRoot != null) {
                // resolution is UI units per screen pixel, so screenWidth and screenHeight hold
                // the screen size in UI units, rounded up.
                float resolution = (float)uiRoot.activeHeight / (float)Screen.height;
                screenWidth = Mathf.Ceil(Screen.width * resolution);
                screenHeight = Mathf.Ceil(Screen.height * resolution);
                screenMultiplier = (float)uiRoot.manualHeight / (float)Screen.height;
            }
        }
    }

    public float ScreenWidth {
        get {
            ScreenInit();
            return screenWidth;
        }
    }

    public float ScreenHeight {
        get {
            ScreenInit();
            return screenHeight;
        }
    }

    /// <summary>
    /// Records the value even without a controller, so EnableAllInputs later restores it.
    /// </summary>
    public void SetSceneTouchControllerIsEnabled(bool _value) {
        sceneTouchControllerWasEnabled = _value;
        if (sceneTouchController != null) {
            NGUITools.SetActiveSelf(sceneTouchController.gameObject , _value);
        }
    }

    public bool IsSceneTouchControllerEnabled() {
        return sceneTouchController == null ? false : sceneTouchController.gameObject.activeSelf;
    }

    /// <summary>
    /// The prefab is loaded once and cached. Each call spawns a new controller at the scene root,
    /// placed at this controller's position, and returns it, or null when loading or the component
    /// lookup fails.
    /// </summary>
    public CurrencyParticlesController PlayCurrenciesFromTo(string _type, long _from, long _to, 
        Vector3 _origin, string _layer = null, float _delay = -1f, CurrencyParticlesController.OnFinishParticleAnimationDelegate _onDone = null){

        if (currenciesParticlesControllerPrefab == null) {
            currenciesParticlesControllerPrefab = Resources.Load("Prefabs/Particles/CurrenciesParticlesController") as GameObject;
        }

        if (currenciesParticlesControllerPrefab != null) {
            GameObject go = NGUITools.AddChild(null, currenciesParticlesControllerPrefab);
            go.transform.position = this.transform.position;
            CurrencyParticlesController script = go.GetComponent<CurrencyParticlesController>();

            if (script != null) {
                if (_onDone != null) {
                    script.onFinishPartcilesAnimation += _onDone;
                }
                script.Init(GetTopUI());
                if (!string.IsNullOrEmpty(_layer)) {
                    script.layerName = _layer;
                }
                script.PlayAnimationFromTo(_type, _from, _to, _origin, _delay);
                return script;
            }
        }
        return null;
    }

    /// <summary>
    /// Same setup as PlayCurrenciesFromTo, but plays a single amount, optionally subtracting it.
    /// </summary>
    public CurrencyParticlesController PlayCurrencies(string _type, long _amount, Vector3 _origin, 
        bool _substractAmount = true, string layer = null, float _delay = -1f, CurrencyParticlesController.OnFinishParticleAnimationDelegate _onDone = null) {

        if (currenciesParticlesControllerPrefab == null) {
            currenciesParticlesControllerPrefab = Resources.Load("Prefabs/Particles/CurrenciesParticlesController") as GameObject;
        }

        if (currenciesParticlesControllerPrefab != null) {
            GameObject go = NGUITools.AddChild(null, currenciesParticlesControllerPrefab);
            go.transform.position = this.transform.position;
            CurrencyParticlesController script = go.GetComponent<CurrencyParticlesController>();

            if (script != null) {
                if (_onDone != null) {
                    script.onFinishPartcilesAnimation += _onDone;
                }
                script.Init(GetTopUI());
                if (!string.IsNullOrEmpty(layer)) {
                    script.layerName = layer;
                }
                script.PlayAnimation(_type, _amount, _origin, _substractAmount, _delay);
                return script;
            }
        }
        return null;
    }

    /// <summary>
    /// Spawns the explosion effect under the popups parent and starts its particle system.
    /// </summary>
    public void ShowExplosionParticle() {
        GameObject fxPrefab = Resources.Load<GameObject>("Prefabs/Particles/Shop_explosion");
        GameObject fxGameObject = NGUITools.AddChild(popupsParent, fxPrefab);

        ParticleSystem psShipExplot = fxGameObject.GetComponent<ParticleSystem>();
        psShipExplot.Play();
    }

    /// <summary>
    /// ShowPackRewards runs on the first coroutine step; the yield only ends the coroutine a frame
    /// later.
    /// </summary>
    public void OpenPopupPackRewards() {
        StartCoroutine(OpenPackRewards());
    }

    IEnumerator OpenPackRewards() {
        InstanceManager.ShopManager.ShowPackRewards();
        yield return null;
    }

    /// <summary>
    /// Prefixes every message with the UI channel tag.
    /// </summary>
    void Log(string msg) {
        Debug.Log(CHANNEL_LOG + msg);
    }

    void LogError(string msg) {
        Debug.LogError(CHANNEL_LOG + msg);
    }

    // PAUSE
    float pausePreviousTimeScale = -1f;
    /// <summary>
    /// Repeated calls are ignored, so the saved scale is the one from before the first pause.
    /// Example: scale 1 is saved, time stops, Resume restores 1.
    /// </summary>
    public void Pause() {
        if (!IsPaused()) {
            pausePreviousTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }
    }

    public void Resume() {
        if (IsPaused()) {
            Time.timeScale = pausePreviousTimeScale;
            pausePreviousTimeScale = -1f;
        }
    }

    public bool IsPaused() {
        return pausePreviousTimeScale > -1f;
    }
}
