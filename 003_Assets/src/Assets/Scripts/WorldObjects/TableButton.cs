/*
 * Pairs a side-mission pointer button with a countdown panel that sits over a 3D object in the
 * world. Setup hooks the Follow3D component to the tracked transform and UI camera, places the
 * timer panel at an anchor offset from that object, and colours the button by the mission's
 * difficulty. The timer panel starts hidden. Showing it sets the countdown and widens the follow
 * component's halfSize.x to the widget bounds, and hiding resets that width to zero. The remaining
 * properties forward to the button and read false when it is absent.
 */
using UnityEngine;

//-----------------------------------------------------
// TableButton
//-----------------------------------------------------
// Componet per a optimitzar la gestió del grup de 
// botó i timer per a les missions secundàries.
//-----------------------------------------------------
public class TableButton : MonoBehaviour
{
    public Follow3D follow;
    /// <summary>
    /// Filled lazily from Camera.main the first time the panel position is computed.
    /// </summary>
    private Camera mainCamera;
    public MissionPointerView button;
    public GameObject timerPanel;
    /// <summary>
    /// Set only in Setup, and only when both a follow component and a timer panel exist; while it
    /// is null no repositioning happens.
    /// </summary>
    private Transform timerPanelAnchor;
    public CountdownTimer countdownTimer;

    /// <summary>
    /// When true, the panel is placed once in Setup; when false, Update re-projects it every frame
    /// to track the moving target.
    /// </summary>
    public bool timerPanelRunOnlyOnce = true;

    void Awake()
    {
        // Makes sure the panel starts hidden before any Setup or ShowTimerPanel call.
        HideTimerPanel();
    }

    void Update()
    {
        if (!timerPanelRunOnlyOnce && timerPanelAnchor != null)
        {
            CalculateTimerPanelPosition();
        }
    }

    //-----------------------------------------------
    // Setup
    //-----------------------------------------------
    public void Setup(Transform _follow, Camera _camera, Transform _timerPanelAnchor, Mission _mission)
    {
        if (follow != null)
        {
            follow.follow = _follow;
            follow.uiCam = _camera;
            if (_timerPanelAnchor != null && timerPanel != null)
            {
                timerPanelAnchor = _timerPanelAnchor;
                // Positions the panel immediately so it is placed even when per-frame updates are
                // off.
                CalculateTimerPanelPosition();
            }
        }

        if (button != null)
        {
            // The button takes the mission's difficulty colour.
            button.SetupAsSideMission(_mission.DifficultyColor, false);
        }
    }

    public bool IsActive
    {
        set
        {
            // Switches the whole object, so the button and the timer panel change together.
            NGUITools.SetActive(this.gameObject, value);
        }
    }

    public bool ButtonIsEnabled
    {
        get
        {
            // Both getters read false when no button is assigned.
            bool ret = false;
            if (button != null)
            {
                ret = button.IsEnabled;
            }
            return ret;
        }

        set
        {
            if (button != null)
            {
                button.IsEnabled = value;
            }
        }
    }

    public bool ButtonIsVisible
    {
        get
        {
            bool ret = false;
            if (button != null)
            {
                ret = button.IsVisible;
            }
            return ret;
        }

        set
        {
            if (button != null)
            {
                button.IsVisible = value;
            }
        }
    }

    public bool ButtonIsActive
    {
        set
        {
            if (button != null)
            {
                button.IsActive = value;
            }
        }
    }

    public void SetButtonOnClick(EventDelegate.OnClickInGameObjectDelegate _value)
    {
        if (button != null)
        {
            // Setting a handler also makes the button clickable.
            button.SetIsClickable(true);
            button.SetOnClickDelegate(_value);
        }
    }

    private void CalculateTimerPanelPosition()
    {
        if (timerPanelAnchor != null && follow != null &&
            follow.follow != null &&
            follow.uiCam != null)
        {
            if (mainCamera == null)
            {
                mainCamera = Camera.main;
            }
            // The anchor's local position is added as a world-space offset to the followed target.
            // That point is projected to the screen by the main camera and then mapped back into
            // the UI camera's world space, so the panel overlays it.
            Vector2 anchorScreenPos = mainCamera.WorldToScreenPoint(follow.follow.position + timerPanelAnchor.localPosition);
            timerPanel.transform.position = follow.uiCam.ScreenToWorldPoint(anchorScreenPos);
        }
    }

    public void ShowTimerPanel(double _timeLeft)
    {
        if (countdownTimer != null)
        {
            countdownTimer.Timer = _timeLeft;
        }

        if (timerPanel != null)
        {
            NGUITools.SetActiveSelf(timerPanel, true);
            if (follow != null) {
                // The bounds are measured after activation, so the panel counts toward this
                // object's widget bounds, and their width goes to the follow component.
                Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform);
                follow.halfSize.x = bounds.size.x;
            }
        }
    }
    public void HideTimerPanel()
    {
        if (timerPanel != null)
        {
            NGUITools.SetActiveSelf(timerPanel, false);
            // Resetting the width to zero undoes the widening done in ShowTimerPanel.
            follow.halfSize.x = 0;
        }
    }
}
