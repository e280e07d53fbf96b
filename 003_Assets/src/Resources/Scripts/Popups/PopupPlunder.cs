/*
 * Shows the post-battle plunder popup: three reward boxes built from one prefab under a grid, a
 * victory header loaded in the background, optional share buttons and an optional ad on the middle
 * box. SetupPlunder creates and fills the boxes and stores the flags that Update,
 * OnOpenAnimationDone and the click handlers read, so it has to run before those. A click goes to
 * PlunderManager, which gets ShowRewards as its success callback to reveal the boxes one after
 * another. Update waits for the header, counts completed boxes, and once enough are done turns the
 * popup's own tap from picking a plunder into closing. ExtendedClose and OnCloseAnimationDone
 * unhook the listeners, end the tutorial and reset plunder usage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;

using Metrics;

public class PopupPlunder : Popup
{
	/// <summary>
	/// Size of plunderBoxes and the loop bound in ExtendedClose; SetupPlunder indexes boxes 0, 1
	/// and 2 directly, so it relies on at least three.
	/// </summary>
	private const int NUM_BOXES = 3;

	#region Variables
	public UIGrid boxesGrid;

	//--Victory animation
	private Animator victoryAnimator = null;

	//--Images
	public GameObject title;	
	public UILabel subtitle;
	public GameObject everyplayButton;
	public GameObject facebookButton;
	public GameObject shareButtons;

	public GameObject tapToContinue;

	public UISprite background;

	ExternalViewUI externalViewUI;

	private PlunderManager.RewardData rewardData;

	private bool showExtraPlunder;
	private bool showExtraPlunderTutorial;
	private bool showShare;

	public AudioClip onCalaveraSound_1;
	public AudioClip onRewardSound;

    private PlunderBox[] plunderBoxes;

	private string shipLevelForNewsFeed;

	/// <summary>
	/// Set when the header coroutine finishes, whether or not the header was created; Update does
	/// nothing, not even base.Update, until then.
	/// </summary>
	private bool headerAnimationLoaded;
	private bool showSkull;
	private GameObject skull;
	/// <summary>
	/// Latches the completion step in Update so it runs once.
	/// </summary>
	private bool boxesAreCompleted;

	public UISprite socialPlatformIcon;

	private AdFlowController adFlowController;

	/// <summary>
	/// Stagger between box reveals: box i opens after 0.2 * i seconds, giving 0, 0.2 and 0.4 for
	/// three boxes.
	/// </summary>
	private float corutineTimer = 0.2f;

	/// <summary>
	/// Index of the box whose ad is pending; -1 means no ad click is outstanding, and OnAdWatched
	/// ignores results while it is -1.
	/// </summary>
	private int adPlunderIndexClicked = -1;

	#endregion

	#region Methods

	//------------------------------------------------------------------------
	protected override void Start() {
		base.Start();
		shareButtons.SetActive(false);

		// Without recording, its button is hidden and the social button is moved to x = 0; the
		// next block does the mirror case, and if both are off both are hidden.
		if (!RecordingManager.Instance.IsRecordingEnabled) {		
			everyplayButton.SetActive(false);
			Vector3 pos = facebookButton.transform.localPosition;
			pos.x = 0;
			facebookButton.transform.localPosition = pos;
		}

		if (!InstanceManager.Config.UseSocialPlatforms()) {
			facebookButton.SetActive(false);
			Vector3 pos = everyplayButton.transform.localPosition;
			pos.x = 0;
			everyplayButton.transform.localPosition = pos;
		}

		// Until this load finishes, Update returns early, so box completion and closing are not
		// processed.
		InstanceManager.Instance.StartCoroutine(LoadHeaderPrefab());
		// Back button stays inert until the boxes are completed; Update turns this back on.
		m_bCanBeClosedWIthBackButton = false;

		socialPlatformIcon.spriteName = RulesManager.Instance.SocialPlatorm_GetPlatformIcon();
	}

    /// <summary>
    /// Builds the boxes only on the first call, so repeated SetupPlunder calls reuse them; each
    /// box's click goes to OnPlunderButtonClickedEvent.
    /// </summary>
    private void CreatePlunderBoxes()
    {
        if(plunderBoxes == null)
        {
            GameObject _prefab = Resources.Load("Prefabs/Popups/PlunderBox") as GameObject;

            if (_prefab != null)
            {
                plunderBoxes = new PlunderBox[NUM_BOXES];

                for (int i = 0; i < NUM_BOXES; ++i)
                {
                    GameObject _plunderBox = NGUITools.AddChild(boxesGrid.gameObject, _prefab);
                    plunderBoxes[i] = _plunderBox.GetComponent<PlunderBox>();

                    UIEventListener.Get(_plunderBox).onClick += OnPlunderButtonClickedEvent;
                }
            }
        }
    }

	/// <summary>
	/// Loads the victory header asynchronously, parents it under root when there is one, gives it a
	/// fixed offset and scale, and keeps it hidden until PlaySkull activates it.
	/// </summary>
	private IEnumerator LoadHeaderPrefab()
	{
		string _prefabName = "Prefabs/victory_defeat_headers/victory_header";

        ResourceRequest request = Resources.LoadAsync(_prefabName);
        yield return request;
		GameObject _go = MonoBehaviour.Instantiate(request.asset) as GameObject;
		if (_go != null)
		{
			if (root != null)
			{
				_go.transform.parent = root.transform;
			}
			_go.transform.localPosition = new Vector3(0, 188f, 0);
			_go.transform.localScale = new Vector3(60, 60, 1);

			victoryAnimator = _go.GetComponentInChildren<Animator>();
			_go.SetActive(false);

			skull = _go;
		}
		headerAnimationLoaded = true;
		yield return null;
	}

	//------------------------------------------------------------------------
	public void SetupPlunder(bool _showExtraPlunder, bool _showExtraPlunderTutorial, string shipLevel, bool _showSkull = true, bool _shareIsAllowed = true)
	{
        // Boxes 0, 1 and 2 hold the free, SC and PC items in that order; OnPlunderClicked and
        // OnPlunderButtonClickedEvent use the same indices.
        CreatePlunderBoxes();

        PlunderManager plunderManager = InstanceManager.PlunderManager;
        plunderBoxes[0].SetInfo(DefinitionsManager.Instance.GetDefinitionFromCategory("items", plunderManager.GetItemPlunderFreeSku()));
        plunderBoxes[1].SetInfo(DefinitionsManager.Instance.GetDefinitionFromCategory("items", plunderManager.GetItemPlunderSCSku()));
        plunderBoxes[2].SetInfo(DefinitionsManager.Instance.GetDefinitionFromCategory("items", plunderManager.GetItemPlunderPCSku()));

		string subtitleTid = "TID_PLUNDER_EXTRA_DESC";
		// Sharing needs the caller to allow it, the config to enable it, and at least one of
		// social platforms or recording to be available.
		showShare = _shareIsAllowed && InstanceManager.Config.UseShareInBattle() &&
					(InstanceManager.Config.UseSocialPlatforms() || RecordingManager.Instance.IsRecordingEnabled);
		// Single-box mode hides boxes 1 and 2 and makes the whole popup clickable;
		// OnPlunderButtonClickedEvent treats the popup's own object as box 0, so a tap anywhere
		// picks the free item.
		if (!_showExtraPlunder)
		{
			subtitleTid = "TID_PLUNDER_ONE_DESC";
			plunderBoxes[1].SetActive(false);
			plunderBoxes[2].SetActive(false);
			UIEventListener.Get(gameObject).onClick += OnPlunderButtonClickedEvent;

            //--Update background size to fit the only box
            background.width = plunderBoxes[0].background.width * 2;
		}

		// During the tutorial, boxes 0 and 1 are enabled only when the player cannot afford the PC
		// price, e.g. price 50 with 20 premium currency gives true; if it is affordable or the PC
		// definition is missing, both are disabled.
		if (_showExtraPlunderTutorial)
		{
            bool _isEnabled = false;

            //--if PC button has enough money, don't use tutorial
            string _itemPCSku = InstanceManager.PlunderManager.GetItemPlunderPCSku();
            DefinitionNode _defPC = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemPCSku);
            if(_defPC != null)
            {
                IRulesManager rulesManager = RulesManager.Instance;
                int _priceToShowInPC = rulesManager.GetPricePC(_defPC);
                if(InstanceManager.MyUserData.premiumCurrency < _priceToShowInPC)
                {
                    _isEnabled = true;
                }
            }

            plunderBoxes[0].SetIsEnabled(_isEnabled);
            //--thrid item not used in the tutorial--//
            plunderBoxes[1].SetIsEnabled(_isEnabled);
		}

		if (subtitle != null)
		{
			subtitle.Tid = subtitleTid;
		}

        // Re-lays out the grid after boxes may have been hidden.
        boxesGrid.Reposition();

		showExtraPlunder = _showExtraPlunder;
		showExtraPlunderTutorial = _showExtraPlunderTutorial;
		shipLevelForNewsFeed = shipLevel;
		showSkull = _showSkull;
        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.PopupPlunderAppears, null, TutorialFunnel.EChapter.None);

		// The ad flow is set up only in three-box mode, outside the tutorial and when the
		// ScPlunder zone is entitled; its availability callback then toggles the ad flag on box 1.
		if (_showExtraPlunder && !showExtraPlunderTutorial && InstanceManager.AdsManager.Zones_IsEntitledToAd(AdsManager.EZone.ScPlunder))
		{
			if (adFlowController == null)
			{
				adFlowController = new AdFlowController();
			}
			adFlowController.Setup(AdsManager.EZone.ScPlunder, OnAdWatched, OnAdChangedAvailability);
		}
	}

	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	public override void OnDestroy()
	{
        // Clears the success callback so PlunderManager no longer holds ShowRewards from this
        // popup once it is destroyed.
        if (InstanceManager.PlunderManager != null)
        {
            InstanceManager.PlunderManager.OnSuccess = null;
        }
        
        boxesGrid = null;
		victoryAnimator = null;
        title = null;
		subtitle = null;
        shareButtons = null;
        tapToContinue = null;

		externalViewUI = null;

        plunderBoxes = null;

		skull = null;

		onCalaveraSound_1 = null;
		onRewardSound = null;

		if (adFlowController != null)
		{
			adFlowController.Destroy();
			adFlowController = null;
		}
		adPlunderIndexClicked = -1;
        
        base.OnDestroy();
	}
	
	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	protected override void OnOpenAnimationDone()
	{
		base.OnOpenAnimationDone();

		InstanceManager.Instance.StartCoroutine(PlaySkull());		

		// In the extra-plunder tutorial, the tutorial is started only if no other one is running,
		// but the arrow and focus are placed on box 2 either way.
		if (showExtraPlunder && showExtraPlunderTutorial)
		{
            if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.None)
            {
                InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ExtraPlunderAppears, null, TutorialFunnel.EChapter.None);
                InstanceManager.FlowManager.StartTutorial(FlowManager.ETutorialType.ExtraPlunder);
            }

			UIWidget _plunderButton = plunderBoxes[2].background;
			if (_plunderButton != null)
			{
				int halfHeight = _plunderButton.height;
				// A new GameObject serves as the arrow's parent, moved down by half the button
				// height and rotated 180 degrees; a height of 120 gives y = -60.
				Transform _parent = new GameObject().transform;

				Vector3 _rot = Vector3.zero;
				Vector3 _pos = Vector3.zero;
				_pos.y = - halfHeight / 2f;

				_parent.localPosition = _pos;

				_rot.z = 180;
				_parent.localEulerAngles = _rot;

				UISceneController sceneController = UISceneController.Instance;
				if (sceneController != null)
				{
					sceneController.ShowTutorialArrow(-1);
					sceneController.SetTutorialArrowAtWorldPosition(_plunderButton.transform.position, _parent, true);
					
					sceneController.ShowTutorialCurtain();
					sceneController.ShowTutorialFocusInWorldPos(_plunderButton.transform.position, 190, 190, sceneController.TutorialFocusOpenAnimDefault, 0.7f);
				}
			}
		}
	}

	//------------------------------------------------------------------------
	private IEnumerator PlaySkull()
	{
		// After half a second the header is shown; with showSkull the enter animation and sound
		// play, otherwise it jumps straight to the Loop state. Nothing shows if no Animator was
		// found.
		yield return new WaitForSeconds(0.5f);
		if (victoryAnimator != null)
		{
			skull.SetActive(true);
			if (showSkull)
			{
				victoryAnimator.SetBool("PlayEnter", true);
				InstanceManager.AudioManager.PlayClip(onCalaveraSound_1);
			}
			else
			{
				victoryAnimator.Play("Loop");
			}
		}
	}

    //----------------------------------------------------------
    public void OnPlunderButtonClickedEvent(GameObject button)
    {

        PlunderManager plunderManager = InstanceManager.PlunderManager;
        
        // plunderInUse blocks further clicks while a purchase or ad is in progress; in this class
        // it is cleared only when an ad fails.
        if (plunderManager.plunderInUse)
            return;

        plunderManager.plunderInUse = true;

        plunderManager.OnSuccess = ShowRewards;

        // A tap on the popup itself counts as box 0; its collider is disabled so more taps are
        // ignored until Update re-enables it for closing.
        if (button == plunderBoxes[0].gameObject || button == gameObject)
        {
			OnPlunderClicked(0);
            gameObject.GetComponent<Collider>().enabled = false;
        }
        else if (button == plunderBoxes[1].gameObject)
        {
            // With its ad flag set, box 1 goes through the ad flow and the purchase happens later
            // in OnAdWatched.
            if (plunderBoxes[1].IsAdEnabled)
            {
                OnAdClicked(1);
            }
            else
            {
                OnPlunderClicked(1);
            }
        }
        else
        {
            // Any other sender is taken as box 2, which also ends the extra-plunder tutorial.
            OnPlunderClicked(2);
			FinishTutorial();
        }

		if (showExtraPlunderTutorial)
		{
			UISceneController sceneController = UISceneController.Instance;
			if (sceneController != null)
			{
				sceneController.HideTutorialArrow();
			}
		}
    }

	/// <summary>
	/// Maps a box index to its SKU; an index outside 0 to 2 leaves it null and nothing is bought.
	/// payWithItemSku is passed only from the ad path, carrying the ad reward item.
	/// </summary>
	private void OnPlunderClicked(int index, string payWithItemSku = null)
	{
        PlunderManager plunderManager = InstanceManager.PlunderManager;
        string itemSku = null;

        switch (index)
        {
            case 0:
                itemSku = plunderManager.GetItemPlunderFreeSku();
                break;

            case 1:
                itemSku = plunderManager.GetItemPlunderSCSku();
                break;

            case 2:
                itemSku = plunderManager.GetItemPlunderPCSku();
                break;
        }

        if(itemSku != null)
        {
            // The chosen index is stored before buying so the manager has it when the purchase
            // completes.
            plunderManager.plunderChoosen = index;
            plunderManager.BuyJunkyard(itemSku, payWithItemSku);
            InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickPlunder, null, TutorialFunnel.EChapter.None);
        }
	}

    #region Plunder Methods

    void ShowRewards()
    {
		if (externalViewUI != null)
		{
			externalViewUI.OnPlunderClicked();
		}

        // Each box is revealed by its own coroutine, staggered by corutineTimer.
        for(int i = 0; i < plunderBoxes.Length; i++)
            StartCoroutine(OpenPlunderBox(i));

        //--play sound
        InstanceManager.AudioManager.PlayClip(onRewardSound);
    }

    IEnumerator OpenPlunderBox(int index)
    {
        yield return new WaitForSeconds(corutineTimer * index);
        // Marks the box completed; Update counts isCompleted across all boxes.
        plunderBoxes[index].SetCompleted(index);
    }
    #endregion

    /// <summary>
    /// Runs its body once, because the flag is cleared; called from the box-2 click and from
    /// ExtendedClose.
    /// </summary>
    private void FinishTutorial()
	{
		if (showExtraPlunderTutorial)
		{
			InstanceManager.FlowManager.FinishTutorial(FlowManager.ETutorialType.ExtraPlunder);

			UISceneController sceneController = UISceneController.Instance;
			if (sceneController != null)
			{
				sceneController.HideTutorialArrow();
				sceneController.HideTutorialCurtain();
			}

			showExtraPlunderTutorial = false;
		}
	}

	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	protected override void Update()
	{
		if (!headerAnimationLoaded)
		{
			return;
		}
		base.Update();

		// One completed box is enough in single-box mode, three otherwise; in three-box mode with
		// two revealed, 2 < 3, so it keeps waiting.
		int _numBoxesToComplete = 1;
		if (showExtraPlunder)
		{
			_numBoxesToComplete = 3;
		}

        int _boxesCompleted = 0;
        if (plunderBoxes != null)
        {
            for (int i = 0; i < plunderBoxes.Length; i++)
            {
                if (plunderBoxes[i].isCompleted == true)
                {
                    _boxesCompleted += 1;
                }
            }
        }

		if (_boxesCompleted >= _numBoxesToComplete && !boxesAreCompleted)
		{
			boxesAreCompleted = true;

			// Share buttons appear only in three-box mode with sharing on; otherwise
			// tap-to-continue takes the share row's height.
			if (showExtraPlunder && showShare) {
				shareButtons.SetActive(true);
			} else {
				Vector3 pos = tapToContinue.transform.localPosition;
				pos.y = shareButtons.transform.localPosition.y;
				tapToContinue.transform.localPosition = pos;
			}

			subtitle.gameObject.SetActive(false);

			tapToContinue.SetActive(true);

			// Swaps the popup's tap handler so the next tap closes instead of picking a plunder.
			UIEventListener.Get(gameObject).onClick -= OnPlunderButtonClickedEvent;
			UIEventListener.Get(gameObject).onClick += OnCloseClicked;

            gameObject.GetComponent<Collider>().enabled = true;

            m_bCanBeClosedWIthBackButton = true;
        }

		// The ad flow is updated each frame, but only after the header has loaded.
		if (adFlowController != null)
		{
			adFlowController.Update();
		}
	}

    //--Events
    public void OnCloseClicked(GameObject go)
    {
        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.PopupPlunderClosed, null, TutorialFunnel.EChapter.None);
        Close(false);
    }

	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	protected override void ExtendedClose()
	{
		// Broadcasts a currency refresh and the close event, then disables the collider and
		// removes every click handler so no tap reaches the popup during the close animation.
		EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateCurrencies);
		EventManager.Instance.DispatchEvent(EventManager.EventName.PopupPlunderClosed);

        GetComponent<Collider>().enabled = false;

        UIEventListener.Get(gameObject).onClick -= OnCloseClicked;

		FinishTutorial();

		UIEventListener.Get(gameObject).onClick -= OnPlunderButtonClickedEvent;

        for (int i = 0; i < NUM_BOXES; i++)
        {
            UIEventListener.Get(plunderBoxes[i].gameObject).onClick -= OnPlunderButtonClickedEvent;
        }
	}

	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	protected override void OnCloseAnimationDone()
	{
		if (externalViewUI != null)
		{
			externalViewUI.EndBattle();
		}

        // Plunder usage is reset only once the close animation has finished.
        if (InstanceManager.PlunderManager != null)
            InstanceManager.PlunderManager.ResetPlundersUsed();

		base.OnCloseAnimationDone();
	}

	//------------------------------------------------------------------------
	//------------------------------------------------------------------------
	public ExternalViewUI ExternalViewUI
	{
		get { return externalViewUI; }
		set { externalViewUI = value; }
	}

	public void PlayRecording()
	{
		RecordingManager.Instance.PlayLastRecording();
	}

	public void ShareFacebook()
	{
		InstanceManager.SocialPlatfomsManager.SetFeedSender(facebookButton);
		InstanceManager.NewsFeedManager.ShareBattleNewsFeed(InstanceManager.MyUserData.currentShip.shipDefinition, shipLevelForNewsFeed);
	}

	/// <summary>
	/// Back closes once allowed; in three-box mode with nothing in progress it asks for a choice
	/// through an action-needed popup; in single-box mode it picks the free box.
	/// </summary>
	public override void OnBackPressed()
	{
		if (m_bCanBeClosedWIthBackButton)
		{
			Close(false);
		}
		else if (plunderBoxes[1].gameObject.activeInHierarchy)
		{
            if(InstanceManager.PlunderManager != null && InstanceManager.PlunderManager.plunderInUse == false)
            {
                if(InstanceManager.PopupFactory != null)
                    InstanceManager.PopupFactory.ShowActionNeededPopup();

            }
		}
        else if (plunderBoxes[0].gameObject.activeInHierarchy) 
        {
            OnPlunderButtonClickedEvent(plunderBoxes[0].gameObject);
        }
	}

	//------------------------------------------------------------------------
	private void OnAdClicked(int _plunderIndexClicked)
	{
		if (adFlowController != null)
		{
			adPlunderIndexClicked = _plunderIndexClicked;
			adFlowController.OnAdClicked();
		}
	}

	/// <summary>
	/// A successful ad buys the box's item, paying with the ScPlunder zone's ad reward; a failed
	/// one releases plunderInUse so the player can click again. The pending index is reset either
	/// way.
	/// </summary>
	private void OnAdWatched(bool _successful)
	{
		if (adPlunderIndexClicked > -1)
		{
			if (_successful)
			{
				OnPlunderClicked(adPlunderIndexClicked, InstanceManager.AdsManager.Zones_GetAdReward(AdsManager.EZone.ScPlunder));
			}
			else if (InstanceManager.PlunderManager != null)
			{
				InstanceManager.PlunderManager.plunderInUse = false;
			}
			adPlunderIndexClicked = -1;
		}
	}

	/// <summary>
	/// Box 1 is the only box that carries an ad.
	/// </summary>
	private void OnAdChangedAvailability(bool _isAvailable)
	{
		int _adBoxIndex = 1;
		if (plunderBoxes != null && plunderBoxes.Length > 1)
		{
			plunderBoxes[_adBoxIndex].IsAdEnabled = _isAvailable;
		}
	}

	#endregion
}
