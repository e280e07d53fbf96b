/*
 * Drives sign-in, starting with an anonymous account whose id and key live in PlayerPrefs, then
 * the server login and universe request, then an optional link to an external account through
 * Unity's Social API. Login registers handlers on RequestNetwork and sets loggingIn. Each handler
 * then issues the next request: auth, login, universe. The loggingIn flag makes responses outside
 * that chain go ignored, and an auth, login or universe error ends it with a no-connection popup.
 * Once the universe arrives, external sign-in may send a merge request, whose reply either records
 * the merge or leads to the merge popup.
 */
using System;
using SimpleJSON;
using UnityEngine;

public class LoginManager
{
	private const string KEY_ANONYMOUS_ID = "loginAnonymousId";
	private const string KEY_ANONYMOUS_KEY = "loginAnonymousKey";
	/// <summary>
	/// The merged key stores the platform name merged with, and the rejected key stores the
	/// external user id the player declined.
	/// </summary>
	private const string KEY_MERGED = "loginMergedWithExternal";
	private const string KEY_MERGE_REJECTED = "loginMergeRejected";
	private const string KEY_EXTERNAL_DISABLED = "loginExternalDisabled";

	private static LoginManager instance;

	public string GCPublicKeyURL;
	public string GCSignature;
	public string GCSalt;
	public string GCTimestamp;

	private bool loggingIn;
	private bool externalInitialized;
	private bool externalAuthenticated;

	public static LoginManager Instance
	{
		get
		{
			if (instance == null) instance = new LoginManager();
			return instance;
		}
	}

	public string AnonymousPlatform
	{
		get { return "anonymous"; }
	}

	public string SocialPlatform
	{
		get { return GetSocialPlatformKeyFromPlatform(BuildSettings.SOURCE_PLATFORM.ToString()); }
	}

	public static string GetSocialPlatformKeyFromPlatform(string _platform)
	{
		// Underscores are stripped and case ignored, so "GAME_CENTER" gives "gamecenter", while
		// null or any unknown value gives "anonymous".
		switch ((_platform ?? "").Replace("_", "").ToLowerInvariant())
		{
			case "gamecenter": return "gamecenter";
			case "googleplay": return "googleplay";
			case "gamecircle": return "gamecircle";
			case "facebook": return "facebook";
		}
		return "anonymous";
	}

	public static void RemoveKeys()
	{
		// Login treats a blank id as missing and makes a new one, and the external-disabled flag
		// is left as it is.
		PlayerPrefs.SetString(KEY_ANONYMOUS_ID, "");
		PlayerPrefs.SetString(KEY_ANONYMOUS_KEY, "");
		PlayerPrefs.SetString(KEY_MERGED, "");
		PlayerPrefs.SetString(KEY_MERGE_REJECTED, "");
		PlayerPrefs.Save();
	}

	public void Reset()
	{
		loggingIn = false;
		externalAuthenticated = false;
	}

	private void Register()
	{
		RequestNetwork rn = InstanceManager.RequestNetwork;
		// Detaching first keeps the repeated calls from Login and each merge from subscribing the
		// handlers twice.
		Unregister();
		rn.onAuthResponse += OnAuth;
		rn.onAuthKey += OnAuthKey;
		rn.onGameResponse += OnGameResponse;
		rn.onGameResponseError += OnGameResponseError;
		rn.onMergeResponse += OnMerge;
		rn.onMergeResponseError += OnMergeError;
	}

	private void Unregister()
	{
		RequestNetwork rn = InstanceManager.RequestNetwork;
		if (rn == null) return;
		rn.onAuthResponse -= OnAuth;
		rn.onAuthKey -= OnAuthKey;
		rn.onGameResponse -= OnGameResponse;
		rn.onGameResponseError -= OnGameResponseError;
		rn.onMergeResponse -= OnMerge;
		rn.onMergeResponseError -= OnMergeError;
	}

	// Authenticates the anonymous account (created on first run), then logs in and asks for the universe.
	public void Login()
	{
		Register();
		loggingIn = true;
		string id = PlayerPrefs.GetString(KEY_ANONYMOUS_ID, "");
		if (string.IsNullOrEmpty(id))
		{
			// Format "N" gives 32 hex digits with no hyphens.
			id = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(KEY_ANONYMOUS_ID, id);
			PlayerPrefs.Save();
		}
		RequestNetwork rn = InstanceManager.RequestNetwork;
		// On the first run the stored key is empty, and any key sent back on onAuthKey is kept by
		// OnAuthKey for the next login.
		rn.Authenticate(rn.serverUrl, "/" + AnonymousPlatform, id, PlayerPrefs.GetString(KEY_ANONYMOUS_KEY, ""));
	}

	private void OnAuthKey(string _key)
	{
		if (!string.IsNullOrEmpty(_key))
		{
			PlayerPrefs.SetString(KEY_ANONYMOUS_KEY, _key);
			PlayerPrefs.Save();
		}
	}

	private void OnAuth(JSONNode _response)
	{
		if (!loggingIn) return;
		InstanceManager.Config.PopulateRewritableParamsFromServer(_response["config"]);
		// The customizer comes in the auth response (as LoginUI's onAuth takes it).
		JSONNode customizer = _response["customizer"];
		if (customizer != null) InstanceManager.CustomizerManager.processCustomizer(customizer, false);
		if (InstanceManager.SocialPlatfomsManager != null) InstanceManager.SocialPlatfomsManager.Init();
		if (InstanceManager.StoreManager != null) InstanceManager.StoreManager.RequestProducts();
		InstanceManager.RequestNetwork.Login();
	}

	private void OnGameResponse(string _action, JSONNode _response)
	{
		if (!loggingIn) return;
		if (_action == "login")
		{
			InstanceManager.RequestNetwork.RequestUniverse();
		}
		else if (_action == "universe")
		{
			// Clearing the flag here ends the chain, so later game responses touch no login logic.
			loggingIn = false;
			InstanceManager.FlowManager.OnRequestUniverseResponse(_response);
			if (InstanceManager.MetricsManager != null) InstanceManager.MetricsManager.Init();
			InstanceManager.DailyMissionsController.OnLogin();
			// External sign-in runs only if the player has not disabled it and the config allows
			// social platforms.
			if (PlayerPrefs.GetInt(KEY_EXTERNAL_DISABLED, 0) == 0 && InstanceManager.Config.UseSocialPlatforms())
			{
				InitializeExternalPlatform();
				AuthenticateExternal();
			}
		}
	}

	private void OnGameResponseError(string _action, JSONNode _response)
	{
		if (loggingIn && (_action == "auth" || _action == "login" || _action == "universe"))
		{
			loggingIn = false;
			// Closing the popup sends the flow back to the loading screen.
			InstanceManager.PopupFactory.ShowNotificationPopup(Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_TITLE"), Localization.Get("TID_POPUP_WARNING_NO_CONNECTION_DESC"), null, p => InstanceManager.FlowManager.GoToLoading());
		}
	}

	// ---- External platform ----

	public bool isExternalAuthenticated()
	{
		// All three must hold: initialized here, authenticated in OnExternalAuthenticated, and
		// Unity's local user still signed in.
		return externalInitialized && externalAuthenticated && Social.localUser.authenticated;
	}

	public bool hasMergedWithExternal()
	{
		// A merge stored under a different platform key does not count for the current one.
		return PlayerPrefs.GetString(KEY_MERGED, "") == SocialPlatform;
	}

	public void InitializeExternalPlatform()
	{
		externalInitialized = true;
		PlayerPrefs.SetInt(KEY_EXTERNAL_DISABLED, 0);
	}

	public void DeinitializeExternalPlatform()
	{
		externalInitialized = false;
		externalAuthenticated = false;
		// Storing 1 makes OnGameResponse skip external sign-in on later logins.
		PlayerPrefs.SetInt(KEY_EXTERNAL_DISABLED, 1);
		PlayerPrefs.Save();
	}

	public void AuthenticateExternal()
	{
		if (!externalInitialized) return;
		Social.localUser.Authenticate(OnExternalAuthenticated);
	}

	private void OnExternalAuthenticated(bool _success)
	{
		externalAuthenticated = _success;
		// A merge is asked once per platform, and never again for an id declined in
		// onMergeConfirmNo.
		if (_success && !hasMergedWithExternal() && PlayerPrefs.GetString(KEY_MERGE_REJECTED, "") != Social.localUser.id)
		{
			Register();
			InstanceManager.RequestNetwork.Merge(SocialPlatform, Social.localUser.id, GCSignature, false);
		}
	}

	// Game Center's identity tokens arrive from the native side.
	public void OnGCTokens(bool _success)
	{
		if (_success && Social.localUser.authenticated)
		{
			Register();
			// The four Game Center fields, which must be filled before this call, are joined with
			// '|' into one token.
			InstanceManager.RequestNetwork.Merge(SocialPlatform, Social.localUser.id, GCPublicKeyURL + "|" + GCSignature + "|" + GCSalt + "|" + GCTimestamp, false);
		}
	}

	// The server answers whether the external account already belongs to another player: then the user chooses.
	private void OnMerge(JSONNode _response)
	{
		if (_response["needsConfirmation"].AsBool)
		{
			// Nothing is recorded yet; the player's choice later leads to onMergeConfirmYes or
			// onMergeConfirmNo.
			InstanceManager.FlowManager.GoToEmptyScene(new FlowManager.EEmptySceneData(FlowManager.EEmptySceneReason.ShowMergePopup));
		}
		else
		{
			PlayerPrefs.SetString(KEY_MERGED, SocialPlatform);
			// A non-empty key in the reply replaces the stored anonymous key.
			if (_response["key"] != null && _response["key"].Value != "") OnAuthKey(_response["key"]);
			PlayerPrefs.Save();
		}
	}

	private void OnMergeError(JSONNode _response)
	{
		Debug.Log("[LoginManager] merge failed: " + _response.ToString());
	}

	public void ShowMergePopup(Action _yes, Action _no)
	{
		PopupMergingAccounts popup = InstanceManager.PopupFactory.GetPopupMergingAccounts();
		// Yes keeps the cloud account and no keeps the local one, and the popup is queued rather
		// than shown at once.
		popup.onKeepCloudButton = _yes;
		popup.onKeepLocalButton = _no;
		InstanceManager.PopupManager.EnqueuePopup(popup);
	}

	public void onMergeConfirmYes()
	{
		PlayerPrefs.SetString(KEY_MERGED, SocialPlatform);
		// The merge is recorded and the anonymous key cleared before the request goes out, and the
		// last argument true sets this call apart from the unconfirmed ones.
		PlayerPrefs.SetString(KEY_ANONYMOUS_KEY, "");
		PlayerPrefs.Save();
		InstanceManager.RequestNetwork.Merge(SocialPlatform, Social.localUser.id, GCSignature, true);
	}

	public void onMergeConfirmNo()
	{
		// Storing the declined id stops OnExternalAuthenticated from asking again for this
		// account.
		PlayerPrefs.SetString(KEY_MERGE_REJECTED, Social.localUser.id);
		PlayerPrefs.Save();
	}
}
