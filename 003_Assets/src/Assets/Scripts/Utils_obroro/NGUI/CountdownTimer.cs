/*
 * Counts a value down once per frame and shows it, formatted, in an NGUI label. The label is
 * rewritten only when the rounded seconds, minutes or hours change. With no label assigned, the
 * timer does not move.
 */
using UnityEngine;

public class CountdownTimer : MonoBehaviour 
{
	private double timer = -1.0;
	
	public double Timer
	{
		get { return timer; }
		
		set 
		{
			// Si el ciclo ha cambiado de minuto, actualizamos el texto
			int seconds = (int) (Timer + 0.5);
			int hours = (int) (seconds / 3600);
			seconds -= hours * 60 * 60;
			
			int minutes = (int) (seconds / 60);
			
			if (value < 0.0) value = 0.0;
			timer = value;
			
			if (timerLabel != null)
			{
				int secondsNew = (int) (Timer + 0.5);
				int hoursNew = (int) (secondsNew / 3600);
				secondsNew -= hoursNew * 60 * 60;
				
				int minutesNew = (int) (secondsNew / 60);
				
				if((seconds != secondsNew) || (minutes != minutesNew) || (hours != hoursNew))
				{
					timerLabel.SetText(MyUtils.formatTime((float)Timer, 3, false), true);
				}
			}
		}
	}

	public UILabel timerLabel;

	// Update is called once per frame
	private void Update ()
	{
		if (timerLabel != null) Timer -= Time.deltaTime;
	}
}
