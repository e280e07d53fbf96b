/*
 * Lets the local player pick one of their ship's rooms from on-screen buttons or number keys,
 * choose a ship, room or drone as its target by tapping or dragging, and then ask the scene
 * manager to activate the room once it is ready. SetShip builds the buttons from the ship's slots.
 * OnRoomButton puts the chosen room into selectedRoom and savedRoom. The tap and drag handlers
 * fill the static savedTarget, which every instance shares. Update polls that state each frame,
 * requests activation, checks that targets stay valid, and reports every change of room or target
 * through one reused BattleSavedCommand event.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipControl : MonoBehaviour, EventListener
{
	/// <summary>
	/// Text id shown by OnRoomButtonSpecial when the special room can't be shot; Update clears this
	/// same id once CanShootRoom turns true again.
	/// </summary>
	private const string CANT_SHOOT_SPECIAL_ROOM_FEEDBACK_TID = "TID_BATTLE_TARGET_NOT_TARGETABLE";
	
	ShipController	myShip;
	
	public GameObject	roomButtonPrefab;
	GameObject			specialRoomButtonPrefab = null;
	RoomButtonSpecial	specialroom = null;
	/// <summary>
	/// Set on press and turned into a real selection by the first drag event, so a player can press
	/// a button and drag straight onto a target.
	/// </summary>
	RoomButton			futureRoomButton = null;    // RoomButton that is being dragged that the player wants to select

	RoomView			selectedRoom;       // Selected RoomView
	RoomButton			selectedButton;     // Selected RoomButton
	/// <summary>
	/// Copied from RoomView.NeedsTarget() when a room is selected; the tap handlers ignore input
	/// while it is false.
	/// </summary>
	bool				needsTarget;        // Does the selected room require a target?

	ShipCamera			camScript;
	
	/// <summary>
	/// Stays -1 until SetShip reads the ship's owner; the HUD buttons are built only when it equals
	/// the local network uid.
	/// </summary>
	long				owner;

	// Previously clicked RoomView
	public RoomView savedRoom;

	// Previously clicked target
	public static GameObject savedTarget = null;
	/// <summary>
	/// Tells Update and GetSavedTargetModel which view component to read from savedTarget;
	/// UNDEFINED matches no switch case, so nothing is activated with it.
	/// </summary>
	private RoomModel.ETargetType savedTargetType = RoomModel.ETargetType.UNDEFINED;
	/// <summary>
	/// One instance, refilled by DispatchSavedTargetEvent before each dispatch.
	/// </summary>
	private BattleSavedCommand savedCommandEvent = new BattleSavedCommand();
	
	/// <summary>
	/// Reused for every selection change; a null room tells listeners nothing is selected.
	/// </summary>
	RoomButtonSelected roomButtonSelectedEvent = new RoomButtonSelected();

	/// <summary>
	/// Kept in slot order for non-special rooms, so number key n maps to buttons[n - 1].
	/// </summary>
	List<RoomButton> buttons = new List<RoomButton>();

	/// <summary>
	/// Start point of the aiming line in the line's local space, computed on press from the
	/// button's aiming anchor.
	/// </summary>
	Vector3				startAimingPosition = Vector3.zero;
	/// <summary>
	/// Countdown that Update lowers by deltaTime; it is set to 1 after each activation attempt, and
	/// selection or target changes reset it to 0 so the next frame acts at once.
	/// </summary>
	float				minDelay = 0;
	public ComposedLine	aimingLine;

	// Desktop keyboard code
	static KeyCode[]		keyAlphaCodes = new KeyCode[]{KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9};
	/// <summary>
	/// Index 0 is key 1 on either row, so at most nine room buttons are reachable from the
	/// keyboard.
	/// </summary>
	static KeyCode[]		keyPadCodes = new KeyCode[]{KeyCode.Keypad1, KeyCode.Keypad2, KeyCode.Keypad3, KeyCode.Keypad4, KeyCode.Keypad5, KeyCode.Keypad6, KeyCode.Keypad7, KeyCode.Keypad8, KeyCode.Keypad9};

	bool debug = false;
	/// <summary>
	/// True while a targeting room's button is being dragged; Update holds back activation until
	/// the press is released.
	/// </summary>
	bool dragging = false;

	/// <summary>
	/// Filled lazily by the Hud property.
	/// </summary>
	private ExternalViewUI hud;

	void Awake()
	{
		owner = -1;

		// Instantiate room button if it is null
		string fileName = "Prefabs/UI/Battle/RoomButtonSpecial_2";
		// Only loads the special button prefab; SetShip instantiates it for the local player.
		specialRoomButtonPrefab = Resources.Load(fileName) as GameObject;
		
	}
	
	// Use this for initialization
	void Start ()
	{
		// EndFight is the only event OnCustomEvent acts on.
		EventManager.Instance.AddEventListener(EventManager.EventName.SlotSelected, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);
		
		// The camera learns the owner set so far, which is -1 unless SetShip already ran.
		camScript = (ShipCamera)Camera.main.GetComponent<ShipCamera>();
		
		if (camScript != null)
			camScript.owner = owner;
		
		roomButtonSelectedEvent.room = null;
	}
	

	// Update is called once per frame
	void Update ()
	{
		UISceneController usc = UISceneController.Instance;
		if (usc != null)
		{
			// Keyboard selection runs only once the HUD reports it is ready.
			ExternalViewUI mHUD = this.Hud;
			if (mHUD != null && mHUD.IsReady)
			{
				// Keyboard security
				if (Input.GetKeyDown(KeyCode.Space))
				{
					RoomButtonSpecial tmpSpecialRoom = this.SpecialRoom;
					if (tmpSpecialRoom != null)
					{
						GameObject goSpecial = tmpSpecialRoom.gameObject;
						Transform trans = goSpecial.transform;
						// The lock check is made on the button's parent: while the UI is locked,
						// input passes only if UISceneController reports that parent as unlocked.
						GameObject lockGoSpecial = (trans.parent != null) ? trans.parent.gameObject : null;

						if (!usc.IsUILocked() || usc.IsGOUnlocked(lockGoSpecial)) {
							OnRoomButtonSpecial(goSpecial);
						}
					}
				}
				else
				{
					if (buttons != null)
					{
						// Keypad keys are checked first and the first pressed key wins; pressing 3
						// gives selection 2 and selects buttons[2], and keys past buttons.Count
						// are ignored.
						int selection = -1;
						
						for(int i = 0; i < keyPadCodes.Length && selection == -1; ++i)
						{
							if (Input.GetKeyDown(keyPadCodes[i]))
								selection = i;
						}
						
						if (selection == -1)
						{
							for(int i = 0; i < keyAlphaCodes.Length && selection == -1; ++i)
							{
								if (Input.GetKeyDown(keyAlphaCodes[i]))
									selection = i;
							}
						}
						
						if (selection > -1 && selection < buttons.Count)
						{
							GameObject goBattle = buttons[selection].gameObject;
							Transform trans = goBattle.transform;
							GameObject lockGoBattle = (trans.parent != null) ? trans.parent.gameObject : null;
							
							if (!usc.IsUILocked() || usc.IsGOUnlocked(lockGoBattle)) {
								OnRoomButton(goBattle);
							}
						}
					}
				}
			}
		}

		// Destroy first not critical room
		if (Input.GetKeyDown(KeyCode.T) && InstanceManager.Config.UseKeyboard())
		{
			// The loop starts at index 1, so room 0 is never zeroed; only the first later room
			// with HP above zero is set to 0.
			for (int i=1; i<myShip.model.rooms.Count; i++)
			{
				if (myShip.model.rooms[i].currentHP > 0)
				{
					myShip.model.rooms[i].currentHP = 0;
					break;
				}
			}
		}


		// minDelay keeps falling below zero while idle, which is why the check below uses <= 0.
		minDelay-=Time.deltaTime;
		// If Room is slected and the it has a valid target 
		if (savedRoom != null && minDelay <= 0 && !savedRoom.IsActive() && !dragging)
		{
			if (selectedButton != null)
				selectedButton.readyToBeActivated = (!needsTarget || savedTarget != null);
			
			if (myShip.IsRoomReady(savedRoom))
			{
				// Once the room is ready, attempts are spaced by at least one second.
				minDelay = 1f;
				
				if (!needsTarget)
				{
					// Activate room
					if (debug)
						Debug.Log("[ShipControl] Room pre-activated. sku: " + savedRoom.model.roomData.itemSku);

					// Rooms without a target are authorised directly, shown as pre-activated, and
					// their selection is cleared at once.
					InstanceManager.CurrentSceneManager.AuthActivateRoom(savedRoom);
					savedRoom.Preactivation();
					DeselectUI(true);
					RemoveSavedButton();
				}
				else
				{
					// Room has selected a target
					if (savedTarget != null)
					{
						if (debug)
							Debug.Log("[ShipControl] targetRoom selected. type: " + savedTargetType.ToString());
						
						bool validAuth = false;
						
						// Each target type is read back from savedTarget with its own view
						// component; ROOM and SHIP also need the ship to be able to shoot, DRONE
						// does not.
						switch(savedTargetType)
						{
						case RoomModel.ETargetType.DRONE:
							{
								DroneView d = savedTarget.GetComponent<DroneView>();
								savedRoom.PreactivationOn(savedTarget);
								
								if (debug)
									Debug.Log("[ShipControl] Click on DRONE");
								
								InstanceManager.CurrentSceneManager.AuthActivateRoomOn(savedRoom, d);
								
								validAuth = true;
								break;
							}
						case RoomModel.ETargetType.ROOM:
							
							if (myShip.model.CanShoot && savedRoom.waitActivationTime<=0 && !savedRoom.IsActive())
							{
								RoomView r = savedTarget.GetComponent<RoomView>();
								savedRoom.PreactivationOn(savedTarget);
								// While waitActivationTime stays above zero, this ROOM branch is
								// not run again for the room.
								savedRoom.waitActivationTime = 5;
								
								if (debug)
									Debug.Log("[ShipControl] Click on ROOM");
								
								InstanceManager.CurrentSceneManager.AuthActivateRoomOn(savedRoom, r);
								
								validAuth = true;
							}
							
							break;

						case RoomModel.ETargetType.SHIP:

							if (myShip.model.CanShoot)
							{
								ShipView s = savedTarget.GetComponent<ShipView>();
								savedRoom.PreactivationOn(savedTarget);
								
								if (debug)
									Debug.Log("[ShipControl] Click on SHIP");
								
								InstanceManager.CurrentSceneManager.AuthActivateRoomOn(savedRoom, s);
								
								validAuth = true;
							}
							
							break;
						}
						
						// Only activate control over valid entities
						if (validAuth && savedRoom != null)
						{
							// Non weapons (and those with stun duration) immediately authorize activation, so deselect UI and remove
							// saved button.
							// Weapon rooms waits for damage callback to authorize activation, so don't deselect and remove button
							// until the activation is acctually authorized and effective in GameMaster.
							if (savedRoom.model.roomData.type != RoomData.ERoomType.WEAPON || savedRoom.model.roomData.weapon.stunDuration > 0)  
							{
								DeselectUI(true);
								RemoveSavedButton();
							}
							else if (!InstanceManager.SettingsManager.IsAutofireEnabled())
							{
								savedTarget = null;
								DispatchSavedTargetEvent();
							}
						}
					}
				}
			}
		}

		// Runs every frame a room is saved, so a target destroyed or cloaked between taps is
		// dropped before the next activation.
		if (savedRoom != null)
		{
			if (savedTarget != null)
			{
				// The check reads selectedRoom's data; rooms whose support data has a positive
				// repair value skip it, so their targets are never dropped here.
				RoomData sRData = selectedRoom.model.roomData;
				if (sRData.support == null || sRData.support.repair <= 0)
				{
					BaseModel targetModel = GetSavedTargetModel();
					bool invalidTarget = false;

					if (targetModel != null)
					{
						// A target at zero HP is invalid; a target owned by another player is also
						// invalid while its ship is cloaked.
						invalidTarget = (targetModel.currentHP <= 0);
						if (!invalidTarget && targetModel.owner != savedRoom.model.owner)
						{
							ShipModel shipModel = GetShipModelFromTargetModel(targetModel, savedTargetType);
							invalidTarget = (shipModel != null && shipModel.Cloaked);
						}
					}

					switch(savedTargetType)
					{
					case RoomModel.ETargetType.ROOM:
						// For ROOM targets the invalid result holds only for weapon rooms. A dead
						// or cloaked room stays targeted by any other room type.
						if (invalidTarget)
							invalidTarget = (savedRoom.model.roomData.type == RoomData.ERoomType.WEAPON);
						break;
					}

					if (invalidTarget)
					{
						savedTarget = null;
					}
					
					// Reached only when the target was just invalidated, since the enclosing block
					// needs a non-null target.
					if(savedTarget == null)
					{
						// Saved target has become null due to destruction or cloaking. Dispatch callbacks
						// with a null target so the server and the UI are informed
						DispatchSavedTargetEvent();
					}
				}
			}

			// If the player's own saved room is destroyed or stunned, its selection and target are
			// dropped.
			if (savedRoom.model.currentHP <= 0 || savedRoom.model.IsStunned())
			{
				DeselectUI(true);
				RemoveSavedButton();
			}
		}

		// The can't-shoot text stays up until the special room becomes shootable, then is cleared
		// by its id.
		if (specialroom != null && hud != null && showingCantShootSpecialRoomFeedback)
		{
			if (specialroom.room.parentShip.CanShootRoom(specialroom.room))
			{
				showingCantShootSpecialRoomFeedback = false;
				hud.ClearMainFeedbackTexts(CANT_SHOOT_SPECIAL_ROOM_FEEDBACK_TID);
			}
		}
		

		//Method for flash when HP are low
		if (InstanceManager.Config.IsNearDeathWarningEnabled() && myShip != null && myShip.model.currentHP < myShip.model.maxHP / 4)
		{
			if(redFlashTimer <= 0)
			{
				hud.ShipCollisionFlash(1.0f);

				if(myShip.model.currentHP < myShip.model.maxHP / 8)
				{
					// The interval is added to the timer rather than assigned, so time overshot
					// below zero is carried into the next wait.
					redFlashTimer += 1.5f;
				}
				else
				{
					redFlashTimer += 3.0f;
				}
			}
			else
			{
				redFlashTimer -= Time.deltaTime;
			}
		}


		//DEBUG keyboard key to show no damaged systems feedback
		if (Input.GetKeyDown(KeyCode.A) && InstanceManager.Config.UseKeyboard())
		{
			// Keyboard-only key that plays a battle feedback line with a fixed text id.
			PlayBattleFeedback("TID_NPC_BATTLE_UI_NO_DAMAGED_SYSTEMS");
		}
	}

	/// <summary>
	/// Returns null when there is no saved target, the type is UNDEFINED, or the object lacks the
	/// expected view component.
	/// </summary>
	private BaseModel GetSavedTargetModel()
	{
		BaseModel targetModel = null;
		if (savedTarget != null)
		{
			switch(savedTargetType)
			{
				case RoomModel.ETargetType.DRONE:
					DroneView targetDrone = savedTarget.GetComponent<DroneView>();
					if (targetDrone != null)
						targetModel = targetDrone.model;
					break;
				case RoomModel.ETargetType.ROOM:
					RoomView targetRoom = savedTarget.GetComponent<RoomView>();
					if (targetRoom != null)
						targetModel = targetRoom.model;
					break;
				case RoomModel.ETargetType.SHIP:
					ShipView targetShip = savedTarget.GetComponent<ShipView>();
					if (targetShip != null)
						targetModel = targetShip.model;
					break;
			}
		}

		return targetModel;
	}

	/// <summary>
	/// Finds the ship that owns a drone or room model, or casts directly for SHIP; null for any
	/// other type or a failed cast.
	/// </summary>
	private ShipModel GetShipModelFromTargetModel(BaseModel targetModel, RoomModel.ETargetType targetType)
	{
		ShipModel shipModel = null;
		if (targetModel != null)
		{
			switch(targetType)
			{
				case RoomModel.ETargetType.DRONE:
					DroneModel droneModel = targetModel as DroneModel;
					if (droneModel != null)
						shipModel = droneModel.parentShip;
					break;
				case RoomModel.ETargetType.ROOM:
					RoomModel roomModel = targetModel as RoomModel;
					if (roomModel != null)
						shipModel = roomModel.parentShip;
					break;
				case RoomModel.ETargetType.SHIP:
					shipModel = targetModel as ShipModel;
					break;
			}
		}

		return shipModel;
	}
	
	/// <summary>
	/// Returns the pooled feedback string, unsubscribes from events and drops references;
	/// savedTarget is static, so this clears it for every instance.
	/// </summary>
	public void OnDestroy()
	{
		ClearBattleFeedback();

		if (EventManager.Instance != null)
			EventManager.Instance.RemoveEventListeners(this);
		
		myShip					= null;
		roomButtonPrefab		= null;
		specialRoomButtonPrefab	= null;
		specialroom				= null;
		selectedRoom			= null;
		selectedButton			= null;
		futureRoomButton		= null;
		camScript				= null;
		roomButtonSelectedEvent = null;
		buttons					= null;
		savedRoom				= null;
		savedTarget				= null;
		savedCommandEvent		= null;
		aimingLine				= null;
		hud						= null;
	}

	/// <summary>
	/// Clears the selection and the button list, so number keys find nothing once the fight ends.
	/// </summary>
	private void onEndGameEvent(int reason, long winner)
	{
		DeselectUI(true);
		RemoveSavedButton();
		if (buttons != null)
			buttons.Clear();
	}

	/// <summary>
	/// Searches the scene again on each access until an ExternalViewUI is found, then reuses it.
	/// </summary>
	private ExternalViewUI Hud
	{
		get 
		{
			if (hud == null)
			{
				hud = FindObjectOfType<ExternalViewUI>();
			}
				return hud;
		}
	}

	/// <summary>
	/// Must run before Update reaches code that uses myShip. Buttons are rebuilt only for the local
	/// player's ship.
	/// </summary>
	public void SetShip(GameObject ship)
	{
		myShip = ship.GetComponent<ShipController>();
		ShipView sView = ship.GetComponent<ShipView>();
		owner = sView.model.owner;

		if (buttons != null)
			buttons.Clear();
		
		if (owner == InstanceManager.RequestNetwork.i_uid)
		{
			ExternalViewUI mHUD = Hud;
			
			if (mHUD.aimingObject != null)
			{
				aimingLine = mHUD.aimingObject.GetComponent<ComposedLine>();
				
				if (aimingLine != null)
					aimingLine.gameObject.SetActive(false);
			}
			
			Transform buttonRoot = mHUD.controlRoot.transform.FindChild("ButtonsRoot");
			Transform specialButtonRoot = mHUD.controlRoot.transform.FindChild("SpecialButtonRoot");
			
			GameObject specialRoomButton = NGUITools.AddChild(specialButtonRoot.gameObject, specialRoomButtonPrefab);
			RoomButtonSpecial rbs = specialRoomButton.GetComponent<RoomButtonSpecial>();
			specialroom = rbs;
			
			// j counts only placed room buttons, so empty slots and special rooms leave no gaps in
			// the Pos_ anchors.
			int maxRoomButtons = myShip.view.slots.Count;
			bool specialRoom = false;
			
			for (int i = 0, j = 0; i < maxRoomButtons; i++)
			{
				SlotView slot = myShip.view.slots[i];
				
				if (slot.roomView != null && slot.roomView.model.roomData.type != RoomData.ERoomType.EMPTY)
				{
					if (!slot.roomView.model.IsSpecial())
					{
						// Format "0." yields plain digits, so the third room button goes under
						// "Pos_2".
						Transform rbTrans = buttonRoot.FindChild("Pos_" + j.ToString("0."));
						GameObject roomButton = NGUITools.AddChild(rbTrans.gameObject, roomButtonPrefab);
						roomButton.transform.parent = rbTrans;
						roomButton.transform.localPosition = Vector3.zero;
						
						// Click selects the room, press starts aiming, and drag turns a press into
						// a selection and draws the aiming line.
						UIEventListener.Get(roomButton).onClick += OnRoomButton;
						UIEventListener.Get(roomButton).onPress += OnRoomButtonPress;
						UIEventListener.Get(roomButton).onDrag += OnRoomButtonDrag;
						
						RoomButton battleRoom = roomButton.GetComponent<RoomButton>();
						battleRoom.SetInfo(myShip.model, slot.roomView.model);
						battleRoom.SetMode(RoomButton.EButtonMode.BATTLE);
						
						buttons.Add(battleRoom);
						
						j++;
					}
					else
					{
						// Every special room uses the one special button, so its info comes from
						// the last special slot found.
						specialRoom = true;
						rbs.SetInfo(myShip.model, slot.roomView.model);
						rbs.SetMode(RoomButtonSpecial.EButtonMode.BATTLE);
						UIEventListener.Get(rbs.gameObject).onClick += OnRoomButtonSpecial;
					}
				}
			}
			
			// The special button is hidden when the ship has no special room.
			if (!specialRoom)
			{
				rbs.gameObject.SetActive(false);
			}
			else
			{
				rbs.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// IsSpecialRoomEnabled reads back the mode set here: true sets BATTLE, false sets EDIT.
	/// </summary>
	public void EnableSpecialRoom(bool _value)
	{
		if(specialroom != null)
		{
			if(_value == true)
			{
				specialroom.SetMode(RoomButtonSpecial.EButtonMode.BATTLE);
				specialroom.SetViewMode(RoomButtonSpecial.EButtonViewMode.READY);
			}
			else
			{
				specialroom.SetMode(RoomButtonSpecial.EButtonMode.EDIT);
				specialroom.SetViewMode(RoomButtonSpecial.EButtonViewMode.SPECIAL_DISABLED);
			}
		}
	}

	public RoomButtonSpecial SpecialRoom
	{
		get { return specialroom; }
	}

	public bool IsSpecialRoomEnabled()
	{
		return (specialroom != null && specialroom.currentMode == RoomButtonSpecial.EButtonMode.BATTLE);
	}

	/// <summary>
	/// Dragging over a target acts as a tap, so drag-to-aim reuses the tap logic.
	/// </summary>
	public void OnDragOverShip(GameObject go)
	{
		OnTapShip(go);
	}
	
	public void OnTapShip(GameObject go)
	{
		if (debug)
			Debug.Log("[ShipControl] OnTapShip()");
		
		// Taps count only while a selected room waits for a target, and IsValidTarget must accept
		// the ship's owner for that type.
		if (needsTarget)
		{
			ContextHUD ch = go.GetComponent<ContextHUD>();
			if (ch != null && selectedRoom.IsValidTarget(ch.ship.owner, RoomModel.ETargetType.SHIP))
			{
				savedTarget = ch.shipView.gameObject;
				savedTargetType = RoomModel.ETargetType.SHIP;
				minDelay = 0;
				
				// The non-forced DeselectUI keeps selectedRoom and needsTarget, so later taps can
				// still retarget the same room.
				DeselectUI();
				DispatchSavedTargetEvent();
			}
		}
	}
	
	public void OnDragOverRoom(GameObject go)
	{
		OnTapRoom(go);
	}
	
	/// <summary>
	/// Only leaving the currently saved room clears it; leaving any other room does nothing.
	/// </summary>
	public void OnDragOutRoom(GameObject go)
	{
		ContextHUD ch = go.GetComponent<ContextHUD>();
		if (ch != null && ch.room.gameObject == savedTarget)
		{
			savedTarget = null;
			DispatchSavedTargetEvent();
		}
	}
	
	public void OnTapRoom(GameObject go)
	{
		if (debug)
			Debug.Log("[ShipControl] OnTapRoom()");
		
		if (needsTarget)
		{
			ContextHUD ch = go.GetComponent<ContextHUD>();
			// IsValidTarget is passed the owner of the tapped room's model together with the ROOM
			// type.
			if (ch != null && selectedRoom.IsValidTarget(ch.room.model.owner, RoomModel.ETargetType.ROOM))
			{
				savedTarget = ch.room.gameObject;
				savedTargetType = RoomModel.ETargetType.ROOM;
				minDelay = 0;
				
				DeselectUI();
				DispatchSavedTargetEvent();
				
				savedRoom.shottingEffectTime = 1.5f;
			}
		}
	}
	
	public void  OnDragOverDrone(UnityEngine.GameObject go)
	{
		OnTapDrone(go);
	}
	
	public void OnDragOutDrone(GameObject go)
	{
		ContextHUD ch = go.GetComponent<ContextHUD>();
		if (ch != null && ch.drone.gameObject == savedTarget)
		{
			savedTarget = null;
			DispatchSavedTargetEvent();
		}
	}
	
	public void OnTapDrone(GameObject go)
	{
		if (debug)
			Debug.Log("[ShipControl] OnTapDrone()");
		
		if (needsTarget)
		{
			ContextHUD ch = go.GetComponent<ContextHUD>();
			if (ch != null && selectedRoom.IsValidTarget(ch.drone.model.owner, RoomModel.ETargetType.DRONE))
			{
				savedTarget = ch.drone.gameObject;
				savedTargetType = RoomModel.ETargetType.DRONE;
				minDelay = 0;
				DeselectUI();
				DispatchSavedTargetEvent();
			}
		}
	}
	
	/// <summary>
	/// Linear search of the ship's slots by model reference; null when the model belongs to no
	/// slot, and callers then return.
	/// </summary>
	private RoomView GetRoomView(RoomModel roomModel)
	{
		ShipView shipView = myShip.view;
		for (int i=0; i<shipView.slots.Count; i++)
		{
			if (shipView.slots[i].roomView != null && shipView.slots[i].roomView.model == roomModel)
			{
				return shipView.slots[i].roomView;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Forced clears the whole selection and announces a null room. Unforced only re-sends the
	/// current selection event, and it does nothing when no room is selected.
	/// </summary>
	public void DeselectUI(bool forced = false)
	{
		futureRoomButton = null;

		if (selectedRoom != null)
		{
			// When forced, no event (required for targeting) is fired, so force behaviour directly here
			if (forced)
			{
				needsTarget = false;
				selectedRoom = null;
				if (selectedButton != null)
					selectedButton.Deselect();
				selectedButton = null;
				
				roomButtonSelectedEvent.room = null;
				EventManager.Instance.DispatchEvent(roomButtonSelectedEvent);
			}
			else
				EventManager.Instance.DispatchEvent(roomButtonSelectedEvent);
		}
	}
	
	/// <summary>
	/// SlotSelected is subscribed to in Start but falls through here unhandled.
	/// </summary>
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		if (debug)
			Debug.Log("[ShipControl] OnCustomEvent() type: " + type.ToString() + "  event: " + ev.ToString());

		switch (type)
		{
		case EventManager.EventName.EndFight:
			EndFight ef = ev as EndFight;
			onEndGameEvent(ef.reason, ef.winner);
			break;
		}
	}

	public void OnRoomButtonDrag(GameObject go, Vector2 delta)
	{
		// The first drag from a newly pressed button selects that room before any aiming is drawn.
		if (selectedButton != futureRoomButton && futureRoomButton != null)
			// Select room
			OnRoomButton(futureRoomButton.gameObject);
		
		dragging = needsTarget;

		if (aimingLine != null && needsTarget)
		{
			aimingLine.gameObject.SetActive(true);
			// The touch point goes from UI screen space to world space, then into the line's local
			// space to match startAimingPosition.
			Vector3 targetPosition = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);
			Vector3 finalPosition = aimingLine.transform.InverseTransformPoint(targetPosition);
			finalPosition.z += 100; // Must be infront of tiles
			aimingLine.SetLocations(startAimingPosition, finalPosition);
		}
	}

	public void OnRoomButtonPress(GameObject go, bool press)
	{
		if (press)
		{
			// Only records the pressed button; selection waits for a drag or a click.
			futureRoomButton = go.GetComponent<RoomButton>();

			if (aimingLine != null)
			{
				startAimingPosition = aimingLine.transform.InverseTransformPoint(futureRoomButton.aimingAnchor.transform.position);
				startAimingPosition.z += 100; // Must be behind aiming line
			}
		}
		else
		{
			// Releasing ends the drag, which lets Update activate the room again.
			dragging = false;
			if (aimingLine != null)
				aimingLine.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Special rooms skip targeting. A ready room is authorised at once; otherwise, if the ship
	/// can't shoot it, the can't-shoot text is shown until Update clears it.
	/// </summary>
	public void OnRoomButtonSpecial(GameObject go)
	{
		if (debug)
			Debug.Log("[ShipControl] OnRoomButtonSpecial() GameObject: " + go.ToString());
		
		RoomButtonSpecial rbs = go.GetComponent<RoomButtonSpecial>();
		
		RoomView room = GetRoomView(rbs.room);
		if (room == null)
			return;

		if (myShip.IsRoomReady(room))
		{
			rbs.OneSelect();
			// Activate room
			InstanceManager.CurrentSceneManager.AuthActivateRoom(room);
			room.Preactivation();
		}
		else if (!myShip.model.CanShootRoom(room.model))
		{
			rbs.PlayOnClickEffect();
			
			ExternalViewUI mHUD = this.Hud;
			if (mHUD != null)
			{
				showingCantShootSpecialRoomFeedback = true;
				mHUD.ShowMainFeedbackText(CANT_SHOOT_SPECIAL_ROOM_FEEDBACK_TID);
			}
		}
	}
	
	/// <summary>
	/// Three cases in order. While another room waits for a target, a valid own room becomes that
	/// target. Tapping the selected room again cancels it. Any other room becomes the selection,
	/// unless its HP is exactly 0 or it is stunned.
	/// </summary>
	public void OnRoomButton(GameObject go)
	{
		if (debug)
			Debug.Log("[ShipControl] OnRoomButton() GameObject: " + go.ToString());
		
		RoomButton mRoomButton = go.GetComponent<RoomButton>();
		
		RoomView room = GetRoomView(mRoomButton.room);
		if (room == null)
			return;
		
		// If another room is waiting for target, this one becomes the target
		if (needsTarget && selectedRoom.IsValidTarget(room.model.owner, RoomModel.ETargetType.ROOM))
		{
			minDelay = 0;
			
			savedTarget = room.gameObject;
			savedTargetType = RoomModel.ETargetType.ROOM;
			DeselectUI();
			DispatchSavedTargetEvent();
		}
		else if (selectedRoom == room)
		{
			// Cancel selection
			needsTarget = false;
			DeselectUI(true);
			RemoveSavedButton();
			
			return;
		}
		else
		{
			if (room.model.currentHP == 0 || room.model.IsStunned())
				return;
			
			// The device becomes the selected device
			RemoveSavedButton();
			
			if (selectedButton != null)
				selectedButton.Deselect();
			
			selectedRoom = room;
			selectedButton = mRoomButton;
			
			roomButtonSelectedEvent.room = room;
			EventManager.Instance.DispatchEvent(roomButtonSelectedEvent);
			
			savedRoom = room;
			minDelay = 0;
			
			needsTarget = room.NeedsTarget();
			selectedButton.Select();

			// Saved room has changed, dispatch event so the server and the UI are informed
			DispatchSavedTargetEvent();
		}
	}
	
	/// <summary>
	/// Clears the saved room, target and type together and tells listeners.
	/// </summary>
	private void RemoveSavedButton()
	{
		savedRoom = null;
		savedTarget = null;
		savedTargetType = RoomModel.ETargetType.UNDEFINED;
		
		// Saved target and room are changed, dispatch an event so the UI is informed
		DispatchSavedTargetEvent();
	}
	
	/// <summary>
	/// Copies the current room, target and type into the reused event, so listeners see a null
	/// target whenever it was cleared.
	/// </summary>
	private void DispatchSavedTargetEvent()
	{
		savedCommandEvent.savedRoom = savedRoom;
		savedCommandEvent.savedTarget = savedTarget;
		savedCommandEvent.savedTargetType = savedTargetType;
		EventManager.Instance.DispatchEvent(savedCommandEvent);
	} 

	//Method for flash when HP are low
	float redFlashTimer = 0;

	/// <summary>
	/// One pooled string, taken on the first feedback and reused for later ones.
	/// </summary>
	SSString battleFeedbackText;

	/// <summary>
	/// Returns the string to the pool without clearing the field.
	/// </summary>
	private void ClearBattleFeedback()
	{
		if (battleFeedbackText != null)
		{
			SSString.ReturnSSString(battleFeedbackText);
		}
	}
	
	/// <summary>
	/// Does nothing while no UISceneController exists; the parameter is set only when it is
	/// non-empty.
	/// </summary>
	private void PlayBattleFeedback(string _tid, string param = "")
	{
		if (UISceneController.Instance != null)
		{
			if (battleFeedbackText == null)
			{
				battleFeedbackText = SSString.GetSSString();
			}

			battleFeedbackText.Tid = _tid;

			if (param != string.Empty)
			{
				battleFeedbackText.SetUParamText(0, param);
			}

			UISceneController.Instance.PlaySpeechBattleFeedback(battleFeedbackText);
		}
	}
	
	/// <summary>
	/// Set when the can't-shoot text is shown; Update polls it to know when to clear that text.
	/// </summary>
	bool showingCantShootSpecialRoomFeedback = false;
}
