/*
 * Tracks the open popups in opening order. The last entry is treated as the top popup for back
 * presses and depth lookups. Opening activates in-scene popups, appends the popup, broadcasts a
 * shared PopupOpen event and raises the count. Closing deactivates or destroys the popup according
 * to its creation mode and removes it. SortPopupsByDepth restacks the list in order by z position
 * and NGUI panel depth, purges destroyed entries and resyncs popupCount with the list. The Open
 * helpers get popups from the popup factory, and some of them reuse a popup of the same type that
 * is already open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupManager
{
    /// <summary>
    /// A single static event object is reused for every dispatch, so listeners should copy what
    /// they need rather than keep the reference.
    /// </summary>
    static PopupEvent popupEvent;

    /// <summary>
    /// Kept roughly in step with openedPopups; SortPopupsByDepth and OnPopupClosed correct it.
    /// </summary>
    public int popupCount;
    List<Popup> openedPopups;
    public float      lastPopupDepth;

    public PopupManager()
    {
        this.openedPopups = new List<Popup>();
    }

    public void Destroy()
    {        
        // Drops the list, so the manager must not be used after this call.
        this.openedPopups = null;
    }

    void OpenPopup(Popup _popup)
    {
        if (popupEvent == null)
            popupEvent = new PopupEvent();

        if (_popup != null && _popup.GetCreationMode() == Popup.ECreationMode.InScene)
        {
            _popup.gameObject.SetActive(true);
        }

        popupEvent.type = EventManager.EventName.PopupOpen;
        popupEvent.popup = _popup;
        // The popup is added before the dispatch, so listeners calling GetLastPopup get this
        // popup.
        openedPopups.Add(_popup);
        EventManager.Instance.DispatchEvent(popupEvent); //everyone listening to "PopupOpen" and "PopupClosed" events will get this event.

        this.popupCount++;
	}


    public void SortPopupsByDepth()
    {
        int k = 0;
        Vector3 pos;
        int depth = 0;

        foreach (Popup p in this.openedPopups)
        {
            if (p != null)
            {
                pos = p.transform.localPosition;
                // Each non-null popup sits 100 units further back in z than the one before it:
                // -50, -150, -250 for the first three.
                pos.z = -50 + -100*(k);
                lastPopupDepth = pos.z;   //Get the zeta (lowest) of the last popup added
                p.transform.localPosition = pos;

                k = k + 1;

                List<UIPanel> panels = new List<UIPanel>(p.GetComponentsInChildren<UIPanel>(true));
                panels.Sort(UIPanel.CompareFunc);
                // Depths keep rising across popups, so later popups always render above earlier
                // ones. If popup A has min depth 4 and two panels, it gets 4 and 5, and the next
                // popup with min depth 4 starts at max(6,4)=6.
                depth = Mathf.Max(depth, p.GetMinDepth());
                for (int i = 0; i < panels.Count; i++)
                {
                    panels[i].depth = depth;
                    depth++;
                }
            }
        }

        this.CheckOpenedPopups(); //este es necesario para que popupCount cuente bien porque algunos que se abren y cierran no los elimina de openedPopups
        this.popupCount = this.openedPopups.Count;

        UISceneController.Instance.RefreshPopupsCurtainTop(); // Refresh the depth for PopupsCurtain.
    }

    public void CheckOpenedPopups()
    {
        int popupsCount = this.openedPopups.Count;
        // Destroyed Unity objects compare equal to null. Stepping i and the count back after each
        // removal keeps the next entry from being skipped.
        for (int i = 0; i < popupsCount; i++)
        {
            if (openedPopups[i] == null)
            {
                openedPopups.RemoveAt(i);
                i--;
                popupsCount--;
            }
        }
    }

    /// <summary>
    /// Opens the popup at once; no queue is kept here.
    /// </summary>
    public void EnqueuePopup(Popup _popup)
    {
        this.OpenPopup(_popup);        
    }

    public void OnPopupClosed( Popup _popup)
    {
        switch(_popup.GetCreationMode())
        {
            case Popup.ECreationMode.InScene:
                _popup.gameObject.SetActive(false);
                break;
            case Popup.ECreationMode.Instantiated:
                UnityEngine.Object.Destroy( _popup.gameObject);
                break;
            default:
                break;
        }

        // A count that drops below zero is clamped back to 0 with a warning.
        this.popupCount--;
        if (popupCount < 0)
        {
            Debug.LogWarning("More popups closed than opened. Popup.Open() has probably been called directly.");
            this.popupCount = 0;
        }
        if (openedPopups.Contains(_popup))
            openedPopups.Remove(_popup);
    }

    public void OnBackPressed()
    {
        Popup p = this.GetLastPopup();
        if (p != null)
            p.OnBackPressed();
        return;
    }

    public Popup GetLastPopup()
    {
        if (this.openedPopups.Count > 0)
        {
            // The most recently opened popup counts as the top one.
            return this.openedPopups[this.openedPopups.Count - 1];
        }

        return null;
    }

    public int GetLastPopupDepth()
    {
        // Returns the highest panel depth of the top popup, never below 5, and 5 when nothing is
        // open.
        int sortingOrder = 5;

        Popup last = this.GetLastPopup();
        if (last != null)
        {
            UIPanel[] panels = last.GetComponentsInChildren<UIPanel>();
            for (int i = 0; i < panels.Length; i++)
            {
                sortingOrder = Mathf.Max(sortingOrder, panels[i].depth);
            }
        }

        return sortingOrder;
    }

    public Popup GetPopupInfoRoomIsOpened()
    {
        foreach( Popup p in this.openedPopups )
        {
            if (p is PopInfoRoom)
            {
                return p;
            }
        }
        return null;
    }

    public Popup GetPopupPauseIsOpened()
    {
        foreach (Popup p in this.openedPopups)
        {
            if (p is SettingsUI)
            {
                return p;
            }
        }
        return null;
    }

    public PopInfoRoom OpenPopupInfoRoom(RoomData rd, PopInfoRoom.EOrigin origin, GameObject boxOrigin = null, EditShipUI editShipUI = null, bool goToUpgrade = false)
    {
        PopInfoRoom popup = this.GetPopupInfoRoomIsOpened() as PopInfoRoom;
        // When an info room popup is already open, nothing new is opened and null is returned.
        if (popup == null)
        {
            PopInfoRoom popupInfoRoom = InstanceManager.PopupFactory.GetPopupInfoRoom();
            popupInfoRoom.SetRoom(rd);
            popupInfoRoom.SetOrigin(origin);
            popupInfoRoom.SetBoxOrigin(boxOrigin);
            popupInfoRoom.SetEditShipUI(editShipUI);

            // The upgrade view is triggered before the popup is enqueued.
            if (goToUpgrade)
            {
                popupInfoRoom.OnUpgradeButton();
            }
            this.EnqueuePopup(popupInfoRoom);
            return popupInfoRoom;
        }
        return null;
    }

    public PopupInfoShip OpenPopupInfoShip(ShipData sd)
    {
        // No check for an existing one: every call opens a new ship popup.
        PopupInfoShip popupInfoShip = InstanceManager.PopupFactory.GetPopupInfoShip(); 

        popupInfoShip.SetShipInfo(sd);
        this.EnqueuePopup(popupInfoShip);

        return popupInfoShip;
    }

    public int GetPopupsCount()
    {
        return this.openedPopups.Count;
    }

    public ShopUI GetShopOpened()
    {
        foreach ( Popup p in this.openedPopups )
        {
            if ( p is ShopUI)
            {
                return p as ShopUI;
            }
        }

        return null;
    }
    public ShopUI OpenShop(string category = "shop_category_1", ShopUI.ShopType shopType = ShopUI.ShopType.Whole, bool playTutorial = false)
    {
        ShopUI shop = this.GetShopOpened();
        // An already open shop is returned unchanged, ignoring the requested category, type and
        // tutorial flag.
        if (shop == null)
        {
            shop = InstanceManager.PopupFactory.GetShop();
            shop.SetCreationMode(Popup.ECreationMode.Instantiated);
            shop.Init(playTutorial);
            shop.shopType = shopType;
            shop.OpenShopCategory(category);
            this.EnqueuePopup(shop);
        }

        return shop;
    }

    public void OpenInviteFriendsPopup()
    {
        PopupFriends popupInviteFriends = InstanceManager.PopupFactory.GetPopupInviteFriends();
        this.EnqueuePopup(popupInviteFriends);
    }

    public void OpenPopupCredits()
    {
        PopupCredits popupCredits = InstanceManager.PopupFactory.GetPopupCredits();
        this.EnqueuePopup(popupCredits);
    }

    public void OpenPopupProfile()
    {
        PopupProfile popupProfile = InstanceManager.PopupFactory.GetPopupProfile();
        this.EnqueuePopup(popupProfile);
    }

    public void OpenPopupInbox()
	{
        bool inboxIsOpening = false;


        // Only one inbox may be open at a time. A new one always starts on the Profile tab.
        foreach (Popup p in openedPopups)
        {
            if (p is PopupInbox)
            {
                inboxIsOpening = true;
                break;
            }
        }

        if (!inboxIsOpening)
        {
            PopupInbox popupProfile = InstanceManager.PopupFactory.GetPopupInbox(PopupInbox.EdefaultTab.Profile);
            this.EnqueuePopup(popupProfile);
        }

	}

    public void OpenPopupInfoLeagues()
    {
        PopupInfoLeagues popupInfoLeagues = InstanceManager.PopupFactory.GetPopupInfoLeagues();
        this.EnqueuePopup(popupInfoLeagues);
    }

    public void OpenStarterPackPopup()
    {
        this.EnqueuePopup(InstanceManager.PopupFactory.GetStarterPack());
    }
}
