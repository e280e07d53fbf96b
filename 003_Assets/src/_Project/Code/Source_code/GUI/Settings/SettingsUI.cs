using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SettingsUI : Popup, EventListener
{
	private const string SUPPORT_EMAIL_ADDRESS = "support@game-help.example";
	private const string SUPPORT_EMAIL_SUBJECT = "Help me with Sandstorm";

	public Collider inputBloquer;
	public UISwitch musicSwitch;
	public UISwitch soundSwitch;
	public UISwitch autofireSwitch;
	public Transform autofireRoot;
	public UISprite languageFlag;
	public UILabel languageLabel;
	public Transform languageRoot;
	public GameObject closeButton;
	public GameObject surrenderButton;
	public GameObject gameCenterContainer;
	public UILabel gameCenterButtonLabel;
	public UILabel gameCenterLabel;
	public UILabel gameCenterDescriptionLabel;
	public UITexture gameCenterIcon_GameCenter;
	public UITexture gameCenterIcon_GooglePlay;
	public GameObject facebookContainer;
	public UILabel facebookButtonLabel;
	public UILabel facebookDescriptionLabel;
	public DistributeArea bottomGrid;

	private bool initialized = false;

	public UILabel version;
	public UILabel playerId;

	public bool isPauseMenu = false;

	public UITexture socialPlatformIcon;
	public UILocalize socialPlatformName;

	private PopupMessage retreatPopup = null;
	private bool retreatAccepted = false;

	public GameObject demoParent;
	
	public VALLARAButton demoResetButton;
	public VALLARAButton demoSkipButton;
	private DemoFlowManager demoFlowManager;
	
	public enum EMode
	{
		Pve,
		Map
	}

	//------------------------------------------------------------------------------------------------------------------------
	public static string COUNTRY_CHINA_CODE = "CN";
	//------------------------------------------------------------------------------------------------------------------------

	//------------------------------------------------------------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		minDepth = 70;
		if (RulesManager.Instance.SocialPlatform_GetPlatformName() != "facebook")
        {
			if (socialPlatformIcon != null)
            {
				socialPlatformIcon.mainTexture = Resources.Load<Texture>("Textures/UI/" + RulesManager.Instance.SocialPlatorm_GetPlatformIconWhite());
			}
			if (socialPlatformName != null)
            {
				socialPlatformName.key = RulesManager.Instance.SocialPlatorm_GetPlatformTidName();
			}
		}
		EventManager.Instance.AddEventListener(EventManager.EventName.SocialStatusUpdated, this);
	}
	//------------------------------------------------------------------------------------------------------------------------
	protected override void ExtendedOpen()
	{
		root.SetActive(true);

		if (inputBloquer != null)
		{
			inputBloquer.gameObject.SetActive(true);
		}
		
		if (InstanceManager.SocialPlatfomsManager != null)
			if (InstanceManager.SocialPlatfomsManager.isUsingFacebook())
			{
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin += OnFacebookLogin;
			}
			else { InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed += OnFacebookLogin; }

		if (version != null)
		{
			version.text = "v." + InstanceManager.RequestNetwork.ClientVersion;
		}

		if (playerId != null)
		{
			playerId.text = "ID: " + InstanceManager.RequestNetwork.uid;
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	protected override void OnCloseAnimationDone()
	{
		root.SetActive(false);

		if (inputBloquer != null)
		{
			inputBloquer.gameObject.SetActive(false);
		}

		if (InstanceManager.SocialPlatfomsManager != null)
        {
			if (InstanceManager.SocialPlatfomsManager.isUsingFacebook())
			{
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin -= OnFacebookLogin;
			}
            else
            {
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed -= OnFacebookLogin;
            }
		}

		base.OnCloseAnimationDone();

		if (isPauseMenu && InstanceManager.MyUserData != null && InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP)
		{
			Time.timeScale = 1f;
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnClosePopup()
	{
		Close();
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnChangeMusic()
	{

		if (initialized)
		{
			InstanceManager.SettingsManager.SetMusicEnabled(musicSwitch.value);

			if (musicSwitch.value)
			{
				InstanceManager.AudioManager.UnMuteMusic();
			}
			else
			{
				InstanceManager.AudioManager.MuteMusic();
			}
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnChangeSound()
	{
		if (initialized)
		{
			InstanceManager.SettingsManager.SetSoundEnabled(soundSwitch.value);
			if (soundSwitch.value)
			{
				InstanceManager.AudioManager.UnMuteSfx();
			}
			else
			{
				InstanceManager.AudioManager.MuteSfx();
			}
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnCreditsClicked()
	{
		InstanceManager.PopupManager.OpenPopupCredits();
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnChangeAutofire()
	{
		if (initialized)
		{
			InstanceManager.SettingsManager.SetAutofireEnabled(autofireSwitch.value);
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnNotifications()
	{
		NotificationsUI notifications = InstanceManager.PopupFactory.GetNotifications();
		InstanceManager.PopupManager.EnqueuePopup(notifications);
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnLanguage()
	{
		LanguagesUI lang = InstanceManager.PopupFactory.GetLanguages();
		InstanceManager.PopupManager.EnqueuePopup(lang);

		lang.onClosed += OnLanguageSelected;
	}
	//------------------------------------------------------------------------------------------------------------------------
	private void OnLanguageSelected(Popup popup)
	{
		popup.onClosed -= OnLanguageSelected;

		RefreshAllValues();
	}
	//------------------------------------------------------------------------------------------------------------------------
	private bool IsInChina()
	{
		if (InstanceManager.RequestNetwork.Country == null)
			return false;

		string l_Country = InstanceManager.RequestNetwork.Country.ToUpper();

		return l_Country == COUNTRY_CHINA_CODE;
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnFAQ()
	{
		const string tidName = "TID_FAQ_LINK";
		string url = Localization.Get(tidName);
		Debug.Log("[Settings] faq url = " + url);
		if (string.IsNullOrEmpty(url) || url == tidName)
		{
			url = "https://help.game-help.example/en-GB/FAQ/52/4649/sandstorm-pirate-wars---general-faq/kA030000000elqaCAA";
			
			if(IsInChina())
			{
				url = "http://cn.game-help.example/home/support";
			}
			
			Debug.Log("[Settings] default faq url " + url + " has been set");
		}
		Application.OpenURL(url);	
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnSupport()
	{
		const string tidName = "TID_SUPPORT_LINK";
		string url = Localization.Get(tidName);
		Debug.Log("[Settings] support url = " + url);
		if (string.IsNullOrEmpty(url) || url == tidName)
		{
			int platformId = 52;
			url = "https://help.game-help.example/en-US/AskQuestion?platformid=" + platformId + "&productid=4649";
			
			if(IsInChina())
			{
				url = "http://cn.game-help.example/home/support";
			}
			
			Debug.Log("[Settings] default support url " + url + " has been set");
		}
		Application.OpenURL(url);
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnLegalPolicy()
	{
		MyUtils.OpenPolicy();
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnLinkDevices()
	{
		Close();

		LinkDevicesUI link_device = InstanceManager.PopupFactory.GetLinkDevices();
		InstanceManager.PopupManager.EnqueuePopup(link_device);

	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnGameCenter()
	{
		if (LoginManager.Instance.isExternalAuthenticated())
		{
			PlayerPrefs.SetInt("cancelledExternalAuth", 1);
			LoginManager.Instance.DeinitializeExternalPlatform();
		}
		else
		{
			PlayerPrefs.SetInt("cancelledExternalAuth", 0);
			LoginManager.Instance.InitializeExternalPlatform();
			PlatformUtils.Instance.AskPermission(1,
							 LoginManager.Instance.AuthenticateExternal);
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnFacebook()
	{
		if (!InstanceManager.SocialPlatfomsManager.IsLoggedIn())
		{
			Debug.Log("OnFacebook -> FacebookManager.Login");
			InstanceManager.SocialPlatfomsManager.Login();
		}
		else
		{
			InstanceManager.SocialPlatfomsManager.Logout();
		}
		
		UpdateFacebookTexts();
	}
	
	private void UpdateFacebookTexts()
	{
		if(InstanceManager.SocialPlatfomsManager != null && InstanceManager.SocialPlatfomsManager.IsLoggedIn())
		{
			if (facebookButtonLabel != null)
				facebookButtonLabel.SetText(Localization.Get("TID_UI_CONNECTED"));

			if (facebookDescriptionLabel != null)
				facebookDescriptionLabel.SetText(Localization.Get("TID_FB_ACCOUNT_LOGGED", new string[] { InstanceManager.SocialPlatfomsManager.GetUserName() }));
		}
		else
		{
			if (facebookButtonLabel != null)
				facebookButtonLabel.SetText(Localization.Get("TID_UI_DISCONNECTED"));

			if (facebookDescriptionLabel != null)
				facebookDescriptionLabel.SetText(Localization.Get("TID_FB_DESC_BENEFIT"));
		}
	}

	private void OnFacebookLogin()
	{
		UpdateFacebookTexts();
	}
	//------------------------------------------------------------------------------------------------------------------------
	protected override void OnOpenAnimationDone()
	{
		closeButton.SetActive(true);
		base.OnOpenAnimationDone();
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnCommuntyClicked()
	{
		PopupCommunity popup = InstanceManager.PopupFactory.GetPopupCommunity();
		InstanceManager.PopupManager.EnqueuePopup(popup);
	}
	//------------------------------------------------------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();

		closeButton.SetActive(false);
		RefreshAllValues();
		initialized = true;

		bool autofireButtonIsActive = false;
		if (InstanceManager.FlowManager != null)
		{
			autofireButtonIsActive = InstanceManager.FlowManager.IsAutofireButtonInSettingsEnabled();
		}

		SetAutofireIsVisible(autofireButtonIsActive);

		if (isPauseMenu)
		{
			if (!autofireButtonIsActive && languageLabel != null)
			{
				Transform languageRoot = GetLanguageRoot();
				if (languageRoot != null)
				{
					Transform autofireRoot = GetAutofireRoot();
					if (autofireRoot != null)
					{
						Vector3 pos = languageRoot.localPosition;
						pos.y = autofireRoot.localPosition.y;
						languageRoot.localPosition = pos;
					}
				}
			}
		}
		else
		{
			GetBottomGridCellSize();

			if (!InstanceManager.Config.UseSocialPlatforms())
			{
				facebookContainer.SetActive(false);
				gameCenterContainer.transform.localPosition = facebookContainer.transform.localPosition;
			}
		}
		
		if(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.FACEBOOK)
		{
			facebookContainer.SetActive(false);
			gameCenterContainer.SetActive(false);
		}

		if(BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.GAME_CENTER)
		{
			if(MyUtils.iOSVersion >= 10.0f)
			{
				gameCenterContainer.SetActive(false);
			}
		}
		
		DemoStart();
	}
	//------------------------------------------------------------------------------------------------------------------------
	public override void OnDestroy()
	{
		base.OnDestroy();

		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SocialStatusUpdated, this);
		}

		inputBloquer = null;
		musicSwitch = null;
		soundSwitch = null;
		autofireSwitch = null;
		languageFlag = null;
		languageLabel = null;
		closeButton = null;
		surrenderButton = null;
		gameCenterContainer = null;
		gameCenterButtonLabel = null;
		gameCenterDescriptionLabel = null;
		facebookButtonLabel = null;
		facebookDescriptionLabel = null;
		version = null;
		playerId = null;
		demoParent = null;
		demoResetButton = null;
		demoSkipButton = null;
	}
	//------------------------------------------------------------------------------------------------------------------------
	private void RefreshAllValues()
	{
		SettingsManager settings = InstanceManager.SettingsManager;
		if (settings != null)
		{
			if (musicSwitch)
			{
				if (musicSwitch.IsActive())
				{
					musicSwitch.startsActive = settings.IsMusicEnabled();
				}
				else
				{
					musicSwitch.Set(settings.IsMusicEnabled());
				}
			}
			if (soundSwitch)
			{
				if (soundSwitch.IsActive())
				{
					soundSwitch.startsActive = settings.IsSoundEnabled();
				}
				else
				{
					soundSwitch.Set(settings.IsSoundEnabled());
				}
			}
			if (autofireSwitch)
			{
				if (autofireSwitch.IsActive())
				{
					autofireSwitch.startsActive = settings.IsAutofireEnabled();
				}
				else
				{
					autofireSwitch.Set(settings.IsAutofireEnabled());
				}
			}

			string currentLanguage = settings.GetCurrentLanguage();
			if (languageLabel != null)
			{
				languageLabel.SetText(Localization.Get(Rules.GetLocalizationDef(currentLanguage).tidName));
			}

			if (languageFlag != null)
			{
				languageFlag.spriteName = Rules.GetLocalizationDef(currentLanguage).iconName;
			}

			if (gameCenterLabel != null)
			{
				{
					if (gameCenterLabel != null)
					{
						gameCenterLabel.Tid = "TID_UI_GOOGLE_PLAY";
					}
	
					gameCenterIcon_GameCenter.gameObject.SetActive(false);
					gameCenterIcon_GooglePlay.gameObject.SetActive(true);
				}
			}

			if(!isPauseMenu)
			{
				UpdateFacebookTexts();

				if (LoginManager.Instance != null && LoginManager.Instance.isExternalAuthenticated())
				{
					if (gameCenterButtonLabel != null)
					{
						gameCenterButtonLabel.SetText(Localization.Get("TID_UI_CONNECTED"));
					}

					if (gameCenterDescriptionLabel != null)
					{
						gameCenterDescriptionLabel.SetText(Localization.Get("TID_GC_ACCOUNT_LOGGED", new string[] { Social.localUser.userName }));
					}
				}
				else
				{
					if (gameCenterButtonLabel != null)
					{
						gameCenterButtonLabel.SetText(Localization.Get("TID_UI_DISCONNECTED"));
					}

					if (gameCenterDescriptionLabel != null)
					{
#if UNITY_IOS
						if (GameCenterBinding.init ()) {
							gameCenterDescriptionLabel.Tid = "TID_GC_DESC_BENEFIT";
						} else {
							gameCenterDescriptionLabel.Tid = "TID_GC_DESC_BENEFIT";
							gameCenterDescriptionLabel.SetUParamTid(0, "TID_IOS_SOCIAL_PLATFORM");
						}
#else
						gameCenterDescriptionLabel.Tid = "TID_GC_DESC_BENEFIT";
						gameCenterDescriptionLabel.SetUParamTid(0, MyUtils.GetSocialPlatformTid());
#endif
					}
				}
			}
			
			if (surrenderButton != null)
			{
				if(!InstanceManager.FlowManager.IsRetreatButtonEnabled())
				{
					surrenderButton.SetActive(false);
				}
			}
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void SetMode(EMode mode)
	{
		switch (mode)
		{
			case EMode.Pve:
				break;

			case EMode.Map:
				surrenderButton.SetActive(false);
				break;
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnSurrender()
	{

		if (retreatPopup == null)
		{
			string title = Localization.Get("TID_UI_POPUP_RETREAT_TITLE");
			string description = Localization.Get("TID_UI_POPUP_RETREAT_DESC");
			string tidConfirm = Localization.Get("TID_BUTTON_CONFIRM");
			retreatPopup = InstanceManager.PopupFactory.ShowConfirmationPopupShort(
																title, description, tidConfirm, string.Empty,
																OnAcceptRetreat, null);
			retreatPopup.onClosed += OnRetreatPopupClosed;
		}

		retreatAccepted = false;
	}
	//------------------------------------------------------------------------------------------------------------------------
	private void OnRetreatPopupClosed(Popup _popup)
	{
		if (retreatAccepted)
		{
			retreatPopup.onClosed -= OnRetreatPopupClosed;
			retreatAccepted = false;

			Close();
			EventManager.Instance.DispatchEvent(EventManager.EventName.RetreatFight);
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	private void OnAcceptRetreat()
	{
		retreatAccepted = true;
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
			case EventManager.EventName.SocialStatusUpdated:
				RefreshAllValues();
				break;
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	private void GetBottomGridCellSize()
	{
		if (bottomGrid != null)
		{
			bottomGrid.useLocalPosition = false;
			bottomGrid.Distribute();
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	private void SetAutofireIsVisible(bool value)
	{
		if (autofireSwitch != null)
		{
			Transform root = GetAutofireRoot();
			if (root != null)
			{
				root.gameObject.SetActive(value);
			}
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	private Transform GetAutofireRoot()
	{
		return autofireRoot;
	}
	//------------------------------------------------------------------------------------------------------------------------
	private Transform GetLanguageRoot()
	{
		return languageRoot;
	}
	//------------------------------------------------------------------------------------------------------------------------
	private void DemoStart()
	{
		if (demoParent != null)
		{
			NGUITools.SetActive(demoParent, false);
		}
		
		if (BuildSettings.FLOW_MODE == BuildSettings.EFlowMode.DEMO && InstanceManager.FlowManager is DemoFlowManager)
		{
			demoFlowManager = InstanceManager.FlowManager as DemoFlowManager;
			if (demoFlowManager != null)
			{
				if (demoParent != null)
				{
					NGUITools.SetActive(demoParent, true);
				}
				if (demoSkipButton != null)
				{
					demoSkipButton.isEnabled = demoFlowManager.CanDemoBeSkipped();
				}
				if (demoResetButton != null)
				{
					demoResetButton.isEnabled = demoFlowManager.CanDemoBeReseted();
				}
			}
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnDemoSkip()
	{
		if (demoFlowManager != null)
		{
			demoFlowManager.SkipDemo();
		}
	}
	//------------------------------------------------------------------------------------------------------------------------
	public void OnDemoReset()
	{
		if (demoFlowManager != null)
		{
			demoFlowManager.ResetDemo();
		}
	}
}
