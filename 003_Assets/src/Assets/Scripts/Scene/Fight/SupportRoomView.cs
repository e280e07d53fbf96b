/*
 * Support room view with two modes, chosen by the room's targeting. Untargeted rooms turn the
 * owner's shield and flare amounts from the delta into ShieldEvent and FlaresEvent for the parent
 * ship. Targeted rooms repair a chosen room through a RepairRoom event. The view also spawns flare
 * missiles against an incoming missile, taking them from the fight pool when one exists.
 */
using UnityEngine;

public class SupportRoomView : RoomView
{
	public AudioClip activationSound;
	private FightPool fightPool;
	public GameObject flare;

	
	public override void Start()
	{
		base.Start();
		// Stays null when the scene has no FightPool; LaunchFlare then instantiates flares
		// directly.
		fightPool = FindObjectOfType(typeof(FightPool)) as FightPool;
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		activationSound = null;
	}
	
	public override void Preactivation()
	{
		base.Preactivation();
	}
	
	#region IEventDispatcher
	
	public override void Activate(DeltaState _deltaState)
	{
		base.Activate(_deltaState);
		
		// Only ship-wide supports act here; room-targeted supports act in ActivateOn.
		if(model.roomData.targeting == RoomData.ETargetingType.NONE)//SHIP
		{
			RoomData.ERoomType type = model.roomData.type;
			switch (type)
			{
			case RoomData.ERoomType.SUPPORT:
				if (_deltaState.usersDelta.ContainsKey(model.owner))
				{	
					UserDelta ud= _deltaState.usersDelta[model.owner];
					
					if (ud.shield > 0)
					{
						ShieldEvent se = new ShieldEvent();
						se.ship = parentSlot.parentShip;
						se.ammount = ud.shield;
						EventManager.Instance.DispatchEvent(se);
					}
					if (ud.flare > 0)
					{
						FlaresEvent se = new FlaresEvent();
						se.ship = parentSlot.parentShip;
						se.ammount = ud.flare;
						EventManager.Instance.DispatchEvent(se);
					}
				}
				break;
			default:
				break;
			}
		}
		else
		{//on Room
		}

		if (activationSound != null)
		{
			InstanceManager.AudioManager.PlayClipAtPoint(activationSound, transform.position, 1.0f);
		}
	}
	
	public override void PreactivationOn(GameObject go)
	{
		base.PreactivationOn(go);
		// Targeted supports reset loading as soon as a target is picked.
		if(model.roomData.targeting != RoomData.ETargetingType.NONE)
		{
			model.ResetLoading();
		}
	}
	
	public override void ActivateOn(GameObject go, DeltaState _deltaState)
	{
		base.ActivateOn(go,_deltaState);
		if(model.roomData.targeting != RoomData.ETargetingType.NONE)
		{
			RoomView roomTarget = go.GetComponent<RoomView>();
			// Expects the delta to contain an entry for the owner.
			UserDelta ud= _deltaState.usersDelta[model.owner];
			
			// Repair happens only when the delta lists a positive HP value for the target room's
			// id; otherwise no event, cancel or sound occurs.
			if(roomTarget != null && ud.roomsHP.ContainsKey(roomTarget.model.roomId) && ud.roomsHP[roomTarget.model.roomId] > 0)
			{
				RepairRoom ev = new RepairRoom();
				ev.rv = roomTarget;
				ev.repairValue = ud.roomsHP[roomTarget.model.roomId];
				EventManager.Instance.DispatchEvent(ev);
				// Pending damage from this delta on the target is cancelled after the repair event
				// is sent.
				roomTarget.CancelDamage(_deltaState);
				if (activationSound != null)
				{
					InstanceManager.AudioManager.PlayClipAtPoint(activationSound, transform.position, 1.0f);
				}
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Spawns a flare at this room's position and rotation, then gives it the missile to chase, the
	/// owner and the pool before starting it.
	/// </summary>
	public void LaunchFlare(Missile m)
	{
		GameObject missil = null;
		
		if (fightPool == null)
		{
			// Without a pool the flare is instantiated and parented under the scene's temporary
			// objects root.
			missil = ((GameObject)Instantiate(flare));
			missil.transform.parent = InstanceManager.CurrentSceneManager.GetTempObjectsRoot().GetComponent<Transform>();
		}
		else
		{
			missil = fightPool.Get(flare);
		}
		missil.transform.position = transform.position;
		missil.transform.rotation = transform.rotation;
		FlareMissile fm = missil.GetComponent<FlareMissile>();
		if (fm != null)
		{
			fm.SetMissile(this.gameObject,m);
			fm.owner = model.owner;
			fm.SetFightPool(fightPool);
			fm.PoolStart();
		}
	}
}
