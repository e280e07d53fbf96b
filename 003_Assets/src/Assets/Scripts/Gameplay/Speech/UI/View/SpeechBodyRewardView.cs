/*
 * Presents a mission reward: soft currency, else premium currency, else the first room item in the
 * transaction's inventory, plus a button label and optional chapter progress. Setup fills the
 * widgets and resets rewardGiven. IsReadyToProcessTap holds taps back until the view has Entered
 * and the currency scale tween has finished; without a currency reward it does not wait. The first
 * tap dispatches a SpeechClickOnOption with id 0 and, for currency, starts particles whose finish
 * callback destroys them and dispatches SpeechAdvanceStep. Reaching Entered plays the chapter
 * progression animation when chapter info is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeechBodyRewardView : SpeechBodyView {
	//------------------------------------------------------------------------------------------//
	// MEMBER DATA																				//
	//------------------------------------------------------------------------------------------//
    private static SpeechClickOnOption clickOnOptionEvent;

    public GameObject currencyRoot;
    public UILabel currencyLabel;
    public UISprite currencyIcon;
    public GameObject roomButtonPrefab;
    public GameObject roomRoot;
    public GameObject buttonRoot;
    public UILabel buttonLabel;
    public ChapterInfoView chapterInfoView;
	
	//Rewards
	private string rewardType;
	private long rewardAmount;
	
	private	bool rewardGiven;

	private bool gpcStarted;
	private CurrencyParticlesController gpc;
	
	private bool finishedScale;

	private Transaction currentTransaction;

    private bool showChapterInfo;

	//------------------------------------------------------------------------------------------//
	// GENERIC METHODS																			//
	//------------------------------------------------------------------------------------------//
    protected override void ExtendedOnDestroy() {
        currencyRoot = null;
        currencyLabel = null;
        currencyIcon = null;
        roomButtonPrefab = null;
        roomRoot = null;
        buttonRoot = null;
        buttonLabel = null;
        chapterInfoView = null;

        gpc = null;
        currentTransaction = null;
    }

    /// <summary>
    /// Example: a transaction with final soft currency 0 and premium currency 50 sets rewardType to
    /// "pc" and rewardAmount to 50, and shows the PC sprite with label 50. A transaction with
    /// neither currency clears rewardType and falls through to the room item.
    /// </summary>
    public virtual void Setup(Transaction _transaction, string _buttonLabelTid, bool _showChapterInfo) {
		// Rewards
		long rewardQuantity = 0;
		string rewardIcon = string.Empty;
		bool isCurrency = true;

        currentTransaction = _transaction;
        showChapterInfo = _showChapterInfo;

		if (_transaction != null)
		{		
			// Check if there's some softcurrency
			if(_transaction.GetFinalSoftCurrency() != 0) {
				rewardQuantity = _transaction.GetFinalSoftCurrency();
				rewardIcon = InstanceManager.ResourcesCatalog.GetRewardSCSpriteName();

				rewardType = "sc";
				rewardAmount = rewardQuantity;
			} else if(_transaction.GetFinalPremiumCurrency() != 0) {// Check if there's some hardcurrency
				rewardQuantity = _transaction.GetFinalPremiumCurrency();
				rewardIcon = InstanceManager.ResourcesCatalog.GetRewardPCSpriteName();

				rewardType = "pc";
				rewardAmount = rewardQuantity;
			} else {
				rewardType = null;
				
				// Check if there's some items
				isCurrency = false;
				if(roomRoot != null && roomButtonPrefab != null) {
					InventoryData inventoryData = _transaction.inventoryData;
					if (inventoryData != null){
						Dictionary<string, long> roomsItems = inventoryData.GetItems(InventoryData.EItemType.ROOM);
						if(roomsItems != null) {
							string itemName = null;
							int itemQuantity = 0;
							// The loop breaks on its first entry, so only one room is shown even
							// when the inventory holds several.
							foreach(KeyValuePair<string, long> item in roomsItems) {
								itemName = item.Key;
								itemQuantity = (int)item.Value;

								break;
							}

							if(itemName != null) {
								RoomData roomData = RoomData.CreateRoomData(itemName);
								if(roomData != null) {
									GameObject roomButtonGO = NGUITools.AddChild(roomRoot, roomButtonPrefab);
									RoomButton roomButton = roomButtonGO.GetComponent<RoomButton>();
									roomButton.SetRoomData(roomData);
									roomButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
									roomButton.SetMode(RoomButton.EButtonMode.PLUNDER_REWARD);
									roomButton.SetNameQuantity(itemQuantity);
								}
							}
						}
					}
				}
			}
		}

		if(isCurrency) {
			if(currencyLabel != null) {
				currencyLabel.text = string.Empty + rewardQuantity;
			}

			if(currencyIcon != null) {
				currencyIcon.spriteName = rewardIcon;
				currencyIcon.MakePixelPerfect();
			}

			// finishedScale is only set by this tween's finished callback. Without a TweenScale,
			// nothing in Setup sets it on the currency path.
			TweenScale tween = currencyRoot.GetComponent<TweenScale>();
			if(tween != null) {
				tween.AddOnFinished(OnFinishScale);
			}
		} else {
			if(currencyRoot != null) {
                NGUITools.SetActive(currencyRoot, false);
			}
		    // Item rewards have no tween to wait for, so taps are ready as soon as the view has
		    // Entered.
		    finishedScale = true;
        }

		if(buttonLabel != null) {
			// The button root is shown only when a button label exists.
			buttonLabel.Tid = _buttonLabelTid;
			
            if(buttonRoot != null) {
                NGUITools.SetActiveSelf(buttonRoot, true);
            }
        }

        if(chapterInfoView != null) {
            NGUITools.SetActiveSelf(chapterInfoView.gameObject, _showChapterInfo);
            if(_showChapterInfo) {
                chapterInfoView.SetupCurrentMainMission();
            }
        }

        // Reset
        rewardGiven = false;
    }
	
	private void OnFinishScale(){
		finishedScale = true;
	}
	
	//------------------------------------------------------------------------------------------//
	// INPUT																					//
	//------------------------------------------------------------------------------------------//
	protected override bool IsReadyToProcessTap() {
		// Combined with finishedScale, this blocks taps while the reward is still scaling in.
		return state == EState.Entered && finishedScale;
	}
	
    protected override void ExtendedOnTap() {
		// The dispatch uses this class's own static event, whose optionsContainer is never set. It
		// therefore stays null, and options set views, which compare it with their own GameObject,
		// do not exit on it.
		if(rewardGiven == false){
			rewardGiven = true;

            if(clickOnOptionEvent == null) {
                clickOnOptionEvent = new SpeechClickOnOption();
            }

            clickOnOptionEvent.optionId = 0;
            EventManager.Instance.DispatchEvent(clickOnOptionEvent);
		}

		// First currency tap: hide the button, launch particles from the label and keep taps
		// allowed. A later tap, or any tap on an item reward, goes to OnFinishAnimation, which
		// stops any running particles early and advances the speech.
		if(rewardType != null && gpcStarted == false){
			if(buttonRoot != null) {
				NGUITools.SetActiveSelf(buttonRoot, false);
			}
			
			Vector3 originVector = currencyLabel.transform.position;
			
			// Whether the transaction has already been performed is passed through to the particle
			// playback.
			gpc = UISceneController.Instance.PlayCurrencies(rewardType, rewardAmount, originVector, currentTransaction.HasBeenPerformed());
			
			if(gpc != null){
				gpc.onFinishPartcilesAnimation = OnFinishAnimation;
			}
			
			gpcStarted = true;

			tapIsAllowed = true;
        }else{
			OnFinishAnimation();
		}

        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.SpeechGetRewardClicked, null, TutorialFunnel.EChapter.None);
    }
	
	/// <summary>
	/// Called either by the particle callback or directly from a tap. Clearing the callback before
	/// destroying the particles stops the controller from calling back again.
	/// </summary>
	private void OnFinishAnimation(){
		if(gpc != null){
			gpc.DestroyParticles();
			gpc.onFinishPartcilesAnimation = null;
            Destroy(gpc.gameObject);
        }
		EventManager.Instance.DispatchEvent(EventManager.EventName.SpeechAdvanceStep);
	}
		
	//------------------------------------------------------------------------------------------//
	// STATES																					//
	//------------------------------------------------------------------------------------------//
	override protected void OnEnterState(EState _oldState, EState _newState) {
		base.OnEnterState(_oldState, _newState);

		switch(_newState) {
			case EState.Entered: {
                if(NeedsToPlayShowChapterInfoAnimation()) {
                    PlayShowChapterInfoAnimation();
                }
            } break;
		}
	}

	//------------------------------------------------------------------------//
	// INTERNAL METHODS														  //
	//------------------------------------------------------------------------//	
    /// <summary>
    /// Does the circumstances to play the progression animation meet?
    /// Checks member showChapterInfo and whether chapterInfoView is null or not.
    /// </summary>
    private bool NeedsToPlayShowChapterInfoAnimation() {
        return showChapterInfo && chapterInfoView != null;
    }

    /// <summary>
    /// Plays the chapter progression animation.
    /// </summary>
    private void PlayShowChapterInfoAnimation() {
        if(chapterInfoView != null) {
            // Check the number of objectives done
            MissionData missionData = InstanceManager.MyUserData.missionData;
            if(missionData != null) {
                // false gives the missions done and true gives the chapter total; both go to the
                // progression animation in that order.
                int missionsDone = missionData.GetProgressInCurrentChapter(false);
                int totalMissions = missionData.GetProgressInCurrentChapter(true);
                chapterInfoView.PlayProgressionAnimation(missionsDone, totalMissions, 0.6f);
            }
        }
    }
}
