/*
 * Tracks feat progress and uses it to grant catalog items priced in feat currency. Gameplay
 * notifications build a slash path from the event and add to the matching counter in the local
 * FeatLogData, while queuing the same delta for the server. Update counts down briefly, then
 * SyncFeatLog sends the batch and blocks further work until OnSyncFeatLog answers; if no newer
 * deltas arrived meanwhile, server values replace local ones. Loads, applied syncs, friend changes
 * or CheckCatalog lead DoCheckCatalog to grant each unowned ship part or skin whose "fcSku:amount"
 * price is covered. Path builders reuse cached arrays, so each result must be used before the next
 * build.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class keeps track of the achievements array for a player, loading it from a JSONObject, to be consumed 
/// by the Mission Manager. MissionManager will call CanCompleteFeat (to check if a particular Mission can be completed) 
/// and CompleteFeat (to mark the mission as completed).
/// </summary>
public class FeatManager
{

    /// <summary>
    /// Helper class. 
    /// 
    /// A PriceFC is a pair of a number of units and a currency. It replaces Transaction class for FC currency.
    /// This class stores the information, but it is not implemented with all the functionality of Transaction when paying (nothing to manage, etc...)
    /// </summary>
    public class PriceFC
    {
        /// <summary>
        /// Feat currency sku, taken from the part before ':' in a raw price.
        /// </summary>
        public string currencySku;
        /// <summary>
        /// Required progress, taken from the part after ':'.
        /// </summary>
        public long amount;
    }

    #region Constants

    /// <summary>
    /// Seconds from the first unsynced notification to the sync request; later notifications inside
    /// this window join the same request.
    /// </summary>
    private const float TIME_TO_SYNC_FEAT_LOG = 0.1F;

    // Definition attributes
    private const string CATALOG_ATT_PRICE_FC = "priceFC";

    // Feat types
    private const string CURRENCY_TYPE_BATTLE = "battle";
    /// <summary>
    /// Type strings as returned by Feats_GetType. Types without a dedicated path builder use the
    /// type alone as a one-element path.
    /// </summary>
    private const string CURRENCY_TYPE_SIDE_MISSION = "sideMission";
    private const string CURRENCY_TYPE_EARN_SC = "earnSC";
    private const string CURRENCY_TYPE_EARN_PC = "earnPC";
    private const string CURRENCY_TYPE_EARN_R1 = "earnR1";
    private const string CURRENCY_TYPE_EARN_R2 = "earnR2";
    private const string CURRENCY_TYPE_EARN_R3 = "earnR3";
    private const string CURRENCY_TYPE_ROOM_PACK = "roomPack";
    private const string CURRENCY_TYPE_UPGRADE_ROOM = "upgradeRoom";
    private const string CURRENCY_TYPE_UNBOLT = "unbolt";
    private const string CURRENCY_TYPE_FLEET = "fleet";
    /// <summary>
    /// Progress for this type is read from the friends manager and never stored in the log.
    /// </summary>
    private const string CURRENCY_TYPE_FRIENDS = "friends";

    // Keywords
    private const string KEYWORD_BATTLE = "battle";
    private const string KEYWORD_PVE = "pve";
    private const string KEYWORD_PVP = "pvp";
    private const string KEYWORD_WIN = "win";
    private const string KEYWORD_LOSE = "lose";
    private const string KEYWORD_SIDE_MISSION = "sideMission";
    private const string KEYWORD_UPGRADE_ROOM = "upgradeRoom";
    private const string KEYWORD_FLEET = "fleet";

    // PATH
    private const char PATH_SEPARATOR = '/';

    //Debug
    private const string DEBUG_TAG = "[FEAT] ";

    #endregion

    /// <summary>
    /// Local progress tree, updated at once on each notification and overwritten by server values
    /// after an applied sync.
    /// </summary>
    FeatLogData featLog;
    /// <summary>
    /// Pending deltas per slash-joined path since the last request; two pve wins in the window
    /// queue 2 under the same key.
    /// </summary>
    Dictionary<string, long> featLogToSync;
    /// <summary>
    /// -1 means no sync is pending; any other value is the remaining countdown in seconds, which
    /// Update decrements.
    /// </summary>
    private float TimeToSyncFeatLog { get; set; }
    /// <summary>
    /// True from sending a sync request until OnSyncFeatLog receives its response. While it is set,
    /// Update does nothing and CheckCatalog only stores its callback.
    /// </summary>
    private bool WaitingForFeatLogSyncResponse { get; set; }

    /// <summary>
    /// Definition categories scanned for FC prices, in this order.
    /// </summary>
    private static readonly string[] CATALOG_CATEGORIES = new string[] { "ship_skins", "ship_parts" };

    /// <summary>
    /// The subscription is undone in Destroy. If the friends manager does not exist yet, none is
    /// made and friend changes will not trigger catalog checks.
    /// </summary>
    public FeatManager()
    {
        Clear();
        if (InstanceManager.FriendsManager != null)
        {
            InstanceManager.FriendsManager.onFriendsUpdated += OnFriendsUpdated;
        }
    }

    /// <summary>
    /// Drops the cached path arrays, the pending deltas and any stored catalog callback; the arrays
    /// and the delta map are recreated lazily if used again.
    /// </summary>
    public void Destroy()
    {
        battlePathArray = null;
        sideMissionPathArray = null;
        sideMissionWithLabelPathArray = null;
        upgradeRoomPathArray = null;
        fleetPathArray = null;
        defaultPathArray = null;
        featLogToSync = null;
        onCatalogReady = null;
        if (InstanceManager.FriendsManager != null)
        {
            InstanceManager.FriendsManager.onFriendsUpdated -= OnFriendsUpdated;
        }
    }

    private void Clear()
    {
        ClearFeatLog();
        ClearCatalog();
    }

    #region Data Management

    /// <summary>
    /// Discards pending deltas, any pending sync or response wait and any stored callback, then
    /// loads and schedules a catalog check for the next Update. Prices are validated only in DEBUG
    /// build mode.
    /// </summary>
    public void LoadData(JSONNode _featLogData)
    {
        Clear();
        LoadFeatLog(_featLogData);

        if (InstanceManager.Config.GetConfigMode() == BuildSettings.EBuildMode.DEBUG)
        {
            ParsePricesFCInCatalog();
        }
    }

    public JSONNode ToJSON()
    {
        return featLog == null ? null : featLog.ToJSON();
    }

    #endregion

    #region Update and Sync

    /// <summary>
    /// Called each frame. A pending response blocks everything, a pending sync countdown comes
    /// next, and a requested catalog check runs only when no sync is pending.
    /// </summary>
    public void Update()
    {
        // Don't check logs and catalog while player is making a transaction.
        // Once response arrives, we will check both log and catalog
        if (WaitingForFeatLogSyncResponse)
        {
            return;
        }

        if (TimeToSyncFeatLog > -1)
        {
            // With the 0.1 s window, the request goes out on the first frame at least 0.1 s after
            // the first notification; a countdown set to 0 elsewhere sends on the next frame.
            TimeToSyncFeatLog -= Time.deltaTime;
            if (TimeToSyncFeatLog <= 0)
            {
                SyncFeatLog();
            }
        }
        else if (NeedsToCheckCatalog)
        {
            DoCheckCatalog();
        }
    }

    private void ClearFeatLog()
    {
        if (featLog != null)
        {
            featLog.Clear();
        }
        TimeToSyncFeatLog = -1;
        WaitingForFeatLogSyncResponse = false;
        if (featLogToSync != null)
        {
            featLogToSync.Clear();
        }
    }

    private void LoadFeatLog(JSONNode _data)
    {
        if (featLog == null)
        {
            featLog = new FeatLogData();
        }
        featLog.LoadData(_data);

        // Each load triggers a catalog check, since the loaded progress may already cover some
        // prices.
        NeedsToCheckCatalog = true;

        Log("Log: " + featLog.ToJSON().ToString());
    }

    /// <summary>
    /// Applies _delta locally at once and queues it for the server. The local write stores the
    /// total read on the same path plus _delta; for a leaf path the node's own counter and its
    /// total are the same value. Null or empty paths, and calls before any load, are ignored.
    /// </summary>
    private void NotifyFeatLogProgress(string[] _pathArray, long _delta)
    {
        if (_pathArray == null || _pathArray.Length <= 0 || featLog == null)
        {
            return;
        }

        // First add delta value to local feats
        long currentAmount = featLog.GetAmount(_pathArray);
        featLog.SetAmount(_pathArray, currentAmount + _delta);

        Log("Log: " + featLog.ToJSON().ToString());

        string key = PathArrayToPath(_pathArray);
        // Now add or update data to be synced with backend
        if (featLogToSync == null)
        {
            featLogToSync = new Dictionary<string, long>();
        }

        // Deltas on the same path accumulate until the next sync.
        if (featLogToSync.ContainsKey(key))
        {
            featLogToSync[key] += _delta;
        }
        else
        {
            featLogToSync.Add(key, _delta);
        }

        // Starts the countdown only when idle, so later notifications do not postpone a sync that
        // is already scheduled.
        if (TimeToSyncFeatLog == -1)
        {
            TimeToSyncFeatLog = TIME_TO_SYNC_FEAT_LOG;
        }
    }

    /// <summary>
    /// For each queued path, the first JSON gets the local total minus the queued delta, which is
    /// the value before these notifications, and the second gets the current total, both as
    /// strings. For example, a total of 5 with a queued delta of 2 sends "3" and "5". The queue is
    /// emptied before the request, and the wait flag blocks Update until OnSyncFeatLog.
    /// </summary>
    private void SyncFeatLog()
    {
        TimeToSyncFeatLog = -1;
        if (featLogToSync != null && featLogToSync.Count > 0)
        {
            JSONNode newProgressValues = new JSONClass();
            JSONNode oldProgressValues = new JSONClass();
            long currentAmount;
            string key;
            string[] pathArray;
            foreach (KeyValuePair<string, long> kvp in featLogToSync)
            {
                key = kvp.Key;
                pathArray = PathToPathArray(key);
                currentAmount = featLog.GetAmount(pathArray);
                newProgressValues.Add(key, (currentAmount - kvp.Value) + string.Empty);
                oldProgressValues.Add(key, currentAmount + string.Empty);
            }
            featLogToSync.Clear();

            Debug.Log("send log: " + featLog.ToJSON().ToString());
            WaitingForFeatLogSyncResponse = true;
            InstanceManager.RequestNetwork.SyncFeatLog(newProgressValues, oldProgressValues);
        }
    }

    /// <summary>
    /// A response with no request waiting is ignored. If nothing was queued while waiting, each
    /// returned path's value overwrites the local counter and a non-empty reply schedules a catalog
    /// check. Otherwise the reply is discarded and the countdown is set to 0, so the newer deltas
    /// go out on the next Update and that response is handled the same way.
    /// </summary>
    public void OnSyncFeatLog(JSONNode _newValues)
    {
        if (!WaitingForFeatLogSyncResponse)
        {
            return;
        }
        WaitingForFeatLogSyncResponse = false;

        if (_newValues == null)
        {
            return;
        }

        JSONClass _cloudProgressValues = _newValues.AsObject;
        if (_cloudProgressValues == null)
        {
            return;
        }

        if (TimeToSyncFeatLog == -1)
        {
            Dictionary<string, JSONNode> cloudProgressValues = _cloudProgressValues.m_Dict;
            if (cloudProgressValues != null && cloudProgressValues.Count > 0)
            {
                long progress;
                string[] pathArray;
                foreach (KeyValuePair<string, JSONNode> kvp in cloudProgressValues)
                {
                    pathArray = PathToPathArray(kvp.Key);
                    progress = kvp.Value.AsLong;
                    // Negative server values are reported to the backend and are still stored
                    // below.
                    if (progress < 0)
                    {
                        Dictionary<string, string> debugMap = new Dictionary<string, string>();
                        debugMap["key"] = kvp.Key;
                        debugMap["progress"] = kvp.Value;
                        debugMap["progressAsLong"] = progress + string.Empty;
                        InstanceManager.RequestNetwork.DebugAction("OnSyncFeatLog", debugMap);
                    }

                    featLog.SetAmount(pathArray, progress);
                    Debug.Log("After sync " + pathArray + " progress = " + featLog.GetAmount(pathArray));
                }
                NeedsToCheckCatalog = true;
            }
        }
        else
        {
            TimeToSyncFeatLog = 0;
        }
    }
    #endregion

    #region Definitions
    /// <summary>
    /// Set by loads, applied sync responses, friend changes and CheckCatalog; consumed by
    /// DoCheckCatalog through Update.
    /// </summary>
    private bool NeedsToCheckCatalog { get; set; }

    private void ClearCatalog()
    {
        NeedsToCheckCatalog = false;
        onCatalogReady = null;
    }

    /// <summary>
    /// Callback from CheckCatalog, invoked once by the next DoCheckCatalog; a second CheckCatalog
    /// before then replaces it.
    /// </summary>
    private EventDelegate.Callback onCatalogReady;
    
    /// <summary>
    /// Checks every definition in the ship parts and ship skins catalog to see if the player
    /// just unlocked one of them. If so, pays for it, adds it to the inventary, and triggers an exclamation.
    /// </summary>
    public void CheckCatalog(EventDelegate.Callback _onReady)
    {
        onCatalogReady = _onReady;

        // Don't check catalog while player is making a transaction.
        // Once response arrives, we will check both log and catalog
        if (WaitingForFeatLogSyncResponse)
        {
            // The callback stays stored and runs at the next DoCheckCatalog.
            return;
        }

        // A pending sync is flushed first by setting the countdown to 0, rather than checking now
        // against progress the server has not seen.
        if (TimeToSyncFeatLog > -1)
        {
            TimeToSyncFeatLog = 0;
        }
        else
        {
            NeedsToCheckCatalog = true;
        }
    }

    private void DoCheckCatalog()
    {
        // we are going to use onCatalogReady as the flag that tells Update we are checking the catalog,
        // so we need to remove the flag that authorizes us to enter this method. That is what this line does.
        NeedsToCheckCatalog = false;  
        // Both categories are scanned before the callback runs, so the callback sees items granted
        // in this pass.
        foreach (string category in CATALOG_CATEGORIES)
        {
            CheckCategoryInCatalog(category);
        }
        if (onCatalogReady != null)
        {
            onCatalogReady();
            onCatalogReady = null;
        }
    }

    /// <summary>
    /// Grants each item of _category that the inventory holds none of and whose priceFC current
    /// progress covers. Each grant adds one to the inventory, sends the purchase with a transaction
    /// built from the raw price, records a metric and adds an exclamation. Items without a priceFC
    /// are never granted here.
    /// </summary>
    private void CheckCategoryInCatalog(string _category)
    {
        Dictionary<string, DefinitionNode> catalog = DefinitionsManager.Instance.GetDefinitions(_category);
        if (catalog != null)
        {
            InventoryData inventory = InstanceManager.MyUserData.inventoryData;
            foreach (KeyValuePair<string, DefinitionNode> kvp in catalog)
            {
                string itemSku = kvp.Key;
                if (inventory.GetAmount(InventoryData.EItemType.TUNING, kvp.Key) == 0)
                {
                    string rawPriceFC = kvp.Value.Get(CATALOG_ATT_PRICE_FC);
                    if (!string.IsNullOrEmpty(rawPriceFC) && CanRawPriceFCBePaid(rawPriceFC))
                    {
                        // Add item to player.
                        inventory.AddAmount(InventoryData.EItemType.TUNING, itemSku, 1, true);
                        Debug.Log("Item bought = " + itemSku + " price = " + rawPriceFC);

                        ///////// COMMS
                        // Send transaction to server
                        Transaction tx = Transaction.GetPriceFCTransaction(rawPriceFC);
                        InstanceManager.RequestNetwork.BuyTuningItem(itemSku, tx);

                        // Metrics
                        InstanceManager.MetricsManager.ShipPartObtained(itemSku, "achievement");


                        // Trigger exclamation
                        if (_category == "ship_parts")
                        {
                            // Part exclamations take the whole definition, while skin exclamations
                            // take only the sku.
                            InstanceManager.TuningManager.AddPartExclamation(kvp.Value);
                        }
                        else
                        {
                            InstanceManager.TuningManager.AddSkinExclamation(itemSku);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parses every price in both ship_parts and ship_skins,
    /// notifies us if there's any problems
    /// </summary>
    private void ParsePricesFCInCatalog()
    {
        foreach (string category in CATALOG_CATEGORIES)
        {
            Dictionary<string, DefinitionNode> catalog = DefinitionsManager.Instance.GetDefinitions(category);
            if (catalog != null)
            {
                foreach (KeyValuePair<string, DefinitionNode> kvp in catalog)
                {
                    string itemSku = kvp.Key;
                    string rawPriceFC = kvp.Value.Get(CATALOG_ATT_PRICE_FC);
                    // Only a null result is reported here; a non-numeric amount makes long.Parse
                    // throw instead of returning null.
                    if (!string.IsNullOrEmpty(rawPriceFC) && RawPriceFCToPriceFC(rawPriceFC) == null)
                    {
                        LogError(rawPriceFC + " defined in " + itemSku + " is not a valid price");
                    }
                }
            }
        }
    }
    #endregion

    #region FeatCurrency
    /// <summary>
    /// A feat currency is valid when a definition with that sku exists in the "feats" category.
    /// </summary>
    public static bool IsAValidFC(string _fcSku)
    {
        DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("feats", _fcSku);
        return def != null;
    }

    /// <summary>
    /// False for unknown skus and for feats of type "friends"; every other feat is read from the
    /// log.
    /// </summary>
    private bool NeedsFCToBeLogged(string _fcSku)
    {
        bool result = false;
        DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("feats", _fcSku);
        if (def != null)
        {
            string type = RulesManager.Instance.Feats_GetType(def);
            result = type != CURRENCY_TYPE_FRIENDS;
        }
        return result;
    }

    /// <summary>
    /// Logged currencies are read from the log through their path. Otherwise the switch compares
    /// the sku itself, so only the sku "friends" returns the friends-playing count, and any other
    /// unlogged sku, or any sku before a load, returns 0.
    /// </summary>
    public long GetCurrentFC(string _featCurrencySku)
    {
        long result = 0;

        if (featLog != null && NeedsFCToBeLogged(_featCurrencySku))
        {
            // The array may be a shared cached one, so it is read before any other path is built.
            string[] pathArray = GetPathArrayFromFeatCurrencySku(_featCurrencySku);
            result = featLog.GetAmount(pathArray);
        }
        else
        {
            switch (_featCurrencySku)
            {
                case CURRENCY_TYPE_FRIENDS:
                    result = InstanceManager.FriendsManager.GetFriendsPlayingAmount();
                    break;
            }
        }
        return result;
    }

    /// <summary>
    /// Parses a price.
    /// 
    /// Structure of _rawPriceFC = "fcSku:amount" 
    /// e.g. "battleWinBeholder:800"
    /// </summary>
    /// <returns>
    /// A PriceFC or null if it is not a valid PriceFC
    /// </returns>
    public static PriceFC RawPriceFCToPriceFC(string _rawPriceFC)
    {
        PriceFC result = null;
        if (!string.IsNullOrEmpty(_rawPriceFC))
        {
            string[] rawArray = _rawPriceFC.Split(':');
            // Exactly one ':' is required: "a" or "a:b:c" give null, as does a currency sku
            // without a feats definition.
            if (rawArray.Length == 2)
            {
                string _fcSku = rawArray[0];
                if (IsAValidFC(_fcSku))
                {
                    result = new PriceFC();
                    result.currencySku = _fcSku;
                    // long.Parse throws FormatException or OverflowException, rather than
                    // returning null, when the amount is not a valid long.
                    result.amount = long.Parse(rawArray[1]);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Tells us if the player has enough amount of the FC specified in raw price.
    /// Structure of _rawPriceFC = "fcSku:amount" 
    /// e.g. "battleWinBeholder:800"
    /// </summary>
    /// <param name="_rawPriceFC"></param>
    /// <returns>True if _rawPriceFC is formated correctly and current amount of FC 
    /// specified is enough to cover amount required in _rawPriceFC</returns>
    public bool CanRawPriceFCBePaid(string _rawPriceFC)
    {
        bool result = false;
        PriceFC price = RawPriceFCToPriceFC(_rawPriceFC);
        if (price != null)
        {
            long currentAmount = GetCurrentFC(price.currencySku);
            // Reached progress counts as paid, so progress 800 meets a price of 800.
            result = currentAmount >= price.amount;
        }
        return result;
    }
    #endregion

    #region FEAT PATHS
    /// <summary>
    /// Splits on '/': "battle/pve/win" gives ["battle","pve","win"], the inverse of
    /// PathArrayToPath.
    /// </summary>
    public static string[] PathToPathArray(string _path)
    {
        return _path == null ? null : _path.Split(PATH_SEPARATOR);
    }

    /// <summary>
    /// Joins with '/' with no leading or trailing separator; a null or empty array gives null.
    /// </summary>
    public static string PathArrayToPath(string[] _pathArray)
    {
        string result = null;
        if (_pathArray != null && _pathArray.Length > 0)
        {
            result = string.Empty;
            int size = _pathArray.Length;
            for (int i = 0; i < size; ++i)
            {
                result += _pathArray[i];
                if (i < size - 1)
                {
                    result += PATH_SEPARATOR;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Given an FCSku, tells us which pathArray we can use to log it
    /// </summary>
    private string[] GetPathArrayFromFeatCurrencySku(string _featCurrencySku)
    {
        // Returns null for unknown skus. Types without a case use the type as a one-element path,
        // so "earnSC" reads the node that NotifyEarnSC writes.
        string[] pathArray = null;
        DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("feats", _featCurrencySku);
        if (def != null)
        {
            string type = RulesManager.Instance.Feats_GetType(def);
            switch (type)
            {
                case CURRENCY_TYPE_BATTLE:
                    pathArray = GetBattlePathArrayFromDef(def);
                    break;
                case CURRENCY_TYPE_SIDE_MISSION:
                    pathArray = GetSideMissionPathArrayFromDef(def);
                    break;
                case CURRENCY_TYPE_UPGRADE_ROOM:
                    pathArray = GetUpgradeRoomPathArrayFromDef(def);
                    break;
                case CURRENCY_TYPE_FLEET:
                    pathArray = GetFleetPathArrayFromDef(def);
                    break;
                default:
                    pathArray = GetDefaultPathArray(type);
                    break;
            }
        }
        return pathArray;
    }

    /// <summary>
    /// Reused by every battle path build: each call overwrites the previous contents, so a returned
    /// array is valid only until the next call, whether it served a read or a notification.
    /// </summary>
    private string[] battlePathArray;
    private string[] GetBattlePathArrayFromDef(DefinitionNode _def)
    {
        string[] pathArray = null;
        if (_def != null)
        {
            RulesManager rules = RulesManager.Instance;
            // Definition values become path elements unchanged; a value equal to "any" matches
            // every branch at that level when read.
            string battleType = rules.Feats_GetBattleType(_def);
            string result = rules.Feats_GetBattleResult(_def);
            string target = rules.Feats_GetBattleTarget(_def);
            string userShip = rules.Feats_GetUserShip(_def);
            pathArray = GetBattlePathArray(battleType, result, target, userShip);
        }
        return pathArray;
    }


    private string[] GetBattlePathArray(string _battleType, string _result, string _rivalShipType, string userShipType)
    {
        // path is always  type/battleType/result/rivalShipType/userShipType
        if (battlePathArray == null)
        {
            battlePathArray = new string[5];
        }
        battlePathArray[0] = CURRENCY_TYPE_BATTLE;
        battlePathArray[1] = _battleType;
        battlePathArray[2] = _result;
        battlePathArray[3] = _rivalShipType;
        battlePathArray[4] = userShipType;
        return battlePathArray;
    }

    /// <summary>
    /// Two cached arrays, three elements without a label and four with one, both reused across
    /// calls like the battle array.
    /// </summary>
    private string[] sideMissionPathArray;
    private string[] sideMissionWithLabelPathArray;
    private string[] GetSideMissionPathArrayFromDef(DefinitionNode _def)
    {
        string[] pathArray = null;
        if (_def != null)
        {
            RulesManager rules = RulesManager.Instance;
            string difficulty = rules.Feats_GetDifficulty(_def);
            string goal = rules.Feats_GetGoal(_def);
            string label = rules.Feats_GetLabel(_def);
            pathArray = GetSideMissionPathArray(difficulty, goal, label);
        }
        return pathArray;
    }

    private string[] GetSideMissionPathArray(string _difficulty, string _goal, string _label)
    {
        if (string.IsNullOrEmpty(_label))
        {
            if (sideMissionPathArray == null)
            {
                sideMissionPathArray = new string[3];
            }
        }
        else
        {
            if(sideMissionWithLabelPathArray == null){
                sideMissionWithLabelPathArray = new string[4];
            }
            // The label goes in here; elements 0 to 2 are filled below for whichever array is
            // chosen.
            sideMissionWithLabelPathArray[3] = _label;
        }

        // Which one do we use?
        string[] pathArray = string.IsNullOrEmpty(_label) ? sideMissionPathArray : sideMissionWithLabelPathArray;

        // Now we have the initializised path array, let's fill it in
        pathArray[0] = CURRENCY_TYPE_SIDE_MISSION;
        pathArray[1] = _difficulty;
        pathArray[2] = _goal;
        return pathArray;
    }

    /// <summary>
    /// Shared cache, reused across calls like the battle array.
    /// </summary>
    private string[] upgradeRoomPathArray;
    private string[] GetUpgradeRoomPathArrayFromDef(DefinitionNode _def)
    {
        string[] pathArray = null;
        if (_def != null)
        {
            RulesManager rules = RulesManager.Instance;
            // This and NotifyUpgradeRoom both build upgradeRoom/<room order>, so reads and writes
            // meet on the same node.
            string newRoomOrder = rules.Feats_GetRoomOrder(_def);
            pathArray = GetUpgradeRoomPathArray(newRoomOrder);
        }
        return pathArray;
    }

    private string[] GetUpgradeRoomPathArray(string _newRoomOrder)
    {
        // path is always  type/newRoomOrder
        if (upgradeRoomPathArray == null)
        {
            upgradeRoomPathArray = new string[2];
        }
        upgradeRoomPathArray[0] = CURRENCY_TYPE_UPGRADE_ROOM;
        upgradeRoomPathArray[1] = _newRoomOrder;
        return upgradeRoomPathArray;
    }

    private string[] fleetPathArray;

    private string[] GetFleetPathArrayFromDef(DefinitionNode _def)
    {
        string[] pathArray = null;
        if (_def != null)
        {
            RulesManager rules = RulesManager.Instance;
            // Reads always use "any" for the contract index, so the amount sums every contract for
            // that ship: contract 0 completed twice and contract 1 once give 3.
            string contractIndex = FeatLogData.ATT_ALL;
            string userShip = rules.Feats_GetUserShip(_def);
            pathArray = GetFleetPathArray(contractIndex, userShip);
        }
        return pathArray;
    }

    private string[] GetFleetPathArray(string _contractIndex, string _shipSku)
    {
        if (fleetPathArray == null)
        {
            fleetPathArray = new string[3];
        }
        // path is always  type/shipType/contractIndex
        fleetPathArray[0] = CURRENCY_TYPE_FLEET;
        fleetPathArray[1] = _shipSku;
        fleetPathArray[2] = _contractIndex;
        return fleetPathArray;
    }

    /// <summary>
    /// Shared one-element cache for types whose path is just the type.
    /// </summary>
    private string[] defaultPathArray;
    private string[] GetDefaultPathArray(string _type)
    {
        if(defaultPathArray == null){
            defaultPathArray = new string[1];
        }
        defaultPathArray[0] = _type;
        return defaultPathArray;
    }

    #endregion

    #region EventListeners Methods
    /// <summary>
    /// Updates all the progress notifiers based on the specific action the player performed.
    /// </summary>
    public void NotifyBattleEnd(bool _pve, bool _win, string _userShipSku, string _rivalShipSku)
    {
        // 1) path
        string battleType = _pve ? KEYWORD_PVE : KEYWORD_PVP;
        string result = _win ? KEYWORD_WIN : KEYWORD_LOSE;

        // skus to shipNames conversion
        string userShipName = null;
        // Ship skus become ship names in the path; a missing sku or unknown ship leaves that
        // element null.
        if (!string.IsNullOrEmpty(_userShipSku))
        {
            DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", _userShipSku);
            if (shipDef != null)
            {
                userShipName = RulesManager.Instance.GetShipName(shipDef);
            }
        }

        string rivalShipName = null;
        if (!string.IsNullOrEmpty(_rivalShipSku))
        {
            DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", _rivalShipSku);
            if (shipDef != null)
            {
                rivalShipName = RulesManager.Instance.GetShipName(shipDef);
            }
        }

        // 2) Notify
        string[] pathArray = GetBattlePathArray(battleType, result, rivalShipName, userShipName);
        // Each battle adds 1 under battle / pve or pvp / win or lose / rival name / user name.
        NotifyFeatLogProgress(pathArray, 1);
    }

    public void NotifySideMissionCompleted(string _difficulty, string _goal, string _label)
    {
        string[] pathArray = GetSideMissionPathArray(_difficulty, _goal, _label);
        NotifyFeatLogProgress(pathArray, 1);
    }

    public void NotifyEarnTransaction(Transaction _transaction)
    {
        // Uses each currency's original amount, and zero or negative amounts are skipped, so only
        // gains reach the log.
        if (_transaction != null)
        {
            long delta = _transaction.GetOriginalSoftCurrency();
            if (delta > 0)
            {
                NotifyEarnSC(delta);
            }
            delta = _transaction.GetOriginalPremiumCurrency();
            if (delta > 0)
            {
                NotifyEarnPC(delta);
            }
            delta = _transaction.GetOriginalR1Currency();
            if (delta > 0)
            {
                NotifyEarnR1(delta);
            }
            delta = _transaction.GetOriginalR2Currency();
            if (delta > 0)
            {
                NotifyEarnR2(delta);
            }
            delta = _transaction.GetOriginalR3Currency();
            if (delta > 0)
            {
                NotifyEarnR3(delta);
            }
        }
    }

    /// <summary>
    /// Earned soft currency adds its full amount, not 1, under the one-element path "earnSC".
    /// </summary>
    private void NotifyEarnSC(long _amount)
    {
        string[] pathArray = GetDefaultPathArray(CURRENCY_TYPE_EARN_SC);
        NotifyFeatLogProgress(pathArray, _amount);
    }

    private void NotifyEarnPC(long _amount)
    {
    }

    private void NotifyEarnR1(long _amount)
    {
    }

    private void NotifyEarnR2(long _amount)
    {
    }

    private void NotifyEarnR3(long _amount)
    {
    }

    public void NotifyPurchaseRoomPack()
    {
        string[] pathArray = GetDefaultPathArray(CURRENCY_TYPE_ROOM_PACK);
        NotifyFeatLogProgress(pathArray, 1);
    }

    public void NotifyUpgradeRoom(string _newRoomSku)
    {
        if (!string.IsNullOrEmpty(_newRoomSku))
        {
            DefinitionNode room = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", _newRoomSku);
            if (room != null)
            {
                // The room order from the room definition becomes the second path element.
                string newRoomOrder = room.Get("roomOrder");
                string[] pathArray = GetUpgradeRoomPathArray(newRoomOrder);
                NotifyFeatLogProgress(pathArray, 1);
            }
        }
    }

    public void NotifyUnboltRoom()
    {
        string[] pathArray = GetDefaultPathArray(CURRENCY_TYPE_UNBOLT);
        NotifyFeatLogProgress(pathArray, 1);
    }

    public void NotifyFleetCompleted(int _contractIndex, string _userShipSku)
    {
        // We don't need rules since we want which ship was actually completed:
        string userShipName = null;
        if (!string.IsNullOrEmpty(_userShipSku))
        {
            DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", _userShipSku);
            if (shipDef != null)
            {
                userShipName = RulesManager.Instance.GetShipName(shipDef);
            }
        }
        // The contract index is written as its decimal text, so 2 gives fleet/<ship name>/2.
        string[] pathArray = GetFleetPathArray(_contractIndex + string.Empty, userShipName);
        NotifyFeatLogProgress(pathArray, 1);
    }

    /// <summary>
    /// On Friends Updated.
    /// There's been a change in what friends are playing, so we need to check what changed
    /// and updating achievements or whatever is needed.
    /// </summary>
    public void OnFriendsUpdated()
    {
        // Only schedules a catalog check; the friends count itself is read when prices are
        // evaluated.
        NeedsToCheckCatalog = true;
    }


    #endregion


    #region Debug

    public static void Log(string _msg)
    {
        Debug.Log(DEBUG_TAG + _msg);
    }

    public static void LogError(string _msg)
    {
        Debug.LogError(DEBUG_TAG + _msg);
    }
    #endregion
}
