/*
 * Moves a combat drone in an orbit and applies hits and delta states to it. Start dispatches a
 * "start" DroneCommand and Die dispatches "destroy" before destroying the object. Update checks HP
 * first, so anything that brings HP to 0 ends in Die on the next frame. The orbit centers on the
 * attacked ship for attack drones, otherwise on the defended ship, falling back to pivot.
 * DelayedAction plays a delta state: firing at or damaging the enemy, repairing own rooms, and
 * changing this drone's stun and HP.
 */
using System.Collections.Generic;
using GameMessage;
using UnityEngine;

public class DroneView : MonoBehaviour
{
	public DroneModel model = new DroneModel();
	public GameObject bullet;
	public Vector3 asset3DPosition;
	public float orbitRadius = 6f;
	public float flySpeed = 10f;
	[HideInInspector] public FightPool fightPool;
	[HideInInspector] public Transform pivot;
	[HideInInspector] public Vector3 startDirection = Vector3.up;
	private ShipView shipToAttack;
	private ShipView shipToDefend;
	private bool destroyed;
	/// <summary>
	/// One event object is reused, so each dispatch overwrites the previous target and critical
	/// flag.
	/// </summary>
	private DroneDamageImpact impactEvent = new DroneDamageImpact();

	private void Start()
	{
		DroneCommand dc = new DroneCommand();
		dc.drone = this;
		dc.command = "start";
		EventManager.Instance.DispatchEvent(dc);
	}

	private void Update()
	{
		// A drone at 0 HP neither advances its model time nor moves.
		if (model.currentHP <= 0)
		{
			Die();
			return;
		}
		model.UpdateTime(Time.deltaTime);
		// An attack drone without a target orbits pivot, not the defended ship; a drone with no
		// data counts as a defender.
		ShipView around = model.droneData != null && model.droneData.isAttack ? shipToAttack : shipToDefend;
		Transform center = around != null ? around.transform : pivot;
		if (center != null)
		{
			// The orbit point turns startDirection about the x axis at 30 degrees per second; the
			// step is capped, e.g. flySpeed 10 and a 0.02 s frame move at most 0.2 units.
			Vector3 dest = center.position + Quaternion.AngleAxis(Time.time * 30f, Vector3.right) * startDirection * orbitRadius;
			transform.position += Vector3.ClampMagnitude(dest - transform.position, flySpeed * Time.deltaTime);
		}
	}

	public void SetShipToAttack(ShipView _ship)
	{
		shipToAttack = _ship;
	}

	public void SetShipToDefend(ShipView _ship)
	{
		shipToDefend = _ship;
	}

	public void DroneImpact(int damage, float stun = 0f, float burning = 0f, int burningDPS = 0, bool isCritical = false)
	{
		// HP never drops below 0, and negative damage heals, which DelayedAction relies on.
		model.currentHP = Mathf.Max(0, model.currentHP - damage);
		if (stun > 0)
		{
			model.SetStun(stun);
		}
		if (burning > 0)
		{
			model.AddBurning(burning, burningDPS);
		}
		impactEvent.to = this;
		impactEvent.isCritical = isCritical;
		EventManager.Instance.DispatchEvent(impactEvent);
	}

	public void DelayedAction(Delayed.DelayedOrigin origin, DeltaState _deltaState, GameObject target = null)
	{
		SceneManager sm = InstanceManager.CurrentSceneManager;
		ShipController enemy = sm.GetEnemyShip(model.owner);
		// The offensive part runs only when the enemy ship exists and the delta has an entry for
		// its owner.
		if (enemy != null && _deltaState.usersDelta.ContainsKey(enemy.model.owner))
		{
			if (origin == Delayed.DelayedOrigin.DRONE)
			{
				Shoot(_deltaState, target != null ? target : enemy.view.gameObject);
			}
			else if (origin == Delayed.DelayedOrigin.SPECIAL && enemy.view.shipTarget != null)
			{
				// A ship HP loss is a negative delta, so its negation is the damage dealt.
				enemy.view.shipTarget.Damage(-_deltaState.usersDelta[enemy.model.owner].shipHP);
			}
		}
		UserDelta ud;
		if (!_deltaState.usersDelta.TryGetValue(model.owner, out ud))
		{
			return;
		}
		ShipController own = sm.GetShipById(model.owner);
		if (origin == Delayed.DelayedOrigin.DRONE && own != null)
		{
			foreach (KeyValuePair<int, int> room in ud.roomsHP)
			{
				SlotView slot = own.view.GetSlotFromRoomId(room.Key);
				// Only positive HP changes are repaired.
				if (slot != null && slot.roomView != null && room.Value > 0)
				{
					slot.roomView.Repair(room.Value);
				}
			}
		}
		int v;
		if (ud.stunned.TryGetValue(model.droneId, out v))
		{
			model.ModStun(v);
		}
		if (ud.dronesHP.TryGetValue(model.droneId, out v))
		{
			// Removing the entry keeps the change from being applied twice; a delta of -15 becomes
			// DroneImpact(15), while +10 heals 10.
			ud.dronesHP.Remove(model.droneId);
			DroneImpact(-v);
		}
	}

	private void Shoot(DeltaState _deltaState, GameObject target)
	{
		if (bullet == null)
		{
			return;
		}
		// A pooled copy is used when fightPool is set, otherwise a new instance at the drone's
		// position and rotation.
		GameObject m = fightPool != null ? fightPool.Get(bullet) : Instantiate(bullet, transform.position, transform.rotation) as GameObject;
		Missile missile = m.GetComponent<Missile>();
		if (missile == null)
		{
			return;
		}
		missile.SetWeaponData(model.weaponData);
		missile.SetBasicDamage(model.damage);
		missile.SetDeltaState(_deltaState);
		missile.owner = model.owner;
		missile.isFromShip = false;
		missile.setObjective(gameObject, target);
		missile.SetFightPool(fightPool);
		// Called last, once data, owner, target and pool are in place.
		missile.PoolStart();
	}

	private void Die()
	{
		// The flag lets the destroy command go out at most once, even if Die runs again before the
		// object is gone.
		if (destroyed)
		{
			return;
		}
		destroyed = true;
		DroneCommand dc = new DroneCommand();
		dc.drone = this;
		dc.command = "destroy";
		EventManager.Instance.DispatchEvent(dc);
		Destroy(gameObject);
	}
}
