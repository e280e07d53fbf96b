using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This component loads the prefabs configured for the device profile (phone or tablet) from the Resources folder
/// and adds each of them as a child of its anchor.
/// </summary>
public class ResolutionProxy : MonoBehaviour
{
	public enum EProfile
	{
		Phone = 0,
		Tablet = 1
	};
	
	[System.Serializable]
	public class ViewConfig
	{
		public GameObject anchor;
		public string prefabName;
	};
	
	#region editor fields

	public EProfile defaultProfile;
	
	public List<ViewConfig> phoneConfigs = new List<ViewConfig>();
	
	public List<ViewConfig> tabletConfigs = new List<ViewConfig>();


	#endregion

	public static float GetScreenInches()
	{
		float dpi = Screen.dpi;
		float inches = 0f;
		// only if the hardware returns a dpi we compute it
		if (dpi != 0f) 
		{
			// Diagonal in pixels divided by dpi; e.g. 1920x1080 at 401 dpi gives about 2203 px, or
			// 5.49 inches. Returns 0 when the platform reports no dpi.
			int width2 = Screen.width * Screen.width;
			int height2 = Screen.height * Screen.height;

			float distance2 = width2 + height2;
			distance2 = Mathf.Sqrt(distance2);
			inches = distance2 / Screen.dpi;
		}
		return inches;
	}

	/// <summary>
	/// Default profile of the device. The inches are computed, but the Phone profile is always returned.
	/// </summary>
	public static EProfile ProfileDevice
	{
		get
		{
			EProfile result;

			float inches = GetScreenInches();
			result = (inches <= 6f) ? EProfile.Phone : EProfile.Tablet;
			result = EProfile.Phone;
			return result;
		}
	}

	/// <summary>
	/// Current profile
	/// </summary>
	private EProfile Profile
	{
		get
		{
			return ProfileDevice;
		}
	}
	
	#region private methods  

	private void ApplyProfile()
	{
		List<ViewConfig> configs = null;
		
		switch(Profile)
		{
			case EProfile.Phone:
			  configs = phoneConfigs;
				break;
			case EProfile.Tablet:
			  configs = tabletConfigs;
				break;
		}
		
		// Runs from Awake. Entries with an empty name are skipped, and a prefab that cannot be
		// found only logs an error.
		foreach (ViewConfig config in configs)
		{
			if(string.IsNullOrEmpty(config.prefabName) == false)
			{
				GameObject prefab = Resources.Load(config.prefabName) as GameObject;
				if(prefab == null)
				{
					Debug.LogError("No prefab with name "+config.prefabName+" found in Resources folder");
				}
				else
				{
					NGUITools.AddChild(config.anchor, prefab);
				}
			}
		}
	}


	
	#endregion
	
	#region unity overrides
	
	void Awake()
	{
		ApplyProfile();
	}
	
	void OnDestroy()
	{
		phoneConfigs = null;
		tabletConfigs = null;
	}

	#endregion

}
