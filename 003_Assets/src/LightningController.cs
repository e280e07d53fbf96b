/*
 * Aligns the markers in limits, then clones lightnigGO LightningsCount times as children on the
 * Darkener layer and destroys the template.
 */
using UnityEngine;

public class LightningController : MonoBehaviour {
	public int LightningsCount = 3;

	public Transform[] limits;//0-start, 1-end, 2-height
	public GameObject lightnigGO;


	// Use this for initialization
	void Start () 
	{
		// Moves the end marker to the start marker's height.
		Vector3 temp =  limits[1].localPosition;
		temp.y = limits[0].localPosition.y;
		limits[1].localPosition = temp;
		temp = limits[1].localPosition - limits[0].localPosition;
		
		// Half the start-to-end distance: start x 0 and end x 4 put the height marker at x 2,
		// keeping its own y.
		float tempCoord = temp.magnitude * 0.5f;
		temp = limits[0].localPosition;
		if(limits[0].localPosition.x < limits[1].localPosition.x)
		{
			temp.x += tempCoord;
		}
		else
		{
			temp.x -= tempCoord;
		}
		temp.y = limits[2].localPosition.y;
		limits[2].localPosition = temp;
		
		if(lightnigGO != null)
		{
			for(int i = 0; i < LightningsCount; i ++)
			{
				GameObject tempLightnig = (GameObject) GameObject.Instantiate(lightnigGO);
				tempLightnig.transform.parent = transform;
				tempLightnig.transform.localPosition = Vector3.zero;
				tempLightnig.transform.localScale = Vector3.one;
				tempLightnig.layer = LayerMask.NameToLayer("Darkener");
				
			}
			
		}
		// Runs even when lightnigGO is null.
		Destroy(lightnigGO);
		
	}
}
