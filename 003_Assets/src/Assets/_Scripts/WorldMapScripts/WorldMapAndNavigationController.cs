/*
 * Drives the world map scene by switching between a map view and a navigation view, and by running
 * one navigation task at a time: a small step machine that ExtendedUpdate polls each frame and
 * that the navigation controller advances through OnNavigationStepDone. Map events start a jump,
 * which is split into path edges; each edge gets a jump event from the map manager, and
 * PerformJump turns it into a navigate, encounter or pause task whose FinishTask tells
 * ExtendedUpdate what to do next. Battle results run through NavigationTaskEndBattle, which walks
 * through results, rewards and mission notices and, when enabled, persists its step in the map
 * manager so a won battle can be resumed after a reload. The nested task and speech classes reach
 * this controller through static fields set in ExtendedAwake, and the speech tasks turn dialog
 * answers into accept or decline decisions.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldMapAndNavigationController : UIMonoBehaviour
{
	/// <summary>
	/// Prefix that Log and LogError put in front of every message they write.
	/// </summary>
	private const string DEBUG_TAG = "[PvE] ";
	public string jumpEnemySkuToTest = "";
	public string jumpHazardTypeToTest = "";
	public string jumpHazardSkuToTest = "";

	// MODES ===================================================================
	private EMode mode;
	/// <summary>
	/// Stores the wanted minimap visibility and calls Show or Hide only when the value actually
	/// changes; the flag is still stored while minimapController is null. OnSpeechOn and
	/// OnSpeechOff hide and re-show the minimap directly without touching this flag, so a speech
	/// does not lose the visibility chosen here.
	/// </summary>
	private bool MinimapIsVisible
	{
		get
		{
			return minimapIsVisible;
		}
		set
		{
			if(minimapIsVisible != value)
			{
				minimapIsVisible = value;

				if(minimapController != null)
				{
					if(minimapIsVisible)
					{
						minimapController.Show();
					}
					else
					{
						minimapController.Hide();
					}
				}
			}
		}
	}
	/// <summary>
	/// Set from a WorldMapGoToBattle event and consumed by GoToBattle, which clears it, so a second
	/// call without a new event does nothing.
	/// </summary>
	private WorldMapGoToBattle goToBattleEvent;
	private WorldMapAndMissionsController mapAndMissionsController;
	/// <summary>
	/// Origin and final target of the current multi-edge jump, set in JumpBetweenNodes.
	/// GoToCurrentNodeInMap compares the ship's node with destinationNode to decide whether to
	/// perform another edge, and clears it when the event turns the ship around.
	/// </summary>
	private string startingNode;
	private string destinationNode;
	private bool isEditorModeEnabled;
	/// <summary>
	/// Mission log mode that SetMode hands to OpenMap whenever Map mode is entered; it stays
	/// Default until SetMissionLogModeByDefault is called.
	/// </summary>
	private EMissionLogMode missionLogModeByDefault;
	private bool canPresentHightlightMission;
	/// <summary>
	/// Remembered when a settlement fade starts and read in OnEndFadeOut, because the scene change
	/// only happens once the fade has finished.
	/// </summary>
	private bool MapNotifyToServerWhenEnteringInSettlement { get; set; }

	// JUMP VARS ===============================================================
	private WorldMapEvent jumpEvent;
	/// <summary>
	/// Outcome flags for the current edge: accepted when the player took on the event, completed
	/// when it was resolved, success when it was won. CompleteJump passes them to the event and the
	/// flow manager, and ClearJump resets them before each new edge.
	/// </summary>
	private bool jumpEventAccepted;
	private bool jumpEventCompleted;
	private bool jumpEventSuccess;
	private FlowManager.ETutorialType jumpTutorialType = FlowManager.ETutorialType.None;
	public WorldMapEventType.EType jumpEventTypeToTest = WorldMapEventType.EType.None; 
	/// <summary>
	/// Edge progress along the current path. For a path A, B, C, D there are 3 edges; with the ship
	/// at B, jumpEdgesCovered is 1. GoToCurrentNodeInMap advances the count and resets both to 0
	/// once the last edge is done; ClearJump does not touch them.
	/// </summary>
	private int jumpTotalEdgesToCover;
	private int jumpEdgesCovered;
	private string jumpCurrentNodeTo;
	/// <summary>
	/// Reused list holding one hazard sku per edge of the path, filled in JumpBetweenNodes and
	/// handed to the minimap.
	/// </summary>
	private List<string> jumpHazardSkus;

	// MissionS ===================================================================
	private MissionData missionData;

	// OTHER STUFF =============================================================
	private WorldMapManager mapManager;
	public EIntroType introTypeToTest = EIntroType.None;
	
	// Battle 
	private PvPFightManager battleController;
	
	// Navigation
	private NavigationController navigationController;
	/// <summary>
	/// The single active navigation task. Only SetNavigationTask replaces it, and it is assigned
	/// before Start is called so callbacks fired during Start reach the new task.
	/// </summary>
	private NavigationTask navigationTask;
	/// <summary>
	/// hasNavigateIntroBeenPlayed becomes true on the first navigation step callback;
	/// isNavigateIntroOn keeps StartNavigate from launching the intro navigation a second time
	/// while it is still running.
	/// </summary>
	private bool hasNavigateIntroBeenPlayed = false;
	private bool isNavigateIntroOn = false;
	
	// Battle End
	private bool battleHasRetreated;
	/// <summary>
	/// End-of-battle state filled by Battle_NotifyIsOver and the SetNavigationEndBattle methods,
	/// then read by SetNavigationTask when it builds the end battle task.
	/// </summary>
	private bool battleVictory;
	private NavigationTaskEndBattle.EStep battleEndInitialStep;
	private bool battleEndIsResuming;
	
	//------------------------------------------------------
	private static List<string> introTypeSkus = new List<string>() {"none", "navigate", "encounterFront", "encounterRear", "stop", "wreck", "trapStop", "trapWreck"};
	//------------------------------------------------------
	
	// Lifecycle overrides ============================================================
    protected override void ExtendedAwake()
	{
		// Nested NavigationTask and SpeechJumpTask instances call back into the controller through
		// these static fields, so they point at the most recently awoken controller and must be
		// set before any task is built.
		NavigationTask.wmNavigationController = this;
		SpeechJumpTask.wmNavigationController = this;

		// A missing NavigationController makes CanNavigationModeBeUsed false, which turns off the
		// jump, settlement and navigation paths throughout the class, and GetNavigationTaskInit
		// then finishes with OpenMap instead of LandInMap.
		battleController = FindObjectOfType(typeof(PvPFightManager)) as PvPFightManager;
		navigationController = FindObjectOfType(typeof(NavigationController)) as NavigationController;
		if(navigationController != null)
		{
			// Routes every navigation step callback into OnNavigationStepDone, which forwards it
			// to the current navigation task.
			navigationController.onStepDone = OnNavigationStepDone;
		}
		
		// hudAwake creates topUI, minimapController and mapAndMissionsController, which
		// SetHudMapRootActive and the later setup use, so it has to run first.
		hudAwake();
		
		SetHudMapRootActive(false);

		// While the user's flow site is PvP and the PvP flow is in a battle, this behaviour is
		// switched off; the remaining setup below still runs.
		if (InstanceManager.MyUserData != null &&
			InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP &&
			InstanceManager.PvPFlowManager != null &&
			InstanceManager.PvPFlowManager.State == PvPFlowManager.PvPFlowState.BATTLE)
		{
			enabled = false;
		}

		mapManager = InstanceManager.WorldMapManager;
		missionData = InstanceManager.MyUserData.missionData;
		
		UISceneController.Instance.SetPlayerMissionRootZ(100f);

		if(CanNavigationModeBeUsed())
		{
			SetupDefaultUserDataUI();
		}
    }
	
	// ------------------------------------------------------
    protected override void ExtendedStart ()
	{		
		// Flow tasks and the map event listeners are only registered when navigation is usable;
		// ExtendedOnDestroy removes the same three listeners.
		if(CanNavigationModeBeUsed())
		{
			// set and start the current task
			SetupFlowTask(FlowManager.EScene.WorldMapAndNavigation);
			
			// other listeners
			EventManager.Instance.AddEventListener(EventManager.EventName.WorldMapClickOnEnterCity, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.WorldMapGoToNode, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.WorldMapGoToBattle, this);
			
			// setup editor
			isEditorModeEnabled = IsEditorModeEnabled();
			if(isEditorModeEnabled)
			{
				InstanceManager.FlowManager.ForceCurrentScene(FlowManager.EScene.WorldMapAndNavigation);
			}
		}

		// The Init task runs in every case; it waits for the map to be built, sets up the map and
		// ends in LandInMap or OpenMap depending on whether a NavigationController exists.
		SetNavigationTask(ENavigationTask.Init);
	}

	// ------------------------------------------------------
	protected override void ExtendedOnDestroy()
	{
		// Drops the references to scene objects and controllers held by this component.
		hudMapRoot = null;
		minimapController = null;
		uiSceneControllerPrefab = null;
		topPrefab = null;
		topPanel = null;
		topUI = null;
		mapAndMissionsPrefab = null;
		uiCamera = null;
		camera3D = null;
		curtain = null;
		goToBattleEvent = null;
		mapAndMissionsController = null;
		missionData = null;

		// Setting the task to None discards the current task without building a new one, and
		// ClearJump drops the jump event and its outcome flags.
		SetNavigationTask(ENavigationTask.None);
		ClearJump();
		
		// The daily missions auto-flow task is a static on NavigationTaskEndBattle, so it outlives
		// this controller; it is cleared, handed back to the task manager and nulled here so the
		// next scene fetches a fresh one.
		if(NavigationTaskEndBattle.dailyMissionsAutoFlowTask != null)
		{
			NavigationTaskEndBattle.dailyMissionsAutoFlowTask.Clear();
			if(InstanceManager.TaskManager != null)
			{
				InstanceManager.TaskManager.ReturnTask(NavigationTaskEndBattle.dailyMissionsAutoFlowTask);
			}
			NavigationTaskEndBattle.dailyMissionsAutoFlowTask = null;
		}
		
		// Listeners
		if (EventManager.Instance!= null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.WorldMapClickOnEnterCity, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.WorldMapGoToNode, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.WorldMapGoToBattle, this);
		}
	}	

	// Setters
	private void SetMode(EMode _value)
	{
		// Setting the current mode again is ignored, so the Map or Navigation setup below runs
		// once per change.
		if(mode == _value) return;
		
		UISceneController.Instance.ClearBlurFrom3DCurtain();
		mode = _value;
		switch(mode)
		{
			// None hides both the map and the navigation HUD.
			case EMode.None:
				
				CloseMap();
				SetNavigationActive(false);
				SetHudMapRootActive(false);
				break;
				
			// Navigation closes the map before PrepareNavigation, so the camera settings applied
			// by OpenMap are undone first.
			case EMode.Navigation:

				InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.Navigation, null, TutorialFunnel.EChapter.None);
				CloseMap();
				PrepareNavigation();
				break;
				
			// Map mode turns navigation off, opens the map with the default log mode and shows the
			// map HUD with the top bar enabled.
			case EMode.Map:
				
				InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.EnterMap, null, TutorialFunnel.EChapter.None);
				SetNavigationActive(false);
				OpenMap(missionLogModeByDefault);
				SetHudMapRootActive(true);
				topUI.SetTopEnabled(true);
				break;
		}
	}

	/// <summary>
	/// Puts the scene into sailing state: clears any battle left in the fight manager, lets UI
	/// raycasts hit all objects, shows the battle HUD and minimap, hides the map HUD and shows the
	/// top bar without enabling it.
	/// </summary>
	private void PrepareNavigation()
	{
		if(battleController != null)
		{
			battleController.Clear();
		}
		
		if(uiCamera != null) uiCamera.raycastAll = true;
		SetNavigationActive(true);			
		SetHudMapRootActive(false);			
		SetTopUIActive(true);
		topUI.SetTopEnabled(false);
	}

	public void SetMissionLogModeByDefault(EMissionLogMode _value)
	{
		missionLogModeByDefault = _value;
	}

	public bool CanPresentHighlightMission
	{
		get
		{
			return canPresentHightlightMission;
		}
		set
		{
			canPresentHightlightMission = value;
		}
	}
	
	public bool CanNavigationModeBeUsed()
	{
		return (navigationController != null);
	}

	/// <summary>
	/// Handles the three events registered in ExtendedStart. A go-to-node request is acted on only
	/// when a path exists in the current sector; the jump is recorded in the session and on the
	/// server before it starts, so NeedsToResumeJump can pick it up after a reload.
	/// </summary>
	protected override void ExtendedOnCustomEvent (EventManager.EventName _type, CustomEvent _ev)
	{
		switch (_type)
		{
			// go to a node
			case EventManager.EventName.WorldMapGoToNode:
				if(CanNavigationModeBeUsed())
				{
					WorldMapGoToNode evGTN = _ev as WorldMapGoToNode;
					
					if (evGTN != null)
					{
						string currentNodeSku = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
						string destinationNodeSku = evGTN.nodeSku;

						if (CanJumpBetweenNodes(currentNodeSku, destinationNodeSku))
						{
							Session.Instance.SetupJump(currentNodeSku, destinationNodeSku);
							InstanceManager.RequestNetwork.SaveWorldMapJumpStarted(currentNodeSku, destinationNodeSku);
							JumpBetweenNodes(currentNodeSku, destinationNodeSku);
						}
					}
				}
				break;
				
			// enter in a settlement node
			case EventManager.EventName.WorldMapClickOnEnterCity:
				if(CanNavigationModeBeUsed())
				{
					EnterInCurrentSettlement(true);
				}
				break;
				
			// go to battle
			case EventManager.EventName.WorldMapGoToBattle:
				// The map controller is told it is closing before GoToBattle starts the
				// PerformingJump task.
				goToBattleEvent = _ev as WorldMapGoToBattle;
				mapAndMissionsController.Closing();
				GoToBattle ();
				break;
		}
	}

	/// <summary>
	/// A jump needs resuming when the session holds a target node other than the ship's node and a
	/// path still exists, tried first from the recorded origin and then from the current node.
	/// Without such a jump, a pending end battle in the map manager also counts. Example: session A
	/// to D, ship at B, no path from A any more but one from B, so the result is true.
	/// </summary>
	private bool NeedsToResumeJump()
	{
		string nodeSkuToJump = Session.Instance.NodeSkuToJump;
		string currentNodeSku = mapManager.GetShipCurrentNodeSku();
		bool needsToJump = !string.IsNullOrEmpty(nodeSkuToJump) && nodeSkuToJump != currentNodeSku;
		if(needsToJump)
		{
			string nodeFromSku = Session.Instance.NodeSkuFromJump;
			needsToJump = CanJumpBetweenNodes(nodeFromSku, nodeSkuToJump);

			if(!needsToJump)
			{
				needsToJump = CanJumpBetweenNodes(currentNodeSku, nodeSkuToJump);
			}
		}
		
		if(!needsToJump)
		{
			needsToJump = EndBattle_NeedsToBeResumed();
		}
		
		return needsToJump;
	}
	
	/// <summary>
	/// Both skus must be non-empty nodes of the graph for the ship's current sector, and SearchPath
	/// must return at least one node; a node in another sector therefore gives false.
	/// </summary>
	private bool CanJumpBetweenNodes(string _nodeFromSku, string _nodeToSku)
	{
		Graph graph = mapManager.GetGraphBySector(mapManager.GetShipCurrentSectorSku());
		bool canJumpBetweenNodes = !string.IsNullOrEmpty(_nodeFromSku) && 
									graph.ContainsNode(_nodeFromSku) &&
									!string.IsNullOrEmpty(_nodeToSku) &&
									graph.ContainsNode(_nodeToSku);
		
		if(canJumpBetweenNodes)
		{
			List<string> nodes = graph.SearchPath(_nodeFromSku, _nodeToSku, false);
			canJumpBetweenNodes = nodes != null && nodes.Count > 0;
		}
		
		return canJumpBetweenNodes;
	}
	
	/// <summary>
	/// Rebuilds the path and works out how much of it is already covered by locating the ship's
	/// node in it. Example: path A, B, C, D with the ship at C gives 3 edges, 2 covered and next
	/// edge destination D. If the ship's node is not on the path, the search ends one past the last
	/// index and the edge destination falls back to _nodeToSku.
	/// </summary>
	private void JumpBetweenNodes(string _nodeFromSku, string _nodeToSku, bool _resumeEndBattle = false)
	{
		string currentNodeSku = mapManager.GetShipCurrentNodeSku();
		Graph graph = mapManager.GetGraphBySector(mapManager.GetShipCurrentSectorSku());
		startingNode = _nodeFromSku;
		destinationNode = _nodeToSku;
		List<string> nodes = graph.SearchPath(_nodeFromSku, _nodeToSku, false);
		// A path of a single node, from a node to itself, gives 0 edges; an empty path is clamped
		// to 0 as well.
		jumpTotalEdgesToCover = nodes.Count - 1;
		if(jumpTotalEdgesToCover < 0) jumpTotalEdgesToCover = 0;
		jumpEdgesCovered = 0;
		if(jumpTotalEdgesToCover > 0)
		{
			// find index of the current node
			while(jumpEdgesCovered <= jumpTotalEdgesToCover)
			{
				if(nodes[jumpEdgesCovered] == currentNodeSku) break;
				jumpEdgesCovered++;
			}
			
			if(minimapController != null)
			{
				int i;
				int count = nodes.Count;
				if(jumpHazardSkus == null)
				{
					jumpHazardSkus = new List<string>();
				}
				else
				{
					jumpHazardSkus.Clear();
				}
				// Edge i runs from nodes[i-1] to nodes[i], so a path of n nodes gives n-1 hazard
				// entries.
				for(i = 1; i < count; i++)
				{
					jumpHazardSkus.Add(mapManager.GetEdgeHazardSku(nodes[i - 1], nodes[i]));
				}
				// The minimap is shown only once the BattleEnergyAndShoot tutorial has been
				// played.
				MinimapIsVisible = InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.BattleEnergyAndShoot);
				minimapController.SetupJump(_nodeFromSku, _nodeToSku, jumpTotalEdgesToCover, jumpEdgesCovered, jumpHazardSkus);
			}
		}
		
		// calculate edge destination node
		string edgeDestinationSku = (jumpEdgesCovered + 1 < nodes.Count) ? nodes[jumpEdgesCovered + 1] : _nodeToSku;
		
		// perform jump if needed
		if (_resumeEndBattle)
		{
			EndBattle_Resume(currentNodeSku, edgeDestinationSku);
		}
		else if (jumpTotalEdgesToCover <= 0)
		{			
			GoToCurrentNodeInMap();
		}
		else
		{
			PerformJump(edgeDestinationSku);
		}
	}

	/// <summary>
	/// Starts the battle chosen by the go-to-battle event: resets the battle end state, switches
	/// the user data to an offline fight, stores the enemy and the current jump event in the
	/// session and starts the PerformingJump task for that jump event.
	/// </summary>
	private void GoToBattle()
	{
		if (goToBattleEvent != null)
		{
			string playerShipSku = goToBattleEvent.shipSku;
			string enemyAiSku = goToBattleEvent.aiSku;
			battleHasRetreated = false;
			battleVictory = false;
			battleEndInitialStep = NavigationTaskEndBattle.EStep.None;
			battleEndIsResuming = false;
			UserData userData = InstanceManager.MyUserData;
			userData.playOffline = true;
			userData.mode = UserData.EGameMode.FIGHT;
			Session.Instance.SetupBattleEnemy(playerShipSku, enemyAiSku, jumpEvent.EnemyHasToLose);
			Session.Instance.jumpEvent = jumpEvent;
			
			goToBattleEvent = null;
			
			SetNavigationTask(ENavigationTask.PerformingJump);
		}
	}

	// Update
    protected override void ExtendedUpdate ()
	{
    	// The main camera is taken once the map is open and turned off while the map is shown;
    	// CloseMap turns it back on.
    	if(camera3D == null && mode == EMode.Map && mapAndMissionsController.IsOpen() && Camera.main != null)
		{
			// 3D camera
			camera3D = Camera.main;
			if(camera3D != null)
			{
				camera3D.enabled = false;
			}
		}
		
		// Navigation task
		if (navigationTask != null)
		{
			navigationTask.Update();

			// FinishTask is read before SetNavigationTask drops the finished task.
			if (navigationTask.IsReadyToFinish)
			{
				ENavigationTaskFinishTask finishTask = navigationTask.FinishTask;
				SetNavigationTask(ENavigationTask.None);

				switch (finishTask)
				{				
					// land in the map
					case ENavigationTaskFinishTask.LandInMap:

						// After the Init task, a pending jump from the session is consumed with
						// ResetJump and retried from its recorded origin, then from the ship's
						// node. If neither has a path but an end battle is pending, the target
						// becomes the ship's own node, so JumpBetweenNodes resumes the end battle
						// without moving. Without a pending jump nothing happens here, since the
						// Init task has already set Map mode.
						string currentNodeSku = mapManager.GetShipCurrentNodeSku();
						if(NeedsToResumeJump())
						{
							string nodeFromSku = Session.Instance.NodeSkuFromJump;
							string nodeToSku = Session.Instance.NodeSkuToJump;
							Session.Instance.ResetJump();
							
							bool canStillResumeJump = CanJumpBetweenNodes(nodeFromSku, nodeToSku);
							if(!canStillResumeJump)
							{
								nodeFromSku = currentNodeSku;
								canStillResumeJump = CanJumpBetweenNodes(nodeFromSku, nodeToSku);
							}
							
							bool endBattleNeedsToBeResumed = EndBattle_NeedsToBeResumed();
							if(!canStillResumeJump && endBattleNeedsToBeResumed)
							{
								canStillResumeJump = true;
								nodeToSku = currentNodeSku;
							}
							
							if(canStillResumeJump)
							{
								JumpBetweenNodes(nodeFromSku, nodeToSku, endBattleNeedsToBeResumed);
							}
						}
						break;

					case ENavigationTaskFinishTask.OpenMap:
						// set map mode
						SetMode(EMode.Map);
						break;
						
					// A finished edge completes the jump event and then either continues to the
					// next edge or lands on the map.
					case ENavigationTaskFinishTask.FinishJump:
						// complete and propagate the jump event
						CompleteJump();
						
						// go to node in map
						GoToCurrentNodeInMap();
						break;
						
					case ENavigationTaskFinishTask.FinishBattle:
                        // An accepted battle that was not completed, a defeat or a retreat, ends
                        // the jump on the server, finishes any battle tutorial and fades to the
                        // latest hangar. Otherwise the map continues from the ship's node.
                        if (jumpEventAccepted && !jumpEventCompleted)
                        {
                            InstanceManager.RequestNetwork.SaveWorldMapJumpReseted();
                            if (jumpTutorialType != FlowManager.ETutorialType.None)
							{
								InstanceManager.FlowManager.FinishTutorial(jumpTutorialType);
							}
							SetFadeReason(EFadeReason.GoToLatestHangar);
							StartFadeOut(true);
							ClearJump();
						}
						else
						{
							EventManager.Instance.DispatchEvent (EventManager.EventName.ReadyForAFight);
							
							// go to node on the map
							GoToCurrentNodeInMap();
						}
						break;
				}
			}
		}
		
		// update tasks depending on the particular case
		switch (mode)
		{
			case EMode.Navigation:
				if(minimapController != null)
				{
					minimapController.SetProgressPercent(GetNavigationProgressPercent());
				}
				break;
				
			case EMode.Map:
				InstanceManager.FlowManager.UpdateFlowSafe();
				break;
		}
	}

	private void SetModeShipStill(string _nodeSku, bool _setShipAtNode, bool _centerScrollInNode)
	{
		mapAndMissionsController.SetModeShipStill(_nodeSku, _setShipAtNode, _centerScrollInNode);
	}
	
	/// <summary>
	/// Prepares one edge: resets the outcome flags, remembers the edge target and asks the map
	/// manager for the event on this edge. Battle events run the battle task from the event type
	/// instead of starting a navigation task here; if no battle task is available and the error
	/// notifier allows a correction, the event is replaced by an empty one and sailed as plain
	/// navigation. Other event types go straight to the PerformingJump task, and a null event
	/// starts nothing.
	/// </summary>
	private void PerformJump(string _nodeToSku)
	{
		ClearJump();
		jumpCurrentNodeTo = _nodeToSku;
		string currentNodeSku = mapManager.GetShipCurrentNodeSku();
		jumpEvent = mapManager.CalculateJumpEvent(currentNodeSku, _nodeToSku, NeedsToShowResults(_nodeToSku), false);
		WorldMapEventType eventType = null;
		if(jumpEvent != null)
		{
			eventType = jumpEvent.GetEventType();
			switch (eventType.Type)
			{
				case WorldMapEventType.EType.Battle:
				case WorldMapEventType.EType.BattleOrPenalty:
				case WorldMapEventType.EType.BattleAndReward:
				case WorldMapEventType.EType.BattleOrBack:
					Task task = eventType.GetBattleTask(!isEditorModeEnabled);
					if (task == null)
					{
						if (InstanceManager.ErrorNotifier.CanAnErrorBeCorrected())
						{
							jumpEvent.SetEventType(WorldMapEventType.GetNoneEventType(100), true);
							SetNavigationTask(ENavigationTask.PerformingJump);
						}
					}
					else
					{
						task.Perform(null);
					}
					break;

				default:
					SetNavigationTask(ENavigationTask.PerformingJump);
					break;
			}
		}
	}
	
	// To prevent multiple objectives data requests, only the last one receives the data indicator
	private bool NeedsToShowResults(string _nodeToSku)
	{
		bool needsToShowResults = true;
		
		if(InstanceManager.Config.UseConcisePlunderInPvE())
		{
			if(InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.ExtraPlunder))
			{
				needsToShowResults = destinationNode == _nodeToSku;
			}
		}
		
		return needsToShowResults;
	}
	
	/// <summary>
	/// The main mission step tied to the current event's edge, or None when there is no main
	/// mission or no jump event.
	/// </summary>
	private Mission.EStep GetMissionEStep()
	{
		Mission.EStep step = Mission.EStep.None;
		Mission mission = missionData.GetMainMission();
		if(mission != null && mission.Type == Mission.EType.Main)
		{
			if(jumpEvent != null)
			{
				step = mission.GetStepFromEdge(jumpEvent.NodeFromSku, jumpEvent.NodeToSku);
			}
		}
		return step;
	}
	
	private FlowManager.ETutorialType GetJumpTutorialType(bool _atBattleStart)
	{
		FlowManager.ETutorialType tutorialType = InstanceManager.FlowManager.GetBattleTutorialTypeToStart(true, GetMissionEStep(), _atBattleStart);
		return tutorialType;
	}

	/// <summary>
	/// Runs only when the event asks for completion, and passes the outcome flags, the retreat
	/// flag, the jump endpoints and the rooms destroyed in battle to the event and to the flow
	/// manager.
	/// </summary>
	private void CompleteJump()
	{
		if(jumpEvent != null && jumpEvent.NeedsToCompleteJump)
		{
			jumpEvent.CompleteJump(jumpEventAccepted, jumpEventSuccess, jumpEventCompleted, battleHasRetreated, startingNode, destinationNode, battleController.Stats_RoomsDestroyedByUserCount);
			InstanceManager.FlowManager.NotifyEndJump(jumpEventAccepted, jumpEventSuccess, jumpEventCompleted, battleHasRetreated);
		}
	}

	/// <summary>
	/// Resets per-edge state only; destinationNode, startingNode and the edge counters survive so a
	/// multi-edge jump can continue.
	/// </summary>
	private void ClearJump()
	{
		jumpEvent = null;
		jumpEventAccepted = false;
		jumpEventCompleted = false;
		jumpEventSuccess = false;
		jumpTutorialType = FlowManager.ETutorialType.None;
		jumpCurrentNodeTo = null;
	}

	/// <summary>
	/// Marks the event accepted and starts the battle with the tutorial settings for this edge.
	/// When the ExtraPlunder tutorial is due to start later in this battle, its actor is treated as
	/// already played and flagged as cleaning. EndBattle_Resume passes false for the navigation
	/// controller and derives the server flag from the persisted step.
	/// </summary>
	private void StartJumpBattle(bool _notifyNavigationController = true, bool _notifyServer = true)
	{
		jumpEventAccepted = true;

		PvPFightManager.ETutorialType pvpTutorialType = PvPFightManager.ETutorialType.None;
		FlowManager flowManager = InstanceManager.FlowManager;
		bool isSpecialRoomActorPlayed = flowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.BattleSpecialRoom);
		bool isExtraPlunderActorPlayed = flowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.ExtraPlunder);
		bool isExtraPlunderActorCleaning = false;
		bool isRetreatButtonEnabled = flowManager.IsRetreatButtonEnabled();
		
		jumpTutorialType = GetJumpTutorialType(true);
		pvpTutorialType = flowManager.FlowBattleTutorialTypeToPvPTutorialType(jumpTutorialType);
		
		if(flowManager.NeedsBattleTutorialTypeToStart(FlowManager.ETutorialType.ExtraPlunder, true, GetMissionEStep(), false))
		{
			isExtraPlunderActorPlayed = true;
			isExtraPlunderActorCleaning = true;
		}
		
		if(jumpTutorialType != FlowManager.ETutorialType.None)
		{
			InstanceManager.FlowManager.StartTutorial(jumpTutorialType);
		}
		
		MinimapIsVisible = false;
		if(_notifyNavigationController)
		{
			navigationController.StartBattle(isSpecialRoomActorPlayed, isExtraPlunderActorPlayed, isExtraPlunderActorCleaning, isRetreatButtonEnabled, pvpTutorialType);
		}
		
		if(_notifyServer)
		{
			jumpEvent.NotifyStartJumpToServer();
		}
	}

	/// <summary>
	/// The encounter uses a special photo when the main mission has a boss goal whose destination
	/// node is this edge's target, and a hazard only when hazards are enabled in the config.
	/// </summary>
	private void PrepareJumpToEncounter(bool _front, float _transitionTime)
	{
		bool photoIsSpecial = false;
		if(missionData != null)
		{
			Mission m = missionData.GetMainMission();
			if(m != null && m.Goal != null && m.Goal.Type == MissionGoal.EType.Boss && jumpCurrentNodeTo == m.NodeDestinationSku)
			{
				photoIsSpecial = true;
			}
		}
		
		string hazardSku = null;
		if (InstanceManager.Config.UseHazards())
		{
			if(jumpEvent != null)
			{
				hazardSku = jumpEvent.HazardSku;
			}
		}
		
		navigationController.PrepareToEncounter(_front, Session.Instance.ShipSku, Session.Instance.AiSku, _transitionTime, photoIsSpecial, hazardSku, Session.Instance.IsLoser);
	}
	
	/// <summary>
	/// Marks the event completed and completes it before the encounter is dismissed. With
	/// _immediate the step callback is fired synchronously, so the running task advances without
	/// waiting for the navigation controller.
	/// </summary>
	private void DismissJumpEncounter(float _transitionTime, bool _callWhenDone, bool _immediate = false)
	{
		jumpEventCompleted = true;
		CompleteJump();
		
		navigationController.DismissEncounter(_transitionTime, _callWhenDone);
		if(_immediate)
		{
			OnNavigationStepDone();
		}
	}	

	/// <summary>
	/// Wreck always uses a 10 second transition whatever _transitionTime is; intro types other than
	/// Stop and Wreck do nothing.
	/// </summary>
	private void PrepareJumpPause(EIntroType _introType, float _transitionTime)
	{
		switch(_introType)
		{
			case EIntroType.Stop :
				navigationController.PrepareToStop(_transitionTime);
				break;
				
			case EIntroType.Wreck :
				navigationController.PrepareToWreck(10f);
				break;
		}
	}
	
	/// <summary>
	/// Completes the event before the pause is dismissed; only Stop and Wreck have a dismiss
	/// animation.
	/// </summary>
	private void DismissJumpPause(EIntroType _introType)
	{
		jumpEventCompleted = true;
		CompleteJump();
		
		switch(_introType)
		{
			case EIntroType.Stop :
				navigationController.DismissStop(5f);
				break;
				
			case EIntroType.Wreck :
				navigationController.DismissWreck();
				break;
		}
	}
	
	/// <summary>
	/// Called by SpeechJumpExploreTask once its reward speech ends, to record the explore event as
	/// accepted and completed.
	/// </summary>
	public void PerformJumpExplore()
	{
		jumpEventAccepted = true;
		jumpEventCompleted = true;
		CompleteJump();
	}
	
	/// <summary>
	/// Sku of the enemy actually used by the current event type, or null when there is no event or
	/// no type.
	/// </summary>
	private string GetJumpEnemySku()
	{
		string jumpEnemySku = null;
		
		if(jumpEvent != null)
		{
			WorldMapEventType eventType = jumpEvent.GetEventType();
			if(eventType != null)
			{
				jumpEnemySku = eventType.EnemyShipSkuUsed;
			}
		}
		
		return jumpEnemySku;
	}
	
	/// <summary>
	/// Resolves the enemy in three lookups: the enemy definition, then its ship sku, then ShipData
	/// loaded from that sku. Any missing link logs an error and returns null.
	/// </summary>
	private ShipData GetJumpEnemyShip()
	{
		string eSku = GetJumpEnemySku();
		if(string.IsNullOrEmpty(eSku))
		{
			LogError("Sku of the enemy of this jump can't be empty.");
		}
		else
		{
			DefinitionNode enemyDef = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", eSku);
			if(enemyDef == null)
			{
				LogError("No enemy ship definition found for sku " + eSku);
			}
			else
			{
				RulesManager rulesMgr = RulesManager.Instance;
				string enemyShipSku = rulesMgr.GetEnemyShipShipSku(enemyDef);
				if(string.IsNullOrEmpty(enemyShipSku))
				{
					LogError("Empty ship sku in enemy ship definition for sku " + eSku);
				}
				else
				{
					ShipData enemyShip = new ShipData();
					enemyShip.LoadDataFromSku(enemyShipSku, true);
					return enemyShip;
				}
			}
		}
		
		return null;		
	}
	
	private int GetJumpEnemyLevelId()
	{
		int levelId = 0;
		
		string eSku = GetJumpEnemySku();
		if(string.IsNullOrEmpty(eSku))
		{
			LogError("Sku of the enemy of this jump can't be empty.");
		}
		else
		{
			DefinitionNode enemyDef = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", eSku);
			if(enemyDef == null)
			{
				LogError("No enemy ship definition found for sku " + eSku);
			}
			else
			{
				RulesManager rulesMgr = RulesManager.Instance;
				string enemyShipSku = rulesMgr.GetEnemyShipShipSku(enemyDef);
				if(string.IsNullOrEmpty(enemyShipSku))
				{
					LogError("Empty ship sku in enemy ship definition for sku " + eSku);
				}
				else
				{
					enemyDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", enemyShipSku);
					if(enemyDef == null)
					{
						LogError("No definition found for ship sku " + enemyShipSku);
					}
					else
					{
						levelId = rulesMgr.GetShipLevelId(enemyDef);
					}
				}
			}
		}
		
		return levelId;
	}

	// Map Methods ===========================================================================
	public void OpenMap(EMissionLogMode _mode = EMissionLogMode.Default)
	{
		if(uiCamera != null)
		{
			uiCamera.raycastAll = false;
			if(uiCamera.GetComponent<Camera>() != null)
			{
				uiCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.SolidColor;
			}
		}

		bool autoOpenEnabled = InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachTavern);
		switch(_mode)
		{
			case EMissionLogMode.Open:
				autoOpenEnabled = true;
				break;
				
			case EMissionLogMode.Closed:
				autoOpenEnabled = false;
				break;
		}

		mapAndMissionsController.Open(autoOpenEnabled, true);
		SetModeShipStill(mapManager.GetShipCurrentNodeSku(), true, true);
	}
	
	/// <summary>
	/// Plays the lost side mission animation over the current view: the UI panel is raised,
	/// raycasts through all objects are turned off and the camera stops clearing, so the scene
	/// below stays visible. In navigation mode the map HUD is shown for the animation; _onDone is
	/// handed to the map controller.
	/// </summary>
	private void PresentSideMissionLost(int _serverId, EventDelegate.Callback _onDone)
	{
		// Avoid buttons to be clickable
		if (uiCamera != null)
		{
			UIPanel uiPanel = uiCamera.transform.parent.GetComponent<UIPanel>();
			if(uiPanel != null)
			{
				uiPanel.depth = 2;
			}
			uiCamera.raycastAll = false;
            if (uiCamera.GetComponent<Camera>() != null)
            {
                uiCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
            }
        }

		if(mode == EMode.Navigation)
		{
			SetHudMapRootActive(true);
		}
		
		if (topUI != null)
		{
			topUI.SetDangerLevelIsVisible(true);
		}
		
		mapAndMissionsController.SideMissionLost_PlayAnim(_serverId, _onDone);
	}

	/// <summary>
	/// Undoes OpenMap: the UI camera clears only depth again and the 3D camera is re-enabled.
	/// </summary>
	public void CloseMap ()
	{
		if(uiCamera != null && uiCamera.GetComponent<Camera>() != null)
		{
			uiCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
		}
		
		if(camera3D != null)
		{
			camera3D.enabled = true;
		}
		
		mapAndMissionsController.Close ();
	}
	
	/// <summary>
	/// The settlement change happens in OnEndFadeOut after the fade, and the stored flag tells it
	/// whether to notify the server. In map mode the map is told it is closing.
	/// </summary>
	private void EnterInCurrentSettlement(bool _notifyServer)
	{
		MapNotifyToServerWhenEnteringInSettlement = _notifyServer;
		SetFadeReason(EFadeReason.GoToSettlement);
		StartFadeOut(true);
		
		if(mode == EMode.Map)
		{
			mapAndMissionsController.Closing();
		}
	}
	
	/// <summary>
	/// The sector change also waits for OnEndFadeOut, which calls GoToWorldMapAndNavigation on the
	/// flow manager.
	/// </summary>
	private void ChangeSectors()
	{
		SetFadeReason(EFadeReason.ChangeSectors);
		StartFadeOut(true);
	}

	/// <summary>
	/// Called after each edge. The edge counter advances and resets when the path is done; for 3
	/// edges it goes to 1, then 2, and on reaching 3 both reset to 0. The branches pick, in order:
	/// entering a settlement, changing sector, staying on the open map, opening the map at the
	/// destination, or performing the next edge toward destinationNode.
	/// </summary>
	private void GoToCurrentNodeInMap()
	{
		if(jumpTotalEdgesToCover > 0)
		{
			jumpEdgesCovered++;
			if(jumpEdgesCovered >= jumpTotalEdgesToCover)
			{
				jumpTotalEdgesToCover = 0;
				jumpEdgesCovered = 0;
			}
		}
		
		if(jumpTutorialType != FlowManager.ETutorialType.None)
		{
			InstanceManager.FlowManager.FinishTutorial(jumpTutorialType);
		}
		
		// A turnaround clears destinationNode, which sends the ship to the map instead of on to
		// the next edge.
		if(jumpEvent != null && jumpEvent.NeedsToTurnAroundToStartingNode())
		{
			destinationNode = null;
		}
		
		// Read before ClearJump nulls jumpEvent.
		bool evNeedsToEnterInSettlement = jumpEvent != null && jumpEvent.NeedsToEnterInSettlement;
		ClearJump();
		
		string shipCurrentNodeSku = mapManager.GetShipCurrentNodeSku();
		bool setAsJumpingCompleted = true;
		if(evNeedsToEnterInSettlement)
		{
			// as we don't want the map to be opened we enter directly here in the settlement
			EnterInCurrentSettlement(false);
		}
		else if(mapManager.GetSectorSkuOfNode(shipCurrentNodeSku) != mapAndMissionsController.GetSectorSku())
		{
			ChangeSectors();
		}
		else if(mode == EMode.Map)
		{
			SetModeShipStill(shipCurrentNodeSku, true, true);
		}
		else if(destinationNode == null || shipCurrentNodeSku == destinationNode)
		{
			SetMode(EMode.Map);
		}
		else
		{
			// nodes[0] is the ship's node, so nodes[1] is the next hop.
			setAsJumpingCompleted = false;
			PrepareNavigation();
			Graph graph = mapManager.GetGraphBySector(mapManager.GetShipCurrentSectorSku());
			List<string> nodes = graph.SearchPath(shipCurrentNodeSku, destinationNode, false);
			PerformJump(nodes[1]);
		}
		
		// The server jump record is reset unless another edge was just started.
		if(setAsJumpingCompleted)
		{
			InstanceManager.RequestNetwork.SaveWorldMapJumpReseted();
		}
	}

	// World Map and Navigation methods ==============================================	
	public static EIntroType SkuToEIntroType(string _value)
	{
		int ind = introTypeSkus.IndexOf(_value);
		return (EIntroType)((ind == -1) ? 0 : ind);
	}
	
	/// <summary>
	/// Out-of-range values fall back to the sku at index 0.
	/// </summary>
	public static string EIntroTypeToSku(EIntroType _type)
	{
		int ind = (int)_type;
		return (ind < 0 || ind >= introTypeSkus.Count) ? EIntroTypeToSku(EIntroType.None) : introTypeSkus[ind];
	}
	
	/// <summary>
	/// The first call starts the intro navigation. Later calls, once the first step callback has
	/// marked the intro played, call OnNavigationStepDone straight away so the current task moves
	/// on. Calls made while the intro is still running do nothing.
	/// </summary>
	public void StartNavigate()
	{
		if(CanNavigationModeBeUsed())
		{
			SetMode(EMode.Navigation);
			if (hasNavigateIntroBeenPlayed)
			{
				// Camera was still not ready, so the first time is necessary to continue the flow
				OnNavigationStepDone();
			}
			else if (!isNavigateIntroOn)
			{
				isNavigateIntroOn = true;
				navigationController.Navigate(0f, true, -1f);
			}
		}
	}	
	
	// Navigation Task
	private void SetNavigationTask(ENavigationTask _value)
	{
		if(navigationTask != null)
		{
			ReturnNavigationTask(navigationTask);
			navigationTask = null;
		}

		switch(_value)
		{
			case ENavigationTask.Init:
				navigationTask = GetNavigationTaskInit();
				break;

			case ENavigationTask.EnteringInSector:
				navigationTask = GetNavigationTaskEnteringInSector();
				break;
			
			case ENavigationTask.PerformingJump:
				navigationTask = GetNavigationTaskPerformingJump(jumpEvent);
				break;
			
			case ENavigationTask.BattleVictory:
				navigationTask = GetNavigationTaskEndBattle(true, battleEndInitialStep, battleEndIsResuming,
					jumpEvent != null && jumpEvent.ShowResultsScreen);
				break;
				
			case ENavigationTask.BattleDefeat:
				navigationTask = GetNavigationTaskEndBattle(false, battleEndInitialStep, battleEndIsResuming,
					jumpEvent != null && jumpEvent.ShowResultsScreen);
				break;
				
			case ENavigationTask.BattleRetreat:
				navigationTask = GetNavigationTaskRetreatBattle(battleEndIsResuming);
				break;
		}

		if(navigationTask != null)
		{
			navigationTask.Start();
		}
	}
	
	/// <summary>
	/// Ends in LandInMap when a NavigationController exists, otherwise in OpenMap.
	/// </summary>
	private NavigationTask GetNavigationTaskInit()
	{
		NavigationTask task = new NavigationTaskInit();
		task.FinishTask = (navigationController == null) ? ENavigationTaskFinishTask.OpenMap : ENavigationTaskFinishTask.LandInMap;
		return task;
	}
	
	private NavigationTask GetNavigationTaskEnteringInSector()
	{
		NavigationTask task = GetNavigationTaskNavigate(0f);
		task.FinishTask = ENavigationTaskFinishTask.OpenMap;
		return task;
	}
	
	/// <summary>
	/// Takes the intro from the speech definition of the event type, then overrides it where the
	/// event type needs one. No event always navigates and counts as a won jump; battle events
	/// default to a rear encounter unless the speech asks for an encounter or a trap; explore
	/// defaults to a stop unless it asks for a stop, wreck or encounter. Any other combination
	/// leaves task null.
	/// </summary>
	private NavigationTask GetNavigationTaskPerformingJump(WorldMapEvent _event)
	{
		NavigationTask task = null;
		if(_event != null)
		{
			WorldMapEventType eventType = _event.GetEventType();
			EIntroType introType = EIntroType.None;
			string speechSku = eventType.GetSpeechSku();
			if(!string.IsNullOrEmpty(speechSku))
			{
				DefinitionNode speechDef = DefinitionsManager.Instance.GetDefinition(speechSku);
				if(speechDef != null)
				{
					string introTypeSku = RulesManager.Instance.GetIntroType(speechDef);
					introType = SkuToEIntroType(introTypeSku);
				}
			}
			
			if(eventType != null)
			{
				switch(eventType.Type)
				{
					case WorldMapEventType.EType.None:
						jumpEventAccepted = true;
						jumpEventCompleted = true;
						jumpEventSuccess = true;
						introType = EIntroType.Navigate;
						break;
						
					case WorldMapEventType.EType.Battle:
					case WorldMapEventType.EType.BattleOrPenalty:
					case WorldMapEventType.EType.BattleAndReward:
					case WorldMapEventType.EType.BattleOrBack:
						if(introType != EIntroType.EncounterFront && introType != EIntroType.EncounterRear &&
							introType != EIntroType.TrapStop && introType != EIntroType.TrapWreck)
						{
							introType = EIntroType.EncounterRear;
						}
						break;
						
					case WorldMapEventType.EType.Explore:
						if(introType != EIntroType.Stop && introType != EIntroType.Wreck &&
							introType != EIntroType.EncounterFront && introType != EIntroType.EncounterRear)
						{
							introType = EIntroType.Stop;
						}
						break;
				}
				
				SpeechJumpTask speechJumpTask = GetSpeechJumpBattleTask(eventType);
				
				switch(introType)
				{
					case EIntroType.Navigate:
						task = GetNavigationTaskNavigate(2f);
						break;
						
					case EIntroType.EncounterFront:
					case EIntroType.EncounterRear:
						// An explore event with an encounter intro stops first and plays the
						// presentation through a battle speech, which always answers yes. It then
						// runs an encounter that may not start a battle and whose speech begins at
						// page 2 of the event's speech.
						if(eventType.Type == WorldMapEventType.EType.Explore)
						{
							string enemySku = eventType.enemyShipSku;
							if(string.IsNullOrEmpty(enemySku))
							{
								LogError("Enemy sku can't be empty in an Explore event with " + introType + " intro in speech sku " + speechSku);
							}
							else
							{
								DefinitionNode enemyDef = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", enemySku);
								if(enemyDef == null)
								{
									LogError("Enemy sku " + enemySku + " not found in rules in speech sku " + speechSku);
								}
								else
								{
									Session.Instance.SetupBattleEnemy(enemySku, RulesManager.Instance.GetEnemyShipAISku(enemyDef), false);
									Task presentationTask = eventType.GetPresentationTask();
									SpeechJumpTask battleSpeechJumpTask = new SpeechJumpBattleTask();
									battleSpeechJumpTask.SetSpeechTask(presentationTask, false);
									speechJumpTask.SetSpeechStartAtPage(RulesManager.ESpeechPage.P2);
									task = GetNavigationTaskPause(EIntroType.Stop, GetNavigationTaskEncounter(false, speechJumpTask, false, false, false, false), battleSpeechJumpTask);
								}
							}
						}
						else
						{
							task = GetNavigationTaskEncounterFromEventType(introType == EIntroType.EncounterFront, eventType, true, true);
						}
						break;
						
					case EIntroType.Stop:
					case EIntroType.Wreck:
						task = GetNavigationTaskPause(introType, null, speechJumpTask);
						break;
						
					// A trap stops or wrecks first and, once the pause's speech is accepted, runs
					// an encounter without speech, which therefore resolves straight to battle.
					case EIntroType.TrapStop:
					case EIntroType.TrapWreck:
						EIntroType pauseIntroType = (introType == EIntroType.TrapStop) ? EIntroType.Stop : EIntroType.Wreck;
						task = GetNavigationTaskPause(pauseIntroType, GetNavigationTaskEncounterFromEventType(false, eventType, false, false), speechJumpTask);
						break;
				}
				
				if(task != null)
				{
					// Every jump task reports FinishJump, which ExtendedUpdate handles by
					// completing the jump and moving on.
					task.FinishTask = ENavigationTaskFinishTask.FinishJump;
				}
			}
		}
		
		return task;
	}
	
	/// <summary>
	/// The countdown only begins after the first step callback, so a duration of 0 finishes on the
	/// first Update after that callback.
	/// </summary>
	private NavigationTaskNavigate GetNavigationTaskNavigate(float _duration)
	{
		NavigationTaskNavigate task = new NavigationTaskNavigate();
		task.Duration = _duration;
		return task;
	}
	
	/// <summary>
	/// Without speech the encounter has no question to answer and resolves straight to battle; a
	/// BattleOrBack event is set to dismiss immediately.
	/// </summary>
	private NavigationTaskEncounter GetNavigationTaskEncounterFromEventType(bool _front, WorldMapEventType _eventType, bool _showSpeech, bool _startsWithNavigate)
	{
		SpeechJumpTask speechJumpTask = null;
		bool immediateDismiss = false;
		if(_eventType != null && _showSpeech)
		{
			speechJumpTask = GetSpeechJumpBattleTask(_eventType);
			immediateDismiss = _eventType.Type == WorldMapEventType.EType.BattleOrBack;
		}
		
		return GetNavigationTaskEncounter(_front, speechJumpTask, _startsWithNavigate, immediateDismiss, true, true);
	}
	
	private NavigationTaskEncounter GetNavigationTaskEncounter(bool _front, SpeechJumpTask _jumpTask, bool _startsWithNavigate, bool _immediateDismiss, bool _waitForDismiss, bool _battleIsAllowed = true)
	{
		NavigationTaskEncounter task = new NavigationTaskEncounter();
		task.Setup(_front, _jumpTask, _startsWithNavigate, _immediateDismiss, _waitForDismiss, _battleIsAllowed);
		return task;
	}
	
	private NavigationTaskPause GetNavigationTaskPause(EIntroType _introType, NavigationTask _action, SpeechJumpTask _jumpTask)
	{
		NavigationTaskPause task = new NavigationTaskPause();
		task.Setup(_introType, _jumpTask, _action);
		return task;
	}
	
	/// <summary>
	/// Both end battle builders report FinishBattle, which ExtendedUpdate uses to decide between
	/// the hangar and the map.
	/// </summary>
	private NavigationTaskEndBattle GetNavigationTaskEndBattle(bool _victory, NavigationTaskEndBattle.EStep _initialStep, bool _isResuming, bool _showResults)
	{
		NavigationTaskEndBattle task = new NavigationTaskEndBattle();
		task.Setup(_initialStep, _victory, _isResuming, _showResults);
		task.FinishTask = ENavigationTaskFinishTask.FinishBattle;
		return task;
	}
	
	/// <summary>
	/// A retreat starts at ResultsAccepted as a defeat without results, so it records the outcome,
	/// completes the jump and goes on to mission notices.
	/// </summary>
	private NavigationTaskEndBattle GetNavigationTaskRetreatBattle(bool _isResuming)
	{
		NavigationTaskEndBattle task = new NavigationTaskEndBattle();
		task.Setup(NavigationTaskEndBattle.EStep.ResultsAccepted, false, _isResuming, false);
		task.FinishTask = ENavigationTaskFinishTask.FinishBattle;
		return task;
	}
	
	private void ReturnNavigationTask(NavigationTask _value)
	{
	}
	
	/// <summary>
	/// Battle, BattleOrPenalty and Explore get their own answer handling; every other type uses the
	/// base task, which records the answer as given.
	/// </summary>
	private SpeechJumpTask GetSpeechJumpBattleTask(WorldMapEventType _eventType)
	{
		SpeechJumpTask speechJumpTask = null;
		switch(_eventType.Type)
		{
			case WorldMapEventType.EType.Battle:
				speechJumpTask = new SpeechJumpBattleTask();
				break;
				
			case WorldMapEventType.EType.BattleOrPenalty:
				speechJumpTask = new SpeechJumpBattleOrPenaltyTask();
				break;
				
			case WorldMapEventType.EType.Explore:
				speechJumpTask = new SpeechJumpExploreTask();
				break;
				
			default:
				speechJumpTask = new SpeechJumpTask();
				break;
		}
		
		if(speechJumpTask != null)
		{
			speechJumpTask.SetEventType(_eventType);
		}
		
		return speechJumpTask;
	}
	
	/// <summary>
	/// Stores the initial step and resume flag before SetNavigationTask reads them to build the end
	/// battle task.
	/// </summary>
	private void SetNavigationEndBattleResult(bool _victory, NavigationTaskEndBattle.EStep _initialStep, bool _isResuming)
	{
		battleEndInitialStep = _initialStep;
		battleEndIsResuming = _isResuming;
		ENavigationTask task = _victory ? ENavigationTask.BattleVictory : ENavigationTask.BattleDefeat;
		SetNavigationTask(task);
	}
	
	private void SetNavigationEndBattleRetreat(bool _isResuming)
	{
		battleEndInitialStep = NavigationTaskEndBattle.EStep.ShowingResultsPopup;
		battleEndIsResuming = _isResuming;
		SetNavigationTask(ENavigationTask.BattleRetreat);
	}
	
	/// <summary>
	/// Turning navigation off also clears the battle. The minimap is shown only when the
	/// BattleEnergyAndShoot tutorial has been played and the current task does not finish by
	/// landing on the map, which keeps it hidden during the Init task.
	/// </summary>
	private void SetNavigationActive(bool _value)
	{
		if(!_value && battleController != null)
		{
			battleController.Clear();
		}
		
		ExternalViewUI hud = GetBattleHud();
		if(hud != null)
		{
			NGUITools.SetActiveSelf(hud.gameObject, _value);
		}
		
		if(minimapController != null)
		{
			if(_value)
			{
				if(!InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.BattleEnergyAndShoot)
					|| (navigationTask != null && navigationTask.FinishTask == ENavigationTaskFinishTask.LandInMap))
				{
					_value = false;
				}
			}
			MinimapIsVisible = _value;
		}
	}
	
	public void OnNavigationStepDone()
	{
		if (!hasNavigateIntroBeenPlayed)
		{
			hasNavigateIntroBeenPlayed = true;
		}
		
		if (navigationTask != null)
		{
			navigationTask.OnStepDone();
		}
	}
	
	/// <summary>
	/// Covered edges count in full, and the current task's percent adds its share of one edge.
	/// Example: 4 edges, 1 covered, task at 50% gives 25 + 12.5 = 37.5, returned as 37. The result
	/// is clamped to 0 to 100.
	/// </summary>
	public int GetNavigationProgressPercent()
	{
		float percent = 0f;
		
		if(jumpTotalEdgesToCover > 0)
		{
			percent = (jumpEdgesCovered * 100f) / jumpTotalEdgesToCover;
			if(navigationTask != null && mode == EMode.Navigation)
			{
				float incrementPercent = navigationTask.GetProgressPercent();
				float edgePercentIncrement = (incrementPercent) / jumpTotalEdgesToCover;
				percent += edgePercentIncrement;
			}
		}
		
		if(percent < 0f)
		{
			percent = 0f;
		}
		else if (percent > 100f)
		{
			percent = 100f;
		}
		
		return (int)percent;
	}	
	
	// Battle End
	private bool Battle_NeedsToShowExtraPlunder()
	{
		return InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.ExtraPlunder) ||
				GetJumpTutorialType(false) == FlowManager.ETutorialType.ExtraPlunder;
	}
	
	private bool Battle_NeedsToShowExtraPlunderTutorial()
	{
		return GetJumpTutorialType(false) == FlowManager.ETutorialType.ExtraPlunder;
	}

	/// <summary>
	/// A retreat always counts as a defeat. Only a victory stores end battle state, at the first
	/// results step, so only won battles can be resumed.
	/// </summary>
	public void Battle_NotifyIsOver(bool _victory, bool _hasRetreated)
	{
		if(_hasRetreated)
		{
			_victory = false;
		}

		// metrics
		InstanceManager.MetricsManager.parameters.BattleFinished(false, _victory);

		battleVictory = _victory;
		battleHasRetreated = _hasRetreated;
		
		if(battleVictory)
		{
			EndBattle_Save(NavigationTaskEndBattle.INITIAL_STEP_SKU);
		}
	}
	
	/// <summary>
	/// Starts the end battle task at the results popup with the outcome stored by
	/// Battle_NotifyIsOver.
	/// </summary>
	public void Battle_ShowResults()
	{
		SetNavigationEndBattleResult(battleVictory, NavigationTaskEndBattle.EStep.ShowingResultsPopup, battleEndIsResuming);
	}
	
	/// <summary>
	/// Forwards the collected reward to the running end battle task, which has to be the current
	/// task here.
	/// </summary>
	public void Battle_NotifyRewardCollected()
	{
		if(navigationTask != null)
		{
			NavigationTaskEndBattle taskEndBattle = (NavigationTaskEndBattle)navigationTask;
			if(taskEndBattle != null)
			{
				taskEndBattle.OnRewardCollected();
			}
		}
	}
	
	/// <summary>
	/// A retreat replaces the task with the retreat end battle; otherwise the closing of the
	/// results popup is forwarded to the end battle task. After a victory the navigation controller
	/// also finishes the battle.
	/// </summary>
	public void Battle_NotifyResultsIsOver()
	{
		SetTopUIActive(true);
		
		if(battleHasRetreated)
		{
			SetNavigationEndBattleRetreat(false);

			// metrics
			InstanceManager.MetricsManager.parameters.BattleFinished(false, false);
		}
		else
		{
			if(navigationTask != null)
			{
				if(navigationTask is NavigationTaskEndBattle)
				{
					NavigationTaskEndBattle taskEndBattle = navigationTask as NavigationTaskEndBattle;
					if(taskEndBattle != null)
					{
						taskEndBattle.OnResultsPopupClosed();
					}
				}
			}
		}
		
		if(battleVictory)
		{
			navigationController.FinishBattle();
		}
	}
	
	/// <summary>
	/// Only with resume enabled: stores the step, enemy sku, event type, reward, speech and the
	/// ship's current HP in the map manager. An unknown step, or a missing enemy or event type sku,
	/// logs an error and stores nothing.
	/// </summary>
	private void EndBattle_Save(string _stepSku)
	{
		if(InstanceManager.Config.UseResumeEndBattle())
		{
			NavigationTaskEndBattle.EStep step = NavigationTaskEndBattle.SkuToEStep(_stepSku);
			if(step == NavigationTaskEndBattle.EStep.None)
			{
				LogError("ERROR when storing End Battle status: step " + _stepSku + " is not a valid step.");
			}
			else
			{
				string enemySku = GetJumpEnemySku();
				string reward = null;
				string speechContext = null;
				string eventTypeSku = null;
				if(jumpEvent != null)
				{
					WorldMapEventType eventType = jumpEvent.GetEventType();
					if(eventType != null)
					{
						eventTypeSku = WorldMapEventType.ETypeToSku(eventType.Type);
						reward = eventType.OutcomeRawTransaction;
						speechContext = eventType.GetSpeechSku();
					}
				}
				
				if(!string.IsNullOrEmpty(enemySku) && !string.IsNullOrEmpty(eventTypeSku))
				{
					int hp = InstanceManager.MyUserData.currentShip.currentHP;
					mapManager.EndBattle_Setup(_stepSku, enemySku, eventTypeSku, reward, speechContext, hp);
				}
				else
				{
					if(string.IsNullOrEmpty(enemySku))
					{
						LogError("ERROR when storing End Battle status: enemySku can't be empty.");
					}
					
					if(string.IsNullOrEmpty(eventTypeSku))
					{
						LogError("ERROR when storing End Battle status: _eventTypeSku can't be empty.");
					}
				}
			}
		}
	}
	
	private void EndBattle_SaveStep(string _stepSku)
	{
		if(InstanceManager.Config.UseResumeEndBattle())
		{
			mapManager.EndBattleStepSku = _stepSku;
		}
	}
	
	private void EndBattle_Reset()
	{
		if(InstanceManager.Config.UseResumeEndBattle())
		{
			mapManager.EndBattle_Reset();
		}
	}
	
	private bool EndBattle_NeedsToBeResumed()
	{
		return mapManager.EndBattle_NeedsToBeResumed();
	}
	
	/// <summary>
	/// Resumes a saved end battle when resume is enabled and the stored HP is above 0. The stored
	/// step is moved to a point that can be re-entered: a waiting results popup becomes
	/// ResultsAccepted and the two cleanup steps become ShowingSideMissionsCompleted, while an
	/// unknown step or a missing enemy goes to Done. The jump event is rebuilt with a battle event
	/// type from the stored data, and the end battle task starts as a resumed victory, since only
	/// victories are saved.
	/// </summary>
	private void EndBattle_Resume(string _nodeFromSku, string _nodeToSku)
	{
		int hp = mapManager.EndBattleHp;
		bool canBeResumed = InstanceManager.Config.UseResumeEndBattle() && hp > 0;
		InstanceManager.RequestNetwork.DebugAction("pve_resumeEndBattle", (Dictionary<string, string>)null);
		if(canBeResumed)
		{
			InstanceManager.MyUserData.currentShip.SetHP(hp, false);
			if(navigationController != null)
			{
				navigationController.UpdatePlayerShipHp();
			}
			
			string stepSku = mapManager.EndBattleStepSku;
			NavigationTaskEndBattle.EStep step = NavigationTaskEndBattle.SkuToEStep(stepSku);
			string enemySku = mapManager.EndBattleEnemySku;
			string eventTypeSku = mapManager.EndBattleEventTypeSku;
			string reward = mapManager.EndBattleReward;
			string speechContext = mapManager.EndBattleSpeechContext;
			WorldMapEventType.EType eventTypeType = WorldMapEventType.SkuToEType(eventTypeSku);
			
			if(string.IsNullOrEmpty(enemySku))
			{
				enemySku = string.Empty;
			}
			
			if(step == NavigationTaskEndBattle.EStep.None || string.IsNullOrEmpty(enemySku))
			{
				step = NavigationTaskEndBattle.EStep.Done;
			}
			
			switch(step)
			{
				case NavigationTaskEndBattle.EStep.WaitingForClosingResultsPopup:
					step = NavigationTaskEndBattle.EStep.ResultsAccepted;
					break;
					
				case NavigationTaskEndBattle.EStep.ClearingNotifications:
				case NavigationTaskEndBattle.EStep.FinishingBattleController:
					step = NavigationTaskEndBattle.EStep.ShowingSideMissionsCompleted;
					break;
			}
			
			// A BattleAndReward without its reward or speech is resumed as a plain battle, so no
			// reward step is entered.
			if(eventTypeType == WorldMapEventType.EType.BattleAndReward)
			{
				if(string.IsNullOrEmpty(reward) || string.IsNullOrEmpty(speechContext))
				{
					eventTypeType = WorldMapEventType.EType.Battle;
				}
			}
			
			bool victory = true;
			jumpCurrentNodeTo = _nodeToSku;
			jumpEvent = mapManager.CalculateJumpEvent(_nodeFromSku, _nodeToSku, NeedsToShowResults(_nodeToSku), true);
			
			WorldMapEventType eventType = null;
			if(eventTypeType == WorldMapEventType.EType.BattleAndReward)
			{
				eventType = WorldMapEventType.GetBattleAndRewardEventType(RulesManager.EPower.Mid, 100, reward, enemySku, null, speechContext);
			}
			else
			{
				eventType = WorldMapEventType.GetBattleEventType(RulesManager.EPower.Mid, 100, enemySku, null, speechContext, true);
			}
			
			if(eventType != null)
			{
				eventType.EnemyShipSkuUsed = enemySku;
			}
			jumpEvent.SetEventType(eventType, true);
			
			// Steps after ShowingEventReward have already completed the jump, so the start is not
			// reported to the server again.
			bool notifyServer = !NavigationTaskEndBattle.HasEndJumpEventAlreadySent(step);
			StartJumpBattle(false, notifyServer);
			jumpEventSuccess = victory;
			jumpEventCompleted = jumpEventSuccess;
			SetNavigationEndBattleResult(victory, step, true);
		}
		else
		{
			// Without a resumable battle the saved state is dropped and the jump restarts from the
			// ship's node toward destinationNode.
			mapManager.EndBattle_Reset();
			JumpBetweenNodes(mapManager.GetShipCurrentNodeSku(), destinationNode);
		}
	}
	
	/// <summary>
	/// Back is ignored during a fade, and while the battle is in its END state with no popup open;
	/// in every other case it may proceed.
	/// </summary>
	public FlowManager.EProcessBackButtonResult ProcessBackButtonResult()
	{
		FlowManager.EProcessBackButtonResult result = FlowManager.EProcessBackButtonResult.CAN_PROCEED;
		if(fadeReason != EFadeReason.None)
		{
			result = FlowManager.EProcessBackButtonResult.DO_NOTHING;
		}
		else if(battleController != null && battleController.state == PvPFightManager.EFightState.END)
		{
			if(InstanceManager.PopupManager.popupCount == 0)
			{
				result = FlowManager.EProcessBackButtonResult.DO_NOTHING;
			}
			else
			{
				result = FlowManager.EProcessBackButtonResult.CAN_PROCEED;
			}
		}
		return result;
	}
	
	// Speech feedback
	protected override void OnSpeechOn()
	{
		if(MinimapIsVisible && minimapController != null)
		{
			minimapController.Hide();
		}
	}

	protected override void OnSpeechOff()
	{
		if(MinimapIsVisible && minimapController != null)
		{
			minimapController.Show();
		}
	}
	
	// Prefabs ============================================================
	public GameObject hudMapRoot;
	private WorldMinimapController minimapController;
	public GameObject uiSceneControllerPrefab;
	public GameObject topPrefab;
	private GameObject topPanel;
	private TopUI topUI;
	public GameObject mapAndMissionsPrefab;
	
	public UICamera uiCamera;
	private Camera camera3D;
	
	public GameObject curtain;
	private bool minimapIsVisible;
	private EFadeReason fadeReason;
	
	/// <summary>
	/// Builds the HUD. The navigation root is loaded from resources and its minimap starts hidden.
	/// The scene controller is created only when none exists yet. The top bar is moved to the
	/// parent of hudMapRoot so toggling the map HUD leaves it in place, and starts with settings,
	/// shop, profile and starter pack hidden. The map and missions factory is set up last.
	/// </summary>
	private void hudAwake()
	{
		if(CanNavigationModeBeUsed())
		{
			GameObject hudNavigationRootPrefab = Resources.Load("Prefabs/UI/HudNavigationRoot") as GameObject;
			GameObject hudNavigationRoot = NGUITools.AddChild(uiCamera.gameObject, hudNavigationRootPrefab);
			if(hudNavigationRoot != null)
			{
				Transform minimapTrans = hudNavigationRoot.transform.FindChild("HudMinimap");
				if(minimapTrans != null)
				{
					NGUITools.SetActiveSelf(minimapTrans.gameObject, false);
					minimapController = minimapTrans.GetComponent<WorldMinimapController>();
				}
			}
		}
		
		// non ui stuff
		if(uiSceneControllerPrefab != null && UISceneController.Instance == null)
		{
            GameObject ob = NGUITools.AddChild(uiCamera.gameObject, uiSceneControllerPrefab);

            // Depth is different from original so we display it in the top all the time
            
            Vector3 tempPos = ob.transform.localPosition;

            ob.transform.localPosition = new Vector3(tempPos.x, tempPos.y, -250);
        }
		
		if( topPrefab != null)
		{            
            GameObject ob = NGUITools.AddChild(hudMapRoot, topPrefab);

            Vector3 tempPos = ob.transform.localPosition;

            // set top always in top depth
            ob.transform.localPosition = new Vector3(tempPos.x, tempPos.y, -200);
			topPanel = ob;
			topPanel.transform.parent = hudMapRoot.transform.parent;
			topUI = ob.GetComponent<TopUI>();

			// top init
			if (topUI != null)
			{
				topUI.SetSettingsIsVisible(false);
				topUI.SetShopIsVisible(false);
				topUI.SetTopEnabled(false);
				topUI.SetProfileIsVisible(false);
				topUI.SetDangerLevelIsVisible(true);
				topUI.SetStarterPackIsVisible(false);
				topUI.shopType = ShopUI.ShopType.Only_Currencies;

				UIPanel panel = topUI.GetComponent<UIPanel>();
				if (panel != null)
				{
					panel.depth = 0;
				}
			}
		}
		
		if( mapAndMissionsPrefab != null )
		{
			GameObject ob = NGUITools.AddChild(hudMapRoot, mapAndMissionsPrefab);
			mapAndMissionsController = ob.GetComponent<WorldMapAndMissionsController>();

			// Launch the factory, if there is a flow task, they will be pending
			WorldMapAndMissionsFactory factory = ob.GetComponent<WorldMapAndMissionsFactory>();
			factory.Setup();
		}
	}
	
	/// <summary>
	/// Shows or hides the map HUD. When shown, the ship info panel under HudBottom gets the current
	/// ship and settings replace pause; when hidden, pause is shown except in PvP. The danger level
	/// shows only outside PvP after the TeachTavern tutorial, and every direct child of hudMapRoot
	/// follows the same state.
	/// </summary>
	private void SetHudMapRootActive(bool active)
	{
		if(hudMapRoot != null)
		{
			NGUITools.SetActiveSelf(hudMapRoot, active);
			bool isPvP = (InstanceManager.MyUserData.GetFlowSite() == global::UserData.EFlowSite.PVP);

			//send the current user data to the HUD to update the shield stat
			if (active)
			{
				
				Transform trans = ((Component)mapAndMissionsController).gameObject.GetComponent<Transform>();
				Transform hudBottomTrans = trans.FindChild("HudBottom");

				if (hudBottomTrans != null)
				{				
					ShipInfoPanel shipInfoPanel = ((Component) hudBottomTrans).GetComponent<ShipInfoPanel>();
								
					if (shipInfoPanel != null)
					{
						shipInfoPanel.SetShipInfo(InstanceManager.MyUserData.currentShip);
					}
				}
				
				topUI.SetPauseIsVisible(false, false);
				topUI.SetSettingsIsVisible(true);
			}
			else
			{				
				topUI.SetSettingsIsVisible(false);
				topUI.SetPauseIsVisible(!isPvP, !isPvP);
			}
			
			topUI.SetDangerLevelIsVisible(!isPvP && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachTavern));
			
			int count = hudMapRoot.transform.childCount;
			Transform child = null;
			for(int i = 0; i < count; i++)
			{
				child = hudMapRoot.transform.GetChild(i);
				child.gameObject.SetActive( active );				
			}
		}
	}
	
	/// <summary>
	/// Pause and both currency displays stay hidden until the BattleEnergyAndShoot tutorial has
	/// been played, whatever _value asks for.
	/// </summary>
	private void SetTopUIActive(bool _value)
	{
		_value = _value && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.BattleEnergyAndShoot);
		if (topUI != null)
		{
			topUI.SetPauseIsVisible(_value, _value);
			topUI.softCurrency.SetActive(_value);
			topUI.pCurrency.SetActive(_value);
		}
	}
	
	// Creates an external UI to avoid touches while the fades are dispatched
	public void disableUi()
	{
		if(curtain != null)
		{
			NGUITools.SetActiveSelf(curtain, true);
		}
	}
	
	public void enableUi()
	{
		if(curtain != null)
		{
			NGUITools.SetActiveSelf(curtain, false);
		}
	}
	
	private ExternalViewUI GetBattleHud()
	{
		ExternalViewUI hud = null;
		if(battleController != null)
		{
			hud = battleController.GetHud();
		}
		return hud;
	}

	private void SetFadeReason(EFadeReason _value)
	{
		fadeReason = _value;
	}

	/// <summary>
	/// Only fades started by this controller trigger a transition. A GoToLatestHangar after a
	/// retreat reports Retreat and clears the retreat flag, otherwise Defeat. The fade reason is
	/// reset in every case, which lets ProcessBackButtonResult allow back again.
	/// </summary>
	protected override void OnEndFadeOut(bool _dispatchedByThis)
	{
		if(_dispatchedByThis)
		{
			switch(fadeReason)
			{
				case EFadeReason.GoToBattle:
					GoToBattle();
					HideFade();
					break;
					
				case EFadeReason.GoToSettlement:
					InstanceManager.FlowManager.GoToSettlement(mapManager.GetShipCurrentNodeSku(), MapNotifyToServerWhenEnteringInSettlement);
					break;
					
				case EFadeReason.ChangeSectors:
					InstanceManager.FlowManager.GoToWorldMapAndNavigation();
					break;
					
				case EFadeReason.GoToLatestHangar:
					FlowManager.EGoToLatestHangarReason reason = FlowManager.EGoToLatestHangarReason.Defeat;
					if(battleHasRetreated)
					{
						battleHasRetreated = false;
						reason = FlowManager.EGoToLatestHangarReason.Retreat;
					}
					InstanceManager.FlowManager.GoToLatestHangar(reason);
					break;
			}		
		}
		
		SetFadeReason(EFadeReason.None);
	}
	
	// Log
	public static void Log(string _msg)
	{
		Debug.Log(DEBUG_TAG + _msg);
	}
	
	public static void LogError(string _msg)
	{
		Debug.LogError(DEBUG_TAG + _msg);
	}
	
	// --------------------------------------------------------
    // enum declarations

	private enum EFadeReason
	{
		None,
		GoToBattle,
		GoToSettlement,
		ChangeSectors,
		GoToLatestHangar
	}
	
    private enum EMode
    {
        None,
        Map,
        Navigation
    }

    /// <summary>
    /// The numeric order must match introTypeSkus.
    /// </summary>
    public enum EIntroType
    {
        None,
        Navigate,
        EncounterFront,
        EncounterRear,
        Stop,
        Wreck,
		TrapStop,
		TrapWreck
    }

    public enum EMissionLogMode
    {
    	Default,
    	Open,
    	Closed
    }
	
	private enum ENavigationTask
	{
		None,
		Init,
		EnteringInSector,
		PerformingJump,
		Navigate,
		BattleVictory,
		BattleDefeat,
		BattleRetreat
	}
	
	private enum ENavigationTaskFinishTask
	{
		None,
		LandInMap,
		OpenMap,
		FinishJump,
		FinishBattle
	}

    // --------------------------------------------------------
    // NavigationTask Classes

	private class NavigationTask
	{
		/// <summary>
		/// Base of all navigation tasks: the constructor clears it, SetNavigationTask starts it,
		/// ExtendedUpdate calls Update each frame, navigation callbacks arrive through OnStepDone,
		/// and once IsReadyToFinish is true the controller reads FinishTask and discards the task.
		/// </summary>
		public static WorldMapAndNavigationController wmNavigationController;

		private bool isReadyToFinish;
		private ENavigationTaskFinishTask finishTask;

		public NavigationTask()
		{
			Clear();
		}

		protected void Clear()
		{
			isReadyToFinish = false;
			finishTask = ENavigationTaskFinishTask.None;
			ExtendedClear();
		}

		protected virtual void ExtendedClear(){}

		public void Start()
		{
			ExtendedStart();
		}

		protected virtual void ExtendedStart(){}

		public virtual void OnStepDone(){}

		public ENavigationTaskFinishTask FinishTask
		{
			get
			{
				return finishTask;
			}
			set
			{
				finishTask = value;
			}
		}
		
		public bool IsReadyToFinish
		{
			get
			{
				return isReadyToFinish;
			}
			set
			{
				isReadyToFinish = value;
			}
		}

		public virtual void Update(){}
		public virtual int GetProgressPercent()
		{
			return 0;
		}
	}
	
	private class NavigationTaskInit : NavigationTask
	{
		/// <summary>
		/// Steps run in enum order: wait until the flow manager is ready, the map manager is built
		/// and the map is not set up yet, then set up the map; if flow tasks are pending, block the
		/// UI and pause the map for 1 second, run the flow tasks until they are done, and finish.
		/// </summary>
		private EStep step = EStep.None;
		private float time;
		
		protected override void ExtendedStart()
		{
			wmNavigationController.StartNavigate();
			SetStep(EStep.WaitForMapToBeInited);
		}
		
		/// <summary>
		/// Leaving a step undoes its entry action: the UI curtain is lifted after the wait, and the
		/// map resumes after the flow tasks.
		/// </summary>
		private void SetStep(EStep _value)
		{
			switch(step)
			{
				case EStep.WaitForStartPerformingFlowTasks:
					wmNavigationController.enableUi();
					break;
					
				case EStep.PerformingFlowTasks:
					wmNavigationController.mapAndMissionsController.Resume();
					break;
			}

			step = _value;
			switch(step)
			{
				case EStep.Init:

					wmNavigationController.mapAndMissionsController.Setup(wmNavigationController.mapManager.GetShipCurrentSectorSku(), wmNavigationController.missionData,
						WorldMapAndMissionsController.EMode.WorldMapAndNavigation, wmNavigationController.CanPresentHighlightMission);

					// The map is opened here unless a jump or end battle will be resumed when the
					// task lands.
					if(!wmNavigationController.NeedsToResumeJump())
					{
						wmNavigationController.SetMode(EMode.Map);
					}
					
					if(wmNavigationController.CanNavigationModeBeUsed() && UISceneController.Instance.IsThereFlowTasksPending())
					{
						SetStep(EStep.WaitForStartPerformingFlowTasks);
					}
					else 
					{
						if(wmNavigationController.CanNavigationModeBeUsed())
						{
							wmNavigationController.SetupDefaultUserDataUI();
						}

						SetStep(EStep.Ready);
					}
					break;
					
				case EStep.WaitForStartPerformingFlowTasks:
					time = 1f;
					wmNavigationController.disableUi();
					wmNavigationController.mapAndMissionsController.Pause();
					break;
					
				case EStep.PerformingFlowTasks:
					wmNavigationController.SetFlowTaskIsEnabled(true);
					break;
					
				case EStep.Ready:
					IsReadyToFinish = true;
					break;
			}
		}
		
		public override void Update()
		{
			// Nothing advances until the flow manager reports ready.
			if(InstanceManager.FlowManager.IsReady)
			{
				switch(step)
				{
					case EStep.WaitForMapToBeInited:
						if(!wmNavigationController.mapAndMissionsController.HasBeenSetup() && wmNavigationController.mapManager.IsBuilt())
						{
							SetStep(EStep.Init);
						}
						break;
						
					case EStep.WaitForStartPerformingFlowTasks:
						time -= Time.deltaTime;
						if(time <= 0f)
						{
							SetStep(EStep.PerformingFlowTasks);
						}
						break;

					case EStep.PerformingFlowTasks:
						if(wmNavigationController.AreFlowTasksPerformed)
						{
							SetStep(EStep.Ready);
						}
						break;
				}
			}
		}
		
		private enum EStep
		{
			None,
			WaitForMapToBeInited,
			Init,
			WaitForStartPerformingFlowTasks,
			PerformingFlowTasks,
			Ready
		}
	}

	private class NavigationTaskNavigate : NavigationTask
	{
		/// <summary>
		/// The countdown starts only once OnStepDone reports the navigation step done. Progress is
		/// the elapsed share of duration; for example duration 2 with 0.5 seconds left gives (2 -
		/// 0.5) * 100 / 2 = 75.
		/// </summary>
		private float duration;
		private float timeLeft;
		private bool decreaseTimeLeft;

		public NavigationTaskNavigate() : base()
		{
		}
		
		public float Duration
		{
			set
			{
				duration = value;
				timeLeft = duration;
			}
		}
		
		protected override void ExtendedClear()
		{
			duration = 0f;
			timeLeft = 0f;
			decreaseTimeLeft = false;
		}

		protected override void ExtendedStart()
		{
			wmNavigationController.StartNavigate();
		}
		
		public override void OnStepDone ()
		{
			decreaseTimeLeft = true;
		}
		
		public override void Update ()
		{
			if(decreaseTimeLeft)
			{
				timeLeft -= Time.deltaTime;
				if(timeLeft <= 0f)
				{
					timeLeft = 0f;
					IsReadyToFinish = true;
				}
			}
		}
		
		public override int GetProgressPercent()
		{
			return (int)(((duration - timeLeft) * 100f) / duration);
		}
	}

	private class NavigationTaskEncounter : NavigationTask
	{
		/// <summary>
		/// Progress is shared over a 10 second budget, 5 for the approach and 5 for the dismissal;
		/// time banks 5 seconds when each of those steps ends and timeStep tracks the running step.
		/// Example: 2.5 seconds into the dismissal gives (5 + 2.5) * 100 / 10 = 75.
		/// </summary>
		private const float ENCOUNTER_TIME = 5f;
		private const float DISMISS_TIME = 5f;
		private const float TOTAL_TIME = ENCOUNTER_TIME + DISMISS_TIME;
		private EStep step;
		private bool needsToTriggerBattle;
		private bool battleIsAllowed;
		private SpeechJumpTask speechJumpTask;
		private bool startsWithNavigate;
		private bool fromFront;

		private float time;
		private float timeStep;
		private bool immediateDismiss;
		private bool waitForDismiss;
		
		public NavigationTaskEncounter() : base()
		{
		}

		/// <summary>
		/// Clear runs first because it resets the step and fields that are assigned next.
		/// </summary>
		public void Setup(bool _fromFront, SpeechJumpTask _speechJumpTask, bool _startsWithNavigate, bool _immediateDismiss, bool _waitForDismiss, bool _battleIsAllowed = true)
		{
			Clear();
			
			fromFront = _fromFront;
			speechJumpTask = _speechJumpTask;
			startsWithNavigate = _startsWithNavigate;
			immediateDismiss = _immediateDismiss;
			waitForDismiss = _waitForDismiss;
			battleIsAllowed = _battleIsAllowed;
		}
		
		protected override void ExtendedClear()
		{
			SetStep(EStep.None);
		}

		protected override void ExtendedStart()
		{
			SetStep(startsWithNavigate ? EStep.WaitForNavigateCallback : EStep.WaitForPrepareEncounterCallback);
		}
		
		/// <summary>
		/// Speech waits for an answer; Resolve then starts the battle only if the answer was yes
		/// and battles are allowed, otherwise shows the minimap again and dismisses. The Battle
		/// step has no exit of its own and stays until the controller sets an end battle task.
		/// </summary>
		public override void Update()
		{
			switch(step)
			{
				case EStep.Speech:
					if(speechJumpTask.IsAnswerReadyToBeProcessed())
					{
						needsToTriggerBattle = speechJumpTask.HasBeenAccepted();
						SetStep (EStep.Resolve);
					}
					break;
					
				case EStep.Resolve:
					if(needsToTriggerBattle && battleIsAllowed)
					{
						wmNavigationController.StartJumpBattle(true, true);
						SetStep(EStep.Battle);
					}
					else
					{
						wmNavigationController.MinimapIsVisible = true;
						SetStep(EStep.DismissEncounter);
					}
					break;

				case EStep.WaitForPrepareEncounterCallback:
					AdvanceTimeStep(ENCOUNTER_TIME);
					break;
					
				case EStep.DismissEncounter:
					AdvanceTimeStep(DISMISS_TIME);
					break;
			}
		}
		
		/// <summary>
		/// Clamps timeStep to the step's budget.
		/// </summary>
		private void AdvanceTimeStep(float _timeTarget)
		{
			if(timeStep < _timeTarget)
			{
				timeStep += Time.deltaTime;
				if(timeStep > _timeTarget)
				{
					timeStep = _timeTarget;
				}
			}
		}
		
		/// <summary>
		/// Without a speech task the prepared encounter always counts as accepted.
		/// </summary>
		public override void OnStepDone()
		{
			switch(step)
			{
				case EStep.WaitForNavigateCallback:
					SetStep(EStep.WaitForPrepareEncounterCallback);
					break;
					
				case EStep.WaitForPrepareEncounterCallback:
					if(speechJumpTask == null)
					{
						needsToTriggerBattle = true;
						SetStep(EStep.Resolve);
					}
					else
					{
						SetStep(EStep.Speech);
					}
					break;
					
				case EStep.DismissEncounter:
					IsReadyToFinish = true;
					break;
			}
		}
		
		/// <summary>
		/// step is assigned before the entry action, so a callback fired synchronously inside it,
		/// for example from StartNavigate once the intro has played or from DismissJumpEncounter
		/// with immediate dismissal, is handled by the new step.
		/// </summary>
		private void SetStep(EStep _value)
		{
			switch(step)
			{
				case EStep.WaitForPrepareEncounterCallback:
					time += ENCOUNTER_TIME;
					break;

				case EStep.DismissEncounter:
					time += DISMISS_TIME;
					break;
			}
			
			step = _value;
			timeStep = 0f;
			switch(step)
			{
				case EStep.None:
					needsToTriggerBattle = false;
					speechJumpTask = null;
					fromFront = false;
					break;
					
				case EStep.WaitForNavigateCallback:
					wmNavigationController.StartNavigate();
					break;
				
				case EStep.WaitForPrepareEncounterCallback :
					wmNavigationController.PrepareJumpToEncounter(fromFront, ENCOUNTER_TIME + DISMISS_TIME);
					break;

				case EStep.Speech:
					wmNavigationController.MinimapIsVisible = false;
					speechJumpTask.Play();
					break;
			
				case EStep.DismissEncounter:
					// A dismissal that does not wait for the callback finishes the task at once.
					float timeToDismiss = immediateDismiss ? 0.1f : DISMISS_TIME;
					wmNavigationController.DismissJumpEncounter(timeToDismiss, waitForDismiss, immediateDismiss);
					if(!waitForDismiss)
					{
						OnStepDone();
					}
					break;
			}
		}
		
		public override int GetProgressPercent()
		{
			return (int)(((time + timeStep) * 100) / TOTAL_TIME);
		}
		
		private enum EStep
		{
			None,
			WaitForNavigateCallback,
			WaitForPrepareEncounterCallback,
			Speech,
			Resolve,
			Battle,
			DismissEncounter
		}
	}

	private class NavigationTaskPause : NavigationTask
	{	
		/// <summary>
		/// Progress uses a 10 second budget. Braking uses acceleration 2 * 4 / 16 = 0.5, so while
		/// stopping timeStep is 4 - 0.25 * (4 - t)^2, rising from 0 to 4 as t goes from 0 to 4
		/// seconds; an action adds up to 1, and the dismissal adds 0.25 * t^2.
		/// </summary>
		private const float BRAKING_TIME = 4f;
		private const float ENCOUNTER_TIME = 1f;
		private const float TOTAL_TIME = 10f;
		private EStep step;
		private bool readyToResolve;
		private bool needsToTriggerAction;
		private SpeechJumpTask speechJumpTask;
		private NavigationTask action;
		private EIntroType introType;
		
		private float time;
		private float timeStep;
		private float encounterTime;
		private float encounterAcceleration;
		
		public NavigationTaskPause() : base()
		{
		}

		/// <summary>
		/// Clear runs first because SetStep(None) drops the previous action and speech.
		/// </summary>
		public void Setup(EIntroType _introType, SpeechJumpTask _speechJumpTask, NavigationTask _action)
		{
			Clear();

			speechJumpTask = _speechJumpTask;
			introType = _introType;
			action = _action;
		}
		
		protected override void ExtendedClear()
		{
			SetStep(EStep.None);
		}

		/// <summary>
		/// The step is set before StartNavigate so a synchronous step callback is handled in
		/// WaitForNavigateCallback.
		/// </summary>
		protected override void ExtendedStart()
		{
			SetStep(EStep.WaitForNavigateCallback);
			wmNavigationController.StartNavigate();
		}
		
		public override void Update()
		{
			switch(step)
			{
				case EStep.WaitForPreparePauseCallback:
					encounterTime += Time.deltaTime;
					if(encounterTime > BRAKING_TIME)
					{
						encounterTime = BRAKING_TIME;
					}
					float b = BRAKING_TIME - encounterTime;
					timeStep = (BRAKING_TIME - (0.5f * encounterAcceleration * b * b));
					break;
					
				case EStep.Speech:
					if(speechJumpTask.IsAnswerReadyToBeProcessed())
					{
						needsToTriggerAction = speechJumpTask.HasBeenAccepted();
						SetStep (EStep.Resolve);
					}
					break;
					
				// The action runs only when the speech was accepted, or there was no speech, and
				// an action exists; otherwise the pause is dismissed.
				case EStep.Resolve:
					if(needsToTriggerAction && action != null)
					{
						SetStep(EStep.Action);
					}
					else
					{
						SetStep(EStep.DismissPause);
					}
					break;

				// The inner task is driven from here rather than by the controller, and its
				// progress is mapped onto the 1 second action budget.
				case EStep.Action:
					if(action != null)
					{
						action.Update();
						
						int percent = action.GetProgressPercent();
						timeStep = (percent * ENCOUNTER_TIME) / 100f;
						
						if(action.IsReadyToFinish)
						{
							SetStep(EStep.DismissPause);
						}
					}
					break;

				case EStep.DismissPause:
					encounterTime += Time.deltaTime;
					timeStep = (0.5f * encounterAcceleration * encounterTime * encounterTime); 
					break;
			}
		}
		
		public override void OnStepDone()
		{
			switch(step)
			{
				case EStep.WaitForNavigateCallback:
					SetStep(EStep.WaitForPreparePauseCallback);
					break;
					
				case EStep.WaitForPreparePauseCallback:
					if(speechJumpTask == null)
					{
						needsToTriggerAction = true;
						SetStep(EStep.Resolve);
					}
					else
					{
						SetStep(EStep.Speech);
					}
					break;
					
				case EStep.DismissPause:
					IsReadyToFinish = true;
					break;
					
				// Step callbacks during the action belong to the inner task.
				case EStep.Action:
					if(action != null)
					{
						action.OnStepDone();
					}
					break;
			}
		}
		
		/// <summary>
		/// Leaving a timed step banks its timeStep into time before the next step resets it.
		/// </summary>
		private void SetStep(EStep _value)
		{
			switch(step)
			{
				case EStep.WaitForPreparePauseCallback :
				case EStep.Action :
				case EStep.DismissPause :
					time += timeStep;
					break;
			}
			
			step = _value;
			timeStep = 0f;
			switch(step)
			{
				case EStep.None:
					needsToTriggerAction = false;
					speechJumpTask = null;
					if(action != null)
					{
						wmNavigationController.ReturnNavigationTask(action);
						action = null;
					}
					break;

				case EStep.WaitForPreparePauseCallback :
					SetupBraking();
					wmNavigationController.PrepareJumpPause(introType, 5f);
					break;

				case EStep.Speech:
					speechJumpTask.Play();
					break;

				case EStep.Action:
					if(action != null)
					{
						action.Start();
					}
					break;

				case EStep.DismissPause:
					SetupBraking();
					wmNavigationController.DismissJumpPause(introType);
					break;
			}
		}
		
		private void SetupBraking()
		{
			encounterTime = 0f;
			encounterAcceleration = 2f * BRAKING_TIME / (BRAKING_TIME * BRAKING_TIME);
		}
		
		public override int GetProgressPercent()
		{
			return (int)(((time + timeStep) * 100) / TOTAL_TIME);
		}
		
		private enum EStep
		{
			None,
			WaitForNavigateCallback,
			WaitForPreparePauseCallback,
			Speech,
			Resolve,
			Action,
			DismissPause
		}
	}
	
	private class NavigationTaskEndBattle : NavigationTask, EventListener
	{	
		/// <summary>
		/// Order after a battle: results popup, for a victory waiting for it to close, accepted, an
		/// event reward speech for BattleAndReward victories, notification cleanup, battle
		/// controller skip, side missions, daily missions, done. HasEndJumpEventAlreadySent relies
		/// on this numeric order.
		/// </summary>
		public enum EStep
		{
			None,
			ShowingResultsPopup,
			WaitingForClosingResultsPopup,
			ResultsAccepted,
			ShowingEventReward,
			ClearingNotifications,
			FinishingBattleController,
			ShowingSideMissionsCompleted,
			ShowingDailyMissionsCompleted,
			Done
		}
		
		/// <summary>
		/// Sku per EStep by numeric value; it is declared before INITIAL_STEP_SKU because static
		/// field initializers run in textual order.
		/// </summary>
		private static List<string> stepSkus = new List<string>()
		{
			"None",
			"ShowingResultsPopup",
			"WaitingForClosingResultsPopup",
			"ResultsAccepted",
			"ShowingEventReward",
			"ClearingNotifications",
			"FinishingBattleController",
			"ShowingSideMissionsCompleted",
			"ShowingDailyMissionsCompleted",
			"Done"
		};
		
		public static EStep INITIAL_STEP = EStep.ShowingResultsPopup;
		public static string INITIAL_STEP_SKU = EStepToSku(INITIAL_STEP);
		public static Task dailyMissionsAutoFlowTask = null;
		
		public static EStep SkuToEStep(string _value)
		{
			int ind = stepSkus.IndexOf(_value);
			return (EStep)((ind == -1) ? 0 : ind);
		}
		
		public static string EStepToSku(EStep _value)
		{
			int ind = (int)_value;
			return (ind < 0 || ind >= stepSkus.Count) ? EStepToSku(EStep.None) : stepSkus[ind];
		}
		
		/// <summary>
		/// True from ClearingNotifications on, the step whose entry completes the jump.
		/// </summary>
		public static bool HasEndJumpEventAlreadySent(EStep _step)
		{
			return (int)_step > (int)EStep.ShowingEventReward;
		}
		
		/// <summary>
		/// Only victories persist their progress, matching Battle_NotifyIsOver, which saves state
		/// only for a victory.
		/// </summary>
		private bool NeedsToPersist { get; set; }

		private EStep step = EStep.None;
		private bool victory;
		private Task speech;
		private bool isResuming;
		private bool showResults;
		
		public NavigationTaskEndBattle() : base()
		{
		}
		
		private void Reset()
		{
			SetStep(EStep.None);
		}
		
		/// <summary>
		/// Reset puts the step to None before the flags are set, and the initial step is entered
		/// last so its entry action sees them.
		/// </summary>
		public void Setup(EStep _initialStep, bool _victory, bool _isResuming, bool _showResults)
		{
			Reset();
			
			victory = _victory;
			NeedsToPersist = _victory;
			isResuming = _isResuming;
			showResults = _showResults;
			
			SetStep(_initialStep);
		}
		
		public EStep Step
		{
			get
			{
				return step;
			}
		}

		public string StepSku
		{
			get
			{
				return EStepToSku(Step);
			}
		}

		private void SetStep(EStep _value)
		{
			step = _value;
			switch(step)
			{
				// Without a battle HUD or with results turned off, the step moves straight to
				// ResultsAccepted; otherwise it waits for OnRewardCollected or
				// OnResultsPopupClosed.
				case EStep.ShowingResultsPopup:

					if (isResuming)
					{
						PvPFightManager.PlayVictoryMusic(false);
					}
					
					ExternalViewUI hud = wmNavigationController.GetBattleHud();
					if (hud != null && showResults)
					{
						hud.ShowPvEResults(victory,
							           wmNavigationController.GetJumpEnemyShip(),
							           wmNavigationController.Battle_NeedsToShowExtraPlunder(),
						    			wmNavigationController.Battle_NeedsToShowExtraPlunderTutorial(),
						    			!isResuming);
					}
					else
					{
						SetStep(EStep.ResultsAccepted);
					}
					break;
				
				// Persists ResultsAccepted rather than this step, so a resume does not wait for a
				// popup that is no longer shown.
				case EStep.WaitingForClosingResultsPopup:
					PersistStep(EStepToSku(EStep.ResultsAccepted));
					break;
				
				// Records the outcome on the controller before ClearingNotifications completes the
				// jump.
				case EStep.ResultsAccepted:
					wmNavigationController.jumpEventSuccess = victory;
					wmNavigationController.jumpEventCompleted = wmNavigationController.jumpEventSuccess;
					EStep nextStep = EStep.ClearingNotifications;
					
					if (victory)
					{
						WorldMapEventType eventType = wmNavigationController.jumpEvent.GetEventType();
						switch (eventType.Type)
						{
							case WorldMapEventType.EType.BattleAndReward:
								nextStep = EStep.ShowingEventReward;
								break;
						}
					}
					SetStep(nextStep);
					break;

				// Persists this step so a resume replays the reward speech.
				case EStep.ShowingEventReward:
					// push speech
					PlaySpeech(wmNavigationController.jumpEvent.GetEventType().GetPresentOutcomeTask(), OnPlaySpeechDone);
					PersistStep(EStepToSku(step));
					break;
					
				// Persists ShowingSideMissionsCompleted, where a resume continues once the jump
				// has been completed; Update leaves this step when no blur curtain or pending
				// notification remains.
				case EStep.ClearingNotifications:
					// complete and propagate the jump event
					wmNavigationController.CompleteJump();
					PersistStep(EStepToSku(EStep.ShowingSideMissionsCompleted));
					break;
					
				case EStep.FinishingBattleController:
					// skip battle controller
					wmNavigationController.battleController.hud.SkipBattle(OnStepDone);
					break;

				// A lost side mission is presented first, then completed side missions; with
				// neither the step ends at once.
				case EStep.ShowingSideMissionsCompleted:
					if(NeedsToPresentSideMissionLost())
					{
						PresentSideMissionLost();
					}
					else if(NeedsToPresentSideMissionCompleted())
					{
						OnSideMissionCompletedPresented();
					}
					else
					{
						OnStepDone();
					}
					break;

				// The step is persisted only when daily missions will actually be shown.
				case EStep.ShowingDailyMissionsCompleted:
					if(NeedsToPresentDailyMissionsCompleted())
					{
						PersistStep(EStepToSku(step));
						OnDailyMissionsCompletedPresented();
					}
					else
					{
						OnStepDone();
					}
					break;

				// Clears the persisted state, so nothing is left to resume once the sequence has
				// ended.
				case EStep.Done:
					IsReadyToFinish = true;
					ResetPersistence();
					break;
			}
		}
		
		private void ResetPersistence()
		{
			if(NeedsToPersist)
			{
				wmNavigationController.EndBattle_Reset();
				NeedsToPersist = false;
			}
		}
		
		private void PersistStep(string _stepSku)
		{
			if(NeedsToPersist)
			{
				wmNavigationController.EndBattle_SaveStep(_stepSku);
			}
		}

		/// <summary>
		/// Valid only while the results popup shows; a victory then waits for the popup to close.
		/// </summary>
		public void OnRewardCollected()
		{
			if(step == EStep.ShowingResultsPopup)
			{
				OnStepDone();
			}
			else
			{
				WorldMapAndNavigationController.LogError("Reward can't be collected in step " + step);
			}
		}
		
		/// <summary>
		/// A victory closes the popup after the reward was collected, a defeat straight from the
		/// results.
		/// </summary>
		public void OnResultsPopupClosed()
		{
			if((victory && step == EStep.WaitingForClosingResultsPopup) ||
			   (!victory && step == EStep.ShowingResultsPopup))
			{
				OnStepDone();
			}
			else
			{
				WorldMapAndNavigationController.LogError("Step " + step + " is not waiting for the results popup to be closed.");
			}
		}
		
		public override void OnStepDone()
		{
			switch(step)
			{
				case EStep.ShowingResultsPopup:
					if(victory)
					{
						SetStep(EStep.WaitingForClosingResultsPopup);
					}
					else
					{
						SetStep(EStep.ResultsAccepted);
					}
					break;
					
				case EStep.WaitingForClosingResultsPopup:
					SetStep(EStep.ResultsAccepted);
					break;
					
				case EStep.ShowingEventReward:
					SetStep(EStep.ClearingNotifications);
					break;
					
				case EStep.FinishingBattleController:
					SetStep(EStep.ShowingSideMissionsCompleted);
					break;

				case EStep.ShowingSideMissionsCompleted:
					SetStep(EStep.ShowingDailyMissionsCompleted);
					break;

				case EStep.ShowingDailyMissionsCompleted:
					SetStep(EStep.Done);
					break;
			}
		}
		
		public override void Update()
		{
			switch(step)
			{
				case EStep.ClearingNotifications:
					if(!UISceneController.Instance.BlurFrom3DCurtainIsOn && !InstanceManager.FastNotificationsManager.IsThereAnyNotificationPending())
					{
						SetStep(EStep.FinishingBattleController);
					}
					break;
			}
		}
		
		private void ClearSpeech()
		{
			if (speech != null)
            {
                InstanceManager.TaskManager.ReturnTask(speech);
                speech = null;
            }
		}
		
		private void PlaySpeech(Task _speech, EventDelegate.Callback _onDone)
		{
			if(speech != null)
			{
				ClearSpeech();
			}
			
			speech = _speech;
			
			if (speech != null)
	        {
	            speech.Perform(_onDone);
	        }
		}
		
		private void OnPlaySpeechDone()
		{
			ClearSpeech();
			OnStepDone();
		}
		
		private bool NeedsToPresentSideMissionLost()
		{
			return wmNavigationController != null && wmNavigationController.jumpEvent != null && wmNavigationController.jumpEvent.LostSideMissionServerId > -1;			
		}
		
		private void PresentSideMissionLost()
		{
			int missionId = -1;
			if(wmNavigationController != null && wmNavigationController.jumpEvent != null)
			{
				missionId = wmNavigationController.jumpEvent.LostSideMissionServerId;
				if(missionId > -1)
				{
					wmNavigationController.PresentSideMissionLost(missionId, OnPresentSideMissionLostDone);
				}
			}
		}
		
		private void OnPresentSideMissionLostDone()
		{
			OnStepDone();
		}
		
		private bool NeedsToPresentSideMissionCompleted()
		{
			return GetSideMissionToPresentReward() != null;
		}
		
		/// <summary>
		/// Returns the first unlocked mission that is accumulative and still needs to be shown as
		/// completed, or null.
		/// </summary>
		private Mission GetSideMissionToPresentReward()
		{
			Mission sideMissionToReward = null;
			List<Mission> sideMissions = wmNavigationController.missionData.GetUnlockedMissions();
			if (sideMissions != null)
			{
				int i;
				int count = sideMissions.Count;
				for (i = 0; i < count && sideMissionToReward == null; i++)
				{
					sideMissionToReward = sideMissions[i];
					if(!sideMissionToReward.IsAccumulative ||
					   !sideMissionToReward.NeedsToBeShownAsCompleted())
					{
						sideMissionToReward = null;
					}
				}
			}
			
			return sideMissionToReward;
		}

		/// <summary>
		/// Plays the completed speech of each such mission in turn, re-entering itself as the
		/// speech callback. When none is left it moves on, then holds IsReadyToFinish false until
		/// SpeechExitSequenceDone arrives, which sets it back only if the step is already Done.
		/// </summary>
		private void OnSideMissionCompletedPresented()
		{
			Mission sideMissionToReward = GetSideMissionToPresentReward();
			SpeechTask speechToPlay = null;
			
			if(sideMissionToReward != null)
			{
				speechToPlay = sideMissionToReward.GetCompletedSpeechTask(true);
			}
			
			ClearSpeech();
			
			if(speechToPlay != null)
			{
				PlaySpeech(speechToPlay, OnSideMissionCompletedPresented);
			}
			else
			{
				OnStepDone();
				IsReadyToFinish = false;
				EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
			}
		}

		private bool NeedsToPresentDailyMissionsCompleted()
		{
			return InstanceManager.Config.UseDailyMissions()
				&& InstanceManager.Config.UseDailyMissionsAutoFlow()
				&& InstanceManager.DailyMissionsController.IsThereAnyDailyMissionsToReward();
		}
		
		/// <summary>
		/// Reuses the static auto-flow task when one exists; the controller's ExtendedOnDestroy
		/// returns and clears it.
		/// </summary>
		private void OnDailyMissionsCompletedPresented()
		{
			if(dailyMissionsAutoFlowTask == null)
			{
				dailyMissionsAutoFlowTask = InstanceManager.TaskManager.GetDailyMissionAutoFlowTask();
			}
			dailyMissionsAutoFlowTask.Perform(OnStepDone);
		}
		
		/// <summary>
		/// The listener removes itself on the first event, so it reacts only once.
		/// </summary>
		public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
		{
			switch (_type)
			{
				case EventManager.EventName.SpeechExitSequenceDone:
					EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
					if (step == EStep.Done)
					{
						IsReadyToFinish = true;
					}
					break;
			}
		}
	}
	
	// --------------------------------------------------------
	// SpeechJumpTask
	public class SpeechJumpTask
	{
		/// <summary>
		/// Wraps the speech for one jump event and keeps its answer, which the encounter and pause
		/// tasks poll through IsAnswerReadyToBeProcessed and HasBeenAccepted. Subclasses decide in
		/// ExtendedOnAnswer which answers to record.
		/// </summary>
		public static WorldMapAndNavigationController wmNavigationController;
		
		private Task speechTask;
		protected WorldMapEventType eventType;
		protected RulesManager.ESpeechPage speechStartAtPage;
		private SpeechTask.EAnswer answer;
		private bool needsToSendPresentJumpEvent;

		public SpeechJumpTask()
		{
			Clear();
		}
		
		private void Clear()
		{
			ClearSpeechTask();
			eventType = null;
			answer = SpeechTask.EAnswer.None;
			speechStartAtPage = RulesManager.ESpeechPage.P1;
			ExtendedClear();
		}
		
		protected virtual void ExtendedClear()
		{
		}
		
		/// <summary>
		/// None means still waiting; every other answer, yes or not, is ready.
		/// </summary>
		public bool IsAnswerReadyToBeProcessed()
		{
			return answer != SpeechTask.EAnswer.None;
		}
		
		public void SetAnswer(SpeechTask.EAnswer _value)
		{
			answer = _value;
		}

		public bool HasBeenAccepted()
		{
			return answer == SpeechTask.EAnswer.Yes;
		}
		
		protected virtual void OnDone()
		{
		}
		
		/// <summary>
		/// An Info answer swaps in the event's info speech and plays it without recording an
		/// answer. Any other answer to a presentation speech of a main-mission event is first
		/// reported to the tutorial funnel with the chapter for the main mission's order 1 to 4, or
		/// no chapter otherwise.
		/// </summary>
		private void OnAnswer(int _optionId, SpeechTask.EAnswer _answer)
		{
			bool dispatchToChild = true;
			
			switch(_answer)
			{
				case SpeechTask.EAnswer.Info:
					if(eventType != null)
					{
						Task task = eventType.GetPresentationInfoTask();
						if(task != null)
						{
							dispatchToChild = false;
							SetSpeechTask(task, needsToSendPresentJumpEvent);
							Play();
						}
					}
					break;
					
				default:
					if(speechTask != null && needsToSendPresentJumpEvent &&
						wmNavigationController.jumpEvent != null &&
						wmNavigationController.jumpEvent.WasGeneratedByMainMission())
					{
						TutorialFunnel.EChapter tfEChapter = TutorialFunnel.EChapter.None;
						Mission mission = InstanceManager.MyUserData.missionData.GetMainMission();
						if(mission != null)
						{
							int order = RulesManager.Instance.MainMissionSkuToOrder(mission.Sku);

							switch (order)
							{
								case 1: 
									tfEChapter = TutorialFunnel.EChapter.Ch05;
									break;
								
								case 2: 
									tfEChapter = TutorialFunnel.EChapter.Ch07;
									break;
									
								case 3:
									tfEChapter = TutorialFunnel.EChapter.Ch09;
									break;
									
								case 4:
									tfEChapter = TutorialFunnel.EChapter.Ch12;
									break;
							}
						}
						InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.PresentJumpEvent, null, tfEChapter);
					}
					break;
			}
			
			if(dispatchToChild)
			{
				ExtendedOnAnswer(_optionId, _answer);
			}
		}
		
		protected virtual void ExtendedOnAnswer(int _optionId, SpeechTask.EAnswer _answer)
		{
			SetAnswer(_answer);
		}
		
		/// <summary>
		/// The previous task is handed back to the task manager and the new one has metrics turned
		/// off; needsToSendPresentJumpEvent is updated only when a task is given.
		/// </summary>
		public void SetSpeechTask(Task _value, bool _needsToSendPresentJumpEvent = false)
		{
			ClearSpeechTask();
			
			speechTask = _value;
			if(speechTask != null)
			{
				(speechTask as SpeechTask).MetricsIsEnabled = false;
				needsToSendPresentJumpEvent = _needsToSendPresentJumpEvent;
			}
		}
		
		public void SetEventType(WorldMapEventType _value)
		{
			eventType = _value;
		}
		
		public void SetSpeechStartAtPage(RulesManager.ESpeechPage _value)
		{
			speechStartAtPage = _value;
		}
		
		private void ClearSpeechTask()
		{
			if(speechTask != null)
			{
				if(InstanceManager.TaskManager != null)
				{
					InstanceManager.TaskManager.ReturnTask(speechTask);
				}
				speechTask = null;
			}
		}
		
		/// <summary>
		/// When no speech is set yet, the event may play a short battle feedback line instead and
		/// auto-answer yes: either its type asks for it, or it is a BattleOrPenalty below power 3
		/// not for the main mission and the ship has 25% HP or more. Example: 30 of 100 HP gives
		/// 30, so the feedback plays. Otherwise page 1 plays the presentation and page 2 the info
		/// speech.
		/// </summary>
		public void Play()
		{
			if(speechTask == null && eventType != null)
			{
				bool playBattleFeedback = eventType.UsePresentationSpeechBattleFeedback();
				if(!playBattleFeedback &&
					eventType.Type == WorldMapEventType.EType.BattleOrPenalty &&
					(int)eventType.Power < 3)
				{
					Mission mission = eventType.GetMission();
					if(mission == null || mission.Type != Mission.EType.Main)
					{
						ShipData currentShip = InstanceManager.MyUserData.currentShip;
						if(currentShip != null &&
							(currentShip.currentHP * 100 / currentShip.GetMaxHP()) >= 25)
						{
							playBattleFeedback = true;
						}
					}
				}
				
				if(playBattleFeedback)
				{
					SetAnswer(SpeechTask.EAnswer.Yes);
					UISceneController.Instance.PlaySpeechBattleFeedbackTid("TID_BATTLE_UNDER_ATTACK", 3f, OnDone);
				}
				else
				{
					Task task = null;
					switch(speechStartAtPage)
					{
						case RulesManager.ESpeechPage.P1:
							task = eventType.GetPresentationTask();
							break;
							
						case RulesManager.ESpeechPage.P2:
							task = eventType.GetPresentationInfoTask();
							break;
					}
					
					if(task != null)
					{
						SetSpeechTask(task, true);
					}
				}
			}
			
			// Only a SpeechTask reports answers; any other task just calls OnDone when it ends.
			if(speechTask != null)
			{
				if(speechTask is SpeechTask)
				{
					(speechTask as SpeechTask).Perform(OnDone, OnAnswer);
				}
				else
				{
					speechTask.Perform(OnDone);
				}
			}
		}
	}
	
	/// <summary>
	/// Records yes for any answer, so a battle speech cannot be declined.
	/// </summary>
	public class SpeechJumpBattleTask : SpeechJumpTask
	{
		public SpeechJumpBattleTask() : base()
		{
		}

		protected override void ExtendedOnAnswer(int _optionId, SpeechTask.EAnswer _answer)
		{
			SetAnswer(SpeechTask.EAnswer.Yes);
		}
	}
	
	public class SpeechJumpBattleOrPenaltyTask : SpeechJumpTask
	{
		public SpeechJumpBattleOrPenaltyTask() : base()
		{
		}
		
		/// <summary>
		/// Yes is recorded only when the event's outcome transaction can be paid without needing a
		/// conversion; otherwise the no-funds speech plays and the answer stays unset, so the
		/// caller keeps waiting. A null outcome leaves a yes unrecorded as well; other answers are
		/// recorded as given.
		/// </summary>
		protected override void ExtendedOnAnswer(int _optionId, SpeechTask.EAnswer _answer)
		{
			switch(_answer)
			{
				case SpeechTask.EAnswer.Yes:
					if(eventType != null)
					{
						string outcomeRawTransaction = eventType.OutcomeRawTransaction;
						if(outcomeRawTransaction != null)
						{
							Transaction resourcesToLoseTotal = Transaction.GetTransaction();
							resourcesToLoseTotal.JoinRaw(outcomeRawTransaction, false);
							bool hasEnoughResources = resourcesToLoseTotal.HasEnoughResources() && !resourcesToLoseTotal.NeedsToConvertPCIntoResources();	
							Transaction.ReturnTransaction(resourcesToLoseTotal);
							if(hasEnoughResources)
							{
								SetAnswer(_answer);
							}
							else
							{
								Task noFundsTask = eventType.GetNoFundsTask();
								SetSpeechTask(noFundsTask);
								Play();
							}
						}
					}
					break;
					
				default:
					SetAnswer(_answer);
					break;
			}
		}
	}
	
	public class SpeechJumpExploreTask : SpeechJumpTask
	{
		private bool showingRewardSpeech;
		
		public SpeechJumpExploreTask() : base()
		{
		}
		
		protected override void ExtendedClear()
		{
			showingRewardSpeech = false;
		}
		
		/// <summary>
		/// The first yes plays the reward speech instead of recording an answer, and no is
		/// recorded; answers during the reward speech are ignored.
		/// </summary>
		protected override void ExtendedOnAnswer(int _optionId, SpeechTask.EAnswer _answer)
		{
			if(!showingRewardSpeech)
			{
				switch(_answer)
				{
					case SpeechTask.EAnswer.Yes:
						ShowRewardSpeech();
						break;
						
					case SpeechTask.EAnswer.No:
						SetAnswer(_answer);
						break;
				}
			}
		}
		
		private void ShowRewardSpeech()
		{
			if(eventType != null)
			{
				SetSpeechTask(eventType.GetPresentOutcomeTask());
				Play();
				showingRewardSpeech = true;
			}
		}
		
		/// <summary>
		/// After the reward speech the explore jump is completed on the controller and yes is
		/// recorded, which lets the waiting task resolve.
		/// </summary>
		protected override void OnDone()
		{
			if(showingRewardSpeech)
			{
				wmNavigationController.PerformJumpExplore();
				showingRewardSpeech = false;
				SetAnswer(SpeechTask.EAnswer.Yes);
			}
		}
	}
}
