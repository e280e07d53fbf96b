/*
 * Slides a speech body panel in and out by borrowing a TweenPosition from its background and
 * tracking a five-value state. Enter and Exit are coroutines that the caller yields on. Each one
 * skips a transition that is already under way, plays the tween forward or in reverse, and polls a
 * flag that the tween's finish callback sets. Every state change goes through SetState, which runs
 * the OnExitState and OnEnterState hooks. Reaching Entering shows the object and reaching Exited
 * hides it. Subclasses plug in through the Extended* virtuals, and only one tap or back press is
 * accepted until a subclass sets tapIsAllowed again.
 */
using System.Collections;
using UnityEngine;

public class SpeechBodyView : MonoBehaviour
{
    public SpeechBodyBackgroundView background;

    protected enum EState
    {
        None,
        Entering,
        Entered,
        Exiting,
        Exited
    }
    /// <summary>
    /// Starts at the enum default None. Awake moves it to Exited so that the first Enter call
    /// passes its guard.
    /// </summary>
    protected EState state;

    /// <summary>
    /// Cleared before each play and set by OnEndAnim. DoEnter and DoExit yield every frame until it
    /// turns true.
    /// </summary>
    bool animIsOver;

    public Transform container;
    /// <summary>
    /// Filled lazily by GetTween from the background and reused for every enter and exit.
    /// </summary>
    TweenPosition tweenPosition;

    /// <summary>
    /// Cleared by the first accepted tap or back press. Only a subclass can set it back to true.
    /// </summary>
    protected bool tapIsAllowed=true;

    #region Engine callbacks

    /// <summary>
    /// ExtendedStart runs while state is still None and the object is still active.
    /// SetState(Exited) then triggers OnEnterState, which deactivates the object.
    /// </summary>
    void Awake()
    {
        ExtendedStart();
        SetState(EState.Exited);
    }

    protected virtual void ExtendedStart()
    {
    }

    void OnDestroy()
    {
        ExtendedOnDestroy();
    }

    protected virtual void ExtendedOnDestroy()
    {
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Stopping coroutines halts any DoEnter or DoExit wait without changing state.
    /// </summary>
    public void Clear()
    {
        StopAllCoroutines();
        ExtendedClear();
    }

    protected virtual void ExtendedClear()
    {
    }

    /// <summary>
    /// Adds the offset to the depth of each direct child that has a UIWidget; deeper descendants
    /// are not touched. For example, a child at depth 3 with _value 10 ends at 13, and a second
    /// call adds 10 again.
    /// </summary>
    public void SetDepth(int _value)
    {
        Transform root = transform;
        int count = root.childCount;
        for(int i=0;i<count;++i)
        {
            Transform child = root.GetChild(i);
            UIWidget wdt = child.GetComponent<UIWidget>();
            if(wdt != null)
            {
                wdt.depth += _value;
            }
        }
    }

    protected virtual void ExtendedSetDepth(int _value)
    {
    }

    /// <summary>
    /// A call made while Entering or Entered yields nothing and returns at once. The object is
    /// activated before ExtendedEnter so the subclass hook works on a visible panel.
    /// </summary>
    public IEnumerator Enter(float _mostLeft, float _mostRight)
    {
        if (state != EState.Entering &&
            state != EState.Entered)
        {
            SetIsVisible(true);
            ExtendedEnter();
            yield return StartCoroutine(DoEnter(_mostLeft, _mostRight));
        }
    }

    protected virtual void ExtendedEnter()
    {
    }

    /// <summary>
    /// A call made while Exiting or Exited returns immediately. Otherwise the call waits for the
    /// reverse slide to finish.
    /// </summary>
    public IEnumerator Exit()
    {
        if (state != EState.Exiting &&
            state != EState.Exited)
        {
            yield return StartCoroutine(DoExit());
        }
    }

    #endregion

    /// <summary>
    /// Forward play moves the panel's x from _mostRight to 0. The y and z values keep the
    /// background position captured in GetTween. With no tween the state still ends at Entered.
    /// </summary>
    IEnumerator DoEnter(float _mostLeft, float _mostRight)
    {
        TweenPosition _tweenPosition = GetTween();
        if (_tweenPosition != null)
        {
            SetState(EState.Entering);
            animIsOver = false;

            _tweenPosition.from.x = _mostRight;
            _tweenPosition.to.x = 0;
            // The handler is added for each play and removed inside OnEndAnim, so it fires once
            // per play.
            EventDelegate.Add(_tweenPosition.onFinished, OnEndAnim);
            _tweenPosition.PlayForward();
            while (!animIsOver)
            {
                yield return null;
            }
        }

        SetState(EState.Entered);
    }

    IEnumerator DoExit()
    {
        TweenPosition _tweenPosition = GetTween();
        if (_tweenPosition != null)
        {
            SetState(EState.Exiting);
            animIsOver = false;
            EventDelegate.Add(_tweenPosition.onFinished, OnEndAnim);
            // Reverse play runs back toward the from.x value set by the last DoEnter.
            _tweenPosition.PlayReverse();
            while (!animIsOver)
            {
                yield return null;
            }
        }

        SetState(EState.Exited);
    }

    /// <summary>
    /// Setting the current value again runs no hooks. OnExitState sees the old and new values
    /// before the field changes, and OnEnterState sees them after.
    /// </summary>
    void SetState(EState _value)
    {
        if (_value != state)
        {
            OnExitState(state, _value);
            EState oldState = state;
            state = _value;
            OnEnterState(oldState, state);
        }
    }

    /// <summary>
    /// An override must call the base method to keep the show and hide behavior on Entering and
    /// Exited.
    /// </summary>
    protected virtual void OnEnterState(EState _oldState,
                                        EState _newState)
    {
        switch (_newState)
        {
            case EState.Entering:
                SetIsVisible(true);
                break;

            case EState.Exited:
                SetIsVisible(false);
                break;

            default:
                break;
        }
    }

    protected virtual void OnExitState(EState _oldState,
                                        EState _newState)
    {
    }

    /// <summary>
    /// On first use both from and to are set to the background's current local position, so the
    /// tween moves nothing until DoEnter overwrites x.
    /// </summary>
    TweenPosition GetTween()
    {
        if (tweenPosition == null)
        {
            tweenPosition = background.GetTween();
            Vector3 position = background.transform.localPosition;
            tweenPosition.from = position;
            tweenPosition.to = position;
        }

        return tweenPosition;
    }

    void SetIsVisible(bool _value)
    {
        NGUITools.SetActive(gameObject, _value);
    }

    /// <summary>
    /// Unhooking here stops handlers from piling up across repeated plays.
    /// </summary>
    void OnEndAnim()
    {
        TweenPosition _tweenPosition = GetTween();
        if(_tweenPosition != null)
        { 
            EventDelegate.Remove(_tweenPosition.onFinished, OnEndAnim);
        }
        animIsOver = true;
    }

    public void OnTap()
    {
        if(tapIsAllowed &&
           IsReadyToProcessTap())
        {
            tapIsAllowed = false;
            ExtendedOnTap();
        }
    }

    /// <summary>
    /// Unlike OnTap, back presses are also ignored unless the panel has fully entered, so they do
    /// nothing while it is sliding.
    /// </summary>
    public void OnBack()
    {
        if(tapIsAllowed &&
           IsReadyToProcessTap() &&
           state == EState.Entered)
        {
            tapIsAllowed = false;
            ExtendedOnBack();
        }
    }

    protected virtual bool IsReadyToProcessTap()
    {
        return true;
    }

    protected virtual void ExtendedOnTap()
    {
    }

    /// <summary>
    /// By default a back press behaves like a tap.
    /// </summary>
    protected virtual void ExtendedOnBack()
    {
        ExtendedOnTap();
    }
}
