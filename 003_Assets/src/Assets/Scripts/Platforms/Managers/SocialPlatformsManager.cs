/*
 * Wraps the Facebook Unity SDK for initialization, read-permission login, profile loading, link
 * sharing, invites and profile picture lookup. Login is a state machine: Login starts
 * initialization if needed and sets loginAfterInit, and OnInitCallBack resumes the login or, when
 * the SDK already has a session, goes straight to the profile request. LOGGED is set only in the
 * profile callback, which then fires OnLogin. A post made while not logged in is held in
 * pendingNewsFeed and posted again by OnLoginDone after login. An empty app ID in the config
 * disables init, login, logout, profile requests and posting.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SimpleJSON;

public class FacebookManager
{
    #region Debug
    private const bool DEBUG_ENABLED	= true;
    private const string DEBUG_TAG = "[FACEBOOK] ";
    	
	private void Log(string _msg)
	{
		Debug.Log(DEBUG_TAG + _msg);
	}
	#endregion
	
	private const string FACEBOOK_PERMISSION_PUBLISH_ACTIONS = "publish_actions";
    
    /// <summary>
    /// Read permissions requested by Login.
    /// </summary>
    IEnumerable<string> FACEBOOK_PERMISSIONS_READ = new List<string>()
    {
        "public_profile",
        "user_friends",
        "email"
    };
	
	/// <summary>
	/// Set when Login is called before initialization finishes; OnInitCallBack uses it to continue
	/// the login.
	/// </summary>
	private bool loginAfterInit;
	
	public enum EInitState
	{ 
		NOT_INITIALIZED = 0,
		INITIALIZING,
		INITIALIZED
	}
	
	public enum ELoginState
	{
		NOT_LOGGED = 0,
		LOGGING,
		LOGGED
	}
	
	public EInitState initState;
	public ELoginState loginState;
	
	public JSONNode userProfile;
	
	string _userName;
	
	/// <summary>
	/// Cleared by Init when the config has no app ID. IsAvailable and IsLoggedIn then return false.
	/// </summary>
	bool useFacebookApp = true; 

    public string userName
    {
        get
        {
            // Empty until a profile response sets the name.
            return (_userName != null) ? _userName : string.Empty;
        }
    }

	public bool IsAvailable()
	{
        if (!useFacebookApp)
        {
            return false;
        }
		return Facebook.Unity.FB.IsInitialized;
	}
	
	public delegate void VoidCallback();
	
	public VoidCallback OnLogin;
    public VoidCallback OnLoginError;

    private NewsFeed pendingNewsFeed;
    
    private bool needsToAskForPermissionToPost;

	// INIT
	public void Init()
	{
		string appID = InstanceManager.Config.GetFacebookAppId();
        if ((appID == null) || (appID.Length == 0))
        {
            useFacebookApp = false;
        }
        if (!useFacebookApp) {
            return;
        }

		// Subscribed on each Init call, so every successful login can post a queued feed entry.
		OnLogin += OnLoginDone;
		
		// While INITIALIZING, Login only sets loginAfterInit and does not start a second Init.
		initState = EInitState.INITIALIZING;
		
		Log("FB.Init() for server appId = " + appID + " settings appId = " + Facebook.Unity.FacebookSettings.AppId);
        Facebook.Unity.FB.Init(OnInitCallBack);
	}
	
	void OnInitCallBack()
	{	
		Log("OnInitCallBack()");

		if(InstanceManager.Config.CallToFacebookDeepLinking())
		{
			Facebook.Unity.FB.Mobile.FetchDeferredAppLinkData(OnFetchDeferredAppLinkData);
		}
		
		initState = EInitState.INITIALIZED;
		
		// An existing SDK session skips the login dialog and goes to LOGGING plus a profile
		// request, which completes the move to LOGGED.
		if(Facebook.Unity.FB.IsLoggedIn)
		{
			PrintAccessTokenInfo();
			loginState = ELoginState.LOGGING;
			RequestProfile();
		}else if(loginAfterInit)
		{
			Login();
		}
		
        // Sent whatever the login outcome.
        InstanceManager.MetricsManager.SendFacebookGameLaunchedEvent();
		InstanceManager.SocialPlatfomsManager.SetInitalized();
	}

	private void PrintAccessTokenInfo()
	{
		string name = string.Empty;
		if(Facebook.Unity.FB.IsLoggedIn)
		{
			var currentAccesToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            if (currentAccesToken != null)
            {
                name += "userId " + currentAccesToken.UserId + " permissions granted = ";
                foreach(var p in currentAccesToken.Permissions)
                    name += p + ",";
            }
        }
		Log(name);
	}
	
	public bool IsLoggedIn()
	{
        if (!useFacebookApp)
        {
            return false;
        }
        return loginState == ELoginState.LOGGED;
	}
	
	public void Login()
	{
        Log("Start to login");
        if (!useFacebookApp) 
        {
            return;
        }

        Log("check login state");
        // NOT_LOGGED starts init or the dialog. LOGGING does nothing because a request is already
        // in flight. LOGGED fires OnLogin at once, so callers get the same callback either way.
        if (loginState == ELoginState.NOT_LOGGED) 
        {
            Log("check init state");
            if (initState != EInitState.INITIALIZED) {
                loginAfterInit = true;

                if (initState == EInitState.NOT_INITIALIZED) {
                    Log("init from login");
                    Init();
                }
                return;
            }

            Log("login to fb");
            loginState = ELoginState.LOGGING;

            Facebook.Unity.FB.LogInWithReadPermissions(FACEBOOK_PERMISSIONS_READ, OnLoginCallback);

        } else if (loginState == ELoginState.LOGGED) {
            if (OnLogin != null) {
                OnLogin();
            }
        }
	}

	void OnLoginCallback (Facebook.Unity.ILoginResult result)
	{
    	Log("OnLoginCallBack()");
    	
    	if(result.Error != null)
		{
			Log("ERROR: " + result.Error.ToString());
		}

    	Log("loginResponse: " + result.AccessToken);

		// Failure resets the state and reports through OnLoginError.
		if (result.Error != null || !Facebook.Unity.FB.IsLoggedIn)
		{
			loginState = ELoginState.NOT_LOGGED;
			
            if (OnLoginError != null)
            {
                OnLoginError();
            }
		}	
		else if(Facebook.Unity.FB.IsLoggedIn)
		{
    		// Success does not set LOGGED here. The token is registered with the network layer and
    		// the profile request finishes the login.
    		var currentAccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;

            if (currentAccessToken != null)
            {
                string userId = currentAccessToken.UserId;
                string accesToken = currentAccessToken.TokenString;
                PrintAccessTokenInfo();

                InstanceManager.RequestNetwork.AddSocialApi("facebook", userId, accesToken);

                RequestProfile();
            }
        }
	}

    void OnFetchDeferredAppLinkData(Facebook.Unity.IAppLinkResult result)
    {
        if (result != null)
        {
            Debug.Log("[FB_DEFERED_LINK] " + result.RawResult);

            // Url is preferred over TargetUrl; when both are empty, nothing is sent.
            if (!string.IsNullOrEmpty(result.Url))
            {
                InstanceManager.MetricsManager.SendMobileAppTrakingDeepLink(result.Url);
            }else if (!string.IsNullOrEmpty(result.TargetUrl))
            {
                InstanceManager.MetricsManager.SendMobileAppTrakingDeepLink(result.TargetUrl);
            }
        }
    }

    #region LOGIN_PUBLISH
	void OnLogInPublishCallback (Facebook.Unity.ILoginResult result)
	{
    	Log("OnLogInPublishCallback()");
    	
    	if(result.Error != null)
		{
			Log("ERROR: " + result.Error.ToString());
		}

    	Log("loginResponse: " + result.AccessToken);
		
		PrintAccessTokenInfo();

        // The queued post is sent only if publish_actions was granted, and it is dropped in either
        // case.
        if (pendingNewsFeed != null)
        {
            if (IsPermissionGranted(FACEBOOK_PERMISSION_PUBLISH_ACTIONS))
            {
                DoPostToFeed(pendingNewsFeed);
            }
            pendingNewsFeed = null;
        }
	}
    #endregion LOGIN_PUBLISH
	
	// LOGOUT
	public void Logout()
	{
        if (!useFacebookApp) 
        {
            return;
        }
        
		// Only the LOGGED state is logged out; LOGGING is left as it is.
		if(loginState == ELoginState.LOGGED)
		{			
			Facebook.Unity.FB.LogOut();
		
			loginState = ELoginState.NOT_LOGGED;
		}
	}
	
	// PROFILE
	public void RequestProfile()
    {
        if (!useFacebookApp)
        {
            return;
        }
		Log("RequestProfile()");

        // Asks for basic fields and up to 100 friends, each with only first_name and id.
        Facebook.Unity.FB.API("/me?fields=id,name,first_name,last_name,gender,locale,age_range,friends.limit(100).fields(first_name,id)", Facebook.Unity.HttpMethod.GET, OnProfileCallback);
	}
	
	// CALLBACK
	void OnProfileCallback (Facebook.Unity.IGraphResult result)
	{
		Log("OnRequestProfileCallBack()");
		
		if(result.Error != null)
		{
			// A profile failure also ends an in-progress login, but OnLoginError is not called
			// from here.
			loginState = ELoginState.NOT_LOGGED;
			Log("ERROR: " + result.Error);
            InstanceManager.MetricsManager.SocialPlatformAction("Authentication Failed", "Facebook", 0);
		}else
		{
			Log("Profile returned: " + result.RawResult);
            userProfile = JSONNode.Parse(result.RawResult);

            _userName = userProfile["name"];

            JSONArray friends = new JSONArray();
            try
            {
                // The as cast gives null when the node is not an array, and the count below then
                // uses 0.
                friends = userProfile["friends"]["data"] as JSONArray;
            }
            catch {}

            InstanceManager.MetricsManager.parameters.SetGenderAndAge(userProfile["gender"] + ":" + userProfile["age_range"]);
            InstanceManager.MetricsManager.SocialPlatformAction("Authentication Success", "Facebook", friends != null ? friends.Count : 0);
	
			// The move to LOGGED and the OnLogin call happen only during a login. A later profile
			// refresh changes neither.
			if(loginState == ELoginState.LOGGING)
			{			
				loginState = ELoginState.LOGGED;
				
				if(OnLogin != null){
					OnLogin();
				}
			}
		}
	}

    public JSONArray GetUserFriends()
    {
        JSONArray friends = new JSONArray();
        try
        {
            // Returns the empty array if reading throws, for example while userProfile is still
            // null, and null when the node is not a JSONArray.
            friends = userProfile["friends"]["data"] as JSONArray;
        }
        catch { }

        return friends;
    }

	/// <summary>
	/// Searches the current token's permissions; returns false when not logged in or when there is
	/// no token.
	/// </summary>
	bool IsPermissionGranted(string permission)
	{
		bool hasPermission = false;

		if(IsLoggedIn())
		{
			var currentAccesToken = Facebook.Unity.AccessToken.CurrentAccessToken;

			if (currentAccesToken != null)
			{
				foreach(string s in currentAccesToken.Permissions)
				{
					if(s == permission)
					{
						hasPermission = true;
						break;
					}
				}
			}
		}

		return hasPermission;
	}
	
	// FEED
	public void PostToFeed( NewsFeed newsFeed )
	{
        if (!useFacebookApp) 
        {
            return;
        }

		if(!IsLoggedIn())
		{
            // Only the latest post is kept; an earlier pending one is replaced.
            pendingNewsFeed = newsFeed;
            Login();
			return;
		}
        DoPostToFeed(newsFeed);
    }

    private void DoPostToFeed(NewsFeed newsFeed)
    {
        Log("FB.OnPostToFeed()");

        // With no target ID, the current user's ID is used.
        if ((newsFeed.toId == null) || (newsFeed.toId.Length == 0))
        {
            var currentAccesToken = Facebook.Unity.AccessToken.CurrentAccessToken;

            if (currentAccesToken != null)
            {
                newsFeed.toId = currentAccesToken.UserId;
            }
        }

        string info = "id = " + newsFeed.toId + " link = " + newsFeed.link + " picture = " + newsFeed.picture + " linkName = " + newsFeed.linkName + " caption = " + newsFeed.linkCaption + " description = " + newsFeed.linkDescription + " mediasource = " + newsFeed.mediaSource;

        Log(info);

        // System.Uri throws for a null, relative or malformed link or picture.
        System.Uri uriLink = new System.Uri(newsFeed.link);
        System.Uri uriPicture = new System.Uri(newsFeed.picture);

        Log("uriLink = " + uriLink + " uriPicture = " + uriPicture);
        Facebook.Unity.FB.ShareLink(uriLink, newsFeed.linkName, newsFeed.linkDescription, uriPicture, OnPostToFeedCallback);
    }
	
	void OnPostToFeedCallback( Facebook.Unity.IShareResult result )
	{
    	Log("OnPostToFeedCallback()");
    	
		if(result.Error == null)
		{
            PlatformUtils.Instance.MakeToast("Posted Successfully");
		}else
		{
            PlatformUtils.Instance.MakeToast("Error posting to facebook");
			Log("ERROR: " + result.Error.ToString());
			return;
		}
		Log("PostToFeed response: " + result.RawResult);
	}
	
	void OnLoginDone()
	{
	    // We have just logged so lets send any stored messages
        if (pendingNewsFeed != null)
        {
            // Clearing the field first lets PostToFeed queue the post again if the user still
            // counts as not logged in.
            NewsFeed feedToPost = pendingNewsFeed;
            pendingNewsFeed = null;

            PostToFeed(feedToPost);
        }
	}
    
    public void CheatEvent(string eventName)
    {
        // Debug triggers; unknown names are ignored.
        switch (eventName)
        {
            case "fb.init":
                Init();
                break;
            case "fb.login":
                Login();
                break;
            case "fb.profile":
                RequestProfile();
                break;
            case "fb.feed":
                InstanceManager.NewsFeedManager.CheatEvent("nf.share");
                break;
        }
    }

    public void InviteFriends(string title, string desc)
    {
        // No useFacebookApp check is made here; the result is only logged.
        Facebook.Unity.FB.AppRequest(
            message: desc,
            to: null,
            filters: null,
            excludeIds: null,
            maxRecipients: null,
            data: string.Empty,
            title: title,
            callback: delegate(Facebook.Unity.IAppRequestResult result) {
                Log(result.RawResult);
            }
        );
    }

    /// <summary>
    /// Example: ID "42" with width 50 gives "/42/picture?g&amp;width=50&amp;redirect=false". With
    /// redirect=false the Graph API returns JSON with data.url, which DeserializePictureURLString
    /// reads.
    /// </summary>
    public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
    {
        string url = string.Format("/{0}/picture", facebookID);
        string query = width != null ? "&width=" + width.ToString() : "";
        query += height != null ? "&height=" + height.ToString() : "";
        query += type != null ? "&type=" + type : "";
        query += "&redirect=false";
        if (query != "") { url += ("?g" + query); }
        return url;
    }
    public static string DeserializePictureURLString(string response)
    {
        var imgDict = JSONNode.Parse(response);
        return imgDict["data"]["url"];
    }
    public void LoadPictureAPI(string url, SocialPlatformsManager.LoadPictureCallback callback)
    {
        // On error the callback is never called; otherwise the image URL is handed to the social
        // manager's loader coroutine.
        Facebook.Unity.FB.API(url, Facebook.Unity.HttpMethod.GET, delegate(Facebook.Unity.IGraphResult result) {
            if (result.Error != null)
            {
                Debug.LogError(result.Error);
                return;
            }
            string imageUrl = FacebookManager.DeserializePictureURLString(result.RawResult);
            InstanceManager.Instance.StartChildCoroutine(InstanceManager.SocialPlatfomsManager.LoadPictureEnumerator(imageUrl, callback));
            }
        );
    }
}
