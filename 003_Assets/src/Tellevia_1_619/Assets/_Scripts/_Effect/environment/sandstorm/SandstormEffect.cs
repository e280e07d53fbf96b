/*
 * Fades a scrolling texture in on a hazard START event and out on hazard END, or on EndFight while
 * active. Update shifts the UV rect sideways at movementSpeed per second and takes its vertical
 * offset from Perlin noise, so the texture drifts and wobbles. The texture is disabled only after
 * a fade-out ends and only if no new start arrived meanwhile.
 */
using UnityEngine;

public class SandstormEffect : MonoBehaviour, EventListener
{
	public UITexture texture;

	private bool isActive;

	public float maxAlpha = 0.5f;
	public float maxYMovement = 0.2f;

	public float movementSpeed = 1f;

	void Start()
	{
		EventManager.Instance.AddEventListener (EventManager.EventName.HazardEvent, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);
		// Starts hidden and fully transparent until a START command.
		texture.enabled = false;
		texture.alpha = 0f;
	}

	void OnDestroy()
	{
		if (EventManager.Instance != null) {
			EventManager.Instance.RemoveEventListener (EventManager.EventName.HazardEvent, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
		}
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type) {
			case EventManager.EventName.HazardEvent:
				HazardEvent restart = ev as HazardEvent;
				switch (restart.command) {
					case SceneManager.HazardCommand.START:
						StartEffect ();
						break;
					case SceneManager.HazardCommand.END:
						EndEffect();
						break;
					case SceneManager.HazardCommand.ACTIVITY:
						break;
				}
				break;
			case EventManager.EventName.EndFight:
				// Skips a fade-out when no storm is running.
				if(isActive)
					EndEffect();
				break;

		}
	}

	void Update()
	{
		// Runs even while the texture is hidden.
		Rect r = texture.uvRect;
		r.x += Time.deltaTime * movementSpeed;
		// Noise of roughly 0 to 1 times the default 0.2 keeps the offset near 0 to 0.2.
		float y = Mathf.PerlinNoise (Time.time, 0f)*maxYMovement;
		r.y = y;
		texture.uvRect = r;
	}

	public void StartEffect()
	{
		isActive = true;
		texture.enabled = true;
		// Fades to maxAlpha over one second.
		TweenAlpha.Begin (texture.gameObject, 1f, maxAlpha);
	}

	public void EndEffect()
	{
		isActive = false;
		TweenAlpha tween = TweenAlpha.Begin(texture.gameObject, 1f, 0f);
		tween.SetOnFinished(OnFadeOutFinished);
	}

	void OnFadeOutFinished()
	{
		// If StartEffect ran during the fade-out, isActive is true again and the texture stays
		// enabled.
		if(!isActive)
			texture.enabled = false;
	}
}
