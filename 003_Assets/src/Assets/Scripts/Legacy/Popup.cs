/*
 * Base behaviour for popups. Awake picks a child named "root" or "Root", or the object itself,
 * shrinks it to zero scale and disables the component. Open re-enables it so the next Update plays
 * a scale and alpha tween and calls ExtendedOpen. Start saves the scene touch controller state and
 * blocks it; Close restores it and then either finishes at once or plays the tweens in reverse.
 * OnCloseAnimationDone marks the popup closed, calls onClosed and dispatches a shared PopupClosed
 * event, and OnDestroy calls it if closing never finished.
 */
using UnityEngine;

/// <summary>
/// Base Popup class.
/// Creation mode can be instantiated or InScene
/// </summary>
public class Popup : MonoBehaviour
{
	public enum ECreationMode
	{
		Instantiated = 0,
		InScene
	};
	
	public delegate void OnClosed(Popup _popup);

	public const float DEFAULT_ANIM_DURATION = 0.2F;
	private ECreationMode creationMode = ECreationMode.InScene;
	/// <summary>
	/// One event object shared by every popup; its fields are overwritten before each dispatch.
	/// </summary>
	private static PopupEvent onClosedEvent;
	protected GameObject root;
	/// <summary>
	/// Touch controller state saved before this popup blocked it; Close puts it back.
	/// </summary>
	protected bool touchControllerEnabled;
	protected bool closed;
	protected bool executeOpenAnimation;
	protected bool openAnimationDone;
	/// <summary>
	/// Starting scale for the open tween: zero height, so the popup grows vertically.
	/// </summary>
	public readonly Vector3 TOP_SCALE = new Vector3(1f, 0F, 1f);
	protected int minDepth = 7;
	protected bool usesBackCurtain = true;
	private bool showOnTheTopOfEverything = false;
	protected float animDuration = DEFAULT_ANIM_DURATION;
	public Popup.OnClosed onClosed;

	public Popup.OnClosed onOpenedPopup;

	public bool m_bCanBeClosedWIthBackButton = true;

	/// <summary>
	/// Lets Close restore the touch controller only after Start has saved its state.
	/// </summary>
	private bool IsStarted { get; set; }

	protected virtual void Awake()
	{
		Transform t = transform.FindChild("root");
		if (t != null)
		{
			root = t.gameObject;
		}
		else
		{
			t = transform.FindChild("Root");
			if (t != null)
			{
				root = t.gameObject;
			}
			else
			{
				root = gameObject;
			}
		}

		// Kept invisible and without Update calls until Open runs.
		root.transform.localScale = Vector3.zero;
		enabled = false;
	}

	public int GetMinDepth()
	{
		return minDepth;
	}
	
	protected virtual void Start()
	{
		BlockTouchController();
		IsStarted = true;
    }
    
    protected void BlockTouchController()
    {
        touchControllerEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(false);
	}

    public bool ShowOnTheTopOfEverything
	{
		get { return showOnTheTopOfEverything; }
		set { showOnTheTopOfEverything = value; }
	}

	public void SetParent(GameObject _parent)
    {
		NGUITools.SetParentToChild(_parent, gameObject);
    }

	public virtual void OnDestroy()
	{
		if(!closed)
			OnCloseAnimationDone();
	}
	
	public void SetCreationMode(ECreationMode _value)
    {
		creationMode = _value;
    }
	
	public ECreationMode GetCreationMode()
    {
        return creationMode;
    }

	public virtual void Open()
	{
		executeOpenAnimation = true;
		root.transform.localScale = Vector3.zero;
		enabled = true;
    }

	protected virtual void Update()
	{
		// One-shot flag, so the open animation starts once, on the first frame after Open.
		if (executeOpenAnimation)
		{
			PlayOpenAnimation();
			ExtendedOpen();
			executeOpenAnimation = false;
        }
	}

	/// <summary>
	/// Extended Popup logic goes here
	/// </summary>
	protected virtual void ExtendedOpen()
	{
    }

	/// <summary>
	/// Plays the open animation.
	/// </summary>
	/// <returns>the Animation widget</returns>
	protected virtual UITweener PlayOpenAnimation()
	{	
		// Scales from TOP_SCALE to full size over animDuration (0.2 s by default); the returned
		// alpha tween calls OnOpenAnimationDone when it finishes.
		GameObject tempRoot = root;
		tempRoot.transform.localScale = TOP_SCALE;
		TweenScale.Begin(tempRoot, animDuration, new Vector3(1.0f,1.0f,1.0f));
		TweenAlpha tweenAlpha = TweenAlpha.Begin(tempRoot, animDuration, 1.0f);
		tweenAlpha.from = 1f;
		
		tweenAlpha.SetOnFinished(new EventDelegate.Callback(OnOpenAnimationDone));
		return tweenAlpha;
	}

	public bool IsClosed()
	{
		return closed;
	}
	
	public bool IsOpenAnimationDone()
	{
		return openAnimationDone;
	}

	public void Close(bool _immediately = false)
	{
		if (UISceneController.Instance != null && IsStarted)
		{
            UISceneController.Instance.SetSceneTouchControllerIsEnabled(touchControllerEnabled);
        }
		// With the antispam setting on, child box colliders are disabled so taps during closing
		// are ignored.
		if (InstanceManager.Config.UseAntispamButton())
        {
            BoxCollider[] cols = GetComponentsInChildren<BoxCollider>();
			for(int i = 0; i < cols.Length; i++)
			{
				cols[i].enabled = false;
			}
        }
		// Clears a pending open so Update cannot play it after closing has begun.
		executeOpenAnimation = false;
		if (_immediately)
		{
			OnCloseAnimationDone();
		}
		else
		{
			PlayCloseAnimation();
		}
		ExtendedClose();
	}

	public virtual void OnBackPressed()
	{
		if (m_bCanBeClosedWIthBackButton && !closed)
		{
			Close();
		}
	}

	/// <summary>
	/// Extended Popup logic when closing
	/// </summary>
	protected virtual void ExtendedClose()
	{
	}

	protected virtual void PlayCloseAnimation()
	{
		// Reverses the tweens left by PlayOpenAnimation. The alpha tween's finish completes the
		// close; without an alpha tween the popup is closed at once.
		TweenScale tweenScale = root.GetComponent<TweenScale>();
		if(tweenScale != null)
		{
			tweenScale.PlayReverse();
		}
		TweenAlpha tweenAlpha = root.GetComponent<TweenAlpha>();
		if (tweenAlpha != null)
		{
			tweenAlpha.SetOnFinished(new EventDelegate.Callback(OnCloseAnimationDone));
			tweenAlpha.PlayReverse();
		}
		else
		{
			Close(true);
		}
	}

	protected virtual void OnOpenAnimationDone()
	{
		openAnimationDone = true;
		// Anchors are repositioned once the popup is at full scale; onOpenedPopup is cleared after
		// the call so it fires only once.
		UIAnchor[] anchorsComponents = gameObject.GetComponentsInChildren<UIAnchor>();
		foreach (UIAnchor anchors in anchorsComponents)
		{
			anchors.Repostion();
		}

		if (onOpenedPopup != null)
		{
			onOpenedPopup(this);
			onOpenedPopup = null;
		}
    }

	protected virtual void OnCloseAnimationDone()
	{
		// Set first so OnDestroy does not run the close logic again; the event is dispatched only
		// if an EventManager exists.
		closed = true;
		if (onClosed != null)
		{
			onClosed(this);
		}
		if (onClosedEvent == null)
		{
			onClosedEvent = new PopupEvent();
		}
		onClosedEvent.type = EventManager.EventName.PopupClosed;
		onClosedEvent.popup = this;
		if (EventManager.Instance != null)
		{
			EventManager.Instance.DispatchEvent(onClosedEvent);
		}
	}

	public bool UsesBackCurtain()
	{
		return usesBackCurtain;
	}

	public void SetUsesBackCurtain(bool _useBackCurtain)
	{
		usesBackCurtain = _useBackCurtain;
	}
}
