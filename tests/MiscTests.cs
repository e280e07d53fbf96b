/*
 * Drives the running game through its shared GameRun and Host helpers, covering popups, settings,
 * languages, speeches, permissions, the inbox profile, social sign-ins, notifications and graphics
 * settings. A test first starts or lands the game, online or offline, then calls UI handlers
 * directly and ticks the host so animations and server round trips can finish. Assertions read the
 * popup stack, the managers in InstanceManager, the server's stored player record, and recorded
 * call lists such as Host.OpenedUrls and FB.Calls. Static test hooks on the Facebook, Weibo,
 * Social and QualitySettings APIs are shared by every test, so each test that sets one resets it
 * in a finally block. The internal helpers here, such as ShowSpeechOptions, OpenInbox and
 * OtherPlayerOnFacebook, are also called from the other test classes.
 */
extern alias server;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static GameRun;

// Popups and top bar, the start's permissions, speech and tasks, settings and languages, profile and rename, social, notifications, demo and profiler.
public class MiscTests
{
    /// <summary>
    /// Reads InstanceManager.PopupManager on every access rather than keeping a copy, so after
    /// LandAgain it returns whatever manager is current then.
    /// </summary>
    static PopupManager Popups
    {
        get { return InstanceManager.PopupManager; }
    }

    // Performs a speech of two options (or _count) and returns their views once a player can pick one.
    internal static SpeechBodyOptionView[] ShowSpeechOptions(System.Action perform, int _count = 2)
    {
        // The prefab is loaded only to read its container's name. The live option views are
        // recognised by being active under a parent with that name.
        SpeechBodyOptionsSetView view = ((GameObject)Resources.Load("Prefabs/Speech/SpeechBodyOptionsSetView")).GetComponent<SpeechBodyOptionsSetView>();
        perform();
        SpeechBodyOptionView[] options = null;
        // Assigning inside the lambda keeps the last set that was found. The check needs exactly
        // _count options, so with the default of 2 it fails if three are shown. It gives up after
        // the limit of 300.
        Assert.True(GameRun.TickUntil(() => (options = System.Array.FindAll(Object.FindObjectsOfType<SpeechBodyOptionView>(), v => v.gameObject.activeInHierarchy && v.transform.parent != null && v.transform.parent.name == view.container.name)).Length == _count, 300), "the options were not shown");
        Host.Tick(60); // the body slides in before a player can pick
        return options;
    }

    /// <summary>
    /// Taps the top bar's settings button, lets the popup open, and fails the test unless the
    /// topmost popup is a SettingsUI. Assert.IsType hands that popup back already cast.
    /// </summary>
    internal static SettingsUI OpenSettingsFromTopBar()
    {
        UISceneController.Instance.GetTopUI().OnSettingsButton();
        Host.Tick(10);
        return Assert.IsType<SettingsUI>(Popups.GetLastPopup());
    }

    [Fact]
    public void TopBarOpensSettingsAndBackClosesIt()
    {
        Land(false);
        SettingsUI settings = OpenSettingsFromTopBar();
        Assert.Equal(1, Popups.GetPopupsCount());
        Popups.OnBackPressed();
        Host.Tick(30);
        Assert.Equal(0, Popups.GetPopupsCount());
        // Unity's overloaded == makes a destroyed object compare equal to null, so this checks
        // that the popup was destroyed, not merely hidden.
        Assert.True(settings == null, "the closed popup was not destroyed");
    }

    [Fact]
    public void MusicSwitchIsKeptInTheSettings()
    {
        Land(false);
        SettingsUI settings = OpenSettingsFromTopBar();
        // Setting the switch's value does not run the handler here, so the test calls
        // OnChangeMusic itself, as the switch's event would.
        settings.musicSwitch.value = false;
        settings.OnChangeMusic();
        Assert.False(InstanceManager.SettingsManager.IsMusicEnabled());
    }

    [Fact]
    public void LanguageChosenInTheSettingsShowsItsTextsAndIsToldToTheServer()
    {
        // Lands online so that the language change can reach the server.
        Land(true);
        SettingsUI settings = OpenSettingsFromTopBar();
        settings.OnLanguage();
        LanguagesUI languages = Assert.IsType<LanguagesUI>(Popups.GetLastPopup());
        Host.Tick(10);
        // Each flag names its language in the current one.
        Transform flags = languages.languagesTable.transform;
        Assert.Equal(new[] { "English", "Spanish" }, new[] { 0, 1 }.Select(i => flags.GetChild(i).FindChild("Label").GetComponent<UILabel>().text));
        // Fires the second flag's OnClick trigger, which is Spanish.
        HangarTests.Click(flags.GetChild(1).GetComponent<UIEventTrigger>(), "OnClick");
        // The setting keeps its own language id, while the server is told a short code ("es"), as
        // the wait further down checks.
        Assert.Equal("lang_spanish", InstanceManager.SettingsManager.GetCurrentLanguage());
        languages.OnClosePopup();
        Host.Tick(30);
        // The settings show their texts in Spanish.
        Assert.Equal("Español", settings.languageLabel.text);
        Assert.Equal("Desconectado", settings.gameCenterButtonLabel.text);
        // Waits up to 30000 for the server's stored user record to hold the new language code.
        Assert.True(GameRun.TickUntil(() => (string)GameRun.ServerPlayer.User["language"] == "es", 30000), "the server was not told the language");
        // The next start keeps the language chosen.
        GameRun.LandAgain(true);
        Assert.Equal("lang_spanish", InstanceManager.SettingsManager.GetCurrentLanguage());
        Assert.Equal("Desconectado", OpenSettingsFromTopBar().gameCenterButtonLabel.text);
    }

    [Fact]
    public void DecliningTheOfferOfATavernsTableInItsSpeechTakesNoMission()
    {
        // The first tavern candidate is offered through a speech with two options, and options[1]
        // is the one this test treats as declining.
        MapTests.LandAndTakeTheMainMission(false);
        TavernUI tavern;
        Mission candidate = MapTests.TavernCandidates(out tavern)[0];
        MissionPointerView pointer = MapTests.Pointer(tavern, candidate);
        SpeechBodyOptionView[] options = ShowSpeechOptions(() => HangarTests.Click(pointer, "OnClicked"));
        HangarTests.Click(options[1], "OnSelect");
        Assert.True(GameRun.TickUntil(() => !UISceneController.Instance.IsASpeechMissionBeingPlayed(), 600), "the speech did not end");
        Assert.False(candidate.IsActive());
        Assert.Equal(0, InstanceManager.MyUserData.missionData.GetSideMissionsRunningAmount());
        // The tavern pointer stays enabled, so the offer can be opened again.
        Assert.True(pointer.IsEnabled);
    }

    // The player opens the inbox from the top bar, once the game has switched its profile button on.
    internal static PopupInbox OpenInbox()
    {
        TopUI top = UISceneController.Instance.GetTopUI();
        // OpenInbox fails the test if the profile button is not switched on within 300.
        Assert.True(GameRun.TickUntil(() => HangarTests.IsOn(top.profileButton), 300), "the profile button is off");
        top.OnProfileButton();
        Host.Tick(10);
        return Assert.IsType<PopupInbox>(Popups.GetLastPopup());
    }

    // The player taps the name's edit button of the inbox's profile tab.
    static PopupInsertName OpenRename(PopupInbox _inbox)
    {
        // Opens the rename popup on top of the inbox and returns it. The inbox stays open below
        // it.
        _inbox.popupProfile.OnEditNameClicked();
        Host.Tick(10);
        return Assert.IsType<PopupInsertName>(Popups.GetLastPopup());
    }

    [Fact]
    public void TheInboxOpensOnTheProfileTab()
    {
        MapTests.LandAndTakeTheMainMission(false);
        PopupInbox inbox = OpenInbox();
        Assert.True(inbox.popupProfile.gameObject.activeInHierarchy);
        Assert.False(inbox.popupTeaserUI.gameObject.activeSelf);
        Assert.False(inbox.popupDailyMissionsBody.gameObject.activeSelf);
        // The profile shows the ship level through its localized text, here filled in with level
        // 1.
        Assert.Equal(Localization.Get("TID_HANGAR_SHIP_LEVEL", "1"), inbox.popupProfile.ridingShipLevel.text);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void ARenameShowsInTheReopenedProfileAndAfterTheNextStart(bool _online)
    {
        MapTests.LandAndTakeTheMainMission(_online);
        PopupInbox inbox = OpenInbox();
        PopupInsertName rename = OpenRename(inbox);
        rename.inputText.value = "Captain Nemo";
        // OnInsertText validates the input value and enables the confirm button only for an
        // accepted name. The empty-name test checks the opposite case.
        rename.OnInsertText();
        Assert.True(rename.confirmButton.isEnabled);
        rename.OnConfirm();
        // Offline, the condition is true at once, so only the online run waits for the server's
        // stored userName.
        Assert.True(GameRun.TickUntil(() => !_online || (string)GameRun.ServerPlayer.User["userName"] == "Captain Nemo", 30000), "the server did not get the name");
        inbox.OnCloseButton();
        Host.Tick(30);
        // A freshly opened inbox must read the new name, not just the popup that set it.
        Assert.Equal("Captain Nemo", OpenInbox().popupProfile.playerName.text);
        // After a restart the name must come back from saved data, from the server when online.
        LandAgain(_online);
        Assert.Equal("Captain Nemo", OpenInbox().popupProfile.playerName.text);
    }

    [Fact]
    public void NotificationSwitchTurnsItsNotificationsOff()
    {
        Land(false);
        OpenSettingsFromTopBar().OnNotifications();
        NotificationsUI ui = Assert.IsType<NotificationsUI>(Popups.GetLastPopup());
        Host.Tick(10);
        Assert.Equal(Localization.Get("TID_UI_NOTIFICATIONS"), ui.transform.FindChild("root/TitleLabel").GetComponent<UILabel>().text);
        // Passing true also collects inactive items, so all nine are counted even if some rows are
        // hidden.
        NotificationItem[] items = ui.notificationsGrid.GetComponentsInChildren<NotificationItem>(true);
        Assert.Equal(9, items.Length);
        // No label may keep the raw %U token.
        Assert.DoesNotContain(items, i => i.transform.FindChild("Label").GetComponent<UILabel>().text.Contains("%U"));
        NotificationItem repair = System.Array.Find(items, i => i.notificationKey == "NOTIFICATION_TYPE_SHIP_REPAIR");
        Assert.True(repair.notificationSwitch.value);
        repair.notificationSwitch.value = false;
        // Setting the switch value alone does not notify the item, so OnChange is called to pass
        // the value on to NotificationsManager.
        repair.OnChange();
        Assert.False(NotificationsManager.Instance.IsNotificationEnabled("NOTIFICATION_TYPE_SHIP_REPAIR"));
        // Only the repair notification is turned off. The upgrade one, as an example of another
        // key, stays on.
        Assert.True(NotificationsManager.Instance.IsNotificationEnabled("NOTIFICATION_TYPE_SHIP_UPGRADE"));
    }

    [Fact]
    public void FacebookSignInFromTheSettings()
    {
        Land(true);
        // The Facebook test account is static, so the finally block clears it and logs out to keep
        // later tests signed out.
        Facebook.Unity.FB.TestAccount = new Facebook.Unity.AccessToken("fb_1001", "token");
        try
        {
            OpenSettingsFromTopBar().OnFacebook();
            Assert.True(GameRun.TickUntil(() => InstanceManager.SocialPlatfomsManager.IsLoggedIn(), 300), "not signed in");
            // The test account carries no separate display name, so the name read from the profile
            // is its id.
            Assert.True(GameRun.TickUntil(() => InstanceManager.SocialPlatfomsManager.GetUserName() == "fb_1001", 300), "the profile was not read");
        }
        finally
        {
            Facebook.Unity.FB.TestAccount = null;
            Facebook.Unity.FB.LogOut();
        }
    }

    [Fact]
    public void WeiboSignInFromTheSettingsWhereTheServerBansFacebook()
    {
        // The served config bans Facebook, so the settings' Facebook button signs in with the
        // Weibo test account instead.
        Land(true, GameRun.ServedWith("config.json", "{\"bannedSocialPlatforms\":\"facebook\"}"));
        WeiboSDK.TestAccount = new WeiboSDK.User { id = "wb_1001", screenName = "Rhea" };
        try
        {
            SettingsUI settings = OpenSettingsFromTopBar();
            settings.OnFacebook();
            Assert.True(GameRun.TickUntil(() => InstanceManager.SocialPlatfomsManager.IsLoggedIn(), 300), "not signed in");
            // The description is built from the Weibo screen name.
            Assert.Equal("Logged in as Rhea", settings.facebookDescriptionLabel.text);
        }
        finally
        {
            WeiboSDK.TestAccount = null;
        }
    }

    [Fact]
    public void CancelledFacebookSignInLeavesThePlayerSignedOut()
    {
        Land(true);
        // No test account is set, so the login attempt is recorded but never completes.
        OpenSettingsFromTopBar().OnFacebook();
        Host.Tick(60);
        Assert.Contains("login", Facebook.Unity.FB.Calls);
        Assert.False(InstanceManager.SocialPlatfomsManager.IsLoggedIn());
    }

    [Fact]
    public void BackClosesOnlyTheTopPopup()
    {
        Land(false);
        SettingsUI settings = OpenSettingsFromTopBar();
        // Credits open on top of the settings, making a stack of two popups.
        settings.OnCreditsClicked();
        Host.Tick(10);
        Assert.IsType<PopupCredits>(Popups.GetLastPopup());
        // A single back press removes only the credits. The settings popup stays, and it is still
        // the same instance.
        Popups.OnBackPressed();
        Host.Tick(30);
        Assert.Equal(1, Popups.GetPopupsCount());
        Assert.Same(settings, Popups.GetLastPopup());
    }

    [Fact]
    public void RenameRefusesAnEmptyName()
    {
        MapTests.LandAndTakeTheMainMission(false);
        PopupInsertName rename = OpenRename(OpenInbox());
        rename.inputText.value = "";
        rename.OnInsertText();
        Assert.False(rename.confirmButton.isEnabled);
    }

    [Fact]
    public void PolicyIsAcceptedAtTheStartAndItsFaqAndSupportLinksOpenFromTheSettings()
    {
        Land(false);
        // Landing has already taken the player through the new policy, so it is not pending any
        // more.
        Assert.False(InstanceManager.SettingsManager.HasToShowNewPolicy());
        SettingsUI settings = OpenSettingsFromTopBar();
        settings.OnLegalPolicy();
        // The legal policy opens one URL, and FAQ and support add one each, for three in all. Only
        // the last two are required to use https.
        Assert.Single(Host.OpenedUrls);
        settings.OnFAQ();
        settings.OnSupport();
        Assert.Equal(3, Host.OpenedUrls.Count);
        Assert.All(Host.OpenedUrls.Skip(1), u => Assert.StartsWith("https://", u));
    }

    [Fact]
    public void ARefusedPermissionIsExplainedAndAskedAgainAndARefusalForGoodOpensTheSettingsAndQuits()
    {
        // Starts without landing, so the launch flow's permission request runs.
        GameRun.Start(false);
        // The next permission request is refused once, not for good. The game shows its first
        // English explanation, asks again and goes on to the loading scene.
        AndroidDevice.TestRefuseNextAsk(false);
        Assert.True(GameRun.TickUntil(() => Host.ActiveScene == "LoadingScene", 300), "the game did not go on once allowed");
        Assert.False(Host.QuitRequested);
        Assert.Equal(PlatformUtils.english[0], AndroidDevice.Shown);
        GameRun.Start(false);
        // A refusal for good shows the system settings instead, then asks the host to quit while
        // still in the launch scene.
        AndroidDevice.TestRefuseNextAsk(true);
        Assert.True(GameRun.TickUntil(() => Host.QuitRequested, 300), "the game did not quit");
        Assert.Equal("settings", AndroidDevice.Shown);
        Assert.Equal("LaunchScene", Host.ActiveScene);
    }

    [Fact]
    public void RatingTheAppOpensTheStoreAndIsRemembered()
    {
        Land(false);
        // The rating popup is a task whose performance plays a speech. The first option accepts
        // it.
        Task rate = PopupRateManager.Instance.GetShowPopupTask();
        SpeechBodyOptionView[] options = ShowSpeechOptions(() => rate.Perform());
        options[0].OnSelect();
        Assert.True(GameRun.TickUntil(() => !rate.IsPerforming, 600), "the speech did not end");
        Assert.Contains("market://details?id=com.example.game", Host.OpenedUrls);
        // The rating is remembered in PlayerPrefs under RATE_GAME_RATED, read with a default of 0.
        Assert.Equal(1, PlayerPrefs.GetInt("RATE_GAME_RATED", 0));
    }

    [Fact]
    public void LoadingShowsTipsWithoutRepeatingThem()
    {
        GameRun.Start(false);
        LoadingScene loading = null;
        // Grabs the LoadingScene as soon as it exists. Its label already shows the first tip.
        Assert.True(GameRun.TickUntil(() => (loading = Object.FindObjectOfType<LoadingScene>()) != null, 300), "no loading scene");
        string first = loading.loadingTipLabel.Tid;
        Assert.StartsWith("TID_TIP_", first);
        // Two tips in the data: the other comes next, then they start over.
        string second = InstanceManager.LoadingTipsManager.GetTip();
        Assert.StartsWith("TID_TIP_", second);
        Assert.NotEqual(first, second);
        Assert.StartsWith("TID_TIP_", InstanceManager.LoadingTipsManager.GetTip());
    }

    // Another player's game signs in to the server with a Facebook account: the player the server keeps for it.
    internal static server::GameServer.Player OtherPlayerOnFacebook(string _facebookId)
    {
        // Calls the local game server's /auth endpoint the way another client would, blocking on
        // the results. It reads the returned uid and fetches that server player, so a friend with
        // this Facebook id now plays the game.
        using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
            return GameRun.Server.GetPlayer(System.Text.Json.Nodes.JsonNode.Parse(http.PostAsync("http://127.0.0.1:" + GameRun.Server.Port + "/auth", new System.Net.Http.StringContent("{\"platform\":\"facebook\",\"id\":\"" + _facebookId + "\"}")).Result.Content.ReadAsStringAsync().Result)["uid"].ToString());
    }

    /// <summary>
    /// Signs the Facebook test account fb_1001 in with the given friend ids, runs the test body,
    /// and always clears the account and friends and logs out afterwards, even when an assertion
    /// throws.
    /// </summary>
    static void SignedInToFacebook(System.Action _test, params string[] _friends)
    {
        Facebook.Unity.FB.TestAccount = new Facebook.Unity.AccessToken("fb_1001", "token");
        Facebook.Unity.FB.TestFriends.AddRange(_friends);
        try
        {
            _test();
        }
        finally
        {
            Facebook.Unity.FB.TestAccount = null;
            Facebook.Unity.FB.TestFriends.Clear();
            Facebook.Unity.FB.LogOut();
        }
    }

    [Fact]
    public void InviteFriendsFromTheArenaSignsInFindsTheFriendsWhoPlayAndSendsTheInvitation()
    {
        // The server's config turns the social platforms on; signed in to the platform, the player finds the Facebook button on the arena's friends tab.
        ((UnityEngine.SocialPlatforms.Impl.LocalUser)Social.localUser).authenticated = true;
        // Social.localUser is marked authenticated by a cast to its implementation type.
        // Social.Reset in the finally block undoes this for later tests.
        try
        {
            HangarTests.LandInTheCity(_serverResources: GameRun.ServedWith("config.json", "{\"useSocialPlatforms\":\"true\"}"));
            // Only fb_2002 gets a server player. fb_3003 is a Facebook friend who does not play,
            // so the expected count is 1.
            OtherPlayerOnFacebook("fb_2002");
            SignedInToFacebook(() =>
            {
                RankingsPopup arena = SocialTests.OpenArena();
                SocialTests.Tap(arena.friendsTab);
                Assert.True(arena.friendsBody.friendOptions.activeInHierarchy, "no Facebook button");
                arena.friendsBody.OnFacebookButton();
                Assert.True(GameRun.TickUntil(() => InstanceManager.FriendsManager.GetFriendsPlayingAmount() == 1, 30000), "the friend who plays was not found");
                // The invitation goes out as a request whose recorded call carries the localized
                // invite text.
                Assert.Contains("request " + Localization.Get("TID_FB_INVITE_REQUEST_RECEIVED_DESC"), Facebook.Unity.FB.Calls);
                // Shown again, the friends tab asks the server for the friends who play: each is still counted once.
                SocialTests.Tap(arena.topPlayerTab);
                SocialTests.Tap(arena.friendsTab);
                // Assert.False on TickUntil means the count must stay 1 for the whole wait of 600,
                // so any second lookup that added a duplicate would fail here.
                Assert.False(GameRun.TickUntil(() => InstanceManager.FriendsManager.GetFriendsPlayingAmount() != 1, 600), "the friend is counted twice");
            }, "fb_2002", "fb_3003");
        }
        finally
        {
            Social.Reset();
        }
    }

    [Fact]
    public void SharingAVictoryOfTheCruiserPostsNothingWhenTheSignInIsCancelledThenSignsInAndPostsIt()
    {
        // The server's config turns the social platforms and sharing on; the player, whose ship is the cruiser, wins the mission's battle and
        // opens the plunder's free box: the share buttons show.
        PopupPlunder plunder = BattleTests.WinTheExtraPlunder("ship_cruiser_1", GameRun.ServedWith("config.json", "{\"useSocialPlatforms\":\"true\",\"sharing\":\"true\"}"));
        // Opens the plunder's free box, which is what makes the share buttons appear.
        plunder.OnPlunderButtonClickedEvent(plunder.gameObject);
        Assert.True(GameRun.TickUntil(() => plunder.facebookButton.activeInHierarchy, 600), "no share button");
        // The Facebook sign-in is cancelled: nothing is posted.
        plunder.ShareFacebook();
        Host.Tick(60);
        Assert.Contains("login", Facebook.Unity.FB.Calls);
        Assert.DoesNotContain(Facebook.Unity.FB.Calls, c => c.StartsWith("share "));
        // Signed in, the victory is posted.
        SignedInToFacebook(() =>
        {
            plunder.ShareFacebook();
            // The post carries the news feed manager's URL.
            Assert.True(GameRun.TickUntil(() => Facebook.Unity.FB.Calls.Contains("share " + InstanceManager.NewsFeedManager.NewsfeedUrl), 600), "nothing was posted");
            // Once the victory is posted, its share button is hidden.
            Assert.False(plunder.facebookButton.activeSelf);
        });
    }

    [Fact]
    public void TheCaptainsLogListsWhatIsOpenAndLocksItsButtonsOutOfTheCity()
    {
        MapTests.LandAndTakeTheMainMission(true);
        // Waits for the daily missions to leave the none status before opening the inbox, since
        // the log has a daily missions line.
        Assert.True(GameRun.TickUntil(() => InstanceManager.DailyMissionsController.GetStatus() != DailyMissionsEngine.EStatus.none, 3000), "no daily missions");
        PopupInbox inbox = OpenInbox();
        HangarTests.Click(inbox.tabCaptainLog, "OnClick");
        Assert.True(inbox.popupTeaserUI.gameObject.activeSelf);
        Assert.False(inbox.popupProfile.gameObject.activeSelf);
        TeaserLineWidget[] lines = inbox.popupTeaserUI.teaserGrid.GetComponentsInChildren<TeaserLineWidget>(true);
        // One ship: no fleet line.
        Assert.Equal(new[] { "TID_JOURNAL_SYSTEM_PACKS_TITLE", "TID_DAILY_MISSION_TAB_NAME", "TID_GENERAL_TAVERN" }, System.Array.ConvertAll(lines, l => l.tileLabel.Tid));
        // The third line is the tavern's, and it counts the side missions on offer.
        Assert.Equal("2 side missions available", lines[2].textLabel.text);
        // No line's button is enabled.
        Assert.DoesNotContain(lines, l => l.vallaraButton.isEnabled);
    }

    [Fact]
    public void TheServerChoosesTheGraphicsForTheDeviceAndHidesWhatNeedsMore()
    {
        try
        {
            Land(true);
            // The rules give the stand-in's "PC" model 60 fps, half-size textures and quality 50.
            Assert.True(GameRun.TickUntil(() => InstanceManager.CustomSettings.QualityThreshold == 50, 3000), "the device settings were not applied");
            Assert.Equal(60, Application.targetFrameRate);
            // A masterTextureLimit of 1 makes Unity use half-resolution textures.
            Assert.Equal(1, QualitySettings.masterTextureLimit);
            // A scene object that asks for more quality than the device has is hidden.
            GameObject effect = new GameObject("effect");
            // The component is added while the object is inactive, so its minimum is set before
            // Unity runs its start-up on activation. A minimum of 60 exceeds the threshold of 50,
            // so the object deactivates itself.
            effect.SetActive(false);
            effect.AddComponent<MinimumQualityCheck>().minimumQuality = 60;
            effect.SetActive(true);
            Assert.False(effect.activeSelf);
        }
        finally
        {
            // Restores full-resolution textures, since QualitySettings is global and later tests
            // would see the limit.
            QualitySettings.masterTextureLimit = 0;
        }
    }

    [Fact]
    public void CreditsRollTheirTextWithTheirMusicAndCloseAtTheEnd()
    {
        Land(false);
        SettingsUI settings = OpenSettingsFromTopBar();
        // The credits swap the clip of the audio manager's source, so the clip from before is kept
        // to compare with at the end.
        AudioSource music = InstanceManager.AudioManager.GetComponent<AudioSource>();
        AudioClip before = music.clip;
        settings.OnCreditsClicked();
        Host.Tick(10);
        PopupCredits credits = Assert.IsType<PopupCredits>(Popups.GetLastPopup());
        List<string> lines = new List<string>();
        // Only active labels count, trimmed, in hierarchy order.
        foreach (UILabel l in credits.labelsParent.GetComponentsInChildren<UILabel>(true)) if (l.gameObject.activeSelf) lines.Add(l.text.Trim());
        Assert.Equal(new[] { "SANDSTORM", "Thanks for playing", "Made with NGUI\nand a lot of sand" }, lines);
        Assert.True(GameRun.TickUntil(() => music.clip == credits.creditsMusic, 60), "the credits music did not start");
        // They scroll up past their end and close by themselves, giving the music back.
        Assert.True(GameRun.TickUntil(() => credits == null, 3000), "the credits did not close");
        Assert.True(GameRun.TickUntil(() => music.clip == before, 60), "the music was not given back");
        // Closing the credits leaves the settings as the top popup again.
        Assert.Same(settings, Popups.GetLastPopup());
    }

    [Fact]
    public void TheTutorialFunnelKeepsItsStepOnTheNextStart()
    {
        // The first speech, the captain's offer of the main mission in the town's tavern at landing: the funnel moves on and the server keeps its place.
        Land(true);
        TutorialFunnel funnel = InstanceManager.MetricsManager.tutorialFunnel;
        Assert.True(GameRun.TickUntil(() => funnel.GetWaittingForStep() == "01.03_click_speech_battle1", 300), "the speech did not move the funnel");
        // The server keeps the step in the default flags as "2". The null-conditional operators
        // make a missing flag count as not yet stored, so the wait goes on.
        Assert.True(GameRun.TickUntil(() => GameRun.ServerPlayer.Flags["default"]?["tutorialFunnelCurrentStep"]?.ToString() == "2", 30000), "the server did not get the step");
        // The next start reads the step once the universe's flags are in.
        LandAgain(true);
        // After the restart, the funnel still waits for the same step.
        Assert.Equal("01.03_click_speech_battle1", InstanceManager.MetricsManager.tutorialFunnel.GetWaittingForStep());
    }

    [Fact]
    public void AWelcomePopupFromTheCustomizerOpensItsLink()
    {
        // The server's customizer sends a popup with a link.
        string copy = GameRun.ServedWith("customizer.json", "{\"customizations\":[{\"code\":9,\"content\":{\"popups\":{\"url\":{\"texts\":{\"title\":\"News\",\"message\":\"Read it\",\"buttonAccept\":\"Open\",\"buttonCancel\":\"Later\"},\"buttons\":{\"buttonAccept\":{\"action\":\"url\",\"param\":\"http://news.example/\"}}}}}}]}");
        Land(true, copy);
        Assert.True(GameRun.TickUntil(() => Popups.GetLastPopup() is PopupWelcomeUI, 300), "no welcome popup");
        PopupWelcomeUI popup = (PopupWelcomeUI)Popups.GetLastPopup();
        Assert.Equal("News", popup.popupTitle.text);
        Assert.Equal("Read it", popup.popupText.text);
        Assert.True(popup.buttonCancelGO.activeSelf);
        popup.OnButtonAcceptClicked();
        Assert.Contains("http://news.example/", Host.OpenedUrls);
        // Once accepted, the welcome popup is no longer pending.
        Assert.False(InstanceManager.WelcomePopupsManager.NeedsToShowPopup());
    }

    [Fact]
    public void CrossPromotionTurnedOnInTheServersConfigStartsThePlugInWithItsCode()
    {
        // The plug-in's call list is static, so it is cleared first to make Calls[0] belong to
        // this start.
        CrossPromo2Android.Calls.Clear();
        string copy = GameRun.ServedWith("config.json", "{\"useCrosspromotion\":\"true\",\"crossPromoCode\":\"sandstorm-cp\"}");
        Land(true, copy);
        Assert.True(GameRun.TickUntil(() => CrossPromo2Android.Calls.Count > 0, 300), "the plug-in was not started");
        Assert.NotNull(GameObject.Find("CrossPromo2GameObject").GetComponent<CrosspromotionManager>());
        // The first call starts the plug-in with the served code. More arguments follow that
        // prefix.
        Assert.StartsWith("init sandstorm-cp ", CrossPromo2Android.Calls[0]);
    }

    [Fact]
    public void SigningOutOfFacebookForgetsTheFacebookFriends()
    {
        Land(true);
        OtherPlayerOnFacebook("fb_2002");
        SignedInToFacebook(() =>
        {
            // The settings' Facebook button signs in, and once signed in signs out.
            SettingsUI settings = OpenSettingsFromTopBar();
            // Used while signed out, this button signs in. Used again, it signs out, and the
            // friend list must be emptied within two ticks.
            settings.OnFacebook();
            Assert.True(GameRun.TickUntil(() => InstanceManager.FriendsManager.GetFriendsPlayingAmount() == 1, 30000), "the friend was not found");
            settings.OnFacebook();
            Host.Tick(2);
            Assert.Equal(0, InstanceManager.FriendsManager.GetFriendsPlayingAmount());
        }, "fb_2002");
    }

    [Fact]
    public void OfflineTheGraphicsKeepTheirDefaults()
    {
        Land(false);
        Host.Tick(10);
        // Offline, the server's device rules never arrive, so the defaults stay: threshold 100 and
        // 30 fps, where the online test gets 50 and 60.
        Assert.Equal(100, InstanceManager.CustomSettings.QualityThreshold);
        Assert.Equal(30, Application.targetFrameRate);
    }

    [Fact]
    public void AFinishedSideMissionIsRewardedAndClosedAfterItsSpeech()
    {
        // A returning player in the town's tavern has won two of the three battles that a side mission asks; the ship sails and wins the third.
        HangarTests.ReturningPlayer(true, null, new string[0], (user, flags) => user["missions"] = System.Text.Json.Nodes.JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_mm01\",\"mainMission\":{\"sku\":\"mission_mm02\",\"state\":\"UNLOCKED\"},"
            + "\"sideMissions\":{\"0\":{\"missionId\":\"0\",\"sku\":\"mission_side_001\",\"state\":\"RUNNING\",\"accumCurrentAmount\":\"2\",\"speechSku\":\"speech_side_offer\"}}}"));
        MissionData md = InstanceManager.MyUserData.missionData;
        Mission mission = md.GetSideMissionByServerId(0);
        // The reward is read before sailing, from the mission's result transaction.
        long reward = mission.GetRewardAccordingToResultTransaction().GetOriginalSoftCurrency();
        MapTests.SailFromTheTavern("node_city");
        string log;
        BattleTests.FightToTheEnd(true, out log);
        BattleTests.TakeThePlunder();
        // The balance is taken after the plunder, so only the mission's reward should be added.
        // For example, 1000 coins and a reward of 250 must give 1250.
        long sc = InstanceManager.MyUserData.softCurrency;
        // The navigation's speech of the completed mission: its reward body, whose tap rewards and closes the mission.
        MapTests.TapTheReward();
        Assert.True(GameRun.TickUntil(() => md.GetSideMissionsRunningAmount() == 0, 600), "the mission was not closed");
        Assert.Equal(sc + reward, InstanceManager.MyUserData.softCurrency);
    }
}
