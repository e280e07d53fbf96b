/*
 * Holds the label and texture references for one starter pack entry, plus the popup and pack it
 * was last populated with.
 */
using UnityEngine;

public class StarterPackWidget : MonoBehaviour {

    public UITexture backgroundTexture;
    public UILabel discountLabel;
	
	public UITexture iconTexture;
	
	public UILabel line1Label;
	public UILabel line2Label;
    public UILabel line3Label;
    public UILabel line4Label;

    public UILabel worthLabel;
    public UILabel priceLabel;


	[HideInInspector]
	public PopupStarterPack popupStarterPack;
	[HideInInspector]
	public StarterPackManager.StarterPack starterPack;

    /// <summary>
    /// Populate stores the owning popup and the pack in the hidden fields.
    /// </summary>
    public void Populate(PopupStarterPack starterPackUI, StarterPackManager.StarterPack starterPack, string discount, string text, string iconName_atlasGeneric, string iconName_atlasCity, bool buttonEnabled)
    {
		this.popupStarterPack = starterPackUI;
		this.starterPack = starterPack;

    }
}
