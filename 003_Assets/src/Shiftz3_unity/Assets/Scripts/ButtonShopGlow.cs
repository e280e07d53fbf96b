/*
 * Plays a repeating glow on a sprite. Once timeToGlow seconds pass while enabled, it shows the
 * sprite, fades it from opaque to transparent, scales it from startScale to endScale, then hides
 * it and restarts the count. Start builds both tweens once, relative to the sprite's own scale.
 * Update drives the timer, and the scale tween's finish callback resets the cycle.
 */
using UnityEngine;

public class ButtonShopGlow : MonoBehaviour {
  public float timeToGlow = 5f;
  public float tweenDuration = 1f;
  public GameObject originalSprite;
  public Vector3 startScale;
  public Vector3 endScale;
  /// <summary>
  /// Setting this also shows or hides the sprite at once; while false, the timer stops advancing,
  /// but a glow already playing still finishes.
  /// </summary>
  public bool Enable {
    get { return isEffectEnabled; }
    set {
      isEffectEnabled = value;
      originalSprite.gameObject.SetActive(value);
    }
  }

  private float timer = 0;
  private bool initialized = false;
  private TweenAlpha tweenAlpha;
  private TweenScale tweenScale;
  private bool tweenPlaying = false;

  private bool isEffectEnabled = true;

	// Use this for initialization
	void Start () {
		if(originalSprite!=null) {
      tweenAlpha = TweenAlpha.Begin(originalSprite, tweenDuration, 0);
      tweenAlpha.from = 1f;
      Vector3 oScale = originalSprite.transform.localScale;
      // Scales are multiplied per axis by the sprite's current scale, with z forced to 0; e.g.
      // endScale (1.5,1.5) on a sprite at (2,2) tweens to (3,3).
      Vector3 aux = new Vector3(endScale.x * oScale.x, endScale.y * oScale.y, 0);
      tweenScale = TweenScale.Begin(originalSprite, tweenDuration, aux);
      tweenScale.from = new Vector3(startScale.x * oScale.x, startScale.y * oScale.y, 0);
      // Only the scale tween reports completion, so ending the cycle relies on both tweens sharing
      // tweenDuration.
      tweenScale.AddOnFinished(new EventDelegate.Callback(OnFinishTween));
      originalSprite.SetActive(false);
      initialized = true;
    }
	}
	
	// Update is called once per frame
	void Update () {
		if(initialized)
    {
      if(!tweenPlaying && isEffectEnabled)
      {
        timer += Time.deltaTime;
        if(timer > timeToGlow)
        {
          originalSprite.SetActive(true);
          tweenAlpha.ResetToBeginning();
          tweenScale.ResetToBeginning();
          tweenScale.PlayForward();
          tweenAlpha.PlayForward();
          tweenPlaying = true;
        }
      }
    }
	}
  
  void OnFinishTween()
  {
    originalSprite.SetActive(false);
    timer = 0;
    tweenPlaying = false;
  }
}
