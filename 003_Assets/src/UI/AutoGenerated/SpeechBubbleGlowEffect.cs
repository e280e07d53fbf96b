/*
 * Makes a looping glow pulse: whenever no scale tween is running, the object is reset to 0.95
 * scale and grows toward 1.35 (1.2 for an arena button) while its alpha fades from 1 to 0, over 2
 * seconds, or 1 for the arena.
 */
using UnityEngine;
using SimpleJSON;

public class SpeechBubbleGlowEffect : MonoBehaviour {

	private TweenScale tweenScale;
	private TweenAlpha tweenAlpha;

	private Vector3 defaultScale = new Vector3(1.35f, 1.35f, 1f);
	private Vector3 arenaScale = new Vector3(1.2f, 1.2f, 1f);
	
	public VALLARAButton vallaraButton;

	// Update is called once per frame
	private void Update () {

		float inDuration =  2.0f;

		bool isArena = (vallaraButton != null && vallaraButton.customButton == VALLARAButton.ECustomButton.ARENA);

		if (isArena) 
		{
			inDuration = 1.0f;
		}

		if(tweenScale == null || !tweenScale.enabled)
		{

			transform.localScale = new Vector3(0.95f, 0.95f, 1f);

			tweenScale = TweenScale.Begin(gameObject, inDuration, (isArena ? arenaScale : defaultScale));
			tweenScale.method = UITweener.Method.EaseOut;

			tweenAlpha = TweenAlpha.Begin(gameObject, inDuration, 0.0f);
			tweenAlpha.from = 1.0f;
			
			tweenScale.method = UITweener.Method.EaseOut;

		}
	}
}
