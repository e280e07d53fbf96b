extern alias server;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static GameRun;

// Factions, leagues and rankings, daily missions, feats and achievements, fleet explorations.
public class SocialTests
{
    static void Ticks(int _n)
    {
        for (int i = 0; i < _n; i++) Host.Tick();
    }

    // The server's clock moves on; the next answer carries its time to the game.
    static void TimePasses(long _seconds)
    {
        // The target is computed before the offset moves, so it is the old server time plus
        // _seconds.
        long then = InstanceManager.RequestNetwork.GetServerTime() + _seconds;
        GameRun.Server.ClockOffset += _seconds;
        // The login answer carries the moved server clock to the game.
        InstanceManager.RequestNetwork.Login();
        Assert.True(GameRun.TickUntil(() => InstanceManager.RequestNetwork.GetServerTime() >= then, 5000));
        // Two ticks let the game act on the new time before the caller checks.
        Ticks(2);
    }

    // A player who has played before (online or offline) walks into the hangar, buys the cruiser with its buy button, opens the fleet from its
    // button and sends the current ship on exploration _index (the accept button is on, a second ship being left); the game answers its loot.
    static FleetUI SendShipExploring(bool _online = true, int _index = 0)
    {
        NewHangarUI hangar = HangarTests.EnterHangar(_online: _online);
        HangarTests.BuyTheCruiser(hangar);
        // The fleet button only turns on once the cruiser is owned.
        Assert.True(GameRun.TickUntil(() => InstanceManager.MyUserData.GetAvailableShipByType("cruiser") != null && HangarTests.IsOn(hangar.FleetManagementButtonGO), 300), "no fleet button");
        hangar.OnFleetManagementButtonClicked();
        FleetUI ui = Assert.IsType<FleetUI>(InstanceManager.PopupManager.GetLastPopup());
        Ticks(10);
        FleetExploreWidget widget = Exploration(ui, _index);
        Assert.True(widget.buttonAccept.isEnabled, "the accept button is off");
        widget.OnButtonAccept();
        // A nonzero lootSC marks the exploration as answered.
        Assert.True(GameRun.TickUntil(() => InstanceManager.FleetManager.GetExplorationData(_index).lootSC != 0, 5000), "no loot");
        return ui;
    }

    static FleetExploreWidget Exploration(FleetUI _ui, int _index)
    {
        // Inactive widgets are included. The result is null when no widget has that index.
        return System.Array.Find(_ui.exploreGridGO.GetComponentsInChildren<FleetExploreWidget>(true), w => w.explorationIndex == _index);
    }

    [Fact]
    public void FleetSendsAnIdleShipAndCollectsTheLoot()
    {
        FleetUI ui = SendShipExploring();
        // The next tier's loot (80+200+500) over this one's (50+120+300).
        Assert.Equal("Reach 100 power for +65% loot", ui.shipLootIncreaseLabel.text);
        string ship = InstanceManager.MyUserData.currentShip.sku;
        Assert.Equal(ship, GameRun.ServerPlayer.User["fleet"]["0"]["shipSku"].ToString());
        Assert.True(InstanceManager.FleetManager.IsShipExploring(ship));
        // This is an hour and a second on the server's clock.
        TimePasses(3601);
        FleetExploreWidget widget = Exploration(ui, 0);
        Assert.True(GameRun.TickUntil(() => widget.RootCompletedGO.activeSelf, 100), "the loot is not shown");
        // Slot 0 pays 50, the first of this tier's 50+120+300.
        Assert.Equal("50", widget.Completed_RewardSCLabel.text);
        long sc = InstanceManager.MyUserData.softCurrency;
        widget.OnButtonCollectReward();
        // The server removes fleet slot "0" once the loot is collected.
        Assert.True(GameRun.TickUntil(() => GameRun.ServerPlayer.User["fleet"]["0"] == null, 5000));
        // Both the game's and the server's soft currency must rise by the same 50.
        Assert.Equal(sc + 50, InstanceManager.MyUserData.softCurrency);
        Assert.Equal(sc + 50, (long)GameRun.ServerPlayer.User["softCurrency"]);
        Assert.Null(GameRun.ServerPlayer.User["fleet"]["0"]);
        Assert.Equal(FleetManager.EExplorationState.READY, InstanceManager.FleetManager.GetExplorationState(0));
    }

    [Fact]
    public void CancellingAnExplorationFreesTheShipWithoutLoot()
    {
        FleetUI ui = SendShipExploring();
        long sc = InstanceManager.MyUserData.softCurrency;
        Exploration(ui, 0).OnButtonCancel();
        Ticks(10);
        // Cancelling goes through a confirmation popup, which is the last popup opened.
        FleetCancelConfirmationPopup popup = InstanceManager.PopupManager.GetLastPopup() as FleetCancelConfirmationPopup;
        popup.OnAcceptButton();
        Assert.True(GameRun.TickUntil(() => GameRun.ServerPlayer.User["fleet"]["0"] == null, 5000));
        Assert.False(InstanceManager.FleetManager.IsShipExploring(InstanceManager.MyUserData.currentShip.sku));
        Assert.Equal(FleetManager.EExplorationState.READY, InstanceManager.FleetManager.GetExplorationState(0));
        // Time passing after a cancel must leave the slot ready and pay nothing.
        TimePasses(3601);
        Assert.Equal(FleetManager.EExplorationState.READY, InstanceManager.FleetManager.GetExplorationState(0));
        Assert.Equal(sc, InstanceManager.MyUserData.softCurrency);
        Assert.Equal(sc, (long)GameRun.ServerPlayer.User["softCurrency"]);
    }

    [Fact]
    public void OfflineTheGameAnswersAnExplorationWithTheLootOfItsSlotAndKeepsItAtTheNextStart()
    {
        // This exploration uses slot 1, offline, so its loot is the 120 of the tier's 50+120+300.
        SendShipExploring(false, 1);
        Assert.Equal(120, InstanceManager.FleetManager.GetExplorationData(1).lootSC);
        // The player starts again: the ship is still exploring for that loot.
        HangarTests.StartsAgain(false);
        Assert.Equal(FleetManager.EExplorationState.RUNNING, InstanceManager.FleetManager.GetExplorationState(1));
        Assert.Equal(120, InstanceManager.FleetManager.GetExplorationData(1).lootSC);
    }

    static DailyMission Mission(string _sku)
    {
        return InstanceManager.DailyMissionsController.GetDailyMissions().Find(m => m.sku == _sku);
    }

    static JsonNode ServerMission(string _sku)
    {
        // This returns null when the server has no mission with that sku.
        foreach (JsonNode m in GameRun.ServerPlayer.User["daily"]["missions"].AsArray()) if (m["sku"].ToString() == _sku) return m;
        return null;
    }

    // The player opens the inbox from the top bar and taps its daily missions tab.
    static DailyMissionsBody OpenDailyMissionsTab()
    {
        PopupInbox inbox = MiscTests.OpenInbox();
        Tap(inbox.tabDailyMissions.gameObject);
        return inbox.popupDailyMissionsBody;
    }

    // The daily missions tab shown once the game has no missions yet: they are asked for and start.
    static DailyMissionsBody ShowDailyMissions()
    {
        // The tab is opened only once the game has no missions, so opening it is what asks for
        // them.
        Assert.True(GameRun.TickUntil(() => InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.empty, 5000));
        DailyMissionsBody body = OpenDailyMissionsTab();
        Assert.True(GameRun.TickUntil(() => InstanceManager.DailyMissionsController.GetStatus() == DailyMissionsEngine.EStatus.running, 5000));
        // Five ticks let the tab fill its widgets.
        Ticks(5);
        return body;
    }

    [Fact]
    public void ADailyMissionFinishedInTheArenaIsRewardedFromTheInboxDailyTab()
    {
        HangarTests.LandInTheCity();
        // Five PvP battles fought to their end in the arena finish the mission of five: after the fifth, the game opens the inbox's daily tab.
        RankingsPopup arena = OpenArena();
        // Only four fights run in the loop: the fifth is fought below, after the currency is read.
        for (int i = 0; i < 4; i++)
        {
            PvPTests.RetreatedFight(arena);
            arena = PvPTests.BackInTheArena();
        }
        // The currency is read before the fifth fight, so the +100 below is the mission's reward
        // alone.
        long sc = InstanceManager.MyUserData.softCurrency;
        PvPTests.RetreatedFight(arena);
        PopupInbox inbox = null;
        Assert.True(GameRun.TickUntil(() => (inbox = InstanceManager.PopupManager.GetLastPopup() as PopupInbox) != null, 300), "the inbox did not open");
        Assert.Equal(DailyMission.EState.completed, Mission("dm_002").state);
        Ticks(5);
        // The tab shows a widget for each of the day's missions, and no other; the player collects its reward from its widget, closes the inbox
        // and is back in the arena.
        FieldInfo mission = typeof(DailyMissionWidget).GetField("mission", BindingFlags.NonPublic | BindingFlags.Instance);
        // Both sku lists are sorted before comparing. A widget with no mission yields null and
        // fails the match.
        Assert.Equal(InstanceManager.DailyMissionsController.GetDailyMissions().Select(m => m.sku).OrderBy(s => s),
            inbox.popupDailyMissionsBody.GetComponentsInChildren<DailyMissionWidget>().Select(w => ((DailyMission)mission.GetValue(w))?.sku).OrderBy(s => s));
        DailyMissionWidget widget = System.Array.Find(inbox.popupDailyMissionsBody.GetComponentsInChildren<DailyMissionWidget>(), w => ((DailyMission)mission.GetValue(w))?.sku == "dm_002");
        Assert.True(widget.collectBtn.activeSelf && widget.GetComponent<VALLARAButton>().isEnabled, "no collect button");
        widget.OnClick();
        // The server marks the mission COLLECTED after the widget's tap.
        Assert.True(GameRun.TickUntil(() => ServerMission("dm_002")["status"].ToString() == "COLLECTED", 5000));
        Assert.Equal(sc + 100, InstanceManager.MyUserData.softCurrency);
        Assert.Equal(sc + 100, (long)GameRun.ServerPlayer.User["softCurrency"]);
        Assert.Equal(DailyMission.EState.rewarded, Mission("dm_002").state);
        inbox.OnCloseButton();
        PvPTests.BackInTheArena();
    }

    [Fact]
    public void ADailyMissionExpiresADayAfterItStartedAndIsRenewed()
    {
        MapTests.LandAndTakeTheMainMission(true);
        DailyMissionsBody body = ShowDailyMissions();
        DailyMissionsController dm = InstanceManager.DailyMissionsController;
        // This is a day and a second, just past the mission's day.
        TimePasses(24 * 3600 + 1);
        Assert.Equal(DailyMissionsEngine.EStatus.expired, dm.GetStatus());
        Assert.True(GameRun.TickUntil(() => GameRun.ServerPlayer.User["daily"]["status"].ToString() == "EXPIRED", 5000));
        body.OnRenewButton();
        Assert.True(GameRun.TickUntil(() => dm.GetStatus() == DailyMissionsEngine.EStatus.running, 5000));
        Assert.Equal("RUNNING", GameRun.ServerPlayer.User["daily"]["status"].ToString());
        // A minute of slack allows for the ticks spent renewing.
        Assert.True(dm.GetTimeLeft() > 24 * 3600 - 60);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PvPWinsUnlockAFeatPricedTuningItem(bool _online)
    {
        Land(_online);
        FeatManager feats = InstanceManager.MyUserData.featManager;
        InventoryData inventory = InstanceManager.MyUserData.inventoryData;
        for (int i = 1; i <= 2; i++)
        {
            // As PvPFlowManager does at the end of a battle.
            feats.NotifyBattleEnd(false, true, InstanceManager.MyUserData.currentShip.sku, InstanceManager.MyUserData.currentShip.sku);
            // Offline the wait ends at once. Online, the server's feats hold one entry whose count
            // equals the win number i.
            Assert.True(GameRun.TickUntil(() => !_online || GameRun.ServerPlayer.User["feats"] is JsonObject f && f.Count == 1 && (long)f.First().Value == i, 5000));
            Ticks(10); // the game syncs its log a tenth of a second later
        }
        Assert.True(GameRun.TickUntil(() => inventory.GetAmount(InventoryData.EItemType.TUNING, "part_fighter_feat") == 1, 5000));
        // Two wins are counted by the feat.
        Assert.Equal(2, feats.GetCurrentFC("featPvpWin"));
        // The player starts again: the wins and the item stay.
        LandAgain(_online);
        Assert.Equal(2, InstanceManager.MyUserData.featManager.GetCurrentFC("featPvpWin"));
        Assert.Equal(1, InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.TUNING, "part_fighter_feat"));
    }

    // A PvP battle ends on the server with the given score change; the game's league info is then old, as PvPFightManager leaves it.
    static void LeagueBattle(bool _won, int _score)
    {
        GameRun.Server.RecordBattle(GameRun.ServerPlayer, _won, _score);
        // Without this the game would keep showing its cached league info.
        InstanceManager.LeaguesManager.OnNewBattleFinished();
    }

    // The arena opened again on its leagues tab, once its page is filled.
    static PopupLeagues ArenaLeagues()
    {
        RankingsPopup open = InstanceManager.PopupManager.GetLastPopup() as RankingsPopup;
        // An open arena is closed first, and 30 ticks let it go before it is opened again.
        if (open != null) { open.OnCloseBtn(); Ticks(30); }
        RankingsPopup popup = OpenArena();
        // The page is read only once the league info is in and the loading overlay is off.
        Assert.True(GameRun.TickUntil(() => InstanceManager.LeaguesManager.IsInfoAvailable() && !popup.IsLoadingOn(), 5000));
        Ticks(5);
        return popup.leaguesBody.GetComponentInChildren<PopupLeagues>();
    }

    [Fact]
    public void TheArenaLeaguesTabShowsTheLeagueJoinedThenPromotionAndDemotion()
    {
        HangarTests.LandInTheCity();
        PopupLeagues page = ArenaLeagues();
        // Three league widgets are shown, and the same three again in the info popup.
        Assert.Equal(3, page.leaguesInfoWidgetsGO.GetComponentsInChildren<LeagueWidgetInfo>().Length);
        page.OnShowLeaguesInfo();
        Ticks(10);
        PopupInfoLeagues info = Assert.IsType<PopupInfoLeagues>(InstanceManager.PopupManager.GetLastPopup());
        Assert.Equal(3, info.leaguesWidgetParent.GetComponentsInChildren<LeagueWidgetInfo>().Length);
        info.Close(false);
        // 100 points join the first league.
        LeagueBattle(true, 100);
        page = ArenaLeagues();
        Assert.Equal("TID_PVP_LEAGUE_JOINED_NAME", page.promotionUpTitleLabel.Tid);
        Assert.Equal(LeaguesManager.EState.FIGHTING_IN_A_LEAGUE, InstanceManager.LeaguesManager.GetState());
        // The arena is opened again to read the ranking line of the league joined.
        page = ArenaLeagues();
        LeaguesLineWidget me = page.rankingGridGO.GetComponentInChildren<LeaguesLineWidget>();
        Assert.Equal("100", me.rankingPointsLabel.text);
        // The 100 points shown plus 450 pass the 500 needed, giving league_2. Then 200 less leaves
        // 350, under 500, giving league_1.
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
        HangarTests.LandInTheCity();
        LeagueBattle(true, 100);
        ArenaLeagues();
        // This is 200 s short of seven days after the league was joined.
        TimePasses(7 * 24 * 3600 - 200);
        RankingsPopup popup = (RankingsPopup)InstanceManager.PopupManager.GetLastPopup();
        PvPTests.TapFight(popup);
        Ticks(10);
        // The fight is refused with a message popup, and the flow never leaves NONE.
        Assert.IsType<PopupMessage>(InstanceManager.PopupManager.GetLastPopup());
        Assert.Equal(PvPFlowManager.PvPFlowState.NONE, InstanceManager.PvPFlowManager.State);
    }

    // A player who has had the factions wars' tutorial (the server keeps it played) starts again.
    static void HadTheWarsTutorial()
    {
        HangarTests.LandInTheCity(_tutorials: new[] { "TeachFactionsWars" });
    }

    // The player taps the arena's factions tab: the widget it shows for the faction.
    static W FactionTab<W>(RankingsPopup _popup, string _sku) where W : FactionWidget
    {
        Tap(_popup.factionsWarTab);
        W widget = null;
        Assert.True(GameRun.TickUntil(() => (widget = FactionShown<W>(_popup, _sku)) != null, 5000), "the factions tab shows no " + _sku);
        return widget;
    }

    // The player taps the city's arena button, once the game turns it on: the rankings popup opens on the tab the game picks.
    internal static RankingsPopup OpenArena()
    {
        CityUI city = null;
        Assert.True(GameRun.TickUntil(() => (city = Object.FindObjectOfType<CityUI>()) != null && GameRun.Landed && city.arenaButton.IsEnabled, 600), "no arena button on in the city");
        HangarTests.Click(city, "OnArenaBtn");
        Assert.True(GameRun.TickUntil(() => InstanceManager.PopupManager.GetLastPopup() is RankingsPopup, 5000), "the arena popup did not open");
        Ticks(10);
        return (RankingsPopup)InstanceManager.PopupManager.GetLastPopup();
    }

    static W FactionShown<W>(RankingsPopup _popup, string _sku) where W : FactionWidget
    {
        return System.Array.Find(_popup.factionsWarBody.GetComponentsInChildren<W>(), w => w.Sku == _sku);
    }

    [Fact]
    public void AFactionWarJoinedFromTheArenaShowsTheServersScoreAndRewardsTheLeadingFaction()
    {
        HadTheWarsTutorial();
        RankingsPopup popup = OpenArena();
        FactionsManager factions = InstanceManager.FactionsManager;
        FactionTab<FactionJoinOptionWidget>(popup, "faction_1").OnOptionClicked();
        Assert.True(GameRun.TickUntil(() => factions.UserWar_IsRunning, 5000), "the war was not joined");
        Assert.Equal("faction_1", GameRun.ServerPlayer.User["war"]["factionSku"].ToString());
        // The war goes on without the player's battles (a PvP win can't be fought against the stand-in): the server's scores move on; the player
        // closes the arena and opens it again once the game's copy of the war is old (its cache time, 600 s).
        GameRun.ServerPlayer.User["war"]["score"] = 100;
        foreach (JsonNode team in GameRun.Server.War()["participants"].AsArray()) team["score"] = team["sku"].ToString() == "faction_1" ? 300 : 200;
        popup.OnCloseBtn();
        Ticks(30);
        // The inbox's profile names the player's side.
        PopupInbox inbox = MiscTests.OpenInbox();
        Assert.Contains(Localization.Get(DefinitionsManager.Instance.GetDefinitionFromCategory("factions", "faction_1").Get("tidName")), inbox.popupProfile.factionsCurrentWarLabel.text);
        inbox.OnCloseButton();
        Ticks(30);
        // 601 s passes the 600 s cache time, so opening the arena fetches the war again.
        TimePasses(601);
        popup = OpenArena();
        RunningFactionWarBody running = (RunningFactionWarBody)popup.factionsWarBody.runningWarBody;
        // The expected score is read from the server as the same text the label shows.
        string score = GameRun.ServerPlayer.User["war"]["score"].ToString();
        Assert.True(GameRun.TickUntil(() => running.userFrame.scoreLabel.text == score, 5000), "the war's score shown is " + running.userFrame.scoreLabel.text);
        Assert.Equal("x2", running.userFrame.infoRewardGO.GetComponentInChildren<UILabel>(true).text); // the leading faction's reward multiplier
        // faction_1 leads with 300 against 200, so it ranks first.
        Assert.Equal("TID_GENERAL_1ST", FactionShown<FactionPositionWidget>(popup, "faction_1").positionLabel.Tid);
        // Seven days on, the war has ended and its reward can be claimed.
        TimePasses(7 * 24 * 3600);
        Assert.True(GameRun.TickUntil(() => running.claimRewardBtn.gameObject.activeInHierarchy, 5000), "the war's end was not shown");
        long sc = InstanceManager.MyUserData.softCurrency;
        running.OnClaimReward();
        Assert.True(GameRun.TickUntil(() => GameRun.ServerPlayer.User["war"] == null, 5000), "the war was not closed");
        // The leading faction's reward of 200 reaches both the game and the server.
        Assert.Equal(sc + 200, InstanceManager.MyUserData.softCurrency);
        Assert.Equal(sc + 200, (long)GameRun.ServerPlayer.User["softCurrency"]);
    }

    [Fact]
    public void TheArenaTeachesTheFactionsWarsOnceTheyUnlock()
    {
        // Main mission 003 completed unlocks the wars: the city goes on (its daily missions shown), the arena opened plays the wars' speech.
        HangarTests.LandInTheCity(_state: (user, flags) => user["missions"] = JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_mm03\"}"));
        // The speech is awaited with one option, and that option is selected.
        HangarTests.Click(MiscTests.ShowSpeechOptions(() => OpenArena(), 1)[0], "OnSelect");
        // The server keeps the tutorial as played once the speech ends.
        Assert.True(GameRun.TickUntil(() => GameRun.ServerPlayer.Flags["tutorial"]["TeachFactionsWars"] != null, 600), "the wars' tutorial was not played");
    }

    [Fact]
    public void AFactionWarCannotBeJoinedFromTheArenaAfterItsDeadline()
    {
        // The arena opened asks for the next war; the player closes it and comes back near the war's deadline.
        HadTheWarsTutorial();
        OpenArena().OnCloseBtn();
        Ticks(30);
        // This is half an hour before the war's deadline.
        TimePasses(7 * 24 * 3600 - 1800);
        RankingsPopup popup = OpenArena();
        FactionJoinOptionWidget option = FactionTab<FactionJoinOptionWidget>(popup, "faction_1");
        JoinFactionWarBody join = (JoinFactionWarBody)popup.factionsWarBody.joinWarNotAllowedBody;
        Assert.True(GameRun.TickUntil(() => join.titleLabel.Tid == "TID_FACTION_WAR_JOIN_WAIT", 5000), "the war was still open to join");
        // A tap on the option after the deadline must not join the war, in the game or on the
        // server.
        option.OnOptionClicked();
        Ticks(30);
        Assert.True(InstanceManager.FactionsManager.UserWar_IsNone);
        Assert.Null(GameRun.ServerPlayer.User["war"]);
    }

    // A tab or sub-tab of the popup tapped: its toggle turns on and tells what it is wired to.
    internal static void Tap(GameObject _tab)
    {
        UIToggle toggle = _tab.GetComponent<UIToggle>();
        Ticks(1);
        toggle.value = true;
        Ticks(1);
    }

    static string[] RankingLines(RankingsPopup _popup, int _count)
    {
        System.Func<RankingLineWidget[]> lines = () => _popup.playersGrid.GetComponentsInChildren<RankingLineWidget>();
        Assert.True(GameRun.TickUntil(() => lines().Length == _count, 5000), "the ranking lines were not filled");
        // Each line reads as name:elo, in the order shown.
        return lines().Select(l => l.nickName.text + ":" + l.eloLabel.text).ToArray();
    }

    [Fact]
    public void TheArenaPopupFillsItsGlobalRegionAndFriendsRankings()
    {
        // The player, named Me, starts again; another player, of another country, is stronger.
        HangarTests.LandInTheCity(_state: (user, flags) =>
        {
            user["userName"] = "Me";
            server::GameServer.Player rival = MiscTests.OtherPlayerOnFacebook("fb_2002");
            rival.User["userName"] = "Rival";
            rival.User["elo"] = 1500;
            rival.User["country"] = "zz";
        });
        ((UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser).authenticated = true; // signed in to the platform: friends are shown
        RankingsPopup popup = OpenArena();
        Tap(popup.topPlayerTab);
        Transform options = popup.leaderboardBody.topPlayerOptions.transform;
        Tap(options.FindChild("Global").gameObject);
        // The rival's 1500 ranks above the player's 1000, so the player is second.
        Assert.Equal(new[] { "Rival:1500", "Me:1000" }, RankingLines(popup, 2));
        Assert.Equal("2", popup.leaderboardBody.rankValue.text);
        Tap(options.FindChild("Region").gameObject);
        // The rival's country differs, so the region ranking holds only the player.
        Assert.Equal(new[] { "Me:1000" }, RankingLines(popup, 1));
        Tap(popup.friendsTab);
        Assert.Equal(new[] { "Me:1000" }, RankingLines(popup, 1));
        // The platform's state is reset so later tests start signed out.
        Social.Reset();
    }

    [Fact]
    public void SigningInFromTheArenasFriendsTabShowsTheFriendsRanking()
    {
        HangarTests.LandInTheCity();
        RankingsPopup popup = OpenArena();
        Tap(popup.friendsTab);
        Assert.True(popup.friendsBody.gamecenterMessage.activeSelf, "no sign-in message");
        // The ranking stays hidden until the player signs in.
        Assert.False(popup.roomsScrollPanelBack.activeSelf);
        // The player taps the tab's sign-in button and accepts the platform's sign-in.
        ((UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser).authenticated = true;
        // finally resets the platform even when an assertion fails.
        try
        {
            popup.friendsBody.OnSocialButton();
            RankingLines(popup, 1);
            Assert.True(popup.roomsScrollPanelBack.activeSelf, "the ranking stays hidden");
            Assert.False(popup.friendsBody.gamecenterMessage.activeSelf, "the sign-in message stays");
        }
        finally
        {
            Social.Reset();
        }
    }

    [Fact]
    public void ShipLevelsReportAchievementProgressToThePlatform()
    {
        NewHangarUI hangar = HangarTests.EnterHangar();
        // The reset comes before the purchase, so ReportedProgress holds only what this purchase
        // reports.
        Social.Reset();
        ((UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser).authenticated = true; // the player signed in to the platform
        // A ship bought: the level 1 fighter is half way to the level 2 achievement.
        HangarTests.BuyTheCruiser(hangar);
        Assert.True(GameRun.TickUntil(() => InstanceManager.MyUserData.GetAvailableShipByType("cruiser") != null, 300), "the cruiser was not bought");
        Assert.Contains(new KeyValuePair<string, double>("ach_fighter_2_google", 50.0), Social.ReportedProgress);
        Social.Reset();
    }
}
