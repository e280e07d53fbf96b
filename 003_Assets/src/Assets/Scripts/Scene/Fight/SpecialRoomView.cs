/*
 * Drives a special room in a fight. Activation plays a sound and applies the owner's part of the
 * delta, which covers kamikaze drones, a strike against the enemy ship, the next special effect
 * and cloak, then marks the model active. Unloading then advances until finished, either by frame
 * time in Update or by one step per SPECIAL delayed action for specials that need a delta to
 * unload. Both paths end in FinishUnloading.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpecialRoomView : RoomView
{
	public AudioClip activationSound;
	public AudioClip onReadySound;
	
	
	public override void Start()
	{
		base.Start();
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		activationSound = null;
		onReadySound = null;
	}
	
	public override void Preactivation()
	{
		base.Preactivation();
	}

	public override void Activate(DeltaState _deltaState)
	{
		if (activationSound != null)
		{
			InstanceManager.AudioManager.PlayClip(activationSound);
		}
		
		// Only the owner's entry drives these effects; with no entry, just the sound, model
		// activation and base activation run.
		if (_deltaState.usersDelta.ContainsKey(model.owner))
		{	
			if(model.roomData.special.IsKamikaze())
			{
				UserDelta ud= _deltaState.usersDelta[model.owner];
				if(ud.dronesHP.Count > 0)
				{
					// A clone is edited so each drone gets per-drone hull values while the
					// caller's delta keeps the full amounts; the clone is disposed once every
					// drone has been handed it.
					DeltaState dsJusDamage = _deltaState.GetClone();
					foreach (KeyValuePair<long,UserDelta> data in _deltaState.usersDelta)
					{
						// Integer division splits each user's ship HP evenly over the owner's
						// drones and drops the remainder: 10 HP over 3 drones gives 3 each.
						int hpForDrone = (data.Value.shipHP/ud.dronesHP.Count);
						dsJusDamage.AddUser(data.Key);
						dsJusDamage.usersDelta[data.Key].shipHP = hpForDrone;
					}
				
					ShipController sc = InstanceManager.CurrentSceneManager.GetShipById(model.owner);
					foreach(KeyValuePair<int,int> drone in ud.dronesHP)
					{
						DroneView dv = sc.GetDroneById(drone.Key);
						if(dv != null)
						{
							dv.DelayedAction(GameMessage.Delayed.DelayedOrigin.SPECIAL,dsJusDamage);
						}
					}
					dsJusDamage.DisposeClone();
				}
			}
			if(model.roomData.special.specialStrikeDamage >0)
			{
				ShipController enemySC = InstanceManager.CurrentSceneManager.GetEnemyShip(model.owner);
				parentSlot.parentShip.CollideAgainstView(enemySC.view,_deltaState);
			}
			parentSlot.parentShip.model.nextSpecialEffect = _deltaState.usersDelta[model.owner].nextSpecial;
			
			// A cloak value of None leaves the ship's current cloak state unchanged.
			if(_deltaState.usersDelta[model.owner].Cloak != UserDelta.EBool.None)
			{
				parentSlot.parentShip.model.Cloaked = _deltaState.usersDelta[model.owner].GetCloakAsBool();
			}
		}
		
		model.Activate(null);
		base.Activate(_deltaState);
	}
	
	public override void Update()
	{
		if (model != null)
		{
			// Readiness is sampled before base.Update, so a room that becomes ready during that
			// update is detected and the ready sound plays once, only for the local user's room.
			bool wasReady = model.IsReady();
			base.Update();
			
			if (model.owner == InstanceManager.RequestNetwork.i_uid && !wasReady && model.IsReady())
			{
				InstanceManager.AudioManager.PlayClip(onReadySound);
			}
		
			// Specials that unload over time add frame time here once activated and done charging;
			// delta-driven specials advance only in DelayedAction.
			if(model.IsActivated() && !model.IsCharging() && !model.roomData.special.NeedsDeltaToUnload())
			{
				model.unloadingTime += Time.deltaTime;
				if(model.IsUnloadingFinished())
				{
					FinishUnloading();
				}
			}
		}
	}
	public override void DelayedAction(GameMessage.Delayed.DelayedOrigin origin, DeltaState _deltaState, GameObject newTarget = null)
	{
		switch(origin)
		{
			
			case GameMessage.Delayed.DelayedOrigin.SPECIAL:
			{
				if (_deltaState.usersDelta.ContainsKey(model.owner))
				{	
					RoomData.SpecialData specialData = model.roomData.special;
					UserDelta ud= _deltaState.usersDelta[model.owner];
					// Each room listed in the delta is repaired by its value, and its pending
					// damage from this delta is cancelled.
					if (specialData.specialRepairRate > 0)
					{
						foreach(KeyValuePair<int,int> data in ud.roomsHP)
						{
							RoomView targetRoom = parentSlot.parentShip.GetSlotFromRoomId(data.Key).roomView;
							targetRoom.Repair(data.Value);
							targetRoom.CancelDamage(_deltaState);
						}
					}
					if (specialData.specialHullHPPenalty > 0)
					{
						// The hull penalty is applied as damage of the negated ship HP delta.
						parentSlot.parentShip.shipTarget.Damage(-ud.shipHP);
					}
					if(specialData.specialEnergyBoost != 0)
					{
						parentSlot.parentShip.model.AddEnergy(specialData.specialEnergyBoost);
					}
					if(specialData.NeedsDeltaToUnload())
					{
						// Delta-driven specials advance unloading by one unit per SPECIAL action
						// rather than by time.
						model.unloadingTime +=1;
					}
					if(model.IsUnloadingFinished())
					{
						FinishUnloading();
					}
				}
			}
			break;
			default:
				base.DelayedAction(origin, _deltaState,newTarget);
				break;
		}
	}
	
	/// <summary>
	/// Ends the special: the model is deactivated and its loading reset, the ship runs its special
	/// replacement, and a cloaking special clears the ship's cloak.
	/// </summary>
	private void FinishUnloading()
	{
		model.Deactivate();
		model.ResetLoading();
		parentSlot.parentShip.ExecuteSpecialReplacement();
		if(model.roomData.UsesCloak())
		{
			parentSlot.parentShip.model.Cloaked = false;
		}
	}
}
