/*
 * Drives the world-map screen. Setup builds the sector's map controller, the missions log and the
 * ship panel once, and each Open fills the log's chapter header, lays the unlocked missions onto
 * map and log, and shows or hides the map, the log and the bottom HUD. Node clicks arrive through
 * EventManager and pick either the dock button (the ship's node) or the go button (a node in the
 * list cached by DoSetModeShipStill). The TeachMap tutorial timer and the mission-log animation
 * advance from ExtendedUpdate, while the highlight-mission presentation advances through
 * completion callbacks. DisableUi and EnableUi share the uiIsEnabled flag with the button refresh
 * code.
 */
using UnityEngine;
using System.Collections.Generic;

public class WorldMapAndMissionsController : UIMonoBehaviour, EventListener
{
	/// <summary>
	/// Set at the end of Setup. Later Setup calls are ignored, even for another sector, and the
	/// per-frame sector-name refresh waits for it.
	/// </summary>
	private bool hasBeenSetup = false;
	public WorldMapAndMissionsFactory factory;
	public GameObject hudBottomRoot;			// Altres botons es miren des de l'editor

	/// <summary>
	/// The last node given to RefreshNodeButton. GoToNode sends it as the destination, and
	/// NeedsNodeSelectedToBeTracked compares it with the next node toward the main mission.
	/// </summary>
	private string nodeSelectedSku=null;
	/// <summary>
	/// Created on first use and reused for later GoToNode calls; only nodeSku is overwritten before
	/// each dispatch.
	/// </summary>
	private WorldMapGoToNode goToNodeEvent=null;

	/// <summary>
	/// Set by Pause and Resume. While true, ExtendedUpdate skips the tutorial timer, the
	/// sector-label refresh and the mission-log animation.
	/// </summary>
	private bool paused = false;
	/// <summary>
	/// Set in OnDisable so the next OnEnable can replay the current tutorial step.
	/// </summary>
	private bool needsToResume = false;

	public VALLARAButton btnGo;
	public VALLARAButton btnDock;
	public VALLARAButton btnFight;
	/// <summary>
	/// Whichever of btnDock or btnGo RefreshNodeButton chose last. This is the button that is
	/// enabled and disabled with the UI and while a mission focus plays.
	/// </summary>
	private VALLARAButton currentBtn;

	private string currentSectorSku;

	private WorldMapController mapController = null;
	/// <summary>
	/// Filled by DoSetModeShipStill and null until then. While it is null, clicks on nodes other
	/// than the ship's node do nothing. Its first entry is the node the tutorial arrow points at.
	/// </summary>
	private List<string> navigableNodesFromCurrentNode = null;
	
	private MissionData missionData = null;
	private MissionsLog missionsLog = null;
	/// <summary>
	/// A value of -1 means no mission is selected. InitMissions sets it to -1, and Open clears it
	/// through SelectMission(-1).
	/// </summary>
	private long selectedMissionId;
	private bool isPresentingMissions;
	/// <summary>
	/// None means no presentation is running. IsPresentingAHighlightMission tests this field
	/// against None.
	/// </summary>
	private EPresentHighlightMissionState presentHighlightMissionState;
	private Mission presentHighlightMission;
	/// <summary>
	/// Passed in by Setup. When false, SetupMissions never picks a highlight mission, so no
	/// presentation starts.
	/// </summary>
	private bool canPresentHighlightMission = false;
	private bool missionsHasBeenSetup = false;

	/// <summary>
	/// Read from RulesManager on each access. SetupMissions compares the unlocked mission count
	/// with it to decide whether to show the more-missions warning.
	/// </summary>
	public static int MaxNumberOfActiveMissions
	{
		get
		{
			return RulesManager.Instance.GetMaxMissionsSlots();
		}
	}

	/// <summary>
	/// Only WorldMapAndNavigation lets node clicks sail the ship (CanSail) and lets new missions
	/// play their presentation (CanPresentMissions).
	/// </summary>
	public enum EMode
	{
		None = 0,

		Tavern,
		WorldMapAndNavigation
	}
	private EMode mode;

	private const FlowManager.ETutorialType TUTORIAL_TYPE_TEACH_MAP = FlowManager.ETutorialType.TeachMap;
	/// <summary>
	/// Init waits 3 seconds with map input disabled, PointToNode puts an arrow on the first
	/// navigable node, PointToBtnGo waits 0.2 seconds and then points at the go button, and Finish
	/// hides the arrow.
	/// </summary>
	private enum ETutorialStep
	{
		None = 0,

		Init,
		PointToNode,
		PointToBtnGo,
		Finish
	};
	private ETutorialStep tutorialStep;
	/// <summary>
	/// Seconds left before OnTutorialTimerDone fires. Zero means no timer is running.
	/// </summary>
	private float tutorialTimer;

	public ShipInfoPanel shipInfoPanel;
	private FlowSceneController flowSceneController;
	private EMissionLogAnimType missionLogAnimType;
	private EMissionLogAnimStep missionLogAnimStep;
	/// <summary>
	/// Remembers Open's showMissionLog argument, so the Done step of the highlight presentation
	/// toggles the log only when the caller asked for it.
	/// </summary>
	private bool missionLogOpenByDefault = true;

	/// <summary>
	/// False between DisableUi and EnableUi. ExtendedStart and RefreshNodeButton read it so a
	/// button shown or swapped during a presentation stays disabled.
	/// </summary>
	private bool uiIsEnabled = true;

	/// <summary>
	/// Registers the four events handled in ExtendedOnCustomEvent; ExtendedOnDestroy removes the
	/// same four. When the current scene is the world map, the flow scene controller is set up
	/// here, before Start.
	/// </summary>
	protected override void ExtendedAwake()
	{
		paused = false;
		needsToResume = false;

		// listeners
		EventManager.Instance.AddEventListener(EventManager.EventName.MissionInLogClicked, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.MissionCancel, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.WorldMapClickOnNode, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.WorldMapDoubleClickOnNode, this, false);

		// Change to scene world map because it's needed for node mission indicator pop-up
		if(InstanceManager.FlowManager!=null && InstanceManager.FlowManager.GetCurrentScene()==FlowManager.EScene.WorldMapAndNavigation)
		{	// Se setupeja aqui para que PvP Manager obtenga pendingplayers, y los puntos de la ship
			FlowSceneController flowSceneCtrl = InstanceManager.FlowManager.GetFlowSceneController();
			if(flowSceneCtrl!=null)
			{
				flowSceneCtrl.Setup(FlowManager.EScene.WorldMapAndNavigation);
			}
		}
	}

	protected override void ExtendedStart()
	{
		// Without a fight button, neither the arena toggle nor the anchor stretching below runs.
		if(btnFight!=null)
		{
			if(InstanceManager.Config.UseArenaInMap())
			{
				NGUITools.SetActiveSelf(btnFight.gameObject, true);
				btnFight.isEnabled = IsBtnFightEnabled() && uiIsEnabled;
			}else
			{
				NGUITools.SetActiveSelf(btnFight.gameObject, false);
			}

			// Estamos utilizando un uiwidget que ocupa igual que el root, pero no entendemos porqué en multiresolución
			// nos sale un panel de 480x272, ni porque cuando entramos en mapa, el clip rect del mapfragmentholder viene
			// como si el widget tuviera el tamaño de 640x272. Es como si lo cogiera al iniciar la escena de mapa demasiado de hora.
			// Esto es para que funcione. Sopotrta multiresolución.
			UIWidget widget = GetComponent<UIWidget>();
			if(widget!=null)
			{
				UIRoot root = GetComponentInParent<UIRoot>();
				if(root!=null)
				{
					// All four anchors target the UIRoot with an absolute offset of 0, so the
					// widget spans the root's rectangle. UpdateAnchors applies the new targets at
					// once.
					widget.leftAnchor.target = root.transform;
					widget.leftAnchor.absolute = 0;
					widget.rightAnchor.target = root.transform;
					widget.rightAnchor.absolute = 0;
					widget.topAnchor.target = root.transform;
					widget.topAnchor.absolute = 0;
					widget.bottomAnchor.target = root.transform;
					widget.bottomAnchor.absolute = 0;

					widget.UpdateAnchors();
				}
			}
		}
	}

	protected override void ExtendedOnDestroy()
	{
		// listeners
		if(EventManager.Instance!=null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.MissionInLogClicked, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.MissionCancel, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.WorldMapClickOnNode, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.WorldMapDoubleClickOnNode, this);
		}

		// SideMissionLost_Clear resets the lost mission's server id to -1 and drops its done
		// callback.
		factory = null;
		hudBottomRoot = null;
		nodeSelectedSku = null;
		goToNodeEvent = null;
		mapController = null;
		navigableNodesFromCurrentNode = null;
		missionData = null;
		missionsLog = null;
		shipInfoPanel = null;
		btnGo = null;
		btnDock = null;
		currentBtn = null;
		flowSceneController = null;
		SideMissionLost_Clear();
	}

	void OnEnable()
	{
		// Cuando salimos de la escena, se llama a OnDisable, fijando needsToResume a true.
		// Cuando volvemos a entrar en la escena, hacemos SetTutorialStep() para que continúe.
		if(needsToResume)
		{
			needsToResume = false;
			// Passing the current step runs its exit branch and then its entry branch again; for
			// example, Init restarts its 3-second timer and disables map input again.
			SetTutorialStep(tutorialStep);
		}
	}

	void OnDisable()
	{
		needsToResume = true;
	}

	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	protected override void ExtendedUpdate()
	{
		if(!paused)
		{
			if(IsTutorialTeachMapEnabled())
			{
				TutorialUpdate();
			}
			if(HasBeenSetup())
			{
				// The label is rewritten every frame from currentSectorSku once setup has
				// finished.
				UpdateSectorName(currentSectorSku);
			}

			// The animation is only ticked while an animation type is active; the step machine
			// sets the type back to None when it finishes.
			if(missionLogAnimType!=EMissionLogAnimType.None)
			{
				MissionLog_Update();
			}
		}
	}

	public bool HasBeenSetup()
	{
		return hasBeenSetup;
	}

	/// <summary>
	/// SetMode must run before CanSail reads the mode. InitMissions only stores the data and sets
	/// up the log; missions are laid onto map and log later, by Open.
	/// </summary>
	public void Setup(string _sectorSku, MissionData _missionData, EMode _mode, bool _canPresentHighlightMission)
	{
		if(!HasBeenSetup())
		{
			currentSectorSku = _sectorSku;
			canPresentHighlightMission = _canPresentHighlightMission;
			SetMode(_mode);

			bool canSail = CanSail();

			mapController = factory.GetMapController(_sectorSku);
			mapController.Setup(_sectorSku, _missionData, canSail);

			InitMissions(_missionData);
			UpdateSectorName(_sectorSku);
			InitShipInfo();

			hasBeenSetup = true;
		}
	}

	private void UpdateSectorName(string _sectorSku)
	{
		UILabel sectorNameLabel = factory.GetSectorNameLabel();
		if(sectorNameLabel!=null)
		{
			string sectorTidName = InstanceManager.WorldMapManager.GetSectorTidName(_sectorSku);
			// Falls back to showing the raw sector sku when no localised name id exists.
			if(string.IsNullOrEmpty(sectorTidName))
			{
				sectorNameLabel.SetText(_sectorSku);
			}else
			{
				sectorNameLabel.Tid = sectorTidName;
			}
		}
	}

	protected override void ExtendedOnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
		case EventManager.EventName.MissionInLogClicked:
			MissionInLogClicked ev1 = _ev as MissionInLogClicked;
			if(ev1!=null)
			{
				SelectMission(ev1.id);
			}
			break;
		case EventManager.EventName.MissionCancel:
			MissionCancel ev2 = _ev as MissionCancel;
			if(ev2!=null)
			{
				CancelMission(ev2.id, ev2.byUser);	// byUser = true solo si se pulsa cruz de cancel y se confirma
			}
			break;
		case EventManager.EventName.WorldMapClickOnNode:
			// Ignored unless the mode allows sailing, for example in Tavern mode.
			if(CanSail())
			{
				WorldMapClickOnNode ev3 = _ev as WorldMapClickOnNode;
				WorldMapManager wldMgr = InstanceManager.WorldMapManager;
				string curNodeSku = wldMgr.GetShipCurrentNodeSku();
				string nodeSku = ev3.nodeSku;
				// The current node was clicked: rebuild the navigable list without moving or
				// centring the ship, restart the tutorial at PointToNode and show the dock button.
				if(nodeSku==curNodeSku)
				{	// Estem al node
					DoSetModeShipStill(curNodeSku, false, false);
					if(IsTutorialTeachMapEnabled())
					{
						SetTutorialStep(ETutorialStep.PointToNode);
					}
					RefreshNodeButton(nodeSku);
				}else if(navigableNodesFromCurrentNode!=null && navigableNodesFromCurrentNode.Contains(nodeSku))
				{	// Es un node a dirección del camino alcanzable desde la posición del jugador
					// A reachable node was clicked: the path is searched in the ship's current
					// sector graph and highlighted, and the go button is shown. Clicks on any
					// other node do nothing.
					Graph graph = wldMgr.GetGraphBySector(wldMgr.GetShipCurrentSectorSku());
					List<string> path = graph.SearchPath(curNodeSku, nodeSku, false);
					SelectPath(path);
					RefreshNodeButton(nodeSku);
					// The tutorial only advances from PointToNode, so clicking a reachable node at
					// any other step leaves the tutorial where it is.
					if(IsTutorialTeachMapEnabled() && tutorialStep==ETutorialStep.PointToNode)
					{
						SetTutorialStep(ETutorialStep.PointToBtnGo);
					}
					// This check must follow RefreshNodeButton, because it compares against
					// nodeSelectedSku, which that call has just set.
					if (NeedsNodeSelectedToBeTracked()) {
						InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickNodeToDest, null, TutorialFunnel.EChapter.None);
					}
				}
			}
			break;
		case EventManager.EventName.WorldMapDoubleClickOnNode:
			// Esto es para cuando se hace doble click en un node hacia el que estamos navegando, hace como si fuera un botón.
			// Es mejor hacerlo así que situando el collider del botón-node correspondiente en el mapa en suite dinámica (debido
			// a que no lo hemos querido hacer aquí, quizás no sería un problema hacerlo dentro del nodebutton).
			// Evitamos que el doble click en el calculating route pueda hacerlo, pues pensamos que no es muy intuitivo.
			if(CanSail())
			{
				WorldMapDoubleClickOnNode ev4 = _ev as WorldMapDoubleClickOnNode;
				WorldMapManager wldMgr = InstanceManager.WorldMapManager;
				string curNodeSku = wldMgr.GetShipCurrentNodeSku();
				string nodeSku = ev4.nodeSku;
				if(nodeSku==curNodeSku)
				{	// Estem al node
					// GoToNode sends nodeSelectedSku, not the double-clicked sku. The two match
					// when the single click on the same node already ran RefreshNodeButton.
					DockInNode();
				}else if(navigableNodesFromCurrentNode!=null && navigableNodesFromCurrentNode.Contains(nodeSku))
				{	// Es un node a dirección del camino alcanzable desde la posición del jugador
					GoToNode();
				}
			}
			break;
		}
	}

	/// <summary>
	/// While a highlight presentation runs, centring is dropped so the presentation keeps control
	/// of scrolling. Afterwards the ship is turned toward the main mission, and the tutorial
	/// restarts at Init, or at None when TeachMap is off.
	/// </summary>
	public void SetModeShipStill(string _nodeSku, bool _setShipAtNode, bool _centerScrollInNode)
	{
		if(IsPresentingAHighlightMission())
		{
			_centerScrollInNode = false;
		}
		DoSetModeShipStill(_nodeSku, _setShipAtNode, _centerScrollInNode);
		PointShipToMainMissionPath();

		ETutorialStep step = ETutorialStep.None;
		if(IsTutorialTeachMapEnabled())
		{
			step = ETutorialStep.Init;
		}
		SetTutorialStep(step);
	}

	private void DoSetModeShipStill(string _nodeSku, bool _setShipAtNode, bool _centerScrollInNode)
	{
		if(mapController!=null)
		{
			mapController.SetModeShipStill(_nodeSku, _setShipAtNode, _centerScrollInNode);
		}

		// Guardem path actual
		navigableNodesFromCurrentNode = InstanceManager.WorldMapManager.GetNavigableNodeSkusLinked(_nodeSku, false);
	}

	public string GetSectorSku()
	{
		return (mapController==null) ? null : mapController.GetSectorSku();
	}

	public void SelectPath(List<string> _path)
	{
		if(mapController!=null)
		{
			mapController.SelectPath(_path);
		}
	}

	private void InitMissions(MissionData _value)
	{
		missionData = _value;
		missionsLog = factory.GetMissionsLog();
		// OnToggleMissionLog is handed to the log as its toggle callback. The selection is reset
		// to -1 and the presenting flag is cleared.
		missionsLog.Setup( OnToggleMissionLog );
		selectedMissionId = -1;
		SetIsPresentingMissions(false);
	}

	private void SelectMission(long _missionId)
	{
		// Selecting the already selected id does nothing. Passing -1 clears the selection, as Open
		// does.
		if(_missionId!=selectedMissionId)
		{
			Mission mission;

			// Stop current mission highlight
			if(mapController!=null)
			{
				mission = missionData.GetUnlockedMissionById(selectedMissionId);
				if(mission!=null && mission.NeedsToBeCompletedInNode())
				{
					mapController.SetFocusMission(mission, false, false, null);
				}
			}

			// Set this mission as selected
			selectedMissionId = _missionId;
			if(missionsLog!=null)
			{
				missionsLog.SelectMissionById(_missionId, CanSelectedMissionBeCancelled());
			}

			// Highlight this mission
			if(mapController!=null)
			{
				mission = missionData.GetUnlockedMissionById(selectedMissionId);
				if(mission!=null && mission.NeedsToBeCompletedInNode())
				{
					// The current button stays disabled until the focus animation reports back
					// through OnMissionFocusDone.
					if(currentBtn!=null)
					{
						currentBtn.isEnabled = false;
					}
					mapController.SetFocusMission(mission, true, false, OnMissionFocusDone);
				}
			}
		}
	}

	private void OnMissionFocusDone()
	{
		if(currentBtn!=null)
		{
			currentBtn.isEnabled = true;
		}
	}

	// can cancel everything except main mission
	private bool CanMissionBeCancelled(long missionId)
	{
		// Ids of -1 or lower mean no mission and give false without any lookup.
		bool canCancel = false;
		if(missionId > -1)
		{
			Mission mission = missionData.GetUnlockedMissionById(missionId);
			canCancel = (mission.Type != Mission.EType.Main);
		}
		return canCancel;
	}

	private bool CanSelectedMissionBeCancelled()
	{
		return CanMissionBeCancelled(selectedMissionId);
	}

	private void CancelMission(long missionId, bool byUser)
	{
		// The mission is removed from the map and then the log, and cancelled in the data.
		// UpdateMissionNumbers runs last because it re-reads the unlocked list, which must no
		// longer hold the cancelled mission.
		if(missionId > -1 && CanMissionBeCancelled(missionId) )
		{
			if(mapController!=null)
			{
				Mission mission = missionData.GetUnlockedMissionById(missionId);
				mapController.RemoveMission(mission);
			}
			if(missionsLog!=null)
			{
				missionsLog.RemoveMissionById(missionId);
			}

			missionData.CancelSideMissionById(missionId, byUser);

			UpdateMissionNumbers();
		}
	}

	private void CancelSelectedMission()
	{
		CancelMission(selectedMissionId, true);
	}

	private List<Mission> GetUnlockedMissions()
	{
		return missionData.GetUnlockedMissions();
	}

	private bool CanPresentMissions()
	{
		return (mode==EMode.WorldMapAndNavigation);
	}

	/// <summary>
	/// Clears both views, then walks the unlocked missions in list order, with the position plus
	/// one as the display index. Every mission goes into the log. A mission completed in a node
	/// goes onto the map only when the map controller accepts it.
	/// </summary>
	private void SetupMissions()
	{
		if(mapController!=null)
		{
			mapController.ResetMissions();
		}
		if(missionsLog!=null)
		{
			missionsLog.ResetMissions();
		}

		List<Mission> missions = GetUnlockedMissions();
		if(missions!=null)
		{
			int iMission;
			int missionsCount = missions.Count;
			Mission mission;
			bool needsToBePresented;
			Mission highlightMission = null;
			bool canPresentMissions = CanPresentMissions();
			bool canPresentHighLightMission = CanPresentHighlightMission();
			for(iMission=0; iMission<missionsCount; iMission++)
			{
				mission = missions[iMission];
				// A new mission plays its presentation only in WorldMapAndNavigation mode; in
				// Tavern mode it is added as if already presented.
				needsToBePresented = mission.NeedsToBePresented() && canPresentMissions;

				// This assignment comes before the node checks, so the main mission matches
				// highlightMission in the same pass and gets the presentation bookmark even when
				// it is not new. If several missions had the Main type, the last one would win.
				if(canPresentHighLightMission && mission.Type==Mission.EType.Main)
				{
					highlightMission = mission;
				}

				if(mission.NeedsToBeCompletedInNode())
				{
					if(mapController!=null && mapController.CanMissionBePresented(mission))
					{
						if(needsToBePresented)
						{
							SetIsPresentingMissions(true);
						}

						mapController.AddMission(mission, iMission + 1);

						if(needsToBePresented || mission==highlightMission)
						{	// Present missions
							mapController.SetMissionBookmarkMode( mission, EBookmarkMode.PlayPresentation, OnMissionPresentationDone );
						}else
						{
							mapController.SetMissionBookmarkMode( mission, EBookmarkMode.Normal );
						}
					}
				}else
				{
					// Missions not completed in a node have no map bookmark to animate, so they
					// are marked as presented straight away.
					if(needsToBePresented)
					{
						missionData.MarkMissionAsPresented(mission);
					}
				}

				if(missionsLog!=null)
				{
					missionsLog.AddMission(mission, iMission + 1);
				}
			}

			// The presentation starts after the loop, so every bookmark already exists when the
			// map focuses the mission.
			if(highlightMission!=null)
			{
				PresentHighlightMission(highlightMission);
			}

			UpdateMissionNumbers();
		}

		// For example, with 3 slots and 2 unlocked missions (or none), the log gets the
		// more-missions warning.
		if(missions==null || missions.Count < MaxNumberOfActiveMissions)
		{
			if(missionsLog!=null)
			{
				missionsLog.AddMoreMissionsWarning();
			}
		}
	}

	/// <summary>
	/// Only side missions completed in a node are numbered, counting from 1; all others get 0. For
	/// example, Main(node), Side(node), Side(no node), Side(node) become 0, 1, 0, 2. The whole
	/// loop, the log numbers included, runs only when a map controller exists.
	/// </summary>
	private void UpdateMissionNumbers()
	{
		List<Mission> missions = GetUnlockedMissions();
		if(missions!=null)
		{
			int iMission;
			int missionsCount = missions.Count;
			Mission mission;
			int missionNumber = 0;
			if(mapController!=null)
			{
				int missionOrder;
				for(iMission=0; iMission<missionsCount; iMission++)
				{
					mission = missions[iMission];
					missionOrder = 0;
					if(mission.NeedsToBeCompletedInNode())
					{
						if(mission.Type==Mission.EType.Side)
						{
							missionNumber ++;
							missionOrder = missionNumber;
						}
						if(mapController.CanMissionBePresented(mission))
						{
							mapController.SetMissionNumber(mission, missionOrder);
						}
					}
					if(missionsLog!=null)
					{
						missionsLog.SetMissionNumber(mission, missionOrder);
					}
				}
			}
		}
	}

	private void SetIsPresentingMissions(bool _value)
	{
		// Forwards only real changes to the map controller.
		if(isPresentingMissions!=_value)
		{
			isPresentingMissions = _value;
			if(mapController!=null)
			{
				mapController.SetIsPresentingMissions(_value);
			}
		}
	}

	/// <summary>
	/// The callback for a finished bookmark presentation. It marks the node destination as
	/// presented, advances the highlight state machine when the finished mission is the highlighted
	/// one, and clears the presenting flag once nothing is left to present.
	/// </summary>
	public void OnMissionPresentationDone(Mission _mission)
	{
		if(_mission!=null)
		{
			if(_mission.NeedsToBePresented())
			{
				missionData.MarkNodeDestinationAsPresented(_mission.NodeDestinationSku);
			}

			// Read before the state machine advances, so the flag is not cleared by the callback
			// that moves the highlight sequence on.
			bool isPresentingHighlightMission = IsPresentingAHighlightMission();

			if(isPresentingHighlightMission && _mission==presentHighlightMission)
			{
				OnPresentHighlightMissionStateDone();
			}

			if(!NeedsToPresentAnyMissions() && !isPresentingHighlightMission)
			{
				SetIsPresentingMissions(false);
			}
		}
	}

	private bool NeedsToPresentAnyMissions()
	{
		bool needsToPresent = false;
		List<Mission> missions = GetUnlockedMissions();
		if(missions!=null)
		{
			int iMission;
			int missionsCount = missions.Count;
			for(iMission=0; iMission<missionsCount; iMission++)
			{
				Mission mission = missions[iMission];
				if(mission.NeedsToBePresented())
				{
					break;
				}
			}
			// A break leaves iMission below the count, while a loop that runs to the end leaves it
			// equal. For example, with 3 missions where the second needs presenting, iMission is 1
			// and the result is true.
			needsToPresent = (iMission<missionsCount);
		}
		return needsToPresent;
	}

	private void OnToggleMissionLog()
	{
		// The offset follows the log's IsOpen state at the moment the callback runs: -160 while it
		// reports closed and 0 while open.
		float offset = !missionsLog.IsOpen() ? -160 : 0;
		mapController.GetView().SetWindowCenterOffX(offset, true);
	}


	// HightlightMission
	private enum EPresentHighlightMissionState
	{
		None = 0,

		WaitForMapToBeOpen,
		ShowBookmark,
		ScrollToCurrentNode,
		Done
	}


	private bool CanPresentHighlightMission()
	{
		return canPresentHighlightMission;
	}

	/// <summary>
	/// Disables this screen's UI and the top bar and focuses the mission, then waits. The first
	/// advance comes from Open, after the map has been opened.
	/// </summary>
	private void PresentHighlightMission(Mission _mission)
	{
		presentHighlightMission = _mission;
		if(_mission!=null)
		{
			DisableUi();
			EventManager.Instance.DispatchEvent(EventManager.EventName.UIDisableTop);
			mapController.SetFocusMission(_mission, true, true);
			SetPresentHighlightMissionState(EPresentHighlightMissionState.WaitForMapToBeOpen);
		}
	}

	private bool IsPresentingAHighlightMission()
	{
		return presentHighlightMissionState != EPresentHighlightMissionState.None;
	}

	private bool NeedsToPresentAHighlightMainMission()
	{
		Mission mainMission = missionData.GetMainMission();
		// True only for a main mission completed in a node that has a destination node.
		return mainMission!=null && mainMission.NeedsToBeCompletedInNode() && !string.IsNullOrEmpty(mainMission.NodeDestinationSku);
	}

	/// <summary>
	/// Runs the entry action of the new state. Steps whose work is skipped call
	/// OnPresentHighlightMissionStateDone directly, so the sequence continues without waiting.
	/// </summary>
	private void SetPresentHighlightMissionState(EPresentHighlightMissionState _value)
	{
		presentHighlightMissionState = _value;

		switch(presentHighlightMissionState)
		{
		case EPresentHighlightMissionState.ShowBookmark:
			// The bookmark presentation reports back through OnMissionPresentationDone, which
			// moves on to ScrollToCurrentNode.
			if(missionData!=null)
			{
				Mission mainMission = missionData.GetMainMission();
				if(mainMission==null)
				{
					OnPresentHighlightMissionStateDone();
				}else
				{
					mapController.SetMissionBookmarkMode( mainMission, EBookmarkMode.PlayPresentation, OnMissionPresentationDone );
				}
			}
			break;
		case EPresentHighlightMissionState.ScrollToCurrentNode:
			string currentNode = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
			// Scrolling is skipped when the ship has no current node or while the TeachMap
			// tutorial is running.
			if(string.IsNullOrEmpty(currentNode) ||
			   InstanceManager.FlowManager.CurrentTutorialType==FlowManager.ETutorialType.TeachMap)
			{
				OnPresentHighlightMissionStateDone();
			}else
			{
				if(NeedsToPresentAHighlightMainMission())
				{
					Mission mainMission = missionData.GetMainMission();
					mapController.CenterScrollAtPathForMission(currentNode, mainMission,
					                                           false, OnPresentHighlightMissionStateDone);
				}else
				{
					mapController.CenterScrollAtNode(currentNode, false, OnPresentHighlightMissionStateDone);
				}
			}
			break;
		case EPresentHighlightMissionState.Done:
			EventManager.Instance.DispatchEvent(EventManager.EventName.UIEnableTop);
			// Open hid the log while the presentation ran; this toggle runs only when the caller
			// of Open asked for the log.
			if(missionsLog!=null && missionLogOpenByDefault)
			{
				missionsLog.ToggleMissionLog();
			}
			EnableUi();
			// Setting None here runs no entry action; presentHighlightMission is cleared after it.
			SetPresentHighlightMissionState(EPresentHighlightMissionState.None);
			presentHighlightMission = null;
			break;
		}
	}

	private void PointShipToMainMissionPath()
	{
		Mission mainMission = missionData.GetMainMission();
		if(mainMission!=null)
		{
			WorldMapManager wldMgr = InstanceManager.WorldMapManager;
			Graph graph = wldMgr.GetGraphWholeMap();
			string curNodeSku = wldMgr.GetShipCurrentNodeSku();
			// The path's first entry is the ship's node, so path[1] is the next hop. A path with
			// one entry, such as when the ship is already at the destination, leaves the ship's
			// heading unchanged.
			List<string> path = graph.SearchPath(curNodeSku, mainMission.NodeDestinationSku, false);
			if(path!=null && path.Count>1)
			{
				mapController.GetView().PointShipToNode(path[1], true);
			}
		}
	}

	/// <summary>
	/// Moves one step forward. In None or Done it does nothing, so a callback that arrives after
	/// Close forced the Done state is ignored.
	/// </summary>
	private void OnPresentHighlightMissionStateDone()
	{
		switch(presentHighlightMissionState)
		{
		case EPresentHighlightMissionState.WaitForMapToBeOpen:
			SetPresentHighlightMissionState(EPresentHighlightMissionState.ShowBookmark);
			break;
		case EPresentHighlightMissionState.ShowBookmark:
			SetPresentHighlightMissionState(EPresentHighlightMissionState.ScrollToCurrentNode);
			break;
		case EPresentHighlightMissionState.ScrollToCurrentNode:
			SetPresentHighlightMissionState(EPresentHighlightMissionState.Done);
			break;
		}
	}

	public void Open(bool showMissionLog=true, bool showMap=true)
	{
		string chapterSku = missionData.GetCurrentChapterSku();
		// A missing chapter is logged, and the header is left unchanged while the rest of Open
		// still runs.
		if(string.IsNullOrEmpty(chapterSku))
		{
			Debug.LogError("Chapter is null");
		}else
		{
			Mission mainMission = missionData.GetMainMission();
			if(mainMission==null)
			{	// The chapter is completed
				string chapterTidName = RulesManager.Instance.GetChapterTidNameBySku(chapterSku);
				missionsLog.SetChapterTitleTid(chapterTidName);
			}else
			{	// Current chapter and mission
				SSString sstring = SSString.GetSSString();
				RulesManager.ChapterOrderData chapterOrderData = RulesManager.Instance.GetMissionChapterOrderData(mainMission.Sku);
				sstring.Tid = "TID_CHAPTER_MISSION";
				// The order numbers are passed as text; for example, chapter 2, mission 3 gives
				// "2" and "3".
				sstring.SetUParamText(0, ""+chapterOrderData.ChapterOrder);
				sstring.SetUParamText(1, ""+chapterOrderData.MissionOrderInChapter);
				missionsLog.SetChapterTitleSSString(sstring);
			}
			string chapterTidDesc = RulesManager.Instance.GetChapterTidDescBySku(chapterSku);
			missionsLog.SetChapterSubtitleTid(chapterTidDesc);

			int expInChapter = missionData.GetProgressInCurrentChapter(false);
			missionsLog.SetChapterProgression(expInChapter);
		}

		SelectMission(-1);

		if(!missionsHasBeenSetup)
		{
			// NeedToSetupMissionsOnlyOnce returns false, so the flag stays false and missions are
			// rebuilt on every Open.
			SetupMissions();
			if(NeedToSetupMissionsOnlyOnce())
			{
				missionsHasBeenSetup = true;
			}
		}

		if(mapController!=null)
		{
			NGUITools.SetActiveSelf(mapController.gameObject, showMap);
			if(showMap)
			{	// Treballarem amb la posició actual del jugador (nextNode)
				mapController.Open();
			}
		}

		RefreshNodeButton( InstanceManager.WorldMapManager.GetShipCurrentNodeSku() );

		missionLogOpenByDefault = showMissionLog;
		// This runs after mapController.Open, so WaitForMapToBeOpen is left only once the map has
		// been opened. The log is hidden and disabled during the presentation, and the path to the
		// main mission is prepared before ShowBookmark starts.
		if(IsPresentingAHighlightMission())
		{
			showMissionLog = false;
			missionsLog.DisableUi();
			if(NeedsToPresentAHighlightMainMission())
			{
				string currentNode = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
				mapController.PrepareForHighlightingPathForMission(currentNode, missionData.GetMainMission());
			}
			OnPresentHighlightMissionStateDone();
		}
		if(showMissionLog)
		{
			// The -160 offset matches a shown log and 0 matches a hidden one.
			mapController.GetView().SetWindowCenterOffX(-160, false);
			missionsLog.Show();
		}else
		{
			mapController.GetView().SetWindowCenterOffX(0, false);
			missionsLog.Hide();
		}
		if(hudBottomRoot!=null)
		{
			NGUITools.SetActiveSelf(hudBottomRoot, showMap);
		}
	}

	public bool IsOpen()
	{
		bool isOpen = false;
		if(mapController!=null)
		{
			isOpen = mapController.IsOpen();
		}
		return isOpen;
	}

	public void Close()
	{
		// Forcing Done re-enables this UI and the top bar, so closing mid-presentation does not
		// leave input disabled.
		if(IsPresentingAHighlightMission())
		{
			SetPresentHighlightMissionState(EPresentHighlightMissionState.Done);
		}

		// Skipped, because NeedToSetupMissionsOnlyOnce returns false.
		if(NeedToSetupMissionsOnlyOnce())
		{	// Perque no perdi l'estat de close de les missions
			if(missionsLog!=null)
			{
				missionsLog.ResetMissions();
			}
			if(mapController!=null)
			{
				mapController.ResetMissions();
			}
		}

		if(mapController!=null)
		{
			// Turns off the tutorial arrow on the pointed node before the map closes.
			string nodeSkuToPointInTutorial = GetNodeSkuToPointInTutorial();
			if(nodeSkuToPointInTutorial!=null)
			{
				mapController.SetArrowOnNode(nodeSkuToPointInTutorial, false);
			}
			mapController.Close();
		}
	}

	public void Closing()
	{
		if(mapController!=null)
		{
			mapController.Closing();
		}
	}

	/// <summary>
	/// The fight button follows the arena unlock instead of being forced on.
	/// </summary>
	private void EnableUi()
	{
		uiIsEnabled = true;
		if(mapController!=null)
		{
			mapController.EnableUi();
		}
		if(missionsLog!=null)
		{
			missionsLog.EnableUi();
		}
		if(currentBtn!=null)
		{
			currentBtn.isEnabled = true;
		}
		if(btnFight!=null)
		{
			btnFight.isEnabled = IsBtnFightEnabled();
		}
	}

	private void DisableUi()
	{
		uiIsEnabled = false;
		if(mapController!=null)
		{
			mapController.DisableUi();
		}
		if(missionsLog!=null)
		{
			missionsLog.DisableUi();
		}
		if(currentBtn!=null)
		{
			currentBtn.isEnabled = false;
		}
		if(btnFight!=null)
		{
			btnFight.isEnabled = false;
		}
	}

	private bool IsBtnFightEnabled()
	{
		return InstanceManager.FlowManager!=null && InstanceManager.FlowManager.IsArenaUnlocked();
	}

	private void SetMode(EMode _value)
	{
		mode = _value;
	}

	private bool CanSail()
	{
		return (mode==EMode.WorldMapAndNavigation);
	}

	private bool NeedToSetupMissionsOnlyOnce()
	{
		// With false, Open rebuilds missions each time and Close skips its reset branch.
		return false;
	}

	private Transform GetBtnGo()
	{
		return (btnGo==null) ? null : btnGo.transform;
	}

	private Transform GetBtnDock()
	{
		return (btnDock==null) ? null : btnDock.transform;
	}

	private void RefreshNodeButton(string nodeSku)
	{
		// The ship's own node gets the dock button and any other node gets the go button. The dock
		// button appears only when the node has a scene name and is a Town or City.
		nodeSelectedSku = nodeSku;

		// Show dockin
		if(hudBottomRoot!=null)
		{
			string nodeSceneName = InstanceManager.WorldMapManager.GetNodeSceneName(nodeSku);
			WorldMapManager.ENodeType type = InstanceManager.WorldMapManager.GetNodeType(nodeSku);
			bool anyTownNodeSelected = (!string.IsNullOrEmpty(nodeSceneName) &&
				(type==WorldMapManager.ENodeType.Town || type==WorldMapManager.ENodeType.City));
			string shipCurNodeSku = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();

			// currentBtn is only reassigned when hudBottomRoot exists.
			if(nodeSku==shipCurNodeSku)
			{
				currentBtn = btnDock;
			}else
			{
				currentBtn = btnGo;
			}

			// Dockin
			Transform transf = GetBtnDock();
			if(transf!=null)
			{
				if(currentBtn==btnDock)
				{
					transf.gameObject.SetActive(anyTownNodeSelected);

					Transform transfSprite = transf.FindChild("Sprite");
					if(transfSprite!=null)
					{
						UIWidget widget = transfSprite.GetComponent<UIWidget>();
						// The icon sprite is shown only for cities. When its visibility changes,
						// the label moves by a third of the sprite height; for example, with a
						// height of 60, going from city to town raises the label by 20. Calls that
						// do not change the visibility leave the label in place, so shifts do not
						// accumulate.
						bool isCity = (type==WorldMapManager.ENodeType.City);
						bool active = transfSprite.gameObject.activeSelf;
						transfSprite.gameObject.SetActive(isCity);

						transfSprite = transf.FindChild("Label");
						if(transfSprite!=null)
						{
							Vector3 pos = transfSprite.localPosition;
							if(!isCity && active)
							{
								pos.y += widget.height/3f;
							}else if(isCity && !active)
							{
								pos.y -= widget.height/3f;
							}
							transfSprite.localPosition = pos;
						}
					}
				}else
				{
					transf.gameObject.SetActive(false);
				}
			}

			// Go
			transf = GetBtnGo();
			if(transf!=null)
			{
				transf.gameObject.SetActive(currentBtn==btnGo);
			}
		}

		if(currentBtn!=null)
		{
			// Follows uiIsEnabled, so a button picked while a presentation has the UI disabled
			// stays disabled.
			currentBtn.isEnabled = uiIsEnabled;
		}
	}

	public void HideNodeButtons()
	{
		// Hide docking buttons
		if(hudBottomRoot!=null)
		{
			Transform transf = GetBtnDock();
			if(transf!=null)
			{
				transf.gameObject.SetActive(false);
			}
			transf = GetBtnGo();
			if(transf!=null)
			{
				transf.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Hides the tutorial arrow and, outside the tavern, the danger levels, then dispatches the
	/// enter-city event.
	/// </summary>
	public void DockInNode()
	{
		UISceneController.Instance.HideTutorialArrow();

		if(InstanceManager.FlowManager.GetCurrentScene()!=FlowManager.EScene.Tavern)
		{	// Ya se hace en taberna.
			UISceneController.Instance.SetDangerLevelsVisible(false);
		}

		EventManager.Instance.DispatchEvent(EventManager.EventName.WorldMapClickOnEnterCity);
	}

	private bool NeedsNodeSelectedToBeTracked()
	{
		// Needed for metrics
		bool value = false;
		// Needed for the tutorial funnel: true only when the selected node is the next node in the
		// sector toward the main mission's destination.
		Mission mainMission = missionData.GetMainMission();
		if (mainMission != null && mainMission.NeedsToBeCompletedInNode ()) {
			WorldMapManager wldMgr = InstanceManager.WorldMapManager;
			string curNodeSku = wldMgr.GetShipCurrentNodeSku ();
			value = (wldMgr.GetNodeSkuInSectorTowardsNodeSku (curNodeSku, mainMission.NodeDestinationSku) == nodeSelectedSku);
		}
		return value;
	}

	public void GoToNode()
	{		
		// Needed for metrics
		if (NeedsNodeSelectedToBeTracked()) {
			InstanceManager.MetricsManager.tutorialFunnel.Notify (TutorialFunnel.ESteps.ClickGoToDest);
		}
		
		// Finishes any map-related tutorial that is running before the travel event is dispatched.
		if(InstanceManager.FlowManager.IsTutorialTypeRelatedToMap(InstanceManager.FlowManager.CurrentTutorialType))
		{
			InstanceManager.FlowManager.FinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
		}

		if(IsTutorialTeachMapEnabled())
		{
			SetTutorialStep(ETutorialStep.Finish);
		}

		if(goToNodeEvent==null)
		{
			goToNodeEvent = new WorldMapGoToNode();
		}
		goToNodeEvent.nodeSku = nodeSelectedSku;
		EventManager.Instance.DispatchEvent(goToNodeEvent);
	}

	public void OnFightPVP()
	{
		if(InstanceManager.FlowManager!=null)
		{
			FlowSceneController flowController = InstanceManager.FlowManager.GetFlowSceneController();
			if(flowController!=null)
			{
				flowController.PvP_OnArenaBtn();
			}
		}
	}

	private bool IsTutorialTeachMapEnabled()
	{
		// True until TeachMap is recorded as played, and never in editor mode.
		return !InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(TUTORIAL_TYPE_TEACH_MAP) && !IsEditorModeEnabled();
	}

	private void SetTutorialStep(ETutorialStep _step)
	{
		UISceneController uiCtrl = UISceneController.Instance;

		// Runs the exit action of the old step first, then stores the new step and zeroes the
		// timer before its entry action. Only Init (3 seconds) and PointToBtnGo (0.2 seconds)
		// start a timer.
		switch(tutorialStep)
		{
		case ETutorialStep.Init:
			mapController.GetView().EnableUi();
			break;
		case ETutorialStep.PointToNode:
			mapController.SetArrowOnNode(GetNodeSkuToPointInTutorial(), false);
			break;
		case ETutorialStep.PointToBtnGo:
			uiCtrl.HideTutorialArrow();
			break;
		}

		tutorialStep = _step;
		tutorialTimer = 0;

		switch(tutorialStep)
		{
		case ETutorialStep.Init:
			tutorialTimer = 3;
			mapController.GetView().DisableUi();

			// Start this tutorial
			if(InstanceManager.FlowManager.CurrentTutorialType==FlowManager.ETutorialType.None)
			{
				InstanceManager.FlowManager.StartTutorial(TUTORIAL_TYPE_TEACH_MAP);
			}
			break;
		case ETutorialStep.PointToNode:
			string nodeSku = GetNodeSkuToPointInTutorial();
			if(nodeSku==null)
			{
				Debug.LogError("No node can be pointed in tutorial TeachMap");
			}else
			{
				mapController.SetArrowOnNode(nodeSku, true);
			}
			break;
		case ETutorialStep.PointToBtnGo:
			tutorialTimer = 0.2f;
			uiCtrl.HideTutorialArrow();
			break;
		case ETutorialStep.Finish:
			uiCtrl.HideTutorialArrow();
			break;
		}
	}

	private string GetNodeSkuToPointInTutorial()
	{
		string nodeSku = null;
		// Null when the tutorial is off or no navigable node is known; SetTutorialStep logs an
		// error in that case.
		if(IsTutorialTeachMapEnabled() && navigableNodesFromCurrentNode!=null && navigableNodesFromCurrentNode.Count>0)
		{
			nodeSku = navigableNodesFromCurrentNode[0];
		}
		return nodeSku;
	}

	private void TutorialUpdate()
	{
		// For example, 0.2 seconds at about 0.016 seconds per frame fires after roughly 13 frames.
		// The callback fires once, because the timer is then at or below zero until a step sets it
		// again.
		if(tutorialTimer>0)
		{
			tutorialTimer -= Time.deltaTime;
			if(tutorialTimer<=0)
			{
				OnTutorialTimerDone();
			}
		}
	}

	private void OnTutorialTimerDone()
	{
		switch(tutorialStep)
		{
		// Init moves on to PointToNode. PointToBtnGo places the arrow on the go button, at its
		// arrowAnchor when it has one. Other steps do nothing here.
		case ETutorialStep.Init:
			SetTutorialStep(ETutorialStep.PointToNode);
			break;
			
		case ETutorialStep.PointToBtnGo:
			UISceneController uiCtrl = UISceneController.Instance;
			Transform transf = GetBtnGo();
			if(transf!=null)
			{
				VALLARAButton rootBtn = transf.GetComponent<VALLARAButton>();
				Transform arrowAnchor = null;
				if(rootBtn!=null)
				{
					arrowAnchor = rootBtn.arrowAnchor;
				}
				uiCtrl.ShowTutorialArrow();
				uiCtrl.SetTutorialArrowAtWorldPosition(transf.position, arrowAnchor, true);
			}
			break;
		}
	}


	// SHIP_INFO
	private void InitShipInfo()
	{
		if(shipInfoPanel !=null)
		{
			shipInfoPanel.SetShipInfo(InstanceManager.MyUserData.currentShip);
		}
	}


	// MISSION_LOG_ANIM
	private FlowSceneController GetFlowSceneController()
	{
		// Cached after the first successful lookup; while FlowManager is missing it stays null and
		// is retried on the next call.
		if(flowSceneController==null && InstanceManager.FlowManager!=null)
		{
			flowSceneController = InstanceManager.FlowManager.GetFlowSceneController();
		}
		return flowSceneController;
	}

	private enum EMissionLogAnimType
	{
		None = 0,

		SideMissionLost
	}

	private enum EMissionLogAnimStep
	{
		None = 0,

		/// <summary>
		/// ActivateMissionLog, OpeningMissionLog and ClosingMissionLog advance when the log's
		/// animation ends. CancellingSideMission and WaitToNoticeSideMissionDeleted advance through
		/// callbacks.
		/// </summary>
		ActivateMissionLog,
		OpeningMissionLog,
		CancellingSideMission,
		WaitToNoticeSideMissionDeleted,
		ClosingMissionLog,
		Done
	}

	private EMissionLogAnimType MissionLogAnimType
	{
		get
		{
			return missionLogAnimType;
		}
		set
		{
			// Setting None also resets the step to None. The step setter then skips the per-type
			// handler, because the type is already None.
			missionLogAnimType = value;
			switch(missionLogAnimType)
			{
			case EMissionLogAnimType.None:
				MissionLogAnimStep = EMissionLogAnimStep.None;
				break;
			}
		}
	}

	private EMissionLogAnimStep MissionLogAnimStep
	{
		get
		{
			return missionLogAnimStep;
		}
		set
		{
			// The type handler sees the old and new step before the field changes; only then do
			// the shared entry actions run. On Done, SideMissionLost_SetStep fires the done
			// callback first, then the type is reset, which sets the step back to None.
			switch(missionLogAnimType)
			{
			case EMissionLogAnimType.SideMissionLost: SideMissionLost_SetStep(missionLogAnimStep, value); break;
			}

			missionLogAnimStep = value;

			switch(missionLogAnimStep)
			{
			// Opens with both the map and the log hidden, which also rebuilds the missions before
			// the log is opened.
			case EMissionLogAnimStep.ActivateMissionLog: Open(false, false); break;	// Open(showMissionLog, showMap)
			case EMissionLogAnimStep.OpeningMissionLog:
			case EMissionLogAnimStep.ClosingMissionLog:
				if(missionsLog!=null)
				{
					missionsLog.ToggleMissionLog();
				}
				break;
			case EMissionLogAnimStep.Done: MissionLogAnimType = EMissionLogAnimType.None; break;
			}
		}
	}

	private EMissionLogAnimStep MissionLog_GetNextStep()
	{
		EMissionLogAnimStep step = EMissionLogAnimStep.None;
		switch(MissionLogAnimType)
		{
		case EMissionLogAnimType.SideMissionLost: step = SideMissionLost_GetNextStep(MissionLogAnimStep); break;
		}
		return step;
	}

	private void MissionLog_AdvanceStep()
	{
		EMissionLogAnimStep newStep = MissionLog_GetNextStep();
		MissionLogAnimStep = newStep;
	}

	private void MissionLog_Update()
	{
		// Polls only the steps that wait for a log animation; the callback-driven steps are not
		// touched here.
		switch(missionLogAnimStep)
		{
		case EMissionLogAnimStep.ActivateMissionLog:
		case EMissionLogAnimStep.OpeningMissionLog:
		case EMissionLogAnimStep.ClosingMissionLog:
			if(missionsLog!=null && !missionsLog.IsPlayingAnim())
			{
				MissionLog_AdvanceStep();
			}
			break;
		}
	}


	// SIDE_MISSION_LOST
	private int SideMissionLostServerId{ get; set; }
	private EventDelegate.Callback SideMissionLostOnDone{ get; set; }

	private void SideMissionLost_Clear()
	{
		SideMissionLostServerId = -1;
		SideMissionLostOnDone = null;
	}

	public void SideMissionLost_PlayAnim(int _serverId, EventDelegate.Callback _onDone)
	{
		// The type is set before the step, so the step setter routes ActivateMissionLog through
		// SideMissionLost_SetStep. The UI stays locked until the Done step unlocks it.
		MissionLogAnimType = EMissionLogAnimType.SideMissionLost;
		SideMissionLostServerId = _serverId;
		SideMissionLostOnDone = _onDone;
		MissionLogAnimStep = EMissionLogAnimStep.ActivateMissionLog;
		if(UISceneController.Instance!=null)
		{
			UISceneController.Instance.LockUI();
		}
	}

	private EMissionLogAnimStep SideMissionLost_GetNextStep(EMissionLogAnimStep _step)
	{
		// The fixed order is: activate, open, cancel, wait, close, done. Any other step gives
		// None.
		EMissionLogAnimStep step = EMissionLogAnimStep.None;
		switch(_step)
		{
		case EMissionLogAnimStep.ActivateMissionLog: step = EMissionLogAnimStep.OpeningMissionLog; break;
		case EMissionLogAnimStep.OpeningMissionLog: step = EMissionLogAnimStep.CancellingSideMission; break;
		case EMissionLogAnimStep.CancellingSideMission: step = EMissionLogAnimStep.WaitToNoticeSideMissionDeleted; break;
		case EMissionLogAnimStep.WaitToNoticeSideMissionDeleted: step = EMissionLogAnimStep.ClosingMissionLog; break;
		case EMissionLogAnimStep.ClosingMissionLog: step = EMissionLogAnimStep.Done; break;
		}
		return step;
	}

	private void SideMissionLost_SetStep(EMissionLogAnimStep _oldStep, EMissionLogAnimStep _newStep)
	{
		switch(_newStep)
		{
		case EMissionLogAnimStep.CancellingSideMission:
			bool cancelStarted = false;
			if(missionsLog!=null && SideMissionLostServerId>-1 && missionData!=null)
			{
				Mission mission = missionData.GetSideMissionByServerId(SideMissionLostServerId);
				if(mission!=null)
				{
					missionsLog.CancelMissionById(mission.Id, mission.Difficulty, SideMissionLost_OnCancelMissionDone);
					cancelStarted = true;
				}
			}
			// When the mission is not found, a zero-delay call advances anyway, so the sequence
			// still closes the log and calls the done callback.
			if(!cancelStarted)
			{
				InstanceManager.Instance.DelayedMethodCall(SideMissionLost_OnCancelMissionDone, 0f);
			}
			break;
		case EMissionLogAnimStep.WaitToNoticeSideMissionDeleted:
			// Gives 2 seconds to see that the mission is gone before the log closes.
			InstanceManager.Instance.DelayedMethodCall(SideMissionLost_OnCancelMissionDone, 2f);
			break;
		case EMissionLogAnimStep.Done:
			if(SideMissionLostOnDone!=null)
			{
				SideMissionLostOnDone();
			}
			SideMissionLost_Clear();
			if(UISceneController.Instance!=null)
			{
				UISceneController.Instance.UnlockUI();
			}
			break;
		}
	}

	/// <summary>
	/// Shared by the cancel animation's callback and both delayed calls; each call advances exactly
	/// one step.
	/// </summary>
	private void SideMissionLost_OnCancelMissionDone()
	{
		MissionLog_AdvanceStep();
	}
}
