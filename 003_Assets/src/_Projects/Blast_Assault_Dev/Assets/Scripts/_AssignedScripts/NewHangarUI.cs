/*
 * Runs the hangar screen of the city scene. It builds a carousel of ship slots: the owned ships,
 * then any shop ships the user lacks. It loads the selected ship's model asynchronously onto a
 * base that is tweened between city, intro and hangar positions. It switches between selection,
 * upgrade, edit, tuning and full-screen ship-view modes, and the currentMode field gates which of
 * these transitions are allowed. Input arrives as EventManager events handled in
 * ExtendedOnCustomEvent, or as button and swipe callbacks. Each frame, ExtendedUpdate starts
 * pending ship loads, ticks ship data, advances the hangar tutorial state machine, refreshes the
 * fleet exploration widgets, counts down the lead-to-city hint, drives the repair ad and plays the
 * repair health-bar animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NewHangarUI : UIMonoBehaviour
{
	/// <summary>
	/// Seconds used by the back-button show/hide transitions, the button alpha fades, and the delay
	/// before the ship panel slides back in after leaving the upgrade view.
	/// </summary>
	private const float TRANSITION_DURATION = 0.25f;
	
	private const float DISTANCE_BETWEEN_SHIPBUTTONS = 250.0f;
	private const float SHIP_TRANSITION_DURATION = 2.0F;

	// speed up repair anim data
	private const float MAX_HP_ANIM_TIME = 2.0F;

	/// <summary>
	/// Prefix added to every message written by Log, LogWarning and LogError, so hangar output can
	/// be filtered in the console.
	/// </summary>
	private const string LOG_TAG = "[Hangar] ";

	/// <summary>
	/// Global switch for the three static log helpers; when false they write nothing at all.
	/// </summary>
	private static bool log = true;

	/// <summary>
	/// Can be left unassigned in the inspector; ExtendedStart then looks up the first CityCamera in
	/// the scene and reads its Camera component, so a scene must contain one.
	/// </summary>
	public CityCamera cityCamera;
	/// <summary>
	/// Filled in ExtendedStart by a scene search, which finds the instance that ExtendedAwake
	/// creates from shipViewMode; it stays null if no ShipViewCamera exists.
	/// </summary>
	private ShipViewCamera	shipViewCamera	= null;
	/// <summary>
	/// Overwritten in ExtendedStart with the city camera's culling mask, so any inspector value is
	/// replaced at startup.
	/// </summary>
	public int 	cityCameraLayers;
	
	// Ships Positionss
	public Transform shipBase = null;
	/// <summary>
	/// Pose where the first loaded ship is placed before it flies to its current target, giving an
	/// entry animation only on the first load.
	/// </summary>
	public Transform introShipPosition = null;
	public Transform outShipPosition = null;
	public Transform cityShipPosition = null;
	public Transform hangarShipPosition = null;
	public Transform editShipPosition = null;
	/// <summary>
	/// Target pose for MoveCurrentShip; callers assign it (city, hangar) immediately before each
	/// move, and a move toward null only fires the move-end event.
	/// </summary>
	private Transform currentShipPosition = null;
	/// <summary>
	/// Raised by MoveCurrentShip and lowered when the HangarShipMoveEnd event comes back; the
	/// tutorial update waits on it before advancing steps that need the ship at rest.
	/// </summary>
	private bool isCurrentShipMoving;
	
	public EditShipUI editShipUI = null;
	public SSButtonScene backToCityBtn = null;
	
	// Panels
	public GameObject shipRoot = null; // Panel for all Hangar And Edit options
	/// <summary>
	/// Hidden and shown together with the other hangar UI by SetUIMinimumModeIsOn.
	/// </summary>
	public GameObject shipsPanel = null;

	/// <summary>
	/// This and the next four widgets are switched on and off every frame by
	/// FleetManagement_Update; ExtendedAwake starts the three objects inactive so nothing shows
	/// before the first refresh.
	/// </summary>
	public GameObject FleetManagementButtonGO = null;
	public GameObject FleetManagementCancelButtonGO = null;
	public GameObject FleetManagementExploringMessageGO = null;
	public UILabel FleetManagementTitleLabel = null;
	public UILabel FleetManagementTimeLeftLabel = null;
	
	// Ships
	public GameObject shipTemplate = null;
	/// <summary>
	/// Holds the previous model only while LoadShip tears it down; it is null again before LoadShip
	/// returns.
	/// </summary>
	private GameObject oldShip = null;
	/// <summary>
	/// Carousel order: owned ships first, then shop ships not yet bought; rebuilt by
	/// CreateShipSlots and indexed by shipSlotSelected and shipDots.
	/// </summary>
	private List<NewHangarUI.ShipSlot> shipSlots = new List<NewHangarUI.ShipSlot>();
	/// <summary>
	/// The ship whose model was last requested; the ShipSlotSelected handler compares against it to
	/// skip reloading the model already on screen.
	/// </summary>
	private ShipData lastLoadedShip;

	/// <summary>
	/// Ship waiting to be loaded by ExtendedUpdate; cleared once LoadShip accepts it.
	/// </summary>
	private ShipData nextShip = null;
	/// <summary>
	/// Index into shipSlots and shipDots; -1 when the current ship is not in any slot, and
	/// FleetManagement_Update and GetShipSelectedSku range-check it for that reason.
	/// </summary>
	private int shipSlotSelected = 0;
	/// <summary>
	/// Ship from the most recent ShipSlotSelected event; it may be a shop ship that the user does
	/// not own.
	/// </summary>
	private ShipData currentShip = null;
	
	// Dots
	private PoolGameObjects shipDotsPool = null;
	public GameObject shipDotPrefab = null;
	public GameObject shipDotsRoot = null;
	/// <summary>
	/// One dot per entry in shipSlots, in the same order, so a dot's index is also its slot index.
	/// </summary>
	private List<PageDot> shipDots = new List<PageDot>();
	
	public GameObject leftArrow = null;
	public GameObject rightArrow = null;

	// cache events
	private ShipSlotSelected shipSelectedEvent = new ShipSlotSelected();

	/// <summary>
	/// Reused event object, refilled with the loaded ShipView each time the current ship's model
	/// finishes loading.
	/// </summary>
	private ShipSlotLoaded shipSlotLoaded = new ShipSlotLoaded();

	/// <summary>
	/// Last ship passed to OnShipSlotSelected; a repeat with the same sid is ignored unless forced,
	/// so callers set it to null to force a re-dispatch.
	/// </summary>
	private ShipData waitForShip = null;
	/// <summary>
	/// Set on entering the hangar and replaced when leaving if the chosen ship cannot be used (not
	/// owned or out exploring).
	/// </summary>
	private ShipData defaultShip = null;  /// Ship on who the event selected was sent
	
	// upgrade
	public ShipUpgradePanel upgradePanel = null; 
	
	// user
	private UserData userData = null;
	
	/// <summary>
	/// Makes ExtendedUpdate call LoadShip even when nextShip is null, for example to remove the
	/// model when the selection becomes null.
	/// </summary>
	private bool forceReload = false;
	
	/// <summary>
	/// True until the first model finishes loading; it selects the intro flight in EndLoadingShip
	/// instead of a quick snap into the hangar.
	/// </summary>
	private bool firstLoadShip = true;
	
	/// <summary>
	/// Set while a hangar tutorial waits for entry; MovePanelIn then re-enables the button of the
	/// waited-for ship.
	/// </summary>
	private bool showOnlyCurrentShipInPanel = false;
	
	// ship View
	private PopupInstant shipViewPopup;
	/// <summary>
	/// Prefab instantiated once in ExtendedAwake to provide the ShipViewCamera used by the
	/// full-screen ship view and by tuning.
	/// </summary>
	public GameObject shipViewMode = null;
	
	// customization View
	public CustomizationUI customizationUI = null;

	/// <summary>
	/// UI state of the hangar; most entry points return early unless the mode is SHIP_SELECTION,
	/// and OnBackButtonPressed branches on it.
	/// </summary>
	private enum EHangarMode
	{
		OUT_OF_HANGAR = 0,
		SHIP_SELECTION,
		UPGRADE_SHIP,
		EDIT_SHIP,
		SHIP_VIEW,
		TUNNING_VIEW
	}

	/// <summary>
	/// Steps of the hangar tutorials. Declaration order matters, because the HangarUpgradeShip
	/// handler jumps to FinishUpgrade only when the current step compares lower than it.
	/// </summary>
	private enum ETutorialStep
	{
		None = 0,
		WaitingForEnterInHangar,
		SuggestEditButton,
		TeachEditButton,
		TeachEditInstallRoom,
		TeachEditAccept,
		ShowEditResults,
		TeachSpeedUp,
		TeachUpgradeButton,
		WaitForStartUpgrade,
		TeachStartUpgrade,
		WaitForInstantUpgrade,
		SpeechSpeedUpgradeUp,
		FinishUpgrade,
		TeachBackButton,
		RemindBackButton,
		WaitForSpeechPresentFleet,
		SpeechPresentFleet,
		TeachFleetButton,
		WaitForSpeechExplainFleet,
		SpeechExplainFleet,
		Done
	}
	
	/// <summary>
	/// Switched by the mode entry and exit methods; ExtendedOnCustomEvent, OnSwipe, OnNextShip and
	/// OnPrevShip read it to ignore input outside selection.
	/// </summary>
	private EHangarMode currentMode;
	/// <summary>
	/// Mode to return to when the full-screen ship view closes; it is saved in OnGoToShowShipView
	/// and restored in ShipViewFadeDoneBack.
	/// </summary>
	private EHangarMode previourMode;

	public ShipInfoPanel infoPanel = null;

	/// <summary>
	/// False when the current world-map node has no hangar; ExtendedStart then deactivates this
	/// object and registers no event listeners.
	/// </summary>
	private bool hasHangar = false;

	/// <summary>
	/// True between the HangarStart event and leaving through OnBackFronHangarBtn;
	/// HangarLeadUserToCity is honoured only while it is set.
	/// </summary>
	private bool inHangar = false;

	/// <summary>
	/// Id of the pending asynchronous model load, or -1 when none is pending; ExtendedUpdate starts
	/// a new load only at -1, and EndLoadingShip drops results whose id differs.
	/// </summary>
	private int	loadLoadShipCoroutineId	= -1;

	public GameObject statePanelPrefab = null;

	// to allow not bought ships
	private List<ShipData> allShips = null;
	/// <summary>
	/// Parallel to allShips: entry i is true when the shop item of allShips[i] is unlocked for the
	/// user.
	/// </summary>
	private List<bool> allShipsUnlockFlag = null;

	public AudioSource hangarAmbienceSound = null;

	/// <summary>
	/// Touch-controller state saved on entering the hangar, so leaving can disable it again if it
	/// was off before.
	/// </summary>
	private bool sceneTouchControllerWasEnabled;

	// tutorial
	private ETutorialStep currentTutorialStep = ETutorialStep.None;
	/// <summary>
	/// Set by tutorial steps that must wait for the ship to stop; TutorialUpdate advances as soon
	/// as the ship is no longer moving.
	/// </summary>
	private bool tutorialIsWaitingForShipAnimation = false;
	/// <summary>
	/// True when the tutorial was detoured through the repair speed-up first; after TeachSpeedUp
	/// the flow then returns to the real tutorial's first step.
	/// </summary>
	private bool needsToRepairBeforeTutorial = false;
	private SpeechTask tutorialSpeechTask = null;
	/// <summary>
	/// Countdown in seconds; when it is positive, TutorialUpdate subtracts frame time and advances
	/// the step once it reaches zero.
	/// </summary>
	private float tutorialTime = 0.0f;

	// ads
	private AdFlowController adFlowController = null;

	// hp anim
	private int animStartHP;
	/// <summary>
	/// Target HP of the repair animation, capped at the ship's maxHP.
	/// </summary>
	private int animMaxHP;
	private int animCurrentHP;
	private bool isHPAnimPlaying = false;
	private float currentHPAnimTime;
	/// <summary>
	/// State the ship had before the animation replaced it with ANIM_SPEED_UP_REPAIRING.
	/// </summary>
	private ShipData.EState animShipState;

	/// <summary>
	/// Prepares scene objects before Start. It builds the ship-view camera from its prefab, aimed
	/// at shipBase, and activates the edit UI and the parents of the panel and back button. It
	/// turns customization off and sets up the dot pool. Fleet widgets start hidden, and
	/// lead-to-city and ad state are reset.
	/// </summary>
	protected override void ExtendedAwake()
	{
		// reset position just in case
		transform.localPosition = Vector3.zero;

		// search for ShipViewCamera
		if (this.shipViewMode != null)
		{
			// The instance is not kept here; ExtendedStart finds it again through a scene search.
			GameObject shipViewCameraGO = (GameObject) GameObject.Instantiate(this.shipViewMode);
			if (shipViewCameraGO != null)
			{
				ShipViewCamera shipViewCamera = shipViewCameraGO.GetComponent<ShipViewCamera>();

				if (shipViewCamera != null)
				{
					shipViewCamera.target = this.shipBase;
				}
			}
		}

		if (editShipUI != null)
		{
			editShipUI.gameObject.SetActive(true);
		}

		if (customizationUI != null)
		{
			customizationUI.gameObject.SetActive(false);
		}

		if (shipRoot != null)
		{
			// The parent is activated because the panel itself is hidden and shown separately by
			// SetPanelOutside and the move tweens.
			shipRoot.transform.parent.gameObject.SetActive(true);
		}

		if (backToCityBtn != null)
		{
			backToCityBtn.transform.parent.gameObject.SetActive(true);
		}

		// pool dots
		this.shipDotsPool = this.gameObject.AddComponent<PoolGameObjects>();
		// The pool calls CreateDotObject whenever it needs a new dot, so every dot becomes a child
		// of shipDotsRoot.
		this.shipDotsPool.SetCreateCallback(this.CreateDotObject);
		// The template dot is hidden so that only pooled clones appear; clones are activated
		// explicitly in RefreshDots.
		this.shipDotPrefab.SetActive(false);

		this.FleetManagementButtonGO.SetActive(false);
		this.FleetManagementCancelButtonGO.SetActive(false);
		this.FleetManagementExploringMessageGO.SetActive(false);

		// The setters of these properties act only on a change, so resetting from their initial
		// false values triggers no arrow or button calls this early.
		this.LeadToCity_Reset();
		this.Ad_Reset();
	}

	/// <summary>
	/// Pool factory: clones the dot prefab as a child of shipDotsRoot.
	/// </summary>
	private GameObject CreateDotObject()
	{
		GameObject go = NGUITools.AddChild(this.shipDotsRoot, this.shipDotPrefab);
		return go;
	}

	/// <summary>
	/// Finds the cameras, decides whether this node has a hangar and, if so, subscribes to hangar
	/// events and builds the slots. It then selects the user's current ship, syncs the slot index,
	/// parks the panel off screen, hides the upgrade panel, registers the back button hidden,
	/// clears any tutorial state and subscribes to swipes.
	/// </summary>
	protected override void ExtendedStart()
	{
		if (cityCamera == null)
		{
			cityCamera = FindObjectOfType(typeof(CityCamera)) as CityCamera;
		}

		cityCameraLayers = cityCamera.GetComponent<Camera>().cullingMask;

		if (shipViewCamera == null)
		{
			shipViewCamera = FindObjectOfType(typeof(ShipViewCamera)) as ShipViewCamera;
		}

		if (shipViewCamera != null)
		{
			// The ship-view camera stays inactive until ShowShipViewMode or the ship-view fade
			// turns it on.
			shipViewCamera.gameObject.SetActive(false);
		}

		Debug.Log("CAMERA LAYERS: " + cityCameraLayers);

		
		string nodeSku = Session.Instance.NodeSku;
		// An empty node sku counts as having a hangar; otherwise the world map decides.
		this.hasHangar = string.IsNullOrEmpty(nodeSku) ? true : InstanceManager.WorldMapManager.HasHangar(nodeSku);

		if (this.hasHangar)
		{
			// Each listener added here must be matched by a removal in ExtendedOnDestroy, because
			// this object stays registered with the EventManager singleton.
			EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotSelected, this);
			currentShipPosition = cityShipPosition;
			userData = InstanceManager.MyUserData;
			
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarShowUpgrade, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarUpgradeShip, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarBackFromUpgrade, this);

			EventManager.Instance.AddEventListener(EventManager.EventName.HangarStart, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarRefreshShips, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarShipBought, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarShipMoveEnd, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarShipTouched, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarLeadUserToCity, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIUpdateTop, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIMinimumModeOn, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UIMinimumModeOff, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.UpdateHangarDefaultShipWhenFleetClosed, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarLockUI, this);
			EventManager.Instance.AddEventListener(EventManager.EventName.HangarUnlockUI, this);
			
			CreateShipSlots();
			
			editShipUI.onDoneEditing += OnDoneEditingShip;
			// A plain assignment, so it replaces any other OnAcceptTunningDone handler;
			// ExtendedOnDestroy clears it.
			customizationUI.OnAcceptTunningDone = OnDoneTunningShip;
			customizationUI.shipViewCamera = this.shipViewCamera;
		}
		else
		{
			this.gameObject.SetActive(false);
		}
		
		// Dispatching the selection makes the ShipSlotSelected handler set currentShip and queue
		// the first model load, which SetSlotIndexFromSelectedShip then reads.
		OnShipSlotSelected(InstanceManager.MyUserData.currentShip);
		SetSlotIndexFromSelectedShip();
		// Moves the panel 1024 units down and deactivates it; OnHangarBtn later tweens it back to
		// the origin.
		SetPanelOutside(shipRoot);
		
		upgradePanel.gameObject.SetActive(false);
		
		statePanelPrefab.SetActive(false);

		if (this.backToCityBtn != null)
		{
			this.RegisterButtonScene(UIMonoBehaviour.EButtonSceneId.Back, this.backToCityBtn);
			// Registered hidden; EnableButtonScene shows it when the hangar is entered and the
			// tutorial allows it.
			this.backToCityBtn.SetIsVisible(false);
		}

		this.ClearTutorial();

		if (this.hangarAmbienceSound != null)
		{
			this.hangarAmbienceSound.Stop();
		}

		// swipe	
		UISceneController.Instance.sceneTouchController.onSwipe += OnSwipe;
		this.FleetManagement_Update();
	}

	/// <summary>
	/// Swipes only change ships in selection mode, and only while the option buttons allow
	/// navigation. A horizontal component above 0.5 (a swipe to the right) goes to the previous
	/// ship, one below -0.5 goes to the next, and anything in between is ignored.
	/// </summary>
	public void OnSwipe(int id, Vector2 startPos, Vector2 dir)
	{
		if (this.currentMode == EHangarMode.SHIP_SELECTION && this.infoPanel.shipOptions.IsNavigationEnabled())
		{
			if (dir.x > 0.5F)
			{
				this.OnPrevShip();
			}
			else if (dir.x < -0.5)
			{
				this.OnNextShip();
			}
		}
	}

	/// <summary>
	/// Parks a panel out of view, 1024 units below its rest position, and deactivates it.
	/// </summary>
	private void SetPanelOutside(GameObject panel)
	{
		panel.transform.localPosition = Vector3.down * 1024;
		panel.SetActive(false);
	}

	/*
	 * Loads all the ships of the game
	 */
	private void GetNotBoughtShips()
	{
		UserData userData = InstanceManager.MyUserData;

		if (userData == null)
		{
			userData = InstanceManager.MyUserData;
		}

		this.allShips = new List<ShipData>();
		this.allShipsUnlockFlag = new List<bool>();
		
		// get ship category items
		DefinitionNode dn = DefinitionsManager.Instance.GetDefinitionFromCategory("shopCategories", "shop_category_5");
		string itemsString = dn.Get("items");
		// A comma-separated list such as "a,b" yields two item skus, which are handled in list
		// order.
		string[] items = itemsString.Split(new char[] { ',' });
		
		// Placeholder ships get sids -1, -2, -3 and so on in creation order, so each one has a
		// distinct sid.
		int seccondId = -1;

		// for each item check if we got the ship running
		for (int i = 0; i < items.Length; i++)
		{
			string itemSku = items[i];
			DefinitionNode itemData = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
			DefinitionNode shipData = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", itemData.Get("useAction"));
			
			// Lookup by ship type, not by sku, so owning any ship of a type hides every shop item
			// of that type.
			ShipData dataShip = userData.GetAvailableShipByType(shipData.Get("type"));
			if (dataShip == null)
			{
				ShipData ship = new ShipData();
				// The ship data comes from the definition alone; the second argument is passed as
				// true for every placeholder.
				ship.LoadDataFromSku(itemData.Get("useAction"), true);
				ship.sid = seccondId;
				seccondId--;
				allShips.Add(ship);
				allShipsUnlockFlag.Add(userData.IsItemUnlocked(itemSku));
			}
		}
	}

	/*
	 * Create Slots for all his ships and set current ship as loaded
	 */
	private void CreateShipSlots()
	{
		shipSlots.Clear();

		for (int i = 0; i < userData.availableShips.Count; i++)
		{
			ShipData ship = userData.availableShips[i];
			// ShipSlot is a struct, so both fields are assigned before the copy is added to the
			// list.
			ShipSlot newSlot;
			newSlot.ship = ship;
			newSlot.unlocked = true;
			
			shipSlots.Add(newSlot);
		}
		
		GetNotBoughtShips();
		
		// Adding not bought ships
		int totalNotBought = allShips.Count;
		for (int i = 0; i < totalNotBought; i++)
		{
			// is in my list?
			ShipData ship = userData.GetAvailableShipByType(allShips[i].type);
			if (ship == null)
			{
				// add it
				ship = allShips[i];
				ShipSlot newSlot;
				newSlot.ship = ship;
				newSlot.unlocked = allShipsUnlockFlag[i];
				
				shipSlots.Add(newSlot);
			}
		}
		
		RefreshDots();
	}
	
	/// <summary>
	/// Returns every current dot to the pool, then takes one dot per slot and lays the dots out
	/// centred on the root 60 units apart. For example, 5 slots start at -120 and place dots at
	/// -120, -60, 0, 60 and 120 on x.
	/// </summary>
	private void RefreshDots()
	{
		// The bound is captured once as i before the loop, and the list is cleared only after the
		// loop, so the indices stay valid while dots are returned.
		for (int i = shipDots.Count, count = 0; count < i; count++)
		{
			shipDots[count].gameObject.SetActive(false);
			
			// return it to the pool
			shipDotsPool.ReturnToPool(shipDots[count].gameObject);
		}
		
		shipDots.Clear();
		
		int dist = 60;
		// Half the total span to the left of the centre: (count - 1) / 2 * 60, so a single slot
		// sits at 0.
		Vector3 pos = Vector3.left * (shipSlots.Count - 1) * 1.0f/2.0f * dist;
		
		for (int i = 0; i < shipSlots.Count; i++)
		{
			GameObject dot = shipDotsPool.GetFromPool();
			dot.SetActive(true);
			dot.transform.localPosition = pos + Vector3.right * i * dist;
			PageDot pageDot = dot.GetComponent<PageDot>();
			// The PageDot component is disabled; the highlight is driven only through SetDelta in
			// SelectDot.
			pageDot.enabled =false;
			
			shipDots.Add(pageDot);
		}
	}
	
	/// <summary>
	/// Highlights the dot whose index equals shipSlotSelected (delta 1) and dims the rest (delta
	/// 0); an index of -1 leaves every dot dimmed.
	/// </summary>
	private void SelectDot()
	{
		for (int i = 0; i < shipDots.Count; i++)
		{
			shipDots[i].SetDelta(i == shipSlotSelected ? 1 : 0);
		}
	}
	
	/**
	 * Called for each page dot clicked
	 */
	public void OnPageDotClicked(PageDot dot)
	{
		for (int i = 0; i < shipDots.Count; i++)
		{
			PageDot d = shipDots[i];
			if (d == dot)
			{
				this.shipSlotSelected = i;
				this.ShowShipSelected();
				break;
			}
		}
	}
	
	// Enable or disable shipbutton input
	public void SetShipButtonEnabled(ShipButton sb, bool value)
	{
		if(sb != null)
		{
			sb.gameObject.GetComponent<Collider>().enabled = sb.isUnlocked;
			sb.SetIsEnabled(value);
		}
	}

	public ShipButton GetShipButtonBySid(int sid)
	{
		ShipButton btn = null;
		return btn;
	}

	private void CheckBackToCityButton(ShipData ship)
	{
	}
	
	/// <summary>
	/// Unregisters every event listener added in ExtendedStart and the swipe handler, hands all
	/// dots back to the pool, destroys the tutorial and ad state, and drops references. Both
	/// singletons are null-checked because they may already be gone when this object is destroyed.
	/// </summary>
	protected override void ExtendedOnDestroy()
	{
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShowUpgrade, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUpgradeShip, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarBackFromUpgrade, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarStart, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarRefreshShips, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShipBought, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShipMoveEnd, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShipTouched, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarLeadUserToCity, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIUpdateTop, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIMinimumModeOn, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIMinimumModeOff, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UpdateHangarDefaultShipWhenFleetClosed, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarLockUI, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUnlockUI, this);
		}
		
		if (UISceneController.Instance != null)
		{
			UISceneController.Instance.sceneTouchController.onSwipe -= OnSwipe;
		}
		
		// if there is a pool return all the dots from the pool
		if (this.shipDots != null) 
		{
			int i = shipDots.Count;
			for (int count = 0; count < i; count++)
			{
				// return it to the pool
				this.shipDotsPool.ReturnToPool(shipDots[count].gameObject);
			}
		}

		// Runs before shipDots is cleared below, and also clears the tutorial step through
		// SetTutorialStep.
		this.DestroyTutorial();
		
		shipDots.Clear();
		shipDots = null;
		
		shipDotsPool = null;
		shipDotPrefab = null;
		
		shipDotsRoot = null;
		cityCamera = null;
		
		shipBase = null;
		introShipPosition = null;
		outShipPosition = null;
		cityShipPosition = null;
		hangarShipPosition = null;
		editShipPosition = null;
		currentShipPosition = null;
		// The delegates are cleared before the references are dropped, so the edit and
		// customization UIs no longer call back into this object.
		editShipUI.onDoneEditing = null;
		editShipUI = null;
		
		backToCityBtn = null;
		shipRoot = null;
		shipsPanel = null;
		
		shipTemplate = null;
		oldShip = null;
		lastLoadedShip = null;
		
		nextShip = null;
		
		shipSlots = null;
		
		currentShip = null;
		
		shipDots = null;
		leftArrow = null;
		rightArrow = null;
		shipSelectedEvent = null;
		
		waitForShip = null;
		defaultShip = null;
		
		upgradePanel = null;
		
		userData = null;

		infoPanel = null;

		statePanelPrefab = null;

		allShips = null;
		allShipsUnlockFlag = null;

		hangarAmbienceSound = null;

		customizationUI.OnAcceptTunningDone = null;
		this.popupFleet = null;

		this.Ad_Destroy();
	}
	
	/// <summary>
	/// Per-frame driver. It does nothing in profiler flow mode, or when the player is neither in
	/// the city scene nor at the settlement flow site. Otherwise it starts a pending model load,
	/// ticks every owned ship, and then runs the tutorial, fleet, lead-to-city, ad and
	/// health-animation updates in that order.
	/// </summary>
	protected override void ExtendedUpdate()
	{
		if (BuildSettings.FLOW_MODE 		== BuildSettings.EFlowMode.PROFILER ||
		    (InstanceManager.FlowManager.GetCurrentScene() != FlowManager.SCENE_CITY &&
		 	 InstanceManager.MyUserData.GetFlowSite()  != UserData.EFlowSite.SETTLEMENT))
		{
			return;
		}
		
		if (nextShip != null || forceReload)
		{
			// A new load waits until the previous asynchronous one has reported back through
			// EndLoadingShip.
			if (this.loadLoadShipCoroutineId == -1)
			{
				if(LoadShip(nextShip))
				{
					nextShip = null;
				}
				// Cleared even when LoadShip refuses the ship; in that case LoadShip keeps the
				// ship in nextShip, so it is retried on the next frame.
				forceReload = false;
			}
		}
		
		// Ship timers such as repair and upgrade progress advance only here, so they stop while
		// the guard above returns early.
		foreach (ShipData ship in userData.availableShips)
		{
			ship.Update();
		}

		this.TutorialUpdate();
		this.FleetManagement_Update();

		// ad for ship repair update
		this.LeadToCity_Update();
		this.Ad_Update();

		// health anim update
		this.UpdateHPAnim();
	}
	
	public void OnArrowEnter(KeyCode keyCode)
	{
	}
	
	/// <summary>
	/// Called on leaving the scene from inside the hangar. If the user's current ship is not owned,
	/// or fleet management is on and the displayed or default ship is exploring, the first owned
	/// ship not exploring becomes the current ship. In every case the current ship is then
	/// committed locally and sent to the server.
	/// </summary>
	public void ExitScene()
	{
		if(InstanceManager.FlowManager != null && InstanceManager.FlowManager.IsInHangar)
		{
			UserData myUserData = InstanceManager.MyUserData;
			if (myUserData != null)
			{
				// OK TEST FOR EXPLORATION!!!!!!!!!!!!!!!!!!!!!!
				if (  !myUserData.currentShip.IsOwned()
					|| (InstanceManager.Config.UseFleetManagement() && this.currentShip != null && InstanceManager.FleetManager != null
						&&	(InstanceManager.FleetManager.IsShipExploring(this.currentShip.sku)
							||	InstanceManager.FleetManager.IsShipExploring(this.defaultShip.sku)
						)
					)
				)
				{
					// If every owned ship is exploring, defaultShip keeps its previous value.
					foreach (ShipData ship in this.userData.availableShips)
					{
						// OK TEST FOR EXPLORATION!!!!!!!!!!!!!!!!!!!!!!
						if (ship != null && !InstanceManager.FleetManager.IsShipExploring(ship.sku))
						{
							defaultShip = ship;
							break;
						}
					}

					userData.SetCurrentShip(defaultShip);
				}

				// do this only at the end
				userData.SetCurrentShip(userData.currentShip);
				InstanceManager.RequestNetwork.SelectShip(userData.currentShip.sid);
			}
		}
	}
	
	/// <summary>
	/// Opens the full-screen ship view. It is ignored while the edit UI is sliding in or when the
	/// ship is not owned. The panel for the current mode is moved away, the mode is saved for the
	/// return trip, and two popups are queued: the ship-view popup, kept hidden, and a transparent
	/// black fade whose completion triggers ShipViewFadeDone.
	/// </summary>
	private void OnGoToShowShipView()
	{
		if (this.editShipUI.isMoveIn)
		{
			return;
		}
		
		if (!this.currentShip.IsOwned())
		{
			return;
		}
		
		switch(this.currentMode)
		{
		case NewHangarUI.EHangarMode.EDIT_SHIP:
			this.editShipUI.DropDraggingObject();
			editShipUI.MoveOut();
			break;
			
		case NewHangarUI.EHangarMode.SHIP_SELECTION:
			this.DisableButtonScene(this.backToCityBtn);
			this.MovePanelOut(shipRoot);
			break;
			
		case NewHangarUI.EHangarMode.UPGRADE_SHIP:
			this.MovePanelOut(shipRoot);
			break;
		}

		// SHIP_VIEW is set before the popups are queued, so OnBackFromShipView recognises the
		// state when the popup closes.
		this.previourMode = this.currentMode;
		this.currentMode = NewHangarUI.EHangarMode.SHIP_VIEW;
		
		this.shipViewPopup = InstanceManager.PopupFactory.GetShipViewPopup();
		InstanceManager.PopupManager.EnqueuePopup(this.shipViewPopup);
		// Closing the ship-view popup (for example with the back button) comes back through
		// ShipViewClosed.
		this.shipViewPopup.onClosed += ShipViewClosed;
		this.shipViewPopup.gameObject.SetActive(false);
		
		PopupFade shipViewFade			= InstanceManager.PopupFactory.GetFadePopup();		
		Color col 						= Color.black;
		col.a 							= 0;
		shipViewFade.SetColor(col);
		shipViewFade.onOpenedFade 		+= ShipViewFadeDone;
		// The fade cannot be dismissed with the back button, so the switch to the ship view always
		// completes.
		shipViewFade.m_bCanBeClosedWIthBackButton = false;
		InstanceManager.PopupManager.EnqueuePopup(shipViewFade);
	}

	/// <summary>
	/// Runs when the fade has covered the screen. It swaps the cameras while hidden, resets the
	/// view camera without interpolation, freezes the ship's idle movement, closes the fade after a
	/// short wait, reveals the ship-view popup and hides the top bar.
	/// </summary>
	public void ShipViewFadeDone(Popup _popup)
	{
		this.shipViewCamera.ResetCamera();
		this.shipViewCamera.SetUseLerp(false);

		this.ShowShipViewMode();
		
		if (shipTemplate != null)
		{
			ShipView viewer = shipTemplate.GetComponentInChildren<ShipView>();
			if (viewer != null)
			{
				viewer.SetMovementAmplitude(0);
			}
		}
		
		PopupFade fade = _popup as PopupFade;
		StartCoroutine(WaitToClose(fade));
				
		this.shipViewPopup.gameObject.SetActive(true);

		EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideTop);
	}

	/// <summary>
	/// Turns the city camera off and the ship-view camera on, and hides the shop and profile
	/// buttons; this is shared by the ship view and by tuning.
	/// </summary>
	public void ShowShipViewMode()
	{
		this.cityCamera.gameObject.SetActive(false);
		this.shipViewCamera.gameObject.SetActive(true);
		
		this.shipViewCamera.OnEnter();

		EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideShopButton);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideProfileButton);
	}

	/// <summary>
	/// Undoes ShowShipViewMode; the tuning exit uses it.
	/// </summary>
	public void HideShipViewMode()
	{
		this.cityCamera.gameObject.SetActive(true);
		
		this.shipViewCamera.gameObject.SetActive(false);		
		this.shipViewCamera.OnExit();

		EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowShopButton);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowProfileButton);
	}
	
	/// <summary>
	/// Waits 0.1 seconds before closing the fade popup, so the fade finishes with the scene change
	/// already behind it.
	/// </summary>
	private IEnumerator WaitToClose(Popup _popup)
	{
		yield return new WaitForSeconds(0.1f);
		
		_popup.Close();
		
		yield return null;
	}
		
	private void ShipViewClosed(Popup p)
	{
		this.OnBackFromShipView(null);
	}
	
	/// <summary>
	/// Acts only in SHIP_VIEW. The closed handler is removed first, because ShipViewFadeDoneBack
	/// closes the popup itself if it is still open, and that close must not re-enter this method. A
	/// fresh fade then drives the return through ShipViewFadeDoneBack.
	/// </summary>
	protected void OnBackFromShipView(GameObject go)
	{
		if (this.currentMode == NewHangarUI.EHangarMode.SHIP_VIEW)
		{
			this.shipViewPopup.onClosed -= ShipViewClosed;
			
			if (InstanceManager.PopupFactory != null)
			{
				PopupFade shipViewFade			= InstanceManager.PopupFactory.GetFadePopup();		
				Color col						= Color.black;
				col.a 							= 0;
				shipViewFade.SetColor(col);
				shipViewFade.onOpenedFade 		+= ShipViewFadeDoneBack;
				
				InstanceManager.PopupManager.EnqueuePopup(shipViewFade);
				shipViewFade.m_bCanBeClosedWIthBackButton = false;
			}
		}
	}

	/// <summary>
	/// Restores the city camera, closes the fade and the ship-view popup, restores the ship's idle
	/// movement and the top UI, brings back the UI of the mode saved in previourMode, and makes
	/// that mode current again.
	/// </summary>
	public void ShipViewFadeDoneBack(Popup _popup)
	{
		this.cityCamera.gameObject.SetActive(true);
		
		this.shipViewCamera.OnExit();
		this.shipViewCamera.gameObject.SetActive(false);
		
		PopupFade fade = _popup as PopupFade;
		StartCoroutine(WaitToClose(fade));
		
		if (!shipViewPopup.IsClosed())
		{		
			shipViewPopup.Close();
		}
		
		shipViewPopup = null;
		
		if (shipTemplate != null)
		{
			ShipView viewer = shipTemplate.GetComponentInChildren<ShipView>();
			if (viewer != null)
			{
				viewer.SetOriginalMovementAmplitude();
			}
		}

		EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowTop);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowShopButton);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowProfileButton);

		switch (this.previourMode)
		{
		case NewHangarUI.EHangarMode.EDIT_SHIP:
			editShipUI.MoveIn();
			break;
			
		case NewHangarUI.EHangarMode.SHIP_SELECTION:
			this.EnableButtonScene(this.backToCityBtn);
			this.MovePanelIn(shipRoot, 0);
			break;
			
		case NewHangarUI.EHangarMode.UPGRADE_SHIP:
			this.MovePanelIn(shipRoot, 0);
			break;
		}
		
		this.currentMode = this.previourMode;
	}
	
	/*
	 * Event Handler
	 */
	protected override void ExtendedOnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch(type)
		{
		case EventManager.EventName.ShipSlotSelected:
			// Save the ship selected	
			// Verify if is another ship
			ShipSlotSelected slot = ev as ShipSlotSelected;
			ShipData ship = slot.ship;

			this.currentShip = ship;

			// A reload is queued only when the ship differs from the pending one, or, when none is
			// pending, from the model last loaded. Selecting the ship already on screen therefore
			// still updates currentShip but loads nothing.
			if ((this.nextShip != null && this.nextShip != ship) ||
				(this.nextShip == null && this.lastLoadedShip != ship))
			{
				this.nextShip = ship;

				// Only events that ask for it write the choice into the user data; the plain
				// selection events sent by this class leave it unset.
				if (slot.setShipToUserData)
				{
					UserData myUserData = InstanceManager.MyUserData;
					myUserData.currentShip = ship;

					if (ship != null)
					{
						myUserData.currentShipSid = ship.sid;
					}
				}

				// Forces ExtendedUpdate to call LoadShip even if nextShip was set to null.
				this.forceReload = true;
			}
			break;

		case EventManager.EventName.HangarShowUpgrade:
			// Save the ship selected
			HangarShowUpgrade showUpgrade = ev as HangarShowUpgrade;

			ShipView shipView = shipTemplate.GetComponentInChildren<ShipView>();
			// Switches the displayed model to the look carried by the event; OnBackFromUpgrade
			// sends the user's current ship to restore it.
			shipView.SetAs(showUpgrade.shipUpgrade);
			break;
			
		case EventManager.EventName.HangarUpgradeShip:
			// Reaching an upgrade during the UpgradeShip tutorial skips ahead to FinishUpgrade;
			// the comparison relies on the declaration order of ETutorialStep.
			if(InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.UpgradeShip &&
			   this.currentTutorialStep < NewHangarUI.ETutorialStep.FinishUpgrade)
			{
				this.SetTutorialStep(NewHangarUI.ETutorialStep.FinishUpgrade);
			}
			break;
			
		case EventManager.EventName.HangarBackFromUpgrade:
			this.OnBackFromUpgrade();
			break;
			
		case EventManager.EventName.HangarStart:
			this.inHangar = true;
			this.OnHangarBtn();
			break;

		case EventManager.EventName.HangarShipBought:
			if (shipTemplate != null)
			{
				ShipView viewer = shipTemplate.GetComponentInChildren<ShipView>();
				if (viewer != null)
				{
					if (!string.IsNullOrEmpty(viewer.onBuyParticle))
					{
						// The particle name set on the ship view is loaded from
						// Resources/Prefabs/Particles and spawned at the ship's pose; a missing
						// prefab is skipped.
						GameObject particleGO = Resources.Load("Prefabs/Particles/" + viewer.onBuyParticle) as GameObject;

						if (particleGO != null)
						{
							Instantiate(particleGO, viewer.transform.position, viewer.transform.rotation);
						}
					}
				}
			}
			break;

		case EventManager.EventName.HangarRefreshShips:
			this.CreateShipSlots();
			// Forced, because the current ship is usually the same one already sent, which
			// OnShipSlotSelected would otherwise skip.
			this.OnShipSlotSelected(InstanceManager.MyUserData.currentShip, true);
			break;

		case EventManager.EventName.HangarShipMoveEnd:
			// Sent by MoveCurrentShip when a ship move ends; the tutorial waits on this flag.
			this.isCurrentShipMoving = false;
			break;

		case EventManager.EventName.HangarShipTouched:
			// A tap on the ship opens the ship view only inside the hangar, with a view camera
			// available, no tutorial running, and not already in the ship view.
			if (this.currentMode != EHangarMode.OUT_OF_HANGAR &&
				this.shipViewCamera != null &&
				!InstanceManager.FlowManager.IsATutorialRunning() &&
			    this.currentMode != NewHangarUI.EHangarMode.SHIP_VIEW)
			{
				this.OnGoToShowShipView();
			}
			break;

		case EventManager.EventName.HangarLeadUserToCity:
			if (this.inHangar)
			{
				this.OnBackFronHangarBtn();
			}
			break;

		case EventManager.EventName.UIUpdateTop:
			break;

		case EventManager.EventName.UIMinimumModeOn:
			this.SetUIMinimumModeIsOn(true);
			break;

		case EventManager.EventName.UIMinimumModeOff:
			this.SetUIMinimumModeIsOn(false);
			break;

		case EventManager.EventName.UpdateHangarDefaultShipWhenFleetClosed:
			// Handles the fleet popup closing. If the default ship was exploring when the popup
			// opened and the ship recorded at close is not, that owned ship becomes the new
			// default. Otherwise, when the default is unowned or still exploring, the first
			// non-exploring owned ship replaces it. Any change is then selected, synced to the
			// slot index and sent to the server.
			bool defaultShipIsChanging = false;
			if (InstanceManager.Config.UseFleetManagement() && !string.IsNullOrEmpty(FleetUI.defaultShipSkuWhenFleetPopupOpened) && !string.IsNullOrEmpty(FleetUI.defaultShipSkuWhenFleetPopupClosed) 
				&& InstanceManager.FleetManager.IsShipExploring(FleetUI.defaultShipSkuWhenFleetPopupOpened) && !InstanceManager.FleetManager.IsShipExploring(FleetUI.defaultShipSkuWhenFleetPopupClosed)
				)
			{
				foreach(ShipData availableShip in InstanceManager.MyUserData.availableShips)
				{
					if (FleetUI.defaultShipSkuWhenFleetPopupClosed.Equals(availableShip.sku))
					{
						defaultShip = availableShip;
						defaultShipIsChanging = true;
						break;
					}
				}
			}
			// do this also if FleetManagement is not used
			if (  !defaultShip.IsOwned() 
				||
				(  !defaultShipIsChanging 
					&& InstanceManager.Config.UseFleetManagement() 
					&& InstanceManager.FleetManager.IsShipExploring(defaultShip.sku)
				)
			  ) 
			{
				// last chance: are we exploring the last-last ship (defaultShip)?
				foreach(ShipData availableShip in InstanceManager.MyUserData.availableShips)
				{
					if (!InstanceManager.FleetManager.IsShipExploring(availableShip.sku))
					{
						defaultShip = availableShip;
						defaultShipIsChanging = true;
						break;
					}
				}
			}
			// Nothing is dispatched or sent when the default stays the same.
			if (defaultShipIsChanging)
			{
				this.OnShipSlotSelected(this.defaultShip);
				SetSlotIndexFromSelectedShip();
				userData.SetCurrentShip(userData.currentShip);
				Debug.Log("SelectShip " + userData.currentShip.sid);
				InstanceManager.RequestNetwork.SelectShip(userData.currentShip.sid);
			}
			break;

		case EventManager.EventName.HangarUnlockUI:
			this.EnableAllButtons();
			break;

		case EventManager.EventName.HangarLockUI:
			this.DisableAllButtons();
			break;
		}
	}

	/// <summary>
	/// True when the model currently on the base belongs to the user's current ship; UpgradeInCheck
	/// polls this each frame before showing the upgrade panel.
	/// </summary>
	public bool IsLastSelectedShipLoaded()
	{
		if (this.shipTemplate != null)
		{
			ShipView loadedShip	= this.shipTemplate.GetComponentInChildren<ShipView>();
			return loadedShip.model.shipData == InstanceManager.MyUserData.currentShip;
		}
		return false;
	}
	
	/// <summary>
	/// Records the ship as the one being waited for and broadcasts it through the cached
	/// ShipSlotSelected event. A repeat of the same sid is dropped unless force is set; a null ship
	/// is always sent.
	/// </summary>
	private void OnShipSlotSelected(ShipData ship, bool force = false)
	{
		if(!force && ship != null && waitForShip != null &&
		   waitForShip.sid == ship.sid)
		{
			return;
		}
		
		waitForShip = ship;
		
		shipSelectedEvent.ship = ship;
		
		CheckBackToCityButton(ship);
		
		EventManager.Instance.DispatchEvent(shipSelectedEvent);
	}

	/// <summary>
	/// Finds the slot whose ship is the same object as currentShip and highlights its dot. If no
	/// slot matches, the index stays -1 and the dots are left unchanged.
	/// </summary>
	private void SetSlotIndexFromSelectedShip()
	{
		this.shipSlotSelected = -1;
		for (int slotIdx = 0; slotIdx < this.shipSlots.Count; slotIdx++)
		{
			if (this.shipSlots[slotIdx].ship == this.currentShip)
			{
				this.shipSlotSelected = slotIdx;
				this.SelectDot();
				return;
			}
		}
	}
	
	/// <summary>
	/// Destroys the model on the base, announcing it first with a GameObjectDestroyed event. It
	/// then starts an asynchronous load of the given ship, whose id is stored so that
	/// EndLoadingShip can recognise it. With a null ship it only removes the old model, and sends
	/// HangarShipMoveEnd so nothing keeps waiting for a move.
	/// </summary>
	public bool LoadShip(ShipData ship)
	{
		if(oldShip == null)
		{
			if (shipTemplate != null)
			{
				oldShip = shipTemplate;
				
				// Detached from shipBase before destruction so the base is left empty for the next
				// model.
				oldShip.transform.parent = null;
				
				ShipView viewer = oldShip.GetComponentInChildren<ShipView>();
				if (viewer != null)
				{
					// The old model stops acting as a touch trigger and stops its hangar smoke
					// before it is destroyed.
					viewer.SetColliderToTrigger(false);
					viewer.EndHangarSmoke();
				}
				
				GameObjectDestroyed destroyed	= new GameObjectDestroyed();
				destroyed.go					= oldShip;
				EventManager.Instance.DispatchEvent(destroyed);
				
				DestroyObject(oldShip);

				oldShip = null;

				if (ship == null)
				{
					EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipMoveEnd);
				}
			}
			
			shipTemplate = null;
			// To check if another ship is neccesary
			if (ship != null)
			{
				this.lastLoadedShip = ship;
				this.loadLoadShipCoroutineId = ship.CreatePrefabAsync(InstanceManager.RequestNetwork.i_uid, this.EndLoadingShip);
			}

			return true;
		}
		
		// Only reached while oldShip is still set; the ship is kept in nextShip so ExtendedUpdate
		// tries again.
		nextShip = ship;
		
		return false;
	}
	
	/// <summary>
	/// Synchronous load path: it waits one frame, builds the prefab directly, clears the load id to
	/// -1 and passes that id to EndLoadingShip, so the id check there matches.
	/// </summary>
	private IEnumerator LoadingShip(ShipData _ship)
	{
		lastLoadedShip 		= _ship;
		
		yield return null;
		
		ShipData ship 		= _ship;
		shipTemplate 		= ship.CreatePrefab(0);
		
		loadLoadShipCoroutineId	= -1;
		
		this.EndLoadingShip(shipTemplate, loadLoadShipCoroutineId);
	}

	/// <summary>
	/// Callback of a model load. A result is accepted only if its id matches the newest request and
	/// the base still exists; any other result is destroyed, so a late load cannot replace a newer
	/// one. An accepted model is parented to shipBase at the origin, made a touch trigger and moved
	/// into place.
	/// </summary>
	private void EndLoadingShip(GameObject go, int coroutineId)
	{
		if (coroutineId == this.loadLoadShipCoroutineId && this.shipBase != null)
		{
			this.loadLoadShipCoroutineId = -1;
			this.shipTemplate = go;
			
			shipTemplate.transform.parent = shipBase;
			shipTemplate.transform.localPosition = Vector3.zero;
			shipTemplate.transform.localRotation = Quaternion.identity;
			
			ShipView viewer = shipTemplate.GetComponentInChildren<ShipView>();
			if (viewer != null)
			{
				viewer.SetColliderToTrigger(true);
			}

			// First load: the base starts at the intro pose and flies for 2 seconds, with 2
			// seconds of smoke. Later loads snap to the hangar pose and only settle for 0.1
			// seconds.
			if(this.firstLoadShip)
			{
				this.shipBase.transform.position = introShipPosition.position;
				this.shipBase.transform.rotation = introShipPosition.rotation;
				this.MoveCurrentShip(2);
				if (viewer != null)
				{
					viewer.StartHangarSmoke(2);
				}
			}
			else
			{
				this.currentShipPosition = hangarShipPosition;
				this.shipBase.transform.position = hangarShipPosition.position;
				this.shipBase.transform.rotation = hangarShipPosition.rotation;
				this.MoveCurrentShip(0.1f);
				if (viewer != null)
				{
					viewer.StartHangarSmoke(0.1f);
				}
			}

			this.firstLoadShip = false;

			// The lock and buy visuals are set only if the model still belongs to the user's
			// current ship. A ship that is neither unlocked nor owned gets the not-buyable look
			// and the lock symbol. One that is unlocked but not owned hides the lock and has
			// SetUnlocked(false) called on its view.
			if (viewer.model.shipData == InstanceManager.MyUserData.currentShip)
			{
				this.shipSlotLoaded.sv = viewer;
				EventManager.Instance.DispatchEvent(this.shipSlotLoaded);

				if (!InstanceManager.MyUserData.currentShip.IsUnlocked() 
					&& !InstanceManager.MyUserData.currentShip.IsOwned())
				{
					viewer.SetNotBuyable();
					this.infoPanel.SetLockSymbolVisible(true, viewer.transform);
				}
				else
				{
					if (!InstanceManager.MyUserData.currentShip.IsOwned())
					{
						viewer.SetUnlocked(false);
					}
					this.infoPanel.SetLockSymbolVisible(false);
				}
			}
		}
		else
		{
			DestroyObject(go);
		}
	}

	// Hangar panel
	/// <summary>
	/// Go to Hangar Scene
	/// </summary>
	private void OnHangarBtn()
	{
		if (this.IsATutorialRelatedToHangarRunning())
		{
			// Started before the back button is enabled, so EnableButtonScene already sees the
			// tutorial step.
			this.StartTutorial(InstanceManager.FlowManager.CurrentTutorialType);
		}

		this.defaultShip = this.userData.currentShip;

		if (this.hangarAmbienceSound != null)
		{
			this.hangarAmbienceSound.Play();
		}
		
		this.EnableButtonScene(this.backToCityBtn);
		this.MovePanelIn(shipRoot, 0.4f);
		
		this.currentShipPosition = hangarShipPosition;
		this.MoveCurrentShip(2);

		this.OnShipSlotSelected(InstanceManager.MyUserData.currentShip);
		this.currentMode = EHangarMode.SHIP_SELECTION;

		this.sceneTouchControllerWasEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);
	}
	
	/// <summary>
	/// Exit hangar Scene
	/// </summary>
	private void OnBackFronHangarBtn()
	{
		this.inHangar = false;
		
		if (this.userData != null && this.userData.currentShip != null)
		{
			// OK TEST FOR EXPLORATION!!!!!!!!!!!!!!!!!!!!!!
			if (  !this.userData.currentShip.IsOwned()
				||
				(  InstanceManager.Config.UseFleetManagement() 
					&& this.currentShip != null && InstanceManager.FleetManager != null
					&& ( InstanceManager.FleetManager.IsShipExploring(this.currentShip.sku) 
						||	InstanceManager.FleetManager.IsShipExploring(this.defaultShip.sku)
						)
				)
			  )
			{
				foreach (ShipData ship in this.userData.availableShips)
				{
					// OK TEST FOR EXPLORATION!!!!!!!!!!!!!!!!!!!!!!
					if (ship != null && !InstanceManager.FleetManager.IsShipExploring(ship.sku))
					{
						this.defaultShip = ship;
						break;
					}
				}
						
				this.OnShipSlotSelected(defaultShip);
				this.SetSlotIndexFromSelectedShip();
			}
		}
		
		if (this.hangarAmbienceSound != null)
		{
			this.hangarAmbienceSound.Stop();
		}
		
		// The button click is reported before the button is hidden, so the scene flow registers
		// the exit.
		this.NotifyButtonSceneClicked(this.backToCityBtn);

		this.DisableButtonScene(this.backToCityBtn);
		this.MovePanelOut(shipRoot);
		
		this.currentShipPosition = cityShipPosition;
		this.MoveCurrentShip(2);
		
		// Leaving during a tutorial counts as completing a step; TeachBackButton and
		// RemindBackButton both move to Done.
		if (this.currentTutorialStep != ETutorialStep.None)
		{
			this.AdvanceCurrentTutorialStep();
		}
		else if (this.GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
		{
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
		}
		
		if (userData != null)
		{
			userData.SetCurrentShip(userData.currentShip);
		
			Debug.Log("SelectShip " + userData.currentShip.sid);
			InstanceManager.RequestNetwork.SelectShip(userData.currentShip.sid);
		}
		
		currentMode = EHangarMode.OUT_OF_HANGAR;

		// Touch control is turned off again only if it was off before entering the hangar.
		if (!this.sceneTouchControllerWasEnabled && UISceneController.Instance != null)
		{
			this.sceneTouchControllerWasEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
			UISceneController.Instance.SetSceneTouchControllerIsEnabled(false);
		}
	}

	/// <summary>
	/// Returns false only in ship selection with the back button enabled, so the caller's own back
	/// handling takes over. Edit, tuning and upgrade modes are closed here and return true; other
	/// modes change nothing and also return true.
	/// </summary>
	public bool OnBackButtonPressed()
	{
		bool sceneStackIsInvolved = true;

		switch(this.currentMode)
		{

		case EHangarMode.EDIT_SHIP:
			EventManager.Instance.DispatchEvent(EventManager.EventName.HangarBackFromEdit);
			break;
			
		case EHangarMode.TUNNING_VIEW:
			EventManager.Instance.DispatchEvent(EventManager.EventName.HangarBackFromTuning);
			break;

		case EHangarMode.UPGRADE_SHIP:
			this.OnBackFromUpgrade();
			break;

		case EHangarMode.SHIP_SELECTION:
			if (this.IsBackToCityBtnEnabled())
			{
				sceneStackIsInvolved = false;
			}
			break;
		}

		return sceneStackIsInvolved;
	}

	// Upgrade
	/// <summary>
	/// Goes to Upgrade Ship View
	/// </summary>
	private void OnUpgradeShip()
	{		
		if (this.currentMode != EHangarMode.SHIP_SELECTION)
		{
			return;
		}

		this.currentMode = EHangarMode.UPGRADE_SHIP;
		
		this.DisableButtonScene(this.backToCityBtn);
		// No delay; the callback runs after the 0.1-second slide finishes.
		this.MovePanelOut(shipRoot, 0, OnShipPanelOut);
		
		if (this.currentTutorialStep == ETutorialStep.TeachUpgradeButton)
		{
			UISceneController.Instance.HideTutorialArrow();
		}
		else if (this.GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
		{
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
		}
		
		// [TrackingFunnel] ClickUpgrade
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickUpgrade, null);
	}

	/// <summary>
	/// Continues the upgrade transition after the panel is out, by waiting for the model in a
	/// coroutine.
	/// </summary>
	public void OnShipPanelOut()
	{
		StartCoroutine(UpgradeInCheck());

		return ;
	}

	/// <summary>
	/// Polls once per frame until the current ship's model is the one loaded, then replaces the
	/// option buttons with the upgrade panel, refreshes it for the current ship and slides the
	/// panel back in.
	/// </summary>
	IEnumerator UpgradeInCheck()
	{
		while (!this.IsLastSelectedShipLoaded())
		{
			yield return null;
		}

		this.infoPanel.shipOptions.gameObject.SetActive(false);
		this.upgradePanel.gameObject.SetActive(true);
		this.upgradePanel.UpdateCurrentShip();
		this.MovePanelIn(this.shipRoot, 0.1f, OnUpgradePanelMoveInDone);
		
		// During the upgrade tutorial, TeachUpgradeButton becomes WaitForStartUpgrade here;
		// OnUpgradePanelMoveInDone then advances to TeachStartUpgrade once the panel has arrived.
		if (this.currentTutorialStep == ETutorialStep.TeachUpgradeButton)
		{
			this.AdvanceCurrentTutorialStep();
		}
	}

	private void OnUpgradePanelMoveInDone()
	{
		if (this.currentTutorialStep == ETutorialStep.WaitForStartUpgrade)
		{
			this.AdvanceCurrentTutorialStep();
		}
	}
	// Edit Ship
	/// <summary>
	/// Goes to Edit Ship View
	/// </summary>
	private void OnEditShip()
	{		
		if (this.currentMode != EHangarMode.SHIP_SELECTION)
		{
			return;
		}

		Debug.Log("OnEditShip");

		if (InstanceManager.MetricsManager != null && InstanceManager.MetricsManager.tutorialFunnel != null)
		{
			// [TrackingFunnel] ClickEdit
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickEdit, null);
		}

		this.currentMode = EHangarMode.EDIT_SHIP;
		// currentShipPosition is unchanged here, so the ship tweens toward whatever pose it last
		// targeted.
		this.MoveCurrentShip(2);
		
		this.DisableButtonScene(backToCityBtn);
		this.MovePanelOut(shipRoot);
		
		if (this.editShipUI != null)
		{
			this.editShipUI.MoveIn();
		}
		
		if (this.cityCamera != null)
		{
			this.cityCamera.GoToEditView();
		}
		
		if (this.currentTutorialStep == ETutorialStep.TeachEditButton)
		{
			this.AdvanceCurrentTutorialStep();
		}
		else if (this.GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
		{
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
		}
	}

	/// <summary>
	/// Opens tuning from selection: the view switches to the ship-view camera, and the
	/// customization UI appears only after the feat manager has checked its catalog. Nothing opens
	/// if the user data or the feat manager is missing.
	/// </summary>
	public void OnTunningButtonClicked()
	{		
		if (this.currentMode != EHangarMode.SHIP_SELECTION)
		{
			return;
		}

		this.currentMode = EHangarMode.TUNNING_VIEW;
		this.MoveCurrentShip(2);
		
		this.DisableButtonScene(backToCityBtn);
		this.MovePanelOut(shipRoot);

		this.ShowShipViewMode();

		if (InstanceManager.MyUserData != null && InstanceManager.MyUserData.featManager != null)
		{
			InstanceManager.MyUserData.featManager.CheckCatalog(OnCheckTuningCatalogDone);
		}
	}

	private void OnCheckTuningCatalogDone()
	{
		this.customizationUI.gameObject.SetActive(true);
		this.customizationUI.MoveIn(this);
	}

	/// <summary>
	/// Return from tuning: selection mode, ship back to the hangar pose, panel and back button
	/// restored, customization slid out, city camera back to the hangar view and the ship-view
	/// camera switched off.
	/// </summary>
	private void OnDoneTunningShip()
	{
		this.currentMode = EHangarMode.SHIP_SELECTION;
		
		this.currentShipPosition = hangarShipPosition;
		this.MoveCurrentShip(2);
		
		this.EnableButtonScene(this.backToCityBtn);
		this.MovePanelIn(shipRoot, 0.1f);
		
		this.customizationUI.MoveOut();
		
		this.cityCamera.GotoHangarView(1.0F);
		this.HideShipViewMode();

		UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);
	}
	
	/// <summary>
	/// Return from editing, the same as the tuning return but without camera swaps; it also
	/// completes the TeachEditAccept tutorial step and clears the edit-ship exclamation mark.
	/// </summary>
	private void OnDoneEditingShip()
	{
		this.currentMode = EHangarMode.SHIP_SELECTION;
		
		this.currentShipPosition = hangarShipPosition;
		this.MoveCurrentShip(2);
		
		this.EnableButtonScene(this.backToCityBtn);
		this.MovePanelIn(shipRoot, 0.1f);
		
		this.editShipUI.MoveOut();
		this.cityCamera.GotoHangarView(1.0F);
		
		if (this.currentTutorialStep == ETutorialStep.TeachEditAccept)
		{
			this.AdvanceCurrentTutorialStep();
		}
		ExclamationMarkController.editShipIsVisible = false;
		
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);
	}
	
	/// <summary>
	/// Speed UP event from: Repair, Upgrade
	/// </summary>	
	private void OnSpeedUp()
	{
		// speed up repairing
		double timeLeft = this.userData.currentShip.GetTimeToChageState();
		
		if (this.userData.currentShip.CurrentState == ShipData.EState.REPAIRING)
		{
			// Repair progress is paused while the transaction is in flight;
			// OnInstantRepairTransaction resumes it whether or not the purchase succeeded.
			this.userData.currentShip.repairingPaused = true;
			int price = this.userData.currentShip.GetRepairPrice();
			if(timeLeft <= RulesManager.Instance.GetRepairTimeToFree() && InstanceManager.Config.UseFreeRepairUpdate())
			{
				price = 0;
			}
			
			// The price is negated because the transaction removes currency.
			Transaction tr = Transaction.GetSoftCurrencyTransaction(-price);
			
			InstanceManager.LackOfResourcesController.ProcessTransaction(tr, OnInstantRepairTransaction, MetricsManager.ESpentCurrency.ship_repair, this.userData.currentShip.sku);
		}
		// speed up upgrading
		else if(this.userData.currentShip.CurrentState == ShipData.EState.UPGRADING)
		{
			long timeLeftAsLong = (long)timeLeft;
			int price = RulesManager.Instance.TimeToPC(timeLeftAsLong);
			
			if(timeLeft <= RulesManager.Instance.GetUpgradeTimeToFree() && InstanceManager.Config.UseFreeRepairUpdate())
			{
				price = 0;
			}
			
			Transaction tr = Transaction.GetPremiumCurrencyTransaction(-price);
			InstanceManager.LackOfResourcesController.ProcessTransaction(tr, OnSpeedUpUpgradeTransaction, MetricsManager.ESpentCurrency.ship_upgrade, this.userData.currentShip.sku);
		}
		
		// Advances TeachSpeedUp even if the purchase has not completed yet.
		if(this.currentTutorialStep == ETutorialStep.TeachSpeedUp)
		{
			this.AdvanceCurrentTutorialStep();
		}
	}
	
	/// <summary>
	/// Buy a new Ship.
	/// </summary>
	private void OnBuyShip()
	{
		string sku = this.userData.currentShip.sku;
		// Check if we have the ship in the shop
		
		DefinitionNode itemData = DefinitionsManager.Instance.GetDefinitionByVariable("items", "useAction", sku);
		
		InstanceManager.ShopManager.BuyItem(itemData.Get("sku"));
	}
	
	/// <summary>
	/// show confirmation and cancel upgrade of ship.
	/// </summary>
	private void OnCancel()
	{
		if (this.userData.currentShip.CurrentState == ShipData.EState.UPGRADING)
		{
			string title = Localization.Get("TID_UI_POPUP_CANCEL_UPGRADE_TITLE");
			int refund = RulesManager.Instance.GetSettingsRefundPercentage();
			string body = Localization.ReplaceParameters("TID_UI_POPUP_CANCEL_UPGRADE_BODY", new string[]{refund.ToString()});
			string yes = Localization.Get("TID_GEN_YES");
			string no = Localization.Get("TID_GEN_NO");
			InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, body, yes, no, RealOnCancelUpgrade, null);
		}
	}
			
	/// <summary>
	/// refund and cancel upgrade of ship.
	/// </summary>
	private void RealOnCancelUpgrade()
	{
		// Checked again because the upgrade may have finished while the popup was open.
		if (this.userData.currentShip.CurrentState == ShipData.EState.UPGRADING)
		{
			double refund = RulesManager.Instance.GetSettingsRefundPercentage();
			DefinitionNode upgradeToBuyData = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", this.userData.currentShip.upgradeSku);
			if (upgradeToBuyData != null)
			{
				Debug.Log(upgradeToBuyData.GetAsInt("gameCurrencyCost", 0));
				
				// Refund = ceiling(cost * percentage / 100); for example, a cost of 1005 at 50%
				// gives 502.5, rounded up to 503 soft currency.
				int amount = (int)System.Math.Ceiling(upgradeToBuyData.GetAsInt("gameCurrencyCost", 0) * refund / 100);
				
				Transaction transaction = Transaction.GetSoftCurrencyTransaction(amount);

				// The server request carries the transaction before it is applied locally, and the
				// upgrade is cancelled on the ship last.
				InstanceManager.RequestNetwork.CancelUpgradeShip(userData.currentShip.sid, transaction);
				
				transaction.Perform();

				this.userData.currentShip.CancelUpgrade();
			}
		}
	}

	public void OnPlayAd()
	{
		this.Ad_OnAdClicked();
	}

	/// <summary>
	/// Result of the instant-repair purchase. On success it marks the funnel, reports the repair to
	/// the server with full HP and the remaining time, shows a notification, applies the payment,
	/// sets HP to maximum, unfreezes HP and broadcasts ShipRepaired.
	/// </summary>
	private void OnInstantRepairTransaction(Transaction _tr, bool _success)
	{
		if (_success)
		{
			// [MetricsFunnel] Ship Repaired
			InstanceManager.MetricsManager.tutorialFunnel.Mark_ShipJustRepaired();

			// Full HP is read before Debug_RepairEnd runs, so the server and SetHP both receive
			// the maximum.
			int currentHpLife = this.userData.currentShip.GetMaxHP();
			
			userData.currentShip.Debug_RepairEnd("SpeedUp From hangar");

			InstanceManager.RequestNetwork.RepairShip(userData.currentShip.sid, currentHpLife, (int)this.userData.currentShip.GetTimeToChageState(), _tr);
			InstanceManager.FastNotificationsManager.Launch_ShipStatus_Repaired(userData.currentShip.sku);

			_tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_repair, this.userData.currentShip.sku);
			_tr.Perform();

			userData.currentShip.SetHP(currentHpLife, true);
			
			userData.currentShip.SetHpIsFrozen(false);

			ShipRepaired cshFreeRepairSpeedUpDone = new ShipRepaired();
			cshFreeRepairSpeedUpDone.ship = userData.currentShip;
			EventManager.Instance.DispatchEvent(cshFreeRepairSpeedUpDone);
		}
		
		Debug.Log("OnSpeedUpRepairTransaction " + _success);
		
		userData.currentShip.repairingPaused = false;
	}

	/// <summary>
	/// Applies a repair speed-up item to the current ship. It checks that user data and a repairing
	/// ship exist, that the sku is not empty, and that the item's type is "ship_repair". It then
	/// plays the HP animation and hands the amount, with a one-item transaction, to the ship. Any
	/// failure only logs a warning.
	/// </summary>
	public void SpeedUpRepair(string _itemSku)
	{
		bool canSpeedUp = false;
		string errorMsg = null;
		long repairAmount = 0;
		ShipData ship = null;

		if (this.userData != null)
		{
			ship = this.userData.currentShip;
			if (ship != null)
			{
				if (ship.IsRepairing())
				{
					canSpeedUp = true;
				}
				else
				{
					errorMsg = "current ship is not repairing";
				}
			}
			else
			{
				errorMsg = "current ship is null";
			}
		}
		else
		{
			errorMsg = "userData is null";
		}

		if (canSpeedUp)
		{
			if (string.IsNullOrEmpty(_itemSku))
			{
				errorMsg = "You can't speed up reparation by using an empty item";
			}
			else
			{
				DefinitionNode itemData = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemSku);

				if (itemData == null)
				{
					errorMsg = "No definition found for item " + _itemSku;
				}
				else
				{
					string itemType = itemData.Get("type");

					if (itemType == "ship_repair")
					{
						repairAmount = RulesManager.Instance.Items_GetUseActionAsLong(itemData);
					}
					else
					{
						errorMsg = "Item " + _itemSku + " of type " + itemType + " can't be used to speed up reparation";
					}
				}
			}
		}

		if (errorMsg == null)
		{
			// An amount of 0 or less passes validation but neither animates nor consumes the item.
			if (repairAmount > 0)
			{
				// The animation gain is the item amount times the repair rate, rounded up; for
				// example, 60 times a rate of 1.5 animates 90 HP.
				int repairAnimAmount = Mathf.CeilToInt(repairAmount * ship.repairRate);

				this.StartHPAnim(repairAnimAmount);

				Transaction transaction = Transaction.GetItemTransaction(_itemSku, -1);

				ship.SpeedUpRepair(repairAmount, transaction);
			}
		}
		else
		{
			LogWarning("Ship reparation can't be speeded up: " + errorMsg);
		}
	}
	
	/// <summary>
	/// Result of the upgrade speed-up purchase. On success it reports the completion, sends the
	/// remaining time with the transaction to the server, applies the payment, finishes the upgrade
	/// and re-announces the ship so the view shows the upgraded model.
	/// </summary>
	private void OnSpeedUpUpgradeTransaction(Transaction _tr, bool _success)
	{
		if (_success)
		{
			InstanceManager.MetricsManager.tutorialFunnel.Notify_CompleteUpgrade(true);

			long timeLeftAsLong = (long)this.userData.currentShip.GetTimeToChageState();
			
			InstanceManager.RequestNetwork.SpeedUpUpgradeShip(this.userData.currentShip.sid, timeLeftAsLong, _tr);

			// Spending is reported against the upgrade sku, not the ship's own sku.
			_tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_upgrade, this.userData.currentShip.upgradeSku);
			_tr.Perform();
			
			this.userData.currentShip.EndUpgrade();
			
			ShipSlotSelected sse = new ShipSlotSelected();
			sse.ship = this.userData.currentShip;
			EventManager.Instance.DispatchEvent(sse);
		}
	}
	
	/*
	 * Back from upgrade has no effect on ship upgrading!!!
	 */
	public void OnBackFromUpgrade()
	{		
		Debug.Log("OnBackFromUpgrade");
		
		HangarShowUpgrade hsu = new HangarShowUpgrade();
		hsu.shipUpgrade = InstanceManager.MyUserData.currentShip;
		EventManager.Instance.DispatchEvent(hsu);
		
		this.currentMode = EHangarMode.SHIP_SELECTION;
		this.EnableButtonScene(backToCityBtn);
		this.MovePanelOut(shipRoot, 0, this.BackFromUpgradeIsOut);
	}
	
	/// <summary>
	/// After the panel has left, the upgrade panel is reset and hidden, the option buttons return,
	/// and the panel slides back in after TRANSITION_DURATION. Clearing waitForShip makes the
	/// reselection of the current ship go through even though its sid has not changed.
	/// </summary>
	private void BackFromUpgradeIsOut()
	{
		this.upgradePanel.SetMode(ShipUpgradePanel.EMode.Normal);
		this.upgradePanel.gameObject.SetActive(false);
		this.infoPanel.shipOptions.gameObject.SetActive(true);
		this.MovePanelIn(this.shipRoot, NewHangarUI.TRANSITION_DURATION);
		this.waitForShip = null;
		this.OnShipSlotSelected(InstanceManager.MyUserData.currentShip);
		
		if (this.currentTutorialStep == ETutorialStep.TeachStartUpgrade)
		{
			this.AdvanceCurrentTutorialStep();
		}
	}

	private void OnBackFromEdit()
	{
		this.currentMode = EHangarMode.EDIT_SHIP;

		this.currentShipPosition = hangarShipPosition;
		this.MoveCurrentShip(2);
		
		this.cityCamera.GotoHangarView(1.0F);
	}

	/// <summary>
	/// With no hangar tutorial running the button is always enabled. During one it is enabled only
	/// at None, TeachBackButton and RemindBackButton, and at TeachEditButton only when the tutorial
	/// type is a suggestion.
	/// </summary>
	private bool IsBackToCityBtnEnabled()
	{
		bool enable = true;

		if (this.IsATutorialRelatedToHangarRunning())
		{
			enable = false;
			
			switch(this.currentTutorialStep)
			{
			case ETutorialStep.None:
			case ETutorialStep.TeachBackButton:
			case ETutorialStep.RemindBackButton:
				enable = true;
				break;
				
			case ETutorialStep.TeachEditButton:
				// for tuts suggesting edit
				enable = InstanceManager.FlowManager.IsTutorialTypeASuggestion(InstanceManager.FlowManager.CurrentTutorialType);
				break;
			}
		}

		return enable;
	}

	// animations
	/// <summary>
	/// Enables the button scene.
	/// </summary>
	/// <param name='btn'>
	/// Button.
	/// </param>
	private void EnableButtonScene(SSButtonScene btn)
	{
		bool setVisible = true;
		bool setEnabled = true;

		if ((btn == this.backToCityBtn))
		{
			setVisible = (!this.IsATutorialRelatedToHangarRunning() || this.HasBackButtonBeenIntroducedToTheUser()) && InstanceManager.FlowManager != null && InstanceManager.FlowManager.IsInHangar;
			setEnabled = this.IsBackToCityBtnEnabled();
		}
		
		// already active
		btn.IsActive = true;
		// Enables or disabled the animation icon
		btn.SetIsVisible(setVisible);
		if (setVisible)
		{
			// Play animation
			btn.PlayTransitionToVisible(NewHangarUI.TRANSITION_DURATION);
		}
		btn.IsEnabled = setEnabled;
	}

	/// <summary>
	/// Disables the button scene.
	/// </summary>
	/// <param name='btn'>
	/// Button.
	/// </param>
	private void DisableButtonScene(SSButtonScene btn)
	{
		if (btn != null)
		{
			// Is Visible?
			if (btn.GetIsVisible())
			{
				// Hide 
				btn.PlayTransitionToInvisible(NewHangarUI.TRANSITION_DURATION);
			}
		}
	}
	
	// Enable Buttons
	private void EnableButton(GameObject btn)
	{
		btn.GetComponent<Collider>().enabled = true;
		btn.SetActive(true);
		btn.GetComponent<UIButton>().enabled = true;
		
		TweenAlpha.Begin(btn, NewHangarUI.TRANSITION_DURATION, 1.0f);
	}
	/// <summary>
	/// Input is cut at once, while the object is deactivated only after the fade to 0 finishes.
	/// </summary>
	private void DisableButton(GameObject btn)
	{
		btn.GetComponent<Collider>().enabled = false;
		btn.GetComponent<UIButton>().enabled = false;
		TweenAlpha tween = TweenAlpha.Begin(btn, NewHangarUI.TRANSITION_DURATION, 0.0f);
		
		EventDelegate.Add(tween.onFinished, () => { btn.SetActive(false); } );
	}

	/// <summary>
	/// Activates the panel and tweens it back to the origin over 0.1 seconds after delay; the
	/// optional callback runs when the tween ends.
	/// </summary>
	private void MovePanelIn(GameObject go, float delay = 0.1f, EventDelegate.Callback onPanelOut = null)
	{
		go.SetActive(true);
		
		if (this.showOnlyCurrentShipInPanel && this.waitForShip != null)
		{
			ShipButton buttonScript = this.GetShipButtonBySid(this.waitForShip.sid);
			if (buttonScript != null)
			{
				this.SetShipButtonEnabled(buttonScript, true);
			}
		}
		
		TweenPosition  tween = TweenPosition.Begin(go, 0.1f, Vector3.zero);
		
		tween.delay = delay;
		
		// called when moving back to town.
		if (onPanelOut != null)
		{
			EventDelegate.Add(tween.onFinished, onPanelOut);
		}
	}
	
	// in and out a full panel ( construct, edit ship and upgrade ) from the right
	private void MovePanelOut(GameObject go, float delay = 0.0f, EventDelegate.Callback onPanelOut = null)
	{
		if (go != null)
		{
			TweenPosition  tween = TweenPosition.Begin(go, 0.1f, Vector3.down * 1024);
			
			if (tween.onFinished != null)
			{
				tween.onFinished.Clear();
			}
				
			tween.delay = delay;
			
			EventDelegate.Add(tween.onFinished, () => { 
				
				go.SetActive(false); 
				
			} );
			
			// called when moving back to town.
			if (onPanelOut != null)
			{
				EventDelegate.Add(tween.onFinished, onPanelOut);
			}
		}
		else if (onPanelOut != null)
		{
			onPanelOut();
		}
	}
	
	/// <summary>
	/// Tweens shipBase to currentShipPosition over time seconds. HangarShipMoveEnd is sent when the
	/// rotation tween finishes, or at once if there is no base or target, so isCurrentShipMoving is
	/// always cleared again.
	/// </summary>
	private void MoveCurrentShip(float time)
	{
		this.isCurrentShipMoving = true;
		if (this.shipBase != null && this.currentShipPosition != null)
		{
			TweenPosition.Begin(this.shipBase.gameObject, time, this.currentShipPosition.position);
			TweenRotation bb = TweenRotation.Begin(this.shipBase.gameObject, time, this.currentShipPosition.rotation);
			EventDelegate.Add(bb.onFinished, () => 
			{
				EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipMoveEnd);
			});
		}
		else
		{
			EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipMoveEnd);
		}
	}
	
	#region Tutorials functions
	private void SetShipsSlotsPanelUiIsEnabled(bool _value)
	{
	}

	/// <summary>
	/// Forwards a mode, with an optional completion callback, to the option buttons; it does
	/// nothing while the info panel or its options are missing.
	/// </summary>
	private void SetInfoPanelOptionsMode(ShipOptionButtons.EMode _value, EventDelegate.Callback _onModeDone = null)
	{
		if (this.infoPanel != null && this.infoPanel.shipOptions != null)
		{
			this.infoPanel.shipOptions.SetMode(_value, _onModeDone);
		}
	}

	/// <summary>
	/// Reports Normal when there is no info panel.
	/// </summary>
	private ShipOptionButtons.EMode GetInfoPanelOptionsMode()
	{
		return (this.infoPanel == null ? ShipOptionButtons.EMode.Normal : this.infoPanel.shipOptions.GetMode());
	}

	/// <summary>
	/// Drops the speech task reference and resets the tutorial to None.
	/// </summary>
	private void DestroyTutorial()
	{
		this.tutorialSpeechTask = null;
		
		this.ClearTutorial();
	}
	
	private void ClearTutorial()
	{
		this.SetTutorialStep(ETutorialStep.None);
		this.needsToRepairBeforeTutorial = false;
	}

	/// <summary>
	/// Moves the tutorial state machine to a new step. The first switch undoes what the step being
	/// left had set up (the hidden info panel, tutorial arrows, the UI lock, disabled fleet
	/// buttons). The second switch sets up the new step. The wait-for-ship flag is reset between
	/// the two, so only steps that set it again wait for the ship.
	/// </summary>
	private void SetTutorialStep(ETutorialStep _step)
	{
		FlowManager.ETutorialType tutorialType	= FlowManager.ETutorialType.None;
		if (InstanceManager.FlowManager != null)
		{
			tutorialType = InstanceManager.FlowManager.CurrentTutorialType;
		}

		switch(this.currentTutorialStep)
		{

		case ETutorialStep.ShowEditResults:
			if (this.infoPanel != null)
			{
				this.infoPanel.gameObject.SetActive(true);
			}
			break;

		case ETutorialStep.TeachSpeedUp:
			this.needsToRepairBeforeTutorial = false;
			if (tutorialType == FlowManager.ETutorialType.UpgradeShip)
			{
				UISceneController.Instance.HideTutorialArrow();
			}
			break;

		case ETutorialStep.TeachFleetButton:
			UISceneController.Instance.HideTutorialArrow();
			break;

		case ETutorialStep.WaitForSpeechPresentFleet:
		case ETutorialStep.WaitForSpeechExplainFleet:
			UISceneController.Instance.UnlockUI();
			break;

		case ETutorialStep.SpeechExplainFleet:
			if (this.popupFleet != null)
			{
				this.popupFleet.lowLevel_SetAcceptExplorationsButtonsToDisabled(false);
			}
			break;
		}
			
		this.currentTutorialStep = _step;
		this.tutorialIsWaitingForShipAnimation = false;
		
		switch(this.currentTutorialStep)
		{
		case ETutorialStep.None:
			this.SetShipsSlotsPanelUiIsEnabled(true);
			
			// A pending edit suggestion survives the reset to None; every other options mode
			// returns to Normal.
			if (this.GetInfoPanelOptionsMode() != ShipOptionButtons.EMode.SuggestEdit)
			{
				this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
			}
			this.EnableButtonScene(this.backToCityBtn);
			
			this.upgradePanel.SetMode(ShipUpgradePanel.EMode.Normal);
			
			this.showOnlyCurrentShipInPanel = false;

			this.tutorialTime = 0.0f;
			break;
			
		case ETutorialStep.WaitingForEnterInHangar:
			if (this.HasBackButtonBeenIntroducedToTheUser())
			{
				this.SetBackToCityBtnIsEnabled(this.IsBackToCityBtnEnabled());
			}
			else
			{
				this.backToCityBtn.SetIsVisible(false);
			}
			this.SetShipsSlotsPanelUiIsEnabled(false);
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);

			// TutorialUpdate advances out of this step once the ship has stopped and the panel is
			// back at its rest position.
			this.tutorialIsWaitingForShipAnimation = true;
			this.showOnlyCurrentShipInPanel = true;

			// The edit-button exclamation mark is suppressed when the flow will go to upgrading or
			// to a repair first.
			if (tutorialType == FlowManager.ETutorialType.UpgradeShip || this.NeedsToRepairBeforeTutorial())
			{
				ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.HANGAR_EDIT_SHIP_BUTTON, false);
			}
			break;
			
		case ETutorialStep.SuggestEditButton:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.SuggestEdit);
			// Advances straight through, which reaches Done, so the tutorial ends leaving only the
			// SuggestEdit option mode.
			this.AdvanceCurrentTutorialStep();
			break;

		case ETutorialStep.TeachEditButton:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.TeachEdit);
			ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.HANGAR_EDIT_SHIP_BUTTON, true);
			break;
			
		case ETutorialStep.TeachEditInstallRoom:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
			
			string roomSkuToInstall = null;
			string roomNameToInstall = null;
			RoomData.ERoomCategory categoryToTeach = RoomData.ERoomCategory.NONE;
			
			// Blaster and flare tutorials name a room, and the bought-room tutorial takes its sku
			// from settings. Every other type teaches the first room of a category: DEFENSE for
			// the shield tutorials, ATTACK otherwise. The flare case is matched by its own branch
			// before the default.
			switch(tutorialType)
			{
			case FlowManager.ETutorialType.TeachInstallBlaster:
				roomNameToInstall = "blaster";
				break;

			case FlowManager.ETutorialType.TeachInstallFlare:
				roomNameToInstall = "flare";
				break;

			case FlowManager.ETutorialType.TeachInstallRoomBought:
				roomSkuToInstall = RulesManager.Instance.GetSettingsShopTutorialRoomSku();
				break;

			default:
				categoryToTeach = RoomData.ERoomCategory.ATTACK;
				if (tutorialType == FlowManager.ETutorialType.TeachInstallFirstShield || tutorialType == FlowManager.ETutorialType.TeachInstallSecondShield || 
					tutorialType == FlowManager.ETutorialType.TeachInstallFlare)
				{
					categoryToTeach = RoomData.ERoomCategory.DEFENSE;
				}
				break;
			}
			
			if (categoryToTeach != RoomData.ERoomCategory.NONE)
			{
				this.editShipUI.TeachToInstallFirstRoomInCategory(categoryToTeach);
			}
			else if (!string.IsNullOrEmpty(roomSkuToInstall) || !string.IsNullOrEmpty(roomNameToInstall))
			{
				if (string.IsNullOrEmpty(roomSkuToInstall))
				{
					// A named room resolves to the best-rated owned room of that name for the
					// current ship; if none is found, a warning is logged locally and sent to the
					// server, and no room is taught.
					roomSkuToInstall = this.GetRoomSkuWithHighestRatingsOfName(roomNameToInstall);
					if (string.IsNullOrEmpty(roomSkuToInstall))
					{
						string errorMsg = "No room sku of name " + roomNameToInstall + " found for tutorial " + tutorialType;
						Debug.LogWarning(errorMsg);
						InstanceManager.RequestNetwork.DebugAction(errorMsg);
					}
				}
				if (!string.IsNullOrEmpty(roomSkuToInstall))
				{
					this.editShipUI.TeachToInstallRoomBySku(roomSkuToInstall);
				}
			}
			break;
			
		case ETutorialStep.TeachEditAccept:
			this.editShipUI.TeachToAccept();
			break;
			
		case ETutorialStep.ShowEditResults:
			if (this.infoPanel != null)
			{
				this.infoPanel.gameObject.SetActive(false);
			}
			this.tutorialIsWaitingForShipAnimation = true;
			// The tutorial is stored as finished here, before the back-button steps that follow.
			InstanceManager.FlowManager.PersistFinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
			break;

		case ETutorialStep.TeachSpeedUp:
			// The callback advances the tutorial when the options finish their TeachSpeedUp mode.
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.TeachSpeedUp, this.AdvanceCurrentTutorialStep);
			break;

		case ETutorialStep.TeachUpgradeButton:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.TeachUpgrade);
			break;

		case ETutorialStep.WaitForStartUpgrade:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
			this.upgradePanel.SetMode(ShipUpgradePanel.EMode.AllButtonsDisabled);
			break;
		
		case ETutorialStep.TeachStartUpgrade:
			this.upgradePanel.SetMode(ShipUpgradePanel.EMode.TeachStartUpgrade);
			break;
			
		case ETutorialStep.WaitForInstantUpgrade:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
			InstanceManager.FlowManager.PersistFinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
			// Gives one second before the tutorial moves on to the speed-up speech.
			this.tutorialTime = 1.0f;
			break;
			
		case ETutorialStep.SpeechSpeedUpgradeUp:
			this.ShowTutorialSpeech("speech_tutorial_speed_up", SpeechPlayerMission.ECurtainType.BlurFrom3D);
			break;
			
		case ETutorialStep.TeachBackButton:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
			this.TeachButton(UIMonoBehaviour.EButtonSceneId.Back, this.AdvanceCurrentTutorialStep, true);
			this.SetBackToCityBtnIsEnabled(true);
			break;
			
		case ETutorialStep.RemindBackButton:
			this.TeachButton(UIMonoBehaviour.EButtonSceneId.Back, this.AdvanceCurrentTutorialStep, true);
			this.SetBackToCityBtnIsEnabled(true);
			break;

		case ETutorialStep.FinishUpgrade:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
			// GoToDone is invoked by name after one second, so renaming that method breaks this
			// step.
			base.Invoke("GoToDone", 1.0f);
			break;

		case ETutorialStep.SpeechPresentFleet:
			this.ShowTutorialSpeech("speech_tutorial_fleet_intro", SpeechPlayerMission.ECurtainType.BlurFrom3D);
			break;

		case ETutorialStep.SpeechExplainFleet:
			this.ShowTutorialSpeech("speech_tutorial_fleet_last", SpeechPlayerMission.ECurtainType.BlurFade);
			break;
			
		case ETutorialStep.TeachFleetButton:
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
			if (this.FleetManagementButtonGO != null)
			{
				UISceneController sceneController = UISceneController.Instance;
				if (sceneController != null)
				{
					sceneController.ShowTutorialArrow(0);

					Transform fleetButtonArrowAnchor = null;
					VALLARAButton fleetButton = this.FleetManagementButtonGO.GetComponent<VALLARAButton>();
					if (fleetButton != null)
					{
						fleetButtonArrowAnchor = fleetButton.arrowAnchor;
						// Syncs the button's isEnabled flag to its component's enabled state so
						// the arrow points at a usable button.
						if (fleetButton.isEnabled != fleetButton.enabled)
						{
							fleetButton.isEnabled = fleetButton.enabled;
						}
					} 

					sceneController.SetTutorialArrowAtWorldPosition(this.FleetManagementButtonGO.transform.position, fleetButtonArrowAnchor, true);
				}
			}
			break;

		case ETutorialStep.WaitForSpeechPresentFleet:
		case ETutorialStep.WaitForSpeechExplainFleet:
			// The step advances after one second through TutorialUpdate, with the UI locked
			// meanwhile; the first switch unlocks it when the step is left.
			this.tutorialTime = 1.0f;
			UISceneController.Instance.LockUI();
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
			if (this.popupFleet != null)
			{
				this.popupFleet.lowLevel_SetAcceptExplorationsButtonsToDisabled(true);
			}
			break;
					
		case ETutorialStep.Done:
			this.FinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
			break;
		}
	}

	/// <summary>
	/// Asks the inventory for the best-rated room with the given name that fits the current ship;
	/// it returns null when user data, the ship or the inventory is missing.
	/// </summary>
	private string GetRoomSkuWithHighestRatingsOfName(string _roomName)
	{
		string result = null;

		UserData userData = InstanceManager.MyUserData;
		if (userData != null)
		{
			ShipData ship = userData.currentShip;
			if (ship != null && userData.inventoryData != null)
			{
				result = userData.inventoryData.GetRoomSkuWithHighestRatingsOfName(_roomName, ship);
			}
		}

		return result;
	}

	private void GoToDone()
	{
		this.SetTutorialStep(ETutorialStep.Done);
	}

	/// <summary>
	/// The back button counts as introduced once the Hangar scene button is unlocked in the flow.
	/// </summary>
	private bool HasBackButtonBeenIntroducedToTheUser()
	{
		return InstanceManager.FlowManager.IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId.Hangar);
	}

	/// <summary>
	/// True only when the current ship is repairing during an EditShip or UpgradeShip tutorial,
	/// which then starts with the repair speed-up.
	/// </summary>
	private bool NeedsToRepairBeforeTutorial()
	{
		bool needs = false;
		FlowManager.ETutorialType typeOfTutorial = InstanceManager.FlowManager.CurrentTutorialType;
		bool isCurrentShipRepairing = InstanceManager.MyUserData.currentShip.IsRepairing();

		if (isCurrentShipRepairing)
		{
			if (typeOfTutorial == FlowManager.ETutorialType.EditShip || typeOfTutorial == FlowManager.ETutorialType.UpgradeShip)
			{
				needs = true;
			}
		}

		return needs;
	}

	/// <summary>
	/// Maps a step to the next one for the current tutorial type; steps without a case, including
	/// Done, return None. The type is read from FlowManager on each call, so the RepairShip detour
	/// chosen below only applies to this call.
	/// </summary>
	private ETutorialStep NextTutorialStep(ETutorialStep _step)
	{
		ETutorialStep nextStep = ETutorialStep.None;
		FlowManager.ETutorialType typeOfTutorial = InstanceManager.FlowManager.CurrentTutorialType;

		switch(_step)
		{
			
		case ETutorialStep.WaitingForEnterInHangar:
			this.needsToRepairBeforeTutorial = false;
			// Trace: during an EditShip tutorial with a repairing ship, this step gives
			// TeachSpeedUp (the first RepairShip step) and sets the flag. TeachSpeedUp then sees
			// the flag and returns the first EditShip step, TeachEditButton.
			if (this.NeedsToRepairBeforeTutorial())
			{
				typeOfTutorial = FlowManager.ETutorialType.RepairShip;
				this.needsToRepairBeforeTutorial = true;
			}
			nextStep = this.GetFirstTutorialStep(typeOfTutorial);
			break;

		case ETutorialStep.TeachEditButton:
			// In the UpgradeShip tutorial this edit step ends the tutorial instead of teaching a
			// room.
			if (typeOfTutorial == FlowManager.ETutorialType.UpgradeShip)
			{
				nextStep = ETutorialStep.Done;
			}
			else
			{
				nextStep = ETutorialStep.TeachEditInstallRoom;
			}
			break;
		
		case ETutorialStep.ShowEditResults:
			nextStep = ETutorialStep.TeachBackButton;
			break;
			
		case ETutorialStep.TeachEditInstallRoom:
			nextStep = ETutorialStep.TeachEditAccept;
			break;
			
		case ETutorialStep.TeachEditAccept:
			if (typeOfTutorial == FlowManager.ETutorialType.TeachInstallRoomBought)
			{
				nextStep = ETutorialStep.Done;
			}
			else
			{
				nextStep = ETutorialStep.ShowEditResults;
			}
			break;

		case ETutorialStep.TeachSpeedUp:
			if (this.needsToRepairBeforeTutorial)
			{
				nextStep = this.GetFirstTutorialStep(typeOfTutorial);
			}
			else if (typeOfTutorial == FlowManager.ETutorialType.UpgradeShip)
			{
				nextStep = ETutorialStep.FinishUpgrade;
			}
			else
			{
				nextStep = ETutorialStep.TeachBackButton;
			}
			break;
			
		case ETutorialStep.TeachUpgradeButton:
			nextStep = ETutorialStep.WaitForStartUpgrade;
			break;
			
		case ETutorialStep.WaitForStartUpgrade:
			nextStep = ETutorialStep.TeachStartUpgrade;
			break;
			
		case ETutorialStep.TeachStartUpgrade:
			nextStep = ETutorialStep.WaitForInstantUpgrade;
			break;
			
		case ETutorialStep.WaitForInstantUpgrade:
			nextStep = ETutorialStep.SpeechSpeedUpgradeUp;
			break;
			
		case ETutorialStep.SpeechSpeedUpgradeUp:
			nextStep = ETutorialStep.TeachSpeedUp;
			break;
			
		case ETutorialStep.SuggestEditButton:
		case ETutorialStep.TeachBackButton:
		case ETutorialStep.RemindBackButton:
			nextStep = ETutorialStep.Done;
			break;
		
		case ETutorialStep.WaitForSpeechPresentFleet:
			nextStep = ETutorialStep.SpeechPresentFleet;
			break;
			
		case ETutorialStep.SpeechPresentFleet:
			nextStep = ETutorialStep.TeachFleetButton;
			break;
			
		case ETutorialStep.TeachFleetButton:
			nextStep = ETutorialStep.WaitForSpeechExplainFleet;
			break;

		case ETutorialStep.WaitForSpeechExplainFleet:
			nextStep = ETutorialStep.SpeechExplainFleet;
			break;
			
		case ETutorialStep.SpeechExplainFleet:
			nextStep = ETutorialStep.Done;
			break;
		}
		
		return nextStep;

	}
	
	/// <summary>
	/// Maps a tutorial type to its first step: edit and room-install types start at
	/// TeachEditButton, repair at TeachSpeedUp and upgrade at TeachUpgradeButton; any other type
	/// gives None.
	/// </summary>
	private ETutorialStep GetFirstTutorialStep(FlowManager.ETutorialType _tutorialType)
	{

		ETutorialStep firstStep = ETutorialStep.None;
		
		switch (_tutorialType)
		{
		case FlowManager.ETutorialType.EditShip:
		case FlowManager.ETutorialType.TeachInstallFirstShield:
		case FlowManager.ETutorialType.TeachInstallSecondShield:
		case FlowManager.ETutorialType.TeachInstallFlare:
		case FlowManager.ETutorialType.TeachInstallBlaster:
		case FlowManager.ETutorialType.TeachInstallRoomBought:
			firstStep = ETutorialStep.TeachEditButton;
			break;
		
		case FlowManager.ETutorialType.RepairShip:
			firstStep = ETutorialStep.TeachSpeedUp;
			break;
			
		case FlowManager.ETutorialType.UpgradeShip:
			firstStep = ETutorialStep.TeachUpgradeButton;
			break;
		}
		
		return firstStep;
	}

	/// <summary>
	/// Does nothing unless a hangar-related tutorial is running, so stray callbacks after a
	/// tutorial ends cannot move the step.
	/// </summary>
	public void AdvanceCurrentTutorialStep()
	{
		if (this.IsATutorialRelatedToHangarRunning())
		{
			ETutorialStep newTutorialStep = this.NextTutorialStep(this.currentTutorialStep);

			this.SetTutorialStep(newTutorialStep);
		}
	}

	private bool IsATutorialRelatedToHangarRunning()
	{
		FlowManager flowManager = InstanceManager.FlowManager;
		return flowManager != null && flowManager.IsATutorialRunning() && flowManager.IsTutorialTypeRelatedToHangar(flowManager.CurrentTutorialType);
	}

	/// <summary>
	/// Enters a tutorial. TeachMap starts at the back button, and TeachShop only disables the back
	/// button and options without setting a step. TeachFleet waits for its intro speech, and every
	/// other type waits for the hangar entry.
	/// </summary>
	private void StartTutorial(FlowManager.ETutorialType _tutorialType)
	{
		switch (_tutorialType)
		{
		case FlowManager.ETutorialType.TeachMap:
			this.SetTutorialStep(ETutorialStep.TeachBackButton);
			break;

		case FlowManager.ETutorialType.TeachShop:
			if (this.HasBackButtonBeenIntroducedToTheUser())
			{
				this.SetBackToCityBtnIsEnabled(false);
			}
			else
			{
				this.backToCityBtn.SetIsVisible(false);
			}
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
			break;

		case FlowManager.ETutorialType.TeachFleet:
			this.SetBackToCityBtnIsEnabled(false);
			this.SetTutorialStep(ETutorialStep.WaitForSpeechPresentFleet);
			break;

		default:
			this.SetTutorialStep(ETutorialStep.WaitingForEnterInHangar);
			break;
		}
	}

	/// <summary>
	/// Returns any previous speech task to the manager, fetches page P1 of the given speech with
	/// the chosen curtain and runs it; OnTutorialSpeechDone then advances the tutorial. If no task
	/// is found, nothing runs and the tutorial stays on its step.
	/// </summary>
	private void ShowTutorialSpeech(string _speechSku, SpeechPlayerMission.ECurtainType _curtainType = SpeechPlayerMission.ECurtainType.BlurFrom3D)
	{
		if (this.tutorialSpeechTask != null)
		{
			InstanceManager.TaskManager.ReturnTask(this.tutorialSpeechTask);
		}
		
		this.tutorialSpeechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(_speechSku, RulesManager.ESpeechPage.P1);
		if (this.tutorialSpeechTask != null)
		{
			this.tutorialSpeechTask.CurtainType	= _curtainType;
			this.tutorialSpeechTask.Perform(this.OnTutorialSpeechDone);
		}
	}


	private void OnTutorialSpeechDone()
	{
		if (this.tutorialSpeechTask != null)
		{	
			InstanceManager.TaskManager.ReturnTask(this.tutorialSpeechTask);
		}
		
		this.AdvanceCurrentTutorialStep();
	}

	/// <summary>
	/// Per-frame tutorial driver: it counts tutorialTime down and advances when it reaches zero.
	/// WaitingForEnterInHangar advances once the ship has stopped and shipRoot sits at its rest
	/// position. Other steps advance when they wait for the ship and it has stopped.
	/// </summary>
	private void TutorialUpdate()
	{
		if (this.currentTutorialStep != ETutorialStep.None)
		{
			if (this.tutorialTime > 0)
			{
				this.tutorialTime -= Time.deltaTime;
				
				if (this.tutorialTime <= 0)
				{
					this.AdvanceCurrentTutorialStep();
				}
			}
			
			switch(this.currentTutorialStep)
			{
			case ETutorialStep.WaitingForEnterInHangar:
				if(!this.isCurrentShipMoving)
				{					
					bool advanceStep = true;

					// A shipRoot still tweening in is away from the origin, so the step waits
					// until the panel has fully arrived.
					if (this.shipRoot != null && this.shipRoot.transform.localPosition != Vector3.zero)
					{
						advanceStep = false;
					}
					
					if (advanceStep)
					{
						this.AdvanceCurrentTutorialStep();
					}
				}
				break;
				
			default:
				if(this.tutorialIsWaitingForShipAnimation && !this.isCurrentShipMoving)
				{
					this.AdvanceCurrentTutorialStep();
				}
				break;
			}
		}
	}

	/// <summary>
	/// Reacts to a tutorial starting only while the player is in the hangar, for hangar-related
	/// types and for TeachMap, TeachShop and TeachFleet.
	/// </summary>
	protected override void OnTutorialStarted(FlowManager.ETutorialType _tutorialType)
	{
		if (InstanceManager.FlowManager.IsInHangar &&
			(InstanceManager.FlowManager.IsTutorialTypeRelatedToHangar(_tutorialType) ||
				_tutorialType == FlowManager.ETutorialType.TeachMap ||
				_tutorialType == FlowManager.ETutorialType.TeachShop ||
				_tutorialType == FlowManager.ETutorialType.TeachFleet))
		{
			this.StartTutorial(_tutorialType);
		}
	}

	/// <summary>
	/// For TeachShop, TeachInstallRoomBought and UpgradeShip it restores the back button and the
	/// normal options, and UpgradeShip also restores the edit-button exclamation mark. Every type
	/// then resets the step to None.
	/// </summary>
	protected override void OnTutorialFinished(FlowManager.ETutorialType _tutorialType)
	{
		switch(_tutorialType)
		{
		case FlowManager.ETutorialType.TeachShop:
		case FlowManager.ETutorialType.TeachInstallRoomBought:
		case FlowManager.ETutorialType.UpgradeShip:
			if (_tutorialType == FlowManager.ETutorialType.UpgradeShip)
			{
				ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.HANGAR_EDIT_SHIP_BUTTON, true);
			}

			if (this.HasBackButtonBeenIntroducedToTheUser())
			{
				this.SetBackToCityBtnIsEnabled(true);
			}
			else
			{
				this.backToCityBtn.SetIsVisible(true);
			}
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
			break;
		}
		this.SetTutorialStep(NewHangarUI.ETutorialStep.None);
	}

	/// <summary>
	/// Keeps the back button's enabled state and its exclamation-mark availability in step.
	/// </summary>
	private void SetBackToCityBtnIsEnabled(bool _value)
	{
		this.backToCityBtn.IsEnabled = _value;
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.HANGAR_GO_TO_CITY_BUTTON, _value);
	}
	#endregion


	/// <summary>
	/// Minimum mode hides the back button, info panel, ships panel and ship root; turning it off
	/// shows them again. Speeches and the UIMinimumMode events use it.
	/// </summary>
	private void SetUIMinimumModeIsOn(bool _value)
	{
		bool guiIsVisible = (_value == false);

		if (this.backToCityBtn != null)
		{
			this.backToCityBtn.IsActive = guiIsVisible;
		}
		if (this.infoPanel != null)
		{
			NGUITools.SetActiveSelf(this.infoPanel.gameObject, guiIsVisible);
		}
		if (shipsPanel != null)
		{
			NGUITools.SetActiveSelf(shipsPanel, guiIsVisible);
		}
		if (shipRoot != null)
		{
			NGUITools.SetActiveSelf(shipRoot, guiIsVisible);
		}
	}

	protected override void OnSpeechOn()
	{
		this.SetUIMinimumModeIsOn(true);
	}

	protected override void OnSpeechOff()
	{
		this.SetUIMinimumModeIsOn(false);
	}

	/// <summary>
	/// Steps forward through the slots and wraps from the last to the first: with 4 slots, index 3
	/// becomes 0. Outside selection the index is unchanged and the call only clears an edit
	/// suggestion.
	/// </summary>
	public void OnNextShip()
	{
		if (this.currentMode == NewHangarUI.EHangarMode.SHIP_SELECTION)
		{
			shipSlotSelected++;
			
			if (shipSlotSelected >= shipSlots.Count)
			{
				shipSlotSelected = 0;
			}
		}
		
		this.ShowShipSelected();
	}
	
	/// <summary>
	/// Steps backward and wraps from the first slot to the last: index 0 with 4 slots becomes 3.
	/// </summary>
	public void OnPrevShip()
	{
		if (this.currentMode == NewHangarUI.EHangarMode.SHIP_SELECTION)
		{
			shipSlotSelected--;
			
			if (shipSlotSelected < 0)
			{
				shipSlotSelected = shipSlots.Count - 1;
			}
		}
		
		this.ShowShipSelected();
	}
	
	/// <summary>
	/// In selection mode it removes any unlock message, announces the slot's ship and moves the dot
	/// highlight. A pending edit suggestion is cleared in every mode.
	/// </summary>
	private void ShowShipSelected()
	{
		if (this.currentMode == NewHangarUI.EHangarMode.SHIP_SELECTION)
		{
			MessageToUnlock.RemovePreviousMessage();
	
			OnShipSlotSelected(shipSlots[shipSlotSelected].ship);
			
			SelectDot();
		}

		if (this.GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
		{
			this.SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
		}
	}

	/// <summary>
	/// Returns the sku of the selected slot's ship, or an empty string when there are no slots, the
	/// index is out of range or the slot holds no ship.
	/// </summary>
	public string GetShipSelectedSku()
	{
		if (this.shipSlots != null && this.shipSlotSelected >= 0 && this.shipSlotSelected < this.shipSlots.Count)
		{
			if (this.shipSlots[this.shipSlotSelected].ship != null)
			{
				return this.shipSlots[this.shipSlotSelected].ship.sku;
			}
		}
		return string.Empty;
	}

	public ShipData GetCurrentShip()
	{
		return this.currentShip;
	}

	/// <summary>
	/// Refreshes the fleet widgets for the selected slot every frame while fleet management is on.
	/// An exploring ship shows a message with the remaining time and the cancel button. Otherwise
	/// the fleet button appears only when the user's current ship is idle and owned, and it may
	/// trigger the TeachFleet tutorial.
	/// </summary>
	private void FleetManagement_Update()
	{
		bool fleetManagementIsActive = InstanceManager.Config.UseFleetManagement();
		if (fleetManagementIsActive && this.shipSlotSelected >= 0 && this.shipSlotSelected < this.shipSlots.Count)
		{
			bool shipIsExploring = InstanceManager.FleetManager.IsShipExploring(this.shipSlots[this.shipSlotSelected].ship.sku);

			this.FleetManagementExploringMessageGO.SetActive(shipIsExploring);
			if (shipIsExploring)
			{
				int explorationIndex = InstanceManager.FleetManager.GetExploringIndex(this.shipSlots[this.shipSlotSelected].ship.sku);
				if (explorationIndex >= 0)
				{
					this.FleetManagementTitleLabel.text = Localization.Get("TID_FLEET_HANGAR_EXPLORE_SHIPSENT", new string[] {Localization.Get(this.shipSlots[this.shipSlotSelected].ship.shipDefinition.Get("tidName"))});
					float timeLeft = InstanceManager.FleetManager.GetExplorationTimeLeft(explorationIndex);
					string timeLeftText = string.Empty;
					// The unit depends on the remaining seconds: under 60 shows seconds, under
					// 3600 minutes, under 86400 hours, else days; for example, 5400 seconds uses
					// the hours text.
					if (timeLeft < 60f)
					{
						timeLeftText = Localization.Get("TID_FLEET_TIME_SECONDS", new string[]{MyUtils.FormatSecondsLeft(timeLeft, false)});
					}
					else if (timeLeft < 3600f)
					{
						timeLeftText = Localization.Get("TID_FLEET_TIME_MINUTES", new string[]{MyUtils.FormatMinutesLeft(timeLeft, false)});
					}
					else if (timeLeft < 86400f)
					{
						timeLeftText = Localization.Get("TID_FLEET_TIME_HOURS", new string[]{MyUtils.FormatHoursLeft(timeLeft, false)});
					}
					else
					{
						timeLeftText = Localization.Get("TID_FLEET_TIME_DAYS", new string[]{MyUtils.FormatDaysLeft(timeLeft, false)});
					}
					this.FleetManagementTimeLeftLabel.text = timeLeftText; 
				}

				this.FleetManagementButtonGO.SetActive(false);
				this.FleetManagementCancelButtonGO.SetActive(true);
			}
			else
			{
				this.FleetManagementCancelButtonGO.SetActive(false);

				// don't allow Exploring Fleet for user with hp frozen
				if (!(InstanceManager.MyUserData.currentShip.CurrentState == ShipData.EState.IDLE && InstanceManager.MyUserData.currentShip.IsOwned()))
				{
					this.FleetManagementButtonGO.SetActive(false);
				}
				else 
				{
					// tutorial TeachFleet
					FlowManager flowManager = InstanceManager.FlowManager;
					// TeachFleet auto-starts only when the player is online with the fleet
					// unlocked, in the hangar in selection mode, has never played it, and has no
					// tutorial running, no pending flow tasks and no open popups.
					if (	InstanceManager.RequestNetwork.IsOnline() && flowManager.IsFleetUnlocked() && flowManager.IsInHangar 
						&& this.currentMode == NewHangarUI.EHangarMode.SHIP_SELECTION // shee's not in upgrade or edit mode
						&& !flowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachFleet)
						&& !flowManager.IsATutorialRunning()
						&& !UISceneController.Instance.IsThereFlowTasksPending()
						&& InstanceManager.PopupManager.GetPopupsCount() == 0
					   )
					{
						FlowManager.ETutorialType _startTutorialType = FlowManager.ETutorialType.TeachFleet;
						TutorialEvent evt = UISceneController.GetTutorialEvent();
						evt.Setup(TutorialEvent.EAction.Start, _startTutorialType);
						EventManager.Instance.DispatchEvent(evt);
					}

					bool isFleetUnlocked = InstanceManager.FlowManager.IsFleetUnlocked();
					// While the intro speech of the fleet tutorial is pending, the button is shown
					// but kept disabled.
					if (flowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachFleet
						&& this.currentTutorialStep == NewHangarUI.ETutorialStep.WaitForSpeechPresentFleet)
					{
						isFleetUnlocked = false;
					}

					this.FleetManagementButtonGO.SetActive(true);
					VALLARAButton fleetButton = this.FleetManagementButtonGO.GetComponent<VALLARAButton>();
					fleetButton.isEnabled = isFleetUnlocked;
				}
			}
		}
	}

	/// <summary>
	/// Open fleet popup, if any; the fleet tutorial steps disable and re-enable its accept buttons
	/// through this reference.
	/// </summary>
	private FleetUI popupFleet = null;

	/// <summary>
	/// Opens the fleet popup and, when the fleet tutorial is waiting on this button, moves it on to
	/// the explanation speech.
	/// </summary>
	public void OnFleetManagementButtonClicked()
	{
		this.popupFleet = InstanceManager.PopupFactory.GetPopupFleet();
		if (this.popupFleet != null)
		{
			this.popupFleet.onClosed += this.OnPopupFleetClosed;
			InstanceManager.PopupManager.EnqueuePopup(this.popupFleet);
		}

		if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachFleet
			&& this.currentTutorialStep == NewHangarUI.ETutorialStep.TeachFleetButton)
		{
		    this.AdvanceCurrentTutorialStep();
		}
	}

	/// <summary>
	/// Only the closing of the popup this class opened clears the reference.
	/// </summary>
	private void OnPopupFleetClosed(Popup popup)
	{
		if (popup == this.popupFleet && popup != null)
		{
			this.popupFleet.onClosed -= this.OnPopupFleetClosed;
			this.popupFleet = null;
		}
	}

	/// <summary>
	/// Opens a cancel confirmation for the selected slot's exploration. The popup is given the
	/// exploring ship, found by the exploration's sku with the current ship as fallback, its power
	/// and the reward definition for that power.
	/// </summary>
	public void OnFleetManagementCancelButtonClicked()
	{
		int explorationIndex = InstanceManager.FleetManager.GetExploringIndex(this.shipSlots[this.shipSlotSelected].ship.sku);
		if (explorationIndex >= 0)
		{
			FleetCancelConfirmationPopup confirmationPopup = InstanceManager.PopupFactory.GetPopupFleetCancelConfirmation();
			confirmationPopup.hangarUI = this;
			confirmationPopup.explorationIndex = explorationIndex;
			ShipData ship = InstanceManager.MyUserData.currentShip;
			foreach (ShipData shipXX in InstanceManager.MyUserData.availableShips)
			{
				if (shipXX.sku == InstanceManager.FleetManager.GetExplorationData(explorationIndex).shipSku)
				{
					ship = shipXX;
					break;
				}
			}
			int shipPower = ship.GetShipPower();
			confirmationPopup.Populate(ship, shipPower, FleetRewardsDef.FindFleetRewardDef(shipPower));
			InstanceManager.PopupManager.EnqueuePopup(confirmationPopup);
		}
	}

	/// <summary>
	/// Cancels only an exploration still in the RUNNING state, then refreshes the fleet widgets at
	/// once instead of waiting for the next frame.
	/// </summary>
	public void FleetManager_OnCancelExploration(int explorationIndex)
	{
		if (InstanceManager.FleetManager.GetExplorationState(explorationIndex) == FleetManager.EExplorationState.RUNNING)
		{
			InstanceManager.FleetManager.CancelExploration(explorationIndex);
			this.FleetManagement_Update();
		}
	}

	///// ADS /////

	// LeadToCity getters & setters ----------------
	private bool leadToCityIsEnabled = false;
	/// <summary>
	/// Turning lead-to-city off also stops a running hint.
	/// </summary>
	private bool LeadToCityIsEnabled
	{
		get
		{
			return this.leadToCityIsEnabled;
		}

		set
		{
			if (this.leadToCityIsEnabled != value)
			{
				this.leadToCityIsEnabled = value;
				if (!this.leadToCityIsEnabled)
				{
					this.LeadToCityIsRunning = false;
				}
			}
		}
	}

	/// <summary>
	/// Seconds to wait before hinting the user back to the city, read from FlowManager each frame;
	/// the countdown below restarts from it.
	/// </summary>
	private float leadToCityTimeToTrigger = 0.0f;
	private float leadToCityTimeLeftToTrigger = 0.0f;
	private bool leadToCityIsAllowed = false;
	/// <summary>
	/// Each change to allowed restarts the countdown from the full wait.
	/// </summary>
	private bool LeadToCityIsAllowed
	{
		get
		{
			return this.leadToCityIsAllowed;
		}

		set
		{
			if (this.leadToCityIsAllowed != value)
			{
				this.leadToCityIsAllowed = value;
				if (this.leadToCityIsAllowed)
				{
					this.leadToCityTimeLeftToTrigger = this.leadToCityTimeToTrigger;
				}
			}
		}
	}

	private bool leadToCityIsRunning = false;
	/// <summary>
	/// Starting the hint points the tutorial arrow at the back button and enables it; stopping it
	/// hides the arrow.
	/// </summary>
	private bool LeadToCityIsRunning
	{
		get
		{
			return this.leadToCityIsRunning;
		}

		set
		{
			if (this.leadToCityIsRunning != value)
			{
				this.leadToCityIsRunning = value;
				if (this.leadToCityIsRunning)
				{
					this.TeachButton(UIMonoBehaviour.EButtonSceneId.Back);
					this.SetBackToCityBtnIsEnabled(true);
				}
				else
				{
					UISceneController.Instance.HideTutorialArrow();
				}
			}
		}
	}

	private void LeadToCity_Reset()
	{
		this.LeadToCityIsEnabled = false;
		this.LeadToCityIsAllowed = false;
		this.LeadToCityIsRunning = false;
		this.leadToCityTimeLeftToTrigger = 0;
		this.leadToCityTimeToTrigger = 0;
	}

	/// <summary>
	/// Per-frame lead-to-city logic. A negative wait disables it. Otherwise the countdown runs only
	/// while no tutorial is active, the player is in the hangar, the camera is idle and the back
	/// button is enabled and visible. When the countdown reaches zero the hint starts, and losing
	/// any of those conditions stops it.
	/// </summary>
	private void LeadToCity_Update()
	{
		this.leadToCityTimeToTrigger = InstanceManager.FlowManager.TimeToWaitBeforeLeadingUserToMap();
		this.LeadToCityIsEnabled = (this.leadToCityTimeToTrigger >= 0);
		if (this.LeadToCityIsEnabled)
		{
			bool isAllowed = InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.None
				&& InstanceManager.FlowManager.IsInHangar
				&& this.cityCamera != null && !this.cityCamera.IsInTransition()
				&& this.backToCityBtn != null && this.backToCityBtn.IsEnabled && this.backToCityBtn.GetIsVisible()
				;
			if (isAllowed != this.LeadToCityIsAllowed)
			{
				this.LeadToCityIsAllowed = isAllowed;
			}
			if (this.LeadToCityIsAllowed)
			{
				if (!this.LeadToCityIsRunning)
				{
					// For example, with a 10-second wait at 60 frames per second, the hint starts
					// after about 600 uninterrupted frames.
					this.leadToCityTimeLeftToTrigger -= Time.deltaTime; 
					if (this.leadToCityTimeLeftToTrigger <= 0)
					{
						this.LeadToCityIsRunning = true;
					}
				}
			}
			else
			{
				this.LeadToCityIsRunning = false;
			}
		}
	}
	// ----- (end) LeadToCity getters & setters

	private ShipData AdCurrentShip
	{
		get;
		set;
	}

	private bool AdIsInited
	{
		get;
		set;
	}

	/// <summary>
	/// Destroys the ad controller and clears the tracked ship, so Ad_Update may create a new
	/// controller later.
	/// </summary>
	private void Ad_Destroy()
	{
		if (this.adFlowController != null)
		{
			this.adFlowController.Destroy();
			this.adFlowController = null;
		}
		this.AdCurrentShip = null;
		this.AdIsInited = false;
	}

	/// <summary>
	/// Clears the controller without destroying it; it is called from ExtendedAwake.
	/// </summary>
	private void Ad_Reset()
	{
		if (this.adFlowController != null)
		{
			this.adFlowController.Clear();
		}
		this.AdCurrentShip = null;
		this.AdIsInited = false;
	}

	/// <summary>
	/// The ShipRepair zone applies only while the ship is repairing with more time left than the
	/// zone's minimum. It is withdrawn again when the repair is within the free-repair threshold
	/// and free repairs are enabled, since that repair costs nothing. Every other case gives
	/// Invalid.
	/// </summary>
	private AdsManager.EZone Ad_GetZoneIdForShip(ShipData _ship)
	{
		AdsManager.EZone zone = AdsManager.EZone.Invalid;

		if (_ship != null && _ship.IsRepairing() && _ship.GetTimeToChageState() > InstanceManager.AdsManager.Zones_GetMinRepair(AdsManager.EZone.ShipRepair))
		{
			zone = AdsManager.EZone.ShipRepair;
			if (_ship.GetTimeToChageState() <= RulesManager.Instance.GetRepairTimeToFree() && InstanceManager.Config.UseFreeRepairUpdate())
			{
			   zone = AdsManager.EZone.Invalid;
			}
		}
		return zone;
	}

	/// <summary>
	/// Creates the ad controller once ads are enabled, then keeps it matched to the current ship.
	/// When no ad is in progress and either the zone or the ship has changed, availability is first
	/// reported as false for the old zone and the controller is set up again; otherwise it is just
	/// updated.
	/// </summary>
	private void Ad_Update()
	{
		if (this.userData != null)
		{
			if (!this.AdIsInited && this.adFlowController == null && InstanceManager.IsAdsEnabled())
			{
					this.adFlowController = new AdFlowController();
					this.AdIsInited = true;
			}
			if (this.adFlowController != null)
			{
				ShipData currentShip = this.userData.currentShip;
				bool forceSetup = false;

				if (this.AdCurrentShip != currentShip)
				{
					forceSetup = true;
					this.AdCurrentShip = currentShip;
				}

				AdsManager.EZone zone = this.Ad_GetZoneIdForShip(currentShip);
				if (!this.adFlowController.IsProcessingAnAd())
				{
					if (this.adFlowController.AdZoneId != zone || forceSetup)
					{
						// Runs while AdZoneId still holds the old zone, so the old zone's speed-up
						// button drops its ad option before the new setup.
						this.Ad_OnAvailabilityChanged(false);
						this.adFlowController.Setup(
							zone,
							this.Ad_OnWatched,
							this.Ad_OnAvailabilityChanged
							);
					}
					else
					{
						this.adFlowController.Update();
					}
				}
				else
				{
					this.adFlowController.Update();
				}
			}
		}
	}

	private void Ad_OnAdClicked()
	{
		if (this.adFlowController != null)
		{
			// Mark the ad as clicked, but it doesn't matter, if the player clickes on it or not; it will be considered as displayed
			this.adFlowController.OnAdClicked();
		}
	}

	/// <summary>
	/// A successful ShipRepair ad applies the zone's reward item through SpeedUpRepair; failed ads
	/// and other zones do nothing.
	/// </summary>
	private void Ad_OnWatched(bool _successful)
	{
		if (_successful && this.adFlowController != null && InstanceManager.AdsManager != null)
		{
			AdsManager.EZone zone = this.adFlowController.AdZoneId;
			switch(zone)
			{
			case AdsManager.EZone.ShipRepair:
				this.SpeedUpRepair(InstanceManager.AdsManager.Zones_GetAdReward(zone));
				break;
			}
		}
	}

	/// <summary>
	/// For the ShipRepair zone, the speed-up button shows the ad option only while an ad is
	/// available.
	/// </summary>
	private void Ad_OnAvailabilityChanged(bool _isAvailable)
	{
		if (this.adFlowController != null && InstanceManager.AdsManager != null)
		{
			AdsManager.EZone zone = this.adFlowController.AdZoneId;
			switch(zone)
			{
			case AdsManager.EZone.ShipRepair:
				if (this.infoPanel != null && this.infoPanel.shipOptions != null)
				{
					ShipOptionButtons.ESpeedUpMode mode = _isAvailable ? ShipOptionButtons.ESpeedUpMode.NormalAndAd : ShipOptionButtons.ESpeedUpMode.Normal;
					this.infoPanel.shipOptions.SetSpeedUpMode(mode);
				}
				break;
			default: // not implemented ad zone
				break;
			}
		}
	}

	/// <summary>
	/// Starts the repair animation from the current HP toward current plus the gained amount,
	/// capped at max HP; for example, 400 + 300 with a max of 600 targets 600. The ship is shown in
	/// the animation state and all buttons are locked until UpdateHPAnim ends.
	/// </summary>
	private void StartHPAnim(int nextHP)
	{
		this.animStartHP = this.currentShip.currentHP;
		this.animMaxHP = this.animStartHP + nextHP;
		this.animMaxHP = Mathf.Min(this.animMaxHP, this.currentShip.maxHP);
		this.isHPAnimPlaying = true;
		this.currentHPAnimTime = 0;
		this.animShipState = this.currentShip.CurrentState;
		this.currentShip.CurrentState = ShipData.EState.ANIM_SPEED_UP_REPAIRING;

		this.DisableAllButtons();
	}

	/// <summary>
	/// Advances the repair animation by frame time. After MAX_HP_ANIM_TIME seconds it stops, puts
	/// the ship back in REPAIRING and unlocks the buttons. Each frame it updates the health bar and
	/// the speed-up price and time for the animated HP.
	/// </summary>
	private void UpdateHPAnim()
	{
		if (this.isHPAnimPlaying)
		{
			this.currentHPAnimTime += Time.deltaTime;

			if (this.currentHPAnimTime >= MAX_HP_ANIM_TIME)
			{
				this.currentHPAnimTime 	= MAX_HP_ANIM_TIME;
				this.isHPAnimPlaying 	= false;
				this.currentShip.CurrentState = ShipData.EState.REPAIRING;

				this.EnableAllButtons();
			}
			
			// The elapsed seconds serve as the Lerp factor, and Lerp clamps it at 1, so the bar
			// reaches the target after one second and holds until the two-second end.
			this.animCurrentHP 		= (int) Mathf.Lerp((float) this.animStartHP, (float) this.animMaxHP, this.currentHPAnimTime);
			
			this.infoPanel.UpdateHealthBar(this.animCurrentHP);
			
			// Remaining repair time = ceiling((maxHP - animated HP) / repairRate); for example,
			// (1000 - 700) / 2 gives 150.
			int timeToChange = Mathf.CeilToInt((this.currentShip.maxHP - this.animCurrentHP) / this.currentShip.repairRate);
			
			this.infoPanel.shipOptions.SetAnimSpeedUpPrice(this.currentShip.GetRepairPrice(this.animCurrentHP), timeToChange);
		}
	}

	/// <summary>
	/// Locks the option buttons, every page dot and both arrows; it is used by the HP animation and
	/// the HangarLockUI event.
	/// </summary>
	private void DisableAllButtons()
	{
		this.infoPanel.shipOptions.DisableOptions();
		this.SetDotsEnabled(false);
		this.leftArrow.GetComponent<BoxCollider>().enabled = false;
		this.rightArrow.GetComponent<BoxCollider>().enabled = false;
	}

	/// <summary>
	/// Counterpart of DisableAllButtons, used when the HP animation ends and on HangarUnlockUI.
	/// </summary>
	private void EnableAllButtons()
	{
		this.infoPanel.shipOptions.DoEnableOptions();
		this.SetDotsEnabled(true);
		this.leftArrow.GetComponent<BoxCollider>().enabled = true;
		this.rightArrow.GetComponent<BoxCollider>().enabled = true;
	}

	/// <summary>
	/// Toggles the colliders of the dots; dots without a collider are skipped.
	/// </summary>
	public void SetDotsEnabled(bool value)
	{
		foreach (PageDot dot in this.shipDots)
		{
			if (dot != null)
			{
				BoxCollider bc = dot.GetComponent<BoxCollider>();
				
				if (bc != null)
				{
					bc.enabled = value;
				}
			}
		}
	}
	
	#region logs
	private static void Log(string _msg)
	{
		if (NewHangarUI.log)
		{
			Debug.Log(NewHangarUI.LOG_TAG + _msg);
		}
	}
	
	private static void LogError(string _msg)
	{
		if (NewHangarUI.log)
		{
			Debug.LogError(NewHangarUI.LOG_TAG + _msg);
		}
	}
	
	private static void LogWarning(string _msg)
	{
		if (NewHangarUI.log)
		{
			Debug.LogWarning(NewHangarUI.LOG_TAG + _msg);
		}
	}
	#endregion


// STRUCTS =========================================================================
	struct ShipSlot
	{
		/// <summary>
		/// Slot entry; ship is an owned ship or a shop placeholder with a negative sid.
		/// </summary>
		public ShipData ship;
		/// <summary>
		/// True for every owned ship; for a shop ship it reflects whether its shop item is
		/// unlocked.
		/// </summary>
		public bool unlocked;
	}
}
