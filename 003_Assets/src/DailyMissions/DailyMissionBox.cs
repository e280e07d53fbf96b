/*
 * Shows one mission's title, icon and reward, and plays the reveal, skip, close and currency
 * animations for it. Setup fills the labels and stores the raw reward transaction and the sound
 * for later use. PlayOpenAnim and PlayCloseAnim are coroutines the caller runs, and SkipOpenAnim
 * snaps an open animation in progress to its end state. The playingAnim flag and the tweenScale
 * component are shared by the open and skip paths, and tweenScale is destroyed once the open
 * animation has used it. PlayCurrencyAnim relies on the transaction stored by Setup, so Setup must
 * run first.
 */
using System.Collections;
using UnityEngine;

public class DailyMissionBox : MonoBehaviour
{
	public UILabel titleLabel;

	public GameObject backgroundRoot;

	public TweenColor backgroundTween;

	public SpriteFromAtlas icon;

	public UISprite rewardIcon;

	public UILabel rewardAmount;

	public ParticleSystem rewardParticle;

	public UISprite rewardBackground;

	private string rawTransaction;

	public TweenScale tweenScale;

	private string sound;

	private bool playingAnim;

	/// <summary>
	/// Width of the amount label when it holds a single character. It is shared by every box and
	/// measured once; zero means it has not been measured yet.
	/// </summary>
	private static int rewardTextWidthRef = 0;

	private int RewardTextWidthRef
	{
		get
		{
			// Measures by briefly swapping the label text to one character and then restoring it.
			// If no label is assigned the value stays zero, and it is measured again on the next
			// read.
			if (rewardTextWidthRef == 0)
			{
				if (rewardAmount != null)
				{
					string text = rewardAmount.text;
					rewardAmount.text = "5";
					rewardTextWidthRef = rewardAmount.width;
					rewardAmount.text = text;
				}
			}
			return rewardTextWidthRef;
		}
	}

	private void OnDestroy()
	{
		titleLabel = null;
		backgroundRoot = null;
		backgroundTween = null;
		icon = null;
		rewardIcon = null;
		rewardAmount = null;
		rewardParticle = null;
		rewardBackground = null;
		rawTransaction = null;
		tweenScale = null;
		sound = null;
	}

	public void Setup(SSString _title, string _iconName, string _rawTransaction, string _sound)
	{
		SetTitle(_title);
		SetIcon(_iconName);
		SetReward(_rawTransaction);
		sound = _sound;
	}

	private void SetTitle(SSString _value)
	{
		if (titleLabel != null)
		{
			titleLabel.ssString = _value;
		}
	}

	private void SetIcon(string _iconName)
	{
		if (icon != null)
		{
			icon.Setup(_iconName);
		}
	}

	private void SetReward(string _rawTransaction)
	{
		rawTransaction = _rawTransaction;
		if (rewardIcon != null && rewardAmount != null)
		{
			InstanceManager.ResourcesCatalog.SetReward(rewardIcon, rewardAmount, _rawTransaction);
			// An amount wider than the one-character reference shifts both the icon and the amount
			// left by half the extra width, which keeps the pair centred. For example, a reference
			// of 20 and a width of 50 give num = -(50 - 20) / 2 = -15.
			if (rewardAmount.width > RewardTextWidthRef)
			{
				float num = (float)(-(rewardAmount.width - RewardTextWidthRef)) / 2f;
				Transform component = rewardIcon.transform;
				component.localPosition = new Vector3(component.localPosition.x + num, component.localPosition.y, component.localPosition.z);
				component = rewardAmount.transform;
				component.localPosition = new Vector3(component.localPosition.x + num, component.localPosition.y, component.localPosition.z);
			}
		}
	}

	public IEnumerator PlayOpenAnim(float _duration, float _pitch)
	{
		if (playingAnim)
		{
			SkipOpenAnim();
		}
		playingAnim = true;
		if (rewardBackground != null)
		{
			rewardBackground.gameObject.SetActive(false);
		}
		// Half the time goes to the scale tween and the rest to the colour fade, so 1.0 gives 0.5
		// and 0.5. The particle wait is a fixed 0.4 seconds of particle time, whatever _duration
		// is.
		float scaleDuration = _duration / 2f;
		_duration -= scaleDuration;
		float colorDuration = _duration;
		float rewardDuration = 0.4f;
		if (!string.IsNullOrEmpty(sound))
		{
			InstanceManager.AudioManager.PlayClip(sound, _pitch);
		}
		UIWidget[] backgroundWidgets = null;
		if (backgroundRoot != null)
		{
			// Background widgets start at the tween's from colour, so the fade begins there once
			// the scale has finished.
			backgroundWidgets = backgroundRoot.GetComponentsInChildren<UIWidget>();
			if (backgroundWidgets != null)
			{
				int count = backgroundWidgets.Length;
				for (int i = 0; i < count; i++)
				{
					backgroundWidgets[i].color = backgroundTween.from;
				}
			}
		}
		if (tweenScale != null)
		{
			bool scaleIsDone = false;
			tweenScale.AddOnFinished(() =>
			{
				scaleIsDone = true;
			});
			tweenScale.duration = scaleDuration;
			tweenScale.PlayForward();
			// Waits frame by frame until the scale tween's finished callback fires.
			while (!scaleIsDone)
			{
				yield return null;
			}
		}
		if (backgroundWidgets != null)
		{
			int count = backgroundWidgets.Length;
			// Each colour tween decrements this shared counter when it finishes. The loop below
			// resumes once all of them have ended and is skipped entirely when there are no
			// widgets.
			int tweensCount = count;
			for (int i = 0; i < count; i++)
			{
				TweenColor tweenColor = TweenColor.Begin(backgroundWidgets[i].gameObject, colorDuration, backgroundTween.to);
				tweenColor.AddOnFinished(() =>
				{
					tweensCount--;
				});
			}
			while (tweensCount > 0)
			{
				yield return null;
			}
		}
		if (backgroundTween != null)
		{
			backgroundTween.enabled = false;
		}
		if (tweenScale != null)
		{
			// After destruction, Unity's null comparison treats tweenScale as null. Later open or
			// skip calls then leave the scale alone until PlayCloseAnim assigns a new tween.
			UnityEngine.Object.Destroy(tweenScale);
		}
		if (rewardParticle != null && rewardParticle.gameObject.activeSelf)
		{
			rewardParticle.Play();
			// Holds the coroutine until the particle system has played for 0.4 seconds; only then
			// does the reward background appear.
			while (rewardParticle.time < rewardDuration)
			{
				yield return null;
			}
		}
		if (rewardBackground != null)
		{
			rewardBackground.gameObject.SetActive(true);
		}
		yield return null;
	}

	public void SkipOpenAnim()
	{
		if (!playingAnim)
		{
			return;
		}
		// StopAllCoroutines halts only coroutines started on this component. The steps after it
		// apply each animation's end values directly.
		StopAllCoroutines();
		playingAnim = false;
		if (tweenScale != null)
		{
			base.transform.localScale = tweenScale.to;
			UnityEngine.Object.Destroy(tweenScale);
		}
		if (backgroundTween != null && backgroundRoot != null)
		{
			UIWidget[] componentsInChildren = backgroundRoot.GetComponentsInChildren<UIWidget>();
			if (componentsInChildren != null)
			{
				int i = 0;
				for (int num = componentsInChildren.Length; i < num; i++)
				{
					componentsInChildren[i].color = backgroundTween.to;
					// TweenColor.Begin in PlayOpenAnim places a tween on each widget. That tween
					// is disabled here so it cannot overwrite the final colour.
					TweenColor component = componentsInChildren[i].gameObject.GetComponent<TweenColor>();
					if (component != null)
					{
						component.enabled = false;
					}
				}
			}
			backgroundTween.enabled = false;
		}
		if (rewardParticle != null && rewardParticle.gameObject.activeSelf)
		{
			rewardParticle.Stop();
			rewardParticle.gameObject.SetActive(false);
		}
		if (rewardBackground != null)
		{
			rewardBackground.gameObject.SetActive(true);
		}
	}

	public IEnumerator PlayCloseAnim(float _duration)
	{
		bool isDone = false;
		// Collapses the box vertically to zero height over _duration and replaces any stored scale
		// tween.
		tweenScale = TweenScale.Begin(base.gameObject, _duration, new Vector3(1f, 0f, 1f));
		tweenScale.AddOnFinished(() =>
		{
			isDone = true;
		});
		while (!isDone)
		{
			yield return null;
		}
	}

	public void PlayCurrencyAnim(Transaction _currentState, CurrencyParticlesController.OnFinishParticleAnimationDelegate _onAnimDone)
	{
		// Returns without invoking _onAnimDone when there is no label, no stored transaction or no
		// state.
		if (!(rewardAmount != null) || string.IsNullOrEmpty(rawTransaction) || _currentState == null)
		{
			return;
		}
		// Reads the currency amount before and after merging the reward into _currentState, so the
		// caller's state object is changed. The animation runs from the old amount to the new one
		// and starts at the reward label's position.
		string currencyInRawTransaction = Transaction.GetCurrencyInRawTransaction(rawTransaction);
		long amountFromCurrencyType = _currentState.GetAmountFromCurrencyType(currencyInRawTransaction);
		_currentState.JoinRaw(rawTransaction, false);
		long amountFromCurrencyType2 = _currentState.GetAmountFromCurrencyType(currencyInRawTransaction);
		UISceneController.Instance.PlayCurrenciesFromTo(currencyInRawTransaction, amountFromCurrencyType, amountFromCurrencyType2, rewardAmount.transform.position, null, 0f, _onAnimDone);
	}
}
