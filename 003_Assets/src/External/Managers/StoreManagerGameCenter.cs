/*
 * Apple store variant whose engine hooks all do nothing: it requests no products, starts and
 * finishes no purchase, and leaves initialized untouched. Price lookups return null and the price
 * locale is empty, so callers get no price for any product.
 */
using UnityEngine;

public class StoreManagerGameCenter : StoreManager
{
#region fields
    const float TIME_TO_RETRY_REQUEST_DATA = 60f;
#endregion

    public StoreManagerGameCenter() : base()
    {
        StoreManager.Log("using Store: GameCenter (apple)");
    }

    /*********************************************************************************************/
    #region Engine
    public override void Engine_Init()
    {
    }

    public override void Engine_Destroy()
    {
    }

    public override void Engine_RequestProducts()
    {
    }

    public override void Engine_BuyProduct(string productId)
    {
    }

    public override void Engine_FinishBought(string orderId, bool verificationWasSuccess)
    {
    }

    /// <summary>
    /// Returns null, not an empty string, for every product; Engine_GetPriceLocale returns an empty
    /// string instead.
    /// </summary>
    public override string Engine_GetProductFormattedPriceByProductId(string productId)
    {
        return null;
    }

    public override string Engine_GetProductPrice(string productId)
    {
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
    #endregion
    /*********************************************************************************************/
}
