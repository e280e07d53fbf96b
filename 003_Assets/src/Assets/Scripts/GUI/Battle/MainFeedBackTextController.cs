using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Used to show Main feedback texts (alert damage, alert pbreak: special alerts for example)
/// </summary>
public class MainFeedBackTextController : MonoBehaviour {

	/// CONSTANTS
	//-----------------------------------------------------
	const float MAIN_FEEDBACK_TEXT_TIME = 3; 		// seconds
	/// <summary>
	/// At most this many texts stay on screen; adding one more destroys the oldest.
	/// </summary>
	const int MAX_TEXTS = 7;
	
	
	/// ATTRIBUTES
	//-----------------------------------------------------
	private List<MainFeedbackText> mainFeedBackTextlist;
	private List<MainFeedbackText> activeTexts;
	
	
	/// METHODS
	//-----------------------------------------------------
	/// <summary>
	/// Show the Main feedback texts (alert damage, alert pbreak: special alerts for example). Item and duration are optional parameters. The item is a GameObject that will be placed to the right of the text.
    /// </summary>
	/// <param name="_value">SString Message</param>
	/// <param name="item">optional parameter GameObject to place to the right of the text</param>
    /// <param name="_ownsItem">optional parameter BOOLEAN to indicate if it's the text who manages the created item. Default value: false</param>
	/// <param name="_duration">optional parameter int Duration time. Default value: 3</param>
	public void ShowMainFeedBackText(SSString _value, GameObject item = null, bool _ownsItem = false, float _duration = MAIN_FEEDBACK_TEXT_TIME) {
		// Null when no pooled text is free and the prefab cannot be loaded; then nothing is shown.
		MainFeedbackText feedBackText = GetMainFeedBackText();
		if (feedBackText != null) {
			NGUITools.SetActiveSelf (feedBackText.gameObject, true);
			// RelocateTexts is passed as the finish callback, so the stack closes up whenever a
			// text ends or is reset.
			feedBackText.Enter(_value, item, _ownsItem, RelocateTexts,_duration);
			if (activeTexts == null) {
				activeTexts = new List<MainFeedbackText> ();
			}
			activeTexts.Add (feedBackText);
			// The oldest text is removed from the pool before it is destroyed, so the pool never
			// hands out a destroyed object.
			if (activeTexts.Count > MAX_TEXTS) {
				mainFeedBackTextlist.Remove (activeTexts[0]);
				Destroy (activeTexts[0].gameObject);
				activeTexts.RemoveAt (0);
			}
			RelocateTexts ();
		}
    }
	
	/// <summary>
    /// Resets all texts and their state
    /// </summary>
    public void ResetMainFeedbackTexts() {
        if (mainFeedBackTextlist != null) {
            // Each Reset fires its text's callback, which runs RelocateTexts on the active list
            // before that list is cleared below.
            for (int i = 0, listCount = mainFeedBackTextlist.Count; i < listCount; ++i) {
                if (mainFeedBackTextlist[i] != null) {
                    mainFeedBackTextlist[i].Reset();
                }
            }
        }
		if (activeTexts != null) {
			activeTexts.Clear ();
		}
    }

	/// <summary>
	/// Resets every active text whose label tid equals _tid. Reset fires RelocateTexts, which
	/// removes that text from activeTexts, so the same index is checked again. If the callback had
	/// already run, nothing is removed and i moves on.
	/// </summary>
	public void ClearMainFeedbackTexts(string _tid){
		if (activeTexts != null) {
			int i = 0, listCount = activeTexts.Count;
			while(i < listCount){
				if( activeTexts[i].GetTid() == _tid){
					activeTexts[i].Reset();
					if(activeTexts.Count < listCount){
						listCount = activeTexts.Count;
					}else{
						++i;
					}
				} else {
					++i;
				}
			}
		}
	}
	
	
	/// <summary>
    /// Returns a Clone of prefab MainFeedBackText
    /// </summary>
    private MainFeedbackText CreateMainFeedBackText() {
        GameObject tPref = Resources.Load("Prefabs/UI/Battle/MainFeedBackText") as GameObject;
        if (tPref != null) {
            GameObject clone = NGUITools.AddChild(this.gameObject, tPref);
            return clone.GetComponentInChildren<MainFeedbackText>();
        }
        return null;
    }

	/// <summary>
    /// Returns a MainFeedBackText from the pool if exists (list) or CreateMainFeedBackText
    /// </summary>
    private MainFeedbackText GetMainFeedBackText() {
        if (mainFeedBackTextlist == null) {
            mainFeedBackTextlist = new List<MainFeedbackText>();
        }
        MainFeedbackText tFeedBackText = null;
        // Picks the last finished entry. New clones start out finished, so unused ones can be
        // reused.
        foreach (MainFeedbackText item in mainFeedBackTextlist) {
            if (item.HasFinishedAnimation) {
                tFeedBackText = item;
            }
        }
        if (tFeedBackText == null) {
            tFeedBackText = CreateMainFeedBackText();
            mainFeedBackTextlist.Add(tFeedBackText);
        }
        return tFeedBackText;
    }
	
	/// <summary>
	/// Stacks the active texts top-down, centred on y = 0. Heights 40, 20 and 30 give a total of
	/// 90, so the texts sit at y = 45, 5 and -15.
	/// </summary>
	private void RelocateTexts(){
		// We need to reallocate the circumstancial texts taking into account the texts with finished animation
		foreach (MainFeedbackText item in mainFeedBackTextlist) {
			if (item.HasFinishedAnimation) {
				activeTexts.Remove (item);
			}
		}
		if (activeTexts.Count > 0) {
			float totalSize = 0;
			// first Sum all sizes to know the total size and set the Centered initial position to start placing
			foreach (MainFeedbackText item in activeTexts) {
				Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(item.transform);
				totalSize += bounds.size.y;
			}
			float halfTotalSize = (totalSize / 2);
			Vector3 position = Vector3.up * halfTotalSize;
			foreach (MainFeedbackText item in activeTexts) {
				item.transform.localPosition = position;
				Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(item.transform);
				position.y -= bounds.size.y;
			}
		}
	}
	
	/// <summary>
	/// OnDestroy this instance. Destroy the feedback texts list
	/// </summary>
    private void OnDestroy () {
        // Reset runs first so owned items are destroyed and callbacks fire while the lists still
        // exist.
        ResetMainFeedbackTexts();
		activeTexts = null;
        mainFeedBackTextlist = null;
    }
}
