/// <summary>
/// Reuses the BattleStateType numbers, so casting between the two enums keeps each value.
/// </summary>
public enum HornGameEventType
{
	KILL = (int)GameMessage.EndBattle.BattleStateType.WINNER,
	RETREAT = (int)GameMessage.EndBattle.BattleStateType.RETREAT
}
