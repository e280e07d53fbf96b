/*
 * Holds the device's graphics settings and applies them through Unity's Application, Screen and
 * QualitySettings APIs. The constructor captures the starting screen size once per process and
 * applies defaults: frame rate, scaled resolution, quality threshold and a table of per-scene
 * shadow distances. LoadSettings only stores a JSON config. The next call to Update, which the
 * owner must make, resets to defaults, overlays each recognised key and applies frame rate and
 * resolution again. ApplyCoolGraphics selects the active scene's SceneGraphicSettings, then adds,
 * configures or disables post-effect components on a camera and caps the shadow distance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System.Globalization;

public class CustomSettings
{
	public const string SETTING_TEXTURE_QUALITY = "textureQuality";
	public const string SETTING_ANTIALIASING = "antiAliasing";
	public const string SETTING_SHADOWS= "shadows";
	public const string SETTING_SHADOWS_RESOLUTION = "shadowResolution";
	public const string SETTING_SHADOWS_DISTANCE= "shadowDistance";
	public const string SETTING_GYROSCOPE = "gyroscope";
	public const string SETTING_COLOR_CORRECTION = "colorCorrection";
	public const string SETTING_SCREEN_RESOLUTION = "screenResolutionFactor";
	public const string SETTING_DEVICE_QUALITY = "deviceQuality";
	public const string SETTING_SHARING_ENABLED = "sharing";
	public const string SETTING_LIGHT_EMISSION_ENABLED = "lightEmission";
	public const string SETTING_ADS_ENABLED = "ads";
	
	
	private SceneGraphicSettings currentLevel;
	
	
	/// <summary>
	/// Static so the starting size is read only once per process. Later instances then scale from
	/// that first size, not from a Screen size already reduced by an earlier SetResolution call.
	/// </summary>
	private static bool originalResolutionAdquired = false;
	
	private static int originalResolutionX;
	private static int originalResolutionY;
	
	private int resolutionX;
	private int resolutionY;
	
	private int antialiasingFactor;

	/// <summary>
	/// Pending config. While it is non-null, the next Update call applies it and then clears it.
	/// </summary>
	private JSONNode _mustApplyGeneralSettingsNextFrame = null;

	//Settings for each scene
	private Dictionary<string, SceneGraphicSettings> sceneSettings = new Dictionary<string, SceneGraphicSettings>();

	//Default settings
	private SceneGraphicSettings defaultSceneSettings = new SceneGraphicSettings();

	//General
	private int fps = 30;
	private int maxShadowDistance = 100;
	/// <summary>
	/// Holds int.MaxValue only until the constructor's SetDefaultSettings sets it to 100.
	/// </summary>
	private int qualityThreshold = int.MaxValue;
	/// <summary>
	/// Not reset by SetDefaultSettings, so a factor loaded earlier still scales the default
	/// resolution. For example, after a config with factor 0.5, a later config without that key
	/// still gives half size.
	/// </summary>
	private float resolutionFactor = 1;
	private bool sharingEnabled = true;
	private bool lightEmissionEnabled = true;
	private bool adsEnabled = true;

	const string LOG_CHANNEL = "[CustomSettings]";

	/// <summary>
	/// Captures the original size before SetDefaultSettings, because SetDefaultScreenResolution
	/// scales from it.
	/// </summary>
	public CustomSettings()
	{
	
		if (!originalResolutionAdquired) {
			originalResolutionX = Screen.width;
			originalResolutionY = Screen.height;
			originalResolutionAdquired = true;
		}
		resolutionX = originalResolutionX;
		resolutionY = originalResolutionY;
	
		SetDefaultSettings ();
	
		string infoText = "Model : " + SystemInfo.deviceModel +
				"\nName : " + SystemInfo.deviceName +
				"\nGraphics Vendor : " + SystemInfo.graphicsDeviceVendor +
				"\nGraphics Model : " + SystemInfo.graphicsDeviceID +
				"\nOperative system : " + SystemInfo.operatingSystem;
		if (BuildSettings.SOURCE_PLATFORM == BuildSettings.ESourcePlatform.GAME_CENTER) {
			infoText += "\niOS version : " + MyUtils.iOSVersion;
		}
	
		Log(infoText);
	}
	
	public bool SharingEnabled
	{
		get {
			return sharingEnabled;
		}
	}
	
	public bool LightEmissionEnabled
	{
		get {
			return lightEmissionEnabled;
		}
	}
	
	public int AntialiasingFactor
	{
		get {
			return antialiasingFactor;
		}
	}
	
	public bool AdsEnabled
	{
		get {
			return adsEnabled;
		}
	}

#region Private Methods

	/// <summary>
	/// Gives the value for QualitySettings.masterTextureLimit: 0 keeps full-size textures and each
	/// step halves them. Any unlisted string, including "full", maps to 0.
	/// </summary>
	static int TextureQualityToLevel(string q) {
		switch(q) {
		case "half":
			return 1;
		case "quarter":
			return 2;
		case "eighth":
			return 3;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Only the exact strings "2x", "4x" and "8x" give a factor. Anything else, such as "0" or "4",
	/// gives 0.
	/// </summary>
	static int AntialiasingToLevel(string q) {
		switch(q) {
		case "2x":
			return 2;
		case "4x":
			return 4;
		case "8x":
			return 8;
		default:
			return 0;
		}
	}

	/// <summary>
	/// LoadDefaultSceneSettings fills sceneSettings with Dictionary.Add, which throws on a key that
	/// already exists. So sceneSettings must be empty before this runs again, as Update ensures by
	/// clearing it first.
	/// </summary>
	public void SetDefaultSettings(){
		SetDefaultFrameRate ();
		SetDefaultScreenResolution ();
		SetDefaultQuality ();
		
		LoadDefaultSceneSettings ();
		
		ApplyGeneralSettings ();
	}

	void SetDefaultFrameRate(){
		fps = 30;
	}
	
	void SetDefaultScreenResolution(){
		// Truncates toward zero: 1920 * 0.75 gives 1440, and 1081 * 0.5 gives 540.
		resolutionX = (int)(originalResolutionX * resolutionFactor);
		resolutionY = (int)(originalResolutionY * resolutionFactor);
	}
	
	void SetDefaultQuality(){
		qualityThreshold = 100;
	}
	
	/// <summary>
	/// Scenes missing from this table use defaultSceneSettings, whose shadow distance is 50.
	/// </summary>
	void LoadDefaultSceneSettings(){
		
		SceneGraphicSettings s = null;
		
		s = new SceneGraphicSettings ();
		s.shadowDistance = 10;
		sceneSettings.Add ("Tavern_scavenger", s);
		
		s = new SceneGraphicSettings ();
		s.shadowDistance = 10;
		sceneSettings.Add ("Tavern_butcher", s);
		
		s = new SceneGraphicSettings ();
		s.shadowDistance = 20;
		sceneSettings.Add ("Butchers_01", s);
		
		s = new SceneGraphicSettings ();
		s.shadowDistance = 40;
		sceneSettings.Add ("Scavengers_01", s);
		
		s = new SceneGraphicSettings ();
		s.shadowDistance = 60;
		sceneSettings.Add ("Butchers_City_Var_02", s);
		
		s = new SceneGraphicSettings ();
		s.shadowDistance = 40;
		sceneSettings.Add ("Butchers_City_Var_03", s);
	}
	
	/// <summary>
	/// Passes true for full screen and keeps the screen from dimming or sleeping while the app
	/// runs.
	/// </summary>
	void ApplyGeneralSettings(){
		Application.targetFrameRate = fps;
		
		Log("Setting resolution at " + resolutionX + "," + resolutionY);
		Screen.SetResolution (resolutionX, resolutionY, true);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	/// <summary>
	/// Only stores the config; Update applies it. Passing null drops any config still waiting.
	/// </summary>
	public void LoadSettings(JSONNode config){
		_mustApplyGeneralSettingsNextFrame = config;

		var jsonSettings = _mustApplyGeneralSettingsNextFrame != null ? _mustApplyGeneralSettingsNextFrame.ToString() : null;
		Log("Model = "+SystemInfo.deviceModel+" = "+jsonSettings);
	}

  /// <summary>
  /// Does nothing unless LoadSettings stored a config since the last application.
  /// </summary>
  public void Update()
  {
    if (_mustApplyGeneralSettingsNextFrame != null)
    {
      var config = _mustApplyGeneralSettingsNextFrame;
      // Cleared before applying, so a config is applied only once even if a later step throws.
      _mustApplyGeneralSettingsNextFrame = null;
      // Must come before SetDefaultSettings, whose Add calls would otherwise throw on duplicate
      // scene names.
      sceneSettings.Clear();
      // Resets fps, resolution and qualityThreshold. maxShadowDistance, antialiasingFactor,
      // resolutionFactor, the three flags and masterTextureLimit keep their earlier values when
      // the config omits their keys.
      SetDefaultSettings();
      
      string s = string.Empty;
      int i;
      float f;
      bool b;
      
      // A missing, empty or unparsable value leaves the field at its reset or previous value.
      s = config["FPS"];
      if (!string.IsNullOrEmpty(s) && int.TryParse(s, out i))
      {
        this.fps = i;
      }
      // An absolute size. If screenResolutionFactor is also present it is parsed later and
      // overwrites both resX and resY.
      s = config["resX"];
      if (!string.IsNullOrEmpty(s) && int.TryParse(s, out i))
      {
	this.resolutionX = i;
      }
      s = config["resY"];
      if (!string.IsNullOrEmpty(s) && int.TryParse(s, out i))
      {
	this.resolutionY = i;
      }
      
      s = config[SETTING_SHADOWS];
      if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out b))
      {
      }
      s = config[SETTING_GYROSCOPE];
      if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out b))
      {
      }
      // An upper limit only: ApplyShadowDistance uses the smaller of this and the scene's own
      // distance.
      s = config[SETTING_SHADOWS_DISTANCE];
      if (!string.IsNullOrEmpty(s) && int.TryParse(s, out i))
      {
	this.maxShadowDistance = i;
      }
      s = config[SETTING_ANTIALIASING];
      if (!string.IsNullOrEmpty(s))
      {
	 antialiasingFactor = AntialiasingToLevel (s);
      }
      s = config[SETTING_TEXTURE_QUALITY];
      if (!string.IsNullOrEmpty(s))
      {
	// Applied at once, not through ApplyGeneralSettings.
	QualitySettings.masterTextureLimit = TextureQualityToLevel (s);
      }
      s = config[SETTING_SCREEN_RESOLUTION];
      // Invariant culture, so "0.5" also parses on devices whose locale uses a decimal comma.
      if (!string.IsNullOrEmpty(s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
      {
	this.resolutionFactor = f;
	// For example, a factor of 0.5 on an original 1280x720 screen gives 640x360.
	this.resolutionX = (int)(originalResolutionX * resolutionFactor);
	this.resolutionY = (int)(originalResolutionY * resolutionFactor);
      }
      s = config[SETTING_DEVICE_QUALITY];
      if (!string.IsNullOrEmpty(s) && int.TryParse(s, out i))
      {
	this.qualityThreshold = i;
      }
      s = config[SETTING_SHARING_ENABLED];
      if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out b))
      {
	sharingEnabled = b;
      }
      s = config[SETTING_LIGHT_EMISSION_ENABLED];
      if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out b))
      {
	lightEmissionEnabled = b;
      }
      s = config[SETTING_ADS_ENABLED];
      if (!string.IsNullOrEmpty(s) && bool.TryParse(s, out b))
      {
	adsEnabled = b;
      }
      // Sends the merged frame rate and resolution to Unity.
      ApplyGeneralSettings();
    }
  }
	
#endregion

#region settings by level
	/// <summary>
	/// Must run before UseBloom, UseDoF or UseColorCorrection, which read currentLevel without a
	/// null check.
	/// </summary>
	public void SelectSettingsLevel(){
		string scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name;
		if (sceneSettings.ContainsKey (scene)) {
			currentLevel = sceneSettings [scene];
		} else {
			// Scenes without their own entry share this one default instance.
			currentLevel = defaultSceneSettings;
		}
	}

	public void ApplyShadowDistance(){
		if (currentLevel != null) {
			// Takes the smaller value: a server max of 100 with a scene value of 40 gives 40, and
			// a server max of 0 turns shadows off.
			QualitySettings.shadowDistance = maxShadowDistance < currentLevel.shadowDistance ? maxShadowDistance : currentLevel.shadowDistance;
		}
	}

	/// <summary>
	/// Adds each effect component only once and assigns its shaders only when it creates the
	/// component. When the scene does not support an effect, an existing component is disabled
	/// rather than removed.
	/// </summary>
	public void ApplyCoolGraphics(Camera cam){

		SelectSettingsLevel ();

		//FastBloom
		FastBloom fastBloom = cam.GetComponent<FastBloom> ();
		if (UseBloom) {
			if (fastBloom == null) {
				fastBloom = cam.gameObject.AddComponent<FastBloom> ();
				fastBloom.fastBloomShader = Shader.Find ("Hidden/FastBloom");
			}
			ApplyBloomSettings (fastBloom, currentLevel.bloomSettings);
		} else if (fastBloom != null) {
			fastBloom.enabled = false;
		}

		//TiltShift
		TiltShiftHdr tiltShift = cam.GetComponent<TiltShiftHdr> ();
		if (UseTiltShift) {
			if (tiltShift == null) {
				tiltShift = cam.gameObject.AddComponent<TiltShiftHdr> ();
				tiltShift.tiltShiftShader = Shader.Find ("Hidden/Dof/TiltShiftHdrLensBlur");
			}
			ApplyTiltShiftSettings (tiltShift, currentLevel.tiltShiftSettings);
		} else if (tiltShift != null) {
			tiltShift.enabled =false;
		}

		//DepthOfField34
		DepthOfField34 depthOfField34 = cam.GetComponent<DepthOfField34> ();
		if (UseDoF) {
			if (depthOfField34 == null) {
				depthOfField34 = cam.gameObject.AddComponent<DepthOfField34> ();
				depthOfField34.dofBlurShader = Shader.Find ("Hidden/SeparableWeightedBlurDof34");
				depthOfField34.dofShader = Shader.Find ("Hidden/Dof/DepthOfField34");
				depthOfField34.bokehShader = Shader.Find ("Hidden/Dof/Bokeh34");
			}
			ApplyDoF (depthOfField34, currentLevel.dofSettings);
		} else if (depthOfField34 != null) {
			depthOfField34.enabled = false;
		}

		// Last, so the scene chosen by SelectSettingsLevel above also drives the shadow distance.
		ApplyShadowDistance ();
	}

	public void ApplyColorCorrection(){
		// Reads currentLevel, so it needs an earlier SelectSettingsLevel or ApplyCoolGraphics
		// call.
		if (UseColorCorrection) {
		}
	}

	public bool UseBloom{
		get {
			return currentLevel.bloomCapable;
		}
	}

	/// <summary>
	/// Copies each value from the scene's bloom struct onto the component.
	/// </summary>
	public void ApplyBloomSettings(FastBloom fs, SceneGraphicSettings.BloomSettings _settings){
		fs.threshhold = _settings.threshold;
		fs.intensity = _settings.intensity;
		fs.blurSize = _settings.blurSize;
		fs.blurIterations = _settings.blurIterations;
		fs.resolution = _settings.resolution;
		fs.blurType = _settings.type;
	}

	public bool UseTiltShift{
		get {
			return false;
		}
	}

	public void ApplyTiltShiftSettings(TiltShiftHdr ts, SceneGraphicSettings.TiltShiftSettings _settings){
		ts.mode = _settings.mode;
		ts.quality = _settings.quality;
		ts.blurArea = _settings.blurArea;
		ts.maxBlurSize = _settings.maxBlurSize;
		ts.downsample = _settings.downsample;
	}

	public bool UseColorCorrection{
		get {
			return currentLevel.useColorCorrection;
		}
	}

	public void ApplyColorCorrection(ColorCorrectionCurves correction){
	}

	public bool UseDoF{
		get {
			return currentLevel.dofCapable;
		}
	}

	public void ApplyDoF(DepthOfField34 dof, SceneGraphicSettings.DofSettings _settings){
	}
#endregion

	/// <summary>
	/// MinimumQualityCheck compares this value with each object's own minimum.
	/// </summary>
	public int QualityThreshold{
		get {
			return qualityThreshold;
		}
	}
	
	public bool HasLowMemory()
	{
		return false;
	}
	
	/// <summary>
	/// Traces to texture limit 3 ("eighth"), antialiasing 0 and a shadow cap of 0. Like any config,
	/// it takes effect on the next Update.
	/// </summary>
	public void testLow()
	{
		string jsonSettings = "{\"textureQuality\":\"eighth\", \"antiAliasing\":\"0\", \"shadowDistance\":\"0\"}";
		JSONNode n = JSON.Parse(jsonSettings);
		LoadSettings(n);
	}
	
	/// <summary>
	/// "full" gives texture limit 0 and the shadow cap becomes 100.
	/// </summary>
	public void testHigh()
	{
		string jsonSettings = "{\"textureQuality\":\"full\", \"antiAliasing\":\"4\", \"shadowDistance\":\"100\"}";
		JSONNode n = JSON.Parse(jsonSettings);
		LoadSettings(n);
	}
	
#region Periodic checking
	
	/// <summary>
	/// Set only by CheckPeriodic. When true, CheckForSettings skips its one-off request because the
	/// loop already asks every 60 seconds.
	/// </summary>
	bool isCheckingPeriodically;
	
	private void AskForServerSettingsPerDevice(){
		InstanceManager.RequestNetwork.RequestDeviceSettings();
	}
	
	/// <summary>
	/// An endless coroutine, so a MonoBehaviour has to start it. It sends one request right away
	/// and then one per minute.
	/// </summary>
	IEnumerator CheckPeriodic(){
		isCheckingPeriodically = true;
		while(true){
			AskForServerSettingsPerDevice();
			yield return new WaitForSeconds( 60.0f);
			
		}
	}
	
#endregion

	public void CheckForSettings() {

		if(isCheckingPeriodically) {
			return;
		}

		AskForServerSettingsPerDevice();
	}

	/// <summary>
	/// Prefixes every message with the channel tag so this class's log lines can be filtered.
	/// </summary>
	private void Log(string msg) 
	{
		Debug.Log(LOG_CHANNEL + msg);
	}
}
