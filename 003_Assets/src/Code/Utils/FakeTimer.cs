/*
 * A timer advanced by hand: the caller feeds elapsed time through Update, and GetDelta returns
 * progress clamped to 1.
 */
using UnityEngine;

/// <summary>
///   Gestiona temporitzadors.
/// </summary>
public class FakeTimer{
	public float time;
	public float totalTime;

	public FakeTimer()
	{
		time = 0;
		totalTime = 0;
	}
		
	public void Update(float delta)
	{
		time += delta;
	}
		
	public float GetDelta()
	{
		if (totalTime != 0)
		{
			// For example, with time 0.5 and totalTime 2 the result is 0.25.
			return Mathf.Min(time/totalTime, 1f);
		}
		return 0f;
	}
		
	public bool HasFinished()
	{
		// With totalTime zero, after construction or Reset, this reports finished at once.
		return time >= totalTime;
	}
		
	public void Reset()
	{
		time = 0;
		totalTime = 0;
	}

	public void Start(float t)
	{
		time = 0;
		totalTime = t;
	}
}
