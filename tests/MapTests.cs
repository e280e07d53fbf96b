using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// World map, travel, missions, tavern and city.
public class MapTests
{
    /// <summary>
    /// Covers instance fields of any visibility but not static ones, which Field would not find.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    static T Field<T>(object _obj, string _name)
    {
        // GetField returns null for a name not declared on the runtime type, and the cast throws
        // when T is not the field's type, so a renamed field fails here rather than reading a
        // default.
        return (T)_obj.GetType().GetField(_name, Any).GetValue(_obj);
    }

    static MissionData Land(bool _online)
    {
        GameRun.Land(_online);
        return InstanceManager.MyUserData.missionData;
    }

    static string ServerMissions()
    {
        // The server's user state is read under Server.Sync, so the JSON is taken while nothing
        // else holding that lock changes it.
        lock (GameRun.Server.Sync) return GameRun.ServerPlayer.User["missions"].ToJsonString();
    }

    [Fact]
    public void MainMissionIsAcceptedRunAndCompleted()
    {
        // A new player lands in the town's tavern, where the first main mission starts: the captain offers it, the player says yes.
        MissionData md = Land(true);
        Mission main = md.GetMainMission();
        Assert.Equal("mission_mm01", main.Sku);
        Assert.True(md.NeedsMainMissionToBeOffered());
        TakeTheMainMission(md);
        Assert.Equal(Mission.EState.Accepted, main.State);
        // The map presents it and it runs; the ship sails on it to the city, wins its battle and docks there: the mission is completed.
        SailFromTheTavern("node_city");
        Assert.Equal(Mission.EState.Running, main.State);
        // On the way the captain presents the mission's battle; the player answers it and the tutorial funnel moves past that step.
        Assert.Equal("To battle!", AnswerTheBattlesPresentation());
        // The funnel moves on only after the battle's speech is answered.
        Assert.True(GameRun.TickUntil(() => InstanceManager.MetricsManager.tutorialFunnel.GetWaittingForStep() == "01.04_select_room", 300), "the funnel waits at " + InstanceManager.MetricsManager.tutorialFunnel.GetWaittingForStep());
        long sc = WinAndDockInTheCity();
        Assert.True(GameRun.TickUntil(() => md.HasMainMissionBeenCompleted("mission_mm01"), 600), "the mission was not completed");
        // The 100 is the first main mission's success reward. The plunder is already inside sc,
        // since sc was read just before docking.
        Assert.Equal(sc + 100, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => UISceneController.Instance.GetTopUI().softCurrencyLabel.text == (sc + 100).ToString(), 300), "the top bar shows " + UISceneController.Instance.GetTopUI().softCurrencyLabel.text);
        Assert.Equal("mission_mm02", md.GetMainMission().Sku);
        // After the first of the chapter's main missions the progress is 33, against 100 once the
        // chapter's last one, mission_mm03, is done.
        Assert.Equal(33, md.GetProgressInCurrentChapter(false));
        // Waits for both the next mission and the last completed one to reach the server. The
        // result is ignored, and the assertion below shows the JSON if it is missing.
        GameRun.TickUntil(() => ServerMissions().Contains("mission_mm02") && ServerMissions().Contains("lastCompleted"), 5000);
        Assert.Contains("\"lastCompletedMainMissionSku\":\"mission_mm01\"", ServerMissions());
        Assert.True(GameRun.TickUntil(() => (long)GameRun.ServerPlayer.User["softCurrency"] == sc + 100, 300), "the server holds " + GameRun.ServerPlayer.User["softCurrency"]);
        // The captain leads the player to the city's tavern, then offers the next main mission there: the player says yes; the tavern's map button is on.
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachTavern, 300), "no tavern tutorial");
        // The tavern button is tapped inside the speech helper, so the options the tavern tutorial
        // shows are collected from it.
        HangarTests.Click(MiscTests.ShowSpeechOptions(() => HangarTests.Click(UnityEngine.Object.FindObjectOfType<CityUI>(), "OnTavernBtn"), 1)[0], "OnSelect");
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachTavern), 300), "the tutorial did not end");
        TakeTheMainMission(md);
        Assert.True(UnityEngine.Object.FindObjectOfType<TavernUI>().runningLogBtn.IsEnabled, "the tavern's map button is off");
        // Back in the city, the captain teaches the shop: it opens on the packs, the tutorial showing the free one.
        HangarTests.Click(UnityEngine.Object.FindObjectOfType<TavernUI>(), "OnExitBtn", (GameObject)null);
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachShop, 600), "no shop tutorial");
        ShopUI shop = EconomyTests.OpenShop();
        Assert.True(GameRun.TickUntil(() => UISceneController.Instance.IsTutorialCurtainOn, 300), "the tutorial shows no pack");
        // The tutorial funnel has followed chapter 2 so far: the loading of the city where the ship docked, then the captain's speech.
        TutorialFunnel funnel = InstanceManager.MetricsManager.tutorialFunnel;
        Assert.Equal("02.03_click_equip", funnel.GetWaittingForStep());
        TakeTheShopTutorialsPack(shop);
        CityUI city = FollowTheArenaTutorial();
        // The captain teaches editing the ship (the funnel's equip, drag, install and back to the city), then upgrading it (its speech).
        NewHangarUI hangar = HangarTests.FollowTheEditAndUpgradeTutorials(city);
        Assert.Equal("02.08_click_map", funnel.GetWaittingForStep());
        // Back in the city, which shows the day's daily missions in the inbox, the player opens the map and sails on main 002 to the hangar:
        // the map's loading moves the funnel on to chapter 3, and the captain presents the trip's battle.
        Assert.True(GameRun.TickUntil(() => hangar.backToCityBtn.IsEnabled, 600), "no back button");
        HangarTests.Click(hangar, "OnBackFronHangarBtn");
        city.OnBackFronHangarBtn();
        PopupInbox inbox = null;
        Assert.True(GameRun.TickUntil(() => (inbox = InstanceManager.PopupManager.GetLastPopup() as PopupInbox) != null, 600), "the daily missions are not shown");
        inbox.OnCloseButton();
        Assert.True(GameRun.TickUntil(() => city.mapButton.IsEnabled && InstanceManager.PopupManager.GetLastPopup() == null, 600), "no map button");
        // Zero replaces the clock-based seed and must be set before the map button is tapped, so
        // the jump's events are the same on every run.
        typeof(RequestNetwork).GetField("randomSeed", Any).SetValue(InstanceManager.RequestNetwork, 0);
        HangarTests.Click(city, "OnMapBtn");
        SailTo(OpenedMap(), "node_hangar");
        Assert.True(GameRun.TickUntil(() => funnel.GetWaittingForStep() == "03.03_click_speech_battle_2", 600), "the funnel waits at " + funnel.GetWaittingForStep());
        Assert.Equal("To battle!", AnswerTheBattlesPresentation());
        Assert.True(GameRun.TickUntil(() => funnel.GetWaittingForStep() == "03.04_select_laser", 300), "the funnel waits at " + funnel.GetWaittingForStep());
        // The server keeps the funnel's place, which the next start reads.
        Assert.True(GameRun.TickUntil(() => GameRun.ServerPlayer.Flags["default"]?["tutorialFunnelCurrentStep"]?.ToString() == "22", 3000), "the server holds step " + GameRun.ServerPlayer.Flags["default"]?["tutorialFunnelCurrentStep"]);
        // Each step passed was reported in the game's metrics, which the server kept as sent.
        List<string> steps = null;
        // Each stored metric is parsed as JSON, and only tutorial_step events are kept, as their
        // step names. The wait's result is ignored; the loop below reports any missing step from
        // the last snapshot.
        GameRun.TickUntil(() => (steps = GameRun.Server.Metrics.ConvertAll(m => System.Text.Json.Nodes.JsonNode.Parse(m)).FindAll(e => e["event"].ToString() == "tutorial_step").ConvertAll(e => e["params"]["step"].ToString())).Contains("03.03_click_speech_battle_2"), 600);
        foreach (string step in new[] { "01.03_click_speech_battle1", "02.01_loading", "02.03_click_equip", "02.08_click_map", "03.01_loading", "03.03_click_speech_battle_2" })
            Assert.Contains(step, steps);
        // A fresh start reads the funnel's place back from the server, so it resumes at the step
        // it had reached.
        GameRun.LandAgain(true);
        Assert.Equal("03.04_select_laser", InstanceManager.MetricsManager.tutorialFunnel.GetWaittingForStep());
    }

    // The player taps the free pack the shop tutorial shows and says yes, swipes the pack open and closes its rooms; the captain then asks
    // to send notifications: yes.
    static void TakeTheShopTutorialsPack(ShopUI _shop)
    {
        // Only a visible box holding the free pack's definition is picked, and boxes without a
        // definition are skipped before Get is called. With no such box, box is null and the next
        // line throws.
        ShopBox box = Array.Find(UnityEngine.Object.FindObjectsOfType<ShopBox>(), b => b.gameObject.activeInHierarchy && b.Definition != null && b.Definition.Get("sku") == "item_pack_free");
        HangarTests.Click(_shop, "OnClickBuyButton", box.gameObject);
        HangarTests.Confirm();
        PopupOpenPack open = EconomyTests.Popup<PopupOpenPack>();
        HangarTests.Frames(60);
        open.OnBackPressed(); // the swipe opens the box
        open.OnBackPressed(); // then the box bursts and shows its rooms
        HangarTests.Click(EconomyTests.Popup<PopupRewardsPack>(), "OnClosePopup");
        HangarTests.Click(MiscTests.ShowSpeechOptions(() => { })[0], "OnSelect");
    }

    // The captain points at the city's arena, presents its rules and points at its fight button; the player wins the fight, takes its
    // plunder and, back in the city's arena, answers the captain's congratulations and closes the arena. The city.
    static CityUI FollowTheArenaTutorial()
    {
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachArena, 600), "no arena tutorial");
        RankingsPopup arena = SocialTests.OpenArena();
        HangarTests.Click(MiscTests.ShowSpeechOptions(() => { }, 1)[0], "OnSelect");
        // The null-conditionals give null while the leagues or the button are not built yet, and
        // == true counts that as off.
        Assert.True(GameRun.TickUntil(() => arena.leaguesBody.GetComponentInChildren<PopupLeagues>()?.GetFightButton()?.isEnabled == true, 300), "the fight button is off");
        PvPTests.TapFight(arena);
        string log;
        BattleTests.FightToTheEnd(true, out log);
        PopupPvPBattleResults results = null;
        Assert.True(GameRun.TickUntil(() => (results = UnityEngine.Object.FindObjectOfType<PopupPvPBattleResults>()) != null, 3000), "no results");
        // The results are tapped only while shown. Unity's == null turns true once the popup
        // object is destroyed, which ends the wait.
        Assert.True(GameRun.TickUntil(() => { if (results.gameObject.activeInHierarchy) results.OnTap(); return results == null; }, 300), "the results did not close");
        BattleTests.TakeThePlunder();
        HangarTests.Click(MiscTests.ShowSpeechOptions(() => { }, 1)[0], "OnSelect");
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachArena) && InstanceManager.PopupManager.GetLastPopup() is RankingsPopup, 600), "the tutorial did not end");
        ((RankingsPopup)InstanceManager.PopupManager.GetLastPopup()).OnCloseBtn();
        Assert.True(GameRun.TickUntil(() => InstanceManager.PopupManager.GetLastPopup() == null, 300), "the arena did not close");
        return UnityEngine.Object.FindObjectOfType<CityUI>();
    }

    [Fact]
    public void TheBossMissionsLastJumpBringsTheBoss()
    {
        // A returning player, docked in the city after the first main mission, takes the second there and sails on it to its destination.
        HangarTests.ReturningPlayer(false, null, new[] { "TeachTavern", "TeachShop", "TeachArena", "EditShip", "UpgradeShip", "BattleEnergyAndShoot", "BattleSpecialRoom", "BattleRandomSpecialRoom", "BattleSpecialStrike" }, (user, flags) =>
        {
            // mission_mm01 is completed and mission_mm02 unlocked but not yet accepted, so the
            // captain offers it on landing.
            user["missions"] = System.Text.Json.Nodes.JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_mm01\",\"mainMission\":{\"sku\":\"mission_mm02\",\"state\":\"UNLOCKED\"}}");
            // The ship starts docked at the city's node.
            flags["worldMap"] = new System.Text.Json.Nodes.JsonObject { ["node"] = "node_city" };
        });
        TakeTheMainMission(InstanceManager.MyUserData.missionData);
        CityUI city = UnityEngine.Object.FindObjectOfType<CityUI>();
        Assert.True(GameRun.TickUntil(() => city.mapButton.IsEnabled && UISceneController.Instance.GetFlowTaskIsEnabled(), 600), "no map button");
        typeof(RequestNetwork).GetField("randomSeed", Any).SetValue(InstanceManager.RequestNetwork, 0);
        HangarTests.Click(city, "OnMapBtn");
        SailTo(OpenedMap(), "node_hangar");
        // The last jump's battle: the mission's boss comes.
        PvPFightManager fight = null;
        // The enemy is checked in WAIT_START, before the fight starts, once its ship is set in the
        // session.
        Assert.True(GameRun.TickUntil(() => (fight = UnityEngine.Object.FindObjectOfType<PvPFightManager>()) != null && fight.state == PvPFightManager.EFightState.WAIT_START, 300), "the enemy did not come");
        Assert.Equal("enemy_boss_001", Session.Instance.ShipSku);
        Assert.Equal("To battle!", AnswerTheBattlesPresentation()); // the captain presents the boss's battle
    }

    [Fact]
    public void TheChaptersLastMainMissionCompletedShowsTheChapterDone()
    {
        // A returning player, docked in the city with the chapter's last main mission taken, sails on it to the town, wins its battle and docks.
        CityUI city = HangarTests.LandInTheCity(_online: false, _tutorials: new[] { "BattleEnergyAndShoot", "BattleSpecialRoom", "BattleRandomSpecialRoom", "BattleSpecialStrike", "ExtraPlunder" },
            _state: (user, flags) => user["missions"] = System.Text.Json.Nodes.JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_mm02\",\"mainMission\":{\"sku\":\"mission_mm03\",\"state\":\"ACCEPTED\"}}"));
        typeof(RequestNetwork).GetField("randomSeed", Any).SetValue(InstanceManager.RequestNetwork, 0);
        HangarTests.Click(city, "OnMapBtn");
        SailTo(OpenedMap(), "node_town");
        AnswerTheBattlesPresentation();
        string log;
        BattleTests.FightToTheEnd(true, out log);
        BattleTests.TakeThePlunder();
        WorldMapAndMissionsController map = ArrivedAt("node_town");
        // The Dock button is expected within 100 ticks of arrival.
        Assert.True(GameRun.TickUntil(() => map.btnDock.gameObject.activeInHierarchy, 100), "no Dock button");
        HangarTests.Click(map, "DockInNode");
        TapTheReward();
        // The missions log opened from the town's tavern shows the chapter done.
        ChapterInfoView chapter = OpenMapFromTheTavern().factory.GetMissionsLog().chapterInfoView;
        Assert.Equal("The first sands", chapter.title.text);
        // The chapter's progress is the label named number under its progression root.
        Assert.Equal("100/100", chapter.progressionRoot.transform.FindChild("number").GetComponent<UILabel>().text);
    }

    // The ship, sailing to the city, wins the battle on the way, takes its plunder, arrives and docks there, where the captain tells the
    // mission's success and the player taps its reward; the soft currency held on docking.
    static long WinAndDockInTheCity()
    {
        string log;
        BattleTests.FightToTheEnd(true, out log);
        BattleTests.TakeThePlunder();
        WorldMapAndMissionsController map = ArrivedAt("node_city");
        // The soft currency is read after the plunder is taken but before docking, so a caller
        // comparing against it afterwards sees only the mission's reward. For example, the main
        // mission expects exactly sc + 100.
        long sc = InstanceManager.MyUserData.softCurrency;
        Dock(map);
        TapTheReward();
        return sc;
    }

    // On a main mission's battle jump the captain presents the battle; the player answers it. The answer's text.
    internal static string AnswerTheBattlesPresentation()
    {
        SpeechBodyOptionView option = MiscTests.ShowSpeechOptions(() => { }, 1)[0];
        string text = option.label.text;
        HangarTests.Click(option, "OnSelect");
        return text;
    }

    // The captain's speech shows a reward; once it has slid in, the player taps it.
    internal static void TapTheReward()
    {
        SpeechBodyRewardView body = null;
        Assert.True(GameRun.TickUntil(() => (body = UnityEngine.Object.FindObjectOfType<SpeechBodyRewardView>()) != null, 600), "no reward shown");
        // The tap waits 120 ticks after the reward appears, giving its slide-in time to end.
        Host.Tick(120);
        body.OnTap();
    }

    // The captain offers the main mission where it starts (a new player's: in the town's tavern, at landing); the player says yes.
    internal static void TakeTheMainMission(MissionData _md)
    {
        HangarTests.Click(MiscTests.ShowSpeechOptions(() => { }, 1)[0], "OnSelect");
        Assert.True(GameRun.TickUntil(() => _md.GetMainMission().HasBeenAccepted(), 600), "the main mission was not taken");
    }

    // A new player lands in the town's tavern and takes the main mission the captain offers there.
    internal static MissionData LandAndTakeTheMainMission(bool _online)
    {
        MissionData md = Land(_online);
        TakeTheMainMission(md);
        return md;
    }

    [Fact]
    public void SideMissionWhoseRequirementIsNotMetIsNotOffered()
    {
        LandAndTakeTheMainMission(false);
        TavernUI tavern;
        // mission_side_map is left out of the candidates until the first main mission is
        // completed.
        Assert.DoesNotContain(TavernCandidates(out tavern), m => m.Sku == "mission_side_map");
        FirstMainMissionCompleted();
        Assert.Contains(TavernCandidates(out tavern), m => m.Sku == "mission_side_map");
    }

    // The player, whose first main mission the server (offline: the game's offline network) keeps completed, starts again.
    static void FirstMainMissionCompleted(bool _online = false)
    {
        // The state is changed on the server first and only then read by the new start, so the
        // game loads with the first main mission completed.
        GameRun.ChangeState(_online, (user, flags) => user["missions"] = System.Text.Json.Nodes.JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_mm01\",\"mainMission\":{\"sku\":\"mission_mm02\",\"state\":\"UNLOCKED\"}}"));
        GameRun.LandAgain(_online);
    }

    internal static List<Mission> TavernCandidates(out TavernUI _tavern)
    {
        TavernUI tavern = UnityEngine.Object.FindObjectOfType<TavernUI>();
        // Waits until the tavern has built its candidate list, then returns that same list.
        Assert.True(GameRun.TickUntil(() => Field<List<Mission>>(tavern, "candidateSideMissions") != null, 500));
        _tavern = tavern;
        return Field<List<Mission>>(tavern, "candidateSideMissions");
    }

    // The pointer on the candidate's table.
    internal static MissionPointerView Pointer(TavernUI _tavern, Mission _candidate)
    {
        // Tables line up with the candidate list by index, so candidate i sits on table i. A
        // mission that is not a candidate gives IndexOf -1 and the indexing throws.
        return Field<TableButton[]>(_tavern, "tableButtons")[Field<List<Mission>>(_tavern, "candidateSideMissions").IndexOf(_candidate)].button;
    }

    // The player taps the candidate's table and says yes to the offer the captain presents.
    static void TakeTheOffer(TavernUI _tavern, Mission _candidate)
    {
        MissionPointerView pointer = Pointer(_tavern, _candidate);
        // Only an enabled table can be tapped. Once its mission is taken the table turns off.
        Assert.True(pointer.IsEnabled);
        SpeechBodyOptionView[] options = MiscTests.ShowSpeechOptions(() => HangarTests.Click(pointer, "OnClicked"));
        HangarTests.Click(options[0], "OnSelect");
        Assert.True(GameRun.TickUntil(() => _candidate.IsActive(), 600), "the mission was not taken");
    }

    [Fact]
    public void TavernSideMissionIsPickedRunAndCompleted()
    {
        // A player who has completed the first main mission starts again in the town's tavern and takes a side mission there.
        Land(true);
        // A game must be landed before its server state can be changed and reloaded.
        FirstMainMissionCompleted(true);
        MissionData md = InstanceManager.MyUserData.missionData;
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern).Find(m => m.Sku == "mission_side_002");
        MissionPointerView pointer = Pointer(tavern, candidate);
        Assert.Equal(candidate.DifficultyColor, pointer.difficultyIcon.color);
        TakeTheOffer(tavern, candidate);
        Assert.False(pointer.IsEnabled);
        Assert.Equal(1, md.GetSideMissionsRunningAmount());
        Mission running = md.GetSideMissionByServerId(md.GetSideMissionServerIds()[0]);
        Assert.Equal("mission_side_002", running.Sku);
        Assert.Equal("node_city", running.NodeDestinationSku);
        GameRun.TickUntil(() => ServerMissions().Contains("mission_side_002"), 5000);
        // The reward is read while the mission is still running, because it leaves the running
        // list once completed and the test needs the amount afterwards.
        long reward = running.GetSuccessRewardTransaction().GetOriginalSoftCurrency();
        // The map presents it and it runs; the ship sails to its destination, wins the battle on the way and docks there: it is completed.
        SailFromTheTavern("node_city");
        Assert.Equal(Mission.EState.Running, running.State);
        long sc = WinAndDockInTheCity();
        Assert.True(GameRun.TickUntil(() => md.GetSideMissionsRunningAmount() == 0, 600), "the mission was not completed");
        Assert.Equal(sc + reward, InstanceManager.MyUserData.softCurrency);
        GameRun.TickUntil(() => !ServerMissions().Contains("mission_side_002"), 5000);
        Assert.DoesNotContain("mission_side_002", ServerMissions());
        Assert.True(GameRun.TickUntil(() => (long)GameRun.ServerPlayer.User["softCurrency"] == sc + reward, 300), "the server holds " + GameRun.ServerPlayer.User["softCurrency"]);
    }

    [Fact]
    public void TavernTableTappedWithNoSideMissionSlotFreeTellsTheLimit()
    {
        // The server limits side missions by difficulty's wait: a player who has taken as many as the slots hold taps a third table.
        GameRun.Land(true, GameRun.ServedWith("config.json", "{\"useLimitSideMissions\":\"true\"}"));
        FirstMainMissionCompleted(true);
        TavernUI tavern;
        List<Mission> candidates = TavernCandidates(out tavern);
        TakeTheOffer(tavern, candidates[0]);
        TakeTheOffer(tavern, candidates[1]);
        MiscTests.ShowSpeechOptions(() => HangarTests.Click(Pointer(tavern, candidates[2]), "OnClicked"), 1);
        // Only the first 30 characters of the localized text are matched. A text shorter than 30
        // would make Substring throw.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<UILabel>(), l => l.text.Contains(Localization.Get("TID_SPEECH_SM_LIMIT").Substring(0, 30)));
        Assert.False(candidates[2].IsActive());
    }

    [Fact]
    public void CancelledSideMissionIsOfferedAgain()
    {
        MissionData md = LandAndTakeTheMainMission(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern)[0];
        TakeTheOffer(tavern, candidate);
        GameRun.TickUntil(() => ServerMissions().Contains(candidate.Sku), 5000);
        // In the missions log the player swipes the mission's row away, then taps its cross.
        long id = md.GetSideMissionByServerId(md.GetSideMissionServerIds()[0]).Id;
        OpenMapFromTheTavern();
        MissionInfoInLogView row = Array.Find(UnityEngine.Object.FindObjectsOfType<MissionInfoInLogView>(), r => Field<long>(r, "missionId") == id);
        SwipeLeft(row);
        // The row's state is private and compared through its name.
        Assert.True(GameRun.TickUntil(() => Field<object>(row, "_viewState").ToString() == "REMOVE_CONFIRMATION", 300), "the row shows no cross");
        HangarTests.Click(row, "CancelMission");
        // Cancelling takes the mission out of the running list at once, with no wait.
        Assert.Equal(0, md.GetSideMissionsRunningAmount());
        Assert.True(candidate.CanBeAccepted());
        GameRun.TickUntil(() => !ServerMissions().Contains(candidate.Sku), 5000);
        Assert.DoesNotContain(candidate.Sku, ServerMissions());
    }

    // A fast swipe to the left on a row, as NGUI tells it to the object under the finger: its drag starts, moves and ends, a frame apart.
    static void SwipeLeft(MonoBehaviour _row)
    {
        // Three hundred pixels to the left. NGUI reads the whole drag from
        // currentTouch.totalDelta, so it is set for the length of the swipe.
        Vector2 delta = new Vector2(-300f, 0f);
        UICamera.currentTouch.totalDelta = delta;
        HangarTests.Click(_row, "OnDragStart");
        HangarTests.Frames(1);
        HangarTests.Click(_row, "OnDrag", delta);
        HangarTests.Frames(1);
        HangarTests.Click(_row, "OnDragEnd");
        // Reset, so later touches do not start with this swipe's delta.
        UICamera.currentTouch.totalDelta = Vector2.zero;
    }

    // The tavern's map button (its running log's) opens the map and its missions log once the tavern shows its buttons.
    internal static WorldMapAndMissionsController OpenMapFromTheTavern()
    {
        TavernUI tavern = UnityEngine.Object.FindObjectOfType<TavernUI>();
        Assert.True(GameRun.TickUntil(() => tavern.runningLogBtn.IsEnabled && tavern.runningLogBtn.gameObject.activeInHierarchy, 300), "no map button");
        HangarTests.Click(tavern, "OnLogBtn", (GameObject)null);
        return OpenedMap();
    }

    // The map opens and presents the missions it has to present.
    static WorldMapAndMissionsController OpenedMap()
    {
        WorldMapAndMissionsController map = null;
        // The map counts as open only once it has finished presenting missions, so taps made after
        // this reach it.
        Assert.True(GameRun.TickUntil(() => (map = UnityEngine.Object.FindObjectOfType<WorldMapAndMissionsController>()) != null && map.IsOpen() && !Field<bool>(map, "isPresentingMissions"), 300), "the map did not open");
        return map;
    }

    static WorldMap2DNodeView NodeView(string _nodeSku)
    {
        // Gives null when no node view has that sku, which is how a node not shown to sail to is
        // detected.
        return Array.Find(UnityEngine.Object.FindObjectsOfType<WorldMap2DNodeView>(), v => v.GetNodeSku() == _nodeSku);
    }

    // The player taps a node of the map, then the Go button it shows.
    internal static void SailTo(WorldMapAndMissionsController _map, string _nodeSku)
    {
        GameObject node = NodeView(_nodeSku).nodeTypeSprite.gameObject;
        // The node's click delegate is called directly; if no listener is registered the null
        // delegate throws.
        UIEventListener.Get(node).onClick(node);
        // No wait here: the Go button is expected to be active as soon as the node is tapped.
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
        // The whole map's path lists every node, ends included, so three nodes make the two steps
        // checked next.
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
        // The false argument makes the search respect locked edges, so the outpost is unreachable.
        Assert.Empty(map.GetGraph().SearchPath("node_town", "node_outpost", false));
        FirstMainMissionCompleted();
        map = OpenMapFromTheTavern().factory.GetMapController("sector_1");
        Assert.True(map.CanSailBetweenNodes("node_city", "node_outpost"));
        // With the edge unlocked, the path town, city, outpost has 3 nodes. Before that, the same
        // search with false returned an empty list.
        Assert.Equal(3, map.GetGraph().SearchPath("node_town", "node_outpost", false).Count);
    }

    [Fact]
    public void JumpEventsComeFromTheMissionThenTheEdge()
    {
        MissionData md = Land(false);
        WorldMapManager wm = InstanceManager.WorldMapManager;
        // The city-outpost edge has no mission on it, so its event comes from the edge: a
        // low-power battle not flagged as the main mission's.
        WorldMapEvent ev = wm.CalculateJumpEvent("node_city", "node_outpost", true, false);
        Assert.Equal(WorldMapEventType.EType.Battle, ev.GetEventType().Type);
        Assert.Equal(RulesManager.EPower.Low, ev.Power);
        Assert.False(ev.WasGeneratedByMainMission());
        Mission main = md.GetMainMission();
        // The main mission must be both accepted and marked as presented before the town-city jump
        // takes its event from the mission, which here gives a mid-power battle.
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
        // Arrival needs both the ship's node and a cleared NodeSkuToJump, so a ship merely passing
        // through the node does not count.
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
        // The traveler must have moved more than 10 units along x between the scene's start and
        // arrival.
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
        return Dock(ArrivedAt("node_city"));
    }

    // The player taps the Dock button the map shows at the ship's node: the city.
    static CityUI Dock(WorldMapAndMissionsController _map)
    {
        Assert.True(GameRun.TickUntil(() => _map.btnDock.gameObject.activeInHierarchy, 100), "no Dock button");
        HangarTests.Click(_map, "DockInNode");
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
        Assert.True(GameRun.TickUntil(() => city.cityNameLabel.text == "Welcome Sand City", 100), "the welcome does not name the city: " + city.cityNameLabel.text);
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
        // No jump is set while the repair prompt is open.
        Assert.Null(Session.Instance.NodeSkuToJump);
        // The price is read before the repair, which brings the HP to its maximum.
        int price = ship.GetRepairPrice();
        popup.OnYesClicked();
        Assert.Equal(ship.GetMaxHP(), ship.currentHP);
        Assert.Equal(sc - price, InstanceManager.MyUserData.softCurrency);
        Assert.Equal("node_town", Session.Instance.NodeSkuToJump);
        Func<string> hp = () => GameRun.ServerPlayer.User["ships"][0]["hp"].ToString();
        // The server's HP is compared as text against the maximum.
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
        // Refusing changes neither the HP nor the soft currency, and the clock repair stays on.
        Assert.Equal(hp, ship.currentHP);
        Assert.False(ship.repairingPaused);
        Assert.Equal(sc, InstanceManager.MyUserData.softCurrency);
    }

    [Fact]
    public void MissionLogListsTheMissionsAndRunsAnAccumulativeOne()
    {
        MissionData md = LandAndTakeTheMainMission(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern).Find(m => m.IsAccumulative);
        TakeTheOffer(tavern, candidate);
        Mission accum = md.GetSideMissionByServerId(md.GetSideMissionServerIds()[0]);
        MissionsLog log = OpenMapFromTheTavern().factory.GetMissionsLog();
        Assert.True(log.IsOpen());
        // A row at index 1 means the log lists more than one mission.
        Assert.NotNull(log.GetMissionInfoViewByIndex(1));
        Assert.Equal(Mission.EState.Running, accum.State);
        // The running side mission reaches the server in its RUNNING state.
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
