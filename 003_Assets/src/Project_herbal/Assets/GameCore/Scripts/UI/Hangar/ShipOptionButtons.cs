/*
 * Drives the hangar's per-ship action buttons (buy, edit, upgrade, tuning, speed-up, ad speed-up,
 * cancel) and the repair/upgrade countdown for the ship most recently picked through the
 * ShipSlotSelected event. A new selection or state change runs ChangeOptions, which turns off
 * every button collider and tweens buttonsRoot down to zero scale. SetShipOptions then chooses
 * which buttons are visible, and the root tweens back to full scale. DoEnableOptions finally sets
 * each button's enabled flag from ownership, ship state, flow-manager tutorial progress and the
 * mode set through SetMode. Each frame Update refreshes the speed-up price and timer text, places
 * a tutorial arrow half a second after a teaching mode starts, and toggles a glow on the upgrade
 * button when soft currency covers the next level.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipOptionButtons : MonoBehaviour, EventListener {

	/// <summary>
	/// Read by DoEnableOptions to decide which buttons are enabled; the SuggestEdit and Teach
	/// values also make Update point the tutorial arrow at one button, and navigation is allowed
	/// only in Normal and SuggestEdit.
	/// </summary>
	public enum EMode
	{
		Normal = 0,
		SuggestEdit,
		TeachEdit,
		AllButtonsDisabled,
		TeachSpeedUp,
		TeachUpgrade
	}
	
	/// <summary>
	/// NormalAndAd shows the ad button next to speed-up and anchors speed-up to it; SetShipOptions
	/// applies this mode only while repairing.
	/// </summary>
	public enum ESpeedUpMode
	{
		Normal = 0,
		NormalAndAd
	}
	
	private ESpeedUpMode speedUpMode;
	
	public GameObject buttonsRoot;
	
	public ButtonSupport speedUpBtn;
	public GameObject speedUpPlayAdBtn;
	public GameObject editBtn;
	public GameObject upgradeBtn;
	public GameObject tunningBtn;
	public GameObject cancelBtn;
	public GameObject buyBtn;

	/// <summary>
	/// Filled lazily by the UpgradeVallaraBtn and UpgradeExclamationMark properties; the glow is
	/// set as a side effect of the first successful UpgradeVallaraBtn read.
	/// </summary>
	private VALLARAButton upgradeVallaraBtn = null;
	private GameObject upgradeExclamationMark = null;
	private ButtonShopGlow UpgradeButtonGlowEffect = null;

	public UILabel shipDescription;
	public GameObject timerSection;
	public UISprite timerIcon;
	public UILabel timerLabel;
	public UILabel timerTitle;

	/// <summary>
	/// True from ChangeOptions until the scale-up tween finishes; EncourageUpgrade_Update does
	/// nothing while it is set.
	/// </summary>
	private bool IsChangingOptionsAnimationOn { get; set; }

	/// <summary>
	/// lastCurrentShip holds the sid Update last saw, to detect a ship switch, and lastKnownState
	/// the state last acted on, so Update reacts once per state change.
	/// </summary>
	private ShipData currentShip = null;
	private int lastCurrentShip = -1;
	private ShipData.EState lastKnownState;

	public VALLARAButton navigatorLeftBtn;
	public VALLARAButton navigatorRightBtn;

	private UnityEngine.Color ambientLightColor;
	private Light shipLight;
	private float shipLightIntensity;

	public UIWidget verticalLineWidget;

	/// <summary>
	/// Looks up the VALLARAButton on upgradeBtn on first use and caches its ButtonShopGlow at the
	/// same moment; while the lookup yields null, every read tries again.
	/// </summary>
	private VALLARAButton UpgradeVallaraBtn {
		get {
			if (upgradeVallaraBtn == null) {
				if (upgradeBtn != null) {
					upgradeVallaraBtn = upgradeBtn.GetComponent<VALLARAButton>();
					if (upgradeVallaraBtn != null) {
						UpgradeButtonGlowEffect = upgradeVallaraBtn.GetComponent<ButtonShopGlow>();
					}
				}                
			}
			return upgradeVallaraBtn;
		}
	}
	/// <summary>
	/// Finds the child named ExclamationMark under upgradeBtn once; if there is no such child the
	/// field stays null and each read searches again.
	/// </summary>
	private GameObject UpgradeExclamationMark {
		get {
			if (upgradeExclamationMark == null) {
				if (upgradeBtn != null) {
					Transform exclamationMarkTransform = upgradeBtn.transform.Find("ExclamationMark");
					if (exclamationMarkTransform != null) {
						upgradeExclamationMark = exclamationMarkTransform.gameObject;
					}
				}
			}
			return upgradeExclamationMark;
		}
	}

	/// <summary>
	/// ClearMode runs DoEnableOptions, which with no ship selected yet only updates the navigation
	/// buttons and dots.
	/// </summary>
	void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotSelected, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.FleetExplorationStart, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.FleetExplorationCancelled, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.FleetExplorationCompleted, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarRefreshShipOptions, this);

		ClearMode();
	}

	/// <summary>
	/// The null check skips unsubscribing when the EventManager instance is gone; ClearMode then
	/// hides any tutorial arrow the current teaching mode had shown.
	/// </summary>
	void OnDestroy()
	{
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.FleetExplorationStart, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.FleetExplorationCancelled, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.FleetExplorationCompleted, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarRefreshShipOptions, this);
		}

		ClearMode();
	}

	/// <summary>
	/// With free repairs configured and time at or under the repair free threshold the button shows
	/// the free text instead of the price; for example, a threshold of 300 and a time of 240 shows
	/// free. The timer label is set from time in both cases.
	/// </summary>
	public void SetAnimSpeedUpPrice(int price, int time) {
		bool isFree = InstanceManager.Config.UseFreeRepairUpdate() && time <= RulesManager.Instance.GetRepairTimeToFree();
		if (isFree) {
			SetSpeedUpBtnFree();
		} else {
			speedUpBtn.SetTextText(price.ToString());
			speedUpBtn.Reshape();
		}

		timerLabel.text = MyUtils.formatTime(time);
	}

	/// <summary>
	/// Only runs its body while a ship is selected.
	/// </summary>
	void Update()
	{
		if (currentShip != null)
		{
			// forceRepaint is raised when the selected ship's sid differs from the one seen last
			// frame, so the price is rewritten even if the ship reports no price change.
			bool forceRepaint = false;
			if (currentShip == null) {
				if (lastCurrentShip > -1) {
					lastCurrentShip = -1;
					forceRepaint = true;
				}
			} else if (currentShip.sid != lastCurrentShip) {
				lastCurrentShip = currentShip.sid;
				forceRepaint = true;
			}

			// A state change rebuilds the options unless it enters or leaves
			// ANIM_SPEED_UP_REPAIRING: entering only records the state, so buttons stay as they
			// are during the animation, and leaving forces a price repaint without a rebuild.
			if (lastKnownState != currentShip.CurrentState)
			{
				if (currentShip.CurrentState != ShipData.EState.ANIM_SPEED_UP_REPAIRING) {
					if (lastKnownState != ShipData.EState.ANIM_SPEED_UP_REPAIRING) {
						ChangeOptions();
					}
					forceRepaint = true;
				}
				lastKnownState = currentShip.CurrentState;
			}

			bool isFree = false;

			// At or under the free threshold a repaint is forced every frame; SetSpeedUpBtnFree
			// does nothing once the free text is already showing.
			if (lastKnownState == ShipData.EState.REPAIRING)
			{
				isFree = currentShip.GetTimeToChageState() <= RulesManager.Instance.GetRepairTimeToFree() && InstanceManager.Config.UseFreeRepairUpdate();
				if (isFree) {
					forceRepaint = true;
				}
				if (forceRepaint || currentShip.NeedsToUpdateLatestPrice()) {
					if (forceRepaint) {
						currentShip.ResetLatestPrice();
					}
					if (isFree) {
						SetSpeedUpBtnFree();
					} else {
						speedUpBtn.SetTextText(currentShip.GetRepairPrice().ToString());
						
						// The currency icon is shown again because SetSpeedUpBtnFree hides it.
						UISprite icon = speedUpBtn.GetIcon();
						if (icon != null) {
							icon.gameObject.SetActive(true);
						}
						speedUpBtn.Reshape();
					}
				}
				timerLabel.text = currentShip.GetTimeStrToChangeState();
			}
			else if (lastKnownState == ShipData.EState.UPGRADING)
			{
				isFree = currentShip.GetTimeToChageState() <= RulesManager.Instance.GetUpgradeTimeToFree() && InstanceManager.Config.UseFreeRepairUpdate();
				if (isFree) {
					forceRepaint = true;
				}
				if (forceRepaint || currentShip.NeedsToUpdateLatestPrice()) {
					if (isFree) {
						SetSpeedUpBtnFree();
					} else {
						speedUpBtn.SetTextText(currentShip.GetUpgradePrice().ToString());
						
						UISprite icon = speedUpBtn.GetIcon();
						if (icon != null) {
							icon.gameObject.SetActive(true);
						}
						speedUpBtn.Reshape();
					}
				}
				timerLabel.text = currentShip.GetTimeStrToChangeState();
			}

			// Counts down from the 0.5 set by SetMode; on reaching zero it becomes -1 so the arrow
			// is placed only once per mode change, and the 0 set for other modes never enters this
			// block.
			if (timeToShowArrow > 0f) {
				timeToShowArrow -= Time.deltaTime;
				if (timeToShowArrow <= 0f) {
					timeToShowArrow = -1f;

					GameObject buttonTarget = null;

					// Each teaching mode targets the button it teaches; Normal and
					// AllButtonsDisabled leave the target null, so no arrow is placed.
					switch (mode) {
					case EMode.SuggestEdit:
					case EMode.TeachEdit:
						buttonTarget = editBtn;
						break;
					case EMode.TeachUpgrade:
						buttonTarget = upgradeBtn;
						break;
					case EMode.TeachSpeedUp:
						buttonTarget = speedUpBtn.gameObject;
						break;
					}

					if (buttonTarget != null) {
						UISceneController ui_controller = UISceneController.Instance;
						if (ui_controller != null) {
							if (buttonTarget != null) { ui_controller.ShowTutorialArrow(); }
							else { ui_controller.HideTutorialArrow(); }

							if (buttonTarget != null) {
								
								// The arrow sits at the button's world position, using the
								// button's own arrowAnchor when it has a VALLARAButton.
								Transform arrowAnchor = null;
								VALLARAButton buttonOfTarget = buttonTarget.GetComponent<VALLARAButton>();
								if (buttonOfTarget != null) {
									arrowAnchor = buttonOfTarget.arrowAnchor;
								}
							ui_controller.SetTutorialArrowAtWorldPosition(buttonTarget.transform.position, arrowAnchor);
							}
						}
					}
				}
			}

			// Runs every frame so the upgrade glow follows the player's currency as it changes.
			EncourageUpgrade_Update();
		}
	}

	/// <summary>
	/// The tid check means the label, icon and Reshape are only touched on the switch to free,
	/// since Update can call this every frame.
	/// </summary>
	void SetSpeedUpBtnFree() {
		if (speedUpBtn.GetLabelTid() != "TID_GENERAL_FREE") {
			speedUpBtn.SetTextTid("TID_GENERAL_FREE");
			
			UISprite icon = speedUpBtn.GetIcon();
			if (icon != null) {
				icon.gameObject.SetActive(false);
			}
			speedUpBtn.Reshape();
		}
	}

	/// <summary>
	/// Exploration start disables upgrade, tuning and edit directly; exploration end and an
	/// explicit refresh re-run DoEnableOptions to restore them.
	/// </summary>
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
		case EventManager.EventName.ShipSlotSelected:
			ShipSlotSelected selectedShip = ev as ShipSlotSelected;

			// Only a different ship or a forced reload rebuilds; reselecting the same ship does
			// nothing.
			if (selectedShip.ship != currentShip || selectedShip.forceReload) {
				// Storing the previous ship's sid lets Update see a differing sid on the next
				// frame and force a price repaint.
				lastCurrentShip = currentShip == null? -1 : currentShip.sid;
				currentShip = selectedShip.ship;
				ChangeOptions();
				// Syncing the state here keeps Update from rebuilding a second time for the same
				// selection.
				if (currentShip != null) {
					lastKnownState = currentShip.CurrentState;
				}
			}
			break;
		case EventManager.EventName.FleetExplorationStart:
			SetVallaraBtnIsEnabled(UpgradeVallaraBtn, false);
			tunningBtn.GetComponent<VALLARAButton>().isEnabled = false;
			editBtn.GetComponent<VALLARAButton>().isEnabled = false;
			break;
		case EventManager.EventName.FleetExplorationCancelled:
		case EventManager.EventName.FleetExplorationCompleted:
		case EventManager.EventName.HangarRefreshShipOptions:
			DoEnableOptions();
			break;
		}
	}

	private void SetVallaraBtnIsEnabled(VALLARAButton btn, bool enabled) {
		if (btn != null) {
			btn.isEnabled = enabled;
		}
	}
	
	/// <summary>
	/// The scale-down takes 0.1 seconds and its one-shot onFinished callback continues in
	/// ChangeOptionsStep; input stays off until OnChangingOptionsDone.
	/// </summary>
	public void ChangeOptions()
	{
		DisableOptions();

		IsChangingOptionsAnimationOn = true;
        TweenScale scaleDownTween = TweenScale.Begin(buttonsRoot, 0.1f, Vector3.zero);
        EventDelegate.Add(scaleDownTween.onFinished, ChangeOptionsStep, true);
	}

	/// <summary>
	/// Blocks input on every option button while options swap; in this class only the buy and ad
	/// buttons get their colliders back directly, the rest are driven through
	/// VALLARAButton.isEnabled.
	/// </summary>
	public void DisableOptions()
	{
		editBtn.GetComponent<Collider>().enabled = false;
		upgradeBtn.GetComponent<Collider>().enabled = false;
		tunningBtn.GetComponent<Collider>().enabled = false;
		speedUpBtn.GetComponent<Collider>().enabled = false;
		speedUpPlayAdBtn.GetComponent<Collider>().enabled = false;
		cancelBtn.GetComponent<Collider>().enabled = false;
		buyBtn.GetComponent<Collider>().enabled = false;
	}

	/// <summary>
	/// Runs with buttonsRoot at zero scale, so the visibility swap is not seen, then scales back to
	/// one and finishes in OnChangingOptionsDone.
	/// </summary>
	private void ChangeOptionsStep()
	{
		SetShipOptions(currentShip);

        TweenScale scaleDownTween = TweenScale.Begin(buttonsRoot, 0.1f, Vector3.one);
        EventDelegate.Add(scaleDownTween.onFinished, OnChangingOptionsDone, true);
	}

	private void OnChangingOptionsDone()
	{
		IsChangingOptionsAnimationOn = false;
		EnableOptions();
	}

	/// <summary>
	/// A TeachSpeedUp run reports completion once a rebuild finds the ship IDLE again.
	/// </summary>
	void EnableOptions()
	{
		DoEnableOptions();
		if (mode == EMode.TeachSpeedUp && currentShip.CurrentState == ShipData.EState.IDLE && onModeDone != null) {
			onModeDone();
		}
	}

	/// <summary>
	/// Sets enabled flags from ownership, ship state, mode and tutorial progress; SetShipOptions
	/// handles visibility, though the IDLE branch here also activates upgrade and tuning and hides
	/// speed-up. With no ship selected only navigation is updated.
	/// </summary>
	public void DoEnableOptions()
	{
		if (currentShip != null) {

			UserData userData = InstanceManager.MyUserData;
			bool enableEditButton = true;

			// Disallowed customization blocks edit in Normal mode and while repairing, but not in
			// TeachEdit or SuggestEdit.
			if (InstanceManager.FlowManager != null && !InstanceManager.FlowManager.IsCustomizeShipAllowed()) {
				enableEditButton = false;
			}

			if (!currentShip.IsOwned())
			{
				// An unowned ship can be bought only when unlocked and in Normal mode.
				bool isButtonEnabled = currentShip.IsUnlocked() && mode == EMode.Normal;
				buyBtn.GetComponent<Collider>().enabled = isButtonEnabled;
				VALLARAButton vallaraBtn = buyBtn.GetComponent<VALLARAButton>();
				if (vallaraBtn != null) {
					vallaraBtn.isEnabled = isButtonEnabled;
				}
			}
			else if (currentShip.CurrentState == ShipData.EState.IDLE)
			{
				// Edit
				bool editBtnIsEnabled = mode == EMode.TeachEdit || mode == EMode.SuggestEdit;
				// Outside the edit tutorials, edit needs Normal mode, the EditShip tutorial played
				// and customization allowed; with no user data it stays off.
				if (!editBtnIsEnabled && userData != null) {
					editBtnIsEnabled =
						(mode == EMode.Normal)
							&& InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.EditShip)
							&& enableEditButton;
				}

				editBtn.GetComponent<VALLARAButton>().isEnabled = editBtnIsEnabled;

				// Upgrade
				bool upgradeBtnIsEnabled = mode == EMode.TeachUpgrade;
				// Upgrade also needs the UpgradeShip tutorial played and the ship below max level;
				// at max level the button is shown but disabled.
				if (!upgradeBtnIsEnabled && userData != null) {
					upgradeBtnIsEnabled = (mode == EMode.Normal || mode == EMode.SuggestEdit)
						&& InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.UpgradeShip)
							&& currentShip.level < currentShip.GetMaxLevel();
				}
				upgradeBtn.SetActive(true);
				SetVallaraBtnIsEnabled(UpgradeVallaraBtn, upgradeBtnIsEnabled);

				// Tunning
				bool tunningBtnIsEnabled =
					(mode == EMode.Normal)
						&& InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.UpgradeShip)
						&& currentShip.level > 1;
				tunningBtn.SetActive(true);
				// Tuning needs Normal mode, the UpgradeShip tutorial played and a level above 1,
				// so a level 1 ship never gets it, and is further gated by the UseTunning config.
				bool isTunningOnAndOpen = tunningBtnIsEnabled && InstanceManager.Config.UseTunning();
				tunningBtn.GetComponent<VALLARAButton>().isEnabled = isTunningOnAndOpen;

				// Others
				speedUpBtn.gameObject.SetActive(false);
				speedUpBtn.GetComponent<Collider>().enabled = false;
				speedUpPlayAdBtn.SetActive(false);
				timerSection.SetActive(false);

				// A ship on fleet exploration keeps edit, upgrade and tuning disabled even if the
				// checks above allowed them.
				if (InstanceManager.Config.UseFleetManagement()) {
					if (InstanceManager.FleetManager.IsShipExploring(currentShip.sku)) {
						SetVallaraBtnIsEnabled(UpgradeVallaraBtn, false);
						tunningBtn.GetComponent<VALLARAButton>().isEnabled = false;
						editBtn.GetComponent<VALLARAButton>().isEnabled = false;
					}
				}
			}
			else
			{
				// Every owned non-IDLE state lands here; speed-up is allowed in Normal,
				// TeachSpeedUp and SuggestEdit, and in TeachEdit only during the
				// TeachInstallRoomBought tutorial.
				upgradeBtn.GetComponent<Collider>().enabled = false;
				speedUpBtn.GetComponent<VALLARAButton>().isEnabled = mode == EMode.Normal || mode == EMode.TeachSpeedUp || mode == EMode.SuggestEdit || (mode == EMode.TeachEdit && InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachInstallRoomBought);
				timerSection.SetActive(true);

				if (currentShip.CurrentState == ShipData.EState.UPGRADING)
				{	
					editBtn.GetComponent<Collider>().enabled = false;
					cancelBtn.GetComponent<VALLARAButton>().isEnabled = mode == EMode.Normal;
					timerIcon.spriteName = "icon_upgrade";
					timerTitle.Tid = "TID_HANGAR_SHIP_UPGRADED_IN";
				}
				else if (currentShip.CurrentState == ShipData.EState.REPAIRING)
				{
					// Edit stays usable while repairing except in TeachSpeedUp or
					// AllButtonsDisabled, or when customization is blocked.
					bool canEditShip = mode != EMode.TeachSpeedUp 
						&& mode != EMode.AllButtonsDisabled
							&& enableEditButton;

					editBtn.GetComponent<VALLARAButton>().isEnabled = canEditShip;
					timerIcon.spriteName = "icon_repair";
					timerTitle.Tid = "TID_HANGAR_SHIP_REPAIRED_IN";
				}
			}
		}
		// Navigation buttons
		bool isNavigationEnabled = IsNavigationEnabled();
		if (navigatorLeftBtn != null) {
			navigatorLeftBtn.isEnabled = isNavigationEnabled;
		}
		if (navigatorRightBtn != null) {
			navigatorRightBtn.isEnabled = isNavigationEnabled;
		}
		
		// The hangar's page dots follow the same enabled rule as the arrow buttons.
		NewHangarUI hangarUi = GetComponentInParent<NewHangarUI>();
		if (hangarUi != null) {
			hangarUi.SetDotsEnabled(isNavigationEnabled);
		}
	}

	/// <summary>
	/// Re-runs SetShipOptions directly, without the scale tween, and only when the mode changes;
	/// the new mode only shows for a repairing ship.
	/// </summary>
	public void SetSpeedUpMode(ESpeedUpMode mode)
	{
		if (mode != speedUpMode) {
			speedUpMode = mode;
			SetShipOptions(currentShip);
		}
	}

	public bool IsNavigationEnabled() {
		return mode == EMode.Normal || mode == EMode.SuggestEdit;
	}
	
	/// <summary>
	/// A null ship leaves all buttons as they are. Repairing ships show speed-up and edit,
	/// upgrading ships show speed-up and cancel, and any other non-IDLE state only hides upgrade,
	/// tuning, buy and description.
	/// </summary>
	public void SetShipOptions(ShipData ship)
	{	
		if (ship == null) {
			return;
		}
		if (!ship.IsOwned())
		{
			editBtn.SetActive(false);
			upgradeBtn.SetActive(false);
			tunningBtn.SetActive(false);
			speedUpBtn.gameObject.SetActive(false);
			speedUpPlayAdBtn.gameObject.SetActive(false);
			cancelBtn.gameObject.SetActive(false);
			buyBtn.SetActive(true);
			shipDescription.gameObject.SetActive(true);
			timerSection.SetActive(false); 
			
			// Fetch the definition node with the type
			List<DefinitionNode> defNodes = DefinitionsManager.Instance.GetDefinitionsWithType("items", "ship");
			DefinitionNode definition = null;
			foreach (DefinitionNode node in defNodes) 
			{
				ShipData tmpShip = new ShipData();
				tmpShip.LoadDataFromSku(node.Get("useAction"));
				if (tmpShip.type == ship.type) {
					definition = node;
					break;
				}
			}
			
			// Set the description
			if (definition != null) {
				shipDescription.SetText(Localization.Get(definition.Get("tidDesc")));
			}
			
			// Set the price
			Transform priceObject = buyBtn.transform.FindChild("Label");
			if (priceObject != null) {
				UILabel priceLabel = priceObject.GetComponent<UILabel>();
				if (priceLabel != null) {
					priceLabel.SetText(definition.Get("priceSC"));
				}
			}
		}
		else if (ship.CurrentState == ShipData.EState.IDLE)
		{
			editBtn.SetActive(true);
			upgradeBtn.SetActive(true);
			tunningBtn.SetActive(true);
			speedUpBtn.gameObject.SetActive(false);
			speedUpPlayAdBtn.SetActive(false);
			cancelBtn.gameObject.SetActive(false);
			buyBtn.gameObject.SetActive(false);
			shipDescription.gameObject.SetActive(false);
		}
		else 
		{
			if (currentShip != null) {
				currentShip.ResetLatestPrice();
			}
			upgradeBtn.SetActive(false);
			tunningBtn.SetActive(false);

			if (ship.CurrentState == ShipData.EState.REPAIRING)
			{
				// Repair honours the chosen speed-up mode, while upgrading always uses Normal, so
				// the ad button is never offered for upgrades.
				SetSpeedButtons(speedUpMode);
				editBtn.SetActive(true);
				speedUpBtn.SetTitleTid("TID_HANGAR_REPAIR_NOW"); 
				speedUpBtn.SetIcon("icon_coins", null);
				speedUpBtn.SetIconScale(0.65f);
				cancelBtn.gameObject.SetActive(false);
				timerTitle.text = Localization.Get("TID_HANGAR_SHIP_REPAIRED_IN");
			}
			else if (ship.CurrentState == ShipData.EState.UPGRADING)
			{
				SetSpeedButtons(ESpeedUpMode.Normal);
				editBtn.SetActive(false);
				speedUpBtn.SetTitleTid("TID_UPGRADE_SPEEDUP_BUTTON"); 
				speedUpBtn.SetIcon("icon_currency", null);
				speedUpBtn.SetIconScale(0.65f);
				cancelBtn.gameObject.SetActive(true);
				timerTitle.text = Localization.Get("TID_HANGAR_SHIP_UPGRADED_IN");
			}
			buyBtn.gameObject.SetActive(false);
			shipDescription.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Normal anchors speed-up to the edit button and hides the ad button; NormalAndAd anchors it
	/// to the ad button, shows that button and turns its collider back on after DisableOptions.
	/// </summary>
	void SetSpeedButtons(ESpeedUpMode mode)
	{
		switch (mode)
		{
		case ESpeedUpMode.Normal:
			speedUpBtn.gameObject.SetActive(true);
			ChangeAnchor(speedUpBtn.gameObject, editBtn.transform);
			speedUpPlayAdBtn.SetActive(false);
			break;
		case ESpeedUpMode.NormalAndAd:
			speedUpBtn.gameObject.SetActive(true);
			ChangeAnchor(speedUpBtn.gameObject, speedUpPlayAdBtn.transform);
			speedUpPlayAdBtn.SetActive(true);
			speedUpPlayAdBtn.GetComponent<Collider>().enabled = true;
			break;
		}
	}
	
	/// <summary>
	/// Re-anchors the widget and applies it at once; objects without a UIWidget are left alone.
	/// </summary>
	void ChangeAnchor(GameObject origin, Transform destiny)
	{
		UIWidget originWidget = origin.GetComponent<UIWidget>();
		if (originWidget != null) {
			originWidget.SetAnchor(destiny);
			originWidget.UpdateAnchors();
		}
	}

	/// <summary>
	/// onModeDone fires from EnableOptions when a TeachSpeedUp run ends with the ship IDLE; mode is
	/// read by DoEnableOptions, IsNavigationEnabled and the arrow logic in Update.
	/// </summary>
	private EventDelegate.Callback onModeDone;
	private EMode mode;
	
	private void ClearMode() {
		SetMode(EMode.Normal);
		onModeDone = null;
	}
	
	public EMode GetMode() {
		return mode;
	}
	
	/// <summary>
	/// Hides the arrow when leaving a teaching mode, replaces the callback even with null, arms a
	/// 0.5 second arrow delay for teaching modes and re-applies enabled states at once.
	/// </summary>
	public void SetMode(EMode _value, EventDelegate.Callback _onModeDone = null) {
		switch (mode) {
		case EMode.SuggestEdit:
		case EMode.TeachEdit:
		case EMode.TeachSpeedUp:
		case EMode.TeachUpgrade:
			if (UISceneController.Instance != null) {
				UISceneController.Instance.HideTutorialArrow();
			}
			break;
		}
		
		mode = _value;
		onModeDone = _onModeDone;
		
		switch (mode) {
		case EMode.SuggestEdit:
		case EMode.TeachEdit:
		case EMode.TeachSpeedUp:
		case EMode.TeachUpgrade:
			timeToShowArrow = 0.5f;
			break;
		default:
			timeToShowArrow = 0f;
			break;
		}
		DoEnableOptions();
	}

	/// <summary>
	/// Cache of the last next-level cost and the raw transaction built for it, rebuilt only when
	/// that cost changes or nothing has been built yet.
	/// </summary>
	private int encourageUpgradeLastPrice;
	private string encourageUpgradeLastRawTransaction;

	private float timeToShowArrow = -1f;

	/// <summary>
	/// The next level's definition is the entry at index currentShip.level in the type's list, so a
	/// level 2 ship reads index 2; at or past the list's end the effect is stopped. A disabled
	/// upgrade button loses the effect, while a hidden button, the options tween or being outside
	/// the hangar leave it unchanged.
	/// </summary>
	void EncourageUpgrade_Update() {
		if (UpgradeVallaraBtn != null) {
			if (UpgradeVallaraBtn.isEnabled) {
				if (upgradeBtn != null && InstanceManager.FlowManager != null && InstanceManager.FlowManager.IsInHangar && !IsChangingOptionsAnimationOn && upgradeBtn.activeSelf) {
					bool enoughSCToUpgrade = false;
					RulesManager rm = RulesManager.Instance;
					if (rm != null) {
						List<DefinitionNode> shipS = RulesManager.Instance.GetShipSByType(currentShip.type);
						if (shipS != null && currentShip.level < shipS.Count) {
							DefinitionNode upgradeS = shipS[currentShip.level];

							int upgradeSoftCost = rm.GetShipPrice(upgradeS);
							if (upgradeSoftCost != encourageUpgradeLastPrice || encourageUpgradeLastRawTransaction == null) {
								encourageUpgradeLastPrice = upgradeSoftCost;

								// The cost is negated so the transaction spends it; conversion
								// with PC is then turned off before the resource check.
								encourageUpgradeLastRawTransaction = Transaction.GetSoftCurrencyRawTransaction(-encourageUpgradeLastPrice);
							}

							if (!string.IsNullOrEmpty(encourageUpgradeLastRawTransaction)) {
								Transaction auxTransaction = Transaction.GetTransactionTemp();
								auxTransaction.JoinRaw(encourageUpgradeLastRawTransaction);
								auxTransaction.IsConversionWithPCAllowed = false;
								enoughSCToUpgrade = auxTransaction.HasEnoughResources();
							}
						}
					}
					bool isEffectOn = EncourageUpgrade_IsEffectOn();
					if (enoughSCToUpgrade != isEffectOn) {
						if (enoughSCToUpgrade) {
							EncourageUpgrade_PlayEffect();
						} else {
							EncourageUpgrade_StopEffect();
						}
					}
				}
			} else if (EncourageUpgrade_IsEffectOn()) {
				EncourageUpgrade_StopEffect();
			}
		}
	}

	/// <summary>
	/// The glow's Enable flag stands for the whole effect; the exclamation mark is toggled with it
	/// but never checked.
	/// </summary>
	private bool EncourageUpgrade_IsEffectOn() {
		return UpgradeButtonGlowEffect != null && UpgradeButtonGlowEffect.Enable;
	}

	private void EncourageUpgrade_PlayEffect() {
		if (!EncourageUpgrade_IsEffectOn()) {
			if (UpgradeVallaraBtn != null) {
				if (UpgradeButtonGlowEffect != null) {
					UpgradeButtonGlowEffect.Enable = true;
				}
			}
			if (UpgradeExclamationMark != null) {
				UpgradeExclamationMark.SetActive(true);
			}
		}
	}

	private void EncourageUpgrade_StopEffect() {
		if (EncourageUpgrade_IsEffectOn()) {
			if (UpgradeVallaraBtn != null) {
				if (UpgradeButtonGlowEffect != null) {
					UpgradeButtonGlowEffect.Enable = false;
				}
			}
			if (UpgradeExclamationMark != null) {
				UpgradeExclamationMark.SetActive(false);
			}
		}
	}
}
