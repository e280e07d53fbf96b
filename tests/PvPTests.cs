using UnityEngine;
using Xunit;
using static SocialTests;

// The PvP arena: from the city's arena button to the battle scene over the real-time socket, its results and back.
public class PvPTests
{
    [Fact]
    public void ArenaFightRunsThePvPBattleSceneOverTheSocketToItsResultsAndBack()
    {
        Land(true);
        RankingsPopup arena = OpenArena();
        for (int battle = 1; battle <= 2; battle++)
        {
            arena.OnFightBtn();
            ArenaVSPopup vs = null;
            Assert.True(GameRun.TickUntil(() => (vs = InstanceManager.PopupManager.GetLastPopup() as ArenaVSPopup) != null, 100), "no VS popup");
            Assert.Equal(ArenaVSPopup.EMode.SEARCHING, vs.mode);
            // The matchmaking's socket on 127.0.0.1 names the bot, flying a copy of the player's ship.
            Assert.True(GameRun.TickUntil(() => Host.ActiveScene == "PvPLoading", 5000), "the match was not found");
            Assert.Equal(InstanceManager.MyUserData.currentShip.sku, InstanceManager.PvPFlowManager.enemyPlayerConfig.ship.sku);
            PvPFightManager fight = null;
            Assert.True(GameRun.TickUntil(() => (fight = Object.FindObjectOfType<PvPFightManager>()) != null && fight.state == PvPFightManager.EFightState.FIGHT, 3000), "no fight, state " + fight?.state);
            // The player retreats through the battle HUD's button and the confirmation's yes: END_BATTLE goes over the socket.
            fight.GetHud().OnRetreatBtnClicked();
            PopupMessage confirm = null;
            Assert.True(GameRun.TickUntil(() => (confirm = Object.FindObjectOfType<PopupMessage>()) != null, 100), "no retreat confirmation");
            HangarTests.Click(confirm, "OnYes");
            PopupPvPBattleResults results = null;
            Assert.True(GameRun.TickUntil(() => (results = Object.FindObjectOfType<PopupPvPBattleResults>()) != null, 3000), "no results, state " + fight.state);
            Assert.False(RealTimeNetwork.Instance.IsConnected());
            // The results show the league score the server keeps, and the elo it sent is the player's.
            long points;
            Server.League(Server.GetPlayer(InstanceManager.RequestNetwork.uid), out points);
            Assert.Equal(points.ToString(), results.player1.score.text);
            Assert.Equal((long)Server.GetPlayer(InstanceManager.RequestNetwork.uid).User["elo"], InstanceManager.MyUserData.elo);
            // Tapped through, the results close: the player is back in the city, where the game opens the arena again, after the first battle on the league joined.
            Assert.True(GameRun.TickUntil(() => { if (results != null && results.gameObject.activeInHierarchy) results.OnTap(); return Object.FindObjectOfType<CityUI>() != null && GameRun.Landed && InstanceManager.PopupManager.GetLastPopup() is RankingsPopup; }, 3000), "not back in the city's arena");
            Assert.Equal(UserData.EFlowSite.SETTLEMENT, InstanceManager.MyUserData.GetFlowSite());
            arena = (RankingsPopup)InstanceManager.PopupManager.GetLastPopup();
            PopupLeagues page = null;
            if (battle == 1) Assert.True(GameRun.TickUntil(() => (page = arena.leaguesBody.GetComponentInChildren<PopupLeagues>()) != null && page.promotionUpTitleLabel.Tid == "TID_PVP_LEAGUE_JOINED_NAME" && page.promotionUpTitleLabel.alpha == 1, 300), "the league joined is not shown");
        }
        Assert.Equal(2, (long)Server.GetPlayer(InstanceManager.RequestNetwork.uid).User["totalLosses"]);
    }

    [Fact]
    public void OfflineArenaFightMeetsTheFakeEnemy()
    {
        Land(false);
        OpenArena().OnFightBtn();
        PvPFlowManager pvp = InstanceManager.PvPFlowManager;
        Assert.True(GameRun.TickUntil(() => Host.ActiveScene == "PvPLoading", 2000), "no PvP loading, state " + pvp.State);
        Assert.Equal(PvPFlowManager.PvPFlowState.ENEMY_FOUND, pvp.State);
        Assert.Equal(ShipData.GetShipDataBySku(InstanceManager.FlowManager.GetPvPFakeEnemySku()).sku, pvp.enemyPlayerConfig.ship.sku);
        Assert.False(RealTimeNetwork.Instance.IsConnected());
    }
}
