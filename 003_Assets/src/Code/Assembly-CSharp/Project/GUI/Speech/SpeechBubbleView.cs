/*
 * Shows a speech bubble that can open and close through an optional tween on the same object, and
 * can reveal its text through a typewriter effect found on the label. Awake disables the tween,
 * records the label's original height and the height gap between bubble and label, and keeps the
 * typewriter only if it is enabled, pausing it. SetLabel either hands the text to the typewriter
 * or sizes the bubble to the printed text. Talk pins the label to its top-left corner so typed
 * text grows from a fixed spot, and ClearLabel restores the centre pivot and the saved position.
 * Open and Close restart a coroutine that plays the tween and waits for its finish callback.
 * SetState filters transitions and hides the container on Closed.
 */
using System.Collections;
using UnityEngine;

public class SpeechBubbleView : MonoBehaviour
{
    #region Members declaration

    public GameObject container;
    public UISprite bubble;
    public UILabel label;

    /// <summary>
    /// When false, PrepareToEnter jumps straight to Open, DoOpen and DoClose disable the tween
    /// instead of playing it, and Closed leaves the container active.
    /// </summary>
    public bool useOpenCloseAnimation;
    public enum EState
    {
        None,
        Closed,
        Opening,
        Open,
        Closing
    }

    SSTypewriterEffect typewriterEffect;         // Typewriter effect activated while opening
    /// <summary>
    /// When true, the non-typewriter branch of SetLabel resizes the bubble height from the number
    /// of printed lines.
    /// </summary>
    public bool adjustToLinesCount;

    int labelOrigHeight;            // To be used for the typewriter effect
    int labelMaxLineCount;          // To be used for the typewriter effect
    int diffBubbleLabelHeight;      // To be used for the typewriter effect

    EState state;
    bool animIsOver;
    Vector3 labelLocalPosition;     // To be able to reset the original position due to the label pivot modification
    #endregion

    /// <summary>
    /// state already defaults to None, so the SetState call inside Init changes nothing and touches
    /// no Unity API here. Only the position-capture flag takes effect.
    /// </summary>
    public SpeechBubbleView()
    {
        Init();
    }

    #region Engine callbacks

    void Awake()
    {
        UITweener _tween = GetTween();
        if (_tween != null)             // The tween is disabled till the bubble has to use the animation for opening and closing
        {
            _tween.enabled = false;
        }
 
        // This value is overwritten by the first PrepareToEnter after any Init, because Init
        // re-arms needsToStoreOriginalPosition.
        originalPosition = transform.localPosition;
        if (label != null)
        {
            labelOrigHeight = label.height;             // To be used for the typewriter effect
            typewriterEffect = label.GetComponent<SSTypewriterEffect>();
            if (typewriterEffect != null)
            {
                // A disabled typewriter is dropped, so SetLabel and Talk fall back to plain label
                // handling.
                if(typewriterEffect.enabled)
                {
                    typewriterEffect.SetIsPaused(true);
                }
                else
                {
                    typewriterEffect = null;
                }
            }

            if (bubble != null)                     // To be used for the typewriter effect
            {
                // For example, a bubble 120 high around a label 80 high gives 40, which SetLabel
                // adds back when resizing.
                diffBubbleLabelHeight = bubble.height - labelOrigHeight;
            }
        }
    }

    #endregion

    #region Public methods

    void Init()
    {
        needsToStoreOriginalPosition = true;
        SetState(EState.None);
    }

    public void Clear()
    {
        ClearLabel();
        Init();
    }

    /// <summary>
    /// Acts only after Talk has switched the pivot. It writes the position saved by Talk back
    /// first, then returns the pivot to Center.
    /// </summary>
    void ClearLabel()
    {
        if (label != null &&
            label.pivot != UIWidget.Pivot.Center)
        {
            label.transform.localPosition = labelLocalPosition;
            label.pivot = UIWidget.Pivot.Center;
        }
    }

    Vector3 originalPosition;
    bool needsToStoreOriginalPosition;
    /// <summary>
    /// The position is captured only once between Init calls, so later calls keep the first
    /// recorded origin.
    /// </summary>
    public void PrepareToEnter()
    {
        if(needsToStoreOriginalPosition)
        {
            originalPosition = transform.localPosition;
            needsToStoreOriginalPosition = false;
        }

        if(useOpenCloseAnimation)
        {
            SetState(EState.Closed);
        }
        else
        {
            SetState(EState.Open);
        }
    }

    /// <summary>
    /// Sums the stored origin x, the bubble's local x, and the pivot-offset fraction times the
    /// width. For example, 200 + (-30) + 0.5 × 300 gives 320.
    /// </summary>
    public float GetMostRight()
    {
        return originalPosition.x + bubble.transform.localPosition.x + bubble.pivotOffset[0] * bubble.width;
    }

    /// <summary>
    /// With a typewriter only the raw text is stored. Otherwise the bubble width becomes
    /// max(printed width, 100) plus the label's offset inside the bubble plus 20. For example,
    /// printed 80 is raised to 100, a bubble x of -40 adds 40, and the result is 160.
    /// </summary>
    public void SetLabel(SSString _text)
    {
        if (label != null)
        {
            if(typewriterEffect != null)
            {
                typewriterEffect.SetAllText(_text.Text);
            }
            else
            { 
                label.ssString = _text;
                if (bubble != null)
                {
                    Transform bubbleTransform = bubble.transform;

                    float labelWidth = label.printedSize.x;
                    if (labelWidth < 100)
                    {
                        labelWidth = 100;
                    }

                    float offsetToLabel = -bubbleTransform.localPosition.x;
                    float extraMargin = 20f;
                    bubble.width = (int)(labelWidth + offsetToLabel + extraMargin);

                    if(adjustToLinesCount)
                    {
                        // Height is the label's per-line share times the line count, using integer
                        // division. For example, 90 / 3 × 2 = 60, plus a gap of 40 gives 100.
                        int linesCount = label.processedText.Split('\n').Length;
                        int bubbleHeight = labelOrigHeight / label.maxLineCount * linesCount;
                        float prevHeight = bubble.height;
                        bubble.height = bubbleHeight + diffBubbleLabelHeight;

                        Transform labelTransform = label.transform;
                        Vector3 newLabelPosition = labelTransform.localPosition;
                        // Moves the label by half the height change. For example, going from 140
                        // to 100 raises the label by 20.
                        newLabelPosition.y += (prevHeight - bubble.height) / 2;
                        labelTransform.localPosition = newLabelPosition;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing without a typewriter. The label is centred inside its box at top-left pivot: a
    /// 300×100 label with 200×40 printed text moves 50 right and 30 down. Negative offsets are
    /// clamped to 0 so oversized text never shifts left or up.
    /// </summary>
    public void Talk(SSString _text)
    {
        if (typewriterEffect != null)
        {
            ClearLabel();
            label.ssString = _text;
            label.ProcessText();

            Vector2 printedSize = label.printedSize;            // NEEDS to be ssString to work

            float offsetX = (label.width - printedSize.x) / 2;
            if(offsetX < 0f)
            {
                offsetX = 0f;
            }
            float offsetY = (label.height - printedSize.y) / 2;
            if(offsetY < 0f)
            {
                offsetY = 0f;
            }

            label.pivot = UIWidget.Pivot.TopLeft;

            Transform labelTransform = label.transform;
            // This position is read after the pivot switch, and ClearLabel restores it.
            labelLocalPosition = labelTransform.localPosition;      // To be able to reset the original position due to the label pivot modification
            Vector3 newLabelLocalPosition = labelLocalPosition;
            newLabelLocalPosition.x += offsetX;
            newLabelLocalPosition.y -= offsetY;
            labelTransform.localPosition = newLabelLocalPosition;

            // The text is reset before unpausing so typing starts from the beginning of the new
            // line.
            typewriterEffect.Reset(_text.Text);
            typewriterEffect.SetIsPaused(false);
        }
    }

    #region Typewriter

    /// <summary>
    /// Returns false without a typewriter, while it is paused, or once it has finished.
    /// </summary>
    public bool IsTalking()
    {
        return typewriterEffect != null &&
               !typewriterEffect.GetIsPaused() &&
               !typewriterEffect.IsOver();
    }

    public void SkipTalking()
    {
        if (typewriterEffect != null)
        {
            typewriterEffect.Skip();
        }
    }

    #endregion

    #region Open

    /// <summary>
    /// The container is activated before the coroutine starts so the tween acts on visible content.
    /// StopAllCoroutines cancels a running DoClose, which leaves state at Closing.
    /// </summary>
    public void Open()
    {
        if (state != EState.Open &&
            state != EState.Opening)
        {
            NGUITools.SetActive(container, true);
            StopAllCoroutines();
            StartCoroutine(DoOpen());
        }
    }

    public bool IsOpen()
    {
        return state == EState.Open;
    }

    public bool IsOpening()
    {
        return state == EState.Opening;
    }

    public bool CanBeClosed()
    {
        return IsOpen() ||
               IsOpening();
    }

    #endregion

    #region Close
    /// <summary>
    /// StopAllCoroutines cancels a running DoOpen, which leaves state at Opening.
    /// </summary>
    public void Close()
    {
        if (state != EState.Closed &&
            state != EState.Closing)
        {
            StopAllCoroutines();
            StartCoroutine(DoClose());
        }
    }

    public bool IsClosed()
    {
        return state == EState.Closed;
    }

    #endregion

    #endregion

    #region Private methods

    /// <summary>
    /// The guard in Open means state here is None, Closed or Closing. Coming from an interrupted
    /// Closing, the earlier OnBubbleEndAnim registration is still attached, so it is reused rather
    /// than added twice.
    /// </summary>
    IEnumerator DoOpen()
    {
        UITweener _tween = GetTween();
        if (_tween != null)
        {
            if (useOpenCloseAnimation)
            {
                bool _addTween = state != EState.Closing &&
                                 state != EState.Opening;
                SetState(EState.Opening);

                animIsOver = false;
                _tween.enabled = true;
                if (_addTween)
                {
                    EventDelegate.Add(_tween.onFinished, OnBubbleEndAnim);
                }
                _tween.PlayForward();
                while (!animIsOver)
                {
                    yield return null;
                }
            }
            else
            {
                // Without animation the tween stays off and the state jumps straight to Open.
                _tween.enabled = false;
            }
        }

        SetState(EState.Open);
    }

    /// <summary>
    /// Mirrors DoOpen with PlayReverse. An interrupted Opening already has the finish handler
    /// attached, so it is not added again.
    /// </summary>
    IEnumerator DoClose()
    {
        UITweener _tween = GetTween();
        if (_tween != null)
        {
            if (useOpenCloseAnimation)
            {
                bool _addTween = state != EState.Closing &&
                                 state != EState.Opening;
                SetState(EState.Closing);

                animIsOver = false;
                _tween.enabled = true;
                if (_addTween)
                {
                    EventDelegate.Add(_tween.onFinished, OnBubbleEndAnim);
                }
                _tween.PlayReverse();
                while (!animIsOver)
                {
                    yield return null;
                }
            }
            else
            {
                _tween.enabled = false;
            }
        }

        SetState(EState.Closed);
    }

    /// <summary>
    /// Opening is refused from Open and Closing is refused from Closed. Entering Open disables the
    /// tween, and entering Closed hides the container only when animation is used.
    /// </summary>
    void SetState(EState _value)
    {
        bool ok = true;
        switch (_value)
        {
            case EState.Opening:
                ok = state != EState.Open;
                break;

            case EState.Closing:
                ok = state != EState.Closed;
                break;
        }

        if (ok &&
            state != _value)
        {
            state = _value;
            switch (state)
            {
                case EState.Open:
                    UITweener tween = GetTween();
                    if(tween != null)
                    {
                        tween.enabled = false;
                    }
                    break;

                case EState.Closed:
                    if (useOpenCloseAnimation)
                    {
                        NGUITools.SetActive(container, false);
                    }
                    break;
            }
        }
    }

    void OnBubbleEndAnim()
    {
        UITweener _tween = GetTween();
        if (_tween != null)
        {
            EventDelegate.Remove(_tween.onFinished, OnBubbleEndAnim);
        }
        animIsOver = true;
    }

    /// <summary>
    /// Returns the UITweener on this object, not on the container. It returns null whenever no
    /// container is assigned.
    /// </summary>
    UITweener GetTween()
    {
        return container != null ? GetComponent<UITweener>() : null;
    }

    #endregion
}
