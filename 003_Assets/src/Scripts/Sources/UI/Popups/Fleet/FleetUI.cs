using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main Popup that takes care of the exploration areas and flights management.
/// IMPORTANT! This popup is advanced and not compliant with the new framework guidelines.
/// </summary>
public class FleetUI : Popup {

	//------------------------------------------------------------------------//
	// CONFIGURABLE DATA													  //
	//------------------------------------------------------------------------//
	public GameObject exploreScrollGO;
	public GameObject exploreGridGO;
	public GameObject exploreWidgetGO;
	
	public UITexture shipGraphicTexture;
	public UITexture shipIconTexture;
	public UILabel shipNameLabel;
	public UILabel shipTierLabel;
	public UILabel shipPowerLabel;
	public UILabel shipNextPowerLabel;
	public UILabel shipLootIncreaseLabel;
	
	public UISprite shipLeftArrow;
	public UISprite shipRightArrow;
	
	public GameObject lootContainer;
	
	public UILabel messageLabel;
	
	//------------------------------------------------------------------------//
	// PRIVATE MEMBERS														  //
	//------------------------------------------------------------------------//
	List<ShipData> availableShips = new List<ShipData>();	
	
	// Misc
	private bool fleetPopupWasClosed = false;
	public static string defaultShipSkuWhenFleetPopupOpened;
	public static string defaultShipSkuWhenFleetPopupClosed;
	
	// Explorations
	private FleetExploreWidget[] fleetExploreWidgets;
	
	// Ship
	private ShipData shipDataForExplore;
	private Coroutine animCoroutine;
	
	// DailyMissions
	private bool checkDailyMissionsAutoFlow;
	private Task dailyMissionsAutoFlowTask;
	private bool dailyMisionAutoFlowTaskIsPerforming;
	
	// LOW LEVEL FEATURES 
	private bool lowLevel_disableAllAcceptExplorationButtons = false; // to avoid button longpress
	
	// DEBUG
	private bool debug = true;
	
	//------------------------------------------------------------------------//
	// GENERIC METHODS														  //
	//------------------------------------------------------------------------//
	private FleetManager fleetManager {
		get {return InstanceManager.FleetManager;}
	}

	/// <summary>
	/// Initialization.
	/// </summary>
	protected override void Start() {
		base.Start();

		Populate(FindDefaultShipToShow());
	}
	
	/// <summary>
	/// Destructor.
	/// </summary>
	public override void OnDestroy() {
		base.OnDestroy();

		if (animCoroutine != null) {
			StopCoroutine(animCoroutine);
			animCoroutine = null;
		}
		
		DisposeDailyMissionAutoFlowTask();
	}
	
	/// <summary>
	/// Gets the ship data chosen as default ship to be shown
	/// </summary>
	/// <returns>The show.</returns>
	private ShipData FindDefaultShipToShow() {
		
		// REGARDLESS OF SHIP'S POWER, YOU MUST HAVE IDLE SHIPS TO MAKE EXPLORATIONS, SEE THAT AVAILABLE SHIPS ARE IDLE SHIPS			
		availableShips = new List<ShipData>();
		// The list is rebuilt on every call. It holds only owned, idle ships that are not in a
		// RUNNING slot, and the arrows cycle through it.
		foreach (ShipData data in InstanceManager.MyUserData.availableShips) {
			if (data.IsOwned() && data.CurrentState == ShipData.EState.IDLE && !InstanceManager.FleetManager.IsShipExploring(data.sku)) {
				availableShips.Add(data);
			}
		}
		
		// CHECK IF THERE'S A CURRENT SHIP IN ITS DEFAULT STATE, OTHERWISE SEE IF IT'S KW_NULLSHIP
		// OR LAST SHIP (AFTER IT, THERE'S NO MORE TO CHOOSE)		
		ShipData currentShip = InstanceManager.MyUserData.currentShip;		
		// currentShip is not in the list here, so the comparison is always true and the first
		// available ship is picked. With an empty list, currentShip is returned even though it is
		// not available.
		if (!availableShips.Contains(currentShip)) {
			foreach (ShipData shipData in availableShips) {
				if (currentShip != shipData) {
					currentShip = shipData;
					break;
				}
			}
		}
		
		if (!availableShips.Contains(currentShip)) {
			foreach (ShipData shipData in availableShips) {
				if (currentShip != shipData) {
					currentShip = shipData;
					break;
				}
			}
		}
			
		return currentShip;
	}
	
	/// <summary>
	/// Invoked on every frame.
	/// </summary>
	protected override void Update() {
		base.Update();

		LogicUpdate();

		// Once that information is ready, perform the autoflow for missions
		if (checkDailyMissionsAutoFlow && InstanceManager.DailyMissionsController.IsInformationReady() && !dailyMisionAutoFlowTaskIsPerforming) {
			checkDailyMissionsAutoFlow = false;
			dailyMisionAutoFlowTaskIsPerforming = true;

			// The task is fetched lazily and reused for later runs. It goes back to the
			// TaskManager only on destroy.
			if (dailyMissionsAutoFlowTask == null) {
				dailyMissionsAutoFlowTask = InstanceManager.TaskManager.GetDailyMissionAutoFlowTask();
			}

			dailyMissionsAutoFlowTask.Perform(OnDailyMissionAutoFlowDone);
		}
	}

	/// <summary>
	/// On the daily mission auto flow has finished
	/// </summary>
	private void OnDailyMissionAutoFlowDone() {
		dailyMisionAutoFlowTaskIsPerforming = false;
	}


	/// <summary>
	/// Disposes the daily mission auto flow task.
	/// </summary>
	private void DisposeDailyMissionAutoFlowTask() {
		if (dailyMissionsAutoFlowTask != null && InstanceManager.TaskManager != null) {
			InstanceManager.TaskManager.ReturnTask(dailyMissionsAutoFlowTask);
			dailyMissionsAutoFlowTask = null;
		}
	}

	protected override void OnOpenAnimationDone() {
		base.OnOpenAnimationDone();

		// Force repositioning and reset the scroll view to prevent a visual bug in Android when the iPhone 5 parameters is enabled
		exploreGridGO.GetComponent<UIGrid> ().Reposition ();
		exploreScrollGO.GetComponent<UIScrollView> ().ResetPosition ();
	}

	//------------------------------------------------------------------------//
	// CALLBACKS															  //
	//------------------------------------------------------------------------//
	/// <summary>
	/// Populate the specified shipData.
	/// </summary>
	/// <param name="shipData">Ship data.</param>
	private void Populate (ShipData shipData) {
		
		// Stores the sku of the ship shown when fleet controler is called, so that it is shown, if not updated..		
		defaultShipSkuWhenFleetPopupOpened = InstanceManager.MyUserData.currentShip.sku;	
		
		
		shipDataForExplore = shipData;
		
		// Data from ship
		FleetRewardsDef fleetRewardDef = FleetRewardsDef.FindFleetRewardDef(shipDataForExplore.GetShipPower());
		
		MyUtils.LoadTexture(RulesManager.Instance.GetShipIconTexturePath(shipData.shipDefinition), shipGraphicTexture);
		MyUtils.OptimizeImageScale(shipGraphicTexture, new Vector2(shipGraphicTexture.width, shipGraphicTexture.height));
		
		// specialRoomSku may list several rooms separated by commas. Only the first is used for
		// the icon, so "a,b" gives "a".
		string roomSku = shipData.shipDefinition.Get("specialRoomSku").Split(',')[0];
		string roomIconName = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomSku).Get("iconName");
		MyUtils.LoadTexture("Textures/RoomIcons/"+roomIconName, shipIconTexture);
		
		shipNameLabel.Tid = shipData.shipDefinition.Get("tidName");
		shipTierLabel.text = Localization.ReplaceParameters("TID_HANGAR_SHIP_LEVEL", ""+shipData.level);
		shipPowerLabel.text = "" + shipDataForExplore.GetShipPower();

		// Check if there's any better rewards		
		int indexCurrentFleetReward = FleetRewardsDef.GetSkuList().IndexOf(fleetRewardDef.sku);
		// The next tier is the next sku in list order. The last tier, or a sku not found (-1),
		// hides the loot container.
		if (indexCurrentFleetReward >= 0 && indexCurrentFleetReward < FleetRewardsDef.GetSkuList().Count-1) {
			lootContainer.SetActive(true);

			FleetRewardsDef nextFleetRewardDef = Rules.GetFleetRewardDef(FleetRewardsDef.GetSkuList()[indexCurrentFleetReward+1]);

			int increasePct = 0;
			if (fleetRewardDef.GetFullLootableSC() > 0) {
				// Multiplying before dividing keeps integer precision. For example, 150 * 100 /
				// 100 - 100 = +50%. A drop is floored to 0, and a current SC of 0 skips the
				// division and shows +0%.
				increasePct = (nextFleetRewardDef.GetFullLootableSC() * 100 / fleetRewardDef.GetFullLootableSC()) - 100;
				increasePct = Mathf.Max(0, increasePct);
			}
			
			shipLootIncreaseLabel.text = Localization.Get ("TID_FLEET_POPUP_REWARD_CONDITIONS", new string[] { 
				"" + nextFleetRewardDef.powerRequirement,
				"+" + increasePct + "%"
			});		
			
			shipNextPowerLabel.text = "" + nextFleetRewardDef.powerRequirement;

		} else {
			shipLootIncreaseLabel.text = "";
			shipNextPowerLabel.text = "";
			lootContainer.SetActive(false);	
		}

		// Populate grids
		Populate_Message();
		// Widgets are created once per popup and later Populate calls only refresh them. Each
		// widget is given its slot index and this popup for its button callbacks.
		if (fleetExploreWidgets == null) {
			fleetExploreWidgets = new FleetExploreWidget[FleetRewardsDef.totalExplorations];
			
			for (int i = 0; i < FleetRewardsDef.totalExplorations; i++) {
				GameObject widgetGO = NGUITools.AddChild(exploreGridGO, exploreWidgetGO);
				fleetExploreWidgets[i] = widgetGO.GetComponent<FleetExploreWidget>();
				fleetExploreWidgets[i].explorationIndex = i;
				fleetExploreWidgets[i].fleetUI = this;
				
				// This relies on shipDataForExplore having been set above, since READY widgets
				// read that ship's power and state.
				UpdateExplorationWidget(i);
			}
			
		} else {
			UpdateExplorationWidgets();
		}
		
		// Force repositioning and reset the scroll view to prevent a visual bug in Android when the iPhone 5 parameters is enabled
		exploreGridGO.GetComponent<UIGrid> ().Reposition ();
		exploreScrollGO.GetComponent<UIScrollView> ().ResetPosition ();

		// Reset the notifications
		fleetManager.ResetExclamationMark();
	}
	
	/// <summary>
	/// Populate the message at the bottom of the popup
	/// </summary>
	private void Populate_Message() {

		// If no idle ships, it doesn't change, only when closed			
		int availableShipsCount = fleetManager.GetShipsAvailableForExploring();
		
		// CHECK AVAILABLE SHIPS - IF THERE'S NO SHIP, HOW CAN I SEND EXPLORATION?
		string messageKey = "TID_FLEET_POPUP_TXT_SENDSHIP";
		// A full set of running slots takes priority over the last-ship message. The count here
		// comes from FleetManager, not from this popup's filtered list.
		if (fleetManager.GetNumOfCurrentExplorations() >= FleetRewardsDef.totalExplorations) {
			messageKey = "TID_FLEET_POPUP_TXT_MAXIMUMSHIPS";			
		} else if (availableShipsCount <= 1) {
			messageKey = "TID_FLEET_POPUP_TXT_LASTSHIP";
		}	
			
		messageLabel.Tid = messageKey;
		
		//CHECK ARROWS
		shipLeftArrow.gameObject.SetActive( availableShipsCount > 1);		
		shipRightArrow.gameObject.SetActive(availableShipsCount > 1);		
	}
	
	
	/// <summary>
	/// Logic Update
	/// </summary>
	private void LogicUpdate () {
		if(fleetExploreWidgets != null) {
			// Update the time labels
			if (fleetManager.WereExplorationsUpdated()) {
				UpdateExplorationWidgets();
			}
			else if(fleetExploreWidgets != null) {
				// Time labels
				for (int i = 0; i < fleetExploreWidgets.Length; i++) {
					if (fleetManager.GetExplorationState(i) == FleetManager.EExplorationState.RUNNING) {
						float timeLeft = fleetManager.GetExplorationTimeLeft(i);
						fleetExploreWidgets[i].Update_Running(timeLeft);
					}
				}
			}
		}
	} 
	
	/// <summary>
	/// Populate all exploration widgets
	/// </summary>
	private void UpdateExplorationWidgets () {
		if(fleetExploreWidgets != null) {
			for (int i = 0; i < fleetExploreWidgets.Length; i++) {
				UpdateExplorationWidget(i);
			}
		}
		//CHANGE THE MESSAGE
		Populate_Message();
	}
	
	/// <summary>
	/// Populates only ONE widget.
	/// </summary>
	private void UpdateExplorationWidget(int explorationIndex) {
		switch (fleetManager.GetExplorationState(explorationIndex)) {
		case FleetManager.EExplorationState.READY:
			FleetRewardsDef fleetRewardDef = FleetRewardsDef.FindFleetRewardDef(shipDataForExplore.GetShipPower());
			
			// Accept needs an idle ship that is not already exploring, and more than one available
			// ship, so the last available ship can never be sent. The low-level flag below
			// overrides everything.
			bool buttonEnabled = shipDataForExplore.CurrentState == ShipData.EState.IDLE &&
								 fleetManager.GetShipsAvailableForExploring() > 1 &&
								 !fleetManager.IsShipExploring(shipDataForExplore.sku);
			
			fleetExploreWidgets[explorationIndex].Populate_Ready(fleetRewardDef, (buttonEnabled && lowLevel_disableAllAcceptExplorationButtons == false));		
			break;
			
		case FleetManager.EExplorationState.RUNNING:
			float timeLeft = fleetManager.GetExplorationTimeLeft(explorationIndex);
			FleetManager.ExplorationData exploreData = fleetManager.GetExplorationData(explorationIndex);	
			fleetExploreWidgets[explorationIndex].Populate_Running(timeLeft, exploreData.shipSku);
			break;
			
		case FleetManager.EExplorationState.COMPLETED:
			// exploreData was declared in the RUNNING case. Switch sections share one scope, so it
			// is only assigned here.
			exploreData = fleetManager.GetExplorationData(explorationIndex);	
			fleetExploreWidgets[explorationIndex].Populate_CollectReward(exploreData.lootSC, exploreData.lootR1, exploreData.lootR2, exploreData.lootR3);
			break;
		
		}	
	}

	/// <summary>
	/// Raises the close button event.
	/// </summary>
	public void OnCloseButton() {
		Close(false);
	}

	/// <summary>
	/// Called by doClose override to handle additional work before the popup is closed
	/// However, the act of closing shouldn't really be moved to another method
	/// </summary>
	protected override void ExtendedClose() {
		// This is called in ExtendedClose, which is a pattern for closing that should be used widely.
		fleetPopupWasClosed = true; // To avoid refreshing the popup after closing.
		// Stored before the events below are dispatched, so the hangar handlers can read it.
		defaultShipSkuWhenFleetPopupClosed = shipDataForExplore.sku;	
		
		// Tell the Hangar whether to center in a ship that should be shown
		// based on the behaviour wanted		
		if (EventManager.Instance != null) {
			EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateHangarDefaultShipWhenFleetClosed);
			EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshShipOptions);
		}		
	}
	
	/// <summary>
	/// Callback. Method to accept the given exploration.
	/// </summary>
	/// <param name="explorationIndex">The Number of the exploration in the table</param>
	public void OnAcceptExploration(int explorationIndex) {
		if (debug) Debug.Log("[FLEET] OnAcceptExploration: index: " + explorationIndex);

		if (fleetManager.GetExplorationState(explorationIndex) == FleetManager.EExplorationState.READY) {
			// The reward tier is fixed from the shown ship's power at the moment of acceptance.
			FleetRewardsDef fleetRewardDef = FleetRewardsDef.FindFleetRewardDef(shipDataForExplore.GetShipPower());
			
			fleetManager.AcceptExploration(explorationIndex, fleetRewardDef.sku, shipDataForExplore.sku, shipDataForExplore.sid);
			UpdateExplorationWidgets();
		
			ShipData shipToShow = FindDefaultShipToShow();		
			// The sent ship now counts as exploring and is dropped from the list, so another ship
			// is shown when one exists.
			if (shipToShow != shipDataForExplore) {
				Populate(shipToShow);
			}
		}
	}	

	/// <summary>
	/// Callback. Method to ask for confirmation when cancelling a flight.
	/// </summary>
	public void OnAskForCancelExploration (int explorationIndex) {
		if (debug) Debug.Log("[FLEET] OnAskForCancelExploration: index: " + explorationIndex);

		// Check exploration state
		if (fleetManager.GetExplorationState(explorationIndex) == FleetManager.EExplorationState.RUNNING) {
			// Open confirmation popup
			FleetCancelConfirmationPopup popup = InstanceManager.PopupFactory.GetPopupFleetCancelConfirmation();
			popup.fleetUI = this;
			popup.explorationIndex = explorationIndex;

			// Get ship data
			ShipData shipData = shipDataForExplore;	// Just in case. Assume it's the same ship always

			// Uses the ship actually in the slot for power and reward display. It falls back to
			// the shown ship if that sku is not found.
			foreach (ShipData data in InstanceManager.MyUserData.availableShips) {
				if (data.sku == fleetManager.GetExplorationData(explorationIndex).shipSku) {
					shipData = data;
					break;
				}
			}

			int shipPower = shipData.GetShipPower();

			popup.Populate(shipData, shipPower, FleetRewardsDef.FindFleetRewardDef(shipPower));
			
			InstanceManager.PopupManager.EnqueuePopup(popup);
		}
	}

	/// <summary>
	/// Callback. Method to cancel the given exploration.
	/// </summary>
	public void OnCancelExploration(int explorationIndex) {
		if (debug) Debug.Log("[FLEET] OnCancelExploration: index: " + explorationIndex);

		// Check exploration state
		if (fleetManager.GetExplorationState(explorationIndex) == FleetManager.EExplorationState.RUNNING) {
			// Cancel
			fleetManager.CancelExploration(explorationIndex);
			UpdateExplorationWidgets();
	
			ShipData shipToShow = FindDefaultShipToShow();	// Because the flight was cancelled, the ship becomes idle again and available			
			if (shipToShow != shipDataForExplore) {
				Populate(shipToShow);
			}
		}
	}

	/// <summary>
	/// Callback. Method to collect the given exploration reward.
	/// </summary>
	public void OnCollectExplorationReward(int explorationIndex) {
		if (debug) Debug.Log("[FLEET] OnCollectExplorationReward: index: " + explorationIndex);

		// Check exploration state
		if (fleetManager.GetExplorationState(explorationIndex) == FleetManager.EExplorationState.COMPLETED) {
			// Collect (this will cause an update on the exploration widgets)
			fleetManager.CollectExplorationReward(explorationIndex);

			// lootSC is still readable here because collecting resets only the state, not the loot
			// fields.
			UISceneController.Instance.PlayCurrencies("sc", fleetManager.GetExplorationData(explorationIndex).lootSC, fleetExploreWidgets[explorationIndex].Completed_RewardSCLabel.transform.position, true);

			// disable collect button to avoid collecting twice the reward
			fleetExploreWidgets[explorationIndex].buttonCollect.isEnabled = false;

			// Timer for cleaning collect button
			animCoroutine = InstanceManager.Instance.DelayedMethodCall(OnCollectRewardAnimOver, 1.5f);
		}
	}

	/// <summary>
	/// We give some time to ensure that the anim was completed, to avoid visual artifacts
	/// </summary>
	private void OnCollectRewardAnimOver() {
		animCoroutine = null;
		// After close the widgets are left alone, but the daily mission check below still runs.
		if (!fleetPopupWasClosed) {
			UpdateExplorationWidgets();
		}

		// Check daily missions. This is sent to a private method to wait for the data to be synced
		if (InstanceManager.Config.UseDailyMissions() && InstanceManager.Config.UseDailyMissionsAutoFlow()) {
			checkDailyMissionsAutoFlow = true;
		}
	}
	
	/// <summary>
	/// On ship arrow left.
	/// </summary>
	public void OnShipArrowLeft() {
		ShipData nextShip = null;
		for (int i = 0; i < availableShips.Count; i++) {
			if (shipDataForExplore == availableShips[i]) {
				// Adding Count keeps the operand non-negative, because % of a negative number is
				// negative in C#. With i = 0 and 3 ships, (0 + 3 - 1) % 3 = 2 wraps to the last
				// ship.
				nextShip = availableShips[(i + availableShips.Count - 1) % availableShips.Count];
				break;
			}
		}

		// If the shown ship is not in the list, for example the fallback currentShip, this jumps
		// to the last ship. With an empty list nothing changes.
		if ( nextShip == null && availableShips.Count > 0 ) {
			nextShip  = availableShips[availableShips.Count -1];
		}

		if (nextShip != null) {
			Populate(nextShip);
		}
	}
	
	
	/// <summary>
	/// On ship arrow right.
	/// </summary>
	public void OnShipArrowRight() {
		ShipData nextShip = null;
		for (int i = 0; i < availableShips.Count; i++) {
			if (shipDataForExplore == availableShips[i]) {
				nextShip = availableShips[(i + 1) % availableShips.Count];
				break;
			}
		}

		// Same fallback as the left arrow, but it jumps to the first ship.
		if ( nextShip == null && availableShips.Count > 0 ) {
			nextShip  = availableShips[0];
		}

		if (nextShip != null) {
			Populate(nextShip);
		}
	}

	// LOW LEVEL FEATURES (This features are not compliant with the new API 
	// due the time, so if this code needs improovement, feel free to redo all of this whenever you feel it's necessary) 
	public void lowLevel_SetAcceptExplorationsButtonsToDisabled(bool forceToDisable){
		// While true, every accept button stays disabled whatever the ship's state. Calling with
		// false restores the normal rules.
		lowLevel_disableAllAcceptExplorationButtons = forceToDisable;
		UpdateExplorationWidgets(); // have to be repopulated in order to disable accept button
	}
}
