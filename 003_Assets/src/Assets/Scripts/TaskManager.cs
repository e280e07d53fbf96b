/*
 * Builds the tasks the game flow runs. Most actions become a fresh DefaultTask configured by one
 * Setup call, and speeches become SpeechTask objects tagged EType.Speech. Hand-written speeches
 * gather pooled SSString descriptions and options and pass them to
 * GetSpeechTaskOptionsSetFromParams, which sets tag colors, wraps each option in a pooled
 * SpeechOption and applies an answer layout. Content speeches read a SpeechDef from RulesManager,
 * turn its strings into SSStrings (resolving $-delimited synonym tags for tids), let the def
 * process its tags on the task and return it to its pool.
 */
using System;
using System.Collections.Generic;

public class TaskManager
{

	// Delimiter of the synonymous tags inside of a speech text.
	private const char						SYNONIMOUS_ID_CHAR = '$';
	/// <summary>
	/// The char form splits speech text; the string form rebuilds the full tag, such as "$crew$",
	/// when replacing it.
	/// </summary>
	private const string					SYNONIMOUS_ID = "$";


	/// <summary>
	/// Speech marks speech tasks built here; None is the value Task.Clear restores.
	/// </summary>
	public enum EType
	{
		None = 0,

		Speech = 1,
	}


	/// <summary>
	/// One pooled SSString reused by every reward speech: fetched once, then reloaded with each
	/// reward transaction.
	/// </summary>
	private SSString ssString = null;


	public TaskManager()
	{
	}

	private SpeechTask GetSpeechTask()
	{
		// A new task per call, with Type set to Speech.
		return new SpeechTask { Type = TaskManager.EType.Speech };
	}

	private DefaultTask GetDefaultTask()
	{
		return new DefaultTask();
	}

	// Get a batch of tasks that will be performed in the order they are added.
	public TasksBatch GetTasksBatch()
	{
		return new TasksBatch();
	}

	// Setup a battle to be run by the battle manager.
	public Task GetBattleTask(string _shipSku, string _aiSku)
	{
		// Battle, event and mission helpers each wrap one DefaultTask Setup call and return it
		// typed as Task.
		DefaultTask battle = GetDefaultTask();
		battle.SetupBattle(_shipSku, _aiSku);

		return battle;
	}

	public Task GetDispatchEventTask(EventManager.EventName _eventCmd)
	{
		DefaultTask defaultTask = GetDefaultTask();
		defaultTask.SetupDispatchEvent(_eventCmd);

		return defaultTask;
	}

	public Task GetDispatchCustomEventTask(CustomEvent _event)
	{
		DefaultTask defaultTask = GetDefaultTask();
		defaultTask.SetupDispatchCustomEvent(_event);

		return defaultTask;
	}

	// Setup a presentation mission speech.
	public PresentMissionTask GetPresentMissionTask(Mission _mission, bool _automaticExit = true, SpeechBodyOptionsSet.EBackBehaviour _backBehaviour = SpeechBodyOptionsSet.EBackBehaviour.Default)
	{
		PresentMissionTask speechTask = new PresentMissionTask();
		speechTask.Setup(_mission, _backBehaviour);
		// PresentMissionTask is built directly, so Type is set here by hand rather than by
		// GetSpeechTask.
		speechTask.Type = TaskManager.EType.Speech;
		speechTask.AutomaticExit = _automaticExit;

		return speechTask;
	}

	// Setup a task that accepts the active main mission.
	public Task GetAcceptMainMissionTask(long _missionId)
	{
		DefaultTask acceptMission = GetDefaultTask();
		acceptMission.SetupAcceptMainMission(_missionId);

		return acceptMission;
	}

	// Setup a task that completes the main mission.
	public Task GetCompleteMissionTask(long _missionId)
	{
		DefaultTask task = GetDefaultTask();
		task.SetupCompleteMission(_missionId);

		return task;
	}




	// ******** SINGLE SPEECHES ******** //

	// Creates a task for displaying the speech that tells the player he can go to the tavern to return
	// to the tutorial battle.
	public SpeechTask GetSpeechTutorialGoToTavernTask()
	{
		// Two description lines and one option; the Presentation layout gives that single option
		// the Yes answer.
		string character = "npc_mm_crew_tamiko";
		List<SSString> descriptions = new List<SSString>();
		SSString description = SSString.GetSSString();
		description.Tid = "TID_MISSION_MAIN_001_LOCATION_1_001";
		descriptions.Add(description);
		description = SSString.GetSSString();
		description.Tid = "TID_MISSION_MAIN_001_LOCATION_1_002";
		descriptions.Add(description);

		List<SSString> options = new List<SSString>();
		SSString option = SSString.GetSSString();
		option.Tid = "TID_MISSION_MAIN_001_LOCATION_1_002_ANSWER_001";
		options.Add(option);

		List<SpeechOption.EIconType> optionIcons = new List<SpeechOption.EIconType>();
		optionIcons.Add(SpeechOption.EIconType.Ok);

		SpeechTask speechTask = GetSpeechTaskOptionsSetFromParams(character, descriptions, options, optionIcons, SpeechTask.EAnswersLayout.Presentation);
		return speechTask;
	}

	public SpeechTask GetSpeechGoToLatestHangarTask(FlowManager.EGoToLatestHangarReason _reason)
	{
		SpeechTask speechTask = null;
		// A defeat after the TeachArena tutorial gets the two-button speech from
		// GetSpeechPvEAfterLoss; every other case builds a one-button speech here.
		if (_reason == FlowManager.EGoToLatestHangarReason.Defeat && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachArena))
		{
			speechTask = GetSpeechPvEAfterLoss();
		}
		else
		{
			// Defaults for a lost battle; the switch below changes them only for Retreat.
			string text = "TID_MISSION_FAILED_BATTLE";
			string option = "TID_MISSION_FAILED_BATTLE_BUTTON";
			// Before TeachArena has been played the defeat text uses the tutorial variant; a
			// Retreat overrides both text and button below.
			if (!InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachArena))
			{
				text = "TID_MISSION_FAILED_BATTLE_IN_TUTORIAL";
			}
			
			bool includeLocationInfo = false;
			switch (_reason)
			{
			case FlowManager.EGoToLatestHangarReason.Retreat:
				text = "TID_MISSION_BATTLE_SURRENDER";
				option = "TID_MISSION_BATTLE_SURRENDER_BUTTON";
				includeLocationInfo = true;
				break;
			}
			
			string character = "npc_mm_crew_tamiko";
			List<SSString> descriptions = new List<SSString>();
			SSString description = SSString.GetSSString();
			description.Tid = text;
			if (includeLocationInfo)
			{
				// %location% is replaced with the name tid of the latest hangar node.
				description.SetTagParamTid("%location%", InstanceManager.WorldMapManager.GetNodeTidName(InstanceManager.WorldMapManager.GetLatestHangarNodeSku()));
			}
			descriptions.Add(description);
			
			List<SSString> options = new List<SSString>();
			SSString op = SSString.GetSSString();
			op.Tid = option;
			options.Add(op);
			
			List<SpeechOption.EIconType> optionIcons = new List<SpeechOption.EIconType>();
			optionIcons.Add(SpeechOption.EIconType.Ok);
			
			speechTask = GetSpeechTaskOptionsSetFromParams(character, descriptions, options, optionIcons, SpeechTask.EAnswersLayout.Presentation);
			// The single button dispatches CityUIGoToHangar when chosen; GetOption(0) is null only
			// if no option was built.
			SpeechOption theOption = speechTask.GetOption(0);
			if (theOption != null)
			{
				theOption.Task = GetDispatchEventTask(EventManager.EventName.CityUIGoToHangar);
			}
		}

		return speechTask;
	}

	private SpeechTask GetSpeechPvEAfterLoss()
	{
		string text = "TID_MISSION_FAILED_BATTLE_02";
		
		string character = "npc_mm_crew_tamiko";
		List<SSString> descriptions = new List<SSString>();
		SSString description = SSString.GetSSString();
		description.Tid = text;
		descriptions.Add(description);
		
		List<SSString> options = new List<SSString>();
		SSString op = SSString.GetSSString();
		op.Tid = "TID_MISSION_FAILED_BATTLE_BUTTON_GOHANGAR";
		options.Add(op);
		SSString opb = SSString.GetSSString();
		opb.Tid = "TID_MISSION_FAILED_BATTLE_BUTTON_GOARENA";
		options.Add(opb);
		
		List<SpeechOption.EIconType> optionIcons = new List<SpeechOption.EIconType>();
		optionIcons.Add(SpeechOption.EIconType.Ok);
		optionIcons.Add(SpeechOption.EIconType.Ok);
		
		// Two options under Presentation get Yes and No; option 0 leads to the hangar and option 1
		// to the arena through dispatch-event tasks.
		SpeechTask speechTask = GetSpeechTaskOptionsSetFromParams(character, descriptions, options, optionIcons, SpeechTask.EAnswersLayout.Presentation);
		SpeechOption theOption = speechTask.GetOption(0);
		if (theOption != null)
		{
			theOption.Task = GetDispatchEventTask(EventManager.EventName.CityUIGoToHangar);
		}
		SpeechOption theOptionb = speechTask.GetOption(1);
		if (theOptionb != null)
		{
			theOptionb.Task = GetDispatchEventTask(EventManager.EventName.CityUIGoToArena);
		}

		return speechTask;
	}

	public SpeechTask GetSpeechPlaceHolderTask(string _desc)
	{
		string character = "npc_mm_crew_tamiko";
		List<SSString> descriptions = new List<SSString>();
		SSString description = SSString.GetSSString();
		// The caller's string is used as plain text, not as a tid.
		description.Text = _desc;
		descriptions.Add(description);
		
		List<SSString> options = new List<SSString>();
		SSString option = SSString.GetSSString();
		option.Tid = "# Ok #";
		options.Add(option);
		
		List<SpeechOption.EIconType> optionIcons = new List<SpeechOption.EIconType>();
		optionIcons.Add(SpeechOption.EIconType.Ok);
		
		SpeechTask speechTask = GetSpeechTaskOptionsSetFromParams(character, descriptions, options, optionIcons, SpeechTask.EAnswersLayout.Presentation);

		return speechTask;
	}

	public ButtonTask GetButtonTask(UIButtonSceneEvent.EAction _action, UIMonoBehaviour.EButtonSceneId _buttonId)
	{
		ButtonTask task = new ButtonTask();
		task.Setup(_action, _buttonId);
		return task;
	}

	public Task GetPlayTutorialTask(FlowManager.ETutorialType _tutorialType)
	{
		// Built with new directly rather than GetDefaultTask, which does the same.
		DefaultTask task = new DefaultTask();
		task.SetupPlayTutorial(_tutorialType);
		return task;
	}

	public Task GetMoveShipInHangarTask(ShipData _ship)
	{
		DefaultTask task = GetDefaultTask();
		task.SetupMoveShipInHangar(_ship);
		return task;
	}

	public Task GetWaitForEventTask(EventManager.EventName _eventType)
	{
		DefaultTask task = GetDefaultTask();
		task.SetupWaitForEvent(_eventType);
		return task;
	}

	public Task GetPerformTransactionTask(Transaction _transaction)
	{
		DefaultTask task = GetDefaultTask();
		task.SetupPerformTransaction(_transaction);
		return task;
	}

	public Task GetWaitForBlurCurtainToBeOff()
	{
		DefaultTask task = GetDefaultTask();
		task.SetupWaitForBlurCurtainToBeOff();
		return task;
	}

	public Task GetPerformMissionReward(Mission _mission)
	{
		DefaultTask task = GetDefaultTask();
		task.SetupPerformMissionReward(_mission);
		return task;
	}

	public Task GetOpenPopupTask(Popup popup, bool waitForClose)
	{
		DefaultTask task = GetDefaultTask();
		task.SetupOpenPopup(popup, waitForClose);
		return task;
	}

	public Task GetNotifyStepToTutorialFunnel(TutorialFunnel.ESteps _step)
	{
		DefaultTask task = GetDefaultTask();
		task.SetupNotifyStepToTutorialFunnel(_step);
		return task;
	}

	// No Rooms tutorial Task
	public Task GetNoRoomsShopTutorialTask()
	{
		DefaultTask task = GetDefaultTask();
		task.SetupNoRoomsTutorialTask();
		return task;
	}

	public Task GetDailyMissionAutoFlowTask()
	{
		Task task = new DailyMissionsAutoFlowTask();
		return task;
	}

	public void ReturnTask(Task _task)
	{
		// Tasks are not pooled here: a non-null task is only cleared, and null is ignored.
		if (_task != null)
		{
			_task.Clear();
		}
	}


	// ******** SPEECHES FROM TID ******** //
	private SSString GetSpeechText(string _tid)
	{
		SSString _result = null;
		if (_tid != null)
		{
			// Trace: if the text resolves to "Hi $crew$!", Split gives ["Hi ", "crew", "!"]; odd
			// indices are tag names, so "crew" is looked up and "$crew$" is replaced by the
			// returned tid. A null tid yields null.
			_result = SSString.GetSSString();
			_result.Tid = _tid;

			// Find any synonymous tid inside of the text.
			string txt = _result.Text;
			string[] tags = txt.Split(SYNONIMOUS_ID_CHAR);
			int count = tags.Length;
			// Stepping by two assumes tags come in $…$ pairs; a synonym with no tid leaves its tag
			// in place.
			for (int i = 1; i < count; i += 2)
			{
				string synonimous = tags[i];

				// Get the synonymous tid from the synonimous type.
				string tidValue = RulesManager.Instance.GetASynonymousInType(synonimous);

				// Let's try to replace the tag with the value.
				if (tidValue != null)
				{
					_result.SetTagParamTid(SYNONIMOUS_ID + synonimous + SYNONIMOUS_ID, tidValue);
				}
			}
		}

		return _result;
	}
	
	private List<SSString> GetFinalTextFromList(List<string> _list, bool _areTids, bool _useTagColors)
	{
		// A null list gives null; otherwise each entry becomes a new SSString, via synonym lookup
		// when the entries are tids and as raw text otherwise, with the given tag-color flag.
		List<SSString> _result = null;
		if (_list != null)
		{
			int count = _list.Count;
			_result = new List<SSString>();
			for (int i = 0; i < count; ++i)
			{
				SSString temp;
				if (_areTids)
				{
					temp = GetSpeechText(_list[i]);
				}
				else
				{
					temp = SSString.GetSSString();
					temp.Text = _list[i];
				}
				temp.UseTagColors = _useTagColors;

				_result.Add(temp);
			}
		}
		return _result;
	}
	
	/// <summary>
	/// Descriptions get tag colors and options do not. _optionsIcons is read in step with _options,
	/// so it needs at least as many entries. Each option starts with no task and EAnswer.None; the
	/// layout then assigns answers, and None leaves them.
	/// </summary>
	public SpeechTask GetSpeechTaskOptionsSetFromParams(string _character, List<SSString> _descriptions, List<SSString> _options, List<SpeechOption.EIconType> _optionsIcons, SpeechTask.EAnswersLayout _layout = SpeechTask.EAnswersLayout.None)
	{
		// Descriptions.
		if (_descriptions != null)
		{
			int amount = _descriptions.Count;
			for (int i = 0; i < amount; ++i)
			{
				_descriptions[i].UseTagColors = true;
			}
		}

		SpeechTask speechTask = GetSpeechTask();
		speechTask.SetupCommon(SpeechStep.EBody.OptionsSet, _character, _descriptions);

		if (_options != null)
		{
			int optionsAmount = _options.Count;
			for (int i = 0; i < optionsAmount; ++i)
			{
				_options[i].UseTagColors = false;
				SpeechOption option = SpeechOption.GetSpeechOption(_options[i], _optionsIcons[i], null, true, false, SpeechTask.EAnswer.None);
				// Each option's list index becomes its option id.
				speechTask.SetOption(i, option);
			}
		}

		// Setup the layout.
		speechTask.SetAnswersLayout(_layout);
		
		return speechTask;
	}

	public SpeechTask GetSpeechTaskOptionsSetFromContent(string _speechSku, RulesManager.ESpeechPage _page)
	{
		// Get the content.
		SpeechDef speechDef = RulesManager.Instance.GetSpeechDef(_speechSku, _page);
		SpeechTask speechTask = GetSpeechTaskOptionsSetFromSpeechDef(speechDef);
		// The def is handed back to its pool after the task is built; a null def yields a null
		// task.
		SpeechDef.ReturnSpeechDef(speechDef);
		return speechTask;
	}
	
	private SpeechTask GetSpeechTaskOptionsSetFromSpeechDef(SpeechDef _speechDef)
	{
		SpeechTask speechTask = null;
		if (_speechDef != null)
		{
			bool areTids = _speechDef.AreTids;
			string character = _speechDef.Character;
			List<SSString> descriptions = GetFinalTextFromList(_speechDef.Descriptions, areTids, true);
			List<SSString> options = GetFinalTextFromList(_speechDef.Options, areTids, false);
			// No layout is passed, so answers come solely from the def's OptionAnswers, applied by
			// position.
			speechTask = GetSpeechTaskOptionsSetFromParams(character, descriptions, options, _speechDef.OptionsIcons);
			List<SpeechTask.EAnswer> answers = _speechDef.OptionAnswers;
			speechTask.SetOptionAnswers(answers);

			// Process the tags.
			_speechDef.ProcessTags(speechTask);
		}

		return speechTask;
	}


	public SpeechTask GetSpeechTaskEventRewardFromContent(SpeechStep.EBody _body, string _speechSku, RulesManager.ESpeechPage _page, Transaction _reward, bool _showChapterInfo, Task _onButtonTask = null, bool _automaticExit = true, string _sfx = null)
	{
		// Get the SpeechDef.
		SpeechDef temp = RulesManager.Instance.GetSpeechDef(_speechSku, _page);
		// The def's own tags are processed inside this call, before the reward tags below are set.
		SpeechTask speechTask = GetSpeechTaskEventRewardFromSpeechDef(_body, temp, _reward, _showChapterInfo, _onButtonTask, _automaticExit, _sfx);

		// Set reward params.
		if (_reward != null)
		{
			if (ssString == null)
			{
				ssString = SSString.GetSSString();
			}
			// %reward% is filled from the reward transaction, and %rewardAmount% from its first U
			// param only when that text is non-empty.
			ssString.LoadTransaction(_reward);
			speechTask.SetTag("%reward%", ssString);

			// Reward amount.
			string auxText = ssString.GetUParamAsText(0);
			if (!string.IsNullOrEmpty(auxText))
			{
				speechTask.SetTagText("%rewardAmount%", auxText);
			}
		}

		SpeechDef.ReturnSpeechDef(temp);
		return speechTask;
	}

	private SpeechTask GetSpeechTaskEventRewardFromSpeechDef(SpeechStep.EBody _body, SpeechDef _speechDef, Transaction _reward, bool _showChapterInfo, Task _onButtonTask = null, bool _automaticExit = true, string _sfx = null)
	{
		SpeechTask speechTask = GetSpeechTask();
		// _speechDef must be non-null; its Character is read first.
		string character = _speechDef.Character;
		List<SSString> descriptions = GetFinalTextFromList(_speechDef.Descriptions, _speechDef.AreTids, true);
		speechTask.SetupEventReward(_body, character, descriptions, _reward, _showChapterInfo, _sfx);

		string desc = null;
		// desc is null, so GetSpeechText returns null and the single Yes option at id 0 has no
		// text; it carries the button task and the automatic-exit flag.
		SpeechOption option = SpeechOption.GetSpeechOption(GetSpeechText(desc), SpeechOption.EIconType.None, _onButtonTask, _automaticExit, true, SpeechTask.EAnswer.Yes);
		speechTask.SetOption(0, option);

		// Process the content tags.
		_speechDef.ProcessTags(speechTask);

		return speechTask;
	}


	public Task GetCrosspromoInterstitalCity()
	{
		// Opens the cross-promo popup from the popup factory and waits for it to close.
		return GetOpenPopupTask(InstanceManager.PopupFactory.GetPopupCrossPromo(), true);
	}
}
