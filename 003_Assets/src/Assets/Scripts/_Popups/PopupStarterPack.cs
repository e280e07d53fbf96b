/*
 * Runs a time-limited offer of two purchasable starter packs and fills the popup that presents it.
 * Campaign data and optional limits are set first. Init then reads persisted flags in the
 * starterPack group to pick a state, loads the pack definitions and re-arms the one-shot popup
 * flag. A campaign moves from NOT_STARTED to AVAILABLE when its popup task is requested, and then
 * to OVER on purchase or, through LogicUpdate, when the server clock passes the end time. Populate
 * turns the packs and item definitions into titles, prices, pre-discount worth and item lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;


public class StarterPackManager
{
    /// <summary>
    /// False when the config disables the offer or no campaign data was set before Init; it gates
    /// the popup and visibility checks.
    /// </summary>
    private bool enabled;
	/// <summary>
	/// LogicUpdate does nothing until Init has run.
	/// </summary>
	private bool initDone;
	private Campaign campaign;
	/// <summary>
	/// Sku of the pack last chosen to buy, kept so the purchase metric can report it.
	/// </summary>
	private string offerSelectedSku = string.Empty;

	/// <summary>
	/// Both limits default to one and are raised only by values above zero; they decide whether a
	/// finished campaign is offered again.
	/// </summary>
	private int maxTimesToOfferStarterPack = 1;
	private int maxTimesToBoughtStarterPack = 1;

    private bool log = true;
    /// <summary>
    /// One-shot per Init: the first NeedsToShowPopup or GetShowPopupTask call sets it, and later
    /// NeedsToShowPopup calls return false.
    /// </summary>
    private bool popupShown;


    /// <summary>
    /// DISABLED means the offer is off; NOT_STARTED means it may be offered but no countdown runs;
    /// AVAILABLE means the countdown is running and nothing was bought; OVER means it was bought or
    /// expired with no repeat allowed.
    /// </summary>
    public enum EStarterPackState
    {
        DISABLED        = 0,
        NOT_STARTED     = 1,
        AVAILABLE       = 2,
        OVER            = 3
    }

    public struct StarterPack
    {
        public string sku;
        public string appleID;
        public string googleID;
        public string type;
        public string priceUSD;
        public int discount;
        public List<string> itemList;
    }

	private class Campaign
	{
		public EStarterPackState state;
		/// <summary>
		/// Stays undefined when SetCampaignData gets an empty name; each metric call reports it.
		/// </summary>
		public string name = "undefined";
		public float duration;
		public string tidTitleName;
		/// <summary>
		/// Server-time second at which the countdown ends.
		/// </summary>
		public double timeOver;
		public List<StarterPack> packs = new List<StarterPack>();
		/// <summary>
		/// Index 0 holds the custom lines for pack A and index 1 those for pack B; a non-empty
		/// entry replaces the generated line for the item at the same position.
		/// </summary>
		public List<List<string>> customLinesOffers = new List<List<string>>();
	}


	public StarterPackManager()
	{
	}
		
	/// <summary>
	/// Must run before Init, since Init enables the offer only when a campaign exists; the state
	/// stays DISABLED until Init decides.
	/// </summary>
	public void SetCampaignData(string campaignName, float hours, string tidTitleName, List<string> customLinesOfferA, List<string> customLinesOfferB)
	{
		// A new campaign replaces any earlier one; the duration is stored in seconds, so 48 hours
		// becomes 172800.
		campaign = new Campaign();
		campaign.state = EStarterPackState.DISABLED;

		campaign.tidTitleName = tidTitleName;

		// Set Countdown
		campaign.duration = hours * 60 * 60;	// from hours to seconds

		// set offer info
		campaign.customLinesOffers.Add(customLinesOfferA);
		campaign.customLinesOffers.Add(customLinesOfferB);

		// Set CAMPAIGN_NAME
		if (!string.IsNullOrEmpty(campaignName))
		{
			campaign.name = campaignName;
		}
	}

	public void SetMaxTimesToShowOffer(int maxTimesShown)
	{
		// Zero or negative values are ignored and the previous limit is kept; the same holds for
		// the purchase limit.
		if (maxTimesShown > 0)
		{
			maxTimesToOfferStarterPack = maxTimesShown;
		}
	}

	public void SetMaxTimesToBuyOffer(int maxTimesBought)
	{
		if (maxTimesBought > 0)
		{
			maxTimesToBoughtStarterPack = maxTimesBought;
		}
	}

	public void Init()
	{
		// Can start?
		enabled = InstanceManager.Config.UseStarterPack() && campaign != null;
		if (enabled)
		{
			// Negative stored counts are clamped to zero.
			int timesShown = Mathf.Max(0, InstanceManager.MyUserData.FlagsData.GetFlagAsInt("starterPack", "starterPackTimesShown"));

			// Store
			double timeStart = InstanceManager.MyUserData.FlagsData.GetFlagAsDouble("starterPack", "starterPackTimeStart");
			// For a stored start, the end is that start plus the duration; a non-positive start is
			// handled below and gets its real end time in OnStartCountdown.
			campaign.timeOver = timeStart + campaign.duration;

			// Config
			for (int i = 0; i < 2; i++)
			{
				// Builds starter_pack_01 and starter_pack_02; a missing definition is skipped, so
				// packs holds at most two entries, in that order.
				string starterPackSku = "starter_pack_0" + (i + 1);
				DefinitionNode productDef = DefinitionsManager.Instance.GetDefinitionFromCategory("starterPackDefinitions", starterPackSku);
				if (productDef != null)
				{
                    StarterPack starterPack = new StarterPack();
					starterPack.sku = productDef.Get("sku");
					starterPack.appleID = productDef.Get("appleID");
					starterPack.googleID = productDef.Get("googleID");
					starterPack.type = productDef.Get("type");
					starterPack.priceUSD = productDef.Get("priceUSD");
					starterPack.discount = productDef.GetAsInt("discountFactor", 0);
					// Set Items
					string[] itemsRaw = productDef.Get("itemList").Split(',');
					// Entries are split on commas and kept untrimmed, in their listed order, which
					// Populate pairs by index with the custom lines.
					starterPack.itemList = new List<string>();
					foreach(string itemSku in itemsRaw)
					{
						starterPack.itemList.Add(itemSku);
					}

					campaign.packs.Add(starterPack);
				}
			}
				
			// Is already started?
			if (timeStart <= 0)
			{
				// A non-positive stored start means the countdown never began, so the offer is
				// ready to show and the bought flag is cleared.
				campaign.state = EStarterPackState.NOT_STARTED;

				// Record bought flag
				InstanceManager.MyUserData.FlagsData.SetFlagAsBool("starterPack", "starterPackBought", false, true);
			}
			else
			{
				// check time
				if (campaign.timeOver > InstanceManager.RequestNetwork.GetServerTime() && !InstanceManager.MyUserData.FlagsData.GetFlagAsBool("starterPack", "starterPackBought"))
				{
					// Still inside the window and not bought: the countdown resumes from the
					// stored start.
					campaign.state = EStarterPackState.AVAILABLE;
				}
				else
				{
					// Expired or bought: the offer ends unless both limits still allow another
					// round.
					campaign.state = EStarterPackState.OVER;

                    int timesBought = Mathf.Max(0, InstanceManager.MyUserData.FlagsData.GetFlagAsInt("starterPack", "starterPackTimesBought"));

                    Log("StarterPack ENABLED: STATE: " + campaign.state.ToString());
                    Log("Cheking if repeat offer: " +
						"Times offer was shown: " + timesShown + " / " +  maxTimesToOfferStarterPack +
						"  ||  timesBought: " + timesBought +  " / " +  maxTimesToBoughtStarterPack);

					// With the default limits of one, a single earlier showing makes 1 < 1 false
					// and the state stays OVER; with a show limit of 2 and no purchase, the
					// campaign restarts as NOT_STARTED.
					if (timesShown < maxTimesToOfferStarterPack && timesBought < maxTimesToBoughtStarterPack)
					{
						campaign.state = EStarterPackState.NOT_STARTED;

						// Record bought flag
						InstanceManager.MyUserData.FlagsData.SetFlagAsBool("starterPack", "starterPackBought", false, true);
					}
				}
			}

			Log("StarterPack ENABLED: " +
				"STATE: " + campaign.state.ToString() +
				(campaign.state == EStarterPackState.AVAILABLE ? " / timeLeft: " + MyUtils.formatTime((float)GetTimeLeft(), 3, false) : string.Empty) +
				" / timesShown: " + timesShown);	
		}
        else
        {
            // A placeholder DISABLED campaign keeps later reads of campaign.state and
            // campaign.name from hitting null.
            campaign = new Campaign();
            campaign.state = EStarterPackState.DISABLED;

            Log("StarterPack DISABLED!");
        }

        // Every Init re-arms the one-shot popup flag.
        popupShown = false;
		initDone = true;
	}

	public void Destroy()
	{
	}
		
	public void LogicUpdate()
	{
		if (!initDone)
		{
			return;
		}

		// Only an AVAILABLE campaign can expire here; OnExpired records it as ignored.
		if (campaign != null && campaign.state == EStarterPackState.AVAILABLE && GetTimeLeft() <= 0)
		{
			OnExpired();
		}
	}

    public Task GetShowPopupTask()
    {
        // Set even when the offer is disabled, so NeedsToShowPopup returns false afterwards.
        popupShown = true;

        Task task = null;
        // Returns null when the offer is disabled.
        if (enabled)
        {
            PopupStarterPack popup = InstanceManager.PopupFactory.GetStarterPack();
            task = InstanceManager.TaskManager.GetOpenPopupTask(popup, true);

            // Requesting the task is what starts the countdown for a NOT_STARTED campaign; for one
            // already AVAILABLE the end time is left unchanged.
            OnStartCountdown();

            InstanceManager.MetricsManager.StarterPackAction(MetricsManager.EStarterPackAction.Shown, campaign.name, string.Empty);
        }

        return task;
    }

	public void Populate(PopupStarterPack popupStarterPack)
	{
		// Title
		if (!string.IsNullOrEmpty(campaign.tidTitleName))
		{
			// The campaign's title value is passed through as is; without one, the default
			// localized pack name is used.
			popupStarterPack.SetTitle(campaign.tidTitleName);
		}
		else
		{
			popupStarterPack.SetTitle(Localization.Get("TID_PACK_STARTER_NAME"));
		}

		// Countdown
		popupStarterPack.SetDuration(campaign.duration);

        // OfferPackA
        popupStarterPack.SetPackA_DiscountPercent(campaign.packs[0].discount + "%");
        // Index 0 feeds pack A and index 1 feeds pack B.
        popupStarterPack.SetPackA_Price(GetPurchasePrice(campaign.packs[0]));
        // Worth is the price before the discount, shown with the same currency symbols as the
        // store price; null is passed when it comes out as zero, for example when the price text
        // does not parse.
        var worthPackA = CalculateDiscount(campaign.packs[0]);
        if (worthPackA > 0)
        {
            // With a store price of $3.00 and a discount of 25, the worth is 3 / 0.75 = 4 and the
            // text becomes $4.
            popupStarterPack.SetPackA_Worth($"{GetPurchasePriceSymbolsAtLeft(campaign.packs[0])}{worthPackA}{GetPurchasePriceSymbolsAtRight(campaign.packs[0])}");
        }
        else
        {
            popupStarterPack.SetPackA_Worth(null);
        }

        // OfferPackB
        popupStarterPack.SetPackB_DiscountPercent(campaign.packs[1].discount + "%");
        popupStarterPack.SetPackB_Price(GetPurchasePrice(campaign.packs[1]));
        var worthPackB = CalculateDiscount(campaign.packs[1]);
        if (worthPackB > 0)
        {
            popupStarterPack.SetPackB_Worth($"{GetPurchasePriceSymbolsAtLeft(campaign.packs[1])}{worthPackB}{GetPurchasePriceSymbolsAtRight(campaign.packs[1])}");
        }
        else
        {
            popupStarterPack.SetPackB_Worth(null);
        }

        // Lines
        for (int p = 0; p < campaign.packs.Count; p++)
        {
            List<PopupStarterPack.LineInfo> listLines = new List<PopupStarterPack.LineInfo>();

            for (int i = 0; i < campaign.packs[p].itemList.Count; i++)
            {
                PopupStarterPack.LineInfo lineInfo = new PopupStarterPack.LineInfo();

                string customLine = null;
                // A custom line applies only when list p exists, has an entry at position i, and
                // that entry is non-empty.
                if (campaign.customLinesOffers.Count >= p + 1 &&
                   campaign.customLinesOffers[p].Count >= i + 1 &&
                   !string.IsNullOrEmpty(campaign.customLinesOffers[p][i]))
                {
                    customLine = campaign.customLinesOffers[p][i];
                }

                if (!string.IsNullOrEmpty(customLine))
                {
                    // Custom lines are shown without an icon.
                    lineInfo.icon = PopupStarterPack.EIcon.none;
                    lineInfo.description = customLine;
                }
                else
                {
                    string itemSku = campaign.packs[p].itemList[i];

                    lineInfo.icon = GetItemIcon(itemSku);
                    lineInfo.description = GetItemDescription(itemSku);

                    // If object is a room, add a suffix if it is rare or epic category to emphasize to user that this item is very important.
                	DefinitionNode itemDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
	                // Room items get a coloured rarity suffix in NGUI colour markup only for rare
	                // or epic rooms; other rarities add nothing.
	                if (itemDefinition != null && itemDefinition.Get("type").Equals("room"))
	                {
	                    string roomSku = itemDefinition.Get("useAction");
	                    DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomSku);
	                    if (def.Get("rarity").Equals("rare"))
	                    {
	                        lineInfo.description += "[CBE045] (" + Localization.Get("TID_UI_ROOM_RARE_SHORT") + ")[-]";
	                    }
	                    else if (def.Get("rarity").Equals("epic"))
	                    {
	                        lineInfo.description += "[BB98E6] (" + Localization.Get("TID_UI_ROOM_EPIC_SHORT") + ")[-]";
	                    }
	                }
                }

				listLines.Add(lineInfo);
            }

            // The first pack's lines go to A and every later pack's lines go to B.
            popupStarterPack.SetPackLines(p == 0 ? PopupStarterPack.EPack.A : PopupStarterPack.EPack.B, listLines);
        }
    }


    /// <summary>
    /// Maps the item's type to an icon; unknown types, missing definitions and empty skus give
    /// none.
    /// </summary>
    private PopupStarterPack.EIcon GetItemIcon(string itemSku)
    {
        if (!string.IsNullOrEmpty(itemSku))
        {
            DefinitionNode itemDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
            if (itemDefinition != null)
            {
                string type = itemDefinition.Get("type");

                switch (type)
                {
                    case "soft_currency":
                        return PopupStarterPack.EIcon.sc;
                    case "premium_currency":
                        return PopupStarterPack.EIcon.pc;
                    case "R_1":
                        return PopupStarterPack.EIcon.r1;
                    case "R_2":
                        return PopupStarterPack.EIcon.r2;
                    case "R_3":
                        return PopupStarterPack.EIcon.r3;
                }

            }
        }

        return PopupStarterPack.EIcon.none;
    }

    /// <summary>
    /// Currency and R_ types show the raw useAction value; ships and rooms look up their useAction
    /// sku in their own category and show its localized name; any other type gives an empty string.
    /// </summary>
    private string GetItemDescription(string itemSku)
    {
        string ret = string.Empty;
        if (!string.IsNullOrEmpty(itemSku))
        {
            DefinitionNode itemDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
            if (itemDefinition != null)
            {
                string type = itemDefinition.Get("type");
                switch (type)
                {
                    case "premium_currency":
                    case "soft_currency":
                    case "R_1":
                    case "R_2":
                    case "R_3":
                        {
                            ret = itemDefinition.Get("useAction");
                        }
                        break;
                    case "ship":
                        {
                            string shipSku = itemDefinition.Get("useAction");
                            DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", shipSku);
                            ret = Localization.Get(shipDef.Get("tidName"));
                        }
                        break;
                    case "room":
                        {
                            string roomSku = itemDefinition.Get("useAction");
                            DefinitionNode roomDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomSku);
                            ret = Localization.Get(roomDef.Get("tidName"));
                        }
                        break;
                }
            }
        }

        return ret;
    }

    private string GetPurchasePrice(StarterPack starterPack)
    {
        // The googleID field is the product id used for the store lookup.
        string productId = starterPack.googleID;
        Log("productId: " + productId);
        string price = InstanceManager.StoreManager.GetProductFormattedPriceByProductId(productId);
        // When the store has no formatted price, a USD fallback is built, so a priceUSD of 4.99
        // gives $4.99.
        if (price == null)
        {
            Log("price is NULL");
            price = "$" + starterPack.priceUSD;
        }
        Log("price: " + price);

        return price;
    }

    private float GetPurchasePriceNumber(StarterPack starterPack)
    {
        // Keeps digits and dots and turns commas into dots, so 4,99 € becomes 4.99; text with both
        // separators, such as 1,299.00, becomes 1.299.00, which fails to parse and leaves 0.
        char[] priceChars = GetPurchasePrice(starterPack).ToCharArray();
        string priceAlone = string.Empty;

        for (int i = 0; i < priceChars.Length; i++)
        {
            if (priceChars[i] == '.' ||
                (priceChars[i] >= '0' && priceChars[i] <= '9'))
            {
                priceAlone += priceChars[i];
            }
            else if (priceChars[i] == ',')
            {
                priceAlone += ".";
            }
        }

        float priceNumber = 0;
        float.TryParse(priceAlone, NumberStyles.Float, CultureInfo.InvariantCulture, out priceNumber);

        return priceNumber;
    }

    private float CalculateDiscount(StarterPack starterPack)
    {
        float priceNumber = GetPurchasePriceNumber(starterPack);
        // Undoes the percentage discount to get the original price: 3.00 at 25 percent gives 3 /
        // 0.75 = 4.
        float discount = priceNumber / ((100f - starterPack.discount)/100f) ;

        // Truncates rather than rounds to whole cents, so 9.987 becomes 9.98.
        int cents = (int)(discount*100);
        discount = (cents/100f);

        return discount;
    }

    /// <summary>
    /// Collects everything before the first digit, giving $ from $4.99 and nothing from 4,99 €; a
    /// price with no digits is returned whole.
    /// </summary>
    private string GetPurchasePriceSymbolsAtLeft(StarterPack starterPack)
    {
        char[] priceChars = GetPurchasePrice(starterPack).ToCharArray();
        string priceSymbol = string.Empty;

        for (int i = 0; i < priceChars.Length; i++)
        {
            if (priceChars[i] >= '0' && 
                priceChars[i] <= '9')
            {
                break;
            }
            else
            {
                priceSymbol += priceChars[i];
            }
        }

        return priceSymbol;
    }

    /// <summary>
    /// Mirrors the left-hand version from the end, so 4,99 € yields the space and euro sign, and
    /// $4.99 yields nothing.
    /// </summary>
    private string GetPurchasePriceSymbolsAtRight(StarterPack starterPack)
    {
        char[] priceChars = GetPurchasePrice(starterPack).ToCharArray();
        string priceSymbol = string.Empty;

        for (int i = priceChars.Length-1; i >= 0; i--)
        {
            if (priceChars[i] >= '0' && 
                priceChars[i] <= '9')
            {
                break;
            }
            else
            {
                priceSymbol =  priceChars[i] + priceSymbol;
            }
        }

        return priceSymbol;
    }

    public string GetCampaignName()
    {
        return campaign.name;
    }

    public bool NeedsToShowPopup()
    {
        // Make sure store is ready (get products good).
        if (!InstanceManager.StoreManager.ProductsListIsReady)
        {
            // Returns false while the store's product list is not ready, without consuming the
            // one-shot flag.
            return false;
        }

        // The flag is set before the result is computed, so only the first call after Init that
        // gets past the store check can return true.
        bool popupShownTemp = popupShown;

        // Save popup showm flag.
        popupShown = true;

        // Also requires the flow manager to report the starter pack as unlocked, and a state of
        // NOT_STARTED or AVAILABLE.
        return enabled && 
			InstanceManager.FlowManager.IsStarterPackUnlocked() && 
			(campaign.state == EStarterPackState.NOT_STARTED || campaign.state == EStarterPackState.AVAILABLE) && 
			!popupShownTemp;
    }

	public bool ShouldSeeStarterPack()
	{
		return enabled && 
			campaign.state == EStarterPackState.AVAILABLE &&
			GetTimeLeft() > 0; 
	}
		
	public double GetTimeLeft()
	{
		// OVER reports zero; any other state gives the seconds left until timeOver by server time,
		// clamped at zero.
		if (campaign.state == EStarterPackState.OVER)
		{
			return 0;
		}

		double timeLeftSeconds = campaign.timeOver - InstanceManager.RequestNetwork.GetServerTime();
		if (timeLeftSeconds < 0)
		{
			timeLeftSeconds = 0;
		}

		return timeLeftSeconds;
	}

	private void OnStartCountdown()
	{
		// Only a NOT_STARTED campaign starts counting; repeat calls while AVAILABLE change
		// nothing.
		if (campaign.state == EStarterPackState.NOT_STARTED)
		{
            Log("OnStartCountdown");

			campaign.state = EStarterPackState.AVAILABLE;

			// The end time is truncated to whole seconds; the start stored below comes from a
			// second read of the server time.
			campaign.timeOver = (long)(InstanceManager.RequestNetwork.GetServerTime() + 1d * campaign.duration);

			// Store
			InstanceManager.MyUserData.FlagsData.SetFlag("starterPack", "starterPackTimeStart", InstanceManager.RequestNetwork.GetServerTime().ToString(), false);

			// Times shows
			int timesShown = Mathf.Max(0, InstanceManager.MyUserData.FlagsData.GetFlagAsInt("starterPack", "starterPackTimesShown"));
			timesShown++;
			// The incremented show count is what Init compares with maxTimesToOfferStarterPack
			// when deciding on a repeat.
			InstanceManager.MyUserData.FlagsData.SetFlag("starterPack", "starterPackTimesShown", timesShown.ToString(), true);

			Log("StarterPack ENABLED: " + 
				"STATE: " + campaign.state.ToString() + 
				(campaign.state == EStarterPackState.AVAILABLE ? " / timeLeft: " + MyUtils.formatTime((float)GetTimeLeft(), 3, false) : string.Empty) +
				" / timesShown: " + timesShown);
		}
	}

	public void OnButtonBuy(string starterPackSku)
	{
		// Clicks are ignored unless the offer is AVAILABLE.
		if (campaign.state == EStarterPackState.AVAILABLE)
		{
            Log("OnButtonBuyClick");

			offerSelectedSku = starterPackSku;		// Save it here in order to send it to Analytics server when buy it.

            InstanceManager.MetricsManager.StarterPackAction(MetricsManager.EStarterPackAction.Clicked, campaign.name, offerSelectedSku);

            InstanceManager.ShopManager.BuyStarterPack(starterPackSku);
		}
	}

	public void OnPurchased()
	{
        if (campaign.state == EStarterPackState.AVAILABLE)
        {
            Log("OnPurchased");

			// Buying ends the offer, raises the bought count used by Init's repeat check, and sets
			// the bought flag so a later Init does not resume the countdown.
			campaign.state = EStarterPackState.OVER;

			// Store count
			int timesBought = Mathf.Max(0, InstanceManager.MyUserData.FlagsData.GetFlagAsInt("starterPack", "starterPackTimesBought"));
			timesBought++;
			InstanceManager.MyUserData.FlagsData.SetFlag("starterPack", "starterPackTimesBought", timesBought.ToString(), false);

			// Store bought state
			InstanceManager.MyUserData.FlagsData.SetFlagAsBool("starterPack", "starterPackBought", true, true);

			// Metrics
			InstanceManager.MetricsManager.StarterPackAction(MetricsManager.EStarterPackAction.Purchased, campaign.name, offerSelectedSku);

            Log("StarterPack ENABLED: " + "STATE: " + campaign.state.ToString());
        }
	}

	public void OnExpired()
	{
		// Expiry applies only to an AVAILABLE campaign and is reported as ignored.
		if (campaign.state == EStarterPackState.AVAILABLE)
		{
            Log("OnExpired");

            campaign.state = EStarterPackState.OVER;

			InstanceManager.MetricsManager.StarterPackAction(MetricsManager.EStarterPackAction.Ignored, campaign.name, string.Empty);

            Log("StarterPack ENABLED: " + "STATE: " + campaign.state.ToString());
        }
	}

    protected void Log(string str)
    {
        // While log is true, messages go to the Unity console with a starterPack tag.
        if (log)
        {
            Debug.Log("[starterPack] " + str);
        }
    }
}
