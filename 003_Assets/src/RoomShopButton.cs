/*
 * Shows a ship entry in the shop. The base SetInfo fills the title and price, and its call to the
 * virtual SetPrice runs the override below before control returns here. SetInfo then clears any
 * darkening, hides the lock widgets and shows the ship icon named by the definition's "iconName".
 * The SetPrice override looks up the "ships" definition named by "useAction". If the user already
 * has that ship type, the price is replaced by an owned label and the currency icon is hidden.
 */
using UnityEngine;

public class RoomShopButton : ShopBox
{
    public UITexture iconTexture;
	public GameObject buyContainer;
	public GameObject infoButton;

	public GameObject lockContainer;
	public UILabel lockLevel;
	public GameObject lockLevelTitle;
	public UISprite lockIcon;

	protected override void OnDestroy()
    {
		base.OnDestroy();

		iconTexture = null;
		buyContainer = null;
		infoButton = null;

		lockContainer = null;
		lockLevel = null;
		lockLevelTitle = null;
		lockIcon = null;
	}

	public override void SetInfo(DefinitionNode def)
	{
		base.SetInfo(def);
		// Changes widget colors only if an earlier Darken left the flag set. Otherwise nothing is
		// touched.
		UnDarken();

		if (iconTexture != null)
		{
			iconTexture.gameObject.SetActive(false);
		}
		if (lockContainer != null)
		{
			lockContainer.SetActive (false);
			lockLevel.gameObject.SetActive(false);
			lockIcon.gameObject.SetActive(false);
			lockLevelTitle.SetActive(false);
		}
		iconTexture.gameObject.SetActive(true);
		// A white tint lets the loaded texture show its own colors.
		iconTexture.color = UnityEngine.Color.white;
		MyUtils.LoadTexture("Textures/ShipIcons/" + def.Get("iconName"), iconTexture);
		return;
	}

	protected override void SetPrice()
	{
		// The normal price setup runs first, so the owned case below can overwrite the label text,
		// color and icon that it set.
		base.SetPrice();

		// Check if it's already an owned ship, if so, the shops displays a text rather than a price
		DefinitionNode myDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", definition.Get("useAction"));
		if (myDef != null && (InstanceManager.MyUserData.GetAvailableShipByType(myDef.Get("type")) != null))
		{
			currencyValue.Tid = "TID_GEN_OWNED";
			CheckEnoughCurrencies checkEnoughCurrenciesComponent = currencyValue.GetComponent<CheckEnoughCurrencies>();
			if (checkEnoughCurrenciesComponent != null)
			{
				checkEnoughCurrenciesComponent.ResetColors();
			}
			currencyValue.color = MyUtils.RGBAColor(255, 146, 0, 255);
			currencyIcon.gameObject.SetActive(false);
		}
	}
}
