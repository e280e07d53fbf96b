/*
 * Lets the player browse the levels above the current ship's level and pay to upgrade it, either
 * timed with soft currency or instantly with premium currency. UpdateCurrentShip builds a sorted
 * map from level id to ship data for the definitions sharing the ship's type, then preselects the
 * next level. Swipes and the level buttons move the selection, and each move reruns
 * UpdateInterface to refresh labels, prices, buttons and the info panel. Purchases go through the
 * LackOfResourcesController, whose callback performs the transaction, tells the server and updates
 * the ship. The mode field gates navigation and button enabling for tutorial steps.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using UnityEngine;

public class ShipUpgradePanel : MonoBehaviour
{
    public UILabel timeToUpgradeTitle;
    public UILabel timeToUpgradeValue;
    public UILabel inmediateTitle;
    public UILabel inmediateLabel;
    public UILabel alreadyUpgradedLabel;

    public ButtonSupport startUpgradeBtn;
    public ButtonSupport instantUpgradeBtn;

    public GameObject levelUpBtn;
    public GameObject levelDownBtn;

    public ShipInfoPanel shipInfoPanel;

    UserData userData;
    ShipData currentShip;
    ShipData currentUpgradeSelected;
    /// <summary>
    /// Level the ship has now and the level selected for purchase; UpdateInterface compares the two
    /// to choose which controls to show.
    /// </summary>
    int currentLevel;
    int currentUpgradeLevel;

    public GameObject upgradePanelRoot;
    public VALLARAButton backBtn;

    public GameObject buttonsSeparationBar;

    /// <summary>
    /// These start at the opposite extremes so the first Mathf.Min and Mathf.Max in
    /// UpdateCurrentShip replace them; they keep these values if no definition is found.
    /// </summary>
    int minLevel = int.MaxValue;
    int maxLevel = int.MinValue;

    /// <summary>
    /// Keys are level ids from the definitions and values are ShipData. The current ship is stored
    /// as itself, and other levels as copies carrying its room layout, skin, parts and sid.
    /// </summary>
    SortedList shipLevels = new SortedList();
    /// <summary>
    /// One event object is reused for every dispatch, so its shipUpgrade field is overwritten on
    /// each selection change.
    /// </summary>
    HangarShowUpgrade showUpgradeEvent = new HangarShowUpgrade();

    List<UIButton> buttonsToUpdate = new List<UIButton>();

    /// <summary>
    /// Normal allows everything. TeachStartUpgrade enables the start button and points the tutorial
    /// arrow at it, while swipe and level navigation stay blocked. AllButtonsDisabled turns off
    /// every button.
    /// </summary>
    public enum EMode
    {
        Normal,
        TeachStartUpgrade,
        AllButtonsDisabled,
    }
    private EMode mode;

    void Start()
    {
        userData = InstanceManager.MyUserData;  
        buttonsToUpdate.Add(startUpgradeBtn.GetComponent<UIButton>());
        buttonsToUpdate.Add(instantUpgradeBtn.GetComponent<UIButton>());
        buttonsToUpdate.Add(levelUpBtn.GetComponent<UIButton>());
        buttonsToUpdate.Add(levelDownBtn.GetComponent<UIButton>());
        // The swipe handler subscribed here is removed in OnDestroy; without that, the scene touch
        // controller would keep calling into a destroyed panel.
        UISceneController.Instance.sceneTouchController.onSwipe += OnSwipe;
    }

    public void OnDestroy ()
    {
        // The scene controller may already be gone during teardown, and then the unsubscription is
        // skipped.
        if ( UISceneController.Instance != null )
        {
            UISceneController.Instance.sceneTouchController.onSwipe -= OnSwipe;
        }
        buttonsSeparationBar = null;
    }

    
    public void OnSwipe (int id, Vector2 startPos, Vector2 dir)
    {
        // Swipes are ignored while a tutorial mode blocks navigation or while the panel is hidden.
        // A horizontal component above 0.5 goes up a level and one below -0.5 goes down, so a
        // direction of (0.3, 0.9) changes nothing.
        if ( !IsNavigationEnabled() || !gameObject.activeSelf )
            return;
        if ( dir.x > 0.5f ) OnLevelUp();
        else if ( dir.x < -0.5f ) OnLevelDown();
    }
    
    public void UpdateCurrentShip()
    {
        userData = InstanceManager.MyUserData;
        currentShip = userData.currentShip;

        // The bounds and the map are reset on every call, since this also runs after an instant
        // upgrade has changed the current ship.
        minLevel = int.MaxValue;
        maxLevel = int.MinValue;
        shipLevels.Clear();

        List<DefinitionNode> tmpShipList = DefinitionsManager.Instance.GetDefinitionsWithType("ships", currentShip.shipDefinition.Get("type"));

        int count = tmpShipList.Count;
        int levelId;
        for ( int i = 0; i < count; i++ )
        {
            levelId = tmpShipList[i].GetAsInt("levelId", 0);
            // For a duplicate level id, the first definition seen is kept and the later one only
            // logs an error.
            if ( !shipLevels.ContainsKey(levelId) )
            {
                minLevel = Mathf.Min(levelId, minLevel);
                maxLevel = Mathf.Max(levelId, maxLevel);

                // Other levels get a fresh ShipData that copies the current ship's room
                // distribution, skin, five part skus and sid, so the previewed upgrade matches the
                // player's own ship.
                if ( tmpShipList[i] != currentShip.shipDefinition )
                {
                    ShipData tmpShipData = new ShipData();
                    tmpShipData.LoadDataFromDefinition(tmpShipList[i], false);
                    tmpShipData.ApplyRoomDistribution(currentShip);
                    tmpShipData.SetSkin(currentShip.GetSkin());
                    for ( int j = 0; j < 5; j++ )
                    {
                        tmpShipData.SetPartSku(j, currentShip.GetPartSku(j));
                    }
                    tmpShipData.sid = currentShip.sid;
                    shipLevels.Add(levelId, tmpShipData);
                }
                else
                {
                    shipLevels.Add(currentShip.shipDefinition.GetAsInt("levelId", 0), currentShip);
                }
            }
            else
            {
                Debug.LogError("Level " + levelId + " already exists for type " + currentShip.shipDefinition.Get("type"));
            }
        }
        currentLevel = currentShip.level;

        // The selection starts at the current level and OnLevelUp moves it one up, clamped to
        // maxLevel. The panel therefore opens on the next level, or stays on the current one at
        // max level.
        currentUpgradeLevel = currentLevel;
        OnLevelUp();
    }

    void OnLevelUp()
    {
        currentUpgradeLevel++;
        // Clamped to maxLevel: with levels 1 to 5 and the selection at 5, going up keeps it at 5
        // and only refreshes the interface.
        if ( currentUpgradeLevel >= maxLevel )
        {
            currentUpgradeLevel = maxLevel;
        }
            currentUpgradeSelected = shipLevels[currentUpgradeLevel] as ShipData;
        UpdateInterface();
    }

    void OnLevelDown()
    {
        currentUpgradeLevel--;
        // Clamped to minLevel, so a swipe at the lowest level keeps the selection there.
        if ( currentUpgradeLevel <= minLevel )
        {
            currentUpgradeLevel = minLevel;
        }

        currentUpgradeSelected = shipLevels[currentUpgradeLevel] as ShipData;
        UpdateInterface();
    }

    void UpdateInterface()
    {
        // The selected level is broadcast first so listeners can preview it. The controls are then
        // laid out for one of two cases: a level above the current one, or the current level or
        // below.
        showUpgradeEvent.shipUpgrade = currentUpgradeSelected;
        EventManager.Instance.DispatchEvent(showUpgradeEvent);

        if ( currentUpgradeLevel > currentLevel )
        {
            alreadyUpgradedLabel.gameObject.SetActive(false);
            alreadyUpgradedLabel.enabled = false;

            // Only the very next level can be started as a timed upgrade, with its time and soft
            // price taken from that level's definition. Levels further up hide the timed option.
            if ( currentUpgradeLevel == currentLevel + 1 )
            {
                timeToUpgradeTitle.gameObject.SetActive(true);
                timeToUpgradeTitle.enabled = true;
                timeToUpgradeValue.enabled = true;
                timeToUpgradeValue.text = MyUtils.formatTime(currentUpgradeSelected.shipDefinition.GetAsFloat("timeToUpgrade", 1), 3, false);
                startUpgradeBtn.gameObject.SetActive(true);
                startUpgradeBtn.SetTextText(currentUpgradeSelected.shipDefinition.Get("gameCurrencyCost"));
            }
            else
            {
                timeToUpgradeTitle.enabled = false;
                timeToUpgradeValue.enabled = false;
                timeToUpgradeTitle.gameObject.SetActive(false);
                startUpgradeBtn.gameObject.SetActive(false);
                startUpgradeBtn.SetTextText("000");
            }

            // Instant upgrade is offered up to two levels ahead: at current level 3, levels 4 and
            // 5 show it and level 6 does not.
            bool show = ( currentUpgradeLevel <= ( currentLevel + 2 ) );
            instantUpgradeBtn.gameObject.SetActive(show);
            inmediateTitle.enabled = show;
            inmediateLabel.enabled = show;
            inmediateTitle.gameObject.SetActive(show);

            alreadyUpgradedLabel.gameObject.SetActive(true);
            alreadyUpgradedLabel.Tid = "TID_UPGRADE_ALREADY_UPGRADED";

            instantUpgradeBtn.GetComponent<Collider>().enabled = true;
            // The instant price covers every level from the one after the current up to the
            // selected one.
            int pcPrice = CalculateInstantPrice();
            instantUpgradeBtn.SetTextText(pcPrice.ToString());
        }
        else
        {
            // At or below the current level all buying controls are hidden. The already-upgraded
            // label is shown instead, with its text switched to the max-level one when no level is
            // left.
            timeToUpgradeTitle.gameObject.SetActive(false);
            timeToUpgradeTitle.enabled = false;
            timeToUpgradeValue.enabled = false;
            inmediateTitle.gameObject.SetActive(false);
            inmediateTitle.enabled = false;
            inmediateLabel.enabled = false;

            alreadyUpgradedLabel.gameObject.SetActive(true);
            alreadyUpgradedLabel.enabled = true;
            if ( currentLevel == maxLevel )
            {
                alreadyUpgradedLabel.Tid = "TID_UPGRADE_MAX_LVL";
            }

            startUpgradeBtn.gameObject.SetActive(false);
            instantUpgradeBtn.gameObject.SetActive(false);
        }
        UpdateLevelBtns();

        if ( shipInfoPanel != null && shipInfoPanel.shipInfo != null )
        {
            // At max level the info panel receives -1 instead of the selected level.
            shipInfoPanel.shipInfo.SetShip(currentShip, (currentLevel == maxLevel) ? -1: currentUpgradeLevel);
        }

        // At max level there is nothing to browse, so both level buttons and the separator are
        // hidden, overriding what UpdateLevelBtns just set.
        if ( currentLevel == maxLevel )
        {
            if ( buttonsSeparationBar != null ) buttonsSeparationBar.SetActive(false);
            levelDownBtn.SetActive(false);
            levelUpBtn.SetActive(false);
        }
        else if ( buttonsSeparationBar != null )
            buttonsSeparationBar.SetActive(true);
    }

    void UpdateLevelBtns()
    {
        if ( levelUpBtn != null )
        {
            // The up button shows while a higher level exists. The down button shows only while
            // the selection is at least two above the current level, so it cannot step back onto
            // the current level. Both are clickable only in Normal mode.
            levelUpBtn.SetActive(currentUpgradeLevel < maxLevel);

            UIButton btn = levelUpBtn.GetComponent<UIButton>();
            btn.isEnabled = IsNavigationEnabled();
        }
        if ( levelDownBtn )
        {
            levelDownBtn.SetActive(( currentUpgradeLevel - 1 ) > currentLevel);
         
            UIButton btn = levelDownBtn.GetComponent<UIButton>();
            btn.isEnabled = (mode == EMode.Normal);
        }
    }

    bool IsNavigationEnabled()
    {
        return mode == EMode.Normal;
    }

    /// <summary>
    /// Adds up, for each level from the next one to the selected one, its soft cost and upgrade
    /// time converted into premium currency. Buying more than one level subtracts a percentage
    /// discount: multipleUpgradeDiscount plus discountIncrement for each level beyond two. Example:
    /// current 3, selected 6, sum 200, base 10 and increment 5 give 15 percent, Ceiling(30) is 30,
    /// and the price is 170.
    /// </summary>
    int CalculateInstantPrice()
    {
        int finalValue = 0;
        ShipData tmpUpgrade;
        for ( int i = currentLevel + 1; i <= currentUpgradeLevel; i++ )
        {
            tmpUpgrade = shipLevels[i] as ShipData;
            finalValue += RulesManager.Instance.SoftToPC(tmpUpgrade.shipDefinition.GetAsInt("gameCurrencyCost", 0));
            finalValue += RulesManager.Instance.TimeToPC(tmpUpgrade.shipDefinition.GetAsLong("timeToUpgrade", 0));
        }
        if ( currentUpgradeLevel > currentLevel + 1 )
        {
            int discout = RulesManager.Instance.settings.GetAsInt("multipleUpgradeDiscount", 0);
            int increment = currentUpgradeLevel - ( currentLevel + 2 );
            if ( increment > 0 )
            {
                discout += RulesManager.Instance.settings.GetAsInt("discountIncrement", 0) * increment;
            }
            finalValue -= (int)Math.Ceiling(finalValue * ( discout / 100f));
        }
        return finalValue;
    }

    void OnStartUpgrade()
    {
        // A negative soft-currency transaction for the selected level's cost goes to the
        // controller, which may show top-up popups before calling back. The tutorial funnel step
        // is reported whatever the outcome.
        int gameCurrency = currentUpgradeSelected.shipDefinition.GetAsInt("gameCurrencyCost", 0);
        Transaction transaction = Transaction.GetSoftCurrencyTransaction(-gameCurrency);
        InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, OnStartUpgradeProcessTransaction, MetricsManager.ESpentCurrency.ship_upgrade, currentUpgradeSelected.shipDefinition.Get("sku"));
        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.PayShipUpgradeSC);
    }

    void OnStartUpgradeProcessTransaction(Transaction _transaction, bool _success)
    {
        if ( _transaction == null )
        {
            Debug.LogError("Transaction shouldn't be null.");
            return;
        }

        // On success the server request, spend metrics, Perform and the local StartUpgrade all use
        // the same transaction and sku, and then the hangar leaves the upgrade view. A failed or
        // cancelled transaction changes nothing.
        if ( _success )
        {
            InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.StartUpgrade);
            InstanceManager.RequestNetwork.StartUpgradeShip(currentShip.sid, currentUpgradeSelected.sku, _transaction);
            _transaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_upgrade, currentUpgradeSelected.sku);
            _transaction.Perform(true);
            currentShip.StartUpgrade( currentUpgradeSelected.sku, currentUpgradeSelected.shipDefinition.GetAsFloat("timeToUpgrade", 1) );
            EventManager.Instance.DispatchEvent(EventManager.EventName.HangarBackFromUpgrade);
        }
    }

    void OnInstantUpgrade()
    {
        // The price is recomputed from the current selection when the button is pressed, so it
        // matches what UpdateInterface showed for that selection.
        int pcCurrency = CalculateInstantPrice();
        Transaction transaction = Transaction.GetPremiumCurrencyTransaction(-pcCurrency);
        InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, OnInstantUpgradeProcessTransaction, MetricsManager.ESpentCurrency.other);
    }

    void OnInstantUpgradeProcessTransaction(Transaction _tr, bool _success)
    {
        if ( _success && _tr != null )
        {
            InstanceManager.RequestNetwork.InstantUpgradeShip(currentShip.sid, currentUpgradeSelected.sku, _tr);
            _tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_premium_upgrade, currentUpgradeSelected.sku);
            _tr.Perform(true);
            // StartUpgrade followed at once by EndUpgrade completes the upgrade locally.
            // UpdateCurrentShip then rebuilds the level map from the new current level and selects
            // the next one.
            currentShip.StartUpgrade( currentUpgradeSelected.sku, 1);
            currentShip.EndUpgrade( );

            HangarUpgradeShip eventPopup = new HangarUpgradeShip();
            eventPopup.upgrade = currentUpgradeSelected;
            EventManager.Instance.DispatchEvent(eventPopup);

            UpdateCurrentShip();
        }
    }

    void ClearMode()
    {
        SetMode(EMode.Normal);
    }

    public void SetMode(EMode _value)
    {
        // The arrow is hidden based on the previous mode before that mode is overwritten, so
        // leaving the teaching step always removes it.
        if ( mode == EMode.TeachStartUpgrade )
            HideArrow();
            
        mode = _value;
        
        switch ( mode )
        {
            case EMode.Normal:
                SetAllButtonsAreEnabled(true);
                break;
            case EMode.TeachStartUpgrade:
                // Only the start button is enabled here; the other buttons keep whatever state
                // they had.
                VALLARAButton vallaraButton = GetVALLARAButtonFromButtonSupport(startUpgradeBtn);
                if ( vallaraButton != null )
                    vallaraButton.isEnabled = true;
                ShowArrowOnButtonSupport(startUpgradeBtn);
                break;
            case EMode.AllButtonsDisabled:
                SetAllButtonsAreEnabled(false);
                break;
        }

        // The level buttons' enabled state depends on the mode, so it is refreshed after every
        // change.
        UpdateLevelBtns();
    }

    void SetAllButtonsAreEnabled(bool _value)
    {
        if ( backBtn != null )
        {
            backBtn.isEnabled = _value;
        }
        if ( startUpgradeBtn != null )
        {
            VALLARAButton vallaraButton = GetVALLARAButtonFromButtonSupport(startUpgradeBtn);
            if ( vallaraButton != null )
                vallaraButton.isEnabled = _value;
        }
        if ( instantUpgradeBtn != null )
        {
            VALLARAButton vallaraButton = GetVALLARAButtonFromButtonSupport(instantUpgradeBtn);
            if ( vallaraButton != null )
                vallaraButton.isEnabled = _value;
        }
        if ( levelUpBtn != null )
        {
            VALLARAButton vallaraButton = levelUpBtn.GetComponentInChildren<VALLARAButton>();
            if ( vallaraButton != null )
                vallaraButton.isEnabled = _value;
        }
        if ( levelDownBtn != null )
        {
            VALLARAButton vallaraButton = levelDownBtn.GetComponentInChildren<VALLARAButton>();
            if ( vallaraButton != null )
                vallaraButton.isEnabled = _value;
        }
    }

    VALLARAButton GetVALLARAButtonFromButtonSupport (ButtonSupport buttonSupport)
    {
        VALLARAButton result = null;
        if ( buttonSupport != null )
        {
            // Inactive children are searched too, and the first match is used.
            VALLARAButton[] allButtons = buttonSupport.GetComponentsInChildren<VALLARAButton>(true);
            if ( allButtons != null && allButtons.Length > 0 )
                result = allButtons[0]; // only one expected
        }
        return result;
    }
    
    VALLARAButton GetVALLARAButton (GameObject go)
    {
        VALLARAButton result = null;
        if ( go != null )
        {
            result = go.GetComponentInChildren<VALLARAButton>();
        }
        return result;
    }

    void ShowArrowOnButtonSupport (ButtonSupport btn)
    {
        UISceneController sceneCtrl = UISceneController.Instance;
        if ( sceneCtrl != null )
        {
            sceneCtrl.ShowTutorialArrow(0);
            Transform anchor = null;
            // The arrow is placed at the button's world position and uses the arrowAnchor of an
            // active VALLARAButton child when one exists.
            VALLARAButton vallaraButton = btn.GetComponentInChildren<VALLARAButton>();
            if ( vallaraButton != null )
            {
                anchor = vallaraButton.arrowAnchor;
            }
            sceneCtrl.SetTutorialArrowAtWorldPosition(btn.transform.position, anchor, true);
        }
    }

    void HideArrow()
    {
        UISceneController sceneCtrl = UISceneController.Instance;
        if ( sceneCtrl != null )
        {
            sceneCtrl.HideTutorialArrow();
        }
    }
}
