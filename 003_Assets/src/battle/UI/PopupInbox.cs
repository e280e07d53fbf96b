/*
 * Shows one of three inbox sections, profile, teaser log or daily missions, each driven by its own
 * tab toggle. Awake hides all three section bodies and clears every toggle's start flag, and
 * SetTab then picks the single toggle that starts on. Each toggle's change handler shows or hides
 * its body to match the toggle's value. The close button is hidden in Awake and shown again from
 * the first Update onward.
 */
using UnityEngine;

public class PopupInbox : Popup
{
    public enum EdefaultTab { Profile, Teaser, DailyMissions };
    public UIPanel panel;
    public UIToggle tabCaptainLog;
    public UIToggle tabProfile;
    public UIToggle tabDailyMissions;
    public PopupProfile popupProfile;
    public PopupTeaserUI popupTeaserUI;
    public DailyMissionsBody popupDailyMissionsBody;
    public GameObject closeBtnRoot;

    protected override void Awake()
    {
        base.Awake();
        // Floor passed to PopupManager.SortPopupsByDepth, which starts this popup's panels at no
        // lower depth than this.
        minDepth = 4;

        popupProfile.gameObject.SetActive(false);
        popupTeaserUI.gameObject.SetActive(false);
        popupDailyMissionsBody.gameObject.SetActive(false);
        // Hands the teaser body to the teaser manager while it is still inactive, before any tab
        // can show it.
        InstanceManager.TeaserPopupManager.InitTeaserUI(popupTeaserUI);

        // All start flags are cleared here, so only a SetTab call made after Awake decides which
        // tab opens first.
        tabCaptainLog.startsActive = false;
        tabProfile.startsActive = false;
        tabDailyMissions.startsActive = false;

        if (closeBtnRoot != null && closeBtnRoot.activeSelf)
        {
            NGUITools.SetActiveSelf(closeBtnRoot, false);
        }
    }

    /// <summary>
    /// Sets startsActive on exactly one toggle. Any value outside the three named tabs leaves every
    /// toggle off.
    /// </summary>
    public void SetTab(EdefaultTab tab)
    {
        if (tab == EdefaultTab.DailyMissions)
        {
            tabDailyMissions.startsActive = true;
        } 
        else if (tab == EdefaultTab.Profile)
        {
            tabProfile.startsActive = true;
        }
        else if (tab == EdefaultTab.Teaser)
        {
            tabCaptainLog.startsActive = true;
        }
    }

    public void OnTabProfileChange()
    {
        bool check = tabProfile.value;
        Debug.Log("OnTabProfileClick: " + check);

        // Unchecking the tab also hides the body, so only the checked tab's content stays visible.
        popupProfile.gameObject.SetActive(check);
    }

    public void OnTabCaptainLogChange()
    {
        bool check = tabCaptainLog.value;
        Debug.Log("OnTabCaptainLogClick: " + check);

        popupTeaserUI.gameObject.SetActive(check);
    }

    public void OnTabDailyMissionsChange()
	{
        bool check = tabDailyMissions.value;
        Debug.Log("OnTabDailyMissionsClick: " + check);

        popupDailyMissionsBody.gameObject.SetActive(check);

        // The extra work runs only when the tab turns on, not when another tab unchecks it.
        if (check)
        {
            // When the config enables the auto flow, the missions are renovated before the body is
            // shown, so it displays the refreshed state.
            if(InstanceManager.Config.UseDailyMissionsAutoFlow())
                InstanceManager.DailyMissionsController.CheckAutomaticRenovation();
            popupDailyMissionsBody.Show( this.panel);
        }
    }

    public void OnCloseButton()
    {
        Close();
    }

    protected override void Update()
    {
        base.Update();

        // Runs every frame but only acts while the button is inactive, which undoes the hiding
        // done in Awake.
        if (closeBtnRoot != null && !closeBtnRoot.activeSelf)
        {
            NGUITools.SetActiveSelf(closeBtnRoot, true);
        }
    }
}
