/*
 * Tracks the player's PvP league status as the server reports it and turns it into a LeagueData
 * snapshot for other code to read. RequestInfo marks a request as in flight. OnRankingListReceived
 * then rebuilds the snapshot into one of four states: maintenance, expired league, not in a
 * league, or in a league. After an in-league response it also saves the last league sku and
 * reschedules local notifications. League order comes from the "leagues" sku list, where a lower
 * index is a better league. Several flags persist in PlayerPrefs so that new-season and popup
 * state survive a restart.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class LeaguesManager {

    
    /// <summary>
    /// Result of IsLeagueChanged, judged by comparing positions in the "leagues" sku list.
    /// </summary>
    public enum ELeagueChange {
        NO_CHANGE,
        PROMOTED,
        DEVOTED
    }
    

    private const bool debug = true;
    private const string DEBUG_TAG = "[LEAGUES] ";

    /// <summary>
    /// OnRankingListReceived sets the state from the branch it takes; the constructor starts at
    /// NEED_TO_REQUEST_STATUS_TO_SERVER.
    /// </summary>
    public enum EState { 
        NEED_TO_REQUEST_STATUS_TO_SERVER,
        YOU_NEED_TO_FIGHT_PVP,
        FIGHTING_IN_A_LEAGUE,
        LEAGUE_EXPIRED,
        MAINTENANCE
    };
    public struct LeagueData {
        public EState state;
        public string  leagueSku;
        public string nextLeagueSku;
        public List<LeagueUserData> usersDataList;
        /// <summary>
        /// Absolute server time when the season ends: server time plus seasonTimeLeft
        /// integer-divided by 1000, so a server time of 5000 and a seasonTimeLeft of 90500 give
        /// 5090.
        /// </summary>
        public double  timeOver;        
        public string  seasonSku;
        public long    myScore;
        public string  expiredLeagueSku;
        public string  expiredSeasonSku;        
        /// <summary>
        /// Zero-based: a server rank of 1 is stored as 0.
        /// </summary>
        public int     expiredSeasonPosition;
        public long    expiredSeasonScore;
    }

    /// <summary>
    /// One row of the "current" ranking; position is 1-based and follows the server's order.
    /// </summary>
    public struct LeagueUserData {        
        public long uid;
        public string name;
        public int position;
        /// <summary>
        /// Current index minus the index in the starting-score order, so a player who was first at
        /// the start and is third now gets 2; it stays 0 if the uid is not found there.
        /// </summary>
        public int positionDelta;
        public int battlesWins;
        public int battlesLoss;
        public string mostUsedShip;
        public string countryCode;
        public long score;
    }

    /// <summary>
    /// Both flags are cleared by ResetInfo; RequestInfo and OnRankingListReceived set them in
    /// opposite ways.
    /// </summary>
    private bool infoIsAvailable = false;
    private bool infoIsIncomming = false;
    /// <summary>
    /// Set by OnNewBattleFinished while in a league and consumed by the next in-league response,
    /// which then sends the score-change metric.
    /// </summary>
    private bool flagSendMetricAboutNewScore = false;
    private bool flagShowYouAreInXLeaguePopup = false;
    private bool flagNewSeassonJustStarted = false;
    /// <summary>
    /// Public and rewritten by SaveTopLeagueReached on every in-league response.
    /// </summary>
    public bool flagStartingBetterLeagueThanBefore = false;
    /// <summary>
    /// Maps a league sku to its minimum score. Maintenance responses return before this is
    /// replaced, so they keep the previous bounds.
    /// </summary>
    private JSONNode lowerBoundsJObj;
    private LeagueData leagueData;
    /// <summary>
    /// Remains -1 until a response arrives while a battle metric is pending.
    /// </summary>
    private long previousScore = -1;
    private string previousLeagueSku = null;
    private int periko = 0;

    /// <summary>
    /// Restores the persisted flags. If the popup flag is on but the new-season flag is off, the
    /// new-season flag is forced on and saved.
    /// </summary>
    public LeaguesManager() {
        lowerBoundsJObj = new JSONClass();
        leagueData = new LeagueData();
        leagueData.usersDataList = new List<LeagueUserData>();
        leagueData.state = EState.NEED_TO_REQUEST_STATUS_TO_SERVER;
        flagNewSeassonJustStarted = PlayerPrefs.GetInt("Leagues.newSeassonJustStarted", 0) != 0;
        flagShowYouAreInXLeaguePopup = PlayerPrefs.GetInt("Leagues.showYouAreInXLeaguePopup", 0) != 0;
        if (flagShowYouAreInXLeaguePopup && flagNewSeassonJustStarted == false) {
            SetNewSeassonJustStarted(true);
        }
    }

    public bool IsInfoAvailable() {
        return infoIsAvailable;
    }

    public bool IsInfoIncomming() {
        return infoIsIncomming;
    }

    /// <summary>
    /// Example: a previous sku at index 3 and a current one at index 1 give PROMOTED. An empty or
    /// unlisted sku on either side gives NO_CHANGE. The non-league branches leave leagueSku unset,
    /// so the response after them also compares against an empty sku.
    /// </summary>
    public ELeagueChange IsLeagueChanged() {
        if (string.IsNullOrEmpty(previousLeagueSku) == false && string.IsNullOrEmpty(leagueData.leagueSku) == false) {
            List<string> skusList = DefinitionsManager.Instance.GetSkuList("leagues");
            int oldIndex = skusList.IndexOf(previousLeagueSku);
            int newIndex = skusList.IndexOf(leagueData.leagueSku);
            if (oldIndex >= 0 && newIndex >= 0) {
                if (newIndex > oldIndex) {
                    return ELeagueChange.DEVOTED;
                } else if (newIndex < oldIndex) {
                    return ELeagueChange.PROMOTED;
                }
            }
        }
        return ELeagueChange.NO_CHANGE;
    }

    /// <summary>
    /// Makes both skus equal, so IsLeagueChanged answers NO_CHANGE until a later response brings a
    /// different league.
    /// </summary>
    public void MarkLeaguePromotedOrDevotedAsNotified() {
        previousLeagueSku = leagueData.leagueSku;
    }

    /// <summary>
    /// Only marks the cached data stale; leagueData keeps its last contents.
    /// </summary>
    public void ResetInfo() {
        infoIsAvailable = false;
        infoIsIncomming = false;
    }

    public void SetStateToShowLeaguesInfo() {
        leagueData.state = EState.YOU_NEED_TO_FIGHT_PVP;
    }

    /// <summary>
    /// The flags set here are reversed when OnRankingListReceived stores a result.
    /// </summary>
    public void RequestInfo() {        
        infoIsAvailable = false;
        infoIsIncomming = true;
        InstanceManager.RequestNetwork.LeaguesRequest();
    }

    public EState GetState() {
        return leagueData.state;        
    }

    public LeagueData GetLeagueData() {
        return leagueData;
    }

    public long GetAmountOfScoreNeededToPromote(string nextLeagueSku) {
        return (long)lowerBoundsJObj[nextLeagueSku].AsLong;
    }

    /// <summary>
    /// Branches are checked in a fixed order (maintenance, expired, no league, in league), and each
    /// earlier branch returns before the later fields are read.
    /// </summary>
    public void OnRankingListReceived(JSONClass rankingListJObj) {

        Debug.Log(DEBUG_TAG + rankingListJObj.ToString());

        // Captured before leagueData is replaced; otherwise IsLeagueChanged would have nothing to
        // compare.
        previousLeagueSku = leagueData.leagueSku;
        // Captures the old score only when a battle metric is pending, so previousScore keeps the
        // score from before that battle.
        if(flagSendMetricAboutNewScore) {
            previousScore = leagueData.myScore;
        }

        // Matched case-insensitively against "true"; a missing key leaves the persisted flag
        // unchanged.
        string newSeassonJustStartedStr = rankingListJObj["newSeassonJustStarted"];
        if(string.IsNullOrEmpty(newSeassonJustStartedStr) == false) {
            SetNewSeassonJustStarted(newSeassonJustStartedStr.ToLower().Equals(bool.TrueString.ToLower()));
        }

        // Replaces the whole struct so that fields from an earlier branch, such as expired data or
        // myScore, do not carry over.
        leagueData = new LeagueData();
        leagueData.usersDataList = new List<LeagueUserData>();

        string maintenanceStr = rankingListJObj["maintenance"];
        // bool.Parse accepts only "true" or "false" in any letter case; any other text throws
        // FormatException.
        if(string.IsNullOrEmpty(maintenanceStr) == false && bool.Parse(maintenanceStr)) {
            leagueData.state = LeaguesManager.EState.MAINTENANCE;
            leagueData.seasonSku = rankingListJObj["seasonSku"];
            infoIsAvailable = true;
            infoIsIncomming = false;
            return;
        }

        lowerBoundsJObj = rankingListJObj["lowerBounds"];

        leagueData.expiredLeagueSku = rankingListJObj["expiredLeagueSku"];
        if(string.IsNullOrEmpty(leagueData.expiredLeagueSku) == false) {
            leagueData.state = LeaguesManager.EState.LEAGUE_EXPIRED;
            leagueData.seasonSku = rankingListJObj["seasonSku"];
            leagueData.expiredSeasonSku = rankingListJObj["expiredConditionSku"];
            // Converts the 1-based server rank to a zero-based position.
            leagueData.expiredSeasonPosition = rankingListJObj["expiredSeasonRank"].AsInt - 1;
            leagueData.expiredSeasonScore = rankingListJObj["expiredSeasonScore"].AsLong;            
            infoIsAvailable = true;
            infoIsIncomming = false;
            InstanceManager.RequestNetwork.DebugAction("Leagues_Response_LEAGUE_EXPIRED", new JSONClass());
            return;
        }        

        leagueData.leagueSku = rankingListJObj["league"];
        if (string.IsNullOrEmpty(leagueData.leagueSku)) {
            leagueData.state = LeaguesManager.EState.YOU_NEED_TO_FIGHT_PVP;
            leagueData.seasonSku = rankingListJObj["seasonSku"];
            leagueData.timeOver = InstanceManager.RequestNetwork.GetServerTime() + rankingListJObj["seasonTimeLeft"].AsLong / 1000;
            infoIsAvailable = true;
            infoIsIncomming = false;
            InstanceManager.RequestNetwork.DebugAction("Leagues_Response_NOT_IN_A_LEAGUE", new JSONClass());
            return;
        }

        InstanceManager.RequestNetwork.DebugAction("Leagues_Response_IN_A_LEAGUE", new JSONClass());
        leagueData.state = LeaguesManager.EState.FIGHTING_IN_A_LEAGUE;
        leagueData.seasonSku = rankingListJObj["seasonSku"];

        JSONArray usersListJObj = rankingListJObj["current"].AsArray;
        leagueData.timeOver = InstanceManager.RequestNetwork.GetServerTime() + rankingListJObj["seasonTimeLeft"].AsLong / 1000;


        // The next league is the sku one index earlier. The top league (index 0) and an unlisted
        // sku (-1) both get null, which SetLeagueNotifications treats as being at the top.
        List<string> skusList = DefinitionsManager.Instance.GetSkuList("leagues");
        int myPos = skusList.IndexOf(leagueData.leagueSku);
        if(myPos > 0 && myPos < skusList.Count) {
            leagueData.nextLeagueSku = skusList[myPos - 1];
        } else {
            leagueData.nextLeagueSku = null;
        }

        List<string> otherUidsSorted = new List<string>();

        List<long> sortingScorings = new List<long>();

        // Scores from the start of the period, keyed by uid text. Users missing from it are
        // ordered by their current score instead.
        JSONArray startingList = rankingListJObj["starting"].AsArray;

        Dictionary<string, long> serverStartingDic = new Dictionary<string, long>();
        if(startingList != null) {
            for (int i = 0; i < startingList.Count; ++i) {
                JSONNode userObj = startingList[i];
                serverStartingDic[(string)userObj["uid"]] = userObj["score"].AsLong;
            }
        }

        // Insertion sort in descending order. Each score goes before the first strictly smaller
        // one, so ties keep their arrival order; starting scores of 1180 and then 1182 end up as
        // [1182, 1180].
        for (int i = 0; i < usersListJObj.Count; ++i) {
            JSONNode userObj = usersListJObj[i];
            string uidStr = userObj["uid"];
            long uscore = userObj["score"].AsLong;
            if(serverStartingDic.ContainsKey(uidStr)) {
                uscore = serverStartingDic[uidStr];
            }
            int pos = sortingScorings.Count;
            for (int j = 0; j < sortingScorings.Count; ++j) {
                if(uscore > sortingScorings[j]) {
                    pos = j;
                    break;
                }
            }
            sortingScorings.Insert(pos, uscore);
            otherUidsSorted.Insert(pos, uidStr);
        }

        long myUid = InstanceManager.RequestNetwork.i_uid;

        leagueData.usersDataList.Clear();
        // Rows keep the server's order of "current" and are not re-sorted by score.
        for (int i = 0; i < usersListJObj.Count; ++i) {
            JSONNode userObj = usersListJObj[i];
            LeaguesManager.LeagueUserData item = new LeagueUserData();
            item.uid = userObj["uid"].AsLong;
            // The uid is matched as its decimal text, so it must match the uid strings read in the
            // sorting loop.
            int otherUidIndex = otherUidsSorted.IndexOf("" + item.uid);
            if(otherUidIndex >= 0) {
                item.positionDelta = i - otherUidIndex;
            }
            item.position = i + 1;
            item.name = userObj["name"];
            item.score = userObj["score"].AsLong;
            item.battlesWins = userObj["win"].AsInt;
            item.battlesLoss = userObj["loss"].AsInt;
            item.mostUsedShip = userObj["mostUsedShip"];
            item.countryCode = userObj["countryCode"];

            // myScore stays 0 if the player's uid is not among the rows.
            if(item.uid == myUid) {
                leagueData.myScore = item.score;
            }

            leagueData.usersDataList.Add(item);
        }

        // The delta uses the score captured at the top; for example, 1150 before and 1180 now
        // reports 30.
        if(flagSendMetricAboutNewScore) {
            flagSendMetricAboutNewScore = false;
            InstanceManager.MetricsManager.LeaguesScoreChangedAfterBattle(leagueData.leagueSku, leagueData.myScore, leagueData.myScore - previousScore);
        }

        infoIsAvailable = true;
        infoIsIncomming = false;

        // Stores the current league every time, regardless of its rank.
        SaveTopLeagueReached(leagueData.leagueSku);

        SetLeagueNotifications();
    }

    /// <summary>
    /// Reads the raw transaction from the definition of the current league, so it depends on
    /// leagueSku being set.
    /// </summary>
    public string GetBonusRawTransactionOfEndOfBattleWon() {
        DefinitionNode definitionNode = DefinitionsManager.Instance.GetDefinitionFromCategory("leagues", leagueData.leagueSku);
        return definitionNode.Get("leagueBonus");
    }

    public void ApplyBonusWhenBattleWon() {
        // The bonus is only sent in the in-league state; otherwise the call is just logged.
        if(leagueData.state == EState.FIGHTING_IN_A_LEAGUE) {
            string transaction = GetBonusRawTransactionOfEndOfBattleWon();
            InstanceManager.RequestNetwork.LeaguesApplyBonusWhenBattleWon(leagueData.leagueSku, transaction);            
            Debug.Log(DEBUG_TAG + "ApplyBonusWhenBattleWon: BONUS notified to Server: " + transaction);
        } else {
            Debug.Log(DEBUG_TAG + "ApplyBonusWhenBattleWon: you are NOT in a LEAGUE");
        }
    }

    /// <summary>
    /// Clears availability so that the next request fetches the changed score.
    /// </summary>
    public void OnNewBattleFinished() {
        if(leagueData.state == EState.FIGHTING_IN_A_LEAGUE) {
            flagSendMetricAboutNewScore = true;    
        }
        ResetInfo();
    }

    /// <summary>
    /// Clears all four league notification types that SetLeagueNotifications schedules.
    /// </summary>
    public void ClearLeagueNotifications() {
        NotificationsManager notificationsManager = NotificationsManager.Instance;
        notificationsManager.ClearNotifications("NOTIFICATION_TYPE_LEAGUE_ALMOST_EXPIRED");
        notificationsManager.ClearNotifications("NOTIFICATION_TYPE_LEAGUE_ALMOST_PROMOTED");
        notificationsManager.ClearNotifications("NOTIFICATION_TYPE_LEAGUE_ON_TOP");
        notificationsManager.ClearNotifications("NOTIFICATION_TYPE_LEAGUE_ON_REGULAR");
    }

    /// <summary>
    /// Runs only with available info. It always clears the old notifications first, so scheduling
    /// again does not stack them.
    /// </summary>
    public void SetLeagueNotifications() {
        if(IsInfoAvailable()) {
            ClearLeagueNotifications();

            NotificationsManager notificationsManager = NotificationsManager.Instance;
            DefinitionNode generalSettings = RulesManager.Instance.GetNotificationSettingsDefinitionNode();

            if(notificationsManager != null && generalSettings != null) {
                float timeBeforeLeagueExpires = generalSettings.GetAsFloat("notifSeasonExpireAlert", 1); 
                if(leagueData.timeOver - timeBeforeLeagueExpires > InstanceManager.RequestNetwork.GetServerTime()) {
                    // Fires the set amount of time before the season ends; a season end 10000 s
                    // away with a 3600 s setting gives a delay of 6400 s.
                    double delayAlert = (leagueData.timeOver - InstanceManager.RequestNetwork.GetServerTime()) - timeBeforeLeagueExpires;
                    notificationsManager.SetDelayedNotification("NOTIFICATION_TYPE_LEAGUE_ALMOST_EXPIRED", Localization.Get("TID_NOTIFICATION_PVP_LEAGUE_ALMOST_EXPIRED"), delayAlert);
                }

                if(string.IsNullOrEmpty(leagueData.nextLeagueSku) == false) {
                    long promotionScore = GetAmountOfScoreNeededToPromote(leagueData.nextLeagueSku); 
                    long scoreOffsetBetwenMePromotion = generalSettings.GetAsLong("notifLeaguePromoScore", 0);
                    long leagueScore = leagueData.myScore;
                    // Counts as nearly promoted when the score is above the next league's bound
                    // minus the offset; a bound of 1500 and an offset of 100 accept a score of
                    // 1450.
                    if(leagueScore > (promotionScore - scoreOffsetBetwenMePromotion)) {
                        double timeOffsetBetweenMePromotion = generalSettings.GetAsDouble("notifLeaguePromoTime", 1); 
                        if(leagueData.timeOver > InstanceManager.RequestNetwork.GetServerTime() + timeOffsetBetweenMePromotion) {
                            // The delay is the notifLeaguePromoTime setting itself. It is
                            // scheduled only when the season outlasts that delay.
                            notificationsManager.SetDelayedNotification("NOTIFICATION_TYPE_LEAGUE_ALMOST_PROMOTED", Localization.Get("TID_NOTIFICATION_PVP_LEAGUE_ALMOST_PROMOTED"), timeOffsetBetweenMePromotion);
                        }
                    }
                }



                // A season-end notice is chosen by whether a better league exists: null
                // nextLeagueSku means the top league.
                double timeToEnd = leagueData.timeOver - InstanceManager.RequestNetwork.GetServerTime();
                if(timeToEnd > 0) {
                    if(string.IsNullOrEmpty(leagueData.nextLeagueSku)) {
                        notificationsManager.SetDelayedNotification("NOTIFICATION_TYPE_LEAGUE_ON_TOP", Localization.Get("TID_NOTIFICATION_PVP_LEAGUE_TOP_OVER"), timeToEnd);
                    } else {
                        notificationsManager.SetDelayedNotification("NOTIFICATION_TYPE_LEAGUE_ON_REGULAR", Localization.Get("TID_NOTIFICATION_PVP_LEAGUE_REGULAR_OVER"), timeToEnd);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the flag when a previously stored sku is still in the league list, then overwrites the
    /// stored sku with the current league.
    /// </summary>
    private void SaveTopLeagueReached(string leagueSku) {
        List<string> skusList = DefinitionsManager.Instance.GetSkuList("leagues");
        int oldIndex = skusList.IndexOf(PlayerPrefs.GetString("Leagues.topLeagueReached", string.Empty));
        flagStartingBetterLeagueThanBefore = oldIndex >= 0;
        PlayerPrefs.SetString("Leagues.topLeagueReached", leagueSku);
    }

    public bool IsNewSeassonJustStarted() {
        return flagNewSeassonJustStarted;
    }

    /// <summary>
    /// Writes to PlayerPrefs only when the value actually changes.
    /// </summary>
    public void SetNewSeassonJustStarted(bool justStarted) {
        if(flagNewSeassonJustStarted != justStarted) {
            flagNewSeassonJustStarted = justStarted;
            PlayerPrefs.SetInt("Leagues.newSeassonJustStarted", justStarted ? 1 : 0);
        }
    }

    public bool IsShowYouAreInXLeaguePopup() {
        return flagShowYouAreInXLeaguePopup;
    }

    /// <summary>
    /// Same write-on-change pattern, under its own PlayerPrefs key.
    /// </summary>
    public void SetShowYouAreInXLeaguePopup(bool show) {
        if(flagShowYouAreInXLeaguePopup != show) {
            flagShowYouAreInXLeaguePopup = show;
            PlayerPrefs.SetInt("Leagues.showYouAreInXLeaguePopup", show ? 1 : 0);
        }
    }


    /// <summary>
    /// Builds a response from periko modulo 3: an empty object, a fixed in-league ranking, or an
    /// expired-league payload. Every case also gets lowerBounds, and periko advances on each call.
    /// </summary>
    JSONClass debug_simulateServerResponse(JSONClass currentRankingJObj) {
        JSONClass result = new JSONClass();

        switch(periko % 3) {
            case 0: break;
            case 1: {
                result = currentRankingJObj;
                result = (JSONClass)JSONNode.Parse("{" +
                "\"seasonTimeLeft\":1000000000," +
                "\"globalRank\":1," +
                "\"current\":[" +
                "{\"score\":1180,\"uid\":1,\"mostUsedShip\":\"dps1\",\"totalLoss\":1,\"countryCode\":\"--\",\"name\":\"player-11943568\"}," +
                "{\"score\":1164,\"uid\":3,\"mostUsedShip\":\"dps1\",\"totalLoss\":2,\"countryCode\":\"ES\",\"name\":\"player-354263956\"}]," +
                "\"lowerBounds\":{\"league_001\":1900,\"league_003\":1300,\"league_002\":1500,\"league_005\":0,\"league_004\":1200}," +
                "\"league\":\"league_005\"," +
                "\"starting\":[{\"score\":1182,\"uid\":2},{\"score\":1180,\"uid\":1}]" +
                "}");
            } break;
            case 2: {
                result["expiredLeagueSku"] = "league_001";
                result["expiredConditionSku"] = "league_season_001";
                result["expiredSeasonRank"] = "1";
                result["expiredSeasonScore"] = "123456";
            } break;
        }

        periko++;

        result["lowerBounds"] = JSONNode.Parse("{\"league_001\":1900,\"league_003\":1300,\"league_002\":1500,\"league_005\":0,\"league_004\":1200}");
        
        return result;
    }
}
