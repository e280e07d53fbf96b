/*
 * Ranking row for one faction. SetPosition shows a localized ordinal for the first three places.
 * Place 0 also gets a larger label, colors copied from the reward text, a reward line carrying the
 * win factor and a rotating circle.
 */
using UnityEngine;

public class FactionPositionWidget : FactionWidget
{
    public UILabel positionLabel;
    public UISprite circle;
    private int position;
    public UILabel rewardText;

    protected override void ExtendedSetup(string _sku, long _score, long _maxScore, string _iconName, string _tidName, string _tidDesc, string _characterAssetName, string _colorHex, OnClicked _onClicked)
    {
        // This reads the position that was already set, so SetPosition has to be called before
        // Setup for the reward line to match. A position that was never set is 0 and shows the
        // reward.
        if (this.position == 0) {
            this.rewardText.gameObject.SetActive(true);
            this.rewardText.Tid = "TID_FACTION_WAR_REWARD_NAME";
            this.rewardText.SetUParamText(0, RulesManager.Instance.FactionSettings_GetWinFactor().ToString(), true);
        } else {
            this.rewardText.gameObject.SetActive(false);
        }
    }

    public void SetPosition(int pos)
    {
        this.position = pos;
        if (this.positionLabel != null) {
            switch (pos) {
                case 0:
                    this.positionLabel.Tid = "TID_GENERAL_1ST";
                    this.positionLabel.transform.parent.localScale = Vector3.one * 1.2f;
                    // The circle and the label take the reward text's color.
                    this.circle.color = this.rewardText.color;
                    this.positionLabel.color = this.rewardText.color;
                    break;
                case 1:
                    this.positionLabel.Tid = "TID_GENERAL_2ND";
                    break;
                case 2:
                    this.positionLabel.Tid = "TID_GENERAL_3RD";
                    break;
                default:
                    break;
            }
        }
    }

    private void Update()
    {
        if (this.position == 0) {
            // Spins the first place's circle about the z axis at 20 degrees per second.
            this.circle.transform.Rotate(Vector3.forward * 20 * Time.deltaTime);
        }
    }


}
