/*
 * Fades a UITexture from maxAlpha down to zero over a timed round, and can start such rounds by
 * itself after random waits.
 */
using UnityEngine;

public class BadSignal : MonoBehaviour {
	public UITexture texture;
	public float maxAlpha = 0.3f;

	private float timer;
	private float timeRoundTarget;
	private float timeWaitTarget;
	private bool playEveryNowAndThen;
	private EventDelegate.Callback onPlayEvent;

	void Awake(){

		texture.alpha = 0;
		timer = 0;
		timeRoundTarget = 0;
		timeWaitTarget = 0;
		playEveryNowAndThen = false;
	}

	void OnDestroy () {
		texture = null;
	}

	public void PlayARound(float _time){

		timeRoundTarget = _time;
		timer = 0;
	}

	public void SetPlayEveryNowAndThen(bool _value, EventDelegate.Callback _onPlay = null){
		playEveryNowAndThen = _value;
		onPlayEvent = _onPlay;
	}

	public bool IsPlayingARound(){
		return timeRoundTarget > 0;
	}

	public float GetTimerCurrentRound(){
		return timer;
	}

	public float GetTimeTargetCurrentRound(){
		return timeRoundTarget;
	}

	void Update () {

		// A running round takes priority over the random-wait logic.
		if(timeRoundTarget > 0){
			timer += Time.deltaTime;
			if(timer >= timeRoundTarget){
				timer = 0;
				timeRoundTarget = 0;
				texture.alpha = 0;
			}else{
				// Linear fade, e.g. maxAlpha 0.3 and a 0.5 s round: at timer 0.25 alpha is 0.3 -
				// 0.25*0.3/0.5 = 0.15.
				texture.alpha = maxAlpha - (timer * maxAlpha / timeRoundTarget);
			}
		}else if(playEveryNowAndThen){

			// timeWaitTarget is only set here and never cleared, so the wait picked first is
			// reused for later waits.
			if(timeWaitTarget <= 0)
			{
				timeWaitTarget = Random.Range(1f, 2.5f);
				timer = 0;
			}

			timer += Time.deltaTime;
			if(timer >= timeWaitTarget){
				// PlayARound resets timer, so the next wait counts from zero after the round ends.
				PlayARound(Random.Range(0.4f, 0.8f));
				if(onPlayEvent != null)
				{
					onPlayEvent();
				}
			}
		}
	}
}
