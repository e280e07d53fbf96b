/*
 * Repair prompt for the player's current ship. Setup fills the description, price and cancel
 * texts, sets the life bar from current HP over max HP, loads the ship icon and stores the yes/no
 * callbacks. The Yes and No buttons run their callback, if any, then close; the close button only
 * closes.
 */
using UnityEngine;

public class PopupRepairShip : Popup
{
	private PopupMessage.ResponseYes onYes;
	private PopupMessage.ResponseNo onNo;
	
	public UILabel 		cancelLabel; 
	
	public UILabel		priceLabel;
	public UILabel 		description;
	public UISprite		iconCurrency;
	
	public UITexture	shipIcon;	
	public UISprite		lifeBar; 
	
	public GameObject 	closeButton;
	
		
	public void Setup (string _body, string _price, string _no, PopupMessage.ResponseYes responseYes=null, PopupMessage.ResponseNo responseNo=null, bool showCloseButton = false)
	{
		ShipData currentShip = InstanceManager.MyUserData.currentShip;
		
		description.text = _body;		
		cancelLabel.text = _no;		
		priceLabel.text = _price;
		
		// Fill ratio, e.g. 30 of 120 HP gives 0.25.
		float lifeHPPercentage = (float)currentShip.currentHP/(float)currentShip.maxHP;
		lifeBar.fillAmount = lifeHPPercentage;
		
		MyUtils.LoadTexture("Textures/ShipIcons/" + currentShip.ItemDefiniton.Get("iconName"), shipIcon);
	
		
		onYes = responseYes;
		onNo = responseNo;
		
		closeButton.SetActive(showCloseButton);
	} 
	
	
	public override void OnDestroy()
	{
		cancelLabel   = null;
		priceLabel	  = null;
		description   = null;
		iconCurrency  = null;
		shipIcon	  = null;
		lifeBar       = null;
		
		onYes         = null;
		onNo          = null;
		
		base.OnDestroy();
	}
	
	
	#region Button callbacks
	public void OnYesClicked()
	{
		if (onYes != null)
		{
			onYes();
		}		
		Close();
	}
	
	public void OnNoClicked()
	{
		if(onNo != null)
		{
			onNo();
		}
		Close();
	}
	
	public void OnCloseClicked()
	{
		Close();
	}
	#endregion
	
	public override void OnBackPressed()
	{
		// Back acts like the close button only while it is shown. Otherwise back runs the no
		// callback without closing, and does nothing if there is none.
		if(closeButton.activeSelf)
		{
			base.OnBackPressed();
		}
		else if (onNo != null)
		{
			onNo();
		}
	}
}
