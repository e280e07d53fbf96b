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

    [Fact]
    public void TransactionConvertsMissingSoftCurrencyWithPCThroughPopupBuySC()
    {
        Land(true);
        User.softCurrency = 400;
        ServerUser()["softCurrency"] = 400L;
        InstanceManager.ShopManager.BuyItem("item_ship_cruiser_1", false);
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
    public void ShopBuysAShipSoftCurrencyAndARoomPackThatOpens()
    {
        Land(true);
        ShopManager shop = InstanceManager.ShopManager;
        shop.BuyItem("item_ship_cruiser_1", false);
        Ticks(30);
        Assert.NotNull(User.GetAvailableShipByType("cruiser"));
        Assert.Equal(0, User.softCurrency);
        shop.BuyItem("item_sc_shop", false);
        Ticks(30);
        Assert.Equal(500, User.softCurrency);
        Assert.Equal(15, User.premiumCurrency);
        shop.BuyItem("item_pack_rooms", false);
        PopupOpenPack open = Popup<PopupOpenPack>();
        Assert.NotNull(open);
        Assert.Equal(400, User.softCurrency);
        Assert.Equal(3, DefinitionsManager.Instance.GetSkuList("rooms").Sum(r => User.inventoryData.GetAmount(InventoryData.EItemType.ROOM, r)));
        open.OnBackPressed();
        UISceneController.Instance.OpenPopupPackRewards(); // the box animation's event
        Assert.NotNull(Popup<PopupRewardsPack>());
        Assert.Equal(400, Server("softCurrency"));
        Assert.Equal(15, Server("premiumCurrency"));
    }

    [Fact]
    public void FreePackWaitsForItsTimerOnceTaken()
    {
        Land(false);
        Assert.True(InstanceManager.ShopManager.IsFreePack());
        InstanceManager.ShopManager.BuyItem("item_pack_free", false);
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
        Land(true);
        User.softCurrency = 0;
        User.premiumCurrency = 0;
        InstanceManager.ShopManager.BuyItem("item_ship_cruiser_1", false);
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

    static void WatchAd(AdsManager.EZone zone)
    {
        AdFlowController flow = new AdFlowController();
        flow.Setup(zone, ok => { }, ok => { });
        flow.OnAdClicked();
        Ticks(60);
    }

    [Fact]
    public void RewardedAdGrantsItsItemThenCoolsDown()
    {
        Land(true);
        MoPub.TestFill = true;
        InstanceManager.AdsManager.Init();
        Assert.True(GameRun.TickUntil(() => InstanceManager.AdsManager.IsReady, 3000));
        WatchAd(AdsManager.EZone.ShipRepair);
        MoPub.TestFill = false;
        Assert.Equal(1, User.inventoryData.GetAmount(InventoryData.EItemType.ITEM, "item_sc_100"));
        Assert.False(InstanceManager.AdsManager.Zones_IsEntitledToAd(AdsManager.EZone.ShipRepair));
    }

    [Fact]
    public void AdCapReachedRefusesTheNextAd()
    {
        Land(true);
        MoPub.TestFill = true;
        InstanceManager.AdsManager.Init();
        GameRun.TickUntil(() => InstanceManager.AdsManager.IsReady, 3000);
        WatchAd(AdsManager.EZone.ScPlunder);
        WatchAd(AdsManager.EZone.ScPlunder);
        MoPub.TestFill = false;
        Assert.Equal(1, InstanceManager.AdsManager.Zones_GetTotalAdsWatched(AdsManager.EZone.ScPlunder));
        Assert.Equal(1, User.inventoryData.GetAmount(InventoryData.EItemType.ITEM, "item_sc_100"));
    }

    [Fact]
    public void StarterPackOfferIsBoughtThroughTheStoreAndGranted()
    {
        Land(true);
        StarterPackManager spm = InstanceManager.StarterPackManager;
        spm.SetCampaignData("test", 24, null, new System.Collections.Generic.List<string>(), new System.Collections.Generic.List<string>());
        spm.Init();
        Assert.NotNull(spm.GetShowPopupTask());
        Assert.True(spm.ShouldSeeStarterPack());
        StarterPackButton button = new GameObject("StarterPackButton").AddComponent<StarterPackButton>();
        button.timerLabel = button.gameObject.AddComponent<UILabel>();
        Ticks(2);
        Assert.False(string.IsNullOrEmpty(button.timerLabel.text));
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
        PopupPlunder popup = InstanceManager.PopupFactory.GetPopupPlunder();
        popup.SetupPlunder(true, false, "1");
        PlunderBox[] boxes = (PlunderBox[])typeof(PopupPlunder).GetField("plunderBoxes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(popup);
        popup.OnPlunderButtonClickedEvent(boxes[1].gameObject);
        PlunderManager.RewardData[] rewards = null;
        GameRun.TickUntil(() => (rewards = InstanceManager.PlunderManager.rewardData) != null && rewards[1].amount > 0
            && User.softCurrency == 500 - 200 + rewards[0].amount + rewards[1].amount, 3000);
        Assert.InRange(rewards[1].amount, 50, 150);
        Assert.Equal(500 - 200 + rewards[0].amount + rewards[1].amount, User.softCurrency);
    }
}
