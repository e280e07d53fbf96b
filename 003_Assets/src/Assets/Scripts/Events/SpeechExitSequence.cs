/// <summary>
/// Event carrying a SpeechPlayer done callback, dispatched as SpeechExitSequence.
/// </summary>
public class SpeechExitSequence : CustomEvent
{
	public SpeechPlayer.OnPlaySequenceDone onPlaySequenceDone;

	public SpeechExitSequence()
	{
		type = EventManager.EventName.SpeechExitSequence;
	}
}
