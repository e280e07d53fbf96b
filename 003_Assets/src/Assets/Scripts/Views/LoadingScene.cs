using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingScene : MonoBehaviour
{
	[System.Serializable]
	public class BackConfig
	{
		public string countryCode;
		public string image;
	}
    public string defaultBackground = string.Empty;

    public List<BackConfig> imagesByCountry = new List<BackConfig>();
	public UISprite fillBar;
    public UILabel actionLabel;
    public UILabel downloadProgressLabel;
    public UILabel bytesProgressLabel;
    public UnityEngine.AudioClip music;
	public Transform characterAnchor;

    public UILabel loadingTipLabel;

    public UITexture backgroundImage;
    
	bool downloading;
	static LoadingScene instance;
	float totalProgress;
	
	void Awake()
	{
		instance = this;

        string country = PlatformUtils.Instance.GetCountryCode().ToUpper();
        string backgroundToShow = defaultBackground;
        foreach(BackConfig cf in imagesByCountry)
        {
            if(cf.countryCode == country)
            {
                backgroundToShow = cf.image;
            }
        }
        
        backgroundImage.mainTexture = Resources.Load("Textures/Loadings/" + backgroundToShow) as Texture2D;

        bytesProgressLabel.enabled = false;
		downloadProgressLabel.enabled = false;
	}
	// Use this for initialization
	void Start ()
	{
        //play music
        if(music != null)
        {
            InstanceManager.AudioManager.MusicCrossFade(music, 0.1f, true, false);
        }
        
        //reset user data
        LoginManager.Instance.Reset();
	
		ResourceLoader.onDataUpdated += new ResourceLoader.OnDataUpdated(onDoneDownloading);
        if(InstanceManager.Config.GetConfigMode() == BuildSettings.EBuildMode.DEBUG)
        {
		  ResourceLoader.ResetData();
        }
		downloading = true;
		ResourceLoader.UpdateData();
		
		actionLabel.Tid = "TID_GENERAL_LOADING";
		downloadProgressLabel.Tid = "TID_GENERAL_DOWNLOADING_STATUS";

        loadingTipLabel.Tid = InstanceManager.LoadingTipsManager.GetTip();
        StartCoroutine(ChangeTip());
    }
	
	void onDoneDownloading(bool error, ResourceLoader.EDownloadErrorType errorType)
    {
        if(error && errorType == ResourceLoader.EDownloadErrorType.DISK_FULL)
        {
            PopupMessage popup = InstanceManager.PopupFactory.GetPopupMessage();
	        popup.closeButton.SetActive(false);
	        popup.onClosed += OnDiskErrorClosed;
            SSString title = SSString.GetSSStringTemp(0);
	        SSString message = SSString.GetSSStringTemp(1);
	       	title.Text = string.Empty;
	       	message.Text = Localization.Get("TID_ASSET_DOWNLOAD_NOT_ENOUGH_STORAGE");
	        popup.SetupMessage(title,message);
	        SSString buttonText = new SSString();
            buttonText.Tid=Localization.Get("TID_BUTTON_RELOAD");
	        popup.EnableCenterButton(buttonText);
	        popup.ShowOnTheTopOfEverything=true;
	        UISceneController.Instance.SwitchCameras(false);
	        InstanceManager.PopupManager.EnqueuePopup(popup);
            
            return;
        }

        DefinitionsManager.Instance.LoadDefinitions();
        InstanceManager.AssetLoader.Initialize();
        InstanceManager.AchievementsManager.AdquireDefinitions();

		SettingsManager sm = InstanceManager.SettingsManager;
		if(sm != null)
        {
            Localization.ReloadDictionary();
        }
    
		downloading = false;
        if(InstanceManager.SettingsManager.HasToShowNewPolicy())
		{
            if(InstanceManager.Config.UseLegalPolicyOnLoading())
            {
                ShowPolicyPopup();
            }
            else
            {
                OnPolicyAccepted();
                GoAheadAfterPolicy();
            }
        }
        else
        {
            GoAheadAfterPolicy();
        }
    }

    private void GoAheadAfterPolicy()
    {
        LoginManager.Instance.Login();
        actionLabel.Tid = "TID_GENERAL_LOGIN_IN";
    }

    void OnDiskErrorClosed(Popup p)
    {
    	PopupMessage popup = p as PopupMessage;
        popup.onClosed -= OnDiskErrorClosed;
        if(InstanceManager.FlowManager != null)
        {
            InstanceManager.FlowManager.GoToLoading();
        }
    }

    void ShowPolicyPopup()
    {
        PopupPolicy policy = InstanceManager.PopupFactory.GetPolicyPopup();
        if(policy != null)
        {
            policy.onClosed = OnPolicyPopupClosed;
            policy.Setup(OnPolicyAccepted);
            InstanceManager.PopupManager.EnqueuePopup(policy);
        }
    }

    void OnPolicyPopupClosed(Popup p)
    {
        p.onClosed = null;

        if(InstanceManager.SettingsManager != null)
        {
            if(InstanceManager.SettingsManager.HasToShowNewPolicy())
            {
                ShowPolicyPopup();
            }
            else
            {
                GoAheadAfterPolicy();
            }
        }
    }

    void OnPolicyAccepted()
    {
        if(InstanceManager.SettingsManager != null)
        {
            InstanceManager.SettingsManager.PolicyAccepted(RulesManager.Instance.GetPolicyVersion());
        }
    
    	if(InstanceManager.MetricsManager != null)
        {
            InstanceManager.MetricsManager.LegalAccepted();
        }
    }

    void OnDestroy()
    {
 		ResourceLoader.onDataUpdated -= new ResourceLoader.OnDataUpdated(onDoneDownloading);

#if !UNITY_WINRT
        if(InstanceManager.MetricsManager != null && InstanceManager.RequestNetwork.IsLogged())
	   	{
			InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.END);
		}
#endif
        
        InstanceManager.firstLoadingbarCompleted = true;
        music = null;
    }
    
    void Update()
    {
    	float tmpProgress = ResourceLoader.GetProgess() * 0.5f;
		if(Session.Instance.loadingLevel!=null)
			tmpProgress+= Session.Instance.loadingLevel.progress * 0.5f;
		float final = Mathf.Max(tmpProgress + 0.5f, 1f);
		if(totalProgress < final)
			totalProgress+=0.02f*Time.deltaTime;
		if(tmpProgress>totalProgress)
			totalProgress=tmpProgress;
		fillBar.fillAmount = 0.2f + Mathf.Sin(totalProgress*Mathf.PI*0.5f) * 0.8f;
		if(downloading)
		{
			downloadProgressLabel.enabled = ResourceLoader.maxToDownload > 0;
			downloadProgressLabel.SetUParamText(0,(ResourceLoader.maxToDownload - ResourceLoader.numToDownload).ToString(), true);
			downloadProgressLabel.SetUParamText(1,ResourceLoader.maxToDownload.ToString(), true);

            bytesProgressLabel.enabled = BuildSettings.BUILD_MODE == BuildSettings.EBuildMode.DEBUG && ResourceLoader.maxToDownload > 0;
			float totalSize = ResourceLoader.GetCurrentDownloadTotalSize();
			float totalDownloaded = ResourceLoader.GetCurrentDownloadDownloadedSize();
			string format = "Kb";
			if(totalSize > 1024.00f * 1024.00f)
			{
				totalSize /= 1024.00f * 1024.00f;
				totalDownloaded /= 1024.00f * 1024.00f;
				format = "Mb";
			}
			else
			{
				totalSize/=1024.0f;
				totalDownloaded/=1024.0f;
			}
			bytesProgressLabel.text = totalDownloaded.ToString("F2") +"/"+totalSize.ToString("F2")+" "+format;
		}
		else
		{
			downloadProgressLabel.enabled = false;
			bytesProgressLabel.enabled = false;
		}
    }
    
    public void onTapPolicy()
    {
        MyUtils.OpenPolicy();
    }

    IEnumerator ChangeTip()
    {
        yield return new WaitForSeconds(5.0f);

        loadingTipLabel.Tid = InstanceManager.LoadingTipsManager.GetTip();

        StartCoroutine(ChangeTip());
    }
}
