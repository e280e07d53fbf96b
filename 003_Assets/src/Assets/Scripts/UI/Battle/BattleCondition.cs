/// <summary>
/// Exposes PvPFightManager's not-epic battle result under the BattleCondition.eResult name.
/// </summary>
public static class BattleCondition
{
	public static class eResult
	{
		public const int NON_EPIC = PvPFightManager.RESULT_EPIC_BATTLE_NOT_EPIC;
	}
}
