/*
 * Animates one currency coin in three phases driven from Update: after a start delay it bursts
 * from origin to a random nearby point while fading in and growing, then idles in Waiting until
 * ParticlesGoHud is called, then flies to dest while fading out and finally deactivates itself
 * with arrived set. Play must run first, since it fetches the sprite and picks the random burst
 * point, duration and scale; the controller polls state and arrived and reads amount.
 */
using UnityEngine;

public class CurrencyParticle : MonoBehaviour
{	
	
	public enum State
	{
		Init,
		Explosion,
		Waiting,
		GoingHud
	}
	
	
	private const float MAX_RADIUS = 30f;
	private const float MIN_RADIUS = 10f;
	
	private const float MAX_SCALE = 1f;
	public const float MIN_SCALE = 0.3f;
	
	private const float HALF_PI = Mathf.PI * 0.5f;
	
	[HideInInspector] public State state;
	private Vector3 origin;
	private Vector3 dest;
	private Vector3 firstDest = Vector3.zero;
	private float delay;
	private float timeToArrive;
	private float time;
	private float maxScale;
	[HideInInspector] public bool arrived;
	[HideInInspector] public int amount;
	private UI2DSprite spriteRenderer;


	public void Play(Vector3 _origin, Vector3 _dest, int _amount, float _delay)
	{
		spriteRenderer = GetComponent<UI2DSprite>();
		
		origin = _origin;
		dest = _dest;
		amount = _amount;
		delay = _delay;
		
		// Integer Random.Range excludes its upper bound, so the burst radius is 80 to 232 and the
		// angle is a whole degree from 1 to 359.
		float randomRadio = UnityEngine.Random.Range(10, 30) * 8f;
		float angle = Mathf.PI / 180f * UnityEngine.Random.Range(1, 360);
		float cos = Mathf.Cos(angle);
		float sin = Mathf.Sin(angle);
		
		float newX = cos * randomRadio;
		float newY = sin * randomRadio;
		
		firstDest = origin + new Vector3(newX, newY, 0);
		
		// Gives 0.5, 0.6 or 0.7 seconds, used for both the burst and the later flight to the HUD.
		timeToArrive = UnityEngine.Random.Range(5, 8) * 0.1f;
		
		// Bigger bursts end bigger: a radius of 160 gives a peak scale of about 0.67.
		maxScale = randomRadio * MAX_SCALE / 240f;
		
		state = State.Init;
		SetAlpha(0);
	}

	private void OnDestroy()
	{
		if(spriteRenderer != null)
		{
			spriteRenderer.sprite2D = null;
		}
	}
	
	private void SetAlpha(float value)
	{
		if (spriteRenderer != null)
		{
			Color color = spriteRenderer.color;
			color.a = value;
			spriteRenderer.color = color;
		}
	}
	
	
	private void Update()
	{
		if(arrived)
		{
			return;
		}
		
		switch(state)
		{
		case State.Init:
			delay -= Time.deltaTime;
			if(delay <= 0)
			{
				delay = 0;
				state = State.Explosion;
			}
			break;
			
		case State.Explosion:
			// Sine over the elapsed fraction eases alpha from 0 to 1 as the coin leaves origin.
			float alpha = Mathf.Lerp(0, 1, Mathf.Sin(time / timeToArrive * HALF_PI));
			SetAlpha(alpha);
			
			UpdateMovement(true);
			
			if(time >= timeToArrive)
			{
				state = State.Waiting;
			}
			break;
			
		case State.GoingHud:
			float alpha2 = Mathf.Lerp(0, 1, Mathf.Cos(time / timeToArrive * HALF_PI));
			SetAlpha(alpha2);
			
			UpdateMovement(false);
			
			if(time >= timeToArrive)
			{
				arrived = true;
				gameObject.SetActive(false);
			}
			break;
		}
		
	}
	
	
	private void UpdateMovement(bool outFromOrigin)
	{
		Vector3 pos = Vector3.zero;
		
		Vector3 d;
		Vector3 o;
		float sin;
		if(outFromOrigin)
		{
			sin = Mathf.Sin(time / timeToArrive * HALF_PI);
			d = firstDest;
			o = origin;
			
			//scale
			Vector3 scale = transform.localScale;
			float newScaleValue = Mathf.Lerp(MIN_SCALE, maxScale, sin);
			scale.x = newScaleValue;
			scale.y = newScaleValue;

			transform.localScale = scale;
		}
		else
		{
			// Cosine runs from 1 to 0, so lerping from dest toward origin starts at the position
			// saved by ParticlesGoHud and ends at dest.
			sin = Mathf.Cos(time / timeToArrive * HALF_PI);
			d = origin;
			o = dest;
		}
		
		pos.x = Mathf.Lerp(o.x, d.x, sin);
		pos.y = Mathf.Lerp(o.y, d.y, sin);
		
		
		transform.localPosition = pos;
		
		time += Time.deltaTime;
	}
	
	public void ParticlesGoHud()
	{
		origin = transform.localPosition;
		time = 0;
		state = State.GoingHud;
	}
}
