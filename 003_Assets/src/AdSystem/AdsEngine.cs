/*
 * Runs one rewarded-video cycle at a time as a state machine over EVideoState. Subclasses supply
 * the provider calls through the Player_ hooks and report back through NotifyRequestVideoResponse
 * and NotifyPlayVideoOver. Init must run first: until it finds ads enabled, most entry points
 * return at once, though CancelVideo does not check. PlayVideo called while idle first requests a
 * video and chains into playback when one is available. LogicUpdate counts down a single timer
 * shared by both phases and reports TIMEOUT for whichever phase is still pending.
 */
using UnityEngine;
public abstract class AdsEngine
{
    /// <summary>
    /// NONE before Init and after Destroy; WAIT_REQUEST idle; REQUESTING waiting on the provider;
    /// WAIT_PLAY a video is loaded; PLAYING shown to the user.
    /// </summary>
    public enum EVideoState
    {
        NONE,
        WAIT_REQUEST,
        REQUESTING,
        WAIT_PLAY,
        PLAYING,
    }

    public enum ERequestVideoResponse
    {
        NO_VIDEO,
        AVAILABLE,
        TIMEOUT,
    }

    public enum EPlayVideoOver
    {
        NOT_AVAILABLE,
        CLOSED_BY_USER,
        FINISHED,
        TIMEOUT,
    }

    public delegate void OnRequestVideoResponse( bool videoAvailable );
    public delegate void OnPlayVideoOver( EPlayVideoOver result );


    /// <summary>
    /// Stays false until Init reads the ads setting; gates every notification so a disabled engine
    /// never changes state.
    /// </summary>
    private bool enabled = false;

    private EVideoState mVideoState;
    /// <summary>
    /// Seconds left for the current phase, reset by RequestVideo and PlayVideo; only positive
    /// values are counted down.
    /// </summary>
    private float mTimeOut;
    private OnRequestVideoResponse mOnRequestVideoResponse;
    private OnPlayVideoOver mOnPlayVideoOver;
    public string adZoneForMetrics;
    private OnPlayVideoOver onPlayVideoOver;

    /// <summary>
    /// Set only by an enabled Init, so CheatEvents drives the engine most recently initialized.
    /// </summary>
    private static AdsEngine instance;

    public abstract string GetProviderSku();

    //---- BASE FUNCTIONS -----------------------------------------------------

    private bool log = true;
    protected void Log(string str) {
        if (log) {
            Debug.Log("[adsEngine] " + str);
        }
    }

    public void Init() {
        enabled = InstanceManager.IsAdsEnabled();
        if (!enabled) {
            return;
        }

        Player_Init();
        mVideoState = EVideoState.WAIT_REQUEST;
        instance = this;
    }

    public void Destroy() {
        if (!enabled) {
            return;
        }

        mVideoState = EVideoState.NONE;
        Player_Destroy();
    }

    /// <summary>
    /// Must be called every frame. With a timeout of 10 it fires after about 10 seconds of
    /// deltaTime, once only, because the timer is not decremented after it reaches zero. If the
    /// state has already moved on, nothing is reported.
    /// </summary>
    public void LogicUpdate() {
        if (!enabled) {
            return;
        }

        if (mTimeOut > 0) {
            mTimeOut -= Time.deltaTime;
            if (mTimeOut <= 0) {
                if (mVideoState == EVideoState.REQUESTING) {
                    NotifyRequestVideoResponse(ERequestVideoResponse.TIMEOUT);
                }else if (mVideoState == EVideoState.PLAYING) {
                    NotifyPlayVideoOver(EPlayVideoOver.TIMEOUT);
                }
            }
        }
    }

    public void RequestVideo( OnRequestVideoResponse onRequestVideoResponse = null) {
        if (!enabled) {
            return;
        }
        Log("RequestVideo");

        // The timer and state are set before Player_RequestVideo so a provider that answers at
        // once already finds REQUESTING; a new request replaces any earlier callback.
        mTimeOut = InstanceManager.Config.GetAdsRequestVideoTimeOut();
        mVideoState = EVideoState.REQUESTING;
        mOnRequestVideoResponse = onRequestVideoResponse;

        Player_RequestVideo();
    }

    public void PlayVideo( OnPlayVideoOver onPlayVideoOver = null) {
        if (!enabled) {
            return;
        }
        Log("PlayVideo");

        // In WAIT_PLAY the video is shown at once. In WAIT_REQUEST the callback is stored and a
        // request is made whose answer re-enters PlayVideo in WAIT_PLAY. In REQUESTING or PLAYING
        // the call does nothing and the callback is not stored.
        if (mVideoState == EVideoState.WAIT_PLAY) {
            mOnPlayVideoOver = onPlayVideoOver;
            mTimeOut = InstanceManager.Config.GetAdsPlayVideoTimeOut();
            mVideoState = EVideoState.PLAYING;
            Player_PlayVideo();
        } else if (mVideoState == EVideoState.WAIT_REQUEST) {
            mOnPlayVideoOver = onPlayVideoOver;
            RequestVideo(OnRequestVideoResponseInternal);
        }
    }

    public void CancelVideo() {
        // There is no enabled check. The stored play callback receives CLOSED_BY_USER, and a
        // provider answer that arrives later is dropped by NotifyRequestVideoResponse because the
        // state is no longer REQUESTING.
        if (mVideoState == EVideoState.REQUESTING || mVideoState == EVideoState.WAIT_PLAY) {
            //Permit canceling a video if it has been ready to play yet!
            mVideoState = EVideoState.WAIT_REQUEST;
            if (mOnPlayVideoOver != null) {
                mOnPlayVideoOver(EPlayVideoOver.CLOSED_BY_USER);
            }
        }
    }

    private void OnRequestVideoResponseInternal(bool success) {
        // Both NO_VIDEO and TIMEOUT arrive here as false. The state is forced to PLAYING so
        // NotifyPlayVideoOver passes its state check and delivers NOT_AVAILABLE; the engine then
        // returns to WAIT_REQUEST.
        if (!success) {
            mVideoState = EVideoState.PLAYING;
            NotifyPlayVideoOver(EPlayVideoOver.NOT_AVAILABLE);
            return;
        }

        PlayVideo(mOnPlayVideoOver);
    }

    //---- PLAYER SPECIFIC ----------------------------------------------------

    //To call by player functions
    protected void NotifyRequestVideoResponse(ERequestVideoResponse result) {
        if (!enabled) {
            return;
        }

        Log("NotifyRequestVideoResponse: " + result.ToString());

        if (mVideoState == EVideoState.REQUESTING) {
            // AVAILABLE leads to WAIT_PLAY; NO_VIDEO or TIMEOUT leads to WAIT_REQUEST. The state
            // changes before the callback so the callback can call PlayVideo. Answers that arrive
            // after a timeout are ignored.
            mVideoState = (result == ERequestVideoResponse.AVAILABLE) ? EVideoState.WAIT_PLAY : EVideoState.WAIT_REQUEST;

            if (mOnRequestVideoResponse != null) {
                mOnRequestVideoResponse(result == ERequestVideoResponse.AVAILABLE);
            }
        }
    }

    //To call by player functions
    protected void NotifyPlayVideoOver( EPlayVideoOver result) {
        if (!enabled) {
            return;
        }

        Log("NotifyPlayVideoOver: " + result.ToString());

        // Only the first outcome while PLAYING reaches the caller. After it the state is
        // WAIT_REQUEST, so a second end event from the provider is dropped.
        if (mVideoState == EVideoState.PLAYING && mOnPlayVideoOver != null) {
            mOnPlayVideoOver(result);
        }
        mVideoState = EVideoState.WAIT_REQUEST;
    }

    protected abstract void Player_Init();
    protected abstract void Player_Destroy();
    protected abstract void Player_RequestVideo();
    protected abstract void Player_PlayVideo();

    public static void CheatEvents( string cmd )
    {
        if ( instance == null ) {
            return;
        }

        // "ad.r" requests and "ad.p" plays, both without callbacks; any other command is ignored.
        switch (cmd) {
            case "ad.r": {
                    instance.RequestVideo();
                    break;
                }

            case "ad.p": {
                    instance.PlayVideo();
                    break;
                }
        }
    }
}
