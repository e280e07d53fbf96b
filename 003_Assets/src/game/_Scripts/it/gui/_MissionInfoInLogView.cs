/*
 * A mission row in a scrollable list. It shows the mission's title, progress, reward and icon,
 * lets the player swipe it left to reveal a remove confirmation, and flips it on tap to show a
 * details panel. The viewState setter starts the animation for each state as it is entered, and
 * Update checks each frame whether that animation has finished before moving to the next state.
 * The drag callbacks move the main panel under the finger and then choose between the confirmation
 * and the origin. Cancellation, by the user or by the coroutine, dispatches a MissionCancel event
 * only while the row is in REMOVE_CONFIRMATION.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionInfoInLogView : MonoBehaviour {

	/// <summary>
	/// Duration of one half of a flip, a quarter turn to or from 90 degrees about y, so a full flip
	/// takes two halves, 0.5 seconds.
	/// </summary>
	private const float FLIP_SECS = 0.25f;

	/// <summary>
	/// Keys for the shared curve cache. LINEAR drives the slide off screen; BOUNCE_OUT drives the
	/// snap back to origin and to the confirmation position.
	/// </summary>
	protected enum ECurveType
	{
		LINEAR,
		BOUNCE_OUT,
	}

	/// <summary>
	/// Flip path: NORMAL, FLIP_BACK_MAIN_PANEL, FLIP_OVER_DETAILS_PANEL, SHOWING_DETAILS, and back
	/// through FLIP_BACK_DETAILS_PANEL and FLIP_OVER_MAIN_PANEL. Swipe path: NORMAL,
	/// SWIPING_TO_REMOVE, then TO_REMOVE_CONFIRMATION_TWEEN or TO_NORMAL_TWEEN; REMOVE_CONFIRMATION
	/// leads through SWIPING_BACK to TO_NORMAL_TWEEN and then NORMAL.
	/// </summary>
	protected enum EViewState
	{
		NORMAL = 0,
		SWIPING_TO_REMOVE,
		TO_REMOVE_CONFIRMATION_TWEEN,
		REMOVE_CONFIRMATION,
		SWIPING_BACK,
		TO_NORMAL_TWEEN,
		FLIP_BACK_MAIN_PANEL,
		FLIP_OVER_DETAILS_PANEL,
		FLIP_BACK_DETAILS_PANEL,
		FLIP_OVER_MAIN_PANEL,
		SHOWING_DETAILS
	};

	/// <summary>
	/// One event object shared by every row and reused for each dispatch; OnTap overwrites its id
	/// just before sending it.
	/// </summary>
	private static MissionInLogClicked missionClickedEvent = null;

	private static MissionInLogClicked GetMissionClickedEvent()
	{
		if (MissionInfoInLogView.missionClickedEvent == null)
		{
			MissionInfoInLogView.missionClickedEvent = new MissionInLogClicked();
		}
		return MissionInfoInLogView.missionClickedEvent;
	}

	private long missionId;
	public GameObject mainPanel;
	private Vector3 mainPanelInitialPosition;
	public GameObject backgroundRoot;
	public GameObject titleRoot;
	public GameObject progressionRoot;
	/// <summary>
	/// Full width of the "bar" sprite as read in Awake. SetProgression scales it to show the
	/// completed fraction.
	/// </summary>
	private int progressionBarWidthMax;
	public GameObject currencyRoot;
	public GameObject removeButton;
	public GameObject moreMissionsLabel;
	public GameObject detailsPanel;
	public Vector3 detailsStartPosition;
	public Vector3 detailsEndPosition;
	/// <summary>
	/// Becomes true only when SetMissionDetails finds the details label. Until then, OnTap ignores
	/// taps and the row never flips.
	/// </summary>
	private bool detailsEnabled;

	/// <summary>
	/// Starts at NORMAL, because NORMAL is enum value 0.
	/// </summary>
	private EViewState _viewState;
	/// <summary>
	/// Set from outside to allow swiping. ShowMoreMissionsWarning clears it, and OnDragStart
	/// refuses to drag while it is false.
	/// </summary>
	public bool m_DragToRemove;

	/// <summary>
	/// Assigning the current state does nothing. A new state runs its entry action once, and Update
	/// later polls the tween that action started.
	/// </summary>
	protected EViewState viewState
	{
		get
		{
			return _viewState;
		}
		set
		{
			if (_viewState != value)
			{
				_viewState = value;
				switch(_viewState)
				{
				// Stops any position tween and snaps the main panel back to the position captured
				// in Awake. It also hides the details panel and resets its position, so every path
				// that ends in NORMAL leaves the row in the same layout.
				case EViewState.NORMAL:
					if (mainPanel != null) {
						TweenPosition tween = mainPanel.GetComponent<TweenPosition>();
						if(tween != null) {
							tween.enabled = false;
						}
						mainPanel.GetComponent<Transform>().localPosition = mainPanelInitialPosition;
					}
					FitBoxColliderToMainPanel();
					if (detailsPanel != null) {
						TweenPosition tween = detailsPanel.GetComponent<TweenPosition>();
						if(tween != null) {
							tween.enabled = false;
						}
						detailsPanel.GetComponent<Transform>().localPosition = detailsStartPosition;
						detailsPanel.SetActive(false);
					}
					if (removeButton != null) {
						removeButton.SetActive(true);
					}
					break;
				case EViewState.TO_REMOVE_CONFIRMATION_TWEEN:
					TweenOutOfScreen();
					break;
				case EViewState.TO_NORMAL_TWEEN:
					TweenToOrigin();
					break;
				// First half of the flip: the main panel turns from 0 to 90 degrees and ends
				// edge-on. Reusing the tween needs both ResetToBeginning and tweenFactor 0 so that
				// it restarts from 0 degrees. The remove button is hidden during the flip.
				case EViewState.FLIP_BACK_MAIN_PANEL:
					detailsPanel.SetActive(false);
					TweenRotation twm = mainPanel.GetComponent<TweenRotation>();
					if (twm == null)
					{
						twm = TweenRotation.Begin(mainPanel,FLIP_SECS,Quaternion.Euler(0,90,0));
					}
					else
					{
						twm.from = Vector3.zero;
						twm.to = new Vector3(0,90,0);
						twm.duration = FLIP_SECS;
						twm.ResetToBeginning();
						twm.tweenFactor = 0;
						twm.PlayForward();
					}
					if(removeButton != null) {
						removeButton.SetActive(false);
					}
					break;
				// Second half of the flip: the main panel is hidden, and the details panel starts
				// edge-on at 90 degrees and turns to face the player at 0.
				case EViewState.FLIP_OVER_DETAILS_PANEL:
					mainPanel.SetActive(false);
					detailsPanel.transform.localRotation = Quaternion.Euler(0,90,0);
					detailsPanel.SetActive(true);
					TweenRotation twd = detailsPanel.GetComponent<TweenRotation>();
					if (twd == null)
					{
						twd = TweenRotation.Begin(detailsPanel,FLIP_SECS,Quaternion.Euler(0,0,0));
					}
					else
					{
						twd.from = new Vector3(0,90,0);
						twd.to = Vector3.zero;
						twd.duration = FLIP_SECS;
						twd.ResetToBeginning();
						twd.tweenFactor = 0;
						twd.PlayForward();
					}
					break;
				// Reverses the details tween, which runs from 90 to 0 degrees, so the panel turns
				// back to edge-on.
				case EViewState.FLIP_BACK_DETAILS_PANEL:
					TweenRotation twbd = detailsPanel.GetComponent<TweenRotation>();
					if (twbd == null)
					{
						twbd = TweenRotation.Begin(detailsPanel,FLIP_SECS,Quaternion.Euler(0,90,0));
					}
					else
					{
						twbd.PlayReverse();
					}
					break;
				// The main panel reappears edge-on and turns back to 0 by reversing its 0-to-90
				// tween.
				case EViewState.FLIP_OVER_MAIN_PANEL:
					detailsPanel.SetActive(false);
					mainPanel.transform.localRotation = Quaternion.Euler(0,90,0);
					mainPanel.SetActive(true);
					TweenRotation twb = mainPanel.GetComponent<TweenRotation>();
					if (twb == null)
					{
						twb = TweenRotation.Begin(mainPanel,FLIP_SECS,Quaternion.Euler(0,0,0));
					}
					else
					{
						twb.PlayReverse();
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// int.MinValue means no touch owns a drag. OnDragStart refuses to start a drag unless it holds
	/// this value, and OnDragDropRelease restores it.
	/// </summary>
	protected int mTouchID = int.MinValue;

	// Start is called before the first frame update.
	private void Start () {
		viewState = EViewState.NORMAL;
	}

	/// <summary>
	/// Drops the references to scene objects and components when the row is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		mainPanel = null;
		backgroundRoot = null;
		titleRoot = null;
		progressionRoot = null;
		currencyRoot = null;
		removeButton = null;
		moreMissionsLabel = null;
		detailsPanel = null;
		mTrans = null;
		mTransMainPanel = null;
		mCollider = null;
		mParent = null;
		mRoot = null;
		mGrid = null;
		mTable = null;
		mDragScrollView = null;
		iconRoot = null;
		iconPrefab = null;
		iconBookmark = null;

		lostLabel = null;
	}

	// Update is called once per frame.
	private void Update () {
		// Moves the collider's centre x to the main panel's x every frame, so touches hit the
		// panel wherever it has slid to.
		FitBoxColliderToMainPanel();

		switch(viewState)
		{
		// The tween is disabled once it has finished. The first time, the panel has gone a full
		// width past the origin, so it bounces back to the 60% position and the state stays the
		// same. The second time, it is no longer out of screen, so the state becomes
		// REMOVE_CONFIRMATION. For example, with a width of 400 and an origin of 0, it goes to
		// -400, then to -240.
		case EViewState.TO_REMOVE_CONFIRMATION_TWEEN:
		{
			TweenPosition tween = mainPanel.GetComponent<TweenPosition>();
			if(tween != null && !tween.enabled) {
				if(IsOutOfScreen()) {
					TweenToRemoveConfirmation();
				} else {
					viewState = EViewState.REMOVE_CONFIRMATION;
				}
			}
		}
			break;
		// A missing tween also counts as finished, because TweenToOrigin creates no tween when the
		// panel is already at the origin.
		case EViewState.TO_NORMAL_TWEEN:
		{
			TweenPosition tween = mainPanel.GetComponent<TweenPosition>();
			if(tween == null || !tween.enabled) {
				viewState = EViewState.NORMAL;
			}
		}
			break;
		// Each half of the flip waits for its rotation tween to disable itself before the next
		// half begins.
		case EViewState.FLIP_BACK_MAIN_PANEL:
		{
			TweenRotation tween = mainPanel.GetComponent<TweenRotation>();
			if(tween != null && !tween.enabled) {
				viewState = EViewState.FLIP_OVER_DETAILS_PANEL;
			}
		}
			break;
		case EViewState.FLIP_OVER_DETAILS_PANEL:
		{
			TweenRotation tween = detailsPanel.GetComponent<TweenRotation>();
			if(tween != null && !tween.enabled) {
				viewState = EViewState.SHOWING_DETAILS;
			}
		}
			break;
		case EViewState.FLIP_BACK_DETAILS_PANEL:
		{
			TweenRotation tween = detailsPanel.GetComponent<TweenRotation>();
			if(tween != null && !tween.enabled) {
				viewState = EViewState.FLIP_OVER_MAIN_PANEL;
			}
		}
			break;
		case EViewState.FLIP_OVER_MAIN_PANEL:
		{
			TweenRotation tween = mainPanel.GetComponent<TweenRotation>();
			if(tween != null && !tween.enabled) {
				viewState = EViewState.NORMAL;
			}
		}
			break;
		}
	}


	/// <summary>
	/// Runs once. It caches the transforms and the collider, records where the main panel rests for
	/// NORMAL to return to, reads the full width of the progression bar, and hides the lost label
	/// until the automatic cancel shows it.
	/// </summary>
	private void Awake()
	{
		if (mTrans == null)
		{
			mTrans = GetComponent<Transform>();
			if(mainPanel != null) {
				mTransMainPanel = mainPanel.GetComponent<Transform>();
				mainPanelInitialPosition = mTransMainPanel.localPosition;
			} else {
				mTransMainPanel = null;
			}
		}
		
		if (mCollider == null)
		{
			mCollider = GetComponent<BoxCollider>();
		}

		if (mDragScrollView == null)
		{
			mDragScrollView = GetComponent<UIDragScrollView>();
		}

		if(progressionBarWidthMax == 0 && progressionRoot != null) {
			Transform barRootT = progressionRoot.GetComponent<Transform>();
			Transform barT = barRootT.FindChild("bar");
			if(barT != null) {
				UISprite spr = barT.GetComponent<UISprite>();
				if(spr != null) {
					progressionBarWidthMax = spr.width;
				}
			}
		}

		if (lostLabel != null) 
		{
			NGUITools.SetActiveSelf(lostLabel, false);
		}
	}

	/// <summary>
	/// LINEAR runs straight from 0 to 1. BOUNCE_OUT rises steeply, peaks above 1 at about three
	/// quarters of the time and settles at 1, so the panel overshoots its target and then comes
	/// back.
	/// </summary>
	private static AnimationCurve CreateAnimationCurve(ECurveType curveType)
	{
		AnimationCurve animCurve = null;
		switch(curveType) {
		case ECurveType.LINEAR:
			animCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f,1f));
			break;
		case ECurveType.BOUNCE_OUT:
		{
			animCurve = new AnimationCurve(new Keyframe(0.000000f, 0.000000f, 2.000000f, 2.000000f), 
			                               new Keyframe(0.75721335f, 1.2393521f, -0.0046926085f, -0.0046926085f), 
			                               new Keyframe(1.000000f, 1.000000f, 0.000000f, 0.000000f));
			}
			break;
		}
		return animCurve;
	}

	/// <summary>
	/// A cache shared by all rows. Each curve type is built once and the same curve object is
	/// handed to every tween.
	/// </summary>
	protected static Dictionary<ECurveType,AnimationCurve> mAnimationCurves = null;

	/// <summary>
	/// Builds the cache on first use and creates a missing curve on demand, so every call for the
	/// same type returns the same instance.
	/// </summary>
	protected static AnimationCurve GetAnimationCurve(ECurveType curveType)
	{
		if (mAnimationCurves == null)
		{
			mAnimationCurves = new Dictionary<ECurveType,AnimationCurve>();
		}
		AnimationCurve animCurve = null;

		if (mAnimationCurves.ContainsKey(curveType))
		{
			animCurve = mAnimationCurves[curveType];
		}
		else
		{
			animCurve = CreateAnimationCurve(curveType);
			mAnimationCurves.Add(curveType, animCurve);
		}
		return animCurve;
	}

	/// <summary>
	/// Jumps straight to NORMAL with no animation and forgets any drag in progress.
	/// </summary>
	public void ResetViewState()
	{
		mIsDragging = false;
		viewState = EViewState.NORMAL;
	}

	/// <summary>
	/// Animates the row home from wherever it is. A shown or half-shown details panel flips back, a
	/// swiped panel slides back, and a main panel that is turning away reverses. States already
	/// heading home, and NORMAL, are left alone.
	/// </summary>
	public void SetNormalViewState()
	{
		switch(viewState)
		{
		case EViewState.SHOWING_DETAILS:
			viewState = EViewState.FLIP_BACK_DETAILS_PANEL;
			break;
		case EViewState.SWIPING_TO_REMOVE:
		case EViewState.TO_REMOVE_CONFIRMATION_TWEEN:
		case EViewState.REMOVE_CONFIRMATION:
		case EViewState.SWIPING_BACK:
			viewState = EViewState.TO_NORMAL_TWEEN;
			break;
		case EViewState.FLIP_BACK_MAIN_PANEL:
			viewState = EViewState.FLIP_OVER_MAIN_PANEL;
			break;
		case EViewState.FLIP_OVER_DETAILS_PANEL:
			viewState = EViewState.FLIP_BACK_DETAILS_PANEL;
			break;
		}
		mIsDragging = false;
	}


	public void SetMissionId(long _id)
	{
		missionId = _id;
	}

	/// <summary>
	/// Hides the "mission_number" child under the title; the number passed in is not displayed.
	/// </summary>
	public void SetMissionNumber(int number)
	{
		if (titleRoot != null) {
			Transform ttitle = titleRoot.GetComponent<Transform>().FindChild("mission_number");
			if(ttitle != null) {
				// We don't want to display the mission number
				ttitle.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Tints the sprite of the "difficulty_icon" child; nothing happens if the child or its sprite
	/// is missing.
	/// </summary>
	public void SetMissionDifficultyColor(Color color)
	{
		if (titleRoot != null) {
			Transform diff = titleRoot.GetComponent<Transform>().FindChild("difficulty_icon");
			if(diff != null) {
				 UISprite spr = diff.GetComponent<UISprite>();
				if(spr != null) {
					spr.color = color;
				}
			}
		}
	}

	public void SetMissionTitle(SSString text)
	{
		UILabel label = GetTitleLabel();
		if (label != null) {
			label.ssString = text;
		}
	}

	/// <summary>
	/// Besides setting the text, this is what enables tap-to-flip through detailsEnabled.
	/// </summary>
	public void SetMissionDetails(SSString text)
	{
		UILabel label = GetDetailsLabel();
		if (label != null) {
			label.ssString = text;
			detailsEnabled = true;
		}
	}

	public GameObject iconRoot;
	public GameObject iconPrefab;
	public int iconDepth = 4;
	private MapNodeBookmark iconBookmark;
	/// <summary>
	/// The first call that has both iconRoot and iconPrefab adds one instance of the prefab. Later
	/// calls reuse it, so the row never holds more than one icon.
	/// </summary>
	public void SetMissionIcon(string iconPath)
	{
		if (iconBookmark == null) {
			if(iconRoot != null && iconPrefab != null) {
				GameObject go = NGUITools.AddChild(iconRoot, iconPrefab);
				if(go != null) {
					iconBookmark = go.GetComponent<MapNodeBookmark>();
				}
			}
		}
		if (iconBookmark != null) {
			// Stop possible previous animations
			iconBookmark.CancelPlayAnimation();
			
			// Let's update the texture
			iconBookmark.SetIconTexture(iconPath);
			
			// Make it have correct depth
			NGUITools.NormalizeWidgetDepths(iconBookmark.gameObject, iconDepth, true);
		}
	}

	/// <summary>
	/// Finds the "label" child of titleRoot on each call; nothing is cached, so the lookup follows
	/// later changes to the hierarchy.
	/// </summary>
	UILabel GetTitleLabel()
	{
		if (titleRoot != null) {
			Transform title = titleRoot.GetComponent<Transform>().FindChild("label");
			if(title != null) {
				return title.GetComponent<UILabel>();
			}
		}
		return null;
	}

	UILabel GetDetailsLabel()
	{
		if (detailsPanel != null) {
			Transform text = detailsPanel.GetComponent<Transform>().FindChild("text");
			if(text != null) {
				return text.GetComponent<UILabel>();
			}
		}
		return null;
	}

	/// <summary>
	/// When an OnLocalize message arrives, calls UpdateSSString on both labels so they refresh the
	/// text they hold.
	/// </summary>
	void OnLocalize() {
		UILabel label = null;
		label = GetDetailsLabel();
		if (label != null) {
			label.UpdateSSString();
		}
		label = GetTitleLabel();
		if (label != null) {
			label.UpdateSSString();
		}
	}

	/// <summary>
	/// Shows or hides both the number in the title and the whole progression root together.
	/// </summary>
	public void ShowProgressionInfo(bool show)
	{
		if (titleRoot != null) {
			Transform ttitle = titleRoot.GetComponent<Transform>().FindChild("progression_number");
			if(ttitle != null) {
				ttitle.gameObject.SetActive(show);
			}
		}
		if (progressionRoot != null) {
			NGUITools.SetActive(progressionRoot, show);
		}
	}

	/// <summary>
	/// Writes "current/target" into both number labels. The bar width is max*current/target with
	/// integers, multiplied first so that small fractions don't truncate to 0: with a max of 200,
	/// 3/4 gives 150 and 1/3 gives 66. A current or target of 0 hides the bar, which also avoids
	/// dividing by zero.
	/// </summary>
	public void SetProgression(int currentAmount, int targetAmount)
	{
		string progressionText = "" + currentAmount + "/" + targetAmount;
		if (titleRoot != null) {
			Transform ttitle = titleRoot.GetComponent<Transform>().FindChild("progression_number");
			if(ttitle != null) {
				UILabel text = ttitle.GetComponent<UILabel>();
				if(text != null) {
					text.text = progressionText;
				}
			}
		}
		if (progressionRoot != null) {
			Transform barRootT = progressionRoot.GetComponent<Transform>();
			Transform barT = barRootT.FindChild("number");
			if(barT != null) {
				UILabel text = barT.GetComponent<UILabel>();
				if(text != null) {
					text.text = progressionText;
				}
			}
			barT = barRootT.FindChild("bar");
			if(barT != null) {
				UISprite spr = barT.GetComponent<UISprite>();
				if(spr != null) {
					if(targetAmount == 0 || currentAmount == 0) {
						spr.width = 0;
						spr.enabled = false;
					} else {
						spr.width = progressionBarWidthMax*currentAmount/targetAmount;
						spr.enabled = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Soft currency takes priority over premium. For example, soft 0 and premium 5 shows "5" with
	/// "icon_currency". A null transaction, or both amounts at zero, hides the currency root.
	/// </summary>
	public void SetReward(Transaction _transaction) {
		long reward = 0;
		string spriteName = string.Empty;

		bool rewardOk = (_transaction != null);
		if (rewardOk) {

			if ( _transaction.GetFinalSoftCurrency() != 0 )
			{
				reward = _transaction.GetFinalSoftCurrency();
				spriteName = "icon_coins";
			}
			else if ( _transaction.GetFinalPremiumCurrency() != 0 )
			{
				reward = _transaction.GetFinalPremiumCurrency();
				spriteName = "icon_currency";
			}	
			else
			{
				rewardOk = false;
			}
		}


		if (currencyRoot != null) {
			if (rewardOk) {
				NGUITools.SetActive(currencyRoot, true);
				Transform currencyT = currencyRoot.GetComponent<Transform>();
				Transform numberT = currencyT.FindChild("label");
				if (numberT != null) {
					UILabel text = numberT.GetComponent<UILabel>();
					if (text != null) {
						text.text = string.Empty + reward;
					}
				}
				numberT = currencyT.FindChild("icon");
				if (numberT != null) {
					UISprite sprite = numberT.GetComponent<UISprite>();
					if (sprite != null) {
						sprite.spriteName = spriteName;
					}
				}

			} else {
				NGUITools.SetActive(currencyRoot, false);
			}
		}
	}

	public void Unselect()
	{
		SetNormalViewState();
	}

	/// <summary>
	/// Turns the row into a "more missions" placeholder. It hides its content, shows the label with
	/// its Tid and turns off swiping.
	/// </summary>
	public void ShowMoreMissionsWarning()
	{
		if(backgroundRoot != null) {
			backgroundRoot.SetActive(false);
		}
		if(titleRoot != null) {
			titleRoot.SetActive(false);
		}
		if(currencyRoot != null) {
			currencyRoot.SetActive(false);
		}
		if(removeButton != null) {
			removeButton.SetActive(false);
		}
		if(moreMissionsLabel != null) {
			moreMissionsLabel.SetActive(true);
			UILabel label = moreMissionsLabel.GetComponent<UILabel>();
			if(label != null) {
				label.Tid = "TID_MAP_MISSION_LOG_MORE_MISSIONS";
			}
		}
		m_DragToRemove = false;
	}

	public GameObject lostLabel;
	/// <summary>
	/// Removal by the user: the event is sent only if the row is already in REMOVE_CONFIRMATION.
	/// </summary>
	public void CancelMission()
	{
		DoCancelMission(true);
	}

	/// <summary>
	/// Runs the automatic cancel over several frames; _onDone is called after the row has slid out
	/// and the event is sent.
	/// </summary>
	public void CancelMissionAutomatically(Mission.EDifficulty _diff, EventDelegate.Callback _onDone) {
		StartCoroutine(CancellingMissionRoutine(_diff, _onDone));
	}

	/// <summary>
	/// Sequence: a 0.5 second pause, then the remove button is hidden. The lost label appears with
	/// a sound, the routine waits for its scale tween, the danger level blinks, and there is a 3
	/// second pause. It then waits until no flip is running, stops the blink and slides the row
	/// out.
	/// </summary>
	private IEnumerator CancellingMissionRoutine(Mission.EDifficulty _diff, EventDelegate.Callback _onDone) {
		yield return new WaitForSeconds(0.5f);

		if(removeButton!=null) NGUITools.SetActiveSelf(removeButton, false);
		TopUI top = UISceneController.Instance.GetTopUI();

		// show "lost" label
		if (lostLabel != null) {
			InstanceManager.AudioManager.PlayClip("sfx/Strike", 1f);
			NGUITools.SetActiveSelf(lostLabel, true);

			// wait tween
			TweenScale _tween = lostLabel.GetComponent<TweenScale>();
			while(_tween != null && _tween.enabled){
				yield return null;
			}

			if( top != null ){
				top.StartDangerLevelBlink(_diff, false);
			}

			yield return new WaitForSeconds(3f);
		}

		while(IsFlipping())
		{
			yield return null;
		}

		if(top != null) {
			top.StopDangerLevelBlink();
		}

		// Slides out at 6 widths per second. When the slide ends, the state is set to
		// REMOVE_CONFIRMATION so that DoCancelMission passes its check and sends the event with
		// _byUser false.
		TweenOutOfScreen(6.0f,delegate() {
			viewState = EViewState.REMOVE_CONFIRMATION;
			DoCancelMission(false);

			if(_onDone != null) {
				_onDone();
			}                       
		});
		yield return null;
	}

	/// <summary>
	/// The state check means a cancel is sent only from the confirmation state, whatever the
	/// caller.
	/// </summary>
	private void DoCancelMission(bool _byUser)
	{
		if(viewState == EViewState.REMOVE_CONFIRMATION) {
			MissionCancel evt = new MissionCancel();
			evt.Setup(missionId, _byUser);
			EventManager.Instance.DispatchEvent(evt);
			InstanceManager.AudioManager.PlayClip("sfx/UI_Quitar_Mision", 1f);
		}
	}

	/// <summary>
	/// Moves the collider's centre x to half its width, so its left edge sits at local x 0.
	/// </summary>
	private void ResetBoxCollider()
	{
		if (mCollider)
		{
			Vector3 pos = mCollider.center;
			pos.x = mCollider.size.x/2;
			mCollider.center = pos;
		}
	}

	/// <summary>
	/// Uses mTransMainPanel, which Awake sets whenever mainPanel was assigned at that time.
	/// </summary>
	private void FitBoxColliderToMainPanel()
	{
		if (mCollider && mainPanel)
		{
			Vector3 pos = mCollider.center;
			pos.x = mTransMainPanel.localPosition.x;
			mCollider.center = pos;
		}
	}

	/// <summary>
	/// Mostly vertical drags are ignored so that the list can scroll; for example, a totalDelta of
	/// (30, -50) is ignored. A swipe can start only from NORMAL or REMOVE_CONFIRMATION.
	/// </summary>
	private void OnDragStart ()
	{
		if (!base.enabled || mTouchID != int.MinValue || mainPanel == null || !m_DragToRemove) return;
		Vector2 totalAmount = UICamera.currentTouch.totalDelta;
		if (Mathf.Abs( totalAmount.x ) < Mathf.Abs( totalAmount.y ))
		{
			return;
		}
		if (!mIsDragging)
		{
			if (viewState == EViewState.NORMAL || viewState == EViewState.REMOVE_CONFIRMATION)
			{
				OnDragDropStart();
				mIsDragging = true;
			}
		}
	}
	
	/// <summary>
	/// Accepts only the touch that started the drag, and scales the delta by the root's
	/// pixelSizeAdjustment so that screen pixels become UI units.
	/// </summary>
	private void OnDrag (Vector2 delta)
	{
		if (!base.enabled || mTouchID != UICamera.currentTouchID || mainPanel == null || !mIsDragging) return;
		OnDragDropMove((Vector3)delta * mRoot.pixelSizeAdjustment);
	}
	
	private void OnDragEnd ()
	{
		if (!base.enabled || mTouchID != UICamera.currentTouchID || mainPanel == null || !mIsDragging) return;
		OnDragDropRelease(UICamera.hoveredObject);
	}

	/// <summary>
	/// The origin for every slide tween and threshold. It is captured only when a drag starts from
	/// NORMAL, so swiping back from the confirmation still returns to the first position.
	/// </summary>
	private Vector3 mPositionOnStartDrag;
	/// <summary>
	/// Start time of the drag; FinishSwipeToRemove uses it to compute the swipe speed.
	/// </summary>
	private float mTimeOnStartDrag;
	
	protected bool mIsDragging;
	protected Transform mTrans;
	protected Transform mTransMainPanel;
	protected BoxCollider mCollider;
	protected Transform mParent;
	protected UIRoot mRoot;
	protected UIGrid mGrid;
	protected UITable mTable;
	protected UIDragScrollView mDragScrollView;
	
	/// <summary>
	/// Turns off list scrolling while the finger moves the row and stops any running position or
	/// spring tween, so the drag continues from where the panel is now.
	/// </summary>
	protected virtual void OnDragDropStart ()
	{
		// Disable the drag scroll view
		if (mDragScrollView != null)
			mDragScrollView.enabled = false;
		
		// Remember the touch
		mTouchID = UICamera.currentTouchID;
		
		// Remember the object's parent so it can be restored later
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		mGrid = NGUITools.FindInParents<UIGrid>(mParent);
		mTable = NGUITools.FindInParents<UITable>(mParent);

		// Re-parent the item
		if (UIDragDropRoot.root != null)
			mTrans.parent = UIDragDropRoot.root;

		// Only a fresh swipe records the origin; a swipe back keeps the earlier one.
		if (viewState == EViewState.NORMAL) {
			mPositionOnStartDrag = mTransMainPanel.localPosition;
		}

		mTimeOnStartDrag = Time.time;

		TweenPosition twP = mainPanel.GetComponent<TweenPosition>();
		if(twP != null && twP.enabled) {
			twP.enabled = false;
		}

		SpringPosition twSP = mainPanel.GetComponent<SpringPosition>();
		if(twSP != null && twSP.enabled) {
			twSP.enabled = false;
		}

		// Tells NGUI that the parent changed, since the row may have just been moved under
		// UIDragDropRoot.
		NGUITools.MarkParentAsChanged(gameObject);

		// Picks the drag direction: from NORMAL the panel may only move left, and from
		// REMOVE_CONFIRMATION only right.
		switch(viewState) {
		case EViewState.NORMAL:
			viewState = EViewState.SWIPING_TO_REMOVE;
			break;
		case EViewState.REMOVE_CONFIRMATION:
			viewState = EViewState.SWIPING_BACK;
			break;
		}
	}

	/// <summary>
	/// Only horizontal movement is applied. Moving the wrong way releases the drag at once. A swipe
	/// back is clamped at the origin and released there.
	/// </summary>
	protected virtual void OnDragDropMove (Vector3 delta)
	{
		delta.y = 0;
		switch(viewState)
		{
		case EViewState.SWIPING_TO_REMOVE:
			if(delta.x <= 0) {
				mTransMainPanel.localPosition += delta;
			} else {
				OnDragDropRelease(UICamera.hoveredObject);
			}
			break;
		case EViewState.SWIPING_BACK:
			if(delta.x >= 0) {
				mTransMainPanel.localPosition += delta;
				if(mTransMainPanel.localPosition.x > mPositionOnStartDrag.x) {
					mTransMainPanel.localPosition = mPositionOnStartDrag;
					OnDragDropRelease(UICamera.hoveredObject);
				}
			} else {
				OnDragDropRelease(UICamera.hoveredObject);
			}
			break;
		}
	}

	/// <summary>
	/// Frees the touch and turns list scrolling back on before deciding where the panel settles.
	/// </summary>
	protected virtual void OnDragDropRelease (GameObject surface)
	{
		mTouchID = int.MinValue;
		if (mDragScrollView != null)
			mDragScrollView.enabled = true;
		switch(viewState) {
		case EViewState.SWIPING_TO_REMOVE:
			FinishSwipeToRemove();
			break;
		case EViewState.SWIPING_BACK:
			FinishSwippingBack();
			break;
		}
		mIsDragging = false;
	}
	
	/// <summary>
	/// Speed is 2.5 collider widths per second. For example, a width of 400 and a distance of 300
	/// give 300/1000, which is 0.3 seconds. A distance of zero starts no tween.
	/// </summary>
	private void TweenToOrigin()
	{
		float distance = (mPositionOnStartDrag-mTransMainPanel.localPosition).magnitude;
		if(distance != 0.0f) {
			
			float modifSpeed = mCollider.size.x*2.5f;
			float durationSecs = distance / modifSpeed;

			GameObject go = mainPanel;
			
			// An existing tween is retargeted from the current position and restarted, not
			// replaced.
			TweenPosition tween = go.GetComponent<TweenPosition>();
			if(tween == null) {
				tween = TweenPosition.Begin(go, durationSecs, mPositionOnStartDrag);
				tween.method = UITweener.Method.Linear;
				tween.animationCurve = GetAnimationCurve(ECurveType.BOUNCE_OUT);
			} else {
				tween.from = mTransMainPanel.localPosition;
				tween.to = mPositionOnStartDrag;
				tween.duration = durationSecs;
				tween.method = UITweener.Method.Linear;
				tween.animationCurve = GetAnimationCurve(ECurveType.BOUNCE_OUT);
				tween.ResetToBeginning();
				tween.PlayForward();
			}
			
		}
	}

	/// <summary>
	/// The target is one full width left of the origin, and the speed is modifSpeed widths per
	/// second. For example, with a width of 400, x at -100 and the default of 3: target -400,
	/// distance 300, speed 1200, so 0.25 seconds.
	/// </summary>
	private void TweenOutOfScreen(float modifSpeed = 3.0f, EventDelegate.Callback onDone = null)
	{
		Vector3 posOutScreen = mPositionOnStartDrag;
		posOutScreen.x -= mCollider.size.x;

		float distance = (posOutScreen-mTransMainPanel.localPosition).magnitude;
		
		float modifSpeed2 = mCollider.size.x*modifSpeed;
		float durationSecs = distance / modifSpeed2;

		GameObject panel = viewState == EViewState.SHOWING_DETAILS ? detailsPanel : mainPanel;
		
		TweenPosition tween = panel.GetComponent<TweenPosition>();
		if(tween == null) {
			tween = TweenPosition.Begin(panel, durationSecs, posOutScreen);
			tween.method = UITweener.Method.Linear;
			tween.animationCurve = GetAnimationCurve(ECurveType.LINEAR);
		} else {
			tween.from = mTransMainPanel.localPosition;
			tween.to = posOutScreen;
			tween.duration = durationSecs;
			tween.method = UITweener.Method.Linear;
			tween.animationCurve = GetAnimationCurve(ECurveType.LINEAR);
			tween.ResetToBeginning();
			tween.PlayForward();
		}

		// onDone is added as a one-shot callback, so it runs on the next finish only and is then
		// removed.
		if(tween != null && onDone != null) {
			EventDelegate.Add(tween.onFinished, onDone,true);
		}
	}

	/// <summary>
	/// Out of screen means at least one full collider width left of the origin.
	/// </summary>
	private bool IsOutOfScreen()
	{
		bool isOutOfScreen = false;

		if(mTransMainPanel.localPosition.x <= mPositionOnStartDrag.x - mCollider.size.x) {
			isOutOfScreen = true;
		}

		return isOutOfScreen;
	}

	/// <summary>
	/// True only during the four half-flip states; SHOWING_DETAILS is at rest and does not count.
	/// </summary>
	public bool IsFlipping()
	{
		bool isFlipping = false;
		
		if(viewState == EViewState.FLIP_BACK_MAIN_PANEL ||
		   viewState == EViewState.FLIP_OVER_DETAILS_PANEL ||
		   viewState == EViewState.FLIP_BACK_DETAILS_PANEL ||
		   viewState == EViewState.FLIP_OVER_MAIN_PANEL
		   ) {
			isFlipping = true;	
		}

		return isFlipping;
	}

	/// <summary>
	/// Rests the panel 60% of a width left of the origin, with the BOUNCE_OUT curve and a speed of
	/// 2.5 widths per second.
	/// </summary>
	private void TweenToRemoveConfirmation()
	{
		Vector3 toPos = mPositionOnStartDrag;
		toPos.x -=  mCollider.size.x*0.6f;
		float distance = (toPos-mTransMainPanel.localPosition).magnitude;
		if(distance != 0.0f) {
			
			float modifSpeed = mCollider.size.x*2.5f;
			float durationSecs = distance / modifSpeed;

			TweenPosition tween = mainPanel.GetComponent<TweenPosition>();
			if(tween == null) {
				tween = TweenPosition.Begin(mainPanel, durationSecs, toPos);
				tween.method = UITweener.Method.Linear;
				tween.animationCurve = GetAnimationCurve(ECurveType.BOUNCE_OUT);
			} else {
				tween.from = mTransMainPanel.localPosition;
				tween.to = toPos;
				tween.duration = durationSecs;
				tween.method = UITweener.Method.Linear;
				tween.animationCurve = GetAnimationCurve(ECurveType.BOUNCE_OUT);
				tween.ResetToBeginning();
				tween.PlayForward();
			}
		}
		
	}
	
	/// <summary>
	/// Average speed since the drag started, in local units per second. For example, 300 units in
	/// 0.2 seconds is 1500, above 1100, so the row goes toward confirmation; 300 units in 0.5
	/// seconds is 600, so it snaps back.
	/// </summary>
	private void FinishSwipeToRemove()
	{
		float distance = (mPositionOnStartDrag-mTransMainPanel.localPosition).magnitude;
		float deltaTime = Time.time-mTimeOnStartDrag;
		
		float speed = distance/deltaTime;
		
		if(speed > 1100.0f) {
			viewState = EViewState.TO_REMOVE_CONFIRMATION_TWEEN;
		} else {
			viewState = EViewState.TO_NORMAL_TWEEN;
		}
	}

	private void FinishSwippingBack()
	{
		viewState = EViewState.TO_NORMAL_TWEEN;
	}
	
	/// <summary>
	/// Needs details text to have been set. From NORMAL it sends the mission id and flips to the
	/// details; from SHOWING_DETAILS it sends -1 and flips back. In any other state a tap only
	/// plays the click sound.
	/// </summary>
	public void OnTap()
	{
		if(detailsPanel != null && detailsEnabled) {

			InstanceManager.AudioManager.PlayClip("sfx/Click_A", 1f);

			switch(viewState)
			{
			case EViewState.NORMAL:
			{
				MissionInLogClicked evt = GetMissionClickedEvent();
				evt.id = missionId;
				EventManager.Instance.DispatchEvent(evt);
				viewState = EViewState.FLIP_BACK_MAIN_PANEL;
			}
				break;
			case EViewState.SHOWING_DETAILS:
			{
				MissionInLogClicked evt = GetMissionClickedEvent();
				evt.id = -1;
				EventManager.Instance.DispatchEvent(evt);
				viewState = EViewState.FLIP_BACK_DETAILS_PANEL;
			}
				break;
			}
		}
	}
}
