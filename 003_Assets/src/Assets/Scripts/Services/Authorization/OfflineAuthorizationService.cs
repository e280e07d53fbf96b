/*
 * Runs a fight locally by keeping a clone of each player's ShipModel, keyed by owner id and set to
 * MASTER mode, and reporting each outcome to sceneManager. Configurations must be passed in before
 * SceneReady, which resets energy and defences, starts the scene and hazard, and only then lets
 * Update run. Room and drone actions write into a pooled DeltaState, which is sent on to
 * sceneManager, then reset and returned to the pool. Each Update advances all ships and the
 * hazard, then ends the fight once at most one ship is alive. StopService disposes the clones and
 * stops the updates.
 */
using UnityEngine;
using System.Collections.Generic;


public class OfflineAuthorizationService : AuthorizationService
{
    BattleState battleState = new BattleState();

    /// <summary>
    /// Enemy lookup takes the first entry whose key differs from the caller, so the logic expects
    /// exactly two ships.
    /// </summary>
    Dictionary<long, ShipModel> ships = new Dictionary<long, ShipModel>();

    private bool sceneReady = false;
    private bool enableHazard = true;
    private HazardModel hazard = new HazardModel();

    public OfflineAuthorizationService()
    {
        Debug.Log("[AUTHORIZATION] OFFLINE !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
    }

    public override void StartService()
    {
        battleState.Reset();
    }

    public override void StopService()
    {
        foreach (KeyValuePair<long, ShipModel> pair in ships)
        {
            pair.Value.DisposeClone();
        }
        ships.Clear();
        // With this flag cleared, Update does nothing until SceneReady runs again.
        sceneReady = false;
    }

    public override void ComunicateConfiguration(long who, ShipModel ship)
    {
        ShipModel sm = ship.GetClone();
        sm.SetWorkingMode(BaseModel.ModelMode.MASTER);
        // A second call for the same owner replaces that owner's entry.
        ships[who] = sm;
    }

    public override void SceneReady()
    {
        Debug.Log("[AUTHORIZATION] SceneReady()");
        // defensesReady is a fraction of the maximum, 0 by default; a max shield of 50 at 0.4
        // starts at FloorToInt(20) = 20, and 3 max flares at 0.5 start at FloorToInt(1.5) = 1.
        float defensesReady = RulesManager.Instance.settings.GetAsFloat("defensesReady", 0);

        foreach (KeyValuePair<long, ShipModel> pair in ships)
        {
            ShipModel sm = pair.Value;

            sm.currentEnergy = 0;
            sm.energyRenegerationTimeElapsed = 0;

            sm.CurrentFlares = Mathf.FloorToInt(sm.GetMaxFlares(false) * defensesReady);
            sm.currentShield = Mathf.FloorToInt(sm.GetMaxShield(false) * defensesReady);

            float loadinSpecialAttack = sm.shipData.shipDefinition.GetAsFloat("specialAttackReady",0);
            // Room 0 receives the special attack preload, so each ship needs at least one room.
            sm.rooms[0].SetLoading(loadinSpecialAttack);

            sm.drones.Clear();
            sm.calculateDamagesForShieldAndFlaresPercent();
        }

        sceneManager.StartEvent();

        if(enableHazard == true)
        {
            hazard.Start();
        }

        // This is set only after StartEvent and hazard start, so Update cannot act on a
        // half-prepared scene.
        sceneReady = true;
    }

    public override void ActivateRoom(long owner, int index)
    {
        ShipModel sm = ships[owner];
        Debug.Log(sm.rooms[index].roomData.type);
        RoomModel activeRoom = sm.rooms[index];
        DeltaState ds = DeltaState.pool.GetFromPool();
        // Hull-targeting rooms, and special rooms with positive strike damage, act on the enemy
        // ship; all other rooms apply their action without a target.
        if(activeRoom.roomData.targeting == RoomData.ETargetingType.OPPONENT_HULL ||
            (activeRoom.IsSpecial() == true && activeRoom.roomData.special.specialStrikeDamage > 0))
        {
            ShipModel enemy = GetEnemyShip(owner);
            activeRoom.ApplyAction(battleState, enemy, ds);
        }
        else
        {
            activeRoom.ApplyAction(battleState, ds);
        }

        sceneManager.ActivateSomething(owner, index, ds);

        ds.Reset();
        // The same DeltaState is reused by later calls, so sceneManager must not keep hold of it
        // after ActivateSomething returns.
        DeltaState.pool.ReturnToPool(ds);
    }

    public override void ActivateRoomOn(long owner, int index, long otherOwner, int otherIndex)
    {
        ShipModel me = ships[owner];
        ShipModel enemy = ships[otherOwner];
        SceneManager.ErrorCode errorCode = SceneManager.ErrorCode.NO_ERROR;
        // An index inside the room list means a room; any other index is treated as a drone id, so
        // with 5 rooms index 7 becomes GetDroneById(7).
        if(index >= 0 && index < me.rooms.Count)
        {
            RoomModel sourceRoom = me.rooms[index];
            DeltaState ds = DeltaState.pool.GetFromPool();
            // The target side uses the same rule: otherIndex below the enemy's room count picks a
            // room, and anything else is looked up as a drone id.
            if (otherIndex < enemy.rooms.Count) //RoomModel
            {
                RoomModel targetRoom = enemy.rooms[otherIndex];
                sourceRoom.ApplyAction(battleState, targetRoom, ds);
            }
            else //DroneModel
            {
                DroneModel drone = enemy.GetDroneById(otherIndex);
                if (drone != null && drone.currentHP > 0)
                {
                    sourceRoom.ApplyAction(battleState, drone, ds);
                }
                else
                {
                    Debug.LogError("Target Error!!!!!!");
                    errorCode = SceneManager.ErrorCode.INVALID_TARGET;
                }
            }
            
            // The error path receives the same delta state plus the error code, so the scene can
            // react to a missing or dead drone target.
            if(errorCode == SceneManager.ErrorCode.NO_ERROR)
            {
                sceneManager.ActivateSomethingOn(owner, index, otherOwner, otherIndex, ds);
            }
            else
            {
                sceneManager.ActivateSomethingOnError(owner, index, otherOwner, otherIndex, ds, errorCode);
            }
            ds.Reset();
            DeltaState.pool.ReturnToPool(ds);
        }
        else
        {
            DroneModel drone = me.GetDroneById(index);
            if (drone != null && drone.currentHP > 0)
            {
                Debug.Log("Drone HP " + drone.currentHP);
                List<RoomModel> roomsWithRealData = enemy.rooms;
                // Random.Range on ints excludes the upper bound, so with 5 enemy rooms this picks
                // index 1 to 4 and never room 0.
                otherIndex = UnityEngine.Random.Range(1, roomsWithRealData.Count);
                DeltaState ds = DeltaState.pool.GetFromPool();
                // The drone's target is reported by its roomId instead of its list index, and no
                // delta state goes with it.
                sceneManager.ActivateSomethingOn(owner, index, otherOwner, roomsWithRealData[otherIndex].roomId, null);
                ds.Reset();
                DeltaState.pool.ReturnToPool(ds);
            }
            else
            {
                Debug.LogError("Target Error!!!!!!");
            }
        }
    }

    public override void Retreat(long who)
    {
        // The opponent's owner id is passed first, together with the RETREAT event type.
        sceneManager.EndFight(GetEnemyShip(who).owner, (int)HornGameEventType.RETREAT,null,null);
    }

    public override void Update(float deltaTime)
    {
        if(sceneReady == true)
        {
            // All ships advance before any event is sent on, so each ship's step sees the others'
            // state from before this tick.
            List<DeltaState> events = new List<DeltaState>();
            foreach (KeyValuePair<long, ShipModel> pair in ships) 
            {
                pair.Value.AdvanceTime(deltaTime, GetEnemyShip(pair.Key), events);
            }
            int eventsLen = events.Count;
            for (int i = 0; i < eventsLen; i++)
            {
                DeltaState ds = events[i];
                sceneManager.ActionBetweenShips(GetShip(ds.owner), GetEnemyShip(ds.owner), ds, ds.origin);
                sceneManager.DelayedAction(ds.owner, ds.subjectId, ds.targetUserId, ds.targetId, ds, ds.origin);
                ds.Reset();
                // Each event reaches sceneManager twice, as an action and then as a delayed
                // action, and only after that is it reset and pooled.
                DeltaState.pool.ReturnToPool(ds);
            }
            events.Clear();

            if (enableHazard == true && hazard.IsValid() == true)
            {
                List<HazardModel.HazardAction> commands = hazard.AdvanceTime(deltaTime, ships);
                eventsLen = commands.Count;
                for (int i = 0; i < eventsLen; i++)
                {
                    HazardModel.HazardAction ha = commands[i];
                    sceneManager.HazardAction(hazard.sku, ha.command, ha.delta);
                }

                // Commands are handed back to the hazard only after all of them have been
                // dispatched.
                hazard.ReturnActionsBack(commands);
            }

            //simle ends of battle
            bool wasAlive = false;
            bool noOneAlive = true;
            long whoLeft = -1;
            // A ship counts as alive with positive HP and at least one living room; if a second
            // living ship turns up, wasAlive is cleared and the loop breaks, so wasAlive stays
            // true only when exactly one ship is alive.
            foreach (KeyValuePair<long, ShipModel> pair in ships)
            {
                ShipModel ship = pair.Value;
                if (ship.currentHP > 0 && ship.HasRoomsAlive() == true)
                {
                    noOneAlive = false;
                    if (wasAlive)
                    {
                        wasAlive = false;
                        break;
                    }
                    wasAlive = true;
                    whoLeft = ship.owner;
                }
            }

            if (wasAlive)
            {
                // If one ship is left, its owner goes to EndFight with KILL.
                sceneManager.EndFight(whoLeft, (int)HornGameEventType.KILL, null, null);
            }
            else if (noOneAlive == true && ships.Count > 0)
            {
                // If no ship is alive, the owner of the first ship in dictionary enumeration order
                // is reported.
                var collection = ships.Keys.GetEnumerator();
                collection.MoveNext();
                sceneManager.EndFight(ships[collection.Current].owner, (int)HornGameEventType.KILL, null, null);
            }
        }
    }

    /// <summary>
    /// Linear scan over the ships; unlike the dictionary indexer, it returns null for an unknown
    /// owner instead of throwing.
    /// </summary>
    ShipModel GetShip(long owner)
    {
        foreach (KeyValuePair<long, ShipModel> pair in ships) 
        {
            if (pair.Key == owner)
            {
                return pair.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when the only ship present belongs to the caller.
    /// </summary>
    ShipModel GetEnemyShip(long owner)
    {
        foreach (KeyValuePair<long, ShipModel> pair in ships) 
        {
            if (pair.Key != owner)
            {
                return pair.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first room with a matching roomId, or null if the ship or its room list is
    /// missing.
    /// </summary>
    RoomModel GetRoomInShip(long owner, int roomId)
    {
        RoomModel foundedRoom = null;
        ShipModel sm = GetShip(owner);
        if (sm != null)
        {
            List<RoomModel> rooms = sm.rooms;
            if (rooms != null)
            {
                int roomsLen = rooms.Count;
                for (int i = 0; i < roomsLen && foundedRoom == null; i++)
                {
                    if (rooms[i].roomId == roomId)
                    {
                        foundedRoom = rooms[i];
                    }
                }
            }
        }
        return foundedRoom;
    }

    public override void CheatWin(long winner)
    {
        foreach (KeyValuePair<long, ShipModel> pair in ships)
        {
            ShipModel ship = pair.Value;
            if (ship.owner != winner)
            {
                // This HP fails the alive check, so the next Update ends the fight in the winner's
                // favour.
                ship.currentHP = -10000;
            }
        }
    }

    public override void CheatDestroyRoom(long owner, int roomId, DeltaState ds)
    {
        RoomModel room = GetRoomInShip(owner, roomId);
        // Only rooms that are still up are hit, and the damage equals their current HP.
        if (room != null && room.currentHP > 0)
        {
            room.Damage(room.currentHP, ds);
        }
    }

    public override void CheatRepairRoom(long owner, int roomId, int life, DeltaState ds)
    {
        RoomModel room = GetRoomInShip(owner, roomId);
        // Repair is applied only to a destroyed room, one with HP at or below zero.
        if(room != null && room.currentHP <= 0)
        {
            room.Repair(life, ds);
        }
    }

    public override void SetupHazard(string hazard_sku)
    {
        // With hazards disabled the SKU is ignored, and Update never advances the hazard.
        if(enableHazard == true)
        {
            hazard.LoadHazard(hazard_sku);
        }
    }
}
