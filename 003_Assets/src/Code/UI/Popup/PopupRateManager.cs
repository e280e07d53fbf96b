using UnityEngine;

/// <summary>
/// Decides when to ask the user to rate the game and builds the speech task for it.
/// </summary>
public sealed class PopupRateManager
{
	#region singleton
	private static readonly PopupRateManager instance = new PopupRateManager();
	public static PopupRateManager Instance
	{
		get { return instance; }
	}
	#endregion
	
	private const string KEY_RATE_GAME_ENABLED = "RATE_GAME_ENABLED";
	private const string KEY_RATE_GAME_RATED = "RATE_GAME_RATED";
	private const string KEY_RATE_GAME_COUNT = "RATE_GAME_COUNT";
	private const string KEY_RATE_GAME_TIMER = "RATE_GAME_TIMER";
	
	//Max times asked to user, if user answers no, there will be new popups after 1 day, and after 3 times, it won't show more popups
	private const int RATE_GAME_COUNT_MAX = 3;
	
	private bool rated = false;
	private int rateAnswerCount = 0;
	
	private PopupRateManager()
	{
		// State is read from PlayerPrefs once, when the singleton is created.
		rated = PlayerPrefs.GetInt(KEY_RATE_GAME_RATED, 0) != 0;
		rateAnswerCount = PlayerPrefs.GetInt(KEY_RATE_GAME_COUNT, 0);
	}
	
	public bool HavePassed24Hours()
	{
		float time = 1440f * 60f; //1 day;
		
		double serverTime = InstanceManager.RequestNetwork.GetServerTime();
		float lastTimePopup = PlayerPrefs.GetFloat(KEY_RATE_GAME_TIMER, 0);
		// With no stored time, lastTimePopup is 0, so the check passes whenever the server time is
		// at least one day.
		double diff = serverTime - lastTimePopup;
		
		return diff >= time;
	}
	
	public bool NeedsToShowPopup()
	{
		bool show = false;
		
		// All five must hold: not rated, a day passed, fewer than 3 answers, more than 300 s since
		// startup, and the City scene is active.
		if(!rated && HavePassed24Hours() && rateAnswerCount < RATE_GAME_COUNT_MAX && Time.realtimeSinceStartup > 300f && InstanceManager.FlowManager.GetCurrentScene() == FlowManager.EScene.City)
		{
			show = true;			
		}
		
		return show;
	}
	
	public Task GetShowPopupTask()
	{
		SpeechTask speechBalloon = null;
		
		string avatar = "npc_mm_crew_tamiko";
		//First parameter is the message
		System.Collections.Generic.List<SSString> messageParameters = new System.Collections.Generic.List<SSString>();
		SSString message = new SSString();
		message.Tid = "TID_POPUP_RATE_APP_TITLE";
		messageParameters.Add(message);
		//Second parameter is the list of answers
		System.Collections.Generic.List<SSString> answerParameters = new System.Collections.Generic.List<SSString>();
		SSString answerYes = new SSString();
		answerYes.Tid = "TID_POPUP_RATE_APP_YES";
		answerParameters.Add(answerYes);
		SSString answerNo = new SSString();
		answerNo.Tid = "TID_POPUP_RATE_APP_LATER";
		answerParameters.Add(answerNo);
		//Third parameter the dialog options icons
		System.Collections.Generic.List<SpeechOption.EIconType> iconParameter = new System.Collections.Generic.List<SpeechOption.EIconType>();
		iconParameter.Add(SpeechOption.EIconType.Ok);
		iconParameter.Add(SpeechOption.EIconType.No);
		
		speechBalloon = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromParams(avatar, messageParameters, answerParameters, iconParameter);
		speechBalloon.onOption += OnSpeechOption;
		
		return speechBalloon;
	}
	
	public void OnSpeechOption(int optionId, SpeechTask.EAnswer answer)
	{
		Debug.Log("optionId: " + optionId + " answer: " + answer);
		// Option 0 is the first answer added (Yes) and 1 is Later.
		switch(optionId)
		{
			case 0:
				Application.OpenURL("market://details?id=com.example.game");
				rated = true;
				PlayerPrefs.SetInt(KEY_RATE_GAME_RATED, (rated)? 1 : 0);
				break;
			case 1:
				//We don't have to do anything
				break;
		}
		
		// Every answer, Yes included, counts toward the limit of 3 and restarts the 24-hour wait.
		PlayerPrefs.SetInt(KEY_RATE_GAME_COUNT, ++rateAnswerCount);
		PlayerPrefs.SetFloat(KEY_RATE_GAME_TIMER, (float)InstanceManager.RequestNetwork.GetServerTime());
	}
}
