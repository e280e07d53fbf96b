/*
 * Weapon room view that turns activations into missiles. Activate, for opponent ship or hull
 * targeting, and ActivateOn, for a chosen target, keep a clone of the delta, aim, and then either
 * fire at once or start charging. CHARGING and SHOOT delayed actions then fire the charged shot
 * and each extra random-damage shot, retargeting at random when flares leave no target. Update
 * turns the turret, deactivates the room once charging is over and no shots remain, and counts the
 * shooting animation down through shootFlag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WeaponRoomView : RoomView
{
	public GameObject bullet;
	[HideInInspector]
	public GameObject target;
	/// <summary>
	/// Clone of the last delta, owned by this view; each replacement disposes the previous clone
	/// first, and OnDestroy disposes the last one.
	/// </summary>
	[HideInInspector]
	public DeltaState deltaState;
	public List<AudioClip> shootSounds = new List<AudioClip>();
	[HideInInspector]
	public int totalNumShoots;
	public float shootDelaySound;
	public AudioClip chargingSound;
	[HideInInspector]
	public RoomView roomBonus;
	/// <summary>
	/// Extra random-damage shots still expected from SHOOT delayed actions; set from
	/// numberRandomShot on activation and decremented by each action.
	/// </summary>
	private int missingShoots;
	[HideInInspector]
	public Transform lookAtTarget;
	public bool onlyHorizontal = true;
	
	public Transform toRotate;
	public Transform shootPosition;
	public Animator weaponAnimator;
	#region animationPlayback
	/// <summary>
	/// Number of shooting animation cycles still to play; any value above zero keeps the animator's
	/// Shoot bool on.
	/// </summary>
	public int shootFlag;
	/// <summary>
	/// Static, so every weapon view shares one hash; each Start recomputes it.
	/// </summary>
	protected static int shootingAnimHash = 0;
	/// <summary>
	/// Normalized animation time up to which cycles have been counted; Update compares the state's
	/// normalizedTime against it.
	/// </summary>
	public float lastAnimTime;
	#endregion
	
	public List<ParticleSystem> firingParticles = new List<ParticleSystem>();
	
	public GameObject dpsParticlePrefab;
	private ParticleSystem dpsParticle;
	
	
	#region FightPool
	protected FightPool fightPool;
	#endregion
	
	
	public override void Awake()
	{
		base.Awake();
		// Null when the scene has no FightPool; bullets are then instantiated instead.
		fightPool = FindObjectOfType(typeof(FightPool)) as FightPool;
	}
	
	public override void Start()
	{
		// Hash compared against the animator state's fullPathHash in Update and ShootLocal.
		shootingAnimHash = Animator.StringToHash("Base Layer.Shooting");
		base.Start();
		
		EventManager.Instance.AddEventListener(EventManager.EventName.SlotSelected, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomButtonSelected, this);
		// Firing particles start stopped, and each shot plays them.
		StopFiringParticles();
	}
	
	public override void OnDestroy()
	{
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SlotSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomButtonSelected, this);
		}
		
		bullet = null;
		target = null;
		if(deltaState != null)
		{
			deltaState.DisposeClone();
			deltaState = null;
		}
		shootSounds = null;
		chargingSound = null;
		roomBonus = null;
		lookAtTarget = null;
		toRotate = null;
		shootPosition = null;
		weaponAnimator = null;
		firingParticles = null;
		dpsParticlePrefab = null;
		dpsParticle = null;
		fightPool = null;
		
		base.OnDestroy();
	}
	
	/// <summary>
	/// At fight end the weapon drops its target and aim and switches the shooting animation off.
	/// </summary>
	private void onEndGameEvent(int reason, long winner)
	{
		target = null;
		lookAtTarget = null;
		shootFlag = 0;
		CheckShootingAnimation();
		return;
	}
	
	public override void Update()
	{
		base.Update();
		
		if(parentSlot != null)
		{
			
			RoomModel bridgeData = parentSlot.parentShip.model.rooms[0];// Parent ship bridge
			if(bridgeData != null)
			{
				// The damage-boost effect shows while the bridge is active with a positive damage
				// increment and this room still has HP.
				bool showDps = bridgeData.IsActivated() && bridgeData.roomData.special.specialDamageIncrement > 0 && model.currentHP > 0;
				CheckEffect(showDps, ref dpsParticle, dpsParticlePrefab);
			}
		}
		//if we have a target we rotate towards it.
		if(lookAtTarget != null && toRotate != null)
		{
			Vector3 rotateTarget = (lookAtTarget.position - toRotate.position);
			RotationToDir(rotateTarget);
		}
		else if(!allowed && toRotate != null) // rotate to front if we can't shoot
		{
			// With no target and shooting not allowed, the turret turns toward a point one unit
			// ahead along this room's forward direction.
			Vector3 logDir = base.transform.position +  base.transform.rotation * Vector3.forward;
			RotationToDir(logDir-toRotate.position);
		}
		
		//update on charge
		if (model != null && model.activated)
		{
			// A stunned, destroyed or blocked room stops at once, and its shooting animation is
			// cleared.
			if (model.IsStunned() || model.currentHP <= 0 || !model.parentShip.CanShootRoom(model))
			{
				Deactivate();
				shootFlag = 0;
				CheckShootingAnimation();
			}
			else if (!model.IsCharging() && missingShoots <= 0)
			{
				// Otherwise the room deactivates only after charging ends and no extra shots are
				// left.
				Deactivate();
			}
		}
		
		//update animation
		if(weaponAnimator != null)
		{
			AnimatorStateInfo state = weaponAnimator.GetCurrentAnimatorStateInfo(0);
			// Counts down one shootFlag per full animation cycle once no shots remain: with
			// shootFlag 2 and lastAnimTime 0, normalizedTime 1.0 leaves 1, and 2.0 leaves 0, which
			// turns Shoot off.
			if(shootFlag > 0 && state.fullPathHash == shootingAnimHash && missingShoots <= 0 && state.normalizedTime - lastAnimTime >= 1.0f)
			{
				lastAnimTime += 1;
				shootFlag -= 1;
				CheckShootingAnimation();
			}
		}
	}
	
	private void RotationToDir(Vector3 dir)
	{
		if(onlyHorizontal)
		{
			dir.y = 0f;
		}
		Quaternion targetRotation = Quaternion.identity;
		targetRotation.SetLookRotation(dir);
		// A lerp factor of 10 * deltaTime eases the turn; at 60 frames per second each frame
		// covers about a sixth of the remaining rotation.
		toRotate.rotation = Quaternion.Lerp (toRotate.rotation, targetRotation, 10 * Time.deltaTime);
	}

	/**
	 * A m serveix si tirem un missil per descompte i no per utilitzar el delta
	 */
	public virtual void ShootLocal(bool useRandomDamage, GameObject m = null)
	{
		// Needs a target; without one nothing is fired.
		if(target == null)
		{
			return;
		}
		
		lookAtTarget = target.transform;
		
		if (m == null)
		{
			// With no object passed in, a fresh bullet comes from the pool or a new instance.
			m = InstantiateBullet(bullet);
		}
		Missile missileController = m.GetComponent<Missile>();
		missileController.SetWeaponData(model.roomData.weapon); 
		// Random-shot damage is used for the extra shots from NextShoot, and base damage for the
		// immediate or charged shot.
		missileController.SetBasicDamage(useRandomDamage?model.roomData.weapon.damageRandomShot:model.roomData.weapon.damage);
		if(deltaState != null)
		{
			missileController.SetDeltaState(deltaState);
		}
		missileController.owner = model.owner;
		missileController.isFromShip = true;
		
		
		// Movement type is picked by the room data name; names not listed keep the missile's
		// default movement.
		switch(model.roomData.name)
		{
		case("minirockets"):
		case("rockets"):
			missileController.SetMovementType(Missile.EMovementType.CRAZY_PARABLE);
			break;
		case("napalm"):
			missileController.SetMovementType(Missile.EMovementType.BARREL_PARABLE);
			break;
		case("luckyCat"):
			missileController.SetMovementType(Missile.EMovementType.PARABLE);
			break;
		}
		// The missile starts from shootPosition when set, otherwise from this room.
		if(shootPosition!= null)
		{
			missileController.setObjective(shootPosition.gameObject,target,false);
		}
		else
		{
			missileController.setObjective(this.transform.gameObject,target,false);
		}
		
		missileController.StartParticles();
		
		if (shootSounds.Count > 0)
		{
			StartCoroutine(DelayedShootSound());
		}
		
		// With no animator a default state is used, and the else branch runs.
		AnimatorStateInfo state = weaponAnimator != null ? weaponAnimator.GetCurrentAnimatorStateInfo(0) : new AnimatorStateInfo();

		if(weaponAnimator != null && state.fullPathHash == shootingAnimHash)
		{
			// A non-looping shooting state is restarted from time zero for this shot.
			if(!state.loop)
			{
				lastAnimTime = 0;
				weaponAnimator.Play(shootingAnimHash,0,0f);
				shootFlag = 1;
			}
			else if(state.normalizedTime >= 0.5f)
			{
				shootFlag = 2; // Enough animations to allow one more shoot at same frame
			}
			else
			{
				shootFlag = 1; // Just enough for allow next shoot
			}
			
		}
		else
		{
			lastAnimTime = 0f;
			shootFlag = 1; // Can play shoot anim
			CheckShootingAnimation();
		}
		// Syncs the animator's Shoot bool with the shootFlag set by whichever branch ran.
		CheckShootingAnimation();
		
		StartFiringParticles();
		
		// Without a pool the missile is parented under the temporary objects root, if the scene
		// has one.
		if(fightPool == null)
		{
			GameObject tempRoot = InstanceManager.CurrentSceneManager.GetTempObjectsRoot();
			if (tempRoot != null)
			{
				m.transform.parent = tempRoot.transform;
			}
		}
		
		// Inicialitzem
		missileController.SetFightPool(fightPool);
		// PoolStart runs last, after the missile has its data, owner, objective and pool.
		missileController.PoolStart();
	}
	
	/// <summary>
	/// Waits shootDelaySound seconds when positive, then plays a random clip from shootSounds at
	/// this room.
	/// </summary>
	protected IEnumerator DelayedShootSound()
	{
		if (shootDelaySound > 0)
		{
			yield return new WaitForSeconds(shootDelaySound);
		}
		
		float randomPitch = UnityEngine.Random.Range(0.95f,1.05f);
		// The integer Random.Range excludes its upper bound, so any index from 0 to Count - 1 can
		// be chosen.
		InstanceManager.AudioManager.PlayClipAtPoint(shootSounds[UnityEngine.Random.Range(0,shootSounds.Count)], transform.position, randomPitch);
		
		yield return null;
	}
		
	/// <summary>
	/// Takes a bullet from the pool, or otherwise instantiates it at shootPosition, or at this room
	/// when shootPosition is unset.
	/// </summary>
	public virtual GameObject InstantiateBullet( GameObject bulletPrefab )
	{
		GameObject missile = null;
		if(fightPool == null)
		{
			if(shootPosition != null)
			{
				missile = ((GameObject)Instantiate(bulletPrefab,shootPosition.position , shootPosition.rotation));
			}
			else
			{
				missile = ((GameObject)Instantiate(bulletPrefab, this.transform.position, this.transform.rotation));
			}
		}
		else
		{
			missile = fightPool.Get(bulletPrefab);
		}
		return missile;
	}
	
	public override void Activate(DeltaState _deltaState)
	{	
		// Only opponent ship or hull targeting acts here, and only while inactive, so repeated
		// calls during one activation do nothing.
		if (model.roomData.targeting == RoomData.ETargetingType.OPPONENT_SHIP ||
			model.roomData.targeting == RoomData.ETargetingType.OPPONENT_HULL) // Not yet idempotent
		{
			if (!model.activated)
			{	
				base.Activate(_deltaState);
				ShipController enemyShip = InstanceManager.CurrentSceneManager.GetEnemyShip(model.owner);
				
				if(deltaState != null)
				{
					deltaState.DisposeClone();
					deltaState = null;
				}
				
				deltaState = _deltaState.GetClone();
				// Aims at the enemy's shipTarget when present, otherwise at the enemy ship view
				// itself.
				if(enemyShip.view.shipTarget != null)
				{
					target = enemyShip.view.shipTarget.gameObject;
					lookAtTarget = enemyShip.view.shipTarget.transform;
				}
				else
				{
					target = enemyShip.view.gameObject;
					lookAtTarget = enemyShip.view.transform;
				}
				
				
				model.Activate(null);
				// A weapon with no charge fires at once with base damage; otherwise chargeTime is
				// set and the shot waits for the CHARGING delayed action.
				if(model.roomData.weapon.charge <= 0f)
				{
					ShootLocal(false);
				}
				else
				{
					model.chargeTime = model.roomData.weapon.charge;
					if(chargingSound != null)
						InstanceManager.AudioManager.PlayClipAndFollow(chargingSound,transform,1);
				}
				
				// Example: numberRandomShot 3 means three SHOOT actions each fire one more
				// random-damage shot before Update lets the room deactivate.
				missingShoots = model.roomData.weapon.numberRandomShot;
			}
		}
	}
	
	public override void ActivateOn(GameObject newTarget, DeltaState _deltaState)
	{
		if (!model.activated)
		{
			// A null target is logged and the activation is skipped.
			if (newTarget == null)
			{
				Debug.LogError("No Valid Target");
				return;
			}
			
			base.ActivateOn(newTarget,_deltaState);
			target = newTarget;
			if (target != null)
			{
				// Sempre ho sera per que no pot anar-li disparar si no te un target?
				lookAtTarget = target.transform;
			}
			else
			{
				Debug.LogError("Target is null??????");
			}
			
			if(deltaState != null)
			{
				deltaState.DisposeClone();
				deltaState = null;
			}
			deltaState = _deltaState.GetClone();
			// Announces the new target so listeners can show it.
			ShowTarget ev = new ShowTarget();
			ev.target = target;
			EventManager.Instance.DispatchEvent(ev);
			
			model.Activate(null);
			if (model.roomData.weapon.charge <= 0f)
			{
				ShootLocal(false);
			}
			else
			{
				model.chargeTime = model.roomData.weapon.charge;
				if(chargingSound != null)
					InstanceManager.AudioManager.PlayClipAndFollow(chargingSound,transform,1);
			}
			
			missingShoots = model.roomData.weapon.numberRandomShot;
		}
	}
	
	/**
	 * The rooms can emit a delayed action.
	 */
	public override void DelayedAction(GameMessage.Delayed.DelayedOrigin origin, DeltaState _deltaState, GameObject newTarget = null)
	{
		switch(origin)
		{
			
			case GameMessage.Delayed.DelayedOrigin.SHOOT:
			{
				// Each SHOOT action uses up one pending shot before firing, even if no target is
				// found.
				missingShoots--;
				NextShoot(newTarget, _deltaState);
			}
			break;
			case GameMessage.Delayed.DelayedOrigin.CHARGING:
			{
				model.chargeTime = 0;// Perque si per algun motiu es repeteix no carregui encara mes
				ChargingShoot(newTarget, _deltaState);
			}
			break;
			default:
				base.DelayedAction(origin, _deltaState,newTarget);
				break;
		}
	}

	/// <summary>
	/// Fires one extra random-damage shot at the given object; with none given it keeps the current
	/// target, or picks a random one when flares are in play and there is no target.
	/// </summary>
	public void NextShoot(GameObject go, DeltaState _deltaState)
	{
		//previously used target, try to retarget
		if (go == null)
		{
			//is flare rule
			var tmp = _deltaState.usersDelta.GetEnumerator();
			tmp.MoveNext();
			UserDelta ud = tmp.Current.Value;
			if(ud.flare != 0f && target == null)
			{
				target = SearchRandomTarget(_deltaState.targetUserId);
			}
		}
		else
		{
			target = go;
		}

		// The delta is cloned only when a shot actually fires; with no target this call does
		// nothing.
		if (target != null)
		{
			if(deltaState != null)
			{
				deltaState.DisposeClone();
				deltaState = null;
			}
			deltaState = _deltaState.GetClone();
			//lanzar misiles, le pasas target actual
			ShootLocal(true);
		}
		
	}
	
	/// <summary>
	/// Retargets the same way as NextShoot, but fires the charged shot with base damage.
	/// </summary>
	public void ChargingShoot(GameObject go, DeltaState _deltaState)
	{
		//previously used target, try to retarget
		if(go == null)
		{
			//is flare rule
			var tmp = _deltaState.usersDelta.GetEnumerator();
			tmp.MoveNext();
			
			UserDelta ud = tmp.Current.Value;
			if(ud.flare != 0f && target == null)
			{
				target = SearchRandomTarget(_deltaState.targetUserId);
			}
		}
		else
		{
			target = go;
		}

		if (target != null)
		{
			if(deltaState != null)
			{
				deltaState.DisposeClone();
				deltaState = null;
			}
			deltaState = _deltaState.GetClone();
			ShootLocal(false);
		}
		
	}
	
	/// <summary>
	/// Picks a random target on the given user's ship: a room for OPPONENT_SHIP targeting,
	/// otherwise a room or drone with equal chance per item.
	/// </summary>
	public GameObject SearchRandomTarget(long targetUser)
	{
		ShipController targetSh = InstanceManager.CurrentSceneManager.GetShipById(targetUser);
		if(model.roomData.targeting == RoomData.ETargetingType.OPPONENT_SHIP)
		{
			// The random index is used directly as a room id.
			int targetP = UnityEngine.Random.Range(0,targetSh.model.rooms.Count);
			
			SlotView sview = targetSh.view.GetSlotFromRoomId(targetP);
			if(sview != null)
			{
				return sview.roomView.gameObject;
			}
		}
		else
		{
			// Example: 5 rooms and 2 drones give 0 to 6; 0 to 4 pick rooms, while 5 and 6 pick
			// drones[0] and drones[1].
			int targetP = UnityEngine.Random.Range(0,targetSh.model.rooms.Count + targetSh.model.drones.Count);
			if (targetP < targetSh.model.rooms.Count)
			{
				SlotView sview = targetSh.view.GetSlotFromRoomId(targetP);
				if(sview != null)
				{
					return sview.roomView.gameObject;
				}
			}
			else
			{
				int droneId = targetSh.model.drones[targetP - targetSh.model.rooms.Count].droneId;
				DroneView dview = targetSh.GetDroneById(droneId);
				if(dview != null)
				{
					return dview.gameObject;
				}
			}
		}
		// Null when the chosen slot or drone view is not found.
		return null;
	}
	#region eventHandler

	public override void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
		case EventManager.EventName.SlotSelected:
			var i = ev as SlotSelected; 
			// Selecting this room's slot shows its target, a null selection clears the shown
			// target, and other slots are ignored.
			if (i.slot == parentSlot)
			{
				ShowTarget showEvent = new ShowTarget();
				showEvent.target = target;
				EventManager.Instance.DispatchEvent(showEvent);
			}
			else if (i.slot == null)
			{
				ShowTarget showEvent = new ShowTarget();
				showEvent.target = null;
				EventManager.Instance.DispatchEvent(showEvent);
			}
			break;
		case EventManager.EventName.EndFight:
			var e = ev as EndFight;
			// The local reset runs before the base handler also sees EndFight.
			onEndGameEvent(e.reason,e.winner);
			base.OnCustomEvent(type,ev);
			break;
		case EventManager.EventName.RoomButtonSelected:
			var ee = ev as RoomButtonSelected;
			// When another room of the same owner is selected, this room drops its bonus room.
			if(ee.room != null && ee.room.model.owner == model.owner && ee.room != this)
			{
				roomBonus = null;
			}
			break;
		default:
			base.OnCustomEvent(type,ev);
			break;
		}
	}

	#endregion
	
	public void Deactivate()
	{
		model.Deactivate();
	}
	
	#region TESTS
	protected void StartFiringParticles()
	{
		foreach (ParticleSystem ps in firingParticles)
		{
			ps.Play(true);
		} 
	}
	
	private void StopFiringParticles()
	{
		foreach (ParticleSystem ps in firingParticles)
		{
			ps.Stop(true);
		} 
	}
	
	protected void CheckShootingAnimation()
	{
		if(weaponAnimator != null)
		{
			weaponAnimator.SetBool("Shoot",shootFlag > 0);
		}
	}
	#endregion
}
