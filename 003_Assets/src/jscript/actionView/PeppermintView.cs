/*
 * Weapon room view that chooses the projectile by shot kind. A random-damage shot uses the
 * secondary bullet and the weapon's random-shot damage, and a normal shot uses the main bullet and
 * the base damage. Only normal shots play sound, particles and the shooting animation, and turn
 * the weapon toward the target.
 */
using UnityEngine;

public class PeppermintView : WeaponRoomView {

	public GameObject secondaryBullet;

    public override void ShootLocal(bool useRandomDamage,GameObject m=null) {

		if (target == null)
			return;
		
		// A caller-supplied missile object is used as it is; otherwise one is instantiated here.
		if (m == null)
		{
			if (useRandomDamage)
			{
				m = InstantiateBullet(secondaryBullet);
			}
			else 
			{
				m = InstantiateBullet(bullet);
			}
		}

		Missile missile = m.GetComponent<Missile>();
		missile.SetWeaponData(model.roomData.weapon);
		missile.SetBasicDamage(useRandomDamage?model.roomData.weapon.damageRandomShot:model.roomData.weapon.damage);
		if (deltaState != null)
		{
			missile.SetDeltaState(deltaState);
		}
		missile.owner = model.owner;		
		missile.isFromShip = true;
		if (shootPosition != null)
		{	
			missile.setObjective(shootPosition.gameObject, target, false);
		}
		else 
		{
			missile.setObjective(base.transform.gameObject, target, false);
		}
		if (!useRandomDamage)
		{
			if (shootSounds.Count > 0)
			{
				StartCoroutine( DelayedShootSound());
			}
			StartFiringParticles();
			
			AnimatorStateInfo animatorInfo = weaponAnimator.GetCurrentAnimatorStateInfo(0);
			// If the shooting state is already playing, a non-looping clip restarts from the
			// beginning with shootFlag 1. A looping clip gets flag 2 from its halfway point onward
			// and flag 1 before it.
			if (animatorInfo.fullPathHash == shootingAnimHash)
			{
				if (!animatorInfo.loop)
				{
					lastAnimTime = 0;
					weaponAnimator.Play(shootingAnimHash,0,0);
					shootFlag = 1;
				}
				else 
				{
					if (animatorInfo.normalizedTime >= 0.5f)
					{
						shootFlag = 2;
					}
					else 
					{
						shootFlag = 1;
					}
				}
			}
			else 
			{
				lastAnimTime = 0;
				shootFlag = 1;
				CheckShootingAnimation();
			}
			
			CheckShootingAnimation();
			
			lookAtTarget = target.transform;
		}
		
		// Without a FightPool, the missile is parented under the scene's temporary-object root
		// when that root exists.
		if (fightPool == null)
        {
            GameObject tempRoot = InstanceManager.CurrentSceneManager.GetTempObjectsRoot();
            if (tempRoot != null)
            {
                m.transform.parent = tempRoot.transform;
            }
        }
		missile.SetFightPool(fightPool);
        missile.PoolStart();
    }
}
