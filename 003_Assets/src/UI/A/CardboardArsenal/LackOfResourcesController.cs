/*
 * Runs a purchase transaction along one of three paths. If premium currency must be converted into
 * missing resources, a buy popup is shown; if resources suffice, success is reported at once;
 * otherwise a popup to buy premium currency opens. The transaction and callback are kept in fields
 * until a popup answers, so only one pending purchase is tracked at a time. The popup handlers
 * report success when the conversion is accepted and failure when a popup closes without
 * acceptance, and they switch the scene cameras off while popups show and back on afterwards.
 */
using UnityEngine;

public class LackOfResourcesController
{	
	public delegate void  OnProcessDone (Transaction _transaction, bool _success);
	
	
	private Transaction transaction;
	private OnProcessDone onProcessDone;
	private Popup popup;
	private bool acceptConversion = false;
	private bool restoreCams = true;
		
	public  void  Destroy()
	{
		transaction = null;
		onProcessDone = null;
		popup = null;
	}
	
	public  void  ProcessTransaction(Transaction _transaction, OnProcessDone _onProcessDone, MetricsManager.ESpentCurrency spentCurrency = MetricsManager.ESpentCurrency.other, string itemSkuBough = "")
	{    
		// These flags are reset on every call so state from an earlier purchase does not carry
		// over.
		restoreCams = true;
		acceptConversion = false;
		
		if (_transaction.NeedsToConvertPCIntoResources())
		{
			if (_transaction.GetConversionSoftCurrency() > 0)
			{
				InstanceManager.MetricsManager.NotifyNotEnoughtResources(false, -_transaction.GetOriginalSoftCurrency(), _transaction.GetConversionSoftCurrency(), spentCurrency, itemSkuBough);
			}
			transaction = _transaction;
			onProcessDone = _onProcessDone;
			PopupBuySC popupBuy = null;
			// Any missing R1, R2 or R3 amount picks the popup variant that also lists resources.
			if (transaction.GetConversionR1Currency() != 0 || transaction.GetConversionR2Currency() != 0 || transaction.GetConversionR3Currency() != 0)
			{
				popupBuy = InstanceManager.PopupFactory.GetPopupBuySCAndResources();
			}
			else
			{
				popupBuy = InstanceManager.PopupFactory.GetPopupBuySC();
			}
			
			SSString background = SSString.GetSSStringTemp(0);
			background.Tid = "TID_NOT_ENOUGH_RESOURCES";
			
			popupBuy.Setup(
				background,
				-_transaction.GetConversionPremiumCurrency(),
				transaction.GetConversionSoftCurrency(),
				transaction.GetConversionR1Currency(),
				transaction.GetConversionR2Currency(),
				transaction.GetConversionR3Currency() );
			popupBuy.onResponseBuy += OnConversionAccepted;
			popup = popupBuy;
			popup.onClosed += OnPopupClosed;
			UISceneController.Instance.SwitchCameras(false);
			InstanceManager.PopupManager.EnqueuePopup(popup);
		}
		else if (_transaction.HasEnoughResources())
		{
			if (_onProcessDone != null) _onProcessDone(_transaction, true);
		}
		else
		{
			transaction = _transaction;
			onProcessDone = _onProcessDone;
			
			OpenBuyPC();
		}
	}
	
	
	private void  OpenShop ()
	{
		ShopUI existingShop = Object.FindObjectOfType(typeof(ShopUI)) as ShopUI;
		InstanceManager.MetricsManager.parameters.SetStorePrePath( Metrics.Parameters.StorePrePath.lackOfResources );
		if (existingShop == null)
		{
			ShopUI shop = InstanceManager.PopupManager.OpenShop("shop_category_1", ShopUI.ShopType.Whole, false); // Don't use the destroy callback
			// because it happens early than needed
			shop.onClosed += OnCloseShop;
		}
		else
		{
			existingShop.CloseInfoPopup();
			existingShop.OpenShopCategory("shop_category_1");
		}
	}
	
	private void  OpenBuyPC ()
	{
		PopupBuyPC popupBuyPC = InstanceManager.PopupFactory.GetPopupBuyPC();
		// Final premium currency is negative for a spend, so the shortfall is the cost minus the
		// balance: spending 150 with 100 owned asks to buy 50.
		long pcToBuy = -transaction.GetFinalPremiumCurrency() - InstanceManager.MyUserData.premiumCurrency;
		
		SSString msg = SSString.GetSSStringTemp(0);
			msg.Tid = "TID_IU_POPUP_NOT_ENOUGH_PC_B_DESC";
			msg.SetTagParamTid("%U0", pcToBuy.ToString());
			
		
		popupBuyPC.Setup(msg, pcToBuy);
		popupBuyPC.onClosed += OnPopupClosed;
		popup = popupBuyPC;
		
		UISceneController.Instance.SwitchCameras(false);
		InstanceManager.PopupManager.EnqueuePopup(popupBuyPC);
		// Cameras come back on when the popup closes only if the store is initialized.
		restoreCams = InstanceManager.StoreManager.Initialized;
	}
		
		
	private void  OnConversionAccepted ()
	{
		// If the conversion costs more premium currency than the player owns, the conversion popup
		// is closed and the buy popup opens instead, without calling back yet. restoreCams is
		// cleared first so the closing popup does not turn the cameras back on.
		bool result = true;
		long pcToBuy = transaction.GetFinalPremiumCurrency();
		if (pcToBuy < 0)
		{
			pcToBuy = -pcToBuy;
			if (pcToBuy > InstanceManager.MyUserData.premiumCurrency)
			{
				restoreCams = false;
				if (popup != null) popup.Close(true);
					
				OpenBuyPC();
				result = false;
			}
		}
		if (result && onProcessDone != null)
		{
			// This is set before the callback so the popup's later close does not also report
			// failure.
			acceptConversion = true;
			onProcessDone(transaction, true);
			InstanceManager.MetricsManager.PlayerSpentCurrency(
				true, 
				(long)Mathf.Abs(transaction.GetConversionPremiumCurrency()), 
				transaction.metricsSpentItemSkuBought,
				MetricsManager.ESpentCurrency.nec_popup
			);
		}
	}

	private void  OnConversionRejected ()
	{
		if (onProcessDone != null) onProcessDone(transaction, false);
	}

	private void  OnPopupClosed (Popup _popup)
	{
		if (!acceptConversion && onProcessDone != null) onProcessDone(transaction, false);
        if(UISceneController.Instance != null)
		UISceneController.Instance.SwitchCameras(true && restoreCams);
	}

	private	void OnCloseShop (Popup _popup)
	{
		restoreCams = true;
		OnPopupClosed(_popup);
	}

		
}
