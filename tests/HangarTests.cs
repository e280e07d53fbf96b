using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The hangar, entered from the city by a player who has played before: ship purchase and selection, upgrades, repair, tuning (purchase, parts and skins), customizer overrides, and their rules.
public class HangarTests
{
    // A player's click on a button wired in the scene to a handler of the script.
    internal static object Click(object _target, string _handler, params object[] _args)
    {
        // The handler is found by name, private ones included. The name must match exactly one
        // method: GetMethod throws on overloads, and a missing name makes Invoke fail on null. The
        // handler's return value is passed back.
        return _target.GetType().GetMethod(_handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(_target, _args);
    }

    /// <summary>
    /// Unlike EditShipTests.L, a missing node throws here.
    /// </summary>
    static long L(JsonNode _n) { return long.Parse(_n.ToString()); }

    /// <summary>
    /// The condition is never met, so exactly _n frames tick.
    /// </summary>
    internal static void Frames(int _n) { GameRun.TickUntil(() => false, _n); }

    // The player starts the game again, on the same data folder and server, and lands in the city where the ship is docked.
    internal static void StartsAgain(bool _online = true)
    {
        GameRun.LandAgain(_online);
        Assert.True(GameRun.TickUntil(() => UnityEngine.Object.FindObjectOfType<CityUI>() != null), "the user did not land in the city");
    }

    // A player who has played before starts the game again: the server (offline: the game's offline network) holds the player as it would after
    // some play, the tutorials _played played, and what _state sets of the user and flags.
    internal static void ReturningPlayer(bool _online, string _serverResources, IEnumerable<string> _played, Action<JsonObject, JsonObject> _state)
    {
        // The first landing creates the player. The state is changed, then the second landing
        // makes the game read it.
        GameRun.Land(_online, _serverResources);
        GameRun.ChangeState(_online, (user, flags) =>
        {
            // The tutorial flags are replaced by exactly _played, each set to "1".
            flags["tutorial"] = new JsonObject(_played.Select(t => KeyValuePair.Create(t, (JsonNode)"1")));
            _state(user, flags);
        });
        GameRun.LandAgain(_online);
    }

    // A returning player lands in the city (the ship docked there, the first two main missions completed, the city's and the hangar's tutorials
    // played, and _tutorials), with _sc, _pc more currency and _rooms more rooms than a new player's, its ship back from a battle with _hpLost HP
    // less, repairing, and what _state sets.
    internal static CityUI LandInTheCity(long _sc = 0, long _pc = 0, string _serverResources = null, bool _online = true, int _hpLost = 0, string[] _tutorials = null, Action<JsonObject, JsonObject> _state = null, params string[] _rooms)
    {
        // These six tutorials are always played; _tutorials adds to them, and _state may remove
        // some.
        ReturningPlayer(_online, _serverResources, new[] { "TeachTavern", "TeachShop", "TeachArena", "TeachFleet", "EditShip", "UpgradeShip" }.Concat(_tutorials ?? new string[0]), (user, flags) =>
        {
            // The amounts are added to a new player's: with 500 soft currency to start, _sc of
            // 1000 gives 1500.
            user["softCurrency"] = L(user["softCurrency"]) + _sc;
            user["premiumCurrency"] = L(user["premiumCurrency"]) + _pc;
            user["missions"] = JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_mm02\",\"mainMission\":{\"sku\":\"mission_mm03\",\"state\":\"UNLOCKED\"}}");
            // The whole inventory is replaced by rooms only. Duplicates are counted, so two
            // "laser_101" become {"laser_101": 2}.
            user["inventory"] = new JsonObject { ["room"] = new JsonObject(_rooms.GroupBy(r => r).Select(g => KeyValuePair.Create(g.Key, (JsonNode)g.Count()))) };
            if (_hpLost > 0)
            {
                // Only the first ship is damaged. Its HP counts down from the max the game read at
                // the first landing, and its repair starts at the current server time.
                JsonNode ship = user["ships"][0];
                ship["hp"] = InstanceManager.MyUserData.currentShip.GetMaxHP() - _hpLost;
                ship["state"] = "REPAIRING";
                ship["startRepairingTime"] = InstanceManager.RequestNetwork.GetServerTime() * 1000;
            }
            // The player lands at the city's node.
            flags["worldMap"] = new JsonObject { ["node"] = "node_city" };
            _state?.Invoke(user, flags);
        });
        CityUI city = null;
        Assert.True(GameRun.TickUntil(() => (city = UnityEngine.Object.FindObjectOfType<CityUI>()) != null), "the user did not land in the city");
        // Online, the city first shows the day's new daily missions in the inbox; the player closes it.
        PopupInbox inbox = null;
        // Offline the wait is skipped, and inbox stays null.
        Assert.True(!_online || GameRun.TickUntil(() => (inbox = InstanceManager.PopupManager.GetLastPopup() as PopupInbox) != null, 600), "the daily missions are not shown");
        inbox?.OnCloseButton();
        // The hangar button alone is not enough: the flow must allow input and no popup may
        // remain.
        Assert.True(GameRun.TickUntil(() => city.hangarButton.IsEnabled && UISceneController.Instance.GetFlowTaskIsEnabled() && InstanceManager.PopupManager.GetLastPopup() == null, 600), "the hangar button is off");
        return city;
    }

    // That player walks from the city into its hangar.
    internal static NewHangarUI EnterHangar(long _sc = 0, long _pc = 0, string _serverResources = null, bool _online = true, int _hpLost = 0, params string[] _rooms)
    {
        Click(LandInTheCity(_sc, _pc, _serverResources, _online, _hpLost, null, null, _rooms), "OnHangarBtn");
        // More than one NewHangarUI may exist; the one under the scene controller is the one
        // shown.
        NewHangarUI hangar = UnityEngine.Object.FindObjectsOfType<NewHangarUI>().First(h => h.transform.parent == UISceneController.Instance.transform);
        Frames(60);
        return hangar;
    }

    // In the city, the captain teaches editing the ship, then upgrading it; the player follows both tutorials, the free pack's laser at hand.
    internal static NewHangarUI FollowTheEditAndUpgradeTutorials(CityUI _city)
    {
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.EditShip, 600), "no edit tutorial");
        // The captain points at the hangar button, then at the edit button.
        Click(_city, "OnHangarBtn");
        NewHangarUI hangar = UnityEngine.Object.FindObjectsOfType<NewHangarUI>().First(h => h.transform.parent == UISceneController.Instance.transform);
        Assert.True(GameRun.TickUntil(() => IsOn(hangar.infoPanel.shipOptions.editBtn), 600), "the edit button is off");
        Click(hangar, "OnEditShip");
        EditShipUI ui = hangar.editShipUI;
        Assert.True(GameRun.TickUntil(() => EditShipTests.Slots(ui).Count == 5 && !ui.isMoveIn, 300));
        // It shows the laser to install in the empty attack slot, then the accept button, then the back button.
        EditShipTests.DropOnSlot(ui, "weapon_001", EditShipTests.Slots(ui).First(x => x.category == RoomData.ERoomCategory.ATTACK && x.asignedButton.data.IsEmpty()));
        PopupItemPresentation room = null;
        Assert.True(GameRun.TickUntil(() => (room = InstanceManager.PopupManager.GetLastPopup() as PopupItemPresentation) != null, 300), "the room is not presented");
        room.OnPopupClose();
        Click(ui, "OnAcceptButton");
        Assert.True(GameRun.TickUntil(() => hangar.backToCityBtn.IsEnabled && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.EditShip), 600), "no back button");
        // The hangar's back button, which the city handles too (its camera goes back to the city's view).
        Click(hangar, "OnBackFronHangarBtn");
        _city.OnBackFronHangarBtn();
        // Back in the city, the captain leads the player to the hangar again and points at the upgrade button.
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.UpgradeShip, 600), "no upgrade tutorial");
        Assert.True(GameRun.TickUntil(() => IsOn(hangar.infoPanel.shipOptions.upgradeBtn), 600), "the upgrade button is off");
        ShipUpgradePanel panel = OpenUpgrade(hangar);
        Assert.True(GameRun.TickUntil(() => IsOn(panel.startUpgradeBtn.gameObject) && UISceneController.Instance.TutorialArrowIsActive, 300), "no pointer on the start button");
        Click(panel, "OnStartUpgrade");
        // Its soft currency short of the price, the player pays the lack with premium currency, then speeds the upgrade up as the captain says.
        PopupBuySC buy = null;
        Assert.True(GameRun.TickUntil(() => (buy = InstanceManager.PopupManager.GetLastPopup() as PopupBuySC) != null, 300), "no popup to buy soft currency");
        buy.OnBuy();
        Click(MiscTests.ShowSpeechOptions(() => { }, 1)[0], "OnSelect");
        Assert.True(GameRun.TickUntil(() => IsOn(hangar.infoPanel.shipOptions.speedUpBtn.gameObject), 300), "no speed-up button");
        Click(hangar, "OnSpeedUp");
        // The tutorial over, the ship is upgraded, both tutorials are recorded played and the edit button is on.
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.None && IsOn(hangar.infoPanel.shipOptions.editBtn), 600), "the edit button is off");
        return hangar;
    }

    [Fact]
    public void AfterTheArenaTutorialTheCaptainTeachesEditingThenUpgradingTheShip()
    {
        // A player back in the city after the arena tutorial, with the free pack's rooms, has not edited nor upgraded its ship yet.
        CityUI city = LandInTheCity(_online: false, _state: (user, flags) => { ((JsonObject)flags["tutorial"]).Remove("EditShip"); ((JsonObject)flags["tutorial"]).Remove("UpgradeShip"); }, _rooms: new[] { "weapon_001", "support_001" });
        FollowTheEditAndUpgradeTutorials(city);
        // The tutorial's upgrade takes the fighter to its second level.
        Assert.Equal("ship_fighter_2", InstanceManager.MyUserData.currentShip.sku);
        // The next start has them played.
        StartsAgain(false);
        Assert.True(InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.EditShip) && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.UpgradeShip));
    }

    // The ship back from a battle, repairing.
    static ShipData Repairing()
    {
        ShipData ship = InstanceManager.MyUserData.currentShip;
        Assert.Equal(ShipData.EState.REPAIRING, ship.CurrentState);
        return ship;
    }

    static JsonObject ServerShip(ShipData _ship)
    {
        return ((JsonArray)GameRun.ServerPlayer.User["ships"]).OfType<JsonObject>().First(x => L(x["sid"]) == _ship.sid);
    }

    static long ServerHp(ShipData _ship) { return L(ServerShip(_ship)["hp"]); }

    [Fact]
    public void RepairSpeedUpPaysSoftCurrency()
    {
        // 1000 extra makes 1500 soft currency, enough for this repair.
        NewHangarUI hangar = EnterHangar(1000, _hpLost: 400);
        ShipData ship = Repairing();
        int price = ship.GetRepairPrice();
        // Over 300, so the repair is a real charge and not the free cheap one.
        Assert.True(price > 300);
        Click(hangar, "OnSpeedUp");
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal(ship.GetMaxHP(), ship.currentHP);
        Assert.Equal(1500 - price, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => ServerHp(ship) == ship.GetMaxHP(), 100));
        Assert.Equal(1500 - price, L(GameRun.ServerPlayer.User["softCurrency"]));
    }

    [Fact]
    public void RepairIsFreeWhenCheap()
    {
        // Losing 30 HP is cheap enough to repair free, so the 500 are untouched.
        NewHangarUI hangar = EnterHangar(_hpLost: 30);
        ShipData ship = Repairing();
        Click(hangar, "OnSpeedUp");
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal(500, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => ServerHp(ship) == ship.GetMaxHP(), 100));
    }

    [Fact]
    public void RepairWithoutEnoughCurrencyTakesTheLackOfResourcesPath()
    {
        // Repairing 900 HP costs more than the 500 held, so the ship stays repairing and the popup
        // to buy soft currency shows.
        NewHangarUI hangar = EnterHangar(_hpLost: 900);
        ShipData ship = Repairing();
        Click(hangar, "OnSpeedUp");
        Frames(5);
        Assert.Equal(ShipData.EState.REPAIRING, ship.CurrentState);
        Assert.Equal(500, InstanceManager.MyUserData.softCurrency);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<PopupBuySC>());
    }

    // The player starts the upgrade from its panel, then speeds it up.
    static void UpgradeAndSpeedUp(NewHangarUI _hangar)
    {
        Click(OpenUpgrade(_hangar), "OnStartUpgrade");
        Assert.True(GameRun.TickUntil(() => IsOn(_hangar.infoPanel.shipOptions.speedUpBtn.gameObject), 300), "no speed-up button");
        Click(_hangar, "OnSpeedUp");
    }

    [Fact]
    public void UpgradeSpeedUpPaysPremiumCurrencyAndTheServerKeepsTheUpgrade()
    {
        // The upgrade's 1000 soft currency is paid in full from 500 plus 500.
        NewHangarUI hangar = EnterHangar(500);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        // The 120 seconds of the upgrade, priced in premium currency. The player starts with 20.
        int price = RulesManager.Instance.TimeToPC(120);
        Assert.True(price > 0);
        UpgradeAndSpeedUp(hangar);
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal("ship_fighter_2", ship.sku);
        Assert.Equal(20 - price, InstanceManager.MyUserData.premiumCurrency);
        Assert.True(GameRun.TickUntil(() => L(GameRun.ServerPlayer.User["premiumCurrency"]) == 20 - price, 100));
        Assert.True(GameRun.TickUntil(() => ServerShip(ship)["sku"].ToString() == "ship_fighter_2" && ServerShip(ship)["state"].ToString() == "IDLE", 100));
    }

    [Fact]
    public void AnUpgradeAlreadyRunningIsNotRestarted()
    {
        // The player starts the upgrade to fighter_2 from its panel.
        NewHangarUI hangar = EnterHangar(500);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        Click(OpenUpgrade(hangar), "OnStartUpgrade");
        Assert.Equal(ShipData.EState.UPGRADING, ship.CurrentState);
        double end = ship.endUpgradingTime;
        // Time passes first, so that a restart would move the end time.
        Frames(30);
        // A second start, even to another sku, keeps the running upgrade's target and end.
        ship.StartUpgrade("ship_fighter_1", 500);
        Assert.Equal("ship_fighter_2", ship.upgradeSku);
        Assert.Equal(end, ship.endUpgradingTime);
    }

    [Fact]
    public void CustomizerOverridesTheRulesTheHangarUses()
    {
        string copy = GameRun.ServedWith("customizer.json", "{\"customizations\":[{\"code\":7,\"content\":{\"rules\":{\"ships\":{\"ship_fighter_1\":{\"repairCostSC\":\"2\"}}}}}]}");
        NewHangarUI hangar = EnterHangar(0, 0, copy, _hpLost: 100);
        // The override's string "2" reads as the int 2.
        Assert.Equal(2, DefinitionsManager.Instance.GetDefinition("ship_fighter_1").GetAsInt("repairCostSC", 0));
        ShipData ship = Repairing();
        int hp = ship.currentHP;
        // The repair costs 2 per missing HP: with 100 HP lost, that is 200.
        Assert.Equal(2 * (ship.GetMaxHP() - hp), ship.GetRepairPrice(hp));
        int price = ship.GetRepairPrice();
        Click(hangar, "OnSpeedUp");
        // The ship repairs a point a second by the clock: the click may come a point later, for 2 less.
        Assert.InRange(500 - InstanceManager.MyUserData.softCurrency, price - 2, price);
    }

    // The player confirms the popup the game shows (reading _text there, when given).
    internal static void Confirm(string _text = null)
    {
        PopupMessage confirm = null;
        // The popup to confirm is the first active PopupMessage.
        Assert.True(GameRun.TickUntil(() => (confirm = UnityEngine.Object.FindObjectsOfType<PopupMessage>().FirstOrDefault(p => p.gameObject.activeInHierarchy)) != null, 300), "no popup to confirm");
        if (_text != null) Assert.Equal(_text, confirm.text.text);
        Click(confirm, "OnYes");
        Frames(30);
    }

    // A button of the ship's options that the player can tap.
    internal static bool IsOn(GameObject _button)
    {
        // Shown alone is not enough: a greyed button is shown but not enabled.
        return _button.activeInHierarchy && _button.GetComponent<VALLARAButton>().isEnabled;
    }

    [Fact]
    public void TheShipBoughtInTheHangarIsSelectedAndTheServersCurrentShipAtTheNextStart()
    {
        // The player shows the cruiser on sale in the hangar and buys it: it is the ship selected.
        NewHangarUI hangar = EnterHangar();
        // The cruiser takes all of a new player's 500 soft currency.
        BuyTheCruiser(hangar);
        ShipData cruiser = null;
        // A ship has sid 0 until the server gives it one.
        Assert.True(GameRun.TickUntil(() => (cruiser = InstanceManager.MyUserData.GetAvailableShipByType("cruiser")) != null && cruiser.sid != 0, 1000), "the bought ship has no sid");
        Assert.Equal(0, InstanceManager.MyUserData.softCurrency);
        Assert.Same(cruiser, InstanceManager.MyUserData.currentShip);
        Assert.Equal(cruiser.sid, InstanceManager.MyUserData.currentShipSid);
        Assert.True(GameRun.TickUntil(hangar.IsLastSelectedShipLoaded, 1000));
        Assert.Equal(cruiser.maxHP.ToString(), hangar.infoPanel.healthLabel.text);
        // The player leaves the hangar (its back button, which the city handles too): the game tells the server the ship selected. Back in the
        // hangar, its ship panel shows again.
        CityUI city = UnityEngine.Object.FindObjectOfType<CityUI>();
        Click(hangar, "OnBackFronHangarBtn");
        city.OnBackFronHangarBtn();
        Assert.True(GameRun.TickUntil(() => L(GameRun.ServerPlayer.User["currentShip"]) == cruiser.sid, 1000));
        Assert.Equal("ship_cruiser_1", ServerShip(cruiser)["sku"].ToString());
        Assert.True(GameRun.TickUntil(() => city.hangarButton.IsEnabled && !hangar.shipRoot.activeSelf, 300), "not back in the city");
        Click(city, "OnHangarBtn");
        Frames(60);
        Assert.True(hangar.shipRoot.activeSelf, "the ship panel is hidden");
        // The next start has the ship bought and selected.
        StartsAgain();
        // The fighter the player had and the cruiser.
        Assert.Equal(2, InstanceManager.MyUserData.availableShips.Count);
        Assert.Equal("ship_cruiser_1", InstanceManager.MyUserData.currentShip.sku);
        Assert.Equal(1, InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.TUNING, "skin_cruiser_1")); // its own skin, owned
    }

    // The player shows the cruiser on sale in the hangar and buys it with the hangar's buy button.
    internal static void BuyTheCruiser(NewHangarUI _hangar)
    {
        Click(_hangar, "OnNextShip");
        Assert.True(GameRun.TickUntil(() => IsOn(_hangar.infoPanel.shipOptions.buyBtn), 300), "no buy button");
        Click(_hangar, "OnBuyShip");
        Confirm();
    }

    // The player taps a greyed button: NGUI sends the touch to the object under the finger whose collider is on (the button's is off), then the
    // tooltip shown there goes once its seconds are over. The tooltip's text.
    static string TapGreyed(GameObject _button)
    {
        // A greyed button's own collider is off, so the touch goes to a child whose collider is
        // on.
        Assert.False(_button.GetComponent<Collider>().enabled); // greyed
        GameObject touched = _button.GetComponentsInChildren<Collider>().First(c => c.enabled).gameObject;
        touched.SendMessage("OnClick");
        // There must be exactly one label under the touched object.
        UILabel tooltip = touched.GetComponentsInChildren<UILabel>().Single();
        string text = tooltip.text;
        // At 90 frames the tooltip still shows; by 120 it is gone.
        Frames(90);
        Assert.True(tooltip != null && tooltip.gameObject.activeInHierarchy, "the tooltip went too soon");
        Frames(30);
        // A destroyed Unity object compares equal to null.
        Assert.True(tooltip == null, "the tooltip stays");
        return text;
    }

    [Fact]
    public void AGreyedButtonTappedTellsWhatUnlocksIt()
    {
        // A returning player who has completed only the first main mission, the second taken, no tutorial running, enters the hangar: its fighter,
        // not upgraded yet, has its tuning greyed.
        CityUI city = LandInTheCity(_online: false, _state: (user, flags) => user["missions"] = JsonNode.Parse("{\"lastCompletedMainMissionSku\":\"mission_mm01\",\"mainMission\":{\"sku\":\"mission_mm02\",\"state\":\"ACCEPTED\"}}"));
        Click(city, "OnHangarBtn");
        NewHangarUI hangar = UnityEngine.Object.FindObjectsOfType<NewHangarUI>().First(h => h.transform.parent == UISceneController.Instance.transform);
        ShipOptionButtons options = hangar.infoPanel.shipOptions;
        Assert.True(GameRun.TickUntil(() => options.tunningBtn.activeInHierarchy && !IsOn(options.tunningBtn) && IsOn(options.editBtn), 300), "no tuning button");
        Assert.False(InstanceManager.FlowManager.IsATutorialRunning());
        Assert.Equal("Upgrade your ship to customize it", TapGreyed(options.tunningBtn));
        // The cruiser, on sale, waits for the second main mission: its buy button is greyed.
        Click(hangar, "OnNextShip");
        // The buy button must show the cruiser's unlock message and have a child collider on for
        // the tap to reach it.
        Assert.True(GameRun.TickUntil(() => options.buyBtn.activeInHierarchy && hangar.GetShipSelectedSku() == "ship_cruiser_1" && options.buyBtn.GetComponentsInChildren<MessageToUnlock>().Length > 0 && options.buyBtn.GetComponentsInChildren<Collider>().Any(c => c.enabled), 300), "no buy button");
        Assert.Equal("Unlocked in chapter 1, mission 2", TapGreyed(options.buyBtn));
        // Back in the city, the arena's factions tab waits for the third main mission.
        Click(hangar, "OnBackFronHangarBtn");
        city.OnBackFronHangarBtn();
        RankingsPopup arena = SocialTests.OpenArena();
        Assert.Equal("Unlocked in chapter 1, mission 3", TapGreyed(arena.factionsWarTab));
    }

    // The player opens the upgrade panel from the selected ship's options.
    static ShipUpgradePanel OpenUpgrade(NewHangarUI _hangar)
    {
        Click(_hangar, "OnUpgradeShip");
        Assert.True(GameRun.TickUntil(() => _hangar.upgradePanel.gameObject.activeSelf, 1000));
        return _hangar.upgradePanel;
    }

    [Fact]
    public void AnUpgradeStartedIsPaidAndDoneAtTheNextStartOnceItsTimeIsOver()
    {
        NewHangarUI hangar = EnterHangar(500);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        Click(OpenUpgrade(hangar), "OnStartUpgrade");
        Assert.Equal(ShipData.EState.UPGRADING, ship.CurrentState);
        Assert.Equal("ship_fighter_2", ship.upgradeSku);
        Assert.Equal(120, ship.endUpgradingTime - ship.startUpgradeTime); // the rules' upgrade time
        Assert.Equal(0, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => ServerShip(ship)["state"].ToString() == "UPGRADING", 1000));
        Assert.Equal(0, L(GameRun.ServerPlayer.User["softCurrency"]));
        // The upgrade's time is over while the game is closed: the next start finishes it and tells the server.
        GameRun.Server.ClockOffset += 120;
        StartsAgain();
        // The ship object of the previous run is not read; the new run builds its own.
        ship = InstanceManager.MyUserData.currentShip;
        Assert.True(GameRun.TickUntil(() => ship.sku == "ship_fighter_2" && ServerShip(ship)["sku"].ToString() == "ship_fighter_2" && ServerShip(ship)["state"].ToString() == "IDLE", 300), "the upgrade was not done");
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
    }

    [Fact]
    public void InstantUpgradePaysPremiumCurrencyAndLevelsUp()
    {
        NewHangarUI hangar = EnterHangar();
        ShipData ship = InstanceManager.MyUserData.currentShip;
        ShipUpgradePanel panel = OpenUpgrade(hangar);
        // The instant price is the 1000 soft currency and the 120 seconds, both in premium
        // currency.
        int price = RulesManager.Instance.SoftToPC(1000) + RulesManager.Instance.TimeToPC(120);
        Click(panel, "OnInstantUpgrade");
        Assert.Equal("ship_fighter_2", ship.sku);
        Assert.Equal(2, ship.level);
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal(20 - price, InstanceManager.MyUserData.premiumCurrency);
        Assert.True(GameRun.TickUntil(() => ServerShip(ship)["sku"].ToString() == "ship_fighter_2", 1000));
        Assert.Equal(20 - price, L(GameRun.ServerPlayer.User["premiumCurrency"]));
    }

    static GameObject Box(CustomizationUI _ui, string _sku)
    {
        return _ui.scrollView.itemsContainer.GetComponentsInChildren<CustomizationItemBox>().First(b => b.GetSku() == _sku).gameObject;
    }

    // The player taps the item's box, buys it with the screen's buy button and confirms (reading _confirmation, when given), then taps the box to put it on.
    static void BuyAndPutOn(CustomizationUI _ui, string _sku, string _confirmation = null)
    {
        GameObject box = Box(_ui, _sku);
        // The box's tap is its NGUI listener's onClick.
        UIEventListener.Get(box).onClick(box);
        Click(_ui, "OnButtonBuyClicked");
        Confirm(_confirmation);
        Assert.True(GameRun.TickUntil(() => InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount(_sku) == 1, 1000));
        // The second tap, once the item is owned, puts it on.
        UIEventListener.Get(box).onClick(box);
    }

    [Fact]
    public void TuningItemsBoughtAndPutOnStayWithTheUpgradedShipAtTheNextStart()
    {
        // Parts are shown from level 2: the player upgrades the ship, then opens its tuning.
        NewHangarUI hangar = EnterHangar(800);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        UpgradeAndSpeedUp(hangar);
        Assert.True(GameRun.TickUntil(() => IsOn(hangar.infoPanel.shipOptions.tunningBtn), 300), "no tuning button");
        CustomizationUI ui = hangar.customizationUI;
        Click(hangar, "OnTunningButtonClicked");
        Assert.Equal("Standard fighter part", Title(ui, "part_fighter_1")); // the ship's own part, as its own skin below, is named
        Assert.Equal("Champion fighter part", Title(ui, "part_fighter_feat"));
        BuyAndPutOn(ui, "part_fighter_red", "Buy Red fighter part?");
        Assert.Equal("Standard fighter skin", SkinsTitle(ui, "skin_fighter_1"));
        BuyAndPutOn(ui, "skin_fighter_gold", "Buy Gold fighter skin?");
        // The skin bought is announced by a fast notification.
        FastNotificationView toast = null;
        Assert.True(GameRun.TickUntil(() => (toast = UnityEngine.Object.FindObjectsOfType<FastNotificationView>().FirstOrDefault(v => v.gameObject.activeInHierarchy && v.titleLabel.text == Localization.Get("TID_UI_NOTIFICATION_SKIN_UNLOCKED_TITLE"))) != null, 600), "the skin is not announced");
        Assert.Equal("Gold fighter skin", toast.bodyLabel.text);
        Click(ui, "OnButtonOkClicked");
        Assert.Equal("skin_fighter_gold", ship.GetSkin());
        Assert.Equal("part_fighter_red", ship.GetPartSku(0));
        Assert.Equal(0, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => ServerShip(ship)["skin"]?.ToString() == "skin_fighter_gold" && L(GameRun.ServerPlayer.User["softCurrency"]) == 0, 1000));
        // The next start: the items owned, the ship upgraded, idle and tuned.
        StartsAgain();
        ship = InstanceManager.MyUserData.currentShip;
        Assert.Equal("ship_fighter_2", ship.sku);
        Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
        Assert.Equal("skin_fighter_gold", ship.GetSkin());
        Assert.Equal("part_fighter_red", ship.GetPartSku(0));
        Assert.Equal(1, InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount("part_fighter_red"));
        Assert.Equal(1, InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount("skin_fighter_gold"));
        // The ship's own skin and part, which it brought at the upgrade, are owned still.
        Assert.Equal(1, InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount("skin_fighter_1"));
        Assert.Equal(1, InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount("part_fighter_1"));
        // The player chooses Spanish in the settings, then opens the tuning again: the ship's own part and skin read their Spanish names.
        SettingsUI settings = MiscTests.OpenSettingsFromTopBar();
        settings.OnLanguage();
        LanguagesUI languages = Assert.IsType<LanguagesUI>(InstanceManager.PopupManager.GetLastPopup());
        // Frames for the language table to fill.
        Host.Tick(10);
        // The table's second entry, whose Spanish names are read below.
        Click(languages.languagesTable.transform.GetChild(1).GetComponent<UIEventTrigger>(), "OnClick");
        languages.OnClosePopup();
        Host.Tick(30);
        // The back press closes the settings.
        InstanceManager.PopupManager.OnBackPressed();
        Host.Tick(30);
        Click(UnityEngine.Object.FindObjectOfType<CityUI>(), "OnHangarBtn");
        // The hangar is found again after the language change.
        hangar = UnityEngine.Object.FindObjectsOfType<NewHangarUI>().First(h => h.transform.parent == UISceneController.Instance.transform);
        Frames(60);
        ui = hangar.customizationUI;
        Click(hangar, "OnTunningButtonClicked");
        Assert.Equal("Pieza estándar de caza", Title(ui, "part_fighter_1"));
        Assert.Equal("Pieza de campeón de caza", Title(ui, "part_fighter_feat"));
        Assert.Equal("Aspecto estándar de caza", SkinsTitle(ui, "skin_fighter_1"));
    }

    // The title of the item's box on the tuning's pieces page, once shown.
    static string Title(CustomizationUI _ui, string _sku)
    {
        // The box is read only once the pieces page is shown.
        Assert.True(GameRun.TickUntil(() => _ui.currentCustomizationPage == CustomizationUI.ECustomizationPage.Pieces && _ui.scrollView.gameObject.activeSelf, 1000));
        return Box(_ui, _sku).GetComponent<CustomizationItemBox>().title.text;
    }

    // The player turns the tuning to its skins page: the title of the item's box there.
    static string SkinsTitle(CustomizationUI _ui, string _sku)
    {
        Click(_ui, "OnButtonSkinsClicked");
        Assert.True(GameRun.TickUntil(() => _ui.currentCustomizationPage == CustomizationUI.ECustomizationPage.Skins && _ui.scrollView.gameObject.activeSelf, 1000));
        return Box(_ui, _sku).GetComponent<CustomizationItemBox>().title.text;
    }
}
