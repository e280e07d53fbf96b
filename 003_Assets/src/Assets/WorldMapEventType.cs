public class WorldMapEventType
{
    public enum EType { None, Battle, BattleOrPenalty, BattleAndReward, BattleOrBack, Explore }
}
