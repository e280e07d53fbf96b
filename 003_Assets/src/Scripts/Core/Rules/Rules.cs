/// <summary>
/// Looks up a sku in the dailyMissions, fleetRewards or localization category through
/// DefinitionsManager and wraps the DefinitionNode it finds in the matching Def object; a sku with
/// no node in that category gives null.
/// </summary>
public static class Rules
{
	public static DailyMissionDef GetDailyMissionDef(string sku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("dailyMissions", sku);
		return def != null ? new DailyMissionDef(def) : null;
	}

	public static FleetRewardsDef GetFleetRewardDef(string sku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("fleetRewards", sku);
		return def != null ? new FleetRewardsDef(def) : null;
	}

	public static LocalizationDef GetLocalizationDef(string sku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("localization", sku);
		return def != null ? new LocalizationDef(def) : null;
	}
}
