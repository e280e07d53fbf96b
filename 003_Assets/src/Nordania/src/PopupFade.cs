/*
 * A popup with no back curtain that fades its texture from transparent to opaque when opened, then
 * calls the optional onOpenedFade handler and closes with no animation.
 */
using UnityEngine;


//Fades the current popup context in.
public class PopupFade : Popup
{
	public UITexture fade;
	
	public OnOpened onOpenedFade;
	

	public delegate void OnOpened(Popup _popup);
	
	protected override void Awake()
	{
		base.Awake();

		usesBackCurtain = false;
		
		root.transform.localScale = Vector3.one;
	}
	


	protected override void Start()
	{
		// Saves the current touch state, then turns the scene touch controller on while the fade
		// is shown.
		touchControllerEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
		UISceneController.Instance.SetSceneTouchControllerIsEnabled (true);
	}
	
	public override void Open()
	{
		// Asks the base popup to run PlayOpenAnimation.
		executeOpenAnimation = true;
			
		enabled = true;	
	}

	protected override UITweener PlayOpenAnimation()
	{
		TweenAlpha tween = TweenAlpha.Begin(fade.gameObject, DEFAULT_ANIM_DURATION, 1f);
		tween.from = 0.0f;

		tween.SetOnFinished (OnFadeDone);

		return tween;
	}
	

	protected override void PlayCloseAnimation()
	{
		OnCloseAnimationDone();
	}
	
	private void OnFadeDone()
	{
		if(onOpenedFade != null)
		{
			// Runs the caller's handler before the base open completion.
			onOpenedFade(this);
		}
		OnOpenAnimationDone();
	}
	
	public void SetColor(UnityEngine.Color _color)
	{
		fade.color = _color;
	}
}
