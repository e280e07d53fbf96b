/*
 * An inspector-driven harness for mission speeches, run each frame from ExtendedUpdate. When
 * speechSku is empty, playTest shows the first main mission's presentation; otherwise it shows
 * page P1 of the given speech sku. The resulting SpeechTask is kept in task and updated every
 * frame. ShowTask replaces it and returns the previous task to TaskManager. playMissions walks the
 * main mission unlock chain one mission at a time, waiting for each presentation's callback before
 * starting the next. An Info answer swaps in page P2 of the same speech.
 */
using UnityEngine;

public class SpeechMissionSceneTest : UIMonoBehaviour
{
    public SpeechView speechView;
    public string prefabName;
    public string skin;

	public bool playTest = false;

    /// <summary>
    /// The task currently shown. It is owned here until ShowTask returns it to TaskManager.
    /// </summary>
    SpeechTask task = null;    

    public string characterSkuToTest;
    public string speechSku;

    public bool playMissions = false;
    /// <summary>
    /// Keeps playMissions to one presentation at a time; set in PlaySpeechMission and cleared by
    /// its done callback.
    /// </summary>
    bool playingSpeechMission = false;

    /// <summary>
    /// Number of unlock links to follow from the first main mission to reach the next presentation;
    /// it grows by one after each start.
    /// </summary>
    public int missionIndex = 0;

	protected override void ExtendedUpdate ()
	{
        if (playTest)
        {
            if (string.IsNullOrEmpty(speechSku))
            {
                ShowMainMissionPresentation();
            }
            else
            {                
                SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(speechSku, RulesManager.ESpeechPage.P1);
                if (speechTask != null)
                {
                    ShowTask(speechTask);
                }
                else
                {
                    Debug.LogError("No speech found for sku " + speechSku);
                }
            }

            playTest = false;
        }

        if (task != null)
        {
            task.Update();
        }

        if (playMissions && !playingSpeechMission)
        {
            RulesManager rulesManager = RulesManager.Instance;
            string missionSku = rulesManager.GetFirstMainMissionSku();

            int i = 0;
            // Follows unlock links missionIndex times. For example, with missionIndex 2 the sku
            // becomes the mission unlocked by the one the first mission unlocks. A missing
            // definition turns the sku null.
            for (i = 0; i < missionIndex; ++i)
            {
                DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(missionSku);
                missionSku = missionDef != null ? RulesManager.Instance.GetMissionUnlockMissionSku(missionDef) : null;
            }

            // i equals missionIndex whenever the index is zero or more. A negative index, or a
            // null or empty sku at the end of the chain, turns playMissions off.
            if (i == missionIndex && !string.IsNullOrEmpty(missionSku))
            {
                ++missionIndex;

                Debug.Log("Mission sku " + missionSku);

                PlaySpeechMission(missionSku);
            }
            else
            {
                playMissions = false;
            }
        }
	}

    void PlaySpeechMission(string _sku)
    {
        // Set before Perform, so a presentation that finishes within the call still clears it
        // afterwards.
        playingSpeechMission = true;

        RulesManager rulesManager = RulesManager.Instance;

        DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinitionFromCategory("mainMissions", _sku);
        Mission.EDifficulty missionDifficulty = rulesManager.GetMissionDifficulty(missionDef);
        string missionStartNodeSku = rulesManager.GetMissionNodeStartSku(missionDef);
        string missionDestNodeSku = rulesManager.GetMissionNodeDestinationSku(missionDef);
        MissionGoal mainGoal = InstanceManager.MyUserData.missionData.GetMissionGoalFromMissionSku(_sku);
        string speechContext = rulesManager.GetMissionSpeechContext(missionDef);
        string speechSku = rulesManager.GetMissionSpeechSku(Mission.EType.Main, speechContext);

        // Builds a transient Unlocked main mission from the definition's difficulty, its start and
        // destination nodes, the user's goal and its speech sku. The mission only feeds the
        // presentation task.
        Mission mission = Mission.GetMainMission(_sku, missionDifficulty, missionStartNodeSku, missionDestNodeSku, Mission.EState.Unlocked, string.Empty, mainGoal, speechSku);
        Task missionPresentationTask = InstanceManager.TaskManager.GetPresentMissionTask(mission);
        missionPresentationTask.Perform(OnPlaySpeechMissionDone);
    }

    void OnPlaySpeechMissionDone()
    {
        playingSpeechMission = false;
    }

    void ShowTask (SpeechTask _task)
    {
        if(task != null)
        {
            // The old task is returned before the reference is replaced, so each task goes back
            // once; passing null just drops the current one.
            InstanceManager.TaskManager.ReturnTask(task);
        }

        task = _task;

        if(_task != null)
        {
            if (!string.IsNullOrEmpty(characterSkuToTest))
            {
                // Inspector override for the speaking character, applied before Perform.
                _task.CharacterSku = characterSkuToTest;
            }

            _task.Perform(OnTaskDone, OnOption);
        }
    }

    void OnTaskDone()
    {
    }

	void OnOption(int _optionId, SpeechTask.EAnswer _answer)
	{		
		// Only Info answers react. They read the speechSku field, not the local of the same name
		// in ShowMainMissionPresentation.
		switch (_answer) 
		{
			case SpeechTask.EAnswer.Info:
			{
                SpeechTask speechTaskSecondPage = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(speechSku, RulesManager.ESpeechPage.P2);
                if (speechTaskSecondPage != null)
                {
                    ShowTask(speechTaskSecondPage);
                }
                else
                {
                    Debug.LogError("No second page found for speech with sku " + speechSku);
                }
			}			
			break;
		}		
	}

    void ShowMainMissionPresentation()
    {
        string missionSku = GetMainMissionSku();
        string speechSku = GetMainMissionSpeechSku(missionSku);
        if (!string.IsNullOrEmpty(speechSku))
        {
            DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(missionSku);
            string reward = RulesManager.Instance.GetMissionSuccessReward(missionDef);
            // The success reward string from the mission definition is joined into a temporary
            // Transaction and attached as the task's outcome.
            Transaction rewards = Transaction.GetTransactionTemp();
            rewards.JoinRaw(reward, false);

            SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(speechSku, RulesManager.ESpeechPage.P1);
            speechTask.OutcomeTransaction = rewards;
            ShowTask(speechTask);
        }
    }

    string GetMainMissionSpeechSku(string _missionSku)
    {
        // Stays null when the mission definition is missing, which makes both presentation helpers
        // do nothing.
        string speechSku = null;
        DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_missionSku);

        if (missionDef != null)
        {
            string missionSpeechContext = RulesManager.Instance.GetMissionSpeechContext(missionDef);
            speechSku = RulesManager.Instance.GetMissionSpeechSku(Mission.EType.Main, missionSpeechContext);
        }        

        return speechSku;
    }

    string GetMainMissionSku()
    {
        return RulesManager.Instance.GetFirstMainMissionSku();
    }

    void ShowMainMissionCompleted ()
    {
        string missionSku = GetMainMissionSku();
        string speechSku = GetMainMissionSpeechSku(missionSku);
        if (!string.IsNullOrEmpty(speechSku))
        {
            DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(missionSku);
            string reward = RulesManager.Instance.GetMissionSuccessReward(missionDef);
            Transaction rewards = Transaction.GetTransactionTemp();
            rewards.JoinRaw(reward, false);

            // Builds the same rewards as the presentation, but shows them on the CompletedSuccess
            // page with a mission-reward body instead of options.
            SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskEventRewardFromContent(SpeechStep.EBody.ShowMissionReward, speechSku, RulesManager.ESpeechPage.CompletedSuccess, rewards, false);
            ShowTask(speechTask);
        }
    }

    void ShowTutorialGoToTavern()
    {
        SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTutorialGoToTavernTask();
        ShowTask(speechTask);
    }

    void ShowJumpfailed ()
    {
        // Builds the go-to-latest-hangar speech with Defeat as the reason; ShowTask accepts
        // whatever task comes back, null included.
        SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechGoToLatestHangarTask(FlowManager.EGoToLatestHangarReason.Defeat);
        ShowTask(speechTask);
    }

    void OnPlaySequenceDone()
    {
        Debug.Log("Sequence is Done");
    }
}
