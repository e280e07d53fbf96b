/*
 * Runs one ship-versus-ship battle scene, offline or online. Setup (ConfigOfflineBattle or
 * ConfigOnlineBattle) builds an authorization service and registers both ships, and Start*Fight
 * marks the scene started. Update then walks the fight through the EFightState machine, StartEvent
 * opens the countdown, and the service's callbacks (ActivateSomething*, DelayedAction,
 * HazardAction, EndFight) apply the authorized results to the ships. On top of the fight, a
 * step-numbered battle tutorial and a set of timed Hint reminders are ticked at the end of each
 * Update; both are dispatched by tutorialType and walked in HINTS_PRECEDENCE order.
 * EpicBattleConditionState samples both ships' HP from countdown end to EndFight to classify the
 * result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class PvPFightManager : SceneManager {
	public const float TIME_OUT = 360;
	/// <summary>
	/// Seconds between debug-console snapshots in Update; both Start*Fight methods preset
	/// updateTimeDebug to this value, so the first snapshot goes out on the very next frame.
	/// </summary>
	private const float DEBUG_TIMER = 10;

	public ShipCamera shipCamera;

	public GameObject player1;
	/// <summary>
	/// Battle controller of the user's ship, assigned by SetupPlayer when the owner equals the
	/// local uid; most fight, tutorial and hint code reaches the user's ShipModel through it.
	/// </summary>
	private ShipController player1_template;

	public GameObject player2;
	/// <summary>
	/// Battle controller of the rival ship, assigned by SetupPlayer for any owner that is not the
	/// local uid.
	/// </summary>
	private ShipController player2_template;

	/// <summary>
	/// AI components fetched from player1 and player2 in Awake; aiPlayer2 drives the rival and is
	/// switched on and off by offline setup, online bot setup, tutorials and EndFight.
	/// </summary>
	private PVPAI aiPlayer1;
	private PVPAI aiPlayer2;

	/// <summary>
	/// Created only when the countdown reaches zero, so it stays null if the fight ends before
	/// that, which is why EndFight checks it before calling Finish.
	/// </summary>
	private EpicBattleConditionState _epicBattleState;

    /// <summary>
    /// Fight phases: WAIT_PLAYERS until two ships are registered, WAIT_START until the scene is
    /// reported ready, COUNTDOWN from StartEvent, FIGHT from countdown end, END once the EndFight
    /// event is handled; PopupPlunderClosed sets it back to NONE.
    /// </summary>
    public enum EFightState {
		NONE,
		WAIT_PLAYERS,
		WAIT_START,
		COUNTDOWN,
		FIGHT,
		END
	}

	/// <summary>
	/// Incremented once per SetupPlayer call and reset to 0 by both Config methods; Update leaves
	/// WAIT_PLAYERS once it reaches 2.
	/// </summary>
	private int playersConnected;

	public GameObject tempObjectsRoot;

	/// <summary>
	/// Called by LoadPlayerAsync with the created ship object after its ShipView has started.
	/// </summary>
	public delegate void LoadCallback( GameObject ship );
	public delegate void OnlinePlayerLoaded( GameObject go );
	/// <summary>
	/// Invoked by SetupOnlinePlayer with the rival ship object right after it is registered, when a
	/// listener is attached.
	/// </summary>
	public OnlinePlayerLoaded onOnlinePlayerLoaded;

	public EFightState state;
	/// <summary>
	/// Set the first time WAIT_START calls authorizationService.SceneReady(), so readiness is
	/// reported once per configured battle.
	/// </summary>
	private bool sceneReady;
	/// <summary>
	/// Set by StartOfflineFight and StartOnlineFight and cleared by Clear; WAIT_START waits for it
	/// before reporting the scene ready.
	/// </summary>
	private bool sceneStarted;
	public bool isBoss;
	/// <summary>
	/// Set by OnStartFightDone when the HUD's start or countdown animation reports completion;
	/// tutorial steps that read HUD room buttons wait for it.
	/// </summary>
	private bool fightReady;
	/// <summary>
	/// One event object reused for every hazard dispatch, so its command and hazard fields are
	/// overwritten on each call.
	/// </summary>
	private HazardEvent hazardEvent = new HazardEvent();
	public ExternalViewUI hud;
	public WorldMinimapController minimap;

	/// <summary>
	/// Set by EndFight and cleared by Clear; blocks retreat requests after the end and, together
	/// with endFightEvent, triggers the delayed end in the FIGHT state.
	/// </summary>
	private bool endDone;
	/// <summary>
	/// Set when the user retreats; a PvP win clears it, and while it is set the daily-mission
	/// notification in EndFight is skipped.
	/// </summary>
	private bool hasRetreated;
	/// <summary>
	/// Cached from InstanceManager in Start and read by the server-response handlers to know
	/// whether play is offline.
	/// </summary>
	UserData myUserData;
	private float updateTimeDebug;
    
	private bool debug;
	private bool simulateOnline;
	/// <summary>
	/// True when the online rival was registered as a bot; the response handlers use it to decide
	/// who deducts and who gets back energy.
	/// </summary>
	private bool onlineIsBot;
    
	/// <summary>
	/// Pending end result built by EndFight; Update sets it to null once it has scheduled
	/// DelayedEndFight, so the end is dispatched only once.
	/// </summary>
	private EndFight endFightEvent;

	/// <summary>
	/// Seconds after EndFight (which sets 3) after which a normal end is dispatched even if neither
	/// ship looks destroyed.
	/// </summary>
	private float endFightDelay = 0;

	/// <summary>
	/// Counts activations of the user's special room, reset by both Config methods; reported to
	/// metrics in EndFight and to the tutorial funnel on a main-mission win.
	/// </summary>
	private int specialRoomUsedCount;

	/// <summary>
	/// When false, StartEvent plays the HUD start animation instead of a countdown and the fight
	/// begins on the first COUNTDOWN frame.
	/// </summary>
	private bool useCountdown;
	/// <summary>
	/// Seconds left in COUNTDOWN; StartEvent sets it to 0, or to the inicialCountdown rule when
	/// useCountdown is set and a HUD exists.
	/// </summary>
	public float countdown = 5f;
	/// <summary>
	/// Hazard definition from the latest START command; END and ACTIVITY commands dispatch it as it
	/// stands.
	/// </summary>
	private DefinitionNode lastStartedHazard;
	private WorldMapAndNavigationController worldMapAndNavigationController;
	private SSString mainFeedbackText;

    //PvP Battle Tutorials
    public enum ETutorialType {
        None                ///< No tutorial
        ,EnergyAndShoot     ///< Includes Energy info, shooting, destroying target
        ,Laser              ///< Shooting and destroying a target
        ,SpecialRoom        ///< Special room presentation
        ,Piercing           ///< Piercing mechanic presentation
        ,RandomSpecialRoom  ///< Random special room activation
        ,SpecialStrike      ///< Special strike room activation
    }

	/// <summary>
	/// Step numbers per tutorial, each counting from 0; AdvanceTutorialStep moves to the next
	/// integer and several handlers compare steps with '&lt;', so the order of these values
	/// matters.
	/// </summary>
	private const int TUTORIAL_ENERGY_AND_SHOOT_INIT							= 0;
	private const int TUTORIAL_ENERGY_AND_SHOOT_EXPLAIN_ENERGY					= 1;
	private const int TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY					= 2;
	private const int TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM 			= 3;
	private const int TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET 		= 4;
	private const int TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED 			= 5;
	private const int TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CONGRATS 				= 6;
	private const int TUTORIAL_ENERGY_AND_SHOOT_CONGRATS 						= 7;
	/// <summary>
	/// Not a step: the HUD position of the room button the EnergyAndShoot tutorial focuses and
	/// points at.
	/// </summary>
	private const int TUTORIAL_ENERGY_AND_SHOOT_ROOM_TO_CLICK_INDEX 			= 0;

	private const int TUTORIAL_LASER_INIT										= 0;
	private const int TUTORIAL_LASER_CHOOSE_ROOM								= 1;
	private const int TUTORIAL_LASER_WAIT_FOR_ENERGY							= 2;
	private const int TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM 					= 3;
	private const int TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET 					= 4;
	private const int TUTORIAL_LASER_FINISH 									= 5;

	private const int TUTORIAL_SPECIAL_ROOM_INIT								= 0;
	private const int TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM							= 1;
	private const int TUTORIAL_SPECIAL_ROOM_WAIT_FOR_ENERGY						= 2;
	private const int TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM 				= 3;
	private const int TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET 			= 4;
	private const int TUTORIAL_SPECIAL_ROOM_DESTROY_TARGET 						= 5;
	private const int TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM 				= 6;
	private const int TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM 				= 7;
	private const int TUTORIAL_SPECIAL_ROOM_CONGRATS 							= 8;
	private const int TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING						= 9;
	private const int TUTORIAL_SPECIAL_ROOM_FINISH 								= 10;

	/// <summary>
	/// The piercing tutorial runs two rounds: a laser shot at an attack room followed by the
	/// piercing speech, then a shot with a ready piercing weapon at the shield room.
	/// </summary>
	private const int TUTORIAL_PIERCING_INIT									= 0;
	private const int TUTORIAL_PIERCING_WAIT_FOR_LASER_READY					= 1;
	private const int TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_LASER					= 2;
	private const int TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_LASER				= 3;
	private const int TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER				= 4;
	private const int TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER_VISUAL		= 5;
	private const int TUTORIAL_PIERCING_EXPLAIN_PIERCING						= 6;
	private const int TUTORIAL_PIERCING_EXPLAIN_PIERCING_VISUAL					= 7;
	private const int TUTORIAL_PIERCING_WAIT_FOR_MINIGUN_READY					= 8;
	private const int TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_MINIGUN				= 9;
	private const int TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_MINIGUN			= 10;
	private const int TUTORIAL_PIERCING_WAITING_FOR_SHIELD_DESTROYED			= 11;
	private const int TUTORIAL_PIERCING_FINISH									= 12;

	private const int TUTORIAL_RANDOM_SPECIAL_ROOM_INIT							= 0;
	private const int TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHOOTING			= 1;
	private const int TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM		= 2;
	private const int TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM			= 3;
	private const int TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHUFFLING			= 4;
	private const int TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING					= 5;
	private const int TUTORIAL_RANDOM_SPECIAL_ROOM_FINISH						= 6;

	private const int TUTORIAL_SPECIAL_STRIKE_INIT								= 0;
	private const int TUTORIAL_SPECIAL_STRIKE_EXPLAIN							= 1;
	private const int TUTORIAL_SPECIAL_STRIKE_FINISH							= 2;

	private const float TUTORIAL_SPEECH_TIME = 4.0F;	///< Time until next step when a speech played for the user to read finally finishes without user interaction to move forward
	private bool tutorialAIIsEnabled = true;			///< AI is not disabled ALWAYS by tutorial. Sometimes is important that AI is not disabled to allow technical and gameplay aspects to show up when player is reading the tutorial tips or not playing at all because has nothing to do.
	private ETutorialType tutorialType;
	/// <summary>
	/// SetTutorialType resets this to -1, so its first AdvanceTutorialStep enters step 0 and the
	/// Exit handlers match no step.
	/// </summary>
	private int currentTutorialStep;
	/// <summary>
	/// General-purpose countdown in seconds; TutorialUpdate fires OnTutorialTimeDone when it
	/// crosses zero, and -1 means idle.
	/// </summary>
	private float tutorialTime = -1;
	/// <summary>
	/// HUD position of the user's room button the current step points at, or -1 while none is
	/// chosen; the Piercing update uses -1 as its cue to search for a room.
	/// </summary>
	private int tutorialRoomToPointToHudIndex = -1;
	private RoomModel tutorialActivatedRoomModel;
	private RoomModel tutorialTargetRoomModel;
	/// <summary>
	/// Seconds until OnTimeToShowArrowDone fires; each Enter*Step handler sets it on a step change,
	/// and 0 or less means no arrow is pending.
	/// </summary>
	private float tutorialTimeToShowArrow;
	/// <summary>
	/// Enemy context HUD the pointer is attached to; while set, TutorialUpdate moves the pointer
	/// with it every frame.
	/// </summary>
	private ContextHUD tutorialArrowOnContextHud;
	/// <summary>
	/// Picks a finger or an arrow pointer in each pointer helper below.
	/// </summary>
	private static bool USE_FINGER_AS_ARROW = false;
	/// <summary>
	/// One-shot flag: an Enter handler sets it and the matching Update handler clears it when it
	/// opens a focus, so the focus opens once per step.
	/// </summary>
	private bool tutorialNeedsToHighlight;
	/// <summary>
	/// Flow tutorial paused to run the battle tutorial, and the flow tutorial this battle started;
	/// SetTutorialType(None) finishes the started one, resumes the paused one, then clears both.
	/// </summary>
	private FlowManager.ETutorialType flowTutorialTypeInterrupted;
	private FlowManager.ETutorialType flowTutorialTypeStarted;

	/// <summary>
	/// Gates all of TutorialUpdate; both Start*Fight methods set it and EndFight clears it.
	/// </summary>
	private bool TutorialIsEnabled { get; set; }

	private bool tutorialNeedsToBeGuided;								///< Indicates if tutorial is necessary or is player's choice to play it again
	/// <summary>
	/// Gets/Sets if tutorial needs to be guided
	/// </summary>
	private bool TutorialNeedsToBeGuided {
		get
		{ return tutorialNeedsToBeGuided; }
		set
		{
			tutorialNeedsToBeGuided = value;
			// Outside the PvP flow, the rival AI is paused while the tutorial is guided and runs
			// otherwise, unless a tutorial has cleared tutorialAIIsEnabled to keep the AI under
			// its own control.
			if( InstanceManager.MyUserData != null
				&& ( InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP )
				&& aiPlayer2 != null && tutorialAIIsEnabled )
			{
				aiPlayer2.enabled = !tutorialNeedsToBeGuided;	// Ensure AI is not disabled unless it's really necessary to reduce CPU usage of the device
			}
		}
	}


	/// <summary>
	/// Set by InitTutorialDefaultValues the first time any of the three timing properties below is
	/// read.
	/// </summary>
	private bool tutorialDefaultValuesInited;
	private float tutorialFocusOpenAnimTime;							///< Time of open animation of tutorial focus
	private float tutorialArrowWithFocusTime;							///< Time until arrow shows up when tutorial focus shows up at the same time
	private float tutorialArrowWithoutFocusTime;						///< Time until arrow shows up when tutorial focus doesn't show up
	/// <summary>
	/// The arrow delay used with a focus is the focus open time plus the plain pointer delay, so
	/// the arrow shows only after the focus has opened: 0.3 s opening and 0.5 s delay give 0.8 s.
	/// Without a UISceneController the open time stays 0.
	/// </summary>
	private void InitTutorialDefaultValues() {
		UISceneController uiSceneController = UISceneController.Instance;
		if( uiSceneController != null ) {
			tutorialFocusOpenAnimTime = uiSceneController.TutorialFocusOpenAnimDefault;
		}
		RulesManager rulesManager = RulesManager.Instance;
		if( rulesManager != null ) {
			tutorialArrowWithoutFocusTime = rulesManager.UISettings_GetTutorialBattlePointerDelay();
		}
		else {
			// Shouldn't happen
			tutorialArrowWithoutFocusTime = 0.5F;
		}
		tutorialArrowWithFocusTime = tutorialFocusOpenAnimTime + tutorialArrowWithoutFocusTime;
		tutorialDefaultValuesInited = true;
	}
	private float TutorialFocusOpenAnimTime {
		get {
			if (!tutorialDefaultValuesInited) {
				InitTutorialDefaultValues();
			}
			return tutorialFocusOpenAnimTime;
		}
	}
	private float TutorialArrowWithFocusTime {
		get {
			if (!tutorialDefaultValuesInited) {
				InitTutorialDefaultValues();
			}
			return tutorialArrowWithFocusTime;
		}
	}
	private float TutorialArrowWithoutFocusTime {
		get {
			if (!tutorialDefaultValuesInited) {
				InitTutorialDefaultValues();
			}
			return tutorialArrowWithoutFocusTime;
		}
	}

	/// <summary>
	/// Leaves guided mode first (unlocking UI and lifting the curtain), resets all per-tutorial
	/// state and enters step 0. For None, SetTutorialStep does nothing, after which the started
	/// flow tutorial is finished and the paused one resumed. While hints are enabled, they are
	/// paused during any tutorial and resumed when it ends.
	/// </summary>
	private void SetTutorialType( ETutorialType _value ) {
		// Enable pass over GuidedTutorial mode
		if( TutorialNeedsToBeGuided ) {
			TutorialNeedsToBeGuided = false;
			UISceneController uiSceneController = UISceneController.Instance;
			if( uiSceneController != null ) {
				uiSceneController.UnlockUI();
				uiSceneController.UndoUnlockAllGOs();
				uiSceneController.HideTutorialCurtain();
			}
		}

		tutorialType = _value;

		// Init variables
		tutorialTimeToShowArrow = 0F;
		tutorialArrowOnContextHud = null;
		tutorialTargetRoomModel = null;
		tutorialActivatedRoomModel = null;
		tutorialNeedsToHighlight = false;
		// -1 so the AdvanceTutorialStep below lands on step 0 and the Exit handler called on the
		// way finds no step to leave.
		currentTutorialStep = -1;
		// Restored before guided mode is cleared, so the TutorialNeedsToBeGuided setter can switch
		// the rival AI back on.
		tutorialAIIsEnabled = true;
		TutorialNeedsToBeGuided = false;

		// Let's start!
		AdvanceTutorialStep();

		// BATTLE-TUTORIAL INTEGRATION
		// This is placed AFTER the first call to AdvanceTutorialStep() to allow Setup() functions initialize variables if they need to
		if( tutorialType == ETutorialType.None ) {
			FlowManager flowManager = InstanceManager.FlowManager;
			if( flowTutorialTypeStarted != FlowManager.ETutorialType.None ) {
				if( flowManager != null ) {
					flowManager.FinishTutorial( flowTutorialTypeStarted );
				}
				flowTutorialTypeStarted = FlowManager.ETutorialType.None;
			}
			if( flowTutorialTypeInterrupted != FlowManager.ETutorialType.None ) {
				if( flowManager != null ) {
					flowManager.ResumeTutorial( flowTutorialTypeInterrupted );
				}
				flowTutorialTypeInterrupted = FlowManager.ETutorialType.None;
			}
		}

		// HINTS INTEGRATION
		if( hintsAreEnabled ) {
			if( tutorialType == ETutorialType.None ) {
				ResumeHints();
			}
			else {
				PauseHints();
			}
		}
	}
	
	private void AdvanceTutorialStep() {
		SetTutorialStep( currentTutorialStep + 1 );
	}
	
	/// <summary>
	/// Runs the Exit handler for the step being left, stores the new step, then runs its Enter
	/// handler, both chosen by tutorialType. The step is stored before entering because Enter
	/// handlers can change the step or the tutorial again, as the FINISH steps of RandomSpecialRoom
	/// and SpecialStrike do. With tutorialType None nothing runs and the step is not stored.
	/// </summary>
	private void SetTutorialStep( int _step ) {
		if( tutorialType != ETutorialType.None ) {
			// Exit current step
			switch( tutorialType ) {
				case ETutorialType.EnergyAndShoot:	ExitTutorialEnergyAndShootStep( currentTutorialStep );		break;
				case ETutorialType.Laser:			ExitTutorialLaserStep( currentTutorialStep );				break;
				case ETutorialType.SpecialRoom:		ExitTutorialSpecialRoomStep( currentTutorialStep );			break;
				case ETutorialType.Piercing:		ExitTutorialPiercingStep( currentTutorialStep );			break;
			case ETutorialType.RandomSpecialRoom:ExitTutorialRandomSpecialRoomStep( currentTutorialStep );	break;
			case ETutorialType.SpecialStrike:	ExitTutorialSpecialStrikeStep( currentTutorialStep );		break;
			}

			// Enter new step
			currentTutorialStep = _step;
			switch( tutorialType ) {
				case ETutorialType.EnergyAndShoot:	EnterTutorialEnergyAndShootStep( currentTutorialStep );		break;
				case ETutorialType.Laser:			EnterTutorialLaserStep( currentTutorialStep );				break;
				case ETutorialType.SpecialRoom:		EnterTutorialSpecialRoomStep( currentTutorialStep );		break;
				case ETutorialType.Piercing:		EnterTutorialPiercingStep( currentTutorialStep );			break;
			case ETutorialType.RandomSpecialRoom:EnterTutorialRandomSpecialRoomStep( currentTutorialStep );	break;
			case ETutorialType.SpecialStrike:	EnterTutorialSpecialStrikeStep( currentTutorialStep );		break;
			}
		}
	}

	/// <summary>
	/// Per-frame tutorial tick called at the end of Update: counts down the arrow timer, keeps an
	/// attached pointer on its moving target, runs the active tutorial's Update handler, then
	/// counts down tutorialTime.
	/// </summary>
	private void TutorialUpdate() {
		if( TutorialIsEnabled ) {
			// Arrow
			if( tutorialTimeToShowArrow > 0 ) {
				tutorialTimeToShowArrow -= Time.deltaTime;
				if( tutorialTimeToShowArrow <= 0 ) {
					OnTimeToShowArrowDone();
				}
			}
			if( tutorialArrowOnContextHud != null ) {
				UpdateTutorialArrowInContextHud( tutorialArrowOnContextHud );
			}

			// Specific tutorial
			switch( tutorialType ) {
				case ETutorialType.EnergyAndShoot:	TutorialEnergyAndShootUpdate();			break;
				case ETutorialType.Laser:			TutorialLaserUpdate();					break;
				case ETutorialType.SpecialRoom:		TutorialSpecialRoomUpdate();			break;
				case ETutorialType.Piercing:		TutorialPiercingUpdate();				break;
			case ETutorialType.RandomSpecialRoom:TutorialRandomSpecialRoomUpdate();		break;
			case ETutorialType.SpecialStrike:	TutorialSpecialStrikeUpdate();			break;
			}

			// General
			if( tutorialTime > 0 ) {
				tutorialTime -= Time.deltaTime;
				if( tutorialTime <= 0 ) {
					OnTutorialTimeDone();
					// Cleared after the callback, so a time set from within OnTutorialTimeDone
					// does not carry over.
					tutorialTime = -1;
				}
			}

			// Special room tutorial event
			// (here instead of in a specific tutorial because it can happen at ANY time, even if the room is clicked but not yet presented or if special room is presented but can be activated)
			if( tutorialType == ETutorialType.None && hud != null && state == EFightState.FIGHT ) {
				RoomButtonSpecial specialRoomButton = hud.GetRoomButtonSpecial();
				if( specialRoomButton != null && !specialRoomButton.IsPlayingRandomAnimation() ) {
					FlowManager.ETutorialType battleTutorialType = FlowManager.ETutorialType.BattleSpecialStrike;
					if( specialRoomButton.data.special.IsStrike() && InstanceManager.FlowManager.NeedsBattleTutorialTypeToStart( battleTutorialType, (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP), Mission.EStep.None, false ) ) {
						StartFlowManagerTutorial( battleTutorialType );
						AdvanceTutorialStep();
					}
				}
			}
		}
	}

	/// <summary>
	/// Records the flow tutorial being started and the one currently running, pausing the latter,
	/// starts the new one and switches to its battle counterpart; None just clears the battle
	/// tutorial.
	/// </summary>
	private void StartFlowManagerTutorial( FlowManager.ETutorialType _flowTutorialType ) {
		if( _flowTutorialType != FlowManager.ETutorialType.None ) {
			FlowManager flowManager = InstanceManager.FlowManager;

			flowTutorialTypeStarted = _flowTutorialType;
			flowTutorialTypeInterrupted = flowManager.CurrentTutorialType;
			if( flowTutorialTypeInterrupted != FlowManager.ETutorialType.None ) {
				flowManager.PauseTutorial();
			}
			flowManager.StartTutorial( _flowTutorialType );

			SetTutorialType( flowManager.FlowBattleTutorialTypeToPvPTutorialType( _flowTutorialType ) );
		} else {
			SetTutorialType( ETutorialType.None );
		}
	}

	/// <summary>
	/// Set/Update tutorial target
	/// </summary>
	protected void SetTutorialTargetAtRoom( RoomModel _value ) {
		tutorialTargetRoomModel = _value;
	}

	/// <summary>
	/// Set/Update tutorial room that has been activated
	/// </summary>
	protected void SetTutorialActivatedRoomModel( RoomModel _value ) {
		tutorialActivatedRoomModel = _value;
	}

	/// <summary>
	/// Returns "-1" if none is found
	/// </summary>
	protected int GetAnyRoomButtonSortedInHudIndex( bool _lowestEnergy ) {
		int retVal = -1;
		
		List<RoomButton> roomButtons = hud.GetRoomButtonsSortedInHud();
		if( roomButtons != null && roomButtons.Count > 0 ) {
			for( int roomButtonsCount = roomButtons.Count, i = 0; i < roomButtonsCount; i++ ) {
				if( roomButtons[ i ].room.roomData.weapon != null && roomButtons[ i ].room.currentHP > 0 ) {	// Attack rooms only
					if( _lowestEnergy ) {
						if( retVal == -1 || roomButtons[ i ].room.roomData.cost < roomButtons[ retVal ].room.roomData.cost ) {
							retVal = i;
						}
					}
					else {
						retVal = i;
						break;
					}
				}
			}
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Points at the first enemy slot in HUD order whose room is alive and, when a name is given,
	/// has that name; the slot count drops by one when the enemy has a special room so only regular
	/// slots are scanned.
	/// </summary>
	protected void ShowTutorialArrowOnAnyTarget( string _roomName = null ) {
		ShipController shipPlayer2 = GetEnemyShip( InstanceManager.RequestNetwork.i_uid );
		int roomHudCount = shipPlayer2.model.rooms.Count;
		if( shipPlayer2.model.HasSpecialRoom() ) { roomHudCount--; }	// To not include special room
		ContextHUD cont;
		for( int i = 0; i < roomHudCount; i++ ) {
			cont = hud.GetSlotContextByHudIndex( -1, i );
			if( cont != null && cont.room.model.currentHP > 0 ) {
				if( _roomName == null || cont.room.model.roomData.name == _roomName ) {
					PointTutorialArrowToContextHud( cont );
					break;
				}
			}
		}
	}

	/// <summary>
	/// Storing the target lets TutorialUpdate keep the pointer on it as it moves.
	/// </summary>
	protected void PointTutorialArrowToContextHud( ContextHUD _value ) {
		tutorialArrowOnContextHud = _value;
		if( hud != null ) {
			if( USE_FINGER_AS_ARROW ) {
				hud.FingerToContextHud( _value, true );
			}
			else {
				hud.ArrowToContextHud( _value );
			}
		}
	}

	protected void UpdateTutorialArrowInContextHud( ContextHUD _value ) {
		if( hud != null ) {
			if( USE_FINGER_AS_ARROW ) {
				hud.UpdateFingerPosInContextHud( tutorialArrowOnContextHud );
			}
			else {
				hud.UpdateArrowPosInContextHud( tutorialArrowOnContextHud );
			}
		}
	}

	/// <summary>
	/// _roomIndex is a HUD position among the user's room buttons, not a room id.
	/// </summary>
	protected void PointTutorialArrowToRoomButton( int _roomIndex ) {
		if( hud != null ) {
			if( USE_FINGER_AS_ARROW ) {
				hud.FingerToRoomButton( _roomIndex, true );
			}
			else {
				hud.ArrowToRoomButton( _roomIndex );
			}
		}
	}

	/// <summary>
	/// Also forgets the followed context HUD so TutorialUpdate stops moving the pointer.
	/// </summary>
	protected void HideTutorialArrow() {
		if( hud != null ) {
			if( USE_FINGER_AS_ARROW ) {
				hud.HideFinger();
			}
			else {
				hud.HideArrow();
			}
		}
		tutorialArrowOnContextHud = null;
	}

	/// <summary>
	/// Route speech, arrow and timer callbacks to the active tutorial; tutorials without a case
	/// ignore that callback.
	/// </summary>
	private void OnTutorialSpeechDone() {
		switch( tutorialType ) {
			case ETutorialType.EnergyAndShoot:	OnTutorialSpeechEnergyAndShootDone();				break;
			case ETutorialType.SpecialRoom:		OnTutorialSpeechSpecialRoomDone();					break;
			case ETutorialType.Piercing:		OnTutorialSpeechPiercingDone();						break;
		}
	}
	private void OnTimeToShowArrowDone() {
		switch( tutorialType ) {
			case ETutorialType.EnergyAndShoot:	OnTimeToShowArrowEnergyAndShootDone();				break;
			case ETutorialType.Laser:			OnTimeToShowArrowLaserDone();						break;
			case ETutorialType.SpecialRoom:		OnTimeToShowArrowSpecialRoomDone();					break;
			case ETutorialType.Piercing:		OnTimeToShowArrowPiercingDone();					break;
			case ETutorialType.RandomSpecialRoom:OnTimeToShowArrowRandomSpecialRoomDone();			break;
			case ETutorialType.SpecialStrike:	OnTimeToShowArrowSpecialStrikeDone();				break;
		}
	}
	private void OnTutorialTimeDone() {
		switch( tutorialType ) {
		case ETutorialType.EnergyAndShoot:	OnTutorialTimeEnergyAndShootDone();					break;
		case ETutorialType.SpecialRoom:		OnTutorialTimeSpecialRoomDone();					break;
			case ETutorialType.RandomSpecialRoom:OnTutorialTimeRandomSpecialRoomDone();				break;
			case ETutorialType.SpecialStrike:	OnTutorialTimeSpecialStrikeDone();					break;
		case ETutorialType.Piercing:		OnTutorialTimePiercingDone();						break;
		}
	}

	/// <summary>
	/// Sets all tutorial room buttons are clickable or not
	/// </summary>
	private void TutorialSetAllRoomButtonsAreClickable( bool _value ) {
		if( hud != null ) {
			// Check if speciall room is enabled
			bool specialRoomIsEnabled = false;
			ShipControl shipControl = player1.GetComponent< ShipControl >();
			if( shipControl != null ) {
				specialRoomIsEnabled = shipControl.IsSpecialRoomEnabled();
			}

			hud.SetAllRoomButtonsAreClickable( _value, specialRoomIsEnabled );
		}
	}

	/// <summary>
	/// Get first context hud with alive room as target, if exists.
	/// </summary>
	/// <returns>Null if not found.</returns>
	private ContextHUD GetEnemyFirstContextHUDAsTarget( RoomData.ERoomCategory roomCategory = RoomData.ERoomCategory.ANY ) {
		ShipController shipPlayer2 = GetEnemyShip( InstanceManager.RequestNetwork.i_uid );
		int roomHudCount = shipPlayer2.model.rooms.Count;
		if( shipPlayer2.model.HasSpecialRoom() ) { roomHudCount--; }	// To not include special room

		ContextHUD cont = null;
		
		// Let's search for next target index
		for( int i = 0; i < roomHudCount; i++ ) {
			cont = hud.GetSlotContextByHudIndex( -1, i );
			bool isValid = cont != null
					&& cont.room != null
					&& cont.room.model != null
					&& cont.room.model.currentHP > 0;
			if( isValid && ( roomCategory != RoomData.ERoomCategory.ANY ) && cont.room.model.roomData != null ) {
				isValid = roomCategory == cont.room.model.roomData.category;
			}
			if( isValid ) {
				break;
			}
			// Reset if not found
			cont = null;
		}

		return cont;
	}


	// ENERGY AND SHOOT TUTORIAL
	/// <summary>
	/// Callback that is called when <see cref="step"/> state is about to live and <see cref="step"/> is the one we are leaving
	/// </summary>
	/// <param name="_step">Step we are leaving</param>
	private void ExitTutorialEnergyAndShootStep( int _step ) {
		switch( _step ) {
			// Leaving the energy wait stops the energy-bar pulse that this step's arrow timer
			// started and records the funnel step.
			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY:
				hud.playerBarsUpdater.StopEnergyPulse();
				InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.WaitedForEnergy );
				break;

			// Both click steps undo the focus lock on other UI and re-enable the pause button that
			// was disabled when the energy explanation opened.
			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM:
			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET:
				HideTutorialArrow();
				UISceneController.Instance.UndoUnlockAllGOs();
				UISceneController.Instance.SetPauseButtonEnabled( true );
				break;
		}
	}

	/// <summary>
	/// Callback that is called when <see cref="step"/> state is about to be entered and <see cref="step"/> is the one we are entering.
	/// </summary>
	/// <param name="_step">Step we are entering</param>
	private void EnterTutorialEnergyAndShootStep( int _step ) {
		// Default pointer delay for every step; some cases below replace it.
		tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
		switch( _step ) {
			case TUTORIAL_ENERGY_AND_SHOOT_INIT:
				// loadManaPlayer is cleared here and set again only by the arrow timer of
				// WAIT_FOR_ENERGY; the rival AI is switched off and tutorialAIIsEnabled cleared
				// before guided mode is set, so the setter leaves the AI off for the whole
				// tutorial.
				ShipController.loadManaPlayer = false;
				aiPlayer2.enabled = false;
				tutorialAIIsEnabled = false;
				TutorialNeedsToBeGuided = true;
				break;

			case TUTORIAL_ENERGY_AND_SHOOT_EXPLAIN_ENERGY:
				UISceneController.Instance.LockUI();
				// BATTLE-TUTORIAL INTEGRATION
				UISceneController.Instance.PlaySpeechBattleFeedbackTid( "TID_TUTORIAL_BATTLE_01", -1f, null );
				tutorialTime = 2f; // Safe security system (in case that this tutorial step is interrupted, tutorial continues)
				tutorialNeedsToHighlight = true;
				break;

			// Resumes the fight that the INIT step kept pausing each frame.
			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY:
				EventManager.Instance.DispatchEvent( EventManager.EventName.ResumeFight );
				break;
			
			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM:
				// Speech Battle Feedback
				UISceneController.Instance.ExitSpeechBattleFeedback();

				tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
				if( TutorialNeedsToBeGuided ) {
					// Focus opens with no animation time because the energy focus is already on
					// screen and moves onto the room.
					hud.TutorialFocusRoom( TUTORIAL_ENERGY_AND_SHOOT_ROOM_TO_CLICK_INDEX, true, 0f );
				}
				break;

			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET:
				if( TutorialNeedsToBeGuided ) {
					tutorialTimeToShowArrow = TutorialArrowWithFocusTime;	// Waits for the tutorial arrow to move complete and then unlocks
					ContextHUD cont = GetEnemyFirstContextHUDAsTarget( RoomData.ERoomCategory.ANY );
					hud.TutorialFocusContextHUD( cont, true, TutorialFocusOpenAnimTime, -0.2f );
				}
				else {
					tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
				}
				break;

			// The curtain is lifted here, and EndFight also jumps to this step, so a battle that
			// ends mid-tutorial leaves no curtain behind.
			case TUTORIAL_ENERGY_AND_SHOOT_CONGRATS:
				if( hud != null ) {
					HideTutorialArrow();
				}
				// Speech Battle Feedback
				UISceneController.Instance.HideTutorialCurtain();
				break;
		}
	}

	/// <summary>
	/// Callback while <see cref="step"/> state is live and <see cref="step"/> is the localy managed by this tutorial
	/// </summary>
	private void TutorialEnergyAndShootUpdate() {
		switch( currentTutorialStep ) {
			case TUTORIAL_ENERGY_AND_SHOOT_INIT:
				// INIT dispatches PauseFight every frame once the scene is ready, until countdown
				// end advances to EXPLAIN_ENERGY.
				if( sceneReady ) {
					EventManager.Instance.DispatchEvent( EventManager.EventName.PauseFight );
				}
				break;

			case TUTORIAL_ENERGY_AND_SHOOT_EXPLAIN_ENERGY:
				// Show focus, Does tutorial needs to just be guided?
				if( fightReady && hud != null && hud.playerEnergyBar != null && tutorialNeedsToHighlight ) {
					tutorialNeedsToHighlight = false;
				
					// Speech Battle Feedback
					UISceneController.Instance.ShowTutorialCurtain();
					UISceneController.Instance.SetPauseButtonEnabled( false );

					hud.TutorialFocusEnergy( false, TutorialFocusOpenAnimTime );
				}
				break;

			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY:
				ShipModel playerShip = player1_template.model;
				if( playerShip != null ) {
					UISceneController uiSceneController = UISceneController.Instance;
					if( hud != null && uiSceneController != null && ( uiSceneController.IsTutorialFocusMoving() == false ) ) {
						// BATTLE-TUTORIAL INTEGRATION
						// Forced to use first room in the hud (first pos) to be more coherent about what the user sees and the actual shoot
						int roomHudIndex = 0;
						RoomButton roomClickable = hud.GetRoomButtonByHudIndex( roomHudIndex );

						if( roomClickable != null ) {
							// The focus starts towards the first room once energy is within one
							// second of regeneration of its cost. shootIn is the time left to
							// reach the cost, minus 0.5, at least 0.4: cost 6, energy 4, rate 2
							// gives threshold 4 and shootIn 1 - 0.5 = 0.5 s. A new move starts
							// whenever the previous one has finished.
							float energyThreshold = roomClickable.data.cost - playerShip.energyRenegerationRate;
							if( playerShip.currentEnergy >= energyThreshold ) {
								// Room needs to be ready BEFORE estimating any time, because the animations keeps the closest room interacting ON TOP of all others, and some rooms (including some shields) may not be at their main 3D place.
								// It is possible because the first estimated "ready time" is equal or lower than the real time so we are sure that the room will be ready in "world worls" when hitting the arrow for real
								float shootIn = ( roomClickable.data.cost - playerShip.currentEnergy ) / playerShip.energyRenegerationRate;
								shootIn -= 0.5f;	// To increase arrow speed and give exact time when shoot will happen
								if (shootIn < 0.4f) {
									shootIn = 0.4f;
								}
								Vector3 posPoint = hud.GetTutorialFocusRoomPosition( roomHudIndex );
								UISceneController.Instance.StartMovingTutorialFocusWorldPosition( posPoint, shootIn );
							}
						}
					}

					// Room is ready?
					if (playerShip.IsAnyRoomReady( RoomData.ERoomType.WEAPON )) {
						SetTutorialStep( TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM );
					}
				}
				break;
			
			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET:
				// Keeps the focus on the first alive enemy slot as slots move or die.
				ContextHUD cont = GetEnemyFirstContextHUDAsTarget( RoomData.ERoomCategory.ANY );
				if( cont != null ) {
					hud.TutorialUpdateFocusContextHUD( cont, -0.2f );
				}
				break;

			// When the locked target dies, the tutorial goes back to choosing a target while the
			// enemy still has live rooms, and on to WAIT_FOR_CONGRATS otherwise.
			case TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED:
				// Detect when selection has been performed
				if( tutorialTargetRoomModel != null && tutorialTargetRoomModel.currentHP <= 0 ) {
					// Ship count
					InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.KillTarget );

					ShipController shipPlayer2 = GetEnemyShip( InstanceManager.RequestNetwork.i_uid );
					if( shipPlayer2.model.HasRoomsAlive() ) {
						SetTutorialStep( TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET );	// To allow second room shoot if there is any alive but not live
					}
					else {
						SetTutorialStep( TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CONGRATS );
					}
				}
				break;
		}
	}

	/// <summary>
	/// Only acts on INIT; speeches in other steps do not advance this tutorial.
	/// </summary>
	void OnTutorialSpeechEnergyAndShootDone() {
		if( currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_INIT ) {
			AdvanceTutorialStep();
		}
	}
	/// <summary>
	/// In the energy wait the arrow timer only sets loadManaPlayer again and pulses the energy bar;
	/// the click steps use it to show the pointer.
	/// </summary>
	private void OnTimeToShowArrowEnergyAndShootDone() {
		switch( currentTutorialStep ) {
			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY:
				ShipController.loadManaPlayer = true;

				hud.playerBarsUpdater.StartEnergyPulse();
				break;

			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM:
				PointTutorialArrowToRoomButton( TUTORIAL_ENERGY_AND_SHOOT_ROOM_TO_CLICK_INDEX );
				break;

			case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET:
				ShowTutorialArrowOnAnyTarget();
				break;
		}
	}
	private void OnTutorialTimeEnergyAndShootDone() {
		if( currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_EXPLAIN_ENERGY ) {	// Safety security only
			AdvanceTutorialStep();
		}
	}


	// LASER TUTORIAL
	private void EnterTutorialLaserStep( int _step ) {
		// One-second default delay, replaced by the shared pointer delay on the two click steps.
		tutorialTimeToShowArrow = 1F;
		switch( _step ) {
		case TUTORIAL_LASER_INIT:
			// Reset var
			tutorialRoomToPointToHudIndex = -1;
			break;

		case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM:
		case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET:
			tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
			break;
		}
	}
	private void ExitTutorialLaserStep( int _step ) {
		switch( _step ) {
			case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM:
			case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET:
				// Hide the arrow anyway on any step, then if needed it will show it up back, as in original design
				HideTutorialArrow();
				break;
		}
	}
	/// <summary>
	/// Every transition here checks that the chosen laser room still has HP; a dead or vanished
	/// target sends the tutorial back to CHOOSE_ROOM or on to FINISH.
	/// </summary>
	private void TutorialLaserUpdate() {
		switch( currentTutorialStep ) {
			// Waits for the start animation, then picks the first alive HUD room named laser with
			// a weapon; when there is none the tutorial jumps to FINISH.
			case TUTORIAL_LASER_CHOOSE_ROOM:
				// Setup data
				if( fightReady ) {
					List<RoomButton> roomButtons = hud.GetRoomButtonsSortedInHud();
					if( roomButtons != null && roomButtons.Count > 0 ) {
						string roomName = "laser";
						int roomButtonsCount = roomButtons.Count;
						int i = 0;
						for( ; i < roomButtonsCount; i++ ) {
							if( roomButtons[ i ].room.roomData.weapon != null && roomButtons[ i ].room.roomData.name == roomName && roomButtons[ i ].room.currentHP > 0 ) {
								break;
							}
						}
						
						// Let's go next step?
						if( i < roomButtonsCount ) {
							tutorialRoomToPointToHudIndex = i;
							SetTutorialTargetAtRoom( roomButtons[ i ].room );
							SetTutorialStep( TUTORIAL_LASER_WAIT_FOR_ENERGY );
						}
						else {
							SetTutorialStep( TUTORIAL_LASER_FINISH );	// A laser must be always in the ship, then ...
						}
					}
				}
				break;

			// Once the laser is ready, a button already selected skips the room click, and a
			// button gone from the HUD restarts the choice.
			case TUTORIAL_LASER_WAIT_FOR_ENERGY:
				if( tutorialTargetRoomModel != null ) {
					if( tutorialTargetRoomModel.currentHP <= 0 )	{ SetTutorialStep( TUTORIAL_LASER_CHOOSE_ROOM ); }
					else if( player1_template.model.IsRoomReady( tutorialTargetRoomModel ) ) {
						// Focus on room and unlock button (if button is not in the hud, we go back)
						RoomButton button = hud.RoomModelToRoomButton( tutorialTargetRoomModel );
						if( button == null )		{ SetTutorialStep( TUTORIAL_LASER_CHOOSE_ROOM ); }
						else if( button.Selected )	{ SetTutorialStep( TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET ); }
						else						{ SetTutorialStep( TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM ); }
					}
				}
				break;

			case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM:
				// In the room-click step a destroyed laser ends the tutorial rather than choosing
				// again.
				if( tutorialTargetRoomModel != null && tutorialTargetRoomModel.currentHP <= 0 ) { SetTutorialStep( TUTORIAL_LASER_FINISH ); }
				break;
		}
	}

	private void OnTimeToShowArrowLaserDone() {
		switch( currentTutorialStep ) {
			case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM:
				PointTutorialArrowToRoomButton( tutorialRoomToPointToHudIndex );
				break;

			case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET:
				ShowTutorialArrowOnAnyTarget();
				break;
		}
	}


	// SPECIAL ROOM TUTORIAL
	private void EnterTutorialSpecialRoomStep( int _step ) {
		// Room-click and target-click steps point after the plain delay, while presenting the
		// special room waits for its focus to open.
		ShipControl shipControl = player1.GetComponent< ShipControl >();

		tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
		switch( _step ) {
		// The special room is disabled here so it cannot fire before WAIT_FOR_SPECIAL_ROOM enables
		// it again.
		case TUTORIAL_SPECIAL_ROOM_INIT:
			// Reset var
			TutorialNeedsToBeGuided = true;
			UISceneController.Instance.LockUI();
			if( hud != null ) {
				if( shipControl != null ) {
					shipControl.EnableSpecialRoom( false );
				}
				tutorialRoomToPointToHudIndex = -1;
			}
			break;

		// In guided mode the room focus itself opens in the update, driven by
		// tutorialNeedsToHighlight.
		case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM:
			if( TutorialNeedsToBeGuided && hud != null ) {
				// Highlight and freeze room
				tutorialNeedsToHighlight = true;
				UISceneController.Instance.ShowTutorialCurtain();

				// To safe spending much time waitging to start tutorial
				tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
			}
			break;

		case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET:
			// Focus each room as soon as it's possible
			if( hud != null ) {
				tutorialNeedsToHighlight = true;
				tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
			}
			break;

		// Enabling the special room here is what lets it appear; the update then waits for it in
		// the user's first room slot.
		case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM:
			InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.SpecialRoomAppears );
			// Enable special room controller
			if( hud != null && shipControl != null ) {
				shipControl.EnableSpecialRoom( true );
			}
			break;

		case TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
			// Waits for the tutorial arrow to move complete and then unlocks
			tutorialTimeToShowArrow = TutorialArrowWithFocusTime;
			// Focus
			if( hud != null ) {
				hud.TutorialFocusRoomSpecial( true, TutorialFocusOpenAnimTime );
			}
			break;
		}
	}

	/// <summary>
	/// Leaving either click step hides the pointer and, in guided mode, undoes the focus lock; only
	/// leaving the target step also lifts the curtain and switches the rival AI back on.
	/// </summary>
	private void ExitTutorialSpecialRoomStep( int _step ) {
		switch( _step ) {
			case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM:
			case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET:
				if( hud != null ) {
					HideTutorialArrow();
				}
				if( TutorialNeedsToBeGuided ) {
					UISceneController uiSceneController = UISceneController.Instance;
					if( uiSceneController != null ) {
						// Enable again ALL UI buttons
						UISceneController.Instance.UndoUnlockAllGOs();
						// Unfreeze player's room (only if switching from user click, not when switching from target click)
						if( _step == TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET ) {
							uiSceneController.HideTutorialCurtain();
							aiPlayer2.enabled = true;
						}
					}
				}
				break;

			case TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
				UISceneController.Instance.ExitSpeechBattleFeedback();
				HideTutorialArrow();
				break;

			case TUTORIAL_SPECIAL_ROOM_CONGRATS:
			case TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING:
				UISceneController.Instance.ExitSpeechBattleFeedback();
				break;
		}
	}

	/// <summary>
	/// Steps move between choosing a room, waiting for its energy, the two clicks and the special
	/// room's appearance; events in OnCustomEvent drive the click and destroy transitions.
	/// </summary>
	private void TutorialSpecialRoomUpdate() {
		switch( currentTutorialStep ) {
			case TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM:
				// Setup data
				if( fightReady ) {
					// The cheapest alive weapon room reaches its cost first; with no such room, or
					// no button list, the tutorial finishes.
					int cheapestRoomIndex = GetAnyRoomButtonSortedInHudIndex( true );
					List<RoomButton> roomButtons = hud.GetRoomButtonsSortedInHud();
					if( roomButtons != null && cheapestRoomIndex > -1 ) {
						tutorialRoomToPointToHudIndex = cheapestRoomIndex;
						SetTutorialTargetAtRoom( roomButtons[ tutorialRoomToPointToHudIndex ].room );
						SetTutorialStep( TUTORIAL_SPECIAL_ROOM_WAIT_FOR_ENERGY );
					}
					else {
						SetTutorialStep( TUTORIAL_SPECIAL_ROOM_FINISH );	// A laser shoud be always on ship, then in this case...
					}
				}
				break;

			// Same rules as the laser wait, except that an already selected button skips straight
			// to waiting for the special room.
			case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_ENERGY:
				if( tutorialTargetRoomModel != null ) {
					if( tutorialTargetRoomModel.currentHP <= 0 )	{ SetTutorialStep( TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM ); }
					else if( player1_template.model.IsRoomReady( tutorialTargetRoomModel ) ) {
						// Focus on room and unlock button (if button is not in the hud, we go back)
						RoomButton button = hud.RoomModelToRoomButton( tutorialTargetRoomModel );
						if( button == null )		{ SetTutorialStep( TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM ); }
						else if( button.Selected )	{ SetTutorialStep( TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM ); }
						else						{ SetTutorialStep( TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM ); }
					}
				}
				break;

			case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM:
				// Focus pop-up on room ONCE
				if( tutorialNeedsToHighlight ) {
					tutorialNeedsToHighlight = false;
					if( hud != null ) {
						hud.TutorialFocusRoom( tutorialRoomToPointToHudIndex, true, TutorialFocusOpenAnimTime );
					}
				}

				// Detect when room has been destroyed
				if( tutorialTargetRoomModel != null && tutorialTargetRoomModel.currentHP <= 0 ) {
					SetTutorialStep( TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM );
				}
				break;

			case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET:
				if( TutorialNeedsToBeGuided && hud != null ) {
					ContextHUD cont = GetEnemyFirstContextHUDAsTarget( RoomData.ERoomCategory.ANY );
					if( tutorialNeedsToHighlight ) {
						tutorialNeedsToHighlight = false;
						hud.TutorialFocusContextHUD( cont, true, TutorialFocusOpenAnimTime, -0.2f );
					}
					else {
						hud.TutorialUpdateFocusContextHUD( cont, -0.2f );
					}
				}
				break;

			// The special room is looked for only in slot 0 of the user's rooms, and it must also
			// be ready.
			case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM:
				// The very special room exists at last!
				if( player1_template.model.rooms != null && player1_template.model.rooms.Count > 0 && player1_template.model.rooms[0].IsSpecial() && player1_template.model.rooms[0].IsReady() ) {
					SetTutorialStep( TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM );
				}
				break;

			// Reads tutorialActivatedRoomModel, which the RoomActivated handler sets when the
			// special room fires during PRESENT_SPECIAL_ROOM.
			case TUTORIAL_SPECIAL_ROOM_CONGRATS:
				// Special room animation has finished!
				if( !tutorialActivatedRoomModel.IsActivated() ) {
					SetTutorialStep( TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING );
				}
				break;
		}
	}

	/// <summary>
	/// Only the loading explanation's speech ends this tutorial.
	/// </summary>
	void OnTutorialSpeechSpecialRoomDone() {
		if( currentTutorialStep == TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING ) {
			SetTutorialStep( TUTORIAL_SPECIAL_ROOM_FINISH );
		}
	}

	/// <summary>
	/// Presenting the special room uses the HUD's dedicated special-room arrow rather than a button
	/// index.
	/// </summary>
	void OnTimeToShowArrowSpecialRoomDone() {
		switch( currentTutorialStep ) {
			case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM:
				PointTutorialArrowToRoomButton( tutorialRoomToPointToHudIndex );
				break;

			case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET:
				ShowTutorialArrowOnAnyTarget();
				break;

			case TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
				hud.ArrowToSpecialRoom();
				break;
		}
	}
	private void OnTutorialTimeSpecialRoomDone() {}


	// PIERCING TUTORIAL
	private void EnterTutorialPiercingStep( int _step ) {
		// Pointer delay defaults to 0, which means no arrow unless a case below sets one.
		UISceneController uiSceneController = UISceneController.Instance;

		tutorialTimeToShowArrow = 0;
		switch( _step ) {
		case TUTORIAL_PIERCING_INIT:
			// Reset var
			TutorialNeedsToBeGuided = true;
			// No buttons before area is interactable again
			uiSceneController.SetPauseButtonEnabled( false );
			uiSceneController.LockUI();
			break;

		case TUTORIAL_PIERCING_WAIT_FOR_LASER_READY:
		case TUTORIAL_PIERCING_WAIT_FOR_MINIGUN_READY:
			// -1 makes the matching update search for a new room.
			tutorialRoomToPointToHudIndex = -1;
			break;
		
		case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_LASER:
		case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_MINIGUN:
			if( TutorialNeedsToBeGuided ) {
				// Show pop-up with focus updates
				uiSceneController.ShowTutorialCurtain();
				tutorialTimeToShowArrow = TutorialArrowWithFocusTime;	// Waits for the tutorial arrow to move complete and then unlocks
				hud.TutorialFocusRoom( tutorialRoomToPointToHudIndex, true, TutorialFocusOpenAnimTime );
			}
			else {
				tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
			}
			break;
		
		case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_LASER:
		case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_MINIGUN:
			if( TutorialNeedsToBeGuided ) {
				tutorialNeedsToHighlight = true;// Focus is triggered (only once) at this first update()
			}
			else {
				tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
			}
			break;
		
		case TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER_VISUAL:
			// One second to show the laser damage before the piercing speech;
			// OnTutorialTimePiercingDone then moves on.
			tutorialTime = 1;
			break;
		
		// The laser button is selected through ShipControl before the speech, the model clock is
		// stopped with Pause, and UI is unlocked for the speech; leaving this step calls Resume
		// and relocks the UI.
		case TUTORIAL_PIERCING_EXPLAIN_PIERCING:
			// Select roomClickable at this point so that rotation is stopped while speech is showing
			if( hud != null ) {
				if( tutorialActivatedRoomModel != null ) {
					RoomButton button = hud.RoomModelToRoomButton( tutorialActivatedRoomModel );
					if( button != null && player1 != null ) {
						ShipControl shipControl = player1.GetComponent< ShipControl >();
						if( shipControl != null ) {
							shipControl.OnRoomButton( button.gameObject );
						}
					}
					SetTutorialActivatedRoomModel( null );
				}

				// Present interactive speech
				Pause();
				uiSceneController.HideTutorialCurtain();
				uiSceneController.UnlockUI();
				hud.ShowSpeech( "speech_tutorial_piercing", OnTutorialSpeechPiercingDone );
			}
			break;
		
		case TUTORIAL_PIERCING_EXPLAIN_PIERCING_VISUAL:
			uiSceneController.PlaySpeechBattleFeedbackTid( "TID_TUTORIAL_PIERCING_1_DESC", TUTORIAL_SPEECH_TIME, OnTutorialSpeechDone );
			uiSceneController.ShowTutorialCurtain();
			uiSceneController.SetPauseButtonEnabled( false );
			uiSceneController.LockUI();
			tutorialNeedsToHighlight = true;
			
			// Point user at area shield (not the slot shield that maybe could have not appeared here)
			ShipController enemyShip = GetEnemyShip( InstanceManager.RequestNetwork.i_uid );
			int roomHudCount = enemyShip.model.rooms.Count;
			RoomModel targetRoomModel = null;
			// Finds the first non-special enemy room whose support data has a shield value of 0 or
			// more; when none matches, the target stays null and no context focus opens.
			for( int i = 0; i < roomHudCount; i++ ) {
				targetRoomModel = enemyShip.model.rooms[ i ];
				if( !targetRoomModel.IsSpecial() && targetRoomModel.roomData.support != null && targetRoomModel.roomData.support.shield > -1 ) {
					break;
				}
				targetRoomModel = null;
			}
			SetTutorialTargetAtRoom( targetRoomModel );
			break;
		}
	}

	private void ExitTutorialPiercingStep( int _step ) {
		UISceneController uiSceneController = UISceneController.Instance;
		switch( _step ) {
		case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_LASER:
		case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_MINIGUN:
			HideTutorialArrow();
			uiSceneController.ExitSpeechBattleFeedback();
			if( TutorialNeedsToBeGuided ) {
				// Render buttons usable again
				uiSceneController.UndoUnlockAllGOs();
			}
			break;

		case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_LASER:
		case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_MINIGUN:
			HideTutorialArrow();
			if( TutorialNeedsToBeGuided ) {
				// Render buttons usable again
				uiSceneController.UndoUnlockAllGOs();
			}
			break;
		
		// Drops the laser target so the minigun round can choose its own.
		case TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER:
			SetTutorialTargetAtRoom( null );
			break;
		
		case TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER_VISUAL:
			tutorialTime = -1;
			break;
		
		case TUTORIAL_PIERCING_EXPLAIN_PIERCING:
			Resume();
			uiSceneController.LockUI();
			break;

		case TUTORIAL_PIERCING_EXPLAIN_PIERCING_VISUAL:
			// Render buttons usable again
			uiSceneController.UndoUnlockAllGOs();
			uiSceneController.SetPauseButtonEnabled( true );
			// Shield icon stops blinking
			uiSceneController.TutorialUnhighlightAllGameObjects();
			if (hud != null) {
				hud.enemyBarsUpdated.StopShieldPulse();
			}
			InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.ShieldTuto );
			break;

		// Leaving the shield wait ends guided mode: curtain down, UI unlocked, and the
		// TutorialNeedsToBeGuided setter restores the rival AI.
		case TUTORIAL_PIERCING_WAITING_FOR_SHIELD_DESTROYED:
			// Speech Battle Feedback
			uiSceneController.ExitSpeechBattleFeedback();

			// Render buttons usable again
			uiSceneController.UndoUnlockAllGOs();
			uiSceneController.HideTutorialCurtain();
			uiSceneController.UnlockUI();
			TutorialNeedsToBeGuided = false;
			break;
		}
	}

	private void TutorialPiercingUpdate() {
		switch( currentTutorialStep ) {
			// Runs once per round (index -1) after the start animation: takes the first alive HUD
			// room named laser with a weapon, and finishes the tutorial when none exists.
			case TUTORIAL_PIERCING_WAIT_FOR_LASER_READY:
				// Setup data
				if( hud != null && tutorialRoomToPointToHudIndex == -1 && fightReady ) {
				
					// IMPORTANT: Don't wait until laser is recharged because laser of some weapons is able to shoot without consuming a lot of energy and also receiving damage so that it could not reach energy limit, that's why here we just wait until laser is ready, split the energy between any weapons that could break the plan, but then after one shoot of laser, we'll wait for energy to shoot user-wise.

					// Laser data
					List< RoomButton > roomButtons = hud.GetRoomButtonsSortedInHud();
					if( roomButtons != null && roomButtons.Count > 0 ) {
						string roomName = "laser";
						int roomButtonsCount = roomButtons.Count;
						int i = 0;
						for( ; i < roomButtonsCount; i++ ) {
							if( roomButtons[ i ].room.roomData.weapon != null && roomButtons[ i ].room.roomData.name == roomName && roomButtons[ i ].room.currentHP > 0 ) {
								break;
							}
						}
						
						// Let's go next step?
						if( i < roomButtonsCount ) {
							tutorialRoomToPointToHudIndex = i;
							SetTutorialTargetAtRoom( roomButtons[ i ].room );
							SetTutorialStep( TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_LASER );
						}
						else {
							SetTutorialStep( TUTORIAL_PIERCING_FINISH );	// Well, there was no laser, what the hell! OK, finish. Hello continue.
						}
					}
				}
				break;


			// Shoot with laser
			case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_LASER:
			case TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER:
			case TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER_VISUAL:
				// Focus pop-up on context hud ONCE
				if( hud != null && TutorialNeedsToBeGuided ) {
					bool updateFocus = tutorialNeedsToHighlight;
					ContextHUD cont = GetEnemyFirstContextHUDAsTarget( RoomData.ERoomCategory.ATTACK );
					if( cont != null ) {
						float offsetY = -0.08F;
						if( updateFocus ) {
							tutorialNeedsToHighlight = false;
							SetTutorialTargetAtRoom( cont.room.model );
							hud.TutorialFocusContextHUD( cont, true, TutorialFocusOpenAnimTime, offsetY );
							tutorialTimeToShowArrow = TutorialArrowWithFocusTime;
						}
						else {
							hud.TutorialUpdateFocusContextHUD( cont, offsetY );
						}
					}
				}

				// Set next step?
				if( currentTutorialStep == TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER
					&& tutorialTargetRoomModel != null
					&& tutorialTargetRoomModel.currentHP < tutorialTargetRoomModel.GetMaxHP() ) {	// No '<=' here because we need to ensure user clicked and also HP is updated. On destroying case, SetTutorialStep() is also called as soon as a room being destroyed is detected, so no need to worry about HP at all.
					SetTutorialStep( TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER_VISUAL );
				}
				break;
			
			case TUTORIAL_PIERCING_EXPLAIN_PIERCING_VISUAL:
				// Focus enemy room shield and pop-up on button
				if( hud != null ) {
					bool focusShield = false;
					if( tutorialNeedsToHighlight ) {
						tutorialNeedsToHighlight = false;
						UISceneController.Instance.TutorialHighlightGameObject( hud.enemyBarsUpdated.shieldSection );
						focusShield = true;
						hud.enemyBarsUpdated.StartShieldPulse();
					}

					// Update pop-up focus too
					ContextHUD cont = hud.GetSlotContextByRoomModel( tutorialTargetRoomModel );
					if( cont != null ) {
						float offsetY = -0.08F;
						if( focusShield ) {
							hud.TutorialFocusContextHUD( cont, true, TutorialFocusOpenAnimTime, offsetY );
						}
						else {
							hud.TutorialUpdateFocusContextHUD( cont, offsetY );
						}
					}
				}
				break;

			// Looks for an alive piercing weapon that is already ready; without one, guided mode
			// ends early and the tutorial finishes.
			case TUTORIAL_PIERCING_WAIT_FOR_MINIGUN_READY:
				// Setup data
				if( hud != null && tutorialRoomToPointToHudIndex == -1 ) {
					List< RoomButton > roomButtons = hud.GetRoomButtonsSortedInHud();
					int roomButtonsCount = roomButtons.Count;
					int i = 0;
					for( ; i < roomButtonsCount; i++ ) {
						// Find a PIERCING (user piercing) weapon that is ready to be triggered
						if( roomButtons[ i ].room.roomData.weapon != null && roomButtons[ i ].room.roomData.weapon.piercing && roomButtons[ i ].room.currentHP > 0 && player1_template.model.IsRoomReady( roomButtons[ i ].room ) ) {													
							break;
						}
					}
					
					// Let's start tutorial and interrupt the rest!
					if( i < roomButtonsCount ) {
						tutorialRoomToPointToHudIndex = i;
						SetTutorialStep( TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_MINIGUN );
					}
					else {
						// It shouldn't happen, but well, we'll take a kindly attitude
						UISceneController.Instance.HideTutorialCurtain();
						UISceneController.Instance.UnlockUI();
						TutorialNeedsToBeGuided = false;
						SetTutorialStep( TUTORIAL_PIERCING_FINISH );
						Log( "Tutorial " + tutorialType + " finished prematurely: No minigun found" );
					}
				}
				break;

			case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_MINIGUN:
				// Update focus
				if( hud != null && TutorialNeedsToBeGuided ) {
					bool updateFocus = tutorialNeedsToHighlight;
					if (updateFocus) {
						tutorialNeedsToHighlight = false;

						// Find target to point
						ShipController enemyShip = GetEnemyShip( InstanceManager.RequestNetwork.i_uid );
						int roomHudCount = enemyShip.model.rooms.Count;
						RoomModel targetRoomModel = null;
						for( int i = 0; i < roomHudCount; i++ ) {
							targetRoomModel = enemyShip.model.rooms[ i ];
							if( !targetRoomModel.IsSpecial() && targetRoomModel.roomData.support != null && targetRoomModel.roomData.support.shield > -1 ) {
								break;
							}
							targetRoomModel = null;
						}
						SetTutorialTargetAtRoom( targetRoomModel );
					}

					// Update pop-up focus too
					ContextHUD cont = hud.GetSlotContextByRoomModel( tutorialTargetRoomModel );
					if( cont != null ) {
						float offsetY = -0.08f;
						if( updateFocus ) {
							SetTutorialTargetAtRoom( cont.room.model );
							hud.TutorialFocusContextHUD( cont, true, TutorialFocusOpenAnimTime, offsetY );
							tutorialTimeToShowArrow = TutorialArrowWithFocusTime;
						}
						else {
							hud.TutorialUpdateFocusContextHUD( cont, offsetY );
						}
					}
				}
				break;

			// The shield counts as destroyed when no alive room is named shield, or when
			// GetRoomsAlive returns null. The tutorial then hands over to the Laser tutorial,
			// entering its step 0 and advancing it to CHOOSE_ROOM.
			case TUTORIAL_PIERCING_WAITING_FOR_SHIELD_DESTROYED:
				List< RoomModel > roomsAlive = player2_template.model.GetRoomsAlive();
				bool shieldIsDestroyed = true;
				if( roomsAlive != null ) {
					for( int i = 0, iCount = roomsAlive.Count; i < iCount; i++ ) {
						if( roomsAlive[ i ].roomData.name == "shield" && roomsAlive[ i ].currentHP > 0 ) {
							shieldIsDestroyed = false;
							break;
						}
					}
				}
				
				if( shieldIsDestroyed ) {
					SetTutorialStep( TUTORIAL_PIERCING_FINISH );	// Just in case
					SetTutorialType( ETutorialType.Laser );
					AdvanceTutorialStep();
				}
				break;
		}
	}

	/// <summary>
	/// The piercing speech chain: the interactive speech leads to the visual speech, and that one
	/// to the minigun round.
	/// </summary>
	void OnTutorialSpeechPiercingDone() {
		if( currentTutorialStep == TUTORIAL_PIERCING_EXPLAIN_PIERCING ) {
			SetTutorialStep( TUTORIAL_PIERCING_EXPLAIN_PIERCING_VISUAL );
		}
		else if( currentTutorialStep == TUTORIAL_PIERCING_EXPLAIN_PIERCING_VISUAL ) {
			SetTutorialStep( TUTORIAL_PIERCING_WAIT_FOR_MINIGUN_READY );
		}
	}

	void OnTimeToShowArrowPiercingDone() {
		switch( currentTutorialStep ) {
			case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_LASER:
			case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_MINIGUN:
				if( hud != null ) {
					PointTutorialArrowToRoomButton( tutorialRoomToPointToHudIndex );
				}
				break;
			
			case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_LASER:
			case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_MINIGUN:
				if( hud != null && tutorialTargetRoomModel != null ) {
					ContextHUD cont = hud.GetSlotContextByRoomModel( tutorialTargetRoomModel );
					if( cont != null ) {
						PointTutorialArrowToContextHud( cont );
					}
				}
				break;
		}
	}
	/// <summary>
	/// Only the one-second damage display uses this timer.
	/// </summary>
	private void OnTutorialTimePiercingDone() {
		if( currentTutorialStep == TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER_VISUAL ) {
			SetTutorialStep( TUTORIAL_PIERCING_EXPLAIN_PIERCING );
		}
	}

	// RANDOM SPECIAL ROOM TUTORIAL
	private void EnterTutorialRandomSpecialRoomStep( int _step ) {
		// One-second pointer delay; only the special-room presentation step uses the pointer.
		tutorialTimeToShowArrow = 1;
		switch( _step ) {
			case TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
				// BATTLE-TUTORIAL INTEGRATION
				if( hud != null ) {
					UISceneController.Instance.PlaySpeechBattleFeedbackTid( HINT_SPECIAL_ROOM_FEEDBACK_TID, -1f, null );
				}
				break;

			case TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING:
				// Speech Battle Feedback
				if( hud != null ) {
					UISceneController.Instance.PlaySpeechBattleFeedbackTid( "TID_TUTORIAL_SPECIALRANDOM_INTRO_01", -1f, null );
				}
				break;

			case TUTORIAL_RANDOM_SPECIAL_ROOM_FINISH:
				// Exiting function didn't persist tutorial finish, any other SetTutorialType( ETutorialTypen.None ) call does.
				// This is because we need to call to FinishTutorial() before SetTutorialType( None ), because SetTutorialType( None ) otherwise retakes the current room flow mission mission, because current tutorial is the same as the one we want to finish.
				// Force flow manager to finish and save
				InstanceManager.FlowManager.PersistFinishTutorial( FlowManager.ETutorialType.BattleRandomSpecialRoom );

				// Quit tutorial but WITHOUT FINISHING "BACK IN FLOW MANAGER" (we do it in this step)
				SetTutorialType( ETutorialType.None );
				break;
		}
	}

	/// <summary>
	/// Both presentation steps clear the pointer and the speech line they showed.
	/// </summary>
	private void ExitTutorialRandomSpecialRoomStep( int _step ) {
		switch( _step ) {
			case TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
			case TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING:
				// BATTLE-TUTORIAL INTEGRATION
				// Just hides the 'feedback text' ("ACTIVADA!! ...")
				UISceneController.Instance.HideTutorialArrow();
				UISceneController.Instance.ExitSpeechBattleFeedback();
				break;
		}
	}

	/// <summary>
	/// WAIT_FOR_SHUFFLING moves on when the special button starts its random animation, and
	/// PRESENT_SHUFFLING finishes when that animation stops.
	/// </summary>
	private void TutorialRandomSpecialRoomUpdate() {
		switch( currentTutorialStep ) {
			case TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM:
				// The very special room exists at last!
				if (player1_template.model.rooms != null && player1_template.model.rooms.Count > 0 &&
				    player1_template.model.rooms [0].IsSpecial() && player1_template.model.rooms [0].IsReady()) {
					SetTutorialStep (TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM);
				}
				break;

			case TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHUFFLING:
				if (hud != null) {
					RoomButtonSpecial specialRoomButton = hud.GetRoomButtonSpecial ();
					if (specialRoomButton != null && specialRoomButton.IsPlayingRandomAnimation ()) {
						SetTutorialStep (TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING);
					}
				}
				break;

			case TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING:
				if (hud != null) {
					RoomButtonSpecial specialRoomButton = hud.GetRoomButtonSpecial ();
					if (specialRoomButton != null && !specialRoomButton.IsPlayingRandomAnimation ()) {
						SetTutorialStep (TUTORIAL_RANDOM_SPECIAL_ROOM_FINISH);
					}
				}
				break;
		}
	}

	void OnTutorialTimeRandomSpecialRoomDone() {}
	void OnTimeToShowArrowRandomSpecialRoomDone() {
		if( currentTutorialStep == TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM ) {
			hud.ArrowToSpecialRoom();
		}
	}


	// SPECIAL STRIKE TUTORIAL
	private void EnterTutorialSpecialStrikeStep( int _step ) {
		// BATTLE-TUTORIAL INTEGRATION
		tutorialTimeToShowArrow = TutorialArrowWithoutFocusTime;
		switch( _step ) {
			case TUTORIAL_SPECIAL_STRIKE_EXPLAIN:
				if( hud != null ) {
					UISceneController.Instance.PlaySpeechBattleFeedbackTid( "TID_TUTORIAL_SPECIALRANDOM_INTRO_02", -1f, null );
				}
				break;

			case TUTORIAL_SPECIAL_STRIKE_FINISH:
				// Exiting function didn't persist tutorial finish, any other SetTutorialType( ETutorialTypen.None ) call does.
				// This is because we need to call to FinishTutorial() before SetTutorialType( None ), because SetTutorialType( None ) otherwise retakes the current room flow mission mission, because current tutorial is the same as the one we want to finish.
				// Force flow manager to finish and save
				FlowManager flowManager = InstanceManager.FlowManager;
				// The current flow tutorial type is persisted as finished before the battle
				// tutorial is cleared.
				FlowManager.ETutorialType flowBattleTutorialType = flowManager.CurrentTutorialType;
				flowManager.PersistFinishTutorial( flowBattleTutorialType );

				// Quit tutorial WITHOUT FINISHING "BACK IN FLOW MANAGER" (we do it in this step)
				SetTutorialType( ETutorialType.None );
				break;
		}
	}

	private void ExitTutorialSpecialStrikeStep( int _step ) {
		// BATTLE-TUTORIAL INTEGRATION
		switch( _step ) {
			case TUTORIAL_SPECIAL_STRIKE_EXPLAIN:
				UISceneController.Instance.ExitSpeechBattleFeedback();
				break;
		}
	}

	private void TutorialSpecialStrikeUpdate() {}
	private void OnTutorialTimeSpecialStrikeDone() {}
	private void OnTimeToShowArrowSpecialStrikeDone() {}
	/// <summary>
	/// Shows the definition's tidTrigger text; called for each activation of one of the user's
	/// special rooms.
	/// </summary>
	private void ShowSpecialRoomTriggeredFeedback( DefinitionNode _def ) {
		if( _def != null && hud != null ) {
			hud.ShowMainFeedbackText( _def.Get("tidTrigger"), null, false );
		}
	}

	/// <summary>
	/// Counts RoomDestroyed events for rooms the user does not own; Clear sets it back to 0.
	/// </summary>
	public int Stats_RoomsDestroyedByUserCount { get; set; }


	//PvP BATTLE HINTS
	private enum EHintId {
		None = 0
		,RemindSpecialRoom = 1
		,RemindSystems = 2
		,RemindTargets = 3
		,RemindRechargeFlares = 4
		,RemindRechargeShield = 5
	}
	
	/// <summary>
	/// Seconds per hint kind: wait before the first reminder, time it shows, wait before the
	/// second, time that shows. A second wait of 0 disables the second reminder
	/// (HasToShowSecondReminder).
	/// </summary>
	private const float HINT_DEFAULT_TIME_TO_WAIT_FOR_FIRST_REMINDER = 10;
	private const float HINT_DEFAULT_TIME_TO_SHOW_FIRST_REMINDER = 5;
	private const float HINT_DEFAULT_TIME_TO_WAIT_FOR_SECOND_REMINDER = 15;
	private const float HINT_DEFAULT_TIME_TO_SHOW_SECOND_REMINDER = 8;
	/// <summary>
	/// How long the speech line accompanying a second reminder stays up.
	/// </summary>
	private const float HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK = 3;

	private const float HINT_SPECIAL_ROOM_TIME_TO_WAIT_FOR_FIRST_REMINDER = 10;
	private const float HINT_SPECIAL_ROOM_TIME_TO_SHOW_FIRST_REMINDER = 5;
	private const float HINT_SPECIAL_ROOM_TIME_TO_WAIT_FOR_SECOND_REMINDER = 15;
	private const float HINT_SPECIAL_ROOM_TIME_TO_SHOW_SECOND_REMINDER = 8;
	/// <summary>
	/// Also shown by the RandomSpecialRoom tutorial when it presents the special room.
	/// </summary>
	private const string HINT_SPECIAL_ROOM_FEEDBACK_TID = "TID_TUTORIAL_SPECIAL_01";

	private const float HINT_SYSTEMS_TIME_TO_WAIT_FOR_FIRST_REMINDER = 3;
	private const float HINT_SYSTEMS_TIME_TO_SHOW_FIRST_REMINDER = 5;
	private const float HINT_SYSTEMS_TIME_TO_WAIT_FOR_SECOND_REMINDER = 8;
	private const float HINT_SYSTEMS_TIME_TO_SHOW_SECOND_REMINDER = 5;
	/// <summary>
	/// A null feedback id means the reminder shows no speech line.
	/// </summary>
	private const string HINT_SYSTEMS_FEEDBACK_TID = null;

	private const float HINT_TARGETS_TIME_TO_WAIT_FOR_FIRST_REMINDER = 5;
	private const float HINT_TARGETS_TIME_TO_SHOW_FIRST_REMINDER = 5;
	private const float HINT_TARGETS_TIME_TO_WAIT_FOR_SECOND_REMINDER = 10;
	private const float HINT_TARGETS_TIME_TO_SHOW_SECOND_REMINDER = 5;
	private const string HINT_TARGETS_FEEDBACK_TID = null;

	private const float HINT_RECHARGE_FLARES_TIME_TO_WAIT_FOR_FIRST_REMINDER = 5;
	private const float HINT_RECHARGE_FLARES_TO_SHOW_FIRST_REMINDER = 5;
	private const float HINT_RECHARGE_FLARES_TO_WAIT_FOR_SECOND_REMINDER = 10;
	private const float HINT_RECHARGE_FLARES_TO_SHOW_SECOND_REMINDER = 5;
	private const string HINT_RECHARGE_FLARES_FEEDBACK_TID = null;

	/// <summary>
	/// Order in which hints are updated and in which UpdateHints picks the next one to run; when
	/// several are ready, the earlier entry wins.
	/// </summary>
	private static EHintId[] HINTS_PRECEDENCE = new EHintId[] {	EHintId.RemindSystems
																,EHintId.RemindTargets
																,EHintId.RemindSpecialRoom
																,EHintId.RemindRechargeFlares
																,EHintId.RemindRechargeShield
															  };


	/// <summary>
	/// A reminder with a small state machine: WaitForCondition until its trigger holds,
	/// WaitForShowingReminder for a delay, ShowReminder while the pointer is up, then an optional
	/// second pass with reminders at 1 before Finish disables it. Timers count only while
	/// UpdateHints has marked the hint Running, so other ready hints stay parked in
	/// WaitForShowingReminder.
	/// </summary>
	private class Hint
	{
		public enum EType {
			None
			,RemindToActivateARoom
			,RemindToSelectAnyRoom
			,RemindToSelectAnyTarget
			,RemindToRechargeFlares
			,RemindToRechargeShield
		}
		private enum ECondition {
			None
			,RoomToBeReady
			,AllRoomsToBeReady
			,RoomToBeSelected
			,RunningOutOfFlares
			,RunningOutOfShield
		}
		private enum EState {
			None
			,WaitForCondition
			,WaitForShowingReminder
			,ShowReminder
		}

		/// <summary>
		/// Shared back-reference set by LoadHints; every hint uses it to reach the HUD and the
		/// pointer helpers.
		/// </summary>
		public static PvPFightManager fightManager;

		private EType type;
		private bool enabled;
		/// <summary>
		/// Only unlocked hints are updated by UpdateHints or react to room events; Finish relocks
		/// the hint.
		/// </summary>
		private bool unlocked;
		/// <summary>
		/// Set by UpdateHints on the one hint it is currently showing; the countdown in Update runs
		/// only while this is set.
		/// </summary>
		private bool running;
		/// <summary>
		/// Seconds left in the current timed state, or -1 when no timer runs.
		/// </summary>
		private float currentTime;
	
		private ShipModel ship;
		/// <summary>
		/// Room the hint points at or watches: fixed for the activate hint, re-chosen for the
		/// resource and select-room hints, and the user's selected room for the target hint.
		/// </summary>
		private RoomModel room;
		private List< RoomModel > rooms;
		/// <summary>
		/// Name filter for ChooseRoomToSuggest; null accepts any room.
		/// </summary>
		private string roomName;

		private ECondition Condition { get; set; }

		/// <summary>
		/// When set, a relevant room event before the first reminder sends the hint back to
		/// WaitForCondition instead of finishing it.
		/// </summary>
		private bool ignoreEventsWhileWaitingForFirstReminder;

		private float timerToWaitForFirstReminder;
		private float timerToShowFirstReminder;

		private float timerToWaitForSecondReminder;
		private float timerToShowSecondReminder;

		private string feedbackTid;
		private float feedbackTime;

		/// <summary>
		/// 0 while working towards the first reminder, 1 for the second.
		/// </summary>
		private int reminders;

		public Hint() {
			type = EType.None;
			Enabled = false;
			Unlocked = false;
			Running = false;
			CurrentTime = -1;
			room = null;
			rooms = null;
			Condition = ECondition.None;
			SetState( EState.None );
		}

		public bool Enabled {
			get
				{ return enabled; }
			set
				{ enabled = value; }
		}
		public bool Unlocked {
			get
				{ return unlocked; }
			set
				{ unlocked = value; }
		}
		public bool Running {
			get
				{ return running; }
			set
				{ running = value; }
		}
		/// <summary>
		/// True in WaitForShowingReminder and ShowReminder, the states UpdateHints can promote.
		/// </summary>
		public bool Ready {
			get
				{ return ( state != EState.WaitForCondition ) && ( state != EState.None ); }
		}

		private void MarkAsReady() {
			SetState( EState.WaitForShowingReminder );
		}

		private EState state;
		private float CurrentTime {
			get
				{ return currentTime; }
			set
				{ currentTime = value; }
		}

		private ContextHUD targetContextHUD;

		/// <summary>
		/// Runs exit work for the old state (hiding the pointer and, on the second reminder, the
		/// speech), sets the new state with no timer, then runs entry work. Entering
		/// WaitForCondition for a target hint that already has a selected room finishes it if that
		/// room has fired and otherwise makes it ready. Entering ShowReminder finishes the hint
		/// when nothing can be pointed at.
		/// </summary>
		private void SetState( EState _state ) {
			// Exiting function
			switch( state ) {
			case EState.ShowReminder:
				fightManager.HideTutorialArrow();
				if( ( reminders == 1 ) && HasToShowFeedback() ) {
					UISceneController.Instance.ExitSpeechBattleFeedback();
				}
				break;
			}

			// Switch to new state
			state = _state;
			CurrentTime = -1;

			// Entering function
			switch( state ) {
			case EState.WaitForCondition:
				switch( Condition ) {
				case ECondition.RoomToBeSelected:
					{
						// Check particular case in advance: The chosen room has been selected in the meantime
						if( room != null ) {
							if( room.IsActivated() ) {
								Finish();
							}
							else {
								MarkAsReady();
							}
						}
					}
					break;
				}
				break;

			case EState.WaitForShowingReminder:
				// First or second wait depending on reminders: 10 s before the first special-room
				// reminder, 15 s before the second.
				CurrentTime = ( reminders == 0 ? timerToWaitForFirstReminder : timerToWaitForSecondReminder );
				break;

			case EState.ShowReminder:
				bool showingPossible = false;
				switch( type ) {
				case EType.RemindToSelectAnyTarget:
					targetContextHUD = ShowArrowOnContextHud();
					showingPossible = (targetContextHUD != null);
					break;
				
				case EType.RemindToActivateARoom:
				case EType.RemindToSelectAnyRoom:
				case EType.RemindToRechargeFlares:
				case EType.RemindToRechargeShield:
						// Only RemindToActivateARoom keeps its fixed room; the other kinds
						// re-choose the best ready room each time a reminder opens.
						RoomModel proposedRoom = ShowArrowOnRoom( type != EType.RemindToActivateARoom );
						showingPossible = (proposedRoom != null);
						break;
				}
				if( showingPossible ) {
					CurrentTime = ( reminders == 0 ? timerToShowFirstReminder : timerToShowSecondReminder );
					// A speech line accompanies only the second reminder.
					if( reminders == 1 && HasToShowFeedback() ) {
						UISceneController.Instance.PlaySpeechBattleFeedbackTid( feedbackTid, feedbackTime, null );
					}
				}
				else {
					Finish();
				}
				break;
			}
		}

		private void Setup( EType _type, ECondition _condition, ShipModel _ship, bool _ignoreEventsWhileWaitingForFirstReminder ) {
			type = _type;
			ship = _ship;
			Condition = _condition;
			ignoreEventsWhileWaitingForFirstReminder = _ignoreEventsWhileWaitingForFirstReminder;
		}

		public void SetupFirstReminder( float _timerToWaitForFirstReminder, float _timerToShowFirstReminder ) {
			timerToWaitForFirstReminder = _timerToWaitForFirstReminder;
			timerToShowFirstReminder = _timerToShowFirstReminder;
		}

		public void SetupSecondReminder( float _timerToWaitForSecondReminder, float _timerToShowSecondReminder ) {
			timerToWaitForSecondReminder = _timerToWaitForSecondReminder;
			timerToShowSecondReminder = _timerToShowSecondReminder;
		}

		public void SetupFeedback( string _tid, float _time ) {
			feedbackTid = _tid;
			feedbackTime = _time;
		}

		private bool HasToShowSecondReminder() {
			return timerToWaitForSecondReminder > 0;
		}

		private bool HasToShowFeedback() {
			return !string.IsNullOrEmpty( feedbackTid );
		}

		public void SetupRemindToActivateARoom( ShipModel _ship, RoomModel _room, bool _ignoreEventsWhileWaitingForFirstReminder ) {
			Setup( EType.RemindToActivateARoom, ECondition.RoomToBeReady, _ship, _ignoreEventsWhileWaitingForFirstReminder );
			room = _room;
		}
		public void SetupRemindToSelectAnyRoom( ShipModel _ship, List< RoomModel > _rooms, bool _ignoreEventsWhileWaitingForFirstReminder ) {
			Setup( EType.RemindToSelectAnyRoom, ECondition.AllRoomsToBeReady, _ship, _ignoreEventsWhileWaitingForFirstReminder );
			rooms = _rooms;
		}
		/// <summary>
		/// ship here is the enemy, whose slots the pointer targets, while rooms are the user's own
		/// rooms whose selection the hint watches.
		/// </summary>
		public void SetupRemindToSelectAnyTarget( ShipModel _enemyShip, List< RoomModel > _userRooms ) {
			Setup( EType.RemindToSelectAnyTarget, ECondition.RoomToBeSelected, _enemyShip, false );
			rooms = _userRooms;
		}
		public void SetupRemindToChargeFlares( ShipModel _ship, List< RoomModel > _rooms ) {
			Setup( EType.RemindToRechargeFlares, ECondition.RunningOutOfFlares, _ship, false );
			rooms = _rooms;
			roomName = "flare";
		}
		public void SetupRemindToChargeShield( ShipModel _ship, List< RoomModel > _rooms ) {
			Setup( EType.RemindToRechargeShield, ECondition.RunningOutOfShield, _ship, false );
			rooms = _rooms;
			roomName = "shield";
		}

		/// <summary>
		/// Does nothing on an enabled hint, so calling it again does not restart a hint in
		/// progress.
		/// </summary>
		public void Init() {
			if( !Enabled ) {
				Enabled = true;
				CurrentTime = -1;
				reminders = 0;
				SetState( EState.WaitForCondition );
			}
		}
		
		/// <summary>
		/// A relevant event normally finishes the hint. With
		/// ignoreEventsWhileWaitingForFirstReminder, a disabled hint is left as it is, and one
		/// still waiting for its first reminder goes back to WaitForCondition.
		/// </summary>
		private void NotifyRoomEvent( RoomModel _room ) {
			if( Unlocked && IsRoomRelevant( _room ) ) {
				// Evaluate if needs to be restarted
				bool finishHint = true;
				if( ignoreEventsWhileWaitingForFirstReminder ) {
					if( !Enabled ) {
						finishHint = false;
					}
					else if( state == EState.WaitForShowingReminder && reminders == 0 ) {
						// Not really finished. Restart before showing first reminder!
						finishHint = false;
						SetState( EState.WaitForCondition );
					}
				}
				
				// Finish?
				if( finishHint ) {
					Finish();
				}
			}
		}

		/// <summary>
		/// For the target hint, a shot from the selected room finishes it, with no relevance check.
		/// </summary>
		public void NotifyRoomActivated( RoomModel _room ) {
			if( Unlocked ) {
				switch( type ) {
					case EType.RemindToActivateARoom:
						NotifyRoomEvent( _room );
						break;
					case EType.RemindToSelectAnyTarget:
						if( room == _room ) {	// No need to call to IsRoomRelevant( _room ) because it can show an arrow directly instead of updating with the targeted ship
							Finish();
						}
						break;
				}
			}
		}
		/// <summary>
		/// For the target hint, selecting a room that needs an opponent target stores it and makes
		/// a waiting hint ready; selecting any other room clears the stored one and sends the hint
		/// back to waiting.
		/// </summary>
		public void NotifyRoomSelected( RoomModel _room ) {
			if( Unlocked ) {
				switch( type ) {
					case EType.RemindToSelectAnyRoom:
						NotifyRoomEvent( _room );
						break;
					case EType.RemindToSelectAnyTarget:
						if( IsRoomRelevant( _room ) ) {
							room = _room;
							if( Enabled && ( state == EState.WaitForCondition ) && ( Condition == ECondition.RoomToBeSelected ) ) {
								MarkAsReady();
							}
						}
						else {
							// new selection is invalid, unselect
							UnselectRoom();
						}
						break;
				}
			}
		}
		public void NotifyRoomUnselected() {
			if( Unlocked ) {
				switch( type ) {
					case EType.RemindToSelectAnyTarget:
						UnselectRoom();
						break;
				}
			}
		}

		/// <summary>
		/// Counts down only while Running, checks the fast resource conditions, then advances the
		/// state machine.
		/// </summary>
		public void Update() {
			if( Enabled ) {
				// Update timer in case it's necessary
				bool timeIsFinished = false;
				if( CurrentTime > -1 && Running ) {
					CurrentTime -= Time.deltaTime;
					if( CurrentTime <= 0 ) {
						CurrentTime = -1;
						timeIsFinished = true;
					}
				}
			
				// Fast conditions
				switch( type ) {
				// Once flares are back above zero, a hint that has not yet shown a reminder goes
				// back to waiting, and one that is showing or has shown a reminder finishes; the
				// rest of Update is skipped this frame.
				case EType.RemindToRechargeFlares:
					if( state != EState.WaitForCondition && ship != null && ship.CurrentFlares > 0 ) {
						if( reminders == 0 && state != EState.ShowReminder ) {
							SetState( EState.WaitForCondition );
						}
						else {
							Finish();
						}
						return;
					}
					break;
				
				case EType.RemindToRechargeShield:
					if( state != EState.WaitForCondition && ship != null && ship.currentShield > 0 ) {
						if( reminders == 0 && state != EState.ShowReminder ) {
							SetState( EState.WaitForCondition );
						}
						else {
							Finish();
						}
						return;
					}
					break;
				}
			
				// Real update of hint
				switch( state ) {
				case EState.WaitForCondition:
					// Reset conditions
					bool isReady = false;
					bool mustFinish = false;

					// Check depending on case
					switch( Condition ) {
					case ECondition.RoomToBeReady:
						// Ready when the fixed room can fire and is not already active.
						isReady = ( room != null && ship.IsRoomReady( room ) && !room.activated );
						break;
					
					case ECondition.AllRoomsToBeReady:
						if( rooms != null ) {
							int i = 0, iCount = rooms.Count;
							// Skips empty, special and dead rooms and rooms with enough energy
							// that are not active; reaching the end means each live regular room
							// could fire yet none is firing, so the hint arms if there is a room
							// to suggest.
							while( i < iCount && ( rooms[ i ].roomData.IsEmpty() || rooms[ i ].roomData.IsSpecial() || ( rooms[ i ].currentHP <= 0 ) || ( ship.IsRoomEnergyReady( rooms[ i ] ) && !rooms[ i ].activated ) ) ) {
								++i;
							}
							if( i == iCount ) {	// First case, let's check if there is any ship which can still complain and can be chosen (in case there is not, it won't never be shown!)
								// Check if there is anything to show, "chooseRoomToSuggestNextTime" updates "chosenRoomReady"
								RoomModel chosenRoomReady = ChooseRoomToSuggest();
								if( chosenRoomReady != null ) {
									// Ok, it'll be shown!				
									isReady = true;
								}
							}
						}
						break;

					case ECondition.RoomToBeSelected:
						// Just check room selection
						RoomModel cheapestRoomSelected = null;
						if( rooms != null ) {
							// Finishes the hint when the user has no live regular room that needs
							// a target; readiness itself comes from NotifyRoomSelected, not from
							// here.
							for( int i = 0, iCount = rooms.Count; i < iCount && cheapestRoomSelected == null; i++ ) {
								if( !rooms[ i ].IsSpecial() && !rooms[ i ].roomData.IsEmpty() && rooms[ i ].currentHP > 0 && rooms[i].NeedsTarget()) {
									cheapestRoomSelected = rooms[ i ];
								}
							}
						}
						// Negative check
						if( cheapestRoomSelected == null ) {
							mustFinish = true;
						}
						break;

					case ECondition.RunningOutOfFlares:
						// Ready when flares are at 0 and a flare room is ready to be suggested.
						isReady = ( ship != null && ship.CurrentFlares == 0 );
						if( isReady ) {
							RoomModel posibleRoomToSuggestForThisCondition = ChooseRoomToSuggest();
							isReady = ( posibleRoomToSuggestForThisCondition != null );
						}
						break;

					case ECondition.RunningOutOfShield:
						isReady = ( ship != null && ship.currentShield == 0 );
						if( isReady ) {
							RoomModel posibleRoomToSuggestForThisCondition = ChooseRoomToSuggest();
							isReady = ( posibleRoomToSuggestForThisCondition != null );
						}
						break;
					}

					if( isReady ) {
						MarkAsReady();
					}
					else if( mustFinish ) {
						Finish();
					}
					break;

				case EState.WaitForShowingReminder:
					if( timeIsFinished ) {
						SetState( EState.ShowReminder );
					}
					break;

				case EState.ShowReminder:
					if( timeIsFinished ) {
						// After the first reminder, with a second one configured, reminders
						// becomes 1 and the delay starts again; otherwise the hint finishes.
						if( state == EState.ShowReminder && reminders == 0 && HasToShowSecondReminder() ) {
							reminders++;
							SetState( EState.WaitForShowingReminder );
						}
						else {
							Finish();
						}
					}
					else {
						// Update arrow if needed depending on type of hint

						switch( type ) {
						case EType.RemindToSelectAnyTarget:
							// When the pointed enemy slot dies, another is chosen; the hint
							// finishes when none is left.
							if( targetContextHUD != null && targetContextHUD.GetObjectLife() <= 0 ) {
								targetContextHUD = ShowArrowOnContextHud();
								if( targetContextHUD == null ) {
									Finish();
								}
							}
							break;
						
						case EType.RemindToActivateARoom:
						case EType.RemindToSelectAnyRoom:
						case EType.RemindToRechargeFlares:
						case EType.RemindToRechargeShield:
							if( room != null ) {
								// Updates on just when current is no longer available to be clicked
								if( room.currentHP <= 0 || !room.parentShip.IsRoomReady( room ) ) {
									// Like SetupShowStateClickable1stTime() but checking all others or targeting differently if needed
									RoomModel proposedRoom = ShowArrowOnRoom( type != EType.RemindToActivateARoom );
									if( proposedRoom == null ) {
										Finish();
									}
								}
							}
							break;
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Finishes only an enabled hint, which also relocks it.
		/// </summary>
		public void Cancel() {
			if( Enabled ) {
				Finish();
			}
		}

		/// <summary>
		/// Disables, relocks and stops the hint; it stays off until StartHints unlocks it and Init
		/// enables it again.
		/// </summary>
		private void Finish() {
			Enabled = false;
			Unlocked = false;
			Running = false;

			SetState( EState.None );
		}

		/// <summary>
		/// For the activate hint only its own room counts. For the select hints the room must be in
		/// the watched list, and the target hint also requires a room that needs a target with
		/// opponent, group, hull, ship or NONE targeting.
		/// </summary>
		private bool IsRoomRelevant( RoomModel _room ) {
			bool failed = true;
			switch( type ) {
				case EType.RemindToActivateARoom:
					failed = ( _room != room );
					break;
				
				case EType.RemindToSelectAnyRoom:
				case EType.RemindToSelectAnyTarget:
					failed = ( rooms == null || !rooms.Contains( _room ) );	// Room doesn't belong to expected ship
					if( !failed && type == EType.RemindToSelectAnyTarget ) {
						// Select weapon, needing target and targetable by user ship.
						failed = (	!_room.NeedsTarget()
									|| ( _room.roomData.targeting != RoomData.ETargetingType.OPPONENT_ALL
									&& _room.roomData.targeting != RoomData.ETargetingType.OPPONENT_GROUP
									&& _room.roomData.targeting != RoomData.ETargetingType.OPPONENT_HULL
									&& _room.roomData.targeting != RoomData.ETargetingType.NONE
									&& _room.roomData.targeting != RoomData.ETargetingType.OPPONENT_SHIP )
								  );
					}
					break;
			}
			return !failed;
		}

		private void UnselectRoom() {
			room = null;
			if( Enabled && ( Condition == ECondition.RoomToBeSelected ) ) {
				SetState( EState.WaitForCondition );
			}
		}

		/// <summary>
		/// Among non-empty, non-special rooms the ship reports ready (and named roomName when set),
		/// returns the highest GetRoomRating; on equal ratings the earlier room stays.
		/// </summary>
		private RoomModel ChooseRoomToSuggest() {
			RoomModel res = null;
			if( rooms != null ) {
				for( int i = 0, iCount = rooms.Count; i < iCount; i++ ) {
					RoomModel tmp = rooms[ i ];
					if( !tmp.roomData.IsEmpty() && !tmp.roomData.IsSpecial() && ship.IsRoomReady( tmp ) ) {
						// Filter by name?
						if( roomName == null || tmp.roomData.name == roomName ) {
							// Check rating
							if( res == null || tmp.roomData.GetRoomRating() > res.roomData.GetRoomRating() ) {
								res = tmp;
							}
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// Converts a room to its HUD position by counting the non-special, non-empty rooms before
		/// it: [special, laser, empty, minigun] gives minigun index 1. Returns -1 when rooms is
		/// null or the count equals the list length.
		/// </summary>
		private int GetRoomIndexInRooms( RoomModel _room ) {
			int retVal = -1;
			if( rooms != null ) {
				retVal = 0;
				int iCount = rooms.Count;
				for( int i = 0; i < iCount; i++ ) {
					if( rooms[ i ] == _room ) {
						break;
					}
					else if( !rooms[ i ].IsSpecial() && !rooms[ i ].roomData.IsEmpty() ) {
						retVal++;
					}
				}
				if( retVal == iCount ) {
					retVal = -1;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns the room it pointed at, or null, and callers finish the hint on null.
		/// </summary>
		private RoomModel ShowArrowOnRoom( bool _forceToChooseRoom ) {
			// Optimized evaluation (because it's called from CurrentTime updates, but only on this step), or because it's a random animation on special rooms (can change, cannot be cached)
			if( room == null || _forceToChooseRoom ) {
				// "Optimal" case: Looks for weapon rooms able to shoot with the maximum fire rate, however, if there is not at least one, just return the first shootable weapon in the list.
				room = ChooseRoomToSuggest();
			}
			if( room != null ) {
				// The special room gets the HUD's own special-room arrow and is dropped when it is
				// not ready.
				if( room.IsSpecial() ) {
					// Check special room has been low energy to be thrown! Analyze if it's worth to appear or let user's intelligence appear
					if( room.parentShip.IsRoomReady( room ) ) {
						// Show arrow pointing the hud
						fightManager.hud.ArrowToSpecialRoom();
					}
					else {
						room = null;	// Will throw "Finish()" in state depending on game condition
					}
				}
				else {
					// Search for room's index into hud as long as the ship is the user owns
					int index = GetRoomIndexInRooms( room );
					if( index > -1 ) {
						fightManager.PointTutorialArrowToRoomButton( index );
					}
				}
			}

			return room;
		}

		/// <summary>
		/// Returns null while no room is selected. Hull targeting points at the enemy ship's
		/// context HUD; other targeting points at the first alive regular enemy slot.
		/// </summary>
		private ContextHUD ShowArrowOnContextHud() {
			ContextHUD cont = null;
			// Check enemy ship (no matter in the case is me or my rival)
			ExternalViewUI enemyHud = fightManager.hud;
			if( room != null ) {
				// Target hull = centered at context hud
				if( room.roomData.targeting == RoomData.ETargetingType.OPPONENT_HULL ) {
					cont = enemyHud.GetShipContextHud( -1 );
				}
				else {
					// Look for the first alive room in the list of non-specialRoom rooms
					int roomHudCount = ship.rooms.Count;
					if( ship.HasSpecialRoom() ) { roomHudCount--; }	// To not include special room
					for( int i = 0; i < roomHudCount; i++ ) {
						cont = enemyHud.GetSlotContextByHudIndex( -1, i );
						if( cont != null && cont.room.model.currentHP > 0 ) {
							break;
						}
						cont = null;	// Reset if the current context cannot be used
					}
				}
			}
			if( cont != null ) {
				fightManager.PointTutorialArrowToContextHud( cont );
			}
			return cont;
		}
	}

	/// <summary>
	/// Built once by LoadHints and dropped by UnloadHints; currentHint is the one entry UpdateHints
	/// has marked Running.
	/// </summary>
	private Dictionary< EHintId, Hint > hints;
	private Hint currentHint;

	public bool forceHints = false;
	/// <summary>
	/// Set by StartHints when no tutorial is running and cleared by CancelHints; SetTutorialType
	/// pauses or resumes hints only while it is set.
	/// </summary>
	private bool hintsAreEnabled;
	private bool hintsArePaused;

	/// <summary>
	/// Builds the hints once (while hints is non-null a call does nothing). Attack rooms are the
	/// non-special ATTACK-category rooms; the last special room in the list becomes the
	/// special-room hint's target; the flare and shield hints exist only when a room of that name
	/// is fitted. Each hint starts locked, and StartHints decides which to unlock.
	/// </summary>
	private void LoadHints() {
		if( hints == null ) {
			Hint.fightManager = this;
			hints = new Dictionary< EHintId, Hint >();

			if( player1_template != null && player1_template.model != null ) {
				// Collect rooms for later use
				ShipModel userModel = player1_template.model;
				List< RoomModel > userRooms = userModel.rooms;
				List< RoomModel > userAttackRooms = new List< RoomModel >();
				RoomModel userAttackSpecialRoom = null;	// Can only be the first (see required backend addons)
				if( userRooms != null ) {
					for( int i = 0, iCount = userRooms.Count; i < iCount; i++ ) {
						if( userRooms[ i ] != null ) {
							if( userRooms[ i ].IsSpecial() ) {
								userAttackSpecialRoom = userRooms[ i ];
							}
							else if( userRooms[ i ].roomData != null && userRooms[ i ].roomData.category == RoomData.ERoomCategory.ATTACK ) {
								userAttackRooms.Add( userRooms[ i ] );
							}
						}
					}
				}

				// Hints init before because objects will be worked by update, even when they are created
				Hint newHint;
			
				// Remind user to shoot
				newHint = new Hint();
				newHint.SetupRemindToSelectAnyRoom( userModel, userAttackRooms, false );
				newHint.SetupFirstReminder( HINT_SYSTEMS_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_SYSTEMS_TIME_TO_SHOW_FIRST_REMINDER );
				newHint.SetupSecondReminder( HINT_SYSTEMS_TIME_TO_WAIT_FOR_SECOND_REMINDER, HINT_SYSTEMS_TIME_TO_SHOW_SECOND_REMINDER );
				newHint.SetupFeedback( HINT_SYSTEMS_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK );
				hints.Add( EHintId.RemindSystems, newHint );

				// Remind user to select a target
				newHint = new Hint();
				newHint.SetupRemindToSelectAnyTarget( player2_template.model, userRooms );
				newHint.SetupFirstReminder( HINT_TARGETS_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_TARGETS_TIME_TO_SHOW_FIRST_REMINDER );
				newHint.SetupSecondReminder( HINT_TARGETS_TIME_TO_WAIT_FOR_SECOND_REMINDER, HINT_TARGETS_TIME_TO_SHOW_SECOND_REMINDER );
				newHint.SetupFeedback( HINT_TARGETS_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK );
				hints.Add( EHintId.RemindTargets, newHint );

				// At least if special room exists, just suggest it
				if( userAttackSpecialRoom != null ) {
					newHint = new Hint();
					newHint.SetupRemindToActivateARoom( userModel, userAttackSpecialRoom, true );
					newHint.SetupFirstReminder( HINT_SPECIAL_ROOM_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_SPECIAL_ROOM_TIME_TO_SHOW_FIRST_REMINDER );
					newHint.SetupSecondReminder( HINT_SPECIAL_ROOM_TIME_TO_WAIT_FOR_SECOND_REMINDER, HINT_SPECIAL_ROOM_TIME_TO_SHOW_SECOND_REMINDER );
					newHint.SetupFeedback( HINT_SPECIAL_ROOM_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK );
					hints.Add( EHintId.RemindSpecialRoom, newHint );
				}
				// Check any specific resource for rooms
				if( ContainsRoomOfName( userRooms, "flare" ) ) {
					newHint = new Hint();
					newHint.SetupRemindToChargeFlares( userModel, userRooms );
					newHint.SetupFirstReminder( HINT_RECHARGE_FLARES_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_RECHARGE_FLARES_TO_SHOW_FIRST_REMINDER );
					newHint.SetupSecondReminder( HINT_RECHARGE_FLARES_TO_WAIT_FOR_SECOND_REMINDER, HINT_RECHARGE_FLARES_TO_SHOW_SECOND_REMINDER );
					newHint.SetupFeedback( HINT_RECHARGE_FLARES_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK );
					hints.Add( EHintId.RemindRechargeFlares, newHint );
				}
				if( ContainsRoomOfName( userRooms, "shield" ) ) {
					newHint = new Hint();
					newHint.SetupRemindToChargeShield( userModel, userRooms );
					newHint.SetupFirstReminder( HINT_RECHARGE_FLARES_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_RECHARGE_FLARES_TO_SHOW_FIRST_REMINDER );
					newHint.SetupSecondReminder( HINT_RECHARGE_FLARES_TO_WAIT_FOR_SECOND_REMINDER, HINT_RECHARGE_FLARES_TO_SHOW_SECOND_REMINDER );
					newHint.SetupFeedback( HINT_RECHARGE_FLARES_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK );
					hints.Add( EHintId.RemindRechargeShield, newHint );
				}
			}
		}
	}

	private bool ContainsRoomOfName( List< RoomModel > _rooms, string _roomName ) {
		bool retVal = false;
		
		if( _rooms != null ) {
			for( int i = 0, iCount = _rooms.Count; i < iCount && !retVal; i++ ) {
				if( _rooms[ i ] != null && _rooms[ i ].roomData != null && _rooms[ i ].roomData.name == _roomName ) {
					retVal = true;
				}
			}
		}
		return retVal;
	}

	private void UnloadHints() {
		hints = null;
		currentHint = null;
	}
	
	/// <summary>
	/// Starts only when no tutorial is running. The systems and targets hints are unlocked
	/// unconditionally; the special-room, flare and shield hints need the special room unlocked and
	/// the BattleSpecialRoom tutorial played. The unlocked ones are then enabled in precedence
	/// order.
	/// </summary>
	private void StartHints( bool _specialRoomUnlocked )
	{
		LoadHints();
		
		if( tutorialType == ETutorialType.None
		 && hints != null ) {
			hintsAreEnabled = true;
			hintsArePaused = false;

			EHintId eHintId;

			// System hint is always available
			eHintId = EHintId.RemindSystems;
			if( hints.ContainsKey( eHintId ) && hints[ eHintId ] != null ) {
				// Unlocked no matter what the tut. done played is because it's also used to avoid reminding if player uses the system, with last condition ignoreEventsWhileWaitingForFirstReminder = true.
				hints[ eHintId ].Unlocked = true;
			}

			eHintId = EHintId.RemindTargets;
			if( hints.ContainsKey( eHintId ) && hints[ eHintId ] != null ) {
				hints[ eHintId ].Unlocked = true;
			}

			// Special hint except special room which needs to be in the expected "special" state in the mission
			bool specialRoomRelated = _specialRoomUnlocked && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed( FlowManager.ETutorialType.BattleSpecialRoom );

			// At least if special room exists, just suggest it
			eHintId = EHintId.RemindSpecialRoom;
			if( specialRoomRelated && hints.ContainsKey( eHintId ) && hints[ eHintId ] != null ) {
				hints[ eHintId ].Unlocked = true;
			}

			// Check any specific resource for rooms
			eHintId = EHintId.RemindRechargeFlares;
			if( specialRoomRelated && hints.ContainsKey( eHintId ) && hints[ eHintId ] != null ) {
				hints[ eHintId ].Unlocked = true;
			}

			eHintId = EHintId.RemindRechargeShield;
			if( specialRoomRelated && hints.ContainsKey( eHintId ) && hints[ eHintId ] != null ) {
				hints[ eHintId ].Unlocked = true;
			}

			int iCount = HINTS_PRECEDENCE.Length;
			for( int i = 0; i < iCount; i++ ) {
				eHintId = HINTS_PRECEDENCE[ i ];
				if( hints.ContainsKey( eHintId ) && hints[ eHintId ].Unlocked ) {
					hints[ eHintId ].Init();
				}
			}
		}
	}

	/// <summary>
	/// Ticks each unlocked hint, then, when the current hint is missing, no longer running or not
	/// ready, stops it and promotes the first ready hint in precedence order.
	/// </summary>
	private void UpdateHints() {
		if( hints != null && hintsAreEnabled && !hintsArePaused ) {
			int hintsCount = HINTS_PRECEDENCE.Length;
			for( int i = 0; i < hintsCount; i++ ) {
				EHintId eHintId = HINTS_PRECEDENCE[ i ];
				if( hints.ContainsKey( eHintId ) && hints[ eHintId ].Unlocked ) {
					hints[ eHintId ].Update();
				}
			}

			if( currentHint == null || !currentHint.Running || !currentHint.Ready) {
				Hint current = currentHint;
				if( currentHint != null ) {
					currentHint.Running = false;
				}
				currentHint = null;
				hintsCount = HINTS_PRECEDENCE.Length;
				for( int i = 0; i < hintsCount && currentHint == null; i++ ) {
					EHintId eHintId = HINTS_PRECEDENCE[ i ];
					if( hints.ContainsKey( eHintId ) && hints[ eHintId ].Ready ) {
						Log( "Hint " + eHintId + " initialized" );
						currentHint = hints[ eHintId ];
						currentHint.Running = true;
					}
				}

				if( currentHint == null && current != null ) {
					Log( "No Hint" );
				}
			}
		}
	}
	
	private void NotifyHintsRoomActivated( RoomModel _room ) {
		if( hints != null ) {
			int iCount = HINTS_PRECEDENCE.Length;
			for( int i = 0; i < iCount; i++ ) {
				EHintId eHintId = HINTS_PRECEDENCE[ i ];
				if( hints.ContainsKey( eHintId ) ) {
					hints[ eHintId ].NotifyRoomActivated( _room );
				}
			}
		}
	}

	private void NotifyHintsRoomSelected( RoomModel _room ) {
		if( hints != null ) {
			int iCount = HINTS_PRECEDENCE.Length;
			for( int i = 0; i < iCount; i++ ) {
				EHintId eHintId = HINTS_PRECEDENCE[ i ];
				if( hints.ContainsKey( eHintId ) ) {
					hints[ eHintId ].NotifyRoomSelected( _room );
				}
			}
		}
	}

	private void NotifyHintsRoomUnselected() {
		if( hints != null ) {
			int iCount = HINTS_PRECEDENCE.Length;
			for( int i = 0; i < iCount; i++ ) {
				EHintId eHintId = HINTS_PRECEDENCE[ i ];
				if( hints.ContainsKey( eHintId ) ) {
					hints[ eHintId ].NotifyRoomUnselected();
				}
			}
		}
	}
	
	/// <summary>
	/// Cancels the running hint and relocks all hints; clearing hintsAreEnabled also keeps tutorial
	/// changes from pausing or resuming them.
	/// </summary>
	private void CancelHints() {
		hintsAreEnabled = false;
		hintsArePaused = false;
		if( currentHint != null ) {
			currentHint.Cancel();
			currentHint = null;
		}
		
		if( hints != null ) {
			int iCount = HINTS_PRECEDENCE.Length;
			for( int i = 0; i < iCount; i++ ) {
				EHintId eHintId = HINTS_PRECEDENCE[ i ];
				if( hints.ContainsKey( eHintId ) ) {
					hints[ eHintId ].Unlocked = false;
				}
			}
		}
	}

	/// <summary>
	/// Cancelling the running hint finishes and relocks it, so it does not come back after
	/// ResumeHints; the others stay as they are but are no longer ticked.
	/// </summary>
	private void PauseHints() {
		// Pause HINTS
		if( hintsAreEnabled ) {
			if( currentHint != null ) {
				currentHint.Cancel();
			}
			hintsArePaused = true;
		}
	}
	private void ResumeHints() {
		// Resume HINTS
		if( hintsAreEnabled ) {
			hintsArePaused = false;
		}
	}


	/**
	 * CUSTOM METHODS
	 */
	private const string DEBUG_TAG = "[PvPFightManager] ";

	public static void Log( string _msg ) {
		Debug.Log( DEBUG_TAG + _msg );
	}
	
	public static void LogError( string _msg ) {
		Debug.LogError( DEBUG_TAG + _msg );
	}

	/**
	 * Send cheat command to game server to simulate error type ServerError
     */
    public void Cheat_ForceServerError() {
        if (authorizationService != null) {
            authorizationService.SendError(InstanceManager.RequestNetwork.i_uid);
        }
    }

	#region SCENE
	/// <summary>
	/// Registers this as the current scene manager and caches both AI components; player1 and
	/// player2 are dereferenced here, so both must be assigned before Awake.
	/// </summary>
	private void Awake() {
		InstanceManager.CurrentSceneManager = this;

		aiPlayer1 = player1.GetComponent<PVPAI>();
		aiPlayer2 = player2.GetComponent<PVPAI>();
		state = EFightState.NONE;
	}
	
	/// <summary>
	/// Listens for the events OnCustomEvent handles; OnDestroy removes these same listeners.
	/// </summary>
	private void Start() {
		SetWorldMapAndNavigationController( FindObjectOfType( typeof( WorldMapAndNavigationController ) ) as WorldMapAndNavigationController );

		EventManager.Instance.AddEventListener( EventManager.EventName.EndFight, this );
		EventManager.Instance.AddEventListener( EventManager.EventName.PopupPlunderClosed, this );
		EventManager.Instance.AddEventListener( EventManager.EventName.RoomActivated, this );
		EventManager.Instance.AddEventListener( EventManager.EventName.RoomDestroyed, this );
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomButtonSelected, this );
		EventManager.Instance.AddEventListener( EventManager.EventName.RetreatFight, this );
		myUserData = InstanceManager.MyUserData;
    }

	/// <summary>
	/// Removes the listeners Start added, closes the fight (resetting both ships' rooms) and drops
	/// scene references.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy();

		if( EventManager.Instance != null ) {
			EventManager.Instance.RemoveEventListener( EventManager.EventName.EndFight, this );
			EventManager.Instance.RemoveEventListener( EventManager.EventName.PopupPlunderClosed, this );
			EventManager.Instance.RemoveEventListener( EventManager.EventName.RoomActivated, this );
			EventManager.Instance.RemoveEventListener( EventManager.EventName.RoomDestroyed, this );
			EventManager.Instance.RemoveEventListener( EventManager.EventName.RoomButtonSelected, this );
			EventManager.Instance.RemoveEventListener( EventManager.EventName.RetreatFight, this );
        }
		
		CloseFight();

		shipCamera = null;
        player1 = null;
        player1_template = null;
        player2 = null;
        player2_template = null;
        aiPlayer1 = null;
        aiPlayer2 = null;

		tempObjectsRoot = null;
		hud = null;
		minimap = null;
		myUserData = null;

        UnloadHints();
	}
	#endregion

	#region FIGHT LOGIC
	public int debugView_state {
		get {
			return ( int )state;
		}
	}
	
	/// <summary>
	/// Resets fight flags to WAIT_PLAYERS, starts an offline service with the given hazard, lets
	/// aiPlayer2 drive the rival and registers both ships, which brings playersConnected to 2 so
	/// the next Update moves to WAIT_START.
	/// </summary>
	public void ConfigOfflineBattle( GameObject _player1, GameObject _player2, bool _useCountdown, string hazard_sku ) {
		battleState.Reset();
		useCountdown = _useCountdown;
		playersConnected = 0;
		sceneReady = false;
		sceneStarted = false;
		fightReady = false;
		state = EFightState.WAIT_PLAYERS;

		// The service must exist before SetupPlayer, which reports each ship's configuration to
		// it.
		authorizationService = new OfflineAuthorizationService();
		authorizationService.SetSceneManager( this );
		authorizationService.SetupHazard( hazard_sku );
		authorizationService.StartService();	

		aiPlayer1.enabled = false;
		aiPlayer2.enabled = true;
		
		ShipView shipView = _player1.GetComponentInChildren< ShipView >();
		SetupPlayer( _player1, shipView.model.owner );

		shipView = _player2.GetComponentInChildren< ShipView >();
		SetupPlayer( _player2, shipView.model.owner );

		specialRoomUsedCount = 0;
    }

	public void SetupEnemyAI( string aiSku, long _owner, bool _isLoser = false ) {
		aiPlayer2.LoadAI( aiSku, _owner, _isLoser );
    }

	public void EnablePlayer2AI( bool _enable = true ) {
		aiPlayer1.enabled = _enable;
	}

	/// <summary>
	/// Second phase after ConfigOfflineBattle: applies the special-room lock, starts the tutorial
	/// the FlowManager picks or the one given, starts hints outside the PvP flow, sets up the HUD
	/// and marks the scene started so WAIT_START can report readiness.
	/// </summary>
	public void StartOfflineFight( bool _specialRoomUnlocked = true, bool _showExtraPlunder = true, bool _showExtraPlunderTutorial = false, bool _showRetreatBtn = true, ETutorialType _tutorialType = ETutorialType.None, bool _startFlowTutorial = false ) {
	
		// Special room
		if( hud != null && !_specialRoomUnlocked ) {
			ShipControl shipControl = player1.GetComponent< ShipControl >();
			if( shipControl != null ) {
				shipControl.EnableSpecialRoom( _specialRoomUnlocked );
			}
		}

		// Tutorial is ennabled from the very beginning, and will be disabled when it's needed
		TutorialIsEnabled = true;

		// Will start a tutorial?
		if( _startFlowTutorial )
		{
			FlowManager.ETutorialType eFlowTutorialType = InstanceManager.FlowManager.GetBattleTutorialTypeToStart( false, Mission.EStep.None, true );
			StartFlowManagerTutorial( eFlowTutorialType );
		}
		else
		{
			SetTutorialType( _tutorialType );
		}

		if( InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP ) {
			StartHints( _specialRoomUnlocked );
		}

		hud.Setup( _showExtraPlunder, _showExtraPlunderTutorial, _showRetreatBtn );

		updateTimeDebug = DEBUG_TIMER;
		sceneStarted = true;
		
		InstanceManager.MetricsManager.parameters.DailyBattles_inc(false);
		InstanceManager.MetricsManager.GameStageChanged(MetricsManager.EGameState.PvE_Battle);
    }

	public void DismissBattle() {
		Clear();
	}
	
	/// <summary>
	/// Registers only the local ship; the rival arrives later through SetupOnlinePlayer. With
	/// simulateOnline an offline service is used and WaitToStartNet registers the user's own ship
	/// data under another id as the rival.
	/// </summary>
	public void ConfigOnlineBattle( GameObject _player1 ) {
		battleState.Reset();

		aiPlayer1.enabled = false;
		aiPlayer2.enabled = false;
		useCountdown = true;
		playersConnected = 0;
		sceneReady = false;
		sceneStarted = false;
		fightReady = false;
		state = EFightState.WAIT_PLAYERS;
		
		if( !simulateOnline ) {
			authorizationService = new RealTimeAuthorizationService();
		}
		else {
			authorizationService = new OfflineAuthorizationService();
		}

		authorizationService.SetSceneManager( this );
		authorizationService.StartService();	
		
		SetupPlayer( _player1, InstanceManager.RequestNetwork.i_uid );
		specialRoomUsedCount = 0;

		StartCoroutine( "WaitToStartNet");
    }

    /// <summary>
    /// Start online fight.
    /// </summary>
    public void StartOnlineFight() {
        // Unlike the offline path, this always asks the FlowManager for a tutorial and never
        // starts hints.
        updateTimeDebug = DEBUG_TIMER;
        sceneStarted = true;
        isBoss = false;

        // Start the tutorial...
        TutorialIsEnabled = true;
        FlowManager.ETutorialType eFlowTutorialType = InstanceManager.FlowManager.GetBattleTutorialTypeToStart(false, Mission.EStep.None, true );
        StartFlowManagerTutorial( eFlowTutorialType );

        // Config HUD
        hud.Setup( true, false, true );

        InstanceManager.MetricsManager.parameters.DailyBattles_inc( true );
		InstanceManager.MetricsManager.GameStageChanged(MetricsManager.EGameState.PvP_Battle);
    }
	
	/// <summary>
	/// Clears the battle tutorial (finishing any flow tutorial it started), stops and detaches the
	/// service, and resets both ships' rooms, cloak and shooting flags. Called from EndFight, Clear
	/// and OnDestroy, so it checks for a missing service or ship.
	/// </summary>
	private void CloseFight() {
        SetTutorialType(ETutorialType.None);

        if (authorizationService != null) {
			authorizationService.StopService();
			authorizationService.SetSceneManager( null );	// Just in case, to allow it go!
			authorizationService = null;
		}

		if( player1_template != null && player1_template.model != null ) {
			player1_template.model.ResetRooms();
			player1_template.model.Cloaked = false;		// Just in case!
			player1_template.model.CanShoot = true;		// Just in case!
		}
		if( player2_template != null && player2_template.model != null ) {
			player2_template.model.ResetRooms();
			player2_template.model.Cloaked = false;		// Just in case!
			player2_template.model.CanShoot = true;		// Just in case!
		}
	}

	/// <summary>
	/// Full reset for the next battle: closes the fight, clears camera, HUD and both AIs, destroys
	/// leftover temporary objects and resets end and stats state.
	/// </summary>
	public void Clear() {
		CloseFight();

		if ( shipCamera != null ) {
			shipCamera.Clear();
		}
		if ( hud != null ) {
			hud.Clear();
		}
		if ( aiPlayer1 != null ) {
			aiPlayer1.Clear();
		}
		if ( aiPlayer2 != null ) {
			aiPlayer2.Clear();
		}

		if( tempObjectsRoot != null ) {
			NGUITools.DestroyAllChildren( tempObjectsRoot.transform );	// Safety measure (projectiles that don't "destroy on impact" or otherwise, explosions...)
		}

		endDone = false;
		endFightEvent = null;
        hasRetreated = false;
		sceneStarted = false;
        Stats_Clear();
	}

	/// <summary>
	/// Unpauses network processing and waits one frame before registering the simulated rival.
	/// </summary>
	private IEnumerator WaitToStartNet() {

		Log("WaitToStartNet");
		RealTimeNetwork.Instance.pauseProcessing = false;
		yield return null;
		

		if( simulateOnline ) {
			SetupOnlinePlayer( InstanceManager.RequestNetwork.i_uid + 1, player1_template.view.model.shipData ); // for testing purposes
		}
     }

	/// <summary>
	/// Order each frame: service update, debug snapshot, keyboard cheats, fight-state step, then
	/// tutorial and hints.
	/// </summary>
	private void Update() {

        if (authorizationService != null) {
            authorizationService.Update(Time.deltaTime);
        }

        updateTimeDebug += Time.deltaTime;
        if (updateTimeDebug >= DEBUG_TIMER) {
            updateTimeDebug = 0;
            
            if (Config.GetMode() == BuildSettings.EBuildMode.DEBUG) {
                DebugConsole.Instance.UpdatePvpData(0, GetInfoPackage());
            }
        }

		// Debug only
		if( InstanceManager.Config.UseKeyboard() )
		{
            // Keyboard cheats, only when the config allows keyboard: G and P force a win for one
            // side, H shows a hazard icon, E forces a server error, A destroys and S repairs one
            // of the user's rooms, V and B toggle rival cloak and user shooting, Y toggles hints,
            // T shows a feedback text.
            if (Input.GetKeyDown(KeyCode.G) && authorizationService != null) {
                authorizationService.CheatWin( player1_template.model.owner );
                player2_template.model.currentHP = 0;
            }
            else if (Input.GetKeyDown(KeyCode.P) && authorizationService != null) {
				authorizationService.CheatWin( player2_template.model.owner );
                player1_template.model.currentHP = 0;
			}
			else if( Input.GetKeyDown( KeyCode.H ) && hud != null ) {
				hud.ShowMainFeedbackIconForHazard( "haz_sandstorm_lv_1" );
			}
			else if( Input.GetKeyDown( KeyCode.E ) && authorizationService != null ) {
				Cheat_ForceServerError();
			}
			else if( Input.GetKeyDown( KeyCode.A ) ) {
                ShipController sc = player1_template;
				ShipModel shipModel = sc.model;
				List< RoomModel > roomsUser = shipModel.rooms;
				if( roomsUser != null ) {
					int roomCount = roomsUser.Count;
					RoomModel room = null;
					bool lifo = false;
					// lifo is fixed to false, so the search runs from the last room back to the
					// first and takes the last live regular room.
					int i = ( lifo ? 0 : roomCount - 1 ), stepI = ( lifo ? 1 : -1 );
					while( ( lifo && i < roomCount || !lifo && i > -1 ) && room == null ) {
						room = roomsUser[ i ];
						if( room.roomData.IsSpecial() || ( room.currentHP <= 0 ) || room.roomData.IsEmpty() ) {
							room = null;
						}
						
						i += stepI;
					}
					
					if( room != null ) {
						DeltaState oneShotDestroyState = new DeltaState();
						authorizationService.CheatDestroyRoom( shipModel.owner, room.roomId, oneShotDestroyState );
						ApplyRemainingEffects(oneShotDestroyState);
					}
				}
			}
			else if( Input.GetKeyDown( KeyCode.S ) ) {
                ShipController sc = player1_template;
				ShipModel shipModel = sc.model;
				List< RoomModel > roomsUser = shipModel.rooms;
				if( roomsUser != null ) {
					int roomCount = roomsUser.Count;
					RoomModel room = null;
					bool lifo = false;
					// The same backward search, this time for the last destroyed regular room,
					// which is then repaired by 10.
					int i = ( lifo ? 0 : roomCount - 1 ), stepI = ( lifo ? 1 : -1 );
					while( ( lifo && i < roomCount || !lifo && i > -1 ) && room == null ) {
						room = roomsUser[ i ];
						if( room.roomData.IsSpecial() || ( room.currentHP > 0 ) || room.roomData.IsEmpty() ) {
							room = null;
						}
						
						i += stepI;
					}
					
					// Repair!
					if( room != null ) {
						DeltaState repairDeltaState = new DeltaState();
						authorizationService.CheatRepairRoom( shipModel.owner, room.roomId, 10, repairDeltaState );
						ApplyRemainingEffects( repairDeltaState );
					}
				}
			}
			else if( Input.GetKeyDown( KeyCode.V ) ) {
				player2_template.model.Cloaked = true;
				player1_template.model.CanShoot = false;
			}
			else if( Input.GetKeyDown( KeyCode.B ) ) {
				player2_template.model.Cloaked = false;
				player1_template.model.CanShoot = true;
			}
			else if( Input.GetKeyDown( KeyCode.Y ) ) {
				if( hintsArePaused ) {
					ResumeHints();
				}
				else {
					PauseHints();
				}
			}
			else if( Input.GetKeyUp( KeyCode.T ) ) {
				hud.ShowMainFeedbackText( "TID_BATTLE_TARGET_NOT_TARGETABLE", null, false );
			}
		}

		switch( state )
		{
			case EFightState.WAIT_PLAYERS:
				// Moves on once both ships are registered.
				if( playersConnected >= 2 && !sceneReady ) {
					state = EFightState.WAIT_START;
				}
				break;
			
			case EFightState.WAIT_START:
				// Reports readiness once; COUNTDOWN starts when StartEvent is called.
				if( !sceneReady && sceneStarted ) {
					authorizationService.SceneReady();
					sceneReady = true;
				}
				break;

			case EFightState.COUNTDOWN:
				// When the countdown runs out the fight begins: the epic-battle tracker samples
				// starting HP, AI resumes, and the HUD countdown stops.
				countdown -= Time.deltaTime;
				if( countdown <= 0 ) {
					state = EFightState.FIGHT;
					_epicBattleState = new EpicBattleConditionState();
					_epicBattleState.Init(this);
					EventManager.Instance.DispatchEvent( EventManager.EventName.CountdownFinished );
					EventManager.Instance.DispatchEvent( EventManager.EventName.ResumeAI );
					if( hud != null ) {
						hud.StopCountdown();
					}
					// A tutorial still on step 0 (each tutorial's INIT is 0) advances now so its
					// pointers appear once play begins.
					if( tutorialType != ETutorialType.None && ( currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_INIT || currentTutorialStep == TUTORIAL_LASER_INIT || currentTutorialStep == TUTORIAL_SPECIAL_ROOM_INIT || currentTutorialStep == TUTORIAL_PIERCING_INIT || currentTutorialStep == TUTORIAL_RANDOM_SPECIAL_ROOM_INIT || currentTutorialStep == TUTORIAL_SPECIAL_STRIKE_INIT ) ) {
						AdvanceTutorialStep();	// To allow arrow pointing ON the right things on the right time
					}
				}
				else if( hud != null ) {
					hud.SetCountdown( countdown );
				}
				break;

			case EFightState.FIGHT:
				_epicBattleState.CheckConditions(this);
				// Once EndFight has stored a result, a normal end (reason 0) waits until a ship
				// has no HP or no live rooms, or until endFightDelay runs out; other reasons end
				// at once. Then, outside PvP, the world map is told the result (reason 2 counts as
				// a timeout), a losing ship is sped off, and the EndFight event is dispatched one
				// second later.
				if( endDone && endFightEvent != null) {
					endFightDelay -= Time.deltaTime;

					// Here's the part where a delay is needed
					// to make the explosion visible. But we need to finish whenever
					// if it's a reconnected match or the timeout has passed
					// in the case that we didn't receive both ships info
					if( ( endFightEvent.reason == 0 && ( player1_template.model.currentHP <= 0 || !player1_template.model.HasRoomsAlive() || player2_template.model.currentHP <= 0 || !player2_template.model.HasRoomsAlive() || endFightDelay <= 0 ) )
						|| endFightEvent.reason != 0 )
					{
						bool win = endFightEvent.reason == 0 && endFightEvent.winner == InstanceManager.RequestNetwork.i_uid;
						
						// PvE Battle Integration, before actual end of fight integration
						if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP && worldMapAndNavigationController != null) {
							bool isTimeout = endFightEvent.reason == 2;
							worldMapAndNavigationController.Battle_NotifyIsOver (win, isTimeout);
						}
						
						// Move the ship out of the screen :P
						if( !win && GetTraveler() != null ) {
							GetTraveler().SpeedTo (0, 12);
						}
						StartCoroutine( DelayedEndFight( endFightEvent ) );
						endFightEvent = null;
					}
				}
				break;

			case EFightState.END:
				break;
		}

		// Tutorial ----
		TutorialUpdate();
		
        // Hints ----
		UpdateHints();
	}

	/// <summary>
	/// Applies what is left in a delta: ship HP, flares, shield, shield stun, room and drone HP
	/// with stun time, zeroing each field as it goes and resetting the delta at the end, so a
	/// second call finds nothing to apply. Room and drone values are negated when passed to
	/// SlotDamage and DroneImpact.
	/// </summary>
	public void ApplyRemainingEffects(DeltaState deltaState) {
		if(deltaState != null && deltaState.HasRemainingEffects() ) {
			foreach (KeyValuePair<long, UserDelta> pair in deltaState.usersDelta) {
				ShipController sc = InstanceManager.CurrentSceneManager.GetShipById(pair.Key);
				if (sc != null) {
					UserDelta delta = pair.Value;
					if( delta.shipHP != 0 ) {
						sc.OnChangeHealth( delta.shipHP );
						delta.shipHP = 0;
					}
					if( delta.flare != 0 ) {
						sc.model.CurrentFlares += delta.flare;
						delta.flare = 0;
					}
					if( delta.shield != 0 ) {
						sc.model.currentShield += delta.shield;
						delta.shield = 0;
					}
					if( delta.shieldStunned != 0 ) {
						sc.model.CurrentShieldStunned += delta.shieldStunned;
						delta.shieldStunned = 0;
					}
					foreach (KeyValuePair<int, int> pair2 in delta.roomsHP) {
						RoomView room = sc.GetRoomById( pair2.Key );
						if( room != null ) {
							float stunTime = 0;
							// Stun entries share the id keys of the HP entries and are removed
							// once used.
							if (delta.stunned.ContainsKey(pair2.Key)) {
								stunTime = delta.stunned[pair2.Key];
								delta.stunned.Remove(pair2.Key);
							}
							room.parentSlot.SlotDamage( -pair2.Value, stunTime, 0, 0 );
						}
					}
					foreach (KeyValuePair<int, int> pair2 in delta.dronesHP) {
						DroneView drone = sc.GetDroneById( pair2.Key );
						int stunTime = 0;
						if (delta.stunned.ContainsKey(pair2.Key)) {
							stunTime = delta.stunned[pair2.Key];
							delta.stunned.Remove(pair2.Key);
						}
						if( drone != null ) {
							drone.DroneImpact( -pair2.Value, stunTime );
						}
					}

					delta.Reset();
				}
			}
			deltaState.Reset();
		}
	}

	/// <summary>
	/// The one-second wait gives the end animation time before listeners react to the EndFight
	/// event.
	/// </summary>
	private IEnumerator DelayedEndFight( CustomEvent _event ) {
		yield return new WaitForSeconds( 1 );
		EventManager.Instance.DispatchEvent( _event );
		yield return null;
	}
	
	private void OnPresentBattleDone() {
		EventManager.Instance.DispatchEvent( EventManager.EventName.ResumeFight );
	}
	#endregion
	#region EVENTS
	/**
	 * GAME EVENTS
	 */
	public override void OnCustomEvent( EventManager.EventName type, CustomEvent ev) {
		// The switch below handles the events registered in Start, plus RealTimeNetFailure, which
		// is ignored.
		if( debug ) {
			Log( "[PvPFightManager] OnCustomEvent() type: " + type.ToString() + "  event: " + ev.ToString() );
		}
		switch( type ) {
			case EventManager.EventName.RetreatFight:
				// Ignored once the fight has ended; otherwise asks the service to retreat and
				// records it.
				if( !endDone ) {
					hasRetreated = true;
					authorizationService.Retreat( InstanceManager.RequestNetwork.i_uid );
				}

				break;
			
			case EventManager.EventName.RealTimeNetFailure:
				break;
			
			case EventManager.EventName.EndFight:
				// Restores and saves the user's ship data, plays win or loss music, tells the PvP
				// flow when in PvP, and notifies the HUD.
				state = EFightState.END;

				// Reset data so if player leaves the battle, we don't send them info (which does not scan)
				UserData data = InstanceManager.MyUserData;
				player1_template.model.shipData = data.currentShip;
				player1_template.model.SaveShipData();

				// Store Win/Loss
				EndFight endFightEvent = ev as EndFight;
				if( endFightEvent.reason == 0 && endFightEvent.winner == InstanceManager.RequestNetwork.i_uid ) {
					PlayVictoryMusic(isBoss);

					if( Session.Instance.jumpEvent != null && Session.Instance.jumpEvent.WasGeneratedByMainMission() ) {
						InstanceManager.MetricsManager.tutorialFunnel.Notify_WinBattle( specialRoomUsedCount );
					}
				}
				else {
					PlayDefeatMusic();
				}

                if (InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP) {
                    InstanceManager.PvPFlowManager.BattleIsOver(endFightEvent.winner, endFightEvent.reason);
                }

                // For Battle Tutorial
				GetHud().NotifyEndFight(endFightEvent);
				break;
			
			case EventManager.EventName.PopupPlunderClosed:
				state = EFightState.NONE;
				break;
			
			case EventManager.EventName.RoomActivated:
				RoomActivated room = ev as RoomActivated;
				// Only the user's own rooms feed the metrics, hints, special-room feedback and
				// tutorials.
				if( room.room != null && room.room.model.owner == InstanceManager.RequestNetwork.i_uid ) {	// Only for my rooms
					if( room.target != null ) {
						InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.SelectTarget );
					}

					// Hints
					NotifyHintsRoomActivated( room.room.model );

					// Let's notify that a new activation has been stablished correctly. Depending an the current tutorial it is more necessary than other. At this very moment, let's just mark that a new selection of a specialRoom has been performed, that's why right now (programming time) always a feedback must be shown.
					if( room.room.model.IsSpecial() ) {
						specialRoomUsedCount++;
						ShowSpecialRoomTriggeredFeedback( room.room.model.roomData.definition );
					}

					switch( tutorialType ) {
						case ETutorialType.EnergyAndShoot:
							// We need to set next target!
							if( room.target != null ) {
								RoomView targetRoom = room.target.GetComponent< RoomView >();
								if( targetRoom != null ) {
									// The shot's target becomes the room to watch; a first shot
									// also moves the tutorial on to watching that target die.
									if( currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET || currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED ) {
										SetTutorialTargetAtRoom( targetRoom.model );
										if( currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET ) {
											SetTutorialStep( TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED );
										}
									}
								}
							}
							break;
					
						case ETutorialType.Laser:
							if( room.target != null && currentTutorialStep == TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET ) {
								SetTutorialStep( TUTORIAL_LASER_FINISH );
							}
							break;
					
						case ETutorialType.SpecialRoom:
							if( currentTutorialStep == TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET ) {
								SetTutorialStep( TUTORIAL_SPECIAL_ROOM_DESTROY_TARGET );
							}
							else if( currentTutorialStep == TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM && room.room.model.IsSpecial() ) {
								SetTutorialActivatedRoomModel( room.room.model );
								SetTutorialStep( TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET );
							}
							break;

					case ETutorialType.RandomSpecialRoom:
						// Here there is a problem, OnCustomEvent() is called AFTER the updates funcions of the current FlowManager tutorial that is being run in the background
						// ie. OnRoomActivated() is called after the arrow goes to the room
						// Arrow will dissapear automatically when it's possible
						if( room.room.model.IsSpecial() ) {
							SetTutorialStep( TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHUFFLING );
						}
						else if( currentTutorialStep == TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHOOTING ) {
							SetTutorialStep( TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM );
						}
						break;

					case ETutorialType.SpecialStrike:
						// Here there is a problem, OnCustomEvent() is called AFTER the updates funcions of the current FlowManager tutorial that is being run in the background
						// ie. OnRoomActivated() is called after the arrow goes to the room
						// Arrow will dissapear automatically when it's possible
						if( room.room.model.IsSpecial() && currentTutorialStep == TUTORIAL_SPECIAL_STRIKE_EXPLAIN ) {
							SetTutorialStep( TUTORIAL_SPECIAL_STRIKE_FINISH );
						}
						break;

						case ETutorialType.Piercing:
							switch( currentTutorialStep ) {
								case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_LASER:
									SetTutorialActivatedRoomModel( room.room.model );
									SetTutorialStep( TUTORIAL_PIERCING_WAIT_FOR_DAMAGE_WITH_LASER );
									break;
							
								case TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_MINIGUN:
									SetTutorialStep( TUTORIAL_PIERCING_WAITING_FOR_SHIELD_DESTROYED );
									break;
							}
							break;
				}
            }
            break;
		
        	// A null room means the selection was cleared, which resets the target hint and some
        	// tutorial steps.
        	case EventManager.EventName.RoomButtonSelected:
				RoomButtonSelected roomButton = ev as RoomButtonSelected;
				if( roomButton.room != null ) {
					InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.SelectRoom );
					NotifyHintsRoomSelected( roomButton.room.model );
				}
				else {
					NotifyHintsRoomUnselected();
				}

				switch( tutorialType ) {
					case ETutorialType.EnergyAndShoot:
						if( roomButton.room == null ) {
							if( currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET || currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED ) {
								SetTutorialStep( TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM );
							}
						}
						else if( currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM ) {
							SetTutorialStep( TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET );
						}
						break;
				
					// Selecting any room before the click step jumps to WAIT_FOR_ENERGY with that
					// room as the one to wait on; clearing the selection during the target step
					// restarts the room choice.
					case ETutorialType.Laser:
						if( roomButton.room == null ) {
							if( currentTutorialStep == TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET ) {
								SetTutorialStep( TUTORIAL_LASER_CHOOSE_ROOM );
							}
						}
						else if( currentTutorialStep < TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM ) {
							tutorialTargetRoomModel = roomButton.room.model;	// Use it just as conditional var
							SetTutorialStep( TUTORIAL_LASER_WAIT_FOR_ENERGY );
						}
						else if( currentTutorialStep == TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM ) {
							SetTutorialStep( TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET );
						}
						break;
				
					case ETutorialType.SpecialRoom:
						if( roomButton.room != null ) {
							if( currentTutorialStep < TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM ) {
								tutorialTargetRoomModel = roomButton.room.model;	// Use it just as conditional var
								SetTutorialStep( TUTORIAL_SPECIAL_ROOM_WAIT_FOR_ENERGY );
							}
							else if( currentTutorialStep == TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM ) {
								SetTutorialStep( TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM );
							}
						}
						break;
					
					case ETutorialType.Piercing:
						// Advances only when the selected room's id equals that of the button the
						// tutorial points at; a cleared selection gives -1 and does not match.
						if( hud != null && tutorialRoomToPointToHudIndex > -1 ) {	// Tutorial has been selected previously so this buttons must be checked
							RoomButton buttonToCheck = hud.GetRoomButtonByHudIndex( tutorialRoomToPointToHudIndex );
							int roomIdToCheck = buttonToCheck.room.roomId;
							int roomIdSelected = ( roomButton.room != null ? roomButton.room.model.roomId : -1 );
							if( roomIdSelected == roomIdToCheck ) {
								if( currentTutorialStep == TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_LASER ) {
									SetTutorialStep( TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_LASER );
								}
								else if( currentTutorialStep == TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_MINIGUN ) {
									SetTutorialStep( TUTORIAL_PIERCING_WAIT_FOR_ATTACK_WITH_MINIGUN );
								}
							}
						}
						break;
				}
				break;
			
			case EventManager.EventName.RoomDestroyed:
				RoomDestroyed item = ev as RoomDestroyed;
				// Only enemy rooms count, both for the special-room tutorial and for the
				// destroyed-rooms stat.
				if( item.room != null && item.room.model != null && item.room.model.owner != InstanceManager.RequestNetwork.i_uid ) {
					switch( tutorialType ) {
						case ETutorialType.SpecialRoom:
							if( currentTutorialStep == TUTORIAL_SPECIAL_ROOM_DESTROY_TARGET ) {
								ContextHUD cont = GetEnemyFirstContextHUDAsTarget();
								if( cont == null ) {
									SetTutorialStep( TUTORIAL_SPECIAL_ROOM_FINISH );
								}
								else {
									SetTutorialStep( TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET );
								}
							}
							break;
					}

					Stats_RoomsDestroyedByUserCount++;
				}
				break;
		}
	}

	/// <summary>
	/// Plays the victory music.
	/// </summary>
	/// <param name="_isBoss">If set to <c>true</c> is right a boss.</param>
	public static void PlayVictoryMusic(bool _isBoss)
	{
			if (_isBoss)
				InstanceManager.AudioManager.MusicCrossFade( "musics/SANDSTORM_VICTORIA_SHORT", 0f, false );
			else
				InstanceManager.AudioManager.MusicCrossFade( "musics/SANDSTORM_VICTORIA_SHORT_V6", 0f, false );
	}

	/// <summary>
	/// Plays the defeat music.
	/// </summary>
	public static void PlayDefeatMusic()
	{
		InstanceManager.AudioManager.MusicCrossFade( "musics/SANDSTORM_DERROTA", 0f, false );
	}

	/// <summary>
	/// Forwards the user's activation request to the service; the visible activation happens when
	/// the response reaches ActivateSomething or ActivateSomethingOn.
	/// </summary>
	public override void AuthActivateRoom( RoomView room ) {
		if( debug ) {
			Log( "AuthActivateRoom " + room.model.roomId );
		}
		if (authorizationService != null) {
			authorizationService.ActivateRoom( room.model.owner, room.model.roomId );
		}
	}

	/// <summary>
	/// Targeting a ship sends a plain activation with no target id.
	/// </summary>
	public override void AuthActivateRoomOn( RoomView room, ShipView ship ) {
		if( debug ) {
			Log( "AuthActivateRoomOn SHIP" + room.model.roomId + " " + ship.model.owner );
		}
		if (authorizationService != null) {
			authorizationService.ActivateRoom( room.model.owner, room.model.roomId );
		}
	}

	public override void AuthActivateRoomOn( RoomView room, RoomView otherRoom ) {
		if( debug ) {
			Log( "AuthActivateRoomOn " + room.model.roomId + " " + otherRoom.model.roomId );
		}
		if (authorizationService != null) {
			authorizationService.ActivateRoomOn( room.model.owner, room.model.roomId, otherRoom.model.owner, otherRoom.model.roomId );
		}
	}

	public override void AuthActivateRoomOn( RoomView room, DroneView otherDrone ) {
		if( debug ) {
			Log( "AuthActivateRoomOn Drone" );
		}
		if (authorizationService != null) {
			authorizationService.ActivateRoomOn( room.model.owner, room.model.roomId, otherDrone.model.owner, otherDrone.model.droneId );
		}
	}

	/// <summary>
	/// Sends the drone id where a room id goes and -1 as the target index.
	/// </summary>
	public override void AuthDroneShoot( DroneModel drone ) {
		if( debug ) {
			Log( "AuthDroneShoot" );
		}
		if (authorizationService != null) {
			authorizationService.ActivateRoomOn( drone.owner, drone.droneId, GetEnemyShip( drone.owner ).model.owner, -1 );
		}
	}
	#endregion
	#region SHIP SETUP
	private bool IsPlayer1( long who ) {
		bool retVal = who == InstanceManager.RequestNetwork.i_uid;	// if we want to use "as spectators", the user cannot be us, just this will fail
		return retVal;
	}

	/// <summary>
	/// Parses the JSON into ShipData and creates the ship synchronously.
	/// </summary>
	public GameObject LoadPlayer( long who, JSONNode json ) {
		ShipData data = new ShipData();
		data.LoadData( json );
		return LoadPlayer( who, data );
	}

	/// <summary>
	/// Make sure we force the shipData to be in IDLE state
	/// so we don't instantiate a ship in the middle of an animation.
	/// </summary>
	/// <param name="who">Who.</param>
	/// <param name="shipData">Ship data.</param>
	private void CheckAndCorrectShipDataState( long who, ShipData shipData ) {
		// if we receive a ship in a non-idle state, log it and make it idle
		if( shipData != null && shipData.CurrentState != ShipData.EState.IDLE ) {
			Dictionary< string, string > dataToLog = new Dictionary< string, string >();
			dataToLog[ "who" ] = "" + who; // put am empty string on the end to force object serialization ...
			dataToLog[ "state" ] = "" + shipData.CurrentState; // put am empty string on the end to force object serialization ...
			InstanceManager.RequestNetwork.DebugAction( "PvPFightManager: State is not IDLE ", dataToLog );

			shipData.CurrentState = ShipData.EState.IDLE;
        }
    }

    /// <summary>
    /// Forces the ship to IDLE, builds its prefab, names the root Ship and starts its view.
    /// </summary>
    public GameObject LoadPlayer( long who, ShipData shipData ) {
		CheckAndCorrectShipDataState( who, shipData );
		
		GameObject ships = shipData.CreatePrefab( who );
		ships.name = "Ship";

		ShipView sview = ships.GetComponentInChildren< ShipView >();
		sview.StartEvent();
		return ships;
	}

	/// <summary>
	/// Same as LoadPlayer but creates the prefab asynchronously and reports the ship through
	/// _callback.
	/// </summary>
	public void LoadPlayerAsync( long who, JSONNode json, LoadCallback _callback ) {
		ShipData data = new ShipData();
		data.LoadData( json );
		CheckAndCorrectShipDataState( who, data );

		data.CreatePrefabAsync( who, delegate( GameObject ship, int coroutineid ) {
			ShipView sview = ship.GetComponentInChildren< ShipView >();
			sview.StartEvent();

			if( _callback != null ) {
				_callback( ship );
			}
		} );
    }

    /// <summary>
    /// Loads and registers the rival; with isBot the rival AI is enabled and loaded with aiProfile,
    /// otherwise it is disabled.
    /// </summary>
    public override void SetupOnlinePlayer(long who, ShipData shipData, bool isBot = false, string aiProfile = "") {
		GameObject ship = LoadPlayer(who, shipData);
        SetupPlayer(ship, who);

        if (onOnlinePlayerLoaded != null)
            onOnlinePlayerLoaded(ship);

        aiPlayer2.enabled = isBot;
        onlineIsBot = isBot;
        if( isBot ) {	// PvE
            aiPlayer2.LoadAI( aiProfile, who, false );
        }
    }

	/// <summary>
	/// Expects the ship as the first child of shipInstance and adds a ShipController if missing. It
	/// reports the configuration to the service, binds the ship to player1 or player2 by comparing
	/// owner with the local uid, and counts it as connected.
	/// </summary>
	public void SetupPlayer( GameObject shipInstance, long owner ) {
		GameObject ship = shipInstance.transform.GetChild( 0 ).gameObject;

		// we want a ship controller especific for the battle (doesn't include tweening and GameObjects)
		ShipController sc = ship.GetComponent<ShipController>();
		if( sc == null ) {
			sc = ship.AddComponent<ShipController>();
		}
		ShipView sv = ship.GetComponent<ShipView>();
		sc.SetShipInfo( sv );

        authorizationService.ComunicateConfiguration( sv.model.owner, sv.model );

        if (IsPlayer1( owner )) {
			ShipControl sControl = player1.GetComponent<ShipControl>();
			sControl.SetShip( ship );
			player1_template = sc;
			player1_template.SetOwner( owner );

			// here to make sure the bars are already created
			if( GetHud() != null ) {
				hud.playerBarsUpdater.SetShip( player1_template.model );
			}
		} else {
			player2_template = sc;
			player2_template.SetOwner( owner );
			if( GetHud() != null ) {
				hud.enemyBarsUpdated.SetShip( player2_template.model );
			}
		}
		playersConnected++;
	}
	#endregion
	#region SCENE MANAGER
	

	/// <summary>
	/// this is used for starting the animation when we have 2 ships... we are going to start the fight when the server tell to star the countdown
	/// the animations (the fight) starts here
	/// </summary>
	public override void StartEvent() {

		// In the PvP flow the flow manager is told the server has started the battle before the
		// countdown begins.
		if( InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP ) {
			InstanceManager.PvPFlowManager.NotifyBattleStartedFromServer();
		}

		base.StartEvent();
		// Starting at 0 means the first COUNTDOWN frame enters FIGHT unless a HUD exists and
		// useCountdown sets a real countdown.
		countdown = 0;
		state = EFightState.COUNTDOWN;
		if( hud != null ) {
			if ( useCountdown ) {
				countdown = RulesManager.Instance.settings.GetAsFloat( "inicialCountdown", 1 );
				hud.StartCountdown( countdown, OnStartFightDone );			
			} else {
				hud.StartFight( OnStartFightDone );
			}
		}

		EventManager.Instance.DispatchEvent( EventManager.EventName.StartFight );
		// AI stays paused until the countdown ends and ResumeAI is dispatched.
		EventManager.Instance.DispatchEvent( EventManager.EventName.PauseAI );

		InstanceManager.MetricsManager.parameters.mBattleStartAt = InstanceManager.MetricsManager.parameters.getCurrentTimeMillis();

        // reset cooldowns if is not a PvP battle
        if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP) {
            if (player1_template != null && player1_template.model != null) {
                player1_template.model.ResetRooms();
            }
            if (player2_template != null && player2_template.model != null) {
                player2_template.model.ResetRooms();
            }
        }

    }

	private void OnStartFightDone() {
		fightReady = true;
    }

	#endregion
	#region ACTIONS
	/**
	 * SERVER RESPONSES
	 */
	public override void ActivateSomething( long who, int index, DeltaState _deltaState ) {
		if( debug ) {
			Log( "ActivateSomething  who: " + who + " / index: " + index );
		}

		// Applies the server's delta between the actor and its enemy, then fires the room. Energy
		// is deducted here only when the actor is not the user, play is online and the rival is
		// not a bot.
		ShipController sc = GetShipById( who );


		if( _deltaState != null ) {
			ShipController enemy = GetEnemyShip( who );
			ActionBetweenShips( sc.model, enemy.model, _deltaState, _deltaState.origin );
		}

		RoomView room = sc.view.GetSlotFromRoomId( index ).roomView;
		if (who != InstanceManager.RequestNetwork.i_uid && !myUserData.playOffline &&!onlineIsBot) {
			sc.ConsumeEnergy( room );
		}
		room.Activate( _deltaState );
	}
	
	/// <summary>
	/// A rejected activation gives the room its energy back.
	/// </summary>
	public override void ActivateSomethingError( long who, int what, DeltaState _deltaState, ErrorCode error ) {

		ReturnEnergyToRoom( who, what );

    }
	#region ONLINE_ONLY
	public override void ActivateSomethingOn( long who, int index, long otherWho, int otherIndex, DeltaState _deltaState ) {
		if( debug ) {
			Log( "ActivateSomethingOn  who: " + who + " index: " + index + " otherWho: " + otherWho + " otherIndex: " + otherIndex );
		}

		ShipController sc = GetShipById( who );

		ShipController sb = GetShipById( otherWho );
		if( _deltaState != null ) {
			ShipController enemy = GetEnemyShip( who );
			ActionBetweenShips( sc.model, enemy.model, _deltaState, _deltaState.origin );
		}


		// Indexes inside the room list are rooms; anything else is a drone source, which is only
		// logged here.
		if( index < sc.model.rooms.Count && index >= 0 ) {

			if( debug ) {
				Log( "ActivateSomethingOn() - Source is a ROOM: " + sc.model.rooms[index].roomData.itemSku );
			}

			RoomView roomOrigin = sc.view.GetSlotFromRoomId( index ).roomView;

			GameObject roomDest = GetGameObjectFrom( sb, otherIndex );

			if (who != InstanceManager.RequestNetwork.i_uid && !myUserData.playOffline &&!onlineIsBot) {
				sc.ConsumeEnergy( roomOrigin );
			}

			// Clearing the wait time makes the room act on the target at once.
			roomOrigin.waitActivationTime = 0;
			roomOrigin.ActivateOn( roomDest, _deltaState );
		} else {
			if( debug ) {
				Log( "ActivateSomethingOn() - Source is a DRONE" );
			}
		}

	}
	
	public override void ActivateSomethingOnError( long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, ErrorCode error ) {

		ReturnEnergyToRoom( who, what );

    }

	/// <summary>
	/// Refunds only the user's own rooms, or any actor when playing online against a bot.
	/// </summary>
	private void ReturnEnergyToRoom( long who, int what ) {
		ShipController sc = GetShipById( who );

		if( what < sc.model.rooms.Count && what >= 0 ) {
			if ( who == InstanceManager.RequestNetwork.i_uid || (!myUserData.playOffline && onlineIsBot) ) {
				RoomView roomOrigin = sc.view.GetSlotFromRoomId( what ).roomView;
				sc.ReturnEnergy( roomOrigin );
			}
		}
	}
	#endregion
	/// <summary>
	/// The target may be a room or a drone; the source is looked up as a room when its index is in
	/// range, otherwise as a drone.
	/// </summary>
	public override void DelayedAction( long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, GameMessage.Delayed.DelayedOrigin origin ) {
		if( debug ) {
			Log( "Delayed Action origin: " + origin.ToString() + " who: " + who + " index: " + what + " otherWho: " + otherWho + " otherIndex: " + otherWhat );
			_deltaState.Dump();
		}
		ShipController sc = GetShipById( who );
		ShipController sb = GetShipById( otherWho );
		GameObject roomDest = null;
		if( sb != null) {
			roomDest = GetGameObjectFrom( sb, otherWhat );
		}

		ShipController enemy = GetEnemyShip( who );

		ActionBetweenShips( sc.model, enemy.model, _deltaState, origin );

		if( what < sc.model.rooms.Count && what >= 0 ) {
			RoomView roomDestiny = sc.view.GetSlotFromRoomId( what ).roomView;
			roomDestiny.DelayedAction( origin, _deltaState, roomDest );
		} else {
			DroneView drone = sc.GetDroneById( what );
			if( drone != null ) {
				drone.DelayedAction( origin, _deltaState, roomDest );
			}
		}
	}

	/// <summary>
	/// START records the hazard definition and shows its icon, and START and END dispatch the
	/// hazard event when a definition is known. ACTIVITY applies room damage from the delta and
	/// dispatches with the last started hazard.
	/// </summary>
	public override void HazardAction( string hazard_sku, SceneManager.HazardCommand command, DeltaState _deltaState = null ) {
        switch (command) {
        case SceneManager.HazardCommand.START:
        case SceneManager.HazardCommand.END:
            
			if (command == SceneManager.HazardCommand.START) {
				lastStartedHazard = DefinitionsManager.Instance.GetDefinitionFromCategory("hazards", hazard_sku);
                hud.ShowMainFeedbackIconForHazard(hazard_sku);
			}

            if( lastStartedHazard != null ) {
                hazardEvent.command = command;
                hazardEvent.hazard = lastStartedHazard;
                EventManager.Instance.DispatchEvent(hazardEvent);
            }
        	break;

        case SceneManager.HazardCommand.ACTIVITY:
        	foreach ( KeyValuePair<long, UserDelta> pair in _deltaState.usersDelta) {
				ShipController owner = GetShipById( pair.Key );
				UserDelta delta = pair.Value;
				foreach( KeyValuePair< int, int > slotdelta in delta.roomsHP ) {
					SlotView slot = owner.view.GetSlotFromRoomId( slotdelta.Key );
					if( slot != null ) {
						int damage = delta.roomsHP[ slotdelta.Key ];
						slot.SlotDamage( -damage, 0, 0, 0 );
                    }
                }
            }
            hazardEvent.command = command;
            hazardEvent.hazard = lastStartedHazard;
            EventManager.Instance.DispatchEvent(hazardEvent);
            break;
        }
    }


	public override void EndFight( long winnerID, int reason, PvPPlayerInfo pvpUserInfo = null, PvPPlayerInfo pvpRivalInfo = null ) {

		// A user reported as winner with no HP is set back to 1 HP before anything else reads it.
		if( winnerID == InstanceManager.RequestNetwork.i_uid && player1_template.model.currentHP <= 0 ) {
			player1_template.model.currentHP = 1;
		}

		if (_epicBattleState != null)
		{
			_epicBattleState.Finish(this);
		}

		endDone = true;
		endFightEvent = new EndFight();
		endFightEvent.reason = reason;
		endFightEvent.winner = winnerID;
		endFightEvent.pvpUserInfo = pvpUserInfo;
		endFightEvent.pvpRivalInfo = pvpRivalInfo;
		endFightDelay = 3;

		// Comma-joined skus of non-special rooms, such as a list of two skus joined as one string,
		// sent to metrics for each side.
		string equippedRoomsUser = "";
		foreach (var room in player1_template.model.rooms) {
			if (!room.roomData.IsSpecial()) {
				if (equippedRoomsUser.Length > 0) {
					equippedRoomsUser += ",";
				}
				equippedRoomsUser += room.roomData.sku;
			}
		}
		
		string equippedRoomsRival = "";
		foreach (var room in player2_template.model.rooms) {
			if (!room.roomData.IsSpecial()) {
				if (equippedRoomsRival.Length > 0) {
					equippedRoomsRival += ",";
				}
				equippedRoomsRival += room.roomData.sku;
			}
		}

		if (aiPlayer1 != null && aiPlayer1.enabled)
			aiPlayer1.enabled = false;
		if (aiPlayer2 != null && aiPlayer2.enabled)
			aiPlayer2.enabled = false;
		
		bool pvp = InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP;
		bool isWin = winnerID == InstanceManager.RequestNetwork.i_uid;
		
		InstanceManager.MetricsManager.BattleIsOver(pvp, isWin, equippedRoomsUser, equippedRoomsRival, InstanceManager.MyUserData.currentShip.sku);
		
		int score = 0;	// Ensure PvE and PvP is separated
		if (pvp) {
			if (pvpUserInfo != null) {
				score = pvpUserInfo.currentELO;
				
				// Tell metrics module about new user ELO
				InstanceManager.MyUserData.elo = pvpUserInfo.currentELO;
			}
		}
		else {
			score = InstanceManager.MyUserData.missionData.PlayerMissionScore;
		}
		InstanceManager.MetricsManager.BattleIsOverInfo(pvp, isWin, specialRoomUsedCount, score);

		InstanceManager.MetricsManager.GameStageChanged((pvp) ? MetricsManager.EGameState.PvP_Battle : MetricsManager.EGameState.PvE_Battle);

        if (pvp) {
            if (isWin) {
                // A win clears hasRetreated, so won battles reach the daily-mission notification.
                hasRetreated = false;
            }

            // Debug info to know what is happening when hasRetreated=false and reason is == SERVER_ERROR 
            Dictionary<string, string> dataToLog = new Dictionary<string, string>();
            dataToLog["win"] = "" + isWin;
            dataToLog["hasRetreated"] = "" + hasRetreated;
            dataToLog["reason"] = "" + reason;
            dataToLog["sentByServer"] = "" + (pvpUserInfo != null);
            InstanceManager.RequestNetwork.DebugAction("pvp_endFight", dataToLog);

            if (!hasRetreated) {
                InstanceManager.DailyMissionsController.Notify_PvPBattleDone( isWin, player2_template.model.shipData.sku );
            }
        }

		// Leagues new Score
		if (pvp)
		{
			if (isWin && !InstanceManager.PvPFlowManager.IsFakePvP) {
				InstanceManager.LeaguesManager.ApplyBonusWhenBattleWon();
			}

			if (InstanceManager.Config.IsFactionsEnabled())
			{
				InstanceManager.FactionsManager.UserWar_NotifyPvPResult(isWin);
			}

			InstanceManager.LeaguesManager.OnNewBattleFinished();
		}

		// BATTLE-TUTORIAL INTEGRATION
		CancelHints();

		// End current tutorial if any
		switch( tutorialType ) {
		case ETutorialType.EnergyAndShoot:
			SetTutorialStep( TUTORIAL_ENERGY_AND_SHOOT_CONGRATS );
			break;
		
		case ETutorialType.Laser:
			SetTutorialStep( TUTORIAL_LASER_FINISH );
			break;
		
		case ETutorialType.SpecialRoom:
			SetTutorialStep( TUTORIAL_SPECIAL_ROOM_FINISH );
			break;

		case ETutorialType.RandomSpecialRoom:
			SetTutorialStep( TUTORIAL_RANDOM_SPECIAL_ROOM_FINISH );
			break;

		case ETutorialType.SpecialStrike:
			SetTutorialStep( TUTORIAL_SPECIAL_STRIKE_FINISH );
			break;

		case ETutorialType.Piercing:
			if( currentTutorialStep != TUTORIAL_PIERCING_FINISH ) {
				SetTutorialStep( TUTORIAL_PIERCING_FINISH );
			}
			break;
		}
		TutorialIsEnabled = false;

		// Terminate HINTS BEFORE terminating the game
		CloseFight();
	}

	/// <summary>
	/// During FIGHT the enemy is declared winner with reason 3; before that, the user's HP is
	/// restored and the game returns to the current settlement.
	/// </summary>
	public override void NetFailure() {
		switch( state ) {
			case EFightState.FIGHT:
				ShipController enemyShip = GetEnemyShip( InstanceManager.RequestNetwork.i_uid );
				EndFight( enemyShip.model.owner, 3 );
				break;

			default:
				InstanceManager.MyUserData.RestoreHpAfterPvP();
				InstanceManager.FlowManager.GoToCurrentSettlement( true );	// In this case, re-connecting is not possible neither any timeout will be properly generated so FlowManager doesnt know that the mission is helped on (just because we don't know). Go to mission before trying to use any baggage
				break;
		}
	}
	#endregion

	#region HELPERS
	/// <summary>
	/// Ids inside the room list map to room views, other ids to drones; null when neither exists.
	/// </summary>
	private GameObject GetGameObjectFrom( ShipController sb, int id ) {
		if( id < sb.model.rooms.Count && id >= 0 ) {
			return sb.view.GetSlotFromRoomId( id ).roomView.gameObject;
		}
		DroneView drone = sb.GetDroneById( id );
		if( drone != null ) {
			return drone.gameObject;
		}
		return null;
	}
	
    /// <summary>
    /// Any id other than the user ship's owner resolves to player2's ship.
    /// </summary>
    public ShipController GetMeShip( long me ) {
		ShipController enemy = null;
		if( me == player1_template.model.owner) {
			enemy = player1_template;
		} else {
			enemy = player2_template;
		}
		return enemy;
	}
	/// <summary>
	/// Any id other than the user ship's owner resolves to the user's ship as the enemy.
	/// </summary>
	public override ShipController GetEnemyShip( long me ) {
		ShipController enemy = null;
		if( me == player1_template.model.owner) {
			enemy = player2_template;
		} else {
			enemy = player1_template;
		}
		return enemy;
	}

	/// <summary>
	/// Returns the enemy owner... so the other user
	/// </summary>
	/// <returns>The enemy owner.</returns>
	private long GetEnemyOwner() {
		ShipController enemyShipController = this.GetEnemyShip( InstanceManager.RequestNetwork.i_uid );
		return enemyShipController.GetOwner();
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so the index falls in [0, room count) and
	/// is then used as a room id.
	/// </summary>
	public override GameObject GetRandomTarget( long me ) {
		ShipController enemy = null;
        if (me == player1_template.model.owner) {
            enemy = player2_template;
        } else {
            enemy = player1_template;
        }
		List< RoomModel > rooms = enemy.model.rooms;
        int target = UnityEngine.Random.Range(0, rooms.Count);
        Log(target + "");
        return enemy.view.GetSlotFromRoomId(target).gameObject;
	}

    public override ShipController GetShipById(long id) {
		ShipController shipControllerById = null;
        if (id == player1_template.model.owner) {
            shipControllerById = player1_template;
        } else {
            shipControllerById = player2_template;
        }
		return shipControllerById;
	}

    /// <summary>
    /// Builds one JSON object keyed by each ship's player id, each value being
    /// GetInfoFromShipModel's summary parsed back into a node.
    /// </summary>
    public override string GetInfoPackage() {
        SimpleJSON.JSONNode _ret = new SimpleJSON.JSONClass();

        if (player1_template != null) {
            string infoFromShipModelPlayer = GetInfoFromShipModel(player1_template.model);
            SimpleJSON.JSONNode parseModelPlayer = SimpleJSON.JSON.Parse(infoFromShipModelPlayer);
            _ret["" + GetCurrentPlayerId()] = parseModelPlayer;
        }

        if (player2_template != null) {
            string infoFromShipModelPlayer = GetInfoFromShipModel(player2_template.model);
            SimpleJSON.JSONNode parseModelPlayer = SimpleJSON.JSON.Parse(infoFromShipModelPlayer);
            _ret["" + player2_template.model.owner] = parseModelPlayer;
        }

        return _ret.ToString();
    }

    public override GameObject GetTempObjectsRoot() {
        return tempObjectsRoot;
    }
	
	/// <summary>
	/// Shape: deployedAttackDrones keyed by drone id, shield, and health with hp plus maxRoomsHp
	/// and roomsHp keyed by room id; each value is written as a string.
	/// </summary>
	string GetInfoFromShipModel(ShipModel shipModel)
	{
		SimpleJSON.JSONNode _ret = new SimpleJSON.JSONClass();
		SimpleJSON.JSONNode parseModelPlayer, tmp;
		
		SimpleJSON.JSONNode jsonDeployedAttackDrones = new SimpleJSON.JSONClass();
		foreach (DroneModel drone in shipModel.drones) {
			parseModelPlayer = new SimpleJSON.JSONClass();
			tmp = new SimpleJSON.JSONClass();
			parseModelPlayer["droneHP"] = drone.droneData.droneHP.ToString();
			tmp["droneDefinition"].Add(parseModelPlayer);
			tmp["hp"] = drone.currentHP.ToString();
			tmp["droneId"] = drone.droneId.ToString();
			jsonDeployedAttackDrones[drone.droneId.ToString()] = tmp;
		}
		_ret["deployedAttackDrones"] = jsonDeployedAttackDrones;
		_ret["shield"] = shipModel.currentShield.ToString();
		
		SimpleJSON.JSONNode jsonHealth = new SimpleJSON.JSONClass();
		SimpleJSON.JSONNode jsonMaxRoomsHp = new SimpleJSON.JSONClass();
		SimpleJSON.JSONNode jsonRoomsHp = new SimpleJSON.JSONClass();
		jsonHealth["hp"] = shipModel.currentHP.ToString();
		foreach (RoomModel sm in shipModel.rooms) {
			jsonMaxRoomsHp[sm.roomId.ToString()] = sm.GetMaxHP().ToString();
			jsonRoomsHp[sm.roomId.ToString()] = sm.currentHP.ToString();
		}
		
		jsonHealth["maxRoomsHp"] = jsonMaxRoomsHp;
		jsonHealth["roomsHp"] = jsonRoomsHp;
		_ret.Add("health", jsonHealth);
		
		return _ret.ToString();
	}
	/// <summary>
	/// Finds the HUD in the scene on first use and caches it.
	/// </summary>
	public ExternalViewUI GetHud() {
		if( hud == null ) {
			hud = FindObjectOfType( typeof( ExternalViewUI ) ) as ExternalViewUI;
		}
		return hud;
	}

	private void SetWorldMapAndNavigationController( WorldMapAndNavigationController _value ) {
		worldMapAndNavigationController = _value;
		ExternalViewUI hud = GetHud();
		if( hud != null ) {
			hud.SetWorldMapAndNavigationController( worldMapAndNavigationController );
		}
	}
	#endregion
	#region PUBLIC METHODS
	// Public to be used from the pojo when the battle in his entirety has finished
	public void ResumeFight() {
		EventManager.Instance.DispatchEvent( EventManager.EventName.ResumeFight );
	}
	#endregion


    #region Modal Stats to be measured in general scene manager
    // ATTRIBUTES
    void Stats_Clear() {
        Stats_RoomsDestroyedByUserCount = 0;
    }

	/// <summary>
	/// Gets the state of the epic battle condition.
	/// </summary>
	/// <returns>The epic battle condition state.</returns>
	public EpicBattleConditionState GetEpicBattleConditionState()
	{
		return _epicBattleState;
	}

	/// <summary>
	/// Stops ship models through the shared ShipModel.timeScale; Resume sets it back to 1. Here
	/// only the piercing speech step uses them.
	/// </summary>
	private void Pause()
	{
		ShipModel.timeScale = 0;
	}

	private void Resume()
	{
		ShipModel.timeScale = 1;
	}

	/// <summary>
	/// Classifies a battle for the end screen from three flags, which GetResult reads with priority
	/// close win, epic turn, extreme power. The flags are only ever OR-ed on, so a condition met
	/// once stays met.
	/// </summary>
	public class EpicBattleConditionState
	{
		public EpicBattleConditionState()
		{
		}

		public void Init(PvPFightManager fightManager)
		{
			InitVariables();

			ShipController player1 = fightManager.player1_template;
			ShipController player2 = fightManager.player2_template;

			player1HpAtStart = player1.model.currentHP;
			player2HpAtStart = player2.model.currentHP;

			CheckExtremePowerConditions( player1, player2 );

		}

		/// <summary>
		/// Thresholds come from the rules settings, each with a default for a missing key.
		/// </summary>
		private void InitVariables()
		{
			LEVEL_THRESHOLD = RulesManager.Instance.settings.GetAsInt("epicWinTierDifference", 0);
			EPIC_GAME_HP_PERCENTAGE_DIFF = RulesManager.Instance.settings.GetAsFloat("epicWinAdvantage", 1);
			CLOSE_WIN_P1_MAX_HP = RulesManager.Instance.settings.GetAsFloat("epicWinCriticalShipHp", 0);
			CLOSE_WIN_ROOM_MAX_HP = RulesManager.Instance.settings.GetAsFloat("epicWinCriticalRoomHp", 0);
		}

		public void Finish(PvPFightManager fightManager)
		{
			ShipController player1 = fightManager.player1_template;
			CheckCloseWinConditions(player1);
		}

		/// <summary>
		/// Compares the fraction of starting HP each ship has lost: user 1000 to 300 (0.7 lost)
		/// against rival 800 to 600 (0.25 lost) gives 0.45, flagged when that exceeds
		/// EPIC_GAME_HP_PERCENTAGE_DIFF. Called every FIGHT frame.
		/// </summary>
		private void CheckEpicGameTurnConditions( ShipController player1, ShipController player2 ) 
		{
			float hp = player1.model.currentHP;
			float p1Diff = (player1HpAtStart - hp) / player1HpAtStart;
			hp = player2.model.currentHP;
			float p2Diff = (player2HpAtStart - hp) / player2HpAtStart;

			bool newComplain = (p1Diff - p2Diff) > EPIC_GAME_HP_PERCENTAGE_DIFF;
			_conditionEpicGameTurn |= newComplain;
		}

		/// <summary>
		/// Called once, at EndFight. Flags a close win when the user has one live room below
		/// CLOSE_WIN_ROOM_MAX_HP of its max. Otherwise it goes by ship HP: a ship that started
		/// below CLOSE_WIN_P1_MAX_HP of max needs HP at or under half its start, other ships need
		/// HP under that fraction of max. Max 1000, threshold 0.3, start 200: flagged at 100 or
		/// less.
		/// </summary>
		private void CheckCloseWinConditions( ShipController player1 ) 
		{
			bool newComplain = false;
			List<RoomModel> roomsLeft =  player1.model.GetRoomsAlive();
			if(roomsLeft != null && roomsLeft.Count == 1) // This is very same to "if 1 rooms is under CLOSE_WIN_ROOM_MAX_HP
			{
				RoomModel room = roomsLeft[0];
				float hp = (float)room.currentHP / (float)room.GetMaxHP();
				newComplain = hp < CLOSE_WIN_ROOM_MAX_HP;
			}

			// Check new complain by other reason
			if (!newComplain) {
				// Check ship HP to test max HP
				float hp = (player1HpAtStart / (float)player1.model.maxHP);
				if(hp < CLOSE_WIN_P1_MAX_HP) { // Was having less than CLOSE_WIN_P1_MAX_HP at start, so then check current HP to complain just when HP<50%
					hp = (float)player1.model.currentHP / (float)player1HpAtStart;
					newComplain = hp <= 0.5F;
				}
				else { // Was not having CLOSE_WIN_P1_MAX_HP% of HP at start, so then check current HP to complain just HP<CLOSE_WIN_P1_MAX_HP
					hp = (float)player1.model.currentHP / (float)player1.model.maxHP;
					newComplain = hp < CLOSE_WIN_P1_MAX_HP;
				}
			}

			_conditionCloseWin |= newComplain;
		}

		/// <summary>
		/// Flags when the rival's ship level exceeds the user's by more than LEVEL_THRESHOLD:
		/// threshold 2 with levels 7 and 4 gives 3, which is flagged.
		/// </summary>
		private void CheckExtremePowerConditions( ShipController player1, ShipController player2 )
		{
			_conditionExtremePower = player2.model.shipData.level - player1.model.shipData.level > LEVEL_THRESHOLD;
		}

		public void CheckConditions(PvPFightManager fightManager)
		{
			CheckEpicGameTurnConditions( fightManager.player1_template, fightManager.player2_template );
		}

		/// <summary>
		/// Checked in fixed priority, so a close win hides the other two flags.
		/// </summary>
		public int GetResult()
		{
			if ( _conditionCloseWin )
			{
				return RESULT_EPIC_BATTLE_CLOSE_WIN;
			}
			else if (_conditionEpicGameTurn )
			{
				return RESULT_EPIC_BATTLE_EPIC_GAME;
			}
			else if (_conditionExtremePower )
			{
				return RESULT_EPIC_BATTLE_EXTREME_POWER;
			}
			return RESULT_EPIC_BATTLE_NOT_EPIC;
		}

		/// <summary>
		/// Maps each epic result to its text id; the not-epic result falls through to the fallback
		/// string.
		/// </summary>
		public string GetResultTid()
		{
			switch( GetResult() )
			{
			case RESULT_EPIC_BATTLE_CLOSE_WIN :
				return "TID_UI_POPUP_EVERYPLAY_DESC_02";

			case RESULT_EPIC_BATTLE_EPIC_GAME :
				return "TID_UI_POPUP_EVERYPLAY_DESC_01";

			case RESULT_EPIC_BATTLE_EXTREME_POWER :
				return "TID_UI_POPUP_EVERYPLAY_DESC_03";
			}
			return "### THIS SHOULDN'T BE SHOWN ###";
		}

		private bool _conditionEpicGameTurn;
		private bool _conditionCloseWin;
		private bool _conditionExtremePower;
	
		private int LEVEL_THRESHOLD; // extreme power
		private float EPIC_GAME_HP_PERCENTAGE_DIFF; // % of the HP
		private float CLOSE_WIN_P1_MAX_HP;
		private float CLOSE_WIN_ROOM_MAX_HP;

		private float player1HpAtStart;
		private float player2HpAtStart;
	}

	/// <summary>
	/// Values returned by EpicBattleConditionState.GetResult; 0 means none of its flags was set.
	/// </summary>
	public const int RESULT_EPIC_BATTLE_NOT_EPIC = 0;
	public const int RESULT_EPIC_BATTLE_CLOSE_WIN = 1;
	public const int RESULT_EPIC_BATTLE_EPIC_GAME = 2;
	public const int RESULT_EPIC_BATTLE_EXTREME_POWER = 3;
    #endregion
}
