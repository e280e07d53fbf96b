using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Tavern scene. It shows one table button per candidate side mission, zooms the camera to the
/// picked table and presents the mission as a speech.
/// </summary>
public class TavernUI : UIMonoBehaviour
{
	// Member Data parametrized ================================
	public AudioClip music;
    public SSButtonScene exitBtn;									// Buttons in the scene
	public SSButtonScene runningLogBtn;									// Buttons in the scene
	public Transform logBtnAnchor;
	public Transform exitBtnAnchor;
	public UIRoot uiRoot;											// UIRoot of the scene, for activation

	
	private bool isEditorModeEnabled;
	
	// Member Data ==============================================
    private List<Mission> candidateSideMissions;						// Candidate side missions the player can pick in the tavern
	/// <summary>
	/// -1 means no choice. OnTableBtn sets the next id, the zoom-in end moves it here, and
	/// ExtendedUpdate acts on it once and resets it.
	/// </summary>
	private int candidateChosenId = -1;									// Store the candidate chosen to enter in the flow
	private int candidateNextChosenId = -1;								// Store the candidate chosen to enter in the flow
	private Mission candidateSideMissionBeingPresented;					// Candidate side mission presentation
	
	// Object required to be accessed
	private WorldMapLightController mapLightController = null;
	public GameObject mapAndNavigationPrefab;
	private FlowSceneController flowSceneController = null;				// Common buttons

	// Speeches for each candidate side mission
	private PresentMissionTask presentMissionTask = null;				// Speeches for active side missions
	
	public Transform[] tablePositions;
	public GameObject tableButtonPrefab = null;								// Buttons of Agents
	List<bool> tableNextSideMissionAvailableByDifficulty;
	public GameObject tableButtonsRoot;
	private TableButton[] tableButtons;							// Buttons in the scene
	// ==========================================================

    private SpeechTask speechTask = null;								// Contains information about a task the player has to do

	private EventDelegate.Callback onSpeechDone = null;

	// HudButtonList
	public GameObject hudTopPrefab;
	private TopUI topUI = null;											// Instance of the HUD buttons

	public GameObject uiSceneControllerPrefab;
	
	public UICamera uiCamera;
	
	public SSButtonScene adBtn = null;
	public Transform adBtnAnchor = null;
	private AdFlowController adFlowController = null;

	public TavernUI() : base() { }
	
	
	protected override void ExtendedAwake()
	{
		// Clear runs first so that nothing from an earlier tavern survives into this one.
		Clear();
		
		// Must come before CreateMapLightController, which reads flowSceneController to decide the
		// ship-ready callback.
		FlowSceneController_Awake();

		// Prepare map light controller, used from tavern to allow a new ship to pick a site
		CreateMapLightController();
		
		ForceUIRootActive(uiRoot);

		HudStart();
		SetupDefaultUserDataUI ();
	}
	
	private void OnTapBackbround()
	{
	}
	
	protected override void ExtendedStart()
	{
		if (InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.RulesAndEditor) {
			isEditorModeEnabled = true;
		}

		// Show/configure presentations?
		SetupFlowTask(FlowManager.EScene.Tavern);
		
		// Let the camera finish the pass away before showing the speech task
		Camera camera = Camera.main;
		bool willCameraAnimate = false;
		// Camera.main is checked here before camera is swapped for the UI camera below. The tween
		// belongs to the main camera, while the 3D-follow buttons need the UI camera.
		UITweener cameraTweener = camera.GetComponent<UITweener>();
		if (cameraTweener != null && cameraTweener.enabled)
		{
			// Register to the event that will notify the end of the tweener
			EventDelegate.Add(cameraTweener.onFinished, OnCameraAnimFinished, true);	// Called when camera finished the pass forward (not looping passes)
			
			willCameraAnimate = true;
		}
		
		if (uiCamera != null) {
			camera = uiCamera.gameObject.GetComponent<Camera>();
		}

		// Buttons
		if (exitBtn != null) {
			string nodeSku = Session.Instance.NodeSku;
			// Outside editor mode, an empty node sku (tavern opened from the hangar) is treated
			// like a town and hides the exit.
			if (!IsEditorModeEnabled() && (string.IsNullOrEmpty(nodeSku) || InstanceManager.WorldMapManager.IsATown(nodeSku))) {
				exitBtn.SetIsVisible(false);	// Hide in towns
			} else {
				if (!InstanceManager.FlowManager.IsTavernCityButtonUnlocked()) {
					exitBtn.IsEnabled = false;
				}
				
				exitBtn.SetFollow3D(exitBtnAnchor, _camera : camera);
				exitBtn.SetOnClickDelegate(OnExitBtn);

			}
			// Registered even when hidden, so the base class still tracks it.
			RegisterButtonScene(UIMonoBehaviour.EButtonSceneId.Exit, exitBtn);
		}
		
		if (runningLogBtn != null) {
			// The same button is registered under both the Map and RunningLogMissions ids.
			RegisterButtonScene(EButtonSceneId.Map, runningLogBtn);
			runningLogBtn.SetFollow3D(logBtnAnchor, _camera : camera);
			runningLogBtn.SetOnClickDelegate(OnLogBtn);
			RegisterButtonScene(EButtonSceneId.RunningLogMissions, runningLogBtn);
			
			if (!InstanceManager.FlowManager.IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId.Map)) {
				runningLogBtn.IsEnabled = false;
			}
		}
		
		AdIsInited = false;

		if (adBtn != null)
		{
			adBtn.SetFollow3D(adBtnAnchor, _camera: camera);
			adBtn.SetOnClickDelegate(Ad_OnBtnClicked);
			// Starts hidden. It becomes visible only through Ad_OnAvailabilityChanged(true).
			adBtn.SetIsVisible(false);
		}

		// When the camera animates, flow tasks stay disabled until OnCameraAnimFinished enables
		// them or runs the tavern tutorial first.
		if (willCameraAnimate)
		{
			// Hide everything else during camera animation, it looks more natural
			StartPresentation();
		}
		else
		{
			// No camera animation, allow to start tasks
			SetFlowTaskIsEnabled(true);
		}

		InstanceManager.AudioManager.MusicCrossFade(music, 0.1f, true, false);


	}

	protected override bool IsEditorModeEnabled()
	{
		return isEditorModeEnabled;
	}
	
	
	
	private void OnCameraAnimFinished()
	{
		Camera camera = Camera.main;

		// Perform the accelerometer animation. As the camera finished its animation , the reference is the camera position/rotation
		if (camera != null)
		{
			CameraAccelerometer cameraAccelerometer = camera.GetComponent<CameraAccelerometer>();
			if (cameraAccelerometer != null)
			{
				// Uses the camera's final pose as the accelerometer's rest pose. Sampling it
				// before the tween ended would offset the tilt.
				cameraAccelerometer.pivotPosition = camera.transform.position;
				cameraAccelerometer.pivotRotation = camera.transform.rotation;
				cameraAccelerometer.ResetAccelerometer();
				cameraAccelerometer.enabled = true;
				
				Debug.Log("Accelerator enabled");
			}
		}
		
		EndPresentation();
		
		// Tutorials, only the Tavern need a start script
		if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachTavern) {
			// Set configuration for the speech options
			SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_tutorial_tavern_desc", RulesManager.ESpeechPage.P1);
			// Start tavern
			PerformSpeechTask(speechTask, OnFinishTutorialTavern);
		} else {
			// Initialize speech to present candidate side missions
			SetFlowTaskIsEnabled(true);
		}
	}
	
	protected override void OnFlowTasksDone()
	{
		base.OnFlowTasksDone();

		// Setup candidate side missions
		StartCandidateSideMissions();
		StartCandidatesUi();
	}

	// Called after buttons start animating into the corresponding position, before showing information
	void OnZoomInAnimFinished()
	{
		// activate Info , set the info from candidateNextChosenId
		candidateChosenId = candidateNextChosenId;
		candidateNextChosenId = -1;
	}
	
	// Called after buttons have moved into their corresponding position
	void OnZoomOutAnimFinished()
	{
		Camera mainCamera = Camera.main;
		
		// Perform the accelerometer animation
		if (mainCamera != null)
		{
			CameraAccelerometer cameraAccelerometer = mainCamera.GetComponent<CameraAccelerometer>();
			if (cameraAccelerometer != null)
			{
				cameraAccelerometer.enabled = true;
				
				Debug.Log("Accelerator enabled");
			}
		}
	}
	
	protected override void ExtendedSetAllButtonsSceneAreActive(bool _value)
	{
		SetCandidateUiIsActive(_value);
	}
	
	protected override void ExtendedSetAllButtonsSceneAreEnabled(bool _value)
	{
		// Enabling goes through RefreshCandidatesUi, so cooldown and already-active rules still
		// apply instead of turning every table on.
		if (_value)
		{
			RefreshCandidatesUi();
		}
		else
		{
			SetCandidateUiIsEnabled(false);
		}
	}
	
	
	// ******************************
	// Internal functions
	// ******************************
	
	private void Clear()
	{
		// Clears all UI and non-Ui objects
		ClearCandidateSideMissions();
		ClearCandidatesUi();
		ClearSpeechTask();
	}
	
	
	protected override void ExtendedOnDestroy()
	{
		// Clear all objects not in the ui root
		Clear();

		if (mapLightController != null) {
			mapLightController.OnDestroy();
			mapLightController = null;
		}

		flowSceneController = null;

		topUI = null;
		
		Ad_Destroy();
		
	}
	
	
	protected override void ExtendedUpdate()
	{
		// Consumes the choice made by the zoom-in. Resetting to -1 keeps the presentation from
		// starting again every frame.
		if (candidateChosenId > -1)
		{
			OnSideMissionSelected(candidateChosenId);
			
			// Reset chosen Id to avoid re-entering here
			candidateChosenId = -1;
		}


		

		if (presentMissionTask != null) {
			presentMissionTask.Update();
		}

		if (HasHangar ()) {
			InstanceManager.MyUserData.currentShip.Update();
		}

		if (mapLightController != null) {
			mapLightController.Update();
		}
		
		MissionData missionData = GetMissionData();
		if (missionData != null && InstanceManager.Config.UseLimitSideMissions()) {
			List<string> diffSkus = Mission.difficultySkus;
			if (diffSkus != null) {
				int diffNum = diffSkus.Count;
				bool diffLists = false;
				
				// No snapshot yet means the UI has never been refreshed in limit mode, so force a
				// refresh.
				if ((object)tableNextSideMissionAvailableByDifficulty == null) {
					diffLists = true;
				}
				
				if (!diffLists) {
					// Index i is compared with the snapshot that RefreshCandidatesUi fills by
					// (int)difficulty. This relies on the i-th difficulty sku mapping to enum
					// value i.
					for (int i = 0; i < diffNum && !diffLists; ++i) {
						Mission.EDifficulty diff = Mission.SkuToEDifficulty(diffSkus[i]);
						
						// A difficulty becomes pickable once its cooldown is at or below zero. Any
						// change against the snapshot triggers one refresh so timers and buttons
						// switch over.
						bool isAvail = missionData.GetTimeLeftForPickingNextMissionOfDifficulty(diff) <= 0;
						
						diffLists = isAvail != tableNextSideMissionAvailableByDifficulty[i];
					}
				}
				
				if (diffLists) {
					RefreshCandidatesUi();
				}
			}
		}

		if (InstanceManager.FlowManager != null) {
			InstanceManager.FlowManager.UpdateFlowSafe();
		}
		
		Ad_Update();
	}
	
	public void OnExitBtn(GameObject _from)
	{
		// Back to the city. Edition mode takes the player to the city too.
		UISceneController.Instance.FlowStartGoingToCity(false, true);
		NotifyButtonSceneClicked(exitBtn);
	}
	
	
	
	// ******************************
	// Side missions
	// ******************************
	/// <summary>
	/// Return the mission data.
	/// </summary>
	/// <returns>Current's user mission data. Null if there's no mission data.</returns>
	private MissionData GetMissionData()
	{
		return InstanceManager.MyUserData.missionData;
	}

	/// <summary>
	/// Only to be called from tavern.
	/// Load current candidate side missions to be presented in the tavern.
	/// </summary>
	private void StartCandidateSideMissions()
	{
		candidateChosenId = -1;

		// Load from the tavern controller
		bool isEditorMode = IsEditorModeEnabled();
		// The two flags are always opposite: editor mode forgets already loaded missions, normal
		// play forgets discarded ones.
		bool clearMemoryOfLoadedMissions = isEditorMode;
		bool clearMemoryOfDiscardedMissions = !isEditorMode;
		// Take the side missions from the current node
		string currentNodeSku = Session.Instance.NodeSku;
		if (string.IsNullOrEmpty(currentNodeSku))
		{
			// Tavern is being opened from the hangar (nodeSku = null), so take the tavern of the current world map node
			currentNodeSku = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
		}
		candidateSideMissions = InstanceManager.TavernController.GetCandidateSideMissions(currentNodeSku, clearMemoryOfLoadedMissions, clearMemoryOfDiscardedMissions);
		
		RefreshCandidatesUi();
	}



	/// <summary>
	/// Return the amount of side missions allowed to be picked (depending on missions amount the player currently has).
	/// </summary>
	/// <returns>amount of side missions the player can take.</returns>
	private int GetSideMissionsAmountAllowedToBePicked()
	{
		MissionData navicertData = GetMissionData();
		int currentSideMissionsAmount = navicertData.GetSideMissionsRunningAmount();
		// Free slots = max - running, clamped at 0. For example, max 3 with 1 running gives 2; max
		// 3 with 5 running gives 0.
		int candidateSideMissionsAmount = navicertData.GetMaxSideMissionsAmount() - currentSideMissionsAmount;
		if( candidateSideMissionsAmount < 0 )
		{
			candidateSideMissionsAmount = 0;
		}
		return candidateSideMissionsAmount;
	}



	/// <summary>
	/// Picks a mission from the list of candidates, accepting it in the mission data.
	/// </summary>
	/// <param name="_mission">Candidate mission to pick.</param>
	private void PickCandidateSideMission(Mission _mission)
	{
		if (candidateSideMissions == null)
		{
			Debug.LogError("Assert: No candidate side mission can be picked as there's no candidate side missions at all.");
			return;
		}
		
		if (_mission == null)
		{
			Debug.LogError("Assert: A null candidate side mission can't be picked.");
			return;
		}
		
		// Main missions are accepted with the extra true flag, side missions without it, and any
		// other type is not accepted.
		switch (_mission.Type) {
		case Mission.EType.Main:
			// Pick candidate mission, setting current values
			GetMissionData().AcceptMainMission (_mission.Id, true);
			break;
		case Mission.EType.Side:
			GetMissionData().AcceptSideMission(_mission.Id);
			break;
				
		}

		RefreshCandidatesUi();

		// Refresh happens before the flow manager is notified, so the tables already reflect the
		// new mission.
		InstanceManager.FlowManager.NotifyMissionPickedInTavern(_mission);
	}
	
	
	/// <summary>
	/// Clears the candidate side missions, to load a new set of them.
	/// </summary>
	private void ClearCandidateSideMissions()
	{
		candidateChosenId = -1;
		candidateSideMissionBeingPresented = null;
		// Clear tavern missions
		if (candidateSideMissions != null)
		{
			candidateSideMissions = null;

		}
	}
	
	private void PresentCandidateSideMissionPresentation(int _missionIndex, RulesManager.ESpeechPage _page)
	{
		if (candidateSideMissions != null && _missionIndex >= 0 && _missionIndex < candidateSideMissions.Count)
		{
			candidateSideMissionBeingPresented = GetCandidateSideMissionsById(_missionIndex);
			
			if (candidateSideMissionBeingPresented != null) {
				StartPresentation ();
				// Returns any previous present task to the TaskManager before a new one is taken.
				ClearPresentMission();
				presentMissionTask = InstanceManager.TaskManager.GetPresentMissionTask(candidateSideMissionBeingPresented, true, SpeechBodyOptionsSet.EBackBehaviour.SelectNo);
				presentMissionTask.Perform(OnPresentCandidateSideMissionDone);

				// Tutorial: Teach how to read the danger level (feedback flash)
				TopUI hudTop = UISceneController.Instance.GetTopUI();
				if (hudTop != null) {
					hudTop.StartDangerLevelBlink(candidateSideMissionBeingPresented.Difficulty, true);
				}
			}
		}
		else
		{
			Debug.LogError("Index " + _missionIndex + " invalid for candidate side missions.");
		}
	}
	
	private Mission GetCandidateSideMissionsById(int _candidateId)
	{
		Mission mission = null;
		if (candidateSideMissions != null && _candidateId > -1 && _candidateId < candidateSideMissions.Count)
		{
			mission = candidateSideMissions[_candidateId];
		}
		return mission;
	}
	
	private void OnPresentCandidateSideMissionDone()
	{
		if (presentMissionTask != null)	{
			SpeechTask.EAnswer answer = presentMissionTask.SpeechPageAnswer;
			
			switch (answer)
			{
			case SpeechTask.EAnswer.Yes:
				// Go to map setup for the mission, if contains destination.
				PickCandidateSideMission(presentMissionTask.MissionToPresent);
				break;
			// Every answer other than Yes leaves the candidates untouched.
			default:
				// Pick mission dismissed: no special logic needed, just show the rest of the candidates
				break;
			}
			
			// Release mission present task
			ClearPresentMission();
		}
		
		EndPresentation();
	}


	// ******************************
	// Sailing: Navigation map
	// ******************************
	private void CreateMapLightController()
	{
		if (mapLightController == null)
		{
			// Depending on flow controller sky
			WorldMapLightController.CheckIfShipIsReadyToSail checkForShipReady = null;
			string currentNodeSku = Session.Instance.NodeSku;
			// The ship-ready check is only wired on a node with a hangar, and only if the flow
			// controller was found in Awake.
			if (! string.IsNullOrEmpty(currentNodeSku) && InstanceManager.WorldMapManager.HasHangar(currentNodeSku) && flowSceneController != null)
			{
				checkForShipReady = flowSceneController.PvE_CheckIfShipIsReadyToFight;	// Callback to flowSceneController, that knows about the current's node connections
			}
			
			mapLightController = new WorldMapLightController();
			mapLightController.Setup(transform, mapAndNavigationPrefab, checkForShipReady, WorldMapAndNavigationController.EMissionLogMode.Open);
		}
	}
	
	private void OpenMap()
	{
		// Hide SS buttons
		SetAllButtonsSceneAreActive(false);			// Hide the buttons while the map is shown
		// Open complete mode
		mapLightController.OpenMap(OnCloseMap);
	}
	
	private void OnCloseMap()
	{
		// Return
		SetAllButtonsSceneAreActive(true);			// Show buttons after the map was closed
		
		// Refresh for missions
		RefreshCandidatesUi();
	}
	
	private bool HasHangar()
	{
		string currentNodeSku = Session.Instance.NodeSku;
		return ! string.IsNullOrEmpty(currentNodeSku) && InstanceManager.WorldMapManager.HasHangar(currentNodeSku);
	}
	
	// ******************************
	// Running log
	// ******************************
	/// <summary>
	/// Running log button click.
	/// </summary>
	/// <param name="_from">Object notifying the click.</param>
	/// 
	private void OnLogBtn(GameObject _from = null)
	{
		// Show the mission log
		OpenMap();
		
		NotifyButtonSceneClicked(runningLogBtn);
	}
	
	private int GetRunningMissionsAmount()
	{
		MissionData missionData = GetMissionData();
		List<int> sideMissionServerIds = missionData.GetSideMissionServerIds();
		// A null id list counts as zero running missions.
		return (sideMissionServerIds == null) ? 0 : sideMissionServerIds.Count;
	}


	private void CancelRunningSideMission(int _missionIndex)
	{
		// Get mission data
		MissionData missionData = GetMissionData();
		// The index refers to the running-mission server id list, not to the candidate list.
		List<int> sideMissionServerIds = missionData.GetSideMissionServerIds();
		
		if (sideMissionServerIds == null)
		{
			Debug.LogError("Assert: No side missions are currently running, so we can't cancel any side mission.");
			return;
		}
		
		// Validate
		if (_missionIndex < 0 || _missionIndex >= sideMissionServerIds.Count)
		{
			Debug.LogError("Assert: No side missions found for index " + _missionIndex);
			return;
		}
		
		// Kill mission
		int serverId = sideMissionServerIds[_missionIndex];
		Mission removed = missionData.GetSideMissionByServerId(serverId);
		if (removed != null)
		{
			missionData.CancelSideMissionByServerId(serverId, true);
			RefreshCandidatesUi();
		}
	}
	
	private void FlowSceneController_Awake()
	{
		// One time initialization
		if (flowSceneController == null && InstanceManager.FlowManager != null) {
			flowSceneController = InstanceManager.FlowManager.GetFlowSceneController();
			flowSceneController.Setup (FlowManager.EScene.Tavern, OnGoToHangar, null, OpenMap);
		}
	}

	private void OnGoToHangar()
	{
		UISceneController.Instance.FlowStartGoingToCity(true, true);
	}
	
	private void StartPresentation()
	{
		// Hide buttons while the presentation is being shown
		SetAllButtonsSceneAreActive(false);
	}

	private void EndPresentation()
	{
		// Return
		SetAllButtonsSceneAreActive(true);
		
		Camera mainCamera = Camera.main;
		if (mainCamera != null)
		{
			TweenPosition tweenPosition = mainCamera.GetComponent<TweenPosition>();
			if (tweenPosition != null)
			{
				// Resets the camera tween so the next zoom starts from its initial state.
				tweenPosition.ResetToBeginning();
			}
		}

		// Stop blink
		TopUI hudTop = UISceneController.Instance.GetTopUI();
		if (hudTop != null) {
			hudTop.StopDangerLevelBlink();
		}
	}

	// ******************************
	// PresentMission task
	// ******************************
	private bool IsPresentingMission()
	{
		return (presentMissionTask != null);
	}
	
	/// <summary>
	/// Clears the present mission task if not null, returning it to the TaskManager.
	/// </summary>
	private void ClearPresentMission()
	{
		if (presentMissionTask != null)
		{
			InstanceManager.TaskManager.ReturnTask(presentMissionTask);
			presentMissionTask = null;
		}
	}

	// ******************************
	// Candidate sides UI
	// ******************************
	// UI Table positions and behaviours
	private void StartCandidatesUi()
	{
		StartTables();
		RefreshCandidatesUi();
	}


	private void ClearCandidatesUi()
	{
		tableButtons = null;
	}
	
	private void SetCandidateUiIsEnabled(bool _value)
	{
		if (candidateSideMissions != null)
		{
			int candidateSideMissionsAmount = candidateSideMissions.Count;
			for (int i = 0; i < candidateSideMissionsAmount; ++i) {
				int c = CandidateSideMissionIdToTableId(i);
				TableButton tableButton = GetTableButton(c);
				if (tableButton != null) {
					tableButton.ButtonIsEnabled = _value;
				}
			}
		}
	}
	
	private void SetCandidateUiIsActive(bool _value)
	{
		if (candidateSideMissions != null)
		{
			int candidateSideMissionsAmount = candidateSideMissions.Count;
			for (int i = 0; i < candidateSideMissionsAmount; ++i) {
				int c = CandidateSideMissionIdToTableId(i);
				TableButton tableButton = GetTableButton(c);
				if (tableButton != null) {
					tableButton.IsActive = _value;
				}
			}
		}
	}
	
	private void RefreshCandidatesUi()
	{
		if (candidateSideMissions != null)
		{
			int candidateSideMissionsAmount = candidateSideMissions.Count;
			int tableId;
			Mission candidateMission;
			TableButton tableButton;
			// Used only outside limit mode, where tables are hidden once no slot is free.
			bool isSideMissionShownByCase = GetSideMissionsAmountAllowedToBePicked() > 0;
			MissionData missionData = GetMissionData();
			
			for (int i = 0; i < candidateSideMissionsAmount; ++i)
			{
				// Reference and calculate some data
				tableId = CandidateSideMissionIdToTableId(i);
				candidateMission = candidateSideMissions[i];
				tableButton = GetTableButton(tableId);
				if (tableButton != null)
				{
					// Enable mission buttonss
					if (InstanceManager.Config.UseLimitSideMissions()) {
						if ((object)tableNextSideMissionAvailableByDifficulty == null) {
							// Built lazily with every difficulty available; entries are then
							// overwritten per candidate.
							tableNextSideMissionAvailableByDifficulty = new List<bool>();
							
							for (int d = 0, dEnd = Mission.difficultySkus.Count; d < dEnd; ++d) {
								tableNextSideMissionAvailableByDifficulty.Add(true);
							}
						}
						
						Mission.EDifficulty missionDifficulty = candidateMission.Difficulty;
						double timeLeft = missionData.GetTimeLeftForPickingNextMissionOfDifficulty(missionDifficulty);
						int index = (int)missionDifficulty;
						tableNextSideMissionAvailableByDifficulty[index] = (timeLeft <= 0);
						
						if (tableNextSideMissionAvailableByDifficulty[index]) {
							tableButton.HideTimerPanel();
							// Available and not already running: clickable. Otherwise a countdown
							// is shown and the button is disabled.
							tableButton.ButtonIsEnabled = ! candidateMission.IsActive();
						} else {
							tableButton.ShowTimerPanel(timeLeft);
							tableButton.ButtonIsEnabled = false;
						}
					} else {
						tableButton.ButtonIsEnabled = ! candidateMission.IsActive();
						tableButton.ButtonIsVisible = isSideMissionShownByCase && ! candidateMission.IsActive();
					}
				}
			}
		}
	}
	
	
	private void OnSideMissionSelected(int _candidateId)
	{
		// Start wait time to espose the speech
		ResetDelayBeforeSpeech();


		// Start show candidate side mission
		if (GetSideMissionsAmountAllowedToBePicked() > 0)
		{
			PresentCandidateSideMissionPresentation(_candidateId, RulesManager.ESpeechPage.P1);
		}
		else
		{
			// Pass config to the speech for enering side missions above limit
			SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_sm_limit", RulesManager.ESpeechPage.P1);
			PerformSpeechTask(speechTask);		// No callback, the UI will reset the task
		}
	}
	
	// ******************************
	// Internal function
	// ******************************
	private void StartTables()
	{
		// Create the buttons for the selectable faction
		if (tablePositions != null && tableButtons == null)
		{
			// Calculate camera
			Camera camera = null;
			if (uiCamera != null)
			{
				camera = uiCamera.gameObject.GetComponent<Camera>();
			}
			
			// Create the buttons in all the tables and setup its properties
			int tableButtonsLength = tablePositions.Length;
			tableButtons = new TableButton[tableButtonsLength];
			int limit = (candidateSideMissions == null) ? 0 : candidateSideMissions.Count;
			// Buttons = min(positions, candidates). For example, 5 positions and 3 candidates give
			// an array of 5 with buttons in slots 0 to 2 and null in slots 3 and 4.
			if (limit < tableButtonsLength) {
				tableButtonsLength = limit;
			}

			for (int i = 0; i < tableButtonsLength; ++i)
			{
				// Build butotn
				Transform tablePosition = tablePositions[i];
				Transform timeLeftAnchor = tablePosition.FindChild("TimerPanelAnchor");
				GameObject go = NGUITools.AddChild(tableButtonsRoot, tableButtonPrefab);
				go.name = "BtnFaction_" + i;
				TableButton tableButton = go.GetComponent<TableButton>();
				if (tableButton != null)
				{
					// Setup and create scene
					// Host the candidate side mission, when the button is clicked a miniprofile must appear representing the which mission is being requested
					tableButton.Setup(tablePosition, camera, timeLeftAnchor, GetCandidateSideMissionsById(i));
					tableButton.SetButtonOnClick(OnTableBtn);
				}
				tableButtons[i] = tableButton;
			}
		}
	}

	private int CandidateSideMissionIdToTableId(int _candidateSideMissionId)
	{
		// Candidate i always sits at table i.
		return _candidateSideMissionId;
	}

	private TableButton GetTableButton(int _tableId)
	{
		// Out-of-range ids and empty slots return null, so callers skip tables without a
		// candidate.
		return (tableButtons != null && _tableId >= 0 && _tableId < tableButtons.Length) ? tableButtons[_tableId] : null;
	}

	private void OnTableBtn(GameObject _from)
	{
		if (tableButtons != null)
		{
			int firstIndex = 0, tableButtonsLength = tableButtons.Length;
			// The table index found here doubles as the candidate id.
			while (firstIndex < tableButtonsLength && tableButtons[firstIndex].button.gameObject != _from) {
				++firstIndex;
			}
			
			if (firstIndex < tableButtonsLength)
			{
				candidateNextChosenId = firstIndex;
				
				Debug.Log ("OnTableBtn " + firstIndex);

				// Camera animation towards the selected table
				Camera camera = Camera.main;

				//Disable Accelerometer Camera
				CameraAccelerometer cameraAccelerometer = camera.GetComponent<CameraAccelerometer>();
				if (cameraAccelerometer != null)
				{
					// Turned off so that it does not fight the tween. It is turned back on when
					// the zoom-out finishes.
					cameraAccelerometer.enabled = false;
				}
				
				TweenPosition tweenPosition = camera.GetComponent<TweenPosition>();
				if (tweenPosition != null)
				{
					StartPresentation();
					
					// Disabled while from and to are rewritten, then re-enabled so the tween
					// restarts from the current pose.
					tweenPosition.enabled = false;
					tweenPosition.from = camera.transform.position;
					// Offset toward the table. For example, a camera at (0, 2, -10) and a button
					// at (4, 100) give a target of (2, 1, -9.5).
					tweenPosition.to = new Vector3(
						camera.transform.position.x + tableButtons[firstIndex].button.transform.position.x * 0.5f,
						camera.transform.position.y - tableButtons[firstIndex].button.transform.position.y * 0.01f,
						camera.transform.position.z + 0.5f
					);
										
					tweenPosition.duration = 1;
					EventDelegate.Add(tweenPosition.onFinished, OnZoomInAnimFinished, true);
					tweenPosition.method = UITweener.Method.EaseIn;
					tweenPosition.enabled = true;
					tweenPosition.PlayForward();
				}
			}
		}
	}

	private void SetAllTableButtonsActive(bool _value)
	{
	}

	protected override void OnSpeechOn()
	{
		SetAllButtonsSceneAreActive(false);
	}
	
	protected override void OnSpeechOff()
	{
		SetAllButtonsSceneAreActive(true);

		Camera camera = Camera.main;
		TweenPosition tweenPosition = camera.GetComponent<TweenPosition>();
		if (tweenPosition != null)
		{
			// Plays the zoom-in backwards to return the camera; its end re-enables the
			// accelerometer.
			EventDelegate.Add(tweenPosition.onFinished, OnZoomOutAnimFinished, true);
			tweenPosition.enabled = true;
			tweenPosition.duration = 1;
			tweenPosition.method = UITweener.Method.EaseIn;
			tweenPosition.PlayReverse();
		}
		Debug.Log("OnTableBtn Exit ");
	}
	
	private void ClearSpeechTask()
	{
		// The task is returned only while the TaskManager exists, but the references are always
		// dropped.
		if (speechTask != null && InstanceManager.TaskManager != null) {
			// Reset speech info
			InstanceManager.TaskManager.ReturnTask(speechTask);
		}
		speechTask = null;
		onSpeechDone = null;
	}

	/// <summary>
	/// Performs the speech task.
	/// </summary>
	/// <param name="_task">A valid SpeechTask reference.</param>
	private void PerformSpeechTask(SpeechTask _task, EventDelegate.Callback _onSpeechDone = null)
	{
		// Clear previous task
		ClearSpeechTask();			// Remove stablished callbacks

		// Configure UI and callbacks
		onSpeechDone = _onSpeechDone;
		
		speechTask = _task;
		if (speechTask != null) {
			speechTask.Perform(OnSpeechTaskDone);
		}
	}
	
	/// <summary>
	/// Callback to be called when the speech task has been completed.
	/// The speech task and its callback delegate reference will be purged.
	/// </summary>
	private void OnSpeechTaskDone()
	{
		if (onSpeechDone != null)
		{
			// The callback runs before the task is returned and the references are cleared.
			onSpeechDone();
		}
		
		// Clear built-in after notifying
		ClearSpeechTask();
	}

	// ******************************
	// HUD methods
	// ******************************
	private void HudStart()
	{
		GameObject go;
		// uiCamera must be assigned, because the HUD is parented to it.
		GameObject parent = uiCamera.gameObject;
		if (uiSceneControllerPrefab != null)
		{
			go = NGUITools.AddChild(parent, uiSceneControllerPrefab);
			Vector3 localPosition = go.transform.localPosition;
			// The z offsets place the scene controller at -20 and the top HUD at 10 relative to
			// the UI camera.
			go.transform.localPosition = new Vector3(localPosition.x, localPosition.y, -20f);
		}

		if (hudTopPrefab != null)
		{
			go = NGUITools.AddChild(parent, hudTopPrefab);
			Vector3 localPosition = go.transform.localPosition;
			go.transform.localPosition = new Vector3(localPosition.x, localPosition.y, 10f);
			topUI = go.GetComponent<TopUI>();
			if (topUI != null)
			{
				topUI.SetShopIsVisible(false);
				topUI.SetProfileIsVisible(false);
				// The danger level stays visible because the mission presentation makes it blink.
				topUI.SetDangerLevelIsVisible(true);
				topUI.SetStarterPackIsVisible(false);
			}
		}
	}


	protected override void OnTutorialStarted(FlowManager.ETutorialType _tutorialType)
	{
		switch (_tutorialType) {
		case FlowManager.ETutorialType.TeachMap:
			TeachButton(UIMonoBehaviour.EButtonSceneId.Map, OnTutorialStepDone);
			break;
		}
	}

	private void OnTutorialStepDone()
	{

	}

	private void OnFinishTutorialTavern()
	{
		InstanceManager.FlowManager.FinishTutorial(FlowManager.ETutorialType.TeachTavern);

		SetFlowTaskIsEnabled(true);
	}

	private bool AdIsInited {
		get;
		set;
	}

	private void Ad_Destroy()
	{
		adBtn = null;
		adBtnAnchor = null;
		
		if (adFlowController != null) {
			adFlowController.Destroy();
			adFlowController = null;
		}

		AdIsInited = false;
	}

	private void Ad_OnBtnClicked(GameObject _from = null)
	{
		if (adFlowController != null)
		{
			adFlowController.OnAdClicked();
		}
	}

	private void Ad_OnAdWatched(bool _successful)
	{
		// Check if success means user watched full video
		if (_successful)
		{
			// Disable current add, so multiple clicks on ad btn will no longer be sent
			Ad_OnAvailabilityChanged(false);

			// Dropping the controller makes further ad button clicks do nothing in
			// Ad_OnBtnClicked.
			if (adFlowController != null)
			{
				adFlowController.Destroy();
				adFlowController = null;
			}
		}
	}

	private void Ad_OnAvailabilityChanged(bool _isAvailable)
	{
		if (adBtn != null)
		{
			adBtn.SetIsVisible(_isAvailable);
		}
	}
	
	private void Ad_Update()
	{
	}
}
