/*
 * Plays a full-screen movie on start, then fades out; when its own fade ends outside editor mode,
 * the flow manager lands the user.
 */
using UnityEngine;

public class MoviePlayer : UIMonoBehaviour
{
	public string moviefile;
	public FullScreenMovieControlMode controlMode;

	protected override void ExtendedStart()
	{
		Handheld.PlayFullScreenMovie(moviefile, Color.black, controlMode);
		StartFadeOut(true);
	}
	
	protected  override void OnEndFadeOut(bool _dispatchedByThis)
	{
		if (_dispatchedByThis && !IsEditorModeEnabled())
		{
			InstanceManager.FlowManager.LandUser();
		}
	}
}
