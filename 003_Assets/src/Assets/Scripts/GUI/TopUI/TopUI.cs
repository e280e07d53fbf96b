/*
 * Runs the top bar of the game UI: the currency counters, the shop, settings, pause and profile
 * buttons, a starter pack button created at runtime, and the danger level indicator. Start
 * subscribes to EventManager events, and OnCustomEvent routes each one to a position tween, a
 * currency label refresh or a new enabled state from UpdateUI. That enabled state is the AND of
 * topIsEnabled (set by events and saved across speech missions), topIsEnabledInNavigation and
 * whether the shop is unlocked, unless the shop tutorial overrides it. The tutorial is a small
 * state machine stepped by SetTutorialStep, by Update's timer, by OpenShop and by the shop's close
 * callback. Opening the shop hides the danger level, and closing that same shop popup restores it.
 */
using UnityEngine;
using System;

public class TopUI : MonoBehaviour, EventListener
{
	//---Constants----
    enum ETutorialStep
    {
        None = 0,
        Init,
        ClickOnShopBtn,
        WaitingForShopUISteps,
        Finish
    }
	
	//---Public Members------
    public ShopUI.ShopType shopType = ShopUI.ShopType.Whole;

    public UILabel softCurrencyLabel = null;
    public UILabel premiumCurrencyLabel = null;
    /// <summary>
    /// Assigned in Start; UpdateResources reads it, so currency refreshes rely on Start having run.
    /// </summary>
    UserData userdata;

    public GameObject settingsBtn = null;
    public GameObject shopBtn = null;
    public GameObject starterPackAnchor = null;
    public GameObject pauseBtn = null;
    public GameObject softCurrency = null;
    public GameObject pCurrency = null;

    public GameObject softCurrencyAddButton = null;

    public GameObject pCurrencyAddButton = null;

    public GameObject profileButton;
    public UISprite profileButtonIconProfile;
    public UITexture profileButtonIconGooglePlay;

    public GameObject dangerLevel = null;
    /// <summary>
    /// Whether the danger level was active when the shop opened; OnPopupClosed restores this value.
    /// </summary>
    private bool dangerLevelVisible = false;

    /// <summary>
    /// Set only through SetTopEnabled; UpdateUI ANDs it with topIsEnabled and the shop unlock
    /// state.
    /// </summary>
    private bool topIsEnabledInNavigation = true;

    /// <summary>
    /// Turned on in Start and by UIEnableTop, turned off by UIDisableTop and while a speech mission
    /// plays.
    /// </summary>
    [NonSerialized]
    public bool topIsEnabled = false;

    /// <summary>
    /// Value of topIsEnabled saved when a speech mission starts and restored on
    /// SpeechExitSequenceDone; the enable and disable events write it too, so the restore keeps the
    /// latest explicit setting.
    /// </summary>
    [NonSerialized]
    public bool topIsEnabledBack = false;

    [NonSerialized]
    private SettingsUI.EMode pausePopupMode = SettingsUI.EMode.Map;
    /// <summary>
    /// Last requested starter pack visibility, kept so a button created later by
    /// AddStarterPackButton starts in that state.
    /// </summary>
    private bool starterPackIsVisible = true;

    /// <summary>
    /// Popup count captured when the tutorial enters Init and passed to ShowTutorialArrow; -1 until
    /// then.
    /// </summary>
    private int popupsOpenAmount = -1;

    /// <summary>
    /// Returned by GetPauseIsVisible, so that getter reports this flag rather than whether the
    /// pause button object is active.
    /// </summary>
    private bool allowShowPauseMenuFromGameResumedEvent = false;

    public UISprite shopIcon;

    /// <summary>
    /// Shop popup currently open from this bar; OnPopupClosed compares the closed popup against it.
    /// </summary>
    private ShopUI shop = null;

    private DangerLevelController dangerLevelController = null;
    public string starterPackButtonName = null;
    /// <summary>
    /// Null until StarterPackUpdate creates the button; the null check there keeps it to one
    /// instance.
    /// </summary>
    private GameObject starterPackButtonGO = null;

    ETutorialStep tutorialStep = ETutorialStep.None;
    /// <summary>
    /// Countdown in seconds, ticked by TutorialUpdate; only the Init step gives it a nonzero value.
    /// </summary>
    float tutorialTimer = 0.0f;

    //---Public Methods-------
    void Awake()
    {
        // The pause button starts hidden, with its flag cleared, before Start or any event can
        // show it.
        SetPauseIsVisible(false, false);

        if (dangerLevel != null)
            dangerLevelController = dangerLevel.GetComponent<DangerLevelController>();
		
		// When both icons are assigned, the Google Play icon is shown in place of the profile
		// icon.
		if (profileButtonIconProfile != null && profileButtonIconGooglePlay)
		{
			profileButtonIconProfile.gameObject.SetActive(false);
			profileButtonIconGooglePlay.gameObject.SetActive(true);
		}
    }

    void AddStarterPackButton()
    {
        if (InstanceManager.Config.UseStarterPack())
        {
            // The loaded prefab reference is replaced by the instance added under
            // starterPackAnchor, so the field ends up holding the live button.
            starterPackButtonGO = Resources.Load("Prefabs/UI/StarterPackButton") as GameObject;
            starterPackButtonGO = NGUITools.AddChild(starterPackAnchor, starterPackButtonGO);
            // Applies any visibility requested before the button existed.
            SetStarterPackIsVisible(starterPackIsVisible);
        }
    }

    // Use this for initialization
    void Start()
    {
        topIsEnabled = true;
        userdata = InstanceManager.MyUserData;

        // Thirteen subscriptions; OnDestroy removes the same thirteen so no events reach a
        // destroyed component.
        EventManager.Instance.AddEventListener(EventManager.EventName.UpdateCurrencies, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIHideTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIShowTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIHideShopButton, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIShowShopButton, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIHideProfileButton, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIShowProfileButton, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIUpdateTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIEnableTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.UIDisableTop, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.TutorialEvent, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.SpeechMissionStarted, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.SpeechExitSequenceDone, this);

        // shopBtn is dereferenced without a check, so it must be assigned in the inspector.
        UIEventListener.Get(shopBtn.gameObject).onClick += OnOpenShop;

        UpdateUI();
        UpdateResources();

        // Tweens settings and both currency widgets to their shown positions.
        MoveIn();

        // SetProfileIsVisible also checks this config, so later calls cannot show the button when
        // the config forbids it.
        if (!InstanceManager.Config.ShowProfileButton())
        {
            SetProfileIsVisible(false);
        }
    }

    void OnDestroy()
    {
        // Leaving the tutorial through SetTutorialStep hides the tutorial arrow if the step was
        // ClickOnShopBtn.
        SetTutorialStep(ETutorialStep.None);

        // The event manager may already be gone during scene teardown, hence the null check.
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UpdateCurrencies, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideShopButton, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowShopButton, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIHideProfileButton, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIShowProfileButton, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIUpdateTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIEnableTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIDisableTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.TutorialEvent, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechMissionStarted, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechExitSequenceDone, this);
        }
        UIEventListener.Get(shopBtn.gameObject).onClick -= OnOpenShop;
        shop = null;
    }

    void Update()
    {
        TutorialUpdate();
        StarterPackUpdate();
    }

    void StarterPackUpdate()
    {
        // Checked every frame until all conditions hold, including the store product list being
        // ready; after that starterPackButtonGO is non-null and creation never repeats.
        if (starterPackButtonGO == null && InstanceManager.Config.UseStarterPack() && InstanceManager.StarterPackManager.ShouldSeeStarterPack() && InstanceManager.StoreManager.ProductsListIsReady)
        {
            AddStarterPackButton();
        }
    }

	void OnApplicationPause(bool pausedState)
	{
		if (pausedState)
		{
			// GetPauseIsVisible returns the flag given to SetPauseIsVisible, not the button's
			// active state; popupsNumber is true when no popup is open.
			bool pausedTopBtnVisible = GetPauseIsVisible();
			bool popupsNumber = InstanceManager.PopupManager.GetPopupsCount() == 0;
			bool speechMissionNotPlaying = !UISceneController.Instance.IsASpeechMissionBeingPlayed();
			bool uiNotLocked = !UISceneController.Instance.IsUILocked();
			// The pause popup opens on its own when the app goes to the background, and only when
			// all four conditions hold.
			if (pausedTopBtnVisible && popupsNumber && speechMissionNotPlaying && uiNotLocked)
			{
				OpenPause();
			}
		}
	}

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        if (type == EventManager.EventName.UpdateCurrencies)
        {
            UpdateResources();
        }
        else if (type == EventManager.EventName.UIHideTop)
        {
            MoveOut();
        }
        else if (type == EventManager.EventName.UIShowTop)
        {
            MoveIn();
        }
        else if (type == EventManager.EventName.UIHideShopButton)
        {
            // Hiding moves the shop and starter pack buttons to the same local position (242, -54)
            // over 0.25 s; showing sends them to different targets, (-58, -54) and the origin.
            TweenPosition.Begin(shopBtn, 0.25f, new Vector3(242f, -54f, 0f));
            if (starterPackButtonGO != null)
            {
                TweenPosition.Begin(starterPackButtonGO, 0.25f, new Vector3(242f, -54f, 0f));
            }
        }
        else if (type == EventManager.EventName.UIShowShopButton)
        {
            TweenPosition.Begin(shopBtn, 0.25f, new Vector3(-58f, -54f, 0f));
            if (starterPackButtonGO != null)
            {
                TweenPosition.Begin(starterPackButtonGO, 0.25f, new Vector3(0f, 0.0f, 0f));
            }
        }
        else if (type == EventManager.EventName.UIHideProfileButton)
        {
            if (profileButton != null)
            {
                // Profile hidden at x 119, shown at x -181, both at y -39.
                TweenPosition.Begin(profileButton, 0.25f, new Vector3(119f, -39f, 0f));
            }
        }
        else if (type == EventManager.EventName.UIShowProfileButton)
        {
            if (profileButton != null)
            {
                TweenPosition.Begin(profileButton, 0.25f, new Vector3(-181f, -39f, 0f));
            }
        }
        else if (type == EventManager.EventName.UIUpdateTop)
		{
			UpdateUI();
		}
		else if (type == EventManager.EventName.UIEnableTop)
		{
            topIsEnabled = true;
            topIsEnabledBack = topIsEnabled;
			UpdateUI();
		}
		else if (type == EventManager.EventName.UIDisableTop)
		{
			topIsEnabled = false;
            topIsEnabledBack = topIsEnabled;
			UpdateUI();
		}
        else if (type == EventManager.EventName.TutorialEvent)
        {
            // Only the Start and Finish actions are handled; any other action falls through the
            // switch and nothing happens.
            TutorialEvent tutorialEvent = ev as TutorialEvent;
            FlowManager.ETutorialType tutorialType = tutorialEvent.tutorialType;
            TutorialEvent.EAction action = tutorialEvent.action;
            switch (action)
            {
                case TutorialEvent.EAction.Start:
                    OnTutorialStarted(tutorialType);
                    break;
                case TutorialEvent.EAction.Finish:
                    OnTutorialFinished(tutorialType);
                    break;
            }
        }
        else if (type == EventManager.EventName.SpeechMissionStarted)
        {
            // The save has to come before the clear: reversed, topIsEnabledBack would always hold
            // false and the top would stay disabled after the speech.
            topIsEnabledBack = topIsEnabled;
            topIsEnabled = false;
            UpdateUI();
        }
        else if (type == EventManager.EventName.SpeechExitSequenceDone)
        {
            // Restores the state saved when the speech mission began.
            topIsEnabled = topIsEnabledBack;
            UpdateUI();
        }
    }

    /// <summary>
    /// Navigation-level toggle, separate from the event-driven topIsEnabled, so neither source
    /// overrides the other.
    /// </summary>
    public void SetTopEnabled(bool value)
    {
        topIsEnabledInNavigation = value;
        UpdateUI();
    }

    /// <summary>
    /// During the tutorial everything is disabled, then the shop (and starter pack) is re-enabled
    /// unless the step is Init, so the player can only press the shop. Outside the tutorial all
    /// three flags must be true; for example an unlocked shop with topIsEnabled true but navigation
    /// false disables the whole bar.
    /// </summary>
    void UpdateUI()
    {
        if (IsTutorialPlaying())
        {
            SetIsEnabled(false);
            if (tutorialStep != ETutorialStep.Init)
            {
                SetShopIsEnabled(true);
            }
        }
        else
        {
            bool bEnabled = InstanceManager.FlowManager.IsShopUnlocked() && topIsEnabled && topIsEnabledInNavigation;
            SetIsEnabled(bEnabled);
        }
    }

    void UpdateResources()
    {
        softCurrencyLabel.text = userdata.softCurrency.ToString();
        premiumCurrencyLabel.text = userdata.premiumCurrency.ToString();
    }

    void OnMoreSoftCurrencyBtn()
    {
        InstanceManager.MetricsManager.parameters.SetStorePrePath(Metrics.Parameters.StorePrePath.plusButton);
        // Soft currency opens page 1; the premium handler passes -1, which skips SetPage in
        // OpenShop. Both record plusButton as the store pre-path before opening.
        OpenShop("shop_category_1", 1);
        InstanceManager.AudioManager.PlayClip("sfx/Click_A", 1f);
    }

    void OnMorePremiumCurrencyBtn()
    {
        InstanceManager.MetricsManager.parameters.SetStorePrePath(Metrics.Parameters.StorePrePath.plusButton);
        OpenShop("shop_category_1", -1);
        InstanceManager.AudioManager.PlayClip("sfx/Click_A", 1f);
    }

    public void OnSettingsButton()
    {
        OpenSettings();
	}

	public void OnProfileButton()
	{
		InstanceManager.PopupManager.OpenPopupInbox();
	}

    public void OpenShop(string category = null, int page = -1)
    {
        // Before opening the popup
        if (tutorialStep == ETutorialStep.ClickOnShopBtn)
        {
            if (RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.RoomsPackages)
            {
                category = "shop_category_6";
            }
            SetTutorialStep(ETutorialStep.WaitingForShopUISteps);
        }

        // which shop opens
        ShopUI.ShopType type = shopType;
        string shipSku = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
        // Type is chosen after the tutorial redirect, and only changes for a town node reached
        // from the Tavern scene.
        if (((InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.Tavern) && InstanceManager.WorldMapManager.IsATown(shipSku)))
        {
            // Hangar shop mode should not be shown from the Tavern town node.
            type = ShopUI.ShopType.Only_Currencies;
        }

        // Open it
        shop = InstanceManager.PopupManager.OpenShop(category, type, IsTutorialPlaying());

        // Subscribing to onClosed is what lets OnPopupClosed finish the tutorial and restore the
        // danger level; a page above -1 selects that page.
        if (shop != null)
        {
            InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.OpenShop, null, TutorialFunnel.EChapter.None);
            shop.onClosed += OnPopupClosed;
            if (page > -1)
            {
                shop.SetPage(page, true);
            }
        }

        // The visibility is saved before hiding, so the close handler restores what was showing,
        // not simply true.
        if (dangerLevel != null)
        {
            dangerLevelVisible = dangerLevel.activeInHierarchy;
        }
        SetDangerLevelIsVisible(false);
        // HangarLockUI is dispatched after every OpenShop call.
        EventManager.Instance.DispatchEvent(EventManager.EventName.HangarLockUI);
    }

    /// <summary>
    /// Click handler attached to shopBtn in Start; records necButton as the pre-path and opens with
    /// the default category and page.
    /// </summary>
    public void OnOpenShop(GameObject o)
    {
        InstanceManager.MetricsManager.parameters.SetStorePrePath(Metrics.Parameters.StorePrePath.necButton);
        OpenShop();
    }

    /// <summary>
    /// Unsubscribes first, then acts only when the closed popup is the shop this bar opened.
    /// </summary>
    void OnPopupClosed(Popup popup = null)
    {
        if (popup != null)
            popup.onClosed -= OnPopupClosed;

        if (popup == shop)
        {
            // After the popup has gone
            if (tutorialStep == ETutorialStep.WaitingForShopUISteps)
            {
                SetTutorialStep(ETutorialStep.Finish);
            }

            shop = null;
            SetDangerLevelIsVisible(dangerLevelVisible);
        }
    }

    void OpenSettings()
    {
        SettingsUI popupSettings = InstanceManager.PopupFactory.GetSettings();
        InstanceManager.PopupManager.EnqueuePopup(popupSettings);
    }

    /// <summary>
    /// The optional callback is attached before the popup is queued; the game is frozen through
    /// Time.timeScale unless the flow site is PVP.
    /// </summary>
    public void OpenPause(Popup.OnClosed _onClosed=null)
    {
        SettingsUI popupPauseSettings = InstanceManager.PopupFactory.GetPopupPause();
        popupPauseSettings.SetMode(pausePopupMode);
        if (_onClosed != null)
            popupPauseSettings.onClosed += _onClosed;

        InstanceManager.PopupManager.EnqueuePopup(popupPauseSettings);

        if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP)
        {
            Time.timeScale = 0.0f;
        }
    }

    public void SetPauseMenuMode(SettingsUI.EMode mode)
    {
        pausePopupMode = mode;
    }

    /// <summary>
    /// Same three widgets as MoveIn; the currency widgets differ only in y, 30 here versus -25 when
    /// shown.
    /// </summary>
    public void MoveOut()
    {
        float durationAnimation = 0.25f;
        TweenPosition.Begin(settingsBtn, durationAnimation, new Vector3(-54f, -48f, 0f));
        TweenPosition.Begin(softCurrency, durationAnimation, new Vector3(130f, 30f, 0f));
        TweenPosition.Begin(pCurrency, durationAnimation, new Vector3(-121f, 30f, 0f));
    }

    public void MoveIn()
    {
        float durationAnimation = 0.25f;
        TweenPosition.Begin(settingsBtn, durationAnimation, new Vector3(28f, -28f, 0f));
        TweenPosition.Begin(softCurrency, durationAnimation, new Vector3(130f, -25f, 0f));
        TweenPosition.Begin(pCurrency, durationAnimation, new Vector3(-121f, -25f, 0f));
    }

    /// <summary>
    /// Covers shop, starter pack, both currencies and profile; settings and pause have their own
    /// setters.
    /// </summary>
    public void SetIsEnabled(bool value)
    {
        SetShopIsEnabled(value);
        SetSoftCurrencyIsEnabled(value);
        SetPremiumCurrencyIsEnabled(value);
        SetProfileIsEnabled(value);
    }

    public void SetDangerLevelIsVisible(bool value)
    {
        if (dangerLevel != null)
            dangerLevel.SetActive(value);
    }

    public void StartDangerLevelBlink(Mission.EDifficulty difficulty, bool add = true)
    {
        if (dangerLevelController != null)
            dangerLevelController.StartBlinking(difficulty, add);
    }

    public void StopDangerLevelBlink()
    {
        if (dangerLevelController)
            dangerLevelController.StopBlinking();
    }

    public void SetSettingsIsVisible(bool value)
    {
        if (settingsBtn != null)
            settingsBtn.SetActive(value);
    }

    /// <summary>
    /// The flag is stored even when pauseBtn is not assigned.
    /// </summary>
    public void SetPauseIsVisible(bool value, bool showPauseMenuFromGameResumedEvent)
    {
        allowShowPauseMenuFromGameResumedEvent = showPauseMenuFromGameResumedEvent;
        if (pauseBtn != null)
            pauseBtn.SetActive(value);
    }

    public bool GetPauseIsVisible()
    {
        return allowShowPauseMenuFromGameResumedEvent;
    }

    public void SetPauseIsEnabled(bool value)
    {
        if (pauseBtn != null)
        {
            VALLARAButton vallaraBtn = pauseBtn.GetComponent<VALLARAButton>();
            if (vallaraBtn != null)
                vallaraBtn.isEnabled = value;
        }
    }

    public void SetProfileIsVisible(bool value)
    {
        if (profileButton != null)
        {
            profileButton.SetActive(value && InstanceManager.Config.ShowProfileButton());
        }
    }

    public void SetProfileIsEnabled(bool value)
    {
        SetVallaraButtonInGoIsEnabled(profileButton, value);
    }

    public void SetShopIsVisible(bool value)
    {
        if (shopBtn != null)
            shopBtn.SetActive(value);
    }

    /// <summary>
    /// The starter pack button follows the shop button's enabled state whenever it exists.
    /// </summary>
    public void SetShopIsEnabled(bool value)
    {
        SetVallaraButtonInGoIsEnabled(shopBtn, value);

        if (starterPackButtonGO != null)
        {
            SetVallaraButtonInGoIsEnabled(starterPackButtonGO, value);
        }
    }

    public void SetStarterPackIsVisible(bool value)
    {
        starterPackIsVisible = value;
        if (starterPackButtonGO != null)
        {
            starterPackButtonGO.SetActive(value);
        }
    }

    public void SetSoftCurrencyIsEnabled(bool value)
    {
        SetVallaraButtonInGoIsEnabled(softCurrency, value);
    }

    public void SetPremiumCurrencyIsEnabled(bool value)
    {
        SetVallaraButtonInGoIsEnabled(pCurrency, value);
    }

    /// <summary>
    /// Searches inactive children too, and only the first VALLARAButton found is changed.
    /// </summary>
    void SetVallaraButtonInGoIsEnabled(GameObject go, bool value)
    {
        if (go == null)
            return;

        VALLARAButton[] arr = go.GetComponentsInChildren<VALLARAButton>(true);
        if (arr != null && arr.Length > 0)
        {
            VALLARAButton btn = arr[0];
            btn.isEnabled = value;
        }
    }

    /// <summary>
    /// No null checks: both add buttons must be assigned.
    /// </summary>
    public void SetCurrencyButtonsVisible(bool value)
    {
        softCurrencyAddButton.SetActive(value);
        pCurrencyAddButton.SetActive(value);
    }

    /// <summary>
    /// Does nothing while the soft currency widget is inactive; otherwise sets the depth of the
    /// nearest UIPanel found from it upward.
    /// </summary>
    public void SetCurrencyDepth(int depth)
    {
        if (softCurrency.activeInHierarchy)
        {
            UIPanel panel = softCurrency.GetComponentInParent<UIPanel>();
            if (panel != null)
            {
                panel.depth = depth;
            }
        }
    }

    /// <summary>
    /// Only TeachShop starts this bar's tutorial; TeachPvp is accepted and ignored.
    /// </summary>
    void OnTutorialStarted(FlowManager.ETutorialType tutorialType)
    {
        switch (tutorialType)
        {
            case FlowManager.ETutorialType.TeachPvp:
                break;

            case FlowManager.ETutorialType.TeachShop:
                SetTutorialStep(ETutorialStep.Init);
                break;
        }
    }

    void OnTutorialFinished(FlowManager.ETutorialType tutorialType)
    {
    }

    bool IsTutorialPlaying()
    {
        return (tutorialStep != ETutorialStep.None);
    }

    /// <summary>
    /// Runs the exit action of the old step (hiding the arrow when leaving ClickOnShopBtn), then
    /// stores the new step, resets the timer and runs its entry action.
    /// </summary>
    void SetTutorialStep(ETutorialStep value)
    {
        switch (tutorialStep)
        {
            case ETutorialStep.ClickOnShopBtn:
                UISceneController.Instance.HideTutorialArrow();
                break;
        }

        tutorialStep = value;
        tutorialTimer = 0.0f;

        switch (value)
        {
            case ETutorialStep.Init:
                tutorialTimer = 1.0f;
                popupsOpenAmount = InstanceManager.PopupManager.popupCount;
                break;

            case ETutorialStep.ClickOnShopBtn:
                {
                    // Now that the step is no longer Init, UpdateUI re-enables the shop button for
                    // the click.
                    UpdateUI();

                    // Setup Shop tutorial exclamation mark
                    string sku = RulesManager.Instance.GetSettingsShopTutorialItemSku();
                    string itemSku = RulesManager.Instance.GetSkuFromItemUseAction(sku);

                    // Load all the data from the definitions manager
                    DefinitionNode item = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", itemSku);
                    // The exclamation mark is added only for the Rooms tutorial type and only when
                    // the item exists in the rooms category.
                    if ((item != null) && (RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.Rooms))
                    {
                        InstanceManager.ShopManager.exclamationMark.AddedNewItem(RulesManager.Instance.GetSkuFromItemUseAction(sku), item.Get("category"));
                    }

                    if (shopBtn != null)
                    {
                        VALLARAButton vallaraButton = shopBtn.GetComponentInChildren<VALLARAButton>();
                        if (vallaraButton != null)
                        {
                            // The arrow is placed at the shop button's world position only when a
                            // VALLARAButton supplies its anchor.
                            UISceneController.Instance.ShowTutorialArrow(popupsOpenAmount);
                            UISceneController.Instance.SetTutorialArrowAtWorldPosition(shopBtn.transform.position, vallaraButton.arrowAnchor, true);
                        }
                    }
                }
                break;

            case ETutorialStep.Finish:
                // Finish at once recurses to None, so it is never a lasting step; the Finish
                // tutorial event is then sent for Rooms only, and the bar is fully enabled
                // whatever the enable flags hold.
                SetTutorialStep(ETutorialStep.None);
                if (RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.Rooms)
                {
                    TutorialEvent e = UISceneController.GetTutorialEvent();
                    e.Setup(TutorialEvent.EAction.Finish, InstanceManager.FlowManager.CurrentTutorialType);
                    EventManager.Instance.DispatchEvent(e);
                }
                SetIsEnabled(true);
                break;
        }
    }

    /// <summary>
    /// Example: Init sets the timer to 1.0; at 60 fps each frame subtracts about 0.0167, so after
    /// about 60 frames it reaches zero or below, is clamped to 0, bTimerFinished is true for that
    /// frame only, and Init advances to ClickOnShopBtn. Time.deltaTime is scaled, so while
    /// timeScale is 0 the countdown stalls.
    /// </summary>
    void TutorialUpdate()
    {
        if (IsTutorialPlaying())
        {        
            bool bTimerFinished = false;
            if (tutorialTimer > 0)
            {
                tutorialTimer -= Time.deltaTime;
                if (tutorialTimer <= 0)
                {
                    tutorialTimer = 0;
                    bTimerFinished = true;
                }
            }

            switch (tutorialStep)
            {
                case ETutorialStep.Init:
                    {
                        if (bTimerFinished)
                        {
                            SetTutorialStep(ETutorialStep.ClickOnShopBtn);
                        }
                        break;
                    }

                default:
                    break;
            }
        }
    }
}
