using UnityEngine;
using Xunit;
using static GameRun;
using static SocialTests;

// The PvP arena: from the city's arena button to the battle scene over the real-time socket, its results and back.
public class PvPTests
{
    // The player taps the fight button of the arena's leagues page; a league-joined screen is tapped away to the page that holds it.
    internal static void TapFight(RankingsPopup _arena)
    {
        PopupLeagues page = null;
        // The lambda assigns page, so it holds the last component found once the wait ends. Either
        // the league-joined screen or the fight button ends the wait.
        Assert.True(GameRun.TickUntil(() => (page = _arena.leaguesBody.GetComponentInChildren<PopupLeagues>()) != null && (page.mainPromotionUpGO.activeSelf || page.GetFightButton() != null), 3000), "no leagues page");
        // The league-joined screen covers the fight button until it is tapped away.
        if (page.mainPromotionUpGO.activeSelf) HangarTests.Click(page, "OnPromotionUpTapScreen");
        // The page gets 30 frames to switch from the league-joined screen back to its fight
        // button.
        HangarTests.Frames(30);
        // The button must exist, be shown and be enabled, or the tap below does nothing.
        Assert.True(page.GetFightButton() != null && page.GetFightButton().gameObject.activeInHierarchy && page.GetFightButton().isEnabled, "no fight button on");
        HangarTests.Click(page, "OnFightButton");
    }

    // The player taps fight in the arena: the VS popup searches, the socket names the bot flying a copy of the player's ship, the battle scene
    // fights; the player retreats through the HUD's button and the confirmation's yes (END_BATTLE goes over the socket). The results, once
    // _shown has looked at them, are tapped through.
    internal static void RetreatedFight(RankingsPopup _arena, System.Action<PopupPvPBattleResults> _shown = null)
    {
        TapFight(_arena);
        ArenaVSPopup vs = null;
        Assert.True(GameRun.TickUntil(() => (vs = InstanceManager.PopupManager.GetLastPopup() as ArenaVSPopup) != null, 100), "no VS popup");
        // The VS popup is still searching right after the tap.
        Assert.Equal(ArenaVSPopup.EMode.SEARCHING, vs.mode);
        // The loading scene comes up only once the socket has named an enemy.
        Assert.True(GameRun.TickUntil(() => Host.ActiveScene == "PvPLoading", 5000), "the match was not found");
        // The bot's ship sku equals the player's current ship.
        Assert.Equal(InstanceManager.MyUserData.currentShip.sku, InstanceManager.PvPFlowManager.enemyPlayerConfig.ship.sku);
        PvPFightManager fight = null;
        // fight stays null if the wait times out, hence fight?.state in the message.
        Assert.True(GameRun.TickUntil(() => (fight = Object.FindObjectOfType<PvPFightManager>()) != null && fight.state == PvPFightManager.EFightState.FIGHT, 3000), "no fight, state " + fight?.state);
        fight.GetHud().OnRetreatBtnClicked();
        PopupMessage confirm = null;
        Assert.True(GameRun.TickUntil(() => (confirm = Object.FindObjectOfType<PopupMessage>()) != null, 100), "no retreat confirmation");
        HangarTests.Click(confirm, "OnYes");
        PopupPvPBattleResults results = null;
        Assert.True(GameRun.TickUntil(() => (results = Object.FindObjectOfType<PopupPvPBattleResults>()) != null, 3000), "no results, state " + fight.state);
        // By the time the results show, the socket has closed after END_BATTLE.
        Assert.False(RealTimeNetwork.Instance.IsConnected());
        if (_shown != null) _shown(results);
        // Unity's == reports a destroyed object as null. OnTap is repeated while the results are
        // active, until the popup is destroyed.
        Assert.True(GameRun.TickUntil(() => { if (results.gameObject.activeInHierarchy) results.OnTap(); return results == null; }, 300), "the results did not close");
    }

    // The player is back in the city, where the game opens the arena again.
    internal static RankingsPopup BackInTheArena()
    {
        // The arena popup must be the last popup opened, because the caller goes on with it.
        Assert.True(GameRun.TickUntil(() => Object.FindObjectOfType<CityUI>() != null && GameRun.Landed && InstanceManager.PopupManager.GetLastPopup() is RankingsPopup, 3000), "not back in the city's arena");
        Assert.Equal(UserData.EFlowSite.SETTLEMENT, InstanceManager.MyUserData.GetFlowSite());
        return (RankingsPopup)InstanceManager.PopupManager.GetLastPopup();
    }

    [Fact]
    public void ArenaFightToItsResultsBackToTheCityThenASecondFight()
    {
        HangarTests.LandInTheCity();
        // The results show the league score the server keeps, and the elo it sent is the player's.
        RetreatedFight(OpenArena(), results =>
        {
            long points;
            GameRun.Server.League(GameRun.ServerPlayer, out points);
            // The score label shows the server's league points as a plain number.
            Assert.Equal(points.ToString(), results.player1.score.text);
            Assert.Equal((long)GameRun.ServerPlayer.User["elo"], InstanceManager.MyUserData.elo);
        });
        // The arena opened again shows the league the player joined.
        RankingsPopup arena = BackInTheArena();
        PopupLeagues page = null;
        Assert.True(GameRun.TickUntil(() => (page = arena.leaguesBody.GetComponentInChildren<PopupLeagues>()) != null && page.promotionUpTitleLabel.Tid == "TID_PVP_LEAGUE_JOINED_NAME" && page.promotionUpTitleLabel.alpha == 1, 300), "the league joined is not shown");
        Assert.False(page.mainMaintenanceGO.activeInHierarchy);
        RetreatedFight(arena);
        BackInTheArena();
        // Each retreat counts as a loss, so two fights give 2.
        Assert.Equal(2, (long)GameRun.ServerPlayer.User["totalLosses"]);
    }

    [Fact]
    public void OfflineArenaFightMeetsTheFakeEnemy()
    {
        // Offline there is no socket: the enemy is the fake one, found at once.
        HangarTests.LandInTheCity(_online: false);
        TapFight(OpenArena());
        PvPFlowManager pvp = InstanceManager.PvPFlowManager;
        Assert.True(GameRun.TickUntil(() => Host.ActiveScene == "PvPLoading", 2000), "no PvP loading, state " + pvp.State);
        // Offline the flow stops at ENEMY_FOUND when the loading scene comes up.
        Assert.Equal(PvPFlowManager.PvPFlowState.ENEMY_FOUND, pvp.State);
        Assert.Equal(ShipData.GetShipDataBySku(InstanceManager.FlowManager.GetPvPFakeEnemySku()).sku, pvp.enemyPlayerConfig.ship.sku);
        Assert.False(RealTimeNetwork.Instance.IsConnected());
    }
}
