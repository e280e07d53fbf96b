/*
 * Blinks every UIWidget on this GameObject: all are enabled for timeOn seconds, then disabled for
 * timeOff seconds, repeating. The defaults give 1 s on and 0.25 s off.
 */
using UnityEngine;

public class Flicker : MonoBehaviour {

	public float timeOn = 1f;
	public float timeOff = 0.25f;
	private bool state = true;
	private float currentTime = 0;
	private UIWidget[] widgets;	
		
	void Start () {
		widgets = GetComponents<UIWidget>();
		ChangeState(true);
	}

	void Update () 
	{
		currentTime -= Time.deltaTime;
		// Overshoot below zero is dropped when the next phase reloads its full duration.
		if(currentTime <= 0)
		{
			ChangeState(!state);
		}
	}
	
	void ChangeState( bool newState )
	{
		state = newState;
		if(state == true) currentTime = timeOn;
		else currentTime = timeOff;
		
		SwitchWidgets(state);
	}
	
	void SwitchWidgets( bool value )
	{
		for(int i=0; i<widgets.Length; ++i)
		{
			widgets[i].enabled = value;;
		}
	}
}
