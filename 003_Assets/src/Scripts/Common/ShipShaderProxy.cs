/*
 * Picks between a light-emission and a no-emission shader for its renderer's material. A static
 * mode, set by sku through ModeSku and shared by every instance, can force either shader, clear
 * it, or follow CustomSettings.LightEmissionEnabled. Start applies the settings-based choice once,
 * and Update applies the current mode's shader while it differs from the previous one.
 */
using UnityEngine;

public class ShipShaderProxy : MonoBehaviour
{
	enum EMode
	{
		None,
		Emission,
		NoEmission,
		QualitySettings
	};

	const EMode DEFAULT_MODE = ShipShaderProxy.EMode.QualitySettings;

	public Shader shaderLightEmission;
	public Shader shaderNoLightEmission;

	Shader shaderRequired;
	Shader shaderToToggle;

	Renderer rend;

	//------------------------------------------------------------------------//
	// STATIC METHODS														  //
	//------------------------------------------------------------------------//
	static string[] 	MODE_SKUS 		= new string[] { "none", "emission", "noEmission", "qualitySettings" };
	static EMode		previousMode	= EMode.QualitySettings;		// By default "Quality Settings"
	static EMode 		mode 			= EMode.QualitySettings;        // By default "Quality Settings"

	public static string[] GetModeSkus()
	{
		return MODE_SKUS;
	}

	static EMode Mode
	{
		get { return mode; }
		set 
		{ 
			// Records the mode being replaced; Update compares the two to decide whether to apply
			// a shader.
			previousMode = mode;
			mode = value; 
		}
	}

	public static string ModeSku
	{
		get { return MODE_SKUS[(int)mode]; }
		set
		{
			int i;
			int max = MODE_SKUS.Length;
			// Searches for the sku's index, so "emission" gives 1. An unknown sku leaves i equal
			// to max, and the mode is left unchanged.
			for (i = 0; i < max && MODE_SKUS[i] != value; i++) ;

			if (i > -1 && i < max)
			{
				Mode = (EMode)i;
			}
		}
	}

	//------------------------------------------------------------------------//
	// METHODS																  //
	//------------------------------------------------------------------------//
	void Start()
	{
		rend = GetComponent<Renderer>();

		CalculateShaderRequired();

		ApplyShaderRequired();
	}

	void CalculateShaderRequired()
	{
		Debug.Log("[ShipShader] LightEmissionEnabled = " + InstanceManager.CustomSettings.LightEmissionEnabled);

		if (InstanceManager.CustomSettings.LightEmissionEnabled)
		{
			shaderRequired = shaderLightEmission;
			shaderToToggle = shaderNoLightEmission;
		}
		else
		{
			shaderRequired = shaderNoLightEmission;
			shaderToToggle = shaderLightEmission;
		}

		// Just in cas
		if (rend == null || rend.material == null || rend.material.shader == shaderRequired)
		{
			// With no renderer, or with the required shader already set, both fields are cleared,
			// so ApplyShaderRequired does nothing.
			shaderRequired = null;
			shaderToToggle = null;
		}
	}

	void ApplyShaderRequired()
	{
		// Only apply Quality Settings mode if not already changed
		if (mode == EMode.QualitySettings &&
			shaderRequired != null && rend.material.shader == shaderToToggle)
		{
			// Swaps only while the material uses the opposite shader, then clears both fields so
			// the swap happens once.
			rend.material.shader = shaderRequired;
			shaderRequired = null;
			shaderToToggle = null;
		}
	}

	void Update()
	{
		if (rend != null)
		{
			// Only the Mode setter updates previousMode, so after a change to a new mode this
			// stays true, and the shader for that mode is set again on each frame.
			bool newMode = previousMode != mode;
			if (newMode)
			{
				switch (mode)
				{
					case EMode.None:
						rend.material.shader = null;
						break;
					case EMode.Emission:
						rend.material.shader = shaderLightEmission;
						break;
					case EMode.NoEmission:
						rend.material.shader = shaderNoLightEmission;
						break;
					case EMode.QualitySettings:
						CalculateShaderRequired();
						if (shaderRequired != null)
							rend.material.shader = shaderRequired;
						break;
				}
			}

			ApplyShaderRequired();
		}
	}
}
