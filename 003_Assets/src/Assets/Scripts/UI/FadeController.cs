/*
 * Fades a full-screen sprite in and out with an NGUI TweenAlpha and can show a LoadingWidget on
 * top. StartFadeIn tweens the sprite's alpha down to zero and then hides it. StartFadeOut tweens
 * it up from zero and leaves it showing as the loading screen. Each start stores one completion
 * callback; the finish handler takes it, clears state through ResetFade, and only then invokes it.
 */
using UnityEngine;

public class FadeController : MonoBehaviour {
	
	public GameObject fadeSprite;
	public LoadingWidget loadingWidget;
	bool needsToStartWithFadeIn = true;
	EventDelegate.Callback onTransitionFinished;
	enum EFadeType
	{
		None,
		In,
		Out,
	}
	
	TweenAlpha tweenAlpha;
	EFadeType currentFadeType;
	
	int panelDepth = int.MinValue;
	
	// Use this for initialization
	void Start () 
	{
		// Unless NeedsToStartWithFadeIn is set false before Start runs, the scene opens with a
		// one-second fade in and no callback.
		if(NeedsToStartWithFadeIn == true)
		{
			StartFadeIn(null);
		}
	}
	
	public void ResetFade()
	{
		// State is cleared only when a tween was started. The tween itself keeps running; only the
		// reference, callback and fade type are dropped.
		if(this.tweenAlpha != null)
		{
			this.tweenAlpha = null;
			this.onTransitionFinished = null;
			this.CurrentFadeType = FadeController.EFadeType.None;
		}
	}
	
	public void ShowStillAtPercentage(int _percentage)
	{
		// Shows the fade sprite without starting the loading animation, then puts the widget in
		// its still state.
		ShowFadeSprite(false);
		if(loadingWidget != null)
		{
			loadingWidget.gameObject.SetActive(true);
			loadingWidget.SetStillAtPercentage(_percentage);	
		}
	}
	
	void ShowFadeSprite( bool _showLoading )
	{
		if(fadeSprite != null)
		{
			NGUITools.SetActiveSelf(fadeSprite, true);
		}
		if(_showLoading == true)
		{
			ShowLoading();
		}
	}
	
	void HideFadeSprite()
	{
		if(fadeSprite != null)
		{
			NGUITools.SetActiveSelf(fadeSprite, false);
		}
	}
	
	public bool NeedsToStartWithFadeIn
	{
		get{ return this.needsToStartWithFadeIn; }
		set{ this.needsToStartWithFadeIn = value; }
	}
	
	public void StartFadeIn(EventDelegate.Callback _onTransitionFinished, float _duration = 1)
	{
		this.onTransitionFinished = _onTransitionFinished;
		this.CurrentFadeType = FadeController.EFadeType.In;
		
		ShowFadeSprite(false);
		
		// TweenAlpha.Begin tweens from the sprite's current alpha; passing true to
		// EventDelegate.Add makes the done handler fire once.
		this.tweenAlpha = TweenAlpha.Begin(this.fadeSprite, _duration, 0); 
		EventDelegate.Add(this.tweenAlpha.onFinished, () => { OnFadeInDone(); }, true);
	}
	
	void OnFadeInDone()
	{
		HideFadeSprite();
		
		EventDelegate.Callback callback = this.onTransitionFinished;
		// Reset runs before the callback, so a callback that starts a new fade keeps its own
		// callback and fade type.
		ResetFade();
		
		if(callback != null)
		{
			callback();
		}
	}
	
	public void StartFadeOut( EventDelegate.Callback _onTransitionFinished, bool _showLoading = false, float _duration = 1, float _maxAlpha = 1)
	{
		this.onTransitionFinished = _onTransitionFinished;
		this.CurrentFadeType = FadeController.EFadeType.Out;
		
		
		ShowFadeSprite(_showLoading);
		
		this.tweenAlpha = TweenAlpha.Begin(this.fadeSprite, _duration, _maxAlpha);
		// Setting from to 0 makes every fade out begin fully transparent, unlike the fade in.
		this.tweenAlpha.from = 0;
		EventDelegate.Add(this.tweenAlpha.onFinished, () => { OnFadeOutDone(); }, true);
	}
	
	void OnFadeOutDone()
	{
		// Keep fade sprite, it's the loading screen!
		
		EventDelegate.Callback callback = this.onTransitionFinished;
		ResetFade();
		
		if(callback != null)
		{
			callback();
		}
	}
	
	public bool IsPlayingFadeOut()
	{
		return this.CurrentFadeType == FadeController.EFadeType.Out;
	}
	
	public void Hide()
	{
		HideFadeSprite();
		
		if(loadingWidget != null)
		{
			loadingWidget.gameObject.SetActive(false); 
		}
	}
	
	void ShowLoading()
	{
		if(loadingWidget != null)
		{
			loadingWidget.gameObject.SetActive(true);
			loadingWidget.StartLoading();
		}
	}
	
	EFadeType CurrentFadeType	//Property
	{
		get
		{
			return this.currentFadeType;
		}
		set
		{
			this.currentFadeType = value;
		}
	}
	
	public int GetPanelDepth()
	{
		// int.MinValue marks the depth as not yet read; with no UIPanel it stays so, and the
		// lookup repeats on each call.
		if(panelDepth == int.MinValue)
		{
			UIPanel panel = this.gameObject.GetComponent<UIPanel>();
			if(panel != null)
			{
				panelDepth = panel.depth;
			}
		}
		
		return this.panelDepth;
	}

}
