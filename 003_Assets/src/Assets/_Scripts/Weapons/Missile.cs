/*
 * Flies a pooled projectile from an origin object to a target object and shows, on contact, the
 * damage outcome held in a cloned DeltaState. Update follows both objects live and places the
 * missile along one of four path shapes, driven by the fraction currentTime/travelTime.
 * OnTriggerEnter checks drones, rooms, shields, ship targets and flares in that order. Each check
 * removes or zeroes the delta entries it shows, so a value is not shown twice, and the missile
 * explodes once nothing is pending. Missiles that fly past their end apply whatever is left
 * through ApplyRemainingEffects. Every flight is bracketed by START and DESTROY commands sent
 * through the event manager.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


public class Missile : FightPoolObject, EventListener
{
	/// <summary>
	/// Private clone made by SetDeltaState. Hit handlers read its per-user entries and then remove
	/// or zero them once they are shown. PoolDestroy disposes it.
	/// </summary>
	public DeltaState deltaState;
	public RoomData.WeaponData weaponData;
	public float basicDamage;
	public bool isFromShip;
	public bool isCritical;

	public GameObject explosionParticles;
	public AudioClip explosionSound;

	public GameObject origin;
	public Vector3 originPosition;

	public GameObject objective;
	public Vector3 objectivePosition;

	public bool miss;
	/// <summary>
	/// Stays -1 until assigned. It is compared with the owner of each drone, room, shield and ship
	/// the missile touches, and a match with its own side ends the trigger handling at once.
	/// </summary>
	public long owner = -1;

	public float currentTime;
	/// <summary>
	/// Seconds the flight fraction currentTime/travelTime takes to go from 0 to 1. Past 1, Update
	/// forces the end of the flight.
	/// </summary>
	public float travelTime = 10.5f;

	public GameObject teslaLightningPrefab;

	public enum EMovementType
	{
		LINEAR,
		PARABLE,
		BARREL_PARABLE,
		CRAZY_PARABLE
	}

	private FightPool fightPool;

	/// <summary>
	/// Offset added at the middle of the flight by the arc paths. SetMovementType sets it, and
	/// LINEAR leaves it at zero.
	/// </summary>
	private Vector3 parableVector = Vector3.zero;

	/// <summary>
	/// Spiral turns used by CRAZY_PARABLE. It keeps its last value while the missile is reused from
	/// the pool.
	/// </summary>
	private int circles = 1;

	/// <summary>
	/// Gives the missile one extra frame past the end of its path before Update forces the
	/// remaining effects and the explosion. A trigger contact in that frame can still apply them
	/// through the normal hit path.
	/// </summary>
	private bool forceApply;

	/// <summary>
	/// Set when a shield absorbs damage. It is passed to SlotImpact if the same missile later hits
	/// a room.
	/// </summary>
	private bool hitShield;

	private EMovementType movementType;

	/// <summary>
	/// A single command object is mutated and re-dispatched for START, BLOCKED, INTERCEPTED, MISSED
	/// and DESTROY. Listeners see its fields as they stand at dispatch time.
	/// </summary>
	private MissileCommand command = new MissileCommand();

	/// <summary>
	/// Runs on activation from the pool. It clears the per-flight flags, announces START, and
	/// subscribes to drone commands so that drones destroyed mid-flight can be dropped from the
	/// pending damage.
	/// </summary>
	public override void PoolStart()
	{
		forceApply = false;
		hitShield = false;
		command.missile = this;
		command.command = MissileCommand.ECommand.START;
		EventManager.Instance.DispatchEvent(command);
		EventManager.Instance.AddEventListener(EventManager.EventName.DroneCommand, this);
	}

	public void SetFightPool(FightPool _fightPool)
	{
		fightPool = _fightPool;
	}

	#region EventManager
	public override void OnDestroy()
	{
		explosionParticles = null;
		explosionSound = null;
		weaponData = null;
		origin = null;
		objective = null;
		fightPool = null;
		command = null;
		teslaLightningPrefab = null;
		base.OnDestroy();
	}


	#endregion


	/// <summary>
	/// Ends a flight. It releases the delta clone, announces DESTROY, unsubscribes, hides the
	/// object, then returns it to its pool or destroys it if it has none.
	/// </summary>
	public override void PoolDestroy()
	{
		if(deltaState != null)
		{
			deltaState.DisposeClone();
			deltaState = null;
		}
		
		command.command = MissileCommand.ECommand.DESTROY;
		command.missile = this;
		// Without an event manager, the dispatch and the unsubscribe are skipped, but the object
		// is still deactivated and released.
		if (EventManager.Instance != null)
		{
			EventManager.Instance.DispatchEvent(command);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneCommand, this); 
		}
		gameObject.SetActive(false);
		if(pool != null)
		{
			ReturnToPool();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Resets currentTime to 0 and snaps to the origin, so the next Update starts the path from the
	/// beginning.
	/// </summary>
	public void setObjective(GameObject _origin, GameObject _objective, bool _miss = true)
	{
		origin = _origin;
		originPosition = origin.transform.position;

		objective = _objective;
		miss = _miss;
		objectivePosition = objective.transform.position;
		// A missing shot aims 3 units above the target so that it flies over it. Update reapplies
		// the same lift every frame.
		if (miss) objectivePosition += Vector3.up * 3F;

		currentTime = 0;

		transform.LookAt(objectivePosition);
		transform.position = originPosition;
	}

	public void StopParticles()
	{
		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i < particles.Length; ++i)
		{
			particles[i].Stop();
		}
	}

	public void StartParticles()
	{
		ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
		for(int i = 0; i < particles.Length; ++i)
		{
			particles[i].Play();
		}
	}

	/// <summary>
	/// Works on a clone, so the caller's state is left untouched. basicDamage must be set before
	/// this call, because the critical test uses it.
	/// </summary>
	public void SetDeltaState(DeltaState _deltaState)
	{	
		deltaState = _deltaState.GetClone();
		isCritical = false;
		int targets = deltaState.GetNumAffected();

		// Damage values are negative here. Example: with basicDamage 10 and 2 affected targets,
		// the threshold is -20, so a combined ship HP and shield change of -25 marks the hit as
		// critical.
		if(deltaState.GetTotalShipHP() + deltaState.GetTotalShield() < -basicDamage*targets || deltaState.GetRoomsDamage() + deltaState.GetDronesDamage() < -basicDamage*targets)
		{
			isCritical = true;
		}
	}

	public void SetWeaponData(RoomData.WeaponData _weaponData)
	{
		weaponData = _weaponData;
	}

	public void SetBasicDamage(float _basicDamage)
	{
		basicDamage = _basicDamage;
	}

	/// <summary>
	/// Origin and objective are re-read each frame, so the path bends to follow moving objects.
	/// </summary>
	private void Update ()
	{
		if(origin != null)
			originPosition = origin.transform.position;

		if(objective != null)
		{
			objectivePosition = objective.transform.position;
			if (miss) objectivePosition += Vector3.up * 3F;
		}

		currentTime += Time.deltaTime;
		float delta = currentTime/travelTime;

		Vector3 nextPositon = GetMovementPosition(delta);
		if(nextPositon != transform.position)
		{
			switch(movementType)
			{ 
			case EMovementType.BARREL_PARABLE:
				// Barrel shots face along their arc by looking at where the path will be 0.1
				// seconds later. Other types face the target.
				transform.LookAt(GetMovementPosition((currentTime+0.1F)/travelTime));
				break;
			default:
				transform.LookAt(objectivePosition);
				break;
			}

			transform.position = nextPositon;
		}

		// The first frame with delta above 1 only sets forceApply, and the next frame applies the
		// leftovers and explodes. Example: with travelTime 10.5, currentTime 10.6 gives a delta of
		// about 1.01.
		if(delta > 1F)
		{
			if(!forceApply)
			{
				forceApply = true;
			}
			else
			{
				ApplyRemainingEffects();
				Explosion();
			}
		}

		// Missing shots, and shots whose objective was cleared by a drone-destroy event, end when
		// currentTime reaches travelTime. Only a non-missing shot applies leftovers here.
		if (miss || objective == null)
		{
			if (currentTime >= travelTime)
			{
				if (!miss) ApplyRemainingEffects();
				PoolDestroy();
			}
		}
	}
	public float GetTravelDelta()
	{
		return currentTime/travelTime;
	}

	/// <summary>
	/// Random.Range with int arguments excludes its maximum, so CRAZY_PARABLE gets 1 to 4 turns.
	/// </summary>
	public void SetMovementType(EMovementType t)
	{
		movementType = t;

		switch(movementType)
		{
		case EMovementType.LINEAR:
			break;
		case EMovementType.PARABLE:
			parableVector = Vector3.up*2;
			break;
		case EMovementType.BARREL_PARABLE:
			parableVector = Vector3.up*5;
			break;
		case EMovementType.CRAZY_PARABLE:
			parableVector = Vector3.up*2;
			circles = UnityEngine.Random.Range(1,5);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Maps a flight fraction to a world position. Any unlisted type falls back to the linear path.
	/// </summary>
	public Vector3 GetMovementPosition(float deltaPosition)
	{
		Vector3 resultPosition = Vector3.zero;
		switch(movementType)
		{
		case EMovementType.PARABLE:
			resultPosition = ParableMovement(deltaPosition);
			break;
		case EMovementType.BARREL_PARABLE:
			resultPosition = BarrelParableMovement(deltaPosition);
			break;
		case EMovementType.CRAZY_PARABLE:
			resultPosition = CrazyParableMovement(deltaPosition);
			break;
		case EMovementType.LINEAR:
		default:
			resultPosition = LinearMovement(deltaPosition);
			break;
		}

		return resultPosition;
	}

	private Vector3 LinearMovement(float deltaPosition)
	{
		// Vector3.Lerp clamps the fraction to 0..1, so the straight part of every path stops at
		// the target after delta passes 1.
		return Vector3.Lerp(originPosition, objectivePosition, deltaPosition);
	}

	private Vector3 ParableMovement(float deltaPosition)
	{
		Vector3 result = Vector3.Lerp(originPosition, objectivePosition, deltaPosition);
		// sin(πd) is 0 at both ends and 1 at the middle. At d = 0.5, this adds 2 units up and 1
		// unit along world forward.
		result += parableVector * Mathf.Sin(deltaPosition*Mathf.PI);
		result += Vector3.forward*Mathf.Sin(deltaPosition*Mathf.PI);
		return result;
	}

	private Vector3 BarrelParableMovement(float deltaPosition)
	{
		Vector3 result = Vector3.Lerp(originPosition, objectivePosition, deltaPosition);
		result += parableVector * Mathf.Sin(deltaPosition*Mathf.PI);
		return result;
	}

	private Vector3 CrazyParableMovement(float deltaPosition)
	{
		Vector3 result = Vector3.Lerp(originPosition, objectivePosition, deltaPosition);
		result += parableVector * Mathf.Sin(deltaPosition*Mathf.PI);
		// Adds a circle in world X/Y whose radius of 0.5·(1−d) shrinks to nothing at the target.
		// At d = 0 the offset is (0, 0.5, 0), and circles = 3 draws three loops.
		result += new Vector3(Mathf.Sin(deltaPosition*Mathf.PI*2*circles), Mathf.Cos(deltaPosition*Mathf.PI*2*circles), 0)*.5f*(1F-deltaPosition);
		return result;
	}

	#region Event manager

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
			case EventManager.EventName.DroneCommand:
				
				DroneCommand com = ev as DroneCommand;
			
				// A destroyed drone loses its pending HP entry, so neither TeslaOnDrones nor
				// ApplyRemainingEffects can reach it. If it was the target, clearing the objective
				// makes Update end the flight at travelTime.
				if (com.command == "destroy")
				{
					if(deltaState != null)
					{
						DroneModel model = com.drone.model;
						if (deltaState.usersDelta.ContainsKey(model.owner) && deltaState.usersDelta[model.owner].dronesHP.ContainsKey(model.droneId))
						{
							deltaState.usersDelta[model.owner].dronesHP.Remove(model.droneId);
						}
					}
					
					if (objective == com.drone.gameObject)
					{
						objective = null;
						Debug.Log ("Es un error?");
					}
				}

				break;
		}
	}
	#endregion

	/// <summary>
	/// The stages run in order, and each later stage runs only if the earlier ones applied nothing
	/// (stopUpdate). Touching an object of the missile's own side returns at once. The flare check
	/// and the final explosion test run regardless.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		// Missing shots never apply anything on contact. They only expire in Update.
		if (miss) return;
		if(deltaState == null) return;

		bool stopUpdate = false;
		bool usedSound = true;
		
		RoomView rView;
		ShipTarget st;
		ShieldView sview;

		DroneView drView = other.GetComponent<DroneView>();

		if(drView != null)
		{
			//COLLISION WITH AN ENEMY DRONE
			if(drView.model.owner != owner)
			{
				// Only a drone with a pending HP entry is affected. An enemy drone without one
				// falls through to the room checks.
				if(deltaState.usersDelta.ContainsKey(drView.model.owner) && deltaState.usersDelta[drView.model.owner].dronesHP.ContainsKey(drView.model.droneId))
				{
					UserDelta userDelta = deltaState.usersDelta[drView.model.owner];

					int val = userDelta.dronesHP[drView.model.droneId];
					int stunVal = 0;
					if(userDelta.stunned.ContainsKey(drView.model.droneId))
					{
						stunVal = userDelta.stunned[drView.model.droneId];
						userDelta.stunned.Remove(drView.model.droneId);
					}
					drView.DroneImpact(-val, stunVal, weaponData.burningDuration, weaponData.burningDPS, isCritical);
					userDelta.dronesHP.Remove(drView.model.droneId);

					// After the struck drone, every other pending drone of the same owner that
					// exists in the scene is shown too.
					TeslaOnDrones(userDelta, drView.model.owner);
					
					if(!deltaState.HasRemainingEffects())
					{
						stopUpdate = true;
					}
				}
			}
			//COLLISION WITH AN OWN DRONE
			else
			{
				return;
			}
		}

		if(!stopUpdate)
		{
			SlotView parentView = null;
			rView = other.GetComponent<RoomView>();
			if (rView) 
				parentView = rView.parentSlot;
			
			if (parentView != null)
			{
				if (rView.model.owner != owner)
				{
					//COLLISION WITH AN ENEMY ROOM
					if (deltaState != null && 
					    deltaState.usersDelta.ContainsKey(rView.model.owner) && 
					    deltaState.usersDelta[rView.model.owner].roomsHP.ContainsKey(rView.model.roomId))
					{
						UserDelta userDelta = deltaState.usersDelta[rView.model.owner];

						int id = rView.model.roomId;
						int val = userDelta.roomsHP[id];
						// The entry is removed before damage is shown, so later contacts and
						// ApplyRemainingEffects cannot apply it again.
						userDelta.roomsHP.Remove(id);

						float stunVal = 0;
						if(userDelta.stunned.ContainsKey(id))
						{
							stunVal = userDelta.stunned[id];
							userDelta.stunned.Remove(id);
						}
						parentView.SlotDamage(-val, stunVal, weaponData.burningDuration, weaponData.burningDPS);
						
						parentView.SlotImpact(transform.position, transform.forward, isFromShip, isCritical, hitShield);

						// All other pending rooms and drones of that owner are applied together
						// with this hit.
						TeslaOnRooms(userDelta, parentView.parentShip);
						TeslaOnDrones(userDelta, rView.model.owner);

						// Ship-level totals are pushed to the controller once and then zeroed. The
						// energy discharge comes straight from weaponData and is not tracked in
						// the delta.
						ShipController shipController = InstanceManager.CurrentSceneManager.GetShipById(rView.model.owner);
						if (shipController!=null)
						{
							if(userDelta.shipHP != 0)
							{
								shipController.OnChangeHealth(userDelta.shipHP);
								userDelta.shipHP = 0;
							}

							if (userDelta.flare != 0)
							{
								shipController.model.CurrentFlares += userDelta.flare;
								userDelta.flare = 0;
								Debug.LogError("FLAREEEEEE!!!!!");
							}

							if (userDelta.shield != 0)
							{
								shipController.model.currentShield += userDelta.shield;
								userDelta.shield = 0;
							}

							if(userDelta.shieldStunned != 0)
							{
								shipController.model.CurrentShieldStunned += userDelta.shieldStunned;
								userDelta.shieldStunned = 0;
							}

							if(weaponData.energyDischarge > 0)
							{
								shipController.DischargeEnergy(weaponData.energyDischarge);
							}
						}					

						stopUpdate = true;
					}
				}
				else
				{
					return;
				}
			}
		}
		
		
		
		//Check if the missile don't affect more
		if (!stopUpdate)
		{
			sview = other.GetComponent<ShieldView>();
			if (sview)
			{
				long ship = sview.parentShip.model.owner;
				if(ship != owner)
				{
					//COLLISION WITH AN ENEMY SHIELD
					if(weaponData.piercing)
					{
						// A piercing weapon only plays the no-damage effect. This skips the
						// ship-target check for this contact and leaves the pending damage for a
						// later room or ship contact.
						sview.NoDamage(transform);
						stopUpdate = true;
					}
					else if(deltaState.usersDelta.ContainsKey(ship) && deltaState.usersDelta[ship].shield != 0)
					{
						UserDelta userDelta = deltaState.usersDelta[ship];
						ShipModel model = sview.parentShip.model;
						
						// Consumes the pending shield change and drops the critical flag for any
						// later impact of this missile. BLOCKED is sent on every such shield
						// contact.
						model.CheckShield(-userDelta.shield);
						userDelta.shield = 0;
						isCritical = false;
						sview.Damage(transform);

						command.command = MissileCommand.ECommand.BLOCKED;
						EventManager.Instance.DispatchEvent(command);
						
						if (!deltaState.HasRemainingEffects())
						{
							// A shield that absorbed everything ends the missile with a silent
							// explosion.
							usedSound = false;
							stopUpdate = true;
						}
						hitShield = true;
					}
				}
				else
				{
					return;
				}
			}
		}
		// COLLISION WITH AN ENEMY SHIP
		if(!stopUpdate)
		{
			st = other.GetComponentInChildren<ShipTarget>();
			if (st)
			{
				if(st.owner != owner)
				{
					// The pending ship HP is shown once through the ShipTarget and zeroed. The
					// explosion is then silent.
					if(deltaState.usersDelta.ContainsKey(st.owner) && deltaState.usersDelta[st.owner].shipHP != 0)
					{
						st.Damage(-deltaState.usersDelta[st.owner].shipHP);
						deltaState.usersDelta[st.owner].shipHP = 0;
						usedSound = false;

						stopUpdate = true;
					}
				}
				else
				{
					return;
				}
			}
		}

		//One of the flares caught the missile, so the user gets another flare back
		if(other.gameObject.layer == LayerMask.NameToLayer("Obstacle"))
		{
			// Only a flare tied to this missile counts. Its owner gets one flare back in the
			// pending delta, which a later room hit or ApplyRemainingEffects delivers. INTERCEPTED
			// is sent if nothing else remains, and MISSED otherwise.
			FlareMissile flar = other.GetComponentInChildren<FlareMissile>();
			if(flar != null)
			{
				if(flar.missile == this)
				{
					if(deltaState.usersDelta.ContainsKey(flar.owner))
					{
						deltaState.usersDelta[flar.owner].flare += 1;
					}
					
					flar.Explode();
					if(!deltaState.HasRemainingEffects())
					{
						command.command = MissileCommand.ECommand.INTERCEPTED;
						EventManager.Instance.DispatchEvent(command);
					}
					else
					{
						command.command = MissileCommand.ECommand.MISSED;
						EventManager.Instance.DispatchEvent(command);
					}

				}
			}
		}
		
		// Once any stage has emptied the delta, the missile explodes. A contact that applies
		// nothing also explodes the missile if the delta was already empty.
		if (deltaState!= null && !deltaState.HasRemainingEffects())
		{
			Explosion(usedSound);
		}
	}

	/// <summary>
	/// Plays the explosion particles at the target and sends a lightning effect from the missile
	/// toward it. Both come from the fight pool when one is set, and are instantiated under the
	/// temp-objects root otherwise.
	/// </summary>
	public void CreateTeslaLightning(GameObject target)
	{
		if(target != null)
		{
			GameObject particles = null;

			if(fightPool != null)
			{
				particles = fightPool.Get(explosionParticles);
				particles.transform.position = target.transform.position;
				particles.transform.rotation = target.transform.rotation;
			}
			else
			{
				particles = Instantiate(explosionParticles, target.transform.position, target.transform.rotation) as GameObject;
				GameObject root = InstanceManager.CurrentSceneManager.GetTempObjectsRoot();
				if (root != null)
				{
					particles.transform.parent = root.transform;
				}
			}
			PoolableParticle part = particles.GetComponent<PoolableParticle>();
			if (part != null)
			{
				part.PoolStart();
			}

			GameObject objLgt = null;
			if(teslaLightningPrefab != null)
			{
				if(fightPool != null)
				{
					objLgt = fightPool.Get(teslaLightningPrefab);
					objLgt.transform.position = transform.position;
					objLgt.transform.rotation = transform.rotation;
				}
				else
				{
					
	                objLgt = Instantiate(teslaLightningPrefab, transform.position, transform.rotation) as GameObject;
	                GameObject root = InstanceManager.CurrentSceneManager.GetTempObjectsRoot();
	                if (root != null)
	                {
	                    objLgt.transform.parent = root.transform;
	                }
				}
			}

			if(objLgt != null)
			{
				TeslaLightning lgt = objLgt.GetComponent<TeslaLightning>();
				lgt.SetTarget(target.transform.position, transform.forward);
				lgt.PoolStart();
			}
		}

	}

	/// <summary>
	/// Always ends the missile's life through PoolDestroy. The sound plays only when requested and
	/// a clip is set.
	/// </summary>
	public void Explosion(bool useSound = true)
	{
		GameObject particles = null;

		if(fightPool != null)
		{
			particles = fightPool.Get(explosionParticles);
			particles.transform.position = transform.position;
			particles.transform.rotation = transform.rotation;
		}
		else
		{
			particles = Instantiate(explosionParticles, transform.position, transform.rotation) as GameObject;
			GameObject root = InstanceManager.CurrentSceneManager.GetTempObjectsRoot();
			if (root != null)
			{
				particles.transform.parent = root.transform;
			}
		}
		PoolableParticle part = particles.GetComponent<PoolableParticle>();
		if (part != null)
		{
			part.PoolStart();
		}

		if (useSound && explosionSound != null)
		{
			InstanceManager.AudioManager.PlayClipAtPoint(explosionSound, transform.position, 1f);
		}

		PoolDestroy();
	}

/// <summary>
/// Applies every pending drone of the owner that the ship can find, with lightning when the weapon
/// is tesla. Keys are collected and removed after the loop, because removing from a Dictionary
/// while enumerating it throws. Drones not found stay pending.
/// </summary>
private void TeslaOnDrones(UserDelta _userDelta, long _owner)
{
	ShipController tview = InstanceManager.CurrentSceneManager.GetShipById(_owner);
	if(tview != null)
	{
		List<int> indexes = new List<int>();
		foreach(KeyValuePair<int, int> kvp in _userDelta.dronesHP)
		{
			DroneView dr = tview.GetDroneById(kvp.Key);
			
			if(dr != null)
			{
				int val = _userDelta.dronesHP[kvp.Key];
				int stunVal = 0;
				if(_userDelta.stunned.ContainsKey(kvp.Key))
				{
					stunVal = _userDelta.stunned[kvp.Key];
					_userDelta.stunned.Remove(kvp.Key);
				}
				
				dr.DroneImpact(-val, stunVal, weaponData.burningDuration, weaponData.burningDPS);
				
				indexes.Add(kvp.Key);
				
				if(weaponData.tesla)
				{
					CreateTeslaLightning(dr.gameObject);
				}
			}
		}
		
		for(int i = 0; i < indexes.Count; ++i)
		{
			_userDelta.dronesHP.Remove(indexes[i]);
		}
	}
}

/// <summary>
/// Does the same as TeslaOnDrones for rooms, located through the parent ship's slots. Rooms without
/// a slot stay pending.
/// </summary>
private void TeslaOnRooms(UserDelta _userDelta, ShipView _parentShip)
{
	List<int> indexes = new List<int>();
	foreach(KeyValuePair<int, int> kvp in _userDelta.roomsHP)
	{
		SlotView slot = _parentShip.GetSlotFromRoomId(kvp.Key);
		
		if(slot != null)
		{
			int val = _userDelta.roomsHP[kvp.Key];
			int stunVal = 0;
			if(_userDelta.stunned.ContainsKey(kvp.Key))
			{
				stunVal = _userDelta.stunned[kvp.Key];
				_userDelta.stunned.Remove(kvp.Key);
			}
			
			slot.SlotDamage(-val, stunVal, weaponData.burningDuration, weaponData.burningDPS);
			
			indexes.Add(kvp.Key);
			
			if(weaponData.tesla)
			{
				CreateTeslaLightning(slot.gameObject);
			}
		}
	}
	
	for(int i = 0; i < indexes.Count; ++i)
	{
		_userDelta.roomsHP.Remove(indexes[i]);
	}
}


/// <summary>
/// Used when the flight ends without a contact that consumed everything. For each user whose ship
/// is in the scene, it pushes the ship totals, then the rooms and drones, then clears that user.
/// Users with no ship in the scene are skipped before the whole state is reset.
/// </summary>
public void ApplyRemainingEffects()
{
	if(deltaState != null && deltaState.HasRemainingEffects())
	{
		foreach(KeyValuePair<long, UserDelta> kvp in deltaState.usersDelta)
		{
			ShipController sview = InstanceManager.CurrentSceneManager.GetShipById(kvp.Key);
			if (sview != null)
			{
				UserDelta userDelta = kvp.Value;
				
				if (userDelta.shipHP != 0)
					sview.OnChangeHealth(userDelta.shipHP);
				userDelta.shipHP = 0;
				
				if (userDelta.flare != 0)
				{
					sview.model.CurrentFlares += userDelta.flare;
					userDelta.flare = 0;
				}
				
				if (userDelta.shield != 0)
					sview.model.currentShield += userDelta.shield;
				userDelta.shield = 0;
				
				if(userDelta.shieldStunned != 0)
				{
					sview.model.CurrentShieldStunned += userDelta.shieldStunned;
				}
				userDelta.shieldStunned = 0;
				
				foreach(KeyValuePair<int, int> rooms in userDelta.roomsHP)
				{
					RoomView room = sview.GetRoomById(rooms.Key);
					if(room != null)
					{
						float stunVal = 0;
						if(userDelta.stunned.ContainsKey(rooms.Key))
						{
							stunVal = userDelta.stunned[rooms.Key];
							userDelta.stunned.Remove(rooms.Key);
						}
						
						room.parentSlot.SlotDamage(-rooms.Value, stunVal, weaponData.burningDuration, weaponData.burningDPS);
					}
				}
				
				foreach(KeyValuePair<int, int> drone in userDelta.dronesHP)
				{
					DroneView dr = sview.GetDroneById(drone.Key);
					// A drone's stun entry is consumed even when its view is not found.
					int stunVal = 0;
					if(userDelta.stunned.ContainsKey(drone.Key))
					{
						stunVal = userDelta.stunned[drone.Key];
						userDelta.stunned.Remove(drone.Key);
					}
					
					if(dr != null)
					{
						// Here the critical flag reaches drones only. Room damage in this method
						// never receives it.
						dr.DroneImpact(-drone.Value, stunVal, weaponData.burningDuration, weaponData.burningDPS, isCritical);
					}
				}
				
				userDelta.Reset();
			}
		}
		
		deltaState.Reset();
	}
}




}
