/*
 * Drives the hangar's ship-editing screen through its own handlers, then checks the client's user
 * data and the test server's stored player. EditShip enters the hangar with extra rooms in the
 * inventory, opens editing and waits for the slots. DropOnSlot imitates a finger dragging an
 * inventory room onto a slot. Server checks read the server player's JSON through ServerInventory,
 * ServerRooms and L. They poll with TickUntil after OnAcceptButton, because the client's changes
 * reach the server later.
 */
extern alias server;
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using static HangarTests;

// Editing the ship in the hangar: rooms from the inventory into the ship's slots, upgrade and unbolt, and the slot rules.
public class EditShipTests
{
    static long Inventory(string _sku)
    {
        return InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, _sku);
    }

    static long ServerInventory(string _sku)
    {
        // Each null-conditional step lets a player with no inventory, no room map or no entry for
        // the sku read as 0 through L.
        return L(GameRun.ServerPlayer.User["inventory"]?["room"]?[_sku]);
    }

    /// <summary>
    /// A missing node counts as 0; otherwise the node's text is parsed, so a stored 4 gives 4.
    /// </summary>
    static long L(JsonNode _n) { return _n == null ? 0 : long.Parse(_n.ToString()); }

    static string[] ServerRooms()
    {
        // Matches the server's ship by sid with the client's current ship; First throws, and so
        // fails the test, when the server has no such ship.
        JsonObject ship = ((JsonArray)GameRun.ServerPlayer.User["ships"]).OfType<JsonObject>().First(x => L(x["sid"]) == InstanceManager.MyUserData.currentShip.sid);
        // A ship with no rooms array gives an empty list, so Contains checks return false rather
        // than throw.
        return ((ship["rooms"] as JsonArray) ?? new JsonArray()).Select(r => r.ToString()).ToArray();
    }

    internal static System.Collections.Generic.List<EditShipSlot> Slots(EditShipUI _ui)
    {
        // Reads the UI's private slot list by reflection, so counts and contents follow the
        // screen's current state.
        return (System.Collections.Generic.List<EditShipSlot>)typeof(EditShipUI).GetField("editShipSlots", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_ui);
    }

    // From the hangar, with these rooms more in the inventory, the player opens the ship editing.
    static EditShipUI EditShip(params string[] _rooms)
    {
        // The rooms go in as the last argument, which EditShip's callers use as the extra
        // inventory rooms.
        NewHangarUI hangar = EnterHangar(0, 0, null, true, 0, _rooms);
        Click(hangar, "OnEditShip");
        EditShipUI ui = hangar.editShipUI;
        // Drops and clicks wait until five slots are built and the opening move is over, up to 300
        // ticks.
        Assert.True(GameRun.TickUntil(() => Slots(ui).Count == 5 && !ui.isMoveIn, 300));
        return ui;
    }

    // The player drags the room's button from the inventory and lets it go over the slot's button on the screen.
    internal static void DropOnSlot(EditShipUI _ui, string _sku, EditShipSlot _slot)
    {
        // Only an active button with data for the sku is taken; First throws when the inventory
        // does not list it.
        RoomButton b = _ui.roomInventory.GetRoomButtons().First(x => x.gameObject.activeSelf && x.data != null && x.data.sku == _sku);
        _ui.OnDragRoomButtonFromInventory(b.gameObject, new Vector2(0f, 1f));
        // The UI's private camera turns the slot button's world position into the screen point the
        // mouse must sit on.
        Camera cam = (Camera)typeof(EditShipUI).GetField("uiCamera", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_ui);
        Input.mousePosition = cam.WorldToScreenPoint(_slot.asignedButton.transform.position);
        // Two frames let the drag follow the mouse before the release is sent.
        Frames(2);
        // The finger is still over the slot's button (which follows the camera) as it lets go.
        Input.mousePosition = cam.WorldToScreenPoint(_slot.asignedButton.transform.position);
        _ui.OnPressRoomButtonFromInventory(b.gameObject, false);
        Frames(2);
    }

    [Fact]
    public void EquipSwapAndUpgradeRooms()
    {
        EditShipUI ui = EditShip("cannon_101", "laser_101");
        ShipData ship = InstanceManager.MyUserData.currentShip;
        // The ship has the rooms of its default distribution: the cannon takes a laser's place, the laser is listed in the inventory.
        Assert.Equal("weapon_001", Slots(ui)[0].asignedButton.data.sku);
        // Its dots show the one upgrade it has left (weapon_002).
        Assert.Equal(new[] { 1f, 0f, 0f }, Slots(ui)[0].asignedButton.roomOrderBorders.Select(b => b.alpha));
        // Slot 0 holds ship.rooms[1]: slot order and room index differ, so asserts read the ship's
        // list by index 1.
        DropOnSlot(ui, "cannon_101", Slots(ui)[0]);
        Assert.Equal("cannon_101", ship.rooms[1].sku);
        Assert.Equal(0, Inventory("cannon_101"));
        Assert.Contains(ui.roomInventory.GetRoomButtons(), x => x.gameObject.activeSelf && x.data != null && x.data.sku == "weapon_001");
        // Dropping over an occupied slot swaps: the laser goes in and the cannon goes back, so the
        // cannon's count returns to 1.
        DropOnSlot(ui, "laser_101", Slots(ui)[0]);
        Assert.Equal("laser_101", ship.rooms[1].sku);
        Assert.Equal(1, Inventory("cannon_101"));
        Assert.Equal(0, Inventory("laser_101"));
        // The room's upgrade shortcut, then the popup's upgrade button.
        RoomButton installed = Slots(ui)[0].asignedButton;
        ui.OnRoomButton(installed.gameObject);
        ui.OnRoomShortCutUpgrade(installed);
        Frames(5);
        PopInfoRoom info = (PopInfoRoom)typeof(EditShipUI).GetField("infoPopup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui);
        Assert.True(GameRun.TickUntil(() => info.gameObject.activeInHierarchy, 100));
        // The upgrade replaces the installed room with its next sku at the same room index,
        // laser_101 becoming laser_102.
        info.OnUpgradeButton();
        Assert.Equal("laser_102", ship.rooms[1].sku);
        Assert.Equal(400, InstanceManager.MyUserData.softCurrency);
        Click(ui, "OnAcceptButton");
        Assert.True(GameRun.TickUntil(() => ServerRooms().Contains("laser_102") && L(GameRun.ServerPlayer.User["softCurrency"]) == 400, 100));
        Assert.Equal(1, ServerInventory("cannon_101"));
        Assert.Equal(0, ServerInventory("laser_101"));
    }

    [Fact]
    public void UnboltingARoomGivesItsResources()
    {
        // Two lasers are held so that one stays listed after unbolting, taking the count from 2 to
        // 1.
        EditShipUI ui = EditShip("laser_101", "laser_101");
        RoomButton b = ui.roomInventory.GetRoomButtons().First(x => x.gameObject.activeSelf && x.data.sku == "laser_101");
        ui.OnRoomButtonInventory(b.gameObject);
        ui.OnRoomShortCutRecycle(b);
        Frames(5);
        // Only the active confirmation popup is taken, since inactive PopupMessage objects can
        // exist too.
        PopupMessage confirm = UnityEngine.Object.FindObjectsOfType<PopupMessage>().First(p => p.gameObject.activeInHierarchy);
        Click(confirm, "OnYes");
        Assert.True(GameRun.TickUntil(() => Inventory("laser_101") == 1, 300));
        Assert.Equal(4, InstanceManager.MyUserData.R1);
        Assert.True(GameRun.TickUntil(() => ServerInventory("laser_101") == 1 && L(GameRun.ServerPlayer.User["R1"]) == 4, 100));
    }

    [Fact]
    public void ADefenceRoomIsRefusedByAnAttackSlotAndInstalledInADefenceSlot()
    {
        EditShipUI ui = EditShip("shield_101");
        ShipData ship = InstanceManager.MyUserData.currentShip;
        // A snapshot of the skus shows that the refused drop changed no room.
        string[] before = ship.rooms.Select(r => r.sku).ToArray();
        EditShipSlot attack = Slots(ui).Last(x => x.category == RoomData.ERoomCategory.ATTACK);
        DropOnSlot(ui, "shield_101", attack);
        Assert.Equal(before, ship.rooms.Select(r => r.sku).ToArray());
        // The refused slot keeps showing its empty room.
        Assert.Equal("empty_001", attack.asignedButton.data.sku);
        Assert.Equal(1, Inventory("shield_101"));
        EditShipSlot defence = Slots(ui).Last(x => x.category == RoomData.ERoomCategory.DEFENSE);
        DropOnSlot(ui, "shield_101", defence);
        // roomIndex maps the slot to its place in ship.rooms.
        Assert.Equal("shield_101", ship.rooms[defence.roomIndex].sku);
        Assert.Equal("shield_101", defence.asignedButton.data.sku);
        Assert.Equal(0, Inventory("shield_101"));
        Click(ui, "OnAcceptButton");
        Assert.True(GameRun.TickUntil(() => ServerRooms().Contains("shield_101") && ServerInventory("shield_101") == 0, 100));
    }
}
