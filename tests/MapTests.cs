extern alias server;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// World map, travel, missions, tavern and city.
public class MapTests
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    static object Call(object _obj, string _method, params object[] _args)
    {
        return _obj.GetType().GetMethod(_method, Any).Invoke(_obj, _args);
    }

    static T Field<T>(object _obj, string _name)
    {
        return (T)_obj.GetType().GetField(_name, Any).GetValue(_obj);
    }

    static MissionData Land(bool _online)
    {
        GameRun.Start(_online);
        Assert.True(GameRun.TickUntil(() => GameRun.Landed, 20000), "the user did not land");
        return InstanceManager.MyUserData.missionData;
    }

    // What the server stand-in holds of the player.
    static System.Text.Json.Nodes.JsonObject ServerUser()
    {
        server::GameServer s = (server::GameServer)typeof(GameRun).GetField("gameServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        return s.GetPlayer(InstanceManager.RequestNetwork.uid).User;
    }

    static string ServerMissions()
    {
        return ServerUser()["missions"].ToJsonString();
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
        Assert.Equal(sc + 100, (long)ServerUser()["softCurrency"]);
    }

    [Fact]
    public void SideMissionWhoseRequirementIsNotMetIsNotOffered()
    {
        MissionData md = Land(false);
        TavernUI tavern;
        Assert.DoesNotContain(TavernCandidates(out tavern), m => m.Sku == "mission_side_map");
        Mission main = md.GetMainMission();
        md.AcceptMainMission(main.Id, false);
        md.MarkMissionAsPresented(main);
        md.CompleteMission(main.Id);
        InstanceManager.TavernController.ClearCandidateSideMissions();
        Assert.Contains(InstanceManager.TavernController.GetCandidateSideMissions("node_town", false, true), m => m.Sku == "mission_side_map");
    }

    static List<Mission> TavernCandidates(out TavernUI _tavern)
    {
        TavernUI tavern = UnityEngine.Object.FindObjectOfType<TavernUI>();
        Assert.True(GameRun.TickUntil(() => Field<List<Mission>>(tavern, "candidateSideMissions") != null, 500));
        _tavern = tavern;
        return Field<List<Mission>>(tavern, "candidateSideMissions");
    }

    [Fact]
    public void TavernSideMissionIsPickedRunAndCompleted()
    {
        MissionData md = Land(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern).Find(m => m.Sku == "mission_side_002");
        long sc = InstanceManager.MyUserData.softCurrency;
        Call(tavern, "PickCandidateSideMission", candidate);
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
        Assert.Equal(sc + reward, (long)ServerUser()["softCurrency"]);
    }

    [Fact]
    public void CancelledSideMissionIsOfferedAgain()
    {
        MissionData md = Land(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern)[0];
        Call(tavern, "PickCandidateSideMission", candidate);
        Assert.True(candidate.IsActive());
        GameRun.TickUntil(() => ServerMissions().Contains(candidate.Sku), 5000);
        Call(tavern, "CancelRunningSideMission", 0);
        Assert.Equal(0, md.GetSideMissionsRunningAmount());
        Assert.True(candidate.CanBeAccepted());
        GameRun.TickUntil(() => !ServerMissions().Contains(candidate.Sku), 5000);
        Assert.DoesNotContain(candidate.Sku, ServerMissions());
    }

    static WorldMapController BuildMap(string _sectorSku)
    {
        GameObject root = new GameObject("UIRoot");
        root.AddComponent<UIRoot>();
        GameObject holder = new GameObject("WorldMapAndMissions");
        holder.transform.parent = root.transform;
        WorldMapAndMissionsFactory factory = holder.AddComponent<WorldMapAndMissionsFactory>();
        factory.Setup();
        WorldMapController map = factory.GetMapController(_sectorSku);
        map.Setup(_sectorSku, InstanceManager.MyUserData.missionData, true);
        return map;
    }

    [Fact]
    public void MapIsBuiltFromTheRulesGraph()
    {
        Land(false);
        WorldMapController map = BuildMap("sector_1");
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
        WorldMapController map = BuildMap("sector_1");
        map.SetModeShipStill(InstanceManager.WorldMapManager.GetShipCurrentNodeSku(), true, false);
        Assert.True(map.CanSailBetweenNodes("node_town", "node_city"));
        Assert.False(map.CanSailBetweenNodes("node_town", "node_hangar"));
        Assert.Equal(new List<string> { "node_city" }, InstanceManager.WorldMapManager.GetNavigableNodeSkusLinked("node_town", false));
    }

    [Fact]
    public void NodeBehindALockedEdgeIsUnreachableUntilItsMissionIsCompleted()
    {
        MissionData md = Land(false);
        WorldMapController map = BuildMap("sector_1");
        Assert.False(map.CanSailBetweenNodes("node_city", "node_outpost"));
        Assert.Empty(map.GetGraph().SearchPath("node_town", "node_outpost", false));
        Mission main = md.GetMainMission();
        md.AcceptMainMission(main.Id, false);
        md.MarkMissionAsPresented(main);
        md.CompleteMission(main.Id);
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
        TavernUI tavern = UnityEngine.Object.FindObjectOfType<TavernUI>();
        Call(tavern, "OpenMap");
        EventManager.Instance.DispatchEvent(new WorldMapGoToNode { nodeSku = "node_city" });
        Assert.Equal("node_town", Session.Instance.NodeSkuFromJump);
        Assert.Equal("node_city", Session.Instance.NodeSkuToJump);
        Assert.Equal(FlowManager.EScene.WorldMapAndNavigation, InstanceManager.FlowManager.GetCurrentScene());
        GameRun.TickUntil(() => Host.ActiveScene == "Suburbs_01", 200);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<WorldMapAndNavigationController>());
    }

    // Sails from the tavern's map; the world map's dice (seeded from the clock) roll a calm jump (no event on the town-city edge).
    static void SailFromTheTavern(string _nodeSku)
    {
        typeof(RequestNetwork).GetField("randomSeed", Any).SetValue(InstanceManager.RequestNetwork, 0);
        Call(UnityEngine.Object.FindObjectOfType<TavernUI>(), "OpenMap");
        EventManager.Instance.DispatchEvent(new WorldMapGoToNode { nodeSku = _nodeSku });
    }

    [Fact]
    public void SailedShipTravelsTheGraphPathAndArrives()
    {
        Land(true);
        SailFromTheTavern("node_city");
        Assert.True(GameRun.TickUntil(() => Host.ActiveScene == "Suburbs_01", 200));
        DefaultTraveler traveler = UnityEngine.Object.FindObjectOfType<DefaultTraveler>();
        float x = traveler.transform.position.x;
        Assert.True(GameRun.TickUntil(() => InstanceManager.WorldMapManager.GetShipCurrentNodeSku() == "node_city", 1000), "the ship did not arrive");
        Assert.True(traveler.transform.position.x > x + 10f);
        Assert.Null(Session.Instance.NodeSkuToJump);
        server::GameServer s = (server::GameServer)typeof(GameRun).GetField("gameServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Func<string> node = () => s.GetPlayer(InstanceManager.RequestNetwork.uid).Flags["worldMap"]?["node"]?.ToString();
        Assert.True(GameRun.TickUntil(() => node() == "node_city", 5000), "the server holds node " + node());
    }

    [Fact]
    public void SailingToANodeBehindALockedEdgeStartsNoJump()
    {
        Land(false);
        SailFromTheTavern("node_city");
        Assert.True(GameRun.TickUntil(() => InstanceManager.WorldMapManager.GetShipCurrentNodeSku() == "node_city" && Session.Instance.NodeSkuToJump == null, 1000));
        EventManager.Instance.DispatchEvent(new WorldMapGoToNode { nodeSku = "node_outpost" });
        Assert.Null(Session.Instance.NodeSkuToJump);
        GameRun.TickUntil(() => false, 100);
        Assert.Equal("node_city", InstanceManager.WorldMapManager.GetShipCurrentNodeSku());
    }

    static void EnterCity()
    {
        Session.Instance.ResetJump(); // the session outlives a test run
        InstanceManager.WorldMapManager.SetShipCurrentNodeSku("node_city");
        InstanceManager.FlowManager.GoToCurrentSettlement(true);
        Assert.True(GameRun.TickUntil(() => UnityEngine.Object.FindObjectOfType<CityUI>() != null, 200));
    }

    [Fact]
    public void EnteringACityLoadsTheCityHub()
    {
        Land(false);
        EnterCity();
        Assert.Equal(FlowManager.EScene.City, InstanceManager.FlowManager.GetCurrentScene());
        Assert.Equal("node_city", Session.Instance.NodeSku);
        Assert.Equal("Scavengers_01", Host.ActiveScene);
    }

    [Fact]
    public void DamagedShipIsRepairedBeforeSailingFromTheCity()
    {
        Land(true);
        EnterCity();
        ShipData ship = InstanceManager.MyUserData.currentShip;
        ship.SetHP(ship.GetMaxHP() / 2, true);
        long sc = InstanceManager.MyUserData.softCurrency;
        int price = ship.GetRepairPrice();
        Call(UnityEngine.Object.FindObjectOfType<CityUI>(), "OpenMap");
        EventManager.Instance.DispatchEvent(new WorldMapGoToNode { nodeSku = "node_town" });
        Assert.Null(Session.Instance.NodeSkuToJump);
        PopupRepairShip popup = null;
        Assert.True(GameRun.TickUntil(() => (popup = UnityEngine.Object.FindObjectOfType<PopupRepairShip>()) != null, 100), "no repair prompt");
        popup.OnYesClicked();
        Assert.Equal(ship.GetMaxHP(), ship.currentHP);
        Assert.Equal(sc - price, InstanceManager.MyUserData.softCurrency);
        Assert.Equal("node_town", Session.Instance.NodeSkuToJump);
        Func<string> hp = () => ServerUser()["ships"][0]["hp"].ToString();
        Assert.True(GameRun.TickUntil(() => hp() == ship.GetMaxHP().ToString(), 5000), "the server holds hp " + hp());
    }

    // The map-and-missions prefab (a placeholder carrying its script); its log's mission rows carry their view, as the prefab's do.
    static WorldMapAndMissionsController OpenMapAndMissions(MissionData _md)
    {
        GameObject root = new GameObject("UIRoot");
        root.AddComponent<UIRoot>();
        GameObject ob = NGUITools.AddChild(root, Resources.Load("WorldMapAndMissionsController") as GameObject);
        WorldMapAndMissionsController c = ob.GetComponent<WorldMapAndMissionsController>();
        MissionsLog log = c.factory.missionsLog;
        log.mainMissionInfoPrefab.AddComponent<MissionInfoInLogView>();
        log.sideMissionInfoPrefab.AddComponent<MissionInfoInLogView>();
        c.factory.Setup();
        c.Setup("sector_1", _md, WorldMapAndMissionsController.EMode.WorldMapAndNavigation, false);
        c.Open();
        return c;
    }

    [Fact]
    public void MissionLogListsTheMissionsAndRunsAnAccumulativeOne()
    {
        MissionData md = Land(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern).Find(m => m.IsAccumulative);
        Call(tavern, "PickCandidateSideMission", candidate);
        Mission accum = md.GetSideMissionByServerId(md.GetSideMissionServerIds()[0]);
        WorldMapAndMissionsController map = OpenMapAndMissions(md);
        MissionsLog log = map.factory.GetMissionsLog();
        Assert.NotNull(log.GetMissionInfoViewByIndex(1));
        Assert.Equal(Mission.EState.Running, accum.State);
        Assert.True(GameRun.TickUntil(() => ServerMissions().Contains("RUNNING"), 5000));
    }

    [Fact]
    public void ChapterInfoShowsTheRunningMissionAndTheChaptersProgress()
    {
        MissionData md = Land(false);
        Mission main = md.GetMainMission();
        md.AcceptMainMission(main.Id, false);
        md.MarkMissionAsPresented(main);
        md.CompleteMission(main.Id);
        ChapterInfoView chapter = OpenMapAndMissions(md).factory.GetMissionsLog().chapterInfoView;
        Assert.Equal("Chapter 1 - Mission 2", chapter.title.text);
        Assert.Equal("Reach the city and fight the pirates.", chapter.subTitle.text);
        Assert.Equal("33/100", chapter.progressionRoot.transform.FindChild("number").GetComponent<UILabel>().text);
    }

    [Fact]
    public void TavernTablePointerShowsTheCandidatesDifficultyUntilPicked()
    {
        Land(false);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern)[0];
        MissionPointerView pointer = Field<TableButton[]>(tavern, "tableButtons")[0].button;
        Assert.Equal(candidate.DifficultyColor, pointer.difficultyIcon.color);
        Assert.False(pointer.mainMissionIcon.gameObject.activeSelf);
        Assert.True(pointer.IsEnabled);
        Call(tavern, "PickCandidateSideMission", candidate);
        Assert.False(pointer.IsEnabled);
    }

    [Fact]
    public void WreckedShipIsNotReadyToFightAndIsSentToTheHangar()
    {
        Land(false);
        EnterCity();
        ShipData ship = InstanceManager.MyUserData.currentShip;
        ship.SetHP(1, true);
        long sc = InstanceManager.MyUserData.softCurrency;
        Call(UnityEngine.Object.FindObjectOfType<CityUI>(), "OpenMap");
        EventManager.Instance.DispatchEvent(new WorldMapGoToNode { nodeSku = "node_town" });
        PopupRepairShip popup = null;
        Assert.True(GameRun.TickUntil(() => (popup = UnityEngine.Object.FindObjectOfType<PopupRepairShip>()) != null, 100), "no repair prompt");
        Assert.False(InstanceManager.FlowManager.IsInHangar);
        popup.OnNoClicked();
        Assert.True(InstanceManager.FlowManager.IsInHangar);
        Assert.Null(Session.Instance.NodeSkuToJump);
        Assert.Equal(1, ship.currentHP);
        Assert.False(ship.repairingPaused);
        Assert.Equal(sc, InstanceManager.MyUserData.softCurrency);
    }
}
