/*
 * Runs in-app purchases on Google Play through the GoogleIAB plugin. Engine_Init hooks the
 * billing-support events, starts the plugin with a key that depends on the build, and subscribes
 * the handlers that Engine_Destroy later removes. Once billing is confirmed,
 * Engine_RequestProducts queries the inventory. The inventory handler stores the products read by
 * the price getters, sends each owned purchase to server verification, consumes purchased items
 * and sets ProductsListIsReady. The purchase success and failure handlers close the waiting popup.
 */
using System.Collections.Generic;

public class StoreManagerGooglePlay : StoreManager
{
#region fields
    /// <summary>
    /// Null until the first successful inventory query and refilled on each later one; the price
    /// getters return null until then.
    /// </summary>
    List<GoogleSkuInfo> productsList;
#endregion

    /// <summary>
    /// Replaced by the purchase list of each inventory result.
    /// </summary>
    private List<GooglePurchase> pendingTransactions;
    public StoreManagerGooglePlay() : base()
    {
        StoreManager.Log("using Store: GooglePlay");
    }

    /*********************************************************************************************/
    #region Engine
    public override void Engine_Init()
    {
        // Hooked before GoogleIAB.init so the billing-support answer can set initialized.
        // Engine_RequestProducts does nothing while initialized is false.
        GoogleIABManager.billingNotSupportedEvent += (error) => {
            StoreManager.Log("Billing IS NOT supported");
            initialized = false;
        };
        GoogleIABManager.billingSupportedEvent += () => {
            StoreManager.Log("Billing IS supported");
            initialized = true;
        };

        // Production builds pass the production license key; every other target environment passes
        // the development key.
        if (BuildSettings.TARGET_ENVIRONMENT == BuildSettings.ETargetEnvironment.PROD)
        {
            GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_KEY_PRODUCTION");
        }
        else
        {
            GoogleIAB.init("YOUR_GOOGLE_PLAY_LICENSE_KEY_DEVELOPMENT");
        }

        GoogleIABManager.queryInventorySucceededEvent += OnInventoryReceivedEvent;
        GoogleIABManager.queryInventoryFailedEvent += OnInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnProductPurchaseSucceededAwaitingVerification;
        GoogleIABManager.purchaseFailedEvent += OnProductPurchaseFailed;
        GoogleIABManager.purchaseSucceededEvent += OnProductPurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent += OnProductConsumeFailed;
        GoogleIABManager.consumePurchaseSucceededEvent += OnProductConsumeSucceeded;
    }

    public override void Engine_Destroy()
    {
        // Mirrors the seven subscriptions from Engine_Init, so no inventory, purchase or consume
        // event reaches these handlers afterwards.
        GoogleIABManager.queryInventorySucceededEvent -= OnInventoryReceivedEvent;
        GoogleIABManager.queryInventoryFailedEvent -= OnInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= OnProductPurchaseSucceededAwaitingVerification;
        GoogleIABManager.purchaseFailedEvent -= OnProductPurchaseFailed;
        GoogleIABManager.purchaseSucceededEvent -= OnProductPurchaseSucceeded;
        GoogleIABManager.consumePurchaseFailedEvent -= OnProductConsumeFailed;
        GoogleIABManager.consumePurchaseSucceededEvent -= OnProductConsumeSucceeded;
    }

    public override void Engine_RequestProducts()
    {
        if (! initialized)
        {
            StoreManager.Log("In App Billing not initialized");
            return;
        }

        StoreManager.Log("Requesting products");
        // Results arrive later, through OnInventoryReceivedEvent or OnInventoryFailedEvent.
        string[] productIdsArray = GetProductsIdsFromDefinitions();
        GoogleIAB.queryInventory(productIdsArray);
    }

    public override void Engine_BuyProduct(string productId)
    {
        GoogleIAB.purchaseProduct(productId);
    }

    public override void Engine_FinishBought(string orderId, bool verificationWasSuccess)
    {
        // Consumes only when verification failed; a successful verification does nothing here.
        if (! verificationWasSuccess)
        {
            GoogleIAB.consumeProduct(orderId);
        }
    }

    public override string Engine_GetProductFormattedPriceByProductId(string productId)
    {
        // Linear search that returns the store's price string for the first matching productId. It
        // returns null when the list is missing, is empty or has no match, and logs the missing or
        // empty case.
        if (productsList != null && productsList.Count > 0)
        {
            foreach (GoogleSkuInfo product in productsList)
            {
                if (product.productId == productId)
                {
                    return product.price;
                }
            }
        }
        else
        {
            StoreManager.Log("NULL OR EMPTY " + productsList);
        }
        return null;
    }

    public override string Engine_GetProductPrice(string productId)
    {
        // Same lookup as the formatted variant, so both return product.price, but this one does
        // not log an empty list.
        if (productsList != null && productsList.Count > 0)
        {
            foreach (GoogleSkuInfo product in productsList)
            {
                if (product.productId == productId)
                {
                    return product.price;
                }
            }
        }
        return null;
    }

    public override string Engine_GetPriceLocale()
    {
        return string.Empty;
    }
    #endregion
    /*********************************************************************************************/

    /*********************************************************************************************/
    #region private
    private void OnInventoryReceivedEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
    {
        // The list is cleared and reused, so earlier entries are replaced rather than merged.
        if (productsList == null)
        {
            productsList = new List<GoogleSkuInfo>();
        }
        else
        {
            productsList.Clear();
        }

        this.pendingTransactions = purchases;

        StoreManager.Log("Inventory query succeeded, Products: ");
        foreach(GoogleSkuInfo product in products)
        {
            StoreManager.Log(product.productId + " - " + product.title + " : " + product.price + product.priceCurrencyCode);
            productsList.Add(product);
        }
        StoreManager.Log("-----Purchases: ");
        // Each owned purchase, whatever its state, goes through the same server-verification path
        // as a new purchase. Only those in the Purchased state are then consumed by productId.
        foreach(GooglePurchase purchase in purchases)
        {
            StoreManager.Log(purchase.productId + " - " + purchase.orderId + " - " + purchase.purchaseState);
            OnProductPurchaseSucceededAwaitingVerification(purchase.originalJson, purchase.signature);

            if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased)
            {
                GoogleIAB.consumeProduct(purchase.productId);
            }
        }

        // Set only after products and purchases are handled; OnInventoryFailedEvent does not set
        // it.
        this.ProductsListIsReady = true;
    }

    private void OnInventoryFailedEvent( string reason )
    {
        StoreManager.Log("Inventory query failed : " + reason);
    }

    private void OnProductPurchaseSucceededAwaitingVerification(string json, string signature)
    {
        StoreManager.Log("Product Purchase Awaiting confirmation Succeeded:\njson - " + json + "\ntoken - " + signature);
        SimpleJSON.JSONNode jsonNode = SimpleJSON.JSONNode.Parse(json);

        // Verification is handed to the CheckLoggedIn coroutine, which gets the raw json and the
        // signature.
        InstanceManager.Instance.StartChildCoroutine(CheckLoggedIn( json: json,
                                                                    jsonObject: null,
                                                                    signature: signature ));

    }

    private void OnProductPurchaseSucceeded(GooglePurchase purchase)
    {
        StoreManager.Log("Product Purchase Succeeded: " + purchase.productId);
        // Consumed by productId at once, so the item can be bought again. The waiting popup
        // closes, and a starter-pack purchase also notifies StarterPackManager.
        GoogleIAB.consumeProduct(purchase.productId);

        UISceneController.Instance.CloseWaitingPopup(true);

        if (currentPurchaseType == StoreManager.EPurchaseType.StarterPack)
        {
            InstanceManager.StarterPackManager.OnPurchased();
        }
    }

    private void OnProductPurchaseFailed(string error, int errorCode)
    {
        StoreManager.Log("Product Purchase Failed[" + errorCode + "]: " + error);
        if (errorCode != -1005)
        {
            // Avoid to show pop up "purchase cancelled"
            InstanceManager.PopupFactory.ShowNotificationPopup(
                Localization.Get("TID_POPUP_WARNING_PVP_MISMATCH_NAME"),
                Localization.Get("TID_SHOP_UNABLE_TO_PC_PURCHASE")
            );
        }

        // Every failure, including -1005, records a fail store outcome and closes the waiting
        // popup; only the notification depends on the code.
        InstanceManager.MetricsManager.parameters.SetStoreOutCome(Metrics.Parameters.StoreOutcome.fail);

        UISceneController.Instance.CloseWaitingPopup(true);
    }

    private void OnProductConsumeFailed( string reason )
    {
        // Consume results are only logged; a failed consume is not retried here.
        StoreManager.Log("Product Consume Failed: " + reason);
    }

    private void OnProductConsumeSucceeded(GooglePurchase purchase)
    {
        StoreManager.Log("Product Consume Succeeded: " + purchase.productId);
    }
    #endregion
    /*********************************************************************************************/
}
