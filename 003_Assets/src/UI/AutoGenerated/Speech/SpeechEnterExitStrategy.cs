/*
 * Drives the slide-in and slide-out of a SpeechView through a TweenPosition on the same object, or
 * snaps the view into place in Static mode. Enter and Exit raise isPlayingAnimation, and
 * SpeechView's coroutines poll IsPlayingAnimation each frame until it drops. The flag is cleared
 * either at once (Static mode, or no tween on exit) or by OnAnimationOver when the tween's
 * onFinished fires.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class SpeechEnterExitStrategy : MonoBehaviour
{
	public enum EAppearType
	{
		FromLeft,
		Static,
	}
	
	public EAppearType appearType;
	
	protected bool isPlayingAnimation;
	
	public SpeechEnterExitStrategy ()
	{
		Clear();
	}
	
	public void Clear()
	{
		isPlayingAnimation = false;
	}
	
	public void Enter(SpeechView _view)
	{
		isPlayingAnimation = true;
		ExtendedEnter(_view);
	}
	
	protected virtual void ExtendedEnter(SpeechView _view)
	{
		// Get tween
		TweenPosition tween = GetComponent<TweenPosition>();
		
		// Static mode skips the tween and clears the flag right away, so the caller's wait loop
		// ends on its first check.
		if (appearType == EAppearType.Static)
		{
			_view.transform.localPosition = _view.GetToPosition();
			if (tween != null)
			{
				tween.enabled = false;
			}
			isPlayingAnimation = false;
		}
		else
		{
			// Set from-to position
			tween.from = _view.GetFromPosition();
			tween.to = _view.GetToPosition();
			EventDelegate.Add(tween.onFinished, OnAnimationOver);
		}
		
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.SpeechAppears);
	}
	
	public void Exit(SpeechView _view)
	{
		isPlayingAnimation = true;
		ExtendedExit(_view); 
	}
	
	protected virtual void ExtendedExit(SpeechView _view)
	{
		if (NeedsToCheckTween())
		{
			// Animate
			TweenPosition tween = GetComponent<TweenPosition>();
			tween.PlayReverse();
			EventDelegate.Add(tween.onFinished, OnAnimationOver);
		}
		else
		{
			isPlayingAnimation = false;
		}
	}
	
	protected void OnAnimationOver()
	{
		isPlayingAnimation = false;
		ExtendedOnAnimationOver();
	}
	
	protected virtual void ExtendedOnAnimationOver()
	{
		// Unhooks the handler once it has fired, so it stays registered only while an animation
		// runs.
		if (NeedsToCheckTween())
		{
			TweenPosition tween = GetComponent<TweenPosition>();
			EventDelegate.Remove(tween.onFinished, OnAnimationOver);
		}
	}
	
	public bool IsPlayingAnimation()
	{
		return isPlayingAnimation;
	}
	
	private bool NeedsToCheckTween()
	{
		bool returnValue = appearType != EAppearType.Static;
		
		if (returnValue)
		{
			returnValue = GetComponent<TweenPosition>() != null;
		}
		
		return returnValue;		
	}
}
