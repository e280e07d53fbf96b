/*
 * Shows one mission as a bookmark on a map node. Setting `mission` styles the marker by type: main
 * missions get a loaded icon texture, and other missions get the side colour and a difficulty
 * sprite tinted by the mission. `missionNumber` writes the number into a child label.
 * `OnBookmarkPresentationDone` runs the one-shot callback stored by `SetOnBookmarkModeDone`, then
 * starts the looping bounce for main missions. `Awake` has to run before `mission` is set, because
 * the icon child is found there.
 */
using UnityEngine;
using System;

public class MapNodeBookmark : MonoBehaviour {

	// Fields
	private Mission _mission;

	private UITexture _iconTexture;
	/// <summary>
	/// Tint applied to the background of every non-main mission. Main missions leave the background
	/// colour unchanged.
	/// </summary>
	private static Color sideMissionBackgroundColor = new Color(27f / 255f, 198f / 255f, 214f / 255f, 1f);
	public UISprite _background = null;

	// Parameters
	public TweenPosition animTween;

	private OnBookmarkModeDone onAnimationDone;


	private int _missionNumber;

	private void Awake() {
		// A missing "iconTexture" child leaves `_iconTexture` null, and the icon steps in the
		// `mission` setter and `SetIconTexture` are then skipped.
		Transform iconTexture = transform.FindChild("iconTexture");
		if(iconTexture != null) {
			_iconTexture = iconTexture.GetComponent<UITexture>();
		}
		if(_background == null) {
			_background = GetComponent<UISprite>();
		}
	}

	private void OnDestroy() {
		_iconTexture = null;
		_background = null;
		animTween = null;
		onAnimationDone = null;
	}

	public Mission mission {
		get {
			return _mission;
		}
		set {
			_mission = value;

			// The sprite is fetched again from this object rather than taken from `_background`.
			UISprite background = transform.GetComponent<UISprite>();
			if(background != null) {
				if (_mission.Type != Mission.EType.Main) {
					background.color = sideMissionBackgroundColor;
				}
			}

			if(_iconTexture != null) {
				if(_mission.Type == Mission.EType.Main) {
					SetIconTexture(_mission.GetIconTexturePath());
				} else {
					_iconTexture.gameObject.SetActiveSelf(false);
				}
			}

			// The difficulty marker is hidden for main missions and shown, tinted with
			// `DifficultyColor`, for all others.
			Transform diffIcon = transform.FindChild("difficulty_icon");
			if(diffIcon != null) {
				if(_mission.Type == Mission.EType.Main) {
					diffIcon.gameObject.SetActive(false);
				} else {
					diffIcon.gameObject.SetActive(true);
					UISprite diffSprite = diffIcon.GetComponent<UISprite>();
					if(diffSprite != null) {
						diffSprite.color = _mission.DifficultyColor;
					}
				}
			}
		}
	}

	public long missionId {
		get {
			return _mission.Id;
		}
	}

	public Mission.EType missionType {
		get {
			return _mission.Type;
		}
	}

	public int missionNumber {
		get {
			return _missionNumber;
		}
		set {
			_missionNumber = value;
			Transform label = transform.FindChild("label");
			if(label != null) {
				UILabel uiLabel = label.gameObject.GetComponent<UILabel>();
				if(uiLabel != null) {
					// Appending `string.Empty` turns the number into text. The label is
					// deactivated right after, so the number is stored but not shown here.
					uiLabel.SetText(_missionNumber + string.Empty, true);
					label.gameObject.SetActiveSelf(false);
				}
			}
		}
	}

	private void PlayBookmarkBounce() {
		TweenPosition[] tweenPositions = GetComponents<TweenPosition>();
		foreach(var tweenPos in tweenPositions) {
			// Only tweens with `Loop` style are restarted. Any other `TweenPosition` on this
			// object is left as it is.
			if(tweenPos.style == UITweener.Style.Loop) {
				tweenPos.enabled = true;
				tweenPos.ResetToBeginning();
				tweenPos.PlayForward();
			}
		}
	}

	public void SetOnBookmarkModeDone(OnBookmarkModeDone _value) {
		onAnimationDone = _value;
	}

	public void OnBookmarkPresentationDone() {
		if(onAnimationDone != null) {
			// The callback is cleared after it runs, so one registration fires at most once.
			onAnimationDone(mission);
			onAnimationDone = null;
		}
		if(_mission != null && _mission.Type == Mission.EType.Main) {
			PlayBookmarkBounce();
		}
	}

	public void CancelPlayAnimation() {
		if (animTween != null) {
			//if we're still playing the tween, we want to let it finish, but we don't want to call the OnFinished while doing so
			animTween.SetOnFinished(() =>
			{
				//do nothing
			}
			);
			// A factor of 1 moves the tween straight to its end pose.
			animTween.tweenFactor = 1;
		}
	}



	/// <summary>
	/// A null or empty name hides the icon. Otherwise "Textures/Missions/" is prefixed to the name
	/// and the texture is loaded. The icon is sized pixel-perfect only if a texture arrived. Its
	/// depth goes one above the background so it draws on top.
	/// </summary>
	public void SetIconTexture(string iconName) {
		bool validIcon = false;
		if (_iconTexture != null) {
			if (!string.IsNullOrEmpty(iconName)) {
				iconName = "Textures/Missions/" + iconName;
				validIcon = true;
				MyUtils.LoadTexture(iconName, _iconTexture);
				if(_iconTexture.mainTexture != null) {
					_iconTexture.MakePixelPerfect();
				}

				if(_background != null) {
					_iconTexture.depth = _background.depth + 1;
				}
			}

			_iconTexture.gameObject.SetActiveSelf(validIcon);
		}

	}
}
