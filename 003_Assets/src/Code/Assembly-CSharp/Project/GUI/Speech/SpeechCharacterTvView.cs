/*
 * Animates a character shown on a small TV. On enter, the frame scales up through its TweenScale,
 * then the picture and noise layers stretch vertically from 0 to 1 while a bad-signal burst plays.
 * The view then runs with its name label, a pulse object and occasional vertical jitter triggered
 * by the bad signal; exit reverses these steps. A private state machine drives the sequence.
 * SetState unhooks the frame callback when leaving a frame phase and starts each phase's work.
 * Frame tween completion advances through OnFrameAnimOver, and the picture timer in Update
 * advances the picture phases. Enter and Exit can reverse a transition midway, and each stores one
 * callback that fires when the sequence reaches Running or Exited.
 */
using UnityEngine;

public class SpeechCharacterTvView : SpeechCharacterView
{
    enum EState
    {
        None,
        GrowingFrame,
        GrowingPicture,
        Running,
        ShrinkingPicture,
        ShrinkingFrame,
        Exited
    }
    EState state;

    #region Members declaration
    public GameObject frame;
    public BadSignal badSignal;
    public TvNoise noise;
    public GameObject pulse;

    public GameObject pictureRoot;

    Transform pictureRootTransform;
    Vector3 pictureRootTarget;             // Keep track of where the pictureRoot goes to make the hand camera effect
    /// <summary>
    /// Shared scratch vector. Every method that reads it loads or overwrites the needed components
    /// first.
    /// </summary>
    Vector3 tempVector = Vector3.zero;
    /// <summary>
    /// Seconds the picture root holds still before drifting. Clear sets it to 1.
    /// </summary>
    float pictureRootStillTimer;

    public float pictureHandCameraAmplitude = 10f;
    public float pictureHandCameraSpeed = 4f;
    bool pictureHandCameraEnabled;

    /// <summary>
    /// A negative value means no jitter is running. OnBadSignalEvent sets it to 0 to start one.
    /// </summary>
    float pictureInterferenceX;

    /// <summary>
    /// -1 means no picture scaling is running. Otherwise it holds elapsed seconds, capped at
    /// pictureAnimTimeTarget.
    /// </summary>
    float pictureAnimTimer;
    public float pictureAnimTimeTarget = 0.3f;
    Transform pictureTransform;
    Transform noiseTransform;

    /// <summary>
    /// Chooses the end value, 1 or 0, when the timer reaches its target. Update applies the
    /// ShrinkingPicture flip after this choice.
    /// </summary>
    bool pictureAnimIsEnter;

    EventDelegate.Callback onEnterExitDone;
    #endregion

    public AudioClip onEnterSound;
    public AudioClip onExitSound;

    #region Engine calls

    /// <summary>
    /// The transform is cached before Clear because Clear writes through pictureRootTransform.
    /// </summary>
    void Awake()
    {
        if (pictureRoot != null)
        {
            pictureRootTransform = pictureRoot.transform;
            pictureRootTarget = Vector3.zero;
        }

        Clear();
    }

    void OnDestroy()
    {
        onEnterSound = null;
        onExitSound = null;
    }

    #endregion

    #region Interface with Speechview

    /// <summary>
    /// SetState(None) hides every part and zeroes the picture scale. The rest returns the picture
    /// root to the origin, hides the name, and turns off drift and jitter.
    /// </summary>
    void Clear()
    {
        SetState(EState.None);
        pictureRootStillTimer = 1f;

        tempVector = Vector3.zero;
        if (pictureRoot != null)
        {
            pictureRootTransform.localPosition = tempVector;
            pictureRootTarget = pictureRootTransform.localPosition;
        }

        SetNameLabelActive(false);

        pictureHandCameraEnabled = false;
        pictureInterferenceX = -1f;
    }

    TweenScale GetFrameTween()
    {
        return frame.GetComponent<TweenScale>();
    }

    /// <summary>
    /// The frame tween finishing moves GrowingFrame on to GrowingPicture and ShrinkingFrame on to
    /// Exited. It is ignored in any other state.
    /// </summary>
    void OnFrameAnimOver()
    {
        if(state == EState.GrowingFrame)
        {
            SetState(EState.GrowingPicture);
        }
        else if(state == EState.ShrinkingFrame)
        {
            SetState(EState.Exited);
        }
    }

    /// <summary>
    /// Picture scale tracks timer divided by target. With a target of 0.3, a timer of 0.15 gives
    /// 0.5. At the end, a growing picture finishes at 1 and moves to Running, while a shrinking one
    /// finishes at 0 and moves to ShrinkingFrame. The scale is still applied in that last frame
    /// after the state change.
    /// </summary>
    void Update()
    {
        if (pictureAnimTimer > -1)
        {
            pictureAnimTimer += Time.deltaTime;
            float _value;
            if (pictureAnimTimer >= pictureAnimTimeTarget)
            {
                pictureAnimTimer = pictureAnimTimeTarget;
                _value = pictureAnimIsEnter ? 1 : 0;
            }
            else
            {
                _value = pictureAnimTimer / (1f * pictureAnimTimeTarget);
            }

            if (state == EState.ShrinkingPicture)
            {
                _value = 1 - _value;
            }

            // The exact comparison holds because the timer was set to the target itself just
            // above.
            if (pictureAnimTimer == pictureAnimTimeTarget)
            {
                pictureAnimTimer = -1;
                if (state == EState.GrowingPicture)
                {
                    SetState(EState.Running);
                }
                else
                {
                    SetState(EState.ShrinkingFrame);
                }
            }

            SetPictureScaleY(_value);
        }

        // A positive timer counts down, and only once it reaches 0 does the root move: 3 units/s
        // plus pictureHandCameraSpeed units/s toward the target. On arriving within about 0.22
        // units, the step depends on timing. If the timer was already spent before this frame, a
        // new 0.1–1.4 s pause starts. If it ran out this frame, a new target is drawn.
        if (pictureRoot != null &&
            pictureHandCameraEnabled)
        {
            bool fixedTarget = pictureRootStillTimer > 0;
            if (fixedTarget)
            {
                pictureRootStillTimer -= Time.deltaTime;
            }
            if (pictureRootStillTimer <= 0)
            {
                tempVector = pictureRootTransform.localPosition;

                Vector3 deltaVector = pictureRootTarget - tempVector;   // Calc camera direction and distance
                Vector3 milestone = deltaVector.normalized;             // Calc how much camera has to move in 1 sec.
                milestone *= 3 * Time.deltaTime;                        // Calc how much camera has to move in this frame
                tempVector += milestone;                                // Apply to camera
                pictureRootTransform.localPosition = tempVector;

                Vector3 deltaVector2 = pictureRootTarget - tempVector;  // Calc camera direction and distance
                if (deltaVector2.sqrMagnitude < 0.05f)
                {
                    pictureRootTransform.localPosition = tempVector;
                    tempVector = pictureRootTarget;
                    if (!fixedTarget)
                    {
                        pictureRootStillTimer = Random.Range(0.1f, 1.4f);
                    }
                    else
                    {
                        CalculatePictureHandCameraTarget();
                    }
                }
                else
                {
                    deltaVector.Normalize();                            // Camera movement with same speed in all directions
                    deltaVector *= pictureHandCameraSpeed * Time.deltaTime; // Calc how much camera has to move in this frame with Speed. Framerate independent
                    tempVector += deltaVector;                          // Apply calculated vector to camera position
                    pictureRootTransform.localPosition = tempVector;
                }
            }
        }

        // The value runs from 0 to 5 at 17 per second, about 0.29 s in total. y = 2·sin(xπ) makes
        // 2.5 up-and-down swings and ends at sin 5π = 0, so the root settles back at y 0.
        if (pictureInterferenceX >= 0)
        {
            float offsetXtarget = 5;
            pictureInterferenceX += Time.deltaTime * 17;
            if (pictureInterferenceX > offsetXtarget)
            {
                pictureInterferenceX = offsetXtarget;
            }
            float value = Mathf.Sin(pictureInterferenceX * Mathf.PI);
            tempVector = pictureRootTransform.localPosition;
            tempVector.y = value * 2;    // Up to down
            pictureRootTransform.localPosition = tempVector;

            if (pictureInterferenceX >= offsetXtarget)
            {
                pictureInterferenceX = -1;
            }
        }
    }

    /// <summary>
    /// Only x is clamped into ±amplitude. y gets a random offset and is then clamped to
    /// 0..amplitude. For example, with amplitude 10, y 4 and offset 8, y becomes 12 and is clamped
    /// to 10.
    /// </summary>
    void CalculatePictureHandCameraTarget()
    {
        tempVector = pictureRootTransform.localPosition;

        float amplitude = pictureHandCameraAmplitude;

        float offsetX = Random.Range(-amplitude, amplitude);

        float offsetY = Random.Range(-amplitude, amplitude);

        tempVector.y += offsetY;
        if (Mathf.Abs(tempVector.x) > amplitude)
        {
            if (tempVector.x < 0)
            {
                tempVector.x = -amplitude;
            }
            else
            {
                tempVector.x = amplitude;
            }
        }

        if (tempVector.y < 0)
        {
            tempVector.y = 0;
        }
        else if (tempVector.y > amplitude)
        {
            tempVector.y = amplitude;
        }

        pictureRootTarget = tempVector;
    }

    /// <summary>
    /// Activates the picture root and noise, and hides the pulse. An idle timer starts at 0. A
    /// running one is mirrored so the scale carries on from where it is: with a target of 0.3,
    /// reversing at 0.1 (scale 0.33) restarts at 0.2, and 1 − 0.2/0.3 is again 0.33.
    /// </summary>
    void StartPictureAnim(bool _animEnter)
    {
        if (pictureRoot != null)
        {
            NGUITools.SetActive(pictureRoot, true);
        }

        if (noise != null)
        {
            NGUITools.SetActive(noise.gameObject, true);
        }

        if (pulse != null)
        {
            NGUITools.SetActive(pulse.gameObject, false);
        }

        if (picture != null || noise != null)
        {
            if (pictureAnimTimer == -1)
            {
                pictureAnimTimer = 0;
            }
            else
            {
                pictureAnimTimer = pictureAnimTimeTarget - pictureAnimTimer;
            }
        }

        if (badSignal != null)
        {
            // Periodic bad-signal events stop during the transition, and a single burst lasting
            // the picture animation plays instead.
            badSignal.SetPlayEveryNowAndThen(false, null);
            NGUITools.SetActive(badSignal.gameObject, true);
            badSignal.PlayARound(pictureAnimTimeTarget);
        }
    }

    /// <summary>
    /// Keeps x and z and sets only y. It relies on the transforms cached when entering None.
    /// </summary>
    void SetPictureScaleY(float _value)
    {
        Vector3 scale;

        if (picture != null)
        {
            scale = pictureTransform.localScale;
            tempVector.x = scale.x;
            tempVector.y = _value;
            tempVector.z = scale.z;
            pictureTransform.localScale = tempVector;
        }

        if (noise != null)
        {
            scale = noiseTransform.localScale;
            tempVector.x = scale.x;
            tempVector.y = _value;
            tempVector.z = scale.z;
            noiseTransform.localScale = tempVector;
        }
    }
    #endregion

    #region Public interface

    /// <summary>
    /// None or ShrinkingFrame restarts the frame growth. ShrinkingPicture reverses into
    /// GrowingPicture. Running fires the callback at once. Any other state only replaces the stored
    /// callback.
    /// </summary>
    public void Enter(EventDelegate.Callback _onDone)
    {
        onEnterExitDone = _onDone;
        switch(state)
        {
            case EState.None:
            case EState.ShrinkingFrame:
                SetState(EState.GrowingFrame);
                break;

            case EState.ShrinkingPicture:
                SetState(EState.GrowingPicture);
                break;

            case EState.Running:
                OnEnterExitDone();
                break;
        }
    }

    /// <summary>
    /// During GrowingFrame the frame shrinks straight away. Any other state, None included, starts
    /// the picture shrink.
    /// </summary>
    public void Exit(EventDelegate.Callback _onDone)
    {
        onEnterExitDone = _onDone;
        switch(state)
        {
            case EState.GrowingFrame: 
                SetState(EState.ShrinkingFrame);
                break;

            default:
                SetState(EState.ShrinkingPicture);
                break;
        }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Leaving a frame phase removes OnFrameAnimOver so a later tween finish cannot advance the
    /// wrong phase. Entering a frame phase adds it again, so it is never registered twice.
    /// </summary>
    void SetState(EState _value)
    {
        TweenScale tween;
        switch(state)
        {
            case EState.GrowingFrame:
            case EState.ShrinkingFrame:
                tween = GetFrameTween();
                if(tween != null)
                {
                    EventDelegate.Remove(tween.onFinished, OnFrameAnimOver);
                }
                break;
        }

        state = _value;
        switch(state)
        {
            case EState.None:
                // The idle state resets the timer, deactivates the bad signal, noise, pulse,
                // picture root and frame, and caches the transforms that SetPictureScaleY uses.
                pictureAnimTimer = -1;
                pictureAnimIsEnter = true;

                if (badSignal != null)
                {
                    NGUITools.SetActive(badSignal.gameObject, false);
                }

                if (noise != null)
                {
                    GameObject gameObject = noise.gameObject;
                    NGUITools.SetActive(gameObject, false);
                    noiseTransform = gameObject.transform;
                }

                if (pulse != null)
                {
                    NGUITools.SetActive(pulse, false);
                }

                if (picture != null)
                {
                    NGUITools.SetActive(pictureRoot, false);
                    pictureTransform = pictureRoot.transform;
                }
                SetPictureScaleY(0);

                if (frame != null)
                {
                    tween = GetFrameTween();
                    if(tween != null)
                    {
                        EventDelegate.Remove(tween.onFinished, OnFrameAnimOver);
                    }
                    NGUITools.SetActive(frame, false);
                }
                break;

            case EState.GrowingFrame:
                InstanceManager.AudioManager.PlayClip(onEnterSound);

                tween = GetFrameTween();
                if (tween != null)
                {
                    EventDelegate.Add(tween.onFinished, OnFrameAnimOver);
                    tween.PlayForward();
                }

                NGUITools.SetActive(frame, true);
                break;

            case EState.GrowingPicture:
                StartPictureAnim(true);
                break;

            case EState.Running:
                SetNameLabelActive(true);
                if (pulse != null)
                {
                    NGUITools.SetActive(pulse.gameObject, true);
                }

                if (badSignal != null)
                {
                    // While running, each periodic bad-signal event starts a jitter through
                    // OnBadSignalEvent.
                    badSignal.SetPlayEveryNowAndThen(true, OnBadSignalEvent);
                }
                OnEnterExitDone();
                break;

            case EState.ShrinkingPicture:
                SetNameLabelActive(false);
                StartPictureAnim(false);
                break;

            case EState.ShrinkingFrame:
                InstanceManager.AudioManager.PlayClip(onExitSound);

                tween = GetFrameTween();
                if (tween != null)
                {
                    EventDelegate.Add(tween.onFinished, OnFrameAnimOver);
                    tween.PlayReverse();
                }
                break;

            // The callback fires while state is still Exited. The switch to None then hides
            // everything and resets the timers.
            case EState.Exited:
                if (frame != null)
                {
                    NGUITools.SetActive(frame, false);
                }
                OnEnterExitDone();
                SetState(EState.None);
                break;
        }
    }

    /// <summary>
    /// Fires the stored callback once. Because the field is cleared after the call, a callback
    /// stored from inside the callback is erased.
    /// </summary>
    void OnEnterExitDone()
    {
        if (onEnterExitDone != null)
        {
            onEnterExitDone();
            onEnterExitDone = null;
        }
    }

    /// <summary>
    /// A new event during a jitter restarts it from 0.
    /// </summary>
    void OnBadSignalEvent()
    {
        pictureInterferenceX = 0;
    }
    #endregion
}
