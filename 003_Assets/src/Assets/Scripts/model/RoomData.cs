/*
 * Builds the runtime description of a ship room from its SKU. LoadSkuData looks up the room
 * definition and its related item definition, fills the general fields, and then creates the
 * weapon, support, drone or special sub-data that matches the room's type and special flag. The
 * class also derives display values (power, icon, price) and checks ship requirements. It creates
 * the room's prefab either at once or through the asset loader: asynchronous requests are tracked
 * in loadings until RoomLoadCallback instantiates the object and hands it, along with a
 * caller-facing id, to the callback.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class RoomData
{
    /// <summary>
    /// The shield and flare names also serve as definition keys in LoadSkuData, GetRoomPower and
    /// GetTypeIcon.
    /// </summary>
    public const string ROOM_NAME_SHIELD = "shield";
    public const string ROOM_NAME_FLARE = "flare";
    public const string ROOM_NAME_LASER = "laser";
    public const string ROOM_NAME_BLASTER = "blaster";

    /// <summary>
    /// SKU of this room
    /// </summary>
    public string sku;

    /// <summary>
    /// SKU of next upgrade
    /// </summary>
    public string nextUpgradeSku;

    /// <summary>
    /// SKU of the related item
    /// </summary>
    public string itemSku;

    /// <summary>
    /// Definition from definitions
    /// </summary>
    public DefinitionNode definition;

    /// <summary>
    /// Related item defintion
    /// </summary>
    public DefinitionNode itemDefinition;

    /// <summary>
    /// Prefab loading configs: loadingid, {owner, callback, loadingId} 
    /// </summary>
    private Dictionary<int, LoadConfig> loadings = new Dictionary<int, LoadConfig>();

    /// <summary>
    /// Category of room: Attack, defense, empty, any
    /// </summary>
    public ERoomCategory category;

    /// <summary>
    /// Supported only in attack rooms: Missile, laser, blaster
    /// </summary>
    public ERoomType type;

    /// <summary>
    /// Is special
    /// </summary>
    public bool isSpecial;

    /// <summary>
    /// Name of room
    /// </summary>
    public string name;

    /// <summary>
    /// Targeting type
    /// </summary>
    public ETargetingType targeting;

    /// <summary>
    /// Prefab name
    /// </summary>
    public string prefabName = string.Empty;

    /// <summary>
    /// Name that will be shown to the user
    /// </summary>
    public string modelName;

    /// <summary>
    /// Description that will be shown to the user
    /// </summary>
    public string modelDescription;

    /// <summary>
    /// Room's HP
    /// </summary>
    public int hp = 2;

    /// <summary>
    /// Cost to place the room (energy in normal rooms, loading in special rooms)
    /// </summary>
    public float cost;

    /// <summary>
    /// Unloading factor for this room
    /// </summary>
    public int unloading;

    /// <summary>
    /// Requierement to get the room
    /// </summary>
    public int tierReq = 1;

    /// <summary>
    /// Requierement to get the room
    /// </summary>
    public string shipTypeRequirement = string.Empty;

    /// <summary>
    /// This is a measure of how useful the room is
    /// as an absolute value.
    /// </summary>
    public int rating;

    /// <summary>
    /// Data for weapon behaviour
    /// </summary>
    public WeaponData weapon;

    /// <summary>
    /// Drone behaviour
    /// </summary>
    public DroneData drone;

    /// <summary>
    /// Support behaviour
    /// </summary>
    public SupportData support;

    /// <summary>
    /// Special behaivour
    /// </summary>
    public SpecialData special;
        
    /// <summary>
    /// Receives the instantiated and set-up room object, along with the id that CreatePrefabAsync
    /// returned for that request.
    /// </summary>
    public delegate void Callback(GameObject go, int callbackId);

    /// <summary>
    /// Entries live in loadings, keyed by the asset loader's request id; id is the caller-facing id
    /// from CreatePrefabAsync.
    /// </summary>
    private struct LoadConfig 
    {
        public long owner;
        public Callback callback;
        public int id;
    }

    public enum ERarity
    {
        COMMON,
        RARE,
        EPIC
    }

    public class WeaponData
    {
        public int damage;
        public int numberRandomShot;
        public int damageRandomShot;
        public bool damageToHull;
        public bool damageToRoom;
        public bool piercing;
        public bool blockable;
        public float stunDuration;
        public float burningDuration;
        public int burningDPS;
        public int energyDischarge;
        public float charge;
        public bool tesla;
    }

    public class DroneData
    {
        public int droneHP;
        public ERoomCategory launchedFromRoomCategory;
        public bool isAttack;
        public bool isDefense;
        public bool isRepair;
        public float droneDamage;
        public float droneFireRate;
        public float droneAttackDelayDuration;
        public float repairStepDelay;
        public float lifeTime;
        public int repairRate;
        public float changingRoomTime;
        public string roomName = string.Empty;
        public float droneHighlightTime;
        public int kamikazeDroneDamage;
    }

    public class SupportData
    {
        public int repair;
        public int shield;
        public int shieldFilled;
        public int flares;
        public float damageForShieldPercent = 1.0f;
        public float damageForFlaresPercent = 1.0f;

        /// <summary>
        /// Flares are ignored here. For example, repair 5 with shield -1, the value stored when the
        /// key is missing, gives true.
        /// </summary>
        public bool IsOnlyRepair()
        {
            if (repair > 0 && shield <= 0)
            {
                return true;
            }
            
            return false;
        }
    }

    public class SpecialData
    {
        /// <summary>
        /// A value of -1 marks an absent stat, and the predicates below test for values above 0.
        /// The energy boost defaults to 0 instead, because NeedsDeltaToUnload tests it with != 0,
        /// so a negative boost also counts.
        /// </summary>
        public int specialRepairRate = -1;
        public int specialDamageIncrement = -1;
        public float kamikazeFactorShip = -1;
        public int specialEnergyBoost = 0;
        public int specialStrikeDamage = -1;
        public float specialStunDuration = -1;
        public int specialHullHPPenalty = -1;
        public bool cloak = false;

        public bool NeedsDeltaToUnload()
        {
            return specialEnergyBoost != 0 || specialRepairRate > 0;
        }

        public bool IsKamikaze()
        {
            return kamikazeFactorShip > 0;
        }

        public bool IsStrike()
        {
            return specialStrikeDamage > 0;
        }

        public bool UsesCloak()
        {
            return cloak;
        }
    }

    public enum ERoomCategory
    {
        NONE,
        ATTACK,
        DEFENSE,
        EMPTY,
        ANY
    }

    /// <summary>
    /// The order must match ERoomCategory, since both conversions below use the list index as the
    /// enum value; a new category needs its string at the same position.
    /// </summary>
    private static List<string> roomCategorySkus = new List<string>
    {
		"none", "attack", "defense", "empty", "any"
    };

    public enum ERoomType
    {
        NONE,
        EMPTY,
        WEAPON,
        DRONE,
        SUPPORT,
        ANY
    }

    public enum ETargetingType
    {
        OPPONENT_ROOM,
        OPPONENT_SHIP,
        PLAYER_SHIP,
        OPPONENT_ALL,
        OPPONENT_GROUP,
        OPPONENT_HULL,
        NONE,
        PLAYER_ROOM
    }

    public static string EmptyRoomSKUAttack = "empty_001";
    public static string EmptyRoomSKUDefense = "empty_002";

    /// <summary>
    /// Matching is exact and case-sensitive through IndexOf. For example, "defense" is at index 2
    /// and gives DEFENSE, while "Defense" or null logs a warning and gives NONE.
    /// </summary>
    public static ERoomCategory GetCategoryFromString(string _value)
    {
        ERoomCategory category = ERoomCategory.NONE;

        int index = roomCategorySkus.IndexOf(_value);
        if (index == -1)
        {
            Debug.LogWarning("I don't understand category: " + _value);
        }
        else
        {
            category = (ERoomCategory)index;
        }

        return category;
    }

    /// <summary>
    /// Out-of-range casts fall back to the string for NONE; the recursion ends because NONE is 0
    /// and always in range.
    /// </summary>
    public static string GetStringFromCategory(ERoomCategory _value)
    {
        int index = (int)_value;
        return (index < 0 || index >= roomCategorySkus.Count) ? GetStringFromCategory(ERoomCategory.NONE) : roomCategorySkus[index];
    }
    
    /// <summary>
    /// The JSON node is passed to the string overload through SimpleJSON's implicit conversion of a
    /// node to its string value.
    /// </summary>
    public virtual void LoadData(JSONNode data)
    {
        LoadSkuData(data);                
    }

    /// <summary>
    /// Order matters: the definition must be fetched before any field is read, category must be set
    /// before the drone branch copies it, and isSpecial (read at the special key) must be set
    /// before the cost key and the special data are chosen.
    /// </summary>
    public virtual void LoadSkuData(string _sku)
    {
        sku = _sku;

        nextUpgradeSku = RulesManager.Instance.Rooms_GetNextUpgradeSku(sku);

        definition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", sku);
        if (definition == null)
        {
            Debug.LogError("Cannot find room:" + _sku);
        }

        itemSku = RulesManager.Instance.GetItemSkuFromRoomSku(sku);
        if (itemSku != null)
        {
            // itemDefinition is only replaced when an item SKU exists, and the display name and
            // description below depend on it.
            itemDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);    
        }

        category = GetCategoryFromString(definition.Get("category"));
        type = GetTypeFromString(definition.Get("type"));
        name = definition.Get("name");
        isSpecial = definition.GetAsBool("special", false);
        targeting = GetTargetingFromString(definition.Get("targeting"));
        prefabName = definition.Get("assetName");
        tierReq = definition.GetAsInt("tierRequirement", 0);
        shipTypeRequirement = definition.Get("shipTypeRequirement");
        rating = definition.GetAsInt("roomRating", 0);

        modelName = string.Empty;
        modelDescription = string.Empty;
        if (itemDefinition != null)
        {
            modelName = itemDefinition.Get("tidName");
            modelDescription = itemDefinition.Get("tidDesc");
        }

        hp = definition.GetAsInt("HP", 0);

        // Special rooms pay in loading and the others in energy; both default to 1 when the key is
        // missing.
        if (IsSpecial())
        {
            cost = definition.GetAsFloat("costLoading", 1);
        }
        else
        {
            cost = definition.GetAsFloat("costEnergy", 1);
        }

        unloading = definition.GetAsInt("unloading", 1);
                
        // EMPTY, ANY and NONE types build no sub-data, so weapon, support and drone keep whatever
        // they already held on this instance.
        switch (type)
        {
            case ERoomType.WEAPON:
                weapon = LoadWeaponData(definition);
                break;
            case ERoomType.SUPPORT:
                SupportData _support = new SupportData();

                // A missing key gives -1, which IsOnlyRepair and the shield check treat as "none".
                _support.repair = definition.GetAsInt("repair", -1);
                _support.shield = definition.GetAsInt(ROOM_NAME_SHIELD, -1);
                _support.shieldFilled = definition.GetAsInt("shieldFilled", -1);
                _support.flares = definition.GetAsInt(ROOM_NAME_FLARE, -1);
                _support.damageForShieldPercent = definition.GetAsFloat("shieldPercentage", 1f);
                _support.damageForFlaresPercent = definition.GetAsFloat("flarePercentage", 1f);

                support = _support;
                break;
                
            case ERoomType.DRONE:                                                
                DroneData _drone = new DroneData();                 
                _drone.droneHP = definition.GetAsInt("droneHP", -1);                
                _drone.launchedFromRoomCategory = category;
                _drone.roomName = definition.Get("name");                
                _drone.droneDamage = definition.GetAsFloat("droneDamage", -1);                
                _drone.droneFireRate = definition.GetAsFloat("droneFireRate", -1);                
                _drone.droneAttackDelayDuration = definition.GetAsFloat("droneAttackDelayDuration", -1);                
                // The repair step delay is fixed at one second rather than read from the
                // definition.
                _drone.repairStepDelay = 1.0f;                
                _drone.lifeTime = definition.GetAsFloat("droneLifeTime", -1);                
                _drone.repairRate = definition.GetAsInt("repairRate", -1);
                _drone.changingRoomTime = definition.GetAsFloat("changingRepairRoomTime", -1);
                _drone.droneHighlightTime = definition.GetAsFloat("droneHighlightTime", -1);
                _drone.kamikazeDroneDamage = definition.GetAsInt("kamikazeDroneDamage", 0);
                
                // Attack and repair abilities are derived from positive rates, so a drone with
                // neither key has both flags false.
                _drone.isAttack = _drone.droneFireRate > 0;
                _drone.isRepair = _drone.repairRate > 0;              
                
                drone = _drone;

                // A drone that fires also gets full weapon data, read from the same room
                // definition.
                if (drone.droneFireRate > 0)
                {
                    weapon = LoadWeaponData(definition);
                }

                break;
        }

        // Special data is loaded for any room type, as long as the definition marks the room as
        // special.
        if (IsSpecial())
        {
            special = LoadSpecialData(definition);
        }
    }

    /// <summary>
    /// Base damage comes from the "damageAccurateShot" key. Numeric stats default to -1 and flags
    /// to false when absent, and burningDuration is read as an int and then stored in a float.
    /// </summary>
    public static WeaponData LoadWeaponData(DefinitionNode def)
    {
        return new WeaponData()
        {
            damage = def.GetAsInt("damageAccurateShot", -1),
            numberRandomShot = def.GetAsInt("numberRandomShot", -1),
            damageRandomShot = def.GetAsInt("damageRandomShot", -1),
            damageToHull = def.GetAsBool("damageToHull", false),
            damageToRoom = def.GetAsBool("damageToRoom", false),
            piercing = def.GetAsBool("piercing", false),
            blockable = def.GetAsBool("blockable", false),
            stunDuration = def.GetAsFloat("stunDuration", -1),
            burningDuration = def.GetAsInt("burningDuration", -1),
            burningDPS = def.GetAsInt("burningDPS", -1),
            energyDischarge = def.GetAsInt("energyDischarge", -1),
            charge = def.GetAsFloat("chargingTime", -1),
            tesla = def.GetAsBool("teslaDamage", false),
        };
    }

    /// <summary>
    /// The stun duration uses the same "stunDuration" key that LoadWeaponData reads, so a room that
    /// has both gets the same value in each.
    /// </summary>
    public static SpecialData LoadSpecialData(DefinitionNode def)
    {
        return new SpecialData()
        {
            specialRepairRate = def.GetAsInt("specialRepairRate", -1),
            specialDamageIncrement = def.GetAsInt("specialDamageIncrement", -1),
            kamikazeFactorShip = def.GetAsFloat("kamikazeFactorShip", -1),
            specialEnergyBoost = def.GetAsInt("specialEnergyBoost", 0),
            specialStrikeDamage = def.GetAsInt("specialStrikeDamage", -1),
            specialStunDuration = def.GetAsFloat("stunDuration", -1),
            specialHullHPPenalty = def.GetAsInt("specialHullHpPenalty", -1),
            cloak = def.GetAsBool("cloak", false)
        };
    }

    /// <summary>
    /// Both "empty" and "emptyType_001" give EMPTY. Any other unmatched string, including null,
    /// logs a warning and gives NONE.
    /// </summary>
    public static ERoomType GetTypeFromString(string type)
    {
        ERoomType roomType = ERoomType.NONE;

        switch (type)
        {
            case "empty":
                roomType = ERoomType.EMPTY;
                break;
            case "emptyType_001":
                roomType = ERoomType.EMPTY;
                break;            
            case "weapon":
                roomType = ERoomType.WEAPON;
                break;
            case "drone":
                roomType = ERoomType.DRONE;
                break;
            case "support":
                roomType = ERoomType.SUPPORT;
                break;
            case "any":
                roomType = ERoomType.ANY;
                break;
            default:
                Debug.LogWarning("I don't understant type: " + type);
                break;
        }

        return roomType;
    }

    /// <summary>
    /// "opponent_room" gives OPPONENT_GROUP and "opponent_ship" gives OPPONENT_HULL, so this method
    /// never returns OPPONENT_ROOM, OPPONENT_SHIP or PLAYER_SHIP. Unknown strings give NONE without
    /// a warning.
    /// </summary>
    public static ETargetingType GetTargetingFromString(string targetingStr)
    {
        ETargetingType et = ETargetingType.NONE;

        switch(targetingStr)
        {
            case "opponent_room":
                et = ETargetingType.OPPONENT_GROUP;
                break;
            case "opponent_ship":
                et = ETargetingType.OPPONENT_HULL;
                break;
            case "opponent_all":
                et = ETargetingType.OPPONENT_ALL;
                break;
            case "opponent_group":
                et = ETargetingType.OPPONENT_GROUP;
                break;
            case "opponent_hull":
                et = ETargetingType.OPPONENT_HULL;
                break;
            case "none":
                et = ETargetingType.NONE;
                break;
            case "player_room":
                et = ETargetingType.PLAYER_ROOM;
                break;
        }

        return et;
    }

    /// <summary>
    /// Only "rare" and "epic" are recognised; everything else, including null, gives COMMON.
    /// </summary>
    public static ERarity GetRarityFromString(string rarity)
    {
        ERarity et = ERarity.COMMON;

        switch (rarity)
        {
            case "rare":
                et = ERarity.RARE;                
                break;
            case "epic":
                et = ERarity.EPIC;                
                break;
            default:
                et = ERarity.COMMON;
                break;
        }

        return et;
    }

    /// <summary>
    /// Loads and instantiates the prefab synchronously, then attaches a model just as the async
    /// path does.
    /// </summary>
    public virtual GameObject CreatePrefab()
    {
        GameObject roomPrefab = InstanceManager.AssetLoader.Load(prefabName) as GameObject;
        GameObject ret = GameObject.Instantiate(roomPrefab);
        SetupGameObject(ret);

        return ret;
    }

    /// <summary>
    /// The counter is static, so ids are unique across all RoomData instances. For example, the
    /// first call on any room returns 0, and the next call on another room returns 1.
    /// </summary>
    private static int nextCoroutineId = 0;
    public virtual int CreatePrefabAsync(Callback _callback)
    {
        AssetLoading(_callback, nextCoroutineId);

        nextCoroutineId++;
        return (nextCoroutineId - 1);
    }

    /// <summary>
    /// Two ids are involved: the loader's id is the dictionary key, so RoomLoadCallback can find
    /// the entry, and the caller's id is stored inside the config.
    /// </summary>
    private void AssetLoading(Callback _callback, int _loadingId)
    {
        int loadingId = InstanceManager.AssetLoader.LoadAsync(prefabName, RoomLoadCallback);

        LoadConfig config;
        config = new LoadConfig();
        config.id = _loadingId;
        config.callback = _callback;            

        loadings.Add(loadingId, config);
    }

    /// <summary>
    /// Unknown ids are ignored, and this is how StopCreatePrefab takes effect: once the entry is
    /// gone, nothing is instantiated for that load.
    /// </summary>
    private void RoomLoadCallback(UnityEngine.Object go, int assetCallbackId)
    {
        if (loadings.ContainsKey(assetCallbackId))
        {
            LoadConfig config = loadings[assetCallbackId];
            // The entry is removed before instantiating, so each load produces at most one
            // instance and one callback.
            loadings.Remove(assetCallbackId);
            GameObject result = GameObject.Instantiate(go) as GameObject;
            SetupGameObject(result);

            if (config.callback != null)
            {
                config.callback(result, config.id);
            }
        }
    }

    /// <summary>
    /// Searches loadings linearly for the caller's id and removes the entry, so a later
    /// RoomLoadCallback finds nothing. It does nothing when InstanceManager.Instance is null.
    /// </summary>
    public void StopCreatePrefab(int loadProcessId)
    {                                
        if (InstanceManager.Instance != null)
        {
            bool found = false;
            int assetId = -1;

            foreach(KeyValuePair<int, LoadConfig> item in loadings)
            {
                if (item.Value.id == loadProcessId)
                {
                    assetId = item.Key;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                loadings.Remove(assetId);
            }
        }
    }

    /// <summary>
    /// Objects without a RoomView are returned unchanged; otherwise they get a fresh RoomModel
    /// built from this data.
    /// </summary>
    private void SetupGameObject(GameObject go)
    {        
        RoomView view = go.GetComponent<RoomView>();
        if (view)
        {
            view.model = new RoomModel(this);                
        }       
    }

    public static RoomData CreateRoomData(string sku)
    {
        RoomData ret = new RoomData();
        ret.LoadSkuData(sku);
        return ret;
    }

    /// <summary>
    /// Only the SKU is written out, and the other fields are rebuilt by passing it to LoadData.
    /// </summary>
    public JSONNode ToJSON()
    {
        return new JSONData(sku);
    }

    public bool IsEmpty()
    {
        if (type == ERoomType.EMPTY)
        {
            return true;
        }

        return false;
    }

    public bool IsSpecial()
    {
        return isSpecial;
    }

    public bool UsesCloak()
    {
        return special != null && special.UsesCloak();
    }

    public int GetRoomRating()
    {
        return rating;
    }

    /// <summary>
    /// Attack drones with a positive droneDPS return that value; other attack rooms ask
    /// RulesManager for their damage. Defense rooms return the first key present, checked in the
    /// order shield, flare, stunDuration, repairRate, so a room with shield 30 and flare 5 gives
    /// 30. All other cases give 0.
    /// </summary>
    public float GetRoomPower()
    {
        if (category == ERoomCategory.ATTACK)
        {
            if (type == ERoomType.DRONE)
            {
                float drone_dps = definition.GetAsFloat("droneDPS", -1);
                if (drone_dps > 0)
                    return drone_dps;
            }

            return RulesManager.Instance.Rooms_GetDamage(definition);
        }
        else if (category == ERoomCategory.DEFENSE)
        {
            if (definition.Has(ROOM_NAME_SHIELD))
            {
                return definition.GetAsFloat(ROOM_NAME_SHIELD, 1f);
            }
            else if (definition.Has(ROOM_NAME_FLARE))
            {
                return definition.GetAsFloat(ROOM_NAME_FLARE, 1f);
            }
            else if (definition.Has("stunDuration"))
            {
                return definition.GetAsFloat("stunDuration", 1f);
            }
            else if (definition.Has("repairRate"))
            {
                return definition.GetAsFloat("repairRate", 1f);
            }                                    
        }    
        
        return 0;
    }

    /// <summary>
    /// Shield is not checked here, so shield rooms, and any non-attack room without flare, stun or
    /// repair keys, get the default defense icon.
    /// </summary>
    public string GetTypeIcon()
    {
        if (category == ERoomCategory.ATTACK)
        {
            return "icon_attack";
        }
        else if (definition.Has(ROOM_NAME_FLARE))
        {
            return "icon_flare";
        }
        else if (definition.Has("stunDuration"))
        {
            return "icon_stun";
        }
        else if (definition.Has("repairRate"))
        {
            return "icon_repair";
        }          

        return "icon_defense";
    }

    /// <summary>
    /// The price is returned as the raw definition string, or "0" when the room has no item
    /// definition.
    /// </summary>
    public string GetSellingPriceSC()
    {
        string price = "0";
        if (itemDefinition != null)
        {
            price = itemDefinition.Get("sellingPriceSC");
        }

        return price;
    }

    public bool MeetsRequierements(ShipData referenceShip)
    {
        return MeetsLevel(referenceShip) && MeetsShipType(referenceShip);
    }

    /// <summary>
    /// LoadSkuData stores 0 when tierRequirement is missing, so any ship level of 0 or more passes;
    /// the field's starting value of 1 only applies before loading.
    /// </summary>
    public bool MeetsLevel(ShipData referenceShip)
    {
        return referenceShip.level >= tierReq;
    }

    /// <summary>
    /// A null or empty requirement accepts any ship type; otherwise the strings must match exactly.
    /// </summary>
    public bool MeetsShipType(ShipData referenceShip)
    {
        if(!string.IsNullOrEmpty (shipTypeRequirement))
        {
            return shipTypeRequirement == referenceShip.type;
        }

        return true;
    }
}
