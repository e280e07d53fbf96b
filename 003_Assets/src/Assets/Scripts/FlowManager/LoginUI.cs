/*
 * Drives a login screen through download, authentication, login and universe fetch. On Start it
 * shows a saved or random player id, subscribes to resource-download completion and network
 * events, and shows the server name. If onLogin runs before downloading has finished, it starts a
 * clean download and sets the FAKE state; Update then calls onLogin again once the download is
 * done, which authenticates with that id and saves it. The auth response fills config, may process
 * a customizer (inline or through a delayed request), starts metrics and then logs in; the login
 * response requests the universe, which goes to the flow manager.
 */
using UnityEngine;
using System;
using SimpleJSON;

public class LoginUI : MonoBehaviour
{
	public UILabel serverUrlLabel;
	public UILabel playerIdLabel;
	public UILabel errorLabel;

	/// <summary>
	/// Set only by the download callback; onLogin uses it to choose between authenticating now and
	/// starting a download first.
	/// </summary>
	private bool doneDownloading = false;
	/// <summary>
	/// NONE is idle, FAKE makes Update poll until the download is done, and DONE stops that polling
	/// so authentication is sent once.
	/// </summary>
	private ELoginType loginType = ELoginType.NONE;

	private enum ELoginType
	{ 
		NONE,
		FAKE,
		DONE,
    };

	void Awake()
	{
        InstanceManager.testSceneIsAllowed = false;
	}

	void Start()
	{
        Application.targetFrameRate = 30;
		RegisterRequestNetwork();

        if(PlayerPrefs.HasKey("user"))
		{
			playerIdLabel.text = PlayerPrefs.GetString("user");
		}
		else
		{
			// Gives an id from 100 to 99,999,999, because the int overload of Random.Range
			// excludes the max.
			playerIdLabel.text = UnityEngine.Random.Range(100, 100000000).ToString();
		}

		// Removed again in OnDestroy, so a later download completion does not reach this
		// component.
		ResourceLoader.onDataUpdated += this.onDoneDownloading;
		errorLabel.text = "Wait for Login to download";

		UpdateServerLabel();
	}


	/// <summary>
	/// With clean true, cached resource data is reset before UpdateData, so the download starts
	/// from scratch.
	/// </summary>
	private void StartNewConection(bool clean)
	{
		if (clean)
		{
			ResourceLoader.ResetData();
		}

		RequestNetwork requestNetwork = InstanceManager.RequestNetwork;

		if (requestNetwork.IsOnline())
		{
			RequestNetworkOnline requestOnline = requestNetwork as RequestNetworkOnline;
			serverUrlLabel.text = requestOnline.GetServerName();
		}

		errorLabel.text = "Downloading...";
		ResourceLoader.UpdateData();
	}

	/// <summary>
	/// error and type are not checked, so a failed download also marks downloading done and loads
	/// definitions.
	/// </summary>
	private void onDoneDownloading(bool error, ResourceLoader.EDownloadErrorType type)
	{
		doneDownloading = true;
		errorLabel.text = "Resources downloaded";

        DefinitionsManager.Instance.LoadDefinitions();
    }

    void Update()
	{
		switch (loginType)
        {
            case ELoginType.FAKE:
                if(doneDownloading) 
                {
                    // Now that doneDownloading is true, onLogin authenticates and sets DONE, which
                    // ends this polling.
                    onLogin();
                }
                break;
        }
	}

    void SetUpConnections()
    {
        Debug.Log("SetUpConnections");
    }

	void onLogin()
	{
		if(doneDownloading)
		{
			// The result arrives through onAuthResponse and is handled by onAuth.
			InstanceManager.RequestNetwork.Authenticate(InstanceManager.RequestNetwork.serverUrl, "/fakeAuth", playerIdLabel.text, string.Empty);

			PlayerPrefs.SetString("user",playerIdLabel.text);
			loginType = ELoginType.DONE;
			errorLabel.text = "Login in ...";
		}
		else
		{
			loginType = ELoginType.FAKE;
			StartNewConection(true);
		}
	}

    void onToLoading()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoadingScene");
    }

	void onRemoveSavedUser()
	{
		LoginManager.RemoveKeys();
	}

	void onChangeServer()
	{
		if (InstanceManager.RequestNetwork.IsOnline())
		{
			RequestNetworkOnline requestOnline = InstanceManager.RequestNetwork as RequestNetworkOnline;
			requestOnline.SetNextServer();
			UpdateServerLabel();
		}
	}

	private void UpdateServerLabel()
	{
		if (InstanceManager.RequestNetwork.IsOnline())
		{
			RequestNetworkOnline requestOnline = InstanceManager.RequestNetwork as RequestNetworkOnline;
			serverUrlLabel.text = requestOnline.GetServerName();
		}
	}

	void onOffline()
	{
		RequestNetwork requestNetwork = InstanceManager.RequestNetwork;
        if (requestNetwork != null && requestNetwork.IsOnline())
        {
            UnRegisterRequestNetwork();

            // Handlers are removed before the switch and added after it, so they end up attached
            // to whatever RequestNetwork InstanceManager holds afterwards.
            InstanceManager.SetRequestNetwork(false);
			
			RegisterRequestNetwork();

            DefinitionsManager.Instance.LoadDefinitions();

            InstanceManager.RequestNetwork.Login();
        }
    }

	void onAuth(JSONNode response)
	{		
		JSONNode config = response ["config"];
        InstanceManager.Config.PopulateRewritableParamsFromServer(config);

        // If false, the customizer may come inline in this response. If true, a separate request
        // is scheduled further down.
        bool needCustomizerRequestAfterAuth = InstanceManager.Config.UseCustomizerRequestAfterAuth();

        if (!needCustomizerRequestAfterAuth)
        {
            //the customizer may be provided in the auth response
            JSONNode customizer = response["customizer"];

            if (customizer != null)
            {
                InstanceManager.CustomizerManager.processCustomizer(customizer, false);
                InstanceManager.Instance.tempCustomizerJObj = customizer as JSONClass; // we need to store in case of timeout, as it may finish after we have already continued
            }
        }
        //now we are ready to initialize subcomponents
        if (InstanceManager.MetricsManager != null)
		{
			InstanceManager.MetricsManager.Init();
		}

		if(InstanceManager.SocialPlatfomsManager != null)
		{
			InstanceManager.SocialPlatfomsManager.Init();
		}

        // An empty result skips the source metric.
        string source = (string)response["source"];
        if (!string.IsNullOrEmpty(source))
        {
            InstanceManager.MetricsManager.NotifyUserSourceMetricForHasOffers(source);
        }


        if (InstanceManager.Config.UseCustomizerRequestAfterAuth())
        {
            // The customizer request runs after 0.75 s, and OnAuthEnd waits for its response
            // instead of running here.
            InstanceManager.Instance.DelayedMethodCall(RequestCustomizer, 0.75f);
        }
        else //otherwise, call onAuthEnds straight away
        {
            OnAuthEnd();
        }

    }

    private void RequestCustomizer()
    {
        if (InstanceManager.Config.useServerCallToPreventCustomizerRequest())
        {
            InstanceManager.RequestNetwork.Customizer_PreRequest(OnPreRequestCustomizerResponse);
        }
        else
        {
            InstanceManager.RequestNetwork.Customizer_Request(OnCustomizerResponse);
        }
    }

    /// <summary>
    /// The pre-request response is not read; it only comes before the real customizer request.
    /// </summary>
    private void OnPreRequestCustomizerResponse(string response)
    {
        InstanceManager.RequestNetwork.Customizer_Request(OnCustomizerResponse);
    }

    private void OnCustomizerResponse(string response)
    {
        if(!String.IsNullOrEmpty(response))
        {
            JSONNode customizer = null;

            try {
                customizer = JSONNode.Parse(response);
            }
            catch(Exception e)
            {
                Debug.Log("[CUSTOMIZER] Customizer parsing failed: " + e.ToString() + " :: "  + response);
                // On a parse failure an error object is stored instead, and customizer stays null,
                // so processing is skipped.
                InstanceManager.Instance.tempCustomizerJObj = JSON.Parse("{\"error\": \"json parse failed\", \"desc\": \"" + e.ToString() + "\", \"json\": \"" + response + "\"}") as JSONClass;
            }

            if (customizer != null)
            {
                InstanceManager.CustomizerManager.processCustomizer(customizer, false);
                InstanceManager.Instance.tempCustomizerJObj = customizer as JSONClass; // we need to store in case of timeout, as it may finish after we have already continued
            }
        }
        else
        {
            //response empty (or null) might mean a timeout on customizer request.  
            InstanceManager.Instance.tempCustomizerJObj = JSON.Parse("{\"error\": \"server response failed or timeout\"}") as JSONClass;
        }
        // Reached on success, parse failure and empty response alike, so login goes ahead even
        // without a customizer.
        OnAuthEnd();
    }

    private void OnAuthEnd()
    {
        InstanceManager.MetricsManager.Start();
        // The reply comes back through onGameResponse with the action "login".
        InstanceManager.RequestNetwork.Login();
    }

    void onGameResponse(string action, JSONNode response)
	{
		switch (action)
		{
		case "login":
			Debug.Log("onLogin!!!!!!!!!!!!");
			// Chains login into the universe request, whose "universe" reply goes to FlowManager.
			InstanceManager.RequestNetwork.RequestUniverse();
			break;
		case "universe":
			InstanceManager.FlowManager.OnRequestUniverseResponse(response, false);
			break;
		default:
			break;
		}
	}

	void onGameResponseError(string action, JSONNode response)
	{
		switch (action)
		{
		case "login":
			errorLabel.text = "Error on Login\n"+response.ToString();
			break;
		case "universe":
			errorLabel.text = "Error on getUniverse\n"+response.ToString();
			break;
		default:
			break;
		}
	}

	void OnDestroy()
	{
		UnRegisterRequestNetwork();
		ResourceLoader.onDataUpdated -= this.onDoneDownloading;
        // Set whenever this screen is destroyed, whether or not login finished.
        InstanceManager.firstLoadingbarCompleted = true;
	}

	void RegisterRequestNetwork()
	{
		RequestNetwork requestNetwork = InstanceManager.RequestNetwork;

		// Unity's bool conversion is false when the object is null or destroyed.
		if (requestNetwork)
		{
			requestNetwork.onAuthResponse += onAuth;
			requestNetwork.onGameResponse += onGameResponse;
			requestNetwork.onGameResponseError += onGameResponseError;
		}
	}

	void UnRegisterRequestNetwork()
	{
		RequestNetwork requestNetwork = InstanceManager.RequestNetwork;

		if (requestNetwork)
		{
			requestNetwork.onAuthResponse -= onAuth;
			requestNetwork.onGameResponse -= onGameResponse;
			requestNetwork.onGameResponseError -= onGameResponseError;
		}
	}
}
