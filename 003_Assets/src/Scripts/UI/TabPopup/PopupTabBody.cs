/*
 * Base for a page shown inside a PopupTabsContainer. Setup links it to the container, Show stores
 * the parent panel and activates the object, and Hide deactivates it. The loading helpers forward
 * to the container; until Setup has run they do nothing, and IsLoadingOn reports false.
 */
using UnityEngine;

public class PopupTabBody : MonoBehaviour
{
    protected PopupTabsContainer popupTabsContainer;

    protected UIPanel panelParent;
    public PopupTabsContainer PopupTabsContainer
    {
        get { return popupTabsContainer; }
    }

    public virtual void OnDestroy()
    {
        popupTabsContainer = null;
    }

    public void Setup(PopupTabsContainer _popupTabsContainer)
    {
        popupTabsContainer = _popupTabsContainer;
    }

    public virtual void Show(UIPanel _panelParent)
    {
        panelParent = _panelParent;
        NGUITools.SetActiveSelf(gameObject, true);
    }

    public virtual void Hide()
    {
        NGUITools.SetActiveSelf(gameObject, false);
    }

    protected void ShowLoading()
    {
        if (popupTabsContainer != null)
        {
            popupTabsContainer.ShowLoading();
        }
    }

    protected void HideLoading()
    {
        if (popupTabsContainer != null)
        {
            popupTabsContainer.HideLoading();
        }
    }

    protected bool IsLoadingOn()
    {
        return popupTabsContainer != null ? popupTabsContainer.IsLoadingOn() : false;
    }
}
