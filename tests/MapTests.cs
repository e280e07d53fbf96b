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

    // What the server stand-in holds of the player's missions.
    static string ServerMissions()
    {
        server::GameServer s = (server::GameServer)typeof(GameRun).GetField("gameServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        return s.GetPlayer(InstanceManager.RequestNetwork.uid).User["missions"].ToJsonString();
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
        Assert.Equal(33, RulesManager.Instance.GetChapterProgressForMissionSku("mission_main_001", true));
        GameRun.TickUntil(() => ServerMissions().Contains("mission_main_002"), 100);
        Assert.Contains("\"lastCompletedMainMissionSku\":\"mission_main_001\"", ServerMissions());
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
        GameRun.TickUntil(() => ServerMissions().Contains("mission_side_002"), 100);
        long reward = running.GetSuccessRewardTransaction().GetOriginalSoftCurrency();
        md.MarkMissionAsPresented(running);
        md.CompleteMission(running.Id);
        Assert.Equal(0, md.GetSideMissionsRunningAmount());
        Assert.Equal(sc + reward, InstanceManager.MyUserData.softCurrency);
        GameRun.TickUntil(() => !ServerMissions().Contains("mission_side_002"), 100);
        Assert.DoesNotContain("mission_side_002", ServerMissions());
    }

    [Fact]
    public void CancelledSideMissionIsOfferedAgain()
    {
        MissionData md = Land(true);
        TavernUI tavern;
        Mission candidate = TavernCandidates(out tavern)[0];
        Call(tavern, "PickCandidateSideMission", candidate);
        Assert.True(candidate.IsActive());
        GameRun.TickUntil(() => ServerMissions().Contains(candidate.Sku), 100);
        Call(tavern, "CancelRunningSideMission", 0);
        Assert.Equal(0, md.GetSideMissionsRunningAmount());
        Assert.True(candidate.CanBeAccepted());
        GameRun.TickUntil(() => !ServerMissions().Contains(candidate.Sku), 100);
        Assert.DoesNotContain(candidate.Sku, ServerMissions());
    }
}
