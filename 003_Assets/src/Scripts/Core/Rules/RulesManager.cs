// skeleton
public class RulesManager : IRulesManager
{
    public static RulesManager Instance = new RulesManager();
    public DefinitionNode settings;
    public enum EPower { None, Low, Mid, High }
    public enum ESpeechPage { P1, P2, Success, Fail, CompletedSuccess }
    public enum EItemType { SOFT_CURRENCY, PREMIUM_CURRENCY, R_1, R_2, R_3, ROOM_PACK_VOUCHER }
    public enum EShopTutorialType { None }
    public enum ESeasonConditionType { None, RoomName }
    public class ChapterData { }
    public class ChapterOrderData { }
    public class FactionWarScoreRewardLevel { }
}
public interface IRulesManager { }
public class Rules { }
public class DailyMissionDef { }
public class FleetRewardsDef { }
public class LocalizationDef { }
public class MissionGoal { }
public class SpeechOption { }
public class SSString { }
public class SSTypewriterEffect : UnityEngine.MonoBehaviour { }
