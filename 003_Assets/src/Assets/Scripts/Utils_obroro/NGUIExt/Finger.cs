/*
 * Shows a pointer graphic and swaps in an arrow texture when touch input is off. Show toggles an
 * optional clickable effect and restarts its tweens each time it is turned on.
 */
using UnityEngine;

public class Finger : MonoBehaviour 
{
	public UnityEngine.GameObject clickableEffectRoot;

	private UITweener[] tweens;

	public UITexture fingerTexture;

	private void Awake()
	{
		if (!InstanceManager.Config.IsInputTouchEnabled())
		{
			MyUtils.LoadTexture("Textures/UI/arrow", fingerTexture);
		}
	}

	public void Show(bool _useClickableEffect)
	{
		if (clickableEffectRoot != null)
		{
			// Tweeners are gathered only once, so ones added under the root later are not picked
			// up.
			if (tweens == null) tweens = clickableEffectRoot.GetComponentsInChildren<UITweener>();

			if (_useClickableEffect && tweens != null)
			{
				int count = tweens.Length;
				for (int i = 0; i < count; i++)
				{
					tweens[i].ResetToBeginning();
				}
			}
			
			NGUITools.SetActiveSelf(clickableEffectRoot, _useClickableEffect);
		}
	}
}
