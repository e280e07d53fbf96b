/*
 * Clickable signal icon on the map. `OnClick` only sets a flag. The next `Update` clears it and
 * calls the delegate with this object, so repeated clicks within one frame produce a single call.
 * `Setup` sets the sprite, the clickable effect and the full-mode root. The box collider is
 * enabled only when a callback is supplied.
 */
using UnityEngine;

public class WorldMapSignal : MonoBehaviour {

	// Parametros pasados por editor
	public GameObject clickableEffectRoot;
	public UISprite iconSprite;

	public BoxCollider boxCollider;

	private bool _clickNotified = false;

	public void OnClick() {
		_clickNotified = true;
	}

	private void OnDestroy() {
		clickableEffectRoot = null;
		iconSprite = null;
		boxCollider = null;
		onClicked = null;
	}

	public void Setup(string _iconName, bool _showClickableEffect, bool _showFullMode = false, OnClickDelegate _onClicked = null) {
		SetIconSprite(_iconName);
		SetClickableEffectIsVisible(_showClickableEffect);
		onClicked = _onClicked;
		if(boxCollider != null) {
			// Without a callback the collider is off, so the signal takes no clicks.
			boxCollider.enabled = onClicked != null;
		}
		if(fullModeStuffRoot != null) {
			fullModeStuffRoot.SetActiveSelf(_showFullMode);
		}
	}

	public void SetClickableEffectIsVisible(bool _value) {

		if(clickableEffectRoot != null) {
			clickableEffectRoot.SetActiveSelf(_value);
		}
	}

	public void SetIconSprite(string _value) {
		// A null or empty name keeps the current sprite.
		if(iconSprite != null && !string.IsNullOrEmpty(_value)) {
			iconSprite.spriteName = _value;
		}
	}

	private OnClickDelegate onClicked;

	public GameObject fullModeStuffRoot;

	private void Update() {
		if(_clickNotified) {
			// The flag is cleared before the callback runs, so a click during the callback is
			// handled on a later frame.
			_clickNotified = false;
			if(onClicked != null) {
				onClicked(gameObject);
			}
		}
	}

	public delegate void OnClickDelegate(GameObject go);


}
