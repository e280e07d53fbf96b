/*
 * Drives one tile in the hangar's customization list. SetInfo fills the tile from a definition
 * node: it picks the locked, owned, feat-currency (FC) priced, or coin- or currency-priced look,
 * starts an async icon load and registers the exclamation mark for the item's sku with
 * TuningManager. LoadIcon accepts only the load whose id matches iconId, so a tile reused for
 * another item ignores late textures. When the tile is selected while unlocked but not owned,
 * StartFlip plays a two-step scale tween. At its end SetFlipped swaps the icon for the unlock
 * description.
 */
using UnityEngine;

/// <summary>
/// this class represents an element of the part of the interface that offers customization items
/// </summary>
public class CustomizationItemBox : MonoBehaviour
{
	public UILabel title;
	public UITexture itemIcon;
	/// <summary>
	/// Sizes read in Awake before any texture is set. LoadIcon uses them to scale each loaded
	/// texture.
	/// </summary>
	private Vector2 itemIconSize;

	public UITexture itemSkinIcon;
	private Vector2 itemSkinSize;

	public UILabel priceValue;
	public UISprite currencyIcon;
	public GameObject priceContainer;
	public GameObject selectionBorder;
	public GameObject lockSymbol;
	public UILabel lockLevel;
	public UILabel unlockDescription;
	public GameObject progressBar;
	public UISprite progressBarFill;
	public UISprite background;
	public GameObject shadowBackground;
	public GameObject exclamationMark;

	private DefinitionNode definition;
	private string sku;
	private ShipData currentShip;
	private int tierRequired;
	/// <summary>
	/// Records whether Darken has been applied, so a reused tile is undarkened first and never
	/// darkened twice.
	/// </summary>
	private bool darkened;
	/// <summary>
	/// Set only by SetInfo's price branches. It limits flipping to FC-priced items and is part of
	/// SetFlipped's locked test.
	/// </summary>
	private bool hasPriceFC;
	private Vector3 iconPosition;
	public GameObject loadingSprite;
	public GameObject plusButton;
	private bool isSelected;
	private bool isSkinBox;
	private BoxCollider boxColl;
	public bool elementLoaded;
	private bool isFlipped;
	/// <summary>
	/// Counts finished tween halves: 0 after narrowing, 1 after widening back.
	/// </summary>
	private int flipStep; //control var for animation
	private TweenScale tweenBackground;
	
	[HideInInspector]
	public int iconId = -1;
	
	// Initialization
	void Awake()
	{
		selectionBorder.SetActive(false);
		// Captures the designed widget sizes and the icon position before SetInfo moves or
		// rescales anything.
		itemIconSize = new Vector2(itemIcon.width, itemIcon.height);
		iconPosition = itemIcon.transform.localPosition;
		unlockDescription.gameObject.SetActive(false);

		itemSkinSize = new Vector2(itemSkinIcon.width, itemSkinIcon.height);
		boxColl = GetComponent<BoxCollider>();

		elementLoaded = false;
	}

	/// <summary>
	/// Sets the element as selected in the hangar
	/// </summary>
	/// <param name="value"></param>
	public void SetSelected(bool value, bool flipAnim = true)
	{
		selectionBorder.SetActive(value);
		if (flipAnim)
		{
			bool owned = IsOwned();
			bool unlocked = IsUnlocked();
			// Flipping starts only for unlocked items the player does not own. StartFlip then also
			// requires an FC price.
			if (!owned && unlocked)
			{
				StartFlip();
			}
		}
		isSelected = value;
		// On deselection the sku is removed from TuningManager and any spinner is hidden.
		if (!value && !string.IsNullOrEmpty(sku)) InstanceManager.TuningManager.RemoveItem(sku);
		if (!value) ShowLoading(false);
	}

	/// <summary>
	/// Shows the loading.
	/// </summary>
	/// <param name="_show">If set to <c>true</c> show.</param>
	public void ShowLoading(bool _show)
	{
		if(loadingSprite != null)
		{
			loadingSprite.SetActive(_show);
		}
	}

	/// <summary>
	/// sets the information of this element
	/// </summary>
	/// <param name="def"></param>
	public void SetInfo(DefinitionNode def)
	{
        itemSkinIcon.gameObject.SetActive(false);
        itemIcon.gameObject.SetActive(false);
		if (darkened)
		{
			background.color = MyUtils.UnDarken(background.color);
			itemIcon.color = MyUtils.UnDarken(itemIcon.color);
			darkened = false;
		}
		
		definition = def;

		// When the tile is reused for a different sku, the old exclamation mark registration and
		// tuning item are dropped before the new sku is registered.
		if (sku != null && sku != definition.Get("sku"))
		{
			if (exclamationMark != null) InstanceManager.TuningManager.UnregisterSku(exclamationMark);
			InstanceManager.TuningManager.RemoveItem(sku);
		}
		sku = definition.Get("sku");
		// Decides whether LoadIcon and SetFlipped use the skin texture or the normal icon.
		isSkinBox = sku.StartsWith("skin");
		if (exclamationMark != null) InstanceManager.TuningManager.RegisterSku(exclamationMark, sku);


		currentShip = InstanceManager.MyUserData.currentShip;
		tierRequired = definition.GetAsInt("tierRequirement");
			
		if (definition.Has("tidName")) title.Tid = definition.Get("tidName");
		
		if (definition.Has("iconName"))
		{
			itemIcon.mainTexture = null;
            itemSkinIcon.mainTexture = null;
			// Both textures are cleared first, so the previous item's image is not left showing.
			// The spinner stays until LoadIcon runs.
			iconId = InstanceManager.AssetLoader.LoadAsync(definition.Get("iconName"), LoadIcon);
			ShowLoading(true);
		}

		itemIcon.transform.localPosition = iconPosition;
		
		CenterWidgets cw;
		if (IsUnlocked())
		{
				lockSymbol.SetActive(false);
				
				if (IsOwned())
				{
					//owned
					priceContainer.SetActive(true);
                    currencyIcon.gameObject.SetActive(false);
					priceValue.Tid = "TID_HANGAR_TUNING_OWNED";
                  	progressBar.SetActive(false);
					hasPriceFC = false;
				}
				else if (def.Has("priceFC"))
				{
					priceContainer.SetActive(false);
					progressBar.SetActive(true);
					FeatManager.PriceFC priceFC = FeatManager.RawPriceFCToPriceFC(def.Get("priceFC"));
					unlockDescription.ssString = RulesManager.Instance.Feats_GetDescription(priceFC);
					// The bar shows the player's current amount of the FC currency against the
					// required amount.
					SetProgressFillBar(priceFC.amount, InstanceManager.MyUserData.featManager.GetCurrentFC(priceFC.currencySku));
					hasPriceFC = true;
				}
				else if (def.Has("priceSC"))
				{
					SetPrice(def.Get("priceSC"), "icon_coins");
				}
				else if (def.Has("pricePC"))
				{
					SetPrice(def.Get("pricePC"), "icon_currency");
				}

				cw = priceContainer.GetComponent<CenterWidgets>();
                shadowBackground.SetActive(true);
		}
		else
		{
				progressBar.SetActive(false);
				lockSymbol.SetActive(true);
				
				// Locked tiles show the required tier and move the icon onto the lock symbol.
				lockLevel.text = Localization.Get("TID_GENERAL_LVL") + " " + tierRequired;
				
				priceContainer.SetActive(false);
		
				cw = lockLevel.GetComponentInParent<CenterWidgets>();
		
				// Move icon near lock symbol
				itemIcon.transform.localPosition = lockSymbol.transform.localPosition;
		
				if (!darkened)
				{
					background.color = MyUtils.Darken(background.color);
					itemIcon.color = MyUtils.Darken(itemIcon.color);
					darkened = true;
				}
                shadowBackground.SetActive(true);
		}
		
		if (cw != null)
		{
			cw.DoCenterWidgets();
		}

		// Every SetInfo call shows the front face again, whatever state the tile was in before.
		isFlipped = false;
		SetFlipped(isFlipped);
	}
	
	private void LoadIcon(Object go, int assetId)
	{
		if(iconId == assetId)
		{
			if (isSkinBox)
			{
				itemSkinIcon.gameObject.SetActive(true);
                itemIcon.gameObject.SetActive(false);
				itemSkinIcon.mainTexture = go as Texture;
				MyUtils.OptimizeImageScale(itemSkinIcon, itemSkinSize);  
            }
            else
            {
				itemSkinIcon.gameObject.SetActive(false);
				itemIcon.gameObject.SetActive(true);
				itemIcon.mainTexture = go as Texture;
				itemIcon.MakePixelPerfect();
				MyUtils.OptimizeImageScale(itemIcon, itemIconSize);   
			}
		}
		// The spinner is hidden even when the loaded asset is stale and ignored.
		ShowLoading(false);
    }
	
	private void SetPrice(string price, string currency)
	{
		currencyIcon.gameObject.SetActive(true);
		priceContainer.SetActive(true);
		currencyIcon.spriteName = currency;
		priceValue.text = price;
		progressBar.SetActive(false);
		hasPriceFC = false;
	}
	
	private void SetProgressFillBar(float max, float value)
	{
		// The value is clamped first, so the bar never overfills. For example, with max 10, a
		// value of 14 gives 1.0 and a value of 3 gives 0.3.
		value = Mathf.Clamp(value, 0, max);
		float result = value/max;
		progressBarFill.fillAmount = result;
	}
	
	public string GetSku()
	{
		return sku;
	}
	
	public bool IsOwned()
	{
		// Owned means the inventory holds at least one tuning item with this sku.
		return InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.TUNING, sku) > 0;
	}
	
	public bool IsUnlocked()
	{
		if (currentShip != null)
		{
			// Unlocked when the current ship's level is at least the required tier. Without a ship
			// from SetInfo the tile is never unlocked.
			return tierRequired <= currentShip.level;
		}
		else
		{
			return false;
		}
	}
	
	public DefinitionNode Definition
	{
		get
		{
			return definition;
		}
	}

    public BoxCollider boxCollider
    {
        get
        {
            return boxColl;
        }
 	}

	private void StartFlip()
	{
		if(hasPriceFC) //flip animation only for items with fc price
		{
			elementLoaded = false;
			DisableAll();

			// The tween is created once, squashing the background's height to 0.05 in 0.1 seconds,
			// and is replayed on later flips.
			if(tweenBackground == null)
				tweenBackground = TweenScale.Begin(background.gameObject, 0.1f, new Vector3(1f, 0.05f, 1f));

			tweenBackground.SetOnFinished(OnFinishScale);
			flipStep = 0;
			tweenBackground.delay = 0f;
			tweenBackground.PlayForward();
		}
		
	}

	/// <summary>
	/// finished one part of the flip.
	/// </summary>
	private void OnFinishScale()
	{
		// After narrowing, the same tween plays in reverse after a 0.2 second delay. After
		// widening, the face toggles.
		if (flipStep == 0) //finished first part (narrow)
		{
			tweenBackground.SetOnFinished(OnFinishScale);
			tweenBackground.delay = 0.2f;
			tweenBackground.PlayReverse();
		}
		else if (flipStep == 1) //finished second part (widen)
		{
			isFlipped = !isFlipped;
			SetFlipped(isFlipped);
		}
		flipStep++;
	}

	private void DisableAll()
	{
		itemIcon.gameObject.SetActive(false);
		itemSkinIcon.gameObject.SetActive(false);
		unlockDescription.gameObject.SetActive(false);
		plusButton.SetActive(false);
		progressBar.SetActive(false);
		progressBarFill.gameObject.SetActive(false);
		shadowBackground.SetActive(false);
		selectionBorder.SetActive(false);
	}

	/// <summary>
	/// flips the element without triggering the flip scaling animation
	/// </summary>
	/// <param name="value"></param>
	public void SetFlipped(bool value)
	{
		// Here "locked" means the item is unlocked but not owned and has an FC price. It controls
		// the plus button and the progress bar.
		bool locked = IsUnlocked() && !IsOwned() && hasPriceFC;

		if(value)
		{
			itemIcon.gameObject.SetActive(false);
			itemSkinIcon.gameObject.SetActive(false);
			unlockDescription.gameObject.SetActive(true);
			plusButton.SetActive(false);
			// StartFlip clears elementLoaded, so the back face shows the spinner until
			// elementLoaded is set again.
			if(!elementLoaded)
				ShowLoading(true);
		}
		else
		{
            if (isSkinBox)
            {
                itemSkinIcon.gameObject.SetActive(true);
            }
            else
            {
                itemIcon.gameObject.SetActive(true);
            }
			unlockDescription.gameObject.SetActive(false);
			plusButton.SetActive(locked);
		}
		progressBar.SetActive(locked);
		progressBarFill.gameObject.SetActive(locked);
		shadowBackground.SetActive(true);
		// The selection border hidden by DisableAll during the flip is restored from isSelected.
		selectionBorder.SetActive(isSelected);
	}
}
