/// <summary>
/// Holds one choice of a speech dialog, with its text, icon, optional task and answer.
/// GetSpeechOption builds it, ReturnSpeechOption hands its text back, Process marks it used and
/// runs the task, and HasBeenProcessed reads that mark.
/// </summary>
public class SpeechOption
{
	public enum EIconType { None, Ok, No }

	public SSString Text;
	public EIconType IconType;
	public Task Task;
	public bool AutomaticExit;
	public bool OnOptionWhenClick;
	public SpeechTask.EAnswer Answer;
	public string Sfx;
	private bool processed;

	public static SpeechOption GetSpeechOption(SSString text, EIconType iconType, Task task, bool automaticExit, bool onOptionWhenClick, SpeechTask.EAnswer answer)
	{
		SpeechOption o = new SpeechOption();
		o.Text = text;
		o.IconType = iconType;
		o.Task = task;
		o.AutomaticExit = automaticExit;
		o.OnOptionWhenClick = onOptionWhenClick;
		o.Answer = answer;
		return o;
	}

	public static void ReturnSpeechOption(SpeechOption option)
	{
		// Passes Text to SSString.ReturnSSString and nulls it, so a second call on the same option
		// does nothing.
		if (option != null && option.Text != null)
		{
			SSString.ReturnSSString(option.Text);
			option.Text = null;
		}
	}

	public static string EIconTypeToSku(EIconType type)
	{
		// EIconType.Ok gives "icon_speech_ok", and None gives "icon_speech_none".
		return "icon_speech_" + type.ToString().ToLowerInvariant();
	}

	public static VALLARAButton.EConfigs EIconTypeToVallaraButtonConfig(EIconType type)
	{
		// Ok and No both get the OK config, and only None gets the default.
		return type == EIconType.None ? VALLARAButton.EConfigs.SPEECH_OPTION_DEFAULT : VALLARAButton.EConfigs.SPEECH_OPTION_OK;
	}

	public bool HasSfx()
	{
		return !string.IsNullOrEmpty(Sfx);
	}

	public bool HasBeenProcessed()
	{
		return processed;
	}

	public void Process()
	{
		// The mark is set before the task runs, so it is already true while Perform executes.
		processed = true;
		if (Task != null)
		{
			Task.Perform();
		}
	}
}
