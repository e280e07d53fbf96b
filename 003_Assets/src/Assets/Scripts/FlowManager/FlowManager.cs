/*
 * Drives the game's scene flow, tutorial state and feature gates. The universe response loads the
 * user's data and marks a landing as pending. Update, when called each frame, waits until the
 * world map has its rules, then plays the intro movie or lands the user in a settlement or on the
 * world map. Flow scenes load through LoadFlowScene, which records the current and previous scene
 * and reports tutorial funnel steps; OnLevelWasLoaded ends that loading state. Tutorials are
 * tracked as one current and one paused type, kept in step with TutorialEvent dispatches, and
 * pending flow tasks are picked in EFlowTask order.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class FlowManager : EventListener
{
	/// <summary>
	/// None and NONE share the value 0, so either one compares equal to the other.
	/// </summary>
	public enum EScene { None = 0, NONE = 0, City, Tavern, WorldMapAndNavigation, PvPLoading, PvPBattle, OutOfSyncScene, RulesAndEditor }

	public enum ETutorialType
	{
		None, TeachTavern, TeachMap, TeachShop, TeachArena, TeachPvp, TeachFactionsWars, TeachFleet, EditShip, UpgradeShip, RepairShip,
		TeachInstallRoomBought, TeachInstallBlaster, TeachInstallFirstShield, TeachInstallSecondShield, TeachInstallFlare,
		BattleEnergyAndShoot, BattleSpecialRoom, BattleRandomSpecialRoom, BattleSpecialStrike, ExtraPlunder
	}

	/// <summary>
	/// Declaration order is priority order: GetCurrentFlowTask walks Enum.GetValues, which yields
	/// these in ascending value, so CompleteMission is checked first and OfferMainMission last.
	/// </summary>
	public enum EFlowTask { CompleteMission, GoToLatestHangar, TeachTavern, TeachShop, TeachArena, EditShip, UpgradeShip, TeachFleet, WelcomePopup, StarterPack, OfferMainMission }
	/// <summary>
	/// Each name is matched case-insensitively inside the current sector's asset name, and the name
	/// plus _01 is the scene to load.
	/// </summary>
	public enum EBattleBackground { Suburbs, Dunes, Ashlands }
	public enum EGoToLatestHangarReason { None, Defeat, Retreat }
	public enum EProcessBackButtonResult { CHECK_OTHERS, CAN_PROCEED, QUIT_APPLICATION, DO_NOTHING }
	public enum EEmptySceneReason { None, LoadCustomScene, ShowMergePopup }

	// What the Empty scene has to do when it starts.
	public class EEmptySceneData
	{
		public EEmptySceneReason Reason;
		/// <summary>
		/// Optional; Perform does nothing when no action was given.
		/// </summary>
		private Action action;

		public EEmptySceneData(EEmptySceneReason _reason, Action _action = null)
		{
			Reason = _reason;
			action = _action;
		}

		public void Perform()
		{
			if (action != null) action();
		}
	}

	public const EScene SCENE_CITY = EScene.City;
	private const string SCENE_LOADING = "LoadingScene";
	private const string SCENE_LOGIN = "LoginScene";
	private const string SCENE_MOVIE = "MoviePlayer";
	private const string SCENE_EMPTY = "Empty";
	private const string SCENE_PVP_LOADING = "PvPLoading";
	/// <summary>
	/// Default-category flag stored after the intro plays, so the intro is requested only while
	/// this flag is unset.
	/// </summary>
	private const string FLAG_INTRO = "introPlayed";

	private EScene currentScene = EScene.None;
	private EScene previousScene = EScene.None;
	/// <summary>
	/// Tutorial set aside by PauseTutorial; FinishTutorial makes it current again.
	/// </summary>
	private ETutorialType pausedTutorialType = ETutorialType.None;
	/// <summary>
	/// Set by GoToLatestHangar or by a lost jump, and reset to None when the GoToLatestHangar flow
	/// task is built, so the speech plays once for each recorded reason.
	/// </summary>
	private EGoToLatestHangarReason latestHangarReason = EGoToLatestHangarReason.None;
	private FlowSceneController flowSceneController;
	/// <summary>
	/// Set by the universe response; cleared when Update lands the user or when GoToLoading resets
	/// the flow.
	/// </summary>
	private bool landPending;
	private bool playIntroPending;
	/// <summary>
	/// True from LoadFlowScene until the next OnLevelWasLoaded, so only flow scenes report the
	/// LoadingDone funnel step; the loading, login and empty scenes do not.
	/// </summary>
	private bool flowSceneLoading;

	public bool IsInHangar { get; set; }
	public ETutorialType CurrentTutorialType { get; private set; }
	public bool IsReady { get; private set; }
	public bool HasCurrentSceneBeenForced { get; private set; }

	public FlowManager()
	{
		// Registered as a persistent listener, so FlowManager sees every TutorialEvent, including
		// the ones it dispatches itself.
		EventManager.Instance.AddEventListener(EventManager.EventName.TutorialEvent, this);
	}

	public void Destroy()
	{
		// IsValid avoids creating a fresh EventManager only to remove a listener from it.
		if (EventManager.IsValid()) EventManager.Instance.RemoveEventListener(EventManager.EventName.TutorialEvent, this);
		flowSceneController = null;
	}

	public static void LogWarning(string _msg)
	{
		Debug.LogWarning("[FlowManager] " + _msg);
	}

	public void Update()
	{
		// Drops the async operation once it reports full progress, which reopens back button
		// handling and the flow tasks that wait for loadingLevel to be null.
		if (Session.Instance.loadingLevel != null && Session.Instance.loadingLevel.progress >= 1f)
		{
			Session.Instance.loadingLevel = null;
		}
		WorldMapManager map = InstanceManager.WorldMapManager;
		// Landing waits until the world map manager exists and has its rules; until then the flag
		// stays set and this check repeats on the next Update.
		if (landPending && map != null && !map.NeedsToLoadRules())
		{
			landPending = false;
			if (playIntroPending)
			{
				// The movie scene loads synchronously instead of landing; playIntroPending stays
				// set until LandUser clears it and stores the intro flag.
				LoadScene(SCENE_MOVIE, false);
			}
			else
			{
				LandUser();
			}
		}
		if (flowSceneController != null) flowSceneController.Update();
		// The PvP loading scene shows the match for a moment, then the battle scene loads.
		if (currentScene == EScene.PvPLoading && Session.Instance.loadingLevel == null && Time.timeSinceLevelLoad > 2f) InstanceManager.PvPFlowManager.GoToPvPBattle();
	}

	public FlowSceneController GetFlowSceneController()
	{
		if (flowSceneController == null) flowSceneController = new FlowSceneController();
		return flowSceneController;
	}

	// ---- Universe and landing ----

	// The universe answer carries the player's data; once the world map rules are in, the user lands.
	public void OnRequestUniverseResponse(JSONNode _response, bool _playIntro = true)
	{
		UserData u = InstanceManager.MyUserData;
		// Without a user object only the flags below are loaded, and a landing is still scheduled.
		JSONNode d = _response["user"];
		if (d != null && d.AsObject != null)
		{
			u.userName = d["userName"];
			u.softCurrency = d["softCurrency"].AsInt;
			u.premiumCurrency = d["premiumCurrency"].AsInt;
			u.R1 = d["R1"].AsInt;
			u.R2 = d["R2"].AsInt;
			u.R3 = d["R3"].AsInt;
			u.elo = d["elo"].AsInt;
			u.totalWins = d["totalWins"].AsInt;
			u.totalLosses = d["totalLosses"].AsInt;
			// Country is overwritten only when the response contains one.
			if (d["country"] != null) u.country = d["country"];
			// Ships are rebuilt from scratch, so a repeated response does not duplicate them.
			u.availableShips.Clear();
			JSONArray ships = d["ships"].AsArray;
			for (int i = 0; ships != null && i < ships.Count; i++)
			{
				ShipData ship = new ShipData();
				ship.LoadData(ships[i]);
				// A negative hp means full health: for example, hp -1 sets currentHP to
				// GetMaxHP().
				if (ships[i]["hp"].AsInt < 0) ship.currentHP = ship.GetMaxHP();
				u.AddShip(ship);
				// The ship whose sid equals currentShip becomes current; if none matches and none
				// was set before, the first ship is used below.
				if (ship.sid == d["currentShip"].AsInt) u.currentShip = ship;
			}
			if (u.currentShip == null && u.availableShips.Count > 0) u.currentShip = u.availableShips[0];
			// Obj turns missing or non-object sections into empty objects, so each LoadData
			// receives an object node.
			u.inventoryData.LoadData(Obj(d["inventory"]));
			// An empty junkyard is passed to Init as null.
			InstanceManager.PlunderManager.Init(d["junkyard"].Count > 0 ? d["junkyard"] : null);
			u.missionData.LoadData(Obj(d["missions"]));
			u.featManager.LoadData(Obj(d["featLog"]));
			InstanceManager.FleetManager.Init(d["fleet"]);
			InstanceManager.FactionsManager.Profile_LoadData(d["factions"]);
			InstanceManager.ShopManager.LoadData(d);
		}
		u.FlagsData.LoadData(Obj(_response["flags"]));
		// The intro plays only when the caller asks for it, config enables it and it was never
		// marked as played.
		playIntroPending = _playIntro && InstanceManager.Config.IsIntroEnabled() && !u.FlagsData.GetFlagAsBool(FlagsData.DEFAULT_CATEGORY, FLAG_INTRO);
		// The landing itself happens in Update once the world map rules are loaded.
		landPending = true;
	}

	/// <summary>
	/// Returns the node when it is a JSON object, otherwise a new empty JSONClass.
	/// </summary>
	private static JSONNode Obj(JSONNode _n)
	{
		return _n != null && _n.AsObject != null ? _n : new JSONClass();
	}

	/// <summary>
	/// Marks the flow ready and initialises the ads and starter pack managers, then lands the user.
	/// With no current node, or a Town or City node, the user goes to the settlement without a
	/// server notice; any other node type opens the world map.
	/// </summary>
	public virtual void LandUser()
	{
		UserData u = InstanceManager.MyUserData;
		if (playIntroPending)
		{
			playIntroPending = false;
			// Stored once, so later universe responses no longer schedule the intro.
			u.FlagsData.SetFlagAsBool(FlagsData.DEFAULT_CATEGORY, FLAG_INTRO, true, true);
		}
		IsReady = true;
		InstanceManager.AdsManager.Init();
		InstanceManager.StarterPackManager.Init();
		string node = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
		WorldMapManager.ENodeType type = InstanceManager.WorldMapManager.GetNodeType(node);
		if (string.IsNullOrEmpty(node) || type == WorldMapManager.ENodeType.Town || type == WorldMapManager.ENodeType.City)
		{
			GoToCurrentSettlement(false);
		}
		else
		{
			GoToWorldMapAndNavigation();
		}
	}

	// ---- Scenes ----

	public EScene GetCurrentScene()
	{
		return currentScene;
	}

	public EScene GetPreviousScene()
	{
		return previousScene;
	}

	public void ForceCurrentScene(EScene _scene)
	{
		// Unlike SetScene, this leaves previousScene unchanged; HasCurrentSceneBeenForced stays
		// true until the next OnLevelWasLoaded.
		currentScene = _scene;
		HasCurrentSceneBeenForced = true;
	}

	public static UserData.EFlowSite SceneToFlowSite(EScene _scene)
	{
		// Only the two PvP scenes map to PVP; every other scene, None included, counts as
		// SETTLEMENT.
		return (_scene == EScene.PvPLoading || _scene == EScene.PvPBattle) ? UserData.EFlowSite.PVP : UserData.EFlowSite.SETTLEMENT;
	}

	public void OnLevelWasLoaded()
	{
		// A load has finished, so loadingLevel is cleared even if Update had not yet seen full
		// progress.
		Session.Instance.loadingLevel = null;
		HasCurrentSceneBeenForced = false;
		// The tutorial funnel's loading pairs: a flow scene has landed.
		if (flowSceneLoading) InstanceManager.TaskManager.GetNotifyStepToTutorialFunnel(TutorialFunnel.ESteps.LoadingDone).Perform();
		flowSceneLoading = false;
	}

	private void SetScene(EScene _scene)
	{
		// previousScene moves only on a real change: City, then Tavern, then Tavern again leaves
		// previous as City.
		if (currentScene != _scene) previousScene = currentScene;
		currentScene = _scene;
	}

	private static bool IsSceneInBuild(string _name)
	{
		// Linear scan of the build scene paths, comparing the scene name part against the exact
		// name.
		foreach (string path in BuildSettings.scenes)
		{
			if (BuildSettings.GetSceneNameFromFullPath(path) == _name) return true;
		}
		return false;
	}

	/// <summary>
	/// Async loads are kept in Session so other code can tell a load is running; synchronous loads
	/// clear it.
	/// </summary>
	private void LoadScene(string _name, bool _async = true)
	{
		if (_async)
		{
			Session.Instance.loadingLevel = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(_name);
		}
		else
		{
			Session.Instance.loadingLevel = null;
			UnityEngine.SceneManagement.SceneManager.LoadScene(_name);
		}
	}

	private void LoadFlowScene(EScene _scene, string _name)
	{
		// Scene state is updated before the load starts, so currentScene already names the target
		// while it loads.
		SetScene(_scene);
		InstanceManager.TaskManager.GetNotifyStepToTutorialFunnel(TutorialFunnel.ESteps.Loading).Perform();
		flowSceneLoading = true;
		LoadScene(_name);
	}

	private string GetNodeSceneName(string _nodeSku)
	{
		string name = string.IsNullOrEmpty(_nodeSku) ? null : InstanceManager.WorldMapManager.GetNodeSceneName(_nodeSku);
		// Falls back to Scavengers_01 when the node is empty, has no scene name, or its scene is
		// not in the build.
		return string.IsNullOrEmpty(name) || !IsSceneInBuild(name) ? "Scavengers_01" : name;
	}

	// The tavern of a city's faction: Butchers_01 -> Tavern_butcher.
	private string GetTavernSceneName(string _nodeSku)
	{
		// TrimEnd strips every trailing s; the fallback node scene Scavengers_01 gives
		// Tavern_scavenger, the same as the default.
		string name = "Tavern_" + GetNodeSceneName(_nodeSku).Split('_')[0].ToLowerInvariant().TrimEnd('s');
		return IsSceneInBuild(name) ? name : "Tavern_scavenger";
	}

	/// <summary>
	/// Picks the first background, in enum order Suburbs, Dunes, Ashlands, whose name occurs in the
	/// current sector's asset name. For example, an asset name containing dunes yields Dunes_01,
	/// while no match or no map yields Suburbs_01.
	/// </summary>
	protected virtual string GetBattleSceneName()
	{
		WorldMapManager map = InstanceManager.WorldMapManager;
		string asset = map == null ? null : map.GetSectorAssetName(map.GetShipCurrentSectorSku());
		foreach (EBattleBackground bg in Enum.GetValues(typeof(EBattleBackground)))
		{
			if (!string.IsNullOrEmpty(asset) && asset.IndexOf(bg.ToString(), StringComparison.OrdinalIgnoreCase) >= 0) return EBattleBackgroundToSku(bg);
		}
		return EBattleBackgroundToSku(EBattleBackground.Suburbs);
	}

	protected string EBattleBackgroundToSku(EBattleBackground _background)
	{
		// Enum name plus _01; for example, Ashlands becomes Ashlands_01.
		return _background + "_01";
	}

	public void GoToLoading()
	{
		// Resets to no scene, not ready and no pending landing before the synchronous load, so
		// Update cannot land the user while the loading scene runs.
		SetScene(EScene.None);
		IsReady = false;
		landPending = false;
		LoadScene(SCENE_LOADING, false);
	}

	public void GoToLogin()
	{
		SetScene(EScene.None);
		IsReady = false;
		LoadScene(SCENE_LOGIN, false);
	}

	public void GoToEmptyScene(EEmptySceneData _data)
	{
		// The Empty scene reads its task from Session; currentScene is left untouched.
		Session.Instance.EmptySceneData = _data;
		LoadScene(SCENE_EMPTY, false);
	}

	public void GoToCurrentCity(bool _inHangar)
	{
		IsInHangar = _inHangar;
		// Uses the node stored in Session, so callers set Session.Instance.NodeSku first.
		LoadFlowScene(EScene.City, GetNodeSceneName(Session.Instance.NodeSku));
	}

	public void GoToCurrentTavern()
	{
		IsInHangar = false;
		LoadFlowScene(EScene.Tavern, GetTavernSceneName(Session.Instance.NodeSku));
	}

	public void GoToSettlement(string _nodeSku, bool _notifyServer)
	{
		Session.Instance.NodeSku = _nodeSku;
		if (_notifyServer) InstanceManager.RequestNetwork.SaveWorldMapJumpReseted();
		WorldMapManager map = InstanceManager.WorldMapManager;
		// A node with a hangar, a node without a tavern, or no node at all opens the city; only a
		// node with a tavern and no hangar opens the tavern.
		if (string.IsNullOrEmpty(_nodeSku) || map.HasHangar(_nodeSku) || !map.HasTavern(_nodeSku))
		{
			// Stays in the hangar only if the node has one and the flow was already in a hangar;
			// for example, a hangar node with IsInHangar false opens the city outside the hangar.
			GoToCurrentCity(!string.IsNullOrEmpty(_nodeSku) && map.HasHangar(_nodeSku) && IsInHangar);
		}
		else
		{
			GoToCurrentTavern();
		}
	}

	public void GoToCurrentSettlement(bool _notifyServer)
	{
		GoToSettlement(InstanceManager.WorldMapManager.GetShipCurrentNodeSku(), _notifyServer);
	}

	public void GoToLatestHangar(EGoToLatestHangarReason _reason)
	{
		// The reason is read back by the GoToLatestHangar flow task once the city has loaded.
		latestHangarReason = _reason;
		Session.Instance.NodeSku = InstanceManager.WorldMapManager.GetLatestHangarNodeSku();
		GoToCurrentCity(true);
	}

	public void GoToWorldMapAndNavigation()
	{
		IsInHangar = false;
		// The world map scene is the battle background scene of the current sector.
		LoadFlowScene(EScene.WorldMapAndNavigation, GetBattleSceneName());
	}

	public void GoToPvPLoading()
	{
		LoadFlowScene(EScene.PvPLoading, SCENE_PVP_LOADING);
	}

	public void GoToPvPBattle()
	{
		LoadFlowScene(EScene.PvPBattle, GetBattleSceneName());
	}

	public void GoToOutOfSyncScene()
	{
		// Passing through OutOfSyncScene before GoToLoading sets None leaves previousScene as
		// OutOfSyncScene; for example, from City the result is previous OutOfSyncScene and current
		// None.
		SetScene(EScene.OutOfSyncScene);
		GoToLoading();
	}

	public void GoToSceneThatTriggeredPvPBattle()
	{
		// City and any other recorded scene fall back to the city outside the hangar.
		switch (InstanceManager.MyUserData.PvP_SceneTriggeredBattle)
		{
			case EScene.Tavern: GoToCurrentTavern(); break;
			case EScene.WorldMapAndNavigation: GoToWorldMapAndNavigation(); break;
			default: GoToCurrentCity(false); break;
		}
	}

	public void NotifyMergeRejected()
	{
		// Lands the user at once, without waiting for Update's pending landing.
		LandUser();
	}

	public void NotifyCriticalError()
	{
		// The popup's callback sends the flow back to the loading scene.
		InstanceManager.PopupFactory.ShowNotificationPopup(Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_TITLE"), Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_DESC"), null, p => GoToLoading());
	}

	// ---- Back button ----

	public EProcessBackButtonResult ProcessBackButtonResult()
	{
		// Only DO_NOTHING or CHECK_OTHERS come back from here. The back button is ignored when
		// there is no scene, during PvP loading, or while a scene loads.
		if (currentScene == EScene.None || currentScene == EScene.PvPLoading || Session.Instance.loadingLevel != null) return EProcessBackButtonResult.DO_NOTHING;
		// During a tutorial the back button only acts when a popup is open.
		if (IsATutorialRunning() && InstanceManager.PopupManager.GetLastPopup() == null) return EProcessBackButtonResult.DO_NOTHING;
		if (currentScene == EScene.WorldMapAndNavigation)
		{
			// The world map controller is found by searching the scene, and it can veto the back
			// button.
			WorldMapAndNavigationController map = UnityEngine.Object.FindObjectOfType(typeof(WorldMapAndNavigationController)) as WorldMapAndNavigationController;
			if (map != null && map.ProcessBackButtonResult() == EProcessBackButtonResult.DO_NOTHING) return EProcessBackButtonResult.DO_NOTHING;
		}
		return EProcessBackButtonResult.CHECK_OTHERS;
	}

	public void QuitGame_ShowPopup()
	{
		PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessage();
		SSString title = new SSString();
		title.Tid = "TID_POPUP_QUIT_GAME_TITLE";
		SSString text = new SSString();
		text.Tid = "TID_POPUP_QUIT_GAME_DESC";
		popup.SetupMessage(title, text);
		// Only the Yes response is wired, and it calls Application.Quit.
		popup.onResponseYes = Application.Quit;
		InstanceManager.PopupManager.EnqueuePopup(popup);
	}

	// ---- Tutorials ----

	public bool IsATutorialRunning()
	{
		return CurrentTutorialType != ETutorialType.None;
	}

	public virtual bool HasTutorialTypeBeenPlayed(ETutorialType _type)
	{
		UserData u = InstanceManager.MyUserData;
		// None always counts as played; with no user data, any other type counts as not played.
		return _type == ETutorialType.None || (u != null && u.FlagsData.GetFlagAsBool(FlagsData.TUTORIAL_CATEGORY, _type.ToString()));
	}

	public void StartTutorial(ETutorialType _type)
	{
		if (_type == ETutorialType.None) return;
		CurrentTutorialType = _type;
		// The Start event also reaches this manager's own OnCustomEvent, which sets the same type
		// again.
		DispatchTutorialEvent(TutorialEvent.EAction.Start, _type);
	}

	public void PauseTutorial()
	{
		// Only one paused tutorial is held, and while it is paused IsATutorialRunning is false.
		pausedTutorialType = CurrentTutorialType;
		CurrentTutorialType = ETutorialType.None;
	}

	public void ResumeTutorial(ETutorialType _type)
	{
		CurrentTutorialType = _type;
		pausedTutorialType = ETutorialType.None;
	}

	public void FinishTutorial(ETutorialType _type)
	{
		// Finishing anything but the current tutorial is ignored. This guard also stops the Finish
		// event dispatched below, which loops back through OnCustomEvent, from finishing the
		// tutorial twice.
		if (_type == ETutorialType.None || _type != CurrentTutorialType) return;
		ExtendedFinishCurrentTutorial();
		PersistFinishTutorial(_type);
		// Restores the paused tutorial. For example: pause TeachMap, start EditShip, then finish
		// EditShip, and TeachMap is current again; the looped-back Finish event then fails the
		// guard above.
		CurrentTutorialType = pausedTutorialType;
		pausedTutorialType = ETutorialType.None;
		DispatchTutorialEvent(TutorialEvent.EAction.Finish, _type);
	}

	public void PersistFinishTutorial(ETutorialType _type)
	{
		// Writes the tutorial flag only once, while it is not yet set.
		if (_type != ETutorialType.None && !HasTutorialTypeBeenPlayed(_type))
		{
			InstanceManager.MyUserData.FlagsData.SetFlagAsBool(FlagsData.TUTORIAL_CATEGORY, _type.ToString(), true, true);
		}
	}

	protected virtual void ExtendedFinishCurrentTutorial()
	{
	}

	private void DispatchTutorialEvent(TutorialEvent.EAction _action, ETutorialType _type)
	{
		TutorialEvent evt = UISceneController.GetTutorialEvent();
		evt.Setup(_action, _type);
		EventManager.Instance.DispatchEvent(evt);
	}

	public bool IsTutorialTypeRelatedToMap(ETutorialType _type)
	{
		return _type == ETutorialType.TeachMap;
	}

	public bool IsTutorialTypeRelatedToHangar(ETutorialType _type)
	{
		switch (_type)
		{
			case ETutorialType.EditShip: case ETutorialType.UpgradeShip: case ETutorialType.RepairShip: case ETutorialType.TeachFleet:
			case ETutorialType.TeachInstallRoomBought: case ETutorialType.TeachInstallBlaster: case ETutorialType.TeachInstallFirstShield:
			case ETutorialType.TeachInstallSecondShield: case ETutorialType.TeachInstallFlare:
				return true;
		}
		return false;
	}

	public bool IsTutorialTypeRelatedToMainView(ETutorialType _type)
	{
		switch (_type)
		{
			case ETutorialType.TeachTavern: case ETutorialType.TeachShop: case ETutorialType.TeachArena: case ETutorialType.TeachPvp:
			case ETutorialType.TeachFactionsWars: case ETutorialType.TeachMap:
				return true;
		}
		return false;
	}

	// A suggestion can be left by the user: the hangar shows its back button.
	public bool IsTutorialTypeASuggestion(ETutorialType _type)
	{
		return _type == ETutorialType.UpgradeShip || _type == ETutorialType.RepairShip;
	}

	public bool NeedsBattleTutorialTypeToStart(ETutorialType _type, bool _isPvE, Mission.EStep _step, bool _atBattleStart)
	{
		// A tutorial that was already played, or is already running, never starts again.
		if (HasTutorialTypeBeenPlayed(_type) || CurrentTutorialType == _type) return false;
		switch (_type)
		{
			// EnergyAndShoot opens the chain at battle start in any mode, and the others need it
			// played. SpecialRoom and then RandomSpecialRoom follow at the start of PvE battles;
			// SpecialStrike and ExtraPlunder come later in the battle.
			case ETutorialType.BattleEnergyAndShoot: return _atBattleStart;
			case ETutorialType.BattleSpecialRoom: return _atBattleStart && _isPvE && HasTutorialTypeBeenPlayed(ETutorialType.BattleEnergyAndShoot);
			case ETutorialType.BattleRandomSpecialRoom: return _atBattleStart && _isPvE && HasTutorialTypeBeenPlayed(ETutorialType.BattleSpecialRoom);
			case ETutorialType.BattleSpecialStrike: return !_atBattleStart && HasTutorialTypeBeenPlayed(ETutorialType.BattleEnergyAndShoot);
			case ETutorialType.ExtraPlunder: return !_atBattleStart && _isPvE && !IsATutorialRunning() && HasTutorialTypeBeenPlayed(ETutorialType.BattleEnergyAndShoot);
		}
		return false;
	}

	public ETutorialType GetBattleTutorialTypeToStart(bool _isPvE, Mission.EStep _step, bool _atBattleStart)
	{
		// Checked in this order and the first match wins; SpecialStrike is not in the list, so
		// this method never returns it. At the start of a first PvE battle it gives
		// BattleEnergyAndShoot, and once that is played the next PvE start gives
		// BattleSpecialRoom.
		ETutorialType[] order = { ETutorialType.BattleEnergyAndShoot, ETutorialType.BattleSpecialRoom, ETutorialType.BattleRandomSpecialRoom, ETutorialType.ExtraPlunder };
		foreach (ETutorialType t in order)
		{
			if (NeedsBattleTutorialTypeToStart(t, _isPvE, _step, _atBattleStart)) return t;
		}
		return ETutorialType.None;
	}

	public PvPFightManager.ETutorialType FlowBattleTutorialTypeToPvPTutorialType(ETutorialType _type)
	{
		// Non-battle types and ExtraPlunder map to None.
		switch (_type)
		{
			case ETutorialType.BattleEnergyAndShoot: return PvPFightManager.ETutorialType.EnergyAndShoot;
			case ETutorialType.BattleSpecialRoom: return PvPFightManager.ETutorialType.SpecialRoom;
			case ETutorialType.BattleRandomSpecialRoom: return PvPFightManager.ETutorialType.RandomSpecialRoom;
			case ETutorialType.BattleSpecialStrike: return PvPFightManager.ETutorialType.SpecialStrike;
		}
		return PvPFightManager.ETutorialType.None;
	}

	public float TimeToWaitBeforeLeadingUserToMap()
	{
		// Read from the timeToLeadUserToMap setting, or 10 when the setting is unset.
		return RulesManager.Instance.settings.GetAsFloat("timeToLeadUserToMap", 10f);
	}

	// ---- Unlocks: a feature opens once the main mission the settings name for it is completed ----

	private bool IsFeatureUnlocked(string _settingKey, ETutorialType _tutorial)
	{
		// A feature counts as unlocked while its tutorial is running, so the tutorial can use what
		// it teaches, and permanently once that tutorial has been played.
		if (CurrentTutorialType == _tutorial || (_tutorial != ETutorialType.None && HasTutorialTypeBeenPlayed(_tutorial))) return true;
		string mission = RulesManager.Instance.settings.Get(_settingKey);
		// When settings name no mission, no mission gates the feature.
		return string.IsNullOrEmpty(mission) || InstanceManager.MyUserData.missionData.HasMainMissionBeenCompleted(mission);
	}

	public bool IsShopUnlocked() { return IsFeatureUnlocked("unlockShopMission", ETutorialType.TeachShop); }
	public bool IsTavernUnlocked() { return IsFeatureUnlocked("unlockTavernMission", ETutorialType.TeachTavern); }
	/// <summary>
	/// Arena and factions wars also need their config switch turned on.
	/// </summary>
	public bool IsArenaUnlocked() { return InstanceManager.Config.IsArenaEnabled() && IsFeatureUnlocked("unlockArenaMission", ETutorialType.TeachArena); }
	public bool IsFleetUnlocked() { return IsFeatureUnlocked("unlockFleetMission", ETutorialType.TeachFleet); }
	public bool IsFactionsWarsUnlocked() { return InstanceManager.Config.IsFactionsEnabled() && IsFeatureUnlocked("unlockFactionWars", ETutorialType.TeachFactionsWars); }
	public bool IsStarterPackUnlocked() { return IsFeatureUnlocked("unlockStarterPackMission", ETutorialType.None) && !IsATutorialRunning(); }
	public bool IsShowEveryPlayUnlocked() { return IsFeatureUnlocked("unlockEveryplayMission", ETutorialType.None); }
	public bool IsCustomizeShipAllowed() { return HasTutorialTypeBeenPlayed(ETutorialType.EditShip); }
	public bool IsRetreatButtonEnabled() { return !IsATutorialRunning(); }
	public bool IsAutofireButtonInSettingsEnabled() { return HasTutorialTypeBeenPlayed(ETutorialType.BattleEnergyAndShoot); }
	public virtual bool IsRoomPresentationEnabled() { return true; }

	public bool IsTavernCityButtonUnlocked()
	{
		// During any other tutorial the city's tavern button stays closed.
		return IsTavernUnlocked() && (!IsATutorialRunning() || CurrentTutorialType == ETutorialType.TeachTavern);
	}

	// During a tutorial only the buttons it leads to are open.
	public bool IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId _id)
	{
		ETutorialType t = CurrentTutorialType;
		switch (_id)
		{
			// Each listed button opens with no tutorial running or with the tutorials that lead to
			// it; during TeachTavern, for example, Map is open but Arena and Hangar are not.
			case UIMonoBehaviour.EButtonSceneId.Arena: return IsArenaUnlocked() && (t == ETutorialType.None || t == ETutorialType.TeachArena || t == ETutorialType.TeachPvp);
			case UIMonoBehaviour.EButtonSceneId.Tavern: return IsTavernCityButtonUnlocked();
			case UIMonoBehaviour.EButtonSceneId.Map: return t == ETutorialType.None || t == ETutorialType.TeachMap || t == ETutorialType.TeachTavern;
			case UIMonoBehaviour.EButtonSceneId.Hangar: return t == ETutorialType.None || IsTutorialTypeRelatedToHangar(t);
		}
		// Any other button opens only when no tutorial runs.
		return t == ETutorialType.None;
	}

	// ---- Flow tasks ----

	public Task GetCurrentFlowTask(EScene _scene)
	{
		foreach (EFlowTask task in Enum.GetValues(typeof(EFlowTask)))
		{
			// Returns the task for the first pending entry, or null when none is pending.
			if (IsEFlowTaskPending(task, _scene)) return EFlowTaskToTask(task, _scene);
		}
		return null;
	}

	private static ETutorialType FlowTaskTutorial(EFlowTask _task)
	{
		switch (_task)
		{
			case EFlowTask.TeachTavern: return ETutorialType.TeachTavern;
			case EFlowTask.TeachShop: return ETutorialType.TeachShop;
			case EFlowTask.TeachArena: return ETutorialType.TeachArena;
			case EFlowTask.EditShip: return ETutorialType.EditShip;
			case EFlowTask.UpgradeShip: return ETutorialType.UpgradeShip;
			case EFlowTask.TeachFleet: return ETutorialType.TeachFleet;
		}
		return ETutorialType.None;
	}

	protected virtual bool IsEFlowTaskPending(EFlowTask _task, EScene _scene)
	{
		// Mission tasks run in both the city and the tavern scene.
		bool settlement = _scene == EScene.City || _scene == EScene.Tavern;
		switch (_task)
		{
			case EFlowTask.CompleteMission:
				// Needs a current node, because completed missions are looked up by node.
				return settlement && !string.IsNullOrEmpty(Session.Instance.NodeSku) && InstanceManager.MyUserData.missionData.NeedsToShowMissionCompletedInNode(Session.Instance.NodeSku);
			case EFlowTask.OfferMainMission:
				// The main mission is offered only in the node where it starts.
				return settlement && InstanceManager.MyUserData.missionData.NeedsMainMissionToBeOffered() && InstanceManager.MyUserData.missionData.GetMainMission().NodeStartSku == Session.Instance.NodeSku;
			case EFlowTask.GoToLatestHangar:
				return _scene == EScene.City && latestHangarReason != EGoToLatestHangarReason.None;
			case EFlowTask.WelcomePopup:
				// Welcome popups and the starter pack are not tied to a scene.
				return InstanceManager.WelcomePopupsManager.NeedsToShowPopup();
			case EFlowTask.StarterPack:
				return InstanceManager.StarterPackManager.NeedsToShowPopup();
		}
		ETutorialType t = FlowTaskTutorial(_task);
		// Tutorial tasks run only in the City scene, only with no tutorial running, and only if
		// their tutorial has not been played.
		if (_scene != EScene.City || IsATutorialRunning() || HasTutorialTypeBeenPlayed(t)) return false;
		switch (_task)
		{
			// TeachArena leads to EditShip and then UpgradeShip, all outside the hangar;
			// TeachFleet is offered only inside it.
			case EFlowTask.TeachTavern: return !IsInHangar && IsTavernUnlocked();
			case EFlowTask.TeachShop: return !IsInHangar && IsShopUnlocked();
			case EFlowTask.TeachArena: return !IsInHangar && IsArenaUnlocked();
			case EFlowTask.EditShip: return !IsInHangar && HasTutorialTypeBeenPlayed(ETutorialType.TeachArena);
			case EFlowTask.UpgradeShip: return !IsInHangar && HasTutorialTypeBeenPlayed(ETutorialType.EditShip);
			case EFlowTask.TeachFleet: return IsInHangar && IsFleetUnlocked();
		}
		return false;
	}

	protected virtual Task EFlowTaskToTask(EFlowTask _task, EScene _scene)
	{
		TaskManager tm = InstanceManager.TaskManager;
		switch (_task)
		{
			case EFlowTask.CompleteMission:
				List<Mission> done = InstanceManager.MyUserData.missionData.GetMissionsCompletedInNodeSku(Session.Instance.NodeSku);
				// Only the first mission completed in this node is shown per call.
				return done != null && done.Count > 0 ? done[0].GetCompletedSpeechTask(true) : null;
			case EFlowTask.OfferMainMission:
				Mission main = InstanceManager.MyUserData.missionData.GetMainMission();
				// The batch presents the mission first and then accepts it, in queue order.
				TasksBatch offer = tm.GetTasksBatch();
				offer.EnqueueTask(tm.GetPresentMissionTask(main));
				offer.EnqueueTask(tm.GetAcceptMainMissionTask(main.Id));
				return offer;
			case EFlowTask.GoToLatestHangar:
				EGoToLatestHangarReason reason = latestHangarReason;
				// Reset before the task is returned, so the next check finds nothing pending.
				latestHangarReason = EGoToLatestHangarReason.None;
				return tm.GetSpeechGoToLatestHangarTask(reason);
			case EFlowTask.WelcomePopup:
				return InstanceManager.WelcomePopupsManager.GetShowPopupTask();
			case EFlowTask.StarterPack:
				return InstanceManager.StarterPackManager.GetShowPopupTask();
		}
		// Every remaining task is a tutorial, played through its mapped tutorial type.
		return tm.GetPlayTutorialTask(FlowTaskTutorial(_task));
	}

	// Called every frame by the scenes when nothing else runs: starts the pending flow tasks.
	public void UpdateFlowSafe()
	{
		UISceneController c = UISceneController.Instance;
		// Enables flow tasks only when they are not already enabled, no tutorial runs, no scene is
		// loading and tasks are pending.
		if (c != null && !c.GetFlowTaskIsEnabled() && !IsATutorialRunning() && Session.Instance.loadingLevel == null && c.IsThereFlowTasksPending())
		{
			c.SetFlowTaskIsEnabled(true);
		}
	}

	// ---- Events ----

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		if (_type == EventManager.EventName.TutorialEvent)
		{
			TutorialEvent evt = _ev as TutorialEvent;
			// A name-only dispatch arrives with a null event and is ignored here.
			if (evt != null && evt.action == TutorialEvent.EAction.Start) CurrentTutorialType = evt.tutorialType;
			// Finish goes through FinishTutorial, so a Finish for a type that is not current does
			// nothing.
			if (evt != null && evt.action == TutorialEvent.EAction.Finish) FinishTutorial(evt.tutorialType);
		}
		// Subclass hook, called for every event this listener receives.
		ExtendedOnCustomEvent(_type, _ev);
	}

	protected virtual void ExtendedOnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
	}

	// ---- Hooks the demo flow overrides ----

	public virtual List<Mission> GetCandidateMissionsInTavern()
	{
		return null;
	}

	public virtual void NotifyMissionPickedInTavern(Mission _mission)
	{
		// Picking a mission ends TeachTavern when that tutorial is current.
		if (CurrentTutorialType == ETutorialType.TeachTavern) FinishTutorial(ETutorialType.TeachTavern);
	}

	// No scripted jump event: the world map rolls its own.
	public virtual void CalculateJumpEvent(WorldMapEvent _event, string _nodeFromSku, string _nodeToSku)
	{
	}

	public virtual void NotifyEndJump(bool _accepted, bool _success, bool _completed, bool _hasRetreated)
	{
		// Only an accepted jump that failed without a retreat records Defeat; the City scene's
		// flow tasks then start the latest hangar speech.
		if (_accepted && !_success && !_hasRetreated) latestHangarReason = EGoToLatestHangarReason.Defeat;
	}

	public virtual bool UsesPvPTutorialFakeEnemy()
	{
		// The fake enemy is used until TeachArena has been played.
		return !HasTutorialTypeBeenPlayed(ETutorialType.TeachArena);
	}

	public virtual string GetPvPFakeEnemySku()
	{
		// The configured sku wins. Without one, the first enemyShips sku is used, and an empty
		// list leaves the empty or null setting as the result.
		string sku = RulesManager.Instance.settings.Get("pvpTutorialEnemySku");
		List<string> enemies = string.IsNullOrEmpty(sku) ? DefinitionsManager.Instance.GetSkuList("enemyShips") : null;
		return enemies != null && enemies.Count > 0 ? enemies[0] : sku;
	}

	public virtual bool GetPvPFakeEnemyHasToLose()
	{
		// In the base flow the fake enemy always loses.
		return true;
	}

	public virtual string GetPvPFakeEnemyName()
	{
		return Localization.Get("TID_PVP_TUTORIAL_ENEMY_NAME");
	}

	public virtual string GetPvPFakeEnemyPictureUrl()
	{
		return string.Empty;
	}

	public virtual void OpenPack(string _itemSku, bool _isPlayingTutorial)
	{
		// Forwards the pack sku and the tutorial flag to the network layer.
		InstanceManager.RequestNetwork.OpenPack(_itemSku, _isPlayingTutorial);
	}
}
