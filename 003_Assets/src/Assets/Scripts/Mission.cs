/*
 * Holds one mission's type, difficulty, start and destination nodes, state, flags, goal and
 * completed jump steps, and converts its enums to and from string skus by list position. Missions
 * are built by GetMainMission or GetSideMission, which create a cleared instance and fill it
 * through Setup. The state moves from Unlocked to Accepted (Accept), then Running
 * (MarkAsPresented), then Completed (Complete), and Cancel sets it back to Unlocked. Most gameplay
 * queries are passed on to the MissionGoal, or look up the mission definition by sku through
 * DefinitionsManager and RulesManager. ProcessTags fills the placeholder tags in titles,
 * descriptions and speeches, using one static SSString shared by every instance.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Clone, required by ICloneable, creates a new cleared instance and copies this one into it with
/// CopyTo, so the goal and the step list are duplicated rather than shared.
/// </summary>
public class Mission : System.ICloneable
{
	public enum EType
	{
		None = 0,
		Main,
		Side
	}

	/// <summary>
	/// Each list position must match the enum value, so the entries follow the enum order:
	/// EType.Side is 2, which maps to "sideMission".
	/// </summary>
	private static List<string> typeSkus = new List<string>() { "none", "mainMission", "sideMission" };
    
	public enum EState
	{
		None = 0,
		Unlocked,
		Accepted,
		Running,
		Completed,
	}

	/// <summary>
	/// Unlike the other sku lists these entries are upper case, and SkuToEState upper-cases its
	/// input, so only state lookups ignore case: "running" becomes "RUNNING", index 3, which is
	/// Running.
	/// </summary>
	private static List<string> stateSkus = new List<string>() { "NONE", "UNLOCKED", "ACCEPTED", "RUNNING", "COMPLETED" };

	public enum EStep
	{
		None = 0,
		FirstJump,
		LastJump
	}

	/// <summary>
	/// These are the strings that stepsCompleted stores and that HasCompletedJumpStep searches for.
	/// </summary>
	private static List<string> stepSkus = new List<string>() { "none", "first", "last" };

	public enum EDifficulty
	{
		None=0,
		Easy,
		Mid,
		Hard
	}

	public static List<string> difficultySkus = new List<string>() { "none", "easy", "mid", "hard" };

	//Colors corresponding to those in DifficultyColor Table located at "notforassetbundles/_tables".
	//The table must be exported as a .json (sku:color#RrGgBb)
	private static List<string> difficultyColorsHex = new List<string>() { "000000","519331","d8a32b","c8572f" };
	/// <summary>
	/// Built on the first EDifficultyToColor call and kept afterwards; position i holds the colour
	/// for EDifficulty value i.
	/// </summary>
	private static List<Color> difficultyColors;

	public static Color EDifficultyToColor(EDifficulty _value)
	{
		if (difficultyColors == null)
		{
			difficultyColors = new List<Color>();
			for (int i = 0, count = difficultyColorsHex.Count; i < count; ++i)
			{
				difficultyColors.Add(MyUtils.HexToColor(difficultyColorsHex[i]));
			}
		}

		int index = (int)_value;
		// An out-of-range value falls back to entry 0, the None colour: (EDifficulty)7 gives index
		// 7, which is at least the count of 4, so difficultyColors[0] is returned.
		return index < 0 || index >= difficultyColors.Count ? difficultyColors[0] : difficultyColors[index];
	}

	public static EStep SkuToEStep(string _value)
	{
		// IndexOf is case-sensitive and returns -1 for an unknown or null string, so "First" or
		// null both give EStep.None.
		int index = stepSkus.IndexOf(_value);
		return (EStep)(index == -1 ? (int)EStep.None : index);
	}
    
	public static string EStepToSku(EStep _value)
	{
		int index = (int)_value;
		// Out-of-range values recurse with None, whose index 0 is always in range, so the
		// recursion stops after one extra call.
		return index < 0 || index >= stepSkus.Count ? EStepToSku(EStep.None) : stepSkus[index];
	}
    
	public static EState SkuToEState(string _value)
	{
        // A null input is passed to IndexOf as it is; no entry is null, so it yields None.
        if(_value != null)
            _value = _value.ToUpper();

		int index = stateSkus.IndexOf(_value);
		return (EState)(index == -1 ? (int)EState.None : index);
	}
    
	public static string EStateToSku(EState _value)
	{
		int index = (int)_value;
		return index < 0 || index >= stateSkus.Count ? EStateToSku(EState.None) : stateSkus[index];
	}

	public static EType SkuToEType(string _value)
	{
		int index = typeSkus.IndexOf(_value);
		return (EType)(index == -1 ? (int)EType.None : index);
	}
    
	public static string ETypeToSku(EType _value)
	{
		int index = (int)_value;
		return index < 0 || index >= typeSkus.Count ? ETypeToSku(EType.None) : typeSkus[index];
	}
    
	public static EDifficulty SkuToEDifficulty(string _value)
	{
		int index = difficultySkus.IndexOf(_value);
		return (EDifficulty)(index == -1 ? (int)EDifficulty.None : index);
	}
    
	public static string EDifficultyToSku(EDifficulty _value)
	{
		int index = (int)_value;
		return index < 0 || index >= difficultySkus.Count ? EDifficultyToSku(EDifficulty.None) : difficultySkus[index];
	}
    
	/// <summary>
	/// Always allocates a new instance; Clear then resets the per-mission fields before Setup fills
	/// them.
	/// </summary>
	private static Mission GetMission()
	{
		Mission mission = new Mission();
		mission.Clear();
		return mission;
	}

	/// <summary>
	/// Clearing hands the goal back through MissionGoal.ReturnMissionGoal and drops the completed
	/// steps, so the caller must not use the goal afterwards.
	/// </summary>
	public static void ReturnMission(Mission _mission)
	{
		if (_mission != null)
		{
			_mission.Clear();
			_mission = null;
		}
	}

	/// <summary>
	/// Main missions keep a start node, and Setup receives 0 for latestStepsToGo.
	/// </summary>
	public static Mission GetMainMission(string _sku, 
                                         EDifficulty _difficulty, 
                                         string _nodeStartSku, 
                                         string _nodeDestinationSku, 
                                         EState _state, 
                                         string _flags, 
                                         MissionGoal _goal, 
                                         string _speechSku)
	{
		Mission mission = GetMission();
		mission.SetupMainMission(_sku, _difficulty, _nodeStartSku, _nodeDestinationSku, _state, _flags, _goal, _speechSku);
		return mission;
	}

	/// <summary>
	/// Side missions carry an event power and no start node, which is passed to Setup as null.
	/// </summary>
	public static Mission GetSideMission(string _sku, 
                                         EDifficulty _difficulty, 
                                         RulesManager.EPower _eventPower, 
                                         string _nodeDestinationSku, 
                                         EState _state, 
                                         string _flags,
                                         MissionGoal _goal, 
                                         string _speechSku, 
                                         int _latestStepsToGo)
	{
		Mission mission = GetMission();
		mission.SetupSideMission(_sku, _difficulty, _eventPower, _nodeDestinationSku, _state, _flags, _goal, _speechSku, _latestStepsToGo);

		return mission;
	}
    
	/// <summary>
	/// The server uses the same strings as stateSkus, so this maps a state string through
	/// SkuToEState; unknown strings become None.
	/// </summary>
	public static EState ServerToClientState(string _state)
	{
		return SkuToEState(_state);
	}

	public static string ClientToServerState(EState _state)
	{
		return EStateToSku(_state);
	}

	/// <summary>
	/// Set to -1 by Clear and assigned later through Id; it is used as MissionId on world map
	/// events and in the completion task.
	/// </summary>
	long id;
	EType type;
	EDifficulty difficulty; //Common for main and sidemissions.
	string nodeStartSku; //Only main missions have a point of origin.
	string nodeDestinationSku;
	EState state;

	/// <summary>
	/// Comma-separated list, edited through AddFlag and read through ContainsFlag.
	/// </summary>
	string flags;

	string sku;

	RulesManager.EPower eventPower;
	MissionGoal goal;

	/// <summary>
	/// Stays null until the first CompleteJumpStep and holds step skus such as "first" or "last".
	/// </summary>
	List<string> stepsCompleted;

	string speechSku;

	int latestStepsToGo;

	/// <summary>
	/// Makes PerformRewardTransaction run at most once between Clear calls.
	/// </summary>
	bool rewardTransactionPerformed;

	/// <summary>
	/// Leaves type, sku, nodeStartSku and flags unchanged; the Setup methods overwrite them.
	/// </summary>
	private void Clear()
	{
		id = -1;
		nodeDestinationSku = null;
		SetState(EState.None);

		if (goal != null)
		{
			// The goal is handed to MissionGoal.ReturnMissionGoal before the reference is dropped,
			// so this mission stops referring to a goal that has been given back.
			MissionGoal.ReturnMissionGoal(goal);
			goal = null;
		}

		if (stepsCompleted != null)
		{
			stepsCompleted = null;
		}

		difficulty = EDifficulty.None;
		eventPower = RulesManager.EPower.None;
		speechSku = null;
		latestStepsToGo = 0;
		rewardTransactionPerformed = false;
	}

	public object Clone()
	{
		Mission mission = GetMission();
		CopyTo(mission);
		return mission;
	}

	/// <summary>
	/// Copies the fields into an existing instance. A null goal is copied as null, but a null step
	/// list leaves the target's list as it was; a target fresh from Clone already has null there
	/// because of Clear.
	/// </summary>
	public void CopyTo(Mission _value)
	{
		_value.id = id;
		_value.type = type;
		_value.difficulty = difficulty;
		_value.nodeStartSku = nodeStartSku;
		_value.nodeDestinationSku = nodeDestinationSku;
		_value.state = state;
		_value.flags = flags;
		_value.sku = sku;
		_value.eventPower = eventPower;

		if (goal != null)
		{
			// Cloned so that later changes to the copy's goal, such as AccumCurrentAmount, do not
			// reach this mission.
			_value.goal = goal.Clone() as MissionGoal;
		}
		else
		{
			_value.goal = null;
		}

		if (stepsCompleted != null)
		{
			// A new list, so completing steps on the copy does not change this mission.
			_value.stepsCompleted = new List<string>();

			for (int i = 0, count = stepsCompleted.Count; i < count; ++i)
			{
				_value.stepsCompleted.Add(stepsCompleted[i]);
			}
		}

		_value.speechSku = speechSku;
		_value.latestStepsToGo = latestStepsToGo;
		_value.rewardTransactionPerformed = rewardTransactionPerformed;
	}
	
	/// <summary>
	/// Stores the goal reference as given, without copying it, so from here on Clear and
	/// ReturnMission release that goal.
	/// </summary>
	private void Setup(EType _type,
						EDifficulty _difficulty,
						string _nodeStartSku,
						string _nodeDestinationSku,
						EState _state,
						string _flags,
						MissionGoal _goal,
						string _speechSku,
						int _latestStepsToGo)
	{
		type = _type;
		difficulty = _difficulty;
		nodeStartSku = _nodeStartSku;
		nodeDestinationSku = _nodeDestinationSku;
		goal = _goal;
		speechSku = _speechSku;
		SetState(_state);
		// Goes through the Flags property, which only assigns the field.
		Flags = _flags;
		latestStepsToGo = _latestStepsToGo;
	}
	
	private void SetupMainMission(string _sku,
								  EDifficulty _difficulty,
								  string _nodeStartSku,
								  string _nodeDestinationSku,
								  EState _state,
								  string _flags,
								  MissionGoal _goal,
								  string _speechSku)
	{
		sku = _sku;
		
		Setup(EType.Main, _difficulty, _nodeStartSku, _nodeDestinationSku, _state, _flags, _goal, _speechSku, 0);
	}

	private void SetupSideMission(string _sku,
								   EDifficulty _difficulty,
								   RulesManager.EPower _eventPower,
								   string _nodeDestinationSku,
								   EState _state,
								   string _flags,
								   MissionGoal _goal,
								   string _speechSku,
								   int _latestStepsToGo)
	{
		sku = _sku;
		eventPower = _eventPower;
		Setup(EType.Side, _difficulty, null, _nodeDestinationSku, _state, _flags, _goal, _speechSku, _latestStepsToGo);
	}
	
	public long Id
	{
		get { return id; }
		set 
		{
			id = value;
		}
	}

	public string Sku
	{
		get { return sku; }
	}
	
	public EType Type
	{
		get { return type; }
	}

	public EDifficulty Difficulty
	{
		get { return difficulty; }
	}
	
	/// <summary>
	/// Computed on every read from Difficulty through the lazily built colour list.
	/// </summary>
	public Color DifficultyColor
	{
		get { return EDifficultyToColor(Difficulty); }
	}
	
	public string NodeStartSku
	{
		get { return nodeStartSku; }
	}

	public string NodeDestinationSku
	{
		get { return nodeDestinationSku; }
		set
		{
			nodeDestinationSku = value;
		}
	}

	public string GetServerState()
	{
		return ClientToServerState(state);
	}

	public EState State
	{
		get { return state; }
	}

	public string Flags
	{
		get { return flags; }
		set
		{
			flags = value;
		}
	}

	/// <summary>
	/// An empty or null flag list is replaced outright. Otherwise the flag is appended only if
	/// absent: with "a,b", AddFlag("c") gives "a,b,c", and AddFlag("b") leaves the list unchanged.
	/// </summary>
	public void AddFlag(string _flag)
	{
		if (string.IsNullOrEmpty(flags))
		{
			flags = _flag;
		}
		else if (!ContainsFlag(_flag))
		{
			flags = flags + "," + _flag;
		}
	}

	/// <summary>
	/// Splits on commas and compares the trimmed entries with the trimmed flag, so "a, b" contains
	/// "b". The loop stops at the first match.
	/// </summary>
	public bool ContainsFlag(string _flag)
	{
		bool found = false;
		if (flags != null)
		{
			string[] split = flags.Split(new char[] { ',' });
			if (split != null)
			{
				int count = split.Length;
				_flag = _flag.Trim();
			
				for (int i = 0; i < count && !found; ++i)
				{
					found = split[i].Trim() == _flag;
				}
			}
		}

		return found;
	}

	public List<string> StepsCompleted
	{
		get { return stepsCompleted; }
	}

	/// <summary>
	/// Joins the step skus with commas, so ["first","last"] becomes "first,last"; an empty string
	/// is returned when no step has been completed.
	/// </summary>
	public string StepsCompletedAsString
	{
		get
		{
			string result = string.Empty;
			List<string> stepsCompleted = StepsCompleted;
			if (stepsCompleted != null)
			{
				for (int i = 0, count = stepsCompleted.Count; i < count; ++i)
				{
					if (i > 0)
						result += ",";

					result += stepsCompleted[i];
				}
			}
			return result;
		}
	}

	public MissionGoal Goal
	{
		get { return goal; }
	}

	public string SpeechSku
	{
		get { return speechSku; }
	}

	public RulesManager.EPower EventPower
	{
		get { return eventPower; }
	}

	private void SetState(EState _state)
	{
		state = _state;
	}

	public bool NeedsToBeOffered()
	{
		return state == Mission.EState.Unlocked;
	}

	/// <summary>
	/// Passed on to the goal; without a goal the getter reads false and the setter does nothing.
	/// The accumulative properties below follow the same pattern, with 0 or null as defaults.
	/// </summary>
	public bool HasBaton
	{
		get { return Goal != null ? Goal.HasBaton : false; }

		set { if (Goal != null) { Goal.HasBaton = value; } }
	}

	public string BatonSku
	{
		get { return Goal != null ? Goal.BatonSku : null; }
	}

	/// <summary>
	/// Looks up the mission definition by sku on every read and returns null when it is missing.
	/// </summary>
	public string BossSku
	{
		get
		{
			string bossSku = null;
			DefinitionNode mDef = DefinitionsManager.Instance.GetDefinition(Sku);
			if (mDef != null)
			{
				bossSku = RulesManager.Instance.GetMissionBossSku(mDef);
			}
			return bossSku;
		}
	}

	public bool IsAccumulative
	{
		get { return Goal != null ? Goal.IsAccumulative : false; }
	}

	public int AccumCurrentAmount
	{
		get { return Goal != null ? Goal.AccumCurrentAmount : 0; }

		set { if (Goal != null) { Goal.AccumCurrentAmount = value; } }
	}

	public int AccumTargetAmount
	{
		get { return Goal != null ? Goal.AccumTargetAmount : 0; }
	}

	public string Label
	{
		get { return Goal != null ? Goal.Label : null; }
	}

	public int LatestStepsToGo
	{
		get { return latestStepsToGo; }
		set { latestStepsToGo = value; }
	}

	public bool CanBeAccepted()
	{
		return state == Mission.EState.Unlocked;
	}

	public bool HasBeenAccepted()
	{
		// Relies on the enum order: Accepted, Running and Completed all compare greater than or
		// equal to Accepted.
		return state >= Mission.EState.Accepted;
	}

	/// <summary>
	/// Also tells the goal, so goal-side state is initialised at the moment the mission is
	/// accepted.
	/// </summary>
	public void Accept()
	{
		SetState(Mission.EState.Accepted);

		if (Goal != null)
		{
			Goal.Accept();
		}
	}

	public bool NeedsToBePresented()
	{
		return state == Mission.EState.Accepted;
	}

	public void MarkAsPresented()
	{
		SetState(EState.Running);
	}

	public bool CanBeCompleted()
	{
		// Story goals can be completed directly from Unlocked without being accepted; every other
		// mission must be Running.
		return state == Mission.EState.Running || (state == Mission.EState.Unlocked && goal != null && goal.Type == MissionGoal.EType.Story);
	}

	/// <summary>
	/// Accumulative missions are shown as completed anywhere once the current amount reaches the
	/// target, for example 5 of 5. Other missions wait for the destination node (see
	/// NeedsToBeShownAsCompletedInNode). A mission without a goal counts as not accumulative, so
	/// this returns false for it.
	/// </summary>
	public bool NeedsToBeShownAsCompleted()
	{
		return (state == Mission.EState.Running &&
				!NeedsToBeCompletedInNode() &&
				AccumCurrentAmount >= AccumTargetAmount);
	}

	public bool NeedsToBeShownAsCompletedInNode(string _nodeSku)
	{
		return (state == Mission.EState.Running &&
				NeedsToBeCompletedInNode() &&
				NodeDestinationSku == _nodeSku);
	}

	public bool NeedsToBeCompletedInNode()
	{
		return !IsAccumulative;
	}

	public void Complete()
	{
		SetState(Mission.EState.Completed);
	}

	public void Cancel()
	{
		// Returning to Unlocked makes NeedsToBeOffered and CanBeAccepted true again.
		SetState(Mission.EState.Unlocked);
	}

	public bool IsSuccess()
	{
		return goal != null ? goal.IsSuccess() : false;
	}

	public bool IsActive()
	{
		// True for Accepted, Running and Completed.
		return state != EState.None && state != EState.Unlocked;
	}

	public bool IsRunning()
	{
		return state == EState.Running;
	}

	public void SetSuccessRewardTransaction(Transaction _value)
	{
		if (goal != null)
		{
			goal.SetSuccessRewardTransaction(_value);
		}
	}

	public string RewardTableSku
	{
		get { return goal != null ? goal.RewardTableSku : null; }

		set { if (goal != null) { goal.RewardTableSku = value; } }
	}

	public Transaction GetSuccessRewardTransaction()
	{
		return goal != null ? goal.GetSuccessRewardTransaction() : null;
	}

	public Transaction GetFailRewardTransaction()
	{
		return goal != null ? goal.GetFailRewardTransaction() : null;
	}
	
	public Transaction GetRewardAccordingToResultTransaction()
	{
		return goal != null ? goal.GetRewardAccordingToResultTransaction() : null;
	}

	public bool HasRewardTransactionBeenPerformed()
	{
		return rewardTransactionPerformed;
	}

	/// <summary>
	/// The flag is set even when no transaction exists, so a missing reward is not looked up again.
	/// Metrics are reported before Perform runs.
	/// </summary>
	public void PerformRewardTransaction()
	{
		if (!rewardTransactionPerformed)
		{
			Transaction transaction = GetRewardAccordingToResultTransaction();
			if (transaction != null)
			{
				transaction.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.sm_reward);
				transaction.Perform(false);
			}

			this.rewardTransactionPerformed = true;
		}
	}

	/// <summary>
	/// None maps to "none", which CompleteJumpStep never stores, so the None step never counts as
	/// completed.
	/// </summary>
	public bool HasCompletedJumpStep(EStep _step)
	{
		string stepSku = EStepToSku(_step);
		return stepsCompleted != null && stepsCompleted.Contains(stepSku);
	}

	/// <summary>
	/// Accumulative missions have no jump steps. A step counts only if the rules define an event
	/// type other than None for it, and LastJump is checked first, so an edge that goes straight
	/// from start to destination, with both events defined, yields LastJump.
	/// </summary>
	public EStep GetStepFromEdge(string _nodeFromSku, string _nodeToSku)
	{
		EStep result = EStep.None;
		DefinitionNode resultDef = DefinitionsManager.Instance.GetDefinition(Sku);
		if (!IsAccumulative)
		{
			if (_nodeToSku == NodeDestinationSku && RulesManager.Instance.GetMissionEventType(resultDef, EStep.LastJump) != WorldMapEventType.EType.None)
			{
				result = EStep.LastJump;
			}
			else if (_nodeFromSku == NodeStartSku && RulesManager.Instance.GetMissionEventType(resultDef, EStep.FirstJump) != WorldMapEventType.EType.None)
			{
				result = EStep.FirstJump;
			}
		}

		return result;
	}

	/// <summary>
	/// Only boss goals have a ship. The last jump's ship is preferred, and the first jump's ship is
	/// used when the last one is empty.
	/// </summary>
	public string GetBossEnemyShipSku()
	{
		string sku = null;

		if (Goal != null && Goal.Type == MissionGoal.EType.Boss)
		{
			RulesManager rm = RulesManager.Instance;
			DefinitionNode mDef = DefinitionsManager.Instance.GetDefinition(Sku);
			EStep bossStep = EStep.LastJump;
			sku = rm.GetMissionEventEnemyShipSku(mDef, bossStep);
			if (string.IsNullOrEmpty(sku))
			{
				bossStep = EStep.FirstJump;
				sku = rm.GetMissionEventEnemyShipSku(mDef, bossStep);
			}
		}

		return sku;
	}

	/// <summary>
	/// Reads the step's event data from the rules. The enemy ship is looked up only when the event
	/// power is None. The switch then chooses the factory that matches the event type; any event
	/// type not listed leaves the result null.
	/// </summary>
	private WorldMapEventType GetWorldMapEventTypeForStep(EStep _step)
	{
		WorldMapEventType result = null;
		RulesManager rm = RulesManager.Instance;
		DefinitionNode mDef = DefinitionsManager.Instance.GetDefinition(Sku);
		WorldMapEventType.EType wmEventType = rm.GetMissionEventType(mDef, _step);

		RulesManager.EPower power = rm.GetMissionEventPower(mDef, _step);
		string label = rm.GetMissionLabel(mDef);
		string enemyShipSku = null;
		if (power == RulesManager.EPower.None)
		{
			enemyShipSku = rm.GetMissionEventEnemyShipSku(mDef, _step);
		}
		int percentRisk = rm.GetMissionEventPercent(mDef, _step);

		string speechContext = rm.GetMissionEventSpeechContext(mDef, _step);

		switch (wmEventType)
		{
			case WorldMapEventType.EType.None:
				{
					result = WorldMapEventType.GetNoneEventType(percentRisk);
				}
				break;

			case WorldMapEventType.EType.Battle:
				{
					result = WorldMapEventType.GetBattleEventType(power, percentRisk, enemyShipSku, label, speechContext, false);
				}
				break;

			case WorldMapEventType.EType.BattleOrPenalty:
				{
					// BattleOrPenalty is built only for Carry goals; for other goals the result
					// stays null. The baton penalty transaction is created only while the baton is
					// held.
					if (Goal.Type == MissionGoal.EType.Carry)
					{
						string batonTransactionRawSku = null;
						string batonSku = BatonSku;
						if (batonSku != null)
						{
							if(HasBaton)
							{
								batonTransactionRawSku = Transaction.GetBatonRawTransaction(batonSku, -1, Id);
							}
						}
						result = WorldMapEventType.GetBattleOrPenaltyEventType(power, percentRisk, batonTransactionRawSku, enemyShipSku, label, speechContext);
					}
				}
				break;

			case WorldMapEventType.EType.BattleAndReward:
				{
					result = WorldMapEventType.GetBattleAndRewardEventType(power, percentRisk, rm.GetMissionEventOutcome(mDef, _step), enemyShipSku, label, speechContext);
				}
				break;

			case WorldMapEventType.EType.BattleOrBack:
				{
					result = WorldMapEventType.GetBattleOrBackEventType(power, percentRisk, enemyShipSku, label, speechContext);
				}
				break;

			case WorldMapEventType.EType.Explore:
				{
					result = WorldMapEventType.GetExploreEventType(power, percentRisk, rm.GetMissionEventOutcome(mDef, _step), speechContext, enemyShipSku);
				}
				break;
		}

		if (result != null)
		{
			// Stamping the id lets whoever handles the event find the mission it came from.
			result.MissionId = Id;
		}

		return result;
	}

	/// <summary>
	/// Returns null once the step is completed. For an edge that maps to None, HasCompletedJumpStep
	/// is false, so an event for the None step is always built.
	/// </summary>
	public WorldMapEventType GetWorldMapEventTypeForEdge(string _nodeFromSku, string _nodeToSku)
	{
		WorldMapEventType result = null;
		EStep step = GetStepFromEdge(_nodeFromSku, _nodeToSku);
		if (!HasCompletedJumpStep(step))
		{
			result = GetWorldMapEventTypeForStep(step);
		}

		return result;
	}

	public bool NeedsToMarkJumpStepAsCompleted(string _nodeFromSku, string _nodeToSku)
	{
		EStep step = GetStepFromEdge(_nodeFromSku, _nodeToSku);
		// True only for a real step that has not been recorded yet; CompleteJumpStepForEdge
		// computes the step again after this check.
		return step != EStep.None && !HasCompletedJumpStep(step);
	}

	public void CompleteJumpStepForEdge(string _nodeFromSku, string _nodeToSku)
	{
		if (NeedsToMarkJumpStepAsCompleted(_nodeFromSku, _nodeToSku))
		{
			EStep step = GetStepFromEdge(_nodeFromSku, _nodeToSku);
			CompleteJumpStep(step);
		}
	}

	/// <summary>
	/// Creates the list lazily. A repeated step is logged as an error and not added twice, and None
	/// is ignored.
	/// </summary>
	public void CompleteJumpStep(EStep _step)
	{
		if (_step != EStep.None)
		{
			if (stepsCompleted == null)
			{
				stepsCompleted = new List<string>();
			}

			string stepSku = EStepToSku(_step);

			if (stepsCompleted.Contains(stepSku))
			{
				Debug.LogError("Step " + stepSku + " has already been added.");
			}
			else
			{
				stepsCompleted.Add(stepSku);
			}
		}
	}

	/// <summary>
	/// A single instance reused by every mission and every ProcessTags call; each call loads the
	/// current reward into it again.
	/// </summary>
	private static SSString ssString = SSString.GetSSString();

	/// <summary>
	/// When the definition is missing, the error is logged and an SSString is returned without a
	/// Tid set.
	/// </summary>
	public SSString GetTitle()
	{
		SSString result = new SSString();
		DefinitionNode mDef = DefinitionsManager.Instance.GetDefinition(sku);
		if (mDef == null)
		{
			Debug.LogError("No definition found for mission with sku " + Id); 
		}
		else
		{
			RulesManager rm = RulesManager.Instance;
			result.Tid = rm.GetMissionTidName(mDef);
			
			ProcessTags(result);
		}

		return result;
	}

	public SSString GetDescription()
	{
		SSString result = new SSString();
		DefinitionNode mDef = DefinitionsManager.Instance.GetDefinition(sku);
		if (mDef == null)
		{
			Debug.LogError("No definition found for mission with sku " + Id); 
		}
		else
		{
			RulesManager rm = RulesManager.Instance;
			result.Tid = rm.GetMissionTidDesc(mDef);
			
			ProcessTags(result);
		}
		
		return result;
	}

    /// <summary>
    /// Returns null, after logging, when the definition is missing.
    /// </summary>
    public string GetIconTexturePath()
    {
        string result = null;
        DefinitionNode mDef = DefinitionsManager.Instance.GetDefinition(sku);
        if (mDef == null)
        {
            Debug.LogError("No definition found for mission with sku " + Id);
        }
        else
        {
            RulesManager rm = RulesManager.Instance;
            result = rm.GetMissionIconTexturePath(mDef);
        }

        return result;
    }

	public bool NeedsMissionRewardToBeGivenInCity()
	{
		DefinitionNode mDef = DefinitionsManager.Instance.GetDefinition(Sku);
		return RulesManager.Instance.NeedsMissionRewardToBeGivenInCity(mDef);
	}

	public SpeechTask GetPresentationSpeechTask(RulesManager.ESpeechPage _page)
	{
		SpeechTask presentationTask = null;

		if (speechSku == null)
		{
			Debug.LogError("No speech found for mission " + Sku);
		}
		else
		{
			presentationTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(speechSku, _page);

			// Only side missions show their success reward as the outcome of the presentation
			// speech.
			if (Type == EType.Side && presentationTask != null)
			{
				presentationTask.OutcomeTransaction = GetSuccessRewardTransaction();
			}

			// ProcessTags ignores a null task, so a missing speech option set passes through as
			// null.
			ProcessTags(presentationTask);
		}

		return presentationTask;
	}

	/// <summary>
	/// Fills the tags: %location% uses the node's tid name when its definition exists and the raw
	/// sku otherwise. %reward% comes from the success transaction, and %rewardAmount% from its
	/// first parameter's text. %bossName% is set for boss goals. %amount% and %label% are set for
	/// accumulative goals.
	/// </summary>
	public void ProcessTags(SpeechTask _value)
	{
		if (_value != null)
		{
			if(!string.IsNullOrEmpty(nodeDestinationSku))
			{
				string tidName = nodeDestinationSku;
				DefinitionNode nodeDef = DefinitionsManager.Instance.GetDefinition(nodeDestinationSku);
				if (nodeDef != null)
				{
					tidName = RulesManager.Instance.GetWorldMapNodeTidName(nodeDef);
				}
				_value.SetTagTid("%location%", tidName);
			}

			Transaction successTransaction = GetSuccessRewardTransaction();
			if (successTransaction != null)
			{
				ssString.LoadTransaction(successTransaction);
				_value.SetTag("%reward%", ssString);

				string rewardLabelText = ssString.GetUParamAsText(0);
				if(!string.IsNullOrEmpty(rewardLabelText))
				{
					_value.SetTagText("%rewardAmount%", rewardLabelText);
				}
			}

			if (Goal.Type == MissionGoal.EType.Boss)
			{
				string bossSku = BossSku;
				if (bossSku != null)
				{
					DefinitionNode charDef = DefinitionsManager.Instance.GetDefinition(bossSku);
					if (charDef != null)
					{
						string tidName = RulesManager.Instance.GetCharacterTidName(charDef);
						_value.SetTagTid("%bossName%", tidName);
					}
				}
			}

			if (Goal.IsAccumulative)
			{
				// Concatenating with an empty string turns the int into text, so a target of 12
				// becomes "12".
				_value.SetTagText("%amount%", Goal.AccumTargetAmount + string.Empty);
				string label = Goal.Label;
				// A synonym tid is used when one is found; otherwise the raw label is inserted as
				// plain text and an error is logged.
				string synonimous = RulesManager.Instance.GetASynonymousInType(label);
				if (string.IsNullOrEmpty(synonimous))
				{
					_value.SetTagText("%label%",label);
					Debug.LogError("Not found synonimous for label "+label);
				}
				else
				{
					_value.SetTagTid("%label%", synonimous);
				}
			}
		}
	}

	/// <summary>
	/// Same tag steps as the SpeechTask overload, but they set parameters on an SSString, as used
	/// by GetTitle and GetDescription.
	/// </summary>
	public void ProcessTags(SSString text)
	{
		if (text != null)
		{
			if (!string.IsNullOrEmpty(nodeDestinationSku))
			{
				string tidName = nodeDestinationSku;
				DefinitionNode nodeDef = DefinitionsManager.Instance.GetDefinition(nodeDestinationSku);
				if (nodeDef != null)
				{
					tidName = RulesManager.Instance.GetWorldMapNodeTidName(nodeDef);
				}
				text.SetTagParamTid("%location%", tidName);
			}

			Transaction successTransaction = GetSuccessRewardTransaction();
			if (successTransaction != null)
			{
				ssString.LoadTransaction(successTransaction);
				text.SetTagParam("%reward%", ssString);

				string rewardLabelText = ssString.GetUParamAsText(0);
				if (!string.IsNullOrEmpty(rewardLabelText))
				{
					text.SetTagParamText("%rewardAmount%", rewardLabelText);
				}
			}

			if (Goal.Type == MissionGoal.EType.Boss)
			{
				string bossSku = BossSku;
				if (bossSku != null)
				{
					DefinitionNode charDef = DefinitionsManager.Instance.GetDefinition(bossSku);
					if (charDef != null)
					{
						string tidName = RulesManager.Instance.GetCharacterTidName(charDef);
						text.SetTagParamTid("%bossName%", tidName);
					}
				}
			}

			if (Goal.IsAccumulative)
			{
				text.SetTagParamText("%amount%", Goal.AccumTargetAmount + string.Empty);
				string label = Goal.Label;
				string synonimous = RulesManager.Instance.GetASynonymousInType(label);
				if (string.IsNullOrEmpty(synonimous))
				{
					text.SetTagParamText("%label%", label);
					Debug.LogError("Not found synonimous for label " + label);
				}
				else
				{
					text.SetTagParamTid("%label%", synonimous);
				}
			}
		}
	}

	public SpeechTask GetCompletedSpeechTask(bool _completeMissionWhenOk)
	{
		SpeechTask completedTask = null;

		if (speechSku == null)
		{
			Debug.LogError("No speech found for side mission " + Sku);
		}
		else
		{
			TaskManager taskManager = InstanceManager.TaskManager;
			// The batch runs after the dialogue: first the reward task, then, when requested, the
			// task that completes the mission by Id.
			TasksBatch postDialogueBatch = taskManager.GetTasksBatch();

			Task performMissionReward = taskManager.GetPerformMissionReward(this);
			postDialogueBatch.EnqueueTask(performMissionReward);

			if (_completeMissionWhenOk)
			{
				Task completeMissionTask = InstanceManager.TaskManager.GetCompleteMissionTask(Id);
				postDialogueBatch.EnqueueTask(completeMissionTask);
			}

			// The page depends on the goal result: success when IsSuccess is true, and Fail
			// otherwise, including when there is no goal.
			RulesManager.ESpeechPage page = IsSuccess() ? RulesManager.ESpeechPage.Success : RulesManager.ESpeechPage.Fail;
			completedTask = InstanceManager.TaskManager.GetSpeechTaskEventRewardFromContent(SpeechStep.EBody.ShowMissionReward, speechSku, page, GetRewardAccordingToResultTransaction(), Type == EType.Main, postDialogueBatch, false, "sfx/Mission Completed");
		}

		return completedTask;
	}
}
