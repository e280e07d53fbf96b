/*
 * Connects AdsEngine to the MoPub rewarded-video plugin. Player_Init picks an ad unit by screen
 * height, initializes rewarded video and subscribes to MoPubManager events, and Player_Destroy
 * removes those subscriptions. Requests and shows go to that one ad unit. Each plugin event is
 * turned into a base-class notification: loaded and failed become the request result, while
 * expired, failed-to-play, reward, closed and leaving become the play result. Each event is also
 * recorded in metrics when adZoneForMetrics is set. The base class delivers only the first play
 * outcome, so whichever of reward or close arrives first decides the result.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdsEngineMoPub : AdsEngine
{
    private string mAdUnit = string.Empty;

    public override string GetProviderSku()
    {
        return "mopub";
    }

    protected override void Player_Init()
    {
        // Screen.height is in pixels: a 1920-pixel-high screen picks the tablet unit, an
        // 800-pixel-high one the phone unit.
        bool isTablet = Screen.height >= 1024; //use a similar threshold as screen_portrait.xml
        mAdUnit = isTablet ? InstanceManager.Config.GetMoPubGooglePlayTabletAdUnit() : InstanceManager.Config.GetMoPubGooglePlayPhoneAdUnit();

        // Rewarded video is initialized before the handlers are attached.
        MoPub.initializeRewardedVideo();

        //Register Events
        MoPubManager.onRewardedVideoLoadedEvent += onRewardedVideoLoadedEvent;
        MoPubManager.onRewardedVideoFailedEvent += onRewardedVideoFailedEvent;
        MoPubManager.onRewardedVideoExpiredEvent += onRewardedVideoExpiredEvent;
        MoPubManager.onRewardedVideoShownEvent += onRewardedVideoShownEvent;
        MoPubManager.onRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlayEvent;
        MoPubManager.onRewardedVideoReceivedRewardEvent += onRewardedVideoReceivedRewardEvent;
        MoPubManager.onRewardedVideoClosedEvent += onRewardedVideoClosedEvent;
        MoPubManager.onRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplicationEvent;
    }

    protected override void Player_Destroy()
    {
        //Remove Events
        MoPubManager.onRewardedVideoLoadedEvent -= onRewardedVideoLoadedEvent;
        MoPubManager.onRewardedVideoFailedEvent -= onRewardedVideoFailedEvent;
        MoPubManager.onRewardedVideoExpiredEvent -= onRewardedVideoExpiredEvent;
        MoPubManager.onRewardedVideoShownEvent -= onRewardedVideoShownEvent;
        MoPubManager.onRewardedVideoFailedToPlayEvent -= onRewardedVideoFailedToPlayEvent;
        MoPubManager.onRewardedVideoReceivedRewardEvent -= onRewardedVideoReceivedRewardEvent;
        MoPubManager.onRewardedVideoClosedEvent -= onRewardedVideoClosedEvent;
        MoPubManager.onRewardedVideoLeavingApplicationEvent -= onRewardedVideoLeavingApplicationEvent;
    }

    protected override void Player_RequestVideo()
    {
		// The null arguments are cast so the call resolves to the intended overload; no mediation
		// settings are passed.
		MoPub.requestRewardedVideo( mAdUnit, (List<MoPubMediationSetting>)null, (string)null, 99999d, 99999d );
    }

    protected override void Player_PlayVideo()
    {
        MoPub.showRewardedVideo( mAdUnit );
    }

    //---- MOPUB EVENTS -------------------------------------------------------

    private void onRewardedVideoLoadedEvent(string adUnitId)
    {
        Log("onRewardedVideoLoadedEvent: " + adUnitId);
        // Resolves the request as AVAILABLE; if the request already timed out, the base class
        // ignores it.
        NotifyRequestVideoResponse(ERequestVideoResponse.AVAILABLE);

		if (!string.IsNullOrEmpty( adZoneForMetrics ) ) {
            InstanceManager.MetricsManager.AdsNewState( adZoneForMetrics, MetricsManager.EAdsStateStep.VideoLoadedEvent );
		}
    }

    private void onRewardedVideoFailedEvent(string adUnitId)
    {
        Log("onRewardedVideoFailedEvent: " + adUnitId);
        // A failed load ends the request with NO_VIDEO and returns the engine to WAIT_REQUEST.
        NotifyRequestVideoResponse(ERequestVideoResponse.NO_VIDEO );

		if (!string.IsNullOrEmpty( adZoneForMetrics ) ) {
			InstanceManager.MetricsManager.AdsNewState( adZoneForMetrics, MetricsManager.EAdsStateStep.VideoFailedEvent );
		}
    }

    private void onRewardedVideoExpiredEvent(string adUnitId)
    {
        Log("onRewardedVideoExpiredEvent: " + adUnitId);
        // Reaches the caller only during PLAYING. If the video expires while loaded but not yet
        // shown, the state still resets to WAIT_REQUEST, so the next PlayVideo requests again.
        NotifyPlayVideoOver(EPlayVideoOver.NOT_AVAILABLE );
		if (!string.IsNullOrEmpty( adZoneForMetrics ) ) {
			InstanceManager.MetricsManager.AdsNewState( adZoneForMetrics, MetricsManager.EAdsStateStep.VideoExpiredEvent );
		}
    }

    private void onRewardedVideoShownEvent(string adUnitId)
    {
        // Metrics only: the state is unchanged and the play timeout keeps running while the video
        // is on screen.
        Log("onRewardedVideoShownEvent: " + adUnitId);
		if (!string.IsNullOrEmpty( adZoneForMetrics ) ) {
			InstanceManager.MetricsManager.AdsNewState( adZoneForMetrics, MetricsManager.EAdsStateStep.VideoShownEvent );
		}
    }

    private void onRewardedVideoFailedToPlayEvent(string adUnitId)
    {
        Log("onRewardedVideoFailedToPlayEvent: " + adUnitId);
        // Failure to show is reported as NOT_AVAILABLE, the same as an expired video.
        NotifyPlayVideoOver(EPlayVideoOver.NOT_AVAILABLE );
		if (!string.IsNullOrEmpty( adZoneForMetrics ) ) {
			InstanceManager.MetricsManager.AdsNewState( adZoneForMetrics, MetricsManager.EAdsStateStep.VideoFailedToPlayEvent );
		}
    }

    private void onRewardedVideoReceivedRewardEvent(MoPubManager.RewardedVideoData rewardedVideoData)
    {
        // The reward data is only logged; the outcome is FINISHED.
        Log("onRewardedVideoReceivedRewardEvent: " + rewardedVideoData);
        NotifyPlayVideoOver(EPlayVideoOver.FINISHED);
		if (!string.IsNullOrEmpty( adZoneForMetrics ) ) {
			InstanceManager.MetricsManager.AdsNewState( adZoneForMetrics, MetricsManager.EAdsStateStep.VideoReceivedRewardEvent );
		}
    }

    private void onRewardedVideoClosedEvent(string adUnitId)
    {
        Log("onRewardedVideoClosedEvent: " + adUnitId);
        // If the reward event came first, this CLOSED_BY_USER is dropped by the base class.
        NotifyPlayVideoOver(EPlayVideoOver.CLOSED_BY_USER);
		if (!string.IsNullOrEmpty( adZoneForMetrics ) ) {
			InstanceManager.MetricsManager.AdsNewState( adZoneForMetrics, MetricsManager.EAdsStateStep.VideoClosedEvent );
		}
    }

    private void onRewardedVideoLeavingApplicationEvent(string adUnitId)
    {
        Log("onRewardedVideoLeavingApplicationEvent: " + adUnitId);
        // Leaving the application counts as the user closing the video.
        NotifyPlayVideoOver(EPlayVideoOver.CLOSED_BY_USER);
		if (!string.IsNullOrEmpty( adZoneForMetrics ) ) {
			InstanceManager.MetricsManager.AdsNewState( adZoneForMetrics, MetricsManager.EAdsStateStep.VideoLeavingApplicationEvent );
		}
    }
}
