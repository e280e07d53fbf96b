/*
 * Animates a cross drawn by two sprites. Once Play is called, stick1 fills over CROSS_TIME seconds
 * and stick2 fills over the next CROSS_TIME. Both then fade their alpha from 1 to 0.2 over 2
 * seconds, and playback stops.
 */
using UnityEngine;

public class CrossAnim : MonoBehaviour 
{
	private const float CROSS_TIME = 0.2f;
	
	#region Attributes
	public UISprite stick1;
	public UISprite stick2;
	#endregion
	
	enum EState {Cross, FadeOut}
	private float timer;
	private bool isPlaying;
	
	private EState state;
	
	#region Unity interface
	void Awake()
	{
		if(stick1!=null)
			stick1.fillAmount = 0;
		if(stick2!=null)
			stick2.fillAmount = 0;
		timer = 0;
	}
	
	void Update()
	{
		if(isPlaying)
		{			
			float t = 0;
			
			if(state == EState.Cross)
			{
				if(stick1!=null)
				{
					t = Mathf.Clamp( timer/CROSS_TIME, 0,1);
					stick1.fillAmount = Mathf.Lerp(0,1,t);
				}
				
				if(stick2!=null && timer >= CROSS_TIME)
				{
					// stick2 starts only when stick1's slot ends; at timer 0.3 s, t is (0.3 - 0.2)
					// / 0.2 = 0.5, so it is half filled.
					t = Mathf.Clamp( (timer - CROSS_TIME)/CROSS_TIME, 0,1);
					stick2.fillAmount = Mathf.Lerp(0,1,t);
				}
				
				if(timer > CROSS_TIME + CROSS_TIME)
				{
					timer = 0;
					state = EState.FadeOut;
				}
			}
			else if(state == EState.FadeOut)
			{
				t = Mathf.Clamp( timer/2,0,1);
				float a = Mathf.Lerp(1.0f, CROSS_TIME,t);
				
				stick1.alpha = a;
				stick2.alpha = a;
			
				if(timer >= 2)
				{	//ENDANIM
					isPlaying = false;
				}					
			}
			
			timer += Time.deltaTime;
		}
	}
	#endregion
	
	#region Public methods
	public void Play()
	{
		isPlaying = true;
	}
	#endregion	
}
