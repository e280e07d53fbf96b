/*
 * Presents a mission through speech pages and records which option the player picked. Setup stores
 * the mission and back behaviour. ExtendedPerform starts page P1 by fetching a SpeechTask from the
 * mission, setting its Yes/No sounds and auto-exit flags, and performing it with OnPageAnswer and
 * OnPageDone as callbacks. An Info answer moves on to page P2; any other answer finishes the task.
 * Whenever a new page replaces the current page's SpeechTask, or the task is cleared, that
 * SpeechTask is returned to the TaskManager.
 */
using UnityEngine;

public class PresentMissionTask : Task {
	private const string SFX_ACCEPT = "sfx/Accept Mission_A";
	private const string SFX_REFUSE = "sfx/Refuse Mission";

	private Mission					missionToPresent	= null;
	private SpeechTask				speechPageTask		= null;
	private SpeechTask.EAnswer		speechPageAnswer	= SpeechTask.EAnswer.None;
	/// <summary>
	/// -1 after Clear until OnPageAnswer stores the chosen option's id.
	/// </summary>
	private int						optionSelectedId;
	/// <summary>
	/// Applied to the Yes and No answers of each page. Setup calls Clear, which sets it back to
	/// true, so a false value must be set through AutomaticExit after Setup.
	/// </summary>
	private bool					automaticExit;
	private SpeechBodyOptionsSet.EBackBehaviour backBehaviour = SpeechBodyOptionsSet.EBackBehaviour.Default;

	//------------------------------------------------------------------//
	// GENERIC METHODS													//
	//------------------------------------------------------------------//
	public PresentMissionTask() : base() {}

	public override void Clear() {
		base.Clear();

		ClearPage();
		missionToPresent	= null;
		optionSelectedId	= -1;

		automaticExit		= true;
	}

	//------------------------------------------------------------------//
	// SETUP METHODS													//
	//------------------------------------------------------------------//
	public void Setup(Mission _missionToPresent, SpeechBodyOptionsSet.EBackBehaviour _backBehaviour = SpeechBodyOptionsSet.EBackBehaviour.Default) {
		Clear();
		
		missionToPresent	= _missionToPresent;
		backBehaviour		= _backBehaviour;
	}
	
	//------------------------------------------------------------------//
	// TASK METHODS														//
	//------------------------------------------------------------------//
	protected override void ExtendedPerform() {
		PresentMissionPage(RulesManager.ESpeechPage.P1);
	}

	//------------------------------------------------------------------//
	// GET/SET															//
	//------------------------------------------------------------------//
	public SpeechTask.EAnswer SpeechPageAnswer {
		get { return speechPageAnswer; }
	}

	public int OptionSelectedId {
		get { return optionSelectedId; }
	}

	public Mission MissionToPresent {
		get { return missionToPresent; }
	}

	public bool AutomaticExit {
		set {
			automaticExit = value;
			// Also pushes the value to the page already being shown.
			if (speechPageTask != null) {
				speechPageTask.SetOnAnswerAutomaticExit(SpeechTask.EAnswer.Yes, automaticExit);
				speechPageTask.SetOnAnswerAutomaticExit(SpeechTask.EAnswer.No, automaticExit);
			}
		}
	}

	//------------------------------------------------------------------//
	// INTERNAL METHODS													//
	//------------------------------------------------------------------//
	private void ClearPage() {
		// The SpeechTask is returned to the TaskManager only when one exists; in every case the
		// reference and the stored answer are dropped.
		if (speechPageTask != null) {
			if (InstanceManager.TaskManager != null) {
				InstanceManager.TaskManager.ReturnTask(speechPageTask);
			}
			SetSpeechPageTask(null);
		}
		speechPageAnswer = SpeechTask.EAnswer.None;
	}

	private void PresentMissionPage(RulesManager.ESpeechPage _page) {
		// Retrieve a SpeechTask for the given page
		SpeechTask task = missionToPresent.GetPresentationSpeechTask(_page);
		if (task == null) {
			Debug.LogError("No speech found for mission " + missionToPresent.Sku);
			NotifyTaskIsDone();
			Clear();
		} else {
			// Perform the task
			ClearPage();
			SetSpeechPageTask(task);
			if (speechPageTask != null) {
				var metricsEnabled = false;
				// Metrics are on only for a page whose sole option is Info; a page with Info plus
				// Yes and No keeps them off.
				if (speechPageTask.GetOptionByAnswer(SpeechTask.EAnswer.Info) != null && speechPageTask.GetOptionsAmount() == 1) {
					metricsEnabled = true;
				}

				speechPageTask.MetricsIsEnabled = metricsEnabled;
				speechPageTask.Perform(OnPageDone, OnPageAnswer);				
			}
		}
	}

	private void SetSpeechPageTask(SpeechTask _value) {
		speechPageTask = _value;
		if (speechPageTask != null) {
			
			// Setup "accept" option with the sfx
			SpeechOption option = null;

			option = speechPageTask.GetOptionByAnswer(SpeechTask.EAnswer.Yes);
			if (option != null) {
				option.Sfx = SFX_ACCEPT;
			}
			speechPageTask.SetOnAnswerAutomaticExit(SpeechTask.EAnswer.Yes, automaticExit);

			// Setup "refuse" option with the sfx
			option = speechPageTask.GetOptionByAnswer(SpeechTask.EAnswer.No);
			if (option != null) {
				
				// Yes always plays the accept sound; No plays it too for Main missions, and the
				// refuse sound otherwise, including when there is no mission.
				if (missionToPresent != null && missionToPresent.Type == Mission.EType.Main) {
					option.Sfx = SFX_ACCEPT;
				} else {
					option.Sfx = SFX_REFUSE;
				}
			}
			speechPageTask.SetOnAnswerAutomaticExit(SpeechTask.EAnswer.No, automaticExit);
			speechPageTask.BackBehaviour = backBehaviour; 
		}
	}

	//------------------------------------------------------------------//
	// CALLBACKS														//
	//------------------------------------------------------------------//
	private void OnPageDone() {
		bool done = true;

		if (missionToPresent == null) {
			Debug.LogError("There's no mission to be presented.");
		} else {
			// An Info answer shows page P2 and keeps the task running; ClearPage resets the
			// answer, so P2's own answer decides what happens next.
			switch(speechPageAnswer) {
			case SpeechTask.EAnswer.Info:
				PresentMissionPage(RulesManager.ESpeechPage.P2);
				done = false;
				break;
			}
		}

		if (done) {
			// Send metric: help speech has been done.
			if (speechPageTask != null) {
				// Metrics are sent before Clear hands the speech task back.
				speechPageTask.SendOnDoneMetrics();
			}

			// Completion is notified while the answer, option id and mission are still set; Clear
			// afterwards resets them.
			NotifyTaskIsDone();
			Clear();	// Return the mission presentation task to the pool only when the speech has finished!
		}
	}

	private void OnPageAnswer(int _optionId, SpeechTask.EAnswer _answer) {
		optionSelectedId	= _optionId;
		speechPageAnswer	= _answer;
	}
}
