/*
 * Stands in for the game server when the game runs without one. Each action given to Send is
 * answered a frame later by Handle, which builds the reply from a JSON state kept in PlayerPrefs
 * and passes it to Dispatch without an error flag. LoadState reads or creates that state once and
 * caches it. Most actions that change the state end by copying the live user data over the stored
 * user and saving. Actions that only read, or that the offline game ignores, return before that
 * save. UserToJSON turns the in-memory player into the same shape the universe answer carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class RequestNetworkOffline : RequestNetwork
{
	/// <summary>
	/// PlayerPrefs key of the saved state; the same key plus "Used" marks that a state has been
	/// loaded on this device before.
	/// </summary>
	private const string KEY_STATE = "offlineUniverse";
	/// <summary>
	/// Cached state with a "user" and a "flags" object; null until LoadState first runs.
	/// </summary>
	private JSONClass state;

	public override bool IsOnline()
	{
		return false;
	}

	public override bool HasConnection()
	{
		return true;
	}

	public override void UpdateAssets(Action<string, string, string> _onDone)
	{
		TextAsset lut = Resources.Load("assetsLUT", typeof(TextAsset)) as TextAsset;
		// Without a shipped assetsLUT resource the callback gets an empty "local" table; the
		// status passed is "200" either way.
		_onDone(lut != null ? lut.text : "{\"local\":{}}", "assets", "200");
	}

	protected override void Send(string _action, JSONClass _data, OnActionResponse _onDone = null)
	{
		StartCoroutine(Answer(_action, _data, _onDone));
	}

	// Answers on the next frame, as a server would.
	private IEnumerator Answer(string _action, JSONClass _data, OnActionResponse _onDone)
	{
		// Yielding once makes the callback run after Send has returned, not inside it.
		yield return null;
		Dispatch(_action, Handle(_action, _data), false, _onDone);
	}

	private JSONClass LoadState()
	{
		if (state == null)
		{
			string saved = PlayerPrefs.GetString(KEY_STATE, "");
			// A fresh state is used when nothing is saved, or when the config asks for initial
			// values offline and the "Used" marker is still absent.
			bool initial = string.IsNullOrEmpty(saved) || (InstanceManager.Config != null && InstanceManager.Config.UsePersistenceInitialValuesOffline() && !PlayerPrefs.HasKey(KEY_STATE + "Used"));
			// A saved string that does not parse to a JSON object also falls through to a new
			// state below.
			state = initial ? null : JSON.Parse(saved) as JSONClass;
			if (state == null)
			{
				state = new JSONClass();
				state.Add("user", NewUser());
				state.Add("flags", new JSONClass());
			}
			// Written on the first load, so initial values are only forced until this marker
			// exists.
			PlayerPrefs.SetInt(KEY_STATE + "Used", 1);
		}
		return state;
	}

	// A new player: the first ship of the definitions and the starting currencies of the settings.
	private static JSONClass NewUser()
	{
		JSONClass u = new JSONClass();
		u.Add("userName", "");
		DefinitionNode game = DefinitionsManager.Instance != null ? DefinitionsManager.Instance.GetDefinitionFromCategory("settings", "gameSettings") : null;
		// Currencies are stored as strings; without the settings definition both start at 0.
		u.Add("softCurrency", (game == null ? 0 : game.GetAsLong("initialSoftCurrency", 0)).ToString());
		u.Add("premiumCurrency", (game == null ? 0 : game.GetAsLong("initialPremiumCurrency", 0)).ToString());
		JSONArray ships = new JSONArray();
		// While definitions are not ready or list no ships, the ship list stays empty and no
		// currentShip is set; otherwise the first sku in the list becomes ship sid "1".
		List<string> skus = DefinitionsManager.Instance != null && DefinitionsManager.Instance.IsReady() ? DefinitionsManager.Instance.GetSkuList("ships") : null;
		if (skus != null && skus.Count > 0)
		{
			JSONClass ship = new JSONClass();
			ship.Add("sid", "1");
			ship.Add("sku", skus[0]);
			ship.Add("hp", "-1");
			ship.Add("state", "IDLE");
			// The rooms are copied from the ship data for that sku.
			ship.Add("rooms", ShipData.GetShipDataBySku(skus[0]).ToJSON()["rooms"]);
			ships.Add(ship);
			u.Add("currentShip", "1");
		}
		u.Add("ships", ships);
		// The first main mission is unlocked for a new player.
		string first = RulesManager.Instance != null && DefinitionsManager.Instance != null && DefinitionsManager.Instance.IsReady() ? RulesManager.Instance.GetFirstMainMissionSku() : null;
		if (first != null) u.Add("missions", JSON.Parse("{\"mainMission\":{\"sku\":\"" + first + "\",\"state\":\"UNLOCKED\"}}"));
		return u;
	}

	private void SaveState()
	{
		// Serializes the whole state and flushes PlayerPrefs at once.
		PlayerPrefs.SetString(KEY_STATE, state.ToString());
		PlayerPrefs.Save();
	}

	// The player's data as the universe answer carries it.
	public static JSONClass UserToJSON(UserData _u)
	{
		JSONClass u = new JSONClass();
		u.Add("userName", _u.userName ?? "");
		u.Add("softCurrency", _u.softCurrency.ToString());
		u.Add("premiumCurrency", _u.premiumCurrency.ToString());
		u.Add("R1", _u.R1.ToString());
		u.Add("R2", _u.R2.ToString());
		u.Add("R3", _u.R3.ToString());
		u.Add("elo", _u.elo.ToString());
		u.Add("totalWins", _u.totalWins.ToString());
		u.Add("totalLosses", _u.totalLosses.ToString());
		if (_u.country != null) u.Add("country", _u.country);
		JSONArray ships = new JSONArray();
		foreach (ShipData s in _u.availableShips)
		{
			JSONNode ship = s.ToJSON();
			ship.Add("state", s.CurrentState.ToString());
			// Times are multiplied by 1000 and truncated to whole numbers, e.g. 12.5 is written as
			// "12500".
			ship.Add("startUpgradeTime", ((long)(s.startUpgradeTime * 1000)).ToString());
			ship.Add("startRepairingTime", ((long)(s.startRepairingTime * 1000)).ToString());
			ships.Add(ship);
		}
		u.Add("ships", ships);
		if (_u.currentShip != null) u.Add("currentShip", _u.currentShip.sid.ToString());
		if (_u.inventoryData != null) u.Add("inventory", _u.inventoryData.ToJSON());
		if (_u.missionData != null) u.Add("missions", _u.missionData.ToJSON());
		if (_u.featManager != null) u.Add("featLog", _u.featManager.ToJSON());
		JSONClass fleet = new JSONClass();
		FleetManager.ExplorationData[] explorations = InstanceManager.FleetManager.GetAllExplorationsDatas();
		for (int i = 0; explorations != null && i < explorations.Length; i++)
		{
			// Only running or completed explorations are written, keyed by their position in the
			// array, so keys can skip, e.g. "0" and "2".
			if (explorations[i].state != FleetManager.EExplorationState.RUNNING && explorations[i].state != FleetManager.EExplorationState.COMPLETED) continue;
			JSONClass slot = new JSONClass();
			slot.Add("shipSku", explorations[i].shipSku);
			slot.Add("fleetRewardsSku", explorations[i].fleetRewardsSku);
			slot.Add("timeOver", ((long)(explorations[i].timeOver * 1000)).ToString());
			// The loot is read from the reward definition at the slot's own index i.
			slot.Add("lootSC", Rules.GetFleetRewardDef(explorations[i].fleetRewardsSku).lootSC[i].ToString());
			slot.Add("state", explorations[i].state.ToString());
			fleet.Add(i.ToString(), slot);
		}
		u.Add("fleet", fleet);
		u.Add("lastFreeRoomPack", ((long)(InstanceManager.ShopManager.LastFreeRoomPackBoughtAtTimeStamp * 1000)).ToString());
		return u;
	}

	private JSONNode Handle(string _action, JSONClass _data)
	{
		JSONClass st = LoadState();
		JSONClass res = new JSONClass();
		// Every answer carries the server time, early returns included.
		res.Add("serverTime", GetServerTime().ToString());
		switch (_action)
		{
			case "auth":
				// The uid is made once per device and reused; Random.Range with ints excludes its
				// upper bound, so the value lies in 1 to int.MaxValue - 1.
				string id = PlayerPrefs.GetString("offlineUid", "");
				if (string.IsNullOrEmpty(id))
				{
					id = UnityEngine.Random.Range(1, int.MaxValue).ToString();
					PlayerPrefs.SetString("offlineUid", id);
				}
				res.Add("uid", id);
				res.Add("token", "offline");
				res.Add("config", new JSONClass());
				return res;
			case "auth/merge":
			case "login":
			case "customizer":
			case "customizer/pre":
				// These answer with only the server time and leave the state unsaved.
				return res;
			case "universe":
				res.Add("user", st["user"]);
				res.Add("flags", st["flags"]);
				return res;
			case "flags/set":
				// A missing category, or one that is not an object, is replaced by an empty object
				// before the flag is set.
				if (st["flags"][_data["category"].Value] == null || st["flags"][_data["category"].Value].AsObject == null) st["flags"].Add(_data["category"], new JSONClass());
				st["flags"][_data["category"].Value].Add(_data["flag"], _data["value"]);
				break;
			case "flags/remove":
				if (st["flags"][_data["category"].Value] != null) st["flags"][_data["category"].Value].Remove(_data["flag"].Value);
				break;
			case "flags/removeCategory":
				st["flags"].Remove(_data["category"].Value);
				break;
			case "demo/reset":
				// Add replaces the existing user and flags, and the state is saved here because
				// returning skips the trailing copy of live user data, which would otherwise
				// overwrite the reset user.
				st.Add("user", NewUser());
				st.Add("flags", new JSONClass());
				SaveState();
				return res;
			case "pvp/match":
				res.Add("battlesDisabled", "true");
				return res;
			case "leagues/get":
				List<string> seasons = DefinitionsManager.Instance.GetSkuList("seasons");
				// The first season sku, or an empty string when there are none.
				res.Add("seasonSku", seasons != null && seasons.Count > 0 ? seasons[0] : "");
				res.Add("seasonTimeLeft", "604800000");
				return res;
			case "roompack/open":
				// A room for each element of the pack's context; in the shop's tutorial the first is the room it teaches to install.
				List<string> rooms = new List<string>();
				foreach (DefinitionNode e in DefinitionsManager.Instance.GetDefinitionsListByVariable("roomPackElementDefinitions", "context", DefinitionsManager.Instance.GetDefinitionFromCategory("items", _data["sku"]).Get("sequenceContext")))
				{
					rooms.Add(rooms.Count == 0 && _data["tutorial"].AsBool ? RulesManager.Instance.GetSettingsShopTutorialRoomSku() : DefinitionsManager.Instance.GetDefinitionFromCategory("items", e.Get("itemSku")).Get("useAction"));
				}
				// The room skus go back as one comma-separated string.
				res.Add("rooms", string.Join(",", rooms.ToArray()));
				// A held pack opened (at load) is used up; a pack bought in the shop was never held.
				if (InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ITEM, _data["sku"]) > 0) InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ITEM, _data["sku"], -1, false);
				break;
			case "fleet/accept":
				res.Add("shipSku", _data["shipSku"]);
				// The loot comes from the named reward definition at the index the game sent.
				res.Add("lootSC", Rules.GetFleetRewardDef(_data["sku"]).lootSC[_data["index"].AsInt].ToString());
				break;
			case "user/name":
				// The game sets the user's name on this answer: the device keeps the name it was sent.
				st["user"].Add("userName", _data["name"]);
				SaveState();
				return res;
			case "feats/sync":
				// The game names its amounts after the change "old": the device's log answers them as they are now.
				res.Add("featLog", _data["old"]);
				break;
			case "/api/leaderboard/global":
			case "/api/leaderboard/local":
			case "/api/leaderboard/friends":
				res.Add("current", new JSONArray());
				return res;
		}
		// Actions that break out of the switch end here: the stored user is replaced by the live
		// user data when that user has at least one ship, then the state is saved.
		if (InstanceManager.MyUserData != null && InstanceManager.MyUserData.availableShips != null && InstanceManager.MyUserData.availableShips.Count > 0)
		{
			st.Add("user", UserToJSON(InstanceManager.MyUserData));
		}
		SaveState();
		return res;
	}
}
