/*
 * Shows speech options as a vertical grid inside a resizable background and closes itself when one
 * of its own rows is picked. Setup stores the options, the outcome display and the back behaviour,
 * and ExtendedEnter then builds the grid, so Setup must come first. A SpeechClickOnOption whose
 * container is this GameObject starts Exit. Going from Exiting to Exited dispatches
 * SpeechAdvanceStep. A tap or back press can pick a row automatically when there is only one, or,
 * with SelectNo, the row whose answer is No.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpeechBodyOptionsSetView : SpeechBodyView, EventListener {
	//------------------------------------------------------------------------//
	// MEMBERS AND PROPERTIES					                              //
	//------------------------------------------------------------------------//
	public GameObject optionViewPrefab;
    public GameObject outcomeRoot;
    public UILabel outcomeLabel;

    List<SpeechOption> m_options;
	List<SpeechBodyOptionView> m_optionViews;
    SpeechBodyOptionsSet.EBackBehaviour m_backBehaviour = SpeechBodyOptionsSet.EBackBehaviour.Default;
    
	//------------------------------------------------------------------------//
	// GENERIC METHODS						                                  //
	//------------------------------------------------------------------------//
	override protected void ExtendedStart() {
		// A missing prefab is only logged; the listener is still registered.
		if(optionViewPrefab == null) {
			Debug.LogError("Please drag a prefab for the option view.");
		}
		// Registered here and removed again in ExtendedOnDestroy.
		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechClickOnOption, this);
    }

    override protected void ExtendedOnDestroy() {
		// the manager gets destroyed before
		if(EventManager.Instance != null){
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechClickOnOption, this);
		}
    }

    override protected void OnEnterState(EState _oldState, EState _newState) {
		base.OnEnterState(_oldState, _newState);

		switch(_newState) {
			case EState.Exited: {
				// The speech advances only when Exited follows Exiting, so reaching Exited any
				// other way does not move on.
				if(_oldState == EState.Exiting) {
					EventManager.Instance.DispatchEvent(EventManager.EventName.SpeechAdvanceStep);
				}
			} break;	
		}
	}
	
	//------------------------------------------------------------------------//
	// INTERFACE METHODS					                                  //
	//------------------------------------------------------------------------//

    public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev) {
		switch(_type) {
            case EventManager.EventName.SpeechClickOnOption: {
                SpeechClickOnOption speechEvent = _ev as SpeechClickOnOption;

                if(speechEvent != null) {
					//we check against this gameObject, this is important because the speech body could have multiple option views
					if(speechEvent.optionsContainer == this.gameObject){
						// Exit runs as a coroutine; its arrival at Exited then advances the speech
						// through OnEnterState.
						StartCoroutine(Exit());
					}
                }
            } break;
		}
	}
	
	//------------------------------------------------------------------------//
	// OTHER METHODS							                              //
	//------------------------------------------------------------------------//
    override protected void ExtendedClear() {
		ClearGrid();
        m_options = null;
	}

    public void Setup(List<SpeechOption> _options, Transaction _rewardTransaction, SpeechBodyOptionsSet.EBackBehaviour _backBehaviour) {
        m_options = _options;
        SetOutcomeTransaction(_rewardTransaction);
        m_backBehaviour = _backBehaviour;
	}
	
	protected override void ExtendedEnter() {
		if(m_options == null){
			Debug.Log("Please, call Setup(options) before calling Enter().");
		}else {
			SetupGrid(m_options);
		}
	}
	
	/// <summary>
	/// Each child is detached before Destroy because Unity destroys objects only at the end of the
	/// frame. Without detaching, childCount would not drop and the loop would never end.
	/// </summary>
	private void ClearGrid() {
		Transform containerTransform = container;
		while(containerTransform.childCount > 0) {
			Transform child = containerTransform.GetChild(0);
			child.parent = null;
			Destroy(child.gameObject);
		}
		
		if(m_optionViews != null){
			m_optionViews.Clear();
		}
	}
	
    /// <summary>
    /// Sizes the background to the number of options and stacks one row per option downwards from
    /// the top. Example with 3 options: numSpaces is 8, padding is 96/5 = 19, and the requested
    /// height is 288 + 152 + 85 = 525. If the sprite keeps 525, the padding becomes (525 - 288) / 8
    /// = 29 and roundedPadding becomes 9. The rows then sit at y = -48, -153 and -258.
    /// </summary>
    private void SetupGrid(List<SpeechOption> _options) {
		if(background == null || _options == null){
			return;
		}

		ClearGrid();

		if(m_optionViews == null){
			m_optionViews = new List<SpeechBodyOptionView>();
		}

		int numOptions = _options.Count;
		int rows = numOptions;
        GameObject gridWidget = container.gameObject;

        // Option height
        int optionHeight = 96;

        // Padding
        int numSpaces = 3 * 2 + numOptions - 1; // 3 spaces at top + 3 spaces at bottom + the spaces between options
		int verticalOptionPadding = optionHeight / 5;
		int backgroundPadding = 85;
        int backgroundHeight = rows * optionHeight + verticalOptionPadding * numSpaces + backgroundPadding;
        
        // Setup the background
        UISprite baseSprite = background.GetBaseSprite();
        // The base sprite's height is read back afterwards because the height actually applied can
        // differ from the one requested.
        background.SetHeight(backgroundHeight); // This uses the NGUI's rule for autoresizing
        
        // Fix the paddings according to the final size
        int screenDifference = baseSprite.height - rows * optionHeight;
        // Integer division, so any remainder is dropped.
        verticalOptionPadding = screenDifference / numSpaces;
		int roundedPadding = verticalOptionPadding / 3; // We don't want it to go too close to the top

        // Create the options
        GameObject child;
		SpeechBodyOptionView optionView;
        int iOption;
        Transform childTransform;
		Vector3 childLocalPosition = Vector3.zero;
        float childY = 0;

        for(iOption = 0; iOption < numOptions; iOption++)
        {
            child = NGUITools.AddChild(gridWidget, optionViewPrefab);
            optionView = child.GetComponent<SpeechBodyOptionView>();
            m_optionViews.Add(optionView);
            // The row index becomes its optionId, so ids match positions in m_options and
            // m_optionViews.
            optionView.Setup(iOption, _options[iOption], this.gameObject);
			// Puts every row one depth above the background's base sprite.
			optionView.SetDepth(baseSprite.depth + 1);
            childTransform = child.transform;
			childLocalPosition.x = 0f;
            // childY marks the top of the row; subtracting half the height centres the row below
            // it.
            childLocalPosition.y = (childY - optionHeight / 2);
            childLocalPosition.z = 0f;
            childTransform.localPosition = childLocalPosition;

            childY -= (optionHeight + roundedPadding);
        }
	}
	
	private void SetOutcomeTransaction(Transaction _value) {
        if(outcomeRoot != null) {
            // The outcome root is visible only when a transaction is given, and its label shows
            // the transaction's original soft currency.
            NGUITools.SetActiveSelf(outcomeRoot, _value != null);
        }

        if(_value != null && outcomeLabel != null) {
            outcomeLabel.SetText(string.Empty + _value.GetOriginalSoftCurrency());
        }
	}

    protected override void ExtendedOnTap() {
        // With exactly one row a tap picks it. Otherwise tapIsAllowed is set so taps stay allowed.
        if(m_optionViews != null && m_optionViews.Count == 1) {
            m_optionViews[0].OnSelect();
        } else {
            tapIsAllowed = true;
        }
    }

    protected override void ExtendedOnBack() {
        PerformBackBehaviour(m_backBehaviour);
    }

    private void PerformBackBehaviour(SpeechBodyOptionsSet.EBackBehaviour _value) {
        switch(_value) {
            case SpeechBodyOptionsSet.EBackBehaviour.Default: {
                if(m_optionViews != null) {
                    // index starts at -1 and only a single row sets it. With more rows the
                    // action-needed popup appears instead. Nothing happens when no rows exist.
                    int index = -1;

                    if(index == -1 && m_optionViews.Count == 1) {
                        index = 0;
                    }

                    if(index >= 0 && index < m_optionViews.Count) {
                        m_optionViews[index].OnSelect();
                    } else {
                        InstanceManager.PopupFactory.ShowActionNeededPopup();
                        tapIsAllowed = true;
                    }
                }
            } break;

            case SpeechBodyOptionsSet.EBackBehaviour.SelectNo: {
                // The index comes from m_options but is used on m_optionViews, which relies on
                // SetupGrid having built the views in the same order. With no No answer this falls
                // back to Default.
                int index = GetOptionIdWithAnswer(SpeechTask.EAnswer.No);

                if(index >= 0 && index < m_optionViews.Count) {
                    m_optionViews[index].OnSelect();
                } else {
                    PerformBackBehaviour(SpeechBodyOptionsSet.EBackBehaviour.Default);
                }
            } break;
        }
    }

    /// <summary>
    /// Returns the first option whose Answer matches, or -1 when there is none or when options are
    /// null.
    /// </summary>
    private int GetOptionIdWithAnswer(SpeechTask.EAnswer _answer) {
        int r_index = -1;
        
        if(m_options != null) {
            int i = 0, iLen = m_options.Count;
            for(i = 0; i < iLen; i++) {
                if(m_options[i].Answer == _answer) {
                    r_index = i;
                    break;
                }
            }
        }

        return r_index;
    }
}
