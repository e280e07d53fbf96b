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
        Assert.True(GameRun.TickUntil(() => GameRun.Landed), "the user did not land");
    }

    static JsonObject ServerUser()
    {
        var gs = (server::GameServer)typeof(GameRun).GetField("gameServer", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        return gs.GetPlayer(InstanceManager.RequestNetwork.uid).User;
    }

    static T Popup<T>() where T : Component
    {
        T p = null;
        GameRun.TickUntil(() => (p = Object.FindObjectOfType(typeof(T)) as T) != null, 300);
        return p;
    }

    static void Ticks(int n) { GameRun.TickUntil(() => false, n); }

    [Fact]
    public void TransactionConvertsMissingSoftCurrencyWithPCThroughPopupBuySC()
    {
        Land(true);
        User.softCurrency = 400;
        InstanceManager.ShopManager.BuyItem("item_ship_cruiser_1", false);
        PopupBuySC popup = Popup<PopupBuySC>();
        Assert.NotNull(popup);
        popup.OnBuy();
        Ticks(60);
        Assert.Equal(0, User.softCurrency);
        Assert.Equal(19, User.premiumCurrency);
        Assert.NotNull(User.GetAvailableShipByType("cruiser"));
    }
}
