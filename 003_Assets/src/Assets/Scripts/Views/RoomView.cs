/*
 * Presents one ship room. It mirrors a RoomModel's state into particle effects. While the fight is
 * allowed it advances the model's timer, and when HP falls to zero it plays a destruction effect
 * and sound and raises a RoomDestroyed event. It listens on the EventManager for fight lifecycle
 * and repair events, subscribing in Awake and Start and unsubscribing in OnDestroy; the
 * StartFight, EndFight, PauseFight and ResumeFight events set the allowed flag that gates model
 * updates. Burning deltas that arrive through DelayedAction are cloned and queued, then applied by
 * ExecuteBurningDelta once the model reports burning, or flushed before Burning adds a new burn.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomView : MonoBehaviour, EventListener
{
	private const string DEBUG_TAG = "[Room View] ";
	public delegate void OnDetach();
	public OnDetach onDetach;
	#region Inspector Variables
	public RoomModel model;
	[HideInInspector]
	public SlotView parentSlot;
	
	/// <summary>
	/// Each effect prefab is paired with a private ParticleSystem that CheckEffect creates the
	/// first time its condition holds, then reuses and toggles between Play and Stop.
	/// </summary>
	public GameObject stunParticlePrefab;
	                  private ParticleSystem stunParticle;
	public GameObject burningParticlePrefab;
	                  private ParticleSystem burningParticle;
	public GameObject chargingParticlePrefab;
	                  private ParticleSystem chargingParticle;
	[HideInInspector]
	                  private ParticleSystem shottingParticle;
	public GameObject shottingParticlePrefab;
	/// <summary>
	/// Countdown in seconds, decremented in Update; while it is above zero the shooting particle
	/// plays at double scale.
	/// </summary>
	public float      shottingEffectTime;
	public GameObject repairParticlePrefab;
	                  private ParticleSystem repairingParticle;
	public Transform  effectParticlesRoot;

	public AudioClip onRoomDestroyedSound;

	public GameObject onRoomDestroyedParticle;

	[HideInInspector]
	public GameObject lastTarget;
	[HideInInspector]
	public float lastTargetTime;
	
	/// <summary>
	/// HP seen on the previous allowed Update; only a change that lands on exactly 0 triggers the
	/// destruction handling.
	/// </summary>
	private int lastHP;

	public List<GameObject> damagedParticlePrefabs = new List<GameObject>();
	private List<ParticleSystem> damagedParticle = new List<ParticleSystem>();

	public Vector3 asset3DPosition;
	
	/// <summary>
	/// Gates model.UpdateTime and HP change detection. EndFight and PauseFight clear it; StartFight
	/// and ResumeFight set it.
	/// </summary>
	protected bool allowed = true;
	
	/// <summary>
	/// Counts down in Update and can overshoot below zero by up to one frame's deltaTime.
	/// </summary>
	public float waitActivationTime;
	
	/// <summary>
	/// FIFO of cloned DeltaStates carrying burning results; each clone is released with
	/// DisposeClone once it has been applied.
	/// </summary>
	private List<DeltaState> delayedBurnings = new List<DeltaState>();
	#endregion
	
	public static int nextDroneId = 0;
	
	#region Events
	/// <summary>
	/// One static instance is shared by every room, and its fields are overwritten before each
	/// dispatch, so a listener that keeps the object sees whichever room dispatched last.
	/// </summary>
	private static RoomActivated roomActivatedEvent = new RoomActivated();

	private static RoomPreActivated roomPreActivatedEvent = new RoomPreActivated();
	/// <summary>
	/// Checked by Damage only when playing offline, to suppress damage to the local player's rooms
	/// or to enemy rooms.
	/// </summary>
	public static bool damageToMyRooms = true;
	public static bool damageToEnemyRooms = true;
	#endregion

	private bool log = true;
	
	#region Unity Methods
	public virtual void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.StartFight, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.PauseFight, this, false);
		EventManager.Instance.AddEventListener (EventManager.EventName.ResumeFight, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.ReadyForAFight, this, false);

		// Loading from Resources replaces any prefab assigned in the inspector.
		shottingParticlePrefab = Resources.Load("Prefabs/Particles/particle_start_shotting_room") as GameObject;
		
	}
	
	public virtual void Start()
	{
		// Repair listeners are added in Start, while the fight events are added in Awake;
		// OnDestroy removes all seven.
		EventManager.Instance.AddEventListener(EventManager.EventName.RepairSpecial, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.RepairRoom, this, false);
		InitParticles();
		// InitParticles must run first so the damage particles exist before their state is set
		// from the current HP.
		CheckDamageParticles();
		if(model != null)
		{
			// Seeding lastHP keeps the first Update from treating the starting HP as a change.
			lastHP = model.currentHP;
		}
	}
	
	/// <summary>
	/// Instantiates every damage prefab at the room's pose and parents it to the room; an instance
	/// without a ParticleSystem on its root stays in the scene but is not tracked.
	/// </summary>
	private void InitParticles()
	{
		foreach(GameObject prefab in damagedParticlePrefabs)
		{
			GameObject go = GameObject.Instantiate(prefab, transform.position, transform.rotation) as GameObject;
			go.transform.parent = transform;
			ParticleSystem ps = go.GetComponent<ParticleSystem>();
			if(ps != null)
			{
				damagedParticle.Add(ps);
			}
		}
	}
	
	public virtual void OnDestroy()
	{
		// The manager can already be gone when objects are torn down, so unsubscribing is skipped
		// in that case.
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RepairSpecial, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RepairRoom, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.StartFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PauseFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ResumeFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ReadyForAFight, this);
		}
		onDetach = null;
		model=null;
		parentSlot=null;
		
		damagedParticlePrefabs = null;
		damagedParticle = null;

		stunParticlePrefab=null;
		stunParticle = null;
		burningParticlePrefab=null;
		burningParticle = null;
		chargingParticlePrefab=null;
		chargingParticle=null;
		repairParticlePrefab=null;
		repairingParticle=null;
		effectParticlesRoot=null;
		onRoomDestroyedSound=null;
		onRoomDestroyedParticle=null;
		lastTarget=null;
		delayedBurnings=null;
		
	}
	#endregion
	
	private void Log(string message)
	{
		if(log)
		{
        	Debug.Log(DEBUG_TAG + message);
		}
	}
	
	#region Update & Effects
	/// <summary>
	/// Order per frame: timers, status effects, damage particles, then model time and HP tracking
	/// while allowed, and last the queued burning deltas.
	/// </summary>
	public virtual void Update()
	{
		if(model == null)
			return;

		if(waitActivationTime > 0)
			waitActivationTime -= Time.deltaTime;

		if(shottingEffectTime > 0)
			shottingEffectTime -= Time.deltaTime;

		CheckEffect(model.IsBurning(),		ref burningParticle, 	burningParticlePrefab);
		CheckEffect(model.IsStunned(),		ref stunParticle, 		stunParticlePrefab);
		CheckEffect(model.IsCharging(),		ref chargingParticle, 	chargingParticlePrefab);
		CheckEffect(shottingEffectTime > 0, ref shottingParticle, 	shottingParticlePrefab, true);
		
		CheckDamageParticles();
		// Pause and end of fight freeze the model's time and HP tracking, while effects keep
		// following the model's state.
		if(allowed)
		{
			model.UpdateTime(Time.deltaTime, null);
			if(lastHP != model.currentHP)
			{
				lastHP = model.currentHP;
				// Example: HP 5 drops to 0 and destruction runs once. Later frames see lastHP 0
				// unchanged and do nothing more. A repair to 3 followed by another drop to 0 runs
				// it again.
				if(lastHP == 0)
				{//Destroy
					if(onRoomDestroyedParticle != null)
					{
						GameObject particle = GameObject.Instantiate(onRoomDestroyedParticle) as GameObject;
						if(effectParticlesRoot != null)
						{
							particle.transform.parent = effectParticlesRoot;
						}
						else
						{
							particle.transform.parent = transform;
						}
						particle.transform.localPosition = Vector3.zero;
						particle.transform.localRotation = Quaternion.identity;
					}
					
					InstanceManager.AudioManager.PlayClipAtPoint(onRoomDestroyedSound, transform.position, 1f);
					RoomDestroyed rd = new RoomDestroyed();
					rd.room = this;
					EventManager.Instance.DispatchEvent(rd);
				}
			}
		}
		
		// Burning deltas wait until the model reports burning. Each pass applies the oldest,
		// disposes its clone and removes it.
		while(model.IsBurning() && delayedBurnings.Count > 0)
		{
			DeltaState deltaState = delayedBurnings[0];
			ExecuteBurningDelta(deltaState);
			deltaState.DisposeClone();
			delayedBurnings.RemoveAt(0);
		}
	}
	
	/// <summary>
	/// _ps is passed by ref so the caller's field keeps the instance. The prefab is instantiated
	/// only when the effect is active and no system exists yet, parented under effectParticlesRoot
	/// if set (else the room) with a zeroed local pose. After that, only transitions call Play or
	/// Stop.
	/// </summary>
	protected void CheckEffect(bool _isActive, ref ParticleSystem _ps, GameObject _prefab, bool zoom = false)
	{
		if(_isActive && _ps == null && _prefab != null)
		{
			GameObject go = GameObject.Instantiate(_prefab) as GameObject;
			if(effectParticlesRoot != null)
			{
				go.transform.parent = effectParticlesRoot;
			}
			else
			{
				go.transform.parent = transform;
			}
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			_ps = go.GetComponentInChildren<ParticleSystem>();
			if(zoom)
				go.transform.localScale = new Vector3(2, 2, 2);
		}
		if(_ps != null)
		{
			if(!_ps.isPlaying && _isActive)
			{
				_ps.Play(true);
			}
			else if(_ps.isPlaying && !_isActive)
			{
				_ps.Stop(true);
			}
		}
	}
	#endregion
	
	public virtual void onSelected()
	{
	}
	
	public virtual void onDeselected()
	{
	}
	
	#region Public Methods
	public void DetachFromSlot()
	{
		if(onDetach != null)
        {
			onDetach();
		}
	}
	
	#region EventListener
	/// <summary>
	/// RepairSpecial repairs every room whose owner matches the event; RepairRoom repairs only the
	/// view named in the event.
	/// </summary>
	public virtual void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch(type)
		{
		case EventManager.EventName.RepairSpecial:
			RepairSpecial rs = ((CustomEvent)ev) as RepairSpecial;
			if(rs.owner == model.owner)
			{
				Repair(rs.repairValue);
			}
			break;
		case EventManager.EventName.RepairRoom:
			RepairRoom rm = ((CustomEvent)ev) as RepairRoom;
			if(rm.rv == this)
			{
				Repair(rm.repairValue);
			}
			break;
		case EventManager.EventName.StartFight:
			// Re-enables updates and loading, starts special loading after the ship definition's
			// specialAttackReady delay (0 if absent), and restores full HP.
			allowed = true;
			model.loadAllowed = true;
			// On start charge specials. Must have delaye because someroom start in loading state
			// And this is set first to true even when they want to be in loading state
			float waitTime = parentSlot.parentShip.model.shipData.shipDefinition.GetAsFloat("specialAttackReady",0);
			model.SetLoading(waitTime);
			//Restore all rooms to full hp
			model.currentHP = model.GetMaxHP();
		break;		
		case EventManager.EventName.EndFight:
			// Stops model updates and deactivates the model for the end of the fight.
			allowed = false;
		model.Deactivate();
			break;
		// Same loading delay and HP restore as StartFight, but leaves allowed unchanged.
		case EventManager.EventName.ReadyForAFight:
			// On start charge specials. Must have delaye because someroom start in loading state
			// And this is set first to true even when they want to be in loading state
			float waitTime2 = parentSlot.parentShip.model.shipData.shipDefinition.GetAsFloat("specialAttackReady",0);
			model.SetLoading(waitTime2);
			//Restore all rooms to full hp
			model.currentHP = model.GetMaxHP();
			break;
		// Pause and resume only toggle allowed; effects and the burning queue still run.
		case EventManager.EventName.PauseFight:
			allowed = false;
			break;
		case EventManager.EventName.ResumeFight:
			allowed = true;
			break;
		}
	}
	
	#endregion
	
	/// <summary>
	/// Dispatches the shared pre-activation event with this room set.
	/// </summary>
	public virtual void Preactivation()
	{
		roomPreActivatedEvent.room = this;
		EventManager.Instance.DispatchEvent(roomPreActivatedEvent);
	}
	
	public virtual void StopPreactivation()
	{
		
	}
	
	/// <summary>
	/// Logs and dispatches the shared activated event. Its target field is not set here, so it
	/// keeps whatever ActivateOn last stored.
	/// </summary>
	public virtual void Activate(DeltaState _deltaState)
	{
		Log("User: " + model.owner + " Activating: " + model.roomData.sku);
		roomActivatedEvent.room = this;
		EventManager.Instance.DispatchEvent(roomActivatedEvent);
	}
	#endregion
	
	
	public virtual void PreactivationOn(GameObject go)
	{
		roomPreActivatedEvent.room = this;
		EventManager.Instance.DispatchEvent(roomPreActivatedEvent);
	}
	
	public virtual void StopPreactivation(GameObject go)
	{
		
	}

	public virtual void SetNextStopper(DroneView dr)
	{
		
	}
	
	/// <summary>
	/// Records the target and the current time for later reads, then dispatches the activated event
	/// with that target.
	/// </summary>
	public virtual void ActivateOn(GameObject go, DeltaState _deltaState)
	{
		Log("User: " + model.owner + " Activating: " + model.roomData.sku);
		lastTarget = go;
		lastTargetTime = Time.time;
		roomActivatedEvent.room = this;
		roomActivatedEvent.target = go;
		EventManager.Instance.DispatchEvent(roomActivatedEvent);
	}
	
	/// <summary>
	/// Burning deltas are cloned and queued only when they contain an entry for this room's owner.
	/// Shock applies the stun stored under this room's id.
	/// </summary>
	public virtual void DelayedAction(GameMessage.Delayed.DelayedOrigin origin, DeltaState _deltaState, GameObject target=null)
	{
		switch(origin)
		{
		case GameMessage.Delayed.DelayedOrigin.Burning:
			if(_deltaState.usersDelta.ContainsKey(model.owner))
			{
				DeltaState deltaState = _deltaState.GetClone();
				delayedBurnings.Add(deltaState);
			}
			break;
		case GameMessage.Delayed.DelayedOrigin.Shock:
			if(_deltaState.usersDelta.ContainsKey(model.owner))
			{
				UserDelta ud = _deltaState.usersDelta[model.owner];
				if(ud.stunned.ContainsKey(model.roomId))
				{
					model.ModStun(ud.stunned[model.roomId]);
				}
			}
			break;
		}
		
		// For every origin except Burning, the owner's flare, shield and shieldStunned changes are
		// added to the ship. Each is then zeroed, so applying the same UserDelta again adds
		// nothing more.
		if(origin != GameMessage.Delayed.DelayedOrigin.Burning && _deltaState.usersDelta.ContainsKey(model.owner))
		{
			UserDelta ud = _deltaState.usersDelta[model.owner];
			if(ud.flare != 0)
			{
				model.parentShip.CurrentFlares += ud.flare;
				ud.flare = 0;
			}
			
			if(ud.shield != 0)
			{
				model.parentShip.currentShield += ud.shield;
				ud.shield = 0;
			}
			
			if(ud.shieldStunned != 0)
			{
				model.parentShip.CurrentShieldStunned += ud.shieldStunned;
				ud.shieldStunned = 0;
			}
		}
	}
	
	/// <summary>
	/// Applies one burning result for this room's owner. roomsHP holds a negated amount: an entry
	/// of -4 becomes Damage(4) and RemoveBurning(1, 4).
	/// </summary>
	public void ExecuteBurningDelta(DeltaState _deltaState)
	{
		if(_deltaState.usersDelta.ContainsKey(model.owner))
		{
			UserDelta ud = _deltaState.usersDelta[model.owner];
			if(ud.roomsHP.ContainsKey(model.roomId))
			{
				model.Damage(-ud.roomsHP[model.roomId], null);
				model.RemoveBurning(1, -ud.roomsHP[model.roomId]);
			}
			
			// Iterates backwards so RemoveAt does not shift unvisited entries.
			for(int i=ud.cancelled.Count-1; i > -1; i--)
			{
				if(ud.cancelled[i].id == model.roomId)
				{
					model.RemoveBurning(ud.cancelled[i].count, ud.cancelled[i].dps);
					ud.cancelled.RemoveAt(i);
				}
			}
			
			if(ud.shipHP != 0)
			{
				// shipHP is negated into a damage amount in the same way as room HP.
				model.parentShip.DamageShip(-ud.shipHP, null, null);
			}
			
			if(ud.flare != 0)
			{
				model.parentShip.CurrentFlares += ud.flare;
				ud.flare = 0;
			}
			
			if(ud.shield != 0)
			{
				model.parentShip.currentShield += ud.shield;
				ud.shield = 0;
			}		
			
			if(ud.shieldStunned != 0)
			{
				model.parentShip.CurrentShieldStunned += ud.shieldStunned;
				ud.shieldStunned = 0;
			}			
			
			if(ud.dronesHP.Count > 0)
			{
				// Drone HP changes are applied to the owner's drones by id; ids with no live drone
				// are skipped.
				ShipController ship = InstanceManager.CurrentSceneManager.GetShipById(model.owner);
				foreach(KeyValuePair<int, int> pair in ud.dronesHP)
				{
					DroneView drone = ship.GetDroneById(pair.Key);
					if(drone != null)
					{
						drone.DroneImpact(-pair.Value, 0f, 0f, 0, false);
					}
				}
			}
		}
	}

	#region Get&Set
	public virtual bool IsActive()
	{
		return model.IsActivated();
	}

	public virtual float GetActiveTime()
	{
		return 0;
	}
	
	public virtual bool IsReady()
	{
		return model.IsReady();
	}

	/// <summary>
	/// True for any targeting type other than NONE.
	/// </summary>
	public virtual bool NeedsTarget()
	{
		if(model.roomData.targeting != RoomData.ETargetingType.NONE)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps the room's targeting type to an owner and target-kind rule. Example: OPPONENT_ROOM with
	/// a different owner and type ROOM gives true. Targeting types not listed give false.
	/// </summary>
	public virtual bool IsValidTarget(long owner, RoomModel.ETargetType type)
	{
		var valid = false;
		switch(model.roomData.targeting)
		{
		case RoomData.ETargetingType.OPPONENT_SHIP:
		case RoomData.ETargetingType.OPPONENT_HULL:
			valid = owner != model.owner && type == RoomModel.ETargetType.SHIP;
			break;
		case RoomData.ETargetingType.OPPONENT_ROOM:
			valid = owner != model.owner && type == RoomModel.ETargetType.ROOM;
			break;
		case RoomData.ETargetingType.PLAYER_ROOM:
			valid = owner == model.owner && type == RoomModel.ETargetType.ROOM;
			break;
		case RoomData.ETargetingType.PLAYER_SHIP:
			valid = owner == model.owner && type == RoomModel.ETargetType.SHIP;
			break;
		case RoomData.ETargetingType.OPPONENT_ALL:
		case RoomData.ETargetingType.OPPONENT_GROUP:
			valid = owner != model.owner && (type == RoomModel.ETargetType.ROOM || type == RoomModel.ETargetType.DRONE);
			break;
		}
		return valid;
	}
	
	#endregion

	#region Private Methods
	/// <summary>
	/// Repairs the model, then plays the repair particle, created once under the room's own
	/// transform rather than effectParticlesRoot.
	/// </summary>
	public void Repair(int ammount)
	{
		model.Repair(ammount, null);
		
		if(repairingParticle == null && repairParticlePrefab != null)
		{
			GameObject go = GameObject.Instantiate(repairParticlePrefab) as GameObject;
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			repairingParticle = go.GetComponentInChildren<ParticleSystem>();
		}
		
		if(repairingParticle != null)
		{
			repairingParticle.Play(true);
		}
	}
	
	public virtual void Damage(int ammount)
	{
		// The offline filters compare the room owner with the local user's id; online play always
		// reaches model.Damage.
		if(InstanceManager.MyUserData.playOffline)
		{
			if(!RoomView.damageToMyRooms && model.owner == InstanceManager.RequestNetwork.i_uid)
				return;
			else if(!RoomView.damageToEnemyRooms && model.owner != InstanceManager.RequestNetwork.i_uid)
				return;
		}
		model.Damage(ammount, null);
	}
	
	/// <summary>
	/// Removes this room's cancelled burns from the owner's delta, the same way ExecuteBurningDelta
	/// does; a null delta is ignored.
	/// </summary>
	public void CancelDamage(DeltaState _deltaState)
	{
		if(_deltaState != null && _deltaState.usersDelta.ContainsKey(model.owner))
		{
			UserDelta ud = _deltaState.usersDelta[model.owner];
			for(int i=ud.cancelled.Count-1; i >= 0; i--)
			{
				if(ud.cancelled[i].id == model.roomId)
				{
					model.RemoveBurning(ud.cancelled[i].count, ud.cancelled[i].dps);
					ud.cancelled.RemoveAt(i);
				}
			}
		}
	}
	
	/// <summary>
	/// Plays every damage particle while HP is at or below 0 and stops them otherwise; without a
	/// model it leaves them as they are.
	/// </summary>
	public void CheckDamageParticles()
	{
		foreach(ParticleSystem ps in damagedParticle)
		{
			if(model != null)
			{
				if(model.currentHP <= 0)
				{
					if(!ps.isPlaying)
					{
						ps.Play(true);
					}
				}
				else
				{
					if(ps.isPlaying)
					{
						ps.Stop(true);
					}
				}
			}
		}
	}
	
	public void Stun(float _stun)
	{
		model.ModStun(_stun);
	}
	
	/// <summary>
	/// Queued burning deltas are flushed first, whatever the burning state, so older results land
	/// before the new burn is added.
	/// </summary>
	public void Burning(float _duration, int _dps)
	{
		while(delayedBurnings.Count > 0)
		{
			DeltaState deltaState = delayedBurnings[0];
			ExecuteBurningDelta(deltaState);
			deltaState.DisposeClone();
			delayedBurnings.RemoveAt(0);
		}
		model.AddBurning(_duration, _dps);
	}
	#endregion
}
