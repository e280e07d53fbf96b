using UnityEngine;

/// <summary>
/// Class for managing the Fleet explorations.
/// </summary>
public class FleetManager {
	private const string DEBUG_TAG = "[FleetMng] ";
	
	/// <summary>
	/// The status of the exploration slot.
	/// </summary>
	public enum EExplorationState {
		/// <summary>
		/// Returned for out-of-range indexes. It is also the value of a default ExplorationData.
		/// </summary>
		UNKNOWN,
		READY,
		RUNNING,
		COMPLETED
	}

	/// <summary>
	/// Data of a fleet exploration.
	/// </summary>
	public struct ExplorationData {
		public int index;
		public EExplorationState state;
		public double timeOver;
		public string shipSku;
		public string fleetRewardsSku;
		public int lootSC;
		public int lootR1;
		public int lootR2;
		public int lootR3;
	}

	//==========================
	private ExplorationData[] explorations;
	/// <summary>
	/// One flag per slot. LogicUpdate sets it when a slot completes, and WasExplorationUpdated
	/// clears it when read.
	/// </summary>
	private bool[] explorationWasUpdated;
	private static bool debug = true;
	
	private bool initDone;
	private bool showExclamationMark;

	//==========================
	#region API
	/// <summary>
	/// Initialize the Fleet explorations using the data from the server.
	/// </summary>
	/// <param name="fleetJObj">Fleet JSON object.</param>
	public void Init(SimpleJSON.JSONNode fleetJObj) {
		if (fleetJObj == null) {
			fleetJObj = new SimpleJSON.JSONClass();
		}

		if (debug) Debug.Log(DEBUG_TAG + "JSON from server: " + fleetJObj.ToString());

		showExclamationMark = false;

		// Arrays are rebuilt on every Init, so any pending updated flags from before are
		// discarded.
		explorations = new ExplorationData[FleetRewardsDef.totalExplorations];
		explorationWasUpdated = new bool[explorations.Length];

		for (int i = 0; i < FleetRewardsDef.totalExplorations; i++) {
			explorations[i] = new ExplorationData();

			explorations[i].index = i;
			explorations[i].state = EExplorationState.READY;

			// Slots are keyed by their index as a string: "0", "1" and so on. A slot with no entry
			// keeps the READY state set above.
			SimpleJSON.JSONNode slotExploreJObj = fleetJObj[("" + i)];

			if (slotExploreJObj != null) {
				explorations[i].shipSku = (string)slotExploreJObj["shipSku"];
				// Server time is in milliseconds and integer division turns it into whole seconds,
				// so 90500 becomes 90. This must stay in the unit GetServerTime returns, because
				// the two are subtracted.
				explorations[i].timeOver = slotExploreJObj["timeOver"].AsLong / 1000;
				explorations[i].fleetRewardsSku = (string)slotExploreJObj["fleetRewardsSku"];
				explorations[i].lootSC = slotExploreJObj["lootSC"].AsInt;
                explorations[i].lootR1 = slotExploreJObj["lootR1"].AsInt;
                explorations[i].lootR2 = slotExploreJObj["lootR2"].AsInt;
                explorations[i].lootR3 = slotExploreJObj["lootR3"].AsInt;

				// Any state other than "COMPLETED" counts as RUNNING, even when timeOver has
				// already passed. LogicUpdate then completes that slot on its first tick and sends
				// the completed request.
				if ("COMPLETED".Equals((string)slotExploreJObj["state"])) {
					explorations[i].state = EExplorationState.COMPLETED;
					// Completions the server already reports also raise the mark, not only the
					// ones detected locally.
					showExclamationMark = true;					
				} else {
					explorations[i].state = EExplorationState.RUNNING;
				}
			}

			if (debug) {
				string explStr = "ExplorationIndex (slot): " + i + ": State: " + explorations[i].state;

				if (explorations[i].state == EExplorationState.RUNNING) {
					explStr += " / ShipSku: " + explorations[i].shipSku + " / timeLeft: " + MyUtils.formatTime(GetExplorationTimeLeft(i), MyUtils.FormatTimeParams.Vh_Vm_Vs);
				}

				Debug.Log(DEBUG_TAG + explStr);
			}
		}

		initDone = true;
	}
	
	/// <summary>
	/// Logic update.
	/// </summary>
	public void LogicUpdate() {
		if (!initDone) {
			return;
		}

		if (explorations != null) {
			for (int i = 0; i < explorations.Length; i++) {
				if (GetExplorationState(i) == EExplorationState.RUNNING) {
					float timeLeft = GetExplorationTimeLeft(i);

					// GetExplorationTimeLeft clamps at 0, so reaching the end time shows up here
					// as exactly 0.
					if (timeLeft <= 0) {
						ExplorationCompleted(i);
						explorationWasUpdated[i] = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Check if an exploration was updated. This method resets to false the "wasUpdated" var for a given exploration.
	/// </summary>
	/// <returns>The exploration was updated.</returns>
	public bool WasExplorationUpdated(int explorationIndex) {
		// Read-and-clear: the first caller gets true and later calls return false until the next
		// completion. Requires Init to have run and an in-range index, unlike the guarded getters
		// below.
		bool ret = explorationWasUpdated[explorationIndex];
		explorationWasUpdated[explorationIndex] = false;
		return ret;
	}

	/// <summary>
	/// Checks if any exploration was updated. This method resets to false the "wasUpdated" vars.
	/// </summary>
	/// <returns>Returns true if any of the explorations was updated.</returns>
	public bool WereExplorationsUpdated() {
		bool ret = false;

		// There is no early break, so every slot's flag is cleared even after the first true is
		// found.
		for (int i = 0; i < explorationWasUpdated.Length; i++) {
			if (WasExplorationUpdated(i)) {
				ret = true;
			}
		}

		return ret;
	}


	/// <summary>
	/// Check if the exclamation mark of a new exploration completed should be rendered.
	/// </summary>
	/// <returns><c>true</c> if this instance is exclamation mark needed; otherwise, <c>false</c>.</returns>
	public bool IsExclamationMarkNeeded() {
		// Returns false until Init has run, even if the flag is set.
		return (initDone && showExclamationMark);
	}

	/// <summary>
	/// Reset the exclamation mark rendering.
	/// </summary>
	public void ResetExclamationMark() {
		showExclamationMark = false;
		ExclamationMarkController.UpdateLocationExclamationsMarkViews(ExclamationMarkController.ELocation.FLEET_MANAGEMENT_BUTTON);
	}

	#region Actions

	/// <summary>
	/// Perform the accept exploration action.
	/// </summary>
	/// <param name="fleetRewardsSku">Fleet rewards sku with the exploration info.</param>
	/// <param name="shipSku">Ship sku associated with the fleet rewards.</param>
	public void AcceptExploration(int explorationIndex, string fleetRewardsSku, string shipSku, int shipId) {
		// Only a READY slot can be accepted. Otherwise the call does nothing and sends no request.
		if (explorations[explorationIndex].state == EExplorationState.READY) {
			// Update data
			explorations[explorationIndex].state = EExplorationState.RUNNING;
			explorations[explorationIndex].fleetRewardsSku = fleetRewardsSku;
			explorations[explorationIndex].shipSku = shipSku;
			// The end time is estimated locally, before the server answers. The timer array is
			// indexed by slot, so slots can have different durations. For example, server time
			// 1000 plus timer[index] 3600 gives timeOver 4600.
			explorations[explorationIndex].timeOver = InstanceManager.RequestNetwork.GetServerTime() + Rules.GetFleetRewardDef(fleetRewardsSku).timer[explorationIndex];

			// Perform the request
			InstanceManager.RequestNetwork.Fleat_AcceptExploration(explorationIndex, fleetRewardsSku, shipSku, shipId);

			EventManager.Instance.DispatchEvent(EventManager.EventName.FleetExplorationStart);
		}
	}

	/// <summary>
	/// Manage the response data of the AcceptExploration request.
	/// </summary>
	/// <param name="responseJObj">Response object.</param>
	public void OnServerResponse_AcceptExploration(SimpleJSON.JSONNode responseJObj) {
		// Get index
		int explorationIndex = -1;
		// The response carries no slot index. It is matched to the first RUNNING slot holding the
		// same shipSku, which relies on a ship exploring in at most one slot. With no match, the
		// loot in the response is dropped.
		for (int i = 0; i < explorations.Length; i++) {
			if ((explorations[i].state == EExplorationState.RUNNING) && explorations[i].shipSku.Equals((string)responseJObj["shipSku"])) {
				explorationIndex = i;
				break;
			}
		}

		// Process response
		if (explorationIndex >= 0) {
			explorations[explorationIndex].lootSC = responseJObj["lootSC"].AsInt;
            explorations[explorationIndex].lootR1 = responseJObj["lootR1"].AsInt;
            explorations[explorationIndex].lootR2 = responseJObj["lootR2"].AsInt;
            explorations[explorationIndex].lootR3 = responseJObj["lootR3"].AsInt;

			if (!string.IsNullOrEmpty(explorations[explorationIndex].fleetRewardsSku)) {
				FleetRewardsDef fleetRewardDef = Rules.GetFleetRewardDef(explorations[explorationIndex].fleetRewardsSku);

				if (fleetRewardDef != null) {
					// Metrics
					InstanceManager.MetricsManager.FleetManagementStart(fleetRewardDef.timer[explorationIndex]);
				}
			}
		}
	}

	/// <summary>
	/// Perform the cancel exploration action.
	/// </summary>
	/// <param name="explorationIndex">Exploration index.</param>
	public void CancelExploration(int explorationIndex) {
		if (explorations[explorationIndex].state == EExplorationState.RUNNING) {
			// Metrics
			FleetRewardsDef rules = Rules.GetFleetRewardDef(explorations[explorationIndex].fleetRewardsSku);

			if (rules != null) {
				// Remaining time comes from timeOver, so it is still the real time left when this
				// is logged.
				InstanceManager.MetricsManager.FleetManagementEnd(MetricsManager.EFleetMngResult.canceled, rules.timer[explorationIndex], GetExplorationTimeLeft(explorationIndex));
			}

			// Perform the request
			InstanceManager.RequestNetwork.Fleat_CancelExploration(explorationIndex);

			// Update data
			explorations[explorationIndex].state = EExplorationState.READY;

			EventManager.Instance.DispatchEvent(EventManager.EventName.FleetExplorationCancelled);
		}
	}

	/// <summary>
	/// Perform the action of when an exploration was completed.
	/// </summary>
	/// <param name="explorationIndex">Exploration index.</param>
	public void ExplorationCompleted(int explorationIndex) {
		if (explorations[explorationIndex].state == EExplorationState.RUNNING) {
			// Update data
			explorations[explorationIndex].state = EExplorationState.COMPLETED;

			// Perform the request
			InstanceManager.RequestNetwork.Fleat_ExplorationCompleted(explorationIndex);

			showExclamationMark = true;
			ExclamationMarkController.UpdateLocationExclamationsMarkViews(ExclamationMarkController.ELocation.FLEET_MANAGEMENT_BUTTON);

			// Push notification
			InstanceManager.FastNotificationsManager.Launch_Fleet_ExplorationCompleted();

			// Metrics
			FleetRewardsDef rules = Rules.GetFleetRewardDef(explorations[explorationIndex].fleetRewardsSku);

			if (rules != null) {
				// A finished exploration is reported with 0 time left.
				InstanceManager.MetricsManager.FleetManagementEnd(MetricsManager.EFleetMngResult.done, rules.timer[explorationIndex], 0);
			}

			//featsManager
			if (InstanceManager.MyUserData != null && InstanceManager.MyUserData.featManager != null) {
				InstanceManager.MyUserData.featManager.NotifyFleetCompleted(explorations[explorationIndex].index, explorations[explorationIndex].shipSku);		
			}

			EventManager.Instance.DispatchEvent(EventManager.EventName.FleetExplorationCompleted);
		}
	}

	/// <summary>
	/// Perform the collect exploration reward action.
	/// </summary>
	/// <param name="explorationIndex">Exploration index.</param>
	public void CollectExplorationReward(int explorationIndex) {
		// Loot fields are not cleared when the slot goes back to READY. FleetUI reads lootSC right
		// after this call to play the currency animation.
		if (explorations[explorationIndex].state == EExplorationState.COMPLETED) {
			// Perform the collect using the transaction.
			Transaction transaction = Transaction.GetSoftCurrencyTransaction(explorations[explorationIndex].lootSC);
            transaction.SetOriginalR1Currency(explorations[explorationIndex].lootR1);
            transaction.SetOriginalR2Currency(explorations[explorationIndex].lootR2);
            transaction.SetOriginalR3Currency(explorations[explorationIndex].lootR3);

			InstanceManager.RequestNetwork.Fleat_CollectExplorationReward(explorationIndex, transaction);

			// Update data
			explorations[explorationIndex].state = EExplorationState.READY;

			// Metrics
			transaction.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.fleet_exploration);

			transaction.Perform(true);

			// Check the missions
			InstanceManager.DailyMissionsController.Notify_PvECollectFleetReward();
			if (InstanceManager.Config.UseSyncForPvEDailyMissions()) {
				InstanceManager.DailyMissionsController.SyncWithServer();
			}

		}
	}
	#endregion

	/// <summary>
	/// Gets all explorations datas.
	/// </summary>
	/// <returns>The all explorations data.</returns>
	public ExplorationData[] GetAllExplorationsDatas() {
		return explorations;
	}

	/// <summary>
	/// Gets the Exploration data for the given exploration slot index.
	/// </summary>
	/// <returns>The exploration data.</returns>
	/// <param name="explorationIndex">Exploration slot index.</param>
	public ExplorationData GetExplorationData(int explorationIndex) {
		// An out-of-range index yields a default struct. That means index 0, state UNKNOWN (the
		// first enum member, value 0), null skus and zero loot.
		if (explorationIndex >= 0 && explorationIndex < explorations.Length) {
			return explorations[explorationIndex];
		} else {
			return new ExplorationData();
		}
	}
	
	/// <summary>
	/// Gets the state for the given exploration.
	/// </summary>
	/// <returns>The exploration state.</returns>
	/// <param name="explorationIndex">Exploration index.</param>
	public EExplorationState GetExplorationState(int explorationIndex) {
		if (explorationIndex >= 0 && explorationIndex < explorations.Length) {
			return explorations[explorationIndex].state;
		} else {
			return EExplorationState.UNKNOWN;
		}
	}

	/// <summary>
	/// Gets the exploration time left (in seconds).
	/// </summary>
	/// <returns>The exploration time left.</returns>
	/// <param name="explorationIndex">Exploration index.</param>
	public float GetExplorationTimeLeft(int explorationIndex) {
		if (explorationIndex >= 0 && explorationIndex < explorations.Length) {
			float timeLeft = (float)(explorations[explorationIndex].timeOver - InstanceManager.RequestNetwork.GetServerTime());
			// Past the end time this returns 0, not a negative number. For example, timeOver 4600
			// at server time 4700 gives -100, which becomes 0.
			return (timeLeft < 0f) ? 0f : timeLeft;
		} else {
			return 0;
		}
	}

	/// <summary>
	/// Find if a ship is currently exploring.
	/// </summary>
	/// <returns><c>true</c>, if ship is exploring, <c>false</c> otherwise.</returns>
	/// <param name="shipSku">Ship sku.</param>
	public bool IsShipExploring(string shipSku) {
		if (explorations != null) {
			for (int i = 0; i < explorations.Length; i++) {
				if ((explorations[i].state == EExplorationState.RUNNING) && explorations[i].shipSku.Equals(shipSku)) {
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Find exploring index.
	/// </summary>
	/// <returns>The exploring index.</returns>
	/// <param name="shipSku">Ship sku.</param>
	public int GetExploringIndex(string shipSku) {
		for (int i = 0; i < explorations.Length; i++) {
			if ((explorations[i].state == EExplorationState.RUNNING) && explorations[i].shipSku.Equals(shipSku)) {
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Get the number of Ships that are able to try an exploration
	/// </summary>
	/// <returns>Number of Ships</returns>
	public int GetShipsAvailableForExploring() {
		// Counts every entry in availableShips and subtracts those sitting in a RUNNING slot.
		int shipsAvailable = InstanceManager.MyUserData.availableShips.Count;
		
		foreach (ShipData ship in InstanceManager.MyUserData.availableShips) {
			// Is ship already exploring?
			if (IsShipExploring(ship.sku)) {
				shipsAvailable--;
			}
		}
		
		return shipsAvailable;
	}
	
	
	/// <summary>
	/// Get the number of explorations that are currently running
	/// </summary>
	/// <returns>Number of Explorations currently running</returns>
	public int GetNumOfCurrentExplorations() {
		int explorationsRunning = 0;
		
		for (int i = 0; i < explorations.Length; i++) {
			if (explorations[i].state == EExplorationState.RUNNING) {
				explorationsRunning++;
			}
		}		
		
		return explorationsRunning;
	}
	#endregion
}
