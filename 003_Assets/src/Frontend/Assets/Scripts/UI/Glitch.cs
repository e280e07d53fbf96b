/*
 * Adds a flickering glitch effect to a UILabel. Start makes labelsCount disabled copies of it as
 * children, drawn one depth below, and Update keeps their text in step with the original. A timer
 * alternates between a waiting phase and a glitching phase. Each change of phase picks a new
 * random length; when glitching, it shows a random number of copies with random color and offset.
 */
using UnityEngine;
using System.Collections.Generic;

public class Glitch : MonoBehaviour {

	enum EGlitchStates {Waiting, Glitching}
	
	List<UILabel> objectsList = new List<UILabel>();
	
	float glitchInterval = 0.5f;
	
	public float maxTimeInterval = 0.2f;
	public float minTimeInverval = 0.05f;
	public int labelsCount = 3;
	
	float glitchIntervalTimer = 0;
	
	EGlitchStates glitchState = EGlitchStates.Waiting;
	
	public Vector2 glitchPositionOffset = new Vector2(5, 5);
	
	UILabel currentLabel = null;
	
	string currentText = null;
	// Use this for initialization
	void Start () 
	{
		currentLabel = this.GetComponent<UILabel>();
		
		for(int i=0; i<labelsCount; ++i)
		{
			GameObject go = new GameObject();
			UILabel label = go.AddComponent<UILabel>();
			MyUtils.CopyComponent(currentLabel, label);
			label.transform.parent = this.transform;
			label.transform.localScale = Vector3.one;
			label.enabled = false;
			// Copies drop any outline or shadow effect, and the lower depth draws them behind the
			// main label.
			label.effectStyle = UILabel.Effect.None;
			label.depth = currentLabel.depth-1;
			objectsList.Add(label);
		}
		currentText = currentLabel.text;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Copies are refreshed only when the main label's text changes, including after it is
		// localized.
		if(currentText != currentLabel.text)
		{
			currentText = currentLabel.text;
			//Now copy the text, since the main label it's already localized
			foreach(UILabel label in objectsList)
			{
				label.text = currentText;	//Copy the text
				label.width = currentLabel.width;	//Copy cut
			}
		}
		
		//New glitch logic
		glitchIntervalTimer += Time.deltaTime;
		switch(glitchState)
		{
		case EGlitchStates.Waiting:
			if(glitchIntervalTimer >= this.glitchInterval)
			{
				//Time is up, now we're glitching!
				ChangeState(EGlitchStates.Glitching);
			}
			break;
		case EGlitchStates.Glitching:
			if(glitchIntervalTimer >= this.glitchInterval)
			{
				//Time is up, now we're waiting!
				ChangeState(EGlitchStates.Waiting);
			}
			break;
		}
	}
	
	void ChangeState( EGlitchStates newState )
	{
		this.glitchState = newState;
		this.glitchIntervalTimer = 0;
		
		switch(glitchState)
		{
		case EGlitchStates.Waiting:
			//turn off
			foreach(UILabel label in objectsList)
			{
				label.enabled = false;
			}
			// Waiting lasts a random time between minTimeInverval and maxTimeInterval, by default
			// 0.05 to 0.2 s; the very first wait uses the initial 0.5 s.
			this.glitchInterval = Random.Range(this.minTimeInverval, this.maxTimeInterval);
			break;
		case EGlitchStates.Glitching:
			// Integer Random.Range excludes its upper bound, so labelsCount 3 yields 1, 2 or 3
			// copies. Glitching only follows Waiting, which disabled them all, so unused copies
			// stay off.
			int number = Random.Range(1, labelsCount+1);
			Vector3 position = new Vector3();
			this.glitchInterval = Random.Range(0.1f, 0.5f);
			for(int i=0; i<number; ++i)
			{
				UILabel label = objectsList[i];
				label.enabled = true;
				
				Color c = new Color();
				c.r = Random.Range(0.0f, 1.0f);
				c.g = Random.Range(0.0f, 1.0f);
				c.b = Random.Range(0.0f, 1.0f);
				c.a = Random.Range(0.1f, 0.9f);
				label.color = c;

				// Each shown copy sits at a random offset within plus or minus
				// glitchPositionOffset, with z left at 0.
				position.x = Random.Range(-this.glitchPositionOffset.x, this.glitchPositionOffset.x);
				position.y = Random.Range(-this.glitchPositionOffset.y, this.glitchPositionOffset.y);				
				label.transform.localPosition = position;
			}
			
			break;
		}
	}
}
