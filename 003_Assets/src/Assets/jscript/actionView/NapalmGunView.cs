/*
 * Weapon room view that keeps a bullet sitting at the shoot point between shots. A bullet is
 * loaded with its collider, physics and Missile disabled and is parented to the shoot position.
 * ShootLocal enables it again, passes it to the base shot and drops the reference. When the
 * animator returns to Idle, a new bullet from a random barrel is loaded.
 */
using UnityEngine;
using System.Collections.Generic;

public class NapalmGunView : WeaponRoomView {
	private bool isIdle;

	public List<GameObject> barrels = new List<GameObject>();

	private GameObject loadedBullet;

	public override void Awake()
	{
		base.Awake();
		LoadBullet(0);
		isIdle = true;
	}

	public override void Start()
	{
		base.Start();
		
	}

	public override void ShootLocal(bool useRandomDamage, GameObject m=null)
	{
		// With no bullet loaded, a new one from the current bullet prefab is fired instead.
		if (loadedBullet == null)
		{
			loadedBullet = InstantiateBullet(bullet); 
		}
		Missile missile = loadedBullet.GetComponent<Missile>();
		if (missile.pool != null)
		{
			missile.transform.parent = missile.pool.transform;
		}
		missile.enabled = true;
		loadedBullet.GetComponent<Collider>().enabled = true;

		base.ShootLocal(useRandomDamage,loadedBullet);

		loadedBullet = null;
	}

	// Update is called once per frame
	public override void Update () {
		base.Update();
		bool isIdleNow = weaponAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle");
		if (isIdleNow != isIdle)
		{
			// Reloads only on the change into Idle, not while the animator stays there.
			if (!isIdle)
			{
				// The int overload of Random.Range excludes the upper bound, so the index names an
				// existing barrel; with no barrels, LoadBullet keeps the current prefab.
				LoadBullet(Random.Range(0,barrels.Count));
			}
		}
		isIdle = isIdleNow;
	}

	private void LoadBullet(int r)
	{
		if (barrels.Count > 0)
		{
			bullet = barrels[r];
		}
		loadedBullet = InstantiateBullet(bullet);
		loadedBullet.GetComponent<Collider>().enabled = false;
		loadedBullet.GetComponent<Rigidbody>().isKinematic = true;
		
		Missile missile = loadedBullet.GetComponent<Missile>();
		missile.enabled = false;
		missile.StopParticles();
		loadedBullet.transform.parent = shootPosition;
		loadedBullet.transform.localPosition = Vector3.zero;
		loadedBullet.transform.localRotation = Quaternion.identity;
		// Turned -90 degrees about its local up axis after being zeroed against the shoot point.
		loadedBullet.transform.Rotate(Vector3.up*-90,Space.Self);
	}

	public void RemoveBullet()
	{
		if (loadedBullet != null)
		{
			DestroyImmediate(loadedBullet);
		}
	}
}
