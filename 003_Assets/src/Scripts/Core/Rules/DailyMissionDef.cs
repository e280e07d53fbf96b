/*
 * Reads a daily mission definition into fields. The goal name is matched case-insensitively to
 * EGoal, falling back to None, and the goal amount defaults to 1. Transaction splits the reward
 * text into a currency and an amount. GetTitle builds the title text with the goal amount as its
 * first parameter.
 */
using System.Collections.Generic;

public class DailyMissionDef
{
	public enum EGoal { None, PvpFinish, PvPFinishShip, PvpWin, PvPWinShip, PvPWinSequance, PvECollectFleetReward, CollectPlunder, PvESmDone, DestroySystem }

	public string sku;
	public EGoal goal;
	public string conditions;
	public int goalAmount;
	public string rawReward;
	public string rewardCurrency;
	public long rewardAmount;
	public string iconName;
	public string tidTitle;
	public int DifficultyAsInt;

	public DailyMissionDef(DefinitionNode def)
	{
		sku = def.sku;
		goal = SkuToEGoal(def.Get("goal"));
		conditions = def.Get("conditions");
		goalAmount = def.GetAsInt("goalAmount", 1);
		rawReward = def.Get("reward");
		rewardCurrency = Transaction.GetCurrencyInRawTransaction(rawReward);
		rewardAmount = Transaction.GetAmountInRawTransactionAsLong(rawReward);
		iconName = def.Get("iconName");
		tidTitle = def.Get("tidTitle");
		DifficultyAsInt = def.GetAsInt("difficulty");
	}

	public static string EGoalToSku(EGoal goal)
	{
		return goal.ToString();
	}

	private static EGoal SkuToEGoal(string sku)
	{
		EGoal g;
		return System.Enum.TryParse(sku, true, out g) ? g : EGoal.None;
	}

	public SSString GetTitle()
	{
		SSString s = SSString.GetSSString();
		s.Tid = tidTitle;
		s.SetUParamText(0, goalAmount.ToString());
		return s;
	}
}
