/*
 * Runs the rewarded-ad flow for one ad zone and keeps a static registry of every live controller.
 * Setup binds a zone and two callbacks; the owner must call Update each frame, which recomputes
 * availability and handles results. OnAdClicked locks the UI and asks AdsManager to play. The ad
 * callback only records the outcome, and the next Update unlocks the UI, notifies the owner and,
 * on failure, shows an alert first. The static Manager_ methods find the first registered
 * controller mid-ad and can cancel its ad.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdFlowController {
    private const string LOG_TAG = "[AdFlow] ";
    // Iteration management stuff
    static List<AdFlowController> adFlowControllers; // Pool of controllers in the game.

    /// <summary>
    /// Set by the ad callback and handled on the next Update, which moves the UI and callback work
    /// onto the game loop.
    /// </summary>
    private enum EAdWatchedState {
        None,
	    Playing,    // Still playing the ad - Waiting for the callback
	    Success,    // Success on the callback, but the feedback must be processed in Update loop
	    Failure,    // Failure on the callback, but the feedback must be processed in Update loop
        ClosedByUser
    };
    //--
    //--
    public delegate void OnAdAvailabilityChangedDelegate(bool _isAvailable);
    public delegate void OnAdWatchedDelegate(bool _isAvailable);
    //--
    //--
    private OnAdWatchedDelegate onAdWatchedCallback = null;
    private OnAdAvailabilityChangedDelegate onAdAvailabilityChangedCallback = null;
    //--
    //--
    // Constructor and Destructor
    public AdFlowController() {        
        // Every instance joins the static list here and leaves it only through Destroy.
        Manager_Register(this);
        Clear();
    }

    public AdsManager.EZone AdZoneId { get; set; }
    private bool IsAdEnabled { get; set; }
    /// <summary>
    /// Counts false-to-true availability changes since the last Clear; only the first reports the
    /// zone as offered.
    /// </summary>
    private int AdsAvailableAmount { get; set; }
    private EAdWatchedState AdWatchedState { get; set; }
    private bool isAdAvailable = false;
    private static bool log = true;
    private bool IsAdAvailable {
        get {
            return isAdAvailable;
        }
        set {
            // Acts only on a real change: false to true with a count of 0 reports the offer and
            // makes it 1; a later true to false only calls back false; a second true raises it to
            // 2 with no new offer report.
            if (isAdAvailable != value) {
                isAdAvailable = value;
                if (isAdAvailable) {
                    if (AdsAvailableAmount == 0) {
                        InstanceManager.AdsManager.Zones_OnAdOffered(AdZoneId);
                    }
                    AdsAvailableAmount++;
                }
                if (onAdAvailabilityChangedCallback != null) {
                    onAdAvailabilityChangedCallback(isAdAvailable);
                }
            }
        }
    }
	#region PUBLIC_METHODS
    /// <summary>
    /// Callbacks are nulled before availability goes false, so Clear notifies no one; IsAdEnabled
    /// is left as it was.
    /// </summary>
    public void Clear() {
        AdZoneId = AdsManager.EZone.Invalid;
        onAdWatchedCallback = null;
        onAdAvailabilityChangedCallback = null;
        AdWatchedState = AdFlowController.EAdWatchedState.None;
        IsAdAvailable = false;        
        AdsAvailableAmount = 0;
    }

    public void Destroy() {
        Clear();
        Manager_Unregister(this);
    }

    /// <summary>
    /// Clear drops any previous zone and callbacks; availability is then computed at once and fires
    /// the new callback if the ad is available.
    /// </summary>
    public void Setup(AdsManager.EZone _adZoneId, OnAdWatchedDelegate _onAdWatchedCallback, OnAdAvailabilityChangedDelegate _onAdAvailabilityChangedCallback) {
        Clear();
        AdZoneId = _adZoneId;
        onAdWatchedCallback = _onAdWatchedCallback;
        onAdAvailabilityChangedCallback = _onAdAvailabilityChangedCallback;
        IsAdEnabled = true;
        IsAdAvailable = GetIsAvailable();
    }

    /// <summary>
    /// True from the click until a result is handled, including the frames where a result waits for
    /// Update.
    /// </summary>
    public bool IsProcessingAnAd() {
        return (AdWatchedState != EAdWatchedState.None);
    }

    /// <summary>
    /// Ignored while the zone is Invalid, as after Clear; cameras and UI are restored when the
    /// result is handled.
    /// </summary>
    public void OnAdClicked() {
        if (AdZoneId != AdsManager.EZone.Invalid) {
            if (UISceneController.Instance != null) {                
                UISceneController.Instance.LockUI();
                UISceneController.Instance.SwitchCameras(false);
                UISceneController.Instance.OpenWaitingPopup(false);
            }
            AdWatchedState = EAdWatchedState.Playing;
            InstanceManager.AdsManager.Zones_WatchAd(AdZoneId, OnAdWatched);
        }        
    }
    //--
    //--
    private void CancelAd() {
        // Only a playing ad is cancelled; the state changes only if OnAdWatched is called later.
        if(AdWatchedState == EAdWatchedState.Playing) {
            InstanceManager.AdsManager.Zones_CancelAd(AdZoneId);
        }
    }

    /// <summary>
    /// Maps FINISHED to Success, CLOSED_BY_USER to ClosedByUser and any other result to Failure; a
    /// call when nothing is playing only logs a warning.
    /// </summary>
    private void OnAdWatched(AdsEngine.EPlayVideoOver _result) {
        if (AdWatchedState == EAdWatchedState.Playing) {
            switch (_result) {
                case AdsEngine.EPlayVideoOver.FINISHED:
                    AdWatchedState = EAdWatchedState.Success;
                    break;
                case AdsEngine.EPlayVideoOver.CLOSED_BY_USER:
                    AdWatchedState = EAdWatchedState.ClosedByUser;
                    break;
                default:
                    AdWatchedState = EAdWatchedState.Failure;
                    break;
            }
        } else {
            LogWarning("Callback called but no video is playing");
        }
    }    

    /// <summary>
    /// The UI is unlocked on every outcome; success refreshes availability before calling back
    /// true.
    /// </summary>
    private void ProcessAdWatchedResult() {
        if (UISceneController.Instance != null) {
            UISceneController.Instance.UnlockUI();
            UISceneController.Instance.CloseWaitingPopup();
        }
        switch (AdWatchedState) {
            case EAdWatchedState.Success:
                IsAdAvailable = GetIsAvailable();
                if (onAdWatchedCallback != null) {
                    onAdWatchedCallback(true);
                }
                OnAdDone();
                break;

            case EAdWatchedState.Failure:
                // Disabling keeps Update reporting the ad unavailable until Setup runs again; the
                // callback waits for the alert to close.
                IsAdEnabled = false;
                InstanceManager.PopupFactory.ShowAdAlert(OnNoAdPopupClosed);                                
                break;

            default:                
                if (onAdWatchedCallback != null) {
                    onAdWatchedCallback(false);
                }
                OnAdDone();
                break;
        }

        // Reset even on failure, so while the alert is open the controller is no longer processing
        // an ad.
        AdWatchedState = EAdWatchedState.None;
    }

    private void OnNoAdPopupClosed(Popup p) {
        // A null popup is ignored, so no callback is sent.
        if (p != null) {
            p.onClosed -= OnNoAdPopupClosed;
            if (onAdWatchedCallback != null) {
                onAdWatchedCallback(false);
            }
            OnAdDone();
        }
    }

    private void OnAdDone() {
        AdWatchedState = EAdWatchedState.None;
        if (UISceneController.Instance != null) {
            UISceneController.Instance.SwitchCameras(true);
        }
    }
    
    public void Update() {
        // Do this in every frame because the cooldown can change the availability
        IsAdAvailable = IsAdEnabled && GetIsAvailable();
        // Playing and None are skipped, so a result is handled once, on the frame after its
        // callback.
        if (AdWatchedState == EAdWatchedState.Success || AdWatchedState == EAdWatchedState.Failure || AdWatchedState == EAdWatchedState.ClosedByUser) {
            ProcessAdWatchedResult();
        }    
    }
	#endregion
	
	#region PRIVATE_METHODS
    private bool GetIsAvailable() {
        // An ad counts as available only outside tutorials and when the zone is entitled to one.
        return !InstanceManager.FlowManager.IsATutorialRunning()
           && InstanceManager.AdsManager.Zones_IsEntitledToAd(AdZoneId);
    }

    private static void Manager_Register(AdFlowController _value) {
        if (adFlowControllers == null) {
            adFlowControllers = new List<AdFlowController>();
        }
        adFlowControllers.Add(_value);
    } 

    private static void Manager_Unregister(AdFlowController _value) {
        if (adFlowControllers != null && adFlowControllers.Contains(_value)) {
            adFlowControllers.Remove(_value);
        }
    }

    public static bool Manager_IsProcessingAnAd() {
        return Manager_GetControllerProcessingAnAd() != null;
    }

    private static AdFlowController Manager_GetControllerProcessingAnAd() {
        AdFlowController result = null;
        if (adFlowControllers != null) {
            // Returns the first controller in registration order that is mid-ad; the loop stops
            // once one is found.
            for (int i = 0, count = adFlowControllers.Count; i < count && result == null; i++) {
                if (adFlowControllers[i].IsProcessingAnAd()) {
                    result = adFlowControllers[i];
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Only that first controller is cancelled, and only if its ad is still playing.
    /// </summary>
    public static void Manager_CancelAd() {
        AdFlowController controller = Manager_GetControllerProcessingAnAd();
        if (controller != null) {
            controller.CancelAd();
        }
    }
    
    private static void Log(string _msg) {
        // The static flag starts true, so each log call prints with the tag.
        if (log) {
            Debug.Log(LOG_TAG + _msg);
        }
    }

    private static void LogError(string _msg) {
        if (log) {
            Debug.LogError(LOG_TAG + _msg);
        }
    }

    private static void LogWarning(string _msg) {
        if (log) {
            Debug.LogWarning(LOG_TAG + _msg);
        }
    }

	#endregion
}
