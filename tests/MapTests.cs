using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// World map, travel, missions, tavern and city.
public class MapTests
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    static T Field<T>(object _obj, string _name)
    {
        return (T)_obj.GetType().GetField(_name, Any).GetValue(_obj);
    }

    static MissionData Land(bool _online)
    {
        GameRun.Land(_online);
        return InstanceManager.MyUserData.missionData;
    }

    static string ServerMissions()
    {
        return GameRun.ServerPlayer.User["missions"].ToJsonString();
    }

    [Fact]
    public void MainMissionIsAcceptedRunAndCompleted()
    {
        MissionData md = Land(true);
        Mission main = md.GetMainMission();
        Assert.Equal("mission_main_001", main.Sku);
        Assert.True(md.NeedsMainMissionToBeOffered());
        long sc = InstanceManager.MyUserData.softCurrency;
        md.AcceptMainMission(main.Id, false);
        Assert.Equal(Mission.EState.Accepted, main.State);
        md.MarkMissionAsPresented(main);
        Assert.Equal(Mission.EState.Running, main.State);
        md.CompleteMission(main.Id);
        Assert.Equal(sc + 100, InstanceManager.MyUserData.softCurrency);
        Assert.True(md.HasMainMissionBeenCompleted("mission_main_001"));
        Assert.Equal("mission_main_002", md.GetMainMission().Sku);
        Assert.Equal(33, md.GetProgressInCurrentChapter(false));
        GameRun.TickUntil(() => ServerMissions().Contains("mission_main_002") && ServerMissions().Contains("lastCompleted"), 5000);
        Assert.Contains("\"lastCompletedMainMissionSku\":\"mission_main_001\"", ServerMissions());
        Assert.Equal(sc + 100, (long)GameRun.ServerPlayer.User["softCurrency"]);
    }

    [Fact]
    public void SideMissionWhoseRequirementIsNotMetIsNotOffered()
    {
        Land(false);
        TavernUI tavern;
        Assert.DoesNotContain(TavernCandidates(out tavern), m => m.Sku == "mission_side_map");
        FirstMainMissionCompleted();
        Assert.Contains(TavernCandidates(out tavern), m => m.Sku == "mission_side_map");
    }

    // The player, whose first main mission the game's offline network keeps completed, starts again.
    static void FirstMainMissionCompleted()
    {
        GameRun.ChangeState(false, (user, flags) => user["missions"] = System.Text.Json.Nodes.JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_main_001\",\"mainMission\":{\"sku\":\"mission_main_002\",\"state\":\"UNLOCKED\"}}"));
        GameRun.LandAgain(false);
    }

    internal static List<Mission> TavernCandidates(out TavernUI _tavern)
    {
        TavernUI tavern = UnityEngine.Object.FindObjectOfType<TavernUI>();
        Assert.True(GameRun.TickUntil(() => Field<List<Mission>>(tavern, "candidateSideMissions") != null, 500));
        _tavern = tavern;
        return Field<List<Mission>>(tavern, "candidateSideMissions");
    }

    // The pointer on the candidate's table.
    internal static MissionPointerView Pointer(TavernUI _tavern, Mission _candidate)
    {
        return Field<TableButton[]>(_tavern, "tableButtons")[Field<List<Mission>>(_tavern, "candidateSideMissions").IndexOf(_candidate)].button;
    }

    // The player taps the candidate's table and says yes to the offer the captain presents.
    static void TakeTheOffer(TavernUI _tavern, Mission _candidate)
    {
        MissionPointerView pointer = Pointer(_tavern, _candidate);
        Assert.True(pointer.IsEnabled);
        SpeechBodyOptionView[] options = MiscTests.ShowSpeechOptions(() => HangarTests.Click(pointer, "OnClicked"));
        HangarTests.Click(options[0], "OnSelect");
        Assert.True(GameRun.TickUntil(() => _candidate.IsActive(), 600), "the mission was not taken");
    }

    [Fact]
    public void TavernSideMissionIsPickedRunAndCompleted()
    {
        MissionData md = Land(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern).Find(m => m.Sku == "mission_side_002");
        MissionPointerView pointer = Pointer(tavern, candidate);
        Assert.Equal(candidate.DifficultyColor, pointer.difficultyIcon.color);
        long sc = InstanceManager.MyUserData.softCurrency;
        TakeTheOffer(tavern, candidate);
        Assert.False(pointer.IsEnabled);
        Assert.Equal(1, md.GetSideMissionsRunningAmount());
        Mission running = md.GetSideMissionByServerId(md.GetSideMissionServerIds()[0]);
        Assert.Equal("mission_side_002", running.Sku);
        GameRun.TickUntil(() => ServerMissions().Contains("mission_side_002"), 5000);
        long reward = running.GetSuccessRewardTransaction().GetOriginalSoftCurrency();
        md.MarkMissionAsPresented(running);
        md.CompleteMission(running.Id);
        Assert.Equal(0, md.GetSideMissionsRunningAmount());
        Assert.Equal(sc + reward, InstanceManager.MyUserData.softCurrency);
        GameRun.TickUntil(() => !ServerMissions().Contains("mission_side_002"), 5000);
        Assert.DoesNotContain("mission_side_002", ServerMissions());
        Assert.Equal(sc + reward, (long)GameRun.ServerPlayer.User["softCurrency"]);
    }

    [Fact]
    public void CancelledSideMissionIsOfferedAgain()
    {
        MissionData md = Land(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern)[0];
        TakeTheOffer(tavern, candidate);
        GameRun.TickUntil(() => ServerMissions().Contains(candidate.Sku), 5000);
        md.CancelSideMissionByServerId(md.GetSideMissionServerIds()[0], true);
        Assert.Equal(0, md.GetSideMissionsRunningAmount());
        Assert.True(candidate.CanBeAccepted());
        GameRun.TickUntil(() => !ServerMissions().Contains(candidate.Sku), 5000);
        Assert.DoesNotContain(candidate.Sku, ServerMissions());
    }

    // The tavern's map button (its running log's) opens the map and its missions log once the tavern shows its buttons.
    internal static WorldMapAndMissionsController OpenMapFromTheTavern()
    {
        TavernUI tavern = UnityEngine.Object.FindObjectOfType<TavernUI>();
        Assert.True(GameRun.TickUntil(() => tavern.runningLogBtn.IsEnabled && tavern.runningLogBtn.gameObject.activeInHierarchy, 300), "no map button");
        HangarTests.Click(tavern, "OnLogBtn", (GameObject)null);
        return OpenedMap();
    }

    static WorldMapAndMissionsController OpenedMap()
    {
        WorldMapAndMissionsController map = null;
        Assert.True(GameRun.TickUntil(() => (map = UnityEngine.Object.FindObjectOfType<WorldMapAndMissionsController>()) != null && map.IsOpen(), 300), "the map did not open");
        return map;
    }

    static WorldMap2DNodeView NodeView(string _nodeSku)
    {
        return Array.Find(UnityEngine.Object.FindObjectsOfType<WorldMap2DNodeView>(), v => v.GetNodeSku() == _nodeSku);
    }

    // The player taps a node of the map, then the Go button it shows.
    internal static void SailTo(WorldMapAndMissionsController _map, string _nodeSku)
    {
        GameObject node = NodeView(_nodeSku).nodeTypeSprite.gameObject;
        UIEventListener.Get(node).onClick(node);
        Assert.True(_map.btnGo.gameObject.activeInHierarchy, "no Go button");
        HangarTests.Click(_map, "GoToNode");
    }

    [Fact]
    public void MapIsBuiltFromTheRulesGraph()
    {
        Land(false);
        WorldMapController map = OpenMapFromTheTavern().factory.GetMapController("sector_1");
        Graph sector = map.GetGraph();
        Assert.Equal(Graph.Node.EType.Normal, sector.GetNodeBySku("node_city").Type);
        Assert.Equal(Graph.Node.EType.Link, sector.GetNodeBySku("node_hangar").Type);
        Graph whole = InstanceManager.WorldMapManager.GetGraphWholeMap();
        Assert.Equal(new List<string> { "node_town", "node_city", "node_hangar" }, whole.SearchPath("node_town", "node_hangar"));
        Assert.Equal(2, whole.GetStepsToDest("node_town", "node_hangar"));
    }

    [Fact]
    public void NodeAccessFollowsTheShipsNode()
    {
        Land(false);
        WorldMapController map = OpenMapFromTheTavern().factory.GetMapController("sector_1");
        Assert.True(map.CanSailBetweenNodes("node_town", "node_city"));
        Assert.False(map.CanSailBetweenNodes("node_town", "node_hangar"));
        Assert.Equal(new List<string> { "node_city" }, InstanceManager.WorldMapManager.GetNavigableNodeSkusLinked("node_town", false));
    }

    [Fact]
    public void NodeBehindALockedEdgeIsUnreachableUntilItsMissionIsCompleted()
    {
        Land(false);
        WorldMapController map = OpenMapFromTheTavern().factory.GetMapController("sector_1");
        Assert.False(map.CanSailBetweenNodes("node_city", "node_outpost"));
        Assert.Empty(map.GetGraph().SearchPath("node_town", "node_outpost", false));
        FirstMainMissionCompleted();
        map = OpenMapFromTheTavern().factory.GetMapController("sector_1");
        Assert.True(map.CanSailBetweenNodes("node_city", "node_outpost"));
        Assert.Equal(3, map.GetGraph().SearchPath("node_town", "node_outpost", false).Count);
    }

    [Fact]
    public void JumpEventsComeFromTheMissionThenTheEdge()
    {
        MissionData md = Land(false);
        WorldMapManager wm = InstanceManager.WorldMapManager;
        WorldMapEvent ev = wm.CalculateJumpEvent("node_city", "node_outpost", true, false);
        Assert.Equal(WorldMapEventType.EType.Battle, ev.GetEventType().Type);
        Assert.Equal(RulesManager.EPower.Low, ev.Power);
        Assert.False(ev.WasGeneratedByMainMission());
        Mission main = md.GetMainMission();
        md.AcceptMainMission(main.Id, false);
        md.MarkMissionAsPresented(main);
        ev = wm.CalculateJumpEvent("node_town", "node_city", true, false);
        Assert.Equal(WorldMapEventType.EType.Battle, ev.GetEventType().Type);
        Assert.Equal(RulesManager.EPower.Mid, ev.Power);
        Assert.True(ev.WasGeneratedByMainMission());
    }

    [Fact]
    public void SailingFromTheTavernMapStartsTheJump()
    {
        Land(false);
        SailTo(OpenMapFromTheTavern(), "node_city");
        Assert.Equal("node_town", Session.Instance.NodeSkuFromJump);
        Assert.Equal("node_city", Session.Instance.NodeSkuToJump);
        Assert.Equal(FlowManager.EScene.WorldMapAndNavigation, InstanceManager.FlowManager.GetCurrentScene());
        // The sector's scene loads and starts with what its code asks of it.
        Assert.DoesNotContain("Exception:", GameRun.Logged(() => HangarTests.Frames(30)));
        Assert.Equal("Suburbs_01", Host.ActiveScene);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<WorldMapAndNavigationController>());
    }

    // Sails from the tavern's map, the world map's dice (which the game seeds from the clock) seeded: a calm jump on the town-city edge, or
    // enemy_001 for the main mission's battle.
    internal static void SailFromTheTavern(string _nodeSku)
    {
        typeof(RequestNetwork).GetField("randomSeed", Any).SetValue(InstanceManager.RequestNetwork, 0);
        SailTo(OpenMapFromTheTavern(), _nodeSku);
    }

    // Once the ship has arrived, the world map shows the map at its node.
    internal static WorldMapAndMissionsController ArrivedAt(string _nodeSku)
    {
        Assert.True(GameRun.TickUntil(() => InstanceManager.WorldMapManager.GetShipCurrentNodeSku() == _nodeSku && Session.Instance.NodeSkuToJump == null, 1000), "the ship did not arrive");
        return OpenedMap();
    }

    [Fact]
    public void SailedShipTravelsTheGraphPathAndArrives()
    {
        Land(true);
        SailFromTheTavern("node_city");
        Assert.True(GameRun.TickUntil(() => Host.ActiveScene == "Suburbs_01", 200));
        DefaultTraveler traveler = UnityEngine.Object.FindObjectOfType<DefaultTraveler>();
        float x = traveler.transform.position.x;
        ArrivedAt("node_city");
        Assert.True(traveler.transform.position.x > x + 10f);
        Func<string> node = () => GameRun.ServerPlayer.Flags["worldMap"]?["node"]?.ToString();
        Assert.True(GameRun.TickUntil(() => node() == "node_city", 5000), "the server holds node " + node());
    }

    [Fact]
    public void ANodeBehindALockedEdgeIsNotShownToSailTo()
    {
        Land(false);
        SailFromTheTavern("node_city");
        ArrivedAt("node_city");
        Assert.Null(NodeView("node_outpost"));
        Assert.NotNull(NodeView("node_town"));
    }

    // The ship sails from the tavern's map to the city and docks there.
    static CityUI EnterCity()
    {
        SailFromTheTavern("node_city");
        WorldMapAndMissionsController map = ArrivedAt("node_city");
        Assert.True(GameRun.TickUntil(() => map.btnDock.gameObject.activeInHierarchy, 100), "no Dock button");
        HangarTests.Click(map, "DockInNode");
        CityUI city = null;
        Assert.True(GameRun.TickUntil(() => (city = UnityEngine.Object.FindObjectOfType<CityUI>()) != null, 600), "the city was not entered");
        return city;
    }

    [Fact]
    public void DockingInACityStartsTheTavernTutorial()
    {
        Land(false);
        CityUI city = EnterCity();
        Assert.Equal(FlowManager.EScene.City, InstanceManager.FlowManager.GetCurrentScene());
        Assert.Equal("node_city", Session.Instance.NodeSku);
        Assert.Equal("Scavengers_01", Host.ActiveScene);
        // A new player is led to the tavern, where the captain tells what its tables offer.
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachTavern, 300), "no tavern tutorial");
        SpeechBodyOptionView[] ok = MiscTests.ShowSpeechOptions(() => HangarTests.Click(city, "OnTavernBtn"), 1);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<TavernUI>());
        Assert.False(InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachTavern));
        HangarTests.Click(ok[0], "OnSelect");
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachTavern), 300), "the tutorial did not end");
    }

    // The player opens the city's map and sails back to the town; the ship's readiness is checked first.
    static PopupRepairShip SailFromTheCity(CityUI _city)
    {
        HangarTests.Click(_city, "OnMapBtn");
        SailTo(OpenedMap(), "node_town");
        PopupRepairShip popup = null;
        Assert.True(GameRun.TickUntil(() => (popup = UnityEngine.Object.FindObjectOfType<PopupRepairShip>()) != null, 100), "no repair prompt");
        return popup;
    }

    [Fact]
    public void DamagedShipIsRepairedBeforeSailingFromTheCity()
    {
        // Below the prompt's threshold (half the HP) by more than the ship repairs by the clock (a point a second) during the test;
        // the player has the soft currency to pay for it.
        CityUI city = HangarTests.LandInTheCity(500, _hpLost: 600);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        long sc = InstanceManager.MyUserData.softCurrency;
        PopupRepairShip popup = SailFromTheCity(city);
        Assert.Null(Session.Instance.NodeSkuToJump);
        int price = ship.GetRepairPrice();
        popup.OnYesClicked();
        Assert.Equal(ship.GetMaxHP(), ship.currentHP);
        Assert.Equal(sc - price, InstanceManager.MyUserData.softCurrency);
        Assert.Equal("node_town", Session.Instance.NodeSkuToJump);
        Func<string> hp = () => GameRun.ServerPlayer.User["ships"][0]["hp"].ToString();
        Assert.True(GameRun.TickUntil(() => hp() == ship.GetMaxHP().ToString(), 5000), "the server holds hp " + hp());
    }

    [Fact]
    public void WreckedShipIsNotReadyToFightAndIsSentToTheHangar()
    {
        // The ship back from a battle with 1 HP.
        CityUI city = HangarTests.LandInTheCity(_online: false, _hpLost: 999);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        long sc = InstanceManager.MyUserData.softCurrency;
        PopupRepairShip popup = SailFromTheCity(city);
        Assert.False(InstanceManager.FlowManager.IsInHangar);
        int hp = ship.currentHP;
        popup.OnNoClicked();
        Assert.True(InstanceManager.FlowManager.IsInHangar);
        Assert.Null(Session.Instance.NodeSkuToJump);
        Assert.Equal(hp, ship.currentHP);
        Assert.False(ship.repairingPaused);
        Assert.Equal(sc, InstanceManager.MyUserData.softCurrency);
    }

    [Fact]
    public void MissionLogListsTheMissionsAndRunsAnAccumulativeOne()
    {
        MissionData md = Land(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern).Find(m => m.IsAccumulative);
        TakeTheOffer(tavern, candidate);
        Mission accum = md.GetSideMissionByServerId(md.GetSideMissionServerIds()[0]);
        MissionsLog log = OpenMapFromTheTavern().factory.GetMissionsLog();
        Assert.True(log.IsOpen());
        Assert.NotNull(log.GetMissionInfoViewByIndex(1));
        Assert.Equal(Mission.EState.Running, accum.State);
        Assert.True(GameRun.TickUntil(() => ServerMissions().Contains("RUNNING"), 5000));
    }

    [Fact]
    public void ChapterInfoShowsTheRunningMissionAndTheChaptersProgress()
    {
        Land(false);
        FirstMainMissionCompleted();
        ChapterInfoView chapter = OpenMapFromTheTavern().factory.GetMissionsLog().chapterInfoView;
        Assert.Equal("Chapter 1 - Mission 2", chapter.title.text);
        Assert.Equal("Reach the city and fight the pirates.", chapter.subTitle.text);
        Assert.Equal("33/100", chapter.progressionRoot.transform.FindChild("number").GetComponent<UILabel>().text);
    }
}
