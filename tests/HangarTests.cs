extern alias server;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The hangar: ship selection, upgrade, repair, ship editing, customisation, from the landed user.
public class HangarTests
{
    readonly ITestOutputHelper output;
    public HangarTests(ITestOutputHelper o) { output = o; }

    // A player's click on a button wired in the scene to a handler of the script.
    static object Click(object _target, string _handler, params object[] _args)
    {
        return _target.GetType().GetMethod(_handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(_target, _args);
    }

    static T Field<T>(object _target, string _name)
    {
        return (T)_target.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(_target);
    }

    static JsonObject ServerUser()
    {
        object gs = typeof(GameRun).GetField("gameServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        return ((server::GameServer)gs).GetPlayer(InstanceManager.RequestNetwork.i_uid.ToString()).User;
    }

    static void Frames(int _n) { GameRun.TickUntil(() => false, _n); }

    // The player walks from the tavern into the hangar of the city.
    static NewHangarUI EnterHangar(long _sc = 0, long _pc = 0)
    {
        GameRun.Start(true);
        Assert.True(GameRun.TickUntil(() => GameRun.Landed), "the user did not land " + Host.ActiveScene + " " + (InstanceManager.FlowManager != null) + " " + InstanceManager.FlowManager?.IsReady + " " + (UISceneController.Instance != null) + " " + InstanceManager.RequestNetwork?.i_uid);
        UserData user = InstanceManager.MyUserData;
        user.softCurrency += _sc;
        user.premiumCurrency += _pc;
        ServerUser()["softCurrency"] = user.softCurrency;
        ServerUser()["premiumCurrency"] = user.premiumCurrency;
        InstanceManager.FlowManager.GoToLatestHangar(FlowManager.EGoToLatestHangarReason.None);
        Assert.True(GameRun.TickUntil(() => InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.City && GameRun.Landed && UnityEngine.Object.FindObjectOfType<NewHangarUI>() != null, 600));
        NewHangarUI hangar = UnityEngine.Object.FindObjectsOfType<NewHangarUI>().First(h => h.transform.parent == null);
        Frames(60);
        return hangar;
    }

    static ShipUpgradePanel OpenUpgrade(NewHangarUI _hangar)
    {
        Console.WriteLine("DBG " + _hangar.shipTemplate + " " + Field<int>(_hangar, "loadLoadShipCoroutineId") + " " + Field<ShipData>(_hangar, "nextShip") + " " + Field<object>(_hangar, "currentMode") + " " + Field<bool>(_hangar, "forceReload"));
        Click(_hangar, "OnUpgradeShip");
        Assert.True(GameRun.TickUntil(() => Field<ShipData>(_hangar.upgradePanel, "currentUpgradeSelected") != null, 300), "the upgrade panel did not open");
        return _hangar.upgradePanel;
    }

    [Fact]
    public void UpgradeStarts()
    {
        StringWriter log = new StringWriter(); Console.SetOut(TextWriter.Synchronized(log));
        try {
        NewHangarUI hangar = EnterHangar(1000);
        ShipData ship = InstanceManager.MyUserData.currentShip;
        Click(OpenUpgrade(hangar), "OnStartUpgrade");
        Frames(5);
        Assert.Equal(ShipData.EState.UPGRADING, ship.CurrentState);
        Assert.Equal("ship_fighter_2", ship.upgradeSku);
        Assert.Equal(500, InstanceManager.MyUserData.softCurrency);
        Assert.True(GameRun.TickUntil(() => (long)ServerUser()["softCurrency"] == 500, 100));
        } finally { File.WriteAllText("/tmp/hangar/log.txt", log.ToString()); }
    }
}
