/*
 * Tab page with a fight button whose state is stored apart from the button. The state can be set
 * before or after SetFightButton, and ApplyFightButtonState pushes it to the button whenever
 * either one changes.
 */
using UnityEngine;

public class RankingsPopupTabBody : PopupTabBody
{
    public enum EFigthButtonState
    {
        None = 0,
        Normal,
        Locked,
        ArrowPointed
    }

    public static EventDelegate.Callback OnFightBtn;

    /// <summary>
    /// None is the starting state; applying it leaves the button untouched.
    /// </summary>
    protected EFigthButtonState fightButtonState = EFigthButtonState.None;

    private VALLARAButton fightButton;

    public virtual void SetIsLocked(bool _value)
    {
        // This local variable shadows the field; the new state goes through SetFightButtonState
        // like any other.
        EFigthButtonState fightButtonState = (_value) ? EFigthButtonState.Locked : EFigthButtonState.Normal;
        SetFightButtonState(fightButtonState);
    }

    public virtual bool OnBackPressed() { return false; }

    /// <summary>
    /// Re-applies only on a real change, so setting the same state again does nothing.
    /// </summary>
    public void SetFightButtonState(EFigthButtonState _state)
    {
        if (fightButtonState != _state)
        {
            fightButtonState = _state;
            ApplyFightButtonState();
        }
    }

    /// <summary>
    /// Applies the current state at once, so a state set before the button was assigned takes
    /// effect here.
    /// </summary>
    public void SetFightButton(VALLARAButton _button)
    {
        fightButton = _button;
        ApplyFightButtonState();
    }

    private void ApplyFightButtonState()
    {
        if (fightButton != null)
        {
            switch (fightButtonState)
            {
                case EFigthButtonState.Normal:
                    fightButton.isEnabled = true;
                    break;
                
                case EFigthButtonState.Locked:
                    fightButton.isEnabled = false;
                    break;
                
                // Shows the tutorial arrow at the button, enables the button and unlocks its
                // GameObject in the scene controller.
                case EFigthButtonState.ArrowPointed:
                    UISceneController.Instance.ShowTutorialArrow();
                    UISceneController.Instance.SetTutorialArrowAtWorldPosition(fightButton.transform.position, fightButton.arrowAnchor);
                    fightButton.isEnabled = true;
                    UISceneController.Instance.UnlockGO(fightButton.gameObject, true);
                    break;
            }
        }
    }
}
