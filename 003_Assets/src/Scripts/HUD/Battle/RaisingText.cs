/*
 * Shows one floating combat feedback popup: a message label for critical, blocked, intercepted or
 * missed results, and a number label for the value. Set the mode before the value, because
 * SetValue picks its colour from the stored mode. Both labels start hidden in Awake. When the
 * delay runs out, Update starts a two-second move tween that destroys the object when it finishes.
 */
using UnityEngine;

public class RaisingText : MonoBehaviour {
	public enum Mode{
		HEALTH_CHANGE,
		CRITICAL_DAMAGE,
		INTERCEPTED,
		BLOCKED,
		MISSED
	}

	public UILabel messageLabel;
	/// <summary>
	/// Seconds before the rise starts; SetDelay replaces this 0.5 default.
	/// </summary>
	float delay = 0.5f;
	Mode mode;
	public Color criticalColor;
	public Color interceptedColor;
	public Color blockedColor;
	
	public UILabel numberLabel;	
	public Color negativeColor;
	public Color positiveColor;


	void Awake(){
		if (messageLabel != null)
			messageLabel.enabled = false;
		if (numberLabel != null)
			numberLabel.enabled = false;
	}

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
		// Once delay drops to or below zero it is never counted again, so the tween and destroy
		// callback are set up a single time.
		if (delay > 0) {
			delay -= Time.deltaTime;			
			if (delay <= 0) {
				Tween t = transform.localPositionTo(2f, Vector3.up * 125 + Vector3.left * 175, true);
				t.setOnCompleteHandler((c) => {
					Destroy(gameObject);
				});
				// The number label appears only at rise time and only for health and critical
				// modes; other modes show just the message.
				switch (mode) {
					case Mode.HEALTH_CHANGE:
						numberLabel.enabled = true;
						break;
					case Mode.CRITICAL_DAMAGE:
						numberLabel.enabled = true;
						break;
				}
			}
		}
	}

	public void SetMode(Mode m)
	{
		mode = m;
		switch (m) {
			case Mode.HEALTH_CHANGE:
				break;
			case Mode.CRITICAL_DAMAGE:
				messageLabel.enabled = true;
				messageLabel.effectColor = criticalColor;
				messageLabel.Tid = "TID_IU_FEEDBACK_CRITIC";
				break;
			case Mode.BLOCKED:
				messageLabel.enabled = true;
				messageLabel.effectColor = blockedColor;
				messageLabel.Tid = "TID_IU_FEEDBACK_BLOCKED";
				break;
			case Mode.INTERCEPTED:
				messageLabel.enabled = true;
				messageLabel.effectColor = interceptedColor;
				messageLabel.Tid = "TID_IU_FEEDBACK_INTERCEPTED";
				break;
			case Mode.MISSED:
				messageLabel.enabled = true;
				messageLabel.effectColor = interceptedColor;
				messageLabel.Tid = "TID_GENERAL_MISSED";
				break;
		}
	}

	public void SetValue(int v)
	{
		// Zero goes to the else branch and shows "0" with no sign. For example, 5 in
		// CRITICAL_DAMAGE gives "+5" in criticalColor, and -12 in HEALTH_CHANGE gives "-12" in
		// negativeColor.
		if (v > 0)
		{
			if (mode == Mode.HEALTH_CHANGE)
			{
				numberLabel.color = positiveColor;
			}
			else
			{
				numberLabel.color = criticalColor;
			}
			numberLabel.text = "+" + v;
		}
		else
		{
			if (mode == Mode.HEALTH_CHANGE)
			{
				numberLabel.color = negativeColor;
			}
			else
			{
				numberLabel.color = criticalColor;
			}
			numberLabel.text = v + "";
		}
	}

	public void SetDelay(float _v)
	{
		delay = _v;
		
		TweenAlpha tween = numberLabel.GetComponent<TweenAlpha>();
		// The wait is added to the fade tween's own delay rather than replacing it, so the fade
		// keeps its offset after the rise delay.
		tween.delay += delay;
	}
}
