using UnityEngine;
using System.Linq;

/// <summary>
/// Provides logic & functionality for the Tavern.
/// </summary>
public class CityTavernLightController {

	private EventDelegate.Callback onGoToHangar;
	private EventDelegate.Callback onShipIsReady;
	private bool repairingShipHasBeenPaused;

	private Task dailyMissionsAutoFlowTask;

	/// <summary>
	/// Initializes the instance.
	/// </summary>
	/// <param name="_onGoToHangar">A callback to fire when the user has explicitly requested to go the hangar.</param>
	public void Setup(EventDelegate.Callback _onGoToHangar) {
		// Store callback
		onGoToHangar = _onGoToHangar;

		// An end-battle flow still flagged as needing resumption is reset here rather than
		// resumed.
		if (InstanceManager.WorldMapManager.EndBattle_NeedsToBeResumed()) {
			InstanceManager.WorldMapManager.EndBattle_Reset();
		}
	}

	/// <summary>
	/// Called when the tavern is destroyed.
	/// </summary>
	public void OnDestroy() {
		// Clear the callback
		onGoToHangar = null;

		// The task is handed back only while the TaskManager still exists. The reference is
		// cleared either way, so a second OnDestroy returns nothing twice.
		if(dailyMissionsAutoFlowTask != null) {
			if(InstanceManager.TaskManager != null) {
				InstanceManager.TaskManager.ReturnTask(dailyMissionsAutoFlowTask);
			}
			dailyMissionsAutoFlowTask = null;
		}
	}

	/// <summary>
	/// Result of a CheckIfShipIsReadyToFight call. Stored locally until that call has been resolved, and then returned in a callback to indicate what, if any, are preventing the ship from going to fight.
	/// </summary>
	public enum EFightConstraint {
		None,
		ShipDestroyed,
		ShipDamaged,
		ShipUpgrading
	}

	/// <summary>
	/// Get the current fight constraint.
	/// </summary>
	/// <returns><see cref="EFightConstraint"/> containing any constraint found, preventing the ship from going to fight.</returns>
	/// <param name="_checkHP">Whether or not to check HP.</param>
	private static EFightConstraint GetFightConstraint(bool _checkHP) {
		// No constraint found
		EFightConstraint returnVal = EFightConstraint.None;

		// Get current ship
		ShipData shipData = InstanceManager.MyUserData.currentShip;
		// Refresh the ship first so the HP and state checks below read updated values.
		shipData.Update();

		// Check HP
		if(_checkHP && shipData.currentHP <= shipData.GetMaxHP() * RulesManager.Instance.minHP) {
			returnVal = EFightConstraint.ShipDestroyed;
		}

		// Check if it's damaged
		else if(_checkHP && shipData.currentHP <= shipData.GetMaxHP() * RulesManager.Instance.askForRepair) {
			returnVal = EFightConstraint.ShipDamaged;
		}

		// Check if it's upgrading
		else if(shipData.CurrentState == ShipData.EState.UPGRADING) {
			returnVal = EFightConstraint.ShipUpgrading;
		}

		// Done
		return returnVal;
	}

	/// <summary>
	/// Gets the current PvP fight constraint, if any.
	/// </summary>
	/// <returns>The <see cref="EFightConstraint"/>.</returns>
	public static EFightConstraint PvP_GetFightConstraint() {
		// PvP skips both HP checks, so only an upgrade can block the fight.
		return GetFightConstraint(false);
	}

	/// <summary>
	///  Gets the current PvE fight constraint, if any.
	/// </summary>
	/// <returns>The <see cref="EFightConstraint"/>.</returns>
	public static EFightConstraint PvE_GetFightConstraint() {
		return GetFightConstraint(true);
	}

	/// <summary>
	/// Checks whether or not the current ship is ready to go to a PvP fight.
	/// </summary>
	/// <param name="_onReady">Callback to be fired when we've decided wether or not the ship can go to battle. The callback will return an argument indicating <see cref="EFightConstraint"/> that could be preventing the ship from going to a fight. <see cref="EFightConstraint.None"/> indicates the ship is ready to go to fight.</param>
	public void PvP_CheckIfShipIsReadyToFight(EventDelegate.Callback _onReady) {
		CheckIfShipIsReadyToFight(false, _onReady);
	}

	/// <summary>
	/// Checks whether or not the current ship is ready to go to a PvE fight.
	/// </summary>
	/// <param name="_onReady">Callback to be fired when we've decided wether or not the ship can go to battle. The callback will return an argument indicating <see cref="EFightConstraint"/> that could be preventing the ship from going to a fight. <see cref="EFightConstraint.None"/> indicates the ship is ready to go to fight.</param>
	public void PvE_CheckIfShipIsReadyToFight(EventDelegate.Callback _onReady) {
		CheckIfShipIsReadyToFight(true, _onReady);
	}

	/// <summary>
	/// Internal function to check whether or not the current ship is ready to go to a fight.
	/// </summary>
	/// <param name="_onReady">Callback to be fired when we've decided wether or not the ship can go to battle. The callback will return an argument indicating <see cref="EFightConstraint"/> that could be preventing the ship from going to a fight. <see cref="EFightConstraint.None"/> indicates the ship is ready to go to fight.</param>
	/// <param name="_checkHP">Whether or not to check HP during the check.</param>
	private void CheckIfShipIsReadyToFight(bool _checkHP, EventDelegate.Callback _onReady) {
		// Each check replaces any callback still pending from an earlier check and clears the
		// pause flag.
		onShipIsReady = _onReady;
		repairingShipHasBeenPaused = false;

		// Check for infractions that would prevent the ship from going to fight
		EFightConstraint fightConstraint = GetFightConstraint(_checkHP);

		// Decide what action to take
		switch(fightConstraint) {
			// Ship is destroyed and cannot go to battle
			case EFightConstraint.ShipDestroyed:
				ShowYourShipIsDestroyed();
				break;

			// Ship needs repairing, offer repair and ship fight at once
			case EFightConstraint.ShipDamaged:
				ShowYourShipIsDamaged();
				break;

			// Ship cannot go into battle while it's being upgraded
			case EFightConstraint.ShipUpgrading:
				ShowYourShipIsUpgrading();
				break;

			// Everything is alrght! We can proceed to fight directly!
			default:
				OnShipIsReady();
				break;
		}
	}

	/// <summary>
	/// Pause ship repair process.
	/// </summary>
	private void PauseRepairingShip() {
		// The local flag records that this controller paused the repair, so only its own pause is
		// undone later.
		repairingShipHasBeenPaused = true;
		InstanceManager.MyUserData.currentShip.repairingPaused = true;
	}

	/// <summary>
	/// Resume repair process.
	/// </summary>
	private void ResumeRepairingShip() {
		repairingShipHasBeenPaused = false;
		InstanceManager.MyUserData.currentShip.repairingPaused = false;
	}

	/// <summary>
	/// Shows the message telling the player that his ship is destroyed, explaining that they need to go to the hangar, and providing them the option to repair it from there and fight right after.
	/// </summary>
	private void ShowYourShipIsDestroyed() {
		// Fill in popup and open
		string repairShipMessage = Localization.Get("TID_UPGRADE_CANT_BATTLE_WHILE_LOW_HP");
		string repairShipAcceptButton = Localization.Get("TID_BUTTON_GO_TO_HANGAR");
		long repairPrice = (long)InstanceManager.MyUserData.currentShip.GetRepairPrice();

		// Pause ship repair process.
		PauseRepairingShip();

		// Declining sends the player to the hangar, which also resumes the paused repair.
		InstanceManager.PopupFactory.ShowConfirmationSpeedUp(repairShipMessage, repairShipAcceptButton, new PopupMessage.ResponseYes(OnRepairShipBtn), new PopupMessage.ResponseNo(OnGoToHangar), repairPrice, false);
	}

	/// <summary>
	/// Shows the message telling the player that his ship is damaged, offering repair and ship fight at once.
	/// </summary>
	private void ShowYourShipIsDamaged() {
		// Fill in popup and open
		string repairShipMessage = Localization.Get("TID_POPUP_LOW_HP");
		string repairShipAcceptButton = Localization.Get("TID_BUTTON_GO");

		// Pause ship repair process.
		PauseRepairingShip();

		// Declining here lets the damaged ship fight anyway, through OnShipIsReady.
		InstanceManager.PopupFactory.ShowConfirmationSpeedUp(repairShipMessage, repairShipAcceptButton, new PopupMessage.ResponseYes(OnRepairShipBtn), new PopupMessage.ResponseNo(OnShipIsReady), InstanceManager.MyUserData.currentShip.GetRepairPrice(), true); 
	}

	/// <summary>
	/// Shows the message telling the player that his ship is upgrading, explaining that they need to go to the hangar.
	/// </summary>
	private void ShowYourShipIsUpgrading() {
		// Fill in popup and open
		string upgradeShipMessage = Localization.Get("TID_UPGRADE_CANT_BATTLE_WHILE_UPGRADING");
		string upgradeShipButton = Localization.Get("TID_BUTTON_GO_TO_HANGAR");

		// Launch popup
		InstanceManager.PopupFactory.ShowConfirmationPopupShort(null, upgradeShipMessage, upgradeShipButton, null, new PopupMessage.ResponseYes(OnGoToHangar), null, null, false);
	}

	/// <summary>
	/// The user wants to immediately repair its ship, due to a low HP warning. 
	/// </summary>
	private void OnRepairShipBtn() {
		// Check resources
		int price = InstanceManager.MyUserData.currentShip.GetRepairPrice();
		// The negative amount makes this a debit of the repair price in soft currency.
		Transaction tr = Transaction.GetSoftCurrencyTransaction(-price);

		// Go for it!
		InstanceManager.LackOfResourcesController.ProcessTransaction(tr, OnSpeedUpRepairTransaction, MetricsManager.ESpentCurrency.ship_repair, InstanceManager.MyUserData.currentShip.sku);
	}

	/// <summary>
	/// Transaction ended.
	/// </summary>
	/// <param name="_tr">Tr.</param>
	/// <param name="_success">If set to <c>true</c> _success.</param>
	private void OnSpeedUpRepairTransaction(Transaction _tr, bool _success) {
		// On failure the repair resumes, but the ready callback is not fired and stays stored
		// until the next check replaces it.
		if(_success) {
			// Get the user and ship
			UserData userData = InstanceManager.MyUserData;
			// Max HP is captured before the instant repair and used for both the server request
			// and the local HP.
			int finalHp = userData.currentShip.GetMaxHP();

			// Instantly repair the ship
			userData.currentShip.Debug_RepairEnd("SpeedUp from CityTavern");

			// Send the repair request
			InstanceManager.RequestNetwork.RepairShip(userData.currentShip.sid, finalHp, (int)userData.currentShip.GetTimeToChageState(), _tr);

			// Launch the fast notification
			InstanceManager.FastNotificationsManager.Launch_ShipStatus_Repaired(userData.currentShip.sku);

			// Metrics
			_tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_repair, "notAnItem");

			// Perform the transaction
			_tr.Perform(true);

			// Update the user's ship HP
			userData.currentShip.SetHP(finalHp, true);

			// Event
			ShipRepaired e = new ShipRepaired();
			// Dispatched after SetHP, so listeners see the ship at full HP.
			e.ship = userData.currentShip;
			EventManager.Instance.DispatchEvent(e);

			// All done, call the continue callback
			OnShipIsReady();

		}	
		
		// Error anyway!
		else {
			// Resume ship repairing and exit
			ResumeRepairingShip();
		}
	}

	/// <summary>
	/// Sends the screen back to the hangar.
	/// </summary>
	private void OnGoToHangar() {
		// Resume ship repairing
		if(repairingShipHasBeenPaused) {
			// Resume only if this controller paused the repair.
			ResumeRepairingShip();
		}

		// Fire event
		if(onGoToHangar != null) {
			onGoToHangar();
		}
	}

	/// <summary>
	/// Sends the screen to the player's ship. The ship will either be ready/repaired, or damaged but playable. We're still allowing the player to battle once.
	/// </summary>
	private void OnShipIsReady() {
		// Resume ship repairing
		if(repairingShipHasBeenPaused) {
			ResumeRepairingShip();
		}

		// Fire event
		if(onShipIsReady != null) {
			// Cleared after firing, so a later path into OnShipIsReady cannot fire the same
			// callback twice.
			onShipIsReady();

			// Just process the event once
			onShipIsReady = null;
		}
	}

	/// <summary>
	/// Runs the daily missions auto-flow task, if daily missions and their auto-flow are enabled.
	/// </summary>
	public void CheckDailyMissionsCompleted() {
		// Check if we're suposed to be do anything with daily missions at all.
		if (InstanceManager.Config.UseDailyMissions() && InstanceManager.Config.UseDailyMissionsAutoFlow()) {
			// The task is fetched once and reused on later calls. OnDestroy hands it back.
			if(dailyMissionsAutoFlowTask == null) {
				dailyMissionsAutoFlowTask = InstanceManager.TaskManager.GetDailyMissionAutoFlowTask();
			}
			dailyMissionsAutoFlowTask.Perform(null);
		}
	}
}
