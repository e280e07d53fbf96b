/*
 * Popup offering a premium-currency pack that covers a needed amount. Setup shows the text, picks
 * a pack from shop_category_1 and fills the amount and price labels. OnBuy buys the stored pack
 * through ShopManager once, calls onResponseBuy and closes, so Setup must have found a pack first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupBuyPC : Popup
{
	// -------------------------------------------
	// Constants
	// -------------------------------------------

	// -------------------------------------------
	// Inspector parameters
	// -------------------------------------------
	public UILabel m_title;
	public UILabel m_text;
	public UILabel m_buyButtonLabel;
    public UILabel m_packPCAmount;
    public UISprite m_packPCIcon;

    public delegate void ResponseBuy();
	public ResponseBuy onResponseBuy;

	// -------------------------------------------
	// Private variables
	// -------------------------------------------
	DefinitionNode m_defPackPC;
	/// <summary>
	/// Guard so repeated taps start only one purchase.
	/// </summary>
	bool canBuy = true;

	// -------------------------------------------
	// Public methods
	// -------------------------------------------
	public override void OnDestroy()
	{
		base.OnDestroy();
		m_title = null;
		m_text = null;
		m_buyButtonLabel = null;
        m_packPCIcon = null;
        m_packPCAmount = null;
        m_defPackPC = null;
	}


	// -------------------------------------------
	// Callbacks
	// -------------------------------------------
	public void OnClose()
	{
		Close();
	}

	public void OnBuy()
	{
		if (!canBuy)
		{
			return;
		}
		// Cleared before buying, so the purchase runs before the callback and the close.
		canBuy = false;

		BuyPremiumCurrency();

		if (onResponseBuy != null)
		{
			onResponseBuy();
		}

		Close();
    }

	// -------------------------------------------
	// Public methods
	// -------------------------------------------
	public void SetText(SSString text)
	{
		m_text.ssString = text;
	}

	/// <summary>
	/// Splits the category's item list on commas and keeps the ids found in credits, in list order.
	/// It returns the first pack whose useAction is at least pcNeeded, otherwise the last one. For
	/// example, packs of 100, 500 and 1200 with pcNeeded 300 give the 500 pack, and pcNeeded 2000
	/// gives the 1200 pack. It returns null when shop_category_1 is missing.
	/// </summary>
	private DefinitionNode GetPackForPC(long pcNeeded)
	{
		Dictionary<string, DefinitionNode> categories = DefinitionsManager.Instance.GetDefinitions("shopCategories");
		DefinitionNode shopCategory;
		DefinitionNode pack = null;

		if (categories.ContainsKey("shop_category_1"))
		{
			shopCategory = categories["shop_category_1"];

			// Given a shopCategory it will return a list of definitios.
			string packs = shopCategory.Get("items");
			string[] packsSplited = packs.Split(new char[]{','});
			int packsSplitedLength = packsSplited.Length;
			
			List<DefinitionNode> list = new List<DefinitionNode>();
			Dictionary<string, DefinitionNode> credits = DefinitionsManager.Instance.GetDefinitions("credits");
			DefinitionNode item = null;
			for (int i = 0; i < packsSplitedLength; i++)
			{
				if (credits.ContainsKey(packsSplited[i]))
				{
					item = credits[packsSplited[i]];
					if (item != null)
					{
						list.Add(item);
					}
				}
			}
			
			DefinitionNode[] definitions = list.ToArray();
			int length = definitions.Length;
			
			for (int i = 0; i < length; i++)
			{
				string PCString = definitions[i].Get("useAction");
				// Convert.ToInt32 throws if useAction is not a whole number.
				int PCAmount = System.Convert.ToInt32(PCString);
				
				if (PCAmount >= pcNeeded)
				{
					pack = definitions[i];
					break;
				}
			}
			
			if (pack == null)
			{
				pack = definitions[length - 1];
			}
		}

		return pack;
	}

	private void SetPackPC(DefinitionNode def)
	{
		m_defPackPC = def;

		// The labels are filled only for premium_currency packs; other types are stored without
		// updating the display.
		string type = def.Get("type");
		if (type == "premium_currency")
		{
			string pcAmount = def.Get("useAction");
			m_packPCAmount.SetText("x" + pcAmount, true);

			// Asks the store for the formatted price of the product id held in the field named by
			// GetStoreDefinitionsID; if that returns null, it shows "$" plus priceUSD.
			string price =InstanceManager.StoreManager.GetProductFormattedPriceByProductId(def.Get(StoreManager.GetStoreDefinitionsID()));
            if (price == null)
            {
                price = "$" + def.Get("priceUSD");
            }
            
            m_buyButtonLabel.SetText(price, true);
		}
	}

    public void Setup(SSString text, long pcNeeded)
	{
		SetText(text);
		
		DefinitionNode def = GetPackForPC(pcNeeded);
		if (def != null)
		{
			SetPackPC(def);
		}
		else
		{
			Debug.LogError("No PC pack found.");
		}
	}

	public void BuyPremiumCurrency()
	{
		string id = m_defPackPC.Get("sku");
		InstanceManager.ShopManager.BuyItem(id, true, true);
    }
}
