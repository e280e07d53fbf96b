/*
 * A test harness driven from the inspector. Setting playTest plays a tutorial text with one
 * parameter for 5 time units through the assigned player, and exitTest asks the player to exit.
 * Each flag clears itself after use.
 */
using UnityEngine;

public class SpeechBattleFeedbackSceneTest : MonoBehaviour 
{	
	public SpeechPlayerBattleFeedback speechPlayer;
	public bool playTest = false;
	public bool exitTest = false;
	int playTestAmount = 0;

	SSString ssString = null;
	// Update is called once per frame
	void Update () 
	{
		if (speechPlayer != null)
		{
			if (playTest)
			{
				if (ssString == null)
				{
					// One pooled SSString is fetched lazily and reused for every play; OnDestroy
					// hands it back to the pool.
					ssString = SSString.GetSSString();
				}

				ssString.Tid = "TID_TUTORIAL_BATTLE_01";
				ssString.SetUParamTid(0, "TID_GENERAL_OK");
				speechPlayer.Play(ssString, 5, OnPlaySequenceDone);

				playTest = false;

				++playTestAmount;
			}

			if (exitTest)
			{
				speechPlayer.Exit();
				exitTest = false;
			}
		}
	}

	void OnPlaySequenceDone()
	{
		Debug.Log("Sequence is Done");
	}
	
	void OnDestroy ()
	{
		if (ssString != null)
		{
			SSString.ReturnSSString(ssString);
			ssString = null;
		}
	}
}
