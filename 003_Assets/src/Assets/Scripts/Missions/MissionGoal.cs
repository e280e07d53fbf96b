/*
 * Describes what a mission asks for and what it pays: one goal kind plus a success and a fail
 * reward Transaction, both built from raw reward strings. The factory methods set the fields each
 * kind needs. Accept resets progress when the mission starts, and IsSuccess decides which of the
 * two rewards GetRewardAccordingToResultTransaction returns.
 */
using System;

public class MissionGoal : ICloneable
{
	public enum EType { None, Story, Carry, Boss, AccumKill }

	private EType type;
	private Transaction successReward;
	private Transaction failReward;

	public string RewardTableSku { get; set; }
	public bool HasBaton { get; set; }
	public string BatonSku { get; private set; }
	public int AccumCurrentAmount { get; set; }
	public int AccumTargetAmount { get; private set; }
	public string Label { get; private set; }

	public EType Type
	{
		get { return type; }
	}

	public bool IsAccumulative
	{
		get { return type == EType.AccumKill; }
	}

	private static MissionGoal Create(EType type, string successRaw, string failRaw)
	{
		MissionGoal g = new MissionGoal();
		g.type = type;
		g.successReward = TransactionFromRaw(successRaw);
		g.failReward = TransactionFromRaw(failRaw);
		return g;
	}

	private static Transaction TransactionFromRaw(string raw)
	{
		// A null or empty raw string leaves the new Transaction with nothing joined, and Create
		// stores it as the reward.
		Transaction t = Transaction.GetTransaction();
		if (!string.IsNullOrEmpty(raw))
		{
			t.JoinRaw(raw);
		}
		return t;
	}

	public static MissionGoal GetMissionGoalStory(string successReward)
	{
		return Create(EType.Story, successReward, null);
	}

	public static MissionGoal GetMissionGoalBoss(string successReward)
	{
		return Create(EType.Boss, successReward, null);
	}

	public static MissionGoal GetMissionGoalCarry(string batonSku, string successReward, string failReward)
	{
		MissionGoal g = Create(EType.Carry, successReward, failReward);
		g.BatonSku = batonSku;
		return g;
	}

	public static MissionGoal GetMissionGoalAccumKill(int amount, string label, string successReward)
	{
		MissionGoal g = Create(EType.AccumKill, successReward, null);
		g.AccumTargetAmount = amount;
		g.Label = label;
		return g;
	}

	public static void ReturnMissionGoal(MissionGoal goal)
	{
	}

	public object Clone()
	{
		// Shallow copy: the clone shares the original's reward Transaction objects.
		return MemberwiseClone();
	}

	public void Accept()
	{
		// A Carry goal starts out holding the baton; if HasBaton is later set false, IsSuccess
		// returns false.
		HasBaton = type == EType.Carry;
		AccumCurrentAmount = 0;
	}

	public bool IsSuccess()
	{
		switch (type)
		{
			case EType.Carry:
				return HasBaton;
			case EType.AccumKill:
				// Example: a target of 10 succeeds once 10 kills are counted and fails at 9.
				return AccumCurrentAmount >= AccumTargetAmount;
			default:
				// Story, Boss and None goals count as succeeded whenever they are checked.
				return true;
		}
	}

	public void SetSuccessRewardTransaction(Transaction t)
	{
		successReward = t;
	}

	public Transaction GetSuccessRewardTransaction()
	{
		return successReward;
	}

	public Transaction GetFailRewardTransaction()
	{
		return failReward;
	}

	public Transaction GetRewardAccordingToResultTransaction()
	{
		return IsSuccess() ? successReward : failReward;
	}
}
