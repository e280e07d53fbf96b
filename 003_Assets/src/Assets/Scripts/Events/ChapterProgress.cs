/// <summary>
/// Event reporting a progress value for the chapter named by chapterSku; Setup fills both fields.
/// </summary>
public class ChapterProgress : CustomEvent
{
	public string chapterSku;
	public int progress;

	public ChapterProgress()
	{
		type = EventManager.EventName.ChapterProgress;
	}

	public void Setup(string _chapterSku, int _progress)
	{
		chapterSku = _chapterSku;
		progress = _progress;
	}
}
