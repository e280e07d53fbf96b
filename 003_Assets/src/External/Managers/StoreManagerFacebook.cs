/*
 * Sells credit packs through Facebook Canvas payments. Engine_RequestProducts reads the "credits"
 * definitions and builds productsMap, turning each USD price into a local price with the shared
 * static rate. The price getters read from that map, so Engine_RequestProducts must run before
 * them. Engine_BuyProduct opens the payment dialog. Its callback closes the waiting popup and then
 * asks the server for pending transactions several times.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Facebook.MiniJSON;
using Facebook.Unity;

public class StoreManagerFacebook : StoreManager
{
    /// <summary>
    /// Divisor from USD to local currency: a local price is priceUSD / convRateUSD, so 5.50 USD at
    /// a rate of 1.1 shows as 5.00. The rate is static and shared with currencyType.
    /// </summary>
    public static float convRateUSD = 1.0f;
    public static string currencyType = "USD";
    private struct ProductInfo
    {
        public string sku;
        public string productId;
        public string priceInUSD;
        public string priceInLocal;
    }
    /// <summary>
    /// Keyed by each credit's facebookID, not by its definition key, and built from scratch on
    /// every Engine_RequestProducts call; two credits with the same facebookID make Add throw.
    /// </summary>
    private Dictionary<string, ProductInfo> productsMap;
    public StoreManagerFacebook() : base()
    {
        StoreManager.Log("using Store: Facebook");
    }
    public override void Engine_Init()
    {
        // No SDK setup is done, so the store counts as ready at once.
        this.initialized = true;
    }

    public override void Engine_Destroy()
    {
    }

    public override void Engine_RequestProducts()
    {
        // A zero rate would make every price divide to infinity, so it falls back to USD at 1.
        if (StoreManagerFacebook.convRateUSD == 0)
        {
            StoreManagerFacebook.convRateUSD = 1.0f;
            StoreManagerFacebook.currencyType = "USD";
        }
        Dictionary<string, DefinitionNode> creditsDefinitions = DefinitionsManager.Instance.GetDefinitions("credits");
        productsMap = new Dictionary<string, ProductInfo>();

        foreach (string key in creditsDefinitions.Keys)
        {
            DefinitionNode node = creditsDefinitions[key];
            ProductInfo productInfo = new ProductInfo();
            productInfo.sku = key;
            productInfo.productId = node.Get("facebookID");
            productInfo.priceInUSD = node.Get("priceUSD");
            float priceInUsdFloat = 1.0f;
            // If priceUSD cannot be parsed, TryParse sets the value to 0 and the local price
            // becomes "0".
            float.TryParse(productInfo.priceInUSD, out priceInUsdFloat);
            // Rounded to two decimals and then made a string: 4.99 at rate 1.0 gives "4.99", and
            // 10 at rate 0.5 gives "20".
            productInfo.priceInLocal = string.Empty + (Math.Round(priceInUsdFloat / convRateUSD, 2));

            productsMap.Add(productInfo.productId, productInfo);
        }
    }


    public override void Engine_BuyProduct(string productId)
    {
        string stripe_key = InstanceManager.RequestNetwork.serverUrl + productId;
        StoreManager.Log("Facebook productID: " + stripe_key);

		FB.Canvas.Pay( productID: stripe_key,
	              action: "purchaseitem",
	              quantity: 1,
	              callback: BuyProductCallback );
    }


    public override void Engine_FinishBought(string orderId, bool purchaseWasSuccess)
    {
    }

    public override string Engine_GetProductFormattedPriceByProductId(string productId)
    {
        // Throws if productId is not a facebookID loaded by Engine_RequestProducts. The sign
        // follows the number after a space, as in "4.99 $"; an unknown currency gives just "4.99".
        string price = this.productsMap[productId].priceInLocal;
        string currencySign = GetCurrencyCode(StoreManagerFacebook.currencyType);
        if (!string.IsNullOrEmpty(currencySign))
        {
            currencySign = " " + currencySign;
        }
        return (string.IsNullOrEmpty(price)) ? string.Empty : (price + currencySign);
    }

    public override string Engine_GetProductPrice(string productId)
    {
        string price = this.productsMap[productId].priceInLocal;
        return (string.IsNullOrEmpty(price)) ? string.Empty : (price);
    }

    public override string Engine_GetPriceLocale()
    {
        return string.Empty;
    }

    private string GetCurrencyCode(string input)
    {
        if (!string.IsNullOrEmpty(input))
        {
            switch(input.ToUpper())
            {
                case "USD" : return "$";
                case "EUR" : return "€";
                case "GBP" : return "£";
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Runs for every outcome, including a cancel or a null result. It only logs, closes the
    /// waiting popup and starts the polling.
    /// </summary>
    void BuyProductCallback(IPayResult result)
    {
        if (result != null)
        {
            StoreManager.Log("payResult: cancelled: " + result.Cancelled);
            StoreManager.Log("payResult: errorCode: " + result.ErrorCode);
            StoreManager.Log("payResult: response:  " + result.RawResult);
        }

        UISceneController.Instance.CloseWaitingPopup(true);
        InstanceManager.Instance.StartCoroutine(RequestForPendingTransactions());
    }

    IEnumerator RequestForPendingTransactions()
    {
        // The post-decrement check against 0 makes the body run six times, so PendingTransactions
        // is sent at 0, 3, 6, 9, 12 and 15 seconds.
        int times = 5;
        do
        {
            InstanceManager.RequestNetwork.PendingTransactions(false);
            yield return new WaitForSeconds(3.0f);
        }
        while (--times >= 0);
    }
}
