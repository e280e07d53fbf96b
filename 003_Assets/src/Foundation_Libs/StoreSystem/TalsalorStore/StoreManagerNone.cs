/// <summary>
/// Store back end for builds with no real store. Requesting products just marks the store
/// initialized. Buying asks the network layer to simulate the transaction and process pending
/// transactions, notifies the starter-pack manager when the current purchase is a starter pack, and
/// starts the coroutine that closes the waiting popup. Price queries return null or empty strings.
/// </summary>
public class StoreManagerNone : StoreManager
{
    //constructor
    public StoreManagerNone():base()
    {
        StoreManager.Log("using Store: None");
    }

	public override void Engine_Init()
	{
	}

    public override void Engine_Destroy()
	{
	}

	public override void Engine_RequestProducts()
	{
		initialized = true;
	}

	public override void Engine_BuyProduct( string productId )
	{
		//no store purchase, so simulate one
		InstanceManager.RequestNetwork.SimulatePurchaseTransaction( productId );

		InstanceManager.RequestNetwork.PendingTransactions( false );

		if( currentPurchaseType == EPurchaseType.StarterPack ) {
			InstanceManager.StarterPackManager.OnPurchased();
		}

        InstanceManager.Instance.StartCoroutine( CloseWaitingPopup() );
	}

	public override void Engine_FinishBought( string orderId, bool purchaseWasSuccess )
	{
	}

	public override string Engine_GetProductFormattedPriceByProductId( string productId )
	{
		return null;
	}

	public override string Engine_GetProductPrice( string productId )
	{
        return string.Empty;
	}

	public override string Engine_GetPriceLocale()
	{
		return string.Empty;
	}
}
