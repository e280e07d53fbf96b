/*
 * Keeps the player's mission state: one main mission, the running side missions keyed by slot ids
 * ("server ids"), a pool of candidate side missions offered for picking, the player mission score,
 * and per-difficulty timestamps of the last side mission picked. LoadData rebuilds all of it from
 * a JSON node, or from defaults when given null, and ToJSON writes the same keys back. Each live
 * main and running side mission is registered in unlockedMissionsManager, which the id-based
 * lookups read. Candidates are built from side mission definitions and world map nodes around the
 * ship; accepting one clones it into a free slot and links the clone to its candidate. Completing,
 * accepting and canceling update local state and send matching requests through
 * InstanceManager.RequestNetwork.
 */
using System.Collections.Generic;
using UnityEngine;

using SimpleJSON;

/// <summary>
/// Most collections start null and are created by LoadData or on first use, so LoadData has to run
/// before the side-mission and lookup methods can do their work.
/// </summary>
public class MissionData {

	/// <summary>
	/// JSON attribute names shared by LoadData, SetupMainMission, SetupSideMissions and ToJSON, so
	/// renaming one changes both what is read and what is written.
	/// </summary>
	public const string DATA_ATT_MAIN_MISSION = "mainMission";
	/// <summary>
	/// Also used as the definitions category name when candidate side mission definitions and
	/// requirements are looked up in RegisterCandidatesByDifficulty.
	/// </summary>
	public const string DATA_ATT_SIDE_MISSIONS = "sideMissions";
	public const string DATA_ATT_SIDE_MISSIONS_PICKED_AT = "sideMissionsPickedAt";
	public const string DATA_ATT_PLAYER_SCORE = "playerMissionScore";
	// For both main and side missions.
	public const string DATA_ATT_SKU = "sku";
	public const string DATA_ATT_STATE = "state";
	public const string DATA_ATT_LAST_COMPLETED_SKU = "lastCompletedMainMissionSku";
	public const string DATA_ATT_STEPS_COMPLETED = "stepsCompleted";
	public const string DATA_ATT_BATON_SKU = "batonSku";
	public const string DATA_ATT_ACCUM_CURRENT_AMOUNT = "accumCurrentAmount";
	// only for side missions
	public const string DATA_ATT_SERVER_ID = "missionId";
	public const string DATA_ATT_NODE_DESTINATION_SKU = "nodeDestinationSku";
	public const string DATA_ATT_STEPS_TO_GO = "stepsToGo";
	public const string DATA_ATT_SPEECH_SKU = "speechSku";
	public const string DATA_ATT_FLAGS = "flags";
	public const string DATA_ATT_REWARD_SC = "rewardSc";


	private const string DEBUG_TAG = "[MissionData] ";

	/// <summary>
	/// Registry of the current main mission and every running side mission; CompleteMission,
	/// AcceptMainMission and the node queries find missions here by id.
	/// </summary>
	private MissionManager unlockedMissionsManager;
	/// <summary>
	/// Written through PlayerMissionScore, except inside ClampPlayerMissionScore, so it stays at or
	/// above 0 and inside the current reward's bounds.
	/// </summary>
	private int playerMissionScore;

	// Main missions
	private Mission currentMainMission;
	/// <summary>
	/// Read by HasMainMissionBeenCompleted and AreAllMainMissionsCompleted; assign it through
	/// LastMainMissionCompletedSku so the reward and score follow.
	/// </summary>
	private string lastMainMissionCompletedSku;

	// Side missions
	private MissionManager candidateSideMissionsManager;
	/// <summary>
	/// Side mission skus grouped by difficulty, built once on the first candidate request and never
	/// cleared; RegisterCandidatesByDifficulty shuffles these lists in place.
	/// </summary>
	private Dictionary<Mission.EDifficulty, List<string>> candidateSkus;
	/// <summary>
	/// Jump distance from the ship to candidate destination skus; PickCandidateNodeDestinationSku
	/// removes each node it hands out, so within one calculation no node is given to two
	/// candidates.
	/// </summary>
	private Dictionary<int, List<string>> nodeDestCandidatesByDistance;
	/// <summary>
	/// Flat list of the same destinations; only its count is read, by IsAnyMissionInNodeAvailable.
	/// </summary>
	private List<string> nodeDestCandidates;
	/// <summary>
	/// Scratch list reused by PickCandidateNodeDestinationSku for the distances that still have
	/// nodes.
	/// </summary>
	private List<int> jumpsCandidates;
	// ServerId -> Mission
	private Dictionary<int, Mission> sideMissionsByServerId;
	// ServerMissionId -> CandidateMission
	private Dictionary<long, Mission> runningSideMissionIdToCandidateMissions;
	/// <summary>
	/// Slot ids of running side missions in registration order; kept in step with
	/// sideMissionsByServerId by RegisterSideMission and UnregisterSideMission.
	/// </summary>
	private List<int> sideMissionServerIds;
	// dificultyFilter -> timeStamp since the user can take a mission again
    private Dictionary<Mission.EDifficulty, double> sideMissionsPickedAt;

	/// <summary>
	/// Only stores the user data; the mission state itself is created by LoadData.
	/// </summary>
	public MissionData(UserData _userData) {
		this.UserData = _userData;
	}

	// ----------------------------------------------
	// Getters / Setters
	// ----------------------------------------------

	private UserData UserData {
		get; set;
	}

	// ----------------------------------------------
	// Reset
	// ----------------------------------------------

	public void Reset() {


		// The server is told first, then local state is dropped; LoadData(null) leaves the initial
		// score from RulesManager, an empty last-completed sku and no main or side missions.
		InstanceManager.RequestNetwork.MissionsReset();
		ClearMissions();
		LoadData(null);
	}

	public void Clear() {
		ClearMissions();
	}

	/// <summary>
	/// The main mission is set to null first so it is unregistered from unlockedMissionsManager
	/// before that manager is cleared; side missions are returned to the pool by ClearSideMissions.
	/// </summary>
	private void ClearMissions() {
		SetCurrentMainMission(null);
		ClearSideMissions();
		if (unlockedMissionsManager != null)
			unlockedMissionsManager.Clear(false);
		ClearCandidateSideMissions();
	}

	// ------------------------------------------
	// Load data
	// ------------------------------------------

	public void LoadData(JSONNode _data) {
		// Clear copes with a null unlockedMissionsManager, so this is also the path for the first
		// load.
		Clear();

		if (unlockedMissionsManager == null)
			unlockedMissionsManager = new MissionManager();

		// Read as a string first so a missing or empty value can be told apart; only a non-empty
		// value is then read again as an int.
		string playerMissionScore = null;
		if (_data != null)
			playerMissionScore = (string)_data[DATA_ATT_PLAYER_SCORE];
		if (string.IsNullOrEmpty(playerMissionScore)) {
			PlayerMissionScore = RulesManager.Instance.GetInitialPlayerMissionScore();
		} else {
			PlayerMissionScore = _data[DATA_ATT_PLAYER_SCORE].AsInt;
		}

		// The score is set before this so that each last-sku assignment updates the current reward
		// and then re-clamps that score to the new reward's bounds.
		LastMainMissionCompletedSku = string.Empty;
		JSONNode jsonMainMission;
		if (_data != null) 	{
			LastMainMissionCompletedSku = (string)_data[DATA_ATT_LAST_COMPLETED_SKU];
			jsonMainMission = _data[DATA_ATT_MAIN_MISSION];
		} else {
			jsonMainMission = null;
		}
		// A saved main mission in the completed state is not restored as-is: SetupMainMission
		// starts the next one and notifies the server.
		SetupMainMission(jsonMainMission);

		JSONNode jsonSideMissions;
		if (_data != null) {
			jsonSideMissions = _data[DATA_ATT_SIDE_MISSIONS];
		} else {
			jsonSideMissions = null;
		}

		JSONNode sideMissionsPickedAt;
		if (_data != null) {
			sideMissionsPickedAt = _data[DATA_ATT_SIDE_MISSIONS_PICKED_AT];
		} else {
			sideMissionsPickedAt = null;
		}
		// Side missions and their pick timestamps are loaded together so the notification
		// rescheduled at the end sees both.
		SetupSideMissions(jsonSideMissions, sideMissionsPickedAt);
	}

	/// <summary>
	/// Produces the node that LoadData reads; optional strings are left out when empty so they load
	/// back as absent.
	/// </summary>
	public JSONNode ToJSON() {
		JSONNode data = new JSONClass();

		// The score is the only value added as a number; the other numeric values below are
		// written as strings.
		data.Add(DATA_ATT_PLAYER_SCORE, new JSONData(PlayerMissionScore));

		if (!string.IsNullOrEmpty(LastMainMissionCompletedSku))
			data.Add(DATA_ATT_LAST_COMPLETED_SKU, new JSONData(LastMainMissionCompletedSku));

		// --- Main mission ---
		if (IsThereAMainMission()) {
			JSONNode jsonMainMission = new JSONClass();
			jsonMainMission.Add(DATA_ATT_SKU, currentMainMission.Sku);
			// States are converted to the server form here and back with
			// Mission.ServerToClientState on load.
			jsonMainMission.Add(DATA_ATT_STATE, Mission.ClientToServerState(currentMainMission.State));
			string baton = currentMainMission.BatonSku;
			if (!string.IsNullOrEmpty(baton)) {
				jsonMainMission.Add(DATA_ATT_BATON_SKU, baton);
			}
			string flags = currentMainMission.Flags;
			if (!string.IsNullOrEmpty(flags)) {
				jsonMainMission.Add(DATA_ATT_FLAGS, flags);
			}
			// Comma-separated step skus; SetupMainMission splits on ',' and completes each step
			// again.
			string stepsCompleted = currentMainMission.StepsCompletedAsString;
			if (!string.IsNullOrEmpty(stepsCompleted)) {
				jsonMainMission.Add(DATA_ATT_STEPS_COMPLETED, stepsCompleted);
			}

			data.Add(DATA_ATT_MAIN_MISSION, jsonMainMission);
		}

		// --- Side missions ---
		if (sideMissionServerIds != null) {
			JSONNode jsonSideMissions = new JSONClass();
			data.Add(DATA_ATT_SIDE_MISSIONS, jsonSideMissions);
			for (int i = 0, sideMissionsAmount = sideMissionServerIds.Count; i < sideMissionsAmount; i++) {
				int serverId = sideMissionServerIds[i];
				// A -1 id, the value GetSideMissionServerIdAvailable returns when no slot is free,
				// is never written.
				if (serverId > -1) {
					Mission sideMission = GetSideMissionByServerId(serverId);
					if (sideMission != null) {
						JSONNode mission = new JSONClass();

						// Numbers become strings by concatenation with string.Empty; on load they
						// are read with AsInt or AsDouble.
						mission.Add(DATA_ATT_SERVER_ID, serverId + string.Empty);

						mission.Add(DATA_ATT_SKU, sideMission.Sku);
						mission.Add(DATA_ATT_STATE, Mission.ClientToServerState(sideMission.State));

						string val = sideMission.BatonSku;
						if (!string.IsNullOrEmpty(val)) {
							mission.Add(DATA_ATT_BATON_SKU, val);
						}

						val = sideMission.Flags;
						if (!string.IsNullOrEmpty(val)) {
							mission.Add(DATA_ATT_FLAGS, val);
						}

						val = sideMission.NodeDestinationSku;
						if (!string.IsNullOrEmpty(val)) {
							mission.Add(DATA_ATT_NODE_DESTINATION_SKU, val);
						}

						val = sideMission.SpeechSku;
						if (!string.IsNullOrEmpty(val)) {
							mission.Add(DATA_ATT_SPEECH_SKU, val);
						}

						Transaction successRewardTransaction = sideMission.GetSuccessRewardTransaction();
						if (successRewardTransaction != null) {
							// The original soft currency amount is stored so SetupSideMissions can
							// rebuild the success reward transaction from it.
							mission.Add(DATA_ATT_REWARD_SC, successRewardTransaction.GetOriginalSoftCurrency() + string.Empty);
						}
						mission.Add(DATA_ATT_STEPS_TO_GO, sideMission.LatestStepsToGo + string.Empty);

						mission.Add(DATA_ATT_ACCUM_CURRENT_AMOUNT, sideMission.AccumCurrentAmount + string.Empty);

						// Entries are keyed by slot id, but SetupSideMissions iterates the
						// children and takes the id from DATA_ATT_SERVER_ID inside each entry.
						jsonSideMissions.Add(serverId + string.Empty, mission);
					}
				}
			}
		}

		//--- Side missions picked at ---
		if (sideMissionsPickedAt != null) {
			JSONNode jsonSideMissionsPickedAt = new JSONClass();
			data.Add(DATA_ATT_SIDE_MISSIONS_PICKED_AT, jsonSideMissionsPickedAt);
			foreach (KeyValuePair<Mission.EDifficulty, double> pair in sideMissionsPickedAt) {
				jsonSideMissionsPickedAt.Add(Mission.EDifficultyToSku(pair.Key), pair.Value + string.Empty);
			}
		}
		return data;
	}

	public void Update() {
		// Without the side mission limit there are no cooldowns and nothing to do.
		if (InstanceManager.Config.UseLimitSideMissions()) {
			// Clear notifications
			Mission.EDifficulty diff;
			int diffMax = Mission.difficultySkus.Count;
			bool clearNotification = false;
			// Indices 0..count-1 of Mission.difficultySkus are cast to EDifficulty; the loop stops
			// at the first expired cooldown, so other expired ones are handled on later calls.
			for (int i = 0; i < diffMax && !clearNotification; i++) {
				diff = (Mission.EDifficulty)i;
				if (diff != Mission.EDifficulty.None) {
					// A stored 0 marks a cooldown that was already handled, so each expiry
					// triggers the notification update once.
					if (sideMissionsPickedAt != null && sideMissionsPickedAt.ContainsKey(diff) && sideMissionsPickedAt[diff] != 0) {
						if (GetTimeLeftForPickingNextMissionOfDifficulty(diff) <= 0) {
							clearNotification = true;
							// Zeroed before rescheduling so UpdateSideMissionsNotifications no
							// longer counts this difficulty.
							sideMissionsPickedAt[diff] = 0;
						}
					}
				}
			}
			if (clearNotification) {
				UpdateSideMissionsNotifications();
			}
		}
	}

	// ----------------------------------------------
	// Danger Levels
	// ----------------------------------------------

	// Player missionScore
	// Getters and setters

	public int PlayerMissionScore {
		// Setting runs two steps: negatives become 0, then the value is clamped to the current
		// reward's range; with a reward minimum of 100, setting -5 yields 0 and then 100.
		get {
			return playerMissionScore;
		} set {
			if (value < 0) {
				value = 0;
			}
			playerMissionScore = value;
			ClampPlayerMissionScore();
		}
	}

	/// <summary>
	/// Does nothing while there is no current reward; writes the field directly so the setter isn't
	/// re-entered.
	/// </summary>
	private void ClampPlayerMissionScore() {
		DefinitionNode rewardDef = UserData.CurrentReward;
		if (rewardDef != null) {
			RulesManager rulesMgr = RulesManager.Instance;
			int minScore = rulesMgr.GetRewardMinScorePvE(rewardDef);
			if (playerMissionScore < minScore) {
				playerMissionScore = minScore;
				return;
			} else {
				int maxScore = rulesMgr.GetRewardMaxScorePvE(rewardDef);
				if (playerMissionScore > maxScore) {
					playerMissionScore = maxScore;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Applies a rating-style update: expected = 1 / (1 +
	/// 10^(score*(difficFactor-1)/controlFactor)), delta = ceil(fluctuation * (win - expected));
	/// does nothing without a current reward.
	/// </summary>
	private void UpdatePlayerMissionScore(bool _win, Mission.EDifficulty _difficulty) {
		DefinitionNode rewardDef = UserData.CurrentReward;
		if (rewardDef != null) {
			RulesManager rulesMgr = RulesManager.Instance;
			int highScore = rulesMgr.GetRewardHighScorePvE(rewardDef);
			int lowScore = rulesMgr.GetRewardLowScorePvE(rewardDef);
			float fluctuationFactor = 0f;
	        // Three score bands: at or above the high score, and at or below the low score, win
	        // and loss use separate factors; strictly between them one mid factor serves both.
	        if (playerMissionScore >= highScore) {
	            fluctuationFactor = _win ? 
	            	rulesMgr.GetRewardHighDynamicWinFactor(rewardDef) :
	            	rulesMgr.GetRewardHighDynamicLostFactor(rewardDef);
	        } else if (playerMissionScore < highScore && playerMissionScore > lowScore) {
	            fluctuationFactor = rulesMgr.GetRewardMidDynamicFactor(rewardDef);
	        } else {
	            fluctuationFactor = _win ?
	            	rulesMgr.GetRewardLowDynamicWinFactor(rewardDef) :
	            	rulesMgr.GetRewardLowDynamicLostFactor(rewardDef);
	        }

	        float valueWin = _win ? 1 : 0;
	        float difficFactor = rulesMgr.GetDifficultyFactor(_difficulty);
	        float controlFactor = rulesMgr.GetSettingsControlFactor();
	        // Example: score 1000, difficFactor 1.2, controlFactor 400 gives 10^0.5 ≈ 3.162 and
	        // expected ≈ 0.240; a win gives 0.760, a loss -0.240; with difficFactor 1 expected is
	        // exactly 0.5.
	        float settingsFactor = valueWin - (1f / (1 + Mathf.Pow(10f, playerMissionScore * (difficFactor - 1f) / controlFactor))); 

	        // CeilToInt rounds toward positive infinity: with fluctuation 20 a win of 15.2 adds 16
	        // and a loss of -4.8 removes 4; the setter then clamps the result.
	        PlayerMissionScore += Mathf.CeilToInt(fluctuationFactor * settingsFactor);
		}
	}

	/// <summary>
	/// Looks up a running side mission by slot id; an unknown id only logs an error and leaves the
	/// score unchanged.
	/// </summary>
	public void UpdatePlayerMissionScoreById(int _serverId, bool _win) {
		Mission mission = GetSideMissionByServerId(_serverId);
		if (mission == null) {
			LogError("No side mission with server Id " + _serverId);
			return;
		}

		UpdatePlayerMissionScore(_win, mission.Difficulty);
	}

	/// <summary>
	/// Sums the difficulty score of every active side mission in the unlocked registry; the main
	/// mission never counts, and 0 is returned before LoadData.
	/// </summary>
	public int GetDangerLevelScore() {
		int score = 0;
		List<Mission> missions = GetUnlockedMissions();
		if (missions != null) {
			int amount = missions.Count;
			RulesManager rulesMgr = RulesManager.Instance;
			for (int i = 0; i < amount; i++) {
				Mission mission = missions[i];
				if (mission.Type == Mission.EType.Side && mission.IsActive()) {
					score += rulesMgr.DangerLevels_DifficultyToScore(mission.Difficulty);
				}
			}
		}

		return score;
	}

	/// <summary>
	/// Previews the icon count as if one more mission of this difficulty were running, by adding
	/// its score to the current total.
	/// </summary>
	public int DangerLevels_GetIconAmountByMissionDifficulty(Mission.EDifficulty _difficulty) {
		return DangerLevels_GetIconAmountTotally(RulesManager.Instance.DangerLevels_DifficultyToScore(_difficulty));
	}

	public int DangerLevels_GetIconAmountTotally(int scoreToAdd = 0) {
		int amount = 0;

		int score = GetDangerLevelScore() + scoreToAdd;
		// The summed score picks a danger level sku, which is then looked up in the
		// "dangerLevelDefinitions" category to read the icon count.
		string dangerLevelSku = RulesManager.Instance.DangerLevels_ScoreToSku(score);
		DefinitionNode dangerLevelDef = DefinitionsManager.Instance.GetDefinitionFromCategory("dangerLevelDefinitions", dangerLevelSku);
		amount = RulesManager.Instance.DangerLevels_GetIconAmount(dangerLevelDef);
		return amount;
	}

	// ----------------------------------------------
	// Missions
	// ----------------------------------------------

	public MissionGoal GetMissionGoalFromMissionSku(string _missionSku) {
		// Returns null when the definition is missing, when a carry goal has no usable baton, or
		// when the goal type is none of the four handled cases.
		MissionGoal goal = null;

		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		if (missionDef == null) {
			LogError("No definition found for mission with sku " + _missionSku);
			return null;
		}

		RulesManager rulesMgr = RulesManager.Instance;
		string successReward = rulesMgr.GetMissionSuccessReward(missionDef);
		MissionGoal.EType goalType = rulesMgr.GetMissionGoalType(missionDef);
		switch (goalType) {
		case MissionGoal.EType.Carry:
			string batonSku = rulesMgr.GetMissionBatonSku(missionDef);
			// A null or empty baton sku breaks out with goal still null, as does a baton sku
			// without a definition.
			if (batonSku == null || batonSku == string.Empty) {
				LogError("No batonSku to carry defined.");
				break;
			}
			if (DefinitionsManager.Instance.GetDefinition(batonSku) == null) {
				LogError("Sku " + batonSku + " of the item to carry hasn't been defined in itemDefinitions.xml.");
				break;
			}
			string failReward = rulesMgr.GetMissionFailReward(missionDef);
			goal = MissionGoal.GetMissionGoalCarry(batonSku, successReward, failReward);
			break;
		case MissionGoal.EType.Story:
			goal = MissionGoal.GetMissionGoalStory(successReward);
			break;
		case MissionGoal.EType.Boss:
			goal = MissionGoal.GetMissionGoalBoss(successReward);
			break;
		case MissionGoal.EType.AccumKill:
			int amountToKill = rulesMgr.GetMissionAmount(missionDef);
			string label = rulesMgr.GetMissionLabel(missionDef);
			goal = MissionGoal.GetMissionGoalAccumKill(amountToKill, label, successReward);
			break;
		}

		return goal;
	}

	/// <summary>
	/// Restores goal progress from a saved node: a carry goal gets HasBaton from whether a baton
	/// sku was saved, an accumulative kill goal its kill count; other goal types keep their
	/// defaults.
	/// </summary>
	private void SetupMissionGoalFromData(Mission _mission, JSONNode _data) {
		if (_mission != null) {
			MissionGoal goal = _mission.Goal;
			if (goal != null) {
				switch (goal.Type) {
				case MissionGoal.EType.Carry:
					Log("GOAL " + _data.ToString());
					string baton = (string)_data[DATA_ATT_BATON_SKU];
					bool hasBaton = !string.IsNullOrEmpty(baton);
					_mission.HasBaton = hasBaton;
					break;
				case MissionGoal.EType.AccumKill:
					int currentKilledEnemies = _data[DATA_ATT_ACCUM_CURRENT_AMOUNT].AsInt;
					_mission.AccumCurrentAmount = currentKilledEnemies;
					break;
				}
			}
		}
	}

	/// <summary>
	/// The speech sku depends on the mission type and on the speech context read from the mission's
	/// definition.
	/// </summary>
	private string GetMissionSpeechSku(Mission.EType _missionType, string _missionSku) {
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		return RulesManager.Instance.GetMissionSpeechSku(_missionType, RulesManager.Instance.GetMissionSpeechContext(missionDef));
	}

	/// <summary>
	/// Undefined skus map to EDifficulty.None instead of calling RulesManager with a null
	/// definition.
	/// </summary>
	private Mission.EDifficulty GetMissionDifficulty(string _sku) {
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_sku);
		return missionDef == null ? Mission.EDifficulty.None : RulesManager.Instance.GetMissionDifficulty(missionDef);
	}

	/// <summary>
	/// Handles both kinds of mission found in the unlocked registry; candidate side missions are
	/// not there, so their ids only log an error.
	/// </summary>
	public void CompleteMission(long _missionId) {
		// Check if the mission can be completed.
		Mission mission = unlockedMissionsManager.GetMissionById(_missionId);
		if (mission == null) {
			LogError("No mission registered with id " + _missionId);
			return;
		}

		if (!mission.CanBeCompleted()) {
			LogError("Mission can't be accepted.");
			return;
		}
		// The notification is launched before Complete changes the mission's state.
		InstanceManager.FastNotificationsManager.Launch_MissionCompleted(mission);
		mission.Complete();

		string baton = mission.HasBaton ? mission.BatonSku : null;
		// Read after Complete because the reward chosen depends on the result just set.
		Transaction rewardTransaction = mission.GetRewardAccordingToResultTransaction();
		if (rewardTransaction != null) {
			switch (mission.Type) {
			case Mission.EType.Main:
				rewardTransaction.Metrics_NotifyReward(MetricsManager.ERewardType.main_mission);
				rewardTransaction.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.mm_reward);
				break;
			case Mission.EType.Side:
				rewardTransaction.Metrics_NotifyReward(MetricsManager.ERewardType.side_mission);
				rewardTransaction.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.sm_reward);
				break;
			}
		}
		// Skipped when the mission reports its reward was already performed, so a second
		// completion path doesn't pay it again.
		if (rewardTransaction != null && !mission.HasRewardTransactionBeenPerformed())
			mission.PerformRewardTransaction();
		switch (mission.Type) {
		case Mission.EType.Main:
			// CompleteMainMission runs while currentMainMission still points at the completed
			// mission, which StartNextMainMission then uses to find the next sku.
			CompleteMainMission(mission.Sku, baton, mission.IsSuccess(), rewardTransaction);
			StartNextMainMission();
			break;
		case Mission.EType.Side:
			// The slot id is resolved from the running mission instance; a mission that holds no
			// slot gives -1 and CompleteSideMission only logs an error.
			CompleteSideMission(SideMissionToServerId(mission), mission.Sku, baton, mission.IsSuccess(), rewardTransaction);
			break;
		}
	}

	/// <summary>
	/// Returns false both when the mission says no and when no unlocked mission has this id.
	/// </summary>
	public bool NeedsToMarkJumpStepAsCompleted(long _missionId, string _nodeFromSku, string _nodeToSku) {
		// Check if the mission can be completed.
		bool need = false;
		Mission mission = unlockedMissionsManager.GetMissionById(_missionId);
		if (mission == null) {
			LogError("No mission with id " + _missionId);
		} else {
			need = mission.NeedsToMarkJumpStepAsCompleted(_nodeFromSku, _nodeToSku);
		}
		return need;
	}

	/// <summary>
	/// Unknown ids log an error and change nothing.
	/// </summary>
	public void CompleteJumpStepMission(long _missionId, string _nodeFromSku, string _nodeToSku) {
		Mission mission = unlockedMissionsManager.GetMissionById(_missionId);
		if (mission == null) {
			LogError("No mission with id " + _missionId);
			return;
		}

		mission.CompleteJumpStepForEdge(_nodeFromSku, _nodeToSku);
	}

	/// <summary>
	/// Checks every unlocked mission and stops at the first that must be shown completed in this
	/// node.
	/// </summary>
	public bool NeedsToShowMissionCompletedInNode(string _nodeSku) {
		bool need = false;
		List<Mission> missions = unlockedMissionsManager.GetMissions();
		if (missions != null) {
			Mission mission;
			int missionsAmount = missions.Count;
			for (int i = 0; i < missionsAmount && !need; i++) {
				mission = missions[i];
				if (mission.NeedsToBeShownAsCompletedInNode(_nodeSku)) {
					need = true;
				}
			}
		}
		return need;
	}

	/// <summary>
	/// Returns active missions whose destination is this node; whether each is completed is left to
	/// the caller.
	/// </summary>
	public List<Mission> GetMissionsCompletedInNodeSku(string _nodeSku) {
		return GetMissionsWithNodeDestination(_nodeSku);
	}

	/// <summary>
	/// Builds a new list on each call from the unlocked registry, so main and running side missions
	/// both count and candidates never do.
	/// </summary>
	private List<Mission> GetMissionsWithNodeDestination(string _nodeSku) {
		List<Mission> res = new List<Mission>();

		List<Mission> missions = unlockedMissionsManager.GetMissions();
		if (missions != null) {
			Mission mission;
			int missionsAmount = missions.Count;
			for (int i = 0; i < missionsAmount; i++) {
				mission = missions[i];
				if (mission.IsActive()) {
					if (mission.NodeDestinationSku == _nodeSku) {
						res.Add(mission);
					}
				}
			}
		}

		return res;
	}


	public bool IsThisNodeDestinationOfAnyMission(string _nodeSku) {
		List<Mission> missions = GetMissionsWithNodeDestination(_nodeSku);
		return missions.Count > 0;
	}

	/// <summary>
	/// True as soon as any active mission with this destination still needs presenting.
	/// </summary>
	public bool NeedsNodeDestinationToBePresented(string _nodeSku) {
		bool need = false;
		List<Mission> missions = GetMissionsWithNodeDestination(_nodeSku);
		int missionsAmount = missions.Count;
		for (int i = 0; i < missionsAmount && !need; i++) {
			need = missions[i].NeedsToBePresented();
		}
		return need;
	}

	/// <summary>
	/// Each matching mission that still needs presenting is marked and then run, which sends a run
	/// request to the server.
	/// </summary>
	public void MarkNodeDestinationAsPresented(string _nodeSku) {
		List<Mission> missions = GetMissionsWithNodeDestination(_nodeSku);
		int missionsAmount = missions.Count;
		for (int i = 0; i < missionsAmount; i++) {
			if (missions[i].NeedsToBePresented()) {
				MarkMissionAsPresented(missions[i]);
			}
		}
	}

	/// <summary>
	/// Stops at the first mission with this destination whose goal is a boss goal; missions without
	/// a goal never match.
	/// </summary>
	public bool IsThisNodeDestinationForABossMission(string _nodeSku) {
		bool res = false;

		List<Mission> missions = GetMissionsWithNodeDestination(_nodeSku);
		int missionsAmount = missions.Count;
		for (int i = 0; !res && i < missionsAmount; i++) {
			MissionGoal goal = missions[i].Goal;
			res = goal != null && goal.Type == MissionGoal.EType.Boss;
		}

		return res;
	}

	/// <summary>
	/// Marks the mission and then tells the server it is running; a side mission that holds no slot
	/// sends nothing.
	/// </summary>
	public void MarkMissionAsPresented(Mission _mission) {
		_mission.MarkAsPresented();
		switch (_mission.Type) {
		case Mission.EType.Main:
			RunMainMission(_mission);
			break;
		case Mission.EType.Side:
			RunSideMission(_mission);
			break;
		}
	}

	/// <summary>
	/// Null before LoadData has created the registry, as well as for unknown ids.
	/// </summary>
	public Mission GetUnlockedMissionById(long _missionId) {
		Mission mission = null;
		if (unlockedMissionsManager != null)
			mission = unlockedMissionsManager.GetMissionById(_missionId);
		return mission;
	}

	/// <summary>
	/// Null before LoadData, which callers such as GetDangerLevelScore check for.
	/// </summary>
	public List<Mission> GetUnlockedMissions() {
		List<Mission> missions = null;
		if (unlockedMissionsManager != null)
			missions = unlockedMissionsManager.GetMissions();
		return missions;
	}

	/// <summary>
	/// False before LoadData or when no unlocked mission needs presenting.
	/// </summary>
	public bool NeedsAnyMissionToBePresented() {
		bool need = false;
		if (unlockedMissionsManager != null) {
			List<Mission> missions = unlockedMissionsManager.GetMissions();
			if (missions != null) {
				int missionsAmount = missions.Count;
				for (int i = 0; i < missionsAmount && !need; i++) {
					need = missions[i].NeedsToBePresented();
				}
			}
		}
		return need;
	}


	// ------------------------------------------
	// Main Missions
	// ------------------------------------------

	public bool HasMainMissionBeenCompleted(string _sku) {
		// For the current main mission the answer is its state; any other sku is compared with the
		// last completed sku, matching on equality or when AreMainMissionSkusSorted(_sku, last
		// completed) is true.
		bool has = false;

		if (currentMainMission != null && currentMainMission.Sku == _sku) {
			has = currentMainMission.State == Mission.EState.Completed;
		} else if (lastMainMissionCompletedSku != null) {
			has = _sku == lastMainMissionCompletedSku;
			if (!has) {
				has = RulesManager.Instance.AreMainMissionSkusSorted(_sku, lastMainMissionCompletedSku);
			}
		}

		return has;
	}

	/// <summary>
	/// A completed mission counts as accepted; otherwise only the current main mission can be,
	/// through its own HasBeenAccepted.
	/// </summary>
	public bool HasMainMissionBeenAccepted(string _sku) {
		bool hasBeenAccepted = HasMainMissionBeenCompleted(_sku);

		if (!hasBeenAccepted) {
			hasBeenAccepted = currentMainMission != null
				&& currentMainMission.Sku == _sku 
				&& currentMainMission.HasBeenAccepted();
		}

		return hasBeenAccepted;
	}

	/// <summary>
	/// A null or empty sku leaves no main mission; an undefined sku logs an error and also leaves
	/// none.
	/// </summary>
	private void SetupMainMission(JSONNode _data) {
		string sku = null;
		if (_data != null)
			sku = (string)_data[DATA_ATT_SKU];
		if (!string.IsNullOrEmpty(sku)) {
			if (IsMainMissionSkuDefined(sku)) {
				string nodeStartSku = GetMainMissionNodeStartSku(sku);
				string nodeDestinationSku = GetMainMissionNodeDestinationSku(sku);
				string state = (string)_data[DATA_ATT_STATE];
				Mission.EState missionState = Mission.ServerToClientState(state);
				// A completed saved mission becomes the last completed sku and the next one
				// starts, with the server notified; when it was the last main mission the next sku
				// is null and no mission starts.
				if (missionState == Mission.EState.Completed) {
					LastMainMissionCompletedSku = sku;
					sku = GetNextMainMissionSku(sku);
					StartMainMission(sku);
				} else {
					string flags = (string)_data[DATA_ATT_FLAGS];
					Mission.EDifficulty difficulty = GetMissionDifficulty(sku);

					MissionGoal goal = GetMissionGoalFromMissionSku(sku);
					string speechSku = GetMissionSpeechSku(Mission.EType.Main, sku);
					Mission mission = Mission.GetMainMission(sku, difficulty, nodeStartSku, nodeDestinationSku, missionState, flags, goal, speechSku);
					string stepsCompleted = (string)_data[DATA_ATT_STEPS_COMPLETED];
					// For example "a,b" completes steps a and b again on the rebuilt mission, in
					// that order.
					if (stepsCompleted != null) {
						string[] steps = stepsCompleted.Split(',');
						for (int i = 0, stepsAmount = steps.Length; i < stepsAmount; i++) {
							mission.CompleteJumpStep(Mission.SkuToEStep(steps[i]));
						}
					}
					// Goal progress is restored before the mission is registered as current.
					SetupMissionGoalFromData(mission, _data);
					SetCurrentMainMission(mission);
				}
			} else {
				LogError("No main mission defined in content for sku: " + sku);
			}
		}
	}

	public bool IsThereAMainMission(){
		return currentMainMission != null;
	}

	public bool AreAllMainMissionsCompleted(){
		// Exact comparison with the last main mission sku from RulesManager; an empty or earlier
		// last sku gives false.
		return lastMainMissionCompletedSku == RulesManager.Instance.GetLastMainMissionSku();
	}

	public bool NeedsMainMissionToBeOffered() {
		return IsThereAMainMission() && currentMainMission.NeedsToBeOffered();
	}

	public bool NeedsToShowMainMissionCompletedInNode(string _nodeSku) {
		return IsThereAMainMission() && currentMainMission.NeedsToBeShownAsCompletedInNode(_nodeSku);
	}

	public Mission GetMainMission() {
		return currentMainMission;
	}

	/// <summary>
	/// Every assignment also updates the user's current reward and re-clamps the score, so setting
	/// this from load, completion or the debug methods can move PlayerMissionScore.
	/// </summary>
	public string LastMainMissionCompletedSku {
		get {
			return lastMainMissionCompletedSku;
		}
		set {
			lastMainMissionCompletedSku = value;
			UserData.UpdateCurrentReward(lastMainMissionCompletedSku);
			ClampPlayerMissionScore();
		}
	}

	/// <summary>
	/// The old main mission is unregistered and returned to the pool first; a null sku then leaves
	/// no main mission and sends nothing.
	/// </summary>
	private void StartMainMission(string _sku, bool _notifyServer = true) {
		// Set the actual main mission.
		if (currentMainMission != null) {
			Mission missionToReturn = currentMainMission;
			SetCurrentMainMission(null);
			Mission.ReturnMission(missionToReturn);
		}

		if (_sku != null) {
			Mission.EDifficulty difficulty = GetMissionDifficulty(_sku);
			string nodeStartSku = GetMainMissionNodeStartSku(_sku);
			string nodeDestinationSku = GetMainMissionNodeDestinationSku(_sku);
			MissionGoal goal = GetMissionGoalFromMissionSku(_sku);
			string speechSku = GetMissionSpeechSku(Mission.EType.Main, _sku);
			// A started main mission is always Unlocked with empty flags; the server hears of it
			// only when _notifyServer is true.
			Mission mission = Mission.GetMainMission(_sku, difficulty, nodeStartSku, nodeDestinationSku, Mission.EState.Unlocked, string.Empty, goal, speechSku);
			SetCurrentMainMission(mission);
			if (_notifyServer) {
				InstanceManager.RequestNetwork.UnlockMainMission(_sku);
			}
		}
    }
	
	private void StartNextMainMission() {
		// With no current mission this starts from the first main mission sku and advances once,
		// so the mission started is the one after the first.
		string sku = (currentMainMission != null) ? currentMainMission.Sku : GetFirstMainMissionSku();
		sku = GetNextMainMissionSku(sku);
		StartMainMission(sku);
	}

	/// <summary>
	/// Only a null argument unregisters the old mission; StartMainMission passes null before
	/// assigning a new one so the registry never holds two main missions.
	/// </summary>
	private void SetCurrentMainMission(Mission _mission) {
		if (currentMainMission != null && _mission == null)
			unlockedMissionsManager.UnregisterMission(currentMainMission);
		currentMainMission = _mission;
		if (currentMainMission != null)
			unlockedMissionsManager.RegisterMission(_mission);
	}

	/// <summary>
	/// Null when there is no main mission or it isn't active.
	/// </summary>
	public WorldMapEventType GetMainMissionWorldMapEdgeEvent(string _nodeFromSku, string _nodeToSku) {
		WorldMapEventType eventType = null;
		if (IsThereAMainMission() && currentMainMission.IsActive()) {
			eventType = currentMainMission.GetWorldMapEventTypeForEdge(_nodeFromSku, _nodeToSku);
		}
		return eventType;
	}

	/// <summary>
	/// A mission that can't be accepted returns silently, with no log, unlike an unknown id.
	/// </summary>
	public void AcceptMainMission(long _missionId, bool _playFastNotif = true) {
		// Check if the mission can be accepted.
		Mission mission = unlockedMissionsManager.GetMissionById(_missionId);
		if (mission == null) {
			LogError("No mission registered with id " + _missionId);
			return;
		}

		if (!mission.CanBeAccepted()) {
			return ;
		}

    	// Update the mission state.
    	mission.Accept();

		// The baton sku goes to the server only when the mission actually carries it.
		string baton = mission.HasBaton ? mission.BatonSku : null;
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.AcceptMainMission, null, TutorialFunnel.EChapter.None);
    	InstanceManager.RequestNetwork.AcceptMainMission(mission.Sku, baton);
		if (_playFastNotif) {
			InstanceManager.FastNotificationsManager.Launch_NewMission(mission);
		}

		// Runs after the request, resetting the main mission retries metric for the newly accepted
		// mission.
		InstanceManager.MetricsManager.parameters.MainMissionRetriesReset();
    }

	private void RunMainMission(Mission _mission) {
		InstanceManager.RequestNetwork.RunMainMission(_mission.Sku);
	}

	/// <summary>
	/// An undefined sku returns before anything is recorded or sent.
	/// </summary>
	private void CompleteMainMission(string _missionSku, string _batonSku, bool _success, Transaction _rewardTransaction) {
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		if (missionDef == null) {
			MissionData.LogWarning(_missionSku + " mission sku not found.");
			return;
		}

		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.CompleteMainMission, null, TutorialFunnel.EChapter.None);

		// Set before the request so the score and CurrentRewardSku sent already reflect the reward
		// unlocked by this mission.
		LastMainMissionCompletedSku = _missionSku;
		InstanceManager.RequestNetwork.CompleteMainMission(_missionSku, GetNextMainMissionSku(_missionSku), _batonSku, _success, _rewardTransaction, PlayerMissionScore, UserData.CurrentRewardSku);

		// Next mission
		string nextMainMissionSku = GetNextMainMissionSku(lastMainMissionCompletedSku); // This sku only needs to be returned in the main mission over.
		// An empty next sku means this was the last main mission, so the objective completed
		// metric is sent.
		if (string.IsNullOrEmpty(nextMainMissionSku)) {
			// This was the last main mission. The mission completed metric is sent here.
			// mission_progress_event
			InstanceManager.MetricsManager.ObjectiveCompleted(lastMainMissionCompletedSku);
		}

		// Notify chapter progress
		int chapterProgress = RulesManager.Instance.GetChapterProgressForMissionSku(_missionSku, true);
		if (chapterProgress == 100) {
			string chapterSku = RulesManager.Instance.MissionSkuToChapterSku(_missionSku);
			InstanceManager.FastNotificationsManager.Launch_ChapterCompleted(chapterSku);
		}
		ChapterProgress chapterProgressEvent = new ChapterProgress();
		chapterProgressEvent.Setup(RulesManager.Instance.MissionSkuToChapterSku(_missionSku), chapterProgress);
		EventManager.Instance.DispatchEvent(chapterProgressEvent);
		InstanceManager.MetricsManager.MainMissionOver(_missionSku);
		UserData.GetLastMissionCompleted();
	}

	private string GetFirstMainMissionSku() {
		return RulesManager.Instance.GetFirstMainMissionSku();
	}

	private bool IsMainMissionSkuDefined(string _missionSku) {
		return RulesManager.Instance.IsMainMissionSkuDefined(_missionSku);
	}

	/// <summary>
	/// The next mission comes from the definition's unlock field; an undefined sku gives null.
	/// </summary>
	private string GetNextMainMissionSku(string _missionSku) {
		// Keep the order in which missions are defined in missionDefinitions.xml
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		return missionDef != null ? RulesManager.Instance.GetMissionUnlockMissionSku(missionDef) : null;
	}

	public string GetNextCurrentMainMissionSku() {
		string nextSku = null;
		Mission mainMission = GetMainMission();
		if (mainMission != null) {
			nextSku = GetNextMainMissionSku(mainMission.Sku);
		}

		return nextSku;
	}

	/// <summary>
	/// Null when the mission has no definition, for this and the destination lookup below.
	/// </summary>
	private string GetMainMissionNodeStartSku(string _missionSku) {
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		return missionDef != null ? RulesManager.Instance.GetMissionNodeStartSku(missionDef) : null;
	}

	private string GetMainMissionNodeDestinationSku(string _missionSku) {
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		return missionDef != null ? RulesManager.Instance.GetMissionNodeDestinationSku(missionDef) : null;
	}

	// DEBUG
	public void SkipPvE() {
		// Marks the last main mission as done, which updates the reward, then clears the current
		// main mission; with a null sku StartMainMission sends nothing.
		LastMainMissionCompletedSku = RulesManager.Instance.GetLastMainMissionSku();
		StartMainMission(null, true);
	}

	/// <summary>
	/// An undefined sku does nothing; otherwise the mission that unlocks this one becomes the last
	/// completed sku, so reward and score match, and this one starts.
	/// </summary>
	public void StartAtMission(string _missionSku, bool _notifyServer = true) {
		// Start the inmediately previous mission
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		if (missionDef != null) {
			LastMainMissionCompletedSku = RulesManager.Instance.GetMissionSkuUnlockingMissionSku(_missionSku);
			StartMainMission(_missionSku, _notifyServer);
			if (_notifyServer) {
				InstanceManager.RequestNetwork.ClearMainMissionPersistenceInFlags();
			}
		}
    }

	// ------------------------------------------
	// Side Missions
	// ------------------------------------------

	public void ClearCandidateSideMissions() {
		if (candidateSideMissionsManager != null) {
			candidateSideMissionsManager.Clear(true);
		}
		if (nodeDestCandidates != null) {
			nodeDestCandidates.Clear();
		}
		if (nodeDestCandidatesByDistance != null) {
			nodeDestCandidatesByDistance.Clear();
		}
		if (jumpsCandidates != null) {
			jumpsCandidates.Clear();
		}
	}

	/// <summary>
	/// Requests one candidate of the given difficulty; any other difficulty requests none.
	/// </summary>
	public void AccumSideMissionsByEDifficulty(int _amount, Mission.EDifficulty _diff, bool _onlyAccumMissions = false, bool _checkConstraints = true, List<Mission> _outMissions = null) {
		int amountEasy = 0;
		int amountMid = 0;
		int amountHard = 0;
		switch (_diff) {
		case Mission.EDifficulty.Easy:
			amountEasy = 1;
			break;
		case Mission.EDifficulty.Mid:
			amountMid = 1;
			break;
		case Mission.EDifficulty.Hard:
			amountHard = 1;
			break;
		}
		GetCandidateSideMissionsByDifficulties(amountEasy, amountMid, amountHard, _onlyAccumMissions, _checkConstraints, _outMissions);
	}

	/// <summary>
	/// Interleaves one candidate per difficulty per round: asking for (2, 1, 0) registers Easy,
	/// Mid, Easy. New candidates are added to candidateSideMissionsManager, which this method
	/// doesn't clear, and optionally appended to _outMissions.
	/// </summary>
	public MissionManager GetCandidateSideMissionsByDifficulties(int _amountDiffEasy, int _amountDiffMid, int _amountDiffHard, bool _onlyAccumMissions = false, bool _checkConstraints = true, List<Mission> _outMissions = null) {
		if (candidateSideMissionsManager == null)
			candidateSideMissionsManager = new MissionManager();

		if (candidateSkus == null) {
			candidateSkus = new Dictionary<Mission.EDifficulty, List<string>>();

			Dictionary<string, DefinitionNode> sideMissionDefinitions = RulesManager.Instance.GetSideMissionDefinitions();
			if (sideMissionDefinitions != null) {
				DefinitionNode def;
				Mission.EDifficulty diff;
				List<string> difficultyListOfSkus;
				RulesManager rulesMgr = RulesManager.Instance;
				// Each definition goes into the list of its difficulty, creating the list on first
				// use.
				foreach(KeyValuePair<string, DefinitionNode> item in sideMissionDefinitions) {
					def = item.Value;
					diff = rulesMgr.GetMissionDifficulty(def);
					if (!candidateSkus.ContainsKey(diff)) {
						candidateSkus.Add(diff, new List<string>());
					}
					difficultyListOfSkus = candidateSkus[diff];
					difficultyListOfSkus.Add(item.Key);
				}
			}
		}

		// Calculate all the posible destinations.
		if (!_onlyAccumMissions) {
			// Destinations are recalculated from the ship's current position on every call unless
			// only accumulative missions were asked for.
			CalculateCandidateNodeDestinationSkus();
			// With no reachable destination, only accumulative missions are offered.
			if (nodeDestCandidates == null || nodeDestCandidates.Count <= 0) {
				_onlyAccumMissions = true;
			}
		}

		// The number of rounds is the largest of the three requested amounts.
		int maxAmount = _amountDiffEasy;
		if (_amountDiffMid > maxAmount) {
			maxAmount = _amountDiffMid;
		}
		if (_amountDiffHard > maxAmount) {
			maxAmount = _amountDiffHard;
		}

		for (int i = 0; i < maxAmount; i++) {
			if (_amountDiffEasy > 0) {
				RegisterCandidatesByDifficulty(1, Mission.EDifficulty.Easy, _onlyAccumMissions, _checkConstraints, _outMissions);
				_amountDiffEasy--;
			}
			if (_amountDiffMid > 0) {
				RegisterCandidatesByDifficulty(1, Mission.EDifficulty.Mid, _onlyAccumMissions, _checkConstraints, _outMissions);
				_amountDiffMid--;
			}
			if (_amountDiffHard > 0) {
				RegisterCandidatesByDifficulty(1, Mission.EDifficulty.Hard, _onlyAccumMissions, _checkConstraints, _outMissions);
				_amountDiffHard--;
			}
		}
		return candidateSideMissionsManager;
	}

	public MissionManager GetCandidateSideMissionsManager() {
		return candidateSideMissionsManager;
	}

	private bool HasAnyMissionInThisListThisLabel(List<Mission> _missions, string _label) {
		bool hasAnyMissionLabel = false;
		if (_missions != null) {
			int missionsAmount = _missions.Count;
			for (int i = 0; i < missionsAmount && !hasAnyMissionLabel; i++) {
				if (_missions[i].Label == _label) {
					hasAnyMissionLabel = true;
				}
			}
		}
		return hasAnyMissionLabel;
	}

	private bool HasAnyCandidateSideMissionThisLabel(string _label) {
		bool hasAnyMissionLabel = false;
		if (candidateSideMissionsManager != null) {
			hasAnyMissionLabel = HasAnyMissionInThisListThisLabel(candidateSideMissionsManager.GetMissions(), _label);
		}
		return hasAnyMissionLabel;
	}

	private bool HasAnyUnlockedMissionThisLabel(string _label){
		return HasAnyMissionInThisListThisLabel(GetUnlockedMissions(), _label);
	}

	/// <summary>
	/// Shuffles the difficulty's sku list in place, splits it into accumulative and node-based
	/// candidates, then registers _amount missions with a random soft currency reward each.
	/// </summary>
	private void RegisterCandidatesByDifficulty(int _amount, Mission.EDifficulty _difficulty, bool _onlyAccumMissions, bool _checkConstraints, List<Mission> _outMissions) {
		if (candidateSkus != null && candidateSkus.ContainsKey(_difficulty)) {
			List<string> candidatesAll = candidateSkus[_difficulty];
			if (candidatesAll != null) {

				
				UserData userData = UserData;
				int max = candidatesAll.Count;

				List<string> candidatesPVEMission = new List<string>();
				List<string> candidatesAccumMission = new List<string>();
				
				DefinitionNode definition = null;
				string sku = null;

				RulesManager rulesMgr = RulesManager.Instance;

				MyUtils.Shuffle(candidatesAll);
				for (int i = 0; i < max; i++) {
					sku = candidatesAll[i];
					// Definitions are looked up in the side missions category, while requirements
					// are checked against the same name.
					definition = DefinitionsManager.Instance.GetDefinitionFromCategory(DATA_ATT_SIDE_MISSIONS, sku);
					// With _checkConstraints false, user requirements and label uniqueness are
					// both ignored.
					if (!_checkConstraints || userData.MeetsRequirement(DATA_ATT_SIDE_MISSIONS, sku)) {
						if (rulesMgr.IsAccumulativeMission(definition)) {
							string label = rulesMgr.GetMissionLabel(definition);
							// An accumulative mission is dropped when an unlocked or candidate
							// mission already has the same label, so two running or offered
							// accumulative missions never share one.
							if (!_checkConstraints || 
								(!HasAnyUnlockedMissionThisLabel(label) && !HasAnyCandidateSideMissionThisLabel(label))
							) {
								candidatesAccumMission.Add(sku);
							}
						} else {
							candidatesPVEMission.Add(sku);
						}
					}
				}

				int rand;
				Mission mission;
				bool registerAccumMission, registerMissionInNode;

				DefinitionNode rewardDef = userData.CurrentReward;
				// Without a current reward no candidates are registered at all, since the reward
				// range comes from it.
				if (rewardDef != null) {
					string rewardTableSku = rulesMgr.GetSku(rewardDef);
					int min = rulesMgr.GetRewardsTableBalanceSCmin(rewardDef, _difficulty);
					int max2 = rulesMgr.GetRewardsTableBalanceSCmax(rewardDef, _difficulty);

					for (; _amount > 0; _amount--) {  // missionsAmount 1 to 3
						mission = null;

						registerAccumMission = candidatesAccumMission.Count > 0;
						registerMissionInNode = IsAnyMissionInNodeAvailable(candidatesPVEMission);
						if (registerAccumMission && registerMissionInNode) {
							// When both kinds are possible, GetRandomRange(1, 100) < 50 holds for
							// 49 of 100 values, so accumulative is chosen 51% of the time, or
							// always when _onlyAccumMissions is set.
							registerAccumMission = _onlyAccumMissions || !(GetRandomRange(1, 100) < 50);
							registerMissionInNode = !registerAccumMission;
						}

						if (registerAccumMission) {
							// GetRandomRange includes its maximum, so Count - 1 keeps the index
							// valid.
							rand = GetRandomRange(0, candidatesAccumMission.Count - 1);
							sku = candidatesAccumMission[rand];
							// Removed so the same accumulative sku isn't picked twice within this
							// call.
							candidatesAccumMission.Remove(sku);
							// Accumulative candidates get no destination node.
							mission = GetCandidateSideMissionBySku(sku, _difficulty, null);
							candidateSideMissionsManager.RegisterMission(mission);
						}

						if (registerMissionInNode) {
							mission = RegisterMissionInNode(candidatesPVEMission, _difficulty);
						}

						if (mission != null) {
							// Rewards
							int balance = GetRandomRange(min, max2);
							balance = MyUtils.RoundToFiveOrTen(balance, min, max2);
							Transaction transaction = Transaction.GetSoftCurrencyTransaction(balance);

							mission.SetSuccessRewardTransaction(transaction);
							mission.RewardTableSku = rewardTableSku;

							Log("DIFF = " + mission.Difficulty + " sku = " + mission.Sku + " reward = " + balance);

							if (_outMissions != null) {
								_outMissions.Add(mission);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Builds an Unlocked side mission for the given sku and destination; the steps to go passed to
	/// it stay 0.
	/// </summary>
	public Mission GetCandidateSideMissionBySku(string _missionSku, Mission.EDifficulty _difficulty, string _nodeDestinationSku) {
		RulesManager rulesMgr = RulesManager.Instance;
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		
		MissionGoal goal = GetMissionGoalFromMissionSku(_missionSku);
		string speechSku = GetMissionSpeechSku(Mission.EType.Side, _missionSku);
		RulesManager.EPower missionEventPower = rulesMgr.GetMissionEventPower(missionDef, Mission.EStep.None);

		int stepsToGo = 0;
		// For the server, we don't calculate steps for the missions not in currentSector.
		// The server will calculate them when an available_mission event takes places on the map.
		if (rulesMgr.NeedsToBeCompletedInNode(missionDef)) {
			GetStepsToNodeSku(_nodeDestinationSku);// deprecated, server must calculate
		}

		return Mission.GetSideMission( _missionSku, _difficulty, missionEventPower, _nodeDestinationSku, Mission.EState.Unlocked, string.Empty, goal, speechSku, stepsToGo);
	}

	/// <summary>
	/// Needs both node-based skus and at least one destination from the last calculation.
	/// </summary>
	private bool IsAnyMissionInNodeAvailable(List<string> _candidateMissionSkus) {
		return _candidateMissionSkus != null && _candidateMissionSkus.Count > 0 && nodeDestCandidates != null && nodeDestCandidates.Count > 0;
	}

	/// <summary>
	/// Tries skus starting at a random index and wrapping around until one gets a destination in
	/// its jump range: with 4 skus and rand 2 the order is 2, 3, 0, 1.
	/// </summary>
	private Mission RegisterMissionInNode(List<string> _candidateMissionSkus, Mission.EDifficulty _difficulty) {
		Mission mission = null;
		if (IsAnyMissionInNodeAvailable(_candidateMissionSkus)) {
			int max = _candidateMissionSkus.Count;
			int rand = GetRandomRange(0, max - 1);
			
			string candidateNodeDestinationSku = null;
			string sku = null;
			DefinitionNode def = null;
			RulesManager rulesMgr = RulesManager.Instance;
			for (int i = 0; i < max && candidateNodeDestinationSku == null; i++) {
				int index = (rand + i) % max;
				sku = _candidateMissionSkus[index];
				def = DefinitionsManager.Instance.GetDefinition(sku);
				// An undefined sku is logged and the next one is tried.
				if (def == null) {
					LogError("Sku " + sku + " is not a valid side mission.");
				} else {
					int minJumps = rulesMgr.GetMissionMinJumps(def);
					int maxJumps = rulesMgr.GetMissionMaxJumps(def);
					candidateNodeDestinationSku = PickCandidateNodeDestinationSku(minJumps, maxJumps);
				}
			}

			// Returns null when no sku found a destination; a mission that is found is registered
			// as a candidate before it is returned.
			if (candidateNodeDestinationSku != null) {
				MissionGoal goal = GetMissionGoalFromMissionSku(sku);
				string speechSku = GetMissionSpeechSku(Mission.EType.Side, sku);
				RulesManager.EPower missionEventPower = rulesMgr.GetMissionEventPower(def, Mission.EStep.None);
				int stepsToGo = GetStepsToNodeSku(candidateNodeDestinationSku);
				mission = Mission.GetSideMission(sku, _difficulty, missionEventPower, candidateNodeDestinationSku, Mission.EState.Unlocked, string.Empty, goal, speechSku, stepsToGo);
				candidateSideMissionsManager.RegisterMission(mission);
			}
		}

		return mission;
	}

	/// <summary>
	/// Chooses a jump distance uniformly among those in [min, max] that still have nodes, then a
	/// node uniformly within it, and removes that node. With one node at distance 2 and four at 3,
	/// the lone node is picked half the time.
	/// </summary>
	private string PickCandidateNodeDestinationSku(int _minJumps, int _maxJumps) {
		string sku = null;
		// An inverted range logs an error and yields null; so do no remaining candidates or a map
		// that was never calculated.
		if (_minJumps > _maxJumps) {
			LogError("MinJumps " + _minJumps + " can't be bigger than maxJumps " + _maxJumps);
		} else if (nodeDestCandidatesByDistance != null) {
			if (jumpsCandidates == null) {
				jumpsCandidates = new List<int>();
			} else {
				jumpsCandidates.Clear();
			}
			for (int i = _minJumps; i <= _maxJumps; i++) {
				if (nodeDestCandidatesByDistance.ContainsKey(i)) {
					List<string> listJ = nodeDestCandidatesByDistance[i];
					if (listJ != null && listJ.Count > 0) {
						jumpsCandidates.Add(i);
					}
				}
			}
			if (jumpsCandidates.Count > 0) {
				int rand = GetRandomRange(0, jumpsCandidates.Count - 1);
				int nJumps = jumpsCandidates[rand];
				List<string> list = nodeDestCandidatesByDistance[nJumps];
				rand = GetRandomRange(0, list.Count - 1);
				sku = list[rand];
				list.Remove(sku);
			}
		}
		return sku;
	}

	/// <summary>
	/// Rebuilds both destination collections from the graph, either the whole map, after its
	/// weights are calculated, or the ship's current sector, depending on config.
	/// </summary>
	private void CalculateCandidateNodeDestinationSkus() {
		WorldMapManager wMapMgr = InstanceManager.WorldMapManager;
		string shipCurrentNodeSku = wMapMgr.GetShipCurrentNodeSku();

		Graph sectorGraph;
		if (InstanceManager.Config.UseWholeMapForCandidateSideMissions()) {
			sectorGraph = wMapMgr.GetGraphWholeMap();
			sectorGraph.SectorsGraph_CalculateWeights();
		} else {
			sectorGraph = wMapMgr.GetGraphBySector(wMapMgr.GetShipCurrentSectorSku());
		}

		List<Graph.Node> nodes = sectorGraph.GetNodes(Graph.Node.EType.All);
		if (nodes != null) {
			int nodesAmount = nodes.Count;
			// With no graph nodes the earlier lists are left as they were.
			if (nodesAmount > 0) {
				if (nodeDestCandidates == null) {
					nodeDestCandidates = new List<string>();
				} else {
					nodeDestCandidates.Clear();
				}
				
				if (nodeDestCandidatesByDistance == null) {
					nodeDestCandidatesByDistance = new Dictionary<int, List<string>>();	
				} else {
					nodeDestCandidatesByDistance.Clear();
				}

				for (int i = 0; i < nodesAmount; i++) {
					string destNodeSku = nodes[i].Sku;
					// A destination must differ from the ship's node, have a tavern, and not
					// already be the destination of an active unlocked mission.
					if (destNodeSku != shipCurrentNodeSku && wMapMgr.HasTavern(destNodeSku)
						&& !IsThisNodeDestinationOfAnyMission(destNodeSku)) {

						int nJumps = sectorGraph.GetStepsToDest(shipCurrentNodeSku, destNodeSku, false); 
						// Nodes at zero steps are not used as destinations.
						if (nJumps > 0) {
							nodeDestCandidates.Add(destNodeSku);
							if (!nodeDestCandidatesByDistance.ContainsKey(nJumps)) {
								nodeDestCandidatesByDistance.Add(nJumps, new List<string>());
							}
							nodeDestCandidatesByDistance[nJumps].Add(destNodeSku);
						}
					}
				}
			}
		}
	}

	private int GetRandomRange(int _min, int _max) {
		// Unity's int Random.Range excludes its maximum, so +1 makes it inclusive: (0, 3) returns
		// 0 to 3.
		return UnityEngine.Random.Range(_min, _max + 1);
	}

	private int GetRandomRangeInSync(int _min, int _max) {
		// Maximum exclusive, unlike GetRandomRange.
		return UnityEngine.Random.Range(_min, _max);
	}

	/// <summary>
	/// Replaces all running side missions with the saved ones and creates the side mission
	/// collections on first load; missions loaded here have no candidate link, which complete and
	/// cancel check for.
	/// </summary>
	private void SetupSideMissions(JSONNode _data, JSONNode _pickedAt) {
		ClearSideMissions();
		if (sideMissionsByServerId == null)
			sideMissionsByServerId = new Dictionary<int, Mission>();
		if (sideMissionServerIds == null)
			sideMissionServerIds = new List<int>();

		if (_data != null) {
			int serverId;
			string sku;
			DefinitionNode missionDef;
			Mission.EDifficulty difficulty;
			Mission mission;
			MissionGoal goal;
            string nodeDestinationSku, state, flags, speechSku;
			int stepsToGo, rewardSC;
            Transaction rewardTransaction;
            RulesManager rulesMgr = RulesManager.Instance; 
            RulesManager.EPower power;
			foreach (JSONNode data in _data.Childs) {
				// Null or empty entries are skipped.
				if (data != null && data.Count > 0) {
					serverId = data[DATA_ATT_SERVER_ID].AsInt;
					sku = (string)data[DATA_ATT_SKU];
					missionDef = DefinitionsManager.Instance.GetDefinition(sku);
					// Entries whose sku has no definition are skipped, so their slots are left
					// free.
					if (missionDef == null) {
						LogError("Sku " + sku + " not valid for a side mission.");
						continue;
					}

					// Difficulty and event power come from the current definition, not from the
					// save.
					difficulty = rulesMgr.GetMissionDifficulty(missionDef);
					power = rulesMgr.GetMissionEventPower(missionDef, Mission.EStep.None);

					nodeDestinationSku = (string)data[DATA_ATT_NODE_DESTINATION_SKU];
					state = (string)data[DATA_ATT_STATE];
					flags = (string)data[DATA_ATT_FLAGS];
					goal = GetMissionGoalFromMissionSku(sku);

					speechSku = (string)data[DATA_ATT_SPEECH_SKU];
					stepsToGo = data[DATA_ATT_STEPS_TO_GO].AsInt;
					// Sets the rewards. ONLY NEEDED FOR MISSIONS THAT HAVE BEEN PICKED UP AFTER THE NEW DANGER LEVELS IMPLEMENTATION - NOT NEEDED FOR RUNNING ONES.
					rewardSC = data[DATA_ATT_REWARD_SC].AsInt;
					rewardTransaction = Transaction.GetSoftCurrencyTransaction(rewardSC);
					// The saved reward is attached to the goal before the mission is built from
					// it.
					goal.SetSuccessRewardTransaction(rewardTransaction);
					// ----------
					mission = Mission.GetSideMission(sku, difficulty, power, nodeDestinationSku, Mission.ServerToClientState(state), flags, goal, speechSku, stepsToGo); 

					SetupMissionGoalFromData(mission, data);
					// A duplicate slot id in the data keeps the first mission and only logs.
					RegisterSideMission(serverId, mission);
				}
			}
        }

        if (_pickedAt != null) {
            List<string> diffs = Mission.difficultySkus;
            if (diffs != null) {
                int diffsAmount = diffs.Count;
                for (int i = 0; i < diffsAmount; i++) {
                    string diffSku = diffs[i];
                    string pickedAt = (string)_pickedAt[diffSku];
                    // Only difficulties with a non-empty saved timestamp get one; the rest keep no
                    // cooldown.
                    if (!string.IsNullOrEmpty(pickedAt)) {
                        RegisterSideMissionsPickedAt(Mission.SkuToEDifficulty(diffSku), _pickedAt[diffSku].AsDouble);
                    }
                }
            }
        }
		// Notifications are rescheduled from the timestamps just loaded.
		UpdateSideMissionsNotifications();
	}

	private void ClearSideMissions() {
		if (sideMissionServerIds != null) {
			// Each UnregisterSideMission call removes the first id from the list, so the loop ends
			// once all slots are freed and every mission has been returned to the pool.
			while (sideMissionServerIds.Count > 0) {
				int serverId = sideMissionServerIds[0];
				UnregisterSideMission(serverId, true);
			}
			if (sideMissionsByServerId != null) {
				sideMissionsByServerId.Clear();
			}
		}

		// Candidate links and pick timestamps are dropped with the running missions.
		if (runningSideMissionIdToCandidateMissions != null) {
			runningSideMissionIdToCandidateMissions.Clear();
		}

		if (sideMissionsPickedAt != null) {
			sideMissionsPickedAt.Clear();
		}
	}

	/// <summary>
	/// Slot id list, unlocked registry and id map are updated together; a repeated slot id is
	/// logged and ignored.
	/// </summary>
	private void RegisterSideMission(int _serverId, Mission _mission) {
		if (sideMissionServerIds.IndexOf(_serverId) > -1 || sideMissionsByServerId.ContainsKey(_serverId)) {
			Log("Mission with server id " + _serverId + " has already been registered.");
			return;
		}

		// Add the id to the managed ids list.
		sideMissionServerIds.Add(_serverId);
		unlockedMissionsManager.RegisterMission(_mission);
		sideMissionsByServerId.Add(_serverId, _mission);
	}

	private void UnregisterSideMission(int _serverId, bool _returnMission) {
		// Returns early only for an id missing from the list while still mapped; otherwise the id
		// is removed from the list even if no mission is mapped to it.
		if (sideMissionServerIds.IndexOf(_serverId) == -1 && sideMissionsByServerId.ContainsKey(_serverId)) {
			Log("Mission with server id " + _serverId + " hasn't been registered.");
			return;
		}

		sideMissionServerIds.Remove(_serverId);
		Mission mission = GetSideMissionByServerId(_serverId);
		if (mission != null) {
			unlockedMissionsManager.UnregisterMission(mission);
			// Only a true _returnMission gives the instance back to the pool.
			if (_returnMission) {
				Mission.ReturnMission(mission);
			}
			sideMissionsByServerId.Remove(_serverId);
		}
	}

	public int GetSideMissionsRunningAmount() {
		return sideMissionServerIds == null ? 0 : sideMissionServerIds.Count;
	}

	/// <summary>
	/// Counts running side missions of one difficulty by walking the slot ids.
	/// </summary>
	public int GetSideMissionsRunningByDifficultyAmount(Mission.EDifficulty _diff) {
		int amount = 0;
		if (sideMissionServerIds != null) {
			int max = sideMissionServerIds.Count;
			int serverId;
			Mission mission;
			for (int i = 0; i < max; i++) {
				serverId = sideMissionServerIds[i];
				if (serverId > -1) {
					mission = GetSideMissionByServerId(serverId);
					if (mission != null) {
						if (mission.Difficulty == _diff) {
							amount ++;
						}
					}
				}
			}
		}
		return amount;
	}

	public List<int> GetSideMissionServerIds() {
		return sideMissionServerIds;
	}

	/// <summary>
	/// Returns the lowest slot id in [0, max slots) not in use, or -1 when all are taken or before
	/// load: with ids {0, 2} and 3 slots it returns 1.
	/// </summary>
	private int GetSideMissionServerIdAvailable() {
		int serverId = -1;
		if (sideMissionServerIds != null) {
			int max = RulesManager.Instance.GetMaxMissionsSlots();
			for (int i = 0; i < max && serverId == -1; i++) {
				if (sideMissionServerIds.IndexOf(i) == -1) {
					serverId = i;
				}
			}
		}
		return serverId;
	}

	public Mission GetSideMissionByServerId(int _serverId) {
		Mission mission = null;

		if (sideMissionsByServerId != null && sideMissionsByServerId.ContainsKey(_serverId)) {
			mission = sideMissionsByServerId[_serverId];
		}

		return mission;
	}

	/// <summary>
	/// Reverse lookup by instance reference, -1 when this instance holds no slot, for example a
	/// candidate rather than its running clone.
	/// </summary>
	public int SideMissionToServerId(Mission _mission) {
		int res = -1;

		if (sideMissionServerIds != null) {
			int amount = sideMissionServerIds.Count;
			for (int i = 0; res == -1 && i < amount; i++) {
				int serverId = sideMissionServerIds[i];
				if (GetSideMissionByServerId(serverId) == _mission) {
					res = serverId;
				}
			}
		}

		return res;
	}

	/// <summary>
	/// Null when no side mission is running; otherwise one event per mission that has one on this
	/// edge, sorted by power.
	/// </summary>
	public List<WorldMapEventType> GetSideMissionsWorldMapEdgeEvents(string _nodeFromSku, string _nodeToSku) {
		List<WorldMapEventType> eventTypes = null;
		
		if (sideMissionServerIds != null) {
			int runningMissions = sideMissionServerIds.Count;
			if (runningMissions > 0) {
				eventTypes = new List<WorldMapEventType>();
				for (int i = 0; i < runningMissions; i++) {
					Mission mission = GetSideMissionByServerId(sideMissionServerIds[i]);
					WorldMapEventType eventType = mission.GetWorldMapEventTypeForEdge(_nodeFromSku, _nodeToSku);
					if (eventType != null) {
						eventTypes.Add(eventType);
					}
				}
			}
		}

		if (eventTypes != null) {
			eventTypes.Sort(CompareEventsByPower);
		}

		return eventTypes;
	}

	private int CompareEventsByPower(WorldMapEventType _e1, WorldMapEventType _e2) {
		return RulesManager.ComparePowers(_e1.Power, _e2.Power);
	}

	/// <summary>
	/// Checks, in order, that the candidate exists, can be accepted, a slot is free and a reward is
	/// set, logging and returning at the first failure.
	/// </summary>
	public void AcceptSideMission(long _missionId) {
		if (candidateSideMissionsManager == null) {
			return;
		}

		// Check if the mission can be accepted.
		Mission mission = candidateSideMissionsManager.GetMissionById(_missionId);
		if (mission == null) {
			LogError("Assert: No candidate side mission registered with id " + _missionId);
			return;
		} 
		
		if (!mission.CanBeAccepted()) {
			LogError("Assert: Candidate side mission registered with id " + _missionId + " is not allowed to be accepted.");
			return;
		}
		
		if (GetSideMissionsRunningAmount() >= RulesManager.Instance.GetMaxMissionsSlots()) {
			LogError("Assert: The user is already running the max amount of side missions allowed to be run simultaneously.");
			return;
		}
		
		if (mission.GetSuccessRewardTransaction() == null) {
			LogError("Assert: No reward defined for the side mission.");
			return;
		}

		AcceptSideMission(mission);
	}

	/// <summary>
	/// Accepts the candidate and an accepted clone of it; the clone takes a slot and is returned,
	/// and the candidate stays in the candidate registry, linked to the clone's id.
	/// </summary>
	public Mission AcceptSideMission(Mission _mission) {
		Mission mission = null;

		if (_mission != null) {
			// With the limit on, a difficulty still cooling down is refused and null returned.
			if (InstanceManager.Config.UseLimitSideMissions() && GetTimeLeftForPickingNextMissionOfDifficulty(_mission.Difficulty) > 0) {
				LogError("You're trying to accept a side mission of difficulty " + _mission.Difficulty + " but the timer hasn't expired yet");
				return null;
			}

			// Update the mission state.
			_mission.Accept();
			
			mission = _mission.Clone() as Mission;
			mission.Accept();
			int serverId = GetSideMissionServerIdAvailable();
			RegisterSideMission(serverId, mission);
			LinkRunningSideMissionIdToCandidateMission(mission.Id, _mission);

			// Calculate how much steps does the mission need to go until it gets where he needs.
			int stepsTogo = 0;
			// Only missions that end in a node get steps computed and stored; others send 0.
			if (mission.NeedsToBeCompletedInNode()) {
				stepsTogo = GetStepsToGo(mission);
				mission.LatestStepsToGo = stepsTogo;
			}

			string baton = mission.HasBaton ? mission.BatonSku : null;
			// The reward table sku and reward amount sent are read from the candidate, not from
			// the clone.
			InstanceManager.RequestNetwork.AcceptSideMission(serverId, 
				mission.Sku, 
				mission.NodeDestinationSku,
				stepsTogo,
				mission.SpeechSku, 
				baton, 
				_mission.RewardTableSku, 
				(int)_mission.GetSuccessRewardTransaction().GetOriginalSoftCurrency(),
				Mission.EDifficultyToSku(mission.Difficulty));
			InstanceManager.FastNotificationsManager.Launch_NewMission(_mission);

			InstanceManager.MetricsManager.SideMissionStart(mission.Sku, mission.Difficulty);
			EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateDangerLevel);
			// Stamping this difficulty with server time starts its cooldown, which the
			// notification update then picks up.
			RegisterSideMissionsPickedAt(mission.Difficulty, InstanceManager.RequestNetwork.GetServerTime());
			UpdateSideMissionsNotifications();
		}
		return mission;
    }

	/// <summary>
	/// Sends nothing for a mission that holds no slot.
	/// </summary>
	private void RunSideMission(Mission _mission) {
		int serverId = SideMissionToServerId(_mission);
		if (serverId > -1) {
			InstanceManager.RequestNetwork.RunSideMission(serverId, _mission.Sku);
		}
	}

	/// <summary>
	/// Unlinks and drops the candidate first; a missing definition then returns before the score
	/// update, so the running mission stays in its slot.
	/// </summary>
	private void CompleteSideMission(int _serverId, string _missionSku, string _batonSku, bool _success, Transaction _rewardTransaction) {
		Mission asignedMission = GetSideMissionByServerId(_serverId);
		if (asignedMission == null) {
			LogError("No side mission with server Id " + _serverId);
			return;
		}

		Mission candidateMission = RunningSideMissionIdToCandidateMission(asignedMission.Id);
		if (candidateMission != null) {
			UnlinkRunningSideMissionId(asignedMission.Id);
			if (candidateSideMissionsManager != null) {
				candidateSideMissionsManager.UnregisterMission(candidateMission);
			}
		}

		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);
		if (missionDef == null) {
			MissionData.LogWarning(_missionSku + " mission sku not found.");
			return;
		}
		RulesManager rulesMgr = RulesManager.Instance;
		// The difficulty used for the score comes from the definition, and the request below sends
		// the score already updated.
		UpdatePlayerMissionScore(_success, rulesMgr.GetMissionDifficulty(missionDef));

		UnregisterSideMission(_serverId, true);
		// A mission without a reward transaction reports 0 soft currency.
		int rewardInSoftCurrency = _rewardTransaction == null ? 0 : (int)_rewardTransaction.GetOriginalSoftCurrency();
		InstanceManager.RequestNetwork.CompleteSideMission(_serverId, _missionSku, _batonSku, _success, rewardInSoftCurrency, PlayerMissionScore);
		InstanceManager.MetricsManager.SideMissionOver(_missionSku, _success);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateDangerLevel);
		InstanceManager.DailyMissionsController.Notify_PvESideMissionDone();
		if (InstanceManager.Config.UseSyncForPvEDailyMissions()) {
			InstanceManager.DailyMissionsController.SyncWithServer();
		}
	}

	/// <summary>
	/// Only side missions that hold a slot are canceled; other ids do nothing.
	/// </summary>
	public void CancelSideMissionById(long _id, bool _byUser) {
		Mission mission = GetUnlockedMissionById(_id);
		if (mission != null && mission.Type == Mission.EType.Side) {
			int serverId = SideMissionToServerId(mission);
			if (serverId > -1) {
				CancelSideMissionByServerId(serverId, _byUser);
			}
		}
	}
	
	/// <summary>
	/// Local removal always happens; the server request and the mission-over metric are sent only
	/// when the user canceled.
	/// </summary>
	public void CancelSideMissionByServerId(int _serverId, bool _byUser) {
		Mission serverMission = GetSideMissionByServerId(_serverId);
		if (serverMission == null) {
			LogError("No side mission with server Id " + _serverId);
            return;
		}

		LooseRunningSideMissionByServerId(_serverId);

		if (_byUser) {
			// Mission Canceled metric
			InstanceManager.RequestNetwork.CancelSideMission(_serverId);
			InstanceManager.MetricsManager.SideMissionOver(serverMission.Sku, false);
		}
	}

	/// <summary>
	/// Cancels the linked candidate, if any, unlinks it, frees the slot and returns the running
	/// mission to the pool.
	/// </summary>
	private void LooseRunningSideMissionByServerId(int _serverId) {
		Mission serverMission = GetSideMissionByServerId(_serverId);
		if (serverMission == null) {
			LogError("No side mission with server Id " + _serverId);
            return;
		}

		Mission mission = RunningSideMissionIdToCandidateMission(serverMission.Id);
		if (mission != null) {
			mission.Cancel();
			UnlinkRunningSideMissionId(serverMission.Id);
		}

		UnregisterSideMission(_serverId, true);

		EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateDangerLevel);
	}

	/// <summary>
	/// Comma-joined slot ids in registration order, such as "0,2"; null when none are running.
	/// </summary>
	public string GetRunningSideMissionServerIdsAsString() {
		string strList = null;
		if (sideMissionServerIds != null) {
			int amount = sideMissionServerIds.Count;
			if (amount > 0) {
				strList = string.Empty;
				for (int i = 0; i < amount; i++) {
					if (i > 0) {
						strList += ",";
					}
					strList += sideMissionServerIds[i].ToString();
				}
			}
		}
		return strList;
	}

	/// <summary>
	/// A repeated running id replaces the previous candidate link.
	/// </summary>
	private void LinkRunningSideMissionIdToCandidateMission(long _runningSideMissionId, Mission _candidateMission) {
		if (runningSideMissionIdToCandidateMissions == null) {
			runningSideMissionIdToCandidateMissions = new Dictionary<long, Mission>();
		}
		if (runningSideMissionIdToCandidateMissions.ContainsKey(_runningSideMissionId)) {
			runningSideMissionIdToCandidateMissions[_runningSideMissionId] = _candidateMission;
		} else {
			runningSideMissionIdToCandidateMissions.Add(_runningSideMissionId, _candidateMission);
		}
	}

	private void UnlinkRunningSideMissionId(long _runningSideMissionId) {
		if (runningSideMissionIdToCandidateMissions != null && runningSideMissionIdToCandidateMissions.ContainsKey(_runningSideMissionId)) {
			runningSideMissionIdToCandidateMissions.Remove(_runningSideMissionId);
		}
	}

	private Mission RunningSideMissionIdToCandidateMission(long _runningSideMissionId) {
		Mission mission = null;
		if (runningSideMissionIdToCandidateMissions != null && runningSideMissionIdToCandidateMissions.ContainsKey(_runningSideMissionId)) {
			mission = runningSideMissionIdToCandidateMissions[_runningSideMissionId];
		}
		return mission;
	}

    /// <summary>
    /// Keeps one timestamp per difficulty, overwriting the previous pick.
    /// </summary>
    private void RegisterSideMissionsPickedAt(Mission.EDifficulty _diff, double _timeStamp) {
        if (sideMissionsPickedAt == null) {
            sideMissionsPickedAt = new Dictionary<Mission.EDifficulty, double>();
        }
        if (sideMissionsPickedAt.ContainsKey(_diff)) {
            sideMissionsPickedAt[_diff] = _timeStamp;
        } else {
            sideMissionsPickedAt.Add(_diff, _timeStamp);
        }
    }

    /// <summary>
    /// Time left = pick time + wait for the difficulty - server time: picked at 1000 with a 3600
    /// wait at 2000 leaves 2600. It is 0 when never picked and negative once expired.
    /// </summary>
    public double GetTimeLeftForPickingNextMissionOfDifficulty(Mission.EDifficulty _diff) {
        double timeLeft = 0;
        if (sideMissionsPickedAt != null && sideMissionsPickedAt.ContainsKey(_diff) && InstanceManager.RequestNetwork != null) {
            timeLeft = sideMissionsPickedAt[_diff] + GetTimeToWaitForNextSideMissionByDifficulty(_diff) - InstanceManager.RequestNetwork.GetServerTime();
        }
        return timeLeft;
    }

	/// <summary>
	/// Walks the unlock definitions in order and returns the last one before the first unmet
	/// requirement: with requirements met for 0 and 1 but not 2 it returns index 1. It is null when
	/// the first is unmet or the list is empty.
	/// </summary>
	private DefinitionNode GetCurrentUnlockSideMissionsDefinition() {
		DefinitionNode currentDef = null;
		RulesManager rulesMgr = RulesManager.Instance;
		List<DefinitionNode> missionDefs = rulesMgr.GetUnlockSideMissionsDefinitions();
		if (missionDefs != null) {
			int amount = missionDefs.Count;
			int i;
			for (i = 0; i < amount; i++) {
				if (!UserData.MeetsRequirement("unlockSideMissions", rulesMgr.GetSku(missionDefs[i]))) {
					break;
				}
			}
			if (i > 0) {
				currentDef = missionDefs[i -1];
			}
		}
		return currentDef;
	}

	public int GetAmountOfMissionsWithDifficultyToOffer(Mission.EDifficulty _difficulty){
        int amount = 0;
        DefinitionNode def = GetCurrentUnlockSideMissionsDefinition();
        if (def != null) {
            string sku = Mission.EDifficultyToSku(_difficulty);
            // Reads the integer attribute named by the difficulty sku, 0 when absent.
            amount = def.GetAsInt(sku, 0);
        }
        return amount;
    }

	public double GetTimeToWaitForNextSideMissionByDifficulty(Mission.EDifficulty _difficulty) {
        double time = 0;
        DefinitionNode def = GetCurrentUnlockSideMissionsDefinition();

		// The definition may be null here; it is passed to RulesManager as it is.
		time = RulesManager.Instance.GetTimeToWaitForNextSideMissionByDifficulty(def, _difficulty);

        return time;
    }

    public int GetMaxSideMissionsAmount() {
        int amount = 0;
		RulesManager rulesMgr = RulesManager.Instance;
        DefinitionNode def = GetCurrentUnlockSideMissionsDefinition();

		amount = rulesMgr.GetUnlockSideMissionsMax(def);
        // Capped at one less than the slot count: with 5 slots a definition allowing 6 yields 4.
        if (amount > rulesMgr.GetMaxMissionsSlots() - 1) {
            amount = rulesMgr.GetMaxMissionsSlots() - 1;
        }
        return amount;
    }
	
	/// <summary>
	/// Clears the pending notification and schedules one for the shortest positive cooldown; none
	/// is scheduled when the limit is off or no cooldown is running.
	/// </summary>
	private void UpdateSideMissionsNotifications() {
		NotificationsManager.Instance.ClearNotification("NOTIFICATION_TYPE_SIDE_MISSIONS_AVAILABLE", null);
        if (InstanceManager.Config.UseLimitSideMissions()) {
            Mission.EDifficulty diff;
            int diffMax = Mission.difficultySkus.Count;
            double smallestCoolDown = double.MaxValue;
            for (int i = 0; i < diffMax; i++) {
                diff = (Mission.EDifficulty)i;
                if (diff != Mission.EDifficulty.None) {
                    double cooldown = GetTimeLeftForPickingNextMissionOfDifficulty(diff);
                    if (cooldown > 0 && cooldown < smallestCoolDown) {
                        smallestCoolDown = cooldown;
                    }
                }
            }
            if (smallestCoolDown < double.MaxValue) {
                NotificationsManager.Instance.SetSideMissionsAvailableNotification(smallestCoolDown);
            }
        }
	}

	/// <summary>
	/// True when the limit is on and any difficulty still has time left.
	/// </summary>
	public bool IsAnySideMissionNotificationScheduled() {
		bool anySideMissionWillBeAvailable = false;
		if (InstanceManager.Config.UseLimitSideMissions()) {
			Mission.EDifficulty diff;
			int diffMax = Mission.difficultySkus.Count;
			for (int i = 0; i < diffMax && !anySideMissionWillBeAvailable; i++) {
				diff = (Mission.EDifficulty)i;
				if (diff != Mission.EDifficulty.None && GetTimeLeftForPickingNextMissionOfDifficulty(diff) > 0) {
					anySideMissionWillBeAvailable = true;
				}
			}
		}
		return anySideMissionWillBeAvailable;
	}

	/// <summary>
	/// Example: 2 running, offers easy 2, mid 1, hard 1 with hard cooling down give 3 more, total 5
	/// capped to a max of 4, so 2 can be picked. The result is negative when the running count
	/// already exceeds the cap.
	/// </summary>
	public int GetAmountOfNewSideMissionAllowedToBePicked() {
        int runningSideMissions = GetSideMissionsRunningAmount();

        int missionsToOfferAmount = 0;
		// Sums all the available missions

        Mission.EDifficulty diff;
        int diffMax = Mission.difficultySkus.Count;
		for (int i = 0; i < diffMax; i++) {
            diff = (Mission.EDifficulty)i;
            if (diff != Mission.EDifficulty.None) {
                int amountDistance = GetAmountOfMissionsWithDifficultyToOffer(diff);// Get the amount for the rank unlocked
                if (InstanceManager.Config.UseLimitSideMissions() && GetTimeLeftForPickingNextMissionOfDifficulty(diff) > 0) {
                    amountDistance = 0;
                }
                missionsToOfferAmount += amountDistance;
            }
        }

        int amountTotal = runningSideMissions + missionsToOfferAmount;
        int maxMissionsAmount = GetMaxSideMissionsAmount();

		// Clamp the amount of missions the user can have.
		if (amountTotal > maxMissionsAmount) {
			amountTotal = maxMissionsAmount;
		}

		// Get the amount of missions the user can still accept.
		return amountTotal - runningSideMissions;
	}

	/// <summary>
	/// Only the ship's current sector is searched; a node outside it gives 0.
	/// </summary>
	private int GetStepsToNodeSku(string _nodeSku) {
		int steps = 0;

		WorldMapManager wMapMgr = InstanceManager.WorldMapManager;
		Graph sectorGraph = wMapMgr.GetGraphBySector(wMapMgr.GetShipCurrentSectorSku());
		if (sectorGraph != null && sectorGraph.ContainsNode(_nodeSku)) {
			string shipCurrentNodeSku = wMapMgr.GetShipCurrentNodeSku();
			steps = sectorGraph.GetStepsToDest(shipCurrentNodeSku, _nodeSku, true);
		}

		return steps;
	}

	/// <summary>
	/// Recomputed when the destination is in the current sector; otherwise the last stored
	/// LatestStepsToGo is returned.
	/// </summary>
	public int GetStepsToGo(Mission _mission) {
		int stepsTogo = 0;
		if (_mission != null) {
			WorldMapManager wMapMgr = InstanceManager.WorldMapManager;
			Graph sectorGraph = wMapMgr.GetGraphBySector(wMapMgr.GetShipCurrentSectorSku());
			string destNodeSku = _mission.NodeDestinationSku;
			if (sectorGraph != null && sectorGraph.ContainsNode(destNodeSku)) {
				stepsTogo = GetStepsToNodeSku(destNodeSku);
			} else {
				stepsTogo = _mission.LatestStepsToGo;
			}
		}
		return stepsTogo;
	}

	/// <summary>
	/// Unknown slot ids give 0.
	/// </summary>
	public int GetStepsToGo(int _serverId) {
		Mission mission = GetSideMissionByServerId(_serverId);
		return mission == null ? 0 : GetStepsToGo(mission);
	}

	/* Progress */

	public bool IsChapterCompleted(string _chapterSku){
		bool isCompleted = false;
		if (!string.IsNullOrEmpty(_chapterSku)) {
			RulesManager.ChapterData chapterData = RulesManager.Instance.GetChapterDataBySku(_chapterSku);
			if (chapterData != null) {
				string missionSku = chapterData.lastMissionSku;
				isCompleted = HasMainMissionBeenCompleted(missionSku);
			}
		}

		return isCompleted;  
	}

	public string GetCurrentChapterSku() {
		string chapterSku = null;
		// Falls back to the last completed sku when there is no main mission; no sku gives a null
		// chapter.
		string missionSku = IsThereAMainMission() ? GetMainMission().Sku : LastMainMissionCompletedSku;
		if (missionSku != null) {
			chapterSku = RulesManager.Instance.MissionSkuToChapterSku(missionSku);
		}
		return chapterSku;
	}

	/// <summary>
	/// With no main mission left the current chapter reports 100.
	/// </summary>
	public int GetProgressInCurrentChapter(bool _currentMissionCompleted = false) {
		int res = 0;
		if (IsThereAMainMission()) {
			res = RulesManager.Instance.GetChapterProgressForMissionSku(GetMainMission().Sku, _currentMissionCompleted);
		} else { // if there's no more main missions ==> chapter completed
			res = 100;
		}

		return res;
	}

	/// <summary>
	/// 0 when there is no current chapter; an empty mission sku reports 100.
	/// </summary>
	public int GetProgressOfMissionInCurrentChapter(string _mainMissionSku) {
		int res = 0;
		string currentChapterSku = GetCurrentChapterSku();
		if (!string.IsNullOrEmpty(currentChapterSku)) {
			if (string.IsNullOrEmpty(_mainMissionSku)) {
				res = 100;
			} else {
				res = RulesManager.Instance.GetChapterProgressForMissionSku(_mainMissionSku, false);
			}
		}
		
		return res;
	}
	

	// debug
	public static void Log(string _msg) {
		// Each log line is prefixed with the class tag so these messages can be filtered together.
		Debug.Log(DEBUG_TAG + _msg);
	}
	public static void LogError(string _msg) {
		Debug.LogError(DEBUG_TAG + _msg);
	}
	public static void LogWarning(string _msg) {
		Debug.LogWarning(DEBUG_TAG + _msg);
	}
}
