/*
 * Popup whose share button replays the last recording and can be closed.
 */
using UnityEngine;

public class PopupEveryplay : Popup 
{
	public UILabel text;
	public UITexture image;
	
	public void OnShare()
	{
		RecordingManager.Instance.PlayLastRecording();	
	}
	
	public void OnCloseClicked()
	{
		Close();
	}
}
