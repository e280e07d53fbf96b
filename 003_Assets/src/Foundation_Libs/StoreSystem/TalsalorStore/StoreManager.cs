/*
 * Base for platform stores: subclasses supply the Engine_ calls, while this class picks product
 * ids from definitions, gates purchases and grants verified receipts. The constructor runs
 * Engine_Init, then RequestProducts, and that request is issued at most once, only after
 * initialized is true and definitions are ready, so price lookups retry it. A purchase records
 * currentPurchaseType and hands the product id to Engine_BuyProduct. A receipt given to
 * CheckLoggedIn is queued and sent for server verification, and OnVerified grants the oldest
 * queued product on each verify answer.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public abstract class StoreManager
{
	public enum EPurchaseType { None, PremiumCurrency, StarterPack }

	protected bool initialized;
	protected EPurchaseType currentPurchaseType = EPurchaseType.None;
	private bool productsRequested;

	public bool ProductsListIsReady { get; protected set; }

	public bool Initialized
	{
		get { return initialized; }
	}

	protected StoreManager()
	{
		Engine_Init();
		RequestProducts();
	}

	public abstract void Engine_Init();
	public abstract void Engine_Destroy();
	public abstract void Engine_RequestProducts();
	public abstract void Engine_BuyProduct(string productId);
	public abstract void Engine_FinishBought(string orderId, bool purchaseWasSuccess);
	public abstract string Engine_GetProductFormattedPriceByProductId(string productId);
	public abstract string Engine_GetProductPrice(string productId);
	public abstract string Engine_GetPriceLocale();

	public static void Log(string _msg)
	{
		Debug.Log("[StoreManager] " + _msg);
	}

	// The definitions field holding the product id of the platform the game is built for.
	public static string GetStoreDefinitionsID()
	{
		switch (BuildSettings.SOURCE_PLATFORM)
		{
			case BuildSettings.ESourcePlatform.GAME_CENTER: return "appleID";
			case BuildSettings.ESourcePlatform.FACEBOOK: return "facebookID";
		}
		// Any other platform reads the "googleID" field.
		return "googleID";
	}

	public void Destroy()
	{
		Engine_Destroy();
		initialized = false;
		ProductsListIsReady = false;
	}

	public void RequestProducts()
	{
		if (!productsRequested && initialized && DefinitionsManager.Instance != null && DefinitionsManager.Instance.IsReady())
		{
			productsRequested = true;
			Engine_RequestProducts();
		}
	}

	protected string[] GetProductsIdsFromDefinitions()
	{
		List<string> ids = new List<string>();
		string field = GetStoreDefinitionsID();
		// Ids are gathered from both categories, with missing categories skipped and duplicates
		// kept once, in definition order.
		foreach (string category in new string[] { "credits", "starterPackDefinitions" })
		{
			Dictionary<string, DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitions(category);
			if (defs == null) continue;
			foreach (DefinitionNode def in defs.Values)
			{
				string id = def.Get(field);
				if (!string.IsNullOrEmpty(id) && !ids.Contains(id)) ids.Add(id);
			}
		}
		return ids.ToArray();
	}

	public string GetProductFormattedPriceByProductId(string _productId)
	{
		RequestProducts();
		// Null or empty ids return null without asking the store.
		return string.IsNullOrEmpty(_productId) ? null : Engine_GetProductFormattedPriceByProductId(_productId);
	}

	public void BuyPremiumCurrency(string _sku)
	{
		Buy(EPurchaseType.PremiumCurrency, DefinitionsManager.Instance.GetDefinitionFromCategory("credits", _sku));
	}

	public void BuyStarterPack(string _sku)
	{
		Buy(EPurchaseType.StarterPack, DefinitionsManager.Instance.GetDefinitionFromCategory("starterPackDefinitions", _sku));
	}

	// A purchase needs a logged-in player and a product the store knows.
	private void Buy(EPurchaseType _type, DefinitionNode _def)
	{
		string productId = _def == null ? null : _def.Get(GetStoreDefinitionsID());
		// An unknown sku gives a null definition and so no product id, which is refused just like
		// being logged out.
		if (!InstanceManager.RequestNetwork.IsLogged() || string.IsNullOrEmpty(productId))
		{
			Log("purchase refused: " + (productId ?? "no product"));
			UISceneController.Instance.CloseWaitingPopup(true);
			InstanceManager.PopupFactory.ShowNotificationPopup(Localization.Get("TID_POPUP_WARNING_PVP_MISMATCH_NAME"), Localization.Get("TID_SHOP_UNABLE_TO_PC_PURCHASE"));
			return;
		}
		// Set only for accepted purchases, before Engine_BuyProduct runs.
		currentPurchaseType = _type;
		Engine_BuyProduct(productId);
	}

	// A paid receipt is sent to the server once the player is logged in.
	protected IEnumerator CheckLoggedIn(string json, JSONNode jsonObject, string signature)
	{
		float waited = 0f;
		// Counts scaled frame time, so up to about 30 seconds; if the player still is not logged
		// in, nothing is sent.
		while (!InstanceManager.RequestNetwork.IsLogged() && waited < 30f)
		{
			waited += Time.deltaTime;
			yield return null;
		}
		if (InstanceManager.RequestNetwork.IsLogged())
		{
			// The raw json wins over jsonObject; with neither, the receipt is empty.
			string receipt = json ?? (jsonObject == null ? "" : jsonObject.ToString());
			verifying.Add(JSONNode.Parse(receipt)["productId"]);
			// Unsubscribing first keeps OnVerified attached once, however many receipts arrive.
			InstanceManager.RequestNetwork.onGameResponse -= OnVerified;
			InstanceManager.RequestNetwork.onGameResponse += OnVerified;
			InstanceManager.RequestNetwork.VerifyPurchase(receipt, signature);
			InstanceManager.RequestNetwork.PendingTransactions(false);
		}
	}

	/// <summary>
	/// Queue of product ids awaiting verification, paired with verify answers in request order.
	/// </summary>
	private readonly List<string> verifying = new List<string>();

	// The server vouched for a receipt: its product (premium currency or a starter pack's items) is granted.
	private void OnVerified(string _action, JSONNode _response)
	{
		// Dispatch raises onGameResponse only for successful answers; other actions, or an empty
		// queue, are ignored.
		if (_action != "purchase/verify" || verifying.Count == 0) return;
		string productId = verifying[0];
		verifying.RemoveAt(0);
		string field = GetStoreDefinitionsID();
		// Find(d => true) takes the first match or null; an id found in both categories grants
		// both.
		DefinitionNode credits = DefinitionsManager.Instance.GetDefinitionsListByVariable("credits", field, productId).Find(d => true);
		DefinitionNode starter = DefinitionsManager.Instance.GetDefinitionsListByVariable("starterPackDefinitions", field, productId).Find(d => true);
		Transaction t = Transaction.GetTransaction();
		// Grants the premium amount stored in useAction.
		if (credits != null) t.JoinRaw(Transaction.GetPremiumCurrencyRawTransaction(credits.GetAsLong("useAction")));
		// Each comma-separated entry of itemList adds one of that item, e.g. "a,b" joins two item
		// transactions.
		if (starter != null) foreach (string item in starter.Get("itemList").Split(',')) t.JoinRaw(Transaction.GetItemRawTransaction(item, 1));
		t.Perform();
	}

	protected IEnumerator CloseWaitingPopup()
	{
		// Waits one second of scaled time before closing.
		yield return new WaitForSeconds(1f);
		UISceneController.Instance.CloseWaitingPopup(true);
	}
}
