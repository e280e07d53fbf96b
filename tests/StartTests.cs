/*
 * Drives the game's start-up end to end through GameRun: online, offline, with a corrupted served
 * file, with the server stopped mid-start, and from a second device on the same platform account.
 * Each case ends in AssertLandedNewUser, the shared check of where and with what a new user lands.
 * The online cases tell whether a download was accepted by whether latestAssetsLUT exists under
 * GameRun.DataPath. The platform test sets fields on Social.localUser and undoes them in a finally
 * block.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The start: LaunchScene, loading (data download, definitions, localisation), login, landing.
public class StartTests
{
    /// <summary>
    /// Reads the expected currencies from the settings definitions that were actually loaded, so
    /// the same check holds whether the start used downloaded or shipped data.
    /// </summary>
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
        // A new user must own exactly one ship, and it must be the first sku listed under ships.
        Assert.Equal(DefinitionsManager.Instance.GetSkuList("ships")[0], user.currentShip.sku);
        Assert.Contains(user.currentShip.rooms, r => r.sku == "weapon_001"); // the rooms of the ship's default distribution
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
        // Appending text is what breaks the size and checksum match. The missing latestAssetsLUT
        // and the still non-empty items category then show that the start rejected the download
        // and used the shipped copy.
        GameRun.Start(true, copy);
        AssertLandedNewUser();
        Assert.False(File.Exists(Path.Combine(GameRun.DataPath, "latestAssetsLUT")));
        Assert.NotEmpty(DefinitionsManager.Instance.GetDefinitions("items"));
    }

    [Fact]
    public void WithNoServerTheNoConnectionPopupOpensAndItsRetryLogsInOnceTheServerAnswers()
    {
        GameRun.Start(true);
        GameRun.Server.Stop(); // nothing listens at the server setting
        PopupMessage popup = null;
        // Waits up to the given bound for the popup. A last popup of another type casts to null,
        // so the loop keeps waiting.
        Assert.True(GameRun.TickUntil(() => (popup = InstanceManager.PopupManager.GetLastPopup() as PopupMessage) != null, 3000), "no no-connection popup");
        Assert.Equal(Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_TITLE"), popup.title.text);
        // The failed download is not taken for one: the start went on with the shipped data.
        Assert.False(File.Exists(Path.Combine(GameRun.DataPath, "latestAssetsLUT")));
        GameRun.Server.Start();
        // Runs 30 frames before the click. The retry must then finish the download, which the now
        // existing latestAssetsLUT checks.
        HangarTests.Frames(30);
        HangarTests.Click(popup, "OnClose");
        AssertLandedNewUser();
        Assert.True(File.Exists(Path.Combine(GameRun.DataPath, "latestAssetsLUT")));
    }

    [Fact]
    public void ASecondDeviceSignedInToTheSamePlatformAccountKeepsTheCloudUser()
    {
        // Both devices are signed in to the same platform account; the server's config turns the social platforms on.
        UnityEngine.SocialPlatforms.Impl.LocalUser platform = (UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser;
        platform.authenticated = true;
        platform.id = "g1";
        try
        {
            string served = GameRun.ServedWith("config.json", "{\"useSocialPlatforms\":\"true\"}");
            GameRun.Start(true, served);
            Assert.True(GameRun.TickUntil(() => GameRun.Landed && LoginManager.Instance.hasMergedWithExternal()), "the first device did not merge");
            // Changing the server's copy after the first device merged makes the cloud user differ
            // from the second device's fresh user. That difference is what the merge popup is
            // awaited for, and 777 after landing proves the cloud copy was kept.
            GameRun.ServerPlayer.User["softCurrency"] = 777;
            GameRun.Start(true, served, true);
            PopupMergingAccounts popup = null;
            Assert.True(GameRun.TickUntil(() => (popup = InstanceManager.PopupManager.GetLastPopup() as PopupMergingAccounts) != null), "no merge popup");
            HangarTests.Frames(30);
            HangarTests.Click(popup, "OnKeepCloudButtonClick");
            Assert.True(GameRun.TickUntil(() => GameRun.Landed), "the cloud user did not land");
            Assert.Equal(777, InstanceManager.MyUserData.softCurrency);
        }
        finally
        {
            // Runs even when an assertion throws, so the authenticated id g1 does not carry over
            // into other tests.
            Social.Reset();
        }
    }
}
