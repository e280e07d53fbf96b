extern alias server;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Economy: transactions, the shop, store purchases, starter pack, plunder, ads, inventory.
public class EconomyTests
{
    static UserData User { get { return InstanceManager.MyUserData; } }

    static void Land(bool online)
    {
        GameRun.Start(online);
        Assert.True(GameRun.TickUntil(() => GameRun.Landed, 30000), "the user did not land");
    }

    // The player starts the program again offline on the same data folder.
    static void RelaunchOffline()
    {
        Host.Reset();
        foreach (System.Type t in new[] { typeof(InstanceManager), typeof(RealTimeNetwork), typeof(DebugConsole) })
            t.GetField("isShuttingDown", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, false);
        Program.Start(GameRun.DataPath, true, "http://127.0.0.1:1");
        Assert.True(GameRun.TickUntil(() => GameRun.Landed, 30000), "the user did not land again");
    }

    static JsonObject ServerUser()
    {
        var gs = (server::GameServer)typeof(GameRun).GetField("gameServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        return gs.GetPlayer(InstanceManager.RequestNetwork.uid).User;
    }

    static long Server(string key) { return long.Parse(ServerUser()[key].ToString()); }

    static T Popup<T>() where T : Component
    {
        T p = null;
        GameRun.TickUntil(() => (p = Object.FindObjectOfType(typeof(T)) as T) != null, 3000);
        return p;
    }

    static void Ticks(int n) { GameRun.TickUntil(() => false, n); }

    // A player's click on a button wired in the scene to a handler of the script.
    static object Click(object _target, string _handler, params object[] _args)
    {
        return _target.GetType().GetMethod(_handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(_target, _args);
    }

    static object Field(object _target, string _name)
    {
        return _target.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_target);
    }

    // The player opens the shop from the top bar.
    internal static ShopUI OpenShop()
    {
        TopUI top = Object.FindObjectOfType<TopUI>();
        Click(top, "OnOpenShop", top.shopBtn);
        return InstanceManager.PopupManager.GetShopOpened();
    }

    // The player taps a tab of the shop, then the box of _sku.
    static void ShopClick(ShopUI _shop, string _category, string _sku)
    {
        UIToggle.current = ((UIToggle[])Field(_shop, "tabButtons"))[System.Array.IndexOf((string[])Field(_shop, "categories"), _category)];
        UIToggle.current.value = true;
        Click(_shop, "CategoryTab");
        ShopBox box = Object.FindObjectsOfType<ShopBox>().First(b => b.transform.parent == _shop.itemsContainer && b.gameObject.activeSelf && b.Definition.Get("sku") == _sku);
        Click(_shop, "OnClickBuyButton", box.gameObject);
    }

    static void Confirm()
    {
        Click(Popup<PopupMessage>(), "OnYes");
        Ticks(30);
    }

    // The player walks from the tavern into the hangar of the city.
    static NewHangarUI EnterHangar()
    {
        InstanceManager.FlowManager.GoToLatestHangar(FlowManager.EGoToLatestHangarReason.None);
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.City && GameRun.Landed && Object.FindObjectOfType<NewHangarUI>() != null, 600));
        Ticks(60);
        return Object.FindObjectsOfType<NewHangarUI>().First(h => h.transform.parent == UISceneController.Instance.transform);
    }

    // The player lands, walks into the hangar and opens the whole shop there.
    static ShopUI ShopInHangar(bool _online)
    {
        Land(_online);
        EnterHangar();
        return OpenShop();
    }

    // The player taps the ship's box, then buy in the ship's info popup.
    internal static void BuyShipInShop(ShopUI _shop, string _sku)
    {
        ShopClick(_shop, ShopUI.CATEGORY_SHIPS, _sku);
        Click(Popup<PopupInfoShip>(), "OnBuyClicked");
    }

    [Fact]
    public void TransactionConvertsMissingSoftCurrencyWithPCThroughPopupBuySC()
    {
        ShopUI shop = ShopInHangar(true);
        User.softCurrency = 400;
        ServerUser()["softCurrency"] = 400L;
        BuyShipInShop(shop, "item_ship_cruiser_1");
        PopupBuySC popup = Popup<PopupBuySC>();
        Assert.NotNull(popup);
        popup.OnBuy();
        Ticks(60);
        Assert.Equal(0, User.softCurrency);
        Assert.Equal(19, User.premiumCurrency);
        Assert.NotNull(User.GetAvailableShipByType("cruiser"));
        GameRun.TickUntil(() => Server("premiumCurrency") == 19, 3000);
        Assert.Equal(0, Server("softCurrency"));
        Assert.Equal(19, Server("premiumCurrency"));
    }

    [Fact]
    public void ShopScreenBuysSoftCurrencyAShipAndARoomPackThatOpens()
    {
        ShopUI shop = ShopInHangar(true);
        ShopClick(shop, ShopUI.CATEGORY_CURRENCY, "item_sc_shop");
        Confirm();
        Assert.Equal(1000, User.softCurrency);
        Assert.Equal(15, User.premiumCurrency);
        BuyShipInShop(shop, "item_ship_cruiser_1");
        Ticks(30);
        Assert.NotNull(User.GetAvailableShipByType("cruiser"));
        Assert.Equal(500, User.softCurrency);
        Click(Popup<PopupInfoShip>(), "OnCloseClicked");
        Ticks(30);
        ShopClick(shop, ShopUI.CATEGORY_PACKS, "item_pack_rooms");
        Confirm();
        PopupOpenPack open = Popup<PopupOpenPack>();
        Assert.NotNull(open);
        Assert.Equal(400, User.softCurrency);
        Assert.Equal(3, DefinitionsManager.Instance.GetSkuList("rooms").Sum(r => User.inventoryData.GetAmount(InventoryData.EItemType.ROOM, r)));
        Ticks(60);
        open.OnBackPressed(); // the swipe opens the box
        open.OnBackPressed(); // then the box bursts and shows its rooms
        Assert.NotNull(Popup<PopupRewardsPack>());
        Assert.Equal(400, Server("softCurrency"));
        Assert.Equal(15, Server("premiumCurrency"));
    }

    [Fact]
    public void FreePackWaitsForItsTimerOnceTaken()
    {
        ShopUI shop = ShopInHangar(false);
        Assert.True(InstanceManager.ShopManager.IsFreePack());
        ShopClick(shop, ShopUI.CATEGORY_PACKS, "item_pack_free");
        Confirm();
        Assert.NotNull(Popup<PopupOpenPack>());
        Assert.False(InstanceManager.ShopManager.IsFreePack());
        Assert.Equal(500, User.softCurrency);
    }

    [Fact]
    public void PaidStorePurchaseGrantsThePremiumCurrency()
    {
        Land(true);
        GoogleIAB.TestPurchase("sandstorm.gems.100");
        GameRun.TickUntil(() => User.premiumCurrency != 20, 3000);
        Assert.Equal(120, User.premiumCurrency);
        Assert.Equal(120, Server("premiumCurrency"));
    }

    [Fact]
    public void NotEnoughCurrencyOffersPCWhoseUnpaidPurchaseGrantsNothing()
    {
        ShopUI shop = ShopInHangar(true);
        User.softCurrency = 0;
        User.premiumCurrency = 0;
        BuyShipInShop(shop, "item_ship_cruiser_1");
        Popup<PopupBuySC>().OnBuy();
        PopupBuyPC buyPC = Popup<PopupBuyPC>();
        Assert.NotNull(buyPC);
        Assert.Null(User.GetAvailableShipByType("cruiser"));
        bool failed = false;
        System.Action<string, int> onFailed = (e, c) => failed = true;
        GoogleIABManager.purchaseFailedEvent += onFailed;
        buyPC.OnBuy();
        Ticks(30);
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
        Land(true);
        NewHangarUI hangar = EnterHangar();
        ShipData ship = User.currentShip;
        ship.SetHP(ship.GetMaxHP() - 400, true);
        Assert.True(GameRun.TickUntil(() => AdOffered(hangar), 3000), "the hangar offers no ad");
        Click(hangar, "OnPlayAd");
        GameRun.TickUntil(() => ship.currentHP == ship.GetMaxHP(), 600);
        MoPub.TestFill = false;
        Assert.Equal(ship.GetMaxHP(), ship.currentHP);
        Assert.Equal(0, User.inventoryData.GetAmount(InventoryData.EItemType.ITEM, "item_repair_ad"));
        Assert.False(InstanceManager.AdsManager.Zones_IsEntitledToAd(AdsManager.EZone.ShipRepair));
    }

    // The victory's plunder popup, with its extra plunder offered, opened as the battle's end view opens it.
    static PopupPlunder OpenPlunder()
    {
        // After a battle the server's ads answer is long in; here the popup waits for it.
        Assert.True(GameRun.TickUntil(() => InstanceManager.AdsManager.IsReady, 3000), "no ads answer");
        PopupPlunder popup = null;
        InstanceManager.PopupFactory.GetPopupPlunderAsync(p => popup = (PopupPlunder)p);
        Assert.True(GameRun.TickUntil(() => popup != null, 300));
        popup.SetCreationMode(global::Popup.ECreationMode.Instantiated);
        popup.SetupPlunder(true, false, "1");
        InstanceManager.PopupManager.EnqueuePopup(popup);
        return popup;
    }

    static PlunderBox Box(PopupPlunder _popup, int _i) { return ((PlunderBox[])Field(_popup, "plunderBoxes"))[_i]; }

    [Fact]
    public void AdCapReachedRefusesTheNextAd()
    {
        MoPub.TestFill = true;
        Land(true);
        PopupPlunder popup = OpenPlunder();
        Assert.True(GameRun.TickUntil(() => Box(popup, 1).IsAdEnabled, 3000), "the plunder offers no ad");
        popup.OnPlunderButtonClickedEvent(Box(popup, 1).gameObject);
        Assert.True(GameRun.TickUntil(() => InstanceManager.PlunderManager.rewardData != null && Box(popup, 1).isCompleted, 3000));
        Object.Destroy(popup.gameObject);
        popup = OpenPlunder();
        Ticks(60);
        MoPub.TestFill = false;
        Assert.False(Box(popup, 1).IsAdEnabled);
        Assert.Equal(1, InstanceManager.AdsManager.Zones_GetTotalAdsWatched(AdsManager.EZone.ScPlunder));
    }

    [Fact]
    public void StarterPackOfferIsBoughtThroughTheStoreAndGranted()
    {
        // The server's customizer sends a starter pack campaign; the landed game offers it.
        string copy = GameRun.ServedWith("customizer.json", "{\"customizations\":[{\"code\":5,\"content\":{\"popups\":{\"starterPack\":{\"params\":{\"duration\":\"24\",\"campaign\":\"test\"}}}}}]}");
        GameRun.Start(true, copy);
        Assert.True(GameRun.TickUntil(() => GameRun.Landed, 30000), "the user did not land");
        StarterPackManager spm = InstanceManager.StarterPackManager;
        Assert.True(GameRun.TickUntil(() => Object.FindObjectOfType<PopupStarterPack>() != null && spm.ShouldSeeStarterPack(), 3000), "no starter pack offer");
        StarterPackButton button = null;
        Assert.True(GameRun.TickUntil(() => (button = Object.FindObjectOfType<StarterPackButton>()) != null && !string.IsNullOrEmpty(button.timerLabel.text), 300), "no starter pack button");
        Popup<PopupStarterPack>().OnPackAClick();
        Ticks(10);
        Assert.Equal(20, User.premiumCurrency);
        GoogleIAB.TestPurchase("sandstorm.starter.01");
        GameRun.TickUntil(() => User.premiumCurrency != 20, 3000);
        Assert.False(spm.ShouldSeeStarterPack());
        Assert.True(button == null);
        Assert.Equal(30, User.premiumCurrency);
        Assert.Equal(600, User.softCurrency);
    }

    [Fact]
    public void InventoryKeepsItsItemsAndOpensAHeldPackOnLoad()
    {
        Land(false);
        Transaction.GetItemTransaction("item_pack_rooms", 1).Perform();
        InstanceManager.ShopManager.BuyItem("item_ship_cruiser_1", false);
        Ticks(10);
        RelaunchOffline();
        Assert.NotNull(User.GetAvailableShipByType("cruiser"));
        Assert.Equal(1, User.inventoryData.GetAmount(InventoryData.EItemType.ITEM, "item_pack_rooms"));
        GameRun.TickUntil(() => User.inventoryData.GetItems(InventoryData.EItemType.ROOM).Count > 0, 3000);
        Assert.Equal(3, User.inventoryData.GetItems(InventoryData.EItemType.ROOM).Values.Sum());
    }

    [Fact]
    public void PlunderBoughtWithSoftCurrencyGivesBothRewards()
    {
        Land(true);
        PopupPlunder popup = OpenPlunder();
        Assert.True(GameRun.TickUntil(() => Box(popup, 1).IsAdEnabled, 3000));
        popup.OnPlunderButtonClickedEvent(Box(popup, 1).gameObject); // the ad has no fill: the box turns to soft currency
        Click(Popup<PopupMessage>(), "OnYes");
        Assert.True(GameRun.TickUntil(() => !Box(popup, 1).IsAdEnabled && !InstanceManager.PlunderManager.plunderInUse, 300));
        Assert.Equal(500, User.softCurrency);
        popup.OnPlunderButtonClickedEvent(Box(popup, 1).gameObject);
        PlunderManager.RewardData[] rewards = null;
        GameRun.TickUntil(() => (rewards = InstanceManager.PlunderManager.rewardData) != null && rewards[1].amount > 0
            && User.softCurrency == 500 - 200 + rewards[0].amount + rewards[1].amount, 3000);
        Assert.InRange(rewards[1].amount, 50, 150);
        Assert.Equal(500 - 200 + rewards[0].amount + rewards[1].amount, User.softCurrency);
    }
}
