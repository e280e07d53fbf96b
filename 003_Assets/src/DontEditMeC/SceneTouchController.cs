/*
 * Turns raw Unity input into touch, tap, swipe and pinch callbacks. Update calls checkTouches,
 * which reads Input.touches (or the mouse, where LeftControl plus the left button simulates a
 * pinch) into pooled MyTouch records and per-finger MyFingerInfo state, and raises flags when a
 * pinch starts or stops. FixedUpdate calls executeTouches, which fires pinch callbacks from those
 * flags, then walks the queued touches. It skips fingers that began over a UI camera layer, raises
 * the began, move, end, tap and swipe delegates, and returns each record to the pool. The touches
 * list, pinch and the notify flags carry data between the two loops.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneTouchController : MonoBehaviour {
	public delegate void OnTouchBegan(int id, Vector2 pos);
	public delegate void OnTouchEnd(int id, Vector2 pos, Vector2 deltaPos);
	public delegate void OnTouchMove(int id, Vector2 pos, Vector2 deltaPos);
	public delegate void OnTap(int id, Vector2 pos);
	public delegate void OnPinchBegan(MyTouchClasses.MyPinch p);
	public delegate void OnPinch(MyTouchClasses.MyPinch p);
	public delegate void OnPinchEnd();
	public delegate void OnSwipe(int id, Vector2 startPos, Vector2 dir);

	/// <summary>
	/// Queued by checkTouches and drained, then cleared, by executeTouches. Entries come from
	/// MyTouchClasses.touchPool and go back to it.
	/// </summary>
	private List<MyTouchClasses.MyTouch> touches = new List<MyTouchClasses.MyTouch>();
	/// <summary>
	/// Per-finger state kept across frames, keyed by finger id (0 for the mouse). An entry is
	/// created before any touch for that finger is queued, so executeTouches can index it directly.
	/// </summary>
	private Dictionary<int, MyTouchClasses.MyFingerInfo> touchesInfo = new Dictionary<int, MyTouchClasses.MyFingerInfo>();

	public OnTouchBegan onTouchBegan;
	public OnTouchMove onTouchMove;
	public OnTouchEnd onTouchEnd;
	public OnTap onTap;
	public OnPinchBegan onPinchBegan;
	public OnPinch onPinch;
	public OnPinchEnd onPinchEnd;
	public OnSwipe onSwipe;

	/// <summary>
	/// cameras[i] pairs with layers[i]; Start builds a layer mask only for the first
	/// min(cameras.Count, layers.Count) pairs.
	/// </summary>
	public List<Camera> cameras = new List<Camera>();
	public List<string> layers = new List<string>();
	public bool checkUICameras;
	private List<int> cameraLayers;
	private Ray ray;

	private bool useMouse;

	public UITouchDetection uIDetection;

	/// <summary>
	/// Set in checkTouches and consumed once in executeTouches, so a pinch start or end seen in
	/// Update is reported on the next FixedUpdate.
	/// </summary>
	private bool notifyPinchBegan;
	private bool notifyPinchEnd;
	private bool pinching;
	private MyTouchClasses.MyPinch pinch;
	private Vector3 lastMousePos;

	// Tap detection stuff
	private float tapTime;
	private float tapDistance;

	void Awake() {
		tapTime = 0.5f;
		// The tap radius is a sixth of an inch in pixels, stored squared so it can be compared
		// with sqrMagnitude. For example, 326 dpi gives about 54.3 px (about 2952 squared); when
		// Screen.dpi is 0, the 64 px fallback gives 4096.
		tapDistance = (Screen.dpi / 6f);
		if(tapDistance <= 0)
			tapDistance = 64f;
		tapDistance = tapDistance * tapDistance;
		useMouse = true;
		pinching = false;

		useMouse = false;
		pinch = new MyTouchClasses.MyPinch ();
	}
	
	// Use this for initialization
	void Start () {
		// The masks serve only the UI hit test in executeTouches, which also runs only when
		// checkUICameras is set.
		if(checkUICameras) {
			int numCams = Mathf.Min(cameras.Count, layers.Count);
			cameraLayers = new List<int>();
			for(int i=0; i<numCams; i++) {
				int layer = 1 << LayerMask.NameToLayer(layers[i]);
				cameraLayers.Add(layer);
			}
		}
	}
	
	/// <summary>
	/// Records queued but not yet dispatched are handed back to the shared pool.
	/// </summary>
	void OnDestroy() {
		for(int i=0; i<touches.Count; i++) {
			MyTouchClasses.touchPool.ReturnToPool(touches[i]);
		}
		touches.Clear();
	}
	
	// Update is called once per frame
	void Update () {
		checkTouches();
	}

	/// <summary>
	/// Reflects a point through the screen centre; mouse pinches use the result as the simulated
	/// second finger. For example, on an 800x600 screen (100, 200) becomes (700, 400). The centre
	/// uses integer division, so an odd size rounds down.
	/// </summary>
	Vector3 ScreenMirror(Vector3 screenPos){
		Vector3 mirrored = screenPos;
		float middle = Screen.width/2;
		mirrored.x = middle + (middle-screenPos.x);
		middle = Screen.height/2;
		mirrored.y = middle + (middle-screenPos.y);

		return mirrored;
	}

	protected void checkTouches() {
		bool wasPinchingBefore = pinching;

		if(useMouse) {
			// Holding LeftControl with the left button makes a pinch whose second finger mirrors
			// the pointer and moves opposite to it.
			if(Input.GetKey(KeyCode.LeftControl) && Input.GetMouseButton(0)) {
				pinching = true;

				Vector3 mousePos = Input.mousePosition;

				pinch.fingerId_1 = 0;
				pinch.position_1 = mousePos;
				pinch.position_delta_1 = Input.mousePosition-lastMousePos;

				pinch.fingerId_2 = 0;
				mousePos = ScreenMirror(mousePos);
				pinch.position_2 = mousePos;
				pinch.position_delta_2 = -pinch.position_delta_1;
				
				pinch.middlePos = (pinch.position_1 + pinch.position_2) * 0.5f;
			}
			else {
				pinching = false;
			}

			// Mouse input is queued as finger 0 only while not pinching: button down, up and held
			// map to Began, Ended and Moved. A Began record stores its position in deltaPosition
			// rather than a movement.
			if(!pinching) {
				MyTouchClasses.MyFingerInfo mfi;
				touchesInfo.TryGetValue(0, out mfi);
				if(mfi == null) {
					mfi = new MyTouchClasses.MyFingerInfo();
					mfi.ngui = false;
					touchesInfo.Add(0, mfi);
				}
				
				if(Input.GetMouseButtonDown(0)) {
					MyTouchClasses.MyTouch touch = MyTouchClasses.touchPool.GetFromPool();
					touch.fingerId = 0;
					touch.time = Time.time;
					touch.phase = TouchPhase.Began;
					touch.position = Input.mousePosition;
					touch.deltaPosition = Input.mousePosition;
					touches.Add(touch);
				}
				else if(Input.GetMouseButtonUp(0)) {
					MyTouchClasses.MyTouch touch = MyTouchClasses.touchPool.GetFromPool();
					touch.fingerId = 0;
					touch.time = Time.time;
					touch.phase = TouchPhase.Ended;
					touch.position = Input.mousePosition;
					touch.deltaPosition = Input.mousePosition - lastMousePos;
					touches.Add(touch);
				}
				else if(Input.GetMouseButton(0)) {
					MyTouchClasses.MyTouch touch = MyTouchClasses.touchPool.GetFromPool();
					touch.fingerId = 0;
					touch.time = Time.time;
					touch.phase = TouchPhase.Moved;
					touch.position = Input.mousePosition;
					touch.deltaPosition = Input.mousePosition - lastMousePos;
					touches.Add(touch);
				}
			}
			
			// Stored every frame in mouse mode, so the next frame's delta is the pointer movement
			// since this one.
			lastMousePos = Input.mousePosition;
		}
		else {
			// process touches
			// pinch detection
			if(Input.touches.Length==2) {
				if(Input.touches[0].phase != TouchPhase.Canceled && Input.touches[0].phase != TouchPhase.Ended &&
				   Input.touches[1].phase != TouchPhase.Canceled && Input.touches[1].phase != TouchPhase.Ended) {
					pinching = true;
					
					Touch t1 = Input.touches[0];
					Touch t2 = Input.touches[1];
					pinch.fingerId_1    = t1.fingerId;
					pinch.fingerPhase_1 = t1.phase;
					pinch.position_1    = t1.position;
					pinch.position_delta_1 = t1.deltaPosition;
					
					pinch.fingerId_2    = t2.fingerId;
					pinch.fingerPhase_2 = t2.phase;
					pinch.position_2    = t2.position;
					pinch.position_delta_2 = t2.deltaPosition;
					
					if(!wasPinchingBefore) {
						// Make a pinch only if the user moves the fingers in opposite direction.
						// Exclude the case where both fingers go in the same direction.
						float angle = Vector2.Angle(pinch.position_delta_1, pinch.position_delta_2);
						// Only the first two-finger frame is tested this way. For example, deltas
						// (10,0) and (-10,2) are about 169 degrees apart and start a pinch, while
						// (10,0) and (10,3) are about 17 degrees apart and do not.
						pinching = (angle >= 90.0f);
					}

					pinch.middlePos = (t1.position + t2.position) * 0.5f;
				}
				else {
					pinching = false;
				}
			}
			else {
				pinching = false;
			}
			
			// While pinching, no single-finger touches are queued, so begin, move, end and tap
			// callbacks pause for every finger.
			if(!pinching){
				for(int i=0; i<Input.touches.Length; i++) {
					Touch t = Input.touches[i];
					int fingerId = t.fingerId;
					
					// get info
					MyTouchClasses.MyFingerInfo mfi;
					touchesInfo.TryGetValue(fingerId, out mfi);
					if(mfi == null) {
						mfi = new MyTouchClasses.MyFingerInfo();
						mfi.ngui = false;
						touchesInfo.Add(fingerId, mfi);
					}
					
					// create pool object
					MyTouchClasses.MyTouch touch = MyTouchClasses.touchPool.GetFromPool();
					touch.fingerId = fingerId;
					touch.phase = t.phase;
					touch.position = t.position;
					// Only Moved and Ended keep Unity's delta; other phases store the position
					// there instead.
					if(touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Ended) {
						touch.deltaPosition = t.deltaPosition;
					}
					else {
						touch.deltaPosition = touch.position;
					}
					touch.time = Time.time;
					
					touches.Add(touch);
				}
			}
		}

		// Only transitions raise flags, and executeTouches clears each flag after notifying.
		if (pinching) {
			if(!wasPinchingBefore) {
				notifyPinchBegan = true;
			}
		}
		else {
			if (wasPinchingBefore) {
				notifyPinchEnd = true;
			}
		}
	}

	/// <summary>
	/// Dispatch runs on the physics tick, not every frame. Extra FixedUpdate runs in one frame find
	/// an empty list, and when none runs, queued touches wait for the next tick.
	/// </summary>
	void FixedUpdate() {
		executeTouches();
	}

	protected void executeTouches() {
		if (notifyPinchBegan) {
			notifyPinchBegan = false;
			if (onPinchBegan != null) {
				onPinchBegan(pinch);
			}
		}
		
		if (notifyPinchEnd) {
			notifyPinchEnd = false;
			if (onPinchEnd != null) {
				onPinchEnd();
			}
		}
		
		// onPinch fires every tick while pinching, but only when there is no UI detector or the
		// detector reports the scene is being selected.
		if (pinching) {
			if (onPinch != null) {
				if(uIDetection == null || uIDetection.isSelectingScene) {
					onPinch(pinch);
				}
			}
		}
	
		for(int i=0; i<touches.Count; i++) {
			MyTouchClasses.MyTouch touch = touches[i];
			MyTouchClasses.MyFingerInfo mfi = touchesInfo[touch.fingerId];
			// On Began, each camera whose pixel rect contains the touch is raycast against its own
			// layer mask, stopping at the first hit. A hit marks the finger as UI (ngui), which
			// suppresses its callbacks until its Ended.
			if(touch.phase == TouchPhase.Began && checkUICameras) {
				int numCams = cameras.Count;
				bool ourTouch = false;
				for(int j=0; j<numCams && !ourTouch; j++) {
					Camera cam = cameras[j];
					if(cam.pixelRect.Contains(touch.position)) {
						ray = cam.ScreenPointToRay(touch.position);
						if(Physics.Raycast(ray, Mathf.Infinity, cameraLayers[j])) {
							mfi.ngui = true;
							ourTouch = true;
						}
					}
				}
			}
			
			switch(touch.phase) {
			case TouchPhase.Began: 
				
				if (!mfi.ngui) { // not a NGUI control
					mfi.startPosition = touch.position;
					mfi.startTime = touch.time;
					mfi.checkSwipe = true;
					if(onTouchBegan != null) {
						onTouchBegan(touch.fingerId, touch.position);
					}
				}
				break;
			case TouchPhase.Ended:
				if (!mfi.ngui) {
					if(onTouchEnd != null) {
						onTouchEnd(touch.fingerId, touch.position, touch.deltaPosition);
					}
					
					// Check if its a tap
					float duration = touch.time-mfi.startTime;
					if(duration<tapTime) {
						Vector2 diff = (touch.position - mfi.startPosition);
						if(uIDetection == null || (uIDetection.wasSelectingScene && uIDetection.justPressedUp)) {
							if (onTap != null) {
								
								if (diff.sqrMagnitude < tapDistance) {
									onTap (touch.fingerId, touch.position);
								}
							}
						}
					}
				}
				
				// Cleared on every ended touch, UI or not, so the finger starts fresh next time.
				mfi.ngui = false;
				break;
			case TouchPhase.Moved:
				if(!mfi.ngui) {
					if(onTouchMove != null) {
						if(uIDetection == null || uIDetection.isSelectingScene) {
							onTouchMove(touch.fingerId, touch.position, touch.deltaPosition);
						}
					}
				}
				break;
			}

			// A swipe fires when the displacement along an axis, divided by the elapsed time,
			// exceeds one screen width (or height) per second. Its direction is the sign of
			// movement on each axis that passed, and checkSwipe then stops further checks for that
			// axis. For example, on a 1000 px wide screen, moving 300 px right in 0.2 s is 1500
			// px/s and gives (1, 0).
			if (mfi.checkSwipe) {
				Vector2 swipeDir = Vector2.zero;
				float t = (touch.time - mfi.startTime);
				if(t > 0.0f) {
					float velocityX = mfi.startPosition.x - touch.position.x;
					if(Mathf.Abs(velocityX)/t > Screen.width) {
						mfi.checkSwipe = false;
						swipeDir.x = -velocityX/Mathf.Abs(velocityX);
					}
					float velocityY = mfi.startPosition.y - touch.position.y;
					if(Mathf.Abs(velocityY)/t > Screen.height) {
						mfi.checkSwipe = false;
						swipeDir.y = -velocityY/Mathf.Abs(velocityY);
					}
					
					if(swipeDir != Vector2.zero && onSwipe != null) {
						onSwipe(touch.fingerId, mfi.startPosition , swipeDir);
					}
				}
			}
			
			// Give it back to pool!
			MyTouchClasses.touchPool.ReturnToPool(touch);
		}
		
		// Clean touches
		touches.Clear();

		// Detection Stuff
		if(uIDetection != null){
			// Cleared after each dispatch, so a release counts toward taps in only one tick.
			uIDetection.justPressedUp = false;
		}
	}
}
