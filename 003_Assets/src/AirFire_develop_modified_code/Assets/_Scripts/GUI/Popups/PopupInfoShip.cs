/*
 * Shows one ship's name, level, icon, capacity counts, description, purchase state and 3D model in
 * a popup. SetShipInfo fills the labels and clones a template row into the stats grid twice, for
 * HP and energy. Each row is laid out internally, then the rows are centred side by side, and a
 * coroutine creates the 3D ship. SetBuyButton runs from SetShipInfo and again on every
 * HangarRefreshShips event; it picks between a price, an unlock requirement or an owned message,
 * and installs the load callback. The overlay camera stays off from SetShipInfo until that
 * callback fires, and is turned off again on close.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class PopupInfoShip : Popup, EventListener {
    public UILabel	shipName;
    public UITexture shipIcon;
    public UILabel	shipLevel;
    public UILabel	supportSystemsAmount;
    public UILabel	attackSystemsAmount;
    public UILabel	droneSystemsAmount;

    public UILabel	descriptionField;
    public UIAsset3DContainer container3D;
    public GameObject buyContainer;
    public UILabel	buyPrice;
    public UILabel	lockedText;
    public UIGrid	buyGrid;


    public GameObject infoLine;
    public UIGrid statsGrid;

    public GameObject lockedSymbol;

    public Camera camOver2D;
    ShipData shipData;
    /// <summary>
    /// Set to true only by SetBuyButton's not-unlocked branch and never reset; Asset3DLoaded reads
    /// it to mark the model as not buyable.
    /// </summary>
    bool isLocked;

    Color HEALTH_COLOR_ICON = new Color(4.0f/255.0f, 238.0f/255.0f, 145.0f/255.0f);
    Color ENERGY_COLOR_ICON = new Color(244.0f/255.0f, 138.0f/255.0f, 0);
    Color HEALTH_COLOR_TEXT = new Color(4.0f/255.0f, 238.0f/255.0f, 145.0f/255.0f);
    Color ENERGY_COLOR_TEXT = new Color(254.0f/255.0f, 200.0f/255.0f, 115.0f/255.0f);
    /// <summary>
    /// Magenta works as a "keep the prefab colour" sentinel: SetPropertyText skips recolouring when
    /// it is passed this value.
    /// </summary>
    Color DEFAULT_COLOR = Color.magenta;
    #region MONOBEHAVIOUR

    protected override void Start ()
    {
        base.Start ();
        // Registers for hangar refreshes so the buy area follows ownership changes; OnDestroy
        // removes the registration.
        EventManager.Instance.AddEventListener(EventManager.EventName.HangarRefreshShips, this);
    }

    public override void OnDestroy () {
        
		base.OnDestroy();

        shipName = null;
        shipIcon = null;
        shipLevel = null;
        supportSystemsAmount = null;
        attackSystemsAmount = null;
        droneSystemsAmount = null;

        descriptionField = null;

		// Detaches the load callback before removing the 3D object, so the container keeps no
		// reference back into this popup.
		container3D.OnRoomObjectLoaded = null;
   		container3D.Remove3DObject();
		container3D = null;

        buyContainer = null;

        buyPrice = null;
        lockedText = null;
        buyGrid = null;

        infoLine = null;
        statsGrid = null;

        lockedSymbol = null;

        shipData = null;

        // EventManager.Instance may already be gone during scene teardown, so it is checked before
        // unregistering.
        if(EventManager.Instance!=null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarRefreshShips, this);
        }
	}

    #endregion
    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type) 
        {
        case EventManager.EventName.HangarRefreshShips:
            SetBuyButton();
            break;
        }
    }
    /// <summary>
    /// Sets the ship info.
    /// </summary>
    /// <param name="ship">Ship.</param>
    public void SetShipInfo(ShipData ship)
    {
        // Stored first because SetBuyButton, the stat rows and Load3d all read shipData rather
        // than the parameter.
        shipData = ship;
		//Update user interface
        shipName.Tid 				= ship.shipDefinition.Get ("tidName"); 
        shipLevel.text 				= Localization.ReplaceParameters ("TID_HANGAR_SHIP_LEVEL", new string[1]{ship.level.ToString()});
		
        // The size is captured before loading, because MakePixelPerfect resizes the icon to the
        // new texture and OptimizeImageScale is then given the old size.
        Vector2 objOldIconSize = new Vector2(shipIcon.width, shipIcon.height);
		//Texture preview
		Texture2D tex = InstanceManager.AssetLoader.Load(ship.GetPrimarySpecialIcon()) as Texture2D;
		MyUtils.LoadTexture(tex, shipIcon);
		shipIcon.MakePixelPerfect();
		MyUtils.OptimizeImageScale(shipIcon, objOldIconSize);
        
        supportSystemsAmount.text	= ship.shipDefinition.Get ("maxDefenseRooms");
        attackSystemsAmount.text	= ship.shipDefinition.Get ("maxAttackRooms");
        droneSystemsAmount.text		= ship.shipDefinition.Get ("maxDrones");
        descriptionField.Tid		= ship.ItemDefiniton.Get("tidDesc");

        SetBuyButton();

        // Each row is a clone of the infoLine template. The HP row hides Value2 and Description,
        // which RepositionFields then skips.
        GameObject line = NGUITools.AddChild(statsGrid.gameObject, infoLine);
        //HP
        SetPropertyText(line, "Value1", shipData.maxHP.ToString(), HEALTH_COLOR_TEXT);
        SetPropertyIcon(line, "icon_life", HEALTH_COLOR_ICON);
        SetPropertyText(line, "Title", Localization.Get("TID_UI_POPUP_INFO_VARIABLE_HP_SHIP_NAME"), DEFAULT_COLOR);
        HideField(line, "Value2");
        HideField(line, "Description");
        RepositionFields(line);

        line = NGUITools.AddChild(statsGrid.gameObject, infoLine);
        //Energy
        SetPropertyText(line, "Value1", shipData.maxEnergy.ToString(), ENERGY_COLOR_TEXT);
        SetPropertyIcon(line, "icon_energy", ENERGY_COLOR_ICON);
        SetPropertyText(line, "Title", Localization.Get("TID_UI_POPUP_INFO_VARIABLE_ENERGY_MAX"), DEFAULT_COLOR);
        SetPropertyText(line, "Value2", shipData.shipDefinition.Get("energyGenRate"), ENERGY_COLOR_TEXT);
        SetPropertyText(line, "Description", Localization.Get("TID_UI_POPUP_INFO_VARIABLE_ENERGY_RATE"), DEFAULT_COLOR);
        RepositionFields(line);
        // The template is deactivated only after both clones exist, since a clone copies the
        // template's active state when it is created.
        infoLine.SetActive(false);

        RepositionProperties();
        // Re-enabled by Asset3DLoaded once the model exists.
        camOver2D.enabled = false;

        StartCoroutine(Load3d());
    }

    private IEnumerator Load3d()
    {
        // Yields once, so the model is created on a later frame rather than inside SetShipInfo. By
        // then SetBuyButton has already installed OnRoomObjectLoaded.
        yield return new WaitForSeconds(0.0f);
        container3D.Create3DShipObject(shipData.sku);
    }

    private void SetBuyButton()
    {
        if(!shipData.IsOwned())
        {
            if(InstanceManager.MyUserData.IsItemUnlocked(shipData.ItemDefiniton.Get("sku")))
            {
                buyPrice.text = shipData.ItemDefiniton.Get("priceSC");
            }
            else
            {
                buyGrid.gameObject.SetActive(false);
                lockedText.gameObject.SetActive(true);
                string requirement = shipData.ItemDefiniton.Get("requirement");
                // Example: a requirement of "a:b_xy05" gives "b_xy05" after the first split and
                // "xy05" after the second. Dropping two characters gives "05", and the
                // leading-zero check turns that into "5". The string needs a ':', a later '_' and
                // at least two characters after it, or indexing throws.
                string[] splitted = requirement.Split(':');
                string str = splitted[1];
                splitted = str.Split('_');
                str = splitted[1].Remove(0, 2);
                // Only one leading zero is dropped, so "005" becomes "05".
                if(str.StartsWith("0"))
                    str = str.Remove(0, 1);

                lockedText.text = Localization.ReplaceParameters( "TID_UI_POPUP_INFO_REQUIREMENT_FOR_UNLOCK", new string[1]{ str });
                isLocked = true;
            }
        }
        else
        {
            buyGrid.gameObject.SetActive(false);
            lockedText.gameObject.SetActive(true);
            lockedText.Tid = "TID_POPUP_WARNING_SHIP_OWNED_DESC";
        }
		// Installed on every call, so a refresh simply reassigns the same handler.
		container3D.OnRoomObjectLoaded = Asset3DLoaded;
    }

	private void Asset3DLoaded(GameObject go)
	{
		if(isLocked)
		{
			// The lock symbol appears only when a ShipView is found under the loaded model.
			ShipView shipView = go.GetComponentInChildren<ShipView>();
			if(shipView != null)
			{
				shipView.SetNotBuyable();
				lockedSymbol.SetActive(true);
			}
		}
		// Enabled whether or not the ship is locked.
		camOver2D.enabled = true;
	}
	
    /// <summary>
    /// Executed when the close button is pressed
    /// </summary>
    public void OnCloseClicked()
    {
        // Undoes the depth of 7 that OnOpenAnimationDone gave the currency panel.
        TopUI topUI = UISceneController.Instance.GetTopUI();
        if(topUI != null)
            topUI.SetCurrencyDepth(UISceneController.Instance.GetOriginalCurrenciesPanelDepth());    

        camOver2D.enabled = false;
        Close(false);
    }

    /// <summary>
    /// Executed when the buy button is pressed
    /// </summary>
    public void OnBuyClicked() {
        InstanceManager.ShopManager.BuyItem(shipData.ItemDefiniton.Get("sku"), false, false);
    }

    private void RepositionProperties()
    {
        // Centres all stat rows around x = 0 with a 20-unit gap, using each row's DrawContainer
        // rect; every child is expected to carry one. Example with widths 100 and 60: totalWidth =
        // 20 + 160 = 180 and cposx starts at -90. The first centre is -40, and cposx moves to 30.
        // The second centre is 60, so the rows span -90..10 and 30..90.
        float space = 20.0f;
        Transform t = statsGrid.transform;
        int count = t.childCount;
        if(count > 0)
        {
            float totalWidth = space*( count - 1 );
            for(int i = 0; i < count; ++i)
            {
                Transform child = t.GetChild( i );
                DrawContainer dc = child.GetComponent<DrawContainer>();
                totalWidth += dc.GetRect().width;
            }
            
            float cposx = -totalWidth / 2.0f;
            for(int i = 0; i < count; ++i)
            {
                Transform child = t.GetChild( i );
                DrawContainer dc = child.GetComponent<DrawContainer>();
                Rect rect = dc.GetRect();
                cposx += rect.width / 2.0f;
                Vector3 localposition = child.localPosition;
                localposition.x = cposx;
                child.localPosition = localposition;
                cposx += rect.width/2.0f + space;
            }
        }
    }

    private void SetPropertyText(GameObject parent, string field, string value, Color color)
    {
        Transform tr = parent.transform.Find(field);
        if(tr != null)
        {
            UILabel lb = tr.GetComponent<UILabel>();
            if(lb!=null)
            {
                lb.SetText(value);
                // Colours are compared by value, so only exact magenta is skipped.
                if(color != DEFAULT_COLOR)
                    lb.color = color;
            }
        }
    }

    private void HideField(GameObject parent, string field)
    {
        Transform tr = parent.transform.Find(field);
        if(tr!=null)
        {
            tr.gameObject.SetActive(false);
        }
    }

    private void SetPropertyIcon(GameObject parent, string iconName, Color color, bool isTexture = false)
    {
        // Every row uses a child named "Icon"; iconName is the sprite name set on it.
        Transform tr = parent.transform.Find("Icon");
        if(tr != null)
        {
            UISprite sp = tr.GetComponent<UISprite>();
            if(sp!=null)
            {
                Vector2 objOldSize = new Vector2(sp.width, sp.height); 
                sp.spriteName = iconName;
                sp.color = color;
                sp.MakePixelPerfect();
                MyUtils.OptimizeImageScale(sp, objOldSize);
            }
        }
    }

    private void RepositionFields(GameObject parent)
    {
        Transform tr = parent.transform.Find("Icon");
        // Hidden fields are still found by Transform.Find, but GetComponentInChildren ignores
        // inactive objects and returns null. That is why only Value2 and Description are
        // null-checked. Icon, Value1 and Title must exist and be active.
        UISprite icon = tr.GetComponentInChildren<UISprite>();
        tr = parent.transform.Find("Value1");
        UILabel val1 = tr.GetComponentInChildren<UILabel>();
        // Shrinks each label to its rendered text width plus 2 px, so positions below follow the
        // actual text.
        val1.width = Mathf.RoundToInt( val1.printedSize.x ) + 2;

        tr = parent.transform.Find("Title");
        UILabel title = tr.GetComponentInChildren<UILabel>();
        title.width = Mathf.RoundToInt( title.printedSize.x ) + 2;

        tr = parent.transform.Find("Value2");
        UILabel val2 = null;
        UILabel desc = null;
        val2 = tr.GetComponentInChildren<UILabel>();
        if(val2!=null)
        {
            val2.width = Mathf.RoundToInt( val2.printedSize.x ) + 2;
        }
        tr = parent.transform.Find("Description");
        desc = tr.GetComponentInChildren<UILabel>();
        if(desc!=null)
        {
            desc.width = Mathf.RoundToInt( desc.printedSize.x ) + 2;
        }

        float space = 5.0f;

        // Example with icon 40, Value1 30 and Title 50: cwidth = (120 + 10) / 2 = 65. The icon
        // lands at -45, Value1 at -7.5 and Title at 35.
        float cwidth = (icon.width + val1.width + title.width + space*2)/2.0f;
        Vector3 pos = icon.transform.localPosition;
        pos.x = -cwidth + icon.width/2.0f;
        icon.transform.localPosition = pos;
        pos.x += (icon.width + val1.width + space) / 2.0f;
        val1.transform.localPosition = pos;
        pos.x += (val1.width + title.width + space) / 2.0f;
        title.transform.localPosition = pos;

        if(val2!=null)
        {
            pos = val2.transform.localPosition;
            // Value2 shares Value1's left edge.
            pos.x = val1.transform.localPosition.x - val1.width/2.0f + val2.width/2.0f;
            val2.transform.localPosition = pos;
            pos.x += val2.width/2.0f;
        }

        if(desc!=null)
        {
            pos = desc.transform.localPosition;
            if(val2!=null)
            {
                // Description starts 5 units right of Value2's right edge. Without Value2, it
                // starts 5 units right of Title's left edge.
                pos.x = val2.transform.localPosition.x + val2.width/2.0f + desc.width/2.0f + space;
            }
            else
            {
                pos.x = title.transform.localPosition.x - title.width/2.0f + desc.width/2.0f + space;
            }
            desc.transform.localPosition = pos;
        }
    }

    protected override void OnOpenAnimationDone()
    {
        // Raises the currency panel to depth 7 only once the open animation has finished.
        base.OnOpenAnimationDone();        
        
        TopUI topUI = UISceneController.Instance.GetTopUI();
        if(topUI != null)
            topUI.SetCurrencyDepth(7);    
    }
}
