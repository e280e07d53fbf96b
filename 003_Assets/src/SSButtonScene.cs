/*
 * Runs one in-scene button that pairs an optional icon with a speech bubble under speechRoot, and
 * can follow a 3D target through a Follow3D component. Whether it is shown depends on two flags:
 * the game's manual isActive and the internal isVisible. The GameObject is active only when both
 * are true. IsEnabled and the transition methods keep the speech button's input and the icon's
 * tint in step. A click reaches OnClick through the first child UIButtonMessage, which
 * SetOnClickDelegate rewires to point at this object.
 */
using UnityEngine;

public class SSButtonScene : SSAbstractButton
{
	public UISprite icon;
	public Transform speechRoot;
	VALLARAButton speechButton;
	public UILabel currencyLabel;
	
	Follow3D follow3D;
	Color iconOrigColor;
	Color iconDisabledColor;
	
	bool isEnabled;
	bool isVisible; // represents internal state (the one set automatically when using the object is activated or desactivated)
	bool isActive;  // represents manual state (the one set by the game when the object should be hidden or not, depending the context).
	EventDelegate.OnClickInGameObjectDelegate onClickDelegate;
	
	/// <summary>
	/// Clear must run before anything reads the flags. The icon colors are captured here from the
	/// icon's serialized color, before IsEnabled can tint it.
	/// </summary>
	void Awake()
	{
		Clear();
		CalculateIconColors();
		follow3D = GetComponent<Follow3D>();
		if (speechRoot != null)
		{
			speechButton = speechRoot.GetComponentInChildren<VALLARAButton>();
		}
	}

	void Start()
	{
		Debug.Log(gameObject.name + " START");
	}

	void Clear()
	{
		isEnabled = true;
		// Both flags start from the object's current active state, so a button placed inactive in
		// the scene stays hidden until the game shows it.
		isActive = NGUITools.GetActive(gameObject);
		isVisible = isActive;
		isFlipped = false;
	}

	void CalculateIconColors()
	{
		if (icon != null)
		{
			iconOrigColor = icon.color;
			// Keeps the same RGB at half opacity, so a white icon (1,1,1,1) becomes (1,1,1,0.5)
			// when disabled.
			iconDisabledColor = new Color(iconOrigColor.r, iconOrigColor.g, iconOrigColor.b, 0.5f);
		}
	}
	
	public bool IsEnabled
	{
		get
		{
			return (isEnabled);
		}
		// Writes the icon color only when it differs from the target, so setting the same value
		// again touches no widget.
		set
		{
			isEnabled = value;
			if (speechButton != null)
			{
				speechButton.isEnabled = value;
			}
			if (icon != null)
			{
				if (value)
				{
					if (icon.color != iconOrigColor)
					{
						icon.color = iconOrigColor;
					}
				}
				else
				{
					if (icon.color != iconDisabledColor)
					{
						icon.color = iconDisabledColor;
					}
				}
			}
		}
	}

	public bool IsActive
	{
		// The object is active only if both flags are true: isActive true with isVisible false
		// still deactivates it.
		set
		{
			isActive = value;
			bool enabled = isActive ? isVisible : false;
			NGUITools.SetActive(gameObject, enabled);
		}
	}
	
	public bool GetIsVisible()
	{
		return NGUITools.GetActive(gameObject);
	}
	
	/// <summary>
	/// Does nothing when the value is unchanged, but still runs _onAnimDone, so callers can always
	/// rely on their callback.
	/// </summary>
	public void SetIsVisible(bool _value, bool _playAnim = false, EventDelegate.Callback _onAnimDone = null)
	{
		if (isVisible != _value)
		{
			isVisible = _value;
			if (_playAnim)
			{
				Transform transAnim = speechRoot;
				// Squashes the bubble to zero height so the tween grows it vertically from
				// nothing. The object must be active for the tween to be seen.
				transAnim.gameObject.transform.localScale = new Vector3(1f, 0f, 1f);
				TweenScale t = TweenScale.Begin(transAnim.gameObject, 0.3f, new Vector3(1f, 1f, 1f));
				t.method = UITweener.Method.EaseInOut;
				NGUITools.SetActive(gameObject, true);
				if (_onAnimDone != null)
				{
					EventDelegate.Add(t.onFinished, _onAnimDone, true);
				}
				
				if (isVisible)
				{
					NGUITools.SetActive(gameObject, true);
					t.PlayForward();
				}
				else
				{
					// If the tween sits at its start, reverse would have nothing to play, so it is
					// moved to its end before shrinking back.
					if (t.tweenFactor == 0)
					{
						t.tweenFactor = 1;
					}
					t.PlayReverse();
				}
			}
			else
			{
				NGUITools.SetActive(gameObject, isVisible);
				if (_playAnim)
				{
					if (_onAnimDone != null)
					{
						_onAnimDone();
					}
				}
			}
		}
		else
		{
			if (_onAnimDone != null)
			{
				_onAnimDone();
			}
		}
	}

	void OnTweenScaleFinished()
	{
		if (!isVisible)
		{
			NGUITools.SetActive(gameObject, false);
		}
	}
	
	public void SetOnClickDelegate(EventDelegate.OnClickInGameObjectDelegate _value)
	{
		// Only the first registration rewires the first UIButtonMessage found among the children,
		// inactive ones included, to call OnClick here. Later calls only swap the delegate.
		if (onClickDelegate == null)
		{
			UIButtonMessage[] buttonMessages = GetComponentsInChildren<UIButtonMessage>(true);
			
			if (buttonMessages != null)
			{
				if (buttonMessages.Length > 0)
				{
					UIButtonMessage button = buttonMessages[0];
					button.target = gameObject;
					button.functionName = "OnClick";
				}
			}
		}
		
		onClickDelegate = _value;
	}
	
	void OnClick()
	{
		if (onClickDelegate != null)
		{
			onClickDelegate(gameObject);
		}
	}
	
	public void SetFollow3D(Transform _target, Camera _camera)
	{
		if (follow3D != null)
		{
			follow3D.follow = _target;
			follow3D.uiCam = _camera;
		}
	}
	
	public void SetCurrencyLabel(int _value)
	{
		if (currencyLabel != null)
		{
			// A value of 25 shows as "+25".
			currencyLabel.SetText("+" + _value + string.Empty, true);
		}
	}
	
	bool isFlipped;
	public bool IsFlipped
	{
		get
		{
			return (isFlipped);
		}
	}
	
	/// <summary>
	/// Each call toggles the mirrored state by negating the x scale of the root, the "BodyRoot"
	/// child and the icon, and by negating the follow offset. Two calls restore the original
	/// layout.
	/// </summary>
	public void FlipSpeech()
	{
		if (speechRoot != null)
		{
			isFlipped = !isFlipped;
			Transform dialogTransform = transform;
			FlipTransform(dialogTransform);
			Transform bodyRoot = MyUtils.FindChildTransformByName(dialogTransform, "BodyRoot");
			if (bodyRoot != null)
			{
				FlipTransform(bodyRoot);
			}
			if (icon != null)
			{
				FlipTransform(icon.transform);
			}
			if (Follow3D != null)
			{
				Follow3D.offset *= -1;
			}
		}
	}
	
	void FlipTransform(Transform t)
	{
		Vector3 scale = t.localScale;
		scale.x *= -1;
		t.localScale = scale;
	}
	
	
	/// <summary>
	/// Input is cut off at once, and the fade then runs to alpha 0. With a zero or negative
	/// duration the object is deactivated immediately instead of waiting for the tween.
	/// </summary>
	public void PlayTransitionToInvisible(float _transitionDuration)
	{
		isEnabled = false;
		if (speechButton != null)
		{
			speechButton.isEnabled = false;
		}
		TweenAlpha tween = TweenAlpha.Begin(gameObject, _transitionDuration, 0f);
		if (_transitionDuration <= 0f)
		{
			OnPlayTransitionToInvisibleFinished();
		}
		else
		{
			tween.SetOnFinished(OnPlayTransitionToInvisibleFinished);
		}
	}
	
	void OnPlayTransitionToInvisibleFinished()
	{
		// A PlayTransitionToVisible that runs before the fade finishes sets isEnabled back to
		// true, and this check then keeps the object active.
		if (!isEnabled)
		{
			gameObject.SetActive(false);
		}
	}
	
	public void PlayTransitionToVisible(float _transitionDuration)
	{
		isEnabled = true;
		if (speechButton != null)
		{
			speechButton.isEnabled = true;
		}
		TweenAlpha tween = TweenAlpha.Begin(gameObject, _transitionDuration, 1f);
		tween.SetOnFinished(PlayTransitionToVisibleFinished);
		// Activation comes after the tween is set up, so the fade from the current alpha to 1
		// shows as soon as the object appears.
		gameObject.SetActive(true);
	}
	
	void PlayTransitionToVisibleFinished() { }
	
	public Follow3D Follow3D
	{
		get
		{
			return (follow3D);
		}
	}
}
