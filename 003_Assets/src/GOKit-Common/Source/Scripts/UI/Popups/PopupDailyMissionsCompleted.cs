/*
 * Shows a completed-daily-missions reward popup driven by a small state machine. None hides
 * everything; Setup fills the title and up to three reward boxes and enters Opening, which plays
 * the title and box reveal. A tap (or the back key) during Opening skips to Ready, and a tap in
 * Ready starts Closing, whose animation flies currency from each box and then moves to End, which
 * closes the popup. playingAnim marks a running reveal so SetState can cut it short. Boxes are
 * instantiated from boxPrefab under boxesRoot and laid out by that object's DistributeArea.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopupDailyMissionsCompleted : Popup
{
  /// <summary>
  /// The new modifier hides a member named Box inherited from Popup; Setup's parameter type refers
  /// to this struct.
  /// </summary>
  public new struct Box
  {
    public SSString Text { get; set; }
    public string Icon { get; set; }
    public string RawTransaction { get; set; }
  }

  public UILabel              titleLabel;
  Vector3                     titleOrigScale;
  public ParticleSystem       titleParticle;
  public UISprite             titleBackground;

  public Transform            boxesRoot;
  public GameObject           boxPrefab;
  DistributeArea              boxesDistributeArea;
  List<DailyMissionBox>       boxes;

  public GameObject           tap;

  enum EState
  {
    None,
    Opening,
    Ready,
    Closing,
    End,
  }
  EState      state               = EState.None;
  bool        playingAnim         = false;
  private static string LOG_CHANNEL = "[DM]: ";

  protected override void Awake()
  {
    base.Awake();
    animDuration = 0.0f;

    Boxes_Awake();

    if (titleLabel != null)
    {
      // Captured once so the open animation and SkipOpenAnim can restore the label's designed
      // scale after squashing it.
      titleOrigScale = titleLabel.transform.localScale;
    }

    SetState(EState.None);
  }

  public override void OnDestroy()
  {
    base.OnDestroy();

    titleLabel      = null;
    titleParticle   = null;
    titleBackground = null;

    boxesRoot                 = null;
    boxPrefab                 = null;
    boxesDistributeArea       = null;
    boxes                     = null;
  }

  void Reset()
  {
    // Remover los Boxes
    if (boxesRoot != null)
    {
      // Destroys every child of boxesRoot, not only the ones in boxes, so Setup can be called
      // again on the same popup.
      for (int i = boxesRoot.childCount - 1; i >= 0; --i)
      {
        Destroy(boxesRoot.GetChild(i).gameObject);
      }
    }

    if (boxes != null)
    {
      boxes.Clear();
    }

    playingAnim = false;
  }

  public void Setup(SSString _title, List<Box> _boxes)
  {
    Reset();

    SetTitle(_title);

    if (_boxes != null)
    {
      int count = _boxes.Count;
      for (int i = 0; i < count; ++i)
      {
        if (i > 2) // HACK para que sólo pinte 3 boxes máximo.
        {
          break;
        }
        Boxes_AddBox(_boxes[i]);
      }
    }
    // If a previous reveal is still running, SetState stops it before starting a new one.
    SetState(EState.Opening);
  }

  public override void OnBackPressed()
  {
    OnTap(gameObject);
  }

  void SetVisible(bool _value)
  {
    if (titleLabel != null)
      titleLabel.gameObject.SetActive(_value);
    
    if (titleBackground != null)
      titleBackground.gameObject.SetActive(_value);
    
    if (boxes != null)
    {
      int count = boxes.Count;
      for (int i = 0; i < count; ++i)
      {
        boxes[i].gameObject.SetActive(_value);
      }
    }

    Tap_SetActive(_value);
  }

  void SetTitle(SSString _value)
  {
    if (titleLabel != null)
    {
      titleLabel.ssString = _value;
    }
  }

  void Boxes_Awake()
  {
    if (boxesRoot == null)
    {
      LogError("boxesRoot missing in PopupDailyMissionsCompleted.");
    }
    else
    {
      boxesDistributeArea = boxesRoot.GetComponent<DistributeArea>();
    }

    if (boxPrefab == null)
    {
      LogError("boxPrefab missing in PopupDailyMissionsCompleted.");
    }
  }

  void Boxes_AddBox(Box _box)
  {
    // Without all three references, the box is silently not created.
    if (boxesDistributeArea != null
      && boxesRoot != null
      && boxPrefab != null)
    {
      GameObject go = Instantiate(boxPrefab) as GameObject;
      if (go != null)
      {
        DailyMissionBox box = go.GetComponent<DailyMissionBox>();
        if (box != null)
        {
          if (boxes == null)
          {
            boxes = new List<DailyMissionBox>();
          }
          boxes.Add(box);
          box.Setup(_box.Text, _box.Icon, _box.RawTransaction, "sfx/Daily_Completed_Box");
        }

        Transform t = go.transform;
        t.parent = boxesRoot;
        t.localScale = Vector3.one;
        t.localPosition = Vector3.zero;
      }

      // Distribute runs after every addition, re-laying out all children currently under
      // boxesRoot.
      boxesDistributeArea.Distribute();
    }
  }

  void Boxes_Distribute()
  {
    if (boxesDistributeArea != null)
    {
      boxesDistributeArea.Distribute();
    }
  }

  void Tap_SetActive(bool _value)
  {
    if (tap != null
      && tap.activeSelf != _value)
    {
      tap.SetActive(_value);
    }
  }

  void OnTap(GameObject go)
  {
    // Taps in None, Closing and End are ignored, so the close sequence cannot be interrupted.
    switch (state)
    {
      case EState.Opening:
        SetState(EState.Ready);
        break;
      case EState.Ready:
        SetState(EState.Closing);
        break;
    }
  }

  void Log(string _str)
  {
    Debug.Log(LOG_CHANNEL + _str);
  }

  void LogError(string _str)
  {
    Debug.LogError(LOG_CHANNEL + _str);
  }

  void SetState(EState _value)
  {
    if (playingAnim)
    {
      switch (state)
      {
      case EState.Opening:
        SkipOpenAnim();
        break;
      }

      // Box open coroutines were started through this component's StartCoroutine, so this also
      // stops them; SkipOpenAnim above has already snapped everything to its final look.
      StopAllCoroutines();
      playingAnim = false;
    }

    state = _value;

    switch (state)
    {
    case EState.None:
      SetVisible(false);
      break;
    case EState.Ready:
      SetVisible(true);
      break;
    case EState.Opening:
      StartCoroutine(PlayOpenAnim());
      break;
    case EState.Closing:
      Tap_SetActive(false);
      StartCoroutine(PlayCloseAnim());
      break;

    case EState.End:
      Close(false);
      break;
    }
  }
  
  IEnumerator PlayOpenAnim()
  {
    SetVisible(false);
    playingAnim = true;

    if (titleParticle != null)
    {
      InstanceManager.AudioManager.PlayClip("sfx/Daily_Completed_Title");
      titleParticle.Play();
      // Waits on the particle's own clock until 0.4 seconds have played.
      while (titleParticle.time < 0.4f)
        yield return null;
    }

    if (titleBackground != null)
      titleBackground.gameObject.SetActive(true);

    if (titleLabel != null)
    {
      titleLabel.gameObject.SetActive(true);

      // Generic anim to open the lbl Title
      bool _isDone = false;

      Transform t = titleLabel.transform;
      t.localScale = new Vector3(titleOrigScale.x, 0.0f, titleOrigScale.z);

      TweenScale _ts = TweenScale.Begin(titleLabel.gameObject, 0.1f, titleOrigScale);
      _ts.AddOnFinished(
        delegate()
        {
          _isDone = true;
        }
      );

      while (!_isDone)
        yield return null;
    }

    // Sacamos los coffres
    if (boxes != null)
    {
      int count = boxes.Count;
      
      for (int i = 0; i < count; ++i)
      {
        boxes[i].gameObject.SetActive(true);

        //
        // Generic code for an open sequence.
        //
        float time = 0.0f;
        float openBoxDuration = 0.4f;
        // The second argument rises by 0.3 per box: 1.0, 1.3 and 1.6 for three boxes. The loop
        // then waits 0.4 seconds of frame time before revealing the next box.
        StartCoroutine(boxes[i].PlayOpenAnim(openBoxDuration, (1.0f + i * 0.3f)));
        while (time < openBoxDuration)
        {
          time += Time.deltaTime;
          yield return null;
        }
      }
    }

    // Cleared before SetState so that call does not take the skip path and stop this very
    // coroutine.
    playingAnim = false;
    SetState(EState.Ready);
    yield return null;
  }

  void SkipOpenAnim()
  {
    if (titleParticle != null)
    {
      titleParticle.gameObject.SetActive(false);
    } 

    if (titleLabel != null)
    {
      // Destroying the tween stops it mid-way, and the scale is then set directly. The title label
      // itself is shown by the Ready state's SetVisible.
      TweenScale ts = titleLabel.GetComponent<TweenScale>();
      if (ts != null)
      {
        Destroy(ts);
      }
      titleLabel.transform.localScale = titleOrigScale;
    }

    if (titleBackground != null)
    {
      titleBackground.gameObject.SetActive(true);
    }

    if (boxes != null)
    {
      int count = boxes.Count;
      for (int i = 0; i < count; ++i)
      {
        boxes[i].gameObject.SetActive(true);
        boxes[i].SkipOpenAnim();
      }
    }
  }

  IEnumerator PlayCloseAnim()
  {
    float boxCloseAnimDuration = DEFAULT_ANIM_DURATION;
    float timeForCurrencyAnim = 0.1f;
    float timeToStartNextBox = boxCloseAnimDuration / 2.0f;

    if (titleLabel != null)
    {
      float time = boxCloseAnimDuration;
      if (boxes != null)
      {
        // The title fade covers the whole box sequence; for example, with an animation duration of
        // 0.3 and three boxes it lasts (0.1 + 0.3) × 3 = 1.2 seconds.
        time = (timeForCurrencyAnim + boxCloseAnimDuration) * boxes.Count;
      }

      titleLabel.gameObject.SetActive(true);
      TweenAlpha.Begin(titleLabel.gameObject, time, 0);

      if (titleBackground != null)
      {
        titleBackground.gameObject.SetActive(true);
        TweenAlpha.Begin(titleBackground.gameObject, time, 0);
      }
    }

    if (boxes != null)
    {
      int count = boxes.Count;

      long softCoins = InstanceManager.MyUserData.softCurrency;
      long premiumCoins = InstanceManager.MyUserData.premiumCurrency;
      // One temporary transaction holding the player's current soft and premium currency is shared
      // by every box's currency animation.
      Transaction t = Transaction.GetTransactionTemp();
      string raw = Transaction.GetSoftCurrencyRawTransaction(softCoins);
      t.JoinRaw(raw);
      raw = Transaction.GetPremiumCurrencyRawTransaction(premiumCoins);
      t.JoinRaw(raw);
      int currencyAnimsDone = 0;

      for (int i = 0; i < count; ++i)
      {
        boxes[i].PlayCurrencyAnim(t, delegate()
        {
          ++currencyAnimsDone;
        });

        float time = 0.0f;
        while (time < timeForCurrencyAnim)
        {
          time += Time.deltaTime;
          yield return null;
        }

        time = 0.0f;
        // Boxes overlap: the next box starts after half of this close duration.
        StartCoroutine(boxes[i].PlayCloseAnim(boxCloseAnimDuration));
        while (time < timeToStartNextBox)
        {
          time += Time.deltaTime;
          yield return null;
        }
      }

      float time2 = 0.0f;
      // Waits until every box has reported its currency animation finished, but never longer than
      // 2 seconds.
      while (currencyAnimsDone < count && time2 < 2.0f)
      {
        time2 += Time.deltaTime;
          yield return null;
      }
    }

    SetState(EState.End);
    yield return null;
  }
}
