/*
 * Room view that opens a hatch animation and spawns a drone when the room activates. Each
 * preactivation or activation call sets an open flag and a countdown, and Update passes the flag
 * to the animator and clears it when the countdown runs out. A launch picks a prefab from the
 * room's weapon data and parents the instance under the scene's temporary-object root. It fills
 * the drone model from the room data and the owner's delta entry, then points it at the enemy
 * ship. Start has to run before any launch, because it looks up that root and the FightPool given
 * to each drone.
 */
using UnityEngine;
using System.Collections.Generic;

public class DroneRoomView : RoomView {
		
		public GameObject dronePrefab;
		public GameObject droneMinigunPrefab;
		public GameObject droneNapalmPrefab;
		public Animator animator;
		
		public GameObject spawnPoint;
		
		private bool openFlag=false;
		/// <summary>
		/// Seconds the open flag is held after the latest preactivation or activation call.
		/// </summary>
		private float openDuration=2f;
		private float timeToClose;
		
		private GameObject traveler;
		
		private FightPool fightPool;
		
		public override void Start() {
			base.Start();
			if (InstanceManager.CurrentSceneManager != null)
			{
				traveler = InstanceManager.CurrentSceneManager.GetTempObjectsRoot();
			}
			fightPool = FindObjectOfType(typeof(FightPool)) as FightPool;
		}
		
		public override void Update() {
			base.Update();
			if (animator != null)
			{
				animator.SetBool("Open",openFlag);
			}
			// Counts down every frame and is clamped at zero, where the hatch closes; each new
			// call refreshes it to openDuration.
			timeToClose -= Time.deltaTime;
			if (timeToClose <= 0)
			{
				timeToClose = 0;
				openFlag = false;
			}	
		}

		
		public override void OnDestroy () {
			if (EventManager.Instance != null)
			{
				EventManager.Instance.RemoveEventListeners(this);
			}

			base.OnDestroy();
		}
		
		public override void Preactivation() {
			base.Preactivation();
			
			openFlag = true;
			timeToClose = openDuration;
		}
		
		public override void Activate(DeltaState _deltaState) {
			base.Activate(_deltaState);
			// The owner's entry must exist in usersDelta, or the dictionary lookup throws.
			DroneView drone = LaunchDrone(_deltaState.usersDelta[model.owner]);
			foreach (KeyValuePair<long,UserDelta> ud in _deltaState.usersDelta)
			{
				// For each other user whose shipHP is negative, the drone runs a delayed action
				// with this delta. If the drone is left at zero HP or less, it is set back to 1.
				if (ud.Key != model.owner && ud.Value.shipHP < 0)
				{
					drone.DelayedAction(GameMessage.Delayed.DelayedOrigin.NONE,_deltaState,null);
					if (drone.model.currentHP <= 0)
					{
						drone.model.currentHP = 1;
					}
				}
			}

			openFlag = true;
			timeToClose = openDuration;
		}
		
		public override void PreactivationOn(GameObject go) {
			base.PreactivationOn(go);
			
			openFlag = true;
			timeToClose = openDuration;
		}
		
		public override void ActivateOn(GameObject go, DeltaState _deltaState) {
			base.ActivateOn(go,_deltaState);

			DroneView drone = LaunchDrone(_deltaState.usersDelta[model.owner]);
			RoomView rv = go.GetComponent<RoomView>();
			if (rv != null)
			{
				// A targeted launch assigns the drone to the target's room id when the object has
				// a RoomView.
				drone.model.assignedRoom = rv.model.roomId;
			}

			openFlag = true;
			timeToClose = openDuration;
		}
		
		public GameObject GetDronePrefab()
		{
			// Piercing is checked first, so a weapon that is both piercing and burning gets the
			// minigun prefab; with neither, or with no weapon data, the plain prefab is used.
			if (model !=  null && 
			    model.roomData != null && model.roomData.weapon != null && 
			    model.roomData.weapon.piercing)
			{
				return droneMinigunPrefab;
			}
			else if (model !=  null && 
			         model.roomData != null && model.roomData.weapon != null && 
			         model.roomData.weapon.burningDPS > 0)
			{
				return droneNapalmPrefab;
			}
			else {
				return dronePrefab;
			}
		}
		
		private DroneView LaunchDrone(UserDelta _deltaState)
		{
			GameObject newPrefab = GameObject.Instantiate(GetDronePrefab()) as GameObject;
			newPrefab.transform.parent = traveler.transform;
			
			DroneView newDrone = newPrefab.GetComponent<DroneView>();
			newDrone.fightPool = fightPool;
			newDrone.model.LoadSkuData(model.roomData.sku);

			newDrone.model.SetWeaponData(model.roomData.weapon);
			newDrone.model.SetDroneData(model.roomData.drone);
			newDrone.model.owner = model.owner;

			// Only the first entry enumerated from dronesHP is used, giving the drone's id and
			// starting HP.
			Dictionary<int,int>.Enumerator d = _deltaState.dronesHP.GetEnumerator();
			d.MoveNext();
			KeyValuePair<int,int> drone = (KeyValuePair<int,int>)d.Current;
			
			newDrone.model.parentShip = this.model.parentShip;
			newDrone.model.droneId = drone.Key;
			newDrone.model.currentHP = drone.Value;
			
			newDrone.pivot = this.parentSlot.parentShip.transform;
			newDrone.transform.position = spawnPoint.transform.position;
			newDrone.transform.rotation = spawnPoint.transform.rotation;
			
			// Attack rooms start drones moving up and defense rooms down; other categories keep
			// the prefab's start direction.
			if (model.roomData.category ==  RoomData.ERoomCategory.ATTACK)
			{
				newDrone.startDirection = Vector3.up;
			} else if (model.roomData.category ==  RoomData.ERoomCategory.DEFENSE)
			{
				newDrone.startDirection = Vector3.down;
			}

			newDrone.SetShipToAttack(InstanceManager.CurrentSceneManager.GetEnemyShip(this.model.owner).view);
			newDrone.SetShipToDefend(parentSlot.parentShip);
			return newDrone;
		}
	}
