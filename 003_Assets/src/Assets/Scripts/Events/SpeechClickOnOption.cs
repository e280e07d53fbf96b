/*
 * Event carrying a clicked speech option id and its options container object.
 */
using UnityEngine;

public class SpeechClickOnOption : CustomEvent
{
	public int optionId;
	public GameObject optionsContainer;

	public SpeechClickOnOption()
	{
		type = EventManager.EventName.SpeechClickOnOption;
	}
}
