/*
 * Builds popups by loading prefabs from the Resources folder "Prefabs/Popups/", instantiating them
 * and returning their typed Popup component, which is null if the prefab is missing or of another
 * type. Most getters only create the popup, while the Show and Open helpers also fill it in and
 * enqueue it on InstanceManager.PopupManager. The confirmation and notification helpers turn the
 * scene cameras off first and set OnCloseBackPopup as the close handler to turn them back on. The
 * unbolt flow keeps state between calls: GetConfirmUnbolt stores the room and sets a busy flag,
 * DoUnboltRoom uses that room, and FinishUnboltProcess clears the flag.
 */
using UnityEngine;
using System.Collections;

// Factory class for Game Popups.
// Encapsulates the instantiation process, as it can vary, and will always return initialized popup instances.
public class PopupFactory
{
	/// <summary>
	/// Signature of the callback that GetPopupPlunderAsync calls with the created popup, or with
	/// null if loading or instantiation failed.
	/// </summary>
	public delegate void Callback(Popup popup);

	/// <summary>
	/// Room chosen in GetConfirmUnbolt and read later by DoUnboltRoom, so DoUnboltRoom needs
	/// GetConfirmUnbolt to have run first.
	/// </summary>
	private RoomData unboltRoomData = null;
	/// <summary>
	/// True from GetConfirmUnbolt until FinishUnboltProcess; while it is set, further unbolt
	/// requests are ignored.
	/// </summary>
	private bool isUnboltProcess = false;

	///Instantiate a popup GameObject from a given reference prefab.
	private Popup GetPopup( GameObject _prefab )
	{
		// Stays null when the prefab is null or instantiation yields nothing, so every typed
		// getter can return null.
		Popup p = null;

		if (_prefab != null) 
		{
			GameObject go = MonoBehaviour.Instantiate(_prefab) as GameObject;

			if (go != null)
			{
				p = go.GetComponent<Popup>();
				// Marks the popup as created at runtime from a prefab.
				p.SetCreationMode( Popup.ECreationMode.Instantiated );
			}
		}

		return p;
	}

	#region POPUPS RETRIEVAL
	public PopupMessage GetPopupMessage()
	{
		GameObject prefab = GetPopupPrefab("PopupMessage");
		// The "as" cast gives null rather than throwing if the prefab's Popup component is another
		// type.
		return GetPopup(prefab) as PopupMessage;
	}

	public PopupInsertName GetPopupInsertName()
	{
		GameObject prefab = GetPopupPrefab("PopupInsertName");
		return GetPopup(prefab) as PopupInsertName;
	}

	public PopupCrossPromo GetPopupCrossPromo()
	{
		GameObject prefab = GetPopupPrefab("PopupCrossPromo");
		return GetPopup(prefab) as PopupCrossPromo;
	}

	public PopupMessage GetPopupMessageShort()
	{
		GameObject prefab = GetPopupPrefab("PopupMessageShort");
		// Short layout of the message popup, used by the short confirmation and notification
		// helpers.
		return GetPopup(prefab) as PopupMessage;
	}

	public PopupMessage GetPopupUnboltDone()
	{
		GameObject prefab = GetPopupPrefab("PopupUnboltDone");
		return GetPopup(prefab) as PopupMessage;
	}

	public PopupCredits GetPopupCredits()
	{
		GameObject prefab = GetPopupPrefab("PopupCredits");
		return GetPopup(prefab) as PopupCredits;
	}

	public PopupBuyPC GetPopupBuyPC()
	{
		GameObject prefab = GetPopupPrefab("PopupBuyPC");
		return GetPopup(prefab) as PopupBuyPC;
	}

	public PopupBuySC GetPopupBuySC()
	{
		GameObject prefab = GetPopupPrefab("PopupBuySC");
		return GetPopup(prefab) as PopupBuySC;
	}

	public PopupBuySC GetPopupBuySCAndResources()
	{
		GameObject prefab = GetPopupPrefab("PopupBuyResources");
		return GetPopup(prefab) as PopupBuySC;
	}

	public ShopUI GetShop()
	{
		GameObject prefab = GetPopupPrefab("ShopUI");
		return GetPopup(prefab) as ShopUI;
	}

	public SettingsUI GetSettings()
	{
		GameObject prefab = GetPopupPrefab("SettingsUI");
		return GetPopup(prefab) as SettingsUI;
	}
	
	public PopupFade GetFadePopup()
	{
		GameObject prefab = GetPopupPrefab("FadePopup");
		return GetPopup(prefab) as PopupFade;
	}

	public PopupInstant GetShipViewPopup()
	{
		GameObject prefab = GetPopupPrefab("ShipViewPopup");
		return GetPopup(prefab) as PopupInstant;
	}
 
	public NotificationsUI GetNotifications()
	{
		GameObject prefab = GetPopupPrefab("NotificationsUI");
		return GetPopup(prefab) as NotificationsUI;	
	}
	
	public LanguagesUI GetLanguages()
	{
		GameObject prefab = GetPopupPrefab("LanguagesUI");
		return GetPopup(prefab) as LanguagesUI;		
	}
	
	public LinkDevicesUI GetLinkDevices()
	{
		GameObject prefab = GetPopupPrefab("LinkDevicesUI");
		return GetPopup(prefab) as LinkDevicesUI;		
	}
	
	public PopupWelcomeUI GetWelcome()
	{
		GameObject prefab = GetPopupPrefab("PopupWelcome");
		return GetPopup(prefab) as PopupWelcomeUI;		
	}

	public PopupStarterPack GetStarterPack()
	{
		GameObject prefab = GetPopupPrefab("PopupStarterPack");
		PopupStarterPack popup = GetPopup(prefab) as PopupStarterPack;
		// Filled from the starter pack manager before it is returned, unlike the plain getters.
		InstanceManager.StarterPackManager.Populate(popup);
		return popup;		
	}
	
	public PopupTeaserUI GetPopupTeaser()
	{
		GameObject prefab = GetPopupPrefab("PopupTeaser");
		return GetPopup(prefab) as PopupTeaserUI;		
	}

	public PopupFriends GetPopupInviteFriends()
	{
		GameObject prefab = GetPopupPrefab("PopupFriends");
		return GetPopup(prefab) as PopupFriends;
	}

	public PopupInfoShip GetPopupInfoShip()
	{
		GameObject prefab = GetPopupPrefab("PopInfoShip");
		return GetPopup(prefab) as PopupInfoShip;
	}

	public PopupProfile GetPopupProfile()
	{
		GameObject prefab = GetPopupPrefab("PopupProfile");
		return GetPopup(prefab) as PopupProfile;
	}

	public PopupInbox GetPopupInbox(PopupInbox.EdefaultTab defaultTab = PopupInbox.EdefaultTab.Teaser )
	{
		GameObject prefab = GetPopupPrefab("PopupInbox");
		PopupInbox popup = GetPopup(prefab) as PopupInbox;
		// Selects the opening tab on the new instance; the Teaser tab is used when no tab is
		// given.
		popup.SetTab(defaultTab);
		return popup;
	}

	public PopupInfoLeagues GetPopupInfoLeagues()
	{
		GameObject prefab = GetPopupPrefab("PopInfoLeagues");
		return GetPopup(prefab) as PopupInfoLeagues;
	}

	public PopupRepairShip GetPopupRepairShip()
	{
		GameObject prefab = GetPopupPrefab("PopupRepairShip");
		return GetPopup(prefab) as PopupRepairShip;	
	}
	#endregion
	

	// home screen buttons popup
	public void ShowActionNeededPopup()
	{
		// Cameras stay off until OnCloseBackPopup, set as the close handler inside
		// ShowNotificationPopup, turns them back on.
		UISceneController.Instance.SwitchCameras (false);
		InstanceManager.PopupFactory.ShowNotificationPopup(Localization.Get("TID_UI_POPUP_BACK_BUTTON_MAKE_CHOICE_NAME"), Localization.Get("TID_UI_POPUP_BACK_BUTTON_MAKE_CHOICE_DESC"), null, OnCloseBackPopup);
	}

	public void ShowAdAlert(Popup.OnClosed onCloseCallback)
	{
		UISceneController.Instance.SwitchCameras (false);
		// The caller's callback is added next to OnCloseBackPopup, so the cameras are still
		// restored when it is given.
		InstanceManager.PopupFactory.ShowNotificationPopup(Localization.Get ("TID_POPUP_WARNING_AD_NO_AVAILABLE_NAME"), Localization.Get ("TID_POPUP_WARNING_AD_NO_AVAILABLE_DESC"), null, onCloseCallback);
	}

	public void OnCloseBackPopup (Popup p)
	{
		// Checked because the popup can close while no UISceneController instance exists.
		if(UISceneController.Instance != null)
		{
			UISceneController.Instance.SwitchCameras (true);
		}
	}

	public PopupMessage ShowConfirmationPopupPayShort (string title, string body, string yes, string no, Transaction tr, PopupMessage.ResponseYes onResponseYes = null, PopupMessage.ResponseNo onResponseNo = null, GameObject goToTween = null, bool showOnTopOfEverything = false) {
		UISceneController.Instance.SwitchCameras (false);

		PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessageShort();
		
		// Shared setup fills the text, picks a one- or two-button layout and enqueues the popup;
		// the buttons below then switch it to a single price button.
		popup = __ShowConfirmationPopup (popup, title, body, yes, no, onResponseYes, onResponseNo, goToTween, showOnTopOfEverything);
		// Set after the shared setup, and with assignment, so this is the only close handler.
		popup.onClosed = OnCloseBackPopup;
		popup.yesButton.SetActive (false);
		popup.noButton.SetActive (false);
		popup.pcButton.SetActive (true);
		popup.closeButton.SetActive (true);
		
		UILabel amountText =	popup.pcButton.transform.FindChild ("text").GetComponent<UILabel> ();
		UISprite icon = amountText.transform.FindChild ("icon").GetComponent<UISprite> ();
		
		long price = 0;
		
		// A negative amount is a cost. If soft currency is -150, the coin icon is used and the
		// label shows 150; otherwise a negative premium amount is shown with the icon left as it
		// is, and 0 if neither is negative.
		if (tr.GetOriginalSoftCurrency () < 0) {
			icon.spriteName = "icon_coins";
			price = (long)Mathf.Abs ((float)tr.GetOriginalSoftCurrency ());
		} else if (tr.GetOriginalPremiumCurrency () < 0) {
			price = (long)Mathf.Abs ((float)tr.GetOriginalPremiumCurrency ());
		}

		amountText.text = price.ToString();

		return popup;
	}

	public PopupMessage ShowConfirmationPopupShort (string title, string body, string yes, string no, PopupMessage.ResponseYes onResponseYes = null, PopupMessage.ResponseNo onResponseNo = null, GameObject goToTween = null, bool showOnTopOfEverything = false) {
		UISceneController.Instance.SwitchCameras (false);

		PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessageShort();
		
		popup = __ShowConfirmationPopup (popup, title, body, yes, no, onResponseYes, onResponseNo, goToTween, showOnTopOfEverything);
		popup.onClosed = OnCloseBackPopup;

		return popup;
	}

	public PopupMessage ShowConfirmationPopup (string title, string body, string yes, string no, PopupMessage.ResponseYes onResponseYes = null, PopupMessage.ResponseNo onResponseNo = null, GameObject goToTween = null, bool showOnTopOfEverything = false) {
		UISceneController.Instance.SwitchCameras (false);

		PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessage();

		popup = __ShowConfirmationPopup (popup, title, body, yes, no, onResponseYes, onResponseNo, goToTween, showOnTopOfEverything);
		// Assignment here replaces any close handler the popup already had; callers who want to
		// react to closing should pass onResponseYes or onResponseNo.
		popup.onClosed = OnCloseBackPopup;

		return popup;
	}

	private PopupMessage __ShowConfirmationPopup (PopupMessage popup, string title, string body, string yes, string no, PopupMessage.ResponseYes onResponseYes = null, PopupMessage.ResponseNo onResponseNo = null, GameObject goToTween = null, bool showOnTopOfEverything = false) {
		// Title and body go in as SSString text; the body is also set straight on the text label.
		SSString ssString 	= new SSString ();
		ssString.Text 		= title;
		popup.SetTitle(ssString );
		popup.text.SetText (body);
		SSString bodySSString = new SSString ();
		bodySSString.Text = body;
		popup.SetText (bodySSString);
		
		
		// The resources row is optional in the prefab and is hidden for plain confirmations, as is
		// the close button, which returns only in the single-button layout.
		if(popup.resourcesRoot != null)
		{
			popup.resourcesRoot.SetActive(false);	
		}

		if(popup.closeButton != null)
		{
			popup.closeButton.SetActive(false);	
		}

		popup.yesButton.SetActive (true);
		
		UILabel yesLabel = popup.yesButton.GetComponentInChildren<UILabel> ();
		// A non-empty "no" label gives two buttons. An empty or null one gives a single centered
		// yes button plus the close button, so the player can still back out.
		if (!string.IsNullOrEmpty (no)) {
			popup.noButton.SetActive (true);
			UILabel noLabel = popup.noButton.GetComponentInChildren<UILabel> ();
			SSString noSSString 	= new SSString ();
			noSSString.Text 		= no;			
			noLabel.ssString		= noSSString;
			// Without a handler the popup keeps its existing onResponseNo.
			if (onResponseNo != null) {
				popup.onResponseNo = onResponseNo;
			}

		} else {
			// Centers the yes label and moves the button to x = 0 but keeps its y and z.
			yesLabel.pivot = UIWidget.Pivot.Center;
			Vector3 yesLoc = popup.yesButton.transform.localPosition;
			yesLabel.transform.localPosition = Vector3.zero;
			yesLoc.x = 0.0f;
			popup.yesButton.transform.localPosition = yesLoc;
			popup.noButton.SetActive (false);
			
			popup.closeButton.SetActive(true);

			DistributeArea distributeArea = popup.yesButton.GetComponentInParent<DistributeArea> ();
			if(distributeArea != null)
			{
				// Disabled so the layout component does not move the centered yes button back into
				// a two-slot spacing.
				distributeArea.enabled = false;
			}

		}
		SSString yesSSString 	= new SSString ();
		yesSSString.Text 		= yes;			
		yesLabel.ssString				= yesSSString;		
		if (onResponseYes != null) {
			popup.onResponseYes = onResponseYes;				
		}

		popup.ShowOnTheTopOfEverything = showOnTopOfEverything;
		// Enqueued before the z shift and tween, so these run on a popup that is already queued.
		InstanceManager.PopupManager.EnqueuePopup(popup);

		popup.transform.localPosition += Vector3.forward * -200; // To avoid 3D collisions with 3D scene models
		
		if (goToTween != null) {						
			// Fades the given object to alpha 0.25 over 0.1 seconds so it shows dimmed behind the
			// popup.
			TweenAlpha.Begin(goToTween, 0.1f, 0.25f);
		}

		return popup;
	}
	
	/// <summary>
	/// Unlike the other confirmation helpers this neither turns the cameras off nor sets
	/// OnCloseBackPopup; the price is passed to Setup as text, so 0 shows as "0".
	/// </summary>
	public void ShowConfirmationSpeedUp (string body, string no, PopupMessage.ResponseYes onResponseYes = null, PopupMessage.ResponseNo onResponseNo = null, long price = 0, bool showCloseButton = true) {
		PopupRepairShip popup = GetPopupRepairShip();
		popup.Setup(body, price.ToString(), no, onResponseYes, onResponseNo, showCloseButton);
		InstanceManager.PopupManager.EnqueuePopup(popup);

	}

	
	public void ShowNotificationPopup(string _title, string _body, GameObject goToTween = null, Popup.OnClosed onCloseFunction = null) {
		UISceneController.Instance.SwitchCameras (false);

    	PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessageShort();
		// Set with assignment before the shared setup, which adds the caller's callback with "+=",
		// so both handlers run on close; swapping the order would drop OnCloseBackPopup.
		popup.onClosed = OnCloseBackPopup;
		
		__ShowNotificationPopup(popup, _title, _body, goToTween, onCloseFunction);
		UILabel lbl = popup.text;
		// Recentres the message label and gives it a fixed height of 240 for the short layout.
		lbl.transform.localPosition = Vector3.zero;
		lbl.height = 240;
	}
	
	private void __ShowNotificationPopup (PopupMessage notification, string _title, string _body, GameObject goToTween = null, Popup.OnClosed  onCloseFunction = null) {
		
		SSString title 		= new SSString ();
		title.Text 			= _title;	

		SSString body 		= new SSString ();
		body.Text 			= _body;
		
		notification.SetupMessage (title, body);
		// Notifications always go on top of everything, while confirmations use the caller's flag.
		notification.ShowOnTheTopOfEverything = true;
		InstanceManager.PopupManager.EnqueuePopup(notification);

		notification.transform.localPosition += Vector3.forward * -200;	//To avoid 3D collisions with 3D scene models
		
		if (goToTween != null) {						
			TweenAlpha.Begin(goToTween, 0.1f, 0.25f);
		}

		if(onCloseFunction != null)
		{
			notification.onClosed += onCloseFunction;
		}
	}
		
	/// <summary>
	/// Neither enqueued nor handled by the camera switch; the caller shows it, and the given
	/// handler replaces any close handler on the popup.
	/// </summary>
	public PopupEveryplay GetEveryplaySharePopup(Texture2D image, string tid, Popup.OnClosed OnEveryPlayHypeDone)
	{
		// Instantiate the popup
		GameObject prefab = GetPopupPrefab( "PopupEveryplay" );		
		PopupEveryplay popup = GetPopup (prefab) as PopupEveryplay;	
		
		popup.text.Tid = tid;
		if(image != null)
		{
			// When no image is given the prefab's texture is kept.
			popup.image.mainTexture = image;
		}
		popup.onClosed = OnEveryPlayHypeDone;
		
		return popup;				
	}

	public PopupPlunder GetPopupPlunder()
	{
		GameObject prefab = GetPopupPrefab("PopupPlunder");
		PopupPlunder popup = GetPopup(prefab) as PopupPlunder;
		return popup;
	}

	public void GetPopupPlunderAsync(Callback _callback)
	{
		// Uses InstanceManager's coroutine runner because this class has no MonoBehaviour to run
		// one itself.
		InstanceManager.Instance.StartCoroutine( GetPopupPrefabAsync ("PopupPlunder",  _callback));
	}

	public PopupPvEBattleResults GetPopupPvEBattleResults()
	{
		GameObject prefab = GetPopupPrefab("PopupPvEBattleResults");
		PopupPvEBattleResults popup = GetPopup(prefab) as PopupPvEBattleResults;
		return popup;
	}

	public PopupPvPBattleResults GetPopupPvPBattleResults()
	{
		GameObject prefab = GetPopupPrefab("PopupPvPBattleResults");
		PopupPvPBattleResults popup = GetPopup(prefab) as PopupPvPBattleResults;
		return popup;
	}

	public PopInfoRoom GetPopupInfoRoom()
	{
		GameObject prefab = GetPopupPrefab("PopInfoRoom");
		return GetPopup(prefab) as PopInfoRoom;
	}


	public PopupCommunity GetPopupCommunity()
	{
		GameObject prefab = GetPopupPrefab("PopupCommunity");
		return GetPopup(prefab) as PopupCommunity;
	}

	public SettingsUI GetPopupPause()
	{
		GameObject prefab = GetPopupPrefab("PopupPause");
		// Pause popup reuses the SettingsUI type with its own prefab.
		return GetPopup(prefab) as SettingsUI;
	}

	public RankingsPopup GetRankingsPopup()
	{
		GameObject prefab = GetPopupPrefab("RankingsPopup");
		return GetPopup(prefab) as RankingsPopup;
	}

	public PopupPolicy GetPolicyPopup()
	{
		GameObject prefab = GetPopupPrefab( "PopupPolicy" );
		return GetPopup(prefab) as PopupPolicy;
	}

	// Get popup from prefabs available in application
	private GameObject GetPopupPrefab( string _name )
	{
		// Load the prefab resource from the Resources directory
		string resourcePath = "Prefabs/Popups/" + _name;
 
		// Gives null with an error log when the path is missing or the asset is not a GameObject,
		// and GetPopup then returns null.
		GameObject prefab = Resources.Load( resourcePath ) as GameObject;
		
		if ( prefab == null )
		{
			Debug.LogError( "No prefab with name " + resourcePath );
		}
		
		return prefab;
	}
	
	private IEnumerator GetPopupPrefabAsync( string _name, Callback _callback )
	{
		// Load the prefab resource from the Resources directory
		string resourcePath = "Prefabs/Popups/" + _name;

		ResourceRequest	request = Resources.LoadAsync (resourcePath);
		// Resumes once the load request completes; the popup is then built from the loaded asset
		// with the same path as the synchronous getters.
		yield return request;

		// Null when nothing was found at the path, in which case the callback receives null; no
		// error is logged on this path.
		GameObject _go = request.asset as GameObject;

		Popup _p = GetPopup (_go);

		if (_callback != null) 
		{
			// The callback runs in the coroutine after the load finishes, not inside
			// GetPopupPlunderAsync.
			_callback( _p );
		}

		yield return null;
	}

	public Popup GetPopup( string popupName )
	{	
		// Load the prefab resource from the Resources directory
		GameObject prefab = GetPopupPrefab( popupName );
		// Untyped lookup by prefab name under "Prefabs/Popups/" for popups that have no getter of
		// their own.
		return GetPopup( prefab );
	}
	
	public Popup GetWaitingPopup()
	{
		GameObject prefab = GetPopupPrefab( "WaitingCircle" );
		return GetPopup( prefab );	
	}
	
	public PopupMergingAccounts GetPopupMergingAccounts()
	{
		// Load the prefab resource from the Resources directory
		GameObject prefab = GetPopupPrefab("PopupMergingAccounts");
		return GetPopup(prefab) as PopupMergingAccounts;
	}

	//Item presentation
	public PopupItemPresentation GetPopupRoomPresentation(RoomData rd)
	{
		PopupItemPresentation popup = null;

		// Returns null when the room or its item definition is missing; if the room button cannot
		// be made, the popup is returned without Setup.
		if (rd != null && rd.itemDefinition != null) 
		{
			popup = GetPopupItemPresentation();
			
			if (popup != null) {
				GameObject room = InstanceManager.ResourcesCatalog.CreateRoomButton();
				
				if (room != null) {
					RoomButton btn = room.GetComponent<RoomButton>();
					
					if (btn != null) {
						btn.SetRoomData(rd);
						btn.SetMode(RoomButton.EButtonMode.INVENTORY );
						// The button is shown in inventory mode with the normal edit view as the
						// preview inside the popup.
						btn.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
						
						// The three strings take temporary slots 0, 1 and 2, one per string.
						SSString title = SSString.GetSSStringTemp(0);
						title.Tid = "TID_UI_POPUP_ROOM_INTRO_TITLE";
						SSString body = SSString.GetSSStringTemp(1); ;
						// Body text comes from the item definition's "tidDesc" field.
						body.Tid = rd.itemDefinition.Get("tidDesc");
						SSString buttonLabel = SSString.GetSSStringTemp(2); 
						buttonLabel.Tid = "TID_UI_POPUP_ROOM_INTRO_BUTTON";
						popup.Setup(btn.gameObject, title, body, buttonLabel);
					}
				}
			}
		}
		return popup;
	}

	public PopupItemPresentation GetPopupHazardPresentation(string _hazardSku)
	{
		PopupItemPresentation popup = GetPopupItemPresentation();

		if (popup != null) 
		{
			// An unknown hazard sku leaves the popup empty; it is still returned and is not
			// enqueued.
			DefinitionNode hazardDef =DefinitionsManager.Instance.GetDefinitionFromCategory("hazards",  _hazardSku);
			if(hazardDef != null)
			{
				RulesManager rules = RulesManager.Instance;

				string hazardName = rules.GetHazardTidName(hazardDef);

				GameObject hazardSignals = InstanceManager.ResourcesCatalog.CreateWorldMapHazardSignal (_hazardSku, false, true);

				SSString title = SSString.GetSSStringTemp(0);
				title.Tid = "TID_HAZARD_RISK_TITLE";
				// Inserts the hazard's name as parameter 0 of the title text.
				title.SetUParamTid(0, hazardName);

				SSString body = SSString.GetSSStringTemp(1); 
				body.Tid = rules.GetHazardTidDesc(hazardDef);

				SSString buttonLabel = SSString.GetSSStringTemp(2); 
				buttonLabel.Tid = "TID_UI_POPUP_ROOM_INTRO_BUTTON";

				Transform t = hazardSignals.transform;
				t.localPosition = Vector3.zero;
				// Signal is placed at the origin of its new parent and shown at double size.
				t.localScale = new Vector3(2,2,2);

				popup.Setup(hazardSignals, title, body, buttonLabel, false);

			}
				
		}

		return popup;
	}

	public PopupItemPresentation GetPopupItemPresentation()
	{
		GameObject prefab = GetPopupPrefab("PopupItemPresentation");
		PopupItemPresentation popup = GetPopup(prefab) as PopupItemPresentation;
		return popup;
	}
	
	public Popup GetPopupRewardPack(string[] rewardsList, bool showArrowOnCloseButton = false)
	{
		GameObject prefab = GetPopupPrefab ("PackRoom");
		PopupRewardsPack popup = GetPopup (prefab) as PopupRewardsPack;
		
		if (popup != null) {
			// The close arrow delay comes from the UI settings only when the arrow is shown; -1 is
			// passed otherwise.
			float delay = showArrowOnCloseButton ? RulesManager.Instance.UISettings_GetCloseCratePointerDelay() : -1; 
			popup.Setup (rewardsList, showArrowOnCloseButton, delay);
		}
		
		return popup;
	}
	
	public void OpenPopupOpenPack(string itemBought, float timeToShowFinger) {
		GameObject prefab = GetPopupPrefab ("PopupOpenPack");
		PopupOpenPack popup = GetPopup( prefab) as PopupOpenPack;
		// Created, set up and enqueued in one step, so nothing is returned to the caller.
		popup.Setup(itemBought, timeToShowFinger);
		
		InstanceManager.PopupManager.EnqueuePopup(popup);
	}
	
	public FleetUI GetPopupFleet()
	{
		GameObject prefab = GetPopupPrefab ("FleetUI");
		return GetPopup(prefab) as FleetUI;
	}
	
	public FleetUI OpenPopupFleet()
	{
		GameObject prefab = GetPopupPrefab ("FleetUI");
		FleetUI fleetUI = GetPopup(prefab) as FleetUI;
		
		// Same as GetPopupFleet but also enqueued.
		InstanceManager.PopupManager.EnqueuePopup(fleetUI);
		return fleetUI;
	}
	
	public FleetCancelConfirmationPopup GetPopupFleetCancelConfirmation()
	{
		GameObject prefab = GetPopupPrefab ("FleetCancelConfirmationPopup");
		FleetCancelConfirmationPopup fleetCancelPopup = GetPopup( prefab) as FleetCancelConfirmationPopup;
		return fleetCancelPopup;
	}

	public Popup GetPopupDailyMissionsCompleted(System.Collections.Generic.List<string> _dailyMissionSkus)
	{
		GameObject prefab = GetPopupPrefab ("PopupDailyMissionsCompleted");
		PopupDailyMissionsCompleted popup = GetPopup(prefab) as PopupDailyMissionsCompleted;

		if (popup != null) 
		{
			SSString title = SSString.GetSSString();
			title.Tid = "TID_DAILY_MISSION_COMPLETED";

			System.Collections.Generic.List<PopupDailyMissionsCompleted.Box> boxes = new System.Collections.Generic.List<PopupDailyMissionsCompleted.Box>();
			// A null list gives a popup with the title and no boxes; skus with no daily mission
			// definition are skipped, so three skus with one unknown give two boxes.
			if(_dailyMissionSkus != null)
			{
				int _i = _dailyMissionSkus.Count;
				PopupDailyMissionsCompleted.Box box;
				DailyMissionDef dailyMissionDef;
				for(int i = 0; i < _i; i ++)
				{
					dailyMissionDef = Rules.GetDailyMissionDef(_dailyMissionSkus[i]);

					if(dailyMissionDef != null)
					{
						box = new PopupDailyMissionsCompleted.Box();
						box.Text = dailyMissionDef.GetTitle();
						box.Icon = dailyMissionDef.iconName;
						box.RawTransaction = dailyMissionDef.rawReward;
						boxes.Add(box);
					}
				}
			}

			popup.Setup(title, boxes);
		}

		return popup;
	}

    //Unbolt
	public void GetConfirmUnbolt(RoomData roomData, PopupMessage.ResponseYes DoUnboltRoom, PopupMessage.ResponseNo CloseConfirmPopup)
	{
		// Only one unbolt confirmation may be active; the flag stays set until FinishUnboltProcess
		// is called.
		if (isUnboltProcess)
			return;

		isUnboltProcess = true;

		unboltRoomData = roomData;

		// Choice of warning: owning exactly one of the room gives the last-room warning, a "rare"
		// or "epic" rarity gives the rarity warning, and any other case gives the plain
		// confirmation.
		if( InstanceManager.MyUserData.inventoryData.GetAmount (InventoryData.EItemType.ROOM, unboltRoomData.sku) == 1 )
		{
			string roomName = Localization.Get(roomData.definition.Get("tidName"));

			string title = Localization.Get("TID_HANGAR_UNBOLT");
			string body = Localization.ReplaceParameters("TID_POPUP_WARNING_UNBOLT_LAST_ROOM_DESC", new string[]{roomName});
			string yes = Localization.Get("TID_EDIT_SHIP_CONFIRM");
			string no = Localization.Get("TID_EDIT_SHIP_CANCEL");
			
			
			InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, body, yes, no, DoUnboltRoom, CloseConfirmPopup);
		}
        else
        {
			DefinitionNode roomDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", unboltRoomData.sku);
			
            string roomRarity = roomDef.Get("rarity");
            if (roomRarity == "rare" || roomRarity == "epic")
			{
				// Maps the rarity to its short label, for example "epic" to
				// TID_UI_ROOM_EPIC_SHORT, which goes into both title and body.
				string roomSimpleRarity = roomRarity == "rare" ? "TID_UI_ROOM_RARE_SHORT" : "TID_UI_ROOM_EPIC_SHORT";
				string title = Localization.ReplaceParameters("TID_POPUP_WARNING_UNBOLT_RARE_ROOM_NAME", new string[]{Localization.Get(roomSimpleRarity)});
				string body = Localization.ReplaceParameters("TID_POPUP_WARNING_UNBOLT_RARE_ROOM_DESC", new string[]{Localization.Get(roomSimpleRarity)});
				string yes = Localization.Get("TID_EDIT_SHIP_CONFIRM");
				string no = Localization.Get("TID_EDIT_SHIP_CANCEL");

				InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, body, yes, no, DoUnboltRoom, CloseConfirmPopup);
			}
			else
            {
				string title = Localization.Get("TID_HANGAR_UNBOLT");
				string body = Localization.Get("TID_POPUP_WARNING_UNBOLT_CONFIRMATION");
				string yes = Localization.Get("TID_EDIT_SHIP_CONFIRM");
				string no = Localization.Get("TID_EDIT_SHIP_CANCEL");

				InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, body, yes, no, DoUnboltRoom, CloseConfirmPopup);
			}
        }
	}

	/// <summary>
	/// Uses the room stored by GetConfirmUnbolt. It saves the ship, sends the unbolt with its
	/// resource refund, applies the same change to local user data, reports metrics and enqueues
	/// the result popup.
	/// </summary>
	public PopupMessage DoUnboltRoom()
	{
		InstanceManager.RequestNetwork.SaveEditShip(InstanceManager.MyUserData.currentShip);

        DefinitionNode roomDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", unboltRoomData.sku);

		// Missing refund fields count as 0.
		int r1Amount = roomDef.GetAsInt("unboltR1", 0);
		int r2Amount = roomDef.GetAsInt("unboltR2", 0);
		int r3Amount = roomDef.GetAsInt("unboltR3", 0);
        
        Transaction transaction = Transaction.GetR1CurrencyTransaction( r1Amount );
        string rawTransaction = Transaction.GetR2CurrencyRawTransaction( r2Amount);
        // R1 is the base transaction, and R2 and R3 are joined to it from their raw forms so one
        // request carries all three refunds.
        transaction.JoinRaw(rawTransaction, false);
        rawTransaction = Transaction.GetR3CurrencyRawTransaction( r3Amount);
        transaction.JoinRaw(rawTransaction, false);
        
		InstanceManager.RequestNetwork.RoomSystemUnbolt(unboltRoomData.sku, transaction);
		
		// The local totals are raised right after the request is sent, not in response to it.
		InstanceManager.MyUserData.R1 += r1Amount;
		InstanceManager.MyUserData.R2 += r2Amount;
		InstanceManager.MyUserData.R3 += r3Amount;

		// Removes one copy of the room from the inventory; the inventory refresh event follows so
		// the hangar list shows the new count.
		InstanceManager.MyUserData.inventoryData.AddAmount (InventoryData.EItemType.ROOM, unboltRoomData.sku, -1, true);
		
		EventManager.Instance.DispatchEvent (EventManager.EventName.HangarRefreshRoomsInventory);

		InstanceManager.MetricsManager.PlayerGainOrLostItem (unboltRoomData.sku, MetricsManager.EItemAction.unbolt);
		// Metrics report only positive refunds, so a resource with 0 refund sends no gain event.
		if(r1Amount > 0)
		{
			InstanceManager.MetricsManager.PlayerGainResources (MetricsManager.EResource.R1, r1Amount, MetricsManager.EGainCurrency.unbolt);
		}
		if(r2Amount > 0)
		{
			InstanceManager.MetricsManager.PlayerGainResources (MetricsManager.EResource.R2, r2Amount, MetricsManager.EGainCurrency.unbolt);
		}
		if(r3Amount > 0)
		{
			InstanceManager.MetricsManager.PlayerGainResources (MetricsManager.EResource.R3, r3Amount, MetricsManager.EGainCurrency.unbolt);
		}
		
		PopupMessage p = InstanceManager.PopupFactory.GetPopupUnboltDone();

		// Locks the close button so the result popup is left through its button.
		p.SetCloseButtonIsLocked (true);

		UILabel[] labels = p.resourcesAnchorGO.GetComponentsInChildren<UILabel>();
		// Labels and children are matched by index in R1, R2, R3 order, so the prefab needs at
		// least three labels and three children under the anchor.
		labels[0].SetText("+" + r1Amount);
		labels[1].SetText("+" + r2Amount);
		labels[2].SetText("+" + r3Amount);

		RepositionUnboltFields(p.resourcesAnchorGO.transform.GetChild(0).gameObject);
		RepositionUnboltFields(p.resourcesAnchorGO.transform.GetChild(1).gameObject);
		RepositionUnboltFields(p.resourcesAnchorGO.transform.GetChild(2).gameObject);

		DistributeArea dist = p.resourcesAnchorGO.GetComponent<DistributeArea>();
		// Spacing is redone after each field has been recentred.
		dist.Distribute ();

		p.title.Tid = "TID_POPUP_UNBOLT_OUTCOME_NAME";
		p.text.Tid = "TID_POPUP_UNBOLT_OUTCOME_DESC";
		p.yesButton.GetComponentInChildren<UILabel>().Tid = "TID_POPUP_UNBOLT_OUTCOME_BUTTON";

		InstanceManager.PopupManager.EnqueuePopup( p );
		
		

		return p;
	}

	private void RepositionUnboltFields(GameObject parent)
	{
		Vector3 pos = Vector3.zero;

		// Each field needs children named "Icon" and "Amount".
		UISprite spr = parent.transform.Find ("Icon").GetComponentInChildren<UISprite>();
		UILabel lbl = parent.transform.Find ("Amount").GetComponentInChildren<UILabel>();

		float totalWidth = spr.width + lbl.width;

		// Puts the icon and amount side by side centered on zero, assuming centered pivots. With
		// icon width 40 and label width 60 the total is 100, the icon goes to -30 covering -50 to
		// -10, and the label goes to -30 + 50 = 20 covering -10 to 50.
		pos.x = (-totalWidth + spr.width)/2.0f;

		spr.transform.localPosition = pos;

		pos.x += (spr.width + lbl.width)/2.0f;

		lbl.transform.localPosition = pos;

	}

	public void FinishUnboltProcess()
	{
		// Must be called when the unbolt flow ends; otherwise GetConfirmUnbolt ignores every later
		// call.
		isUnboltProcess = false;
	}
}
