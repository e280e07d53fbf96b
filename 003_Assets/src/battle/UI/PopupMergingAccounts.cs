/*
 * Asks the player to choose between local and cloud progress when two accounts clash. Labels are
 * filled in Start, and each choice runs a caller-supplied callback and then closes.
 */
using System;
using UnityEngine;

public class PopupMergingAccounts : Popup 
{
    public UILabel explanation;

    //Game center
    public UILabel cloudLabel;
    public UILabel localGameplayTime;
    public UILabel cloudGameplayTime;
    public UILabel localHighestTierShipName;
    public UILabel cloudHighestTierShipName;
    public UILabel localHighestTierShipValue;
    public UILabel cloudHighestTierShipValue;
    public UILabel cloudButtonLabel;

    public Action onKeepLocalButton;
    public Action onKeepCloudButton;

    //Init the popup with the info needed
    protected override void Start()
    {
        // The back button cannot dismiss this popup, so one of the two buttons has to be chosen.
        m_bCanBeClosedWIthBackButton = false;

        this.explanation.Tid = "TID_UI_MERGE_ACCOUNTS_TEXT";
        this.explanation.SetUParamTid(0, "TID_UI_GOOGLE_PLAY", true);

        this.cloudLabel.Tid = "TID_UI_MERGE_ACCOUNTS_GAME_CENTER";
        this.cloudLabel.SetUParamTid(0, "TID_UI_GOOGLE_PLAY", true);

        this.cloudButtonLabel.Tid = "TID_UI_MERGE_ACCOUNTS_BUTTON_OVERWRITE";
        // The cloud button text takes its platform name from MyUtils rather than a fixed key.
        this.cloudButtonLabel.SetUParamTid(0, MyUtils.GetSocialPlatformTid(), true);
    }

    public void OnKeepLocalButtonClick()
    {
        // When no callback is assigned, the click does nothing and the popup stays open.
        if (this.onKeepLocalButton != null)
        {
            this.onKeepLocalButton();
            Close();
        }
    }

    public void OnKeepCloudButtonClick()
    {
        if( this.onKeepCloudButton != null)
        {
            this.onKeepCloudButton();
            Close();
        }
    }
}
