/*
 * Moves the city camera between a main view, a hangar view and an edit view that frames the
 * selected ship's slots, and eases its field of view toward a target each frame. GotoMainView and
 * GotoHangarView tween the transform; OnTweenFinished then settles the state, runs any pending
 * callback and re-anchors the accelerometer effect. GoToEditView cancels the tween instead and
 * lets Update steer the camera once the hangar UI reports the ship loaded. SetState turns scene
 * inputs off during a tween. Events for loaded ship slots and inventory categories feed the hangar
 * field of view and the slot category the edit view aims at.
 */
using UnityEngine;
using System.Collections;

public class CityCamera : MonoBehaviour, EventListener
{
  public const float TRANSITION_DURATION = 1f;

  /// <summary>
  /// None is the default value of state, so the first Goto call always starts a tween; calls made
  /// from EditView also tween.
  /// </summary>
  enum EState
  {
    None,
    GoingToMainView,
    MainView,
    GoingToHangarView,
    HangarView,
    EditView
  }

  public Transform mainPosition;
  public Transform hangarPosition;
  public Transform editPosition;

  Vector3 startAcceleration, lastAcceleration;
  
  TweenTransform tweenTransform;
  CameraAccelerometer accelerometerEffect;
  EventDelegate.Callback onTransitionDone;
  NewHangarUI hangarUI;

  EState state;
  bool isReadyToBeStarted;
  public bool IsReadyToBeStarted {
    get { return isReadyToBeStarted; }
  }

	void Awake () {
    EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotLoaded, this);
  }

  void Start()
  {
    accelerometerEffect = GetComponent<CameraAccelerometer>();
    isReadyToBeStarted = true;

    hangarUI = FindObjectOfType(typeof(NewHangarUI)) as NewHangarUI;

    EventManager.Instance.AddEventListener(EventManager.EventName.RoomsInventoryCategory, this);

    // All three fields of view start at the camera's own value; assigning lastShipFov here
    // replaces any value a ShipSlotLoaded event set between Awake and Start.
    defaultFov = GetComponent<Camera>().fieldOfView;
    futureFov = defaultFov;
    lastShipFov = defaultFov;
  }

  void OnDestroy()
  {
    if(EventManager.Instance != null)
    {
      EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomsInventoryCategory, this);
      EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotLoaded, this);
    }
  }

  public void GotoMainView(float _transitionTime = TRANSITION_DURATION, 
    EventDelegate.Callback _onTransitionDone = null)
  {
    futureFov = defaultFov;
    // A call during the same transition keeps the running tween and ignores the new
    // _transitionTime, only replacing the pending callback, whose earlier value is dropped. A call
    // while already at the main view runs the callback at once.
    if (state == EState.GoingToMainView)
    {
      onTransitionDone = _onTransitionDone;
    }
    else if (state == EState.MainView)
    {
      if (_onTransitionDone != null)
      {
        _onTransitionDone.Invoke();
      }
    }
    else
    {
      SetState(EState.GoingToMainView);
      onTransitionDone = _onTransitionDone;

      // disable accelerometer effect
      if (accelerometerEffect != null)
        accelerometerEffect.enabled = false;

      // interpolate position
      tweenTransform = TweenTransform.Begin(gameObject, _transitionTime, mainPosition);
      tweenTransform.method = UITweener.Method.EaseIn;
      // A zero or negative time finishes synchronously, so the state is MainView and the callback
      // has run before this method returns.
      if(_transitionTime <= 0)
        OnTweenFinished();
      else
        EventDelegate.Add(tweenTransform.onFinished, OnTweenFinished);
    }
  }
  
  public void GotoHangarView(float _transitionTime = TRANSITION_DURATION, 
    EventDelegate.Callback _onTransitionDone = null)
  {
    // Mirrors GotoMainView, but aims the field of view at the last loaded ship's hangarFov.
    futureFov = lastShipFov;    

    if (state == EState.GoingToHangarView)
    {
      onTransitionDone = _onTransitionDone;
    }
    else if (state == EState.HangarView)
    {
      if (_onTransitionDone != null)
      {
        _onTransitionDone.Invoke();
      }
    }
    else
    {
      SetState(EState.GoingToHangarView);
      onTransitionDone = _onTransitionDone;

      // disable accelerometer effect
      if (accelerometerEffect != null)
        accelerometerEffect.enabled = false;

      // interpolate position
      tweenTransform = TweenTransform.Begin(gameObject, _transitionTime, hangarPosition);
      tweenTransform.method = UITweener.Method.EaseIn;
      if (_transitionTime <= 0)
        OnTweenFinished();
      else
        EventDelegate.Add(tweenTransform.onFinished, OnTweenFinished);
    }
  }

  public void GoToEditView(EventDelegate.Callback _onTransitionDone = null)
  {
    futureFov = defaultFov;

    // Reset TweenTransform
    TweenTransform tt = GetComponent<TweenTransform>();
    // Disabling the tween and clearing onFinished stops an interrupted Goto transition from ever
    // calling OnTweenFinished, so its pending onTransitionDone is left unrun.
    if (tt != null) 
    {
      tt.enabled = false;
      if (tt.onFinished != null) 
      {
        tt.onFinished.Clear();
      }
    }

    // Leaving a Goto state through SetState still re-enables inputs if that transition had
    // disabled them.
    SetState(EState.EditView);

    // disable accelerometer effect
    if (accelerometerEffect != null)
      accelerometerEffect.enabled = false;

    // The edit view always opens on the attack slots until a category event changes it.
    selectedCategory = SlotView.ESlotType.ATTACK;
    StartCoroutine(MoveInCheck());
  }

  public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
  {
    switch(type)
    {
      case EventManager.EventName.RoomsInventoryCategory:
      {
        RoomsInventoryCategory ric = ev as RoomsInventoryCategory;
        if (ric.selectedCategory == RoomData.ERoomCategory.ATTACK)
        {
          selectedCategory = SlotView.ESlotType.ATTACK;
        }else
        {
          // Every category other than ATTACK maps to the defense slots.
          selectedCategory = SlotView.ESlotType.DEFENSE;
        }
      }
      break;
      case EventManager.EventName.ShipSlotLoaded:
      {
        ShipSlotLoaded a = ev as ShipSlotLoaded;
        if (a.sv != null)
        {
          lastShipFov = a.sv.hangarFov;
          // The new ship's field of view is always remembered, but takes effect immediately only
          // when the camera is at the hangar or heading there.
          if ((state == EState.GoingToHangarView) || (state == EState.HangarView))
          {
            futureFov = lastShipFov;
          }
        }
      }
      break;
    }
  }

  /// <summary>
  /// Polls the hangar UI once per frame until the selected ship is loaded, then lets Update start
  /// framing it; useCalculated is cleared first, so until then the camera stays where it is.
  /// </summary>
  IEnumerator MoveInCheck()
  {
    useCalculated = false;
    bool loaded = false;
    while (!loaded)
    {
      loaded = hangarUI.IsLastSelectedShipLoaded();
      yield return null;
    }
    useCalculated = true;
  }

  /// <summary>
  /// Fraction of the way from editPosition toward the slot centre; 0.25 places the camera a quarter
  /// of the way there.
  /// </summary>
  public float editLerpPoint = 0.25f;
  bool useCalculated;
  Vector3 editCalculatedPosition, editCalculatedLookAt;
  SlotView.ESlotType selectedCategory;
  float defaultFov, futureFov, lastShipFov;
  bool allInputsEnabledBack = true;

	void Update () {

    if (state == EState.EditView)
    {
      if (useCalculated)
      {
        ShipView sv = hangarUI.shipTemplate.GetComponentInChildren<ShipView>();
        
        // Get Avg Position
        Vector3 avgPos = Vector3.zero;
        float divisor = 0;
        // The centre is the plain average of the world positions of the slots of the selected
        // category.
        foreach(SlotView sl in sv.slots)
        {
          if (sl.slotType == selectedCategory)
          {
            avgPos += sl.transform.position;
            divisor++;
          }
        }
        avgPos /= divisor;

        editCalculatedPosition = Vector3.Lerp(editPosition.position, avgPos, editLerpPoint);              
        // The camera takes the slot centre's height rather than the interpolated one: editPosition
        // (0,10,-20) and centre (0,2,0) give (0,8,-15), then (0,2,-15).
        editCalculatedPosition.y = avgPos.y;
        editCalculatedLookAt = avgPos;
        // Attack views look 0.7 units below the centre; defense views look 4 units below it and
        // sit one unit lower.
        if (selectedCategory == SlotView.ESlotType.ATTACK)
        {
          editCalculatedLookAt -= Vector3.up * 0.7f;
        }else{
          editCalculatedLookAt -= Vector3.up * 4;  
          editCalculatedPosition.y--;
        }
        
        // Lerping by Time.deltaTime covers a fraction of the remaining gap each frame, so position
        // and rotation slow as they near their targets.
        transform.position = Vector3.Lerp(transform.position, editCalculatedPosition, Time.deltaTime);
        Quaternion prev = transform.rotation;
        transform.LookAt(editCalculatedLookAt);
        Quaternion wished = transform.rotation;
        transform.rotation = Quaternion.Lerp(prev, wished, Time.deltaTime);
      }
    }

    // Runs in every state, easing toward futureFov at 2 per second; at 60 fps that is about 3% of
    // the gap per frame.
    GetComponent<Camera>().fieldOfView = Mathf.Lerp(GetComponent<Camera>().fieldOfView, futureFov, 2f * Time.deltaTime);
  }
  
  /// <summary>
  /// The callback is cleared after it runs, so it fires once; the accelerometer is re-pivoted on
  /// the pose just reached before it is re-enabled.
  /// </summary>
  void OnTweenFinished()
  {
    // update state
    switch (state)
    {
      case EState.GoingToHangarView:
        SetState(EState.HangarView);
        break;

      case EState.GoingToMainView:
        SetState(EState.MainView);
        break;
    }

    // callback
    if (onTransitionDone != null)
    {
      onTransitionDone.Invoke();
      onTransitionDone = null;
    }

    Debug.Log("ON_DONE");
    // reset accelerometer
    if (accelerometerEffect != null)
    {
      accelerometerEffect.pivotRotation = transform.rotation;
      accelerometerEffect.pivotPosition = transform.position;
      accelerometerEffect.ResetAccelerometer();
      accelerometerEffect.enabled = true;
    }
  }
  
  /// <summary>
  /// allInputsEnabledBack records whether inputs were on when a transition began, so leaving it
  /// re-enables them only if this camera turned them off; other states never touch inputs.
  /// </summary>
  void SetState(EState _value)
  {
    // when quiting a state
    switch (state)
    {
      case EState.GoingToMainView:
      case EState.GoingToHangarView:
        if (allInputsEnabledBack)
        {
          UISceneController.Instance.EnableAllInputs();
        }
        break;
    }

    // set new state
    state = _value;

    // when entering a state 
    switch (state)
    {
      case EState.GoingToMainView:
      case EState.GoingToHangarView:
        allInputsEnabledBack = UISceneController.Instance.AreAllInputsEnabled;
        if (allInputsEnabledBack)
        {
          UISceneController.Instance.DisableAllInputs();
        }
        break;
    }
  }

  public bool IsInTransition()
  {
    return state == EState.GoingToHangarView || state == EState.GoingToMainView;
  }
}
