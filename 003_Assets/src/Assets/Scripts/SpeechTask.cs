/*
 * Runs one speech on screen as a Task and turns the player's option clicks into answers. A factory
 * fills it with SetupCommon and SetOption, then Perform stores the option callback and calls the
 * base Perform, whose ExtendedPerform hook asks the UI scene controller to play the speech and
 * starts listening for clicks. When the play sequence ends, OnPlaySequenceDone either dispatches a
 * shared exit event for an automatic-exit option or processes the chosen option, sends metrics,
 * notifies completion and clears.
 */
using System.Collections.Generic;


// Speech Task used to play a speech and process its options.
public class SpeechTask : Task, EventListener
{
	public enum EAnswer
	{
		None = -1,

		No = 0,
		Yes,
		Info,
	}

	public enum EAnswersLayout
	{
		None = 0,

		Presentation,
	}

	public delegate void OnOptionDelegate(int _optionId, SpeechTask.EAnswer _answer);


	/// <summary>
	/// Shared by every SpeechTask: created on the first Exit and reused, with its callback
	/// overwritten on each call.
	/// </summary>
	private static SpeechExitSequence	exitSequenceEvent;


	/// <summary>
	/// Set by Perform and called from OnProcessOption with the selected id and its answer; Init
	/// resets it to null.
	/// </summary>
	public					SpeechTask.OnOptionDelegate onOption = null;


	private string						speechSku = null;
	private SpeechStep.EBody			speechBody = SpeechStep.EBody.None;
	private string						characterSku = null;
	private List<SSString>				descriptions = null;
	private Transaction					outcomeTransaction = null;
	private bool						showChapterInfo = false;
	private string						sfxToPlay = null;
	
	private bool						isSpeechOnScreen = false;
	/// <summary>
	/// -1 means no click yet; GetOption(-1) returns null, so nothing is processed until
	/// OnCustomEvent records a choice.
	/// </summary>
	private int							optionSelected = -1;
	private List<SpeechOption>			options = null;

	private bool						metricsIsEnabled = true;

	/// <summary>
	/// Unlike most fields, this and the curtain type below are not reset by Init, so a value set
	/// here survives Clear.
	/// </summary>
	private SpeechBodyOptionsSet.EBackBehaviour backBehaviour = SpeechBodyOptionsSet.EBackBehaviour.Default;

	private SpeechPlayerMission.ECurtainType m_curtainType = SpeechPlayerMission.ECurtainType.BlurFrom3D;


	// Constructor.
	public SpeechTask()
	{
		Init();
	}
	
	// Init this class.
	private void Init()
	{
		speechBody				= SpeechStep.EBody.None;
		characterSku			= null;
		outcomeTransaction		= null;

		isSpeechOnScreen		= false;
		optionSelected			= -1;

		// Clean descriptions.
		if(descriptions != null)
		{
			// Each description goes back to the SSString pool, so the task owns the list passed to
			// SetupCommon and that list must not be used after Clear.
			int count = descriptions.Count;
			for(int i = 0; i < count; i++)
			{
				SSString desc = descriptions[i];
				SSString.ReturnSSString(desc);
			}
			descriptions = null;
		}

		// Clean options.
		if(options != null)
		{
			int count = options.Count;
			for(int i = 0; i < count; i++)
			{
				SpeechOption option = options[i];
				SpeechOption.ReturnSpeechOption(option);
			}
			options = null;
		}

		onOption				= null;

		metricsIsEnabled		= true;

		sfxToPlay				= null;
	}

	public override void Clear ()
	{
		// Order matters: the base reset clears Type and onTaskDone, Init releases pooled data,
		// then the click listener is removed when an EventManager exists.
		base.Clear ();
		
		Init();

		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpeechClickOnOption, this);
		}
	}

	

	// Setup common parameters between all setups.
	public void SetupCommon(SpeechStep.EBody _body, string _characterSku, List<SSString> _descriptions, Transaction _outcomeTransaction = null, bool _showChapterInfo = false, string _sfxToPlay = null)
	{
		// Stores references, not copies; the descriptions list and its strings now belong to this
		// task and are released by Clear.
		speechBody = _body;
		characterSku = _characterSku;
		descriptions = _descriptions;
		outcomeTransaction = _outcomeTransaction;
		ShowChapterInfo = _showChapterInfo;
		sfxToPlay = _sfxToPlay;
	}

	// A speech explaining a reward of an event.
	public void SetupEventReward(SpeechStep.EBody _body, string _characterSku, List<SSString> _descriptions, Transaction _outcomeTransaction, bool _showChapterInfo, string _sfxToPlay = null)
	{
		// Setup common.
		SetupCommon(_body, _characterSku, _descriptions, _outcomeTransaction, _showChapterInfo, _sfxToPlay);
	}

	public void SetOption(int _optionId, SpeechOption _value)
	{
		if(options == null)
		{
			options = new List<SpeechOption>();
		}

		// Fill the list with empty slots up to the option id.
		if (_optionId >= options.Count)
		{
			// Pads with nulls so the id becomes a valid index: with 1 option and id 3, diff is 2,
			// three nulls are added and slot 3 is set, leaving slots 1 and 2 null. A negative id
			// skips padding and the indexer throws.
			int diff = _optionId - options.Count;
			for (int i = 0; i <= diff; ++i)
			{
				options.Add(null);
			}
		}
		options[_optionId] = _value;
	}

	private void SetOptionAnswer(int _index, SpeechTask.EAnswer _answer)
	{
		// Set the speech option.
		SpeechOption option = GetOption(_index);
		if (option != null)
		{
			option.Answer = _answer;
			// Only Info changes extra state: such an option never closes the speech by itself,
			// while Yes and No keep their exit setting.
			switch(_answer)
			{
				case SpeechTask.EAnswer.Info:
				{
					// Do not allow automatic exit on the info button.
					option.AutomaticExit = false;
				}
				break;
			}
		}
	}

	public void SetOnAnswerAutomaticExit(SpeechTask.EAnswer _answer, bool _value)
	{
		SpeechOption option = GetOptionByAnswer(_answer);
		if (option != null)
		{
			option.AutomaticExit = _value;
		}
	}

	public void SetOptionAnswers(List<SpeechTask.EAnswer> _value)
	{
		if (_value != null)
		{
			// List index i maps to option id i; entries beyond the options present hit a null
			// GetOption and are ignored.
			int count = _value.Count;
			for (int i = 0; i < count; ++i)
			{
				SetOptionAnswer(i, _value[i]);
			}
		}
	}

	public SpeechTask.EAnswer OptionIdToAnswer(int _optionId)
	{
		SpeechTask.EAnswer answer = SpeechTask.EAnswer.None;
		SpeechOption option = GetOption(_optionId);
		if (option != null)
		{
			answer = option.Answer;
		}
		return answer;
	}

	public SpeechOption GetOption(int _optionId)
	{
		// Returns null for a missing list, an out-of-range id such as -1, or a padded null slot.
		return (options != null && (_optionId > -1 && _optionId < options.Count)) ? options[_optionId] : null;
	}

	public int GetOptionsAmount()
	{
		return (options == null) ? 0 : options.Count;
	}

	public SpeechOption GetOptionByAnswer(SpeechTask.EAnswer _answer)
	{
		SpeechOption speechOption = null;
		if (options != null)
		{
			int count = options.Count;
			for (int i = 0; i < count && speechOption == null; ++i)
			{
				SpeechOption option = options[i];
				if (option != null && option.Answer == _answer)
				{
					speechOption = option;
					break;
				}
			}
		}
		return speechOption;
	}

	public SpeechStep.EBody SpeechBody
	{
		get { return speechBody; }
	}

	public string CharacterSku
	{
		get { return characterSku; }
		set { characterSku = value; }
	}

	public List<SSString> Descriptions
	{
		get { return descriptions; }
	}
	
	public List<SpeechOption> Options
	{
		get { return options; }
	}
	
	public Transaction OutcomeTransaction
	{
		get { return outcomeTransaction; }
		set { outcomeTransaction = value; }
	}

	public bool ShowChapterInfo
	{
		get { return showChapterInfo; }
		private set { showChapterInfo = value; }
	}

	public SpeechBodyOptionsSet.EBackBehaviour BackBehaviour
	{
		get { return backBehaviour; }
		set { backBehaviour = value; }
	}

	public bool MetricsIsEnabled
	{
		get { return metricsIsEnabled; }
		set { metricsIsEnabled = value; }
	}

	public string SfxToPlay
	{
		get { return sfxToPlay; }
	}

	public SpeechPlayerMission.ECurtainType CurtainType
	{
		get { return m_curtainType; }
		set { m_curtainType = value; }
	}

	public void Perform(EventDelegate.Callback _onTaskDone = null, SpeechTask.OnOptionDelegate _onOption = null)
	{
		// This overload is used only through a SpeechTask reference; a Task reference, as in
		// TasksBatch, calls the base Perform and leaves onOption as it was.
		onOption = _onOption;
		base.Perform(_onTaskDone);
	}

	protected override void ExtendedPerform()
	{
		// Play the speech.
		UISceneController.Instance.PlaySpeechMission(this, OnPlaySequenceDone);
		// Set after the play request; OnPlaySequenceDone reads it to decide whether an automatic
		// exit is still due.
		isSpeechOnScreen = true;

		EventManager.Instance.AddEventListener(EventManager.EventName.SpeechClickOnOption, this, false);
	}

	public void Exit(SpeechPlayer.OnPlaySequenceDone _onExitDone = null)
	{
		if (exitSequenceEvent == null)
		{
			exitSequenceEvent = new SpeechExitSequence();
		}
		exitSequenceEvent.onPlaySequenceDone = _onExitDone;
		EventManager.Instance.DispatchEvent(exitSequenceEvent);
	}

	private void OnPlaySequenceDone()
	{
		bool exitProcessedInAdvance = false;
		// With no click recorded, option is null, so both the exit and the processing are skipped
		// and the task goes straight to OnDone.
		SpeechOption option = GetOption(optionSelected);
		// An automatic-exit option still on screen triggers the exit event instead of finishing;
		// the flag is cleared, so a later call here takes the processing path.
		if (isSpeechOnScreen && option != null && option.AutomaticExit)
		{
			Exit();
			isSpeechOnScreen = false;
			exitProcessedInAdvance = true;
		}

		if (!exitProcessedInAdvance)
		{
			if (option != null && !option.HasBeenProcessed())
			{
				OnProcessOption();
			}

			OnDone();
		}
	}

	private void OnProcessOption()
	{
		SpeechOption option = GetOption(optionSelected);
		if (option != null)
		{
			option.Process();
		}
		// The callback runs even without an option: with optionSelected -1 it receives (-1,
		// EAnswer.None).
		if (onOption != null)
		{
			SpeechTask.EAnswer answer = OptionIdToAnswer(optionSelected);
			onOption(optionSelected, answer);
		}
	}

	private void OnDone()
	{
		// Send metric.
		if (metricsIsEnabled)
		{
			SendOnDoneMetrics();
		}

		// onTaskDone runs before Clear, so the caller can still read descriptions, options and the
		// selection before they are released.
		NotifyTaskIsDone();
		Clear();
	}

	public void SendOnDoneMetrics()
	{
		// Only options-set and reward bodies notify the tutorial funnel; other bodies send
		// nothing.
		switch(speechBody)
		{
		case SpeechStep.EBody.OptionsSet:
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickSpeechOption);
			break;
		case SpeechStep.EBody.ShowMissionReward:
		case SpeechStep.EBody.ShowMissionStepReward:
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickSpeechReward);
			break;
		}
	}

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.SpeechClickOnOption:
			{
				SpeechClickOnOption optionClickEvent = _ev as SpeechClickOnOption;
				if (optionClickEvent != null)
				{
					// Every click replaces the selection, so the last click is the one processed
					// at the end; OnOptionWhenClick options are processed at once.
					optionSelected = optionClickEvent.optionId;
					SpeechOption option = GetOption(optionSelected);
					if (option != null && option.OnOptionWhenClick)
					{
						OnProcessOption();
					}
				}
			}
			break;
		}
	}

	public void SetTag(string _tag, SSString _value)
	{
		// Applies the tag to every description and to each non-null option's text; SetTagTid and
		// SetTagText follow the same walk.
		SSString speech;
		// Descriptions.
		if (descriptions != null)
		{
			int count = descriptions.Count;
			for(int i = 0; i < count; i++)
			{
				speech = descriptions[i];
				speech.SetTagParam(_tag, _value);
			}
		}

		// Options.
		if (options != null)
		{
			int count = options.Count;
			for(int i = 0; i < count; i++)
			{
				SpeechOption option = options[i];
				if (option != null)
				{
					speech = option.Text;
					if (speech != null)
					{
						speech.SetTagParam(_tag, _value);
					}
				}
			}
		}
	}

	public void SetTagTid(string _tag, string _tid)
	{
		SSString speech;
		// Descriptions.
		if (descriptions != null)
		{
			int count = descriptions.Count;
			for(int i = 0; i < count; i++)
			{
				speech = descriptions[i];
				speech.SetTagParamTid(_tag, _tid);
			}
		}
		
		// Options.
		if (options != null)
		{
			int count = options.Count;
			for(int i = 0; i < count; i++)
			{
				SpeechOption option = options[i];
				if (option != null)
				{
					speech = option.Text;
					if (speech != null)
					{
						speech.SetTagParamTid(_tag, _tid);
					}
				}
			}
		}
	}

	public void SetTagText(string _tag, string _text)
	{
		SSString speech;
		// Descriptions.
		if (descriptions != null)
		{
			int count = descriptions.Count;
			for(int i = 0; i < count; i++)
			{
				speech = descriptions[i];
				speech.SetTagParamText(_tag, _text);
			}
		}
		
		// Options.
		if (options != null)
		{
			int count = options.Count;
			for(int i = 0; i < count; i++)
			{
				SpeechOption option = options[i];
				if (option != null)
				{
					speech = option.Text;
					if (speech != null)
					{
						speech.SetTagParamText(_tag, _text);
					}
				}
			}
		}
	}

	public void SetAnswersLayout(SpeechTask.EAnswersLayout _layout)
	{
		if (options != null)
		{
			switch (_layout)
			{
				case SpeechTask.EAnswersLayout.Presentation:
				{
					SetAnswersLayoutPresentation();
				}
				break;
			}
		}
	}

	private void SetAnswersLayoutPresentation()
	{
		// Answers by option count: 1 gives Yes; 2 gives Yes, No; 3 gives Yes, Info, No, the middle
		// one losing automatic exit; 4 or more only set option 0 to Yes.
		int amount = options.Count;

		if (amount >= 1)
		{
			SetOptionAnswer(0, SpeechTask.EAnswer.Yes);
		}

		if (amount == 2)
		{
			SetOptionAnswer(1, SpeechTask.EAnswer.No);
		}
		else if (amount == 3)
		{
			SetOptionAnswer(1, SpeechTask.EAnswer.Info);
			SetOptionAnswer(2, SpeechTask.EAnswer.No);
		}
	}
}
