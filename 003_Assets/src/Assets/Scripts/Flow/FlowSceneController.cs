using UnityEngine;

// This class extends the part of the FlowManager's behaviour corresponding to a specific scene, but it does not modify its state machine.
public class FlowSceneController
{
	// vars
	// upgrade
	private EventDelegate.Callback onGoToHangar = null;
	private EventDelegate.Callback onOpenMap = null;
	private bool needsToCheckResumeBattle = false;
	private bool needsToCheckPvPFlow = false;
	private EventDelegate.Callback onShipIsReady = null;
	private bool repairingShipHasBeenPaused = false;
	// daily missions
	private Task dailyMissionsAutoFlowTask = null;

	// public methods
	// constructors
	public FlowSceneController() { }
	// i/o
	private FlowManager.EScene Scene { get; set; }
	/// <summary>
	/// Setup always clears the previous scene's state first. The resume-battle check is armed only
	/// when a hangar callback is given. The PvP check is always armed and runs on the next Update.
	/// </summary>
	public void Setup(FlowManager.EScene _scene, EventDelegate.Callback _onGoToHangar = null, EventDelegate.Callback _pvp_onResumeFlowAfterBattle = null, EventDelegate.Callback _onOpenMap = null)
	{
		Reset();
		Scene = _scene;
		onGoToHangar = _onGoToHangar;
		needsToCheckResumeBattle = (onGoToHangar != null);
		needsToCheckPvPFlow = true;
		PvP_OnResumeFlowAfterBattle = _pvp_onResumeFlowAfterBattle;
		onOpenMap = _onOpenMap;
	}
	public void Reset()
	{
		Scene = FlowManager.EScene.None;
		onGoToHangar = null;
		onOpenMap = null;
		needsToCheckResumeBattle = false;
		needsToCheckResumeBattle = false;
		onShipIsReady = null;
		repairingShipHasBeenPaused = false;
		PvP_Reset();
	}
	public void Destroy()
	{
		Reset();
		if (dailyMissionsAutoFlowTask != null)
		{
			if (InstanceManager.TaskManager != null)
			{
				InstanceManager.TaskManager.ReturnTask(dailyMissionsAutoFlowTask);
			}
			dailyMissionsAutoFlowTask = null;
		}
	}
	// update
	public void Update()
	{
		// resume fight if needed
		if (needsToCheckResumeBattle && InstanceManager.WorldMapManager != null && InstanceManager.WorldMapManager.IsBuilt())
		{
			// The check runs once the world map is built. The flag is cleared whether or not a
			// battle needed resuming, so the check never repeats for this setup.
			if (InstanceManager.WorldMapManager.EndBattle_NeedsToBeResumed())
			{
				InstanceManager.WorldMapManager.EndBattle_Reset();
			}
			needsToCheckResumeBattle = false;
		}
		// do pvp-specific flow if needed
		if (needsToCheckPvPFlow)
		{
			// if there's no user data we can't do anything yet
			UserData userData = InstanceManager.MyUserData;
			// Without user data the flag stays set, so the check is retried every frame until the
			// data arrives.
			if (userData != null)
			{
				// is it a flow for checking pvp stuff?
				if (userData.GetFlowSite() == UserData.EFlowSite.PVP)
				{
					// check if we need to open the map from a battle
					if (userData.PvP_OpenMapAfterBattle && onOpenMap != null)
					{
						onOpenMap();
					}

					// Show the ArenaPopup again skipping the tutorial
					PvP_OnArenaBtn(null, null);

					// last instruction to resume the flow
					if (PvP_OnResumeFlowAfterBattle != null)
					{
						PvP_OnResumeFlowAfterBattle();
					}
					if (InstanceManager.PvPFlowManager != null) InstanceManager.PvPFlowManager.ResumeFlowAfterBattle();
				}

				// done
				needsToCheckPvPFlow = false;
			}	
		}

		// arena rankings popup?
		if (PvP_IsArenaRankingPopupOpening)
		{
			// factions?
			if (InstanceManager.Config.IsFactionsEnabled())
			{
				// do we have all the data we need to know
				FactionsManager factionsManager = InstanceManager.FactionsManager;
				// Next-war data is requested only when the user has no current war, the data isn't
				// loaded and no request is in flight. This keeps the per-frame check from sending
				// duplicates. The readiness property waits for this same data.
				if (factionsManager!= null && factionsManager.UserWar_IsReady && factionsManager.UserWar_IsNone && !factionsManager.NextAvailableWar_IsReady && !factionsManager.NextAvailableWar_IsWaitingForRequest)
				{
					// no, we don't, that's why we need to ask for it
					factionsManager.NextAvailableWar_Request();
				}
			}
		
			// check if now the popup can be opened
			if (PvP_IsArenaRankingPopupReadyToBeOpened)
			{
				// we have everything, so let's open the popup
				PvP_OpenArenaRankingPopup();
			}
		}		
	}

	// upgrade
	public enum EFightConstraint { None, ShipDestroyed, ShipDamaged, ShipUpgrading }
	/// <summary>
	/// Priority is destroyed, then damaged, then upgrading. HP is only checked when _checkHP is
	/// true, so for PvP only an upgrading ship blocks the fight. With max HP 1000, minHP 0.2 and
	/// askForRepair 0.5, HP of 200 or less is ShipDestroyed and HP from 201 to 500 is ShipDamaged.
	/// </summary>
	private static EFightConstraint GetFightConstraint(bool _checkHP)
	{
		EFightConstraint eFightConstraint = EFightConstraint.None;
		ShipData currentShip = InstanceManager.MyUserData.currentShip;
		currentShip.Update();
		if (_checkHP && currentShip.currentHP <= currentShip.GetMaxHP() * RulesManager.Instance.minHP) eFightConstraint = FlowSceneController.EFightConstraint.ShipDestroyed;
		else if (_checkHP && currentShip.currentHP <= currentShip.GetMaxHP() * RulesManager.Instance.askForRepair) eFightConstraint = FlowSceneController.EFightConstraint.ShipDamaged;
		else if (currentShip.CurrentState == ShipData.EState.UPGRADING) eFightConstraint = FlowSceneController.EFightConstraint.ShipUpgrading;
		return eFightConstraint;
	}
	public static EFightConstraint PvE_GetFightConstraint()
	{
		return GetFightConstraint(true);
	}
	public void PvE_CheckIfShipIsReadyToFight(EventDelegate.Callback _onReady)
	{
		CheckIfShipIsReadyToFight(true, _onReady);
	}
	private void CheckIfShipIsReadyToFight(bool _checkHP, EventDelegate.Callback _onReady)
	{
		// The callback waits here until OnShipIsReady runs it, possibly after a popup answer. A
		// second check before then replaces the pending callback.
		onShipIsReady = _onReady;
		repairingShipHasBeenPaused = false;
		EFightConstraint fightConstraint = GetFightConstraint(_checkHP);
		switch (fightConstraint)
		{
			case FlowSceneController.EFightConstraint.ShipDestroyed : ShowYourShipIsDestroyed(); break; 
			case FlowSceneController.EFightConstraint.ShipDamaged : ShowYourShipIsDamaged(); break; 
			case FlowSceneController.EFightConstraint.ShipUpgrading : ShowYourShipIsUpgrading(); break; 
			default : OnShipIsReady(); break;
		}
	}
	/// <summary>
	/// Repair is paused while a repair popup is up. Every way out (ready, hangar, failed payment)
	/// resumes it.
	/// </summary>
	private void PauseRepairingShip()
	{
		repairingShipHasBeenPaused = true;
		InstanceManager.MyUserData.currentShip.repairingPaused = true;
	}
	private void ResumeRepairingShip()
	{
		repairingShipHasBeenPaused = false;
		InstanceManager.MyUserData.currentShip.repairingPaused = false;
	}
	private void ShowYourShipIsDestroyed()
	{
		string title = Localization.Get("TID_UPGRADE_CANT_BATTLE_WHILE_LOW_HP");
		string yes = Localization.Get("TID_BUTTON_GO_TO_HANGAR");
		long price = InstanceManager.MyUserData.currentShip.GetRepairPrice();
		PauseRepairingShip();
		// Yes pays for the repair. No goes to the hangar, so a destroyed ship can never continue
		// to the fight from here.
		InstanceManager.PopupFactory.ShowConfirmationSpeedUp(title, yes, new PopupMessage.ResponseYes(OnRepairShipBtn), new PopupMessage.ResponseNo(OnGoToHangar), price);
	}
	private void ShowYourShipIsDamaged()
	{
		string title = Localization.Get("TID_POPUP_LOW_HP");
		string yes = Localization.Get("TID_BUTTON_GO");
		PauseRepairingShip();
		// Unlike the destroyed case, No continues the flow and the ship fights while damaged.
		InstanceManager.PopupFactory.ShowConfirmationSpeedUp(title, yes, new PopupMessage.ResponseYes(OnRepairShipBtn), new PopupMessage.ResponseNo(OnShipIsReady), InstanceManager.MyUserData.currentShip.GetRepairPrice(), true);
	}
	private void ShowYourShipIsUpgrading()
	{
		string title = Localization.Get("TID_UPGRADE_CANT_BATTLE_WHILE_UPGRADING");
		string yes = Localization.Get("TID_BUTTON_GO_TO_HANGAR");
		// An upgrading ship can only go to the hangar. The pending onShipIsReady is never run from
		// this popup.
		InstanceManager.PopupFactory.ShowConfirmationPopupShort(null, title, yes, null, new PopupMessage.ResponseYes(OnGoToHangar));
	}
	private void OnRepairShipBtn()
	{
		// Transaction
		int price = InstanceManager.MyUserData.currentShip.GetRepairPrice();
		// The price is negated because the transaction removes soft currency.
		Transaction tr = Transaction.GetSoftCurrencyTransaction(-price);
		InstanceManager.LackOfResourcesController.ProcessTransaction(tr, OnSpeedUpRepairTransaction, MetricsManager.ESpentCurrency.ship_repair, InstanceManager.MyUserData.currentShip.sku);
	}
	private void OnSpeedUpRepairTransaction(Transaction _tr, bool _success)
	{
		if (_success)
		{
			UserData userData = InstanceManager.MyUserData;

			// Debug
			int speedUpMaxValue = userData.currentShip.GetMaxHP();
			userData.currentShip.Debug_RepairEnd("SpeedUp from CityTavern");

			// Request
			InstanceManager.RequestNetwork.RepairShip(userData.currentShip.sid, speedUpMaxValue, (int)userData.currentShip.GetTimeToChageState(), _tr);

			// FastNotificationsManager
			InstanceManager.FastNotificationsManager.Launch_ShipStatus_Repaired(userData.currentShip.sku);

			// Metrics
			_tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_repair, userData.currentShip.sku);

			// Transaction
			_tr.Perform(true);

			// Hangar
			userData.currentShip.SetHP(speedUpMaxValue, true);
			ShipRepaired evt = new ShipRepaired();
			evt.ship = userData.currentShip;
			EventManager.Instance.DispatchEvent(evt);		

			// Complete
			OnShipIsReady();		
		}
		else
		{
			// Caso de error
			ResumeRepairingShip();
		}
	}
	public void OnGoToHangar()
	{
		// if the reparing of the ship had been paused, it can be resumed
		if (repairingShipHasBeenPaused) ResumeRepairingShip();
		// close the pvp ranking popup if needed
		PvP_CloseArenaRankingPopup(true);
		// call the method that really goes to the hangar
		if (onGoToHangar != null) onGoToHangar();
	}
	private void OnShipIsReady()
	{
		// if the reparing of the ship had been paused, it can be resumed
		if (repairingShipHasBeenPaused) ResumeRepairingShip();
		// call the callback that goes on with the flow
		if (onShipIsReady != null)
		{
			// The callback is cleared after it runs, so one check fires it at most once.
			onShipIsReady();
			onShipIsReady = null;
		}
	}

	// daily missions
	public void CheckDailyMissionsCompleted()
	{
		if (InstanceManager.Config.UseDailyMissions() && InstanceManager.Config.UseDailyMissionsAutoFlow())
		{
			// The task is fetched once and reused on later calls. Destroy returns it to the task
			// manager.
			if (dailyMissionsAutoFlowTask == null) dailyMissionsAutoFlowTask = InstanceManager.TaskManager.GetDailyMissionAutoFlowTask();
			dailyMissionsAutoFlowTask.Perform();
		}
	}

	// private methods
	// pvp
	// i/o
	public RankingsPopup PvP_ArenaRankingPopup { get; set; }
	private EventDelegate.Callback PvP_OnStartMatchMakingCallback { get; set; }
	private EventDelegate.Callback PvP_OnCancelMatchMakingCallback { get; set; }
	private EventDelegate.Callback PvP_OnResumeFlowAfterBattle { get; set; }
	private bool PvP_OpenMapAfterBattle { get; set; }
	private bool PvP_IsArenaRankingPopupOpening { get; set; }
	/// <summary>
	/// During a tutorial nothing is awaited. Otherwise it waits for league info, then the user's
	/// war info and, when the user has no war, the next available war info.
	/// </summary>
	private bool PvP_IsArenaRankingPopupReadyToBeOpened
	{
		get
		{
			// by default, we don't have an obvious blocker
			bool result = true;
			if (!InstanceManager.FlowManager.IsATutorialRunning())
			{
				// if leagues are being used, we need to know all leagues info
				if (InstanceManager.Config.UseLeagues()) result = InstanceManager.LeaguesManager.IsInfoAvailable();
				// if factions are being used, we need to know user's war info
				if (result && InstanceManager.Config.IsFactionsEnabled())
				{
					FactionsManager factionsManager = InstanceManager.FactionsManager;
					result = factionsManager.UserWar_IsReady;
					if (result && factionsManager.UserWar_IsNone) result = InstanceManager.FactionsManager.NextAvailableWar_IsReady;
				}
			}
			// done
			return result;
		}
	}
	private void PvP_Reset()
	{
		PvP_ArenaRankingPopup = null;
		PvP_OnStartMatchMakingCallback = null;
		PvP_OnCancelMatchMakingCallback = null;
		PvP_OnResumeFlowAfterBattle = null;
		PvP_OpenMapAfterBattle = false;
		PvP_IsArenaRankingPopupOpening = false;
	}
	/// <summary>
	/// Opening is deferred. This sets the opening flag, requests missing data and shows a waiting
	/// popup, and Update opens the rankings popup once ready. Calls made while already opening are
	/// ignored, along with their callbacks and flag.
	/// </summary>
	public void PvP_OnArenaBtn(EventDelegate.Callback _onStartMatchMaking = null, EventDelegate.Callback _onCancelMatchMaking = null, bool _openMapAfterFight = false)
	{
		// if we are already opening the popup, don't do anything
		if (PvP_IsArenaRankingPopupOpening)
		{
			FlowManager.LogWarning("Arena popup is already been opening");
		}
		else
		{
			// block flow until the popup is opened
			PvP_IsArenaRankingPopupOpening = true;

			// make sure all the data needed to open the ranking popup is available
			PvP_PrepareArenaRankingPopupToBeOpened();
			UISceneController.Instance.OpenWaitingPopup(false);

			// store stuff so it can be used when the popup is finally opened
			PvP_OnStartMatchMakingCallback = _onStartMatchMaking;
			PvP_OnCancelMatchMakingCallback = _onCancelMatchMaking;
			PvP_OpenMapAfterBattle = _openMapAfterFight;		

			// we will resume the flow in the update method
		}
	}
	private void PvP_PrepareArenaRankingPopupToBeOpened()
	{
		if (!InstanceManager.FlowManager.IsATutorialRunning())
		{
			// if leagues are being used ask for everything league related
			if (InstanceManager.Config.UseLeagues() && !InstanceManager.LeaguesManager.IsInfoAvailable() && !InstanceManager.LeaguesManager.IsInfoIncomming())
			{
				InstanceManager.LeaguesManager.RequestInfo();
			}
			// if factions are being used, we might need to ask for user's war information
			if (InstanceManager.Config.IsFactionsEnabled())
			{
				FactionsManager factionsManager = InstanceManager.FactionsManager;
				// The user's war is requested when it is neither loaded nor pending, or when the
				// cached copy is obsolete.
				if((!factionsManager.UserWar_IsReady && !factionsManager.UserWar_IsWaitingForRequest) || factionsManager.UserWar_IsCacheObsolete())
				{
					factionsManager.UserWar_Request(); 
				}
			}
		}
	}
	private void PvP_OpenArenaRankingPopup()
	{
		// open the popup
		UISceneController.Instance.CloseWaitingPopup(true);
		PvP_ArenaRankingPopup = InstanceManager.PopupFactory.GetRankingsPopup();
		// Closing the popup resets all PvP state, including the stored matchmaking callbacks.
		PvP_ArenaRankingPopup.onClosed += PvP_OnArenaPopupClosed;
		InstanceManager.PopupManager.EnqueuePopup(PvP_ArenaRankingPopup);
		// stop waiting for the popup to be opened
		PvP_IsArenaRankingPopupOpening = false;
	}
	private void PvP_CloseArenaRankingPopup(bool _immediately)
	{
		// if the popup was trying to be opened, let's cancel that operation
		if (PvP_IsArenaRankingPopupOpening)
		{
			FlowManager.LogWarning("Arena ranking popup is trying to be closed before it has been opened");
			PvP_IsArenaRankingPopupOpening = false;
		}
		// if the popup is open, close it
		if (PvP_ArenaRankingPopup != null) PvP_ArenaRankingPopup.Close(_immediately);
	}
	private void PvP_OnArenaPopupClosed(Popup _popup)
	{
		if (_popup != null) _popup.onClosed -= PvP_OnArenaPopupClosed;
		PvP_Reset();
	}
	public void PvP_OnFight()
	{
		// start the matchmaking if there's no constraint against it, or after the constraints are fixed
		PvP_CheckIfShipIsReadyToFight(PvP_StartMatchMaking);
    }	
	public static EFightConstraint PvP_GetFightConstraint()
	{
		return GetFightConstraint(false);
	}
	private void PvP_CheckIfShipIsReadyToFight(EventDelegate.Callback _onReady)
	{
		CheckIfShipIsReadyToFight(false, _onReady);
	}
	private void PvP_StartMatchMaking()
	{
		// call the callback that was scheduled for fight confirmation
		if (PvP_OnStartMatchMakingCallback != null) PvP_OnStartMatchMakingCallback();

		// check if we are at the arena tutorial and there's no sense searching for an opponent
		bool isFakeMatch = (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachArena) && InstanceManager.FlowManager.UsesPvPTutorialFakeEnemy();

		// check if the game can make a match
		if (!InstanceManager.RequestNetwork.IsOnline()) isFakeMatch = true;

		// daily missions control - pvp battle tentative
		InstanceManager.DailyMissionsController.Notify_PvPMatchStarted();
	
		// start opponent search or open error popup
		if ((InstanceManager.RequestNetwork.i_uid != 0) || isFakeMatch)
		{		
			// A fake match is used in the arena tutorial when it uses a fake enemy, and whenever
			// the game is offline. So an offline player without a uid still gets a match.
			if (isFakeMatch)
			{
				InstanceManager.PvPFlowManager.StartFakeMatch(Scene, PvP_OpenMapAfterBattle);
			}
			else
			{
				InstanceManager.PvPFlowManager.StartOnlineMatch(Scene, PvP_OpenMapAfterBattle);
			}
			// The UI stays locked until the searching popup closes and PvP_OnCancelMatchMaking
			// unlocks it.
			UISceneController.Instance.LockUI();
			GameObject arena_vs_popup_go = Object.Instantiate(Resources.Load("Prefabs/Popups/ArenaVSPopup")) as GameObject;
			ArenaVSPopup avp = arena_vs_popup_go.GetComponent<ArenaVSPopup>();
			avp.mode = ArenaVSPopup.EMode.SEARCHING;
			avp.SetCreationMode(Popup.ECreationMode.Instantiated);
			avp.onClosed += PvP_OnCancelMatchMaking;
			InstanceManager.PopupManager.EnqueuePopup(avp);
		}
		else
		{
			string title = Localization.Get("TID_PVP_NO_CONNECTION_TITLE");
			string body = Localization.Get("TID_PVP_NO_CONNECTION_BODY");
			string yes = Localization.Get("TID_GENERAL_OK");
			// This is reached only online with a zero uid. The start-matchmaking callback and the
			// daily mission notification have already run by now.
			PopupMessage popup = InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, body, yes, null, null, null, null, false) as PopupMessage;
			popup.onClosed += PvP_OnCloseNoConnectionPopup;
		}
	}
	
	private void PvP_OnCancelMatchMaking(Popup _popup)
	{
		if (_popup != null) _popup.onClosed -= PvP_OnCancelMatchMaking;
		if (UISceneController.Instance != null) UISceneController.Instance.UnlockUI();
		if (PvP_OnCancelMatchMakingCallback != null) PvP_OnCancelMatchMakingCallback();
	}

	
	private void PvP_OnCloseNoConnectionPopup(Popup _popup)
	{
		if (_popup != null) _popup.onClosed -= PvP_OnCloseNoConnectionPopup;
	}
}
