/*
 * Base component for faction displays. Setup stores the sku and callback, looks up the faction
 * definition and fills in the icon, name, bar ratio and colors, then passes the resolved strings
 * to ExtendedSetup for subclasses. Changing IsClickable does not repaint right away: it sets a
 * flag, and the next Update calls Refresh once. OnDestroy clears the references and then calls
 * ExtendedOnDestroy.
 */
using UnityEngine;

public class FactionWidget : MonoBehaviour
{
    public delegate void OnClicked(string _sku);

    public UILabel factionNameLabel;
    public UISprite factionIcon;
    public UISprite fillbar;
    public UISprite fillbarBackground;

    protected OnClicked onClicked;
    private bool isClickable;

    #region Public properties

    public string Sku { get; set; }

    public bool IsClickable
    {
        get {
            return isClickable;
        }
        // Any assignment, even of the same value, schedules a Refresh for the next frame.
        set {
            isClickable = value;
            NeedsToRefresh = true;
        }
    }

    #endregion

    #region Private properties

    private bool NeedsToRefresh { get; set; }

    #endregion

    private void OnDestroy()
    {
        this.onClicked = null;
        this.factionNameLabel = null;
        this.factionIcon = null;
        this.fillbar = null;
        this.fillbarBackground = null;
        ExtendedOnDestroy();
    }

    protected virtual void ExtendedOnDestroy()
    {
    }

    private void Update()
    {
        // The flag is cleared before Refresh, so Refresh runs at most once per frame.
        if (NeedsToRefresh) {
            NeedsToRefresh = false;
            Refresh();
        }
    }

    public void Setup(string _sku, long _score, long _maxScore, bool _colorBars, OnClicked _onClicked)
    {
        Sku = _sku;
        this.onClicked = _onClicked;
        // Every Setup makes the widget clickable again and schedules a refresh.
        IsClickable = true;
        NeedsToRefresh = true;

        // Negative scores and maximums are clamped to 0.
        if (_maxScore < 0) {
            _maxScore = 0;
        }
        if (_score < 0) {
            _score = 0;
        }

        DefinitionNode fDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("factions", _sku);

        // For an unknown sku, Sku and the callback are already stored, but no visuals are set and
        // ExtendedSetup is skipped.
        if (fDefinition == null) {
			FactionsManager.LogError("No faction with sku " + _sku + " found in content");
            return;
        }

        string iconName = RulesManager.Instance.Factions_GetIconName(fDefinition);
        string tidName = RulesManager.Instance.Factions_GetTidName(fDefinition);
        string tidDesc = RulesManager.Instance.Factions_GetTidDesc(fDefinition);
        string assetName = RulesManager.Instance.Factions_GetCharacterAssetName(fDefinition);
        string colorHex = InstanceManager.ResourcesCatalog.Factions_GetColorHex(_sku);

        if (factionIcon != null && !string.IsNullOrEmpty(iconName)) {
            factionIcon.spriteName = iconName;
            factionIcon.MakePixelPerfect();
        }

        if (this.factionNameLabel != null && !string.IsNullOrEmpty(tidName)) {
            this.factionNameLabel.SetText(Localization.Get(tidName), true);
        }

        if (this.fillbar != null) {
            // A maximum of 0 gives an empty bar instead of a division by zero. Otherwise the fill
            // is the plain ratio, for example 30 / 120 = 0.25.
            if (_maxScore == 0) {
                this.fillbar.fillAmount = 0.0f;
            } else {
                this.fillbar.fillAmount = (float)_score / (float)_maxScore;
            }
            // Colors are applied only inside the fill bar block. The bars take the faction color
            // only when _colorBars is true, while the name label gets its color whenever a color
            // exists.
            if (!string.IsNullOrEmpty(colorHex)) {
                Color color = MyUtils.HexToColor(colorHex);
                if (this.fillbar != null && _colorBars) {
                    this.fillbar.color = color;
                    if (this.fillbarBackground != null) {
                        this.fillbarBackground.color = color;
                    }
                }

                if (this.factionNameLabel != null) {
                    // The label color is used in panels, and must be very dark
                    this.factionNameLabel.color = MyUtils.UnDarken(color, 0.3f);
                }
            }
        }

        ExtendedSetup(_sku, _score, _maxScore, iconName, tidName, tidDesc, assetName, colorHex, _onClicked);
    }

    protected virtual void ExtendedSetup(string _sku, long _score, long _maxScore, string _iconName, string _tidName, string _tidDesc, string _characterAssetName, string _colorHex, OnClicked _onClicked)
    {
    }

    protected virtual void Refresh()
    {
    }
}
