extern alias server;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Factions, leagues and rankings, daily missions, feats and achievements, fleet explorations.
public class SocialTests
{
    internal static server::GameServer Server
    {
        get { return (server::GameServer)typeof(GameRun).GetField("gameServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
    }

    static JsonObject ServerUser
    {
        get { return Server.GetPlayer(InstanceManager.RequestNetwork.uid).User; }
    }

    internal static void Land(bool _online)
    {
        GameRun.Start(_online);
        Assert.True(GameRun.TickUntil(() => GameRun.Landed, 20000), "the user did not land");
    }

    static void Ticks(int _n)
    {
        for (int i = 0; i < _n; i++) Host.Tick();
    }

    // The server's clock moves on; the next answer carries its time to the game.
    static void TimePasses(long _seconds)
    {
        long then = InstanceManager.RequestNetwork.GetServerTime() + _seconds;
        Server.ClockOffset += _seconds;
        InstanceManager.RequestNetwork.Login();
        Assert.True(GameRun.TickUntil(() => InstanceManager.RequestNetwork.GetServerTime() >= then, 5000));
        Ticks(2);
    }

    // The player walks into the hangar, buys in the shop the cruiser that the server's customizer unlocks, opens the fleet from its button and sends
    // the current ship on the first exploration (the accept button is on, a second ship being left).
    static FleetUI SendShipExploring()
    {
        NewHangarUI hangar = HangarTests.EnterHangar(0, 0, GameRun.ServedWith("customizer.json", "{\"customizations\":[{\"code\":7,\"content\":{\"rules\":{\"items\":{\"item_ship_cruiser_1\":{\"requirement\":\"\"}}}}}]}"));
        ShopUI shop = EconomyTests.OpenShop();
        EconomyTests.BuyShipInShop(shop, "item_ship_cruiser_1");
        Assert.True(GameRun.TickUntil(() => InstanceManager.MyUserData.GetAvailableShipByType("cruiser") != null, 300), "the cruiser was not bought");
        ((PopupInfoShip)InstanceManager.PopupManager.GetLastPopup()).OnCloseClicked();
        HangarTests.Click(shop, "OnCloseClicked", shop.closeButton);
        Assert.True(GameRun.TickUntil(() => InstanceManager.PopupManager.GetLastPopup() == null, 300), "the shop is still open");
        hangar.OnFleetManagementButtonClicked();
        FleetUI ui = Assert.IsType<FleetUI>(InstanceManager.PopupManager.GetLastPopup());
        Ticks(10);
        FleetExploreWidget widget = Exploration(ui, 0);
        Assert.True(widget.buttonAccept.isEnabled, "the accept button is off");
        widget.OnButtonAccept();
        Assert.True(GameRun.TickUntil(() => ServerUser["fleet"]?["0"] != null, 5000));
        return ui;
    }

    static FleetExploreWidget Exploration(FleetUI _ui, int _index)
    {
        return System.Array.Find(_ui.exploreGridGO.GetComponentsInChildren<FleetExploreWidget>(true), w => w.explorationIndex == _index);
    }

    [Fact]
    public void FleetSendsAnIdleShipAndCollectsTheLoot()
    {
        FleetUI ui = SendShipExploring();
        string ship = InstanceManager.MyUserData.currentShip.sku;
        Assert.Equal(ship, ServerUser["fleet"]["0"]["shipSku"].ToString());
        Assert.True(InstanceManager.FleetManager.IsShipExploring(ship));
        TimePasses(3601);
        FleetExploreWidget widget = Exploration(ui, 0);
        Assert.True(GameRun.TickUntil(() => widget.RootCompletedGO.activeSelf, 100), "the loot is not shown");
        Assert.Equal("50", widget.Completed_RewardSCLabel.text);
        long sc = InstanceManager.MyUserData.softCurrency;
        widget.OnButtonCollectReward();
        Assert.True(GameRun.TickUntil(() => ServerUser["fleet"]["0"] == null, 5000));
        Assert.Equal(sc + 50, InstanceManager.MyUserData.softCurrency);
        Assert.Equal(sc + 50, (long)ServerUser["softCurrency"]);
        Assert.Null(ServerUser["fleet"]["0"]);
        Assert.Equal(FleetManager.EExplorationState.READY, InstanceManager.FleetManager.GetExplorationState(0));
    }

    [Fact]
    public void CancellingAnExplorationFreesTheShipWithoutLoot()
    {
        FleetUI ui = SendShipExploring();
        long sc = InstanceManager.MyUserData.softCurrency;
        Exploration(ui, 0).OnButtonCancel();
        Ticks(10);
        FleetCancelConfirmationPopup popup = InstanceManager.PopupManager.GetLastPopup() as FleetCancelConfirmationPopup;
        popup.OnAcceptButton();
        Assert.True(GameRun.TickUntil(() => ServerUser["fleet"]["0"] == null, 5000));
        Assert.False(InstanceManager.FleetManager.IsShipExploring(InstanceManager.MyUserData.currentShip.sku));
        Assert.Equal(FleetManager.EExplorationState.READY, InstanceManager.FleetManager.GetExplorationState(0));
        TimePasses(3601);
        Assert.Equal(FleetManager.EExplorationState.READY, InstanceManager.FleetManager.GetExplorationState(0));
        Assert.Equal(sc, InstanceManager.MyUserData.softCurrency);
        Assert.Equal(sc, (long)ServerUser["softCurrency"]);
    }

    [Fact]
    public void OfflineTheGameAnswersAnExplorationWithTheLootOfItsSlot()
    {
        Land(false);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        InstanceManager.FleetManager.AcceptExploration(1, "fleet_001", ship.sku, ship.sid);
        Assert.True(GameRun.TickUntil(() => InstanceManager.FleetManager.GetExplorationData(1).lootSC != 0, 100), "no loot");
        Assert.Equal(120, InstanceManager.FleetManager.GetExplorationData(1).lootSC);
    }

    static DailyMission Mission(string _sku)
    {
        return InstanceManager.DailyMissionsController.GetDailyMissions().Find(m => m.sku == _sku);
    }

    static JsonNode ServerMission(string _sku)
    {
        foreach (JsonNode m in ServerUser["daily"]["missions"].AsArray()) if (m["sku"].ToString() == _sku) return m;
        return null;
    }

    // The player opens the inbox from the top bar and taps its daily missions tab.
    static DailyMissionsBody OpenDailyMissionsTab()
    {
        UISceneController.Instance.GetTopUI().OnProfileButton();
        Ticks(10);
        PopupInbox inbox = Assert.IsType<PopupInbox>(InstanceManager.PopupManager.GetLastPopup());
        Tap(inbox.tabDailyMissions.gameObject);
        return inbox.popupDailyMissionsBody;
    }

    // The daily missions tab shown once the game has no missions yet: they are asked for and start.
    static DailyMissionsBody ShowDailyMissions()
    {
        Assert.True(GameRun.TickUntil(() => InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.empty, 5000));
        DailyMissionsBody body = OpenDailyMissionsTab();
        Assert.True(GameRun.TickUntil(() => InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.running, 5000));
        Ticks(5);
        return body;
    }

    [Fact]
    public void ADailyMissionFinishedInTheArenaIsRewardedFromTheInboxDailyTab()
    {
        Land(true);
        ShowDailyMissions();
        ((PopupInbox)InstanceManager.PopupManager.GetLastPopup()).OnCloseButton();
        Ticks(30);
        // Five PvP battles fought to their end in the arena finish the mission of five: after the fifth, the game opens the inbox's daily tab.
        RankingsPopup arena = OpenArena();
        for (int i = 0; i < 4; i++)
        {
            PvPTests.RetreatedFight(arena);
            arena = PvPTests.BackInTheArena();
        }
        long sc = InstanceManager.MyUserData.softCurrency;
        PvPTests.RetreatedFight(arena);
        PopupInbox inbox = null;
        Assert.True(GameRun.TickUntil(() => (inbox = InstanceManager.PopupManager.GetLastPopup() as PopupInbox) != null, 300), "the inbox did not open");
        Assert.Equal(DailyMission.EState.completed, Mission("dm_002").state);
        Ticks(5);
        // The player collects its reward from its widget, closes the inbox and is back in the arena.
        FieldInfo mission = typeof(DailyMissionWidget).GetField("mission", BindingFlags.NonPublic | BindingFlags.Instance);
        DailyMissionWidget widget = System.Array.Find(inbox.popupDailyMissionsBody.GetComponentsInChildren<DailyMissionWidget>(), w => ((DailyMission)mission.GetValue(w))?.sku == "dm_002");
        Assert.True(widget.collectBtn.activeSelf && widget.GetComponent<VALLARAButton>().isEnabled, "no collect button");
        widget.OnClick();
        Assert.True(GameRun.TickUntil(() => ServerMission("dm_002")["status"].ToString() == "COLLECTED", 5000));
        Assert.Equal(sc + 100, InstanceManager.MyUserData.softCurrency);
        Assert.Equal(sc + 100, (long)ServerUser["softCurrency"]);
        Assert.Equal(DailyMission.EState.rewarded, Mission("dm_002").state);
        inbox.OnCloseButton();
        PvPTests.BackInTheArena();
    }

    [Fact]
    public void ADailyMissionExpiresADayAfterItStartedAndIsRenewed()
    {
        Land(true);
        DailyMissionsBody body = ShowDailyMissions();
        DailyMissionsController dm = InstanceManager.DailyMissionsController;
        TimePasses(24 * 3600 + 1);
        Assert.Equal(DailyMissionsEngine.EStatus.expired, dm.GetStatus());
        Assert.True(GameRun.TickUntil(() => ServerUser["daily"]["status"].ToString() == "EXPIRED", 5000));
        body.OnRenewButton();
        Assert.True(GameRun.TickUntil(() => dm.GetStatus() == DailyMissionsEngine.EStatus.running, 5000));
        Assert.Equal("RUNNING", ServerUser["daily"]["status"].ToString());
        Assert.True(dm.GetTimeLeft() > 24 * 3600 - 60);
    }

    [Fact]
    public void PvPWinsUnlockAFeatPricedTuningItem()
    {
        Land(true);
        FeatManager feats = InstanceManager.MyUserData.featManager;
        InventoryData inventory = InstanceManager.MyUserData.inventoryData;
        for (int i = 1; i <= 2; i++)
        {
            // As PvPFlowManager does at the end of a battle.
            feats.NotifyBattleEnd(false, true, InstanceManager.MyUserData.currentShip.sku, InstanceManager.MyUserData.currentShip.sku);
            Assert.True(GameRun.TickUntil(() => ServerUser["feats"] is JsonObject f && f.Count == 1 && (long)f.First().Value == i, 5000));
        }
        Assert.True(GameRun.TickUntil(() => inventory.GetAmount(InventoryData.EItemType.TUNING, "part_fighter_feat") == 1, 5000));
        Assert.Equal(2, feats.GetCurrentFC("featPvpWin"));
    }

    // A PvP battle ends on the server with the given score change; the game's league info is then old, as PvPFightManager leaves it.
    static void LeagueBattle(bool _won, int _score)
    {
        Server.RecordBattle(Server.GetPlayer(InstanceManager.RequestNetwork.uid), _won, _score);
        InstanceManager.LeaguesManager.OnNewBattleFinished();
    }

    // The arena opened again on its leagues tab, once its page is filled.
    static PopupLeagues ArenaLeagues()
    {
        RankingsPopup open = InstanceManager.PopupManager.GetLastPopup() as RankingsPopup;
        if (open != null) { open.OnCloseBtn(); Ticks(30); }
        RankingsPopup popup = OpenArena();
        Assert.True(GameRun.TickUntil(() => InstanceManager.LeaguesManager.IsInfoAvailable() && !popup.IsLoadingOn(), 5000));
        Ticks(5);
        return popup.leaguesBody.GetComponentInChildren<PopupLeagues>();
    }

    [Fact]
    public void TheArenaLeaguesTabShowsTheLeagueJoinedThenPromotionAndDemotion()
    {
        Land(true);
        PopupLeagues page = ArenaLeagues();
        Assert.Equal(3, page.leaguesInfoWidgetsGO.GetComponentsInChildren<LeagueWidgetInfo>().Length);
        page.OnShowLeaguesInfo();
        Ticks(10);
        PopupInfoLeagues info = Assert.IsType<PopupInfoLeagues>(InstanceManager.PopupManager.GetLastPopup());
        Assert.Equal(3, info.leaguesWidgetParent.GetComponentsInChildren<LeagueWidgetInfo>().Length);
        info.Close(false);
        LeagueBattle(true, 100);
        page = ArenaLeagues();
        Assert.Equal("TID_PVP_LEAGUE_JOINED_NAME", page.promotionUpTitleLabel.Tid);
        Assert.Equal(LeaguesManager.EState.FIGHTING_IN_A_LEAGUE, InstanceManager.LeaguesManager.GetState());
        page = ArenaLeagues();
        LeaguesLineWidget me = page.rankingGridGO.GetComponentInChildren<LeaguesLineWidget>();
        Assert.Equal("100", me.rankingPointsLabel.text);
        Assert.Equal("500", page.nextLeagueEloNeededForPromoLabel.text);
        LeagueBattle(true, 450);
        Assert.Equal("TID_PVP_LEAGUE_CHANGE_PROMOTED_DESC", ArenaLeagues().promotionUpTitleLabel.Tid);
        Assert.Equal("league_2", InstanceManager.LeaguesManager.GetLeagueData().leagueSku);
        LeagueBattle(false, -200);
        Assert.Equal("TID_PVP_LEAGUE_CHANGE_DEMOTED_DESC", ArenaLeagues().promotionUpTitleLabel.Tid);
        Assert.Equal("league_1", InstanceManager.LeaguesManager.GetLeagueData().leagueSku);
    }

    [Fact]
    public void TheArenaRefusesAFightWhenTheLeagueSeasonIsAlmostOver()
    {
        Land(true);
        LeagueBattle(true, 100);
        ArenaLeagues();
        TimePasses(7 * 24 * 3600 - 200);
        RankingsPopup popup = (RankingsPopup)InstanceManager.PopupManager.GetLastPopup();
        popup.OnFightBtn();
        Ticks(10);
        Assert.IsType<PopupMessage>(InstanceManager.PopupManager.GetLastPopup());
        Assert.Equal(PvPFlowManager.PvPFlowState.NONE, InstanceManager.PvPFlowManager.State);
    }

    static FactionsManager FactionWarAsked()
    {
        FactionsManager factions = InstanceManager.FactionsManager;
        factions.NextAvailableWar_Request();
        Assert.True(GameRun.TickUntil(() => factions.NextAvailableWar_IsReady, 5000));
        return factions;
    }

    // The player walks out of the tavern into the city and taps its arena button: the rankings popup opens on the tab the game picks.
    internal static RankingsPopup OpenArena()
    {
        if (InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.Tavern) HangarTests.Click(Object.FindObjectOfType<TavernUI>(), "OnExitBtn", (GameObject)null);
        Assert.True(GameRun.TickUntil(() => Object.FindObjectOfType<CityUI>() != null && GameRun.Landed, 600), "not in the city");
        HangarTests.Click(Object.FindObjectOfType<CityUI>(), "OnArenaBtn");
        Assert.True(GameRun.TickUntil(() => InstanceManager.PopupManager.GetLastPopup() is RankingsPopup, 5000), "the arena popup did not open");
        Ticks(10);
        return (RankingsPopup)InstanceManager.PopupManager.GetLastPopup();
    }

    static W FactionShown<W>(RankingsPopup _popup, string _sku) where W : FactionWidget
    {
        return System.Array.Find(_popup.factionsWarBody.GetComponentsInChildren<W>(), w => w.Sku == _sku);
    }

    [Fact]
    public void AFactionWarJoinedFromTheArenaScoresPvPWinsAndRewardsTheLeadingFaction()
    {
        HangarTests.InTheCity(new[] { "TeachFactionsWars" }); // a player who has had the wars' tutorial
        RankingsPopup popup = OpenArena();
        FactionsManager factions = InstanceManager.FactionsManager;
        FactionShown<FactionJoinOptionWidget>(popup, "faction_1").OnOptionClicked();
        Assert.True(GameRun.TickUntil(() => factions.UserWar_IsRunning, 5000), "the war was not joined");
        Assert.Equal("faction_1", ServerUser["war"]["factionSku"].ToString());
        for (int i = 0; i < 10; i++)
        {
            // As PvPFightManager does when a battle is won.
            Server.RecordBattle(Server.GetPlayer(InstanceManager.RequestNetwork.uid), true, 10);
            factions.UserWar_NotifyPvPResult(true);
        }
        popup.OnCloseBtn();
        Ticks(30);
        popup = OpenArena();
        RunningFactionWarBody running = (RunningFactionWarBody)popup.factionsWarBody.runningWarBody;
        Assert.Equal("100", running.userFrame.scoreLabel.text);
        Assert.Equal("TID_GENERAL_1ST", FactionShown<FactionPositionWidget>(popup, "faction_1").positionLabel.Tid);
        Assert.Equal(1, factions.Profile_GetFactionRankLevel("faction_1"));
        TimePasses(7 * 24 * 3600);
        Assert.True(GameRun.TickUntil(() => running.claimRewardBtn.gameObject.activeInHierarchy, 5000), "the war's end was not shown");
        long sc = InstanceManager.MyUserData.softCurrency;
        running.OnClaimReward();
        Assert.True(GameRun.TickUntil(() => ServerUser["war"] == null, 5000), "the war was not closed");
        Assert.Equal(sc + 200, InstanceManager.MyUserData.softCurrency);
        Assert.Equal(sc + 200, (long)ServerUser["softCurrency"]);
    }

    [Fact]
    public void AFactionWarCannotBeJoinedFromTheArenaAfterItsDeadline()
    {
        HangarTests.InTheCity(new[] { "TeachFactionsWars" });
        FactionWarAsked();
        TimePasses(7 * 24 * 3600 - 1800);
        RankingsPopup popup = OpenArena();
        Tap(popup.factionsWarTab);
        JoinFactionWarBody join = (JoinFactionWarBody)popup.factionsWarBody.joinWarNotAllowedBody;
        Assert.True(GameRun.TickUntil(() => join.titleLabel.Tid == "TID_FACTION_WAR_JOIN_WAIT", 5000), "the war was still open to join");
        FactionShown<FactionJoinOptionWidget>(popup, "faction_1").OnOptionClicked();
        Ticks(30);
        Assert.True(InstanceManager.FactionsManager.UserWar_IsNone);
        Assert.Null(ServerUser["war"]);
    }

    // A tab or sub-tab of the popup tapped: its toggle turns on and tells what it is wired to.
    static void Tap(GameObject _tab, EventDelegate.Callback _wired = null)
    {
        UIToggle toggle = _tab.GetComponent<UIToggle>() ?? _tab.AddComponent<UIToggle>();
        if (_wired != null) EventDelegate.Add(toggle.onChange, _wired);
        Ticks(1);
        toggle.value = true;
        Ticks(1);
    }

    static string[] RankingLines(RankingsPopup _popup, int _count)
    {
        System.Func<RankingLineWidget[]> lines = () => _popup.playersGrid.GetComponentsInChildren<RankingLineWidget>();
        Assert.True(GameRun.TickUntil(() => lines().Length == _count, 5000), "the ranking lines were not filled");
        return lines().Select(l => l.nickName.text + ":" + l.eloLabel.text).ToArray();
    }

    [Fact]
    public void TheArenaPopupFillsItsGlobalRegionAndFriendsRankings()
    {
        Land(true);
        InstanceManager.MyUserData.userName = "Me";
        // Another player, of another country, stronger than the player.
        IDictionary<string, server::GameServer.Player> players = (IDictionary<string, server::GameServer.Player>)typeof(server::GameServer).GetField("players", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Server);
        players["77"] = new server::GameServer.Player { Uid = "77", User = new JsonObject { ["userName"] = "Rival", ["elo"] = 1500, ["country"] = "zz", ["totalWins"] = 3, ["totalLosses"] = 1 } };
        ((UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser).authenticated = true; // signed in to the platform: friends are shown
        RankingsPopup popup = OpenArena();
        Tap(popup.topPlayerTab);
        GameObject options = popup.leaderboardBody.topPlayerOptions;
        Tap(new GameObject("Global") { transform = { parent = options.transform } }, popup.leaderboardBody.OnGlobalTab);
        Assert.Equal(new[] { "Rival:1500", "Me:1000" }, RankingLines(popup, 2));
        Assert.Equal("2", popup.leaderboardBody.rankValue.text);
        Tap(new GameObject("Region") { transform = { parent = options.transform } }, popup.leaderboardBody.OnRegionTab);
        Assert.Equal(new[] { "Me:1000" }, RankingLines(popup, 1));
        Tap(popup.friendsTab);
        Assert.Equal(new[] { "Me:1000" }, RankingLines(popup, 1));
        Social.Reset();
    }

    [Fact]
    public void ShipLevelsReportAchievementProgressToThePlatform()
    {
        Land(true);
        Social.Reset();
        ((UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser).authenticated = true; // the player signed in to the platform
        // As ShopManager does once a ship is bought: the level 1 fighter is half way to the level 2 achievement.
        EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshShips);
        Assert.Contains(new KeyValuePair<string, double>("ach_fighter_2_google", 50.0), Social.ReportedProgress);
        Social.Reset();
    }
}
