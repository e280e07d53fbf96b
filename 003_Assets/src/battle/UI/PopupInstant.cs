/*
 * A lightweight popup with no back curtain, no open work and no close animation, enabled only
 * while it is open.
 */
using UnityEngine;

public class PopupInstant : Popup 
{
    //Close
    public GameObject closeButton;
    protected override void Awake()
    {
        // base.Awake is not called. The scene's touch-controller state is recorded before touch is
        // forced on.
        usesBackCurtain = false;

        this.touchControllerEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
        UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);

        // The component stays disabled until Open turns it on.
        base.enabled = false;
    }

    protected override void Start()
    {
    }

    /// <summary>
    /// Replaces the base Open completely: it only enables the component and marks it as not closed.
    /// </summary>
    public override void Open()
    {
        base.enabled = true;
        closed = false;
    }

    protected override void ExtendedOpen()
    {
    }

    protected override void PlayCloseAnimation()
    {
        // Skips any animation and finishes the close at once.
        OnCloseAnimationDone();
    }

    public void OnCloseClicked()
    {
        Close();
    }
}
