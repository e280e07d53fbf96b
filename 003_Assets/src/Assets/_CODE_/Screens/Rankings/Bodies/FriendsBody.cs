/*
 * Runs the friends tab of the rankings popup. When the tab is shown and the Social local user is
 * authenticated, it gathers friend ids from Unity's Social API and from the social platform
 * manager and sends them for a social mapping. When the mapping response arrives, it requests a
 * friends leaderboard for the returned ids plus the player's own uid. Awake attaches the network
 * handlers and either the Facebook or the Weibo login events, and OnDestroy removes them using the
 * same branch. beingShown gates the responses so a hidden tab ignores them.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FriendsBody : RankingsPopupTabBody, EventListener {
	public GameObject friendOptions;
	public GameObject facebookLoginBtn;
	public GameObject gameCenterOptions;
	public GameObject gameCenterLoginBtn;
	public UILabel gameCenterLoginBtnText;
	public UILabel gameCenterMessageText;
	public GameObject gamecenterMessage;
	/// <summary>
	/// Set when the invite button starts a login; a successful login then sends the invites and
	/// clears it.
	/// </summary>
	bool hasToInvitFriends;
	public UITexture socialIcon;
	public Texture gameCenterIcon;
	public Texture googlePlayIcon;
	public UITexture socialPlatformIcon;
    bool beingShown;
    /// <summary>
    /// Null if the container is not a RankingsPopup; Update, Show and Hide dereference it, so this
    /// body must sit inside a RankingsPopup.
    /// </summary>
    RankingsPopup rankingsPopup { get { return popupTabsContainer as RankingsPopup; } } // the popup that set the body up

    private void Awake()
    {
        RequestNetwork rn = InstanceManager.RequestNetwork;
        rn.onSocialResponse += OnSocialResponse;
        rn.onSocialResponseError += OnSocialResponseError;

		// Weibo login success and failure reuse the Facebook handlers. Removal in OnDestroy
		// depends on isUsingFacebook giving the same answer then.
		if( InstanceManager.SocialPlatfomsManager.isUsingFacebook() ){
			InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin += OnFacebookLogin;
			InstanceManager.SocialPlatfomsManager.FacebookManager.OnLoginError += OnFacebookLoginError;
		}else{
			InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed += OnFacebookLogin;
			InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginErrorCallBack += OnFacebookLoginError;
		}

        RefreshSocialLabel();
    }

    void RefreshSocialLabel(){
        socialIcon.mainTexture = googlePlayIcon;
    }

	private void Start(){
        gameCenterLoginBtnText.Tid = MyUtils.GetSocialPlatformTid();
        gameCenterMessageText.Tid = "TID_PROFILE_FRIENDS_GC_MESSAGE";
        gameCenterMessageText.SetUParamTid(0, MyUtils.GetSocialPlatformTid(), true);

		// Only the Weibo platform gets its white icon loaded here.
		if(socialPlatformIcon != null && RulesManager.Instance.SocialPlatform_GetPlatformName() == "weibo")
			MyUtils.LoadTexture("Textures/UI/"+RulesManager.Instance.SocialPlatorm_GetPlatformIconWhite(),socialPlatformIcon);
	}

    public override void OnDestroy() {
        base.OnDestroy();

        RequestNetwork rn = InstanceManager.RequestNetwork;
        if(rn != null) {
            rn.onSocialResponse -= OnSocialResponse;
            rn.onSocialResponseError -= OnSocialResponseError;
        }

		if(InstanceManager.SocialPlatfomsManager != null){
			if( InstanceManager.SocialPlatfomsManager.isUsingFacebook() ){
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLogin -= OnFacebookLogin;
				InstanceManager.SocialPlatfomsManager.FacebookManager.OnLoginError -= OnFacebookLoginError;
			}else{
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginSucceed -= OnFacebookLogin;
				InstanceManager.SocialPlatfomsManager.WeiboManager.OnLoginErrorCallBack -= OnFacebookLoginError;
			}
		}
		
        friendOptions = null;
        facebookLoginBtn = null;
        gameCenterOptions = null;
        gameCenterLoginBtn = null;
        gameCenterLoginBtnText = null;
        gameCenterMessageText = null;
        gamecenterMessage = null;
        socialIcon = null;
        gameCenterIcon = null;
        googlePlayIcon = null;
    }

    private void OnSocialResponse(string action, JSONNode result) {
        switch(action) {
            // Only the mapping action is handled; while the tab is hidden the response is dropped
            // and no leaderboard request follows.
            case "/api/social/mappings": {
                    if(beingShown) {
                        RequestNetwork rn = InstanceManager.RequestNetwork;

                        JSONNode jsonData = result;
                        Debug.Log(jsonData.ToString());
                        List<string> gameCenterIDs = new List<string>();
                        // Ids from all four platforms merge into one list; AddPlatformIds skips
                        // any platform node that compares equal to null.
                        AddPlatformIds(gameCenterIDs, jsonData["gamecenter"]);
                        AddPlatformIds(gameCenterIDs, jsonData["googleplay"]);
						AddPlatformIds(gameCenterIDs, jsonData["weibo"]);
						AddPlatformIds(gameCenterIDs, jsonData["facebook"]);

                        // The player's own uid is appended so their entry is part of the friends
                        // leaderboard request.
                        gameCenterIDs.Add(InstanceManager.RequestNetwork.i_uid.ToString());

                        rn.RequestFriendsLeadeboard(gameCenterIDs);
                    }
                    break;
                }
        }
    }

    void AddPlatformIds(List<string> ids, JSONNode platformNode) {
        if(platformNode != null) {
            foreach(JSONNode node in platformNode.Childs) {
                Debug.Log(node.ToString());
                ids.Add(node.Value);
            }
        }
    }

    /// <summary>
    /// Any social error clears the loading indicator, but only while the tab is shown.
    /// </summary>
    private void OnSocialResponseError(string action, JSONNode result) {
        if(beingShown) {
            HideLoading();
        }
    }

    private void Update() {
        if(rankingsPopup.roomsScrollPanelBack.activeSelf) {
            rankingsPopup.UpdateRankingLinesVisibility();
        }

        // If we have login now and pending options, we should show de correct
        if(Social.localUser.authenticated && gameCenterOptions.activeSelf) {
            gameCenterOptions.SetActive(false);
			friendOptions.SetActive(InstanceManager.Config.UseSocialPlatforms() && InstanceManager.SocialPlatfomsManager.isUsingFacebook());
			rankingsPopup.roomsScrollPanelBack.SetActive(true);

            CheckAuthenticated();
        }
    }

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev) {
    }

    public override void Show(UIPanel _panelParent) {
        beingShown = true;
        base.Show(_panelParent);
        // When authenticated, this starts the request chain right away.
        CheckAuthenticated();
		if(Social.localUser.authenticated) {
			friendOptions.SetActive(InstanceManager.Config.UseSocialPlatforms() && InstanceManager.SocialPlatfomsManager.isUsingFacebook());
			rankingsPopup.roomsScrollPanelBack.SetActive(true);
		}else{
			gameCenterOptions.SetActive(true);	
			rankingsPopup.roomsScrollPanelBack.SetActive(false);
		}
    }

	public override void Hide() {
        beingShown = false;
        base.Hide();
        friendOptions.SetActive(false);
        gameCenterOptions.SetActive(false);

        rankingsPopup.HideAllRankingLines();

        rankingsPopup.roomsScrollPanelBack.SetActive(false);
    }

	/// <summary>
	/// Authenticated: show loading, hide the sign-in message and request friends. Otherwise: hide
	/// loading and show the message.
	/// </summary>
	void CheckAuthenticated() {
        if(Social.localUser.authenticated) {
            ShowLoading();
            gamecenterMessage.SetActive(false);

            RequestFriends();
        } else {
            HideLoading();
            gamecenterMessage.SetActive(true);
        }
    }

    /// <summary>
    /// Builds one JSON object keyed by platform name. Social friend ids go under the network's
    /// platform key, and the social platform's friends go under its own name when logged in. An
    /// empty object is still sent if neither source applies.
    /// </summary>
    public void RequestFriends() {
        RequestNetwork rn = InstanceManager.RequestNetwork;
        if(rn != null) {
            JSONNode jsonData = new JSONClass();
            if(Social.localUser.authenticated) {
                JSONArray jsonIdsPlatform = new JSONArray();
                foreach(IUserProfile user in Social.localUser.friends) {
                    jsonIdsPlatform.Add(user.id);
                }

                jsonData.Add(rn.platform, jsonIdsPlatform);
            }

			if(InstanceManager.Config.UseSocialPlatforms() && InstanceManager.SocialPlatfomsManager.IsLoggedIn()){
				JSONNode nodeFriends = InstanceManager.SocialPlatfomsManager.GetFriendsIdsAsJSON();
				if(nodeFriends != null){
					jsonData.Add(RulesManager.Instance.SocialPlatform_GetPlatformName(), nodeFriends);
				}
			}
			
            
            rn.GetSocialMapping(jsonData);
        }
    }

    /// <summary>
    /// If logged out, this starts a login and sets the flag so OnFacebookLogin sends the invites
    /// after success.
    /// </summary>
    public void OnFacebookButton() {
        if(InstanceManager.SocialPlatfomsManager.IsLoggedIn()) {
            InviteFriends();
        } else {
            InstanceManager.SocialPlatfomsManager.Login();
            hasToInvitFriends = true;
        }
    }

    private void InviteFriends() {
        string smallMessage = Localization.Get("TID_FB_INVITE");
        string largeMessage = Localization.Get("TID_FB_INVITE_REQUEST_RECEIVED_DESC");
        InstanceManager.SocialPlatfomsManager.InviteFriends(smallMessage, largeMessage);
    }

    /// <summary>
    /// Acts as a toggle: signs out of the external platform if already authenticated. Otherwise it
    /// initializes the platform and asks for offline read permission, passing AuthenticateExternal
    /// as the callback.
    /// </summary>
    public void OnSocialButton(){
		if(LoginManager.Instance.isExternalAuthenticated()){
			LoginManager.Instance.DeinitializeExternalPlatform();
		}else{
			LoginManager.Instance.InitializeExternalPlatform();
			PlatformUtils.Instance.AskPermission (PlatformUtils.PermissionType.READ_OFFLINE, LoginManager.Instance.AuthenticateExternal, null, null);
		}
    }

    /// <summary>
    /// Handles login success from both Facebook and Weibo; it does nothing while the tab is hidden,
    /// and any pending invite waits until then.
    /// </summary>
    public void OnFacebookLogin() {
        if(beingShown) {
            CheckAuthenticated();
			if(hasToInvitFriends){
				InviteFriends();
				hasToInvitFriends = false;
			}
        }
    }

    public void OnFacebookLoginError() {
        // Shows the login button again so the player can retry.
        facebookLoginBtn.SetActive(true);
    }
    
}
