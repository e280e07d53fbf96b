/*
 * Shows an item together with a title, a description and a button label, then reports to the
 * tutorial funnel when it is closed.
 */
using UnityEngine;

public class PopupItemPresentation : Popup
{
    public UILabel title;
    public GameObject itemRoot;
    public UILabel description;
    public UILabel buttonLabel;

    public override void OnDestroy()
    {
        base.OnDestroy();
        itemRoot = null;
        description = null;
        itemRoot = null;
    }

    public void Setup( GameObject _item, SSString _title, SSString _desc, SSString _button,bool _resetItemTransform = true)
    {
        // Nothing is moved if either the root or the item is missing. The texts below are still
        // applied.
        if (this.itemRoot != null && _item != null)
        {
            Transform itemTransform = _item.transform;
            Vector3 itemPosition = itemTransform.localPosition;
            // Local values are read before reparenting because assigning Transform.parent keeps
            // the world position, which changes the local values. They are written back afterwards
            // unless a reset to origin and unit scale was asked for.
            Vector3 itemScale = itemTransform.localScale;

            if (_resetItemTransform)
            {                
                itemPosition = Vector3.zero;
                itemScale = Vector3.one;
            }

            itemTransform.parent = this.itemRoot.transform;
            itemTransform.localPosition = itemPosition;
            itemTransform.localScale = itemScale;

        }

        if( this.title != null)
        {
            this.title.ssString = _title;
        }

        if( this.description != null)
        {
            this.description.ssString = _desc;
        }
        
        if(this.buttonLabel != null)
        {
            this.buttonLabel.ssString = _button;
        }

    }

    public void OnPopupClose()
    {
        Close();
        // Notifies the funnel after Close has been requested, so the metric fires on every
        // dismissal made through this handler.
        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.PopupRoomPresentationClosed);
    }
}
