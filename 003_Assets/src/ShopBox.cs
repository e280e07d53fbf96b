/*
 * Fills one shop entry from a DefinitionNode. SetInfo removes any earlier exclamation-mark
 * registration, stores the new definition and sets or hides the title. It then calls the virtual
 * SetPrice and registers the exclamation mark under the definition's "useAction". SetPrice needs
 * the stored definition, so it only works after SetInfo has assigned one. Darken and UnDarken
 * scale every child widget's color by one factor, and a flag keeps calls from stacking.
 */
using UnityEngine;

public class ShopBox : MonoBehaviour
{
	private const float DARKEN_FACTOR = 0.5f;
	
	public UILabel title;
	public UISprite currencyIcon;
	public UILabel currencyValue;
	public GameObject exclamationMark;
	public GameObject arrowAnchor;
    public GameObject priceContainer;

	/// <summary>
	/// Stays null until the first SetInfo. SetPrice and subclasses read the current entry's keys
	/// from it.
	/// </summary>
	protected DefinitionNode definition;

	/// <summary>
	/// Set by Darken and cleared by UnDarken, so one darkening pass is undone by exactly one
	/// restoring pass.
	/// </summary>
	private bool darkened;

	protected virtual void OnDestroy()
	{
		title = null;
		currencyIcon = null;
		currencyValue = null;
		exclamationMark = null;
		arrowAnchor = null;
		priceContainer = null;
		
		definition = null;
	}

	public virtual void SetInfo(DefinitionNode def)
	{
		// When a box is reused for another definition, the old registration is removed before the
		// new one is added in the last step.
		if (definition != null)
		{
			InstanceManager.ShopManager.exclamationMark.UnRegisterSkuWithExclamationMarkGO(exclamationMark);
		}

		definition = def;
		string useAction = def.Get("useAction");
		string tidName = string.Empty;

		if (def.Has("tidName")) {
			tidName = def.Get("tidName");
		}
		if (title != null)
		{
			if (!string.IsNullOrEmpty(tidName))
			{
				title.Tid = tidName;
			}
			else
			{
				title.gameObject.SetActive(false);
			}
		}

		// This call is virtual, so a subclass override runs here after the definition has been
		// assigned.
		SetPrice();
		
		InstanceManager.ShopManager.exclamationMark.RegisterSkuWithExclamationMarkGO(exclamationMark, useAction);
	}
	
	protected virtual void SetPrice()
	{
		DefinitionNode def = definition;
		string priceStr = string.Empty;
		string currencyIconName = string.Empty;
		bool checkCurrencyNow = false;
		
		// Only the first key found is used: priceSC, then priceUSD, then pricePC. A definition
		// with both priceSC and pricePC shows coins.
		if (definition.Has("priceSC")) {
			priceStr = def.Get("priceSC");
			currencyIconName = "icon_coins";
			checkCurrencyNow = true;
		} else if (definition.Has("priceUSD")) {
			// The product id is read from the key returned by GetStoreDefinitionsID. If the store
			// has no formatted price, the raw value is shown, so a priceUSD of 4.99 gives "$4.99".
			priceStr = InstanceManager.StoreManager.GetProductFormattedPriceByProductId(def.Get(StoreManager.GetStoreDefinitionsID()));
			if (priceStr == null)
			{
				priceStr = "$" + def.Get("priceUSD");
			}
			// Real-money prices get no icon and skip the affordability check.
			checkCurrencyNow = false;
		} else if (definition.Has("pricePC")) {
			priceStr = def.Get("pricePC");
			currencyIconName = "icon_currency";
			checkCurrencyNow = true;
		}
		
		// An empty string here means no price key was found or its value was empty, and the whole
		// price container is hidden.
		if (string.IsNullOrEmpty(priceStr)) {
			priceContainer.SetActive(false);
		} else {
			currencyValue.SetText(priceStr, true);
			CheckEnoughCurrencies checkEnoughCurrenciesComponent = currencyValue.GetComponent<CheckEnoughCurrencies>();
			if (checkEnoughCurrenciesComponent != null)
			{
				if (checkCurrencyNow)
				{
					// Set true on the priceSC path and false on the pricePC path.
					checkEnoughCurrenciesComponent.softCurrencies = definition.Has("priceSC");
					checkEnoughCurrenciesComponent.CheckCurrencies();
				}
				else
				{
					checkEnoughCurrenciesComponent.ResetColors();
				}
			}
			
			if (string.IsNullOrEmpty(currencyIconName)) {
				currencyIcon.gameObject.SetActive(false);
			} else {
				currencyIcon.gameObject.SetActive(true);
				currencyIcon.spriteName = currencyIconName;
			}
			
			// The text and icon visibility have just changed, so the container is re-centred.
			CenterWidgets centerWidgetsComponent = priceContainer.GetComponent<CenterWidgets>();
			if (centerWidgetsComponent != null)
			{
				centerWidgetsComponent.DoCenterWidgets();
			}
		}
	}
	
	protected void Darken()
	{
		if (!darkened)
		{
			UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget widget in widgets)
			{
				widget.color = MyUtils.Darken(widget.color, DARKEN_FACTOR);
			}
			darkened = true;
		}
	}
	
	protected void UnDarken()
	{
		if (darkened)
		{
			UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget widget in widgets)
			{
				widget.color = MyUtils.UnDarken(widget.color, DARKEN_FACTOR);
			}
			darkened = false;
		}
	}

	public DefinitionNode Definition {
		get {return definition;}
	}
}
