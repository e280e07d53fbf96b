/*
 * Shop tile for a currency product that restyles itself from a definition node. Awake captures the
 * editor-set colors so SetInfo can put them back when a tile that was tinted as soft currency is
 * given another type. SetInfo picks the background tint from the "type" key, then shows or hides
 * the offer tag, discount badge and icon from the optional keys "tag", "discount" and "iconName".
 * SetPrice, an override of the base price step, shows the "useAction" value as the granted amount
 * only when it parses as an integer. It chooses the amount icon from the currencyType that SetInfo
 * stored. SetInfo uses the background, gradient, percentage and offer widgets without null checks,
 * so they must be assigned.
 */
using UnityEngine;

public class CurrencyShopButton : ShopBox
{
	public UISprite iconBox;
	public UISprite background;
	public UISprite backgroundShine;
	public UISprite backgroundGradientTop;
	public UISprite backgroundGradientBottom;
	/// <summary>
	/// These stay at the all-zero default color when the matching sprite is unassigned, because
	/// Awake only reads colors from sprites that exist.
	/// </summary>
	private Color originalBackgrondColor = new Color();
	private Color originalShineColor = new Color();
	private Color originalGradientTopColor = new Color();
	private Color originalGradientBottomColor = new Color();
	private Color originalPercentageBackColor = new Color();
	private Color originalPercentageLabelColor = new Color();
	private Color originalOfferColor = new Color();

	public GameObject amountContainer;
	public UISprite amountIcon;
	public UILabel amountLabel;

	public UISprite offerBack;
	public UILabel offerLabel;

	public GameObject percentageContainer;
	public UISprite percentageBack;
	public UILabel percentageLabel;

	/// <summary>
	/// Applied to soft_currency tiles. The shine and gradient shades are derived from it through
	/// MyUtils.UnDarken and MyUtils.Darken.
	/// </summary>
	public Color boltsBackgroundColor = Color.grey;
	public Color hotBackgroundColor = Color.grey;

	private string currencyType;

	//------------------------------------------------------------------------------------------------------------------------
	private void Awake()
	{
		// This snapshot must be taken before SetInfo first recolors these sprites. Otherwise the
		// stored "original" colors would already hold the soft currency tint.
		if (background != null)
			originalBackgrondColor = background.color;

		if (backgroundShine != null)
			originalShineColor = backgroundShine.color;

		if (backgroundGradientTop != null)
			originalGradientTopColor = backgroundGradientTop.color;

		if (backgroundGradientBottom != null)
			originalGradientBottomColor = backgroundGradientBottom.color;

		if (percentageBack != null)
			originalPercentageBackColor = percentageBack.color;

		if (percentageLabel != null)
			originalPercentageLabelColor = percentageLabel.color;

		if (offerBack != null)
			originalOfferColor = offerBack.color;
	}
	//------------------------------------------------------------------------------------------------------------------------
	protected override void OnDestroy()
	{
		base.OnDestroy();

		iconBox = null;
		background = null;
		backgroundShine = null;
		backgroundGradientTop = null;
		backgroundGradientBottom = null;
		// This field is inherited from ShopBox and is cleared here along with this class's own
		// references.
		exclamationMark = null;
		amountContainer = null;
		amountIcon = null;
		amountLabel = null;
		offerBack = null;
		offerLabel = null;
		percentageContainer = null;
		percentageBack = null;
		percentageLabel = null;
	}
	//------------------------------------------------------------------------------------------------------------------------
	public override void SetInfo(DefinitionNode def)
	{
		base.SetInfo(def);
		string iconName = null;

		// Stored on the tile because SetPrice reads it later to choose between the coins icon and
		// the currency icon.
		currencyType = def.Get("type");
		#region Set background color / gradient
		if (currencyType == "soft_currency")
		{
			background.color = boltsBackgroundColor;
			backgroundShine.color = MyUtils.UnDarken(boltsBackgroundColor, 0.3f);
			backgroundGradientTop.color = MyUtils.Darken(boltsBackgroundColor, 0.9f);
			backgroundGradientBottom.color = MyUtils.Darken(boltsBackgroundColor, 0.9f);
			percentageBack.color = boltsBackgroundColor;
			percentageLabel.color = MyUtils.Darken(boltsBackgroundColor, 0.9f);
		}
		else
		{
			// The tile may be reused for another definition, so any non-soft type restores the
			// colors captured in Awake rather than keeping a previous tint.
			background.color = originalBackgrondColor;
			backgroundShine.color = originalShineColor;
			backgroundGradientTop.color = originalGradientTopColor;
			backgroundGradientBottom.color = originalGradientBottomColor;
			percentageBack.color = originalPercentageBackColor;
			percentageLabel.color = originalPercentageLabelColor;
		}
		#endregion
		#region Set offer tag
		if (def.Has("tag"))
		{
			string offerValue = def.Get("tag");
			offerBack.gameObject.SetActive(true);
			// A "tag" with any value other than best_value or hot hides the tag, the same as
			// having no tag at all.
			if (offerValue == "best_value")
			{
				offerBack.color = originalOfferColor;
				offerLabel.Tid = "TID_SHOP_TAG_BEST_VALUE";
			}
			else if (offerValue == "hot")
			{
				offerBack.color = hotBackgroundColor;
				offerLabel.Tid = "TID_SHOP_TAG_HOT";
				offerLabel.color = Color.white;
			}
			else
			{
				offerBack.gameObject.SetActive(false);
			}
		}
		else
		{
			offerBack.gameObject.SetActive(false);
		}
		#endregion
		#region Set discount amount
		if (def.Has("discount"))
		{
			percentageContainer.SetActive(true);
			string discount = def.Get("discount");
			// The raw discount string is passed as the single parameter, so a definition value of
			// "20" is inserted exactly as "20".
			percentageLabel.text = Localization.ReplaceParameters("TID_SHOP_TAG_DISCOUNT_AMOUNT", new string[] { discount });
		}
		else
		{
			percentageContainer.SetActive(false);
		}
		#endregion
		#region Set icon
		// Without "iconName", iconBox keeps whatever state and sprite it had before.
		if (def.Has("iconName"))
		{
			iconName = def.Get("iconName");
			if (iconBox != null)
			{
				iconBox.gameObject.SetActive(true);
				iconBox.spriteName = iconName;
			}
		}
		#endregion
	}
	//------------------------------------------------------------------------------------------------------------------------
	protected override void SetPrice()
	{
		base.SetPrice();

		if (amountContainer != null)
		{
			string amount = string.Empty;

			string useAction = definition.Get("useAction");
			int amountInt;
			// For example, useAction "500" shows "500", while a non-numeric action or an empty
			// value fails to parse and hides the whole amount container.
			if (int.TryParse(useAction, out amountInt))
			{
				amount = useAction;
			}

			if (string.IsNullOrEmpty(amount))
			{
				amountContainer.SetActive(false);
			}
			else
			{
				amountContainer.SetActive(true);
				amountLabel.SetText(amount);

				if (currencyType == "soft_currency")
				{
					amountIcon.spriteName = "icon_coins";
				}
				else
				{
					amountIcon.spriteName = "icon_currency";
				}
				amountIcon.ConserveAspect();

				// The label text and icon aspect have just changed, so the row is re-centered
				// afterwards when a CenterWidgets component is present.
				CenterWidgets cw = amountContainer.GetComponent<CenterWidgets>();
				if (cw != null)
				{
					cw.DoCenterWidgets();
				}
			}
		}
	}
}
