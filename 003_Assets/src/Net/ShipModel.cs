/*
 * Holds the live combat state of one ship: HP, energy, shield, flares, its rooms and its drones. A
 * ship is built from ShipData through RestoreFromData. For simulation it is copied with GetClone
 * into an instance from a shared static pool, and DisposeClone hands that instance back.
 * AdvanceTime is the per-tick driver: it regenerates energy, advances rooms, fires weapons at the
 * enemy ship, and then advances or removes drones. Most HP, shield and energy clamps apply only in
 * SERVER working mode, and changes are reported into optional DeltaState records keyed by owner.
 * Stunning a support room moves part of the shield or flares into per-room maps, and the stun
 * ending gives it back.
 */
using UnityEngine;

using RoomCategory      = RoomData.ERoomCategory;
using RoomType          = RoomData.ERoomType;
using WeaponData        = RoomData.WeaponData;

using System.Collections.Generic;
using System;

/// <summary>
/// currentHP, owner and workingMode come from BaseModel; every delta written here is keyed by
/// owner.
/// </summary>
public class ShipModel:BaseModel {
	#region Constants
	private const string DEBUG_TAG = "[ShipModel] ";
	#endregion

	#region "members"
	//STATIC
	/// <summary>
	/// Gets or sets the time of the animation scale.
	/// </summary>
	/// <value>The time scale.</value>
	public static float			timeScale				= 1.0f;
	/// <summary>
	/// When true, AdvanceEnergy ignores energyRenegerationRate and raises the rate linearly from
	/// the start value to the end value over energyRenegerationDurationTime seconds.
	/// </summary>
	public static bool			energyRenegerationProgressiveEnabled = false;
	public static float energyRenegerationRateStart = 1.0f;
	public static float			energyRenegerationRateEnd = 3.0f;
	public static float			energyRenegerationDurationTime = 120.0f;
	/// <summary>
	/// Shared by all ships: GetClone takes instances from it and DisposeClone returns them, so a
	/// pooled instance can carry leftovers from an earlier use until overwritten.
	/// </summary>
	public static Pool<ShipModel> pool = new Pool<ShipModel>();

	/// <summary>
	/// Static and shared by every ship, so the targets picked in AdvanceTime depend on the order in
	/// which all ships consume it.
	/// </summary>
	public static System.Random weaponTargetRandom = new System.Random();

    /// <summary>
    /// Supplies the roll that PrepareNextSpecial passes to shipData.RandomSpecial.
    /// </summary>
    public static System.Random specialRandom = new System.Random();
	
	public ShipData shipData;
	
	public int		maxHP;
	//using HP from base class
	public float	currentEnergy;
	public float	maxEnergy;
	public float	energyRenegerationRate;
	/// <summary>
	/// Only advanced in progressive mode, and capped at energyRenegerationDurationTime.
	/// </summary>
	public float	energyRenegerationTimeElapsed; //in seconds , used when progressive regen
	public int		currentShield;	//should never go over max_shield for the ship	
	private int		currentFlares;	//should never go of max_flares for the ship
	private bool cloaked;

    /// <summary>
    /// Maps roomId to the flares withheld while that flare room is stunned. It is created lazily by
    /// OnFlaresRoomStunnedOn, so it may be null.
    /// </summary>
    private Dictionary<int, int> flaresStunned;
    /// <summary>
    /// Meant to equal the sum of shieldsStunned values; CalculateCurrentShieldStunned recomputes
    /// it. The setter turns negatives into 0.
    /// </summary>
    public int CurrentShieldStunned
    {
        get { return currentShieldStunned; }
        set
        {
            if (value < 0)
                value = 0;
            currentShieldStunned = value;
        }
    }

    /// <summary>
    /// Maps roomId to the shield points withheld while that shield room is stunned. It is created
    /// lazily, so it may be null.
    /// </summary>
    private Dictionary<int, int> shieldsStunned;
    private int currentShieldStunned;

	public bool Cloaked {
		get { return cloaked; }
		set {cloaked = value; }
	}

	/// <summary>
	/// Fraction of incoming damage that CheckShield sends to the shield in SERVER mode;
	/// calculateDamagesForShieldAndFlaresPercent sets both percents.
	/// </summary>
	public float	damageForShieldPercent = 1.0f;
	public float	damageForFlaresPercent = 1.0f;

	/// <summary>
	/// Index 0 is the special room slot: AdvanceTime and SetSpecial read rooms[0] directly.
	/// FillRoomsWithEmpties puts attack slots after it and defense slots after those.
	/// </summary>
	public List<RoomModel> rooms = new List<RoomModel>();
	public List<DroneModel> drones = new List<DroneModel>();
	
	/// <summary>
	/// GetClone copies the current seeds into the clone, so the clone's critical and flare rolls
	/// continue from the same seed state as the original.
	/// </summary>
	public ServerRandom criticalChangeRandom = new ServerRandom();
	public ServerRandom flaresRandom = new ServerRandom();

    /// <summary>
    /// The sku chosen by PrepareNextSpecial; ReplaceWithNextSpecial installs it into room 0.
    /// </summary>
    public string nextSpecialEffect = string.Empty;

	private bool canShoot = true;

	#endregion

	#region "constructors"
    /// <summary>
    /// Seeds both generators from the clock. shipData stays null until someone assigns it, as
    /// GetClone does.
    /// </summary>
    public ShipModel() {
        criticalChangeRandom.setSeed(System.DateTime.Now.Ticks);
        flaresRandom.setSeed(System.DateTime.Now.Ticks);
    }

    /// <summary>
    /// Takes the initial values from data through RestoreFromData.
    /// </summary>
    public ShipModel(ShipData data) {
        shipData = data;
        RestoreFromData();
    }
	#endregion

    public bool CanShoot
    {
        get { return canShoot; }
        set { canShoot = value; }
    }

	/// <summary>
	/// Returns false for null. If CanShoot is true, every room passes. Otherwise special rooms pass
	/// unless they are kamikaze or strike, special rooms with no special data pass, and other rooms
	/// pass only if they need no opponent target.
	/// </summary>
	public bool CanShootRoom(RoomModel _roomModel) {
		bool can = false;
		if (_roomModel != null) {
			can = CanShoot;
			if (!can) {
				if (_roomModel.IsSpecial()) {
					RoomData.SpecialData sd = _roomModel.roomData.special;
					if (sd != null) {
						can = !(sd.IsKamikaze() || sd.IsStrike());
					} else {
						can = true;
					}
				} else {
					can = !_roomModel.NeedsTargetOpponent();
				}
			}
		}
		return can;
	}

	/// <summary>
	/// HP and max values come from shipData, while energy, shield and flares restart at 0. The
	/// regen rate falls back to 1.0 when the definition lacks energyGenRate. The stun maps are
	/// emptied rather than reallocated.
	/// </summary>
	private void RestoreFromData() {
        maxHP   = shipData.maxHP;
        maxEnergy = shipData.maxEnergy;

        currentHP       = shipData.currentHP;
        currentEnergy   = 0;//starts with 0
        energyRenegerationTimeElapsed = 0.0f;
        energyRenegerationRate = shipData.shipDefinition.GetAsFloat("energyGenRate", 1.0f);

        currentShield       = 0;
        CurrentFlares = 0;

        if (flaresStunned != null)
            flaresStunned.Clear();

        if (shieldsStunned != null)
            shieldsStunned.Clear();

        CurrentShieldStunned = 0;
	}

	/// <summary>
	/// Only HP is written back to shipData, and only through SetHP.
	/// </summary>
	public void SaveShipData() {
		shipData.SetHP(currentHP, false);
	}

	/// <summary>
	/// Scalars are copied and shipData is shared as a reference. Rooms and drones are cloned one by
	/// one and re-parented to the clone. The stun maps are copied into new dictionaries, so later
	/// stun changes on either ship do not affect the other.
	/// </summary>
	public ShipModel GetClone () {
		ShipModel clone = pool.GetFromPool();
		clone.shipData = shipData;
		clone.currentHP		= currentHP;
		clone.maxHP			= maxHP;
		clone.currentEnergy	= currentEnergy;
		clone.maxEnergy		= maxEnergy;
		clone.currentShield		= currentShield;
		clone.CurrentFlares = CurrentFlares;
		clone.energyRenegerationRate = energyRenegerationRate;
		clone.owner				 = owner;
		clone.workingMode		 = workingMode;
		clone.damageForFlaresPercent = damageForFlaresPercent;
		clone.damageForShieldPercent = damageForShieldPercent;
        clone.nextSpecialEffect = nextSpecialEffect;
		clone.Cloaked = Cloaked;
		
		clone.energyRenegerationTimeElapsed = energyRenegerationTimeElapsed;
		
		int count = 0;
		count = rooms.Count;
		// The pooled instance's lists are cleared before refilling so no rooms or drones from a
		// previous use remain.
		clone.rooms.Clear();
		for (int i = 0; i < count; i++) {
			RoomModel r = rooms[i].GetClone();
			// Re-parenting makes effects raised by the cloned room act on the clone, not on the
			// original ship.
			r.parentShip = clone;
			clone.rooms.Add(r);
		}
		
		count = drones.Count;
		clone.drones.Clear();
		for (int i = 0; i < count; i++) {
			DroneModel d = drones[i].GetClone();
			d.parentShip = clone;
			clone.drones.Add(d);
		}
        clone.criticalChangeRandom.setSeed(this.criticalChangeRandom.getCurrentSeed());
        clone.flaresRandom.setSeed(this.flaresRandom.getCurrentSeed());

        // When the original has no map, the clone keeps its own map, which DisposeClone emptied
        // before pooling, or null on a fresh instance.
        if (flaresStunned != null)
        {
            clone.flaresStunned = new Dictionary<int, int>();
            foreach (KeyValuePair<int, int> pair in flaresStunned)
            {
                clone.flaresStunned.Add(pair.Key, pair.Value);
            }
        }

        if (shieldsStunned != null)
        {
            clone.shieldsStunned = new Dictionary<int, int>();
            foreach (KeyValuePair<int, int> pair in shieldsStunned)
            {
                clone.shieldsStunned.Add(pair.Key, pair.Value);
            }
        }

        clone.CurrentShieldStunned = CurrentShieldStunned;

		return(clone);
	}
	
	/// <summary>
	/// Disposes every child, empties the lists and stun state, then returns this instance to the
	/// pool; it must not be used afterwards.
	/// </summary>
	public void DisposeClone() {
		int count = rooms.Count;
        for (int i = 0; i < count; i++) {
			rooms[i].DisposeClone();
		}
		rooms.Clear();
		
		count = drones.Count;
		for (int i = 0; i < count; i++) {
			drones[i].DisposeClone();
		}
		drones.Clear();

        if (flaresStunned != null)
            flaresStunned.Clear();

        if (shieldsStunned != null)
            shieldsStunned.Clear();

        CurrentShieldStunned = 0;

		pool.ReturnToPool(this);
	}
	
	/// <summary>
	/// Progressive example with start 1, end 3 and duration 120: after 60 seconds elapsed the rate
	/// is 1 + 2 × 0.5 = 2, so a 0.5 second tick at timeScale 1 adds 1.0 energy.
	/// </summary>
	public void AdvanceEnergy(float _time) {
		if(energyRenegerationProgressiveEnabled)
		{
			// The elapsed time is updated before the rate is computed, so this tick already uses
			// the new elapsed value; it stops growing at the duration.
			energyRenegerationTimeElapsed = Mathf.Min(energyRenegerationTimeElapsed+=_time, ShipModel.energyRenegerationDurationTime);
			float _rate = ShipModel.energyRenegerationRateStart + (ShipModel.energyRenegerationRateEnd-ShipModel.energyRenegerationRateStart)*(energyRenegerationTimeElapsed/ShipModel.energyRenegerationDurationTime);
			AddEnergy(_time* _rate *ShipModel.timeScale);
			Debug.Log ("[PIPO] " + _rate);
		}
		else
		{
			// Flat mode: for example, rate 1.0 over a 0.5 second tick at timeScale 1 adds 0.5.
			AddEnergy(_time*energyRenegerationRate*ShipModel.timeScale);
		}
	}
	
	/// <summary>
	/// Caps at maxEnergy; negative amounts are not floored here.
	/// </summary>
	public void AddEnergy(float energy) {
		currentEnergy += energy;
		if (currentEnergy>maxEnergy)
			currentEnergy = maxEnergy;
	}
	
	/// <summary>
	/// The clamp to GetMaxShield happens only in SERVER mode. The delta records the real change:
	/// with shield 8, max 10 and +5, the shield becomes 10 and the delta gets +2.
	/// </summary>
	public void AddShield(int ammount, DeltaState ds = null) {
        int old = currentShield;
        currentShield += ammount;
        if (workingMode == ModelMode.SERVER &&
            currentShield > GetMaxShield()) {
			currentShield = GetMaxShield();
        }

        if (old != currentShield && ds != null) {
            ds.AddUser(owner);
            ds.usersDelta[owner].shield += currentShield - old;
        }
	}
	
	/// <summary>
	/// Same flow as AddShield. In addition, the CurrentFlares setter floors the value at 0 in every
	/// mode.
	/// </summary>
	public void AddFlares(int ammount, DeltaState ds = null) {
        int old = CurrentFlares;
        CurrentFlares += ammount;
        if (workingMode == ModelMode.SERVER &&
            CurrentFlares > GetMaxFlares()) {
			CurrentFlares = GetMaxFlares();
        }

        if (old != CurrentFlares && ds != null) {
            ds.AddUser(owner);
            ds.usersDelta[owner].flare += CurrentFlares - old;
        }
	}
	
	
	/// <summary>
	/// will only compare room cost with ship energy
	/// </summary>
	/// <returns><c>true</c>, if room energy ready was ised, <c>false</c> otherwise.</returns>
	/// <param name="_roomModel">Room Model.</param>
	public bool IsRoomEnergyReady(RoomModel _roomModel) {
		// Checks energy against cost only; HP, stun, activation and loading are ignored.
		return ((_roomModel != null) && (currentEnergy >= _roomModel.cost));
	}
	
	/// <summary>
	/// Special rooms will affect gui state
	/// </summary>
	/// <returns><c>true</c>, if room ready was ised, <c>false</c> otherwise.</returns>
	/// <param name="_roomModel">Room Model.</param>
	public bool IsRoomReady(RoomModel _roomModel) {
		// A room must be non-null, alive, not stunned and not already activated before cost or
		// loading is even considered.
		bool result = false;
		if ((_roomModel != null) && 
		    _roomModel.currentHP > 0 && 
		    !_roomModel.IsStunned() &&
		    !_roomModel.IsActivated()) {
			// Special rooms need full loading (GetLoading of at least 1) instead of energy. When
			// the ship cannot shoot, they also need CanShootRoom to pass.
			if (_roomModel.roomData.IsSpecial()) {
				result = _roomModel.GetLoading() >= 1;
				if (result && !CanShoot) {
					result = CanShootRoom(_roomModel);
				}
			} else {
				result = (currentEnergy >= _roomModel.cost);
			}
			if (result) {
				// Drone and support rooms that are otherwise ready also need IsUseful to be true.
				switch(_roomModel.roomData.type) {
				case RoomType.DRONE:
				case RoomType.SUPPORT:
					result = _roomModel.IsUseful();
					break;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// RoomType.ANY matches every room. The loop stops at the first matching room that is ready.
	/// </summary>
	public bool IsAnyRoomReady(RoomType _type) {
		bool result = false;
		if (rooms != null) {
			int _count = rooms.Count;
			for (int i = 0; i < _count && !result; i++) {
				if (_type == RoomType.ANY || rooms[i].roomData.type == _type) {
					result = IsRoomReady(rooms[i]);
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// Returns true as soon as any room is below its max HP.
	/// </summary>
	public bool IsSomethingToRepair() {
		int roomCount = rooms.Count;
		for (int i=0; i<roomCount; i++) {
			RoomModel rm = rooms[i];
			if (rm.currentHP < rm.GetMaxHP()) {
				return true;
			}
		}
		return false;
	}
	
	public DroneModel GetDroneById(int _droneId) {
		int count = drones.Count;
		for (int i = 0; i < count; i++) {
			if (drones[i].droneId == _droneId) {
				return drones[i];
			}
		}
		return null;
	}
	
	public RoomModel	GetRoomById(int _roomId) {
		int count = rooms.Count;
		for (int i = 0; i < count; i++) {
			if (rooms[i].roomId == _roomId) {
				return rooms[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Checks the shield. If shield removes enough damage, return 0 , if not will return the damage amount remaining
	/// </summary>
	/// <returns>The shield.</returns>
	/// <param name="_damage">Damage.</param>
	public int CheckShield(int _damage, DeltaState ds = null) {
		// Zero or negative shield absorbs nothing and passes the full damage through.
		if (currentShield <= 0) {
			//no shield no need to check
			return _damage;
		}
		if (workingMode == ModelMode.SERVER) {
			//handle distribution of damage between Shield and Ship
            int tryShield = (int)((double)_damage * (double)damageForShieldPercent);
			int balancedDamage = _damage - tryShield;
			int shieldDamage = Mathf.Min(currentShield, tryShield);
			int missingDamage = Mathf.Max(0, tryShield-currentShield);
			
			currentShield -= shieldDamage;
            if (shieldDamage > 0 && ds != null) {
                ds.AddUser(owner);
                ds.usersDelta[owner].shield = -shieldDamage;
            }

			return (balancedDamage+missingDamage);
		} else {		
            // CLIENT path: the whole damage is set against the shield. With shield 4 and damage 10
            // it returns 6, and currentShield becomes -6, so the next call takes the early return.
            int totalDamage = _damage;
            _damage = Mathf.Max(0, _damage - currentShield);
			//shield current damage will be ignored
			currentShield = currentShield - totalDamage;
			
			return (_damage);
		}
	}
	
	/// <summary>
	/// Pass negative values for damage. In SERVER mode HP is floored at 0. A delta entry is added
	/// whenever ds is given, even when the change is 0.
	/// </summary>
	public void OnChangeHealth(int _health, DeltaState ds = null) {
        int old = currentHP;
        currentHP += _health;
        if (workingMode == ModelMode.SERVER &&
            currentHP < 0) {
			currentHP = 0;
        }
        if (ds != null) {
            ds.AddUser(owner);
            ds.usersDelta[owner].shipHP += currentHP - old;
        }
	}
	
	
	/// <summary>
	/// Zero or negative discharges are ignored. In SERVER mode energy is floored at 0.
	/// </summary>
	public void DischargeEnergy(float energyDischarge) {
		if (energyDischarge > 0) { //Regular use, not possible using current code
			currentEnergy -= energyDischarge;
            if (workingMode == ModelMode.SERVER &&
                currentEnergy < 0) {
				currentEnergy = 0;
            }
		}
	}
	
	/// <summary>
	/// Sums the shield of support rooms, skipping destroyed ones by default. For example, rooms
	/// giving 5 and 3 with the second destroyed yield 5.
	/// </summary>
	public int GetMaxShield(bool checkRoomHasHP = true)
	{
		int ms = 0;
		for (int i=0; i<rooms.Count; i++)
		{
			RoomModel r = rooms[i];
			if (r.roomData.support != null && r.roomData.support.shield > 0) {
				if (checkRoomHasHP && r.currentHP <= 0)
					continue;
				ms += r.roomData.support.shield;
			}
		}
		return ms;
	}

	/// <summary>
	/// Pulls the shield back under GetMaxShield, which shrinks when shield rooms die. This happens
	/// only in SERVER mode, and any drop is written to the delta.
	/// </summary>
	public void CheckShieldLimit(DeltaState _ds = null) {
        int old = currentShield;
        if (workingMode == ModelMode.SERVER &&
			currentShield > GetMaxShield())
		{
			currentShield = GetMaxShield();
		}

        if (old != currentShield && _ds != null) {
            _ds.AddUser(owner);
            _ds.usersDelta[owner].shield += currentShield - old;
        }
	}

	/// <summary>
	/// ANY category, ANY type and a null or empty name each act as wildcards; the room must also
	/// have HP above 0.
	/// </summary>
	public bool IsRoomAlive(RoomCategory _category, RoomType _type, string _name) {
		for (int i = 0, _count = rooms.Count; i < _count; i++) {
			RoomModel r = rooms[i];
			if ((r.roomData.category == _category || _category == RoomCategory.ANY) &&
			    (r.roomData.type == _type || _type == RoomType.ANY) &&
			    (r.currentHP > 0) &&
			    (r.roomData.name == _name || string.IsNullOrEmpty(_name))) {
				return true;
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Same as GetMaxShield but sums the flares from support rooms.
	/// </summary>
	public int GetMaxFlares(bool checkRoomHasHP = true)
	{
		int mf = 0;
		for (int i=0; i<rooms.Count; i++)
		{
			RoomModel r = rooms[i];
			if (r.roomData.support != null && r.roomData.support.flares>0)
			{
				if (checkRoomHasHP && r.currentHP <= 0)
					continue;
				mf += r.roomData.support.flares;
			}
		}
		return mf;
	}
	
	public int CurrentFlares {
		get {return currentFlares; }
		set {
			if (value < 0)
				value = 0;
			currentFlares = value;
		}
	}

	/// <summary>
	/// Unlike CheckShieldLimit, this clamp runs in every working mode.
	/// </summary>
	public void CheckFlaresLimit(DeltaState _ds = null) {
        int old = CurrentFlares;
		if (CurrentFlares > GetMaxFlares())
		{
			CurrentFlares = GetMaxFlares();
		}

        if (old != CurrentFlares && _ds != null) {
            _ds.AddUser(owner);
            _ds.usersDelta[owner].flare = CurrentFlares - old;
        }
	}
	
	/// <summary>
	/// Only rooms owned by this ship's owner count. When no living drone room of the same category
	/// and name remains, drones launched from that kind of room are hit for ten times their current
	/// HP. Then any stun entry for the room is dropped.
	/// </summary>
	public void OnRoomDestroyed(RoomModel _room, DeltaState _ds = null) {
		if (_room != null && _room.owner == owner) {
			RoomData roomData = _room.roomData;
			if (roomData.type == RoomType.DRONE && !IsRoomAlive(roomData.category, RoomType.DRONE, roomData.name)) {
				//kill all drones that have launch from the same kind of hangars
				for (int i = drones.Count - 1; i >= 0; --i) {
					DroneModel dm = drones[i];
					if (dm.droneData.launchedFromRoomCategory == roomData.category && dm.droneData.roomName == roomData.name)
						dm.DamageDrone(dm.currentHP * 10, null, /*attacker*/this, _ds);//SEND delta
				}
			}
			
			//verify if has a flare rooms stunned
			if (flaresStunned != null && flaresStunned.ContainsKey(_room.roomId)) {
				// The withheld flares of a destroyed room are discarded, not returned to
				// CurrentFlares.
				flaresStunned.Remove(_room.roomId);
			}

            if (shieldsStunned != null && shieldsStunned.ContainsKey(_room.roomId))
            {
                // The shield total is recomputed so CurrentShieldStunned stays equal to the sum of
                // the map after the entry goes.
                shieldsStunned.Remove(_room.roomId);
                CalculateCurrentShieldStunned();
            }
		}
	}
	
	/// <summary>
	/// The total flares currently withheld by stunned rooms; returns 0 when the map was never
	/// created.
	/// </summary>
	public int GetFlaresStunnedAmount()
	{
		int iFlaresStunned = 0;
		if (flaresStunned != null)
		{
			foreach(KeyValuePair<int, int> pair in flaresStunned)
			{
				iFlaresStunned += pair.Value;
			}
		}
		return iFlaresStunned;
	}

	/// <summary>
	/// Counts living flare support rooms, optionally only those that report IsStunned; null rooms
	/// or null data are skipped.
	/// </summary>
	private int GetFlaresRoomStunnedAmount(bool checkIfStunned, bool checkRoomHasHP = true)
	{
		int numFlaresRooms = 0;
		if (rooms != null) {
			int l = rooms.Count;
			for (int i = 0; i < l; i++) {
				RoomModel rm = rooms[i];
				if (rm != null && rm.roomData != null && rm.roomData.support != null && rm.roomData.support.flares > 0) {
					if (checkRoomHasHP && rm.currentHP <= 0)
						continue;
					if (checkIfStunned && !rm.IsStunned())
						continue;
					numFlaresRooms++;
				}
			}
		}
		return numFlaresRooms;
	}

    /// <summary>
    /// Rebuilt from scratch so it always matches the sum of the map entries.
    /// </summary>
    private void CalculateCurrentShieldStunned()
    {
        CurrentShieldStunned = 0;
        if (shieldsStunned != null)
        {
            foreach (KeyValuePair<int, int> pair in shieldsStunned)
            {
                CurrentShieldStunned += pair.Value;
            }
        }
    }

    /// <summary>
    /// Shield counterpart of GetFlaresRoomStunnedAmount, counting rooms with shield above 0.
    /// </summary>
    private int GetShieldRoomsStunnedAmount(bool checkIfStunned, bool checkRoomHasHP = true)
    {
        int numFlaresRooms = 0;
        if (rooms != null)
        {
            int l = rooms.Count;
            for (int i = 0; i < l; i++)
            {
                RoomModel rm = rooms[i];
                if (rm != null && rm.roomData != null && rm.roomData.support != null && rm.roomData.support.shield > 0)
                {
                    if (checkRoomHasHP && rm.currentHP <= 0)
                        continue;
                    if (checkIfStunned && !rm.IsStunned())
                        continue;
                    numFlaresRooms++;
                }
            }
        }
        return numFlaresRooms;
    }

	/// <summary>
	/// Acts only in SERVER mode and on living rooms. A room providing both flares and shield stuns
	/// both.
	/// </summary>
	public void OnRoomStunnedOn(RoomModel _room, DeltaState _ds = null) {
		if (_room != null && _room.currentHP > 0 && workingMode == ModelMode.SERVER) {
			RoomData.SupportData support = _room.roomData.support;
			if (support != null) {
				if (support.flares > 0) {
					OnFlaresRoomStunnedOn(_room, _ds);
				}
                if (support.shield > 0)
                {
                    OnShieldRoomStunnedOn(_room, _ds);
                }
			}
		}
	}
	
	/// <summary>
	/// Mirror of OnRoomStunnedOn: it restores what the stun withheld, under the same mode and HP
	/// conditions.
	/// </summary>
	public void OnRoomStunnedOff(RoomModel _room, DeltaState ds = null) {
		if (_room != null && _room.currentHP > 0 && (workingMode == ModelMode.SERVER)) {
			RoomData.SupportData support = _room.roomData.support;
			if (support != null) {
				if (support.flares > 0) {
					OnFlaresRoomStunnedOff(_room, ds);
				}
                if (support.shield > 0)
                {
                    OnShieldRoomStunnedOff(_room, ds);
                }
			}
		}
	}

	/// <summary>
	/// Withholds only what exceeds the capacity of the other flare rooms. Example: rooms of 6 and 4
	/// give max 10; with 7 flares and nothing stunned, stunning the 6-room leaves remainingBefore 4
	/// and withholds 7 − 4 = 3, leaving 4.
	/// </summary>
	private void OnFlaresRoomStunnedOn(RoomModel _room, DeltaState _ds = null) {
		RoomData.SupportData support = _room.roomData.support;
		int roomId = _room.roomId;
		if (support != null && support.flares > 0) {
			int maxFlares = GetMaxFlares();
			int flaresAmount= CurrentFlares + GetFlaresStunnedAmount();
			int stunnedFlaresAmountThisRoom = support.flares;
			int remainingBefore = (maxFlares - stunnedFlaresAmountThisRoom);
			if ((flaresAmount - stunnedFlaresAmountThisRoom) < remainingBefore) {
				stunnedFlaresAmountThisRoom = flaresAmount - remainingBefore;
				if (stunnedFlaresAmountThisRoom < 0)
					stunnedFlaresAmountThisRoom = 0;
			}
			// When the already-stunned rooms plus this one make up every living flare room, all
			// current flares are withheld.
			if (GetFlaresRoomStunnedAmount(true) + 1 == GetFlaresRoomStunnedAmount(false)) {
				//is the last one, everything is stunned
				stunnedFlaresAmountThisRoom = CurrentFlares;
			}
			if (stunnedFlaresAmountThisRoom > 0) {
                if (flaresStunned == null)
                {
                    flaresStunned = new Dictionary<int, int>();
                }
				// A repeated stun on the same room keeps the original entry and only logs an
				// error.
				if (flaresStunned.ContainsKey(roomId)) {
                    LogError("Error when starting stunning effect on room id " + roomId + " owner = " + owner + ": This room is already stunned");
				} else {
					flaresStunned.Add(roomId, stunnedFlaresAmountThisRoom);
				}
				CurrentFlares -= stunnedFlaresAmountThisRoom;
				
				if (_ds != null) {
					_ds.AddUser(owner);
					_ds.usersDelta[owner].flare -= stunnedFlaresAmountThisRoom;
				}
			}
    	}
	}
	
	/// <summary>
	/// Gives back the stored amount but not past the max. For example, with max 10, current 4 and
	/// stored 3, the flares become 7. The entry is then removed.
	/// </summary>
	private void OnFlaresRoomStunnedOff(RoomModel _room, DeltaState _ds = null) {
		int roomId = _room.roomId;
		if (flaresStunned != null && flaresStunned.ContainsKey(roomId)) {
			int maxFlares = GetMaxFlares();
			int flaresToSet = flaresStunned[roomId];
			if (currentFlares + flaresToSet > maxFlares) {
				flaresToSet = maxFlares - CurrentFlares;
			}
			CurrentFlares += flaresToSet;
			if (_ds != null && flaresToSet > 0) {
				_ds.AddUser(owner);
				_ds.usersDelta[owner].flare += flaresToSet;
			}
			flaresStunned.Remove(roomId);
		}
	}

    /// <summary>
    /// Same computation as OnFlaresRoomStunnedOn, applied to the shield. It also adds the withheld
    /// amount to the shieldStunned delta and keeps CurrentShieldStunned in step.
    /// </summary>
    private void OnShieldRoomStunnedOn(RoomModel _room, DeltaState _ds = null)
    {
        RoomData.SupportData support = _room.roomData.support;
        int roomId = _room.roomId;
        if (support != null && support.shield > 0)
        {
            int maxShield = GetMaxShield();
            int shieldAmount = currentShield + CurrentShieldStunned;
            int stunnedShieldAmountThisRoom = support.shield;
            int remainingBefore = (maxShield - stunnedShieldAmountThisRoom);
            if ((shieldAmount - stunnedShieldAmountThisRoom) < remainingBefore)
            {
                stunnedShieldAmountThisRoom = shieldAmount - remainingBefore;
                if (stunnedShieldAmountThisRoom < 0)
                    stunnedShieldAmountThisRoom = 0;
            }
            if (GetShieldRoomsStunnedAmount(true) + 1 == GetShieldRoomsStunnedAmount(false))
            {
                //is the last one, everything is stunned
                stunnedShieldAmountThisRoom = currentShield;
            }
            if (stunnedShieldAmountThisRoom > 0)
            {
                if (shieldsStunned == null)
                {
                    shieldsStunned = new Dictionary<int, int>();
                }
                if (shieldsStunned.ContainsKey(roomId))
                {
                    LogError("Error when starting stunning effect on room id " + roomId + " owner = " + owner + ": This room is already stunned");
                }
                else
                {
                    shieldsStunned.Add(roomId, stunnedShieldAmountThisRoom);
                    CalculateCurrentShieldStunned();
                }
                currentShield -= stunnedShieldAmountThisRoom;

                if (_ds != null)
                {
                    _ds.AddUser(owner);
                    _ds.usersDelta[owner].shield -= stunnedShieldAmountThisRoom;
                    _ds.usersDelta[owner].shieldStunned += stunnedShieldAmountThisRoom;
                }
            }
        }
    }

    /// <summary>
    /// Returns the stored shield capped at GetMaxShield, moves that amount from shieldStunned back
    /// to shield in the delta, then removes the entry and recomputes the total.
    /// </summary>
    private void OnShieldRoomStunnedOff(RoomModel _room, DeltaState _ds = null)
    {
        int roomId = _room.roomId;
        if (shieldsStunned != null && shieldsStunned.ContainsKey(roomId))
        {
            int maxShield = GetMaxShield();
            int shieldToSet = shieldsStunned[roomId];
            if (currentShield + shieldToSet > maxShield)
            {
                shieldToSet = maxShield - currentShield;
            }
            currentShield += shieldToSet;

            if (_ds != null && shieldToSet > 0)
            {
                _ds.AddUser(owner);
                _ds.usersDelta[owner].shield += shieldToSet;
                _ds.usersDelta[owner].shieldStunned -= shieldToSet;
            }
            shieldsStunned.Remove(roomId);
            CalculateCurrentShieldStunned();
        }
    }

	/// <summary>
	/// Starts at index 1, so the special slot in rooms[0] is never counted; empty rooms don't count
	/// either.
	/// </summary>
	public bool HasRoomsAlive()
    {
		int count = rooms.Count;
		for (int i = 1; i < count; i++)
		{
			if (!rooms[i].roomData.IsEmpty() && rooms[i].currentHP > 0)
            {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Filters GetValidTargetRooms, so special and empty rooms are excluded and only rooms with HP
	/// remain.
	/// </summary>
	public List<RoomModel> GetRoomsAlive()
    {
		List<RoomModel> alive = new List<RoomModel>();
		List<RoomModel> validTargetRooms = GetValidTargetRooms();
		foreach(RoomModel rm in validTargetRooms)
        {
			if (!rm.roomData.IsEmpty() && rm.currentHP > 0)
				alive.Add(rm);
		}
		return alive;
	}
	
    public bool HasSpecialRoom() {
        return (GetSpecialRoom() != null);
    }

    /// <summary>
    /// Returns the first special room found, or null.
    /// </summary>
    public RoomModel GetSpecialRoom() {
        RoomModel special = null;
        if (rooms != null) {
            int count = rooms.Count;
            for (int i = 0; i < count; i++) {
                if (rooms[i] != null && rooms[i].IsSpecial()) {
                    special = rooms[i];
                    break;
                }
            }
        }
        return special;
    }

	/// <summary>
	/// Only while shipData is REPAIRING does HP follow shipData.currentHP.
	/// </summary>
	public void UpdateTime(float _time) {
		if (shipData.CurrentState == ShipData.EState.REPAIRING) {
			currentHP = shipData.currentHP;
		}
	}
	
    /// <summary>
    /// model.AdvanceTime
    /// </summary>
    /// <param name="_time">Time.</param>
    /// <param name="_enemyShip">Enemy ship.</param>
    /// <param name="_deltas">Deltas.</param>
	public void AdvanceTime(float _time, ShipModel _enemyShip, List<DeltaState> _deltas = null) {	
		//REGEN ENERGY
		currentEnergy += energyRenegerationRate * _time;
		// Regeneration here uses the base rate directly, without timeScale or the progressive mode
		// of AdvanceEnergy, and caps at maxEnergy.
		if (currentEnergy > maxEnergy)
			currentEnergy = maxEnergy;
		
		//IMPORTANT avoid duplicate regen code
		
		//ADVANCE ROOMS
		for (int i = 0; i < rooms.Count; i++) {
			RoomModel r = rooms[i];
			// The room's own update runs first, so loading, charging and unloading flags are
			// current before the switch below reads them.
			r.UpdateTime(_time, _deltas);
			
			//SWITCH ADVANCE ROOM
			switch(r.roomData.type) {
				default:
				{
					//this UpdateTime() in the room will handle the finish of the loading/unloading for the drone
					if (r.IsUnloadingFinished())
					{
						// Non-weapon rooms (drone hangars and the rest) only need deactivating
						// once their unloading finishes.
						r.Deactivate();
					}
				}
				break;
				
				case RoomType.WEAPON :
				{
					if (r.activated)
					{
						if (r.currentHP > 0)
						{
							if (!r.IsCharging())
							{
								// The first shot fires once, instantly, under its own FIRST_SHOT
								// delta. It uses the current target, because ExecuteShoot gets
								// false here, whereas later shots pass true after retargeting.
								if (r.firstShoot)
								{
									DeltaState deltaFirstShot = null;
									if (_deltas != null)
									{
										deltaFirstShot = DeltaState.pool.GetFromPool();
										deltaFirstShot.origin = GameMessage.Delayed.DelayedOrigin.FIRST_SHOT;
										_deltas.Add(deltaFirstShot);
									}
									
									//performs the first shot instant
									r.ExecuteShoot(_enemyShip, false, deltaFirstShot);
									r.firstShoot = false;
								}

                                int numOfShots = r.GetCurrentNumShoots();
								// Fires only the shots that became due since the last tick. For
								// example, with numAlreadyShoot 1 and GetCurrentNumShoots 3, two
								// shots fire now and the counter becomes 3.
								for (int numShoots = r.numAlreadyShoot; numShoots < numOfShots; numShoots++)
								{
									int targetRoomIndex = -1;
									
									// Rebuilt for every shot. It holds non-empty, non-special
									// enemy rooms and keeps destroyed ones.
									List<RoomModel> validTargets = _enemyShip.GetValidTargetRooms();
									
									//set the target rooms
									if (r.roomData.targeting == RoomData.ETargetingType.OPPONENT_ALL && !_enemyShip.cloaked) {
										// Rooms and drones share one index range. With 5 valid
										// rooms and 2 drones, the pick is 0 to 6, and 5 and 6 mean
										// drones 0 and 1. Against a cloaked enemy no pick is made.
										targetRoomIndex = weaponTargetRandom.Next(0, validTargets.Count + _enemyShip.drones.Count);
									} else if (r.roomData.targeting == RoomData.ETargetingType.OPPONENT_GROUP) {
										//group is rooms
										if (r.targetId < _enemyShip.rooms.Count) {
											// A targetId below the enemy room count means the
											// weapon is on rooms, so a room is picked; otherwise a
											// drone is picked and offset past the rooms.
											targetRoomIndex = weaponTargetRandom.Next(0, validTargets.Count);
										} else {
											//is attacking a drone
											if (_enemyShip.drones.Count > 0)
												targetRoomIndex = weaponTargetRandom.Next(0, _enemyShip.drones.Count) + validTargets.Count;
										}
									}
									//note that it can be -1 if we are targeting a group but a group is empty (like the drones defense group or cloak is on and only trying to target rooms -not drones-)
									//this way we target the tigers instead of the rooms in this case
									if (targetRoomIndex >= 0) {
										// Index -1 keeps the previous targetId and targetType.
										if (targetRoomIndex < validTargets.Count) {
											//we are attacking some room
											r.targetId = validTargets[targetRoomIndex].roomId;
											r.targetType = RoomModel.ETargetType.ROOM;
										} else {
											//not a room so... a drone
											r.targetId = _enemyShip.drones[targetRoomIndex-validTargets.Count].droneId;
											r.targetType = RoomModel.ETargetType.DRONE;
										}
									}
									
									
									// Every extra shot gets its own SHOOT delta so each hit is
									// reported separately.
									DeltaState deltaShoot = null;
									if (_deltas != null)
									{
										deltaShoot = DeltaState.pool.GetFromPool();
										deltaShoot.origin = GameMessage.Delayed.DelayedOrigin.SHOOT;
										_deltas.Add(deltaShoot);
									}
									r.ExecuteShoot(_enemyShip, true, deltaShoot);
								}
								r.numAlreadyShoot = numOfShots;

								if (r.IsUnloadingFinished())
								{
									r.Deactivate();
								}
							}
						}
						//if someone destroys it while it was powering up it will not complete cycle
						else if (r.activated)
						{
							// A weapon destroyed while activated is switched off without finishing
							// its cycle.
							r.Deactivate();
						}
					}
				}
				break;
			}
		}
		
		//ADVANCE DRONES
		int idx = drones.Count - 1;
		// Kamikaze is on when the special room 0 is activated and carries a kamikaze special; the
		// ship factor is read from room 0 either way.
		bool kamikaze = rooms[0].IsActivated() && rooms[0].roomData.special.IsKamikaze();
        float kamikazeFactorShip =  rooms[0].roomData.special.kamikazeFactorShip;
		// Iterates backwards because drones are removed from the list inside the loop.
		for (int i = idx; i>=0; i--) {
			DroneModel d = drones[i];
			
            d.UpdateTime(_time, _deltas);
			
			// Living drones act only when kamikaze is off; dead drones and every drone during
			// kamikaze are removed below.
			if (d.currentHP > 0 && !kamikaze) {
				if (d.droneData.isAttack) {
					d.AdvanceAttackDrone(_enemyShip, _deltas);
				}
				if (d.droneData.isRepair) {
                    d.RepairRoom(_deltas);
				}
			} else {
				// The DRONE_DESTROYED delta records the drone losing all its HP for the owner who
				// launched it.
				if (kamikaze) { //if damage self, cannot set as deltaState as this ship is optained... and not ds is updated
					DeltaState ds = null;
					if (_deltas != null) {
						ds = DeltaState.pool.GetFromPool();
						ds.origin = GameMessage.Delayed.DelayedOrigin.DRONE_DESTROYED;
						ds.owner = d.owner; //the one that launched the drone
						ds.subjectId = d.droneId;
						
						ds.AddUser(d.owner);
						ds.usersDelta[d.owner].dronesHP[d.droneId] = -d.currentHP;
						
						_deltas.Add(ds);
					}
					
					// Rounds half away from zero: drone damage 15 with factor 1.5 gives 22.5,
					// which becomes 23.
					int kamikazeDroneDamage = (int)System.Math.Round((double)(d.droneData.kamikazeDroneDamage * kamikazeFactorShip),MidpointRounding.AwayFromZero);
					// The damage goes straight to the enemy ship's HP through DamageShip, which
					// does no shield check.
					_enemyShip.DamageShip(kamikazeDroneDamage, null, ds);
				}
				
				drones.Remove(d);
				// Removed first, then disposed, which returns it to the drone pool.
				d.DisposeClone();
			}
		}
	}


	/// <summary>
	/// Lowers HP directly without consulting the shield; callers wanting shield absorption run
	/// CheckShield first. A weapon's energyDischarge then drains energy.
	/// </summary>
	public void DamageShip(int _baseDamage, RoomData.WeaponData _weaponData, DeltaState _ds = null) {
        OnChangeHealth(-_baseDamage, _ds);

        if (_weaponData != null)
        {
            DischargeEnergy(_weaponData.energyDischarge);
        }
	}
	
	/// <summary>
	/// Pushes the mode to every room and drone so their clamping follows the ship.
	/// </summary>
	public void SetWorkingMode(ModelMode mode) {
		workingMode = mode;
		for (int i=0; i<rooms.Count; i++) {
			rooms[i].workingMode = mode;
		}
		for (int i=0; i<drones.Count; i++) {
			drones[i].workingMode = mode;
		}
	}

    public bool IsCritical()
    {
        // A hit is critical when the roll is at or below the ship's criticalShipChance.
        return criticalChangeRandom.random() <= shipData.criticalShipChance;
    }
	
	/// <summary>
	/// Example with 2 attack and 2 defense slots and rooms [special, attack, defense]: at index 2
	/// the defense room gets an empty_001 inserted before it, then an empty_002 is appended at
	/// index 4, giving five rooms.
	/// </summary>
	public void FillRoomsWithEmpties() {
		if (rooms.Count < (shipData.maxDefenseRooms + shipData.maxAttackRooms)) {
			int index = 1;
			for (; index < (shipData.maxAttackRooms+1); index++) {
				if (rooms.Count <= index) {
					RoomModel r = new RoomModel(RoomData.CreateRoomData("empty_001"));
					rooms.Add(r);
				} else if (rooms[index].roomData.category == RoomData.ERoomCategory.DEFENSE) {
					RoomModel r = new RoomModel(RoomData.CreateRoomData("empty_001"));
					rooms.Insert(index, r);
				}
			}
			for (; index < (shipData.maxAttackRooms + shipData.maxDefenseRooms + 1); index++) {
				if (rooms.Count <= index) {
					RoomModel r = new RoomModel(RoomData.CreateRoomData("empty_002"));
					rooms.Add(r);
				}
			}
			//rename roomIds
			for (int i=0; i<rooms.Count; i++) {
				// Ids are reset to list positions, so GetRoomById and targetId indices line up
				// after padding.
				rooms[i].roomId = i;
			}
		}
	}
	
	/// <summary>
	/// True if any drone's assignedRoom matches the id.
	/// </summary>
	public bool isRoomRepairingByDrone(int _roomId) {
		foreach (DroneModel d in drones) {
			if (d.assignedRoom == _roomId) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns a new list each call, excluding empty and special rooms but keeping destroyed ones.
	/// </summary>
	public List<RoomModel> GetValidTargetRooms() {
		List<RoomModel> target = new List<RoomModel>();
		for (int i = 0; i < rooms.Count; i++) {
			if (!rooms[i].roomData.IsEmpty() && !rooms[i].roomData.IsSpecial()) {
				target.Add(rooms[i]);
			}
		}
		return target;
	}

	/// <summary>
	/// Takes the highest percent among shield rooms and among flare rooms; for example, 0.5 and 0.8
	/// give 0.8. A value is left unchanged when no positive percent is found.
	/// </summary>
	public void calculateDamagesForShieldAndFlaresPercent() {
		float maxShield = 0.0f;
		float maxFlares = 0.0f;
		foreach(RoomModel r in rooms) {
			if (r.roomData.support != null) {
				if (r.roomData.support.shield > 0) {
					maxShield = Mathf.Max(maxShield, r.roomData.support.damageForShieldPercent);
				}
				if (r.roomData.support.flares > 0) {
					maxFlares = Mathf.Max(maxFlares, r.roomData.support.damageForFlaresPercent);
				}
			}
		}
		if (maxShield > 0.0f)
			damageForShieldPercent = maxShield;
		if (maxFlares > 0.0f)
			damageForFlaresPercent = maxFlares;
	}

    /// <summary>
    /// Draws up to three times, redrawing only while the draw is a kamikaze special and the ship
    /// has no drone room. The third draw is kept even if kamikaze, and a null draw clears the
    /// effect.
    /// </summary>
    public void PrepareNextSpecial()
    {
        RoomData rd = null;
        int tries = 3;
        do
        {
            rd = shipData.RandomSpecial((float)specialRandom.NextDouble());
        } while (--tries > 0 && rd != null && rd.IsSpecial() && rd.special.IsKamikaze() && !HasDroneRoomsInstalled());
        if (rd != null)
        {
            nextSpecialEffect = rd.sku;
        } else
        {
            nextSpecialEffect = string.Empty;
        }
    }

    public void ReplaceWithNextSpecial()
    {
        SetSpecial(nextSpecialEffect);
    }

    public void ResetToPrimarySpecial()
    {
        if (shipData != null)
        {
            SetSpecial(shipData.PrimarySpecial);
        }
    }

    /// <summary>
    /// Looks the sku up in shipData first and otherwise builds it. A null or empty value with no
    /// ship special leaves room 0 unchanged.
    /// </summary>
    private void SetSpecial(string value)
    {
        RoomData rd = shipData.GetSpecial(value);
        if (rd == null && !string.IsNullOrEmpty(value))
            rd = RoomData.CreateRoomData(value);
        if (rd != null)
        {
            rooms[0].SetNewRoomData(rd);
            shipData.rooms[0] = rooms[0].roomData; //IMPORTANT modifiy ShipData in order to changes in server do not affect some validations in client side
        }
    }

	/// <summary>
	/// Restores the primary special in room 0, then clears burning and stun on every other room.
	/// </summary>
	public void ResetRooms() {
		if (rooms != null) {
			ResetToPrimarySpecial();

			int count = rooms.Count;
			for (int i = 0; i < count; i++) {
				RoomModel r = rooms[i];
				if (r != null && !r.IsSpecial()) {
					r.ResetBurning();
					r.ResetStun();
				}
			}
		}
	}

    /// <summary>
    /// Counts drone rooms regardless of their HP.
    /// </summary>
    public bool HasDroneRoomsInstalled()
    {
        foreach(RoomModel r in rooms) {
            if (r.roomData.type == RoomType.DRONE) {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Both log helpers prefix messages with DEBUG_TAG.
	/// </summary>
	public static void Log(string _msg) {
		Debug.Log(DEBUG_TAG + _msg);
	}

    public static void LogError(string _msg) {
        Debug.LogError(DEBUG_TAG + _msg);
    }
}
