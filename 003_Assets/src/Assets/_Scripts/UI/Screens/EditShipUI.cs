/*
 * Runs the ship-editing screen, where the player drags rooms from an inventory list onto the
 * ship's attack and defense slots. MoveIn waits until the hangar's selected ship has loaded, then
 * SetShip builds one slot widget per usable SlotView and gives each a room button; OnMoveInDone
 * finishes the entry tween. Dropping an inventory room on a slot of the same category takes the
 * old room out of the ship view and back into the inventory, and puts the new one in. Update moves
 * the dragged button each frame, animates the tap shortcut menu and steps the ship power label
 * toward its new value. A mode field switches on tutorial behaviour that disables widgets and
 * guides the player with a finger or an arrow; the accept button saves the ship and calls
 * onDoneEditing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Implements EventListener so that OnCustomEvent gets the PopupClosed and HangarBackFromEdit
/// events registered in Start and removed in OnDestroy.
/// </summary>
public class EditShipUI : MonoBehaviour, EventListener
{
	/// <summary>
	/// Invoked near the end of OnAcceptButton, after the ship has been sent to
	/// RequestNetwork.SaveEditShip.
	/// </summary>
	public delegate void OnDoneEditing();

	/// <summary>
	/// Prefix of a PlayerPrefs key; the room definition's "name" is appended to it. A stored value
	/// of 1 marks that room's presentation popup as already shown, and 0 (the default) lets it
	/// show.
	/// </summary>
	public const string KEY_ROOM_PRESENTATION = "presentation";
	/// <summary>
	/// Length in seconds of the panel slide tweens; the inventory and accept-button scale tweens
	/// each take half of it, and the accept button also waits half of it before starting.
	/// </summary>
	private const float IN_DURATION = 0.5f;

	/// <summary>
	/// ADDING drags a copy of an inventory room that can be installed on drop. MOVING drags a room
	/// already on the ship but only moves visuals and snaps back. DRAGGING is a mostly horizontal
	/// gesture that is passed on to the inventory scroll view.
	/// </summary>
	enum EDraggingMode{
		NONE,
		ADDING,
		MOVING,
		DRAGGING
	}
	
	/// <summary>
	/// Normal allows free editing. TeachInstallRoom and TeachAccept are tutorial states, and
	/// IsTutorialRunning is true for both of them.
	/// </summary>
	enum EMode
	{
		Normal,
		TeachInstallRoom,
		TeachAccept
	}

	public NewHangarUI hangarUI;
	public GameObject endButtonsRoot;
	public GameObject acceptBtn;
	public GameObject flipBtn;
	public UILabel flipLabel;
	public GameObject anchor;
	public GameObject currentLoadedRoomsRoot;
	public GameObject roomButtonPrefab;
	
	/// <summary>
	/// One reusable button, created in Start under addingRoomPanel, that follows the pointer while
	/// a room is being added or moved and is hidden again on release.
	/// </summary>
	private RoomButton addingButton;
	private Vector3 addingButtonOrigin;
	private RoomData addingRoomData;

	/// <summary>
	/// One entry per slot widget made in SetShip, in SlotView order. Each entry stores slotIndex
	/// (its position in currentShipView.slots) and roomIndex (its position in currentShip.rooms).
	/// </summary>
	private List<EditShipSlot> editShipSlots = new List<EditShipSlot>();
	
	public GameObject roomsInventoryAnchor;
	public RoomsInventoryView roomInventory;

	public GameObject shipInfoAnchor;
	public GameObject shipInfoPrefab;
	[HideInInspector]
	public HangarShipInfo shipInfo;

	/// <summary>
	/// Set only by the T key in Update. When true, Use3DTouch returns true without reading touch
	/// pressure.
	/// </summary>
	private bool Force3DTouch {
		get;
		set;
	}

	public OnDoneEditing onDoneEditing;
	
	private ShipView currentShipView;
	private ShipData currentShip;
	/// <summary>
	/// Room data made from the "empty_001" sku in Start and passed to the inventory's ViewNormal
	/// when the ship is set up.
	/// </summary>
	private RoomData emptyAttackData;
	private GameObject draggingObject;
	private RoomButton draggingButton;
	private EDraggingMode dragMode;
	private Camera uiCamera;

	public GameObject editShipSlotPrefab;
	
	/// <summary>
	/// A single event object reused every time: it is dispatched after each room installation and
	/// again on accept, and its ship field is refreshed in SetShip and OnAcceptButton.
	/// </summary>
	private ShipSlotSelected slotSelectedEvent;

	public UIDragScrollView scrollView;

	private PopInfoRoom infoPopup;
	private UIPanel parentPanel;

	public GameObject addingRoomPanel;

	public AudioClip removeRoomSound;
	public List<AudioClip> installRoomSounds = new List<AudioClip>();

	public bool roomsFlipped;

	public GameObject editShipParticle;

	/// <summary>
	/// Room whose presentation popup is currently queued; OnRoomPresentationClosed reads it to
	/// store the shown flag.
	/// </summary>
	private RoomData roomPresented;
	public GameObject shipEditCam;
	private GameObject darkener;
	private TweenAlpha darkenerTween;

	/// <summary>
	/// Counter state for the power label animation: shipPowerSource is the value counted from,
	/// shipPowerTarget the value counted to, and shipPowerCount the step already reached, at most 5
	/// steps.
	/// </summary>
	private int shipPowerCount;
	private int shipPowerSource;
	private int shipPowerTarget;
	private TweenScale powerShipTweenScale;

	public bool isMoveIn;
	
	private EMode mode;

	/// <summary>
	/// Target of the TeachInstallRoom tutorial. Either the sku or the category is set, the sku
	/// takes priority, and the inventory button found for it is cached in
	/// teachToInstallInventoryRoomButton.
	/// </summary>
	private RoomData.ERoomCategory teachToInstallInventoryCategory;
	private string teachToInstallRoomSku;
	private RoomButton teachToInstallInventoryRoomButton;

	/// <summary>
	/// State of the tap shortcut menu. roomButtonShortCutState 0 grows the lines, 1 pops the
	/// options in, and 2 or higher is idle; the timer restarts at 0 at each state change.
	/// </summary>
	private bool roomButtonShowingShortCutsIsFromShip;
	private RoomButton roomButtonShowingShortCuts;
	private RoomData roomButtonShotCutsSelected;
	private int roomButtonShortCutState;
	private float roomButtonShortCutTimer;


	/// <summary>
	/// roomsFlipped starts as true. The darkener is created only when the config asks for a dark
	/// background, starts hidden, and is shown by MoveIn.
	/// </summary>
	private void Awake() {
		this.roomsFlipped = true;
		if (InstanceManager.Config.UseDarkBackgroundInEditShip () && this.darkener == null) {
			 GameObject darkenerPrefab = Resources.Load<GameObject> ("Prefabs/UI/Darkener");
			this.darkener = GameObject.Instantiate (darkenerPrefab) as GameObject;
			this.darkenerTween = this.darkener.GetComponentInChildren<TweenAlpha> ();
			this.darkener.SetActive (false);
		}
	}

	void Start () {
		// mode still holds its default of Normal here, so SetMode has nothing to tear down and
		// only hides the tutorial arrow.
		ClearMode();

		// Parks the panel 1024 units below its place and gives the accept button zero scale, so
		// the tweens in MoveInCheck can slide the panel and grow the button into view.
		this.anchor.transform.localPosition = Vector3.down * 1024;
		this.endButtonsRoot.SetActive (false);
		this.acceptBtn.transform.localScale = Vector3.zero;
		this.roomsInventoryAnchor.SetActive (false);

		if(uiCamera == null){
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
		this.emptyAttackData = RoomData.CreateRoomData ("empty_001");

		this.slotSelectedEvent = new ShipSlotSelected ();

		parentPanel = NGUITools.FindInParents <UIPanel> (transform);
		
		EventManager.Instance.AddEventListener (EventManager.EventName.PopupClosed, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.HangarBackFromEdit, this);

		// The shared drag button is given a minimum view depth of 10 so it draws above the slot
		// and inventory buttons it passes over.
		GameObject go = NGUITools.AddChild (this.addingRoomPanel, this.roomButtonPrefab);
		this.addingButton = go.GetComponent<RoomButton>();
		this.addingButton.SetMode (RoomButton.EButtonMode.EDIT);
		this.addingButton.SetMinViewDepth (10);
		go.SetActive (false);
	}

	void OnDestroy() {
		// Listeners are removed only if the EventManager still exists when this object is
		// destroyed.
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener (EventManager.EventName.PopupClosed, this);
			EventManager.Instance.RemoveEventListener (EventManager.EventName.HangarBackFromEdit, this);
		}
		
		
		this.hangarUI = null; 
		this.endButtonsRoot = null; 
		this.acceptBtn = null; 
		this.flipBtn = null; 
		this.flipLabel = null; 
		this.anchor = null; 
		this.currentLoadedRoomsRoot = null; 
		this.roomButtonPrefab = null; 
		this.addingButton = null; 
		this.addingRoomData = null; 
		this.roomsInventoryAnchor = null; 
		this.roomInventory = null; 
		this.currentShipView = null; 
		this.currentShip = null; 
		this.emptyAttackData = null; 
		this.draggingObject = null; 
		this.draggingButton = null; 
		this.uiCamera = null; 
		this.editShipSlotPrefab = null; 
		this.editShipSlots = null; 
		this.slotSelectedEvent = null; 
		this.scrollView = null; 
		this.infoPopup = null; 
		this.parentPanel = null;
		this.addingRoomPanel = null; 
		this.installRoomSounds = null; 
		this.removeRoomSound = null; 
		this.editShipParticle = null; 
		this.teachToInstallInventoryRoomButton = null; 
		this.roomPresented = null; 
	}
	
	void Update () {
		// Keyboard shortcuts: M starts the Mkt_PlayAnim coroutine, and T toggles Force3DTouch.
		if (InstanceManager.Config.UseKeyboard()) {
			if(Input.GetKeyUp(KeyCode.M)) {
				StartCoroutine(Mkt_PlayAnim());
			}
			else if(Input.GetKeyUp(KeyCode.T)) {
				Force3DTouch = !Force3DTouch;
			}
		}

		// Only ADDING and MOVING move the dragged object here. A DRAGGING gesture is handled by
		// the scroll view, and NONE has nothing to move.
		if(draggingObject != null && uiCamera != null)
		{
			// The position is passed to ViewportToWorldPoint, so it is read as a viewport
			// coordinate of the UI camera.
			Vector3 position = MyUtils.GetMousePosition();
			
			switch(dragMode)
			{
				case EDraggingMode.MOVING:
					UpdateMovingRoom(position);
					break;
				case EDraggingMode.ADDING:
					
					UpdateAddingRoom(position);
					break;
			}
		}

		if (InstanceManager.Config.UseDarkBackgroundInEditShip ()) {
			// The edit camera copies the main camera's position and rotation every frame, so the
			// ship layers it draws stay aligned with the rest of the scene.
			if (this.shipEditCam != null) {
				this.shipEditCam.transform.position = Camera.main.transform.position;
				this.shipEditCam.transform.rotation = Camera.main.transform.rotation;
			}
		}

		RoomButtonShortCut_Update();

		// Counts the label from source to target in at most 5 steps, each step starting when the
		// previous pop tween ends. Example: 100 to 130 gives dif 30 and totalCount 5, and the
		// label shows 100, 106, 112, 118, 124, 130. Once shipPowerCount passes totalCount the
		// label stops changing until the next install resets the counter. Integer division
		// truncates, so 100 to 98 gives totalCount 2 and shows 100, 99, 98.
		if (this.shipPowerSource != this.shipPowerTarget) {
			int dif = this.shipPowerTarget - this.shipPowerSource;
			int totalCount = Mathf.Min (5, Mathf.Abs (dif));
			if (totalCount > 0 && this.shipPowerCount <= totalCount) {
				// The value is computed from the step reached before this frame's increment, so
				// the first frame shows the source value and the last step shows the exact target.
				int value = this.shipPowerSource + dif * this.shipPowerCount / totalCount;
				if (this.shipInfo != null) {
					UILabel label = this.shipInfo.powerValue;
					if (this.powerShipTweenScale == null || !this.powerShipTweenScale.isActiveAndEnabled) {
						this.shipPowerCount ++;
						label.transform.localScale = new Vector2(1.75f, 2.25f);
						this.powerShipTweenScale = TweenScale.Begin(label.gameObject, .15f, new Vector2(1f, 1f));
					}
					label.text = value.ToString();
				}
			}
		}
	}

	/// <summary>
	/// Moves the hidden ship button and the visible drag copy together. On release the ship button
	/// snaps back to local zero under its slot, and no room data changes.
	/// </summary>
	void UpdateMovingRoom( Vector3 pos, bool finishMovement = false)
	{
		this.draggingObject.transform.position = uiCamera.ViewportToWorldPoint(pos);

		this.addingButton.transform.position = this.draggingObject.transform.position;
		this.addingButton.SetViewMode (RoomButton.EButtonViewMode.EDIT_SELECTED);

		if(finishMovement)
		{
			this.draggingObject.transform.localPosition = Vector3.zero;
		}
	}

	/// <summary>
	/// Called every frame while a room is being added, then once with finishMovement true on
	/// release. Each frame it first resets slot highlights through ShowChangeRoomOptions, then
	/// highlights the overlapping slot closest to the dragged copy.
	/// </summary>
	void UpdateAddingRoom( Vector3 pos, bool finishMovement = false)
	{
		this.draggingObject.transform.position = uiCamera.ViewportToWorldPoint(pos);

		ShowChangeRoomOptions ();

		EditShipSlot slot = FindClosestShipSlot (this.draggingObject);
		if (slot != null) {
			RoomButton otherButton = slot.asignedButton;
			// Outside the tutorial a slot is a valid target only if its room has the same category
			// as the dragged room. In the tutorial, any slot that is not EDIT_DISABLED is valid,
			// and PrepareShipForTeachInstallRoom leaves only the target slot enabled.
			bool isOfDesiredCategory = otherButton != null;
			if (isOfDesiredCategory) {
				if(IsTutorialRunning())
				{
					isOfDesiredCategory = otherButton.currentViewMode != RoomButton.EButtonViewMode.EDIT_DISABLED;
				}
				else
				{
					isOfDesiredCategory = otherButton.data.category == this.addingRoomData.category;
				}
			}

			if (isOfDesiredCategory) {
				otherButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);

				if(finishMovement)
				{
					// A room dropped over no valid slot never reaches this point, so it stays in
					// the inventory. Otherwise the dragged room leaves the inventory, and a fresh
					// RoomData is built from its sku to be installed.
					this.roomInventory.RemoveRoom(this.addingRoomData);
					InstanceManager.MyUserData.inventoryData.exclamationMark.RemoveItem(this.addingRoomData.sku);
					RoomData toInstall = RoomData.CreateRoomData(this.addingRoomData.sku);

					// An empty slot has nothing to give back, and a real room that is replaced
					// goes back into the inventory.
					if(!otherButton.data.IsEmpty())
					{
						this.roomInventory.AddRoom(otherButton.data);
					}

					this.currentShipView.Disassemble(otherButton.data);

					InstanceManager.AudioManager.PlayClipAtPoint(removeRoomSound, Vector3.zero, 1);

					if(this.editShipParticle != null)
					{
						GameObject particle = Instantiate(this.editShipParticle) as GameObject;
						SlotView roomSlotView = this.currentShipView.slots [slot.slotIndex];
						particle.transform.parent = roomSlotView.gameObject.transform;
						particle.transform.localPosition = Vector3.zero;
						particle.transform.localRotation = Quaternion.identity;
						// Defense slots face the other way, so their particle is turned 180
						// degrees around the world Y axis.
						if(slot.category == RoomData.ERoomCategory.DEFENSE) particle.transform.Rotate(0,180,0,Space.World);
					}

					
					this.currentShipView.Assemble(toInstall, slot.slotIndex, slot.roomIndex);

					// installRoomSounds must hold at least one clip; the integer form of
					// Random.Range excludes its upper bound, so any clip can be picked.
					InstanceManager.AudioManager.PlayClipAtPoint(installRoomSounds[Random.Range(0, installRoomSounds.Count)], Vector3.zero, 1);
					otherButton.SetRoomData(toInstall);
					// Removing the handler before adding it leaves exactly one click handler.
					// CreateRoomButton hooks clicks only for non-empty rooms, so a slot that
					// started empty gets its first handler here.
					UIEventListener.Get(otherButton.gameObject).onClick -= OnRoomButton;
					UIEventListener.Get(otherButton.gameObject).onClick += OnRoomButton;
					
					// The drag hint stays visible only while the slot holds an empty room.
					if(otherButton.dragHere != null)
					{
						otherButton.dragHere.gameObject.SetActive(toInstall.IsEmpty());
					}

					if(IsTutorialRunning())
					{
						this.hangarUI.AdvanceCurrentTutorialStep();
					}
					InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.DragRoom );
					
					//dispatch event for challenges
					EventManager.Instance.DispatchEvent(this.slotSelectedEvent);
					// The inventory button positions are refreshed for both values of the flag
					// after a room has been added and removed.
					roomInventory.UpdateButtonsPos(true);
					roomInventory.UpdateButtonsPos(false);

					// The presentation popup is queued only while the flow manager allows
					// presentations and the room's PlayerPrefs flag is still 0.
					if (InstanceManager.FlowManager.IsRoomPresentationEnabled () && PlayerPrefs.GetInt (EditShipUI.KEY_ROOM_PRESENTATION + toInstall.definition.Get ("name"), 0) == 0) {
						// show room info
						this.roomPresented = toInstall;
						PopupItemPresentation poup = InstanceManager.PopupFactory.GetPopupRoomPresentation (this.roomPresented);
						if (poup != null) {
							poup.onClosed += this.OnRoomPresentationClosed;
							InstanceManager.PopupManager.EnqueuePopup (poup);
						}

					}

					// Restarts the power counter from the previous target toward the ship's new
					// power, which Update then animates.
					this.shipPowerSource = this.shipPowerTarget;
					this.shipPowerTarget = this.currentShip.GetShipPower();
					this.shipPowerCount = 0;
				}
			}
		}
	}

	/// <summary>
	/// Unsubscribes from the popup and stores 1 under the presentation key, so this room is not
	/// presented again.
	/// </summary>
	void OnRoomPresentationClosed(Popup p)
	{
		if (p != null) {
			p.onClosed -= this.OnRoomPresentationClosed;
		}
		if (this.roomPresented != null) {
			PlayerPrefs.SetInt (EditShipUI.KEY_ROOM_PRESENTATION + this.roomPresented.definition.Get ("name"), 1);
		}
	}

	/// <summary>
	/// Returns the slot whose assigned button's collider overlaps the dragged object's collider and
	/// whose centre is nearest. Slots that don't overlap keep a distance of MaxValue, which is
	/// never less than minDist, so the method returns null when nothing overlaps. On equal
	/// distances the earlier slot wins because the comparison is strict.
	/// </summary>
	EditShipSlot FindClosestShipSlot(GameObject dragging)
	{
		float minDist = float.MaxValue;
		EditShipSlot closestSlot = null;

		int size = editShipSlots.Count;
		for (int e = 0; e < size; e++) {
			EditShipSlot item = editShipSlots[e];
			float dist = float.MaxValue;
			if(item.asignedButton != null)
			{							
				if(dragging.GetComponent<Collider>().bounds.Intersects(item.asignedButton.GetComponent<Collider>().bounds))
				{
					dist = Vector3.Distance(dragging.transform.position, item.asignedButton.transform.position);
				}
			}

			if(dist < minDist)
			{
				minDist = dist;
				closestSlot = item;
			}
		}

		return closestSlot;
	}

	/// <summary>
	/// Rebuilds the slot widgets and room buttons from the current ship and its view. Destroy runs
	/// at the end of the frame, but the list is cleared at once, so old children are never touched
	/// again.
	/// </summary>
	public void SetShip()
	{
		foreach (Transform child in this.currentLoadedRoomsRoot.transform)
		{
			Destroy(child.gameObject);
		}
		
		this.editShipSlots.Clear ();

		this.currentShipView = hangarUI.shipTemplate.GetComponentInChildren<ShipView> ();
		this.currentShip = InstanceManager.MyUserData.currentShip;

		if (this.shipInfo == null) {
			GameObject sI = NGUITools.AddChild(this.shipInfoAnchor, this.shipInfoPrefab);
			this.shipInfo = sI.GetComponent<HangarShipInfo>();
		}

		if (this.shipInfo != null) {
			this.shipInfo.SetShip (this.currentShip, -1);
		}
		
		// SlotViews are taken in order until the ship's attack and defense limits are reached, and
		// slots of any other type are skipped. Example: four attack SlotViews with maxAttackRooms
		// 2 give widgets for the first two only, keeping their indices into currentShipView.slots.
		int slotsCount = currentShipView.slots.Count;
		int attackCount = 0;
		int defenseCount = 0;
		for (int i = 0; i < slotsCount; i++)
		{
			SlotView slot = currentShipView.slots [i];
			RoomData.ERoomCategory category = RoomData.ERoomCategory.NONE;
			if (slot.slotType == SlotView.ESlotType.ATTACK) {
				if(attackCount >= this.currentShip.maxAttackRooms) continue;
				attackCount ++;
				category = RoomData.ERoomCategory.ATTACK;
			} else if (slot.slotType == SlotView.ESlotType.DEFENSE) {
				if(defenseCount >= this.currentShip.maxDefenseRooms) continue;
				defenseCount ++;
				category = RoomData.ERoomCategory.DEFENSE;
			} else continue;

			GameObject go = NGUITools.AddChild(this.currentLoadedRoomsRoot, this.editShipSlotPrefab);
			EditShipSlot editShipSlot = go.GetComponent<EditShipSlot> ();
		
			editShipSlot.category = category;
			editShipSlot.SetCategory (category);
			editShipSlot.slotIndex = i;

			this.editShipSlots.Add (editShipSlot);

			Follow3D follow = go.GetComponent<Follow3D>();
			// Follow3D is given the SlotView's transform, so the widget follows that 3D slot.
			follow.follow = slot.transform;
		}

		// Rooms are read from index 1, so rooms[0] never gets a slot. Each later room takes the
		// first free widget of its category, and its roomIndex is stored for Assemble and
		// GetEditShipSlot.
		slotsCount = this.currentShip.rooms.Count;
		for (int r = 1; r < slotsCount; r++) {
			bool done = false;
			for(int i = 0; i < this.editShipSlots.Count && !done; ++i)
			{
				EditShipSlot esp = this.editShipSlots[i];
				if(esp.asignedButton == null && esp.category == this.currentShip.rooms[r].category)
				{
					RoomButton rb = CreateRoomButton(this.currentShip.rooms[r], esp.buttonRoot);
					rb.ShowUpgradeDots();
					esp.SetAssignedRoombutton (rb);
					esp.roomIndex = r;
					done = true;
				}
			}
			if(!done)
			{
				Debug.LogError("Something went wrong asigning edit ship slots");
			}
		}

		this.addingButton.gameObject.SetActive (false);
		roomInventory.SetReferenceShip (this.currentShip);
		roomInventory.RefreshRooms ();
		// The inventory opens on the page that GetPageByShipLevel picks for the ship's level.
		roomInventory.SetPage (roomInventory.GetPageByShipLevel (this.currentShip.level));
		roomInventory.ViewNormal (this.emptyAttackData);

		this.slotSelectedEvent.ship = this.currentShip;
		roomInventory.SendSelectedCat();
	}

	/// <summary>
	/// Builds a slot button in edit mode with the current flip state. Clicks are hooked only for
	/// non-empty rooms, and the back reference lets the button call into this screen.
	/// </summary>
	RoomButton CreateRoomButton(RoomData roomData, GameObject parent)
	{
		GameObject go = NGUITools.AddChild(parent, this.roomButtonPrefab);
		
		RoomButton button = go.GetComponent<RoomButton> ();
		button.SetRoomData (roomData);
		button.SetMode (RoomButton.EButtonMode.EDIT);
		button.SetViewMode (RoomButton.EButtonViewMode.EDIT_NORMAL);
		button.SetFlip (this.roomsFlipped);
		
		if (!roomData.IsEmpty ()) {
			UIEventListener.Get (go).onClick += OnRoomButton;
		}

		if (button.dragHere != null) {
			button.dragHere.gameObject.SetActive(roomData.IsEmpty());
		}

		button.editShipUI = this;

		return button;
	}

	/// <summary>
	/// Unlike CreateRoomButton, this always hooks clicks, does not set the flip state and sets no
	/// back reference.
	/// </summary>
	RoomButton CreateEmptyButton(RoomData roomData, GameObject parent)
	{
		GameObject go = NGUITools.AddChild(parent, this.roomButtonPrefab);
		
		UIEventListener.Get (go).onClick += OnRoomButton;
		
		RoomButton button = go.GetComponent<RoomButton> ();
		button.SetRoomData (roomData);
		button.SetMode (RoomButton.EButtonMode.EDIT);
		button.SetViewMode (RoomButton.EButtonViewMode.EDIT_NORMAL);

		return button;
	}

	/// <summary>
	/// Returns null for null data; otherwise the room's weapon decides whether a piercing slot is
	/// wanted.
	/// </summary>
	private RoomButton GetRoomSlotToInstallInForRoomData (RoomData roomData){
		bool hasPiercing = false;
		RoomButton slotToInstall = null;
		if (roomData != null) {
			//check if needs piercing cannon
			if(roomData.weapon != null)
			{				
				hasPiercing = roomData.weapon.piercing;
			}
			//search for an empty room of the same category
			slotToInstall = this.GetRoomSlotToInstallIn(roomData.category, hasPiercing);
		}
		return slotToInstall;
	}

	/// <summary>
	/// Searches every RoomButton under the loaded rooms root, inactive ones included, in three
	/// passes. First it takes the first empty room of the category, whatever its piercing. Next it
	/// takes the first room of the category, and for attack its weapon must exist and match the
	/// piercing. Last, for attack only, it takes any room of the category. Example: for a piercing
	/// room with no empty attack slot and attack slots [non-piercing, piercing], the second pass
	/// returns the second.
	/// </summary>
	private RoomButton GetRoomSlotToInstallIn (RoomData.ERoomCategory roomCategory, bool hasPiercing)
	{
		RoomButton slotToInstallIn = null;
		if (this.currentLoadedRoomsRoot != null) {
			RoomButton[] rbArr = this.currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton> (true);
			if (rbArr != null) {
				int arrAmount = rbArr.Length;
				RoomData rbData;
				//search for an empty room of the same category
				for (int i=0; i<arrAmount && slotToInstallIn == null; i++) {
					rbData = rbArr[i].data;
					if (rbData != null && rbData.IsEmpty() && rbData.category == roomCategory) {
						slotToInstallIn = rbArr[i];
					}
				}
				//if there are no empty rooms, then search for a slot for the same category
				if (slotToInstallIn == null && arrAmount > 0) {
					bool isAttack = roomCategory == RoomData.ERoomCategory.ATTACK;
					bool condition;
					//if the category matches and we need piercing attack room then use the first room that matches
					for (int i=0; i<arrAmount && slotToInstallIn == null; i++) {
						rbData = rbArr[i].data;
						condition = rbData != null && rbData.category == roomCategory;
						if (condition && isAttack) condition = rbData.weapon != null && rbData.weapon.piercing == hasPiercing;					
						if (condition) {
							slotToInstallIn = rbArr[i];
						}			
					}
					//if no room matches the piercing requierement then to anything that is a attack room
					if (slotToInstallIn == null && isAttack) {
						for (int i=0; i<arrAmount && slotToInstallIn == null; i++) {
							rbData = rbArr[i].data;
							condition = rbData != null && rbData.category == roomCategory;					
							if (condition) {
								slotToInstallIn = rbArr[i];
							}			
						}
						
					}
				}
			}
		}
		return slotToInstallIn;
	}
	
	/// <summary>
	/// isMoveIn stays true until OnMoveInDone runs at the end of the slide tween.
	/// </summary>
	public void MoveIn()
	{
		this.isMoveIn = true;
		StartCoroutine (this.MoveInCheck ());
	}

	/// <summary>
	/// Polls every frame until the hangar's selected ship has loaded, so it waits at least one
	/// frame even when the ship is already loaded. SetShip therefore runs only on a loaded ship
	/// view.
	/// </summary>
	IEnumerator MoveInCheck () {
		bool loaded = false;
		while (!loaded) {
			loaded = this.hangarUI.IsLastSelectedShipLoaded ();
			yield return null;
		}
		this.SetShip ();
		this.endButtonsRoot.SetActive (true);

		this.anchor.SetActive (true);

		TweenPosition tp = TweenPosition.Begin (this.anchor, IN_DURATION, Vector3.zero);
		// Begin may return a tweener already on the object, so callbacks left by an earlier MoveIn
		// or MoveOut are cleared before the one-shot callback is added.
		if(tp.onFinished != null) tp.onFinished.Clear();
		EventDelegate.Add (tp.onFinished, delegate() 
		{
			OnMoveInDone ();
		}, true);

		this.roomsInventoryAnchor.SetActive (true);
		
		// In the tutorial, the ship set up just now lets the teach target be found. Otherwise the
		// Defense tab is chosen only when there are no attack rooms but some defense rooms, Attack
		// when both are empty, and the current tab is kept in every other case.
		if (this.mode == EMode.TeachInstallRoom) {
			PrepareShipForTeachInstallRoom();
		}
		else{
			int attackRooms = roomInventory.GetRoomsAmountInCategory(RoomData.ERoomCategory.ATTACK);
			int defenseRooms = roomInventory.GetRoomsAmountInCategory(RoomData.ERoomCategory.DEFENSE);
			if(attackRooms == 0 && defenseRooms > 0)
			{
				roomInventory.SetCategoryTab(RoomData.ERoomCategory.DEFENSE);
			}
			else if (defenseRooms == 0 && attackRooms == 0)
			{
				roomInventory.SetCategoryTab(RoomData.ERoomCategory.ATTACK);
			}
		}
		
		// The inventory shrinks from three times its size to normal in half of IN_DURATION. The
		// accept button grows from the zero scale set in Start after the same delay.
		TweenScale ts = TweenScale.Begin (this.roomsInventoryAnchor, IN_DURATION/2f, Vector3.one);
		ts.from = Vector3.one * 3f;
		
		this.acceptBtn.SetActive (true);
		ts = TweenScale.Begin (this.acceptBtn, IN_DURATION/2f, Vector3.one);
		ts.delay = IN_DURATION/2f;
				
		ExclamationMarkController.editShipIsVisible = true;

		ChangeShipCamera ();

		if (this.darkener != null) {
			darkener.SetActive (true);
			if(this.darkenerTween != null) this.darkenerTween.PlayForward();
		}
	}

	/// <summary>
	/// In TeachInstallRoom, the finger loop starts after a delay of IN_DURATION. The slot buttons
	/// are shown only now and have the current flip state applied.
	/// </summary>
	void OnMoveInDone()
	{
		if (mode == EMode.TeachInstallRoom) {
			ShowFingerFromInventoryToSlot(IN_DURATION);
		}
		this.currentLoadedRoomsRoot.SetActive (true);
		this.RefreshShipRooms ();
		this.isMoveIn = false;
	}

	/// <summary>
	/// Runs only with the dark background and an edit camera. It removes the Ship, ShipRoom and
	/// Darkener layers from the main camera's culling mask, so the main camera no longer draws
	/// them, and sets the UI camera's depth to 2.
	/// </summary>
	void ChangeShipCamera()
	{
		//Change to my Camera
		if (InstanceManager.Config.UseDarkBackgroundInEditShip () && this.shipEditCam != null) {
			this.shipEditCam.SetActive (true);
			Camera cam = Camera.main;
			if (cam != null) {
				int index = LayerMask.NameToLayer("Ship");
				cam.cullingMask &= ~(1 << index);
				
				index = LayerMask.NameToLayer("ShipRoom");
				cam.cullingMask &= ~(1 << index);

				index = LayerMask.NameToLayer("Darkener");
				cam.cullingMask &= ~(1 << index);
			}
			GameObject uiroot = GameObject.Find("UI Root");
			if (uiroot != null) {
				Camera rendercam = uiroot.GetComponentInChildren<Camera>();
				rendercam.depth = 2;
			}

			// The edit camera starts with the main camera's position, rotation and field of view,
			// and Update keeps the position and rotation in step afterwards.
			if (cam != null) {
				this.shipEditCam.transform.position = cam.transform.position;
				this.shipEditCam.transform.rotation = cam.transform.rotation;
				Camera shipCam = this.shipEditCam.GetComponent<Camera>();
				shipCam.fieldOfView = Camera.main.fieldOfView;
			}
		}
	}

	/// <summary>
	/// Slot buttons are hidden at once, before the slide-out ends. The darkener fades out here and
	/// is deactivated in OnMoveOutDone.
	/// </summary>
	public void MoveOut()
	{
		EventManager.Instance.DispatchEvent (EventManager.EventName.UIShowTop);

		TweenPosition tp = TweenPosition.Begin (this.anchor, IN_DURATION, Vector3.down * 1024);
		if(tp.onFinished != null) tp.onFinished.Clear();
		this.currentLoadedRoomsRoot.SetActive (false);
		EventDelegate.Add (tp.onFinished, delegate() 
		                   {
			OnMoveOutDone ();
		}, true);
		if (this.darkener != null && this.darkenerTween != null) {
			 this.darkenerTween.PlayReverse ();
		}
	}

	/// <summary>
	/// Deactivates the edit camera and adds the Ship and ShipRoom layers back to the main camera's
	/// culling mask.
	/// </summary>
	void OnMoveOutDone()
	{
		this.anchor.SetActive (false);
		
		if (this.shipEditCam != null) {
			this.shipEditCam.SetActive (false);
			Camera cam = Camera.main;
			if (cam != null) {
				int index = LayerMask.NameToLayer ("Ship");
				cam.cullingMask |= (1 << index);
				
				index = LayerMask.NameToLayer ("ShipRoom");
				cam.cullingMask |= (1 << index);
			}
			if (this.darkener != null) {
				this.darkener.SetActive (false);
			}
		}
	}

	/// <summary>
	/// Also runs when HangarBackFromEdit arrives. Any open shortcut menu is closed and any room
	/// still held is dropped, so a pending install happens before the ship is saved.
	/// </summary>
	void OnAcceptButton()
	{
		RoomButtonShortCut_Clean();
		DropDraggingObject ();
		
		InstanceManager.RequestNetwork.SaveEditShip (this.currentShip);
		
		this.slotSelectedEvent.ship = this.currentShip;
		EventManager.Instance.DispatchEvent(this.slotSelectedEvent);

		if (this.mode == EMode.TeachAccept) {
			// Accepting ends the TeachAccept tutorial step, which hides the arrow and enables the
			// widgets again.
			this.SetMode(EMode.Normal);
		}
		
		if(onDoneEditing != null)
		{
			onDoneEditing();
		}

		InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.InstallRoom );

		//Clear all new items in the inventory
		InstanceManager.MyUserData.inventoryData.exclamationMark.ResetNewItemsList();
	}
	
	/// <summary>
	/// A MOVING drag is released and snaps back. Any other held object is treated as ADDING and
	/// released, so it is installed if it is over a valid slot.
	/// </summary>
	public void DropDraggingObject()
	{
		if(this.dragMode == EDraggingMode.MOVING)
		{
			OnPressRoomButton(null, false);
		}
		else if(this.draggingObject != null)
		{
			this.dragMode = EDraggingMode.ADDING;
			OnPressRoomButtonFromInventory(null, false);
		}
	}

	/// <summary>
	/// Flips every inventory and ship button and switches the flip button's label between two text
	/// ids.
	/// </summary>
	void OnFlipRooms()
	{
		roomsFlipped = !roomsFlipped;

		RoomButton[] rbs = roomInventory.GetRoomButtons().ToArray();
		foreach(RoomButton rb in rbs)
		{
			rb.FlipRoom(roomsFlipped);
		}
		
		rbs = currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton>();
		foreach(RoomButton rb in rbs) {
			rb.FlipRoom (this.roomsFlipped);
		}

		if(roomsFlipped) {
			flipLabel.Tid = "TID_GEN_ROOM_STATS";
		} else {
			flipLabel.Tid = "TID_GEN_ROOM_POWER";
		}
	}

	/// <summary>
	/// Reapplies the flip state to active slot buttons only, because the search leaves out inactive
	/// children.
	/// </summary>
	public void RefreshShipRooms()
	{
		RoomButton[] rbs = this.currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton> ();
		foreach(RoomButton rb in rbs) {
			rb.SetFlip (this.roomsFlipped);
		}
	}

	/// <summary>
	/// Takes the first room with this sku out of the ship view only. Buttons and inventory are left
	/// as they are, and an error is logged if no room matches.
	/// </summary>
	void ForceRemove(string sku)
	{
		for (int i = 0; i < this.currentShip.rooms.Count; i++) {
			if (this.currentShip.rooms [i].sku == sku) {
				this.currentShipView.Disassemble (this.currentShip.rooms [i]);
				return;
			}
		}
		Debug.LogError ("Force Remove Didn't work");
	}

	/// <summary>
	/// Starts a MOVING drag of a ship button unless the tutorial is running or another drag is
	/// active. The real button is made invisible and the shared drag button shows its data in its
	/// place.
	/// </summary>
	public void OnDragRoomButton(GameObject go, Vector2 drag)
	{
		if(!IsTutorialRunning() && this.draggingObject == null)
		{			
			RoomButton button = go.GetComponent<RoomButton>();
			
			if(button.currentViewMode == RoomButton.EButtonViewMode.EDIT_DISABLED)
			{
				return;
			}
			
			this.dragMode = EDraggingMode.MOVING;
			this.draggingObject = go;
			this.draggingButton = this.draggingObject.GetComponent<RoomButton>();
			this.draggingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_INVISIBLE);
			this.addingButton.SetRoomData (this.draggingButton.data);
			this.addingButton.SetViewMode (RoomButton.EButtonViewMode.EDIT_SELECTED);
			this.addingButton.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// Ends a MOVING drag when the press is released; presses in other modes are ignored here.
	/// </summary>
	public void OnPressRoomButton(GameObject go, bool press)
	{
		if(this.dragMode == EDraggingMode.MOVING && !press) {
			DropDraggingLoadedRoom();
			this.dragMode = EDraggingMode.NONE;
		}
	}
	
	void DropDraggingLoadedRoom()
	{
		if(this.draggingObject != null)
		{
			Vector3 position = MyUtils.GetMousePosition();
			
			this.draggingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
			this.addingButton.gameObject.SetActive(false);

			UpdateMovingRoom(position, true);

			this.draggingObject = null;
		}
	}

	/// <summary>
	/// Decides what a drag that starts on an inventory button means. If the gesture is already
	/// scrolling, or the drag direction is within about 18 degrees of horizontal (|normalized x|
	/// &gt; 0.95), it is sent to the scroll view. Example: a drag of (10, 2) gives x about 0.98 and
	/// scrolls, while (3, 5) gives about 0.51 and picks up the room.
	/// </summary>
	public void OnDragRoomButtonFromInventory(GameObject go, Vector2 drag)
	{
		RoomButton button = go.GetComponent<RoomButton>();
		if(this.draggingObject == null)
		{
			if(this.dragMode == EDraggingMode.DRAGGING || Mathf.Abs(drag.normalized.x) > 0.95f)
			{			
				if(this.dragMode != EDraggingMode.DRAGGING)
				{
					// The first forwarded drag is preceded by a press, so the scroll view starts a
					// scroll of its own.
					this.scrollView.SendMessage("OnPress", true);
				}
				this.scrollView.SendMessage("OnDrag", drag);
				
				this.dragMode = EDraggingMode.DRAGGING;
			}
			else
			{
				if(button.currentViewMode == RoomButton.EButtonViewMode.EDIT_DISABLED)
				{
					return;
				}
				InstanceManager.MyUserData.inventoryData.exclamationMark.RemoveItem(button.data.sku);
				this.dragMode = EDraggingMode.ADDING;
				// The shared drag button becomes the dragged object and carries this room's data.
				// Later drags skip this branch because draggingObject is set, and Update moves it
				// from now on.
				this.draggingObject = this.addingButton.gameObject;
				this.addingRoomData = button.data;
				this.addingButton.SetRoomData(this.addingRoomData);
				this.addingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
				this.addingButton.gameObject.SetActive(true);
				this.roomInventory.ViewAdding(this.addingRoomData);

				ShowChangeRoomOptions();
				if(mode == EMode.TeachInstallRoom && teachToInstallInventoryRoomButton != null) {
					RoomButton slotToInstall = GetRoomSlotToInstallInForRoomData(teachToInstallInventoryRoomButton.data);
					if(slotToInstall != null) {
						UISceneController UIController = UISceneController.Instance;
						if(UIController != null) {
							//reset the finger so it doesnt get out of the tween loop
							ResetFingerFade();
							// In the tutorial the finger is sent from where it is to the target
							// slot. If it is tweening, it takes the tween's remaining time.
							// Example: factor 0.4 with a 1 s tween gives 0.6 s.
							TweenTransform fingerTween = UIController.GetFingerTweenTransform();
							float duration = IN_DURATION;
							//if the finger was in the middle of a tween, then wait utill it is finished
							if(fingerTween != null) {
								duration = (1 - fingerTween.tweenFactor) * fingerTween.duration;
							}

							Vector3 slotPosition = slotToInstall.transform.position;
							ShowFingerFromCurrentPositionToWorldPosition(slotPosition, duration);
						}
					}
				}

				RoomButtonShortCut_Clean();
			}
		}
	}

	/// <summary>
	/// Outside the tutorial, slots of the dragged room's category are shown as normal and all the
	/// others as not useful. It reads addingRoomData, so it needs a room to be held.
	/// </summary>
	void ShowChangeRoomOptions()
	{
		if(!this.IsTutorialRunning()) {
			//Iterate Through All the Slots and Make the Normal Available
			int count = this.editShipSlots.Count;
			for (int i = 0; i < count; i++)
			{
				RoomButton rb = this.editShipSlots[i].asignedButton;
				if(rb != null)
				{
					if(rb.data.category == this.addingRoomData.category)
					{
						rb.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
					}
					else
					{
						rb.SetViewMode(RoomButton.EButtonViewMode.EDIT_NOT_USEFUL);
					}
				}
			}
		}
	}

	/// <summary>
	/// On release in ADDING, UpdateAddingRoom gets one final call so the room can be installed, and
	/// the drag button is then hidden and the drag state cleared.
	/// </summary>
	public void OnPressRoomButtonFromInventory(GameObject go, bool press)
	{
		if(this.dragMode == EDraggingMode.ADDING) {
			if(!press && this.draggingObject != null)
			{
				UpdateAddingRoom(MyUtils.GetMousePosition(), true);

				this.addingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
				this.addingButton.gameObject.SetActive(false);
				this.draggingObject = null;
				
				this.dragMode = EDraggingMode.NONE;

				// In the tutorial the whole inventory is disabled again except the taught button;
				// otherwise slot and inventory buttons return to normal view.
				if(IsTutorialRunning()) {
					// Disable Touch on inventory
					this.roomInventory.SetViewMode( RoomButton.EButtonViewMode.EDIT_DISABLED );
					if (this.teachToInstallInventoryRoomButton != null) {
						this.teachToInstallInventoryRoomButton.SetViewMode( RoomButton.EButtonViewMode.EDIT_NORMAL );
					}
				}
				else
				{
					this.LoadedRoomsViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
					this.roomInventory.ViewNormal(this.addingRoomData);
				}
				// Restarts the finger loop at once, so a failed drop is shown the way again.
				if(mode == EMode.TeachInstallRoom) {
					ShowFingerFromInventoryToSlot (0f);
				}
			}
		}
		else if(this.dragMode == EDraggingMode.DRAGGING)
		{
			this.scrollView.SendMessage("OnPress", false);
			this.dragMode = EDraggingMode.NONE;
		}
	}

	/// <summary>
	/// Slots whose button is EDIT_EMPTY keep their look, and every slot has its colour refreshed.
	/// </summary>
	void LoadedRoomsViewMode(RoomButton.EButtonViewMode mode)
	{
		int count = this.editShipSlots.Count;
		for (int i = 0; i < count; i++)
		{
			if(this.editShipSlots[i].asignedButton != null && this.editShipSlots[i].asignedButton.currentViewMode != RoomButton.EButtonViewMode.EDIT_EMPTY)
			{
				this.editShipSlots[i].asignedButton.SetViewMode(mode);
			}
			this.editShipSlots[i].UpdateColor();
		}
	}
	
	/// <summary>
	/// True when forced, or when the config enables 3D Touch and the current touch's pressure is
	/// above 1.5.
	/// </summary>
	private bool Use3DTouch () {
		bool use3DT = this.Force3DTouch;
		if (!use3DT && InstanceManager.Config.Is3DTouchEnabled () && UICamera.currentTouch != null) {
			float pressure = UICamera.currentTouch.pressure;
			if(pressure > 1.5f) {
				use3DT = true;
			}
		}
		return use3DT;
	}

	/// <summary>
	/// The first tap on a non-empty ship room opens its shortcut menu. A second tap on the same
	/// button, or a hard press, closes the menu and opens the info popup directly.
	/// </summary>
	public void OnRoomButton(GameObject go)
	{
		RoomButton rb = go.GetComponent<RoomButton> ();

		if (!rb.data.IsEmpty ()) {
			bool showShortCuts = true;
			if(roomButtonShowingShortCuts == rb) {
				showShortCuts = false;
			}
			else if(Use3DTouch()) {
				showShortCuts = false;
			}

			if(showShortCuts) {
				RoomButtonShortCut_ShowShortCuts(rb, true);
			}
			else {
				//force clean
				RoomButtonShortCut_Clean();
				OpenRoomInfoOrUpgradeRoom(rb, false);
			}
		}
	}
	
	/// <summary>
	/// Same as OnRoomButton for inventory rooms, but nothing happens during the tutorial.
	/// </summary>
	public void OnRoomButtonInventory(GameObject go)
	{
		if(!IsTutorialRunning()) {
			RoomButton rb = go.GetComponent<RoomButton> ();

			if (!rb.data.IsEmpty ()) {
				bool showShortCuts = true;
				if(roomButtonShowingShortCuts == rb) {
					showShortCuts = false;
				}
				else if(Use3DTouch()) {
					showShortCuts = false;
				}

				if(showShortCuts) {
					RoomButtonShortCut_ShowShortCuts(rb, false);
				}
				else {
					//force clean
					RoomButtonShortCut_Clean();
					OpenRoomInfoOrUpgradeRoom(rb, false);
				}
			}
		}
	}

	/// <summary>
	/// Opens at most one info popup at a time. The parent panel is faded to 0.25 alpha on every
	/// call, and OnCustomEvent sets it back to full when this popup closes.
	/// </summary>
	public void CreatePopInfoRoom(RoomData roomData, int q, GameObject box, PopInfoRoom.EOrigin origin, EditShipUI editShipUI = null, bool goToUpgrade = false)
	{
		if (this.infoPopup == null) {
			// Popup Room Info		
			infoPopup = InstanceManager.PopupManager.OpenPopupInfoRoom(roomData, origin, box, editShipUI, goToUpgrade);
		}
		TweenAlpha.Begin (parentPanel.gameObject, .1f, 0.25f);
	}
	
	#region EventListener implementation
	public void OnCustomEvent (EventManager.EventName type, CustomEvent ev)
	{
		switch (type) {
		case EventManager.EventName.PopupClosed:
			PopupEvent pEvent = ev as PopupEvent;
			// The cast expects PopupClosed events to carry a PopupEvent. Only the popup opened by
			// CreatePopInfoRoom restores the panel alpha.
			if (pEvent.popup == this.infoPopup) {
				TweenAlpha.Begin (parentPanel.gameObject, .1f, 1);
				infoPopup = null;
			}
			break;
		case EventManager.EventName.HangarBackFromEdit:
			OnAcceptButton();
			break;
		default:
			break;
		}
	}
	#endregion

	private void ClearMode() {
		this.SetMode (EMode.Normal);
	}

	/// <summary>
	/// First tears down the mode being left, then sets up the new one. The arrow points at the
	/// accept button only in TeachAccept; in any other mode ShowArrowOnBtn(null) hides it.
	/// </summary>
	private void SetMode(EMode _value) {
		switch (this.mode) {
		case EMode.TeachInstallRoom:
			HideFinger();
			ResetTeachToInstall();
			break;
		case EMode.TeachAccept:
			HideArrow();
			EnableAllWidgets();
			break;
		}
		
		this.mode = _value;
		GameObject arrowTarget = null;
		switch (this.mode) {
		case EMode.TeachInstallRoom:
			PrepareShipForTeachInstallRoom();
			break;
		case EMode.TeachAccept:
			arrowTarget = this.acceptBtn;
			DisableAllWidgets();
			if(this.acceptBtn != null) {
				// In TeachAccept every widget is disabled, and then only the accept button is
				// enabled again.
				this.acceptBtn.GetComponent<VALLARAButton>().isEnabled = true;
			}
			break;
		}
		ShowArrowOnBtn(arrowTarget);
	}

	/// <summary>
	/// Called from SetMode and again from MoveInCheck, and it does nothing until both the ship and
	/// the inventory exist. The teach button, once found, is cached and reused.
	/// </summary>
	private void PrepareShipForTeachInstallRoom() {
		if (this.currentShip != null && this.roomInventory != null) {
			if(this.teachToInstallInventoryRoomButton == null) {
				if(this.teachToInstallRoomSku != null) {
					DefinitionNode roomDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", this.teachToInstallRoomSku);
					if(roomDef != null) {
						string stringCategory = roomDef.Get("category");
						if(!string.IsNullOrEmpty(stringCategory)) {
							RoomData.ERoomCategory category = RoomData.GetCategoryFromString(stringCategory);
							this.roomInventory.SetCategoryTab(category);
						}
					}
					this.teachToInstallInventoryRoomButton = this.roomInventory.SearchButton(this.teachToInstallRoomSku);
				}
				else if (this.teachToInstallInventoryCategory != RoomData.ERoomCategory.NONE) {
					this.roomInventory.SetCategoryTab(this.teachToInstallInventoryCategory);
					List<RoomButton> buttons = this.roomInventory.GetRoomButtons();
					int buttonsCount = buttons.Count;
					RoomData rData;
					// For ANY, isFirst is false and the first non-empty room that meets the ship's
					// requirements is taken, whatever its category. For any other category the
					// room must also be of that category.
					bool isFirst = this.teachToInstallInventoryCategory != RoomData.ERoomCategory.ANY;
					for (int i = 0; i < buttonsCount && this.teachToInstallInventoryRoomButton == null; i++) {
						rData = buttons[i].data;
						if(rData != null && rData.MeetsRequierements(this.currentShip) && !rData.IsEmpty())
						{
							if(rData.category == this.teachToInstallInventoryCategory || !isFirst)
							{
								this.teachToInstallInventoryRoomButton = buttons[i];
							}
						}

					}
				}

				if(this.teachToInstallInventoryRoomButton == null)							
				{
					string error = "Error starting TeachToInstall mode:";
					if(this.teachToInstallRoomSku != null)
					{
						error += " no room with sku " + this.teachToInstallRoomSku + " in inventory.";
					}
					else
					{
						error += " No rooms of category " + this.teachToInstallInventoryCategory + " found in the inventory";
					}
					Debug.LogError(error);
				}
			}

			// Turns to the page holding the taught room, disables everything, keeps only the
			// current category tab enabled, and enables again just the taught button and the slot
			// it should go into.
			if(this.teachToInstallInventoryRoomButton != null) {
				int invIndex = this.RoomSkuToInventoryIndex(this.teachToInstallInventoryRoomButton.data.sku);				
				this.roomInventory.SetPage(this.roomInventory.GetPageByInventoryIndex(invIndex));			
				
				this.DisableAllWidgets();
				if(this.roomInventory.GetCategoryTab() == RoomData.ERoomCategory.ATTACK) {
					this.roomInventory.SetAttackTabEnabled(true);
					this.roomInventory.SetDefenseTabEnabled(false);
				}
				else if(this.roomInventory.GetCategoryTab() == RoomData.ERoomCategory.DEFENSE) {
					this.roomInventory.SetAttackTabEnabled(false);
					this.roomInventory.SetDefenseTabEnabled(true);
				}
				
				this.teachToInstallInventoryRoomButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
				RoomButton slotToInstallIn = this.GetRoomSlotToInstallInForRoomData(this.teachToInstallInventoryRoomButton.data);
				if(slotToInstallIn != null) {
					slotToInstallIn.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
				}
			}
		}
	}
	
	private bool IsTutorialRunning() {
		return this.mode != EMode.Normal;
	}
	
	private void ResetTeachToInstall() {
		this.teachToInstallInventoryCategory = RoomData.ERoomCategory.NONE;
		this.teachToInstallRoomSku = null;
		this.teachToInstallInventoryRoomButton = null;
	}
	
	public void TeachToInstallFirstRoomInCategory(RoomData.ERoomCategory _category) {
		this.ResetTeachToInstall();
		this.teachToInstallInventoryCategory = _category;
		
		SetMode (EMode.TeachInstallRoom);
	}

	public void TeachToInstallRoomBySku(string _roomSku) {
		this.ResetTeachToInstall();
		this.teachToInstallRoomSku = _roomSku;
		
		SetMode (EMode.TeachInstallRoom);
	}

	public void TeachToAccept() {
		SetMode (EMode.TeachAccept);
	}
	
	/// <summary>
	/// Returns the position of the first inventory button with this sku, or -1 if the list is empty
	/// or has no such sku.
	/// </summary>
	private int RoomSkuToInventoryIndex(string _roomSku) {
		int ret = -1;
		List<RoomButton> buttons = this.roomInventory.GetRoomButtons();
		if(buttons != null) {
			int count = buttons.Count;
			if(count > 0) {
				int i;
				for(i = 0; i < count && buttons[i].data.sku != _roomSku; i++);
				if(i < count) {
					ret = i;
				}
			}
		}
		return ret;
	}
	
	private void DisableAllWidgets() {
		this.roomInventory.SetTabsAreEnabled (false);
		this.roomInventory.SetViewMode( RoomButton.EButtonViewMode.EDIT_DISABLED );
		this.roomInventory.SetScrollIsEnabled (false);
		this.LoadedRoomsViewMode(RoomButton.EButtonViewMode.EDIT_DISABLED);
		if(this.acceptBtn != null) {
			this.acceptBtn.GetComponent<VALLARAButton>().isEnabled = false;
		}
		if(this.flipBtn != null) {
			this.flipBtn.GetComponent<VALLARAButton>().isEnabled = false;
		}
	}
	
	/// <summary>
	/// Turns tabs, scrolling and the accept and flip buttons back on. Button view modes are not
	/// changed here.
	/// </summary>
	private void EnableAllWidgets() {
		this.roomInventory.SetTabsAreEnabled (true);
		this.roomInventory.SetScrollIsEnabled (true);
		if(this.acceptBtn != null) {
			this.acceptBtn.GetComponent<VALLARAButton>().isEnabled = true;
		}
		if(this.flipBtn != null) {
			this.flipBtn.GetComponent<VALLARAButton>().isEnabled = true;
		}
	}

	private void HideArrow() {
		UISceneController UIController = UISceneController.Instance;
		if (UIController != null) {
			UIController.HideTutorialArrow();
		}
	}
	
	/// <summary>
	/// A null button hides the arrow. Otherwise the arrow is placed at the button's world position,
	/// using the button's arrow anchor when it has one.
	/// </summary>
	private void ShowArrowOnBtn(GameObject btn) {
		UISceneController UIController = UISceneController.Instance;
		if (UIController != null) {
			if (btn != null) {
				UIController.ShowTutorialArrow(0);
				Transform anchor = null;
				VALLARAButton vallaraButton = btn.GetComponent<VALLARAButton>();
				if(vallaraButton != null) {
					anchor = vallaraButton.arrowAnchor;
				}
				UIController.SetTutorialArrowAtWorldPosition( btn.transform.position, anchor );
			}
			else {
				UIController.HideTutorialArrow();
			}
		}
	}

	private void HideFinger() {
		UISceneController UIController = UISceneController.Instance;
		if (UIController != null) {
			UIController.HideFinger();
		}
	}

	/// <summary>
	/// Starts a finger move from the inventory button to the slot. When the tween ends,
	/// OnFingerMoveDone fades it, OnFingerFadeDone restarts it, and the loop runs until a mode
	/// change hides the finger or no target is left.
	/// </summary>
	private void ShowFingerAtTransform(Transform _from, Transform _to, float _delay) {
		UISceneController UIController = UISceneController.Instance;
		if (UIController != null) {
			UIController.ShowFinger(false);
			UIController.SetFingerAtTransform(_from, _to, _delay);

			TweenTransform fingerTween = UIController.GetFingerTweenTransform();
			if(fingerTween != null) {
				EventDelegate.Add(fingerTween.onFinished, new EventDelegate.Callback(this.OnFingerMoveDone), true );
			}
		}
	}

	private void OnFingerMoveDone() {
		UISceneController UIController = UISceneController.Instance;
		if(UIController != null) {
			UIController.StartFingerFade(new EventDelegate.Callback(this.OnFingerFadeDone), IN_DURATION);
		}
	}
	
	private void OnFingerFadeDone() {
		this.ResetFingerFade();
		ShowFingerFromInventoryToSlot(0f);
	}
	
	private void ResetFingerFade() {
		UISceneController UIController = UISceneController.Instance;
		if(UIController != null) {
			UIController.ResetFingerFade();
		}
	}

	private void ShowFingerAtWorldPositions(Vector3 _from, Vector3 _to) {
		UISceneController UIController = UISceneController.Instance;
		if (UIController != null) {
			UIController.ShowFinger(false);
			UIController.SetFingerAtWorldPositions(_from, _to);
		}
	}
	
	private void ShowFingerFromCurrentPositionToWorldPosition(Vector3 _to, float _duration) {
		UISceneController UIController = UISceneController.Instance;
		if (UIController != null) {
			UIController.SetFingerFromCurrentPositionToWorldPosition(_to, _duration);
		}
	}

	private void ShowFingerFromInventoryToSlot(float _delay) {
		if (this.roomInventory != null && this.teachToInstallInventoryRoomButton != null) {
			RoomButton slot = this.GetRoomSlotToInstallInForRoomData(this.teachToInstallInventoryRoomButton.data);
			if(slot != null) {
				this.ShowFingerAtTransform (this.teachToInstallInventoryRoomButton.transform, slot.transform, _delay);
			}
		}
	}

	/// <summary>
	/// Returns the last slot whose roomIndex matches, or null if none matches.
	/// </summary>
	private EditShipSlot GetEditShipSlot(int roomIndex)
	{
		EditShipSlot ret = null;
		for(int i = 0; i < this.editShipSlots.Count; ++i)
		{
			if(this.editShipSlots[i].roomIndex == roomIndex)
			{
				ret = this.editShipSlots[i];
			}
		}
		return ret;
	}

	/// <summary>
	/// Puts a new sku in place of the ship room at roomIndex, in both the view and that slot's
	/// button. Unlike a drop from the inventory, the inventory, the sounds and the power counter
	/// are left unchanged.
	/// </summary>
	public void ReplaceRoomInCurrentShip(int roomIndex, string newRoomSku)
	{
		RoomData currentRoom = this.currentShip.rooms[roomIndex];
		EditShipSlot ess = null;
		for(int i = 0; i < this.editShipSlots.Count; ++i)
		{
			if(this.editShipSlots[i].roomIndex == roomIndex)
			{
				ess = this.editShipSlots[i];
			}
		}
		
		this.currentShipView.Disassemble(currentRoom);
		
		RoomData toInstall = RoomData.CreateRoomData(newRoomSku);
		ess.asignedButton.SetRoomData(toInstall);
		// The button is given the view mode it already has again, with the second argument set to
		// true.
		ess.asignedButton.SetViewMode(ess.asignedButton.currentViewMode, true);
		this.currentShipView.Assemble(toInstall, ess.slotIndex, roomIndex);
	}

	/// <summary>
	/// Hides both anchors and the blur of the button showing shortcuts. Its upgrade exclamation
	/// mark, hidden by the animation, is shown again while its upgrade effect is on.
	/// </summary>
	public void RoomButtonShortCut_Clean() {
		if(this.roomButtonShowingShortCuts != null) {
			this.roomButtonShowingShortCuts.shortcutUpAnchorGO.SetActive(false);
			this.roomButtonShowingShortCuts.shortcutDownAnchorGO.SetActive(false);
			this.roomButtonShowingShortCuts.blur.gameObject.SetActive(false);
			if(this.roomButtonShowingShortCuts.EncourageUpgrade_IsEffectOn) {
				this.roomButtonShowingShortCuts.exclamationMarkUpgrade.SetActive(true);
			}
		}
		this.roomButtonShowingShortCuts = null;
		this.roomButtonShortCutState = 0;
	}
	
	/// <summary>
	/// Ship rooms use the up anchor and inventory rooms the down anchor, and the upgrade option is
	/// enabled only when the rules give a next upgrade sku. The blur is coloured by rarity, with
	/// normalColor for any rarity that is not rare or epic.
	/// </summary>
	private void RoomButtonShortCut_ShowShortCuts(RoomButton roomButton, bool roomInShip) {
		RoomButtonShortCut_Clean();

		this.roomButtonShowingShortCutsIsFromShip = roomInShip;
		this.roomButtonShowingShortCuts = roomButton;

		bool hasNextRoom = !string.IsNullOrEmpty(RulesManager.Instance.Rooms_GetNextUpgradeSku(roomButton.data.sku));
		Color buttonColor = roomButton.normalColor;
		switch(RoomData.GetRarityFromString(roomButton.data.definition.Get("rarity")))
		{
		case RoomData.ERarity.RARE:
			buttonColor = roomButton.rareColor;
			break;
		case RoomData.ERarity.EPIC:
			buttonColor = roomButton.epicColor;
			break;
		}


		if (roomInShip) {
			roomButton.shortcutUpAnchorGO.SetActive(true);
			this.roomButtonShowingShortCuts.shortcutUpUpgradeVALLARAButton.isEnabled = hasNextRoom;
		}
		else {
			roomButton.shortcutDownAnchorGO.SetActive(true);
			this.roomButtonShowingShortCuts.shortcutDownUpgradeVALLARAButton.isEnabled = hasNextRoom;
		}
		
		this.roomButtonShowingShortCuts.blur.gameObject.SetActive(true);
		this.roomButtonShowingShortCuts.blur.depth = 100;
		this.roomButtonShowingShortCuts.blur.color = buttonColor;

		//set initial state

		this.roomButtonShortCutState = 0;
		// Hides the options (two under the up anchor, three under the down anchor) and gives the
		// lines zero width, so RoomButtonShortCut_Update can animate them in from state 0.
		this.roomButtonShortCutTimer = 0;

		this.roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(0).gameObject.SetActive(false);
		this.roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(1).gameObject.SetActive(false);

		this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(0).gameObject.SetActive(false);
		this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(1).gameObject.SetActive(false);
		this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(2).gameObject.SetActive(false);

		this.roomButtonShowingShortCuts.shortcutUpLinesSprite.transform.localScale = new Vector3(0 , 1f);
		this.roomButtonShowingShortCuts.shortcutDownLinesSprite.transform.localScale = new Vector3(0 , 1f);
	}
	
	private void RoomButtonShortCut_Update() {
		if(this.roomButtonShowingShortCuts == null) {
			return;
		}

		this.roomButtonShortCutTimer += Time.deltaTime;

		switch(this.roomButtonShortCutState) {
		case 0:

			//grow line appear
			float scale = Mathf.Min(1f, this.roomButtonShortCutTimer / 0.1f);


			// The lines grow over 0.1 s. Example: at a timer of 0.05 the width scale is 0.5, and
			// once the timer passes 0.1 the options are set to zero scale and switched on.
			this.roomButtonShowingShortCuts.shortcutUpLinesSprite.transform.localScale = new Vector3(scale , 1f);
			this.roomButtonShowingShortCuts.shortcutDownLinesSprite.transform.localScale = new Vector3(scale , 1f);
			//wait X seconds
			if(this.roomButtonShortCutTimer > 0.1f) {
				//set inital scale
				this.roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(0).localScale = new Vector3(0f , 0f);
				this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(0).localScale = new Vector3(0f , 0f);

				this.roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(1).localScale = new Vector3(0f , 0f);
				this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(1).localScale = new Vector3(0f , 0f);

				this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(2).localScale = new Vector3(0f , 0f);

				//turn it on
				this.roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(0).gameObject.SetActive(true);
				this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(0).gameObject.SetActive(true);

				this.roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(1).gameObject.SetActive(true);
				this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(1).gameObject.SetActive(true);

				this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(2).gameObject.SetActive(true);
				this.roomButtonShowingShortCuts.exclamationMarkUpgrade.SetActive(false);
	
				this.roomButtonShortCutTimer = 0;
				this.roomButtonShortCutState++;
			}

			break;

		case 1:
			//appear options go 100% fast
			float scale2 = Mathf.Min(1f, this.roomButtonShortCutTimer / 0.075f);

			// The options scale up over 0.075 s, and then the state moves to 2, which Update
			// ignores.
			this.roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(0).localScale = new Vector3(scale2 , scale2);
			this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(0).localScale = new Vector3(scale2 , scale2);

			this.roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(1).localScale = new Vector3(scale2 , scale2);
			this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(1).localScale = new Vector3(scale2 , scale2);

			this.roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(2).localScale = new Vector3(scale2 , scale2);

			if(this.roomButtonShortCutTimer > 0.075f) {
				this.roomButtonShortCutTimer = 0;
				this.roomButtonShortCutState++;
			}
			break;
		}
	}

	public void OnRoomShortCutInfo(RoomButton roomButton) {
		Debug.Log("INFO");
		RoomButtonShortCut_Clean();
		OpenRoomInfoOrUpgradeRoom(roomButton, false);
	}

	public void OnRoomShortCutUpgrade(RoomButton roomButton) {
		Debug.Log("UPGRADE");
		RoomButtonShortCut_Clean();
		OpenRoomInfoOrUpgradeRoom(roomButton, true);
	}

	/// <summary>
	/// The popup branch is chosen by roomButtonShowingShortCutsIsFromShip, the flag set when
	/// shortcuts were last shown, not by where roomButton sits. For inventory rooms the quantity
	/// comes from the room inventory amount of that sku.
	/// </summary>
	private void OpenRoomInfoOrUpgradeRoom(RoomButton roomButton, bool goToUpgrade) {
		if (this.roomButtonShowingShortCutsIsFromShip) {
			PopInfoRoom.EOrigin origin = roomButton.EncourageUpgrade_IsEffectOn ? PopInfoRoom.EOrigin.CurrentShipUpgradeable : PopInfoRoom.EOrigin.CurrentShip;
			this.CreatePopInfoRoom(roomButton.data, 1, roomButton.gameObject, origin, this, goToUpgrade);
		}
		else {
			int q = (int)InstanceManager.MyUserData.inventoryData.GetAmount (InventoryData.EItemType.ROOM, roomButton.data.sku);
			this.CreatePopInfoRoom(roomButton.data, q, roomButton.gameObject, PopInfoRoom.EOrigin.Inventory, null, goToUpgrade);
		}
	}

	/// <summary>
	/// The room comes from the button showing shortcuts, not from the parameter, and is read before
	/// RoomButtonShortCut_Clean clears that button. Confirming runs DoUnbolt; cancelling and the
	/// later popup's close both end in FinishUnboltProcess.
	/// </summary>
	public void OnRoomShortCutRecycle(RoomButton roomButton) {
		Debug.Log("RECYCLE");

		this.roomButtonShotCutsSelected = this.roomButtonShowingShortCuts.data;
		RoomData dataSelected = this.roomButtonShotCutsSelected;
		
		this.RoomButtonShortCut_Clean();
		InstanceManager.PopupFactory.GetConfirmUnbolt ( dataSelected, DoUnbolt, CloseConfirmUnbolt);
	}
	
	private void DoUnbolt(){
		PopupMessage poup = InstanceManager.PopupFactory.DoUnboltRoom ();
		poup.onClosed += this.CloseConfirmPopup;
	}
	
	private void CloseConfirmUnbolt() {
		this.CloseConfirmPopup (null);
	}
	
	private void CloseConfirmPopup(Popup p) {
		InstanceManager.PopupFactory.FinishUnboltProcess ();
	}

	IEnumerator Mkt_PlayAnim()
	{
		// DISABLE CAMERA
		List<UICamera> _uiCameras = UISceneController.Instance.uiCameras;
		
		// Disables every UI camera, moves the city camera to the hangar view, waits 0.2 s and
		// disables the accelerometer camera.
		if (_uiCameras != null)
		{
			int _count = _uiCameras.Count;
			for(int i = 0; i < _count; i++)
			{
				Camera _cameraComp = _uiCameras[i].GetComponent<Camera>();
				if(_cameraComp != null)
				{
					_cameraComp.enabled = false;
				}
			}
		}
		
		Camera _camera = Camera.main;
		CityCamera _cityCamera = _camera.GetComponent<CityCamera>();
		if (_cityCamera != null) {
			_cityCamera.GotoHangarView();
		}
		yield return new WaitForSeconds(0.2f);
		
		CameraAccelerometer _cameraAccelerometer = _camera.GetComponent<CameraAccelerometer>();
		if (_cameraAccelerometer) _cameraAccelerometer.enabled = false;
		
		// Install Room
		int _roomsCount = mktRoomsToInstall.Length;
		// Waits until the slot widgets exist, then installs each listed sku one after another,
		// with a pause between them.
		int _slotsCount = editShipSlots.Count;
		while (_slotsCount == 0)
		{
			yield return null;
			_slotsCount = editShipSlots.Count;
		}
		
		for(int i = 0; i < _roomsCount; i++)
		{
			// Slot roomIndex values run from 1 to _slotsCount - 1 and then wrap. Example: with 5
			// slots the seven skus go to rooms 1, 2, 3, 4, 1, 2, 3.
			Mkt_InstallRoom (i % (_slotsCount - 1) + 1, mktRoomsToInstall [i]);
			yield return new WaitForSeconds(mktWaitBetweenRooms);
		}
	}

	/// <summary>
	/// Skus installed in this order by Mkt_PlayAnim.
	/// </summary>
	private string[] mktRoomsToInstall = {"wpo_basic_18a", "woo_basic_06a", "wpb_basic_charge_01a", "woo_multishot_03a", "tos_shield_01a", "tos_flare_01a", "tos_stun_epic_01a" };
	
	/// <summary>
	/// Pause in seconds between two installs in Mkt_PlayAnim.
	/// </summary>
	private float mktWaitBetweenRooms = 0.8f;
	
	/// <summary>
	/// Follows the drop path of UpdateAddingRoom but installs the given sku into the slot with this
	/// roomIndex directly. Nothing is taken from the inventory and no presentation popup is queued,
	/// though the replaced room still goes back into the inventory. If no slot matches, nothing
	/// happens.
	/// </summary>
	private void Mkt_InstallRoom(int roomIndex, string roomSku, bool finishMovement = true)
	{
		Debug.Log("roomIndex = " + roomIndex + " roomSku = " + roomSku);
		
		EditShipSlot essSource = GetEditShipSlot(roomIndex);
		
		if(essSource != null)
		{
			RoomButton rbOther = essSource.asignedButton;
			bool isOfDesiredCategory = rbOther != null;

			if (isOfDesiredCategory) {
				rbOther.SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
				if(finishMovement)
				{
					RoomData toInstall = RoomData.CreateRoomData(roomSku);
					
					if(!rbOther.data.IsEmpty())
					{
						this.roomInventory.AddRoom(rbOther.data);
					}
					
					this.currentShipView.Disassemble(rbOther.data);
					
					InstanceManager.AudioManager.PlayClipAtPoint(removeRoomSound, Vector3.zero, 1);
					
					if(this.editShipParticle != null)
					{
						GameObject particle = Instantiate(this.editShipParticle) as GameObject;
						SlotView roomSlotView = this.currentShipView.slots [essSource.slotIndex];
						particle.transform.parent = roomSlotView.gameObject.transform;
						particle.transform.localPosition = Vector3.zero;
						particle.transform.localRotation = Quaternion.identity;
						if(essSource.category == RoomData.ERoomCategory.DEFENSE) particle.transform.Rotate(0,180,0,Space.World);
					}
					
					
					this.currentShipView.Assemble(toInstall, essSource.slotIndex, essSource.roomIndex);
					
					InstanceManager.AudioManager.PlayClipAtPoint(installRoomSounds[Random.Range(0, installRoomSounds.Count)], Vector3.zero, 1);
					rbOther.SetRoomData(toInstall);
					UIEventListener.Get(rbOther.gameObject).onClick -= OnRoomButton;
					UIEventListener.Get(rbOther.gameObject).onClick += OnRoomButton;
					
					if(rbOther.dragHere != null)
					{
						rbOther.dragHere.gameObject.SetActive(toInstall.IsEmpty());
					}
					
					if(IsTutorialRunning())
					{
						this.hangarUI.AdvanceCurrentTutorialStep();
					}
					InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.DragRoom );
					
					//dispatch event for challenges
					EventManager.Instance.DispatchEvent(this.slotSelectedEvent);
					roomInventory.UpdateButtonsPos(true);
					roomInventory.UpdateButtonsPos(false);
					// Restarts the power label counter from the previous target toward the ship's
					// new power.
					this.shipPowerSource = this.shipPowerTarget;
					this.shipPowerTarget = this.currentShip.GetShipPower();
					this.shipPowerCount = 0;
				}
			}
		}
	}
}
