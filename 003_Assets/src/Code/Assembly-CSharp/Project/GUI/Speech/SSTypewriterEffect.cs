/*
 * Reveals a UILabel's text at charsPerSecond, keeping a fractional count so slow rates still
 * accumulate; Reset restarts from empty, Skip and SetAllText show everything, and pausing freezes
 * the count.
 */
using UnityEngine;

public class SSTypewriterEffect : MonoBehaviour
{
	public float charsPerSecond = 40f;
	private string fullText = string.Empty;
	private float shown;
	private bool paused;
	private UILabel label;

	private void Awake()
	{
		label = GetComponent<UILabel>();
	}

	private void Update()
	{
		if (paused || IsOver())
		{
			return;
		}
		// At 40 per second and a 0.016 s frame the count grows by 0.64, so a character appears
		// about every other frame; Min stops it at the text length.
		shown = Mathf.Min(fullText.Length, shown + charsPerSecond * Time.deltaTime);
		Show();
	}

	private void Show()
	{
		if (label != null)
		{
			// Truncation means a count of 2.9 shows two characters.
			label.text = fullText.Substring(0, (int)shown);
		}
	}

	public void Reset(string text)
	{
		fullText = text ?? string.Empty;
		shown = 0f;
		Show();
	}

	public void ResetOffset()
	{
		shown = 0f;
	}

	public void SetAllText(string text)
	{
		fullText = text ?? string.Empty;
		Skip();
	}

	public void Skip()
	{
		shown = fullText.Length;
		Show();
	}

	public bool IsOver()
	{
		return (int)shown >= fullText.Length;
	}

	public void SetIsPaused(bool value)
	{
		paused = value;
	}

	public bool GetIsPaused()
	{
		return paused;
	}
}
