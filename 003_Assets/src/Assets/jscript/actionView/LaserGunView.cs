/*
 * Weapon room view that draws a continuous laser from its shoot point to the current target while
 * the shooting animation plays. Start creates the friendly or enemy laser, depending on whether
 * the room's owner is the local user, parents it to the shoot point and subscribes to drone
 * commands. ShootLocal records the target and its box collider before the base shot. LateUpdate
 * then aims the beam each frame at a raycast hit on that collider, or at the target's position
 * plus the collider center. A destroy command for the targeted drone clears the target, so the
 * beam stops.
 */
using UnityEngine;

public class LaserGunView : WeaponRoomView {

	public GameObject laserPrefab;
	public GameObject enemyLaserPrefab;
	public GameObject enemyBullet;

	private Laser laser;
	
	public GameObject laserTarget;

	public AudioClip impactSound;
	
	private bool checkShieldTarget = false;
	private ShipModel shieldShip;
	private BoxCollider targetCollider;

	Vector3 centerOffset = Vector3.zero;

	Ray r;

	public override void Start()
	{
		base.Start();
		GameObject lPrefab = null;
		// Compares the owner with the local network user id; any other owner, or no model, takes
		// the enemy branch, which also swaps in the enemy bullet.
		if (model != null && 
		    model.owner == InstanceManager.RequestNetwork.i_uid)	
		{	
			if (laserPrefab != null)
			{
				lPrefab = GameObject.Instantiate(laserPrefab) as GameObject;
			}
		}
		else {
			if (enemyLaserPrefab != null)
			{
				lPrefab = GameObject.Instantiate(enemyLaserPrefab) as GameObject;
			}
			if (enemyBullet != null)
			{
				bullet = enemyBullet;
			}
		}		

		if (lPrefab != null)
		{
			if (shootPosition != null)
			{
				lPrefab.transform.parent = shootPosition;
			}
			else 
			{
				lPrefab.transform.parent = this.transform;
			}
			lPrefab.transform.localPosition = Vector3.zero;
			lPrefab.transform.localRotation = Quaternion.identity;
			laser = lPrefab.GetComponent<Laser>();
			laser.SetFiring(false);
		}

		// shootingTime starts at minShootTime and is reset to 0 on each shot.
		shootingTime = minShootTime;

		if (bullet != null && impactSound != null)
		{
			// The sound is set on the bullet prefab's Missile, so bullets instantiated from that
			// prefab copy it.
			Missile missile = bullet.GetComponent<Missile>() as Missile;
			if (missile != null)
			{
				missile.explosionSound = impactSound;
			}
		}

		EventManager.Instance.AddEventListener(EventManager.EventName.DroneCommand,this,false);
	}

	public override void OnDestroy() {
		base.OnDestroy(); 
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneCommand,this);
		}

		impactSound = null;
	}

	public override void ShootLocal(bool useRandomDamage,GameObject m=null)
	{
		if (target == null)
		{
			return;
		}
		checkShieldTarget = false;
		centerOffset = Vector3.zero;
		SlotView sV = target.GetComponent<SlotView>();
		// checkShieldTarget is cleared on every shot and set again only when the target slot's
		// ship still has shield.
		if (sV != null && sV.parentShip.model.currentShield > 0)
		{
			checkShieldTarget = true;
			shieldShip = sV.parentShip.model;
		}

		laserTarget = target;

		if (laserTarget.GetComponent<BoxCollider>() != null)
		{
			// Center of the target's BoxCollider, or zero when it has none.
			centerOffset = target.GetComponent<BoxCollider>().center;
		}

		// Stays null when the target's collider is not a BoxCollider, so TargetPosition falls back
		// to the offset position.
		targetCollider = laserTarget.GetComponent<Collider>() as BoxCollider;

		base.ShootLocal(useRandomDamage,m);
		shootingTime = 0;
	}

	private float minShootTime = 0.75f;
	private float shootingTime;

	public override void Update () {

		base.Update();
	}

	public void LateUpdate()
	{
		if (laser != null)
		{
			shootingTime += Time.deltaTime;
			// The beam fires only while layer 0 is in the shooting state and a target exists;
			// otherwise it is switched off each frame.
			if ((weaponAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == shootingAnimHash) && 
			    (target != null))
			{
				laser.SetTarget(TargetPosition());
				laser.SetFiring(true);
			}
			else 
			{
				laser.SetFiring(false);
			}
		}

	}

	private Vector3 TargetPosition()
	{
		if (targetCollider != null)
		{
			r.origin = laser.transform.position;
			// Points from the beam origin to the offset target point; a hit returns the surface
			// point, so the beam ends at the collider.
			r.direction = laserTarget.transform.position + centerOffset - laser.transform.position;
			
			RaycastHit hit;
			if (targetCollider.Raycast(r,out hit,Mathf.Infinity))
			{
				Debug.Log(hit.collider.gameObject.name);
				return hit.point;
			} 
		}
		return laserTarget.transform.position + centerOffset;
	}
		
	public override void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
		switch(type) {
			case EventManager.EventName.DroneCommand: 
			{
				DroneCommand droneCommand = ev as DroneCommand;
				// Only a command for the drone currently being targeted clears the target.
				if (target == droneCommand.drone.gameObject)
				{
					if (droneCommand.command == "destroy")
					{
						target = null;
						targetCollider = null;
						laserTarget = null;
						Debug.Log("Es un error?");
					}
				}
			} 
			break;
			default:
			base.OnCustomEvent(type,ev);
			break;
		}
	}
}
