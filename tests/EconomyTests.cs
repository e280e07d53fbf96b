using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static GameRun;
using static HangarTests;

// Economy: transactions, the shop, store purchases, starter pack, plunder, ads, inventory.
public class EconomyTests
{
    static UserData User { get { return InstanceManager.MyUserData; } }

    static long Server(string key) { return long.Parse(GameRun.ServerPlayer.User[key].ToString()); }

    internal static T Popup<T>() where T : Component
    {
        T p = null;
        GameRun.TickUntil(() => (p = Object.FindObjectOfType(typeof(T)) as T) != null, 3000);
        return p;
    }

    static object Field(object _target, string _name)
    {
        return _target.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_target);
    }

    // The player opens the shop from the top bar, once the game has switched its shop button on.
    internal static ShopUI OpenShop()
    {
        TopUI top = Object.FindObjectOfType<TopUI>();
        Assert.True(GameRun.TickUntil(() => IsOn(top.shopBtn), 300), "the shop button is off");
        Click(top, "OnOpenShop", top.shopBtn);
        return InstanceManager.PopupManager.GetShopOpened();
    }

    // The player taps a tab of the shop; the box it shows for _sku.
    static ShopBox Box(ShopUI _shop, string _category, string _sku)
    {
        Frames(1);
        ((UIToggle[])Field(_shop, "tabButtons"))[System.Array.IndexOf((string[])Field(_shop, "categories"), _category)].value = true;
        return Object.FindObjectsOfType<ShopBox>().First(b => b.transform.parent == _shop.itemsContainer && b.gameObject.activeSelf && b.Definition.Get("sku") == _sku);
    }

    // The player taps a tab of the shop, then the box of _sku.
    static void ShopClick(ShopUI _shop, string _category, string _sku)
    {
        Click(_shop, "OnClickBuyButton", Box(_shop, _category, _sku).gameObject);
    }

    static long Rooms(string _sku) { return User.inventoryData.GetAmount(InventoryData.EItemType.ROOM, _sku); }

    // A player who has played before, with _sc and _pc more currency than a new player's, walks into the hangar and opens the whole shop there.
    static ShopUI ShopInHangar(long _sc = 0, long _pc = 0)
    {
        EnterHangar(_sc, _pc);
        return OpenShop();
    }

    // The player taps the ship's box, then buy in the ship's info popup (shown, the ship being unlocked).
    internal static void BuyShipInShop(ShopUI _shop, string _sku)
    {
        ShopClick(_shop, ShopUI.CATEGORY_SHIPS, _sku);
        PopupInfoShip info = Popup<PopupInfoShip>();
        Assert.True(info.buyGrid.gameObject.activeSelf, "no buy button");
        Click(info, "OnBuyClicked");
    }

    [Fact]
    public void ALockedShipNamesTheMainMissionThatUnlocksIt()
    {
        // A returning player who has completed only the first main mission, the second taken, taps the cruiser in the shop: it waits for the second.
        LandInTheCity(_online: false, _state: (user, flags) => user["missions"] = System.Text.Json.Nodes.JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_mm01\",\"mainMission\":{\"sku\":\"mission_mm02\",\"state\":\"ACCEPTED\"}}"));
        ShopClick(OpenShop(), ShopUI.CATEGORY_SHIPS, "item_ship_cruiser_1");
        PopupInfoShip info = Popup<PopupInfoShip>();
        Assert.False(info.buyGrid.gameObject.activeSelf);
        Assert.Equal("Unlocked by 2", info.lockedText.text);
    }

    [Fact]
    public void TransactionConvertsMissingSoftCurrencyWithPCThroughPopupBuySC()
    {
        ShopUI shop = ShopInHangar(-100);
        BuyShipInShop(shop, "item_ship_cruiser_1");
        PopupBuySC popup = Popup<PopupBuySC>();
        Assert.NotNull(popup);
        popup.OnBuy();
        Frames(60);
        Assert.Equal(0, User.softCurrency);
        Assert.Equal(19, User.premiumCurrency);
        Assert.NotNull(User.GetAvailableShipByType("cruiser"));
        GameRun.TickUntil(() => Server("premiumCurrency") == 19, 3000);
        Assert.Equal(0, Server("softCurrency"));
        Assert.Equal(19, Server("premiumCurrency"));
    }

    [Fact]
    public void ShopScreenBuysSoftCurrencyAndAShip()
    {
        ShopUI shop = ShopInHangar();
        // The store's packs show the price of the store, which knows none here: the game's own.
        Assert.Equal("$0.99", Box(shop, ShopUI.CATEGORY_CURRENCY, "credits_001").currencyValue.text);
        ShopClick(shop, ShopUI.CATEGORY_CURRENCY, "item_sc_shop");
        Confirm();
        Assert.Equal(1000, User.softCurrency);
        Assert.Equal(15, User.premiumCurrency);
        BuyShipInShop(shop, "item_ship_cruiser_1");
        Frames(30);
        Assert.NotNull(User.GetAvailableShipByType("cruiser"));
        Assert.Equal(500, User.softCurrency);
        Assert.True(GameRun.TickUntil(() => Server("softCurrency") == 500, 300));
        Assert.Equal(15, Server("premiumCurrency"));
    }

    [Fact]
    public void FreePackTakenTwiceIsRefusedAndThePacksRoomsStay()
    {
        // The packs' box offers the free pack: taken, it opens and shows its rooms.
        ShopUI shop = ShopInHangar();
        ShopClick(shop, ShopUI.CATEGORY_PACKS, "item_pack_free");
        Confirm();
        PopupOpenPack open = Popup<PopupOpenPack>();
        Assert.NotNull(open);
        Frames(60);
        open.OnBackPressed(); // the swipe opens the box
        open.OnBackPressed(); // then the box bursts and shows its rooms
        // One after the other: the laser, then the shield, a support room.
        PopupRewardsPack pack = Popup<PopupRewardsPack>();
        Assert.True(GameRun.TickUntil(() => pack.roomName.Tid == "TID_ROOM_SHIELD", 600), "the shield is not shown");
        Assert.Equal("Support", pack.roomType.text);
        Click(pack, "OnClosePopup");
        Assert.Equal(500, User.softCurrency);
        Assert.Equal(1, Rooms("weapon_001"));
        Assert.Equal(1, Rooms("support_001"));
        // Taken again at once, the box is the paid pack, with the time left until the free one.
        ShopBox box = Box(shop, ShopUI.CATEGORY_PACKS, "item_pack_rooms");
        Assert.True(((PackShopButton)box).timerContainer.activeSelf);
        Assert.Equal("Room pack", box.title.text);
        ShopClick(shop, ShopUI.CATEGORY_PACKS, "item_pack_rooms");
        Confirm("Buy Room pack?");
        Assert.True(GameRun.TickUntil(() => Rooms("weapon_001") == 2, 300), "the paid pack did not open");
        Assert.Equal(400, User.softCurrency);
        // The next start has the packs' rooms, and the free pack is still refused: the box is the paid pack, with its time left.
        Assert.True(GameRun.TickUntil(() => Server("softCurrency") == 400 && GameRun.ServerPlayer.User["inventory"]["room"]["support_001"].ToString() == "2", 300));
        StartsAgain();
        Assert.Equal(2, Rooms("weapon_001"));
        Assert.Equal(2, Rooms("support_001"));
        Assert.True(((PackShopButton)Box(OpenShop(), ShopUI.CATEGORY_PACKS, "item_pack_rooms")).timerContainer.activeSelf);
    }

    [Fact]
    public void PaidStorePurchaseGrantsThePremiumCurrency()
    {
        // A new player's ways into the shop on the top bar are off while the captain speaks; answered, the player taps the store's pack in the
        // shop, and the store answers it paid.
        Land(true);
        TopUI top = Object.FindObjectOfType<TopUI>();
        Assert.DoesNotContain(new[] { top.shopBtn, top.softCurrency, top.pCurrency }, IsOn);
        MapTests.TakeTheMainMission(User.missionData);
        ShopClick(OpenShop(), ShopUI.CATEGORY_CURRENCY, "credits_001");
        Frames(10);
        Assert.Equal(20, User.premiumCurrency);
        GoogleIAB.TestPurchase("sandstorm.gems.100");
        GameRun.TickUntil(() => User.premiumCurrency != 20, 3000);
        Assert.Equal(120, User.premiumCurrency);
        Assert.Equal(120, Server("premiumCurrency"));
    }

    [Fact]
    public void NotEnoughCurrencyOffersPCWhoseUnpaidPurchaseGrantsNothing()
    {
        ShopUI shop = ShopInHangar(-500, -20);
        BuyShipInShop(shop, "item_ship_cruiser_1");
        PopupBuySC buySC = Popup<PopupBuySC>();
        Frames(1);
        Assert.Equal("Not enough coins", buySC.m_title.text);
        buySC.OnBuy();
        PopupBuyPC buyPC = Popup<PopupBuyPC>();
        Assert.NotNull(buyPC);
        Frames(1);
        Assert.Equal("Not enough gems", buyPC.m_title.text);
        // It offers the store's pack that covers the lack, at the game's own price (the store knows none here).
        Assert.Equal("x100", buyPC.m_packPCAmount.text);
        Assert.Equal("$0.99", buyPC.m_buyButtonLabel.text);
        Assert.Null(User.GetAvailableShipByType("cruiser"));
        bool failed = false;
        System.Action<string, int> onFailed = (e, c) => failed = true;
        GoogleIABManager.purchaseFailedEvent += onFailed;
        buyPC.OnBuy();
        Frames(30);
        GoogleIABManager.purchaseFailedEvent -= onFailed;
        Assert.True(failed);
        Assert.Equal(0, User.premiumCurrency);
        Assert.Null(User.GetAvailableShipByType("cruiser"));
    }

    static bool AdOffered(object _ui)
    {
        AdFlowController flow = (AdFlowController)Field(_ui, "adFlowController");
        return flow != null && (bool)typeof(AdFlowController).GetProperty("IsAdAvailable", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(flow);
    }

    [Fact]
    public void RewardedAdInTheHangarSpeedsUpTheRepairThenCoolsDown()
    {
        MoPub.TestFill = true;
        NewHangarUI hangar = EnterHangar(_hpLost: 400);
        ShipData ship = User.currentShip;
        Assert.True(GameRun.TickUntil(() => AdOffered(hangar), 3000), "the hangar offers no ad");
        Click(hangar, "OnPlayAd");
        GameRun.TickUntil(() => ship.currentHP == ship.GetMaxHP(), 600);
        MoPub.TestFill = false;
        Assert.Equal(ship.GetMaxHP(), ship.currentHP);
        Assert.Equal(0, User.inventoryData.GetAmount(InventoryData.EItemType.ITEM, "item_repair_ad"));
        Assert.False(InstanceManager.AdsManager.Zones_IsEntitledToAd(AdsManager.EZone.ShipRepair));
    }

    internal static PlunderBox Box(PopupPlunder _popup, int _i) { return ((PlunderBox[])Field(_popup, "plunderBoxes"))[_i]; }

    [Fact]
    public void AdCapReachedRefusesTheNextAd()
    {
        // The victory's plunder offers its extra box for an ad; the player watches it.
        MoPub.TestFill = true;
        PopupPlunder popup = BattleTests.WinTheExtraPlunder();
        Assert.True(GameRun.TickUntil(() => Box(popup, 1).IsAdEnabled, 3000), "the plunder offers no ad");
        popup.OnPlunderButtonClickedEvent(Box(popup, 1).gameObject);
        Assert.True(GameRun.TickUntil(() => InstanceManager.PlunderManager.rewardData != null && Box(popup, 1).isCompleted, 3000));
        popup.OnCloseClicked(popup.gameObject);
        // The ship sails on to the city, then back to the town: the next victory's plunder offers no ad.
        MapTests.SailTo(MapTests.ArrivedAt("node_city"), "node_town");
        MapTests.AnswerTheBattlesPresentation(); // the dice bring main 002's battle, which the captain presents
        string log;
        BattleTests.FightToTheEnd(true, out log);
        popup = BattleTests.Plunder();
        Frames(60);
        MoPub.TestFill = false;
        Assert.False(Box(popup, 1).IsAdEnabled);
        Assert.Equal(1, InstanceManager.AdsManager.Zones_GetTotalAdsWatched(AdsManager.EZone.ScPlunder));
    }

    [Fact]
    public void StarterPackOfferIsBoughtThroughTheStoreAndGranted()
    {
        // The server's customizer sends a starter pack campaign; the landed game offers it.
        string copy = GameRun.ServedWith("customizer.json", "{\"customizations\":[{\"code\":5,\"content\":{\"popups\":{\"starterPack\":{\"params\":{\"duration\":\"3\",\"campaign\":\"test\"}}}}}]}");
        Land(true, copy);
        StarterPackManager spm = InstanceManager.StarterPackManager;
        Assert.True(GameRun.TickUntil(() => Object.FindObjectOfType<PopupStarterPack>() != null && spm.ShouldSeeStarterPack(), 3000), "no starter pack offer");
        StarterPackButton button = null;
        Assert.True(GameRun.TickUntil(() => (button = Object.FindObjectOfType<StarterPackButton>()) != null && !string.IsNullOrEmpty(button.timerLabel.text), 300), "no starter pack button");
        // The 3-hour offer ends 3 hours after its start, to the second.
        Assert.Equal(10800, spm.GetTimeLeft() + InstanceManager.RequestNetwork.GetServerTime() - InstanceManager.MyUserData.FlagsData.GetFlagAsDouble("starterPack", "starterPackTimeStart"));
        // The pack's price is the game's own (the store knows none here); its lines give its items' amounts.
        PopupStarterPack offer = Popup<PopupStarterPack>();
        Assert.Equal("$1.99", offer.PackA_priceLabel.text);
        Assert.Equal("10", offer.PackA_line1Label.text);
        Frames(30); // the player reads the offer
        offer.OnPackAClick();
        Frames(10);
        Assert.Equal(20, User.premiumCurrency);
        GoogleIAB.TestPurchase("sandstorm.starter.01");
        GameRun.TickUntil(() => User.premiumCurrency != 20, 3000);
        Assert.False(spm.ShouldSeeStarterPack());
        Assert.True(button == null);
        Assert.Equal(30, User.premiumCurrency);
        Assert.Equal(600, User.softCurrency);
        // The purchase's waiting popup closed first, then the offer: the landing's flow goes on to its next task.
        Assert.True(GameRun.TickUntil(() => !(UISceneController.Instance.GetFlowTaskPending() is DefaultTask), 300), "the flow still waits for the closed offer");
        // The next start keeps the pack's items.
        LandAgain(true);
        Assert.Equal(30, User.premiumCurrency);
        Assert.Equal(600, User.softCurrency);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void InventoryKeepsItsItemsAndOpensAHeldPackOnLoad(bool online)
    {
        MapTests.LandAndTakeTheMainMission(online);
        // The player buys soft currency in the shop: the game's offline network keeps the player's data as it is then; it also holds a pack.
        ShopClick(OpenShop(), ShopUI.CATEGORY_CURRENCY, "item_sc_shop");
        Confirm();
        GameRun.ChangeState(online, (user, flags) => ((user["inventory"] ??= new System.Text.Json.Nodes.JsonObject())["item"] ??= new System.Text.Json.Nodes.JsonObject())["item_pack_rooms"] = 1);
        // The player starts the program again on the same data folder: the held pack is opened.
        LandAgain(online);
        Assert.Equal(1000, User.softCurrency);
        Assert.Equal(ShipData.EState.IDLE, User.currentShip.CurrentState); // the ship keeps its state: the hangar offers its upgrade
        GameRun.TickUntil(() => User.inventoryData.GetItems(InventoryData.EItemType.ROOM).Count > 0, 3000);
        Assert.Equal(2, User.inventoryData.GetItems(InventoryData.EItemType.ROOM).Values.Sum());
        // The opened pack was used up: the next start keeps its rooms and opens nothing.
        LandAgain(online);
        Frames(300);
        Assert.Equal(0, User.inventoryData.GetAmount(InventoryData.EItemType.ITEM, "item_pack_rooms"));
        Assert.Equal(2, User.inventoryData.GetItems(InventoryData.EItemType.ROOM).Values.Sum());
    }

    [Fact]
    public void PlunderBoughtWithSoftCurrencyGivesBothRewards()
    {
        PopupPlunder popup = BattleTests.WinTheExtraPlunder();
        long sc = User.softCurrency;
        Assert.True(GameRun.TickUntil(() => Box(popup, 1).IsAdEnabled, 3000));
        popup.OnPlunderButtonClickedEvent(Box(popup, 1).gameObject); // the ad has no fill: the box turns to soft currency
        Click(Popup<PopupMessage>(), "OnYes");
        Assert.True(GameRun.TickUntil(() => !Box(popup, 1).IsAdEnabled && !InstanceManager.PlunderManager.plunderInUse, 300));
        Assert.Equal(sc, User.softCurrency);
        popup.OnPlunderButtonClickedEvent(Box(popup, 1).gameObject);
        PlunderManager.RewardData[] rewards = null;
        GameRun.TickUntil(() => (rewards = InstanceManager.PlunderManager.rewardData) != null && rewards[1].amount > 0
            && User.softCurrency == sc - 200 + rewards[0].amount + rewards[1].amount, 3000);
        Assert.InRange(rewards[1].amount, 50, 150);
        Assert.Equal(sc - 200 + rewards[0].amount + rewards[1].amount, User.softCurrency);
    }
}
