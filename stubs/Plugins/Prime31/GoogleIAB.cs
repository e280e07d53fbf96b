// Stand-in for the Prime31 Google Play In-App Billing plug-in (GoogleIAB, GoogleIABManager events): answers unpaid; only a test's GoogleIAB.TestPurchase makes a purchase.
using System;
using System.Collections.Generic;

public class GoogleSkuInfo
{
    public string productId;
    public string title;
    public string price;
    public string priceCurrencyCode;
}

public class GooglePurchase
{
    public enum GooglePurchaseState
    {
        Purchased,
        Canceled,
        Refunded
    }

    public string orderId;
    public string productId;
    public GooglePurchaseState purchaseState;
    public string signature;
    public string originalJson;
}

public static class GoogleIAB
{
    public const int UserCancelled = -1005;
    static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
    static int orders;

    public static void init(string publicKey)
    {
        // The public key is ignored and billing is always reported as supported, whereas the real
        // plug-in can raise billingNotSupportedEvent.
        PluginLoop.Later(() => { if (GoogleIABManager.billingSupportedEvent != null) GoogleIABManager.billingSupportedEvent(); });
    }

    public static void queryInventory(string[] skus)
    {
        List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();
        foreach (string s in skus)
        {
            // Each title repeats the SKU and the price stays null, while Google Play returns each
            // product's listed title and price.
            products.Add(new GoogleSkuInfo { productId = s, title = s });
        }
        List<GooglePurchase> purchases = new List<GooglePurchase>(owned);
        PluginLoop.Later(() => { if (GoogleIABManager.queryInventorySucceededEvent != null) GoogleIABManager.queryInventorySucceededEvent(purchases, products); });
    }

    public static void purchaseProduct(string sku)
    {
        // Every purchase fails at once as cancelled with code -1005 and no purchase flow is shown,
        // unlike Google Play, which opens its purchase dialog.
        PluginLoop.Later(() => { if (GoogleIABManager.purchaseFailedEvent != null) GoogleIABManager.purchaseFailedEvent("User canceled.", UserCancelled); });
    }

    public static void consumeProduct(string sku)
    {
        GooglePurchase p = owned.Find(x => x.productId == sku || x.orderId == sku);
        if (p != null) owned.Remove(p);
        PluginLoop.Later(() =>
        {
            if (p != null && GoogleIABManager.consumePurchaseSucceededEvent != null) GoogleIABManager.consumePurchaseSucceededEvent(p);
            if (p == null && GoogleIABManager.consumePurchaseFailedEvent != null) GoogleIABManager.consumePurchaseFailedEvent("Item not owned: " + sku);
        });
    }

    // Test hook: a purchase of sku that succeeds (the game's own server check still decides on it).
    public static GooglePurchase TestPurchase(string sku)
    {
        string order = "TEST." + (++orders);
        GooglePurchase p = new GooglePurchase { productId = sku, orderId = order, signature = "test", purchaseState = GooglePurchase.GooglePurchaseState.Purchased };
        p.originalJson = "{\"orderId\":\"" + order + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0,\"purchaseToken\":\"" + order + "\"}";
        owned.Add(p);
        if (GoogleIABManager.purchaseCompleteAwaitingVerificationEvent != null) GoogleIABManager.purchaseCompleteAwaitingVerificationEvent(p.originalJson, p.signature);
        if (GoogleIABManager.purchaseSucceededEvent != null) GoogleIABManager.purchaseSucceededEvent(p);
        return p;
    }
}

public static class GoogleIABManager
{
    public static Action billingSupportedEvent;
    public static Action<string> billingNotSupportedEvent;
    public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static Action<string> queryInventoryFailedEvent;
    public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static Action<GooglePurchase> purchaseSucceededEvent;
    public static Action<string, int> purchaseFailedEvent;
    public static Action<GooglePurchase> consumePurchaseSucceededEvent;
    public static Action<string> consumePurchaseFailedEvent;
}
