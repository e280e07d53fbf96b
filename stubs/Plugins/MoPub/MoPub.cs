// Stand-in for the MoPub ads SDK for Unity (MoPub, MoPubManager events): rewarded videos have no fill unless a test sets MoPub.TestFill.
using System;
using System.Collections.Generic;

public class MoPubMediationSetting : Dictionary<string, object>
{
}

public static class MoPub
{
    // Test hook: when true, requested videos load and play to the reward.
    public static bool TestFill;
    static readonly HashSet<string> loaded = new HashSet<string>();

    /// <summary>
    /// This does nothing in this stub, whereas the real plug-in sets up the native rewarded-video
    /// SDK here.
    /// </summary>
    public static void initializeRewardedVideo()
    {
    }

    public static void requestRewardedVideo(string adUnitId, List<MoPubMediationSetting> mediationSettings = null, string keywords = null,
        double latitude = 99999.0, double longitude = 99999.0, string customerId = null)
    {
        PluginLoop.Later(() =>
        {
            if (TestFill)
            {
                loaded.Add(adUnitId);
                MoPubManager.Fire(MoPubManager.onRewardedVideoLoadedEvent, adUnitId);
            }
            else
            {
                MoPubManager.Fire(MoPubManager.onRewardedVideoFailedEvent, adUnitId);
            }
        });
    }

    public static void showRewardedVideo(string adUnitId)
    {
        bool ready = loaded.Remove(adUnitId);
        PluginLoop.Later(() =>
        {
            if (!ready)
            {
                MoPubManager.Fire(MoPubManager.onRewardedVideoFailedToPlayEvent, adUnitId);
                return;
            }
            MoPubManager.Fire(MoPubManager.onRewardedVideoShownEvent, adUnitId);
            if (MoPubManager.onRewardedVideoReceivedRewardEvent != null)
            {
                // The reward here is always amount 1 with an empty currency type, while the real
                // SDK reports the reward configured for the ad unit.
                MoPubManager.onRewardedVideoReceivedRewardEvent(new MoPubManager.RewardedVideoData { adUnitId = adUnitId, currencyType = "", amount = 1f });
            }
            MoPubManager.Fire(MoPubManager.onRewardedVideoClosedEvent, adUnitId);
        });
    }
}

public static class MoPubManager
{
    public class RewardedVideoData
    {
        public string adUnitId;
        public string currencyType;
        public float amount;

        public override string ToString()
        {
            return "adUnitId: " + adUnitId + ", currencyType: " + currencyType + ", amount: " + amount;
        }
    }

    public static Action<string> onRewardedVideoLoadedEvent;
    public static Action<string> onRewardedVideoFailedEvent;
    public static Action<string> onRewardedVideoExpiredEvent;
    public static Action<string> onRewardedVideoShownEvent;
    public static Action<string> onRewardedVideoFailedToPlayEvent;
    public static Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;
    public static Action<string> onRewardedVideoClosedEvent;
    public static Action<string> onRewardedVideoLeavingApplicationEvent;

    internal static void Fire(Action<string> e, string adUnitId)
    {
        if (e != null) e(adUnitId);
    }
}
