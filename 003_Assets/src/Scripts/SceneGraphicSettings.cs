/*
 * Holds one scene's graphics choices: shadow distance, whether bloom, tilt shift, depth of field
 * and colour correction are enabled, and nested structs with each effect's parameters. The
 * constructor resets everything, setting the shadow distance to 50, every flag to false and each
 * struct to its defaults. CustomSettings uses these values through ApplyCoolGraphics and
 * ApplyShadowDistance.
 */
using UnityEngine;
using SimpleJSON;

public class SceneGraphicSettings {
	public int shadowDistance;
	public bool bloomCapable;
	public bool tiltShiftCapable;
	public bool dofCapable;
	
	/// <summary>
	/// The struct fields are set in place by calling SetDefaultSettings on the field itself.
	/// Calling it on a copy would leave these values unchanged.
	/// </summary>
	public BloomSettings bloomSettings = new BloomSettings ();
	public TiltShiftSettings tiltShiftSettings = new TiltShiftSettings ();
	/// <summary>
	/// Has no initializer; as a struct field it starts zeroed until SetDefaultDoF fills it.
	/// </summary>
	public DofSettings dofSettings;

	public bool useColorCorrection;

	ColorCorrectionSettings colorCorrectionSettings;

	public struct BloomSettings {
		public float threshold;
		public float intensity;
		public float blurSize;
		public int blurIterations;
		public FastBloom.Resolution resolution;
		public FastBloom.BlurType type;
		public void SetDefaultSettings()
		{
			threshold = 0.409f;
			intensity = 0.51f;
			blurSize = 0.68f;
			blurIterations = 1;
			resolution = FastBloom.Resolution.Low;
			type = FastBloom.BlurType.Standard;
		}
	}

	public struct TiltShiftSettings {
		public TiltShiftHdr.TiltShiftMode mode;
		public TiltShiftHdr.TiltShiftQuality quality;
		public float blurArea;
		public float maxBlurSize;
		public int downsample;
		public void SetDefaultSettings()
		{
			mode = TiltShiftHdr.TiltShiftMode.TiltShiftMode;
			quality = TiltShiftHdr.TiltShiftQuality.Normal;
			blurArea = 1.0f;
			maxBlurSize = 5f;
			downsample = 1;
		}
	}

	public struct DofSettings {
		public DofResolution resolution;
		public Dof34QualitySetting quality;
		public bool visualizeFocus;
		public DofBlurriness bluriness;
		public float maxBlurSpread;
		public float foregroundBlurExtrude;
		public bool enableBokeh;

		public void SetDefaultSettings()
		{
			resolution = DofResolution.Low;
			quality = Dof34QualitySetting.OnlyBackground;
			visualizeFocus = false;
			bluriness = DofBlurriness.High;
			maxBlurSpread = 1.75f;
			foregroundBlurExtrude = 1.75f;
			enableBokeh = false;
		}
	}

	public struct ColorCorrectionSettings {
		public void SetDefaultSettings()
		{
		}
	}

	public SceneGraphicSettings()
	{
		SetDefaultSettings ();
	}
	

	public void SetDefaultSettings(){
		// Scenes that CustomSettings does not list use this distance through its default instance.
		shadowDistance = 50;
		SetDefaultBloom ();
		SetDefaultTiltShift ();
		SetDefaultDoF ();
		SetDefaultColorCorrection ();
	}

	void SetDefaultBloom(){
		bloomCapable = false;

		bloomSettings.SetDefaultSettings ();
	}

	void SetDefaultTiltShift(){
		tiltShiftCapable = false;
		
		tiltShiftSettings.SetDefaultSettings ();
	}

	void SetDefaultDoF(){
		dofCapable = false;

		dofSettings.SetDefaultSettings ();
	}

	void SetDefaultColorCorrection(){
		useColorCorrection = false;
		colorCorrectionSettings.SetDefaultSettings ();
	}
	
	public void LoadSettings(JSONNode config){

	}
}
