/*
 * Each frame, rolls gir1 and gir2 about Z to match the heading from target1 to target2 plus
 * camera1_lookAt's yaw, and shows the line only outside interior view when the targets are far
 * apart.
 */
using UnityEngine;

public class SplitScript : MonoBehaviour {

	public Transform target1;
	public Transform target2;
	public Transform gir1;
	public Transform gir2;

	public LineRenderer line;

	public float splitDistance = 3f;
	
	public Transform camera1_lookAt;
	public Transform camera2_lookAt;

	bool isInterior = false;


	void Awake(){
		isInterior = false;
	}	

	void OnDestroy () {}
	
	private void onChangeView(bool interior){
		isInterior = interior;
	}
	
	
	// Update is called once per frame
	void Update() {
		Vector3 direction = target2.position-target1.position;
		
		// Atan2(z, x) measures from the X axis, so a direction of (0,0,1) gives 90 degrees.
		float ang = Mathf.Atan2(direction.z,direction.x)*Mathf.Rad2Deg;
		ang += camera1_lookAt.eulerAngles.y;
		
		
		Vector3 aux=gir1.rotation.eulerAngles;
		aux.z=ang;
		gir1.rotation = Quaternion.Euler(aux);
		aux=gir2.rotation.eulerAngles;
		aux.z=ang;		
		gir2.rotation = Quaternion.Euler(aux);
		
		
		
		if (line)
		    if(isInterior==false){

                float dist = direction.magnitude / 2;
                // Half the distance is compared, so with splitDistance 3 the targets must be more
                // than 6 units apart.
                line.enabled = dist > splitDistance;

                float lWidth = dist / 2000f;
                line.SetWidth(lWidth, lWidth);
		  }else{
            line.enabled = false;
		}
				
		
	}
}
