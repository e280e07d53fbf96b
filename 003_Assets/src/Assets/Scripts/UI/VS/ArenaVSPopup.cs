/*
 * Runs the PvP versus screen shown while matchmaking. Start subscribes to server events, fills the
 * left player from the local user data and enters a mode through SetMode: SEARCHING slides both
 * halves in, darkens the opponent and mutes music, then IntroFinished shows the timer and starts
 * the opponent's random cycling. While searching, Update polls the PvPFlowManager state to drive
 * the timer, search text, conditions box and searching sound. LOADING fills the right player with
 * the opponent and plays the VS zoom, which chains ScaleDown and StopRotating. Closing cancels the
 * match unless an enemy was found, and OnDestroy restores music and unsubscribes.
 */
using UnityEngine;
using System.Collections;

public class ArenaVSPopup : Popup, EventListener {
    /**
     * Differents modes
     */ 
    public enum EMode {
        /// <summary>
        /// SetMode has no case for NONE or TEST, so entering either only stores the value; Start
        /// turns TEST into SEARCHING.
        /// </summary>
        NONE,
        SEARCHING,
        LOADING,
        TEST
    };
    // Player 1
    public PlayerInfoView player1;
    // Player 2
    public PlayerInfoView player2;
    // Timer
    public GameObject timerRoot;
    /// <summary>
    /// Shows the seeking time rounded to whole seconds, and is blank while connecting.
    /// </summary>
    public UILabel timerLabel;
    // Searching label
    public UILabel searchingLabel;
    // VS
    public UILabel vsLabel;
    // Flow manager for PvP battles
    PvPFlowManager pvpFlowManager;
    // Some pieces of the cape
    public GameObject closeButton;
    public GameObject tvNoise;
    public UILabel loadingTipLabel;
    // Whether or not league conditions are shown
    bool conditionsPresent = false;
    // Current mode.
    public EMode mode = EMode.NONE;
    // Objects that will move
    public GameObject leftSide;
    public GameObject rightSide;
    public GameObject topLight;
    public GameObject bottomLight;
    public GameObject vsRoot;
    // Test mode
    bool isTesting;
    /// <summary>
    /// Seconds spent in SEARCHING while testing; once past 6 the popup switches itself to LOADING.
    /// </summary>
    float testintTime;
    // Rotating circle around the ship
    public GameObject rotatingCircle;
    // Sounds
    public AudioClip doorsSound;
    public AudioSource searchingSound;
    public AudioClip enemyFoundSound;
    // Flag for searching sound
    bool searchingStarted = false;
    // Anchor for the conditions box
    public GameObject conditionsAnchorGO;

    /// <summary>
    /// The scale is reset here and again in PlayOpenAnimation because the VS animations change
    /// scales for good.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        root.transform.localScale = Vector3.one;

        // test stuff
        if(mode == EMode.TEST) {
            // In TEST mode the popup opens itself without any outside caller.
            Open();
        }
    }

    protected override void Start() {
        base.Start();
        // These two listeners live from Start to OnDestroy; RealTimeNetFailure is added only when
        // SEARCHING begins.
        EventManager.Instance.AddEventListener(EventManager.EventName.PvPBattleDisabled, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.PvPCannotConnect, this);
        // Id of the user
        string userID = string.Empty;
        // The id comes from the Facebook login platform on that build, otherwise from the social
        // platform if logged in, and stays empty when neither applies.
        if(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK) {
            userID = LoginPlatform.Instance.GetUserId();
        } else if(InstanceManager.SocialPlatfomsManager.IsLoggedIn()) {
            userID = InstanceManager.SocialPlatfomsManager.GetUserId();
        } 

        UserData userData = InstanceManager.MyUserData;
        if(mode == EMode.TEST) {
            // isTesting is set only here and is what LOADING and Update check for the test paths.
            isTesting = true;
            ShipData ship = userData.currentShip;
            // Fills the current ship with test data before player1 displays it below.
            ship.FillTest();
        }
        // Set own player data
        player1.SetPlayerInfo(userData.userName, userID, null);
        player1.SetShipInfo(userData.currentShip);
        // Recalculate room distribution if it comes from a different table, this way it will look like an AI generated ship.
        player1.LoadRooms(userData.currentShip, true);

        if (mode == EMode.TEST) {
            // TEST never stays the mode after Start: it runs the SEARCHING intro, and Update's
            // test timer later moves it to LOADING.
            SetMode(EMode.SEARCHING);
        }else{
            // A mode other than SEARCHING or LOADING reaches SetMode with no matching case and
            // changes nothing on screen.
            SetMode(mode);
        }
        // Loading tip
        loadingTipLabel.Tid = InstanceManager.LoadingTipsManager.GetTip();
        // ChangeTip restarts itself, so a new tip appears every 5 seconds for as long as the popup
        // lives.
        StartCoroutine(ChangeTip());

        // The result is kept so Update can show the conditions box only while seeking; until then
        // the anchor stays hidden.
        conditionsPresent = PopupLeagues.EnableConditions(conditionsAnchorGO);
        conditionsAnchorGO.SetActive(false);
    }

    /// <summary>
    /// Each run waits 5 seconds, swaps the tip and starts a fresh copy of itself instead of
    /// looping.
    /// </summary>
    IEnumerator ChangeTip() {
        yield return new WaitForSeconds(5f);
        loadingTipLabel.Tid = InstanceManager.LoadingTipsManager.GetTip();
        StartCoroutine(ChangeTip());
    }

    /**
     * Set mode of operation
     */ 
    void SetMode(EMode _mode) {
        mode = _mode;
        UserData userData = InstanceManager.MyUserData;
        switch (mode) {
            // Reveals the opponent: noise, timer and close button go away and the VS label
            // appears.
            case EMode.LOADING:
                // Noise not longer needed
                tvNoise.SetActive(false);
                timerRoot.SetActive(false);
                closeButton.SetActive(false);
                // Start battle
                vsLabel.enabled = true;
                // For testing show other player as a copy of own data
                if (isTesting) {
                    // With no real opponent, the right side mirrors the local user's name, social
                    // id and ship.
                    string targetID = string.Empty;
                    if (InstanceManager.SocialPlatfomsManager.IsLoggedIn()) {
                        targetID = InstanceManager.SocialPlatfomsManager.GetUserId();
                    }
                    player2.SetPlayerInfo(userData.userName, targetID, null);
                    player2.SetShipInfo(userData.currentShip);
                    player2.LoadRooms(userData.currentShip, true);
                } else {
                    // Show other player data
                    PvPFlowManager.EnemyPlayerConfig config = InstanceManager.PvPFlowManager.enemyPlayerConfig;
                    // The opponent's name, id, picture URL and ship come from the flow manager's
                    // enemy config, and its rooms are loaded from that ship.
                    string targetId = InstanceManager.PvPFlowManager.enemyPlayerConfig.facebookId;
                    player2.SetPlayerInfo(config.name, targetId, config.pictureUrl);
                    player2.SetShipInfo(config.ship);
                    player2.LoadRooms(config.ship.rooms, true);
                }
                // Stop target animation and show
                player2.StopRandom();
                player2.shipIcon.color = Color.white;
                player2.HidePlayerComponents();
                player2.StartShowing(false);
                // Scale up or down
                TweenScale tween = TweenScale.Begin(vsLabel.gameObject, 0.5f, Vector3.one * 7f);
                tween.AddOnFinished(ScaleDown);
                TweenScale.Begin(rotatingCircle, 0.5f, Vector3.one * 7f);
                // Sounds
                InstanceManager.AudioManager.PlayClip(enemyFoundSound);
                break;
            // Sets up the intro: both halves start off screen and slide to the center.
            case EMode.SEARCHING:
                tvNoise.SetActive(true);
                pvpFlowManager = InstanceManager.PvPFlowManager;
                // Error listener
                EventManager.Instance.AddEventListener(EventManager.EventName.RealTimeNetFailure, this);
                // For the intro to have more dramatic effect
                vsLabel.enabled = false;
                // Both halves slide in over 1 second.
                float t = 1f;
                // The doors sound plays 0.5 s in, halfway through the slide.
                StartCoroutine(WaitOpenSound());
                TweenPosition leftTween = TweenPosition.Begin(leftSide, t, Vector3.zero);
                // Setting from and the local position to the same start stops the halves from
                // showing at the center on the first frame; with a width of 1080 the left half
                // starts at y = -1620 and the right at +1620.
                leftTween.from = Vector3.down * (float)Screen.width * 1.5f;
                // Only the left tween reports completion, so IntroFinished runs once.
                leftTween.AddOnFinished(IntroFinished);
                leftSide.transform.localPosition = Vector3.down * (float)Screen.width * 1.5f;
                TweenPosition rightTween = TweenPosition.Begin(rightSide, t, Vector3.zero);
                rightTween.from = Vector3.up * (float)Screen.width * 1.5f;
                rightSide.transform.localPosition = Vector3.up * (float)Screen.width * 1.5f;
                // The lights start one screen width out on each side, and IntroFinished moves them
                // to ±75.
                topLight.transform.localPosition = new Vector3((float)Screen.width, 0f, 0f);
                bottomLight.transform.localPosition = new Vector3(-(float)Screen.width, 0f, 0f);
                // Hide the update.
                player1.HidePlayerComponents();
                player2.HidePlayerComponents();
                // Dark player image
                player2.shipIcon.color = Color.gray;
                timerRoot.SetActive(false);
                vsRoot.SetActive(false);
                // Pause music while matchmaking
                if (InstanceManager.SettingsManager.IsMusicEnabled()) {
                    InstanceManager.AudioManager.MuteMusic();
                }
                break;
        }
    }

    /**
     * Open popup
     */ 
    public override void Open() {
        // Mark flag, as the animation changes scale and it is irrevertible
        executeOpenAnimation = true;
        // The base Open is not called; this only flags the open animation and enables the
        // component.
        enabled = true;
    }

    /**
     * No true animation required here
     */ 
    protected override UITweener PlayOpenAnimation() {
        // Finishes at once with the scale set to one; null tells the caller there is no tween.
        root.transform.localScale = Vector3.one;
        OnOpenAnimationDone();
        return null;
    }

    /**
     * Irrevertible animation, it changes the scale forever
     */ 
    protected override void PlayCloseAnimation() {
        // Closing skips any animation and reports done at once.
        OnCloseAnimationDone();
    }

    /// <summary>
    /// Delays the doors sound 0.5 s into the 1 s slide.
    /// </summary>
    IEnumerator WaitOpenSound() {
        yield return new WaitForSeconds(0.5f);
        InstanceManager.AudioManager.PlayClip(doorsSound);
        yield return null;
    }

    /// <summary>
    /// Second half of the LOADING zoom, chained from the grow tween.
    /// </summary>
    void ScaleDown() {
        TweenScale.Begin(vsLabel.gameObject, 0.25f, Vector3.one * 1.5f);
        TweenScale tween = TweenScale.Begin(rotatingCircle, 0.25f, Vector3.one);
        tween.AddOnFinished(StopRotating);
    }

    void StopRotating() {
        // The circle may have no TweenRotation; if one exists, disabling it freezes the circle.
        TweenRotation tr = rotatingCircle.GetComponent<TweenRotation>();
        if(tr != null) {
            tr.enabled = false;        
        }
    }

    /**
     * Intro animation finished, go on
     */ 
    void IntroFinished() {
        // Runs when the left half lands: shows VS and timer, reveals player1, starts the
        // opponent's cycling and slides the lights to ±75 over 0.5 s.
        vsRoot.SetActive(true);
        timerRoot.SetActive(true);
        player1.StartShowing(true);
        player2.StartRandom();
        TweenPosition.Begin(topLight, 0.5f, new Vector3(75f, 0f, 0f));
        TweenPosition.Begin(bottomLight, 0.5f, new Vector3(-75f, 0f, 0f));
    }

    /// <summary>
    /// Music is unmuted unless the popup is still SEARCHING and the flow either has no manager or
    /// has reached ENEMY_FOUND; for example a close in SEARCHING while CONNECTING unmutes, but one
    /// after an enemy is found leaves music muted.
    /// </summary>
    public override void OnDestroy() {
        // Restore music
        if(InstanceManager.SettingsManager != null && InstanceManager.SettingsManager.IsMusicEnabled()) {
            if (mode != EMode.SEARCHING || (InstanceManager.PvPFlowManager != null && 
                InstanceManager.PvPFlowManager.State != PvPFlowManager.PvPFlowState.ENEMY_FOUND)) {
                InstanceManager.AudioManager.UnMuteMusic();
            }
        }
        base.OnDestroy();
        // Clear data
        doorsSound = null;
        searchingSound = null;
        enemyFoundSound = null;
        // Avoid late answers from Server
        if (EventManager.Instance != null) { 
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PvPBattleDisabled, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PvPCannotConnect, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RealTimeNetFailure, this);
        }
    }

    /// <summary>
    /// Each handled event closes the popup with Close(false); a network failure first shows the
    /// cannot-connect message.
    /// </summary>
    public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev) {
        switch(_type) {
            case EventManager.EventName.PvPBattleDisabled:
                Close(false);
                break;
            case EventManager.EventName.PvPCannotConnect:
                Close(false);
                break;
            case EventManager.EventName.RealTimeNetFailure:
                UISceneController.Instance.ShowCannotConnectToPvPServer();
                Close(false);
                break;
        }
    }
    /**
     * Update stuff here
     */ 
    protected override void Update() {
        // Only SEARCHING does per-frame work; other modes are driven by tweens.
        base.Update();
        switch (mode) {
            case EMode.SEARCHING:
                // Enemy searching
                switch (pvpFlowManager.State) {
                    // Until connected, the timer and search text stay blank.
                    case PvPFlowManager.PvPFlowState.CONNECTING:
                        // Still no connected, no timer shown
                        timerLabel.text = string.Empty;
                        searchingLabel.Tid = string.Empty;
                        break;
                    case PvPFlowManager.PvPFlowState.SEEKING_ENEMY:
                        // Play sound
                        if(!searchingStarted) {
                            // Delay = fractional seeking time minus 0.5, plus 1 if negative, so
                            // playback starts at the next half second, where the rounded timer
                            // changes: 3.2 gives -0.3, then 0.7; 3.8 gives 0.3.
                            float time = pvpFlowManager.GetSeekingTime();
                            int fullTime = (int)time;
                            searchingStarted = true;
                            time = time - (float)fullTime - 0.5f;
                            if (time < 0f) {
                                time++;
                            }
                            searchingSound.PlayDelayed(time);
                        }
                        // Show result
                        timerLabel.text = pvpFlowManager.GetSeekingTime().ToString("0.");
                        if(pvpFlowManager.IsExtendedSearch()) {
                            // Taking too long to search
                            searchingLabel.Tid = "TID_PVP_SEARCHING_EXTENDED";
                        } else {
                            searchingLabel.Tid = "TID_PVP_SEARCHING";
                        }
                        // The conditions box appears only while seeking and only if
                        // EnableConditions found conditions.
                        conditionsAnchorGO.SetActive(conditionsPresent);
                        break;
                    // Nothing is done here; the popup waits for LOADING or a close.
                    case PvPFlowManager.PvPFlowState.ENEMY_FOUND:
                        break;
                }
                // Test trigger search
                if(isTesting) {
                    // Test timer used instead of a real match.
                    testintTime += Time.deltaTime;
                    if(testintTime > 6f) {
                        // Runs once: after the switch the mode is no longer SEARCHING, so this
                        // branch stops.
                        SetMode(EMode.LOADING);
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Closing during connect or search cancels matchmaking; once an enemy is found the match is
    /// left running.
    /// </summary>
    protected override void ExtendedClose() {
        if(InstanceManager.PvPFlowManager != null && InstanceManager.PvPFlowManager.State != PvPFlowManager.PvPFlowState.ENEMY_FOUND) {
            InstanceManager.PvPFlowManager.CancelMatch();
        }
    }
}
