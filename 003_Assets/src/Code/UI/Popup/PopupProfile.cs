/*
 * Shows the player's profile: name, current ship name and level, social platform details, a
 * profile picture and, when factions are enabled, one rank widget per faction definition. Start
 * builds everything. It subscribes to name-change and social-status events, and to the active
 * social manager's login event so the picture reloads after login; OnDestroy undoes those
 * subscriptions and drops references. A rotation tween on infoPanel flips between the profile and
 * details panels, swapping them halfway through. Faction widgets are pooled: clearing moves them
 * from factionWidgetsInGrid into the factionWidgetsCache queue, and setup takes from that queue
 * before it instantiates new ones.
 */
using UnityEngine;
using System.Collections.Generic;


public class PopupProfile : Popup, EventListener {
	public UILabel playerName;
	public UILabel ridingShipName;
	public UILabel ridingShipLevel;
	public UILabel socialPlatformLabel;
	public UILabel detailsLabel;
	
	public UITexture socialPlatformIcon_GooglePlay;
	public UITexture socialPlatformIcon_GameCenter;
	
	public UITexture leaderboardsIcon;
	public UITexture achievementsIcon;
	public Texture gameCenterLeaderboards;
	public Texture googlePlayLeaderboards;
	public Texture gameCenterAchievements;
	public Texture googlePlayAchievements;
	
	
	public GameObject infoPanel;
	public GameObject profilePanel;
	public GameObject detailsPanel;
	public GameObject achievAndLeaderRoot;
	public GameObject editButtonRoot;
	
	public UITexture playerFace;
	public Transform infoRoot;
	private GameObject factionsGridParent;
	public UIGrid factionsGrid;
	public GameObject factionWidgetPrefab;
	protected Queue<FactionRankWidget> factionWidgetsCache;
	protected List<FactionRankWidget> factionWidgetsInGrid;
	public GameObject factionsRoot;
	public GameObject factionsCurrentWarRoot;
	public UILabel factionsCurrentWarLabel;
	
	private void Awake() {
	}
	

	void Start () {
		if(InstanceManager.Config.IsFactionsEnabled()) {
			Factions_Setup();
		} else {
			// Hide factions stuff.
			if(factionsRoot != null) {
				NGUITools.SetActiveSelf(factionsRoot, false);
			}
			// And re-align the panel elements, given that the the scrollView will be hidden.
			if(infoRoot != null) {
				Vector3 pos = infoRoot.localPosition;
				// Without the factions column, the info block is centred horizontally while its y
				// and z are kept.
				infoRoot.localPosition = new Vector3(0.0f, pos.y, pos.z);
			}
		}
		// Setup profile info.
		EventManager.Instance.AddEventListener(EventManager.EventName.SocialStatusUpdated, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.UserNameChanged, this);
		// SetupUserInfo runs after both listeners are registered, so a name change arriving later
		// still updates the label.
		SetupUserInfo();

		// The Google Play icon textures are assigned on every platform.
		leaderboardsIcon.mainTexture = googlePlayLeaderboards;
		achievementsIcon.mainTexture = googlePlayAchievements;
		
		// If already logged in, the picture loads at once. The login handler is subscribed either
		// way, so a later login also loads it.
		if(InstanceManager.Config.UseSocialPlatforms() && InstanceManager.SocialPlatfomsManager != null)
		{
			if(InstanceManager.SocialPlatfomsManager.isUsingFacebook())
			{
				if(InstanceManager.SocialPlatfomsManager.FacebookManager.IsLoggedIn())
				{
					InstanceManager.SocialPlatfomsManager.FacebookManager.LoadPictureAPI(FacebookManager.GetPictureURL("me", 64, 64), new SocialPlatformsManager.LoadPictureCallback(MyPictureCallback));
				}
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin += OnFacebookLogin;	
			}
			else //isUsingFacebook
			{
				if(InstanceManager.SocialPlatfomsManager.WeiboManager.IsLoggedIn)
				{
					InstanceManager.SocialPlatfomsManager.LoadPictureURL(InstanceManager.SocialPlatfomsManager.WeiboManager.GetUserProfile().pictureUrl, new SocialPlatformsManager.LoadPictureCallback(MyPictureCallback));
				}				
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed += OnFacebookLogin;
			}
		}
		
		// The FACEBOOK build hides the achievements, leaderboards and edit buttons, and downloads
		// the picture from the login platform when it has a URL.
		if(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)
		{
			achievAndLeaderRoot.SetActive(false);
			editButtonRoot.SetActive(false);
			
			string fbPicture = LoginPlatform.Instance.GetUserPictureURL();
			if(!string.IsNullOrEmpty(fbPicture))
			{
				MyUtils.DownloadImage(fbPicture, MyPictureCallback);
			}
		}
	}
	
	public override void OnDestroy() {
		// Each unsubscribe targets the manager chosen by isUsingFacebook at destroy time,
		// mirroring the choice made in Start.
		if(EventManager.Instance != null) {
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SocialStatusUpdated, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UserNameChanged, this);
		}
		if(InstanceManager.SocialPlatfomsManager != null) {
			if(InstanceManager.SocialPlatfomsManager.isUsingFacebook()) {
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin -= OnFacebookLogin;
			} else {
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed -= OnFacebookLogin;
			}
		}
		
		infoRoot = null;
		
		Factions_Destroy();
	}
	
	private void SetupUserInfo() {
		playerName.text = InstanceManager.MyUserData.userName;
		
		// The level label is built from a text id with the ship level as parameter 0.
		ridingShipName.Tid = InstanceManager.MyUserData.currentShip.shipDefinition.Get("tidName");
		ridingShipLevel.Tid = "TID_HANGAR_SHIP_LEVEL";
		ridingShipLevel.SetUParamText(0, "" + InstanceManager.MyUserData.currentShip.level);

		socialPlatformLabel.text = MyUtils.GetSocialPlatformName();
		// Both icons are hidden first, then the Google Play icon is shown, so it always ends up
		// visible and the Game Center icon hidden.
		socialPlatformIcon_GameCenter.gameObject.SetActive(false);
		socialPlatformIcon_GooglePlay.gameObject.SetActive(false);
		
		socialPlatformIcon_GooglePlay.gameObject.SetActive(true);
		
		detailsLabel.Tid = "TID_PROFILE_EDIT_DATA_DESC";
		// Parameter 0 is the social platform text id. Parameter 1 names the active social manager,
		// or falls back to the unknown text when there is no manager.
		detailsLabel.SetUParamTid(0, MyUtils.GetSocialPlatformTid());
		
		if(InstanceManager.SocialPlatfomsManager != null)
		{
			if(InstanceManager.SocialPlatfomsManager.isUsingFacebook())
			{
				detailsLabel.SetUParamTid(1, "TID_UI_FACEBOOK");
			}
			else
			{
				detailsLabel.SetUParamTid(1, "TID_UI_WEIBO");
			}
		}
		else
		{
			detailsLabel.SetUParamTid(1, "TID_FACTION_UNKNOWN");
		}
	}
	
	/// <summary>
	/// Shared by every picture source (Facebook API, Weibo URL, direct download); it simply
	/// replaces the face texture.
	/// </summary>
	private void MyPictureCallback(Texture texture) {
		Debug.Log("Profile picture load successed");
		playerFace.mainTexture = texture;
	}
	
	/// <summary>
	/// Used for both the Facebook and the Weibo login events, and reloads the picture from
	/// whichever manager is active.
	/// </summary>
	private void OnFacebookLogin()
	{
		if(InstanceManager.SocialPlatfomsManager.isUsingFacebook())
		{
			if(InstanceManager.SocialPlatfomsManager.FacebookManager.IsLoggedIn())
			{
				InstanceManager.SocialPlatfomsManager.FacebookManager.LoadPictureAPI(FacebookManager.GetPictureURL("me", 64, 64), new SocialPlatformsManager.LoadPictureCallback(MyPictureCallback));
			}
		}
		else
		{
			if(InstanceManager.SocialPlatfomsManager.WeiboManager.IsLoggedIn)
			{
				InstanceManager.SocialPlatfomsManager.LoadPictureURL(InstanceManager.SocialPlatfomsManager.WeiboManager.GetUserProfile().pictureUrl, new SocialPlatformsManager.LoadPictureCallback(MyPictureCallback));
			}
		}
	}
	
	public void OnPictureClicked() {
		// A login starts only when social platforms are in use and the user is not yet logged in.
		if(InstanceManager.Config.UseSocialPlatforms() && !InstanceManager.SocialPlatfomsManager.IsLoggedIn()) {
			InstanceManager.SocialPlatfomsManager.Login();
		}
	}
	
	public void onAchievementsButtonClicked() {
		if (LoginManager.Instance.isExternalAuthenticated()){
			InstanceManager.ScoreManager.ShowAchievementsUI();
		}
		else {
			LoginExternal();
		}
	}
	
	public void onLeaderboardsButtonClicked() {
		if (LoginManager.Instance.isExternalAuthenticated()){
			InstanceManager.ScoreManager.ShowLeaderboardUI();
		}
		else {
			LoginExternal();
		}
	}
	
	private void LoginExternal()
	{
		// Initialises the external platform, then asks permission, with AuthenticateExternal as
		// the callback run once permission is allowed.
		if (!LoginManager.Instance.isExternalAuthenticated()){
			LoginManager.Instance.InitializeExternalPlatform();
			PlatformUtils.Instance.AskPermission(1, new PlatformUtils.PermissionAllowed(LoginManager.Instance.AuthenticateExternal));
		}
	}
	
	public void OnMoreInfo()
	{
		// Turns the panel from 0 to 180 degrees over 0.4 seconds. The update delegate swaps to the
		// details panel on every tick past the halfway value 0.5. Assigning the delegate replaces
		// any one set by OnLessInfo.
		TweenRotation rot = infoPanel.GetComponent<TweenRotation>();
		rot.from = Vector3.zero;
		rot.to = new Vector3(0f, 180f, 0f);
		rot.duration = 0.4f;
		rot.ResetToBeginning();
		rot.SetOnFinished(delegate {
			Debug.Log ("tween OnMoreInfo finished");
		});
		rot.OnUpdateDelegate = delegate(float value) {
			Debug.Log ("Updating tween with value = " + value);
			if (value > 0.5f) {
				profilePanel.SetActive (false);
				detailsPanel.SetActive (true);
			}
		};
		rot.PlayForward();
	}
	
	public void OnLessInfo()
	{
		TweenRotation rot = infoPanel.GetComponent<TweenRotation>();
		// The reverse flip goes from 180 to 360 degrees. Past halfway it shows the profile panel
		// again and re-runs SetupUserInfo on each tick, so the labels pick up any edited data.
		rot.from = new Vector3(0f, 180f, 0f);
		rot.to = new Vector3(0f, 360f, 0f);
		rot.duration = 0.4f;
		rot.ResetToBeginning();
		rot.SetOnFinished(delegate {
			Debug.Log ("tween OnLessInfo finished");
		});
		rot.OnUpdateDelegate = delegate(float value) {
			Debug.Log ("Updating tween with value = " + value);
			if (value > 0.5f) {
				profilePanel.SetActive (true);
				detailsPanel.SetActive (false);
				SetupUserInfo();
			}
		};
		rot.PlayForward();
	}
	
	public void OnCustomEvent(EventManager.EventName eventName, CustomEvent ev) {
		switch (eventName) {
		// Social status updates are received but ignored here; only a name change refreshes the
		// label.
		case EventManager.EventName.SocialStatusUpdated:
			break;
		case EventManager.EventName.UserNameChanged:
			playerName.text = InstanceManager.MyUserData.userName;
			break;
		}
	}
	
	public void OnClose() {
		Close();
	}
	
	public void OnEditNameClicked() {
		PopupInsertName popup = InstanceManager.PopupFactory.GetPopupInsertName();
		if (popup != null) {
			// Passing playerName lets the name popup write the new name straight into this label.
			popup.SetTextFieldToChange(playerName);
			InstanceManager.PopupManager.EnqueuePopup(popup);
		}
	}

	// Factions stuff.
	#region Factions

	private void Factions_Destroy() {
		// Only drops references; pooled or in-grid widgets are not destroyed here.
		factionsGridParent = null;
		factionsGrid = null;
		factionWidgetPrefab = null;
		factionWidgetsCache = null;
		factionWidgetsInGrid = null;
		factionsRoot = null;
		factionsCurrentWarRoot = null;
		factionsCurrentWarLabel = null;
	}

	private GameObject FactionsGridParent {
		get {
			// Lazily caches the grid's GameObject on first use; it stays null while factionsGrid
			// is unset.
			if((factionsGridParent == null) && (factionsGrid != null)) {
				factionsGridParent = factionsGrid.gameObject;
			}
			return factionsGridParent;
		}
	}

	private void Factions_Clear() {
		// Destroys the widgets in the grid, then empties both the pool and the grid list.
		Factions_ClearWidgets(true);

		if(factionWidgetsCache != null) {
			factionWidgetsCache.Clear();
		}
		if(factionWidgetsInGrid != null) {
			factionWidgetsInGrid.Clear();
		}
	}

	private void Factions_ClearWidgets(bool _destroy = false) {
		if(factionWidgetsInGrid != null) {
			// Always removes index 0 until the list is empty, so the loop never skips an element
			// as the list shrinks.
			while(factionWidgetsInGrid.Count > 0) {
				Factions_ClearWidgetsByIndex(0, _destroy);
			}
		}
	}

	private void Factions_ClearWidgetsByIndex(int _index, bool _destroy = false) {
		// An index past the end is ignored. The widget is unparented before it is destroyed or
		// pooled, so it no longer counts as a grid child.
		if(factionWidgetsInGrid != null && _index < factionWidgetsInGrid.Count) {
			FactionRankWidget _widget = factionWidgetsInGrid[_index];
			factionWidgetsInGrid.RemoveAt(_index);
			_widget.transform.parent = null;
			if(_destroy) {
				Destroy(_widget.gameObject);
			} else {
				Factions_AddWidgetToCache(_widget);
			}
		}
	}

	private void Factions_Setup() {
		// In-grid widgets go back to the pool first, so calling this again reuses them instead of
		// instantiating more.
		Factions_ClearWidgets(false);

		FactionsManager _fm = InstanceManager.FactionsManager;

		// Is there a war?
		if(factionsCurrentWarRoot != null) {
			// The war banner shows only when a factions manager exists and the user has a war.
			NGUITools.SetActiveSelf(factionsCurrentWarRoot, _fm != null && !_fm.UserWar_IsNone);
		}

		// Show which side is the current player.
		if(factionsCurrentWarLabel != null && _fm != null && !_fm.UserWar_IsNone) {
			string _factionKey = _fm.UserWar_GetWar().UserFactionSku;
			if(!string.IsNullOrEmpty(_factionKey)) {
				DefinitionNode _factionData = DefinitionsManager.Instance.GetDefinitionFromCategory("factions", _factionKey);
				if(_factionData != null) {
					// Get the color.
					string _colorKey = InstanceManager.ResourcesCatalog.Factions_GetColorHex(_factionKey);

					string _tidName = RulesManager.Instance.Factions_GetTidName(_factionData);
				
					string _tidMsg = Localization.Get("TID_PROFILE_CURRENT_WAR_FACTION");

					// The %U0 placeholder becomes the faction name wrapped in NGUI colour markup:
					// [hex] opens the colour and [-] closes it.
					_tidMsg = _tidMsg.Replace("%U0", "[" + _colorKey + "]" + Localization.Get(_tidName) + "[-]");
					factionsCurrentWarLabel.SetText(_tidMsg);
				}
			}
		}

		// Load all factions.
		Dictionary<string, DefinitionNode> _factions = DefinitionsManager.Instance.GetDefinitions("factions");
		// Without a factions manager no widgets are built, even if faction definitions exist.
		if(_factions != null && _fm != null) {
			RulesManager _rm = RulesManager.Instance;
			FactionRankWidget _newWidget;
			GameObject _go;
			string _sku;
			DefinitionNode _def;
			int _rankIdx;
			long _rankScored;

			long _maxScore = _rm.FactionRanks_GetMaxScore();

			foreach(KeyValuePair<string, DefinitionNode> _pair in _factions) {
				_sku = _pair.Key;
				_def = _pair.Value;

				// Get a fresh new widget.
				_newWidget = Factions_GetWidget();
				_newWidget.name = "FactionWidget_" + _sku;
				_go = _newWidget.gameObject;

				// Add it to parent!
				NGUITools.SetActiveSelf(_go, true);
				NGUITools.SetParentToChild(FactionsGridParent, _go);
				if(factionWidgetsInGrid == null) {
					factionWidgetsInGrid = new List<FactionRankWidget>();
				}
				factionWidgetsInGrid.Add(_newWidget);

				// Setup widget!
				_rankIdx = _fm.Profile_GetFactionRankLevel(_sku);
				_rankScored = _fm.Profile_GetFactionScore(_sku);
				// Scores are clamped to the maximum rank score, e.g. a score of 1500 with a
				// maximum of 1000 is passed as 1000.
				if(_rankScored > _maxScore) {
					_rankScored = _maxScore;
				}
				_newWidget.SetupRank(
					_sku, 
					_rankScored, 
					_maxScore, 
					_rm.Factions_GetRankTid(_def, _rankIdx)
				);
			}

			// Align the grid!
			if(factionsGrid != null) {
				// Asks the grid to lay out the newly parented widgets again.
				factionsGrid.repositionNow = true;
			}
		}
	}

	private FactionRankWidget Factions_GetWidget() {
		FactionRankWidget _widget = null;

		// Reuse a cached widget if there is one.
		if(factionWidgetsCache != null && factionWidgetsCache.Count > 0) {
			_widget = factionWidgetsCache.Dequeue();
			if(_widget != null) {
				NGUITools.SetActiveSelf(_widget.gameObject, true);
			}
		} else {
			// Create a brand new widget and return it.
			GameObject _go = Instantiate(factionWidgetPrefab) as GameObject;
			if(_go != null) {
				_widget = _go.GetComponent<FactionRankWidget>();
			}
		}

		return _widget;
	}

	private void Factions_AddWidgetToCache(FactionRankWidget _value) {
		// Inactivate the go.
		if(_value != null) {		// Checking just in case!
			// Pooled widgets are kept inactive until Factions_GetWidget hands them out again.
			NGUITools.SetActiveSelf(_value.gameObject, false);
		}

		// Add back to the cache.
		if(factionWidgetsCache == null) {
			factionWidgetsCache = new Queue<FactionRankWidget>();
		}
		// The Contains check keeps a widget from being queued twice, so it cannot be handed out to
		// two grid slots.
		if(!factionWidgetsCache.Contains(_value)) {
			factionWidgetsCache.Enqueue(_value);
		}
	}

	#endregion
}
