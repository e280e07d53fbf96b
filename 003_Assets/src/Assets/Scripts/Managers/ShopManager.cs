/*
 * Runs the in-game shop's purchase flow for ships, soft currency, room packs, ship skins and ship
 * parts, and tracks when the free room pack is available. BuyItem works out the item's category
 * and builds a Transaction. If the player can pay, it goes straight to OnBuyProcessTransaction;
 * otherwise LackOfResourcesController calls it back. That step may show a confirmation popup
 * before DoBuy sends the network request and FinishBuy applies local effects. Room packs continue
 * through the "purchase/roompack" and "roompack/open" server responses and a rewards popup, whose
 * closing is handled later in Update. The isBuying flag and the
 * itemBought/itemType/currentTransaction fields carry one purchase at a time across these calls.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class ShopManager
{
	/// <summary>
	/// These strings are compared with the "type" field of "items" definitions in BuyItem, DoBuy
	/// and FinishBuy, so they must match the data exactly.
	/// </summary>
	public const string TYPE_SHIP = "ship";
	public const string TYPE_SC = "soft_currency";
	public const string TYPE_PACK = "roomPack";
    /// <summary>
    /// The skin and part types are not read from "items" definitions; BuyShipTuning stores them in
    /// itemType, and DoBuy falls back to itemType when itemBought has no "items" definition.
    /// </summary>
    public const string TYPE_SHIP_SKIN = "shipSkin";
    private const string TYPE_SHIP_PART = "shipPart";

    /// <summary>
    /// Set only by BuyShip; when non-null, BuyCurrency uses it instead of the popup factory to show
    /// a notification.
    /// </summary>
    private ShowNotificationDelegate ShowNotificationPopup;
	/// <summary>
	/// One-shot callback: each place that fires it passes null and then clears it, so a listener is
	/// notified at most once per subscription.
	/// </summary>
	public FinishBuyProcessDelegate OnFinishBuyProcess;

	/// <summary>
	/// Sku of the purchase in progress; read later by DoBuy, FinishBuy and the room pack server
	/// responses, so it must stay set until those finish.
	/// </summary>
	private string 	itemBought;
	private string 	itemType;
	/// <summary>
	/// For ships, the "useAction" value of the item, used as the sku in the "ships" definitions and
	/// sent with the ship purchase.
	/// </summary>
	private string 	itemReferenceObject;
	/// <summary>
	/// Decides whether OnBuyProcessTransaction shows the confirmation popup; reset at the start of
	/// every BuyItem call.
	/// </summary>
	private bool 	needsConfirmation;

	/// <summary>
	/// Stored by OnBuyProcessTransaction on success and applied locally by PerformBuyTransaction;
	/// room pack responses also report metrics through it.
	/// </summary>
	private Transaction currentTransaction;

	/// <summary>
	/// Guards BuyItem against starting a second purchase while one is in progress; cleared by
	/// PerformBuyTransaction, OnCancelBuy, a failed transaction and the store hand-offs.
	/// </summary>
	private bool isBuying;

	/// <summary>
	/// Room skus from the last "roompack/open" response, already sorted by rarity; DoBuy clears it
	/// when a new pack purchase starts.
	/// </summary>
	private string[] 	packRewardsList;
	/// <summary>
	/// Set when the rewards popup closes and handled on the next Update, so the follow-up flow runs
	/// outside the popup's close callback.
	/// </summary>
	private bool 		notifyPackRewardsClosed;

	/*
	 * FREE PACK
	 */
    private double      lastFreeRoomPackTimeStamp;
	/// <summary>
	/// Ensures the free pack exclamation mark is added only once, even though UpdateFreePack is
	/// checked every frame.
	/// </summary>
	private bool 		freePackExclamationMarkIsShow;

    /// <summary>
    /// While true, UpdateBuyPackProcess counts time and opens the waiting popup once the delay has
    /// passed; a fast server response clears it first, so no popup appears.
    /// </summary>
    private bool        buyPackHasToShowWaiting;
    private float       showWaitTimer;
    private bool        showOpenPackAnim;

	
	public ExclamationMark exclamationMark = new ExclamationMark();
	/// <summary>
	/// -1 means "not computed yet" for GetMaxPackAmount's cache.
	/// </summary>
	private int maxPackAmount = -1;


	/// <summary>
	/// Subscribes to every game response and error; the handlers filter by action name. Destroy
	/// must be called to unsubscribe, or the network object keeps this instance referenced.
	/// </summary>
	public ShopManager()
	{
		if (InstanceManager.RequestNetwork != null)
		{
			InstanceManager.RequestNetwork.onGameResponse += OnShopResponse;
			InstanceManager.RequestNetwork.onGameResponseError += OnShopResponseError;
		}
	}

	public void Destroy()
	{
		if (InstanceManager.RequestNetwork != null)
		{
			InstanceManager.RequestNetwork.onGameResponse -= OnShopResponse;
			InstanceManager.RequestNetwork.onGameResponseError -= OnShopResponseError;
		}
	}
	
	public void LoadData (JSONNode _data)
	{
		if (_data != null)
		{
			// The stored value is divided by 1000 so it has the same scale as
			// RequestNetwork.GetServerTime, which IsFreePack compares it with. A missing or empty
			// value becomes 0, which makes the free pack available as soon as the elapsed server
			// time reaches the rule.
			LastFreeRoomPackBoughtAtTimeStamp = string.IsNullOrEmpty((string)_data["lastFreeRoomPack"]) ? 0 : _data["lastFreeRoomPack"].AsDouble/1000;
		}
	}

    /// <summary>
    /// Meant to be called every frame; it drives the free pack marker, the delayed waiting popup
    /// and the work that follows closing the pack rewards popup.
    /// </summary>
    public void Update()
    {
        UpdateFreePack();
        UpdateBuyPackProcess();

		if (notifyPackRewardsClosed)
		{
			// The push notification request is offered only on the Game Center and Google Play
			// platforms. It also needs the speech not to have been shown, notifications not to be
			// registered, and the pack just opened to have been free. In every other case the
			// tutorial step is finished directly.
			if((BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.GAME_CENTER || BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.GOOGLE_PLAY)
				&& InstanceManager.MyUserData.HasBeenGrantedNotificationsSpeech() == false
			   && NotificationsManager.Instance.ArePushNotificationsRegistered() == false && IsItemBoughtForFree())
			{
                ShowGrantNotificationsSpeech();
			}
			else 
			{
				OnFlowShowPacksDone();
			}
			
			// Cleared after either branch so the follow-up runs once per closed rewards popup.
			notifyPackRewardsClosed = false;
		}
	}

	/// <summary>
	/// An item counts as free when its "items" definition has neither "pricePC" nor "priceSC". It
	/// returns false when itemBought is null or empty.
	/// </summary>
	bool IsItemBoughtForFree()
	{
		bool AUX_IsItemBoughtForFree = false;
		
		if (string.IsNullOrEmpty(itemBought) == false)
		{
			DefinitionNode undDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);
			if (undDef.Has("pricePC") == false
			    && undDef.Has("priceSC") == false)
			{
				AUX_IsItemBoughtForFree = true;
			}
		}
		
		return AUX_IsItemBoughtForFree;
	}
	
	/// <summary>
	/// Starts the delayed waiting popup for a pack purchase; the timer restarts from zero for each
	/// purchase.
	/// </summary>
	void InitBuyPackProcess()
	{
	    buyPackHasToShowWaiting = true;
		showWaitTimer = 0f;
	}

	/*
	 * FREE PACK
	 */ 
    public double LastFreeRoomPackBoughtAtTimeStamp
	{
		get { return lastFreeRoomPackTimeStamp; }
		set { lastFreeRoomPackTimeStamp = value; }
	}

    void UpdateBuyPackProcess()
    {
        if (buyPackHasToShowWaiting)
        {
            showWaitTimer += Time.deltaTime;

            // The waiting popup appears only if no server response or error has cleared
            // buyPackHasToShowWaiting within 2 seconds of accumulated frame time.
            if (showWaitTimer >= 2)
            {
                UISceneController.Instance.OpenWaitingPopup(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK);
                showWaitTimer = 0;
                buyPackHasToShowWaiting = false;
            }
        }  
    }

    void UpdateFreePack()
    {
        // The marker appears only after the TeachShop tutorial has been played, so it doesn't show
        // during the shop tutorial itself.
        if(!freePackExclamationMarkIsShow && IsFreePack() && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachShop))
		{			
			freePackExclamationMarkIsShow = true;
			DefinitionNode def = RulesManager.Instance.GetFreePack();
			string sku = def.Get("sku");
			exclamationMark.AddedNewItem(sku, "default");
        }
    }

    /// <summary>
    /// Compares elapsed server time since the last free pack with the configured interval. For
    /// example, a last time of 1000, a server time of 1500 and an interval of 400 give 500 ≥ 400,
    /// so the pack is free.
    /// </summary>
    public bool IsFreePack()
    {
        double time = InstanceManager.RequestNetwork.GetServerTime();

        double lastFreePackTimestamp = this.lastFreeRoomPackTimeStamp;
        double elapsedTime = time - lastFreePackTimestamp;
        return elapsedTime >= RulesManager.Instance.GetFreeRoomPackTime();
    }

    private void OpenRewards(string[] shuffled)
	{
        // During the TeachShop tutorial the rewards popup is built with its collected delay
        // enabled.
        bool withCollectedDelay = InstanceManager.FlowManager != null && InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachShop ? true : false;
		Popup p = InstanceManager.PopupFactory.GetPopupRewardPack(shuffled, withCollectedDelay);
		if (p != null)
		{
			p.onClosed += OnCloseShowPackRewards;

            // Reset before queueing so a stale close flag can't trigger the follow-up flow for
            // this popup.
            notifyPackRewardsClosed = false;

            InstanceManager.PopupManager.EnqueuePopup(p);
			
		}
	}

    void OnCloseShowPackRewards(Popup p)
	{
		// Unsubscribes before setting the flag so the handler runs once per popup; Update handles
		// the rest.
		p.onClosed -= OnCloseShowPackRewards;
		notifyPackRewardsClosed = true;
	}

	void OnFlowShowPacksDone()
	{
		// Only the TeachShop tutorial is finished here; outside that tutorial, closing the rewards
		// has no further effect in this method.
		if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachShop)
		{
			TutorialEvent evt = UISceneController.GetTutorialEvent();
			evt.Setup(TutorialEvent.EAction.Finish, InstanceManager.FlowManager.CurrentTutorialType);
			EventManager.Instance.DispatchEvent(evt);
		}
    }

    public void OnShopResponse(string action, JSONNode response)
	{
		// First server step of a pack purchase: clear shop markers, record metrics, and stamp the
		// free pack time when the pack was free. Then switch the open shop to its pack category
		// and ask FlowManager to open the pack. The "roompack/open" response follows.
		if ("purchase/roompack".Equals(action))
		{
			exclamationMark.ResetNewItemsList();
			ExclamationMarkController.shopIsVisible = false;

            currentTransaction.Metrics_NotifySpentCurrency (MetricsManager.ESpentCurrency.systems_pack, itemBought);

			if(IsItemBoughtForFree())
			{
                // Uses current server time, not the value from LoadData, so no division by 1000 is
                // needed here.
                InstanceManager.ShopManager.LastFreeRoomPackBoughtAtTimeStamp = InstanceManager.RequestNetwork.GetServerTime();
                InstanceManager.MyUserData.FreeRoomPackHasBeenBought();
				
			}

            ShopUI shop = InstanceManager.PopupManager.GetShopOpened() as ShopUI;
			if (shop != null)
			{
				shop.OpenShopCategory("shop_category_6");
			}

            // Marks that this open came from a purchase, so the following "roompack/open" response
            // plays the opening animation.
            showOpenPackAnim = true;
            bool withCollectedDelay = InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachShop ? true : false;
            InstanceManager.FlowManager.OpenPack(itemBought, withCollectedDelay); 
        }
        
        if ("roompack/open".Equals(action))
		{
			string roomsString = response["rooms"];
            // The response carries room skus as one comma-separated string, for example "a,b,c"
            // becomes three entries.
            string[] rooms = roomsString.Split(new char[]{','});
            
            if(showOpenPackAnim)
            {
                float showAnimDelay = InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachShop ? 
                                        RulesManager.Instance.UISettings_GetOpenCrateHardPointerDelay() : 
                                        RulesManager.Instance.UISettings_GetOpenCrateSoftPointerDelay();

                InstanceManager.PopupFactory.OpenPopupOpenPack(itemBought, showAnimDelay);
            }
            // Reset after every open response so a later open that doesn't follow a purchase skips
            // the animation.
            showOpenPackAnim = false;
            
			if (rooms != null && rooms.Length > 0)
			{
				int popupsLength = rooms.Length;

				for(int i = 0; i < popupsLength; ++i)
				{
					InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, rooms[i], 1);
					// A count of exactly 1 right after adding means the room is newly owned, so
					// only first copies get an inventory exclamation mark.
					if (InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, rooms[i]) == 1)
					{
						InstanceManager.MyUserData.inventoryData.exclamationMark.AddedNewItem(rooms[i], InstanceManager.MyUserData.inventoryData.GetRoomItemCategory(rooms[i]));
					}

					InstanceManager.MetricsManager.PlayerGainOrLostItem(rooms[i], MetricsManager.EItemAction.systems_pack);
				}

                EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);

                DefinitionNode[] roomDefs = new DefinitionNode[rooms.Length];
                for(int i = 0; i < roomDefs.Length; ++i)
                {
                    roomDefs[i] = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", rooms[i]);
                }
                // Orders rooms from least to most rare: common, specific, rare, epic. A "common"
                // room with "shipTypeRequirement" is ranked as "specific", and an unknown rarity
                // gets index -1 and sorts first. For example, epic, common and rare become common,
                // rare, epic.
                System.Array.Sort(roomDefs, (def1, def2) =>
                {
                    string[] roomOrder = new string[] {"common", "specific", "rare", "epic"};

                    string rarity = def1.Get("rarity");
                    if(rarity == "common" && def1.Has("shipTypeRequirement")) rarity = "specific";
                    int i1 = System.Array.IndexOf(roomOrder,rarity);

                    rarity = def2.Get("rarity");
                    if(rarity == "common" && def2.Has("shipTypeRequirement")) rarity = "specific";
                    int i2 = System.Array.IndexOf(roomOrder,rarity);

                    return i1.CompareTo(i2);
                });

                // Rewrites the sku array in sorted order, so packRewardsList follows the rarity
                // order above.
                for(int i = 0; i < roomDefs.Length; ++i)
                {
                    rooms[i] = roomDefs[i].Get("sku");
                }
                
				packRewardsList = rooms;

                // Stops the pending waiting popup timer and closes the popup if it already opened.
                buyPackHasToShowWaiting = false;
				UISceneController.Instance.CloseWaitingPopup();            
			}
		}
	}

    void ShowGrantNotificationsSpeech()
    {
        // If the speech definition is missing, the flow skips the request and finishes the
        // tutorial step. If the definition exists but no speech task is returned, nothing further
        // happens here.
        DefinitionNode speechDef = DefinitionsManager.Instance.GetDefinitionFromCategory("speechs", "speech_grant_push_notifications");
        if (speechDef != null)
        {
            SpeechTask spTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_grant_push_notifications", RulesManager.ESpeechPage.P1);
            if (spTask != null)
            {
                spTask.Perform(null, GrantNotificationsResponse);
                InstanceManager.MetricsManager.PushNotificationRequestShow();
            }
        }
        else
        {
            OnFlowShowPacksDone();
        }
    }

    void GrantNotificationsResponse(int optionId, SpeechTask.EAnswer answer)
    {
        // The speech is recorded as shown whatever the answer, so it isn't offered again.
        InstanceManager.MyUserData.SaveShowedGrantNotificationsSpeech(true);

		OnFlowShowPacksDone();
		
        if (answer == SpeechTask.EAnswer.Yes)
        {
            NotificationsManager.Instance.ResendRegisterForRemoteNotifications();
        }

        InstanceManager.MetricsManager.PushNotificationRequestResult(answer == SpeechTask.EAnswer.Yes);
    }

    /// <summary>
    /// Uses the list stored by the last "roompack/open" response; DoBuy sets it to null at the
    /// start of each pack purchase.
    /// </summary>
    public void ShowPackRewards()
	{
		OpenRewards(packRewardsList);
	}

	public void OnShopResponseError(string action, JSONNode response)
	{
		// Only the two pack actions are handled: close or suppress the waiting popup, show the
		// server's "errorDesc", then end the purchase through OnCancelBuy.
		if ("roompack/open".Equals(action) || "purchase/roompack".Equals(action))
		{
			UISceneController.Instance.CloseWaitingPopup();

            buyPackHasToShowWaiting = false;
			Debug.Log("buy pack got error: " + buyPackHasToShowWaiting);

			InstanceManager.PopupFactory.ShowNotificationPopup("ERROR", response["errorDesc"], null, null);
			
			OnCancelBuy();
		}
    }

    /// <summary>
    /// Applies the local effects of a purchase after DoBuy has sent the request: metrics, inventory
    /// and events. PerformBuyTransaction here both applies the transaction and clears isBuying.
    /// Packs have no case here because DoBuy already applied their transaction.
    /// </summary>
    public void FinishBuy(string action)
	{
        switch (action) {
            case TYPE_SHIP:
                InstanceManager.MetricsManager.BuyItem(currentTransaction.originalPremiumCurrency > 0, itemReferenceObject, MetricsManager.StoreId.ships);

                currentTransaction.Metrics_NotifySpentCurrency (MetricsManager.ESpentCurrency.ships, itemReferenceObject);

                ShipData auxShipData = new ShipData();
                auxShipData.LoadDataFromSku(itemReferenceObject);
                InstanceManager.MyUserData.AddShip(auxShipData);                    
                InstanceManager.MyUserData.inventoryData.AddTunningFromData(auxShipData);
                
                // A bought ship of the same type as the current ship replaces it as the current
                // ship.
                if((InstanceManager.MyUserData != null)&&(InstanceManager.MyUserData.currentShip.type == auxShipData.type))
                {
                    InstanceManager.MyUserData.currentShip = auxShipData;
                }
                
                EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipBought);
                EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshShips);
                
                PerformBuyTransaction();
                
                InstanceManager.FastNotificationsManager.Launch_ItemsPurchased_Ship(auxShipData);
                
                ShopUI s1 = InstanceManager.PopupManager.GetShopOpened() as ShopUI;
                if (s1 != null)
                {
                    s1.OpenShopCategory("shop_category_5");
                }
                break;

            case TYPE_SC:
                InstanceManager.MetricsManager.BuyItem (currentTransaction.originalPremiumCurrency > 0, itemBought, MetricsManager.StoreId.currency);

                currentTransaction.Metrics_NotifySpentCurrency (MetricsManager.ESpentCurrency.sc_pack, itemBought);

                DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);
                
                PerformBuyTransaction();
                
                InstanceManager.FastNotificationsManager.Launch_ItemsPurchased_SC(def);
                break;

            case TYPE_SHIP_SKIN:
            case TYPE_SHIP_PART:
                currentTransaction.Metrics_NotifySpentCurrency (MetricsManager.ESpentCurrency.ship_part, itemBought);
                PerformBuyTransaction();
                InstanceManager.MetricsManager.ShipPartObtained(itemBought, "purchase");
                InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.TUNING, itemBought, 1);
                break;
        }

		// For packs the finish callback is not fired here; other types fire it once and clear it.
		if (action != ShopManager.TYPE_PACK)
		{
			if (OnFinishBuyProcess != null)
			{
				OnFinishBuyProcess(null);
				OnFinishBuyProcess = null;
			}
		}
	}

	/// <summary>
	/// Returns the largest "useAction" value among "credits" definitions. For example, 100, 500 and
	/// 1200 give 1200. The result is cached after the first non-empty scan; if there are no
	/// definitions it stays -1 and is recomputed on the next call.
	/// </summary>
	public int GetMaxPackAmount()
	{
		if (maxPackAmount == -1)
		{
			Dictionary<string, DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitions("credits");
			if (defs != null)
			{
				int packAmount;
				foreach(DefinitionNode node in defs.Values)
				{
					packAmount = node.GetAsInt("useAction");
					maxPackAmount = Mathf.Max(maxPackAmount, packAmount);
				}
			}
		}
		
		return maxPackAmount;
	}

	/// <summary>
	/// Applies the stored transaction locally and ends the buying state; every confirmed purchase
	/// path reaches this, through FinishBuy or, for packs, directly in DoBuy.
	/// </summary>
	private void PerformBuyTransaction()
	{
		currentTransaction.Perform();
		isBuying = false;
	}

	//buy item by sku
	public void BuyItem(string _itemSku, bool doConfirmation = true, bool forced = false)
	{
		// A forced call bypasses the in-progress guard and starts a new purchase over the current
		// one's state.
		if (isBuying && !forced)
			return; 
		isBuying = true;

		needsConfirmation = false;
		itemType = null;

		// Lookup order is "items", then "ship_skins", then "ship_parts"; a sku found in none of
		// these is treated as a currency sku.
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemSku);

		if (def == null)
		{
			DefinitionNode shipSkinDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_skins", _itemSku);

			if (shipSkinDef != null)
			{
                BuyShipTuning(shipSkinDef, TYPE_SHIP_SKIN);
			}
			else
			{
				DefinitionNode shipPartDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", _itemSku);

				if (shipPartDef != null)
				{
                    BuyShipTuning(shipPartDef, TYPE_SHIP_PART);
				}
				else
				{
					//if it's not a item purchase, it's a currency purchase
					BuyCurrency(_itemSku);
				}
			}
		}
		else
		{
			bool confirmationDef = def.GetAsBool("confirmation");
			// For "items" definitions the caller's doConfirmation decides the popup; the
			// definition's own "confirmation" value is read but not used in the decision.
			needsConfirmation = doConfirmation;

			string type = def.Get("type");

			switch (type)
			{
				case ShopManager.TYPE_SC:
					BuyCurrency(_itemSku);
				break;
				
				case ShopManager.TYPE_SHIP:
					BuyShip(def, ShowNotificationPopup);
                    exclamationMark.RemoveItem(def.Get("useAction"));
				break;
				
				case ShopManager.TYPE_PACK:
					// The sku "it_309" always skips the confirmation popup regardless of
					// doConfirmation.
					if (_itemSku == "it_309")
					{
						needsConfirmation = false;
					}
					BuyPack(def);
				break;
			}
		}
	}

    /// <summary>
    /// Skins and parts always ask for confirmation. Soft currency price is checked first, then
    /// premium; with no price the transaction is empty and the purchase proceeds. Affordable
    /// purchases go straight to OnBuyProcessTransaction, others through LackOfResourcesController
    /// with this class as callback.
    /// </summary>
    private void BuyShipTuning(DefinitionNode def, string type)
    {
        string sku = def.Get("sku");
        itemBought = sku;
        itemType = type;
        needsConfirmation = true;
        if (def.Has("priceSC"))
        {
            int price = def.GetAsInt("priceSC", 0);
            var transaction = Transaction.GetSoftCurrencyTransaction(-price);
            if (price <= InstanceManager.MyUserData.softCurrency)
            {
                OnBuyProcessTransaction(transaction, true);
            }
            else
            {
                InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, this.OnBuyProcessTransaction, MetricsManager.ESpentCurrency.ship_part, sku);
            }
        }
        else if (def.Has("pricePC"))
        {
            int price = def.GetAsInt("pricePC", 0);
            var transaction = Transaction.GetPremiumCurrencyTransaction(-price);
            if (price <= InstanceManager.MyUserData.premiumCurrency)
            {
                OnBuyProcessTransaction(transaction, true);
            }
            else
            {
                InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, this.OnBuyProcessTransaction, MetricsManager.ESpentCurrency.ship_part, sku);
            }
        }
        else
        {
            var transaction = Transaction.GetSoftCurrencyTransaction(0);
            OnBuyProcessTransaction(transaction, true);
        }
    }
	
	private void BuyPack(DefinitionNode def)
	{
		itemBought = def.Get("sku");

        Transaction transaction;

        string context = def.Get("sequenceContext");
        var coupons = RulesManager.Instance.GetRoomPacksFreeCoupons(context);
        // A free coupon for the pack's "sequenceContext" takes priority over any price. The
        // transaction spends one coupon item and skips confirmation.
        if (coupons > 0)
        {
            transaction = Transaction.GetItemTransaction(RulesManager.Instance.GetRoomPacksFreeCouponSku(context), -1);
            OnBuyProcessTransaction(transaction, true, true);
            return;
        }
        

        if (def.Has("priceSC"))
        {
			int price = def.GetAsInt("priceSC", 0);
            transaction = Transaction.GetSoftCurrencyTransaction(-price);
            if (price <= InstanceManager.MyUserData.softCurrency)
            {
                OnBuyProcessTransaction(transaction, true);
            }
            else
            {
                InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, this.OnBuyProcessTransaction, MetricsManager.ESpentCurrency.pack, itemBought);
            }
        }
        else if (def.Has("pricePC"))
        {
            int price = def.GetAsInt("pricePC", 0);
            transaction = Transaction.GetPremiumCurrencyTransaction(-price);
            if (price <= InstanceManager.MyUserData.premiumCurrency)
            {
                OnBuyProcessTransaction(transaction, true);
            }
            else
            {
                InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, this.OnBuyProcessTransaction, MetricsManager.ESpentCurrency.pack, itemBought);
            }
        }
        else
        {
            transaction = Transaction.GetSoftCurrencyTransaction(0);
            OnBuyProcessTransaction(transaction, true);
        }
    }
	
	/// <summary>
	/// Refuses to buy when the player already owns a ship of the same type. It shows a warning and
	/// ends the purchase through OnCancelBuy so isBuying is cleared.
	/// </summary>
	public void BuyShip(DefinitionNode def, ShowNotificationDelegate _showNotification = null)
	{
        itemBought = def.Get("sku");
        itemReferenceObject = def.Get("useAction");

		DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", itemReferenceObject);

		if (InstanceManager.MyUserData.GetAvailableShipByType(shipDef.Get("type")) != null)
		{
			InstanceManager.PopupFactory.ShowNotificationPopup(Localization.Get("TID_POPUP_WARNING_SHIP_OWNED_NAME"), 
			                                             Localization.Get("TID_POPUP_WARNING_SHIP_OWNED_DESC"), 
			                                             null, null);
			OnCancelBuy();
			return;
		}

        ShowNotificationPopup = _showNotification;
        // Ships are priced only in soft currency; a missing "priceSC" means a price of 0.
        int price = def.GetAsInt("priceSC", 0);
        var transaction = Transaction.GetSoftCurrencyTransaction(-price);
        if (price <= InstanceManager.MyUserData.softCurrency)
        {
            OnBuyProcessTransaction(transaction, true);
        }
        else
        {
            InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, this.OnBuyProcessTransaction, MetricsManager.ESpentCurrency.ships, itemReferenceObject);
        }
    }

	/// <summary>
	/// A two-argument overload used as the callback for LackOfResourcesController; it forwards with
	/// confirmation not skipped.
	/// </summary>
	void OnBuyProcessTransaction(Transaction tr, bool success)
	{
		OnBuyProcessTransaction(tr, success, false);
	}

	/// <summary>
	/// On success it stores the transaction and either shows the confirmation popup, which calls
	/// DoBuy or OnCancelBuy, or calls DoBuy at once. On failure it fires the finish callback once
	/// and ends the buying state.
	/// </summary>
	void OnBuyProcessTransaction(Transaction tr, bool success, bool skipConfirmation = false)
	{
		if (success)
		{
			currentTransaction = tr;

			if (needsConfirmation && !skipConfirmation)
			{
                DefinitionNode undDef = null;

                // The definition category follows itemType, because skins and parts are not in
                // "items".
                if (itemType == TYPE_SHIP_PART)
                {
                    undDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", itemBought);
                }
                else if (itemType == TYPE_SHIP_SKIN)
                {
                    undDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_skins", itemBought);
                }
                else
                {
                    undDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);
                }

                string title = Localization.ReplaceParameters(undDef.Get("tidName"), new string[] {string.Empty});

                string text1 = Localization.Get("TID_SHOP_CATEGORY_CURRENCIES");
                string text2 = Localization.ReplaceParameters("TID_UI_POPUP_INFO_BUY_ITEM_CONFIRMATION_BODY", new string[] {title});

                string yes = Localization.Get("TID_BUTTON_CONFIRM");
				string no = Localization.Get("TID_EDIT_SHIP_CANCEL");
				
				InstanceManager.PopupFactory.ShowConfirmationPopupPayShort(text1, text2, yes, no, tr, DoBuy, OnCancelBuy);
			}
			else
			{
				DoBuy();
			}
		}
		else
		{
			if (OnFinishBuyProcess != null)
			{
				OnFinishBuyProcess(null);
				OnFinishBuyProcess = null;
			}
			isBuying = false;
		}
	}

	void DoBuy()
	{
		// A shortfall is only reported through a debug action with the raw transaction and both
		// balances; the purchase still continues below.
		if(InstanceManager.MyUserData != null && currentTransaction != null && !currentTransaction.HasEnoughResources())
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict["rawTransaction"] = currentTransaction.GetOriginalRaw();
			dict["pc"] = "" + InstanceManager.MyUserData.premiumCurrency;
			dict["sc"] = "" + InstanceManager.MyUserData.softCurrency;
			InstanceManager.RequestNetwork.DebugAction("Shop_Not_Enough_Resources", dict);
		}

		Transaction tx = currentTransaction;
		
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);

        // "items" definitions give the type; skins and parts fall back to the itemType set by
        // BuyShipTuning.
        string type;
        if (def != null)
            type = def.Get("type");
        else
            type = itemType;

        switch (type)
		{
			case TYPE_SHIP:
				isBuying = true;
				InstanceManager.RequestNetwork.BuyShip(itemBought, itemReferenceObject, tx);
				break;
			
			case TYPE_SC:
				isBuying = true;
				InstanceManager.RequestNetwork.BuySoftCurrency(itemBought, tx);
				break;
			
			case TYPE_PACK:
				isBuying = true;

				// Clearing the previous rewards and starting the waiting timer before the request
				// means a fast response still finds clean state.
				packRewardsList = null;
				
				InitBuyPackProcess();
				PerformBuyTransaction();
				InstanceManager.RequestNetwork.BuyPack(itemBought, tx);
				
				if (InstanceManager.MyUserData != null && InstanceManager.MyUserData.featManager != null)
				{
					InstanceManager.MyUserData.featManager.NotifyPurchaseRoomPack();
				}
				
				break;

            case TYPE_SHIP_SKIN:
            case TYPE_SHIP_PART:
                isBuying = true;
                InstanceManager.RequestNetwork.BuyTuningItem(itemBought, tx);
                
                break;
		}
		
		// Runs for every type, including packs, where FinishBuy only skips the callback.
		FinishBuy(type);
	}	
	
	void OnCancelBuy()
	{
		if (OnFinishBuyProcess != null)
		{
			OnFinishBuyProcess(null);
			OnFinishBuyProcess = null;
		}
		
		isBuying = false;
	}

	public delegate void FinishBuyProcessDelegate(Popup p);
	public delegate void ShowNotificationDelegate(string title, string message);

	//CURRENCY METHODS
	void BuyCurrency(string currencySku)
	{
		string title = string.Empty;
		DefinitionNode undDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", currencySku);
		
		string text1 = Localization.Get("TID_SHOP_CATEGORY_CURRENCIES");
		
		itemBought = currencySku;

		if (undDef == null)
		{
			Dictionary<string, DefinitionNode> packDefs = DefinitionsManager.Instance.GetDefinitions("credits");
			int packIdx = 0;
			int index = -1;
			
			foreach(DefinitionNode node in packDefs.Values)
			{
				Debug.Log("[IAB] Buying currency with sku " + currencySku + " - currently checking " + node.Get("sku"));
				if (node.Get("sku") == currencySku)
				{
					index = packIdx;
					break;
				}
				packIdx++;
			}

			// A store purchase needs a network connection; without one the flow reports a critical
			// error and returns before opening the waiting popup.
			if (index > -1)
			{
				if(!InstanceManager.RequestNetwork.HasConnection())
				{
					InstanceManager.FlowManager.NotifyCriticalError();
					return; 
				}

				UISceneController.Instance.OpenWaitingPopup(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK);

				InstanceManager.StoreManager.BuyPremiumCurrency(currencySku);
				// The buying state ends as soon as the store purchase is handed off; the store
				// result is handled outside this method.
				isBuying = false;
			}
		}
		else
		{
			int price = undDef.GetAsInt("pricePC");
			int amount = undDef.GetAsInt("useAction");

            // One transaction both spends and grants. For example, "pricePC" 10 and "useAction"
            // 500 give -10 premium and +500 soft currency.
            var transaction = Transaction.GetPremiumCurrencyTransaction(-price);
            transaction.JoinRaw(Transaction.GetSoftCurrencyRawTransaction(amount));

			if (price <= InstanceManager.MyUserData.premiumCurrency)
			{
                OnBuyProcessTransaction(transaction, true);
			}
			else
			{
                InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, this.OnBuyProcessTransaction, MetricsManager.ESpentCurrency.other, string.Empty);
            }
		}

		
		if(!string.IsNullOrEmpty(title))
		{
			if (ShowNotificationPopup != null)
			{
				ShowNotificationPopup(text1, title);
			}
			else
			{
				InstanceManager.PopupFactory.ShowNotificationPopup(text1, title, null, null);
			}
		}
	}

    /// <summary>
    /// Same hand-off as the store branch of BuyCurrency: it checks the connection, shows the
    /// waiting popup, passes the sku to the store and clears isBuying without waiting for the store
    /// result.
    /// </summary>
    public void BuyStarterPack(string starter_pack_sku)
    {
        if (!InstanceManager.RequestNetwork.HasConnection())
        {
            InstanceManager.FlowManager.NotifyCriticalError();
            return;
        }
        UISceneController.Instance.OpenWaitingPopup(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK);
        InstanceManager.StoreManager.BuyStarterPack(starter_pack_sku);
        isBuying = false;
    }
}
