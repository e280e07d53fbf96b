/*
 * Reads game tuning and content rules from the definitions manager and exposes them as typed
 * getters. Global numbers come from the "gameSettings" node in the "settings" category, which
 * LoadRules stores in the settings field. Most other getters take a DefinitionNode and read one
 * key through GetOrEmpty, which turns a null node into an empty string. Lists are stored as
 * semicolon-separated strings and split by SplitList, and enum values are parsed without regard to
 * case, with a fallback. Mission, chapter, rank and danger-level lookups scan category
 * dictionaries on each call instead of caching.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RulesManager : IRulesManager
{
	/// <summary>
	/// ComparePowers compares the underlying integers, so the order of these members means None
	/// &lt; Low &lt; Mid &lt; High.
	/// </summary>
	public enum EPower { None, Low, Mid, High }
	/// <summary>
	/// GetSpeechDef uses the member name as a key prefix, so Success reads keys such as
	/// "Success_descs".
	/// </summary>
	public enum ESpeechPage { P1, P2, Success, Fail, CompletedSuccess }
	public enum EItemType { NONE, SOFT_CURRENCY, PREMIUM_CURRENCY, R_1, R_2, R_3, ROOM_PACK_VOUCHER }
	public enum EShopTutorialType { None, Rooms, RoomsPackages }
	public enum ESeasonConditionType { None, RoomName }

	public class ChapterData
	{
		public string sku;
		public string lastMissionSku;
	}

	public class ChapterOrderData
	{
		/// <summary>
		/// Both orders are 1-based, and 0 means the chapter or the mission was not found.
		/// </summary>
		public int ChapterOrder;
		public int MissionOrderInChapter;
	}

	public class FactionWarScoreRewardLevel
	{
		public long Score;
		public string RewardSku;
	}

	private static RulesManager instance;
	/// <summary>
	/// Starts as an empty node so the getters work before LoadRules. LoadRules replaces it, and
	/// uses an empty node again when "gameSettings" is missing.
	/// </summary>
	public DefinitionNode settings = new DefinitionNode();
	public float minHP;
	public float askForRepair;
	/// <summary>
	/// The value 1 holds only until LoadRules runs, which applies its own default of 1.5.
	/// </summary>
	public float criticalBaseInc = 1f;

	/// <summary>
	/// The first access creates the instance and loads the rules, so the definitions should be
	/// ready by then. Later changes need an explicit LoadRules call.
	/// </summary>
	public static RulesManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new RulesManager();
				instance.LoadRules();
			}
			return instance;
		}
	}

	public static void LogError(string msg)
	{
		Debug.LogError("[RulesManager] " + msg);
	}

	private static DefinitionsManager DM
	{
		get { return DefinitionsManager.Instance; }
	}

	private static List<string> SplitList(DefinitionNode def, string key)
	{
		List<string> list = new List<string>();
		if (def != null)
		{
			// Example: "a; b;;c " gives a, b and c; each piece is trimmed and empty pieces are
			// dropped. A null node gives an empty list.
			foreach (string s in def.Get(key).Split(';'))
			{
				if (s.Trim().Length > 0)
				{
					list.Add(s.Trim());
				}
			}
		}
		return list;
	}

	private static string GetOrEmpty(DefinitionNode def, string key)
	{
		return def != null ? def.Get(key) : string.Empty;
	}

	private static T ParseEnum<T>(string value, T def) where T : struct
	{
		T r;
		// Matching ignores case. An empty or unparsable value yields the given default.
		return Enum.TryParse(value, true, out r) ? r : def;
	}

	public void LoadRules()
	{
		// A missing settings node becomes an empty one, so the getters below fall back to their
		// defaults.
		settings = DM.GetDefinitionFromCategory("settings", "gameSettings") ?? new DefinitionNode();
		minHP = settings.GetAsFloat("minHP", 0f);
		askForRepair = settings.GetAsFloat("askForRepair", 0.5f);
		criticalBaseInc = settings.GetAsFloat("criticalBaseInc", 1.5f);
	}

	public bool AreRulesConsistent()
	{
		// True only when the definitions are loaded, the settings node exists and at least one
		// main mission is listed.
		return DM.IsReady() && DM.GetDefinitionFromCategory("settings", "gameSettings") != null && GetFirstMainMissionSku() != null;
	}

	public string GetSku(DefinitionNode def)
	{
		return def != null ? def.sku : null;
	}

	public string GetRequirement(DefinitionNode def)
	{
		return GetOrEmpty(def, "requirement");
	}

	public string GetRequirementType(DefinitionNode def)
	{
		string r = GetRequirement(def);
		// Example: "level:5" gives the type "level" and the param "5", while "level" alone gives
		// the type "level" and an empty param. Only the first colon splits.
		return r.Contains(":") ? r.Substring(0, r.IndexOf(':')) : r;
	}

	public string GetRequirementParam(DefinitionNode def)
	{
		string r = GetRequirement(def);
		return r.Contains(":") ? r.Substring(r.IndexOf(':') + 1) : string.Empty;
	}

	// Conversions into premium currency
	private int ToPC(long amount, string key)
	{
		// The key holds how many units buy one premium currency unit; a missing key means 1.
		float per = settings.GetAsFloat(key, 1f);
		// Rounds up, so any remainder costs one more unit: 250 soft at 100 per unit gives
		// Ceiling(2.5) = 3. A zero or negative amount, or a rate that is not positive, gives 0.
		return amount <= 0 || per <= 0f ? 0 : (int)Math.Ceiling(amount / per);
	}

	public int SoftToPC(int amount) { return ToPC(amount, "softPerPC"); }
	public int TimeToPC(long seconds) { return ToPC(seconds, "secondsPerPC"); }
	public int R1ToPC(int amount) { return ToPC(amount, "r1PerPC"); }
	public int R2ToPC(int amount) { return ToPC(amount, "r2PerPC"); }
	public int R3ToPC(int amount) { return ToPC(amount, "r3PerPC"); }

	public int GetPricePC(DefinitionNode def)
	{
		// A null node is free.
		return def != null ? def.GetAsInt("pricePC", 0) : 0;
	}

	// Settings
	public float GetSettingsControlFactor() { return settings.GetAsFloat("controlFactor", 400f); }
	public int GetSettingsDailyMissionsAlmostExpireNotifWhen() { return settings.GetAsInt("dailyMissionsAlmostExpireNotifWhen", 3600); }
	public string GetSettingsShopTutorialItemSku() { return settings.Get("shopTutorialItemSku"); }
	public string GetSettingsShopTutorialRoomSku() { return settings.Get("shopTutorialRoomSku"); }
	public float GetSettingsWaitingTimeAfterErrorInAd() { return settings.GetAsFloat("waitingTimeAfterErrorInAd", 60f); }
	public int GetSettingsRefundPercentage() { return settings.GetAsInt("refundPercentage", 50); }
	public long GetShowCrosspromotionTime() { return settings.GetAsLong("showCrosspromotionTime", 86400); }
	public int GetPolicyVersion() { return settings.GetAsInt("policyVersion", 1); }
	public double GetRepairTimeToFree() { return settings.GetAsDouble("repairTimeToFree", 0); }
	public double GetUpgradeTimeToFree() { return settings.GetAsDouble("upgradeTimeToFree", 0); }
	public double GetFreeRoomPackTime() { return settings.GetAsDouble("freeRoomPackTime", 86400); }
	public int GetMaxMissionsSlots() { return settings.GetAsInt("maxMissionsSlots", 3); }
	public int GetInitialPlayerMissionScore() { return settings.GetAsInt("initialPlayerMissionScore", 0); }
	public float UISettings_GetTutorialBattlePointerDelay() { return settings.GetAsFloat("tutorialBattlePointerDelay", 3f); }
	public float UISettings_GetOpenCrateSoftPointerDelay() { return settings.GetAsFloat("openCrateSoftPointerDelay", 3f); }
	public float UISettings_GetOpenCrateHardPointerDelay() { return settings.GetAsFloat("openCrateHardPointerDelay", 3f); }
	public float UISettings_GetCloseCratePointerDelay() { return settings.GetAsFloat("closeCratePointerDelay", 3f); }
	public float UISettings_GetCircleAnimTime() { return settings.GetAsFloat("circleAnimTime", 0.5f); }
	public DefinitionNode GetNotificationSettingsDefinitionNode() { return settings; }
	public string SocialPlatform_GetNewsfeedUrl() { return settings.Get("newsfeedUrl"); }
	public string SocialPlatform_GetPlatformName() { return settings.Get("socialPlatformName"); }
	public string SocialPlatorm_GetPlatformIcon() { return settings.Get("socialPlatformIcon"); }
	public string SocialPlatorm_GetPlatformIconWhite() { return settings.Get("socialPlatformIconWhite"); }
	public string SocialPlatorm_GetPlatformTidName() { return settings.Get("socialPlatformTidName"); }

	public EShopTutorialType Shop_GetTutorialType()
	{
		// A missing or unknown tutorial type reads as None.
		return ParseEnum(settings.Get("shopTutorialType"), EShopTutorialType.None);
	}

	public Transaction GetRewardBattlePvEAfterLoosing(EPower power)
	{
		Transaction t = Transaction.GetTransaction();
		// The key is the prefix plus the enum name, so EPower.High reads "pveLostRewardHigh".
		t.JoinRaw(settings.Get("pveLostReward" + power));
		return t;
	}

	// Factions
	public int FactionSettings_GetScorePerBattle() { return settings.GetAsInt("factionScorePerBattle", 10); }
	public long FactionSettings_GetTimeLeftToJoinWar() { return settings.GetAsLong("factionTimeLeftToJoinWar", 3600); }
	public string FactionSettings_GetUnlockFactionWars() { return settings.Get("unlockFactionWars"); }
	public int FactionSettings_GetWinFactor() { return settings.GetAsInt("factionWinFactor", 2); }
	public string Factions_GetTidName(DefinitionNode def) { return GetOrEmpty(def, "tidName"); }
	public string Factions_GetTidDesc(DefinitionNode def) { return GetOrEmpty(def, "tidDesc"); }
	public string Factions_GetIconName(DefinitionNode def) { return GetOrEmpty(def, "iconName"); }
	public string Factions_GetColorHex(DefinitionNode def) { return GetOrEmpty(def, "colorHex"); }
	public string Factions_GetCharacterAssetName(DefinitionNode def) { return GetOrEmpty(def, "characterAssetName"); }

	public string Factions_GetRankTid(DefinitionNode def, int rank)
	{
		List<string> tids = SplitList(def, "rankTids");
		// The rank is clamped into the list: with three tids, 5 gives the last one and -1 the
		// first. No tids gives an empty string.
		return tids.Count == 0 ? string.Empty : tids[Mathf.Clamp(rank, 0, tids.Count - 1)];
	}

	private List<DefinitionNode> Ranks()
	{
		// Copies the dictionary's values in the order it enumerates them, and the rank lookups
		// below treat that order as the rank order.
		return new List<DefinitionNode>(DM.GetDefinitions("factionRanks").Values);
	}

	public int FactionRanks_GetRankLevelsAmount() { return Ranks().Count; }

	public int FactionRanks_GetRankLevel(long score)
	{
		int level = 0;
		List<DefinitionNode> ranks = Ranks();
		for (int i = 0; i < ranks.Count; i++)
		{
			// Each rank whose threshold is met overwrites level, so the result is the last one
			// satisfied: thresholds 0, 100 and 500 with score 250 give 1. A score below every
			// threshold also gives 0.
			if (score >= ranks[i].GetAsLong("score"))
			{
				level = i;
			}
		}
		return level;
	}

	public long FactionRanks_GetScoreRequiredByLevelId(int level)
	{
		List<DefinitionNode> ranks = Ranks();
		// A level outside the list requires 0.
		return level >= 0 && level < ranks.Count ? ranks[level].GetAsLong("score") : 0;
	}

	public long FactionRanks_GetMaxScore()
	{
		// With no ranks the index is -1, which gives 0.
		return FactionRanks_GetScoreRequiredByLevelId(Ranks().Count - 1);
	}

	public List<string> FactionWars_GetParticipantSkus(DefinitionNode war) { return SplitList(war, "participants"); }

	public string FactionWars_GetRewardSkuByIndex(DefinitionNode war, int index)
	{
		List<string> rewards = SplitList(war, "rewards");
		// An index outside the list gives null.
		return index >= 0 && index < rewards.Count ? rewards[index] : null;
	}

	public List<FactionWarScoreRewardLevel> FactionWarRewards_GetScoreRewardLevels(DefinitionNode reward)
	{
		List<FactionWarScoreRewardLevel> levels = new List<FactionWarScoreRewardLevel>();
		List<string> scores = SplitList(reward, "scores");
		List<string> skus = SplitList(reward, "rewardSkus");
		// Scores and reward skus are paired by position up to the shorter list, and extra entries
		// in either are ignored. long.Parse throws on a score that is not a number.
		for (int i = 0; i < scores.Count && i < skus.Count; i++)
		{
			levels.Add(new FactionWarScoreRewardLevel { Score = long.Parse(scores[i]), RewardSku = skus[i] });
		}
		return levels;
	}

	// Feats
	public string Feats_GetType(DefinitionNode def) { return GetOrEmpty(def, "type"); }
	public string Feats_GetBattleResult(DefinitionNode def) { return GetOrEmpty(def, "battleResult"); }
	public string Feats_GetBattleTarget(DefinitionNode def) { return GetOrEmpty(def, "battleTarget"); }
	public string Feats_GetBattleType(DefinitionNode def) { return GetOrEmpty(def, "battleType"); }
	public string Feats_GetDifficulty(DefinitionNode def) { return GetOrEmpty(def, "difficulty"); }
	public string Feats_GetGoal(DefinitionNode def) { return GetOrEmpty(def, "goal"); }
	public string Feats_GetLabel(DefinitionNode def) { return GetOrEmpty(def, "label"); }
	public string Feats_GetRoomOrder(DefinitionNode def) { return GetOrEmpty(def, "roomOrder"); }
	public string Feats_GetUserShip(DefinitionNode def) { return GetOrEmpty(def, "userShip"); }

	public SSString Feats_GetDescription(FeatManager.PriceFC price)
	{
		SSString s = SSString.GetSSString();
		// The description text id comes from the feats definition named by the price's currency
		// sku, and the amount fills its first parameter.
		s.Tid = GetOrEmpty(DM.GetDefinitionFromCategory("feats", price.currencySku), "tidDesc");
		s.SetUParamText(0, price.amount.ToString());
		return s;
	}

	// Danger levels
	public int DangerLevels_DifficultyToScore(Mission.EDifficulty difficulty)
	{
		// The key ends with the difficulty's sku; when the key is missing the score equals the
		// enum's integer value.
		return settings.GetAsInt("dangerScore_" + Mission.difficultySkus[(int)difficulty], (int)difficulty);
	}

	public string DangerLevels_ScoreToSku(int score)
	{
		string sku = null;
		foreach (DefinitionNode def in DM.GetDefinitions("dangerLevelDefinitions").Values)
		{
			// The first definition is always taken, then each later one whose minScore is at or
			// below the score replaces it. With minScores 0, 10 and 20 in that order, a score of
			// 15 gives the second. The result is null only when the category is empty.
			if (sku == null || score >= def.GetAsInt("minScore"))
			{
				sku = def.sku;
			}
		}
		return sku;
	}

	public int DangerLevels_GetIconAmount(DefinitionNode def) { return def != null ? def.GetAsInt("iconAmount") : 0; }
	public string DangerLevels_GetIconColor(DefinitionNode def) { return GetOrEmpty(def, "iconColor"); }

	public float GetDifficultyFactor(Mission.EDifficulty difficulty)
	{
		// A missing factor defaults to 1.
		return settings.GetAsFloat("difficultyFactor_" + Mission.difficultySkus[(int)difficulty], 1f);
	}

	// Rewards table (the user's current reward definition)
	public int GetRewardMinScorePvE(DefinitionNode def) { return def.GetAsInt("minScorePvE"); }
	/// <summary>
	/// This getter, like the other reward-table getters here, reads def without a null check, so
	/// def must be non-null.
	/// </summary>
	public int GetRewardMaxScorePvE(DefinitionNode def) { return def.GetAsInt("maxScorePvE"); }
	public int GetRewardHighScorePvE(DefinitionNode def) { return def.GetAsInt("highScorePvE"); }
	public int GetRewardLowScorePvE(DefinitionNode def) { return def.GetAsInt("lowScorePvE"); }
	public float GetRewardHighDynamicWinFactor(DefinitionNode def) { return def.GetAsFloat("highDynamicWinFactor"); }
	public float GetRewardHighDynamicLostFactor(DefinitionNode def) { return def.GetAsFloat("highDynamicLostFactor"); }
	public float GetRewardMidDynamicFactor(DefinitionNode def) { return def.GetAsFloat("midDynamicFactor"); }
	public float GetRewardLowDynamicWinFactor(DefinitionNode def) { return def.GetAsFloat("lowDynamicWinFactor"); }
	public float GetRewardLowDynamicLostFactor(DefinitionNode def) { return def.GetAsFloat("lowDynamicLostFactor"); }

	public int GetRewardsTableBalanceSCmin(DefinitionNode def, Mission.EDifficulty difficulty)
	{
		// The key ends with the difficulty's sku, for example "balanceSCmin_" followed by that
		// sku.
		return def.GetAsInt("balanceSCmin_" + Mission.difficultySkus[(int)difficulty]);
	}

	public int GetRewardsTableBalanceSCmax(DefinitionNode def, Mission.EDifficulty difficulty)
	{
		return def.GetAsInt("balanceSCmax_" + Mission.difficultySkus[(int)difficulty]);
	}

	// Missions
	private static string StepKey(Mission.EStep step, string key)
	{
		if (step == Mission.EStep.None)
		{
			return key;
		}
		// Example: FirstJump with "eventType" gives "firstEventType", and any other step except
		// None gives "lastEventType". None keeps the key as it is.
		return (step == Mission.EStep.FirstJump ? "first" : "last") + char.ToUpperInvariant(key[0]) + key.Substring(1);
	}

	public Mission.EDifficulty GetMissionDifficulty(DefinitionNode def)
	{
		// A difficulty's position in difficultySkus is its enum value; an unknown or empty string
		// gives None.
		int i = Mission.difficultySkus.IndexOf(GetOrEmpty(def, "difficulty"));
		return i < 0 ? Mission.EDifficulty.None : (Mission.EDifficulty)i;
	}

	/// <summary>
	/// A missing or unknown goal counts as Story.
	/// </summary>
	public MissionGoal.EType GetMissionGoalType(DefinitionNode def) { return ParseEnum(GetOrEmpty(def, "goal"), MissionGoal.EType.Story); }
	public string GetMissionSuccessReward(DefinitionNode def) { return GetOrEmpty(def, "successReward"); }
	public string GetMissionFailReward(DefinitionNode def) { return GetOrEmpty(def, "failReward"); }
	public string GetMissionBatonSku(DefinitionNode def) { return GetOrEmpty(def, "batonSku"); }
	public string GetMissionBossSku(DefinitionNode def) { return GetOrEmpty(def, "bossSku"); }
	/// <summary>
	/// A null node gives 0.
	/// </summary>
	public int GetMissionAmount(DefinitionNode def) { return def != null ? def.GetAsInt("amount") : 0; }
	public string GetMissionLabel(DefinitionNode def) { return GetOrEmpty(def, "label"); }
	public string GetMissionTidName(DefinitionNode def) { return GetOrEmpty(def, "tidName"); }
	public string GetMissionTidDesc(DefinitionNode def) { return GetOrEmpty(def, "tidDesc"); }
	public string GetMissionIconTexturePath(DefinitionNode def) { return GetOrEmpty(def, "iconTexturePath"); }
	/// <summary>
	/// The jump range defaults to 1 on both ends when the node or the key is missing.
	/// </summary>
	public int GetMissionMinJumps(DefinitionNode def) { return def != null ? def.GetAsInt("minJumps", 1) : 1; }
	public int GetMissionMaxJumps(DefinitionNode def) { return def != null ? def.GetAsInt("maxJumps", 1) : 1; }
	public string GetMissionNodeStartSku(DefinitionNode def) { return GetOrEmpty(def, "nodeStart"); }
	public string GetMissionNodeDestinationSku(DefinitionNode def) { return GetOrEmpty(def, "nodeDestination"); }
	/// <summary>
	/// Returns null instead of an empty string when no unlock is set.
	/// </summary>
	public string GetMissionUnlockMissionSku(DefinitionNode def) { string s = GetOrEmpty(def, "unlockMission"); return s == string.Empty ? null : s; }
	public string GetMissionSpeechContext(DefinitionNode def) { return GetOrEmpty(def, "speechContext"); }
	public bool IsAccumulativeMission(DefinitionNode def) { return GetMissionGoalType(def) == MissionGoal.EType.AccumKill; }
	public bool NeedsToBeCompletedInNode(DefinitionNode def) { return def != null && def.GetAsBool("completeInNode"); }
	public bool NeedsMissionRewardToBeGivenInCity(DefinitionNode def) { return def != null && def.GetAsBool("rewardInCity"); }

	public WorldMapEventType.EType GetMissionEventType(DefinitionNode def, Mission.EStep step)
	{
		WorldMapEventType.EType t;
		// Falls back to the enum's zero value when the key is missing or unparsable.
		return Enum.TryParse(GetOrEmpty(def, StepKey(step, "eventType")), true, out t) ? t : default(WorldMapEventType.EType);
	}

	public EPower GetMissionEventPower(DefinitionNode def, Mission.EStep step) { return ParseEnum(GetOrEmpty(def, StepKey(step, "eventPower")), EPower.None); }
	public int GetMissionEventPercent(DefinitionNode def, Mission.EStep step) { return def != null ? def.GetAsInt(StepKey(step, "eventPercent")) : 0; }
	public string GetMissionEventOutcome(DefinitionNode def, Mission.EStep step) { return GetOrEmpty(def, StepKey(step, "eventOutcome")); }
	public string GetMissionEventSpeechContext(DefinitionNode def, Mission.EStep step) { return GetOrEmpty(def, StepKey(step, "eventSpeechContext")); }
	public string GetMissionEventEnemyShipSku(DefinitionNode def, Mission.EStep step) { return GetOrEmpty(def, StepKey(step, "eventEnemyShip")); }

	public static int ComparePowers(EPower a, EPower b)
	{
		// Returns a negative number, zero or a positive number as a is below, equal to or above b.
		return ((int)a).CompareTo((int)b);
	}

	private List<string> MainMissions()
	{
		// The order of this list is the main mission order used by the first, last, order and
		// sorting lookups.
		return DM.GetSkuList("mainMissions");
	}

	public string GetFirstMainMissionSku()
	{
		List<string> l = MainMissions();
		return l.Count > 0 ? l[0] : null;
	}

	public string GetLastMainMissionSku()
	{
		List<string> l = MainMissions();
		return l.Count > 0 ? l[l.Count - 1] : null;
	}

	public bool IsMainMissionSkuDefined(string sku) { return MainMissions().Contains(sku); }
	/// <summary>
	/// Gives -1 for a sku that is not a main mission.
	/// </summary>
	public int MainMissionSkuToOrder(string sku) { return MainMissions().IndexOf(sku); }

	public bool AreMainMissionSkusSorted(string first, string second)
	{
		List<string> l = MainMissions();
		// A sku missing from the list has index -1. An unknown first therefore counts as sorted,
		// while an unknown second counts as sorted only if first is unknown too; for example,
		// first unknown and second at 3 gives true.
		return l.IndexOf(first) <= l.IndexOf(second);
	}

	public string GetMissionSkuUnlockingMissionSku(string sku)
	{
		foreach (DefinitionNode def in DM.GetDefinitions("mainMissions").Values)
		{
			// Returns the first main mission whose unlockMission value equals sku, or null when
			// none does.
			if (def.Get("unlockMission") == sku)
			{
				return def.sku;
			}
		}
		return null;
	}

	public string MissionSkuToChapterSku(string sku)
	{
		// A sku that is not a main mission gives an empty chapter.
		return GetOrEmpty(DM.GetDefinitionFromCategory("mainMissions", sku), "chapter");
	}

	private List<string> ChapterMissions(string chapter)
	{
		List<string> l = new List<string>();
		// Membership and order follow the enumeration of the mainMissions dictionary.
		foreach (DefinitionNode def in DM.GetDefinitions("mainMissions").Values)
		{
			if (def.Get("chapter") == chapter)
			{
				l.Add(def.sku);
			}
		}
		return l;
	}

	public ChapterData GetChapterDataBySku(string chapterSku)
	{
		List<string> l = ChapterMissions(chapterSku);
		// The chapter's last mission is the last one found in that order; a chapter with no
		// missions gives null.
		return l.Count == 0 ? null : new ChapterData { sku = chapterSku, lastMissionSku = l[l.Count - 1] };
	}

	public int GetChapterProgressForMissionSku(string sku, bool completed)
	{
		List<string> l = ChapterMissions(MissionSkuToChapterSku(sku));
		int i = l.IndexOf(sku);
		if (i < 0)
		{
			return 0;
		}
		// An integer percentage through the chapter: with 4 missions, index 1 gives 25, or 50 when
		// completed. A sku not found in its chapter gives 0.
		return (i + (completed ? 1 : 0)) * 100 / l.Count;
	}

	public ChapterOrderData GetMissionChapterOrderData(string sku)
	{
		string chapter = MissionSkuToChapterSku(sku);
		// IndexOf gives -1 for an unknown chapter or mission, so adding 1 makes the orders 1-based
		// and turns not found into 0.
		return new ChapterOrderData
		{
			ChapterOrder = DM.GetSkuList("chapters").IndexOf(chapter) + 1,
			MissionOrderInChapter = ChapterMissions(chapter).IndexOf(sku) + 1
		};
	}

	public string GetChapterTidNameBySku(string sku) { return GetOrEmpty(DM.GetDefinitionFromCategory("chapters", sku), "tidName"); }
	public string GetChapterTidDescBySku(string sku) { return GetOrEmpty(DM.GetDefinitionFromCategory("chapters", sku), "tidDesc"); }

	public Dictionary<string, DefinitionNode> GetSideMissionDefinitions() { return DM.GetDefinitions("sideMissions"); }
	public List<DefinitionNode> GetUnlockSideMissionsDefinitions() { return new List<DefinitionNode>(DM.GetDefinitions("unlockSideMissions").Values); }
	/// <summary>
	/// Defaults to 1 for a null node or a missing key.
	/// </summary>
	public int GetUnlockSideMissionsMax(DefinitionNode def) { return def != null ? def.GetAsInt("max", 1) : 1; }

	public double GetTimeToWaitForNextSideMissionByDifficulty(DefinitionNode def, Mission.EDifficulty difficulty)
	{
		// The wait key ends with the difficulty's sku; a null node gives no wait.
		return def != null ? def.GetAsDouble("waitTime_" + Mission.difficultySkus[(int)difficulty]) : 0;
	}

	public string GetMissionSpeechSku(Mission.EType type, string context)
	{
		foreach (DefinitionNode def in DM.GetDefinitions("speechs").Values)
		{
			// The first speech with the same context wins if its missionType is absent or equals
			// the mission type's name; speeches without missionType match any type.
			if (def.Get("context") == context && (!def.Has("missionType") || def.Get("missionType") == type.ToString()))
			{
				return def.sku;
			}
		}
		return null;
	}

	public SpeechDef GetSpeechDef(string sku, ESpeechPage page)
	{
		DefinitionNode def = DM.GetDefinitionFromCategory("speechs", sku);
		string p = page.ToString();
		// A speech that has no descriptions for this page counts as missing.
		if (def == null || !def.Has(p + "_descs"))
		{
			return null;
		}
		List<string> options = SplitList(def, p + "_options");
		List<string> iconSkus = SplitList(def, p + "_icons");
		List<string> answerSkus = SplitList(def, p + "_answers");
		List<SpeechOption.EIconType> icons = new List<SpeechOption.EIconType>();
		List<SpeechTask.EAnswer> answers = new List<SpeechTask.EAnswer>();
		// An icon and an answer are built for each option, and missing or unparsable entries
		// become None, so the three lists end up the same length.
		for (int i = 0; i < options.Count; i++)
		{
			icons.Add(i < iconSkus.Count ? ParseEnum(iconSkus[i], SpeechOption.EIconType.None) : SpeechOption.EIconType.None);
			SpeechTask.EAnswer a;
			if (!Enum.TryParse(i < answerSkus.Count ? answerSkus[i] : string.Empty, true, out a))
			{
				a = SpeechTask.EAnswer.None;
			}
			answers.Add(a);
		}
		return SpeechDef.GetSpeechOptionsSetDef(def.Get(p + "_character"), SplitList(def, p + "_descs"), options, icons, answers, true, def.Get("faction"));
	}

	public string GetIntroType(DefinitionNode def) { return GetOrEmpty(def, "introType"); }

	public string GetASynonymousInType(string label)
	{
		List<string> l = SplitList(DM.GetDefinitionFromCategory("labels", label), "tidSynonyms");
		// Picks one synonym at random; with none listed, the label itself is returned.
		return l.Count == 0 ? label : l[UnityEngine.Random.Range(0, l.Count)];
	}

	// Characters, nodes, hazards, enemies
	public string GetCharacterTidName(DefinitionNode def) { return GetOrEmpty(def, "tidName"); }
	public string GetCharacterContext(DefinitionNode def) { return GetOrEmpty(def, "context"); }
	public string GetCharacterPrefabName(DefinitionNode def) { return GetOrEmpty(def, "prefabName"); }
	public string GetCharacterSkinName(DefinitionNode def) { return GetOrEmpty(def, "skinName"); }
	public string GetWorldMapNodeTidName(DefinitionNode def) { return GetOrEmpty(def, "tidName"); }
	public string GetHazardTidName(DefinitionNode def) { return GetOrEmpty(def, "tidName"); }
	public string GetHazardTidDesc(DefinitionNode def) { return GetOrEmpty(def, "tidDesc"); }
	public string GetHazardIconName(DefinitionNode def) { return GetOrEmpty(def, "iconName"); }
	public string GetEnemyShipAISku(DefinitionNode def) { return GetOrEmpty(def, "ai"); }
	/// <summary>
	/// This overload first looks up the enemy ship definition by sku.
	/// </summary>
	public string GetEnemyShipAISku(string sku) { return GetEnemyShipAISku(DM.GetDefinitionFromCategory("enemyShips", sku)); }
	public string GetEnemyShipShipSku(DefinitionNode def) { return GetOrEmpty(def, "ship"); }
	public string GetEnemyShipDefaultDistributionSku(DefinitionNode def) { return GetOrEmpty(def, "distribution"); }
	public int GetShipLevelId(DefinitionNode def) { return def != null ? def.GetAsInt("level", 1) : 1; }

	// Ships
	public string GetShipName(DefinitionNode def) { return GetOrEmpty(def, "shipName"); }
	public string GetShipIconTexturePath(DefinitionNode def) { return GetOrEmpty(def, "iconTexturePath"); }
	public int GetShipPrice(DefinitionNode def) { return def != null ? def.GetAsInt("priceSC") : 0; }
	public List<DefinitionNode> GetShipSByType(string type) { return DM.GetDefinitionsWithType("ships", type); }

	public string GetShipTidNameByShipType(string type)
	{
		List<DefinitionNode> l = GetShipSByType(type);
		// Uses the first ship of that type; no ship gives an empty string.
		return l.Count > 0 ? l[0].Get("tidName") : string.Empty;
	}

	// Items
	public string GetSkuFromItemUseAction(string useAction)
	{
		// Finds the item whose useAction equals the given value; the ship and room lookups below
		// pass their skus here.
		return GetSku(DM.GetDefinitionByVariable("items", "useAction", useAction));
	}

	public string GetItemSkuFromShipSku(string shipSku) { return GetSkuFromItemUseAction(shipSku); }
	public string GetItemSkuFromRoomSku(string roomSku) { return GetSkuFromItemUseAction(roomSku); }
	public long Items_GetUseActionAsLong(DefinitionNode def) { return def != null ? def.GetAsLong("useAction") : 0; }
	public EItemType Items_GetEItemType(DefinitionNode def) { return ParseEnum(GetOrEmpty(def, "type"), EItemType.NONE); }

	public bool Items_IsTypeAutoConsumable(EItemType type)
	{
		// NONE and ROOM_PACK_VOUCHER are the only types that are not consumed automatically.
		return type == EItemType.SOFT_CURRENCY || type == EItemType.PREMIUM_CURRENCY || type == EItemType.R_1 || type == EItemType.R_2 || type == EItemType.R_3;
	}

	public DefinitionNode GetFreePack() { return DM.GetDefinitionFromCategory("items", settings.Get("freePackSku")); }
	/// <summary>
	/// The key ends with the context, so each context has its own coupon count.
	/// </summary>
	public int GetRoomPacksFreeCoupons(string context) { return settings.GetAsInt("roomPacksFreeCoupons_" + context); }
	public string GetRoomPacksFreeCouponSku(string context) { return settings.Get("roomPacksFreeCouponSku_" + context); }

	public List<DefinitionNode> GetJunkyardDefinitions() { return DM.GetDefinitionsListByVariable("items", "type", "junkyard"); }
	public bool IsJunkyardSC(DefinitionNode def) { return GetOrEmpty(def, "currency") == Transaction.CURRENCY_SOFT_CURRENCY; }
	public bool IsJunkyardPC(DefinitionNode def) { return GetOrEmpty(def, "currency") == Transaction.CURRENCY_PREMIUM_CURRENCY; }
	public string GetSequenceContext(DefinitionNode def) { return GetOrEmpty(def, "sequenceContext"); }

	public List<string> GetSequenceSkusOfContext(string context, bool onlyFirst)
	{
		List<string> l = new List<string>();
		foreach (DefinitionNode def in DM.GetDefinitionsListByVariable("sequences", "context", context))
		{
			// With onlyFirst, only the first matching sequence is kept.
			if (!onlyFirst || l.Count == 0)
			{
				l.Add(def.sku);
			}
		}
		return l;
	}

	// Rooms
	public string Rooms_GetName(DefinitionNode def) { return GetOrEmpty(def, "name"); }
	public int Rooms_GetRating(DefinitionNode def) { return def != null ? def.GetAsInt("rating") : 0; }
	public float Rooms_GetDamage(DefinitionNode def) { return def != null ? def.GetAsFloat("damage") : 0f; }
	/// <summary>
	/// Mathf.RoundToInt rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
	/// </summary>
	public int Rooms_GetDamageAsInt(DefinitionNode def) { return Mathf.RoundToInt(Rooms_GetDamage(def)); }
	public string Rooms_GetDamageAsString(DefinitionNode def) { return Rooms_GetDamageAsInt(def).ToString(); }
	public RoomData.ERoomCategory Rooms_GetCategory(DefinitionNode def) { return RoomData.GetCategoryFromString(GetOrEmpty(def, "category")); }
	public RoomData.ERoomType Rooms_GetType(DefinitionNode def) { return RoomData.GetTypeFromString(GetOrEmpty(def, "type")); }
	public string Rooms_GetNextUpgradeSku(string sku) { return GetOrEmpty(DM.GetDefinitionFromCategory("rooms", sku), "upgradeTo"); }
	public int Rooms_GetUpgradePriceSC(DefinitionNode def) { return def != null ? def.GetAsInt("upgradePriceSC") : 0; }
	public int Rooms_GetUpgradePriceR1(DefinitionNode def) { return def != null ? def.GetAsInt("upgradePriceR1") : 0; }
	public int Rooms_GetUpgradePriceR2(DefinitionNode def) { return def != null ? def.GetAsInt("upgradePriceR2") : 0; }
	public int Rooms_GetUpgradePriceR3(DefinitionNode def) { return def != null ? def.GetAsInt("upgradePriceR3") : 0; }

	public Transaction Rooms_GetUpgradeToTransaction(DefinitionNode def)
	{
		Transaction t = Transaction.GetTransaction();
		// Prices enter as negative amounts, which makes the transaction a cost; a null node gives
		// zero for each currency.
		t.JoinRaw(Transaction.GetSoftCurrencyRawTransaction(-Rooms_GetUpgradePriceSC(def)));
		t.JoinRaw(Transaction.GetR1CurrencyRawTransaction(-Rooms_GetUpgradePriceR1(def)));
		t.JoinRaw(Transaction.GetR2CurrencyRawTransaction(-Rooms_GetUpgradePriceR2(def)));
		t.JoinRaw(Transaction.GetR3CurrencyRawTransaction(-Rooms_GetUpgradePriceR3(def)));
		return t;
	}

	// Seasons
	public ESeasonConditionType Seasons_GetConditionType(DefinitionNode def) { return ParseEnum(GetOrEmpty(def, "conditionType"), ESeasonConditionType.None); }
	public string Seasons_GetConditionTarget(DefinitionNode def) { return GetOrEmpty(def, "conditionTarget"); }
	public string Seasons_GetConditionVariable(DefinitionNode def) { return GetOrEmpty(def, "conditionVariable"); }
	/// <summary>
	/// A missing node or key gives 1.
	/// </summary>
	public float Seasons_GetConditionPercentage(DefinitionNode def) { return def != null ? def.GetAsFloat("conditionPercentage", 1f) : 1f; }

	// Ads
	public bool Ads_GetActive(DefinitionNode def) { return def != null && def.GetAsBool("active"); }
	public string Ads_GetZoneSku(DefinitionNode def) { return GetOrEmpty(def, "zoneSku"); }
	/// <summary>
	/// Like the reward-table getters, this getter and the two after it read def without a null
	/// check, so def must be non-null.
	/// </summary>
	public int Ads_GetMaxAdsPerTime(DefinitionNode def) { return def.GetAsInt("maxAdsPerTime"); }
	public long Ads_GetTimeForNextAd(DefinitionNode def) { return def.GetAsLong("timeForNextAd"); }
	public long Ads_GetTimeNewAdsAvailable(DefinitionNode def) { return def.GetAsLong("timeNewAdsAvailable"); }
	public string Ads_GetItemRewardSku(DefinitionNode def) { return GetOrEmpty(def, "itemRewardSku"); }
	public int Ads_GetMinRepair(DefinitionNode def) { return def.GetAsInt("minRepair"); }
}
