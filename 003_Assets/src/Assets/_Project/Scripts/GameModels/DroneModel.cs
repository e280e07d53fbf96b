/*
 * Simulates one ship drone: hit points, attack timer, repair assignment, stun and stacked burning
 * damage. Instances come from a static pool through GetClone and go back through DisposeClone, and
 * ResetValues clears every field, including the stun and burn lists, for reuse. UpdateTime only
 * advances timers; AdvanceAttackDrone and RepairRoom act on the fire and repair times it builds
 * up. Only a MASTER model runs the life, fire, repair, burn and stun timers. Changes are reported
 * by adding pooled DeltaState entries to an optional list, keyed by owner and droneId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Timed methods read droneData without a null check, so SetDroneData must come before UpdateTime
/// in MASTER mode, AdvanceAttackDrone or RepairRoom.
/// </summary>
public class DroneModel : BaseModel
{
    public RoomData.DroneData droneData = null;
    public DefinitionNode definition = null;
    public ShipModel parentShip = null;
    public int droneId = 0;
    public bool kamikaze = false;
    public int assignedRoom = -1;
    public float damage = 10;
    public RoomData.WeaponData weaponData = null;
    public float currentFireTime = 0;
    public float currentAttackDelayDuration = 0;
    public float lifeTime = 0;
    public float changingRoomTime = 0;
    public float currentRepairTime = 0;
    /// <summary>
    /// Remaining stun seconds; any value above zero pauses the fire and repair timers in UpdateTime
    /// and makes IsReady false.
    /// </summary>
    private float stun = 0;

    /// <summary>
    /// Parallel lists: entry i here is the seconds left on one burn and entry i of burningDPSs is
    /// its damage per whole second. Entries are added and removed together so the indices stay
    /// aligned.
    /// </summary>
    private List<float> burningTimes = new List<float>();
    private List<int> burningDPSs = new List<int>();

    public DroneModel()
    {
    }

    // Pool
    public static Pool<DroneModel> pool = new Pool<DroneModel>();

    // Random
    public static System.Random random = new System.Random();

    // Pooling
    public DroneModel GetClone()
    {
        // Copies identity, HP, data references and timers, but not kamikaze, stun or the burn
        // lists.
        DroneModel newClone = pool.GetFromPool();
        newClone.owner = owner;
        newClone.currentHP = currentHP;
        newClone.parentShip = parentShip;
        newClone.droneId = droneId;
        newClone.droneData = droneData;
        newClone.definition = definition;
        newClone.weaponData = weaponData;
        newClone.damage = damage;
        newClone.currentFireTime = currentFireTime;
        newClone.currentAttackDelayDuration = currentAttackDelayDuration;
        newClone.assignedRoom = assignedRoom;
        newClone.lifeTime = lifeTime;
        newClone.changingRoomTime = changingRoomTime;
        newClone.currentRepairTime = currentRepairTime;
        newClone.workingMode = workingMode;
        return newClone;
    }

    // ResetValue
    public override void ResetValues()
    {
        // The rest restores the field initializers, such as damage 10 and assignedRoom -1.
        base.ResetValues();
        droneData = null;
        definition = null;

        parentShip = null;
        droneId = 0;

        kamikaze = false;

        weaponData = null;
        damage = 10;
        currentFireTime = 0;
        currentAttackDelayDuration = 0;
        assignedRoom = -1;
        lifeTime = 0;
        changingRoomTime = 0;
        currentRepairTime = 0;
        stun = 0;
        burningTimes.Clear();
        burningDPSs.Clear();
    }

    // Return itself back to its pool
    public void DisposeClone()
    {
        // The instance belongs to the pool again and can be handed out by GetClone, so callers
        // must drop their reference.
        pool.ReturnToPool(this);
    }

    // Load drone information from SKU
    public void LoadSkuData(string _sku)
    {
        // A missing definition leaves HP and damage unchanged and only logs an error.
        definition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", _sku);
        if(definition != null)
        {
            currentHP = definition.GetAsInt("droneHP", 0);
            damage = definition.GetAsInt("droneDamage", 0);
        }
        else
        {
            Debug.LogError("No Drone for sku " + _sku);
        }
    }


    // Set drone data
    public void SetDroneData(RoomData.DroneData _data)
    {
        // Only starting HP, attack delay and lifetime are copied. Fire rate, repair values and the
        // repair and attack flags are read from droneData on each use.
        droneData = _data;
        currentHP = droneData.droneHP;
        currentAttackDelayDuration = droneData.droneAttackDelayDuration;
        lifeTime = droneData.lifeTime;
    }

    // Set weapon data
    public void SetWeaponData(RoomData.WeaponData _weaponData)
    {
        weaponData = _weaponData;
    }

    // Update time
    public void UpdateTime(float time, List<DeltaState> deltas = null)
    {
        // Attack delay
        if (currentAttackDelayDuration > 0)
        {
            // Counts down in every mode and may go below zero; fire time starts to build once it
            // is zero or less.
            currentAttackDelayDuration -= time;
        }

        // Only if we are the master
        if(workingMode == ModelMode.MASTER)
        {
            // Life time
            if(droneData.isRepair && !kamikaze)
            {
                // Only non-kamikaze repair drones lose lifetime; RepairRoom kills the drone when
                // it runs out.
                lifeTime -= time;
            }

            if (!IsStunned() && !kamikaze)
            {
                // If is attack drone
                if (droneData.isAttack && currentAttackDelayDuration <= 0)
                {
                    currentFireTime += time;
                }

                // If is repair drone
                if (droneData.isRepair)
                {
                    // A repair drone first uses up changingRoomTime moving to its room, and only
                    // then builds currentRepairTime.
                    if (changingRoomTime <= 0)
                        currentRepairTime += time;
                    else
                    {
                        changingRoomTime -= time;
                    }
                }
            }

            if (IsBurning())
            {
                int count = burningTimes.Count;
                // Walks backwards so RemoveAt on a finished burn does not shift entries still to
                // be visited.
                for(int i = count-1; i >= 0; --i)
                {
                    // Damage is dealt once per whole second crossed, found by truncating the time
                    // before and after. Example: 2.2 s left and time 0.5 gives 2 then 1, so one
                    // second burns for 1 × DPS. With 0.3 s left and time 2, -1.7 truncates to -1
                    // and is clamped to 0, so nothing burns.
                    int oldBurning = (int)burningTimes[i];
                    burningTimes[i] -= time;
                    int currentBurning = (int)burningTimes[i];
                    if (currentBurning < 0)
                        currentBurning = 0;

                    int frameBurned = (oldBurning - currentBurning);
                    if(frameBurned > 0)
                    {
                        int totalBurned = frameBurned * burningDPSs[i];
                        DeltaState delta = null;
                        // A delta exists only when a list was passed; Damage records the HP change
                        // into it under this drone.
                        if (deltas != null)
                        {
                            delta = DeltaState.pool.GetFromPool();
                            delta.origin = GameMessage.Delayed.DelayedOrigin.DRONE_BURNING;
                            delta.owner = owner;
                            delta.subjectId = droneId;
                        }
                        Damage(totalBurned, delta);
                        if (deltas != null)
                            deltas.Add(delta);
                    }

                    if(burningTimes[i] <= 0)
                    {
                        burningTimes.RemoveAt(i);
                        burningDPSs.RemoveAt(i);
                    }
                }
            }

            if (IsStunned())
            {
                // When stun runs out it is set to exactly 0 and a stunned entry of -1 is reported,
                // matching the +1 that SetStun reports at the start.
                stun -= time;
                if (stun <= 0)
                {
                    stun = 0;

                    if (deltas != null)
                    {
                        DeltaState d = DeltaState.pool.GetFromPool();
                        d.origin = GameMessage.Delayed.DelayedOrigin.DRONE_STUNNED;
                        d.owner = owner;
                        d.subjectId = droneId;
                        d.AddUser(owner);
                        d.usersDelta[owner].stunned.Add(droneId, -1);
                        deltas.Add(d);
                    }
                }
            }
        }
    }

    public void Damage(int _damage, DeltaState ds = null)
    {
        // Holds the HP before the hit. Only a MASTER clamps HP at 0, so a SLAVE copy can go
        // negative. The recorded change is the actual drop: 5 HP hit for 8 gives 0 and -5. Several
        // hits on the same DeltaState add up.
        int deltaHP = currentHP;
        currentHP -= _damage;
        if (currentHP <= 0 && workingMode == ModelMode.MASTER)
            currentHP = 0;

        if (ds != null)
        {
            ds.AddUser(owner);
            if (!ds.usersDelta[owner].dronesHP.ContainsKey(droneId))
                ds.usersDelta[owner].dronesHP[droneId] = currentHP - deltaHP;
            else
                ds.usersDelta[owner].dronesHP[droneId] += currentHP - deltaHP;
        }
    }

    public bool IsReady()
    {
        return !IsStunned();
    }

    public bool IsStunned()
    {
        return stun > 0;
    }

    public void SetStun(float _stun, DeltaState ds = null)
    {
        // Only a change from not stunned to stunned is reported.
        if(ds != null && stun <= 0 && _stun > 0)
        {
            ds.AddUser(owner);
            ds.usersDelta[owner].stunned.Add(droneId, 1);
        }
        // Stuns do not add up; the longer one wins. Example: 1.5 s left and a new 1.0 keeps 1.5.
        stun = Mathf.Max(stun, _stun);
    }

    public void ModStun(float _stun)
    {
        // Adds directly to the remaining stun and reports no delta; a negative value shortens it.
        stun += _stun;
    }

    public bool IsBurning()
    {
        return burningTimes.Count > 0;
    }

    public void AddBurning(float burnTime, int burnDPS)
    {
        // Each call adds a separate entry, so burns from several hits stack and tick on their own.
        burningTimes.Add(burnTime);
        burningDPSs.Add(burnDPS);
    }

    // Advance attack time
    public void AdvanceAttackDrone(ShipModel enemyShip, List<DeltaState> deltas = null)
    {
        // At most one shot per call. The fire rate is subtracted once and the remainder is kept:
        // rate 2 and fire time 4.5 leaves 2.5, ready again on the next call. A cloaked enemy
        // leaves the timer untouched.
        if (currentFireTime >= droneData.droneFireRate && !enemyShip.Cloaked)
        {
            DeltaState ds = null;
            if (deltas != null)
            {
                ds = DeltaState.pool.GetFromPool();
                ds.origin = GameMessage.Delayed.DelayedOrigin.DRONE_FIRE;
                ds.owner = owner;
                ds.subjectId = droneId;
                ds.targetUserId = enemyShip.owner;
                ds.targetId = -1;
                // Added before the hit is resolved, so a shot stopped by a flare is still
                // reported.
                deltas.Add(ds);
            }

            currentFireTime -= droneData.droneFireRate;
            int baseDamage = (int)damage;
            // A blockable weapon against a ship with flares spends one flare and does no damage.
            // Otherwise, only non-piercing shots go through the shield check, which can lower the
            // damage.
            if(weaponData.blockable && enemyShip.CurrentFlares > 0)
            {
                enemyShip.CurrentFlares--;
                if (ds != null)
                {
                    ds.AddUser(enemyShip.owner);
                    ds.usersDelta[enemyShip.owner].flare--;
                }
                return;
            }
            else if(!weaponData.piercing)
            {
                baseDamage = enemyShip.CheckShield(baseDamage, ds);
            }

            if (baseDamage > 0)
            {
                List<RoomModel> validRooms = enemyShip.GetValidTargetRooms();
                int chosenRoomVal = random.Next(0, validRooms.Count);
                RoomModel room = validRooms[chosenRoomVal];
                if (ds != null)
                {
                    ds.targetUserId = room.owner;
                    ds.targetId = room.roomId;
                }

                // Maps each room held by an enemy repair drone to that drone, so a hit on the room
                // lands on the drone instead. With two drones on one room, the later one in the
                // list is kept.
                Dictionary<int, DroneModel> repairDroneRooms = new Dictionary<int, DroneModel>();
                for (int i = 0; i < enemyShip.drones.Count; i++)
                {
                    if (enemyShip.drones[i].droneData.isRepair && enemyShip.drones[i].assignedRoom >= 0)
                    {
                        repairDroneRooms[enemyShip.drones[i].assignedRoom] = enemyShip.drones[i];
                    }
                }

                // Tesla hits every room from index 1 on; the random room is used only as the delta
                // target. Repair drones in those rooms take plain Damage, with no stun, burning or
                // removal.
                if (weaponData.tesla)
                {
                    for (int i = 1; i < enemyShip.rooms.Count; i++)
                    {
                        if (repairDroneRooms.ContainsKey(enemyShip.rooms[i].roomId))
                        {
                            repairDroneRooms[enemyShip.rooms[i].roomId].Damage(baseDamage, ds);
                        }
                        else
                            enemyShip.rooms[i].DamageRoom(baseDamage, weaponData, ds);
                    }
                }
                else
                {
                    if (repairDroneRooms.ContainsKey(room.roomId))
                    {
                        // DamageDrone can destroy the drone, or else stun and burn it.
                        repairDroneRooms[room.roomId].DamageDrone(baseDamage, weaponData, enemyShip, ds);
                    }
                    else
                        room.DamageRoom(baseDamage, weaponData, ds);
                }
            }
        }
    }

    // Advance repair time
    public void RepairRoom(List<DeltaState> deltas = null)
    {
        // A dead drone gives up its room so other drones' room searches can pick it.
        if(currentHP <= 0)
        {
            assignedRoom = -1;
            return;
        }

        if(lifeTime <= 0)
        {
            DeltaState killDs = null;
            if(deltas != null)
            {
                killDs = DeltaState.pool.GetFromPool();
                killDs.origin = GameMessage.Delayed.DelayedOrigin.DRONE_FIRE;
                killDs.owner = owner;
                killDs.subjectId = droneId;
                killDs.AddUser(owner);
            }
            // An expired lifetime kills the drone by dealing its full HP, reported with the
            // DRONE_FIRE origin. This method does not remove it from the ship's drone list.
            Damage(currentHP, killDs); // Kill drone
            if(deltas != null)
                deltas.Add(killDs);
            assignedRoom = -1;
            return;
        }

        // If not working
        // Search for broken room and wait for next fire
        if(assignedRoom < 0)
        {
            // Starts the travel time and sets currentRepairTime to a full step, so the first
            // repair comes as soon as travel ends. If nothing is found, assignedRoom stays -1 and
            // the search repeats on the next call.
            assignedRoom = FindAndLockRoomForRepairDroid();
            changingRoomTime = droneData.changingRoomTime;
            currentRepairTime = droneData.repairStepDelay;
        }

        if(assignedRoom >= 0 && changingRoomTime <= 0)
        {
            RoomModel room = parentShip.GetRoomById(assignedRoom);
            if (room != null)
            {
                // Repairs repairRate once per repairStepDelay, only while the room is below max
                // HP.
                if (currentRepairTime >= droneData.repairStepDelay && room.currentHP < room.GetMaxHP())
                {
                    currentRepairTime = 0;
                    DeltaState ds = null;
                    if (deltas != null)
                    {
                        ds = DeltaState.pool.GetFromPool();
                        ds.origin = GameMessage.Delayed.DelayedOrigin.DRONE_FIRE;
                        ds.owner = owner;
                        ds.subjectId = droneId;
                        ds.AddUser(owner);
                    }
                    room.Repair(droneData.repairRate, ds);
                    if (deltas != null)
                        deltas.Add(ds);
                }

                // Room is repaired, add new assigned room
                if (room.currentHP >= room.GetMaxHP())
                {
                    // This drone's own room counts as committed when the drone is in
                    // parentShip.drones. Any different result, -1 included, replaces the
                    // assignment and restarts travel.
                    int oldRoomId = FindAndLockRoomForRepairDroid();
                    if(oldRoomId != assignedRoom)
                    {
                        assignedRoom = oldRoomId;
                        changingRoomTime = droneData.changingRoomTime;
                    }
                }
            }
        }
    }


    // Deal damage
    public void DamageDrone(int baseDamage, RoomData.WeaponData weapon, ShipModel parentShip, DeltaState ds = null)
    {
        // Removal uses the ship passed in, not the parentShip field.
        Damage(baseDamage, ds);

        // A destroyed drone leaves the list and returns to the pool, so callers must not touch it
        // afterwards. Only survivors get stun and burning.
        if (currentHP <= 0)
        {
            // Handle Drone Destroyed
            parentShip.drones.Remove(this);
            DisposeClone();
        }
        else if(weapon != null)
        {
            SetStun(weapon.stunDuration, ds);
            if (weapon.burningDuration > 0)
                AddBurning(weapon.burningDuration, weapon.burningDPS);
        }
    }

    /// <summary>
    /// Returns a room id for a repair drone, or -1 if none qualifies. Rooms from index 1 on are
    /// scanned, and rooms held by any repair drone on the ship are skipped.
    /// </summary>
    public int FindAndLockRoomForRepairDroid()
    {
        // Get first room with health damaged or destroyed
        // Create list with committed rooms to avoid that wave of two drones both repairs the same room
        List<int> committedRooms = new List<int>();
        for (int i = 0; i < parentShip.drones.Count; i++)
        {
            if (parentShip.drones[i].droneData.isRepair && parentShip.drones[i].assignedRoom >= 0)
            {
                committedRooms.Add(parentShip.drones[i].assignedRoom);
            }
        }

        Dictionary<int, float> consideredRooms = new Dictionary<int, float>();
        for (int i = 1; i < parentShip.rooms.Count; i++)
        {
            RoomModel room = parentShip.rooms[i];
            if (room.currentHP < room.GetMaxHP() && !committedRooms.Contains(room.roomId))
            {
                // Is a destroyed room, so repair it first
                if(room.currentHP == 0)
                {
                    // The first destroyed room in list order, with HP exactly 0, wins before any
                    // ratio is compared.
                    return room.roomId;
                }
                else
                {
                    float percLifeLeft = (room.GetMaxHP() - room.currentHP) / room.GetMaxHP();
                    consideredRooms.Add(room.roomId, percLifeLeft);
                }
            }
        }

        // Get room with the lowest value from added in previous step
        int foundRoom = -1;
        int possibleAttackRoom = -1;
        if (consideredRooms.Count > 0)
        {
            List<int> roomKeys = new List<int>(consideredRooms.Keys);
            for(int i = 0; i < roomKeys.Count; i++)
            {
                var actualRoomId = roomKeys[i];
                var percLifeLeft = consideredRooms[actualRoomId];
                // Tracks the smallest stored ratio overall and, separately, among ATTACK rooms.
                // The strict comparison lets the earlier key win ties.
                if (foundRoom < 0 || consideredRooms[foundRoom] > percLifeLeft)
                {
                    foundRoom = actualRoomId;
                }

                if (parentShip.GetRoomById(actualRoomId).roomData.category == RoomData.ERoomCategory.ATTACK)
                {
                    if(possibleAttackRoom < 0 || consideredRooms[possibleAttackRoom] > percLifeLeft)
                    {
                        possibleAttackRoom = actualRoomId;
                    }
                }
            }
        }

        // An ATTACK room wins if its ratio is within 0.05 of the overall best; 0.30 against 0.33
        // picks the attack room.
        if(foundRoom >= 0 && possibleAttackRoom >= 0 && Mathf.Abs(consideredRooms[foundRoom] - consideredRooms[possibleAttackRoom]) <= 0.05)
        {
            foundRoom = possibleAttackRoom;
        }

        return foundRoom;
    }
}
