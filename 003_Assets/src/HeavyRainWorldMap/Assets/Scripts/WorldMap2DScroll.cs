using System;
using UnityEngine;

#region NGUI things
[RequireComponent(typeof(UIWidget))]
#endregion
public class WorldMap2DScroll : MonoBehaviour
{
    public bool debug = true;
    private bool lastDebug = false;
    private Transform mapRoot;
    #region NGUI things
    // The scrollable map
    private int mapAreaWidth = 0;
    private int mapAreaHeight = 0;
    private int mapAreaMinX = 0;
    private int mapAreaMaxX = 0;
    private int mapAreaMinY = 0;
    private int mapAreaMaxY = 0;
    private int mapAreaMinXOrig = 0;
    private int mapAreaMaxXOrig = 0;
    private int mapAreaMinYOrig = 0;
    private int mapAreaMaxYOrig = 0;
    public UISprite mapBackground;
    public UIWidget draggableArea;
    private UIDragScrollView uiDragScrollView = null;
    // The map window
    private float windowX = 0;
    private float windowY = 0;
    private int windowWidth = 0;
    private int windowHeight = 0;
    public UIPanel windowPanel;
    private Transform windowTransform = null;
    private float windowMissionsLogWidth = 0;
    public UISprite windowBackground;
    private float windowCenterOffX = 0;
    #endregion

    private ScrollMovementConfig scrollMovementConfig;
    /// <summary>
    /// -1 means no animated scroll is running; any other value is the Time.time at which it
    /// started.
    /// </summary>
    private float scrollStartTime = -1;
    private Vector2 scrollEndOffset = Vector2.zero;
    public float scrollSpeed = 0;

    private EventDelegate.Callback onScrollDone = null;
    private UIScrollView scrollView = null;

    #region Zooming world map
    private float minZoomAllowed = 1.0f;
    public float maxZoomAllowed = 2.0f;
    private float maxZoomAllowedAfterPinching = 1.5f;
    private float zoom = 1.0f;
    /// <summary>
    /// -1 means no zoom animation; Update eases zoom towards this value.
    /// </summary>
    private float zoomRequested = -1;
    // Used to correctly pinch our map
    private Vector2 pinchAtPos;
    private Vector2 scrollOffset;
    // Using ZoomableRegions we need an extra bool to remember if UiIsActive is true or false, as we'll change draggable area position
    private bool uiIsEnabled = false;
    #endregion

    private static float MIN_SCROLL_DISTANCE_TO_MOVE = 2;
    /// <summary>
    /// Squared so it can be compared with SqrMagnitude without a square root: 2 units gives 4.
    /// </summary>
    private static float MIN_SCROLL_DISTANCE_TO_MOVE_SQR = MIN_SCROLL_DISTANCE_TO_MOVE * MIN_SCROLL_DISTANCE_TO_MOVE;

    #region Unity methods
    private void Start()
    {
        SetDebug(debug);
        if (scrollView != null)
        {
            scrollView.scrollWheelFactor = 0;
        }
    }

    private void OnDestroy()
    {
        // Avoid memory leaks
        mapRoot = null;
        mapBackground = null;
        draggableArea = null;
        uiDragScrollView = null;
        windowPanel = null;
        windowTransform = null;
        windowBackground = null;
        scrollView = null;
    }

    private void Update()
    {
        // Compared against the last applied value so that toggling debug at runtime shows or hides
        // the background sprites.
        if (lastDebug != debug)
        {
            lastDebug = debug;
            SetDebug(debug);
        }

        ScrollUpdate();

        if (zoomRequested > -1)
        {
            // Each frame covers about 8 * deltaTime of the remaining gap, so at 60 fps that is
            // about 13%. It snaps once within 0.01, because the lerp alone would never reach the
            // target. DoSetZoom pivots on the pinchAtPos and scrollOffset stored earlier.
            float newZoom = Mathf.Lerp(zoom, zoomRequested, 8.0f * Time.deltaTime);
            if (Mathf.Abs(zoomRequested - newZoom) < 0.01f)
            {
                newZoom = zoomRequested;
                zoomRequested = -1;
            }
            DoSetZoom(newZoom);
        }
    }
    #endregion

    #region Position and scroll management
    /// <summary>
    /// Keeps the unpadded corners so SetWindow always pads from these values, and repeated calls
    /// don't keep growing the area. SetWindow reads them, so it must run after this.
    /// </summary>
    public void SetMapRoot(Transform _map, int _minX, int _maxX, int _minY, int _maxY)
    {
        NGUITools.SetParentToChild(windowPanel.gameObject, _map.gameObject, true);
        mapRoot = _map;
        SetMapCorners(_minX, _maxX, _minY, _maxY);
        mapAreaMinXOrig = mapAreaMinX;
        mapAreaMaxXOrig = mapAreaMaxX;
        mapAreaMinYOrig = mapAreaMinY;
        mapAreaMaxYOrig = mapAreaMaxY;
    }

    private void SetMapCorners(int _minX, int _maxX, int _minY, int _maxY)
    {
        mapAreaMinX = _minX;
        mapAreaMaxX = _maxX;
        mapAreaMinY = _minY;
        mapAreaMaxY = _maxY;
        UpdateMapRoot();
    }

    /// <summary>
    /// Corners are scaled by the current zoom and truncated to int. In NGUI y goes down, so minY is
    /// the top edge and is larger than maxY: minY 500, maxY -500 gives a height of 1000.
    /// </summary>
    private void UpdateMapRoot()
    {
        if (mapRoot != null)
        {
            Vector3 localScale = mapRoot.localScale;
            int minX = (int)(mapAreaMinX * localScale.x);
            int maxX = (int)(mapAreaMaxX * localScale.x);
            int minY = (int)(mapAreaMinY * localScale.y);
            int maxY = (int)(mapAreaMaxY * localScale.y);
            mapAreaWidth = maxX - minX;
            mapAreaHeight = minY - maxY;

            // Use all the process above to allow zooming
            // IMPORTANT: Zoom affect the center, as we're scaling the map root centered
            // We have two cases:
            //     * Map is smaller/equal than window size
            float x = (windowWidth - mapAreaWidth) / 2;
            if (x < 0) x = 0;       // Ok, this means that we can scroll the map (map is showing partially incomplete)
            float y = (windowHeight - mapAreaHeight) / 2;
            if (y < 0) y = 0;       // Ok, this means that we can scroll the map (map is showing partially incomplete)
            // Shifts the root so the map's min corner lands at (x, -y) in panel space.
            Vector3 mapRootPos = new Vector3(-minX + x, -minY - y, 1);
            mapRoot.localPosition = mapRootPos;

            if (mapBackground != null)
            {
                mapRootPos = new Vector3(x, -y);
                mapBackground.transform.localPosition = mapRootPos;
                mapBackground.width = mapAreaWidth;
                mapBackground.height = mapAreaHeight;
            }
        }
    }

    private void UpdateDraggableArea()
    {
        if (draggableArea != null)
        {
            if (uiDragScrollView == null)
            {
                uiDragScrollView = draggableArea.GetComponent<UIDragScrollView>();
            }

            // Z depends on uiIsEnabled, see GetDraggableAreaZ.
            Vector3 draggableAreaPos = new Vector3(0, 0, GetDraggableAreaZ());
            draggableArea.transform.localPosition = draggableAreaPos;
            // This allow us to never end outside the map
            draggableArea.width = mapAreaWidth > windowWidth ? mapAreaWidth : windowWidth;
            draggableArea.height = mapAreaHeight > windowHeight ? mapAreaHeight : windowHeight;

            BoxCollider boxCollider = draggableArea.GetComponent<BoxCollider>();
            if (boxCollider != null)
            {
                // The collider is anchored at the top-left, so its centre is (w/2, -h/2):
                // 2000x1000 gives (1000, -500). Size keeps z = 1 from Vector3.one.
                Vector3 center = Vector3.zero;
                center.x = draggableArea.width / 2;
                center.y = -draggableArea.height / 2;
                boxCollider.center = center;

                center = Vector3.one;
                center.x = draggableArea.width;
                center.y = draggableArea.height;
                boxCollider.size = center;
            }
        }
    }

    /// <summary>
    /// draggableArea must be assigned.
    /// </summary>
    public int GetDraggableAreaWidth()
    {
        return draggableArea.width;
    }

    public int GetDraggableAreaHeight()
    {
        return draggableArea.height;
    }

    public void SetIsDraggable(bool _value)
    {
        // Reads the property, which looks up the panel's UIScrollView on first use; the field may
        // still be null at that point.
        UIScrollView scrollView = ScrollView;
        if (scrollView != null)
        {
            scrollView.enabled = _value;
            scrollView.ResetDrag();
        }
    }

    public Vector2 GetWindowPos()
    {
        Vector2 pos;
        pos.x = windowX;
        pos.y = windowY;
        return pos;
    }

    public Vector2 GetWindowSize()
    {
        Vector2 pos;
        pos.x = windowWidth;
        pos.y = windowHeight;
        return pos;
    }

    /// <summary>
    /// Must be called after SetMapRoot. Example: window 1000x600 with a log width of 100 gives
    /// halfWidth 600 and halfHeight 300. The corners then become minX-600, maxX+600, minY+300 and
    /// maxY-300, and the draggable area and zoom are recomputed from them.
    /// </summary>
    public void SetWindow(float _x, float _y, int _width, int _height, float _missionsLogWidth)
    {
        windowX = _x;
        windowY = _y;
        windowWidth = _width;
        windowHeight = _height;
        windowMissionsLogWidth = _missionsLogWidth;
        windowTransform = transform;
        // As we need to specify positions with position relatives to the camera following NGUI rules,
        // Camera is in (0,0). So it's easy to show pin wherever we want, but we need to specify our
        // window position, which is at left-bottom corner, so need to add resolution width, and substract resolution width.
        Vector3 pos = new Vector3(windowX, windowY, 0);
        windowTransform.localPosition = pos;

        if (windowPanel != null)
        {
            // IMPORTANT: We need to translate our clipping area this way:
            //     + If ortho cam is 0,0, we need X and Y to be width/2, -height/2
            //     + The +X has this distance from ortho cam origin: width/2
            //     + The -Y has thid distance from ortho cam origin: height/2
            Vector4 windowClipping = new Vector4(windowWidth / 2, -windowHeight / 2, windowWidth, windowHeight);
            windowPanel.baseClipRegion = windowClipping;
        }

        if (windowBackground != null)
        {
            windowBackground.width = windowWidth;
            windowBackground.height = windowHeight;
        }

        // Then, adjust maximum scroll
        // SCROLLING WITH HORIZONTAL EXTRA SPACE TO MOVE TO THE CENTER
        // This will make our scroll to have extra space for scrolling and be able to put map centered on the right
        // We only need to take care of scrolling to the left, because our start position is 0,0 so, clipping work up to screen as start position
        // Then, we need to take care about end position. This means that our window will be able to end beyond current window max Y:
        //    * Window width/2: To allow us to show first screen from left
        //    With that we can use the next comparation:
        //       + We need to compare from the center of the screen to know if we can complete our window
        //       + We need to specify that center is window size + left size scroll
        //       + Left size of the map is 0
        //       + Horizontal max scroll is width/2
        // VERTICAL SCROLLING
        //    * Window height/2: To allow us to show first screen from bottom side
        //       + We need to compare from the center of the screen to know if we can complete our window
        //       + We need to specify that center is window size + bottom size scroll
        //       + Bottom size of the map is 0
        //       + Vertical max scroll is -height/2
        int halfWidth = windowWidth / 2 + (int)_missionsLogWidth;
        int halfHeight = windowHeight / 2;
        SetMapCorners(mapAreaMinXOrig - halfWidth,
                      mapAreaMaxXOrig + halfWidth,
                      mapAreaMinYOrig + halfHeight,
                      mapAreaMaxYOrig - halfHeight);
        UpdateDraggableArea();
        InitZoom();
    }

    public void SetWindowCenterOffX(float _value, bool _playAnim)
    {
        if (_playAnim)
        {
            Vector2 offsetAtEnd = GetScrollOffset();
            // First change offset to current - old centerOff + new centerOff
            Vector2 endOffset = offsetAtEnd;
            // Example: current x 300, old offset 50, new 120 gives a target of 370.
            endOffset.x += -windowCenterOffX + _value;
            ClampScrollOffset(ref endOffset);
            ScrollMovementConfig config = new ScrollMovementConfig();
            config.SetupConstant(1.0f / 5.0f); // 200ms
            MoveScrollToOffset(endOffset, !_playAnim, config);

            // Now change offset to current + new centerOff
            endOffset = offsetAtEnd;
            endOffset.x += _value;
            ClampScrollOffset(ref endOffset);
            // Change center after updating scroll offset so the camera doesn't jump
            windowCenterOffX = (endOffset - offsetAtEnd).x;
        }
        else
        {
            windowCenterOffX = _value;
        }
    }

    public void StopScrollCentered()
    {
        // Animated moves disable dragging, so dragging is only given back if a move was running
        // and the UI is enabled. A pending onScrollDone is not invoked here.
        if ((scrollStartTime > -1) && uiIsEnabled)
        {
            SetIsDraggable(true);
        }
        scrollStartTime = -1;
    }

    public void SetScrollCenteredAtPosition(Vector3 _pos, bool _immediately, EventDelegate.Callback _onDone = null)
    {
        if (windowPanel != null)
        {
            _pos *= zoom;
            // Transform our position into draggable panel space
            _pos += mapRoot.localPosition;
            // First do without constraints to know where we'll be at the end
            float x = _pos.x - windowWidth / 2 + windowCenterOffX;
            // And set constraints X
            if (x < 0)
            {
                x = 0;
            }
            else if (draggableArea.width - x < windowWidth)
            {
                x = draggableArea.width - windowWidth;
            }
            // Now Y
            float y = _pos.y + windowHeight / 2;
            if (y > 0)
            {
                y = 0;
            }
            else if (draggableArea.height + y < windowHeight)
            {
                y = -(draggableArea.height - windowHeight);
            }
            ScrollMovementConfig config = new ScrollMovementConfig();
            config.SetupAccelerated(scrollSpeed);
            MoveScrollToOffset(new Vector2(x, y), _immediately, config, _onDone);
        }
    }

    /// <summary>
    /// Returns the Vector2 clipOffset widened to a Vector3 with z = 0.
    /// </summary>
    public Vector3 GetScrollOffset()
    {
        return windowPanel.clipOffset;
    }

    /// <summary>
    /// The x upper test only runs when x &gt;= 0. Both ranges hold only while the map is at least
    /// as large as the window.
    /// </summary>
    private void ClampScrollOffset(ref Vector2 _offset)
    {
        // Clamp to bounds
        if (_offset.x < 0)
        {
            _offset.x = 0;
        }
        else if (_offset.x > mapAreaWidth - windowWidth)
        {
            _offset.x = mapAreaWidth - windowWidth;
        }

        if (_offset.y > 0)
        {
            _offset.y = 0;
        }
        else if (_offset.y < -(mapAreaHeight - windowHeight))
        {
            _offset.y = -(mapAreaHeight - windowHeight);
        }
    }

    public void MoveDeltaScrollImmediately(Vector2 _delta)
    {
        Vector2 current = GetScrollOffset();
        Vector2 next = current + _delta;

        // Clamp to bounds
        ClampScrollOffset(ref next);
        MoveScrollToOffset(next, true, ScrollMovementConfig.empty);
    }

    /// <summary>
    /// A running animated move is cancelled and its callback fired first, before the new move
    /// starts. An immediate move calls _onDone synchronously. An animated move disables dragging
    /// until it arrives.
    /// </summary>
    private void MoveScrollToOffset(Vector2 _offset, bool _immediately, ScrollMovementConfig _movementConfig, EventDelegate.Callback _onDone = null)
    {
        // As we might sync this function with previous one, first reset all internal variables to start a new movement
        if (scrollStartTime != -1)
        {
            scrollStartTime = -1;
            if (onScrollDone != null)
            {
                onScrollDone();
                onScrollDone = null;
            }
        }

        scrollEndOffset = _offset;
        ClampScrollOffset(ref scrollEndOffset);

        if (_immediately)
        {
            SetScrollOffset(scrollEndOffset);
            scrollStartTime = -1;
            if (_onDone != null)
            {
                _onDone();
            }
        }
        else
        {
            SetIsDraggable(false);
            onScrollDone = _onDone;
            scrollStartTime = Time.time;
            scrollMovementConfig = _movementConfig;

            if (scrollMovementConfig.Type == EScrollMovementType.Constant)
            {
                //Calculate speed
                Vector2 diff = _offset - windowPanel.clipOffset;
                // Speed comes from the unclamped target: 300 units over 0.2 s gives 1500 units/s.
                scrollMovementConfig.Speed = diff.magnitude / scrollMovementConfig.Time;
            }
        }
    }

    /// <summary>
    /// NGUI scrolling: the clip offset moves one way and the panel transform the opposite way. This
    /// keeps the clip region fixed on screen while the content appears to move.
    /// </summary>
    private void SetScrollOffset(Vector2 _offset)
    {
        ClampScrollOffset(ref _offset);

        // Check panel class file to understand what we are doing here:
        // + Set position only to window panel clip offset
        // + Set position inverse in map total root
        // Finally both position have to be synced... in theory! xD
        Transform t = windowPanel.transform;
        windowPanel.clipOffset = _offset;
        Vector3 pos = t.localPosition;
        pos.x = -_offset.x;
        pos.y = -_offset.y;
        t.localPosition = pos;
    }

    /// <summary>
    /// Arrival is either within about 0.32 units (squared distance &lt; 0.1) or a step that
    /// overshoots. Overshooting flips the direction, which makes the dot product &lt;= 0.
    /// </summary>
    private void ScrollUpdate()
    {
        // Perform active scroll to final direction
        if (scrollStartTime > -1)
        {
            Vector2 currentOffset = windowPanel.clipOffset;
            Vector2 desiredDir = scrollEndOffset - currentOffset;
            float desiredDirSqrMag = desiredDir.SqrMagnitude();
            // First check if we arrived to the end
            bool bArrived = desiredDirSqrMag < 0.1f;
            if (!bArrived)
            {
                // Normalize direction to get gravity direction
                desiredDir.Normalize();

                float speed = scrollMovementConfig.Speed;
                switch(scrollMovementConfig.Type)
                {
                    case EScrollMovementType.Accelerated:
                        Vector2 prevOffset = windowPanel.clipOffset;
                        // Lerping by speed * deltaTime of the remainder slows down forever near
                        // the end. Steps are therefore at least 2 units while 2 or more units
                        // remain.
                        currentOffset = Vector2.Lerp(windowPanel.clipOffset, scrollEndOffset, speed * Time.deltaTime);
                        Vector2 diff = currentOffset - prevOffset;
                        if ((diff.SqrMagnitude() < MIN_SCROLL_DISTANCE_TO_MOVE_SQR) && (MIN_SCROLL_DISTANCE_TO_MOVE_SQR <= desiredDirSqrMag))
                        {
                            currentOffset = prevOffset + desiredDir * MIN_SCROLL_DISTANCE_TO_MOVE;
                        }
                        break;

                    case EScrollMovementType.Constant:
                        // Constant speed along the direction; any overshoot is caught by the dot
                        // test below.
                        currentOffset += desiredDir * speed * Time.deltaTime;
                        break;
                }

                // Check if we arrive comparing our current offset vs destination offset and see if direction changed
                // IMPORTANT: Do this after update because is what we animated in this frame before dragging the controller
                Vector2 newDesiredDir = scrollEndOffset - currentOffset;
                newDesiredDir.Normalize();
                float dot = Vector2.Dot(newDesiredDir, desiredDir);
                bArrived = dot <= 0;
            }

            if (bArrived)
            {
                // Reset scroll times to avoid keep travelling a small distance because of direction issue when reaching the end
                // Direction issue means that dragable area will be static but dragging is on, but our current direction is changed
                // and then we don't stop scrolling.
                currentOffset = scrollEndOffset;
                scrollStartTime = -1;
                if (uiIsEnabled)
                {
                    SetIsDraggable(true);
                }
            }

            // Do update
            SetScrollOffset(currentOffset);

            // Do this after change offset to allow offset updates when scroll is finished
            if (scrollStartTime == -1)
            {
                if (onScrollDone != null)
                {
                    onScrollDone();
                }
            }
        }
    }
    #endregion

    #region Zoom
    public UIScrollView ScrollView
    {
        get
        {
            if ((scrollView == null) && (windowPanel != null))
            {
                scrollView = windowPanel.GetComponent<UIScrollView>();
            }
            return scrollView;
        }
    }

    private void SetDebug(bool _value)
    {
        if (windowBackground != null)
        {
            NGUITools.SetActiveSelf(windowBackground.gameObject, _value);
        }

        if (mapBackground != null)
        {
            NGUITools.SetActiveSelf(mapBackground.gameObject, _value);
        }
    }

    /// <summary>
    /// Example: a log width of 250 in a 1000-wide window gives 0.5. minZoomNeeded makes the zoomed
    /// map at least as tall as the window: 600 / 500 gives 1.2 + 0.001 = 1.201. mapAreaHeight here
    /// is the padded, scaled height.
    /// </summary>
    private void InitZoom()
    {
        // Minimum zoom to allow so long scrolling
        minZoomAllowed = windowMissionsLogWidth / (windowWidth / 2.0f);

        // Calculate minimum zoom to cover whole window height
        float minZoomNeeded = (float)Math.Round((double)windowHeight / (double)mapAreaHeight, 3) + 0.001f;

        // Finally if min zoom needed is higher than min zoom allowed, replace min zoom allowed by min zoom needed
        if (minZoomNeeded > minZoomAllowed)
        {
            minZoomAllowed = minZoomNeeded;
        }

        // And finally, if min zoom is bigger than 1, let's zoom!
        if (minZoomAllowed > 1)
        {
            SetZoom(minZoomNeeded);
        }
    }

    #region Pinch to Zoom
    public float MinZoomAllowed
    {
        get
        {
            return minZoomAllowed;
        }
    }

    public float MaxZoomAllowed
    {
        get
        {
            return maxZoomAllowed;
        }
    }

    public float GetZoom()
    {
        return zoom;
    }

    /// <summary>
    /// _pinchAtPos is in window pixels with the origin at the bottom-left. The offset is stored
    /// before zooming so DoSetZoom can keep the pinched point under the fingers.
    /// </summary>
    public void SetZoomAtPos(float _value, Vector2 _pinchAtPos)
    {
        if ((mapRoot != null) && (zoom != _value))
        {
            // We need to save position to zoom where we pinched
            pinchAtPos = _pinchAtPos;
            // Since zoom change window size which change scroll pulling positions,
            // we need to save last scroll offset in case we need to adjust position at the end 
            scrollOffset = GetScrollOffset();

            DoSetZoom(_value);
        }
    }

    private void DoSetZoom(float _value)
    {
        if (zoom != _value)
        {
            // First of all we need to store world state before zoom change
            // This allow us to zoom where we clicked correctly

            // Remove Y flipping, because NGUI is flipping our clipping and consequently, clipping offset
            Vector2 pinchPos = new Vector2(pinchAtPos.x, windowHeight - pinchAtPos.y);

            // Then let's see current valid region where we're zooming
            Vector2 regionPos;
            regionPos.x = scrollOffset.x;
            regionPos.y = scrollOffset.y;
            regionPos.y *= -1;
            // Get pinch point view: This means where in the view we're pinching
            Vector2 pinchInView = regionPos + pinchPos;
            Vector2 pinchInWorld = pinchInView / zoom;
            // Now we need to set this point in window as the new pivot for our zooming
            // Set same pinch for our new zoom to see where it is in the world
            Vector2 newPinchInView = pinchInWorld * _value;
            // Get new pinch at view distance
            Vector2 viewOffset = newPinchInView - pinchPos;
            viewOffset.y *= -1;
            // Calculate distance we need to move camera
            Vector2 distance = viewOffset - scrollOffset;

            scrollOffset = viewOffset;
            zoom = _value;
            mapRoot.localScale = new Vector3(zoom, zoom, 1);
            UpdateMapRoot();
            UpdateDraggableArea();

            // Finally scroll map to our initial offset in case it was outside limits
            Vector2 currOffset = GetScrollOffset();
            // The delta is added to the offset left after the layout update, and SetScrollOffset
            // clamps the result.
            viewOffset = currOffset + distance;
            Vector2 resultOffset = viewOffset;
            ClampScrollOffset(ref resultOffset);
            SetScrollOffset(viewOffset);
            // We need to reset the scroll momentum, as offset is changed by somewhere else...
            ScrollView.currentMomentum = Vector3.zero;
            ScrollView.SetBoundsDirty();
        }
    }

    public void SetZoom(float _value)
    {
        if (mapRoot != null)
        {
            // First of all we need to store world state before zoom change
            // This allow us to zoom where we clicked correctly
            Vector2 regionPos = GetScrollOffset();
            float viewX = (windowWidth / 2 + regionPos.x) / mapAreaWidth;
            float viewY = (windowHeight / 2 - regionPos.y) / mapAreaHeight;

            // Update zoom
            zoom = _value;
            mapRoot.localScale = new Vector3(zoom, zoom, 1);
            UpdateMapRoot();
            UpdateDraggableArea();

            // Set Zoom to where we zoom was at
            regionPos.x = viewX * mapAreaWidth - windowWidth / 2;
            regionPos.y = -(viewY * mapAreaHeight - windowHeight / 2);
            SetScrollOffset(regionPos);
            // We need to reset the scroll momentum, as offset is changed by somewhere else...
            ScrollView.currentMomentum = Vector3.zero;
            ScrollView.SetBoundsDirty();
        }
    }
    #endregion

    #region Events
    public void OnPinchEnd()
    {
        // We will only reset zoom if we're exceeding maximum zoom allowed
        if (zoom > maxZoomAllowedAfterPinching)
        {
            // We only request zoom to be able to move to nearest zoom point in a smart way
            zoomRequested = maxZoomAllowedAfterPinching;
            scrollOffset = GetScrollOffset();
        }
    }
    #endregion
    #endregion

    #region Keep scroll secondary states
    public void EnableUi()
    {
        SetUiIsEnabled(true);
    }

    public void DisableUi()
    {
        SetUiIsEnabled(false);
    }

    /// <summary>
    /// Moves the draggable area's z to match the flag and toggles dragging to match.
    /// </summary>
    private void SetUiIsEnabled(bool _value)
    {
        uiIsEnabled = _value;
        if (draggableArea != null)
        {
            Transform t = draggableArea.transform;
            Vector3 localPosition = t.localPosition;
            localPosition.z = GetDraggableAreaZ();
            draggableArea.transform.localPosition = localPosition;
            SetIsDraggable(_value);
        }
    }

    private float GetDraggableAreaZ()
    {
        return (uiIsEnabled ? 1.1f : 0.2f);
    }

    #endregion

    private enum EScrollMovementType
    {
        Accelerated,
        Constant
    }

    /// <summary>
    /// A value type: MoveScrollToOffset keeps a copy and writes Speed only into that copy. The
    /// empty config is Accelerated with speed 0 and time 0, and is used only for immediate moves.
    /// Reset marks the field the chosen type doesn't use with -1.
    /// </summary>
    private struct ScrollMovementConfig
    {
        private EScrollMovementType type;
        private float time;
        private float speed;

        public static ScrollMovementConfig empty = new ScrollMovementConfig();

        #region Access methods
        public EScrollMovementType Type
        {
            get
            {
                return type;
            }
        }

        public float Speed
        {
            get
            {
                return speed;
            }
            set
            {
                speed = value;
            }
        }

        public float Time
        {
            get
            {
                return time;
            }
        }
        #endregion

        private void Reset()
        {
            time = -1;
            speed = -1;
        }

        public void SetupAccelerated(float _speed)
        {
            Reset();
            type = EScrollMovementType.Accelerated;
            speed = _speed;
        }

        public void SetupConstant(float _time)
        {
            Reset();
            type = EScrollMovementType.Constant;
            time = _time;
        }
    }
}
