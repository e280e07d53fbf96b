/*
 * Faction option card. Setup sets the description text and loads the character texture in the
 * background. Refresh enables or disables the button collider and fades the card when it is not
 * clickable. A click passes the faction sku to the callback given to Setup.
 */
using System;
using UnityEngine;

public class FactionJoinOptionWidget : FactionWidget
{
    public UITexture character;
    public VALLARAButton vallaraButton;
    private Collider thisCollider;
    private UIWidget widget;
    public UILabel descriptionLabel;

    #region Private properties

    /// <summary>
    /// Fetched once from the button and cached. It stays null when no button is assigned.
    /// </summary>
    private Collider ThisCollider
    {
        get {
            if (this.thisCollider == null && this.vallaraButton != null) {
                this.thisCollider = vallaraButton.GetComponent<Collider>();
            }
            return this.thisCollider;
        }
    }

    private UIWidget Widget
    {
        get {
            if (this.widget == null) {
                // Cached after the first lookup on this GameObject.
                this.widget = GetComponent<UIWidget>();
            }
            return this.widget;
        }
    }

    #endregion

    protected override void ExtendedOnDestroy()
    {
        character = null;
        vallaraButton = null;
        thisCollider = null;
        widget = null;
        descriptionLabel = null;
    }

    protected override void ExtendedSetup(string _sku, long _score, long _maxScore, string _iconName, string _tidName, string _tidDesc, string _characterAssetName, string _colorHex, OnClicked _onClicked)
    {
        if (descriptionLabel != null && _tidDesc != null) {
            descriptionLabel.Tid = _tidDesc;
        }

        if (character != null) {
            // LOAD CHARACTER
            InstanceManager.AssetLoader.LoadAsync(_characterAssetName, OnTextureLoadedCallback);
        }
    }

    public void OnOptionClicked()
    {
        if (this.onClicked != null) {
            this.onClicked(Sku);
        }
    }

    protected override void Refresh()
    {
        bool enabled = IsClickable;

        Collider collider = ThisCollider;
        if (collider != null) {
            collider.enabled = enabled;
        }

        UIWidget widget = Widget;
        if (widget != null) {
            // Fully opaque when clickable, 0.6 when not.
            widget.alpha = enabled ? 1.0f : 0.6f;
        }
    }

    private void OnTextureLoadedCallback(UnityEngine.Object resource, int id)
    {
        // The load can finish after ExtendedOnDestroy has cleared character, so nothing is done
        // then. A resource that is not a texture leaves the current texture as it is.
        if (this.character != null) {
            Texture2D texture = resource as Texture2D;
            if (texture != null) {
                this.character.mainTexture = texture;
            }

            if (this.character.mainTexture != null) {
                this.character.MakePixelPerfect();
            }
        }
    }
}
