extern alias server;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The hangar from the landed user: ship selection, upgrades, repair, tuning (purchase, parts and skins), customizer overrides, and their rules.
public class HangarTests
{
    // A player's click on a button wired in the scene to a handler of the script.
    internal static object Click(object _target, string _handler, params object[] _args)
    {
        return _target.GetType().GetMethod(_handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(_target, _args);
    }

    internal static JsonObject ServerUser()
    {
        object gs = typeof(GameRun).GetField("gameServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        return ((server::GameServer)gs).GetPlayer(InstanceManager.RequestNetwork.i_uid.ToString()).User;
    }

    static long L(JsonNode _n) { return long.Parse(_n.ToString()); }

    internal static void Frames(int _n) { GameRun.TickUntil(() => false, _n); }

    // The player walks from the tavern into the hangar of the city.
    internal static NewHangarUI EnterHangar(long _sc = 0, long _pc = 0, string _serverResources = null)
    {
        GameRun.Start(true, _serverResources);
        Assert.True(GameRun.TickUntil(() => GameRun.Landed), "the user did not land");
        UserData user = InstanceManager.MyUserData;
        user.softCurrency += _sc;
        user.premiumCurrency += _pc;
        ServerUser()["softCurrency"] = user.softCurrency;
        ServerUser()["premiumCurrency"] = user.premiumCurrency;
        InstanceManager.FlowManager.GoToLatestHangar(FlowManager.EGoToLatestHangarReason.None);
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.City && GameRun.Landed && UnityEngine.Object.FindObjectOfType<NewHangarUI>() != null, 600));
        NewHangarUI hangar = UnityEngine.Object.FindObjectsOfType<NewHangarUI>().First(h => h.transform.parent == UISceneController.Instance.transform);
        Frames(60);
        return hangar;
    }

    // The ship comes back from a battle with _lost HP less.
    static ShipData Damage(int _lost)
    {
        ShipData ship = InstanceManager.MyUserData.currentShip;
        ship.SetHP(ship.GetMaxHP() - _lost, true);
        Assert.Equal(ShipData.EState.REPAIRING, ship.CurrentState);
        return ship;
    }

    static JsonObject ServerShip(ShipData _ship)
    {
        return ((JsonArray)ServerUser()["ships"]).OfType<JsonObject>().First(x => L(x["sid"]) == _ship.sid);
    }

    static long ServerHp(ShipData _ship) { return L(ServerShip(_ship)["hp"]); }

    [Fact]
    public void RepairSpeedUpPaysSoftCurrency()
    {
        NewHangarUI hangar = EnterHangar(1000);
        ShipData ship = Damage(400);
        int price = ship.GetRepairPrice();
        Assert.True(price > 300);
        Click(hangar, "OnSpeedUp");
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal(ship.GetMaxHP(), ship.currentHP);
        Assert.Equal(1500 - price, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => ServerHp(ship) == ship.GetMaxHP(), 100));
        Assert.Equal(1500 - price, L(ServerUser()["softCurrency"]));
    }

    [Fact]
    public void RepairIsFreeWhenCheap()
    {
        NewHangarUI hangar = EnterHangar();
        ShipData ship = Damage(30);
        Click(hangar, "OnSpeedUp");
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal(500, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => ServerHp(ship) == ship.GetMaxHP(), 100));
    }

    [Fact]
    public void RepairWithoutEnoughCurrencyTakesTheLackOfResourcesPath()
    {
        NewHangarUI hangar = EnterHangar();
        ShipData ship = Damage(900);
        Click(hangar, "OnSpeedUp");
        Frames(5);
        Assert.Equal(ShipData.EState.REPAIRING, ship.CurrentState);
        Assert.Equal(500, InstanceManager.MyUserData.softCurrency);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PopupBuySC>());
    }

    // An upgrade to fighter_2 runs (started as the upgrade panel does once paid).
    static ShipData Upgrading()
    {
        ShipData ship = InstanceManager.MyUserData.currentShip;
        ship.StartUpgrade("ship_fighter_2", 120);
        Assert.Equal(ShipData.EState.UPGRADING, ship.CurrentState);
        return ship;
    }

    [Fact]
    public void UpgradeSpeedUpPaysPremiumCurrency()
    {
        NewHangarUI hangar = EnterHangar(0, 100);
        ShipData ship = Upgrading();
        int price = RulesManager.Instance.TimeToPC((long)ship.GetTimeToChageState());
        Assert.True(price > 0);
        Click(hangar, "OnSpeedUp");
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal("ship_fighter_2", ship.sku);
        Assert.Equal(120 - price, InstanceManager.MyUserData.premiumCurrency);
        Assert.True(GameRun.TickUntil(() => L(ServerUser()["premiumCurrency"]) == 120 - price, 100));
    }

    [Fact]
    public void AnUpgradeAlreadyRunningIsNotRestarted()
    {
        EnterHangar();
        ShipData ship = Upgrading();
        double end = ship.endUpgradingTime;
        Frames(30);
        ship.StartUpgrade("ship_fighter_1", 500);
        Assert.Equal("ship_fighter_2", ship.upgradeSku);
        Assert.Equal(end, ship.endUpgradingTime);
    }

    // CustomizationUI's buy button asks the shop for the selected box's item; the player confirms.
    static void BuyTuning(string _sku)
    {
        InstanceManager.ShopManager.BuyItem(_sku, true, false);
        Frames(5);
        PopupMessage confirm = UnityEngine.Object.FindObjectsOfType<PopupMessage>().First(p => p.gameObject.activeInHierarchy);
        Click(confirm, "OnYes");
        Assert.True(GameRun.TickUntil(() => InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount(_sku) == 1, 1000));
    }

    [Fact]
    public void BuyingATuningItemPaysAndStocksIt()
    {
        // The player picks the skin on the tuning screen, buys it and confirms.
        NewHangarUI hangar = EnterHangar();
        CustomizationUI ui = hangar.customizationUI;
        Click(hangar, "OnTunningButtonClicked");
        Assert.True(GameRun.TickUntil(() => ui.currentCustomizationPage != CustomizationUI.ECustomizationPage.None && ui.scrollView.gameObject.activeSelf, 1000));
        Click(ui, "OnButtonSkinsClicked");
        Assert.True(GameRun.TickUntil(() => ui.currentCustomizationPage == CustomizationUI.ECustomizationPage.Skins && ui.scrollView.gameObject.activeSelf, 1000));
        GameObject skin = Box(ui, "skin_fighter_gold");
        UIEventListener.Get(skin).onClick(skin);
        Click(ui, "OnButtonBuyClicked");
        Frames(5);
        Click(UnityEngine.Object.FindObjectsOfType<PopupMessage>().First(p => p.gameObject.activeInHierarchy), "OnYes");
        Assert.True(GameRun.TickUntil(() => InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount("skin_fighter_gold") == 1, 1000));
        Assert.Equal(300, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => L(ServerUser()["softCurrency"]) == 300, 100));
    }

    [Fact]
    public void CustomizerOverridesTheRulesTheHangarUses()
    {
        string copy = GameRun.ServedWith("customizer.json", "{\"customizations\":[{\"code\":7,\"content\":{\"rules\":{\"ships\":{\"ship_fighter_1\":{\"repairCostSC\":\"2\"}}}}}]}");
        NewHangarUI hangar = EnterHangar(0, 0, copy);
        Assert.Equal(2, DefinitionsManager.Instance.GetDefinition("ship_fighter_1").GetAsInt("repairCostSC", 0));
        ShipData ship = Damage(100);
        int price = ship.GetRepairPrice();
        Assert.Equal(2 * (ship.GetMaxHP() - ship.currentHP), price);
        Click(hangar, "OnSpeedUp");
        Assert.Equal(500 - price, InstanceManager.MyUserData.softCurrency);
    }

    [Fact]
    public void SelectingTheOtherShipMakesItCurrentAndTellsTheServer()
    {
        NewHangarUI hangar = EnterHangar();
        InstanceManager.ShopManager.BuyItem("item_ship_cruiser_1", false);
        ShipData cruiser = null;
        Assert.True(GameRun.TickUntil(() => (cruiser = InstanceManager.MyUserData.GetAvailableShipByType("cruiser")) != null, 1000));
        Assert.Equal("ship_fighter_1", InstanceManager.MyUserData.currentShip.sku);
        Click(hangar, "OnNextShip");
        Assert.Same(cruiser, InstanceManager.MyUserData.currentShip);
        Assert.Equal(cruiser.sid, InstanceManager.MyUserData.currentShipSid);
        Assert.True(GameRun.TickUntil(hangar.IsLastSelectedShipLoaded, 1000));
        Assert.Equal(cruiser.maxHP.ToString(), hangar.infoPanel.healthLabel.text);
        // The player leaves the hangar: the game tells the server the ship selected.
        Click(hangar, "OnBackFronHangarBtn");
        Assert.True(GameRun.TickUntil(() => L(ServerUser()["currentShip"]) == cruiser.sid, 1000));
    }

    // The player opens the upgrade panel from the selected ship's options.
    static ShipUpgradePanel OpenUpgrade(NewHangarUI _hangar)
    {
        Click(_hangar, "OnUpgradeShip");
        Assert.True(GameRun.TickUntil(() => _hangar.upgradePanel.gameObject.activeSelf, 1000));
        return _hangar.upgradePanel;
    }

    [Fact]
    public void StartingAnUpgradePaysSoftCurrencyAndTellsTheServer()
    {
        NewHangarUI hangar = EnterHangar(500);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        Click(OpenUpgrade(hangar), "OnStartUpgrade");
        Assert.Equal(ShipData.EState.UPGRADING, ship.CurrentState);
        Assert.Equal("ship_fighter_2", ship.upgradeSku);
        Assert.Equal(0, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => ServerShip(ship)["state"].ToString() == "UPGRADING", 1000));
        Assert.Equal(0, L(ServerUser()["softCurrency"]));
    }

    [Fact]
    public void InstantUpgradePaysPremiumCurrencyAndLevelsUp()
    {
        NewHangarUI hangar = EnterHangar();
        ShipData ship = InstanceManager.MyUserData.currentShip;
        ShipUpgradePanel panel = OpenUpgrade(hangar);
        int price = RulesManager.Instance.SoftToPC(1000) + RulesManager.Instance.TimeToPC(120);
        Click(panel, "OnInstantUpgrade");
        Assert.Equal("ship_fighter_2", ship.sku);
        Assert.Equal(2, ship.level);
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal(20 - price, InstanceManager.MyUserData.premiumCurrency);
        Assert.True(GameRun.TickUntil(() => ServerShip(ship)["sku"].ToString() == "ship_fighter_2", 1000));
        Assert.Equal(20 - price, L(ServerUser()["premiumCurrency"]));
    }

    static GameObject Box(CustomizationUI _ui, string _sku)
    {
        return _ui.scrollView.itemsContainer.GetComponentsInChildren<CustomizationItemBox>().First(b => b.GetSku() == _sku).gameObject;
    }

    [Fact]
    public void EquippingAnOwnedPartAndSkinSavesThemOnTheShip()
    {
        NewHangarUI hangar = EnterHangar();
        // Parts are shown from level 2: the ship has been upgraded.
        ShipData ship = InstanceManager.MyUserData.currentShip;
        ship.StartUpgrade("ship_fighter_2", 1);
        ship.EndUpgrade();
        BuyTuning("part_fighter_red");
        BuyTuning("skin_fighter_gold");
        CustomizationUI ui = hangar.customizationUI;
        Click(hangar, "OnTunningButtonClicked");
        Assert.True(GameRun.TickUntil(() => ui.currentCustomizationPage == CustomizationUI.ECustomizationPage.Pieces && ui.scrollView.gameObject.activeSelf, 1000));
        GameObject part = Box(ui, "part_fighter_red");
        UIEventListener.Get(part).onClick(part);
        Click(ui, "OnButtonSkinsClicked");
        Assert.True(GameRun.TickUntil(() => ui.currentCustomizationPage == CustomizationUI.ECustomizationPage.Skins && ui.scrollView.gameObject.activeSelf, 1000));
        GameObject skin = Box(ui, "skin_fighter_gold");
        UIEventListener.Get(skin).onClick(skin);
        Click(ui, "OnButtonOkClicked");
        Assert.Equal("skin_fighter_gold", ship.GetSkin());
        Assert.Equal("part_fighter_red", ship.GetPartSku(0));
        Assert.True(GameRun.TickUntil(() => ServerShip(ship)["skin"]?.ToString() == "skin_fighter_gold", 1000));
        Assert.Equal("part_fighter_red", ServerShip(ship)["parts"][0].ToString());
    }
}
