/*
 * Keeps the player's state: currencies, profile, owned ships and the current ship. It also holds
 * inventory, mission, feat and flag objects that the constructor creates and Destroy empties;
 * Update forwards each tick to missions and feats. PrepareForPvP records the triggering scene and
 * the ship's HP, which RestoreHpAfterPvP puts back until FinishPvPMatch clears the prepared state.
 * Unlock checks parse "type:param" requirement strings against missions, inventory and ships.
 */
using System.Collections.Generic;

public class UserData
{
	public enum EFlowSite
	{
		SETTLEMENT,
		PVP
	}

	public enum EGameMode
	{
		HANGAR,
		FIGHT
	}

	private const string FLAGS_CATEGORY = "userData";
	private const string REWARDS_CATEGORY = "rewardsTables";

	public long softCurrency;
	public long premiumCurrency;
	public long R1;
	public long R2;
	public long R3;

	public string userName = string.Empty;
	public string country;
	public int elo;
	public int totalWins;
	public int totalLosses;

	public bool playOffline;
	public EGameMode mode = EGameMode.HANGAR;

	public List<ShipData> availableShips = new List<ShipData>();
	public ShipData currentShip;

	public InventoryData inventoryData;
	public MissionData missionData;
	public FeatManager featManager;
	private FlagsData flagsData;

	private EFlowSite flowSite = EFlowSite.SETTLEMENT;
	private bool pvpPrepared;
	private bool pvpIsTutorial;
	private int hpBeforePvP;
	private FlowManager.EScene pvpSceneTriggeredBattle;
	private bool pvpOpenMapAfterBattle;

	private DefinitionNode currentReward;

	public UserData()
	{
		inventoryData = new InventoryData();
		flagsData = new FlagsData();
		missionData = new MissionData(this);
		featManager = new FeatManager();
		country = PlatformUtils.Instance.GetCountryCode();
	}

	public FlagsData FlagsData
	{
		get { return flagsData; }
	}

	public void Update()
	{
		missionData.Update();
		featManager.Update();
	}

	public void Destroy()
	{
		featManager.Destroy();
		missionData.Clear();
		inventoryData.Clear();
		flagsData.Clear();
		availableShips.Clear();
		currentShip = null;
	}

	// Ships

	public int currentShipSid
	{
		get { return currentShip != null ? currentShip.sid : -1; }
		// An sid that is not in availableShips leaves currentShip unchanged. The loop does not
		// stop at a match, so if several ships share an sid the last one wins.
		set
		{
			foreach (ShipData ship in availableShips)
			{
				if (ship.sid == value)
				{
					currentShip = ship;
				}
			}
		}
	}

	public void SetCurrentShip(ShipData _ship)
	{
		if (_ship != null && !availableShips.Contains(_ship))
		{
			AddShip(_ship);
		}
		currentShip = _ship;
	}

	public void AddShip(ShipData _ship)
	{
		// At most one ship per type is kept. A ship of the same type is replaced, and the new ship
		// becomes current if none was current or the replaced ship was.
		ShipData old = GetAvailableShipByType(_ship.type);
		if (old != null)
		{
			availableShips.Remove(old);
		}
		availableShips.Add(_ship);
		if (currentShip == null || currentShip == old)
		{
			currentShip = _ship;
		}
	}

	public ShipData GetAvailableShipByType(string _type)
	{
		foreach (ShipData ship in availableShips)
		{
			if (ship.type == _type)
			{
				return ship;
			}
		}
		return null;
	}

	// Flow site and PvP

	public EFlowSite GetFlowSite()
	{
		return flowSite;
	}

	public void SetFlowSite(EFlowSite _site)
	{
		flowSite = _site;
	}

	public FlowManager.EScene PvP_SceneTriggeredBattle
	{
		get { return pvpSceneTriggeredBattle; }
	}

	public bool PvP_OpenMapAfterBattle
	{
		get { return pvpOpenMapAfterBattle; }
	}

	public void PrepareForPvP(bool _isTutorial, FlowManager.EScene _scene, bool _openMapAfterBattle)
	{
		pvpPrepared = true;
		pvpIsTutorial = _isTutorial;
		pvpSceneTriggeredBattle = _scene;
		pvpOpenMapAfterBattle = _openMapAfterBattle;
		// HP is saved here so RestoreHpAfterPvP can put it back; tutorial matches also switch to
		// offline play.
		hpBeforePvP = currentShip != null ? currentShip.currentHP : 0;
		playOffline = _isTutorial;
		flowSite = EFlowSite.PVP;
	}

	public void RestoreHpAfterPvP()
	{
		// Acts only between PrepareForPvP and FinishPvPMatch; once the match is finished, the
		// saved HP is no longer restored.
		if (pvpPrepared && currentShip != null)
		{
			currentShip.SetHP(hpBeforePvP, false);
		}
	}

	public void FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason _reason)
	{
		if (pvpPrepared)
		{
			Debug.Log("UserData: PvP match finished (" + _reason + ", tutorial " + pvpIsTutorial + ")");
		}
		pvpPrepared = false;
	}

	// Requirements and unlocks. A requirement reads "type:param" ("mission:<mainMissionSku>", "item:<itemSku>").

	public bool MeetsRequirement(string _requirement)
	{
		if (string.IsNullOrEmpty(_requirement))
		{
			return true;
		}
		// The string is split at the first colon. "item:abc" gives type "item" and param "abc";
		// "ship" with no colon gives an empty param. Unknown types log a warning and fail.
		int sep = _requirement.IndexOf(':');
		string type = sep < 0 ? _requirement : _requirement.Substring(0, sep);
		string param = sep < 0 ? string.Empty : _requirement.Substring(sep + 1);
		switch (type)
		{
			case "mission":
				return missionData.HasMainMissionBeenCompleted(param);
			case "item":
				return inventoryData.HasItem(InventoryData.EItemType.ITEM, param);
			case "room":
				return inventoryData.HasItem(InventoryData.EItemType.ROOM, param);
			case "ship":
				return GetAvailableShipByType(param) != null;
		}
		Debug.LogWarning("UserData: unknown requirement " + _requirement);
		return false;
	}

	public bool MeetsRequirement(string _category, string _sku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(_category, _sku);
		// A sku missing from the category counts as not met; otherwise the requirement string that
		// RulesManager reads from the definition is checked.
		return def != null && MeetsRequirement(RulesManager.Instance.GetRequirement(def));
	}

	public bool IsItemUnlocked(string _itemSku)
	{
		return MeetsRequirement("items", _itemSku);
	}

	public bool IsItemUnlockedWithTheNextMission(string _itemSku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemSku);
		Mission main = missionData.GetMainMission();
		// Targets the mission after the main one once that is completed, or the main one while it
		// is still open. With no main mission, or no next sku, the method returns false.
		string next = main == null ? null : main.State == Mission.EState.Completed ? missionData.GetNextCurrentMainMissionSku() : main.Sku;
		return def != null && !string.IsNullOrEmpty(next) && RulesManager.Instance.GetRequirement(def) == "mission:" + next;
	}

	// Reward table of the player's progress: the last one of its category whose requirement is met.

	public DefinitionNode CurrentReward
	{
		get
		{
			if (currentReward == null)
			{
				// Computed on first read from the last completed main mission and then cached; a
				// null result is computed again on every read.
				UpdateCurrentReward(missionData.LastMainMissionCompletedSku);
			}
			return currentReward;
		}
	}

	public string CurrentRewardSku
	{
		get { return RulesManager.Instance.GetSku(CurrentReward); }
	}

	public void UpdateCurrentReward(string _lastMainMissionCompletedSku)
	{
		// Every passing definition overwrites the previous one, so the result is the last match in
		// dictionary order. A requirement naming the given mission sku counts as met even if
		// missionData does not report that mission completed.
		currentReward = null;
		Dictionary<string, DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitions(REWARDS_CATEGORY);
		if (defs == null)
		{
			return;
		}
		foreach (DefinitionNode def in defs.Values)
		{
			string req = RulesManager.Instance.GetRequirement(def);
			if (MeetsRequirement(req) || req == "mission:" + _lastMainMissionCompletedSku)
			{
				currentReward = def;
			}
		}
	}

	public string GetLastMissionCompleted()
	{
		return missionData.LastMainMissionCompletedSku;
	}

	// Flags kept for the player

	public bool HasBeenGrantedNotificationsSpeech()
	{
		return flagsData.GetFlagAsBool(FLAGS_CATEGORY, "grantNotificationsSpeechShown");
	}

	public void SaveShowedGrantNotificationsSpeech(bool _value)
	{
		flagsData.SetFlagAsBool(FLAGS_CATEGORY, "grantNotificationsSpeechShown", _value, true);
	}

	public void FreeRoomPackHasBeenBought()
	{
		// A negative stored count is treated as 0 before one is added.
		int count = System.Math.Max(0, flagsData.GetFlagAsInt(FLAGS_CATEGORY, "freeRoomPacksBought"));
		flagsData.SetFlag(FLAGS_CATEGORY, "freeRoomPacksBought", (count + 1).ToString(), true);
	}
}
