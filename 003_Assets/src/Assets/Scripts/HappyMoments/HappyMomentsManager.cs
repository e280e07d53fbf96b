using UnityEngine;

public class HappyMomentsManager
{
	public HappyMomentsManager()
	{
	}

	//--- Script sequence strings:
	//
	//  Comma separated strings defining the sequence of "happy moments" the user passes through.
	//  An intro sequence and a main sequence.
	//  All the steps in the intro sequence will be played first, then all remaining steps
	//  in the main sequence, and then the main sequence will start repeating.
	//
	//  As an example, assume the intro string is "A,B" and the main string is "C,D,E",
	//  then the following script will be executed in order:
	//      A,B,C,D,E,C,D,E,C,D,E,C,D, etc (over and over repeating the last 3 steps).
	//  Each step is identified by a single letter. The letters are described below:
	//
	//  F = Add Facebook friends
	//  N = Notifications resend, we don't need to ask the user for permission,
	//      we just resend the message to server.
	//  R = Rate the app.
	//
 	private const string INTRO_SEQ_SKU = "happyMomentSeqIntro";
 	private const string MAIN_SEQ_SKU = "happyMomentSeqMain";
	private string[] introSeq;
	private string[] mainSeq;

	//--- Script data
	//
	//  Sequence counter, used to follow our sequence of events for this mobile device in order.
	private const string KEY_SEQ_COUNTER = "HappyMomentsSeqCounter";
	/// <summary>
	/// Index into the intro steps followed by the main steps, kept in the range [0, intro length +
	/// main length). It is stored in PlayerPrefs so the sequence carries on across sessions.
	/// </summary>
	private int seqCounter;

	//--- Known values:
	//
	//  These are all the possible steps we handle in any seq string.
	//  Unknown steps coming from the data are ignored.
	//
	private const string KEY_FRIENDS = "F";
	private const string KEY_NOTIFICATIONS = "N";
	private const string KEY_RATING = "R";

	private bool IsInitialized
	{
		get;
		set;
	}

	private void Initialize()
	{
		// Definitions must be loaded before this is called.
		if (!IsInitialized)
		{
			DefinitionNode generalSettings = DefinitionsManager.Instance.GetDefinitionFromCategory( "settings", "generalSettings_001");

			//--- Get script strings
			string script = generalSettings.Get(INTRO_SEQ_SKU);
			if (script != null)
			{
				// Split keeps spaces and empty items: "F, R" gives "F" and " R", and " R" matches
				// no step, so it is silently skipped.
				introSeq = script.Split(',');
			}

			script = generalSettings.Get(MAIN_SEQ_SKU);
			if (script != null)
			{
				mainSeq = script.Split(',');
			}

			//--- Get or init counter values
			seqCounter = PlayerPrefs.GetInt(KEY_SEQ_COUNTER, 0);
		
			// Check if received script is shorter than we expected, usually because we modify the length of
			// the intro or main script strings.
			if (seqCounter >= (mainSeq.Length + introSeq.Length))
			{
				// If so, we reset the counter just to the beginning of the main script 
				// so we don't point to an unknown index array.
				seqCounter = introSeq.Length;
			}

			// The strings are read only once per instance; changed settings are not picked up by
			// this manager afterwards.
			IsInitialized = true;
		}
	}

	/// <summary>
	/// Launches a "happy moment" by attempting to complete a single unit of interaction
	/// with the user.  Every time you make this call, the next item in the sequence of
	/// topics is processed.
	/// 
	/// Happy moments only happen once the player has played the shop tutorial.
	/// 
	/// Note that some Happy Moments filter out conditions where they won't work (for example,
	/// Rate the App won't show if the rate popup doesn't need to be shown, Friends doesn't show if
	/// the player isn't logged to an external platform, etc)
	/// </summary>
	/// <returns>The Task that defines the chosen behavior for the next Happy Moment, or null.</returns>
	public Task LaunchHappyMoment()
	{
		if (!IsInitialized)
		{
			Initialize();
		}

		Task resultTask = null;

		// Before the shop tutorial the counter does not move, so no step is used up.
		if (InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachShop))
		{
			// Pick the sequence type
			//
			string seqType = null;
			int introSeqLen = introSeq.Length;
			if (seqCounter < introSeqLen)
			{
				seqType = introSeq[seqCounter];
			}
			else
			{
				// With intro "A,B" and main "C,D,E", counter 4 picks mainSeq[2] = "E", then the
				// counter wraps to 2.
				seqType = mainSeq[seqCounter - introSeqLen];
			}

			// Move to the next step
			seqCounter += 1;
			
			// Counter adjustment //
			//
			if (seqCounter >= (mainSeq.Length + introSeqLen))
			{
				// If total script amount of steps has reached then restart by
				// returning to the first step of the main script. Remember that all
				// intro steps happen only once.
				seqCounter = introSeqLen;
			}
			
			// Save the counter
			PlayerPrefs.SetInt(KEY_SEQ_COUNTER, seqCounter);

			// The counter was already advanced and saved, so a step whose conditions fail below is
			// used up and this call returns null.
			Popup popup = null;

			// Check type
			switch (seqType)
			{
				case KEY_FRIENDS:
				{
					// First check conditions for exit:
					// no need for facebook login, return. 
					if (!InstanceManager.Config.UseSocialPlatforms() ||
					    (LoginManager.Instance == null) || 
					    !LoginManager.Instance.isExternalAuthenticated())
					{
						// Leaves popup as null and lets it passthrough the coming
						// null check and break out of switch case.
					}
					else {
						// Fill popup
						popup = InstanceManager.PopupFactory.GetPopupInviteFriends();
					}
					break;
				}

				// Produces no task; the resent registration is this step's only effect.
				case KEY_NOTIFICATIONS:
				{
					// No need to protect this code path: the registration is resent
					// and the server filters the legit message.
					//
 					NotificationsManager.Instance.ResendRegisterForRemoteNotifications( false);
					break;
				}

				case KEY_RATING:
				{
					if( PopupRateManager.Instance.NeedsToShowPopup())
					{
						resultTask = PopupRateManager.Instance.GetShowPopupTask(); 
					}
					break;
				}
			}

			// A task chosen by the rating step wins over a popup.
			if ((resultTask == null) && (popup != null))
			{
				resultTask = InstanceManager.TaskManager.GetOpenPopupTask(popup, true);
			}

		}

		// Null whenever nothing is shown; callers must handle it.
		return resultTask;

	}  // LaunchHappyMoment
}
