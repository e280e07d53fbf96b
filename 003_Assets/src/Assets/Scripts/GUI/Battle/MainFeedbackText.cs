using UnityEngine;

/// <summary>
/// Main feedback text (for alerts for example)
/// </summary>
public class MainFeedbackText : MonoBehaviour {
	
	
	/// ATTRIBUTES
	//-----------------------------------------------------
	private float duration = 1;
	
	public UILabel messageLabel;
	public GameObject itemRoot;
	private GameObject item;
	private bool ownsItem;
	
	private TweenScale tweenScale;
	private TweenAlpha tweenAlpha;
	
	private UIWidget widget;
	private Color originalColor;
	private EventDelegate.Callback onEffectDone;
	
	private Transform thisTransform;
	private Vector3 originalLocalPosition;
	private Camera thisCamera;

	/// <summary>
    /// Indicates whether the finish animation.
    /// </summary>
    private bool hasFinishedAnimation = true;
	
	
	/// METHODS
	//-----------------------------------------------------
    void Awake() {
		if (messageLabel != null) {
			originalColor = messageLabel.color;
		}
		widget = GetComponent<UIWidget>();
		thisTransform = transform;
		// Captured once. Enter restores it because placing an item shifts this transform.
		originalLocalPosition = thisTransform.localPosition;
    }
	
	/// <summary>
	/// Raises the destroy event. Destroy necessary tweens
	/// </summary>
    private void OnDestroy() {
        messageLabel = null;
        itemRoot = null;
		tweenScale = null;
		tweenAlpha = null;
		thisTransform = null;
		thisCamera = null;
        ClearItem();
    }

	/// <summary>
    /// Set the SString value of this text in order to show its content
    /// </summary>
    /// <param name="_value">SString to place as content.</param>
	public void SetSString(SSString _value) {
        if (messageLabel != null) {
			messageLabel.ssString = _value;
        }
    }

    /// <summary>
    /// Get the tid from UILabel
    /// </summary>
    /// <returns>The tid.</returns>
    public string GetTid() {
        return messageLabel != null ? messageLabel.Tid : null;
    }
	
	/// <summary>
	/// Resets the text state
	/// </summary>
    public void Reset() {
        // The flag is set before the callback so RelocateTexts sees this text as finished and
        // drops it from the stack. The callback is cleared after one call, so a later Reset does
        // not fire it again.
        hasFinishedAnimation = true;
		if (tweenScale != null) {
			tweenScale.tweenFactor = 0;
			tweenScale.enabled = false;
		}
		if (tweenAlpha != null) {
			tweenAlpha.tweenFactor = 0;
			tweenAlpha.enabled = false;
		}
		ClearItem();
        if (widget != null) {
            widget.alpha = 1;
        }
        if (onEffectDone != null) {
			onEffectDone();
            onEffectDone = null;
        }
        // Hidden here; the controller reactivates it before the next Enter.
        NGUITools.SetActiveSelf(this.gameObject, false);
    }
	
	/// <summary>
    /// Set the SString value of this text in order to show its content
    /// </summary>
    /// <param name="_value">SString to place as content.</param>
	/// <param name="_item">GameObject to place at the right side as an item</param>
    /// <param name="_ownsItem">Boolean Does this text owns the item (need to destroy it latter)</param>
    /// <param name="_onEffectDone">Callback to notify finalization.</param>
	/// <param name="_duration">Float indicating how much will this text be showing</param>
	public void Enter(SSString _value, GameObject _item, bool _ownsItem, EventDelegate.Callback _onEffectDone, float _duration){
		// Marks the text busy so the pool will not hand it out again until Reset.
		hasFinishedAnimation = false;
        duration = _duration;
        onEffectDone = _onEffectDone;
		
		if (messageLabel != null) {
			messageLabel.ssString = _value;
			// Refreshes the label so its width is current when the item offset is computed below.
			messageLabel.UpdateNGUIText();
			messageLabel.color = originalColor;
		}
		
		thisTransform.localPosition = originalLocalPosition;
		
		
		if (itemRoot != null) {
			// Releases any previous item first: an owned one is destroyed, a borrowed one is
			// hidden and unparented.
			ClearItem ();
			
			item = _item;
			ownsItem = _ownsItem;
			if (item != null) {
				NGUITools.SetActiveSelf (item, true);
				Transform itemTransform = _item.transform;
				itemTransform.parent = itemRoot.transform;
				itemTransform.localScale = Vector3.one;				
				Vector3 itemLocalPosition = originalLocalPosition;
				
				if (thisCamera == null) {
					thisCamera = this.gameObject.GetComponentInParent<Camera> ();
				}
				
				if (thisCamera != null) {
					// We need to relocate the label depending on it's content. The text will stay at the center of the screen
					Bounds myBound = NGUIMath.CalculateAbsoluteWidgetBounds (itemTransform);
					Vector3 worldPos1 = myBound.center;
					Vector3 screenPos1 = thisCamera.WorldToScreenPoint (worldPos1);
					
					Vector3 worldPos2 = worldPos1 + myBound.size;
					Vector3 screenPos2 = thisCamera.WorldToScreenPoint (worldPos2);
					
					float xFactor = screenPos2.x - screenPos1.x;
					
					// The item sits half the label width plus half xFactor from the label centre.
					// The whole text moves by half xFactor, which also cancels itemRoot's own x
					// offset.
					itemLocalPosition = new Vector3 (-messageLabel.width / 2f - xFactor / 2, 0, 0);
					
					thisTransform.localPosition += new Vector3(-itemRoot.transform.localPosition.x + xFactor / 2, 0, 0);
					
				} 
				itemTransform.localPosition = itemLocalPosition;
					
				// Reparented widgets must be told of the change so they re-attach to their new
				// panel.
				UIWidget[] widgetRefresh = item.GetComponentsInChildren<UIWidget>(true);
				if (widgetRefresh != null) {
					for (int i = 0, n = widgetRefresh.Length; i < n; ++i) {
						widgetRefresh[i].ParentHasChanged();
					}
				}
					
			}
		}		
        // Fetched once, and OnEnterDone is registered only on that first call so it is not added
        // again on every Enter.
        if (tweenScale == null) {
			tweenScale = GetComponent<TweenScale>();
            tweenScale.AddOnFinished(OnEnterDone);
        }
        if (tweenScale != null) {
			// The scale-in takes a quarter of the duration. OnEnterDone then fades out over the
			// other three quarters after a fixed 1.5 s hold. With 3 s this gives 0.75 s in, 1.5 s
			// hold and 2.25 s fade, 4.5 s in all.
			tweenScale.duration = _duration/4;
            tweenScale.tweenFactor = 0;
            tweenScale.PlayForward();
        }
    }

	/// <summary>
    /// Raises the effect animation done event (in charge of the exit)
    /// </summary>
    private void OnEnterDone() {
        if (tweenScale != null) {
			tweenScale.enabled = false;
			Exit(3*duration/4, 1.5f);
        }
    }
	
	/// <summary>
	/// Exit the text performing an alpha tween
	/// </summary>
	/// <param name="_duration">float indicating how much time this tween will last</param>
	/// <param name="_delay">float indicating how much time before this tween should start</param>
	private void Exit(float _duration, float _delay = 0){
		if (tweenScale.enabled) {
			tweenScale.enabled = false;
		}
		if (tweenAlpha == null) {
			tweenAlpha = GetComponent<TweenAlpha>();
			// Registered once, the same way as the scale tween.
			tweenAlpha.AddOnFinished(OnExitDone);
		}
		if (tweenAlpha != null) {
            tweenAlpha.delay = _delay;
            tweenAlpha.tweenFactor = 0;
            tweenAlpha.duration = _duration;
			tweenAlpha.PlayForward();
        }
	}

	/// <summary>
    /// Raises the effect animation done event.
    /// </summary>
    private void OnExitDone() {
        // Reset notifies the controller through onEffectDone.
        Reset();
    }
	
	
	/// <summary>
	/// Clears the item associated to this text
	/// </summary>
	private void ClearItem(){
		// Owned items are destroyed. Others are only hidden and detached so their owner can reuse
		// them.
		if (item != null) {
			if (ownsItem) {
				Destroy (item);
			} else {
				NGUITools.SetActiveSelf (item, false);
				item.transform.parent = null;
			}
			item = null;
		}
	}
	
	/// <summary>
	/// Gets the has finished animation.
	/// </summary>
    public bool HasFinishedAnimation {
        get { 
            return hasFinishedAnimation; 
        }
    }
}
