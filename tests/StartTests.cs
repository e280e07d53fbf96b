using System.IO;
using UnityEngine;
using Xunit;

// The start: LaunchScene, loading (data download, definitions, localisation), login, landing.
public class StartTests
{
    static void AssertLandedNewUser()
    {
        Assert.True(GameRun.TickUntil(() => GameRun.Landed), "the user did not land");
        Assert.Equal(FlowManager.EScene.Tavern, InstanceManager.FlowManager.GetCurrentScene());
        Assert.Equal("Tavern_scavenger", Host.ActiveScene);
        DefinitionNode settings = DefinitionsManager.Instance.GetDefinitionFromCategory("settings", "gameSettings");
        UserData user = InstanceManager.MyUserData;
        Assert.Equal(settings.GetAsLong("initialSoftCurrency", -1), user.softCurrency);
        Assert.Equal(settings.GetAsLong("initialPremiumCurrency", -1), user.premiumCurrency);
        Assert.Single(user.availableShips);
        Assert.Equal(DefinitionsManager.Instance.GetSkuList("ships")[0], user.currentShip.sku);
        Assert.Equal("Red Desert", Localization.Get("TID_SECTOR_1"));
    }

    [Fact]
    public void OnlineStartDownloadsTheDataAndLandsANewUser()
    {
        GameRun.Start(true);
        AssertLandedNewUser();
        Assert.True(File.Exists(Path.Combine(GameRun.DataPath, "rules", "settings.json")));
        Assert.True(File.Exists(Path.Combine(GameRun.DataPath, "latestAssetsLUT")));
        Assert.NotEqual(0, InstanceManager.RequestNetwork.i_uid);
    }

    [Fact]
    public void OfflineStartLandsANewUser()
    {
        GameRun.Start(false);
        AssertLandedNewUser();
        Assert.False(InstanceManager.RequestNetwork.IsOnline());
    }

    [Fact]
    public void CorruptDownloadFallsBackToTheShippedData()
    {
        // The served items file no longer matches the size and checksum of the assets table.
        string copy = GameRun.ServedWith(Path.Combine("rules", "items.json"), File.ReadAllText(Path.Combine(Program.ResourcesRoot(), "rules", "items.json")) + "corrupt");
        GameRun.Start(true, copy);
        AssertLandedNewUser();
        Assert.False(File.Exists(Path.Combine(GameRun.DataPath, "latestAssetsLUT")));
        Assert.NotEmpty(DefinitionsManager.Instance.GetDefinitions("items"));
    }
}
