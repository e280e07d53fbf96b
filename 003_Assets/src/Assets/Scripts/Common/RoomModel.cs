using UnityEngine;
using System.Collections.Generic;
using GameMessage;

public class RoomModel : BaseModel
{
	
	public enum ERoomUsageType : int { NOTHING_SPECIAL = 0, WEAPON = 1, REPAIR = 2 }
	public enum ETargetType : int { DRONE = 0, ROOM = 1, SHIP = 2, NONE = 3, UNDEFINED = 4 }

    public int roomId = -1;
    public float cost = 0;
    public RoomData roomData = null;
    public ShipModel parentShip = null;

    public bool activated = false;
    public float unloadingTime = 0f;
    public float currentLoading = 0f;
    public bool loadAllowed = false;

    public float chargeTime = -1f;
    public int numAlreadyShoot = 0;
    public bool firstShoot = false;

    public long targetId = -1;
    public ETargetType targetType = ETargetType.NONE;

    private float stun = 0f;
    private List<float> burningTimes = new List<float>();
    private List<int> burningDPSs = new List<int>();

    public RoomModel() : base()
    {}

    public RoomModel(RoomData rd)
    {
        roomData = rd;
        RestoreFromData();
    }

    public static Pool<RoomModel> pool = new Pool<RoomModel>();

    public void SetNewRoomData(RoomData rd)
    {
        roomData = rd;

        RestoreFromData();
    }

    public RoomModel GetClone()
    {
        RoomModel m = RoomModel.pool.GetFromPool();

        m.owner = this.owner;
        m.currentHP = this.currentHP;
        m.cost = this.cost;
        m.roomData = this.roomData;
        m.parentShip = this.parentShip;
        m.roomId = this.roomId;
        m.activated = this.activated;
        m.unloadingTime = this.unloadingTime;
        m.currentLoading = this.currentLoading;
        m.loadAllowed = this.loadAllowed;
        m.chargeTime = this.chargeTime;
        m.numAlreadyShoot = this.numAlreadyShoot;
        m.firstShoot = this.firstShoot;
        m.targetId = this.targetId;
        m.targetType = this.targetType;
        m.stun = this.stun;
        m.workingMode = this.workingMode;

        m.burningTimes.Clear ();
        m.burningDPSs.Clear ();

        for(int i = 0; i < burningTimes.Count; i ++)
        {
            m.burningTimes.Add(this.burningTimes[i]);
            m.burningDPSs.Add (this.burningDPSs [i]);
        }

        return m;
    }

    public void DisposeClone()
    {
        RoomModel.pool.ReturnToPool (this);
    }

    private void RestoreFromData()
    {
        currentHP = roomData.hp;
        cost = roomData.cost;
        unloadingTime = roomData.unloading;

        switch(roomData.type)
        {
            case RoomData.ERoomType.WEAPON: 
            {
                break;
            }
            case RoomData.ERoomType.SUPPORT: 
            {
                break;
            }
            case RoomData.ERoomType.DRONE: 
                break;
        }
    }

    public bool IsSpecial()
    {
        return roomData.IsSpecial();
    }

    public int GetMaxHP()
    {
        return roomData.hp;
    }

    public void Repair(int ammount, DeltaState ds = null)
    {
        if(ammount > 0)
        {
            if(this.workingMode == BaseModel.ModelMode.MASTER)
            {
                //cancelar burning
                if(ds != null)
                {
                    for(int i = 0; i < this.burningTimes.Count; i ++)
                    {
                        ds.AddCancelled(this.owner, this.roomId, this.burningTimes[i], this.burningDPSs[i]);
                    }
                }
                this.burningTimes.Clear();
                this.burningDPSs.Clear();
            }
        }

        int prevHp = this.currentHP;
        this.currentHP += ammount;

        if(this.workingMode == BaseModel.ModelMode.MASTER)
        {
            if(this.currentHP > GetMaxHP())
            {
                this.currentHP = GetMaxHP();
            }
        }

        if(prevHp != this.currentHP)
        {
            if(ds != null)
            {
                ds.AddUser(this.owner);

                if(ds.usersDelta[this.owner].roomsHP.ContainsKey(this.roomId))
                    ds.usersDelta[this.owner].roomsHP[this.roomId] += (this.currentHP - prevHp);
                else
                    ds.usersDelta[this.owner].roomsHP.Add(this.roomId, (this.currentHP - prevHp));
            }
        }
    }

    public void Damage(int ammount, DeltaState ds = null)
    {
        int prevHp = this.currentHP;
        this.currentHP -= ammount;

        if(this.workingMode == BaseModel.ModelMode.MASTER)
        {
            if(this.currentHP <= 0)
            {
                parentShip.OnRoomDestroyed(this, ds);
                this.currentHP = 0;
                this.currentLoading = 0;
                parentShip.CheckShieldLimit(ds);
                parentShip.CheckFlaresLimit(ds);
            }
        }

        if(ds != null)
        {
            ds.AddUser(this.owner);

            if(!ds.usersDelta[this.owner].roomsHP.ContainsKey(this.roomId))
                ds.usersDelta[this.owner].roomsHP[this.roomId] = (this.currentHP - prevHp);
            else
                ds.usersDelta[this.owner].roomsHP[this.roomId] += (this.currentHP - prevHp);
        }
    }

    public bool NeedsTarget()
    {
        bool ret = false;
		if(	roomData.targeting != RoomData.ETargetingType.NONE)
            ret = true;
		return ret;
    }

    public bool NeedsTargetOpponent()
    {
        bool ret = false;
		switch(roomData.targeting)
        {
		    case RoomData.ETargetingType.OPPONENT_ROOM:
		    case RoomData.ETargetingType.OPPONENT_SHIP:
		    case RoomData.ETargetingType.OPPONENT_ALL:
		    case RoomData.ETargetingType.OPPONENT_GROUP:
		    case RoomData.ETargetingType.OPPONENT_HULL:
                ret = true;
                break;
        }

		return ret;
    }

    public bool IsActivated()
    {
        return activated;
    }

    public void Activate(DeltaState ds = null)
    {
        activated = true;
        unloadingTime = 0;


        switch(roomData.type)
        {
		    case RoomData.ERoomType.WEAPON:
                if (roomData.weapon.charge > 0) {
                    chargeTime = roomData.weapon.charge;
                    firstShoot = true;
                }
                numAlreadyShoot = 0;
                break;
        }

        if(workingMode == BaseModel.ModelMode.MASTER)
        {
            if(IsSpecial())
            {
                parentShip.PrepareNextSpecial();
                parentShip.Cloaked = roomData.UsesCloak();

                if(ds != null)
                {
                    ds.AddUser (this.owner);
                    ds.usersDelta [this.owner].nextSpecial = parentShip.nextSpecialEffect;

                    ds.usersDelta [this.owner].SetCloakFromBool (parentShip.Cloaked);
                }
            }
        }
    }

    public void Deactivate()
    {
        if(activated)
        {
            activated = false;
            unloadingTime = roomData.unloading;
		    switch(roomData.type)
            {
		        case RoomData.ERoomType.WEAPON:
                    chargeTime = 0;
                    numAlreadyShoot = roomData.weapon.numberRandomShot;
                    firstShoot = false;
                    break;
            }

            if(workingMode == BaseModel.ModelMode.MASTER)
            {

                if(IsSpecial())
                {
                    parentShip.ReplaceWithNextSpecial();
                    if(roomData.UsesCloak())
                    {
                        parentShip.Cloaked = false;
                    }
                }
            }
        }
    }

    public bool IsCharging()
    {
        if(chargeTime > 0)
        {
            return true;
        }
        return false;
    }

	public bool IsUnloadingFinished()
	{
		if(IsActivated () && !IsCharging () && unloadingTime < roomData.unloading)
		{
			return false;
		}
			
		return true;
	}

	public int GetCurrentNumShoots()
	{
		if(IsActivated () && !IsCharging () && roomData.weapon.numberRandomShot > 0)
		{
			return (int)(unloadingTime / GetShootInterval ());
		}
			
		return 0;
	}
        
	public float GetShootInterval()
	{
		if(roomData.weapon.numberRandomShot > 0)
		{
			return roomData.unloading / (float)roomData.weapon.numberRandomShot;
		}

		return 0f;
	}

    public void UpdateTime(float time, List<DeltaState> deltas = null)
    {
        if(IsSpecial() && loadAllowed && !IsStunned())
        {
            AdvanceLoading(time);
        }

        if(this.workingMode != BaseModel.ModelMode.MASTER)
            return;

        if(activated)
        {
            bool isValidTarget = parentShip.CanShootRoom(this);

            if(IsStunned() || !isValidTarget)
            {
                Deactivate();
            }
            else
            {
                int prevSecUnload = (int) unloadingTime;
                //si quedan cargas o posibilidad de unloadingTime < roomData.unloading por retardos
                if(chargeTime > 0)
                {
                    chargeTime -= time;
                    if(chargeTime < 0)
                    {
                        unloadingTime += (-chargeTime);
                    }
                }
                //sino
                else
                {
                    unloadingTime += time;
                }

                if(IsSpecial())
                {
                    int curSecUnload = (int) unloadingTime;

                    if(curSecUnload > roomData.unloading)
                    {
                        curSecUnload = roomData.unloading;
                    }

                    int numSecs = curSecUnload - prevSecUnload;

                    if(numSecs > 0)
                    {
                        for(int i = 0; i < numSecs; i ++)
                        {
                            DeltaState ds = null;
                            if(deltas != null)
                            {
                                //aqui tengo que crear un deltaState
                                ds = DeltaState.pool.GetFromPool();
                                ds.origin = DelayedOrigin.WORLD;
                                ds.owner = this.owner;
                                ds.subjectId = this.roomId;
                                ds.AddUser(this.owner);

                                ds.usersDelta [this.owner].SetCloakFromBool (parentShip.Cloaked);
                            }
                            SpecialEffect(1, ds);

                            if(deltas != null)
                            {
                                deltas.Add(ds);
                            }
                        }
                    }

                    if(roomData.UsesCloak() && IsUnloadingFinished() && deltas != null) {

                        DeltaState ds = DeltaState.pool.GetFromPool();
                        ds.origin = DelayedOrigin.WORLD;
                        ds.owner = this.owner;
                        ds.subjectId = this.roomId;
                        ds.AddUser(this.owner);
                        ds.usersDelta [this.owner].SetCloakFromBool (false);

                        deltas.Add(ds);
                    }
                }
            }
        }

        if(IsBurning())
        {
            int count = this.burningTimes.Count;
            for(int i = count - 1; i >= 0; i--)
            {
                int tick_before = (int) burningTimes[i];
                burningTimes[i] -= time;
                int tick_after = (int) burningTimes[i];
                if(tick_after < 0)
                    tick_after = 0;

                if(tick_before - tick_after > 0)
                {
                    int damage = (tick_before - tick_after) * this.burningDPSs[i];

                    DeltaState ds = null;
                    if(deltas != null)
                    {
                        ds = DeltaState.pool.GetFromPool();
                        ds.origin = DelayedOrigin.SHIP;
                        ds.owner = this.owner;
                        ds.subjectId = this.roomId;
                    }

                    if(currentHP < damage)
                    {
                        if(deltas != null)
                        {
                            DeltaState dsCancelled = DeltaState.pool.GetFromPool();
                            dsCancelled.origin = DelayedOrigin.SHIP;
                            dsCancelled.AddCancelled(this.owner, this.roomId, 1f, damage);
                            dsCancelled.owner = this.owner;
                            dsCancelled.subjectId = this.roomId;
                            deltas.Add(dsCancelled);
                        }
                    }

                    Damage(damage, ds);
                    parentShip.OnChangeHealth(-damage, ds);

                    if(deltas != null)
                    {
                        deltas.Add(ds);
                    }
                }

                if(burningTimes[i] <= 0)
                {
                    burningTimes.RemoveAt(i);
                    burningDPSs.RemoveAt(i);
                }
            }
        }

        if(IsStunned())
        {
            stun -= time;
            if(stun <= 0)
            {
                stun = 0;

                DeltaState ds = null;
                if(deltas != null)
                {
                    ds = DeltaState.pool.GetFromPool();
                    ds.origin = DelayedOrigin.SPECIAL_STUN;
                    ds.owner = this.owner;
                    ds.subjectId = this.roomId;

                    ds.AddUser(this.owner);
                    ds.usersDelta[this.owner].stunned.Add(this.roomId, -1);

                    deltas.Add(ds);
                }

                parentShip.OnRoomStunnedOff(this, ds);
            }
        }
    }

	public bool IsReady()
    {
        return (currentLoading >= cost && !IsStunned());
    }

    private void SpecialEffect(int secs, DeltaState ds = null)
    {
        RoomData.SpecialData sd = roomData.special;
        if(sd.specialRepairRate > 0)
        {
            for(int i = 0, count = parentShip.rooms.Count; i < count; i++)                 
            {
                parentShip.rooms[i].Repair(sd.specialRepairRate * secs, ds);
            }
        }
        if(sd.specialEnergyBoost != 0)
        {
            parentShip.AddEnergy(sd.specialEnergyBoost * secs);
            if(sd.specialHullHPPenalty > 0)
            {                            
                parentShip.OnChangeHealth(-sd.specialHullHPPenalty * secs, ds);
            }
        }
    }

    public void AdvanceLoading(float time)
    {
        if(currentHP > 0)
        {
            currentLoading += time;

            if(currentLoading >= cost)
            {
                currentLoading = cost;
            }
        }
    }

    public void SetLoading(float l = 1)
    {
        if(currentHP > 0)
        {
		    currentLoading = Mathf.FloorToInt((float)cost * l);
        }
    }

    public float GetLoading()
    {
        if(cost > 0)
        {
            return currentLoading / (float)cost;
        }
        return 0;
    }

    public void ResetLoading()
    {
        currentLoading = 0;
    }

    public float GetUnloading()
    {
        return unloadingTime / (float) roomData.unloading;
    }

    public float GetDeltaCost()
    {
        float costValue = parentShip.currentEnergy / (float) cost;

        if(costValue > 1f)
            costValue = 1f;

        return costValue;
    }

    public bool IsStunned()
    {
        return stun > 0;
    }

    public void SetStun(float _stun, DeltaState deltaState = null)
    {
        if(stun <= 0 && _stun > 0)
        {
            if(deltaState != null)
            {
                deltaState.AddUser(this.owner);
                deltaState.usersDelta[this.owner].stunned.Add(this.roomId, 1);
            }
            parentShip.OnRoomStunnedOn(this, deltaState);
        }
        stun = Mathf.Max(stun, _stun);
    }

    public void ModStun(float _stun)
    {
        stun += _stun;
    }

    public void ResetStun()
    {
        stun = 0;
    }

    public bool IsBurning()
    {
        return (burningTimes.Count > 0 && burningTimes[0] > 0
            && burningDPSs[0] > 0);
    }

    public void AddBurning(float burnTime, int burnDPS)
    {
        if(workingMode == ModelMode.SLAVE)
        {
            //aqui tengo que coger las cancellations
            float dps_sum = burnTime * burnDPS;

            //actuo sobre las cancellations que haya
            for(int i = burningTimes.Count - 1; i >= 0 && dps_sum > 0; i--)
            {
                if(burningDPSs[i] < 0)
                {
                    float tankDPS = dps_sum / -burningDPSs[i];
                    if(burningTimes[i] > tankDPS)
                    {
                        burningTimes[i] -= tankDPS;
                        dps_sum = 0;
                    }
                    else
                    {
                        dps_sum -= burningTimes[i] * -burningDPSs[i];
                        burningTimes.RemoveAt(i);
                        burningDPSs.RemoveAt(i);
                    }
                }
            }

            burningTimes.Add(dps_sum);
            burningDPSs.Add(1);//1= vamos a hace 1 DPS
        }
        else
        {
            burningTimes.Add(burnTime);
            burningDPSs.Add(burnDPS);
        }
    }

    public void RemoveBurning(float _time, int _dps)
    {

        if(workingMode == ModelMode.SLAVE)
        {

            float dps_sum = _time * _dps;

            //actuo sobre time que haya en el burning
            for(int i = burningTimes.Count - 1; i >= 0 && dps_sum > 0; i--)
            {
                if(burningDPSs[i] > 0)
                {
                    float burningDPS = dps_sum / burningDPSs[i];
                    if(burningTimes[i] > burningDPS)
                    {
                        burningTimes[i] -= burningDPS;
                        dps_sum = 0;
                    }
                    else if(burningTimes[i] > 0)
                    {
                        dps_sum -= burningTimes[i] * burningDPSs[i];
                        burningTimes.RemoveAt(i);
                        burningDPSs.RemoveAt(i);
                    }
                }
            }
            if(dps_sum > 0)
            {
                burningTimes.Add(dps_sum);
                burningDPSs.Add(-1);//-1= voy a cancelar 1 DPS
            }
        }
    }

    public void ResetBurning()
    {
        burningTimes.Clear();
        burningDPSs.Clear();
    }

    public bool IsUseful()
    {
        if(roomData.IsSpecial())
        {
            return true;
        }

        switch(roomData.type)
        {
            case RoomData.ERoomType.SUPPORT: 
            {
                if(roomData.support.repair > 0 && parentShip.IsSomethingToRepair())
                {
                    return true;
                }
                if(roomData.support.shield > 0 && parentShip.currentShield < parentShip.GetMaxShield(true))
                {
                    return true;
                }
                if(roomData.support.flares > 0 && parentShip.CurrentFlares < parentShip.GetMaxFlares(true))
                {
                    return true;
                }
                return false;
            }
            case RoomData.ERoomType.DRONE: 
            {
                return parentShip.drones.Count < parentShip.shipData.maxDrones;
            }
            default:
            {
                return true;
            }
        }
    }

    public bool IsUsefulOn(RoomModel target)
    {
        if(roomData.IsSpecial())
        {
            return true;
        }

        switch(roomData.type)
        {
            case RoomData.ERoomType.SUPPORT: 
            {
                if(roomData.support.repair > 0 && target.currentHP < target.GetMaxHP())
                {
                    return true;
                }
                return false;
            }
        }

        return true;
    }

    public bool IsUsefulOn(DroneModel target)
    {
        return true;
    }

    public bool IsUsefulOn(ShipModel target)
    {
        //se asume que es un arma
        return !target.Cloaked;
    }

    public void DamageRoom(int baseDamage, RoomData.WeaponData weapon, DeltaState ds = null)
    {
        // Primero aplicar en el hp
        if(weapon.damageToRoom)
        {
            Damage(baseDamage, ds);
        }

        if(weapon.damageToHull)
        {
            parentShip.OnChangeHealth(-baseDamage, ds);
        }

        //buscar la maxima stun
        SetStun(weapon.stunDuration, ds);

        //y el maximo burning
        if(weapon.burningDuration > 0)
        {
            AddBurning(weapon.burningDuration, weapon.burningDPS);
        }

        //y la energyDischarge
        parentShip.DischargeEnergy(weapon.energyDischarge);
    }


    public void ApplyAction(BattleState battleState, DeltaState ds = null)
    {
        switch(roomData.type)
        {
            case RoomData.ERoomType.SUPPORT: 
                {
                    if(roomData.support.shieldFilled > 0)
                    {
                        parentShip.AddShield(roomData.support.shieldFilled, ds);
                        parentShip.damageForShieldPercent = roomData.support.damageForShieldPercent;
                    }
                    if(roomData.support.flares > 0)
                    {
                        parentShip.AddFlares(roomData.support.flares, ds);
                        parentShip.damageForFlaresPercent = roomData.support.damageForFlaresPercent;
                    }
                    break;
                }
            case RoomData.ERoomType.DRONE: 
                {
                    //aquí meto un droneModel al parentShip
                    DroneModel dm = DroneModel.pool.GetFromPool ();
                    dm.ResetValues ();
                    dm.LoadSkuData(this.roomData.sku);
                    dm.SetDroneData(roomData.drone);
                    dm.SetWeaponData(roomData.weapon);

                    dm.workingMode = this.workingMode;
                    dm.parentShip = parentShip;
                    dm.owner = owner;
                    dm.droneId = battleState.nextDroneId;
                    battleState.AdvanceDroneId();

                    parentShip.drones.Add(dm);

                    if (ds != null)
                    {
                        ds.AddUser(owner);
                        ds.usersDelta[owner].dronesHP[dm.droneId] = dm.currentHP;
                    }

                    break;
                }
        }

        EndApplyAction(ds);
    }

    public void ApplyAction(BattleState battleState, RoomModel target, DeltaState ds = null)
    {
        switch(roomData.type)
        {
            case RoomData.ERoomType.SUPPORT: 
            {
                if(roomData.support.repair > 0 && target != null && target.currentHP < target.GetMaxHP())
                {
                    target.Repair(roomData.support.repair, ds);
                }
                break;
            }
            case RoomData.ERoomType.WEAPON:
            {
                if(target != null)
                {
                    targetId = target.roomId;
                    targetType = ETargetType.ROOM;

                    if(currentHP > 0)
                    {
                        if(roomData.weapon.charge <= 0)
                            ExecuteShoot (target.parentShip, false, ds);
                    }
                }
                break;
            }
            case RoomData.ERoomType.DRONE: 
            {
                //aquí meto un droneModel al parentShip
                DroneModel dm = DroneModel.pool.GetFromPool ();
                dm.ResetValues ();
                dm.LoadSkuData(this.roomData.sku);
                dm.SetDroneData(roomData.drone);
                dm.SetWeaponData(roomData.weapon);

                dm.workingMode = this.workingMode;
                dm.parentShip = parentShip;
                dm.owner = owner;
                dm.droneId = battleState.nextDroneId;
                battleState.AdvanceDroneId();

                dm.assignedRoom = target.roomId;

                parentShip.drones.Add(dm);

                if (ds != null)
                {
                    ds.AddUser(owner);
                    ds.usersDelta[owner].dronesHP[dm.droneId] = dm.currentHP;
                }

                break;
            }
        }

        EndApplyAction(ds);
    }

    public void ApplyAction(BattleState battleState, DroneModel dr, DeltaState ds = null)
    {
        switch(roomData.type)
        {
            case RoomData.ERoomType.WEAPON:
            {
                targetId = dr.droneId;
                targetType = ETargetType.DRONE;

                if(currentHP > 0)
                {
                    if(roomData.weapon.charge <= 0)
                        ExecuteShoot (dr.parentShip, false, ds);
                }
                break;
            }
        }

        EndApplyAction(ds);
    }

    public void ApplyAction(BattleState battleState, ShipModel ship, DeltaState ds = null)
    {
        switch(roomData.type)
        {
            case RoomData.ERoomType.WEAPON:
            {
                if(ship != null)
                {
                    targetId = ship.owner;
                    targetType = ETargetType.SHIP;

                    if(currentHP > 0)
                    {
                        if(roomData.weapon.charge <= 0)
                            ExecuteShoot (ship, false, ds);
                    }
                }
                break;
            }
        }

        if(IsSpecial())
        {
            if(roomData.special.specialStrikeDamage > 0)
            {
                //ATAQUE A SHIP
                ship.OnChangeHealth(-roomData.special.specialStrikeDamage, ds);
                float stunTime = roomData.special.specialStunDuration;

                //SI STUNTIME > 0 STUNEAS LA ROOM.
                if(roomData.special.specialStunDuration > 0)
                {
                    List<RoomModel> targetRooms = ship.GetValidTargetRooms();
                    if(targetRooms != null)
                    {
                        int count = targetRooms.Count;
                        for(int i = 0; i < count; i++)                 
                        {
                            if(targetRooms[i].IsStunned())
                            {
                                targetRooms[i].ModStun(stunTime);
                            }
                            else
                            {
                                targetRooms[i].SetStun(stunTime, ds);
                            }
                        }
                    }
                }

                if(roomData.special.specialHullHPPenalty > 0)
                {                            
                    parentShip.OnChangeHealth(-roomData.special.specialHullHPPenalty, ds);
                }
            }
        }

        EndApplyAction(ds);
    }

    private void EndApplyAction(DeltaState ds)
    {
        if(IsSpecial())
        {
            currentLoading = 0f;
        }
        else
        {
            parentShip.currentEnergy -= cost;
        }

        Activate(ds);
    }

    public void ExecuteShoot(ShipModel enemyShip, bool isRandom, DeltaState delta = null)
    {
        if(delta != null)
        {
            delta.owner = this.owner;
            delta.subjectId = this.roomId;
        }

        // ¿Penalizado por un flare?
        if(this.roomData.weapon.blockable &&
            enemyShip.CurrentFlares > 0)
        {
            enemyShip.CurrentFlares--;

            if(delta != null)
            {
                delta.targetUserId = enemyShip.owner;
                delta.targetId = -1; // con esto indico que seguimos procesando

                delta.AddUser(enemyShip.owner);
                delta.usersDelta[enemyShip.owner].flare --;
            }

            // Si el blindaje negado anula la acción:
            bool blockHit = enemyShip.flaresRandom.random() < enemyShip.damageForFlaresPercent;
            if(blockHit) 
            {
                return;
            }
        }

        int baseDamage = isRandom ? roomData.weapon.damageRandomShot : roomData.weapon.damage;
        int specialIncrement = 0;

        if(parentShip.rooms[0].IsActivated() && 
            parentShip.rooms[0].roomData.special.specialDamageIncrement > 0)
        {
            specialIncrement = parentShip.rooms[0].roomData.special.specialDamageIncrement;
        }
        else if(parentShip.IsCritical())
        {
            baseDamage = (int)Mathf.Ceil(baseDamage * RulesManager.Instance.criticalBaseInc);
        }

        //no sabemos si el blindaje va a evitar o no el ataque !!!!!!
        //el blindaje se tiene que aplicar despues del DAMAGE

        RoomData.WeaponData weap = roomData.weapon;

        //SI NO HA SALTADO, EL DAMAGE VA A LA NAVE
        switch(this.targetType)
        {
            case ETargetType.DRONE:
            {
                DroneModel targetDrone = enemyShip.GetDroneById((int)targetId);

                if(targetDrone != null)
                {
                    //COLATERAL
                    if(weap.tesla)
                    {
                        specialIncrement = Mathf.Min(1, specialIncrement / enemyShip.drones.Count);

                        baseDamage+=specialIncrement;
                        for(int i = enemyShip.drones.Count - 1; i >= 0; i--)
                        {
                            enemyShip.drones[i].DamageDrone(baseDamage, weap, enemyShip, delta);
                        }
                    }
                    else
                    {
                        targetDrone.DamageDrone(baseDamage + specialIncrement, weap, enemyShip, delta);
                    }

                    if(delta != null)
                    {
                        delta.targetUserId = targetDrone.owner;
                        delta.targetId = targetDrone.droneId;
                    }
                }

                break;
            }
            case ETargetType.ROOM:
            {
                if(this.targetId < enemyShip.rooms.Count)
                {
                    RoomModel targetRoom = enemyShip.rooms[(int)targetId];

                    // Detectar si hay algún drone reparando en esa sala
                    Dictionary<int, DroneModel> repairingDrones = new Dictionary<int, DroneModel>();
                    for(int i = 0; i < enemyShip.drones.Count; i++)
                    {
                        if(enemyShip.drones[i].droneData.isRepair && enemyShip.drones[i].assignedRoom >= 0)
                        {
                            repairingDrones[enemyShip.drones[i].assignedRoom] = enemyShip.drones[i];
                        }
                    }

                    //COLATERAL
                    if(weap.tesla)
                    {
                        specialIncrement = Mathf.Min(1, specialIncrement / (enemyShip.rooms.Count - 1));

                        baseDamage+=specialIncrement;
                        if(!weap.piercing)
                        {
                            baseDamage = targetRoom.parentShip.CheckShield (baseDamage, delta);
                        }

                        if (baseDamage >= 0)
                        {
                            for(int i = 1; i < enemyShip.rooms.Count; i++)
                            {
                                if(!enemyShip.rooms[i].roomData.IsEmpty())
                                {
                                    if(repairingDrones.ContainsKey(enemyShip.rooms[i].roomId))
                                    {
                                        repairingDrones[enemyShip.rooms[i].roomId].Damage(baseDamage, delta);
                                    }
                                    else
                                    {
                                        enemyShip.rooms[i].DamageRoom(baseDamage, weap, delta);
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        //GetShooteddamage el daño qeu recibe barrera
                        baseDamage += specialIncrement;
                        // reduce daño (blindaje)
                        if (!weap.piercing)
                        {
                            baseDamage = targetRoom.parentShip.CheckShield (baseDamage, delta);
                        }

                        if (baseDamage >= 0) 
                        {
                            if(repairingDrones.ContainsKey(targetRoom.roomId))
                            {

                                repairingDrones[targetRoom.roomId].DamageDrone(baseDamage, weap, enemyShip, delta);
                            }
                            else
                            {

                                targetRoom.DamageRoom(baseDamage, weap, delta);
                            }
                        }
                    }

                    if(delta != null)
                    {
                        delta.targetUserId = targetRoom.owner;
                        delta.targetId = targetRoom.roomId;
                    }
                }

                break;
            }
            case ETargetType.SHIP:
            {
                baseDamage += specialIncrement;

                //GetShooteddamage el daño qeu recibe barrera
                if(!weap.piercing)
                {
                    baseDamage = enemyShip.CheckShield (baseDamage, delta);
                }

                if(baseDamage > 0)
                {
                    enemyShip.DamageShip(baseDamage, weap, delta);
                }

                break;
            }
        }
    }
}
