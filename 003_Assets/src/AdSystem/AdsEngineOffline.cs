/*
 * Simulates an ad provider without a network. A request reports a video available after a delay,
 * and playing shows a locked "Ad simulation" popup, then closes it after a longer delay and
 * reports the outcome. The success flag chooses FINISHED or NOT_AVAILABLE; when it is false, no
 * popup is shown.
 */
using UnityEngine;

public class AdsEngineOffline : AdsEngine
{
    /// <summary>
    /// Kept so the delayed callback can close the popup it opened.
    /// </summary>
    PopupMessage popup = null;
    bool success = true;

    public override string GetProviderSku()
    {
        return "offline";
    }

    protected override void Player_Init()
    {
    }

    protected override void Player_Destroy()
    {
        popup = null;
    }

    protected override void Player_RequestVideo()
    {
        InstanceManager.Instance.DelayedMethodCall(Player_OnRequestVideo, 1f);
    }

    private void Player_OnRequestVideo()
    {
        NotifyRequestVideoResponse(ERequestVideoResponse.AVAILABLE);
    }

    protected override void Player_PlayVideo()
    {
        if (success) {
            popup = InstanceManager.PopupFactory.GetPopupMessage();
            SSString title = SSString.GetSSStringTemp(0);
            SSString content = SSString.GetSSStringTemp(1);
            content.Text = "Ad simulation";
            popup.SetupMessage(title, content);
            // Locking both the close button and the back button means only Player_OnPlayVideo
            // closes the popup.
            popup.SetCloseButtonIsLocked(true);
            popup.m_bCanBeClosedWIthBackButton = false;
            InstanceManager.PopupManager.EnqueuePopup(popup);
        }

        InstanceManager.Instance.DelayedMethodCall(Player_OnPlayVideo, 5f);
    }

    private void Player_OnPlayVideo()
    {
        if (popup != null) {
            popup.Close(true);
        }
        // The outcome follows the success flag, not anything the user did.
        if (success) {
            NotifyPlayVideoOver(EPlayVideoOver.FINISHED);
        } else {
            NotifyPlayVideoOver(EPlayVideoOver.NOT_AVAILABLE);
        }
    }
}
