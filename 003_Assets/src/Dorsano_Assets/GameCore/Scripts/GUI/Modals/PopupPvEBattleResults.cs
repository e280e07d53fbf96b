/*
 * Shows the end-of-battle summary popup: a header animation, the title, both players' ship panels
 * with a "vs" badge between them, and an optional bonus reward that is offered after a defeat
 * outside the PVP flow. A private state machine drives it. Open enters Opening with everything
 * hidden, and the open animation moves it to Showing. In Showing, Update starts a timed reveal
 * coroutine once the header prefab has loaded; that coroutine, or a tap that skips it, ends in
 * Ready. A tap in Ready either plays a bonus currency animation, timed by Update, or closes the
 * popup, and SetupDefeat and the ship-info setters fill in content that the reveal and SetVisible
 * read afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupPvEBattleResults : Popup
{
    /// <summary>
    /// Opening hides the content, Showing runs the reveal, Ready waits for a tap,
    /// PlayingBonusAnimation waits on the countdown, and End closes the popup; None is the value
    /// before Open.
    /// </summary>
    private enum EState
    {
        None,
        Opening,
        Showing,
        Ready, // waiting tap
        PlayingBonusAnimation,
        End
    }

    public UILabel title;
    public PlayerInfoViewInBattleResults player1;
    public PlayerInfoViewInBattleResults player2;
    public GameObject tapToContinue;
    /// <summary>
    /// Factor that SetTween multiplies a widget's current scale by before tweening it back to
    /// Vector3.one.
    /// </summary>
    private const float SCALE_INIT = 1.2f;
    private Animator headerAnimator;
    public AudioClip headerSound;
    public GameObject vsRoot;
    public GameObject vsLabel;
    public GameObject vsCircle;
    public TweenRotation vsCircleRotation;
    /// <summary>
    /// LoadHeaderPrefab reads this during Start to choose between the victory and defeat header
    /// prefabs.
    /// </summary>
    private bool isVictory;
    private string sfx = "sfx/Click_A";
    private const float TWEEN_DURATION = 0.2f;
    /// <summary>
    /// Set when Update starts ShowingRoutine so the routine is started only once; nothing clears
    /// it.
    /// </summary>
    private bool playingShowingAnimation;
    /// <summary>
    /// Ensures the header animation and sound play once, whether the reveal or a skip tap reaches
    /// StartHeader first.
    /// </summary>
    private bool headerStarted = false;

    // bonus animations

    public GameObject bonusRoot;
    public GameObject bonusTitle;
    public VALLARAButton bonusButton;
    public GameObject bonusRewardRoot;
    public UISprite bonusRewardCurrency;
    public UILabel bonusRewardAmount;
    public UISprite bonusBackground;
    /// <summary>
    /// Raw reward string; when non-null the popup shows the bonus panel instead of the tap prompt
    /// and plays the currency animation on the final tap.
    /// </summary>
    private string bonusRawTransaction;
    /// <summary>
    /// Countdown in seconds consumed by Update; -1 means no countdown is running, and SetState
    /// resets it to -1 on every transition.
    /// </summary>
    private float time = -1f;

    // everyplay

    public GameObject everyplayButton;
    private bool everyplayEnabled = false;

    protected override void Awake()
    {
        base.Awake();
        // Computed once here; SetVisible and ShowingRoutine read it to decide whether the replay
        // button appears.
        everyplayEnabled = RecordingManager.Instance.IsRecordingEnabled && InstanceManager.Config.UseShareInBattle();
    }

    protected override void Start()
    {
        base.Start();
        // Runs on the InstanceManager object, so StopAllCoroutines in OnTap does not cancel the
        // load, and the header name is chosen immediately because the coroutine runs synchronously
        // up to its first yield.
        InstanceManager.Instance.StartCoroutine(LoadHeaderPrefab());
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        title = null;
        player1 = null;
        player2 = null;
        tapToContinue = null;
        headerAnimator = null;
        headerSound = null;
        vsRoot = null;
        vsLabel = null;
        vsCircle = null;
        vsCircleRotation = null;
        sfx = null;
        everyplayButton = null;
    }

    private EState state;

    private void SetState(EState _value)
    {
        state = _value;
        time = -1f;

        switch (state)
        {
            case EState.Opening:
                {
                    // Everything starts hidden so that ShowingRoutine can reveal it piece by
                    // piece.
                    SetVisible(false);
                    break;
                }
            case EState.Ready:
                {
                    // Covers a skip tap that arrives before the reveal reached StartHeader;
                    // SetVisible(true) then shows every part the routine never got to.
                    if (!headerStarted)
                    {
                        StartHeader();
                    }

                    SetVisible(true);
                    break;
                }
            case EState.PlayingBonusAnimation:
                {
                    if (bonusRewardAmount != null)
                    {
                        Transaction transaction = Transaction.GetTransactionTemp();
                        // The reward is joined into the transaction from GetTransactionTemp, and
                        // the same raw string supplies the currency and amount for the
                        // flying-currency effect, which starts at the amount label's position.
                        transaction.JoinRaw(bonusRawTransaction, false);
                        string currency = Transaction.GetCurrencyInRawTransaction(bonusRawTransaction);
                        long amount = Transaction.GetAmountInRawTransactionAsLong(bonusRawTransaction);
                        UISceneController.Instance.PlayCurrencies(currency, amount, bonusRewardAmount.transform.position, true, "Over2D");

                        if (bonusButton != null)
                        {
                            // Disabled so the bonus button cannot be used again while the
                            // animation plays.
                            bonusButton.isEnabled = false;
                        }

                        // Update counts these two seconds down and then moves the popup to End.
                        time = 2f;

                        TopUI topUI = UISceneController.Instance.GetTopUI();
                        if (topUI != null)
                        {
                            topUI.SetCurrencyDepth(10);
                        }
                    }
                    else
                    {
                        // Without an amount label there is no start point for the animation, so
                        // the popup closes straight away.
                        SetState(EState.End);
                    }

                    break;
                }
            case EState.End:
                {
                    // Reached either after the bonus countdown or directly from a tap in Ready
                    // when there is no bonus.
                    Close(false);
                    break;
                }
        }
    }

    /// <summary>
    /// Changes the caller's list in place: special rooms are removed, then only the first three
    /// remain. Example: [A, S, B, C, D] with S special becomes [A, B, C, D] (count 4), then [A, B,
    /// C].
    /// </summary>
    private void RemoveExtraRooms(List<RoomData> _rooms)
    {
        int count = _rooms.Count;
        for (int i = 0; i < count; i++)
        {
            if (_rooms[i].isSpecial)
            {
                _rooms.RemoveAt(i);
                // Steps back so the element that shifted into slot i is checked as well.
                i--;
                count--;
            }
        }

        if (count > 3)
        {
            // The iterator runs i--, count--, i++, so i stays at 3 while count shrinks; each pass
            // removes index 3 until count reaches 3.
            for (int i = 3; i < count; i--, count--, i++)
            {
                _rooms.RemoveAt(i);
            }
        }
    }

    public void SetPlayer1ShipInfo(ShipData _ship, List<RoomData> _rooms)
    {
        if (player1 != null)
        {
            player1.SetShipInfo(_ship);

            // The list passed in is trimmed before it is laid out.
            RemoveExtraRooms(_rooms);
            player1.LoadRoomsAligned(_rooms, true);
        }
    }

    public void SetPlayer2ShipInfo(ShipData _ship, List<RoomData> _rooms)
    {
        if (player2 != null)
        {
            player2.SetShipInfo(_ship);

            RemoveExtraRooms(_rooms);
            player2.LoadRoomsAligned(_rooms, false);
        }
    }

    public void SetupDefeat()
    {
        isVictory = false;

        if (title != null)
        {
            title.Tid = "TID_BATTLE_SUMMARY_DEFEAT_TITLE";
        }

        // The defeat bonus is only set up outside the PVP flow; its currency sprite and amount
        // label are filled here, ready for the reveal.
        if(InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP)
        {
            bonusRawTransaction = InstanceManager.WorldMapManager.GetRewardBattlePvEAfterLoosing().GetOriginalRaw();
            InstanceManager.ResourcesCatalog.SetReward(bonusRewardCurrency, bonusRewardAmount, bonusRawTransaction);
        }
    }


    public bool IsVictory
    {
        get
        {
            return isVictory;
        }
    }

    public void OnTap()
    {
        switch (state)
        {
            case EState.Showing:
                {
                    if (playingShowingAnimation)
                    {
                        // Skip: stops the reveal at whatever step it has reached.
                        StopAllCoroutines();
                    }

                    if (vsCircleRotation != null)
                    {
                        vsCircleRotation.enabled = false;
                        // Snaps the circle to its final rotation, because the skip may have
                        // stopped the reveal before the rotation tween was enabled.
                        vsCircleRotation.transform.localRotation = Quaternion.Euler(vsCircleRotation.to);
                    }

                    SetState(EState.Ready);
                    break;
                }
            case EState.Ready:
                {
                    if (!string.IsNullOrEmpty(sfx))
                    {
                        InstanceManager.AudioManager.PlayClip(sfx, 1f);
                    }

                    if (bonusRawTransaction != null)
                    {
                        // With a pending bonus the final tap collects it, and the popup closes
                        // after the animation.
                        SetState(EState.PlayingBonusAnimation);
                    }
                    else
                    {
                        SetState(EState.End);
                    }
                   
                    break;
                }
        }
    }

    public override void Open()
    {
        base.Open();
        SetState(EState.Opening);
    }

    protected override void OnOpenAnimationDone()
    {
        base.OnOpenAnimationDone();
        // Update picks up Showing on the next frame and starts ShowingRoutine once the header
        // Animator exists; until then only a tap leaves Showing.
        SetState(EState.Showing);
    }

    /// <summary>
    /// Staged reveal: the header, then the title, player1's panel, the vs badge, player2's panel,
    /// then either the bonus panel or the tap prompt, then the replay button, and finally Ready.
    /// </summary>
    private IEnumerator ShowingRoutine()
    {
        yield return new WaitForSeconds(0.1f);

        StartHeader();

        if (title != null)
        {
            bool _isDone = false;
            NGUITools.SetActiveSelf(title.gameObject, true);
            Vector3 _originalScale = title.transform.localScale;
            // The title starts at seven times unit scale and shrinks to its original scale over
            // 0.5s; the loop yields until the tween's finish callback sets the flag.
            title.transform.localScale = Vector3.one * 7f;
            TweenScale ts = TweenScale.Begin(title.gameObject, 0.5f, _originalScale);

            ts.AddOnFinished(delegate ()
            {
                _isDone = true;
            });

            while (!_isDone)
            {
                yield return null;
            }
        }

        yield return new WaitForSeconds(0.1f);

        if (player1 != null)
        {
            yield return StartCoroutine(player1.ShowingShipDataRoutine(true));
        }

        if (vsRoot != null)
        {
            NGUITools.SetActiveSelf(vsRoot, true);

            if (vsLabel != null)
            {
                float _time = TWEEN_DURATION;
                // The label shrinks to 1.5x and the circle to 1x over 0.2s; when the label's tween
                // finishes, StartRotating enables the circle's rotation tween.
                vsLabel.transform.localScale = Vector3.one * 7f;
                vsCircle.transform.localScale = Vector3.one * 7f;
                TweenScale ts = TweenScale.Begin(vsLabel, _time, Vector3.one * 1.5f);
                ts.AddOnFinished(StartRotating);
                TweenScale.Begin(vsCircle, _time, Vector3.one);
            }

            yield return new WaitForSeconds(0.1f);
        }

        if (player2 != null)
        {
            yield return StartCoroutine(player2.ShowingShipDataRoutine(false));
        }

        // Bonus parts are hidden first and the root is shown, then the background appears after
        // 0.4s, the title after 0.2s more, the reward after 0.2s more and the button after 0.1s
        // more, 0.9s in all.
        if (bonusRawTransaction != null)
        {
            if(bonusRoot != null)
            {
                if(bonusTitle != null)
                {
                    NGUITools.SetActiveSelf(bonusTitle, false);
                }

                if(bonusRewardRoot != null)
                {
                    NGUITools.SetActiveSelf(bonusRewardRoot, false);
                }

                if(bonusButton != null)
                {
                    NGUITools.SetActiveSelf(bonusButton.gameObject, false);
                }

                if(bonusBackground != null)
                {
                    NGUITools.SetActiveSelf(bonusBackground.gameObject, false);
                }

                NGUITools.SetActiveSelf(bonusRoot, true);
            }

            yield return new WaitForSeconds(0.4f);

            if(bonusBackground != null)
            {
                SetTween(bonusBackground.gameObject);
                NGUITools.SetActiveSelf(bonusBackground.gameObject, true);
            }

            yield return new WaitForSeconds(0.2f);

            if(bonusTitle != null)
            {
                SetTween(bonusTitle);
                NGUITools.SetActiveSelf(bonusTitle, true);
            }

            yield return new WaitForSeconds(0.2f);

            if(bonusRewardRoot != null)
            {
                SetTween(bonusRewardRoot);
                NGUITools.SetActiveSelf(bonusRewardRoot, true);
            }

            yield return new WaitForSeconds(0.1f);

            if(bonusButton != null)
            {
                NGUITools.SetActiveSelf(bonusButton.gameObject, true);
            }
        }
        else
        {
            if(tapToContinue != null)
            {
                NGUITools.SetActiveSelf(tapToContinue, true);
            }
        }

        if(everyplayButton != null && everyplayEnabled)
        {
            yield return new WaitForSeconds(0.1f);

            NGUITools.SetActiveSelf(everyplayButton, true);
        }

        // Ready re-runs SetVisible(true), which settles the tap prompt or bonus panel to match
        // bonusRawTransaction.
        SetState(EState.Ready);

        yield return null;
    }

    private void StartRotating()
    {
        if (vsCircleRotation != null)
        {
            vsCircleRotation.enabled = true;
        }
    }

    private IEnumerator LoadHeaderPrefab()
    {
        string _name = isVictory ? "victory_header" : "defeat_header";
        string _prefabName = "Prefabs/victory_defeat_headers/" + _name;

        ResourceRequest request = Resources.LoadAsync(_prefabName);

        yield return request;

        GameObject _go = Instantiate(request.asset) as GameObject;

        if (_go != null)
        {
            if (root != null)
            {
                _go.transform.parent = root.transform;
            }
            
            // Placed at a fixed position and scale under root, moved to the Over2D layer, and kept
            // inactive until StartHeader enables it.
            _go.transform.localPosition = new Vector3(-23f, 178f, 0f);
            _go.transform.localScale = new Vector3(70, 70, 1f);

            NGUITools.SetChildLayer(_go.transform, LayerMask.NameToLayer("Over2D"), false);

            // Until this is set, Update does not start the reveal in Showing.
            headerAnimator = _go.GetComponentInChildren<Animator>();
            _go.SetActive(false);
        }

        yield return null;
    }

    private void StartHeader()
    {
        if (headerAnimator != null && !headerStarted)
        {
            headerStarted = true;

            headerAnimator.gameObject.SetActive(true);
            headerAnimator.SetBool("PlayEnter", true);

            if (headerSound != null)
            {
                InstanceManager.AudioManager.PlayClip(headerSound);
            }
        }
    }

    protected override void Update()
    {
        base.Update();

        // True only on the frame the countdown crosses zero. Example: time 2 at 60 fps loses about
        // 0.0167 per frame and hits zero after roughly 120 frames, at which point it resets to -1.
        bool _isDone = false;

        if (time > 0f)
        {
            time -= Time.deltaTime;

            if (time <= 0f)
            {
                time = -1f;
                _isDone = true;
            }
        }

        switch (state)
        {
            case EState.Showing:
                {
                    if (headerAnimator != null)
                    {
                        if (!playingShowingAnimation)
                        {
                            playingShowingAnimation = true;
                            StartCoroutine(ShowingRoutine());
                        }
                    }

                    break;
                }
            case EState.PlayingBonusAnimation:
                {
                    if (_isDone)
                    {
                        SetState(EState.End);
                    }
                    break;
                }
        }
    }

    private void SetVisible(bool _value)
    {
        if (title != null)
        {
            NGUITools.SetActiveSelf(title.gameObject, _value);
        }

        if (player1 != null)
        {
            player1.SetPlayerComponentsVisible(_value);
        }

        if (player2 != null)
        {
            player2.SetPlayerComponentsVisible(_value);
        }

        if (vsRoot != null)
        {
            NGUITools.SetActiveSelf(vsRoot, _value);
        }

        // When shown, the tap prompt and the bonus panel are mutually exclusive, chosen by whether
        // a bonus reward is pending; when hidden, both are off.
        bool prompt = _value;
        bool bonusVisible = _value;

        if(_value)
        {
            if (bonusRawTransaction != null)
            {
                prompt = false;
            }
            else
            {
                bonusVisible = false;
            }
        }

        if (tapToContinue != null)
        {
            NGUITools.SetActiveSelf(tapToContinue, prompt);
        }

        if (bonusRoot != null)
        {
            NGUITools.SetActiveSelf(bonusRoot, bonusVisible);
        }

        if (everyplayButton != null)
        {
            NGUITools.SetActiveSelf(everyplayButton, everyplayEnabled && _value);
        }        
    }

    private TweenAlpha SetTween(GameObject widget)
    {
        widget.SetActive(true);
        // Example: a scale of 1 becomes 1.2 and then tweens to 1 while alpha goes from 0 to 1 over
        // 0.2s; the target is Vector3.one whatever the starting scale was.
        widget.transform.localScale = widget.transform.localScale * SCALE_INIT;

        UIWidget w = widget.GetComponent<UIWidget>();
        if (w != null)
        {
            w.alpha = 0.0f;
        }

        TweenScale.Begin(widget, TWEEN_DURATION, Vector3.one);
        TweenAlpha tw = TweenAlpha.Begin(widget, TWEEN_DURATION, 1.0f);
        return tw;
    }

    public void OnEveryplayClicked()
    {
        // Replays the last recording; the button is shown only when recording and in-battle
        // sharing are both enabled.
        RecordingManager.Instance.PlayLastRecording();
    }
}
