/*
 * Client side of the game server protocol: each public method packs its arguments with P into a
 * JSON object and passes an action name to the subclass's Send. Dispatch processes an answer
 * together with its per-call callback. It keeps the server clock offset, stores uid and token from
 * auth and merge answers, and marks the session logged in after login. It then forwards specific
 * actions to the managers handling them and notifies at most one listener family, chosen by action
 * name. Per-call callbacks run first and get a null response on error.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public abstract class RequestNetwork : MonoBehaviour
{
	public delegate void OnAuthResponse(JSONNode response);
	public delegate void OnMergeResponse(JSONNode response);
	public delegate void OnMergeResponseError(JSONNode response);
	public delegate void OnRequestAuthKey(string key);
	public delegate void OnActionResponse(string action, JSONNode response);
	public delegate void OnActionResponseError(string action, JSONNode response);

	public enum EPvPMatchFinishReason { Battle, Cancel, RtError, BattlesDisabled, UserQuitted }

	/// <summary>
	/// Game, leaderboard and social each have a success and an error delegate; auth and merge
	/// successes, and merge errors, use their own instead.
	/// </summary>
	public OnAuthResponse onAuthResponse;
	public OnMergeResponse onMergeResponse;
	public OnMergeResponseError onMergeResponseError;
	public OnRequestAuthKey onAuthKey;
	public OnActionResponse onGameResponse;
	public OnActionResponseError onGameResponseError;
	public OnActionResponse onLeaderboardResponse;
	public OnActionResponseError onLeaderboardResponseError;
	public OnActionResponse onSocialResponse;
	public OnActionResponseError onSocialResponseError;

	public string uid;
	/// <summary>
	/// Numeric form of uid, 0 when uid does not parse.
	/// </summary>
	public long i_uid;
	public string token;
	/// <summary>
	/// Replaced by Authenticate with the path stripped of slashes.
	/// </summary>
	public string platform = "anonymous";
	public string serverUrl;
	public string Country;
	public string ClientVersion = "1.0";
	public string ClientBuild = "1";

	/// <summary>
	/// Set only by a successful login answer.
	/// </summary>
	protected bool logged;
	/// <summary>
	/// Seconds added to local Unix time to get server time.
	/// </summary>
	protected double serverTimeOffset;
	/// <summary>
	/// Seed state of GetWorldMapRandomInRange, starting from the tick count.
	/// </summary>
	private int randomSeed = Environment.TickCount;

	public abstract bool IsOnline();
	public abstract bool HasConnection();
	public abstract void UpdateAssets(Action<string, string, string> _onDone);
	protected abstract void Send(string _action, JSONClass _data, OnActionResponse _onDone = null);

	public bool IsLogged()
	{
		return logged;
	}

	public long GetServerTime()
	{
		// Example: if the server reported 1010 when the local clock read 1000, the offset is 10,
		// so a later local 1500 returns 1510.
		return (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds + serverTimeOffset);
	}

	public int GetWorldMapRandomInRange(int _min, int _max)
	{
		// A linear congruential step; unchecked lets the multiply wrap instead of throwing.
		randomSeed = unchecked(randomSeed * 1103515245 + 12345);
		// Drops the low 8 bits and takes a remainder, so the result lies in [_min, _max): _min 3
		// and _max 7 give 3 plus 0 to 3; an empty or reversed range returns _min.
		return _max <= _min ? _min : _min + (int)((uint)(randomSeed >> 8) % (uint)(_max - _min));
	}

	/// <summary>
	/// Builds a JSON object from alternating keys and values, e.g. P("sid", 5, "sku", null) gives
	/// {"sid":"5"}; a trailing key without a value is ignored.
	/// </summary>
	protected static JSONClass P(params object[] _kv)
	{
		JSONClass o = new JSONClass();
		for (int i = 0; i + 1 < _kv.Length; i += 2)
		{
			object v = _kv[i + 1];
			// A null value drops its key, which is how optional arguments are left out.
			if (v == null) continue;
			// Checks run in order: JSON as is, Transaction as its JSON, bool as the strings "true"
			// or "false", dictionaries before the general enumerable case since they enumerate
			// too, and anything else through invariant-culture formatting, so 1.5 stays "1.5"
			// under any locale.
			if (v is JSONNode) o.Add((string)_kv[i], (JSONNode)v);
			else if (v is Transaction) o.Add((string)_kv[i], ((Transaction)v).ToJSON());
			else if (v is bool) o.Add((string)_kv[i], (bool)v ? "true" : "false");
			else if (v is System.Collections.IDictionary)
			{
				JSONClass d = new JSONClass();
				// Keys and values become strings, with a null value becoming an empty string.
				foreach (System.Collections.DictionaryEntry e in (System.Collections.IDictionary)v) d.Add(e.Key.ToString(), e.Value == null ? "" : e.Value.ToString());
				o.Add((string)_kv[i], d);
			}
			else if (v is System.Collections.IEnumerable && !(v is string))
			{
				// Strings are excluded since they would otherwise enumerate into characters; each
				// element becomes a string unless it is a Transaction.
				JSONArray a = new JSONArray();
				foreach (object e in (System.Collections.IEnumerable)v) a.Add(e is Transaction ? ((Transaction)e).ToJSON() : (JSONNode)e.ToString());
				o.Add((string)_kv[i], a);
			}
			else o.Add((string)_kv[i], Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
		}
		return o;
	}

	// Every answer passes here: server time, identity, then the listeners and the managers that wait for it.
	protected void Dispatch(string _action, JSONNode _res, bool _error, OnActionResponse _onDone)
	{
		// A null answer becomes an empty object, so the lookups below never touch null.
		if (_res == null) _res = new JSONClass();
		// A non-empty serverTime resets the offset to server time minus local Unix time, on errors
		// too.
		if (_res["serverTime"] != null && _res["serverTime"].Value != "")
		{
			serverTimeOffset = _res["serverTime"].AsDouble - DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
		}
		if (_error)
		{
			Debug.Log("RequestNetwork error " + _action + ": " + _res.ToString());
			// Per-call callbacks see null on error, which is why callers test the response.
			if (_onDone != null) _onDone(_action, null);
			// Merge errors go to their own listener, actions containing "leaderboard" to the
			// leaderboard one, "/api/social" ones to the social one, and all else, auth included,
			// to the game error listener.
			if (_action == "auth/merge") { if (onMergeResponseError != null) onMergeResponseError(_res); }
			else if (_action.Contains("leaderboard")) { if (onLeaderboardResponseError != null) onLeaderboardResponseError(_action, _res); }
			else if (_action.StartsWith("/api/social")) { if (onSocialResponseError != null) onSocialResponseError(_action, _res); }
			else if (onGameResponseError != null) onGameResponseError(_action, _res);
			return;
		}
		// The callback runs before any state below changes, so during a login answer it still sees
		// logged unset.
		if (_onDone != null) _onDone(_action, _res);
		switch (_action)
		{
			case "auth":
				// TryParse leaves i_uid at 0 when uid is not numeric.
				uid = _res["uid"];
				long.TryParse(uid, out i_uid);
				token = _res["token"];
				// Country keeps its previous value when the answer has none.
				if (_res["country"] != null && _res["country"].Value != "") Country = _res["country"];
				if (onAuthKey != null && _res["key"] != null) onAuthKey(_res["key"]);
				if (onAuthResponse != null) onAuthResponse(_res);
				// Auth returns here, so the game listeners never see it.
				return;
			case "auth/merge":
				// Merge replaces uid and token only with non-empty values.
				if (_res["uid"] != null && _res["uid"].Value != "") { uid = _res["uid"]; long.TryParse(uid, out i_uid); }
				if (_res["token"] != null && _res["token"].Value != "") token = _res["token"];
				if (onMergeResponse != null) onMergeResponse(_res);
				return;
			case "login":
				// IsLogged turns true here; StoreManager's purchase gate and receipt wait depend
				// on it.
				logged = true;
				break;
			case "ads/get":
				// Each forwarding is skipped when its manager is absent; the answer still reaches
				// the listeners below.
				if (InstanceManager.AdsManager != null) InstanceManager.AdsManager.OnRequestGetDone(_res);
				break;
			case "leagues/get":
				if (InstanceManager.LeaguesManager != null) InstanceManager.LeaguesManager.OnRankingListReceived(_res.AsObject);
				break;
			case "factions/userWar":
				if (InstanceManager.FactionsManager != null) InstanceManager.FactionsManager.UserWar_OnRequestResponse(_res);
				break;
			case "factions/currentWar":
				if (InstanceManager.FactionsManager != null) InstanceManager.FactionsManager.NextAvailableWar_OnRequestResponse(_res);
				break;
			case "factions/join":
				if (InstanceManager.FactionsManager != null) InstanceManager.FactionsManager.NextAvailableWar_OnRequestJoinWarResponse(_res);
				break;
			case "daily/get":
			// Get and renew answers go to the same handler.
			case "daily/renew":
				if (InstanceManager.DailyMissionsController != null) InstanceManager.DailyMissionsController.OnDailyMissionsReceived(_res);
				break;
			case "device/settings":
				if (InstanceManager.CustomSettings != null) InstanceManager.CustomSettings.LoadSettings(_res);
				break;
			case "fleet/accept":
				if (InstanceManager.FleetManager != null) InstanceManager.FleetManager.OnServerResponse_AcceptExploration(_res);
				break;
			case "feats/sync":
				// Only the featLog part of the answer is passed on.
				if (InstanceManager.MyUserData != null && InstanceManager.MyUserData.featManager != null) InstanceManager.MyUserData.featManager.OnSyncFeatLog(_res["featLog"]);
				break;
			case "purchase/ship":
				// The bought ship takes the sid the server made it with.
				if (InstanceManager.MyUserData != null) foreach (ShipData s in InstanceManager.MyUserData.availableShips) if (s.sid == 0 && s.sku == _res["sku"].Value) s.sid = _res["sid"].AsInt;
				break;
		}
		// A "/api/leaderboard/..." action contains "leaderboard" and so goes to the leaderboard
		// listener, not the game one.
		if (_action.Contains("leaderboard")) { if (onLeaderboardResponse != null) onLeaderboardResponse(_action, _res); }
		else if (_action.StartsWith("/api/social")) { if (onSocialResponse != null) onSocialResponse(_action, _res); }
		else if (onGameResponse != null) onGameResponse(_action, _res);
	}

	// Identity and session
	public void Authenticate(string _url, string _path, string _id, string _key)
	{
		// An empty url keeps the current server.
		if (!string.IsNullOrEmpty(_url)) serverUrl = _url;
		// The path minus surrounding slashes becomes platform, e.g. "/guest/" gives "guest".
		platform = _path.Trim('/');
		// A null Country is left out of the request by P.
		Send("auth", P("path", _path, "id", _id, "key", _key, "platform", platform, "country", Country));
	}
	public void Merge(string _platform, string _id, string _key, bool _force)
	{
		// force goes out as the string "true" or "false".
		Send("auth/merge", P("platform", _platform, "id", _id, "key", _key, "force", _force));
	}
	/// <summary>
	/// Its answer is what sets logged in Dispatch.
	/// </summary>
	public void Login() { Send("login", P("version", ClientVersion, "build", ClientBuild)); }
	public void RequestUniverse() { Send("universe", P()); }
	public void ForceOutOfSync() { Send("debug/outOfSync", P()); }
	public void RequestDeviceSettings() { Send("device/settings", P("model", SystemInfo.deviceModel)); }
	public void SetLanguage(string _iso) { Send("user/language", P("language", _iso)); }
	public void SaveUserName(string _name)
	{
		// The local name and the change event follow only a successful answer, since errors reach
		// the callback with null.
		Send("user/name", P("name", _name), (a, r) =>
		{
			if (r == null) return;
			InstanceManager.MyUserData.userName = _name;
			EventManager.Instance.DispatchEvent(EventManager.EventName.UserNameChanged);
		});
	}
	public void AddSocialApi(string _platform, string _id, string _token) { Send("/api/social/add", P("platform", _platform, "id", _id, "token", _token)); }
	public void GetSocialMapping(JSONNode _ids) { Send("/api/social/mappings", P("ids", _ids)); }
	/// <summary>
	/// Also sent by StoreManager right after a receipt goes out for verification.
	/// </summary>
	public void PendingTransactions(bool _fromWelcome) { Send("purchase/pending", P("welcome", _fromWelcome)); }
	public void SimulatePurchaseTransaction(string _productId) { Send("purchase/simulate", P("productId", _productId)); }
	/// <summary>
	/// Its successful answer is the "purchase/verify" action StoreManager.OnVerified waits for.
	/// </summary>
	public void VerifyPurchase(string _json, string _signature) { Send("purchase/verify", P("receipt", _json, "signature", _signature)); }
	/// <summary>
	/// The callback gets the answer as JSON text, or an empty string on error.
	/// </summary>
	public void Customizer_PreRequest(Action<string> _onDone) { Send("customizer/pre", P(), (a, r) => _onDone(r == null ? "" : r.ToString())); }
	public void Customizer_Request(Action<string> _onDone) { Send("customizer", P(), (a, r) => _onDone(r == null ? "" : r.ToString())); }
	public void CustomizerPopupWithRewardNotified(object _code, object _type) { Send("customizer/notified", P("code", _code, "type", _type)); }

	// Debug and cheats
	public void DebugAction(string _action, object _data = null) { Send("debug/action", P("name", _action, "data", _data)); }
	public void DebugMemoryMonitor(JSONClass _report) { Send("debug/memory", P("report", _report)); }
	public void SendCheat(string _cheat) { Send("cheat", P("cheat", _cheat)); }
	/// <summary>
	/// A null _sku is omitted; amount goes out as an invariant-culture string.
	/// </summary>
	public void SendCheatAddCurrency(string _currency, long _amount, string _sku = null) { Send("cheat/currency", P("currency", _currency, "amount", _amount, "sku", _sku)); }
	public void ResetDemo() { Send("demo/reset", P()); }

	// Flags
	public void SetFlag(string _category, string _flag, string _value, bool _now) { Send("flags/set", P("category", _category, "flag", _flag, "value", _value)); }
	public void RemoveFlag(string _category, string _flag, bool _now) { Send("flags/remove", P("category", _category, "flag", _flag)); }
	public void RemoveFlagsCategory(string _category, bool _now) { Send("flags/removeCategory", P("category", _category)); }

	// Ships and rooms
	public void SelectShip(int _sid) { Send("ship/select", P("sid", _sid)); }
	/// <summary>
	/// The ship arrives as a string and is parsed so it is sent as a nested object, not quoted
	/// text.
	/// </summary>
	public void UpdateShip(string _shipJson) { Send("ship/update", P("ship", JSON.Parse(_shipJson))); }
	public void SaveEditShip(ShipData _ship) { Send("ship/edit", P("ship", _ship.ToJSON())); }
	public void SaveTuningShip(ShipData _ship) { Send("ship/tuning", P("ship", _ship.ToJSON())); }
	/// <summary>
	/// Without a transaction, the key is left out.
	/// </summary>
	public void RepairShip(int _sid, int _hp, int _time, Transaction _tr = null) { Send("ship/repair", P("sid", _sid, "hp", _hp, "time", _time, "transaction", _tr)); }
	public void SpeedUpRepairShip(int _sid, object _time, object _prevHp, object _hp, Transaction _tr) { Send("ship/speedUpRepair", P("sid", _sid, "time", _time, "prevHp", _prevHp, "hp", _hp, "transaction", _tr)); }
	public void StartUpgradeShip(int _sid, string _sku, Transaction _tr) { Send("ship/upgrade/start", P("sid", _sid, "sku", _sku, "transaction", _tr)); }
	public void InstantUpgradeShip(int _sid, string _sku, Transaction _tr) { Send("ship/upgrade/instant", P("sid", _sid, "sku", _sku, "transaction", _tr)); }
	public void SpeedUpUpgradeShip(int _sid, long _time, Transaction _tr) { Send("ship/upgrade/speedUp", P("sid", _sid, "time", _time, "transaction", _tr)); }
	public void CancelUpgradeShip(int _sid, Transaction _tr) { Send("ship/upgrade/cancel", P("sid", _sid, "transaction", _tr)); }
	public void DoneUpgradeShip(int _sid, Transaction _tr) { Send("ship/upgrade/done", P("sid", _sid, "transaction", _tr)); }
	public void RoomSystemUpgrade(int _sid, int _index, string _sku, string _upgradedSku, Transaction _tr) { Send("room/upgrade", P("sid", _sid, "index", _index, "sku", _sku, "upgraded", _upgradedSku, "transaction", _tr)); }
	/// <summary>
	/// Same action, without sid and index.
	/// </summary>
	public void RoomSystemUpgrade(string _sku, string _upgradedSku, Transaction _tr) { Send("room/upgrade", P("sku", _sku, "upgraded", _upgradedSku, "transaction", _tr)); }
	public void RoomSystemUnbolt(string _sku, Transaction _tr) { Send("room/unbolt", P("sku", _sku, "transaction", _tr)); }

	// Shop
	public void BuyShip(string _sku, object _reference, Transaction _tr) { Send("purchase/ship", P("sku", _sku, "reference", _reference is ShipData ? ((ShipData)_reference).ToJSON() : _reference, "transaction", _tr)); }
	public void BuySoftCurrency(string _sku, Transaction _tr) { Send("purchase/softCurrency", P("sku", _sku, "transaction", _tr)); }
	public void BuyPack(string _sku, Transaction _tr) { Send("purchase/roompack", P("sku", _sku, "transaction", _tr)); }
	public void OpenPack(string _sku, bool _tutorial, bool _demoStep = false) { Send("roompack/open", P("sku", _sku, "tutorial", _tutorial, "demo", _demoStep)); }
	public void BuyTuningItem(string _sku, Transaction _tr) { Send("purchase/tuning", P("sku", _sku, "transaction", _tr)); }
	public void BuyJunkyard(string _sku, Transaction _tr, object _rewards, object _plunder) { Send("purchase/junkyard", P("sku", _sku, "transaction", _tr, "rewards", _rewards, "plunder", _plunder)); }

	// Missions and world map
	public void MissionsReset() { Send("missions/reset", P()); }
	public void UnlockMainMission(string _sku) { Send("missions/main/unlock", P("sku", _sku)); }
	public void AcceptMainMission(string _sku, string _baton) { Send("missions/main/accept", P("sku", _sku, "baton", _baton)); }
	public void RunMainMission(string _sku) { Send("missions/main/run", P("sku", _sku)); }
	/// <summary>
	/// Object arguments are encoded by their runtime type in P: a dictionary becomes an object of
	/// strings, a list an array.
	/// </summary>
	public void CompleteMainMission(string _sku, string _nextSku, string _baton, bool _success, Transaction _reward, object _score, object _rewardTable) { Send("missions/main/complete", P("sku", _sku, "next", _nextSku, "baton", _baton, "success", _success, "reward", _reward, "score", _score, "rewardTable", _rewardTable)); }
	public void ClearMainMissionPersistenceInFlags() { Send("missions/main/clearFlags", P()); }
	public void AcceptSideMission(object _id, string _sku, string _node, object _steps, string _speech, string _baton, string _rewardTable, int _reward, string _difficulty) { Send("missions/side/accept", P("id", _id, "sku", _sku, "node", _node, "steps", _steps, "speech", _speech, "baton", _baton, "rewardTable", _rewardTable, "reward", _reward, "difficulty", _difficulty)); }
	public void RunSideMission(object _id, string _sku) { Send("missions/side/run", P("id", _id, "sku", _sku)); }
	public void CompleteSideMission(object _id, string _sku, string _baton, bool _success, int _reward, object _score) { Send("missions/side/complete", P("id", _id, "sku", _sku, "baton", _baton, "success", _success, "reward", _reward, "score", _score)); }
	public void CancelSideMission(object _id) { Send("missions/side/cancel", P("id", _id)); }
	public void SaveWorldMapJumpStarted(string _from, string _to) { Send("worldmap/jump/start", P("from", _from, "to", _to)); }
	public void SaveWorldMapJumpReseted() { Send("worldmap/jump/reset", P()); }

	// Features
	public void SyncFeatLog(object _newValues, object _oldValues) { Send("feats/sync", P("new", _newValues, "old", _oldValues)); }
	public void Fleat_AcceptExploration(int _index, string _sku, string _shipSku, object _shipId) { Send("fleet/accept", P("index", _index, "sku", _sku, "shipSku", _shipSku, "shipId", _shipId)); }
	public void Fleat_CancelExploration(int _index) { Send("fleet/cancel", P("index", _index)); }
	public void Fleat_ExplorationCompleted(int _index) { Send("fleet/completed", P("index", _index)); }
	public void Fleat_CollectExplorationReward(int _index, Transaction _tr) { Send("fleet/collect", P("index", _index, "transaction", _tr)); }
	public void Factions_RequestUserWar() { Send("factions/userWar", P()); }
	public void Factions_RequestCurrentWar() { Send("factions/currentWar", P()); }
	public void Factions_JoinCurrentWar(object _warId, string _factionSku) { Send("factions/join", P("warId", _warId, "faction", _factionSku)); }
	public void Factions_CollectRewardWar(object _warId, object _score, object _rewards, object _multiplier) { Send("factions/collect", P("warId", _warId, "score", _score, "rewards", _rewards, "multiplier", _multiplier)); }
	public void DailyMissions_Get() { Send("daily/get", P()); }
	public void DailyMissions_Renew() { Send("daily/renew", P()); }
	public void DailyMissions_Sync(JSONNode _missions) { Send("daily/sync", P("missions", _missions)); }
	public void DailyMissions_NotifyHasExpired() { Send("daily/expired", P()); }
	public void DailyMissions_SetDailyMissionRewarded(string _sku, object _reward) { Send("daily/rewarded", P("sku", _sku, "reward", _reward)); }
	public void LeaguesRequest() { Send("leagues/get", P()); }
	public void LeaguesApplyBonusWhenBattleWon(string _leagueSku, string _rawTransaction) { Send("leagues/bonus", P("league", _leagueSku, "transaction", _rawTransaction)); }
	public void Ads_Get() { Send("ads/get", P()); }
	public void Ads_OnAdPlayed(string _provider, string _zone, string _adSku, string _itemSku) { Send("ads/played", P("provider", _provider, "zone", _zone, "ad", _adSku, "item", _itemSku)); }
	public void RequestPvPMatch(int _hp, int _sid, string _seasonSku) { Send("pvp/match", P("hp", _hp, "sid", _sid, "season", _seasonSku)); }
	public void CleanLeaderboardCache() { Send("leaderboard/clean", P()); }
	public void RequestGlobalLeaderboard() { Send("/api/leaderboard/global", P()); }
	/// <summary>
	/// An empty region falls back to Country.
	/// </summary>
	public void RequestRegionLeaderboard(string _region) { Send("/api/leaderboard/local", P("region", string.IsNullOrEmpty(_region) ? Country : _region)); }
	/// <summary>
	/// The id list is sent as an array of strings.
	/// </summary>
	public void RequestFriendsLeadeboard(List<string> _ids) { Send("/api/leaderboard/friends", P("ids", _ids)); }
}
