/*
 * Connects one ship's model and view to the shared event manager for the length of a fight. Awake
 * and Start register this controller for fight, room, shield, drone, missile and flare events,
 * Start then dispatches a ShipControllerStart event carrying it, and OnDestroy unregisters it.
 * SetShipInfo has to supply the view, and the model taken from it, before Update or any event
 * arrives, because both read them without null checks. Each frame Update advances energy while
 * allowed, drops the ship once a lost fight leaves it with no HP or no live rooms, and animates
 * the cloak effect toward the model's Cloaked flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShipController : MonoBehaviour, EventListener 
{
	/// <summary>
	/// Length in seconds of the cloak fade in either direction; cloakedViewTimer counts down from
	/// it.
	/// </summary>
	const float CLOAKED_VIEW_SWITCH_ANIM_DURATION = 0.6f;

	/// <summary>
	/// WORKING is set in Awake; Update switches to DESTROYED once, and nothing here switches back.
	/// </summary>
	public enum EShipState
	{
		WORKING,
		DESTROYED
	}

	/// <summary>
	/// Off and On are resting states; the two switching states last
	/// CLOAKED_VIEW_SWITCH_ANIM_DURATION and then settle into On or Off.
	/// </summary>
	enum ECloakedViewState
	{
		Off,
		SwitchingOn,
		On,
		SwitchingOff
	}

	public ShipModel model;
	public ShipView view;
	public List<DroneView> drones = new List<DroneView>();

	public ShipController.EShipState state;

	/// <summary>
	/// Gates energy regeneration in Update: StartFight and ResumeFight set it, PauseFight clears
	/// it.
	/// </summary>
	public bool loadManaAllowed = false;

	/// <summary>
	/// Static, so shared by every ship controller; these toggles apply only when playing offline,
	/// the damage pair in OnChangeHealth and the mana pair in Update.
	/// </summary>
	public static bool damageToMyHull = true;
	public static bool damageToEnemyHull = true;

	public static bool loadManaPlayer = true;
	public static bool loadManaEnemy = true;

	/// <summary>
	/// Set only on the losing ship at EndFight and cleared at StartFight, so the destruction check
	/// in Update cannot run during a fight.
	/// </summary>
	bool canBeDestroyed = false;

	/// <summary>
	/// Seconds left in the current switch animation, and the effect strength from 0 to 100 that
	/// goes to the view.
	/// </summary>
	float cloakedViewTimer = 0;
	float cloakedViewEffectPercent = 0;
	ECloakedViewState cloakedViewState = ECloakedViewState.Off;

	#region defines
	#endregion defines

	#region MonoBehaviour
	// Use this for initialization
	public void Awake() 
	{
		// Fight lifecycle events are registered in Awake and the rest in Start; OnDestroy removes
		// all twelve.
		EventManager.Instance.AddEventListener(EventManager.EventName.StartFight, this);

		EventManager.Instance.AddEventListener(EventManager.EventName.PauseFight, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.ResumeFight, this);

		state = ShipController.EShipState.WORKING;
	}

	void Start () 
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomPreActivated, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.ShieldEvent, this);

		EventManager.Instance.AddEventListener(EventManager.EventName.ShipDamageImpact, this);

		EventManager.Instance.AddEventListener(EventManager.EventName.SlotSelected, this);

		EventManager.Instance.AddEventListener(EventManager.EventName.DroneCommand, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.MissileCommand, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.FlaresEvent, this);


		EventManager.Instance.AddEventListener(EventManager.EventName.ReadyForAFight, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);


		// Dispatched after this controller's own registrations, so listeners receive a fully
		// subscribed controller.
		ShipControllerStart ev = new ShipControllerStart();
		ev.ship = this;
		EventManager.Instance.DispatchEvent(ev);
	}

	void OnDestroy()
	{
		// Unsubscribing is skipped when no event manager instance exists at teardown.
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomPreActivated, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShieldEvent, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipDamageImpact, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SlotSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.StartFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PauseFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ResumeFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneCommand, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.MissileCommand, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.FlaresEvent, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ReadyForAFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
		}

		model = null;
		view = null;
		drones = null;
	}

	public void SetShipInfo(ShipView _ship)
	{
		// The model always comes from the view, which keeps the two paired.
		view = _ship;
		model = view.model;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (loadManaAllowed == true)
		{
			if (InstanceManager.MyUserData.playOffline == true)
			{
				// && binds tighter than ||, so this reads (player flag and own ship) or (enemy
				// flag and other ship); online play always advances energy.
				if (ShipController.loadManaPlayer == true && model.owner == InstanceManager.RequestNetwork.i_uid || ShipController.loadManaEnemy == true && model.owner != InstanceManager.RequestNetwork.i_uid)
				{
					model.AdvanceEnergy(Time.deltaTime);
				}
			}
			else
			{
				model.AdvanceEnergy(Time.deltaTime);
			}
		}

		if (state != ShipController.EShipState.DESTROYED && canBeDestroyed == true)
		{
			if (model.currentHP <= 0 || model.HasRoomsAlive() == false)
			{
				// The local player's ship falls after 0.15 s and any other ship after 0.5 s;
				// setting DESTROYED right away keeps Fall from being called again on later frames.
				float delay  = model.owner == InstanceManager.RequestNetwork.i_uid ? 0.15f : 0.5f;

				view.Fall(delay);
				state = ShipController.EShipState.DESTROYED;
			}
		}

		// Cheat keys: C collides the local ship into its enemy, and X does the same from the enemy
		// controller's side. GetKey reports a held key, so the collision repeats on every frame
		// the key stays down.
		if (InstanceManager.Config.AreCheatsEnabled() && InstanceManager.Config.UseKeyboard())
		{
			bool keyC = Input.GetKey(KeyCode.C);
			if (keyC == true && model.owner == InstanceManager.RequestNetwork.i_uid)
			{
				ShipController other = InstanceManager.CurrentSceneManager.GetEnemyShip(model.owner);
				view.CollideAgainstView(other.view, new DeltaState());
			}
			
			bool keyX = Input.GetKey(KeyCode.X);
			if (keyX == true && model.owner != InstanceManager.RequestNetwork.i_uid)
			{
				ShipController other = InstanceManager.CurrentSceneManager.GetEnemyShip(model.owner);
				view.CollideAgainstView(other.view, new DeltaState());
			}
		}

		UpdateCloakedView();
	}

	#endregion MonoBehaviour

	#region public
	public long GetOwner()
	{
		return model.owner;
	}

	public void SetOwner(long o)
	{
		model.owner = o;
	}

	/// <summary>
	/// Negative health is damage. Offline, the hull toggles can drop damage for one side, while
	/// healing and online damage always reach the model.
	/// </summary>
	public void OnChangeHealth(int health)
	{
		if (InstanceManager.MyUserData.playOffline == true && health < 0)
		{
			if (ShipController.damageToMyHull == false && model.owner == InstanceManager.RequestNetwork.i_uid)
			{
				return;
			}
			if (ShipController.damageToEnemyHull == false && model.owner != InstanceManager.RequestNetwork.i_uid)
			{
				return;
			}
		}

		model.OnChangeHealth(health, null);
	}

	public void DischargeEnergy(float energyDischarge)
	{
		model.DischargeEnergy(energyDischarge);
	}
	#endregion public

	#region public EventListener
	/// <summary>
	/// Every registered controller gets the same broadcast, so most cases first filter to this ship
	/// by owner id or view identity.
	/// </summary>
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) 
	{
		switch (type)
		{
		case EventManager.EventName.StartFight:
		{
			canBeDestroyed = false;
			loadManaAllowed = true;
			model.currentEnergy = 0;
			model.energyRenegerationTimeElapsed = 0;

			// Flares and shield start at floor(max × defensesReady), for example max 5 and 0.5
			// give 2; the fallback of 0 starts both empty.
			float defensePercent = RulesManager.Instance.settings.GetAsFloat("defensesReady", 0);
			model.CurrentFlares = Mathf.FloorToInt(model.GetMaxFlares(false) * defensePercent);
			model.currentShield = Mathf.FloorToInt(model.GetMaxShield(false) * defensePercent);

			model.drones.Clear();
			
			model.calculateDamagesForShieldAndFlaresPercent();
		}
			break;

		case EventManager.EventName.ReadyForAFight:
			// Defenses and drones are cleared before the fight starts.
			model.CurrentFlares = 0;
			model.currentShield = 0;
			model.drones.Clear();
			break;

		case EventManager.EventName.EndFight:
		{
			EndFight ef = ev as EndFight;
			// Only a ship whose owner differs from the winner becomes destroyable.
			if (ef.winner != GetOwner())
			{
				canBeDestroyed = true;
			}
		}
			break;
		case EventManager.EventName.PauseFight:
			loadManaAllowed = false;
			break;
		case EventManager.EventName.ResumeFight:
			loadManaAllowed = true;
			break;
		case EventManager.EventName.ShipDamageImpact:
		{
			ShipDamageImpact sdp = ev as ShipDamageImpact;
			// Events with no target room, or hitting another ship's room, are ignored.
			if (sdp.to != null && sdp.to.roomView.model.owner == model.owner)
			{
                view.ImpactVibration(sdp.position, sdp.normal, 1f);
			}
		}
			break;

		case EventManager.EventName.RoomPreActivated:
		{
			RoomPreActivated r = ev as RoomPreActivated;
			// Energy is charged only when the activated room sits in one of this ship's slots.
			if (view.slots.Contains(r.room.parentSlot) == true)
			{
				ConsumeEnergy(r.room);
			}
		}
			break;
			
		case EventManager.EventName.ShieldEvent:
		{
			ShieldEvent se = ev as ShieldEvent;
			if (se.ship == view)
			{
				model.AddShield(se.ammount, null);
			}
		}
			break;

		case EventManager.EventName.DroneCommand:
		{
			DroneCommand dc = ev as DroneCommand;
			if (dc.drone.model.owner == model.owner)
			{
				// The view list and the model list of drones change together; commands other than
				// these two are ignored.
				switch(dc.command)
				{
				case "start": 
					drones.Add(dc.drone);
					model.drones.Add(dc.drone.model);
					break;
				case "destroy":
					drones.Remove(dc.drone);
					model.drones.Remove(dc.drone.model);
					break;
				}
			}
		}
			break;
		case EventManager.EventName.MissileCommand:
		{
			MissileCommand mc = ev as MissileCommand;
			if (mc.command == MissileCommand.ECommand.START)
			{
				// On launch, this ship's own ship-fired missiles call Recoil, and enemy missiles
				// may be countered with a flare.
				if (mc.missile.owner == model.owner)
				{
					if (mc.missile.isFromShip)
					{
						Recoil();
					}
				}
				else
				{
					// A flare is spent only when the missile's delta state carries flares and its
					// weapon is blockable.
					if (mc.missile.deltaState.GetTotalFlares() != 0 && mc.missile.weaponData.blockable == true)
					{
						model.CurrentFlares -= 1;
						LaunchFlare(mc.missile);
					}

				}
			}
		}
			break;
		case EventManager.EventName.FlaresEvent:
			FlaresEvent fe = ev as FlaresEvent;
			if (fe.ship == view)
			{
				// Added flares are clamped to GetMaxFlares(true): 3 plus 4 with a max of 5 gives
				// 5.
				model.CurrentFlares += fe.ammount;
				if (model.CurrentFlares > model.GetMaxFlares(true))
				{
					model.CurrentFlares = model.GetMaxFlares(true);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Picks one live support room that has flare capacity, uniformly at random (the int Range
	/// excludes its max). With no candidate or no matching slot, no flare is launched, though the
	/// caller has already deducted it.
	/// </summary>
	void LaunchFlare(Missile m)
	{
		List<RoomModel> supportRooms = new List<RoomModel>();
		for(int i=0; i<model.rooms.Count; i++)
		{
			RoomModel r = model.rooms[i];
			if (r.currentHP > 0 && r.roomData.type == RoomData.ERoomType.SUPPORT && r.roomData.support.flares > 0)
			{
				supportRooms.Add(r);
			}
		}
		
		if (supportRooms.Count > 0)
		{
			RoomModel r = supportRooms[UnityEngine.Random.Range(0, supportRooms.Count)];
			
			SlotView slot = view.GetSlotFromRoomId(r.roomId);
			if (slot != null)
			{
				SupportRoomView supportRoom = slot.roomView as SupportRoomView;
				supportRoom.LaunchFlare(m);
			}
		}
	}

	public void Recoil()
	{
	}

	public bool IsRoomReady(int slotIndex)
	{
		RoomView r = view.slots[slotIndex].roomView;
		return IsRoomReady(r);
	}

	public bool IsRoomReady(RoomView r)
	{
		return model.IsRoomReady(r.model);
	}

	public int CheckShield(int damage)
	{
		damage = model.CheckShield(damage, null);
		return damage;
	}

	/// <summary>
	/// ConsumeEnergy and ReturnEnergy undo each other; special rooms cost nothing either way.
	/// </summary>
	public void ConsumeEnergy(RoomView room)
	{
		if (room.model.IsSpecial() == false)
		{
			model.currentEnergy -= (float)room.model.cost;
		}
	}

	public void ReturnEnergy(RoomView room)
	{
		if (room.model.IsSpecial() == false)
		{
			model.currentEnergy += room.model.cost;
		}
	}

	/// <summary>
	/// Ready rooms are returned in slot order.
	/// </summary>
	public List<RoomView> GetReadyRooms()
	{
		List<RoomView> res = new List<RoomView>();
		for(int i=0, count = view.slots.Count; i<count; ++i)
		{
			if (IsRoomReady(view.slots[i].roomView) == true)
			{
				res.Add(view.slots[i].roomView);
			}
		}
		
		return res;
	}

	public bool IsSomethingToRepair()
	{
		return model.IsSomethingToRepair();
	}

	/// <summary>
	/// Empty slots and slots without a room are skipped; the first room with a matching id is
	/// returned, or null.
	/// </summary>
	public RoomView GetRoomById(int roomId)
	{
		for(int i=0, count = view.slots.Count; i<count; ++i)
		{
			SlotView sView = view.slots[i];
			if (sView != null && sView.roomView != null)
			{
				RoomView r = sView.roomView;
				if (r.model.roomId == roomId)
				{
					return r;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Searches only drones added through a DroneCommand "start".
	/// </summary>
	public DroneView GetDroneById(int dronId)
	{
		for(int i=0, count = drones.Count; i<count; ++i)
		{
			if (drones[i].model.droneId == dronId)
			{
				return drones[i];
			}
		}
		return null;
	}
	#endregion public EventListener
	
	#region cloaked view logic
	/// <summary>
	/// The setter acts only on a real change: it resets the timer and effect percent to the new
	/// state's starting point and pushes them to the view.
	/// </summary>
	ECloakedViewState CloakedViewState
	{
		get
		{
			return cloakedViewState;
		}
		set
		{
			if (cloakedViewState != value)
			{
				cloakedViewState = value;
				
				switch (cloakedViewState)
				{
				case ECloakedViewState.Off:
					cloakedViewEffectPercent = 0.0f;
					cloakedViewTimer = 0.0f;
					break;
				case ECloakedViewState.On:
					cloakedViewEffectPercent = 100.0f;
					cloakedViewTimer = 0.0f;
					break;
				case ECloakedViewState.SwitchingOn:
					cloakedViewEffectPercent = 0.0f;
					cloakedViewTimer = CLOAKED_VIEW_SWITCH_ANIM_DURATION;
					break;
				case ECloakedViewState.SwitchingOff:
					cloakedViewEffectPercent = 100.0f;
					cloakedViewTimer = CLOAKED_VIEW_SWITCH_ANIM_DURATION;
					break;
				}
				
				SetupAllCloakedViews();
			}
		}
	}

	bool IsViewCloaked()
	{
		return CloakedViewState != ECloakedViewState.Off;
	}
	
	void SetupAllCloakedViews()
	{
		if (view != null)
		{
			SetupCloakedView(view.CloakedView);
		}
	}
	
	void SetupCloakedView(CloakedView value)
	{
		if (value != null)
		{
			value.Cloaked = IsViewCloaked();
			value.SetEffectPercent(cloakedViewEffectPercent);
		}
	}

	void UpdateCloakedView()
	{
		bool animHappened = false;
		
		// animHappened is true only on the frame the timer reaches zero.
		if (cloakedViewTimer > 0)
		{
			cloakedViewTimer -= Time.deltaTime;
			if (cloakedViewTimer <= 0)
			{
				cloakedViewTimer = 0;
				animHappened = true;
			}
		}
		
		bool modelCloaked = model.Cloaked;
		bool viewCloakingActive = (CloakedViewState == ECloakedViewState.On || CloakedViewState == ECloakedViewState.SwitchingOn);
		
		// A mismatch with the model begins a switch toward it; reversing mid-animation restarts
		// from the opposite end at full duration.
		if (modelCloaked != viewCloakingActive)
		{
			if (modelCloaked)
			{
				CloakedViewState = ECloakedViewState.SwitchingOn;
			}
			else
			{
				CloakedViewState = ECloakedViewState.SwitchingOff;
			}
		}
		else
		{
			switch (CloakedViewState)
			{
			case ECloakedViewState.SwitchingOn:
				if (animHappened)
				{
					CloakedViewState = ECloakedViewState.On;
				}
				else
				{
					// With 0.15 s left of 0.6, the effect is (1 − 0.25) × 100 = 75 while switching
					// on, and 25 while switching off.
					cloakedViewEffectPercent = (1.0f - (cloakedViewTimer / CLOAKED_VIEW_SWITCH_ANIM_DURATION)) * 100.0f;
					SetupAllCloakedViews();
				}
				break;
			case ECloakedViewState.SwitchingOff:
				if (animHappened)
				{
					CloakedViewState = ECloakedViewState.Off;
				}
				else
				{
					cloakedViewEffectPercent = (cloakedViewTimer / CLOAKED_VIEW_SWITCH_ANIM_DURATION) * 100.0f;
					SetupAllCloakedViews();
				}
				break;
			}
		}
	}
	#endregion cloaked view logic
}
