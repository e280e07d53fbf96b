// Why a battle ended, as EndFight's reason (the values of GameMessage.EndBattle.BattleStateType).
public enum HornGameEventType { KILL = 0, RETREAT = 2 }
