// Why a battle ended, as EndFight's reason: the values of the protocol's EndBattle.BattleStateType.
public enum HornGameEventType
{
    KILL = (int)GameMessage.EndBattle.BattleStateType.WINNER,
    RETREAT = (int)GameMessage.EndBattle.BattleStateType.RETREAT
}
