/*
 * Sequences the travel scene's steps for the player's ship: cruising, stopping, wrecks, encounters
 * and battles. Start loads the local ship through PvPFightManager and gives it to the Traveler,
 * whose speed changes and intro and outro animations carry each step. Music switches between the
 * navigation and battle loops. Completion of a step is reported through onStepDone, either by
 * Invoke after the transition time or by passing it to traveler callbacks. Offline encounters run
 * PrepareToEncounter, the asynchronous enemy load, EndPrepareToEncounter, then StartBattle and
 * finally FinishBattle or DismissEncounter.
 */
using UnityEngine;

public class NavigationController : MonoBehaviour, EventListener
{
    private const float DEFAULT_TRANSITION_TIME = 5f;

    public Traveler traveler;
    public PvPFightManager fightManager;
    private GameObject player;
    public EventDelegate.Callback onStepDone;
    private GameObject wreck; // Reference to the wreck
    /// <summary>
    /// Passed to ConfigOfflineBattle; only the fake-online path sets it true.
    /// </summary>
    private bool introCountdown = false;
    /// <summary>
    /// Start clears this before playing player 1's intro itself, so later MY_SHIP requests only
    /// refresh the player reference.
    /// </summary>
    private bool movePlayerIn = true;
    private float defaultSpeedNavigation = 25f;
    private float defaultSpeedBattle = 32f;
    /// <summary>
    /// Handed to Traveler.IntroPlayer2 as its back flag; it is the inverse of PrepareToEncounter's
    /// _front.
    /// </summary>
    private bool backIntroPlayer2 = true;
    /// <summary>
    /// Kept from PrepareToEncounter until the enemy loads, then passed to ConfigOfflineBattle.
    /// </summary>
    private string hazard_sku = string.Empty;
    /// <summary>
    /// Makes Navigate dispatch FirstNavigate only once per controller.
    /// </summary>
    private bool firstNavigate = true;

    /*********************************************************************/
    // Mono Behaviour

    private void Start()
    {
        // In profiler mode, only a prefab is built from "Root3D". No listeners, player or traveler
        // are set up.
        if (BuildSettings.FLOW_MODE == BuildSettings.EFlowMode.PROFILER)
        {
            GameObject targetGO = GameObject.Find("Root3D");
            InstanceManager.SSProfiler.CreatePrefabFromScene(targetGO);
            return;
        }

        EventManager.Instance.AddEventListener(EventManager.EventName.ObjectRequested, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.PlunderFinished, this);

        fightManager.onOnlinePlayerLoaded += onOnlinePlayer;
        // The local ship loads synchronously from the user id and the current ship's JSON, and the
        // ship is then marked IDLE.
        player = fightManager.LoadPlayer((long)InstanceManager.RequestNetwork.i_uid, InstanceManager.MyUserData.currentShip.ToJSON());
        InstanceManager.MyUserData.currentShip.CurrentState = ShipData.EState.IDLE;
        fightManager.SetTraveler(traveler);

        movePlayerIn = false;
        traveler.SetPlayer1(player);
        traveler.IntroPlayer1();
    }

    private void OnDestroy()
    {
        // Unsubscribes from everything Start subscribed to. EventManager is null-checked because
        // it can be gone at teardown.
        fightManager.onOnlinePlayerLoaded -= onOnlinePlayer;

        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ObjectRequested, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PlunderFinished, this);
        }

        wreck = null;
        fightManager = null;
        traveler = null;

        onStepDone = null;

        CloakedView.ClearSharedResources();
    }

    void Update()
    {
    }

    /*********************************************************************/
    // Other methods

    #region EventListener implementation

    public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
    {
        switch (_type)
        {
            case EventManager.EventName.ObjectRequested:
                ObjectRequested ev = _ev as ObjectRequested;
                OnObjectRequested(ev);
                break;

            case EventManager.EventName.EndFight:
                break;

            case EventManager.EventName.PlunderFinished:
                PlayNavigationMusic();
                break;
        }
    }

    #endregion

    private void PlayNavigationMusic()
    {
        InstanceManager.AudioManager.MusicCrossFade(
            "musics/SANDSTORM_MAP_LOOP",
            1.5f, true, false,
            new float[] { 0, 46.0f, 93.0f });
    }

    private void PlayBattleMusic()
    {
        InstanceManager.AudioManager.MusicCrossFade(
            "musics/SANDSTORM_BATTLE_LOOP",
            1.5f, true, false,
            new float[] { 0f, 30.5f, 62.5f, 129 });
    }

    public void OnObjectRequested(ObjectRequested ev)
    {
        GameObjectsCache.CacheId id = ev.id;
        if (id == GameObjectsCache.CacheId.MY_SHIP)
        {
            player = ev.obj;

            if (movePlayerIn)
            {
                movePlayerIn = false;
                traveler.SetPlayer1(player);
                traveler.IntroPlayer1();
            }
        }
    }

    public void UpdatePlayerShipHp()
    {
        if (player != null)
        {
            var shipData = InstanceManager.MyUserData.currentShip;
            if (shipData != null)
            {
                var s = player.GetComponentInChildren<ShipView>();
                if (s != null)
                {
                    if (s.model != null && s.model.shipData != null)
                    {
                        s.model.currentHP = shipData.currentHP;
                        s.model.shipData.currentHP = shipData.currentHP;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A negative _defaultSpeed means the navigation speed of 25. Callers that report completion
    /// some other way pass _notify false.
    /// </summary>
    public void Navigate(float transitionTime = DEFAULT_TRANSITION_TIME, bool _notify = true, float _defaultSpeed = -1)
    {
        if (firstNavigate)
        {
            EventManager.Instance.DispatchEvent(EventManager.EventName.FirstNavigate);
            firstNavigate = false;
        }

        PlayNavigationMusic();

        if (_defaultSpeed < 0)
            _defaultSpeed = defaultSpeedNavigation;

        traveler.SpeedTo(_defaultSpeed, transitionTime);

        // Invoke looks the method up by its name string, so renaming NotifyStepDone would silently
        // stop these notifications.
        if (onStepDone != null && _notify)
            Invoke("NotifyStepDone", transitionTime);
    }

    private void NotifyStepDone()
    {
        // Re-checked because onStepDone may be cleared, as in OnDestroy, during the delay.
        if (onStepDone != null)
            onStepDone();
    }

    public void PrepareToEncounter(bool _front, string enemyShip, string ai, float transitionTime = DEFAULT_TRANSITION_TIME, bool isBoss = false, string _hazardSku = null, bool _enemyHasToLose = false)
    {
        // Raises speed to the battle speed of 32 without scheduling onStepDone. For encounters,
        // the traveler calls onStepDone when player 2's intro ends.
        Navigate(transitionTime, false, defaultSpeedBattle);

        // reset wreck
        if (wreck != null)
        {
            // A previous wreck is left for 20 seconds before destruction, while only the reference
            // is dropped at once.
            Destroy(wreck, 20f);
            wreck = null;
        }

        // play battle music
        PlayBattleMusic();

        // prepare fightManager
        ShipData shipData = ShipData.GetShipDataBySku(enemyShip);
        fightManager.SetupEnemyAI(ai, -1, _enemyHasToLose);

        backIntroPlayer2 = !_front;
        introCountdown = false;

        // The enemy loads asynchronously, and EndPrepareToEncounter continues the setup with the
        // loaded object.
        fightManager.LoadPlayerAsync(-1, shipData.ToJSON(), EndPrepareToEncounter);
        fightManager.isBoss = isBoss;
        if (fightManager.shipCamera != null)
        {
            fightManager.shipCamera.isBoss = isBoss;
        }
        
        hazard_sku = _hazardSku;
    }

    private void EndPrepareToEncounter(GameObject enemyGO)
    {
        // traveler is nulled in OnDestroy, so a load that completes after teardown does nothing.
        if (traveler != null)
        {
            traveler.SetPlayer2(enemyGO);
            fightManager.ConfigOfflineBattle(player, enemyGO, introCountdown, hazard_sku);
            traveler.IntroPlayer2(onStepDone, backIntroPlayer2);
            PrepareEncounterEvent ev = new PrepareEncounterEvent();
            ev.front = !backIntroPlayer2;
            EventManager.Instance.DispatchEvent(ev);
        }
    }

    public void StartBattle(
        bool _showSpecialRoom = true,
        bool _showExtraPlunder = true,
        bool _showExtraPlunderTutorial = false,
        bool _showRetreatBtn = true,
        PvPFightManager.ETutorialType _tutorialType = PvPFightManager.ETutorialType.None)
    {
        fightManager.StartOfflineFight(
                _showSpecialRoom,
                _showExtraPlunder,
				_showExtraPlunderTutorial,
                _showRetreatBtn,
				_tutorialType,
                false);
    }

    public void FinishBattle()
    {
        // Zero transition time makes the speed change to 25 immediate, and no step notification is
        // scheduled.
        Navigate(0, false, defaultSpeedNavigation);
    }

    public void DismissEncounter(float transitionTime = DEFAULT_TRANSITION_TIME, bool _callStepDone = true)
    {
        traveler.SpeedTo(defaultSpeedNavigation, transitionTime);

        PlayNavigationMusic();

        // With _callStepDone false, the outro finishes without reporting the step.
        EventDelegate.Callback OutroCompleted = _callStepDone ? onStepDone : null;
        traveler.OutroPlayer2(transitionTime, OutroCompleted);
    }

    public void PrepareToStop(float transitionTime = DEFAULT_TRANSITION_TIME)
    {
        traveler.SpeedTo(0, transitionTime);

        if (onStepDone != null)
            Invoke("NotifyStepDone", transitionTime);
    }

    public void DismissStop(float transitionTime = DEFAULT_TRANSITION_TIME)
    {
        traveler.SpeedTo(defaultSpeedNavigation, transitionTime);

        if (onStepDone != null)
            Invoke("NotifyStepDone", transitionTime);
    }

    /// <summary>
    /// The traveler loads the wreck and calls WreckLoaded with it, which slows the ship and
    /// schedules the step notification.
    /// </summary>
    public void PrepareToWreck(float wreckTimming = 10f)
    {
        // Load
        traveler.PrepareWreck(wreckTimming, WreckLoaded);
    }

    private void WreckLoaded(GameObject _wreck)
    {
        // Position
        float transitionTime = 10f;
        // Slows to a stop over 10 seconds; onStepDone fires after the same 10 seconds.
        traveler.SpeedTo(0, transitionTime);

        wreck = _wreck;

        EventManager.Instance.DispatchEvent(EventManager.EventName.PrepareWreck);

        if (onStepDone != null)
            Invoke("NotifyStepDone", transitionTime);
    }

    /// <summary>
    /// Navigate with its defaults resumes cruising and notifies onStepDone after 5 seconds. The
    /// wreck itself is destroyed 20 seconds later.
    /// </summary>
    public void DismissWreck()
    {
        EventManager.Instance.DispatchEvent(EventManager.EventName.DismissWreck);
        Navigate();

        // Unload
        if (wreck != null)
        {
            Destroy(wreck, 20f);
            wreck = null;
        }
    }

    /// <summary>
    /// The trap variants only fix the timings: 5 seconds for stops and 10 for wrecks.
    /// </summary>
    public void PrepareToTrapStop()
    {
        PrepareToStop(5f);
    }

    public void DismissTrapStop()
    {
        DismissStop(5f);
    }

    public void PrepareToTrapWreck()
    {
        PrepareToWreck(10f);
    }

    public void DismissTrapWreck()
    {
        DismissWreck();
    }

    /// <summary>
    /// Sets up a live PvP fight. The opponent comes from PvPFlowManager's enemy config with a fixed
    /// AI profile. Player 2 arrives later through onOnlinePlayerLoaded and onOnlinePlayer.
    /// </summary>
    public void PrepareOnlineBattle()
    {
        PlayBattleMusic();
        fightManager.ConfigOnlineBattle(player);
        PvPFlowManager.EnemyPlayerConfig config = InstanceManager.PvPFlowManager.enemyPlayerConfig;
        fightManager.SetupOnlinePlayer(config.id, config.ship, config.isBot, "ai_profile_boss_001");
        traveler.SetPlayer1(player);

        fightManager.isBoss = false;
        introCountdown = false;
    }

    /// <summary>
    /// Imitates an online fight with a local enemy: the countdown is on, the enemy enters from
    /// behind, and the speed rises to the battle speed over 5 seconds while the enemy loads.
    /// </summary>
    public void PrepareFakeOnlineBattle(string enemyShip, string ai, bool isLoser)
    {
        PlayBattleMusic();
        // prepare fightManager
        ShipData shipData = ShipData.GetShipDataBySku(enemyShip);
        fightManager.SetupEnemyAI(ai, -1, isLoser);

        backIntroPlayer2 = true;
        introCountdown = true;

        //The first ship gets to the point
        traveler.SpeedTo(defaultSpeedBattle,5);
        fightManager.LoadPlayerAsync(-1, shipData.ToJSON(), EndPrepareToEncounter);

        fightManager.isBoss = false;
    }

    private void onOnlinePlayer(GameObject go)
    {
        traveler.SetPlayer2(go);
    }

    /// <summary>
    /// IntroPlayer2 with a null callback uses the default back = true and reports no step.
    /// </summary>
    public void StartOnlineFight()
    {
        fightManager.StartOnlineFight();
        //The second ship gets to the point
        traveler.SpeedTo (defaultSpeedBattle, 5);
		traveler.IntroPlayer2 (null);
    }

    public void StartFakeOnlineFight()
    {
        // Same as the offline fight except for the last argument, which is true here and false in
        // StartBattle.
        fightManager.StartOfflineFight(true, true, false, true, PvPFightManager.ETutorialType.None, true);
    }

    public GameObject GetWreck()
    {
        return wreck;
    }
}
