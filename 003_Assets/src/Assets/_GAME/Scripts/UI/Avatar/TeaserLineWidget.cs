/*
 * Fills one line of a teaser popup with a title id, body text, up to two icons and a button
 * enabled state, and later passes a press of that button back to the owning popup, tagged with
 * this line's type.
 */
using UnityEngine;

public class TeaserLineWidget : MonoBehaviour
{
    [SerializeField]
    public UILabel tileLabel;
    [SerializeField]
    public UISprite iconAtlasCitySprite;
    [SerializeField]
    public UISprite iconAtlasGenericSprite;
    [SerializeField]
    public UILabel textLabel;
    [SerializeField]
    public VALLARAButton vallaraButton;

    [HideInInspector]
    public PopupTeaserUI.ELineType type;
    [HideInInspector]
    public PopupTeaserUI popupTeaserUI;

    public void Populate(PopupTeaserUI teaserUI, PopupTeaserUI.ELineType type, string titleTid, string text, string iconName_atlasGeneric, string iconName_atlasCity, bool buttonEnabled)
    {
        this.popupTeaserUI = teaserUI;
        this.type = type;

        tileLabel.Tid = titleTid;
        // A null or empty icon name hides that sprite, while a non-empty name only sets the sprite
        // name and never reactivates it, so a sprite hidden by an earlier call stays hidden.
        if (string.IsNullOrEmpty(iconName_atlasCity)) {
            iconAtlasCitySprite.gameObject.SetActive(false);
        }
        else {
            iconAtlasCitySprite.spriteName = iconName_atlasCity;
        }
        if (string.IsNullOrEmpty(iconName_atlasGeneric)) {
            iconAtlasGenericSprite.gameObject.SetActive(false);
        }
        else {
            iconAtlasGenericSprite.spriteName = iconName_atlasGeneric;
        }
        textLabel.text = text;
        vallaraButton.isEnabled = buttonEnabled;
    }
	
    public void OnButtonAccept()
    {
        // The popup is only set by Populate, so a press before that call is ignored.
        if (popupTeaserUI != null)
        {
            popupTeaserUI.OnButtonAccept(type);
        }
    }
}
