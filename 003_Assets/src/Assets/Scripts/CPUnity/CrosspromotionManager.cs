/*
 * Manages the native cross-promotion library for the Android build. The static Instance getter
 * creates the native interface, and a persistent GameObject carrying this component, on first use.
 * Awake registers native callbacks, and Start takes a global JNI reference to the current activity
 * and starts native initialization. Native code later calls CrossPromoInitialized, which sets the
 * static initialized flag; until then Update does nothing and every show or hide call is ignored.
 * Setters store player data in PlayerPrefs and raise flags that Update later uses to push
 * parameters to the native side and save. Interstitials are rate-limited by comparing server time
 * with the stored last-show time, and the waitingForInterstitial flag blocks repeat requests until
 * the popup opens or fails.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class CrosspromotionManager: MonoBehaviour
{	
	private static string TAGLOG = "[Unity][CP2] ";	//to filter los Unity only
	private static string TAGLogCB = "[Unity][CP2][CallBack] ";	//to filter los Unity only
	
	/// <summary>
	/// PlayerPrefs keys; KEY_LAST_INTERSTITIAL and KEY_NEXT_TIME_TO_CHECK hold numbers as strings.
	/// </summary>
	private const string KEY_INSTALL_DAYS 			= "KeyInstallDays";
	private const string KEY_PLAYER_SCORE 			= "KeyPlayerScore";
	private const string KEY_AD_ZONE 				= "KeyAdZone";
	private const string KEY_IAP_COUNT 				= "KeyIAPCount";
	private const string KEY_LAST_INTERSTITIAL 		= "KeyLastInterstitial";
	private const string KEY_NEXT_TIME_TO_CHECK     = "KeyNextTimeToCheck";
	/// <summary>
	/// Sent to the native side as its update interval: 86400 seconds.
	/// </summary>
	private const int UPDATE_INTERVAL_IN_SEC		= 24*3600;
	
	private static CP2Interface cp2Interface;
	public static CrosspromotionManager promoManager;
	private static bool initialized;
	private static bool isInitializing;
	
	/// <summary>
	/// Set by the setters and cleared by Update after it pushes the values to the native side; it
	/// stays set until initialization, so changes made earlier are pushed on the first initialized
	/// frame.
	/// </summary>
	private static bool valuesUpdated;
	private static bool playerPrefsDirty = false;
	/// <summary>
	/// True from a ShowInterstitial request until the interstitial opens, fails with code "2" or is
	/// closed; while it is set, non-forced show requests are ignored.
	/// </summary>
	private static bool waitingForInterstitial = false;
	private static float lastTimePlayed;
	private static PopupCrossPromo popupCrossPromo;
	/// <summary>
	/// Minimum gap between interstitials, as used by CanShowInterstitial. It is loaded once in
	/// CreateCrossPromo and replaced whenever SetNextTimeToCheck runs.
	/// </summary>
	private static long nextTimeToCheck;
	
	public IntPtr vm;
	public IntPtr androidActivity;
		
    //CALLBACK
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void crosspromo_CrossPromoInitialized();
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void crosspromo_connectivityIssue();
	
	#region enableCalbacks
	[DllImport("crossPromoUnity")]
 	private static extern void crosspromo_registerCallback_CrossPromoInitialized([MarshalAs(UnmanagedType.FunctionPtr)]crosspromo_CrossPromoInitialized callBackFunction);
	
	[DllImport("crossPromoUnity")]
 	private static extern void crosspromo_registerCallback_connectivityIssue([MarshalAs(UnmanagedType.FunctionPtr)]crosspromo_connectivityIssue callBackFunction);
	#endregion enableCalbacks
    
	void Awake () {
		subscribeEvents ();
	}
	
	void Start()
	{
		// NEED INIT FROM HERE TO REGISTER NATIVE CALLBACKS!!
		AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject curActivity = jclass.GetStatic<AndroidJavaObject>("currentActivity");
		
		vm = IntPtr.Zero;
		// A global reference keeps the activity object valid for native code beyond this JNI call.
		androidActivity = AndroidJNI.NewGlobalRef(curActivity.GetRawObject());
		
		CP2Log("Initializating crosspromo");
		// Reads androidActivity through promoManager, so it has to run after the assignment above.
		InitCrossPromo();
	}
	
	//Need Define CrossPromo2Android class
   	private static CP2Interface Instance {
		get {
			if (cp2Interface == null) {
				
				// cp2Interface is assigned before AddComponent. AddComponent runs Awake at once,
				// and Awake calls Instance again; that call then returns this object instead of
				// creating a second one.
				cp2Interface = new CrossPromo2Android();
				if ((cp2Interface != null) && (promoManager == null)) {
					CP2LogS("Creating cp2");
					GameObject goCP2 = new GameObject ("CrossPromo2GameObject");
					promoManager = goCP2.AddComponent<CrosspromotionManager> ();
					DontDestroyOnLoad(goCP2);
				}
			}
			return cp2Interface;
		}
	}

	private static void CreateCrossPromo()
	{
		// Guards against starting creation twice; CrossPromoInitialized clears isInitializing.
		if (!initialized && !isInitializing)
		{
			isInitializing = true;
			
			CP2Interface cp2Interface = Instance;

			// The interval is loaded here once, so CanShowInterstitial does not read PlayerPrefs
			// on every call.
			nextTimeToCheck = GetNextTimeToCheck();
		}
	}
	
	public static void CheckInitCrossPromo()
	{
		if ((InstanceManager.RequestNetwork != null))
		{			
			CreateCrossPromo();
		}
	}
	
	public static void InitCrossPromo()
	{
		if (initialized)
		{
			return;
		}
		
		string appid = InstanceManager.Config.GetCrossPromotionCode();
		CP2LogS("Appid: " + appid);
		// Sends all current player data with the activity. Retention also calls
		// RequestNetwork.GetServerTime.
		Instance.InitCrossPromo(promoManager.androidActivity, appid, promoManager.GetInstallDays(), promoManager.GetRetentionDays(), promoManager.GetPlayerScore(), promoManager.GetAdZone(), promoManager.GetPurchases(), UPDATE_INTERVAL_IN_SEC);
	}
	
	
	void OnDestroy () { 
		UnsubscribeEvents ();	
	} 

	//register function pointers
   	private void subscribeEvents()
   	{
   		// The static event keeps the delegate passed to native code reachable for the garbage
   		// collector.
   		crosspromo_CrossPromoInitialized_Event += new crosspromo_CrossPromoInitialized(CrossPromoInitializedEvent);
    	crosspromo_registerCallback_CrossPromoInitialized(crosspromo_CrossPromoInitialized_Event);
		
		crosspromo_connectivityIssue_Event += new crosspromo_connectivityIssue(connectivityIssue);
    	crosspromo_registerCallback_connectivityIssue(crosspromo_connectivityIssue_Event);
		
		Instance.subscribeEvents();
    }

	//Events delegate
    public static event crosspromo_CrossPromoInitialized crosspromo_CrossPromoInitialized_Event;
	public static event crosspromo_connectivityIssue crosspromo_connectivityIssue_Event;

	private void UnsubscribeEvents()
	{		
		crosspromo_CrossPromoInitialized_Event -= new crosspromo_CrossPromoInitialized(CrossPromoInitializedEvent);
		crosspromo_connectivityIssue_Event -= new crosspromo_connectivityIssue(connectivityIssue);
		
		Instance.unsubscribeEvents();
	}
	
	//Distinct signatures by C#
   public void CrossPromoInitializedEvent(){
		// Adapts the parameterless native signature to the string-argument handler.
		CrossPromoInitialized(string.Empty);
	}
	
	public void connectivityIssue(){
   }
   
   //Callbacks Native->Native
	public void CrossPromoInitialized(string args){
      // Opens every initialized-gated path: Update, ShowInterstitial, banners, more games and
      // CanShowInterstitial.
      initialized = true;
	  isInitializing = false;
      CP2Log("Crosspromotion initialized");
	}
	
	#region PlayerPrefs
	public static void SetInstallDays(float days)
	{		
		float nextTime = PlayerPrefs.GetFloat(KEY_INSTALL_DAYS, days);
		
		valuesUpdated = true;
		playerPrefsDirty = true;
	}
	
	private int GetInstallDays()
	{		
		// The stored value is read as seconds and converted with MyUtils.secondsToDays.
		float seconds = PlayerPrefs.GetInt(KEY_INSTALL_DAYS, 0);
		int days = MyUtils.secondsToDays(seconds);
		
		return days;
	}
	
	public static void SetRetention(float timestamp)
	{
		// lastTimePlayed is treated as milliseconds by GetRetentionDays; only the in-memory field
		// changes here.
		lastTimePlayed = timestamp;		
		valuesUpdated = true;
	}
	
	public int GetRetentionDays()
	{		
		// Days since lastTimePlayed. Server time is in seconds and lastTimePlayed is converted
		// from milliseconds first; for example, server 1000000 and lastTimePlayed 913600000 give a
		// difference of 86400 seconds. A negative result, such as when no timestamp has been set,
		// is clamped to 0.
		float actualTimestamp = InstanceManager.RequestNetwork.GetServerTime();
		float lastTimestamp = MyUtils.millisToSeconds(lastTimePlayed);
		int days = MyUtils.secondsToDays(actualTimestamp - lastTimestamp);
		
		if(days < 0) days = 0;
		
		return days;
	}
	
	public static void SetScore(int score)
	{
		PlayerPrefs.SetInt(KEY_PLAYER_SCORE, score);
		
		valuesUpdated = true;
		playerPrefsDirty = true;
	}
	
	public int GetPlayerScore()
	{
		return PlayerPrefs.GetInt(KEY_PLAYER_SCORE, 0);
	}

	public void UpdatePurchase()
	{
		// Adds one to the stored count; for example, 2 becomes 3.
		int purchases = GetPurchases();
		
		purchases++;
		
		PlayerPrefs.SetInt(KEY_IAP_COUNT, purchases);
		
		
		valuesUpdated = true;
		playerPrefsDirty = true;
	}

	public static void SetTimeLastInterstitial(long lastTime)
	{		
		// Stored as a string because PlayerPrefs has no long setter.
		PlayerPrefs.SetString(KEY_LAST_INTERSTITIAL, lastTime.ToString());
		playerPrefsDirty = true;
	}
	
	public static long GetTimeLastInterstitial()
	{		
		long lastTime = 0;
		
		// A missing key or an unparsable value gives 0, which CanShowInterstitial treats as a show
		// long ago.
		string lastTimeStr = PlayerPrefs.GetString(KEY_LAST_INTERSTITIAL, "0");
		
		if(Int64.TryParse(lastTimeStr, out lastTime))
		{
			return lastTime;
		}
		
		return 0;
	}
		
	public static bool CanShowInterstitial()
	{
		if (initialized)
		{
			// Example: server time 5000, last show 4000 and nextTimeToCheck 600 give a difference
			// of 1000, which is at least 600, so the result is true. Before initialization it is
			// always false.
			long time = (long)InstanceManager.RequestNetwork.GetServerTime();
			long lastTime = GetTimeLastInterstitial();
			long dif = time - lastTime;
			
			return dif >= nextTimeToCheck;
		}
		
		return false;
	}
	
	private static void SetNextTimeToCheck(int nextTime)
	{
		PlayerPrefs.SetString(KEY_NEXT_TIME_TO_CHECK, nextTime.ToString());
		playerPrefsDirty = true;
		
		nextTimeToCheck = nextTime;
	}
	
	public static long GetNextTimeToCheck()
	{		
		long nextTimeToCheck = 0;
		
		// When the key is absent, the default comes from RulesManager's show time; a parse failure
		// returns 0, which allows a show at any time.
		string nextTimeToCheckStr = PlayerPrefs.GetString(KEY_NEXT_TIME_TO_CHECK, RulesManager.Instance.GetShowCrosspromotionTime().ToString());
		
		if(Int64.TryParse(nextTimeToCheckStr, out nextTimeToCheck))
		{
			return nextTimeToCheck;
		}
		
		return 0;
	}
	#endregion
	
	
	// Update is called once per frame
	private void Update () {
		if(!initialized) return;
		
		if(valuesUpdated)
		{
			// Pushes every parameter at once, whichever setter raised the flag.
			Instance.UpdateGameParams(GetInstallDays(), GetRetentionDays(), GetPlayerScore(), GetAdZone(), GetPurchases());
			valuesUpdated = false;
		}
		
		if(playerPrefsDirty)
		{
			// The flag is cleared before Save, so one save covers all writes made since the last
			// frame.
			playerPrefsDirty = false;
			PlayerPrefs.Save();
		}
	}
	
	public int GetPurchases()
	{
		return PlayerPrefs.GetInt(KEY_IAP_COUNT, 0);
	}

    public static void SetAdZone(int adzone)
    {
        // Sets only the dirty flag, not valuesUpdated, so the new zone reaches the native side
        // with the next push that another setter or initialization causes.
        PlayerPrefs.SetInt(KEY_AD_ZONE, adzone);

        playerPrefsDirty = true;
    }

    public int GetAdZone()
    {
        return PlayerPrefs.GetInt(KEY_AD_ZONE, 0);
    }

    public static void ShowInterstitial(PopupCrossPromo popupCP, bool forced = false)
    {
        // The forced flag skips the pending-request check. Nothing happens before initialization,
        // and the flag is not set.
        if (waitingForInterstitial && !forced)
        {
            return;
        }
        
    	if ((Instance != null) && initialized)
    	{
            // Kept so that the close, continue-to-URL and error callbacks can close this popup.
            popupCrossPromo = popupCP;
            Instance.ShowInterstitial(true);
            CP2LogS("Showing interstitial");

            waitingForInterstitial = true;
    	}
    }

    public static void CloseInsterstitial()
    {
    	if ((Instance != null) && initialized)
    	{
    		Instance.ShowInterstitial(false);
    		CP2LogS("Close interstitial");
            // Clears the pending flag so ShowInterstitial accepts new requests.
            waitingForInterstitial = false;
    	}
    }

    public static void ShowMoreGames()
    {
    	if ((Instance != null) && initialized)
    	{
    		Instance.ShowMoreGames(true);
    		CP2LogS("Showing more games");
    	}
    }

    public static void ShowBanner()
    {
    	if ((Instance != null) && initialized)
    	{
    		Instance.ShowBanner(true);
    	}
    }
    
    public static void HideBanner()
    {
    	if ((Instance != null) && initialized)
    	{
    		Instance.ShowBanner(false);
    	}
    }
    
    /// <summary>
    /// Forwards Unity's pause and resume to the native library.
    /// </summary>
    void OnApplicationPause (bool pauseStatus) {
    	if (pauseStatus) {
    		CrossPromoOnPause(string.Empty);
    	}else {
    		CrossPromoOnResume(string.Empty);
    	}
    }
    
    public void CrossPromoOnPause(string args){
	   if (Instance != null) {
    	   Instance.TriggerOnPause();
         }
   	}
    
   	public void CrossPromoOnResume(string args){
   		if(Instance != null){
   		  Instance.TriggerOnResume();
         }
   	}
   
   	#region trace 
   	public void CP2Log(string message, bool isCallBack = false)
	{
		Debug.Log (Environment.NewLine + (isCallBack ? TAGLogCB : TAGLOG) + message + Environment.NewLine);
	}
	
	public static void CP2LogS(string message, bool isCallBack = false)
	{
		Debug.Log ((isCallBack ? TAGLogCB : TAGLOG) + message);
	}
	
	public void moreGamesOpenedCP (string args){
      CP2Log ("moreGamesOpenedCP: " + args, true);
   }

	/// <summary>
	/// Native callbacks pass a StringBuilder; this converts it to a string for the plain handler.
	/// </summary>
	public void interstitialOpenedCPEvent (System.Text.StringBuilder id){
		interstitialOpenedCP(id.ToString());
	}

	public void interstitialOpenedCP (string args)
	{
		CP2Log ("interstitialOpenedCP: " + args, true);

        CP2Log ("Opened crosspromo popup");
        // Starts a new rate-limit window from now, and resets the gap to the rules value after a
        // shorter error gap.
        SetTimeLastInterstitial((long)InstanceManager.RequestNetwork.GetServerTime());
        SetNextTimeToCheck((int)RulesManager.Instance.GetShowCrosspromotionTime());

        waitingForInterstitial = false;
	}

   	public void bannerOpenedCP (string args){
      CP2Log ("bannerOpenedCP: " + args, true);
   }

   	public void moreGamesContinuedtoUrlCP (string args){
      CP2Log ("moreGamesContinuedtoUrlCP: " + args, true);
   }

   	public void interstitialContinuedtoUrlCP (string args){
      	CP2Log ("interstitialContinuedtoUrlCP: " + args, true);

        if (popupCrossPromo != null)
        {
      		CP2Log ("Closing crosspromopopup 2");
      		// Closes the popup with false, as the closed callback does; only the interstitial
      		// error path passes true.
      		popupCrossPromo.Close(false);
        }
   	}

   	public void bannerContinuedtoUrlCP (string args){
      	CP2Log ("bannerContinuedtoUrlCP: " + args, true);
   	}

   	public void moreGamesClosedCP (string args){
      	CP2Log ("moreGamesClosedCP: " + args, true);
   	}

	public void interstitialClosedCPEvent (System.Text.StringBuilder id){
		interstitialClosedCP(id.ToString());
	}

	public void interstitialClosedCP (string args){
		CP2Log ("interstitialClosedCP: " + args, true);

		if (popupCrossPromo != null) 
		{
			CP2Log ("Closing crosspromopopup 2");
			popupCrossPromo.Close (false);
		}
	}

   	public void bannerClosedCP (string args){
      	CP2Log ("bannerClosedCP: " + args, true);
   	}

   	public void inGameLocationTiggeredCP (string args){
      	CP2Log ("inGameLocationTiggeredCP: " + args, true);
   	}

   	public void downloadedCompletionResultCP (string args){
      	try {
         	CP2Log ("downloadedCompletionResultCP: " + args, true);
      	} catch (NullReferenceException) {
        	Debug.Log ("downloadedCompletionResultCP args = " + args);
      	}
   	}

   	public void triggerErrorCP (string args){

      	string errorString, errorTitle;
      	// Only code "2", interstitial not available, has side effects; the titles and messages of
      	// the other codes are only logged.
      	switch (args) {
      	case "1":
         	errorTitle = "Moregames Error";
         	errorString = "Moregames NOT Available";
         	break;
      	case "2":
         	errorTitle = "Interstitial Error";
         	errorString = "Interstitial NOT Available";

         	if (popupCrossPromo != null) 
         	{
         		CP2Log ("Closing crosspromopopup 2");
         		popupCrossPromo.Close (true);
         	}

            // Records the failure as the last show time and sets a gap of 600 instead of the rules
            // value, so a later attempt is allowed after that shorter gap.
            SetTimeLastInterstitial((long)InstanceManager.RequestNetwork.GetServerTime());
            SetNextTimeToCheck(600);
            waitingForInterstitial = false;
         	break;
      	case "3":
         	errorTitle = "Banner Error";
         	errorString = "Banner NOT AVAILABLE";
         	break;
      	default:
         	errorTitle = "Error";
         	errorString = "Unknown Error";
         	break;
      	}

      	CP2Log ("triggerErrorCP: " + args, true);
      	CP2Log ("triggerErrorCP result nexts: errorTitle = " + errorTitle + " & errorString = " + errorString, true);
   	}

   	public void trackCrossPromoActionCP (string args){
      	CP2Log ("trackCrossPromoActionCP: " + args, true);
   	}

   	public void trackCrossPromoActionCP (string url_, string element_, string campaignID_)
	{
    	CP2Log ("trackCrossPromoActionCP: url =  " + url_ + " element =  " + element_ + " campaignID = " + campaignID_, true);
   	}

   	public void noSpaceForNewDataCP (string args){
      	CP2Log ("noSpaceForNewDataCP: " + args, true);
   	}

   	public void connectivityIssueCP (string args){
      	CP2Log ("connectivityIssueCP: " + args, true);
   	}
   #endregion trace
}
