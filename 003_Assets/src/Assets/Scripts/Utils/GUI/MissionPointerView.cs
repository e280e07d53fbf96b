/*
 * Drives an on-screen mission marker. Side-mission setup hides the main-mission icon, tints the
 * difficulty icon and shows or hides the number label, while Follow3D gets the world transform and
 * camera to track. Components are looked up lazily and cached. Clicks reach the delegate only
 * after the collider has been fetched once, because that lookup also points the UIButtonMessage at
 * OnClicked on this object. Active and visible flags are kept apart so that IsActive can hide the
 * marker without losing whether it should be visible.
 */
using UnityEngine;

public class MissionPointerView : MonoBehaviour 
{
	#region Public atributes
	public UISprite difficultyIcon;
	public UILabel numberLabel;
	public UISprite mainMissionIcon;
	#endregion

	#region Private atributes
	private Follow3D thisFollow3D;
	private BoxCollider thisCollider;
	private VALLARAButton thisVallaraButton;
	#endregion

	private bool isActive = false;
	private bool isVisible = false;
	private EventDelegate.OnClickInGameObjectDelegate onClickDelegate;
	
	#region Unity interface
	private void Awake()
	{
		// Both flags start from the object's current active state, so a marker inactive at Awake
		// also starts invisible.
		isActive = NGUITools.GetActive(gameObject);
		isVisible = isActive;
	}

	/// <summary>
	//Destructor
	/// </summary>
	void OnDestroy()
	{
		difficultyIcon = null;
		numberLabel = null;
		mainMissionIcon = null;
		thisFollow3D = null;
		thisCollider = null;
		thisVallaraButton = null;
	}
	#endregion
	
	
	#region Private interface
	private BoxCollider ThisCollider
	{
		get
		{
			if(thisCollider == null)
			{
				thisCollider = GetComponent<BoxCollider>();
				// This wiring happens only here, so a marker on which SetIsClickable is never
				// called does not route clicks to OnClicked.
				UIButtonMessage button = GetComponent<UIButtonMessage>();
				if(button != null)
				{
					button.functionName = "OnClicked";
					button.target = gameObject;
				}
			}
			return thisCollider;
		}
	}
	#endregion

	#region Public interface
	public Follow3D ThisFollow3D
	{
		get
		{
			if(thisFollow3D == null)
			{
				thisFollow3D = GetComponent<Follow3D>();
			}
			return thisFollow3D;
		}
	}
	
	private VALLARAButton ThisVallaraButton
	{
		get
		{
			if(thisVallaraButton == null)
			{
				thisVallaraButton = GetComponent<VALLARAButton>();
			}
			return thisVallaraButton;
		}
	}
	#endregion
	
	#region Public methods
	public void SetupAsSideMission(Color _difficultyColor, bool _showLabel)
	{
		if(mainMissionIcon != null)
		{
			NGUITools.SetActiveSelf(mainMissionIcon.gameObject, false);
		}
		
		SetNumberLabelIsVisible(_showLabel);
		
		if(difficultyIcon != null)
		{
			difficultyIcon.color = _difficultyColor;
		}
	}
	
	private void SetNumberLabelIsVisible(bool _value)
	{
		if(numberLabel != null)
		{
			NGUITools.SetActiveSelf(numberLabel.gameObject, _value);
		}
	}
	
	public void SetIsClickable(bool _value)
	{
		BoxCollider collider = ThisCollider;
		if(collider != null)
		{
			collider.enabled = _value;
		}
	}
	
	public void SetOnClickDelegate(EventDelegate.OnClickInGameObjectDelegate _value)
	{
		onClickDelegate = _value;
	}
	
	public void SetFollow3D(Transform _follow, Camera _camera)
	{
		Follow3D follow3d = ThisFollow3D;
		
		if(follow3d != null)
		{
			follow3d.follow = _follow;
			follow3d.uiCam = _camera;
		}
	}

	private void OnClicked()
	{
		if(onClickDelegate != null)
		{
			onClickDelegate(this.gameObject);
		}
	}
	
	public bool IsEnabled
	{
		get
		{
			VALLARAButton vallaraButton = ThisVallaraButton;
			return vallaraButton != null ? vallaraButton.isEnabled : false;
		}	
		set
		{
			VALLARAButton vallaraButton = ThisVallaraButton;
			if(vallaraButton != null)
			{
				vallaraButton.isEnabled = value;
			}
		}
	}
	#endregion
	
	public bool IsActive
	{
		set
		{
			isActive = value;
			// The object shows only when both flags are true; e.g. IsActive = true with isVisible
			// false keeps it off.
			bool show = isActive ? isVisible : false;
			
			NGUITools.SetActive(gameObject, show);
			
		}
	}
	
	public bool IsVisible
	{
		set
		{
			// Redundant calls are skipped; unlike IsActive, this sets the object's own active flag
			// without consulting isActive.
			if(isVisible != value)
			{
				isVisible = value;
				NGUITools.SetActiveSelf(gameObject, isVisible);
			}
		}
		
		get
		{
			return isVisible;
		}	
	}
}
