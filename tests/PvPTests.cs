extern alias server;
using System.Reflection;
using UnityEngine;
using Xunit;
using static SocialTests;

// The PvP arena: from the arena's fight button to the battle scene over the real-time socket and its results.
public class PvPTests
{
    // The arena's rankings popup as its prefab holds it: the tabs' looks, the leagues page (copied from SocialTests).
    static RankingsPopup OpenArena()
    {
        RankingsPopup rp = ((GameObject)Resources.Load("Prefabs/Popups/RankingsPopup")).GetComponent<RankingsPopup>();
        foreach (GameObject tab in new[] { rp.topPlayerTab, rp.friendsTab, rp.leaguesTab, rp.factionsWarTab })
        {
            UITabBehavior look = tab.AddComponent<UITabBehavior>();
            look.backSettings.target = look.textSettings.target = tab;
        }
        Holds<PopupLeagues>(rp.leaguesBody.popupLeaguesPrefab);
        PopupLeagues page = rp.leaguesBody.popupLeaguesPrefab.GetComponent<PopupLeagues>();
        Holds<LeagueWidgetInfo>(page.leaguesInfoWidgetPrefab);
        Holds<LeaguesLineWidget>(page.rankingLineGO);
        page.transform.parent = null;
        foreach (GameObject icon in new[] { page.league001Prefab, page.league002Prefab, page.league003Prefab })
            for (int i = 0; i < 3; i++) new GameObject("Sprite" + i, typeof(UISprite)).transform.parent = icon.transform;
        InstanceManager.FlowManager.GetFlowSceneController().PvP_OnArenaBtn();
        Assert.True(GameRun.TickUntil(() => InstanceManager.PopupManager.GetLastPopup() is RankingsPopup, 5000), "the arena popup did not open");
        GameRun.TickUntil(() => false, 10);
        return (RankingsPopup)InstanceManager.PopupManager.GetLastPopup();
    }

    [Fact]
    public void ArenaFightRunsThePvPBattleSceneOverTheSocketToItsResults()
    {
        Land(true);
        OpenArena().OnFightBtn();
        Assert.True(GameRun.TickUntil(() => InstanceManager.PopupManager.GetLastPopup() is ArenaVSPopup, 100), "no VS popup");
        Assert.True(GameRun.TickUntil(() => Host.ActiveScene == "PvPLoading", 5000), "the match was not found");
        PvPFlowManager pvp = InstanceManager.PvPFlowManager;
        Assert.True(GameRun.TickUntil(() => Object.FindObjectOfType<PvPFightManager>() != null, 2000), "no battle scene, state " + pvp.State);
        PvPFightManager fight = Object.FindObjectOfType<PvPFightManager>();
        Assert.True(GameRun.TickUntil(() => fight.state == PvPFightManager.EFightState.FIGHT, 3000), "no fight, state " + fight.state);
        // The player retreats through the battle HUD's button and the confirmation's yes: END_BATTLE goes over the socket.
        fight.GetHud().OnRetreatBtnClicked();
        PopupMessage confirm = null;
        Assert.True(GameRun.TickUntil(() => (confirm = Object.FindObjectOfType<PopupMessage>()) != null, 100), "no retreat confirmation");
        typeof(PopupMessage).GetMethod("OnYes", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(confirm, new object[0]);
        PopupPvPBattleResults results = null;
        Assert.True(GameRun.TickUntil(() => (results = Object.FindObjectOfType<PopupPvPBattleResults>()) != null, 3000), "no results, state " + fight.state);
        Assert.Equal(PvPFightManager.EFightState.END, fight.state);
        Assert.False(RealTimeNetwork.Instance.IsConnected());
        // The bot wins a retreat: the league score falls by the server's step, in UserData as on the server.
        Assert.Equal(980, InstanceManager.MyUserData.elo);
        Assert.Equal(980, (long)Server.GetPlayer(InstanceManager.RequestNetwork.uid).User["elo"]);
        Assert.Equal(1, (long)Server.GetPlayer(InstanceManager.RequestNetwork.uid).User["totalLosses"]);
    }
}
