/*
 * Decides per ad zone whether the player may watch a rewarded video and runs the watch through an
 * AdsEngine. When ads are enabled, Init asks the server for ad history and creates a MoPub or
 * offline engine. OnRequestGetDone then builds one Zone per valid ads definition and loads its
 * history, after which IsReady is true. Each Zone caps ads per batch, spaces them by an interval,
 * and resets the batch after a window measured from its first ad, all in server time scaled by
 * 1000. Zones_WatchAd plays the video; Play_OnVideoOver counts and rewards a finished ad, sets an
 * error cooldown on failure, forwards the result and logs metrics.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class AdsManager
{
    //---- SUB CLASSES --------------------------------------------------------

    //Contains the information about a zone
    private class Zone
    {
        // PROPERTY ACCESORS -----------------------------------------------------
        public Zone(EZone _id, DefinitionNode _adDef) {
            Clear();

            Id = _id;
            AdDef = _adDef;
        }

        /// <summary>
        /// Id and AdDef are fixed at construction. Every rule property below reads the definition
        /// through RulesManager on each access and falls back to 0 or null when AdDef is null.
        /// </summary>
        public EZone Id { get; set; }
        public DefinitionNode AdDef { get; set; }

        public string AdSku {
            get { return AdDef != null ? RulesManager.Instance.GetSku(AdDef) : null; }
        }
     
        /// <summary>
        /// TotalAdsWatched is lifetime; the batch counter and the two timestamps reset together
        /// when a batch expires. A timestamp of 0 means none.
        /// </summary>
        public int TotalAdsWatched { get; set; }
        public int AdsWatchedInCurrentBatchAmount { get; set; }
        private long FirstAdWatchedAt { get; set; }
        private long LastAdWatchedAt { get; set; }

        public int MaxAdsPerTime {
            get {
                int ret = 0;
                if (AdDef != null) {
                    ret = RulesManager.Instance.Ads_GetMaxAdsPerTime(AdDef);
                }
                return ret;
            }
        }

        private long TimeForNextAd {
            get {
                long ret = 0;
                if (AdDef != null) {
                    // Scaled by 1000 to match GetServerTime; a rule value of 30 becomes 30000.
                    ret = RulesManager.Instance.Ads_GetTimeForNextAd(AdDef) * 1000L;
                }
                return ret;
            }
        }

        public long TimeNewAdsAvailable {
            get {
                long ret = 0;
                if (AdDef != null) {
                    // The batch window is measured from FirstAdWatchedAt; it uses the same ×1000
                    // scaling.
                    ret = RulesManager.Instance.Ads_GetTimeNewAdsAvailable(AdDef) * 1000L;
                }
                return ret;
            }
        }

        public string ItemRewardSku {
            get {
                string ret = null;
                if (AdDef != null) {
                    ret = RulesManager.Instance.Ads_GetItemRewardSku(AdDef);
                }
                return ret;
            }
        }

        public int MinRepair {
            get {
                int ret = 0;
                if (AdDef != null) {
                    ret = RulesManager.Instance.Ads_GetMinRepair(AdDef);
                }
                return ret;
            }
        }

        // OPERATIONS -----------------------------------------------------

        //Reset data
        public void Clear() {
            // Unlike ResetAdsBatch, this also zeroes the lifetime total.
            TotalAdsWatched = 0;
            ResetAdsBatch();
        }

        private void ResetAdsBatch()
        {
            FirstAdWatchedAt = 0;
            LastAdWatchedAt = 0;
            AdsWatchedInCurrentBatchAmount = 0;
        }

        //Load history of viewed ads
        public void LoadData(JSONNode _data) {
            // Clearing first means a null node or a missing lastPlays leaves an empty history.
            // Each lastPlays entry adds one to the batch. Timestamps 100, 300, 200 give first 100,
            // last 300 and batch 3.
            Clear();

            if (_data == null) {
                return;
            }

			TotalAdsWatched = _data["totalPlays"].AsInt;

            JSONArray lastPlays = _data["lastPlays"].AsArray;
            if (lastPlays == null) {
                return;
            }

            int c = lastPlays.Count;
            for (int i = 0; i < c; i++) {
                long ts = lastPlays[i]["timeStamp"].AsLong;
                // i == 0 seeds both extremes from the first entry.
                if (i== 0 || ts < FirstAdWatchedAt) {
                    FirstAdWatchedAt = ts;
                }
                if (i == 0 || ts > LastAdWatchedAt) {
                    LastAdWatchedAt = ts;
                }
                AdsWatchedInCurrentBatchAmount ++;
            }

            // Drops at once a loaded batch whose window has already passed.
            Update();
        }

        private long GetServerTime()
        {
            // Server time is multiplied by 1000 before the cast. Without a network object it is 0,
            // so batches never expire and the interval check passes only if LastAdWatchedAt +
            // TimeForNextAd ≤ 0.
            return (long)((InstanceManager.RequestNetwork == null) ? 0 : InstanceManager.RequestNetwork.GetServerTime() * 1000);
        }

        private bool IsUnlocked() {
            RulesManager rm = RulesManager.Instance;
            UserData ud = InstanceManager.MyUserData;
            // Requires rules, a definition and user data, an active ad, and the definition's
            // requirement met by the user.
            return (rm != null && AdDef != null && ud != null
                && rm.Ads_GetActive(AdDef) && ud.MeetsRequirement(rm.GetRequirement(AdDef)));
        }

        //Returns whether you can watch another ad
        public bool IsEntitledToAd() {

            // With a cap of 3, an interval of 60000 and a last ad at 1000000, another ad is
            // allowed from 1060000 while the batch holds fewer than 3.
            return IsUnlocked() 
                && AdsWatchedInCurrentBatchAmount < MaxAdsPerTime
                && GetServerTime() >= LastAdWatchedAt + TimeForNextAd;
        }

        //Called when user has watched an ad
        public void OnAdWatched()
        {
            // Rechecks entitlement, so an ad watched when not entitled is not counted; the first
            // counted ad of a batch starts its window.
            if (IsEntitledToAd()) {
                AdsWatchedInCurrentBatchAmount++;
                TotalAdsWatched++;
                LastAdWatchedAt = GetServerTime();
                if (FirstAdWatchedAt == 0) {
                    FirstAdWatchedAt = LastAdWatchedAt;
                }
            }
        }

        //Logic update
        public void Update() {
            // With the first ad at 1000000 and a window of 3600000, the batch resets at 4600000,
            // keeping the lifetime total.
            if (FirstAdWatchedAt > 0 && GetServerTime() >= FirstAdWatchedAt + TimeNewAdsAvailable) {
                ResetAdsBatch();
            }
        }
    }//Zone

    //---- ENUMS --------------------------------------------------------------

	public enum EZone {
		ScPlunder,
        ShipRepair,
        MysteryStranger,
		Invalid
	}

    /// <summary>
    /// Index order must match EZone, since SkuToEZone casts the list index to the enum.
    /// </summary>
    private static List<string> zoneSkus = new List<string>() { "scPlunder" , "shipRepair" , "mysteryStranger"};

    //---- MEMBERS ------------------------------------------------------------

    private static bool log = true;
    private AdsEngine adsEngine;

    private Dictionary<EZone, Zone> zones;

    private bool Enabled { get; set; }
    private bool InitDone { get; set; }

    /// <summary>
    /// True only after an enabled Init and the server answer in OnRequestGetDone.
    /// </summary>
    public bool IsReady {
        get { return Enabled && InitDone; }
    }

    private AdsEngine.OnPlayVideoOver playOnOver = null;
    /// <summary>
    /// Invalid means no play is pending; Play_OnVideoOver relies on this.
    /// </summary>
    private EZone playZoneId = EZone.Invalid;

    //---- METHODS ------------------------------------------------------------

    public AdsManager()
    {
        Enabled = false;
        InitDone = false;
    }

    public void Init()
    {
        // Runs at most once until Destroy clears InitDone.
        if (InitDone) {
            return;
        }

        Enabled = InstanceManager.IsAdsEnabled();
        if (!Enabled) {
            return;
        }

        // Zones are built only later, in OnRequestGetDone, so IsReady stays false until then.
        InstanceManager.RequestNetwork.Ads_Get();

        if (InstanceManager.Config.UseMoPub()) {
            adsEngine = new AdsEngineMoPub();
        } else {
            adsEngine = new AdsEngineOffline();
        }

        adsEngine.Init();
    }

    public void OnRequestGetDone(JSONNode _data) {
        // There is no Enabled check. Zones must be built before LoadData, which only fills zones
        // that already exist.
        if (InitDone) {
            return;
        }

        Zones_Build();
        Zones_LoadData(_data);
        InitDone = true;
    }

    public void Destroy()
    {
        // Clears every flag and the play state, so a later Init starts from scratch.
        if (zones != null) {
            zones.Clear();
            zones = null;
        }

        InitDone = false;
        Enabled = false;

        Play_Reset();

        if (adsEngine != null) {
            adsEngine.Destroy();
            adsEngine = null;
        }
    }

    public void Update()
    {
        if ( !IsReady ) {
            return;
        }
        
        //Update zones
        if (zones != null) {
            foreach (KeyValuePair<EZone, Zone> pair in zones) {
                pair.Value.Update();
            }
        }

        //Update error delay
        if (Error_TimeToWait > 0) {
            Error_TimeToWait -= Time.deltaTime;
            if (Error_TimeToWait < 0) {
                Error_TimeToWait = 0;
            }
        }
    }

    // SKU-EZONE CONVERSION ---------------------------------------------------

    private static EZone SkuToEZone( string _value ) {
        // An unknown or null sku gives Invalid; "shipRepair" has index 1 and gives ShipRepair.
        int index = zoneSkus.IndexOf( _value );

        return index == -1 ? EZone.Invalid : (EZone) index;
    }

    private static string EZoneToSku( EZone _value ) {
        // Invalid has index 3, outside the list, and gives null.
        int index = (int) _value;

        return index >= 0 && index < zoneSkus.Count ? zoneSkus[index] : null;
    }

    //ZONES ------------------------------------------------------------------

    //Create zones and assign its definitions found in gamesData
    private void Zones_Build()
    {
        // Definitions with an unknown zone sku are logged and skipped. Of several definitions for
        // one zone, only the first enumerated is kept.
        if (zones == null) {
            zones = new Dictionary<EZone, Zone>();
        }
        zones.Clear();

        RulesManager rm = RulesManager.Instance;
        DefinitionsManager dm = DefinitionsManager.Instance;
        Dictionary<string, DefinitionNode> defs = dm.GetDefinitions("adsDefinitions");

        //foreach zone defined in gamesData
        foreach (KeyValuePair<string, DefinitionNode> pair in defs) {
            //Get its sku
            string zoneSku = rm.Ads_GetZoneSku(pair.Value);

            EZone zoneId = SkuToEZone(zoneSku);
            if( zoneId == EZone.Invalid ) {
                LogError(zoneSku + " defined in " + pair.Key + " is not a valid zone");
                continue;
            }

            //Avoid adding the same zone twice
            if (zones.ContainsKey(zoneId)) {
                LogError("More than one definition found for zone sku " + zoneSku);
                continue;
            }

            //Create it
            Zone zone = new Zone(zoneId, pair.Value);
            zones.Add(zoneId, zone);
        }
    }

    //Load the zone data returned by server
    private void Zones_LoadData(JSONNode _data)
    {
        // Logging is done before the null checks, so an empty answer logs an empty string.
        if (log) {
            string dataStr = string.Empty;
            if (_data != null) {
                dataStr += _data.ToString();
            }
            Log("LoadData: " + dataStr);
        }

        if (zones == null) {
            return;
        }

        //Reset zones data
        foreach (KeyValuePair<EZone, Zone> pair in zones) {
            if (pair.Value != null) {
                pair.Value.Clear();
            }
        }

        if (_data == null) {
            return;
        }

        JSONClass zonesDataObj = _data.AsObject;
        if( zonesDataObj == null ) {
            return;
        }

        //foreach zone returned by response
        foreach (KeyValuePair<string, JSONNode> pair in zonesDataObj.m_Dict) {
            string zoneSku = pair.Key;

            EZone zoneId = SkuToEZone(zoneSku);
            // Unknown keys map to Invalid, which is never registered, and are logged and skipped.
            if (!zones.ContainsKey(zoneId)) {
                LogError("No zone " + zoneSku + " registered in valid zones");
                continue;
            }

            zones[zoneId].LoadData(pair.Value);
        }
    }

    //Returns whether the user is entitled to see the ad
    public bool Zones_IsEntitledToAd(EZone _zoneId) {
        // A valid zone with no definition stays entitled, because only a registered zone's own
        // checks can refuse it.
        bool ret = IsReady 
            && _zoneId != EZone.Invalid 
            && Error_TimeToWait <= 0;

        if (ret && zones != null && zones.ContainsKey(_zoneId)) {
            ret = zones[_zoneId].IsEntitledToAd();
        }

        return ret;
    }

    //Initiate watching an ad of the specified zone
    public void Zones_WatchAd( EZone _zoneId, AdsEngine.OnPlayVideoOver _onOver) {
        // If the user is not entitled, nothing plays and the callback is never called.
        if (Zones_IsEntitledToAd(_zoneId)) {
            Play_PlayVideo(_zoneId, _onOver);
        }
    }

    //Cancel watching an ad of the specified zone
    public void Zones_CancelAd( EZone _zoneId) {
        // The zone is ignored; whatever the engine has pending is cancelled.
        Play_CancelVideo(_zoneId);
    }

    //Called when an ad has been watched by the user
    public void Zones_OnAdWatched( EZone _zoneId ) {
        // Entitlement is checked again when the ad finishes. If the batch or cooldown changed
        // since the start, the ad is logged and neither counted nor rewarded.
        if (!Zones_IsEntitledToAd(_zoneId)) {
            LogError("Zones_OnAdWatched called for zone " + _zoneId + " but user is not entitled to");
            return;
        }

        //On Zone any ad watched
        if (zones != null && zones.ContainsKey(_zoneId)) {
            Zone zone = zones[_zoneId];
            zone.OnAdWatched();

            //Items
            string itemSku = zone.ItemRewardSku;
            if (!string.IsNullOrEmpty(itemSku)) {
                // Each watched ad grants one of the zone's reward item when one is configured.
                InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ITEM, itemSku, 1, false);
            }

            InstanceManager.RequestNetwork.Ads_OnAdPlayed( adsEngine.GetProviderSku(), EZoneToSku( _zoneId), zone.AdSku, itemSku );
        }
    }

    public long Zones_GetTotalAdsWatched( EZone _zoneId) {
        long ret = 0;
        // Counts read as 0 until IsReady.
        if (IsReady && zones != null && zones.ContainsKey(_zoneId)) {
            ret = zones[_zoneId].TotalAdsWatched;
        }
        return ret;
    }

	public long Zones_GetAdsWatchedInCurrentBatchAmount( EZone _zoneId ) {
        long ret = 0;
        if (IsReady && zones != null && zones.ContainsKey(_zoneId)) {
            ret = zones[_zoneId].AdsWatchedInCurrentBatchAmount;
        }
        return ret;
    }

    public string Zones_GetAdReward(EZone _zoneId) {
        string ret = null;
        // These reads do not need IsReady; they return null or 0 only when the zone is missing.
        if (zones != null && zones.ContainsKey(_zoneId)) {
            ret = zones[_zoneId].ItemRewardSku;
        }
        return ret;
    }

    public int Zones_GetMinRepair(EZone _zoneId) {
        int ret = 0;
        if (zones != null && zones.ContainsKey(_zoneId)) {
            ret = zones[_zoneId].MinRepair;
        }
        return ret;
    }

    public void Zones_OnAdOffered( EZone _zoneId) {
        if (zones != null && zones.ContainsKey(_zoneId)) {
            Zone zone = zones[_zoneId];
            InstanceManager.MetricsManager.AdsNewState(EZoneToSku(_zoneId), MetricsManager.EAdsStateStep.Shown, zone.TotalAdsWatched, zone.AdsWatchedInCurrentBatchAmount );
        }
    }

    //PLAY ---------------------------------------------------

    private void Play_Reset() {
        playZoneId = EZone.Invalid;
        playOnOver = null;
    }

    //Request an ad video to be shown
    private void Play_PlayVideo( EZone _zoneId, AdsEngine.OnPlayVideoOver _playOnOver ) {

        // adZoneForMetrics is cleared and set again only for a registered zone, so the engine's
        // own metrics stay off otherwise. The engine reports to Play_OnVideoOver, which forwards
        // to the stored callback.
        if (adsEngine == null) {
            return;
        }

        //Cache request data
        playZoneId = _zoneId;
        adsEngine.adZoneForMetrics = null;

        //Zone as requested
        if (zones != null && zones.ContainsKey(playZoneId)) {
            InstanceManager.MetricsManager.AdsReady(EZoneToSku(playZoneId), MetricsManager.EAdsReadyStep.Started );

            Zone zone = zones[playZoneId];
            InstanceManager.MetricsManager.AdsNewState(EZoneToSku(playZoneId), MetricsManager.EAdsStateStep.Clicked, zone.TotalAdsWatched, zone.AdsWatchedInCurrentBatchAmount );
            adsEngine.adZoneForMetrics = EZoneToSku(playZoneId);
        }

        playOnOver = _playOnOver;

        adsEngine.PlayVideo( Play_OnVideoOver );
    }

    //Cancel video
    private void Play_CancelVideo(EZone _zoneId)
    {
        if (adsEngine == null) {
            return;
        }

        adsEngine.CancelVideo();
    }

    //Although the ad has finished the result could be "closed by user", etc.
    public void Play_OnVideoOver( AdsEngine.EPlayVideoOver _result ) {

        // A result with no pending play, such as a repeat after Play_Reset, is ignored.
        if (playZoneId == EZone.Invalid) {
            LogError("Play_OnVideoOver called but no request had been done");
            return;
        }

        // On Finish
        if (_result == AdsEngine.EPlayVideoOver.FINISHED) {
            // Counting and rewarding happen before the caller's callback, so the callback sees
            // updated counts.
            Zones_OnAdWatched(playZoneId);
        
        // On error or time out
        }else if ( _result == AdsEngine.EPlayVideoOver.NOT_AVAILABLE || _result == AdsEngine.EPlayVideoOver.TIMEOUT) {
            //Dont let play another ad for a few seconds
            Error_TimeToWait = RulesManager.Instance.GetSettingsWaitingTimeAfterErrorInAd();
        }

        if (playOnOver != null) {
            playOnOver(_result);
        }

        // The readiness metric is Done only for FINISHED; every other outcome is Error.
        MetricsManager.EAdsReadyStep rwStep = MetricsManager.EAdsReadyStep.Error;
        if (_result == AdsEngine.EPlayVideoOver.FINISHED) {
            rwStep = MetricsManager.EAdsReadyStep.Done;
        }
        InstanceManager.MetricsManager.AdsReady( EZoneToSku(playZoneId), rwStep );

        if (zones != null && zones.ContainsKey(playZoneId)) {
            MetricsManager.EAdsStateStep rwStep2 = MetricsManager.EAdsStateStep.Success;
            // Closed maps to Abandoned, unavailable or timeout to Error, and finished to Success.
            switch (_result) {
                case AdsEngine.EPlayVideoOver.CLOSED_BY_USER:
                    rwStep2 = MetricsManager.EAdsStateStep.Abandoned;
                    break;

                case AdsEngine.EPlayVideoOver.NOT_AVAILABLE:
                case AdsEngine.EPlayVideoOver.TIMEOUT:
                    rwStep2 = MetricsManager.EAdsStateStep.Error;
                    break;
     
                case AdsEngine.EPlayVideoOver.FINISHED:
                    rwStep2 = MetricsManager.EAdsStateStep.Success;
                    break;
            }

            Zone zone = zones[playZoneId];
            InstanceManager.MetricsManager.AdsNewState(EZoneToSku(playZoneId), rwStep2, zone.TotalAdsWatched, zone.AdsWatchedInCurrentBatchAmount );
        }
        
        // Resetting last sends later stray results to the guard above.
        Play_Reset();
    }

    // OTHER -----------------------------------------------------

    //This delay avoids playing another ad inmediatelly after an error occurred when playing previous ad
    private float Error_TimeToWait { get; set; }

    // HELPERS ---------------------------------------------------------------

    private const string LOG_TAG = "[AdsManager] ";

    /// <summary>
    /// The static log flag gates all three helpers.
    /// </summary>
    private static void Log( string _msg ) {
        if (log) {
            Debug.Log(LOG_TAG + _msg);
        }
    }

    private static void LogError( string _msg ) {
        if (log) {
            Debug.LogError(LOG_TAG + _msg);
        }
    }

    private static void LogWarning( string _msg ) {
        if (log) {
            Debug.LogWarning(LOG_TAG + _msg);
        }
    }
}
