/*
 * Reads a fleet reward definition whose timer and lootSC properties hold semicolon-separated
 * values, one for each exploration, and picks a definition for a given power.
 */
using System.Collections.Generic;

public class FleetRewardsDef
{
	public static int totalExplorations = 3;

	public string sku;
	public int powerRequirement;
	public long[] timer;
	public int[] lootSC;

	public FleetRewardsDef(DefinitionNode def)
	{
		sku = def.sku;
		powerRequirement = def.GetAsInt("powerRequirement");
		string[] t = def.Get("timer").Split(';');
		string[] l = def.Get("lootSC").Split(';');
		timer = new long[totalExplorations];
		lootSC = new int[totalExplorations];
		// Short lists repeat their last value, e.g. "10;20" gives 10, 20, 20; a value that does
		// not parse stays 0.
		for (int i = 0; i < totalExplorations; i++)
		{
			long.TryParse(t[System.Math.Min(i, t.Length - 1)], out timer[i]);
			int.TryParse(l[System.Math.Min(i, l.Length - 1)], out lootSC[i]);
		}
	}

	public static List<string> GetSkuList()
	{
		return DefinitionsManager.Instance.GetSkuList("fleetRewards");
	}

	public static FleetRewardsDef FindFleetRewardDef(int power)
	{
		FleetRewardsDef found = null;
		foreach (string sku in GetSkuList())
		{
			FleetRewardsDef def = Rules.GetFleetRewardDef(sku);
			// Starts from the first sku and ends on the last one, in list order, whose requirement
			// the given power meets; if none meets it, the first is kept.
			if (found == null || power >= def.powerRequirement)
			{
				found = def;
			}
		}
		return found;
	}

	public int GetFullLootableSC()
	{
		int sum = 0;
		foreach (int l in lootSC)
		{
			sum += l;
		}
		return sum;
	}
}
