/*
 * Holds one ship's runtime state: its stats from content, hit points, repair and upgrade timers,
 * the room list and the skin and part choices. A ship is filled either from server JSON through
 * LoadData or from content through the sku and definition loaders. Each of these paths runs
 * LoadDefinition to copy the stats and rebuild the special rooms before any room list is built.
 * The rooms list keeps the primary special at index 0, then the attack slots, then the defense
 * slots; FillRoomsWithEmpties, GetValidSlots, ToJSON and the room counters all rely on that
 * layout. Update, called each frame since it reads Time.deltaTime, advances repairs and upgrades
 * against server time, and CreatePrefab or CreatePrefabAsync build the scene object from the same
 * data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

[System.Serializable]
public class ShipData
{
	/// <summary>
	/// Ship lifecycle state. GetState turns server strings only into UNKNOWN, IDLE, REPAIRING or
	/// UPGRADING; any other string gives UNKNOWN.
	/// </summary>
	public enum EState
	{
		UNKNOWN = 0,
		IDLE,
		REPAIRING,
		ANIM_SPEED_UP_REPAIRING,
		UPGRADING
	}
	
	//----------------------------------------------------------------------------
    //	CLASS ATTRIBUTES
    //----------------------------------------------------------------------------
	// STATIC
	public const int MAX_CUSTOMIZATION_PARTS = 5;
	
	/// <summary>
	/// Seconds a cached price in latestPrice stays valid. UpdateRepair and UpdateUpgrade count
	/// timeToUpdateLatestPrice down from this value with Time.deltaTime.
	/// </summary>
	private const float LATEST_PRICE_UDATE_TIME = 5f;

    //----------------------------------------------------------------------------
    //	MEMBERS
    //----------------------------------------------------------------------------
	public string sku;	// sku de la nave
	/// <summary>
	/// Every stat below is copied from this node in LoadDefinition. EndUpgrade replaces it through
	/// LoadSkuDefinition.
	/// </summary>
	public DefinitionNode shipDefinition;   //! Ship definition
    /// <summary>
    /// Filled lazily by ItemDefiniton. A null lookup result is not remembered, so the lookup runs
    /// again on the next access.
    /// </summary>
    private DefinitionNode itemDefinition;  //! Item definition (useful for set as notified)
    public string shipModel;
	public string type; 			// type compartido por varias naves
	public int level;   			// nivel de la nave
	public int currentHP;			// vida actual
	public int maxHP;   	    	// vida máxima
	public string defaultDistributionSku;
	/// <summary>
	/// LoadSpecials makes the first entry of this list the primary special.
	/// </summary>
	public string specialRoomsSkus; // Separated by ','
	
	public int maxAttackRooms;
	public int maxDefenseRooms;
	public int maxEnergy;
	public int maxDrones;
	/// <summary>
	/// HP restored per unit of server time. SetTimeToRepair divides the missing HP by it to get the
	/// repair duration, and SpeedUpRepair multiplies skipped time by it to get the HP gained.
	/// </summary>
	public float repairRate;
	public float repairCostSC;	// soft currency que cuesta reparar cada punto de vida
	public float criticalShipChance;
	
	public double startUpgradeTime; // timestamp de cuándo empezó a subir de nivel (si lo está haciendo)
	public double endUpgradingTime; // timestamp de cuándo termina de subir de nivel (si lo está haciendo)
	public string upgradeSku;		// sku a la que se hará upgrade
	public double endRepaitingTime;     // timestamp of the time when the current repairing finishes
	public double startRepairingTime;   // timestamp of the time when the current repairing starts
    public float startRepairingValue;   // Start HP value when repairing start
	public bool repairingPaused; 	// si la reparación está pausada (speed-up)
	
	public int sid;         		// instance id

	/// <summary>
	/// Starts as IDLE. LoadData and the state-changing methods assign it through CurrentState,
	/// which also clears the repair start on IDLE and resets the price cache.
	/// </summary>
	ShipData.EState currentState = ShipData.EState.IDLE;
	
	/// <summary>
	/// Asset name taken from the definition's assetName; both CreatePrefab and AssetLoading load
	/// the ship object by this name.
	/// </summary>
	string prefabName;
	/// <summary>
	/// Custom part skus indexed by part slot, always MAX_CUSTOMIZATION_PARTS long. An empty entry
	/// makes GetPartSku fall back to the default part.
	/// </summary>
	string[] shipParts;
	/// <summary>
	/// Custom skin sku. When it is empty, or tuning is disabled in config, GetSkin returns the
	/// default skin instead.
	/// </summary>
	string skin = string.Empty;
	/// <summary>
	/// The shipDefaults entry whose shipName matches this ship's. GetSkin and GetPartSku read the
	/// default skin and parts from it.
	/// </summary>
	DefinitionNode defaultTunning;

	// Extended properties
	public List<RoomData> rooms = new List<RoomData>();

    /// <summary>
    /// SaveConfig sends an update only while this is true. Every loader sets it back to false,
    /// because freshly loaded data matches its source.
    /// </summary>
    public bool updateServer;
    /// <summary>
    /// While true, Update restarts the repair window at the current server time every frame, so HP
    /// does not progress and no Repair_Start report is sent.
    /// </summary>
    bool hpIsFrozen;

	/// <summary>
	/// One cache shared by GetRepairPrice and GetUpgradePrice; -1 means nothing is cached. Because
	/// CurrentState resets it on every state change, a cached value always comes from the current
	/// state.
	/// </summary>
	int latestPrice = -1;
	float timeToUpdateLatestPrice;

    /// <summary>
    /// Keyed by special room sku. Each SpecialConfig holds a room built once in LoadSpecials and
    /// its selection chance in percent.
    /// </summary>
    public Dictionary<string, SpecialConfig> specials = new Dictionary<string, SpecialConfig>();
    string primarySpecial = string.Empty;
    #region Custom asynchronous loading
    /// <summary>
    /// Request data kept from AssetLoading until ShipLoadCallback, so the asynchronous load can
    /// restore the owner, the caller's callback and the id returned to the caller.
    /// </summary>
    private struct LoadConfig
    {
        public long owner;
        public Callback callback;
        public int id;
    }

    /// <summary>
    /// Receives the root object of the finished ship and the id that CreatePrefabAsync returned for
    /// that request.
    /// </summary>
    public delegate void Callback(GameObject ship, int callbackId);

    /// <summary>
    /// Static, so each CreatePrefabAsync call across all ShipData instances takes the next number.
    /// </summary>
    static int nextCoroutineId = 0;
    /// <summary>
    /// Keyed by the id that AssetLoader.LoadAsync returns, not by nextCoroutineId. ShipLoadCallback
    /// removes an entry when it handles it.
    /// </summary>
    Dictionary<int, LoadConfig> loadings = new Dictionary<int, LoadConfig>();
    #endregion
    #region PROPERTIES
    public string PrimarySpecial
    {
        get { return primarySpecial; }
    }
    #endregion

    //----------------------------------------------------------------------------
    //	CONSTRUCTOR
    //----------------------------------------------------------------------------
	public ShipData() 
	{
		// Filling every slot with an empty string lets GetPartSku and ToJSON treat an unset part
		// through IsNullOrEmpty and fall back to the default.
		shipParts = new string[MAX_CUSTOMIZATION_PARTS];
		for(int i = 0; i<MAX_CUSTOMIZATION_PARTS; i++)
		{
			shipParts[i] = string.Empty;
		}
	}

    //----------------------------------------------------------------------------
    //	PUBLIC METHODS - INITIALIZATION
    //----------------------------------------------------------------------------
    /*! 
     * Load ship from metagame data
     * \param _data [in] Ship player info extracted from DataBase
     */
    public void LoadData(JSONNode _data) 
	{
        // Data just read from the server has nothing pending for SaveConfig.
        updateServer = false;

		sid = _data["sid"].AsInt;
		// This must run first. It sets maxHP, which the SetHP clamp below uses, and it rebuilds
		// specials and primarySpecial, which the room list uses.
		LoadSkuDefinition((string)_data["sku"]);

        currentHP = _data["hp"].AsInt;
        // The state is set before startRepairingTime is read because the setter zeroes
        // startRepairingTime on IDLE; in the other order it would wipe the value just read.
        CurrentState = GetState((string)_data["state"]);
        Debug.Log(currentState);
        Debug.Log(currentHP);
        repairingPaused = false;

		// Scaled down by 1000, the same as startUpgradeTime below, so that it can be compared with
		// GetServerTime.
		startRepairingTime = (double)_data["startRepairingTime"].AsDouble / 1000.0;

        // Only clamps the server HP to maxHP. The state is left alone because updateState defaults
        // to false.
        SetHP(currentHP);
        switch(currentState)
		{
		   	case EState.UPGRADING:
				startUpgradeTime = (double)_data["startUpgradeTime"].AsDouble;
				startUpgradeTime /= 1000.0;
                // The end time starts equal to the start time. The duration is added only when the
                // type's ship list has an entry at position level.
                endUpgradingTime = startUpgradeTime;

                List<DefinitionNode> definitionsInGroup = DefinitionsManager.Instance.GetDefinitionsWithType("ships", shipDefinition.Get("type"));
				if (level < definitionsInGroup.Count)
				{
					// Example: a level-2 ship whose type has three definitions takes
					// definitionsInGroup[2] as upgradeSku. That entry's timeToUpgrade, or 1 if it
					// has none, becomes the duration.
					upgradeSku = definitionsInGroup[level].Get("sku");
					double timeToUpgrade = definitionsInGroup[level].GetAsDouble("timeToUpgrade", 1);
					endUpgradingTime += timeToUpgrade;
				}
				
			break;
			
			case EState.REPAIRING:
				// Passing false keeps the start time loaded from the server. The end time and the
				// current HP are then derived from that start and the current HP.
				SetTimeToRepair(false);
			break;
		}
		
		// ROOMS
		int numRooms = 0;
		rooms.Clear();
		// The primary special from the definition always goes first. The server rooms array holds
		// only the other rooms, matching ToJSON, which skips index 0.
		rooms.Add(specials[primarySpecial].room);
		JSONArray roomArray = _data["rooms"].AsArray;
		numRooms = roomArray.Count;
		for(int i = 0; i < numRooms; i++) 
		{
			JSONNode roomData = roomArray[i];
			RoomData room = new RoomData();
			room.LoadData(roomData);
			rooms.Add(room);
		}
        // Pads the missing attack and defense positions with empty rooms so that room indices line
        // up with the slots from GetValidSlots.
        FillRoomsWithEmpties();
		
        // A missing or empty skin is kept as stored; GetSkin supplies the default when the ship is
        // shown or saved.
        this.skin = (string)_data["skin"];

		JSONArray partsArray = _data["parts"].AsArray;

        DefinitionNode partDefinition = null;
        int pieceIndex = 0;
		// Parts may arrive in any order. A known part is stored at its partType minus one, so
		// partType 1 goes to slot 0, and an unknown sku keeps its array position. At most
		// MAX_CUSTOMIZATION_PARTS entries are read.
		for(int i=0; i<partsArray.Count && i<MAX_CUSTOMIZATION_PARTS; i++)
		{ 
            partDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", (string)partsArray[i]);
            if (partDefinition != null) 
            {
                pieceIndex = partDefinition.GetAsInt("partType", 0) - 1;
                shipParts[pieceIndex] = (string)partsArray[i];
            }
            else 
            {
                shipParts[i] = (string)partsArray[i]; // This is actually and error, but just in case the server sends an empty part we avoid synch problems
            }
		}
    }

    private void LoadSpecials()
    {
        // Rebuilds specials from the comma-separated list. The first sku becomes primarySpecial,
        // and every entry gets a new room with a chance of zero until UpdateSpecialChances runs. A
        // repeated sku makes Dictionary.Add throw.
        specials.Clear();
        string[] specialsSkus = specialRoomsSkus.Split(',');
        for (int i = 0; i < specialsSkus.Length; i++)
        {
            // The first special should be the primary one
            if (i == 0)
            {
                primarySpecial = specialsSkus[i];
            }

            SpecialConfig specialConfig = new SpecialConfig();
            specialConfig.room = RoomData.CreateRoomData(specialsSkus[i]);
            specialConfig.chance = 0;
            specials.Add(specialsSkus[i], specialConfig);
        }

        UpdateSpecialChances();
    }

    public RoomData RandomSpecial(float randomValue)
    {
        // Walks the specials, adding up their chances, and returns the first one whose running
        // total reaches randomValue. Example: chances 70, 15 and 15 with randomValue 80 give
        // totals of 70 and then 85, so the second entry in enumeration order is returned. A value
        // above the total of 100 returns null.
        float accumulated = 0.0f;
        foreach (KeyValuePair<string, SpecialConfig> keyItem in specials)
        {
            accumulated += keyItem.Value.chance;
            if (accumulated >= randomValue) 
            {
                return keyItem.Value.room;
            }
        }

        return null;
    }

    public RoomData GetSpecial(string sku)
    {
        // Returns null for a sku this ship does not have as a special.
        if (specials.ContainsKey(sku))
        {
            return specials[sku].room;
        }

        return null;
    }

    public int GetSpecialRoomsAmount()
    {
        return specials == null ? 0 : specials.Count;
    }

    public void UpdateSpecialChances()
    {
        // The primary special's chance comes from specialRoomChance, 100 by default. The other
        // specials share whatever is left, so all chances add up to 100.
        float primaryChance = shipDefinition.GetAsFloat("specialRoomChance", 100f);
        float secondaryChance = 0f;
        // Kept as a float so that the division below is not an integer division. Example: a
        // primary of 70 with three specials leaves two secondaries at (100 - 70) / 2 = 15 each.
        float secondariesNumber = specials.Count - 1;
        if (secondariesNumber > 0)
        {
            secondaryChance = (100f - primaryChance) / secondariesNumber;
        }
        else
        {
            // With a single special there is nothing to share, so it gets the full 100 whatever
            // the definition says.
            primaryChance = 100f;
        }
        
        foreach (KeyValuePair<string, SpecialConfig> keyItem in specials)
        {
            if (keyItem.Key == primarySpecial)
            {
                keyItem.Value.chance = primaryChance;
            }
            else 
            {
                keyItem.Value.chance = secondaryChance;
            }
        }
    }

    public EState GetState(string _stateStr) 
	{
    	// Any string not listed, including null, stays UNKNOWN.
    	EState state = EState.UNKNOWN;
    	switch (_stateStr)
    	{
    		case "IDLE":
    			state = EState.IDLE;
    			break;
    		case "REPAIRING":
    			state = EState.REPAIRING;	
    		break;
    		case "UPGRADING":
    			state = EState.UPGRADING;
    		break;
    	}

        return state;
    }

    public EState CurrentState
    {
    	get { return currentState; }
    	set
    	{
            // Only IDLE clears startRepairingTime. Every state change resets the price cache, so
            // the next price request is computed under the new state.
            currentState = value;
            switch (value)
            {
                case EState.IDLE:
                    startRepairingTime = 0;
                    break;
            }
			ResetLatestPrice();
		}
    }

    /*! 
     * Load ship from sku
     * \param _sku [in] Ship sku
     */
    public void LoadDataFromSku(string _sku, bool loadDefaultRooms = true) 
	{
        updateServer = false;

		sku = _sku;
		
		// load specific values
		shipDefinition = DefinitionsManager.Instance.GetDefinition(sku);
        if (shipDefinition == null)
        {
            Debug.LogError("This SKU doesn't exists: " + sku);
        }
        LoadDataFromDefinition(shipDefinition, loadDefaultRooms);
    }

    /*!
     * Load ship from sku and configures base stats
     * \param definition [in] Ship definition
     * \param loadDefaultRooms [in] Define if ship should load default distribution
     */
    public void LoadDataFromDefinition(DefinitionNode definition, bool loadDefaultRooms = true)
    {
        updateServer = false;
        
        // The sku is read back from the node, so it always matches the definition that is loaded.
        sku = definition.Get("sku");
        LoadDefinition(definition);
		// A ship built from content starts at full health.
		currentHP = maxHP;
		
        if (loadDefaultRooms)
        {
            // Reads defaultDistribution from shipDefinition, which LoadDefinition has just set to
            // the given definition.
            LoadDistributionSku(shipDefinition.Get("defaultDistribution"));
        }
    }

	/*! 
     * Loads ship from sku
     * \param _sku [in] Ship sku
     */
    public void LoadSkuDefinition(string _sku) 
	{
		// load base values
		sku = _sku;
        shipDefinition = DefinitionsManager.Instance.GetDefinition(sku);
        if (shipDefinition == null)
        {
            Debug.LogError("This SKU doesn't exists: " + sku);
        }
		LoadDefinition(shipDefinition);
    }

    /*!
     * Loads ship configuration from a definition node
     * \param definition [in] Ship definition loaded from content
     */
    private void LoadDefinition(DefinitionNode definition)
    {
        // The field is set again here so that LoadDataFromDefinition, which passes its node
        // directly, gets the same state as the sku loaders.
        shipDefinition = definition;
        shipModel = shipDefinition.Get("tidName");
        type = shipDefinition.Get("type");
        level = shipDefinition.GetAsInt("levelId", 0);
        maxHP = shipDefinition.GetAsInt("HP", 0);
        maxEnergy = shipDefinition.GetAsInt("maxEnergy", 0);
        maxDrones = shipDefinition.GetAsInt("maxDrones", 0);
        repairRate = shipDefinition.GetAsFloat("repairRate", 1);
        repairCostSC = shipDefinition.GetAsFloat("repairCostSC", 1);
        maxAttackRooms = shipDefinition.GetAsInt("maxAttackRooms", 0);
        maxDefenseRooms = shipDefinition.GetAsInt("maxDefenseRooms", 0);
        criticalShipChance = shipDefinition.GetAsFloat("criticalShipChance", 1);
        defaultDistributionSku = shipDefinition.Get("defaultDistribution");
        specialRoomsSkus = shipDefinition.Get("specialRoomSku");

        prefabName = shipDefinition.Get("assetName");

        // Finds the shipDefaults entry by the ship's shipName, so ships that share a shipName
        // share their default skin and parts.
        defaultTunning = DefinitionsManager.Instance.GetDefinitionByVariable("shipDefaults", "shipName", shipDefinition.Get("shipName"));

        // Loading special rooms
        LoadSpecials();
    }

    /*!
     * Loads ship distribution with distribution sku
     * \param distributionSku [in] Distribution definition sku
     */
    public void LoadDistributionSku(string distributionSku)
    {
        // extrayendo la distribución para este sku
        DefinitionNode distributionDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("distributions", distributionSku);
        if (distributionDefinition != null)
        {
            // The distribution node's own defaultDistribution field holds the comma-separated room
            // skus. Empty rooms are added only after they are loaded.
            LoadDistribution(distributionDefinition.Get("defaultDistribution"));
            FillRoomsWithEmpties();
        }
        else
        {
            Debug.LogError("Distribution " + distributionSku + " not found");
        }
    }

    /*!
     * Loads ship distribution with distribution string
     * \param distribution [in] Distribution string list to load into the ship
     */
    public bool LoadDistribution(string distribution)
    {
        // extrayendo la distribución para este sku
        RoomData data;
        // Each sku in the list becomes one room, placed after the special at index 0.
        string[] roomSkus = distribution.Split(','); 
        int numRooms = roomSkus.Length;

        // Clear all rooms and add specials room
        rooms.Clear();
        // The list is cleared first, so any earlier distribution is dropped before the special is
        // put back at index 0.
        rooms.Add(specials[primarySpecial].room);

        // load all data from rooms in ship
        for (int i = 0; i < numRooms; i++) 
        {
            string roomSku = roomSkus[i];
            data = new RoomData();
            data.LoadSkuData(roomSku);
            rooms.Add(data);
        }

        // The rooms stay loaded even when the check fails; the caller only receives the result.
        return CheckCurrentRoomDistribution();
	}
	
	public static ShipData GetShipDataBySku(string _shipSku)
	{
		ShipData returnValue = null;
		// Looks in ships first and then in enemyShips. For an enemy ship, RulesManager supplies
		// the real ship sku and the distribution sku from the enemy node.
		DefinitionNode definitionNode = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", _shipSku);
		string distributionSku = null;
		if (definitionNode == null) {
			definitionNode = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", _shipSku);
			if (definitionNode != null) {
				_shipSku = RulesManager.Instance.GetEnemyShipShipSku(definitionNode);
				distributionSku = RulesManager.Instance.GetEnemyShipDefaultDistributionSku(definitionNode);
			}
		} else {
			distributionSku = definitionNode.Get("defaultDistribution");
		}
		
		if (definitionNode == null) {
			Debug.LogError("No ship defined in content for sku <" + _shipSku + ">.");
		}else{
			returnValue = new ShipData();
			// The default rooms load only when no distribution sku was found. Otherwise the
			// explicit distribution replaces them on the next line.
			returnValue.LoadDataFromSku(_shipSku, distributionSku == null); 	
			if(distributionSku!=null)
				returnValue.LoadDistributionSku(distributionSku);

			// The skin and parts come from the node that was found, so an enemy ship uses the
			// defaults from its enemyShips entry rather than from its base ship.
			returnValue.skin = definitionNode.Get("defaultSkin");
			for (int i=0; i<MAX_CUSTOMIZATION_PARTS; i++){
				returnValue.shipParts[i] = definitionNode.Get("defaultPart"+ (i+1));
			}
		}

		return returnValue;
	}
	
	// Comprueba que esta nave tiene un número de salas correcto
	public bool CheckCurrentRoomDistribution() 
	{
        int numRooms = rooms.Count;
        int numAttackRooms = 0;
		int numDefenseRooms = 0;

        // comprobación de número de atacantes y defensores
		for(int i = 1; i<numRooms; i++) 
		{
			// Counting starts at index 1, skipping the special. Only ATTACK and DEFENSE rooms are
			// counted, and each count must not exceed its maximum; example: three attack rooms
			// with maxAttackRooms 2 fail.
			switch(rooms[i].category)
			{
			case RoomData.ERoomCategory.ATTACK:
				numAttackRooms++;
				break;
			case RoomData.ERoomCategory.DEFENSE:
				numDefenseRooms++;
				break;
			}
		}
		
		if (numAttackRooms <= maxAttackRooms && numDefenseRooms <= maxDefenseRooms)
		{
			return true;
		}
		
		return false;
	}

    #region UPKEEP
    /*! 
     * Main update
     */
	public void Update() 
	{
		switch (currentState)
		{
			case EState.REPAIRING:
                // Zeroing the start and calling SetHP with updateState restarts the repair window
                // at the current server time. SetTimeToRepair then computes zero progress, so HP
                // stays where it is each frame.
                if (hpIsFrozen)
                {
                    startRepairingTime = 0; // invalid time
                    SetHP(currentHP, true);
                }
                else
                {
                    UpdateRepair();
                }
				break;
			
			case EState.UPGRADING:
                UpdateUpgrade();
				break;
		}
	}

    /*! 
     * Main update for Repair 
     */
	public void UpdateRepair()
	{
		// While paused, neither the HP nor the price-cache timer advances.
		if (!repairingPaused)		// si la reparación no está pausada, actualizamos la vida
		{
            timeToUpdateLatestPrice -= Time.deltaTime;
            if (timeToUpdateLatestPrice <= 0)
            {
                ResetLatestPrice();
            }

			UpdateHpWhenRepairing();
						
			if (currentHP >= maxHP )
			{
                // The report is sent before the state changes, because setting IDLE zeroes
                // startRepairingTime, which the report includes.
                Debug_RepairEnd("Time");
                CurrentState = EState.IDLE;    
                // A repair that finishes on time costs nothing, so the server is told through a
                // soft-currency transaction of zero.
                Transaction serverReward = Transaction.GetSoftCurrencyTransaction((long)0);
                InstanceManager.RequestNetwork.RepairShip(sid, currentHP, 0, serverReward);
							
				// Dispatch event for Hangar
				ShipRepaired evShipRepaired = new ShipRepaired();
				evShipRepaired.ship = this;
				EventManager.Instance.DispatchEvent(evShipRepaired);
                InstanceManager.FastNotificationsManager.Launch_ShipStatus_Repaired (sku);
            }				
		}
	}

    public void Debug_RepairEnd (string _reason) 
    {
        // Sends the repair times, the current server time and the ship's ids to the server's debug
        // action, all as strings.
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["startRepairingTime"] = "" + startRepairingTime;
        parameters["endRepaitingTime"] = "" + endRepaitingTime;
        parameters["currentServerTime"] = "" + InstanceManager.RequestNetwork.GetServerTime();
        parameters["sid"] = "" + this.sid;
        parameters["sku"] = this.sku + "";
        parameters["reason"] = _reason;
        InstanceManager.RequestNetwork.DebugAction("Repair_End", parameters);
    }

    /// <summary>
    /// Sets the new Health Point value when repairing
    /// </summary>
    private void UpdateHpWhenRepairing()
    {
        // New HP is interpolated between the HP at repair start and maxHP. Example: a start of 40,
        // maxHP 100 and a delta of 0.5 give 40 + 60 × 0.5 = 70, cut to an int.
        double delta = GetRepairDelta();
        currentHP = (int)(startRepairingValue + (maxHP - startRepairingValue) *  delta);
        // Delta has no upper bound, so once the end time is reached HP is set to exactly maxHP.
        if (delta >= 1) 
        {
            currentHP = maxHP;
        }
    }

    /// <summary>
    /// Gets the delta of progress for this repairing
    /// </summary>
    public double GetRepairDelta()
    {
        double delta = 0.0f;
        // The progress is 1 minus the fraction of the window still left. Example: start 100, end
        // 200 and server time 150 give 1 − 50/100 = 0.5. A window of zero or less gives 0, and
        // values below 0 are raised to 0.
        double duration = (endRepaitingTime - startRepairingTime);
        if (duration > 0)
        {
            delta = (endRepaitingTime - InstanceManager.RequestNetwork.GetServerTime()) / duration;
            delta = 1 - delta;
        }

        if (delta < 0)
        {
            delta = 0;
        }

        return delta;
    }

    /*! 
     * Main update for Upgrade 
     */
    public void UpdateUpgrade()
	{
        // The price cache counts down only while an upgrade is being updated, so GetUpgradePrice
        // recomputes at most every LATEST_PRICE_UDATE_TIME seconds.
        timeToUpdateLatestPrice -= Time.deltaTime;
        if (timeToUpdateLatestPrice <= 0)
        {
            ResetLatestPrice();
        }

        // Once server time reaches the end, the completion is reported to metrics and the server,
        // then EndUpgrade swaps in the new definition.
        if (InstanceManager.RequestNetwork.GetServerTime() >= endUpgradingTime)
        {
            InstanceManager.MetricsManager.tutorialFunnel.Notify_CompleteUpgrade(false);
            // Persist the action
            InstanceManager.RequestNetwork.DoneUpgradeShip(sid, null);
			EndUpgrade();
        }
    }

    /// <summary>
    /// Gets the delta of progress for this upgrade
    /// </summary>
    public double GetUpgradeDelta()
    {
        double delta = 0.0f;
        // Same formula as GetRepairDelta, applied to the upgrade window.
        double duration = (endUpgradingTime - startUpgradeTime);
        if (duration > 0)
        {
            delta = (endUpgradingTime - InstanceManager.RequestNetwork.GetServerTime()) / duration;
            delta = 1 - delta;
        }

        if (delta < 0)
        {
            delta = 0;
        }

        return delta;
    }

	/*!
	 * Calculate the price of the upgrade and return the current (If the last one hasn't expired)
	 * \return Cost of the upgrade
	 */
    public int GetUpgradePrice()
    {
        // The cached value is refreshed when it is missing or has expired, then kept for
        // LATEST_PRICE_UDATE_TIME seconds. GetRepairPrice reads the same cache.
        if (NeedsToUpdateLatestPrice())
        {
            latestPrice = GetInstantUpgradePrice();
            timeToUpdateLatestPrice = LATEST_PRICE_UDATE_TIME;
        }
        return latestPrice;
    }

	/*!
	 * Calculate the price of the upgrade and return it
	 * \return Cost of the upgrade
	 */
    private int GetInstantUpgradePrice()
    {
		// The remaining time for the current state is cut down to whole units and turned into a
		// premium-currency price by RulesManager.
		long pcCost = (long)GetTimeToChageState();
        return RulesManager.Instance.TimeToPC(pcCost);
    }
#endregion

	/*!
	 * Creates all the ship with assets loaded
	 * \param _owner [in] gameObject owner identifier
	 * \return ship created
	 */
	public GameObject CreatePrefab(long _owner) {
		// Loads and instantiates the asset at once. ShipSetup then builds every room, the skin and
		// the parts in the same call.
		GameObject prefab = InstanceManager.AssetLoader.Load(prefabName) as GameObject;
        GameObject obj = (GameObject)GameObject.Instantiate(prefab);
		ShipView shipView = obj.GetComponentInChildren<ShipView>();
		shipView.model = new ShipModel(this);
        shipView.model.owner = _owner;
        ShipSetup(shipView, _owner);
		
		return obj;
	}

    #region Async asset loading
    /*! 
     * Load all the Room assets in an asynchronous way
     * \param _owner [in] gameObject owner identifier
     * \param _callback [in] Function called when the object is created
     */
    public int CreatePrefabAsync(long _owner, Callback _callback)
    {
        // The caller gets the counter value, which is later handed to its callback. The asset
        // request itself is tracked under the loader's own id.
        int id = nextCoroutineId;
        AssetLoading(_owner, _callback, nextCoroutineId);
        nextCoroutineId++;
        return id;
    }

    private IEnumerator FakeLoadCoroutine(long owner, Callback _callback, int id)
    {
        // Waits one frame, then builds the ship synchronously and reports it under the given id.
        yield return null;
        GameObject ship = CreatePrefab(owner);
        if (_callback != null) _callback.Invoke(ship, id);
    }

    private void AssetLoading(long _owner, Callback _callback, int _id) 
    {
        // The loader's id keys the pending request so that ShipLoadCallback can recover the owner,
        // the callback and the caller's id.
        int aId = InstanceManager.AssetLoader.LoadAsync(prefabName, ShipLoadCallback);
        LoadConfig config = new LoadConfig();
        config.owner = _owner;
        config.callback = _callback;
        config.id = _id;

        loadings.Add(aId, config);
    }

    private void ShipLoadCallback(Object go, int loadingId)
    {
        // An id that is not pending is ignored. Removing the entry first means a second callback
        // for the same id does nothing.
        if (loadings.ContainsKey(loadingId))
        {
            LoadConfig config = loadings[loadingId];
            loadings.Remove(loadingId);

            GameObject obj = Object.Instantiate(go) as GameObject;
            ShipView shipView = obj.GetComponentInChildren<ShipView>();
            // The object stays inactive until ShipSetup finds every room, the skin and the parts
            // loaded, and then activates it.
            obj.SetActive(false);
            shipView.model = new ShipModel(this);
            shipView.model.owner = config.owner;
            ShipSetup(shipView, config.owner, true, config.callback, config.id);
        }
    }

    #endregion

    /*! 
     * Common part of asset loading...
     * \param shipView [in] View created
     * \param _owner [in] gameObject owner identifier
	 * \param useAsyncLoading [in] had the shipview be loaded async
	 * \param _callback [in] Callback to notify it finished (only in async loading)
	 * \param id [in] Id to notify which ship (only in async loading)
	 */
    public void ShipSetup(ShipView shipView, long _owner, bool useAsyncLoading = false, Callback _callback = null, int id = -1)
    {
		// Rooms, skin and parts all read the ship data through the view model, which points at
		// this instance.
		shipView.model.shipData = this;
		
        int numRooms = rooms.Count;
        for (int i = 0; i < numRooms; i++) 
		{
            RoomData data = rooms[i];
            // Each room reports back separately. When the room list is empty, only the skin and
            // part loads can complete the setup.
            if (useAsyncLoading) {
                data.CreatePrefabAsync
                (
                    (room, callbackId) => 
                    { 
                        // Unity's bool check on the view is false once it has been destroyed, so a
                        // load that finishes after the ship is gone does nothing.
                        if (shipView) 
                        {  
                            SetupRoom(room, shipView);
                            if (CheckSetupFinished(shipView)) 
                            {
                                shipView.transform.parent.gameObject.SetActive(true); 
                                if (_callback != null) // Not necessary if, just to be sure
                                {
                                    _callback(shipView.transform.root.gameObject, id);
                                    // All lambdas in this call capture the same _callback
                                    // variable. Clearing it here makes later completions skip the
                                    // call, so the callback runs only once.
                                    _callback = null;
                                }
                            }
                        }
                    }
                );
            }
            else {
                // In the synchronous path, each room is built and placed in order before the skin
                // and parts are loaded.
                GameObject room = data.CreatePrefab();
                SetupRoom(room, shipView);
            }
		}

        if (!useAsyncLoading)
        {
            shipView.LoadSkin(GetSkin());

            for (int pieceIndex = 0; pieceIndex < MAX_CUSTOMIZATION_PARTS; pieceIndex++)
            {
				// Parts locked at the current level are skipped, and so are slots with neither a
				// custom nor a default part.
				if (ShouldShowPiece(pieceIndex)) {
					string partSku = GetPartSku(pieceIndex);
					if (!string.IsNullOrEmpty(partSku))
					{
						shipView.LoadPart(pieceIndex, partSku);
					}
				}
            }
        }
        else
        {
            // The skin and each part start as separate coroutines. Whichever finishes last, after
            // the rooms, finds CheckSetupFinished true and activates the ship.
            InstanceManager.Instance.StartCoroutine(shipView.LoadSkinAsync(GetSkin(), 
                (ship) => 
                { 
                    if (shipView && CheckSetupFinished(shipView)) 
                    {
                        shipView.transform.parent.gameObject.SetActive(true); 
                        if (_callback != null) // Not necessary if, just to be sure
                        {
                            _callback(shipView.transform.root.gameObject, id);
                            _callback = null;
                        }
                    }
               })); 

            for (int pieceIndex = 0; pieceIndex < MAX_CUSTOMIZATION_PARTS; pieceIndex++)
            {
                if (ShouldShowPiece(pieceIndex))
                {
                    string partSku = GetPartSku(pieceIndex);
                    if (!string.IsNullOrEmpty(partSku))
                    {
                        InstanceManager.Instance.StartCoroutine(
                            shipView.LoadPartAsync(pieceIndex, partSku, 
                                (part) => { if (shipView && CheckSetupFinished(shipView)) 
                                                { 
                                                    shipView.transform.parent.gameObject.SetActive(true); 
                                                    if (_callback != null) // Not necessary if, just to be sure
                                                    {
                                                        _callback(shipView.transform.root.gameObject, id);
                                                        _callback = null;
                                                    }
                                                }
                                            }));
                    }
                }
            }   
        }
		
		// The price is recomputed on the next request after the ship is built.
		ResetLatestPrice();
	}

    #region Skin/Parts
	/*!
	 * Return the skin, default if it's not initialized
	 */
	public string GetSkin() 
	{
		string skn_a = skin;
        // Falls back to the default skin when no custom skin is set or tuning is disabled in
        // config. Without a default node, the result is an empty string.
        if (string.IsNullOrEmpty(skn_a) || !InstanceManager.Config.UseTunning())
		{
			skn_a = string.Empty;
			if(defaultTunning != null){
				skn_a = defaultTunning.Get("defaultSkin");
			}
		}
		return skn_a;
	}

    public void SetSkin(string _skin)
    {
        skin = _skin;
    }

	/*!
	 * Return the part sku, default if it's not initialized
	 * \param index [in] Part index
	 */
	public string GetPartSku(int index) 
	{
		string pSku_a = string.Empty;
        // A part that is locked at the current level gives an empty string, even when a custom
        // part is stored.
        if (ShouldShowPiece(index))
		{
			// Uses the default part for slot index + 1 when the slot is out of range, empty, or
			// tuning is disabled.
			if (shipParts.Length <= index || string.IsNullOrEmpty(shipParts[index]) || !InstanceManager.Config.UseTunning())
			{
				pSku_a = string.Empty;
				if(defaultTunning != null){
					pSku_a = defaultTunning.Get("defaultPart"+ (index + 1));
				}
			}else{
				pSku_a = shipParts[index];
			}
		}
		return pSku_a;
	}

	/*!
	 * Set a custom part depending of the index
	 * \param index [in] Part index
	 * \param sku [in] Part sku
	 */
	public void SetPartSku(int index, string sku) 
	{
		shipParts[index] = sku;
	}

    /*!
     * \param pieceIndex Indicates which piece it is: 0 is back, 1 front, 2 side, 3 corners, 4 thrusters
     */
    public bool ShouldShowPiece(int pieceIndex)
    {
        // Indices outside 0 to MAX_CUSTOMIZATION_PARTS - 1 are never shown.
        if (pieceIndex < 0 || pieceIndex >= MAX_CUSTOMIZATION_PARTS) return false;

        int shipLevel = level;
        // Example: a level-3 ship shows only piece 0, which needs level 2; while it is upgrading
        // it counts as level 4, so it also shows piece 1.
        if (currentState == EState.UPGRADING) { shipLevel++; } // If the ship is upgrading, we should show the pieces of the next level
        return shipLevel >= GetLevelNecessaryForIndexPiece(pieceIndex);
    }

    public int GetLevelNecessaryForIndexPiece(int pieceIndex)
    {
        // Pieces unlock every two levels: index 0 at level 2, then 4, 6, 8 and 10 for index 4.
        return 2 + (pieceIndex * 2);
    }

    // PRIVATE METHODS

    /*! 
     * Configure a room
     * \param room [in] GameObject Room to configure
     * \param shipView [in] View linked to the room
     */
	private void SetupRoom(GameObject room, ShipView shipView)
	{
        // The room's index is taken from the data held by the view model, which ShipSetup has set
        // to this instance.
        ShipData ship = shipView.model.shipData;
		
        RoomView roomView = room.GetComponent<RoomView>();
        // Room was disabled, so the collider is created and started too, as they don't interact with Unity 
        // This lead to weird collider creation errors, so we are endabling it now
        room.GetComponent<Collider>().enabled = true;
        roomView.model.parentShip = shipView.model;
        roomView.model.owner = shipView.model.owner;

		// Look for the index in the ship
		int numrooms = ship.rooms.Count;
		// The room is matched by reference, so the same RoomData object must be in both the rooms
		// list and the room view.
		for(int k = 0; k < numrooms; k++)
		{
			if (ship.rooms[k] == roomView.model.roomData)
			{
				roomView.model.roomId = k;
				break;
			}
		}

        // Pads the model's room list with nulls, so that rooms finishing out of order can still be
        // stored at their own index.
        while (roomView.model.roomId >= shipView.model.rooms.Count)
        {
            shipView.model.rooms.Add(null);
        }
        shipView.model.rooms[roomView.model.roomId] = roomView.model;
		
        List<SlotView> validSlots = GetValidSlots(shipView);
		
		// Adding to its world position
        if (roomView.model.roomId < validSlots.Count && validSlots[roomView.model.roomId] != null)
		{
            // The slot at the same index receives the room. This works because GetValidSlots
            // orders the slots in the same special, attack, defense layout as the rooms list.
            validSlots[roomView.model.roomId].SetRoom(roomView);
            validSlots[roomView.model.roomId].SetParentShip(shipView);
		}
        else if (roomView.model.roomId >= validSlots.Count)
        {
            // A slot entry that is null leaves the room unplaced without logging; only an index
            // past the end of the list logs.
            Debug.LogError("[BUG] Room index is bigger that ship slots for ship: " + ship.sku);
        }
	}

	List<SlotView> GetValidSlots(ShipView shipView)
	{
		// Builds the slot list in room order: the first SPECIAL slot, then up to maxAttackRooms
		// ATTACK slots and up to maxDefenseRooms DEFENSE slots, each in the view's slot order.
		// When the view has too few slots, the list is shorter and an error is logged.
		List<SlotView> validSlots = new List<SlotView>();
		ShipData ship = shipView.model.shipData;

		// Only the first special slot
		foreach (SlotView slot in shipView.slots)
		{
			if (slot.slotType == SlotView.ESlotType.SPECIAL)
			{
				validSlots.Add(slot);
				break;
			}
		}

		int numAttackSlots = 0;
		foreach (SlotView slot in shipView.slots)
		{
			if (slot.slotType == SlotView.ESlotType.ATTACK)
			{
				validSlots.Add(slot);
				numAttackSlots++;
				if (numAttackSlots >= ship.maxAttackRooms)
				{
					break;
				}
			}
		}
		if (numAttackSlots < ship.maxAttackRooms)
		{
			Debug.LogError("Ship view doesn't have enough attack slots");
		}

		int numDefenseSlots = 0;
		foreach (SlotView slot in shipView.slots)
		{
			if (slot.slotType == SlotView.ESlotType.DEFENSE)
			{
				validSlots.Add(slot);
				numDefenseSlots++;
				if (numDefenseSlots >= ship.maxDefenseRooms)
				{
					break;
				}
			}
		}
		if (numDefenseSlots < ship.maxDefenseRooms)
		{
			Debug.LogError("Ship view doesn't have enough defense slots");
		}

		return validSlots;
	}

    /*! 
     * Check if the visualization has been built
     * \param shipView [in] View built
     * \return successful setup or not
     */
    private static bool CheckSetupFinished(ShipView shipView)
    {
        // The setup counts as finished only when every room in the data is shown in some slot, and
        // the skin and all parts report loaded. Each room is checked against every slot in turn.
        ShipModel localModel = shipView.model;

        // Check that the rooms are visible
        int numRooms = localModel.shipData.rooms.Count;
        for (int i = 0; i < numRooms; i++)
        {
            RoomData room = localModel.shipData.rooms[i];

            bool roomFound = false;
            int numSlots = shipView.slots.Count;
            for (int j = 0; j < numSlots && !roomFound; j++)
            {
                SlotView slot = shipView.slots[j];
                if (slot.roomView != null && slot.roomView.model.roomData == room)
                {
                    roomFound = true;
                }
            }

            // Not all rooms has been loaded
            if (!roomFound)
            {
                return false;
            }
        }
        // The rest of the model has been loaded (aka pieces...)
        return shipView.IsSkinLoaded() && shipView.AllPartsLoaded();
    }
    #endregion
	
	public JSONNode ToJSON() 
	{
		// sid is written as a number, while hp is written as a string.
		JSONNode jsonRet = new JSONClass();
		jsonRet.Add("sid", new JSONData(sid));
		jsonRet.Add("sku", sku);
		jsonRet.Add("hp", currentHP.ToString());
		// Written through GetSkin, so the default skin is saved when no custom skin is set or
		// tuning is disabled.
		jsonRet.Add ("skin", GetSkin());
		
		JSONArray roomArray = new JSONArray();
        int numRooms = rooms.Count;
		// Starts at 1, leaving out the special, which LoadData rebuilds from the definition.
		for (int i = 1; i < numRooms; i++)
		{
			roomArray.Add(rooms[i].ToJSON());
		}
		jsonRet.Add("rooms", roomArray);
		
		JSONArray partArray = new JSONArray();
        string partSku = null;
		// Empty parts are left out, so array positions do not match part slots; LoadData maps each
		// part back to its slot through partType.
		for (int i = 0; i < shipParts.Length; i++) {
			partSku = GetPartSku(i);
			if (!string.IsNullOrEmpty (partSku)) {
				partArray.Add(partSku);
			}
		}
		jsonRet.Add("parts", partArray);
		
		return jsonRet;
	}

	public void SaveConfig () { 
		// Sends the JSON of the user's current ship only when this instance's flag is set, then
		// clears the flag so repeated calls send nothing more.
		if (updateServer) { 
            InstanceManager.RequestNetwork.UpdateShip(InstanceManager.MyUserData.currentShip.ToJSON().ToString());
            updateServer = false;
        }
	}

    public int GetMaxHP()
    {
        return this.maxHP;
    }

    public int GetSellingPrice() {
        // Adds the definition's selling price to that of every room in the list, including the
        // special at index 0 and any empties.
        int value = shipDefinition.GetAsInt("sellingPrice", 0);

		foreach(RoomData room in rooms)
		{
	        value += room.definition.GetAsInt("sellingPrice", 0);
		}
		
		return value;
    }

    #region REPAIR

    public bool NeedsToUpdateLatestPrice()
    {
        // The cache counts as stale when it holds the -1 marker or its timer has run out.
        return latestPrice == -1 || timeToUpdateLatestPrice <= 0;
    }

    public void ResetLatestPrice()
    {
        // Marks the cache stale now; the next price request recomputes it.
        latestPrice = -1;
        timeToUpdateLatestPrice = 0;
    }

    private int GetInstantRepairPrice()
    {
        int repairPrice = 0;

        // Only a repairing ship has a repair price; any other state gives 0.
        if (currentState == EState.REPAIRING)
        {
            repairPrice = GetRepairPrice(currentHP);
        }
        return repairPrice;
    }

    public int GetRepairPrice()
    {
        // Shares latestPrice with GetUpgradePrice, refreshing it at most every
        // LATEST_PRICE_UDATE_TIME seconds.
        if (NeedsToUpdateLatestPrice())
        {
            latestPrice = GetInstantRepairPrice();
            timeToUpdateLatestPrice = LATEST_PRICE_UDATE_TIME;
        }
        return latestPrice;
    }

    public int GetRepairPrice(int HPtoCalculate)
    {
    	int repairPrice = 0;
        // The missing HP is multiplied by the cost per point and rounded up. Example: 25 missing
        // HP at a repairCostSC of 1.5 gives 37.5, which becomes 38.
        float missingHP = (float)(GetMaxHP() - HPtoCalculate);

		float totalCost = (missingHP * repairCostSC);
		
		// Redondeamos a la alza
		repairPrice = Mathf.CeilToInt(totalCost);

        return repairPrice;
    }
            
    public bool IsRepairing()
    {
        return (currentState == EState.REPAIRING);
    }

    public double GetTimeToChageState()
    {
		double timeToChangeState = 0.0;
        switch( currentState )
        {
            case ShipData.EState.REPAIRING:
                // The missing HP is divided by the rate as a float. Example: 60 missing at a rate
                // of 2 gives 30. An IDLE or UNKNOWN ship gives 0, and negative results are raised
                // to 0.
                timeToChangeState = (maxHP - currentHP) / repairRate;
                break;

            case ShipData.EState.UPGRADING:
                timeToChangeState = endUpgradingTime - InstanceManager.RequestNetwork.GetServerTime();
                break;	
        }

		if (timeToChangeState < 0)
		{
			timeToChangeState = 0;
		}

		return timeToChangeState;
    }

    public string GetTimeStrToChangeState()
    {
        double time = GetTimeToChageState();
        // The remaining time is passed to MyUtils.formatTime as a float.
        return MyUtils.formatTime((float)time, 3, false);
    }

    public void SetHP(int hp_, bool updateState = false)
    {
        // Only the top is clamped; values below zero are stored as given.
        if (hp_ > maxHP)
        {
            hp_ = maxHP;
        }
        currentHP = hp_;

        if (updateState)
        {
            UpdateStateAccordingToHP();
        }
    }

    private void UpdateStateAccordingToHP()
    {
		// During an upgrade the HP never changes the state. Otherwise, missing HP starts a repair
		// from now and full HP sets the ship to IDLE.
		if (currentState != EState.UPGRADING)
		{
			if (currentHP < maxHP)
			{
				ResetLatestPrice(); 
				CurrentState = ShipData.EState.REPAIRING;
				SetTimeToRepair();
			}
			else
			{
				CurrentState = ShipData.EState.IDLE;
			}
		}
    }

    public void SetHpIsFrozen(bool value)
    {
        // Zeroing the start time makes the next repair window start afresh, whether the freeze is
        // being turned on or off.
        startRepairingTime = 0;
        hpIsFrozen = value;
    }

    public void SetStartRepairingTime(double value)
    {
        // Setting the server time
        startRepairingTime = value;
        // Uses the given start time instead of the current server time, then recomputes the end
        // time and current HP from it.
        SetTimeToRepair(false);
    }

    private void SetTimeToRepair(bool _calculateStartRepairingTime = true)
    {
		// When true, the repair starts now; LoadData and SetStartRepairingTime pass false to keep
		// a start time set elsewhere.
		if (_calculateStartRepairingTime) {
			startRepairingTime = InstanceManager.RequestNetwork.GetServerTime();
		}
        
        // The window runs from the current HP to maxHP. Example: 40 of 100 HP at a rate of 2 gives
        // 30, so the end time is the start plus 30.
        startRepairingValue = currentHP;
        float timeToRepair = (maxHP - currentHP) / repairRate;
        
        endRepaitingTime = startRepairingTime + timeToRepair;

        // The Repair_Start report is skipped while HP is frozen, since Update restarts the window
        // every frame in that case.
        if (!hpIsFrozen)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["startRepairingTime"] = "" + startRepairingTime;
            parameters["endRepaitingTime"] = "" + endRepaitingTime;
            parameters["duration"] = "" + timeToRepair;
            parameters["sid"] = "" + this.sid;
            parameters["sku"] = this.sku + "";
            parameters["currentHP"] = "" + currentHP;
            parameters["maxHP"] = "" + maxHP;
            InstanceManager.RequestNetwork.DebugAction("Repair_Start", parameters);	
        }

        // Sets the HP for the new window right away, and the local repair notification is
        // scheduled for its full duration.
        UpdateHpWhenRepairing();
        NotificationsManager.Instance.SetShipRepairNotification(sku, timeToRepair);
    }
    #endregion
    #region UPGRADE
    /// <summary>
    /// Speeds up the current repair
    /// </summary>
    /// <param name="_timeToSpeedUp">Seconds to speed up</param>
    public void SpeedUpRepair(long _timeToSpeedUp, Transaction _transaction)
    {
		int previousHP = currentHP;
		// The HP gained is the skipped time multiplied by the rate, rounded up. Example: 10 at a
		// rate of 1.5 gives 15 HP, and the total is then capped at maxHP.
		int hpPerTime = Mathf.CeilToInt((_timeToSpeedUp * repairRate));
		
        currentHP += hpPerTime;
        if (currentHP > maxHP)
            currentHP = maxHP;

        // Recalculating reparing time with the new hp
        SetTimeToRepair();

        // The server gets both the HP before and after the speed-up. The transaction is performed
        // only after the request, and only when one is given.
        InstanceManager.RequestNetwork.SpeedUpRepairShip(sid, _timeToSpeedUp, previousHP, currentHP, _transaction);

		if (_transaction != null) {
			_transaction.Perform(true);
		}
    }
			
	/*! 
	 * Full repair
	 */
	public void Repair()
	{
		// Finishes the repair locally and clears its notification; no request is sent to the
		// server here.
		currentHP = maxHP;
		CurrentState = ShipData.EState.IDLE;

        NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_SHIP_REPAIR", sku);
	}

    /*! 
     * Start upgrade process
     * \param nextSku [in] Sku of the upgraded ship
     * \param timeToUpgrade [in] Duration of the upgrade
     */
    public void StartUpgrade(string nextSku, float timeToUpgrade)
    {
        // Only an IDLE ship can start an upgrade; in any other state the call does nothing.
        if (currentState == EState.IDLE)
        {
            upgradeSku = nextSku;
            startUpgradeTime = InstanceManager.RequestNetwork.GetServerTime();
            endUpgradingTime = InstanceManager.RequestNetwork.GetServerTime() + 1d * timeToUpgrade;
			
			CurrentState = ShipData.EState.UPGRADING;

            // The local notification is scheduled only for upgrades longer than 2.
            if (timeToUpgrade > 2) 
            {
                NotificationsManager.Instance.SetShipUpgradeNotification(sku, timeToUpgrade);
            }
        }
    }

    /*!
     * Cancel current upgrade
     */
    public void CancelUpgrade()
    {
        // Does nothing unless the ship is upgrading. Clearing upgradeSku and setting IDLE also
        // resets the price cache.
        if (currentState == EState.UPGRADING)
        {
			upgradeSku = string.Empty;
			CurrentState = ShipData.EState.IDLE;

            NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_SHIP_UPGRADE", sku);
        }
    }

    /*! 
     * When upgrade time past and the ship is updated
     */
    public void EndUpgrade()
    {
		if (currentState == EState.UPGRADING)
		{
            // The rooms are copied first because ApplyRoomDistribution clears the rooms list
            // before reading its argument; passing the list itself would leave the ship empty.
            List<RoomData> oldrooms = new List<RoomData>();
            int numOldRooms = rooms.Count;
            for (int i = 0; i < numOldRooms; i++)
            {
                oldrooms.Add(rooms[i]);
            }

            // Reloads every stat and rebuilds the specials from the target definition, so the
            // maximum room counts may grow. After that, slot 0 gets the new primary special and
            // FillRoomsWithEmpties pads any new positions.
            LoadSkuDefinition(upgradeSku);	
			currentHP	= maxHP;
			CurrentState = ShipData.EState.IDLE;

            // Adding last generation specials
            oldrooms[0] = specials[primarySpecial].room;

            ApplyRoomDistribution(oldrooms);

            // Dispatch event for Hangar
            HangarUpgradeShip evShipUpgraded = new HangarUpgradeShip();
            evShipUpgraded.upgrade = this;
            EventManager.Instance.DispatchEvent(evShipUpgraded);
            NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_SHIP_UPGRADE", sku);

            //Metrics
            InstanceManager.MetricsManager.ShipUpgradeDone(upgradeSku);
            InstanceManager.FastNotificationsManager.Launch_ShipStatus_Upgraded(sku);
			
			// Picks the piece unlocked by the new level. Example: level 4 gives (4 − 1) / 2 = 1,
			// which needs level 4, so it is flagged; level 5 gives 2, which needs level 6, so
			// nothing is flagged.
			int pieceIndex = (level - 1) / 2;
			if (ShouldShowPiece(pieceIndex))
			{
				string pieceSku = GetPartSku(pieceIndex);
				InstanceManager.TuningManager.AddPartExclamation(pieceSku);
				InstanceManager.MetricsManager.ShipPartUnlocked(pieceSku);
			}

            // Reaching level 2 also flags the skin.
            if (level == 2) 
            {
                InstanceManager.TuningManager.AddSkinExclamation(GetSkin()); 
            }


            // The new tuning is added to the inventory only when the user owns a ship of this
            // type.
            if (IsOwned())
            {
                InstanceManager.MyUserData.inventoryData.AddTunningFromData(this);
            }
        }
    }
    #endregion
    /*! 
     * Apply a new distribution. Warning: this doesn't check if the ship is valid
	 * \param ship [in] ShipDat template to apply
     */
	public void ApplyRoomDistribution(ShipData ship) {
        // Copies the template's room references without padding, so both ships share the same
        // RoomData objects.
        int numRooms = ship.rooms.Count;
        rooms.Clear();
		for(int i = 0; i < numRooms; i++) 
		{
			rooms.Add(ship.rooms[i]);
		}
    }

    /*! 
     * Apply a new distribution. Warning: this doesn't check if the ship is valid
     * \param newDistribution [in] Room distribution list
     */
    public void ApplyRoomDistribution(List<RoomData> newDistribution) {
        // Replaces the rooms with the given list, then pads missing attack and defense positions
        // with empty rooms.
        rooms.Clear();
        for(int i = 0; i < newDistribution.Count; i++) 
        {
            rooms.Add(newDistribution[i]);
        }
        FillRoomsWithEmpties();
    }

    #region Assembly
    /*! 
     * Remove a Room from the Ship
     * \param room [in] RoomData to remove
     */
    public void Disassemble(RoomData room)
    {
        // Later rooms shift down one index, so room indices no longer match slot positions until
        // the list is laid out again.
        rooms.Remove(room);
    }

    /*! 
     * Add a Room to the ship in the given position
	 * \param data [in] RoomData to add
     * \param index [in] position
     */
    public void Assemble(RoomData data, int roomIndex)
    {
        // Later rooms shift up one index; an index past the list end makes List.Insert throw.
        rooms.Insert(roomIndex, data);
    }

    #endregion

    public static string GetIconForShipType(string _type)
    {
        // The icon comes from the first ship definition of the type: the first sku of its special
        // room list, looked up in rooms. If nothing is found, the result is empty.
        List<DefinitionNode> lstAux = DefinitionsManager.Instance.GetDefinitionsWithType("ships", _type);

        if (lstAux.Count > 0) 
        {
            string specialsAux = lstAux[0].Get("specialRoomSku");
            string primarySpecialAux = specialsAux.Split(',')[0];
            DefinitionNode firstRoom = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", primarySpecialAux);
            if (firstRoom != null) 
            {
                return firstRoom.Get("iconName");
            }
        }

        return string.Empty;
    }

    #region GET PROPERTIES

    public int GameCurrencyCost
    {
        get { return shipDefinition.GetAsInt("gameCurrencyCost", 0); }
    }

    public bool IsOwned()
    {
        // Ownership is by type: any available ship of the same type in the user's data counts.
        if (InstanceManager.MyUserData == null) {
            return false;
        }
        ShipData data = InstanceManager.MyUserData.GetAvailableShipByType(type);
        return (data != null);
    }

    public bool IsUnlocked()
    {
        UserData userData = InstanceManager.MyUserData;
        // Without user data every ship counts as unlocked. Otherwise the EditShip tutorial must
        // have been played, and the linked item must be unlocked when there is one.
        bool unlocked = true;
        if (userData != null) 
        {
            unlocked = InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.EditShip);
            string itemSku = null;
            if (ItemDefiniton != null)
            {
                itemSku = ItemDefiniton.Get("sku");
            }
            if(!string.IsNullOrEmpty(itemSku))
                unlocked = unlocked && InstanceManager.MyUserData.IsItemUnlocked(itemSku);
        }
        return unlocked;
    }

    public DefinitionNode ItemDefiniton
    {
        get
        {
            // First looks for an item whose useAction is this sku. If none exists, it tries the
            // first ship definition of the same type.
            if (itemDefinition == null)
            {
                itemDefinition = DefinitionsManager.Instance.GetDefinitionByVariable("items", "useAction", sku);
                if (itemDefinition == null)
                {
                    List<DefinitionNode> aux = DefinitionsManager.Instance.GetDefinitionsWithType("ships", type);
                    if (aux.Count > 0)
                    {
                        itemDefinition = DefinitionsManager.Instance.GetDefinitionByVariable("items", "useAction", aux[0].Get("sku"));
                    }
                }
            }

            return itemDefinition;
        }
    }

    #endregion

    #region Util
    public void FillRoomsWithEmpties()
    {
        // Runs only when at least one position is missing, since index 0 holds the special.
        // Positions 1 to maxAttackRooms get empty_001, inserted before any defense room found
        // there, and the positions after them get empty_002. Example: with 2 and 2, [special,
        // attack, defense] becomes [special, attack, empty_001, defense, empty_002].
        if (rooms.Count <= maxDefenseRooms + maxAttackRooms)
        {
            int index = 1;
            for (; index < maxAttackRooms + 1; ++index)
            {
                if (rooms.Count <= index)
                {
                    rooms.Add(RoomData.CreateRoomData("empty_001"));
                }
                else if (rooms[index].category == RoomData.ERoomCategory.DEFENSE)
                {
                    rooms.Insert(index, RoomData.CreateRoomData("empty_001"));
                }
            }

            for (; index < maxAttackRooms + maxDefenseRooms + 1; ++index)
            {
                if (rooms.Count <= index)
                {
                    rooms.Add(RoomData.CreateRoomData("empty_002"));
                }
            }
        }
    }

    public void RemoveEmpties()
    {
        int count = rooms.Count;
        // Goes from the end so that RemoveAt does not shift rooms not yet checked. Index 0 is
        // checked as well.
        for (int index = count - 1; index >= 0; --index)
        {
            if (rooms[index].type == RoomData.ERoomType.EMPTY)
            {
                rooms.RemoveAt(index);
            }
        }
    }

    public int GetNumRoomsOfCategory(RoomData.ERoomCategory _category)
    {
        int count = rooms.Count;
        int returnCount = 0;
        // Starts at 1 to skip the special, and does not count empty rooms.
        for (int index = 1; index < count; ++index)
        {
            RoomData aux = rooms[index];
            if (aux.category == _category && aux.type != RoomData.ERoomType.EMPTY)
            {
                ++returnCount;
            }
        }

        return returnCount;
    }

	public int GetNumRoomsOfName(string _name, RoomData.ERoomCategory _category = RoomData.ERoomCategory.ANY)
	{
		int count = rooms.Count;
		int returnCount = 0;
		for (int index = 1; index < count; ++index)
		{
			RoomData aux = rooms[index];
			if (aux.name == _name)
			{
				// ANY counts every room with the name, whatever its category; empty rooms are
				// counted when their name matches.
				if(_category == RoomData.ERoomCategory.ANY || _category == aux.category)
					++returnCount;
			}
		}
		
		return returnCount;
	}

    public void FillTest()
    {
        // Removes the empty rooms, then inserts rooms of the two fixed skus, each at the index
        // given by the loop counter.
        RemoveEmpties();

        for (int i = GetNumRoomsOfCategory(RoomData.ERoomCategory.ATTACK); i < maxAttackRooms; i++)
        {
            RoomData data = new RoomData();
            data.LoadSkuData("woo_basic_01a");
            Assemble(data, i);
        }


        for (int i = GetNumRoomsOfCategory(RoomData.ERoomCategory.DEFENSE); i < maxAttackRooms; i++)
        {
            RoomData data = new RoomData();
            data.LoadSkuData("tos_shield_01a");
            Assemble(data, i);
        }
    }

    #endregion

    public string GetPrimarySpecialIcon()
    {
        // Reads the primary special from the dictionary; a room without a definition is not
        // handled here.
        RoomData roomData = specials[primarySpecial].room;
        if (roomData != null)
        {   
            return roomData.definition.Get("iconName");
        }

        return string.Empty;
    }

	public int GetShipPower()
	{
		int shipLevel = level;
        float roomsRate = 0;
        foreach (RoomData room in rooms) {
            roomsRate += room.GetRoomRating();
        }
        float shipPowerFactor = RulesManager.Instance.settings.GetAsFloat("shipPowerFactor", 1);
        float shipPowerReducerFactor = RulesManager.Instance.settings.GetAsFloat("shipPowerReducerFactor", 1);
        // The power is the level times shipPowerFactor plus the rating of all rooms, divided by
        // shipPowerReducerFactor. Example: level 3, factor 10, ratings of 20 and a reducer of 2
        // give (30 + 20) / 2 = 25. Mathf.Round sends halves to the even number.
        int power = (int)Mathf.Round(((shipLevel * shipPowerFactor) + roomsRate) / shipPowerReducerFactor);

		return power;
	}

    public int GetMaxLevel()
    {
        // Returns Int32.MinValue when the type has no ship definitions.
        int maxLevel = System.Int32.MinValue;

        List<DefinitionNode> lstAux = DefinitionsManager.Instance.GetDefinitionsWithType("ships", shipDefinition.Get("type"));

        for (int i = 0, count = lstAux.Count; i < count; ++i)
        {
            int levelAux = lstAux[i].GetAsInt("levelId", 0);
            maxLevel = Mathf.Max(levelAux, maxLevel);
        }

        return maxLevel;
    }

	#region NESTED TYPES
    /// <summary>
    /// A class rather than a struct, so UpdateSpecialChances can write chance through the
    /// dictionary value while enumerating it.
    /// </summary>
    public class SpecialConfig
    {
        public RoomData room;
        public float chance;
    }
	#endregion
}
