/*
 * Every maxLifeTime seconds, rebuilds a jagged line of noSegments vertices across the controller's
 * start and end markers. x moves in even steps with jitter, and y is random within the band
 * between the start height and the height marker.
 */
using UnityEngine;



public class LightningSpark : MonoBehaviour {
	
	private LineRenderer lineRenderer;
	private float lifeTime;
	
	public int noSegments = 12;
	private Color color = Color.white;
	public float posRange = 0.5f;
	private float maxLifeTime = 0.05f;
	private Vector3[] points;
	private LightningController lightningController;
	float dist;
	Vector3 start,  end,  vHeight;
	
	// Use this for initialization
	void Start () 
	{
		lineRenderer = GetComponent<LineRenderer>();
		lightningController = GetComponentInParent<LightningController>();
		// The vertex count must match the noSegments indices set in CalculatePoints.
		lineRenderer.SetVertexCount(noSegments);
		points = new Vector3[noSegments];
		for (int i = 0; i < noSegments; i++)
			points[i] = Vector3.zero;
	}
	
	// Update is called once per frame
	void Update () 
	{	
		lifeTime += Time.deltaTime;
		
		if(lifeTime >= maxLifeTime)
		{
			lifeTime = 0;
			CalculatePoints();
		}
	}
	
	void CalculatePoints()
	{
		start = lightningController.limits[0].localPosition;
		end = lightningController.limits[1].localPosition;
		vHeight = lightningController.limits[2].localPosition;
		
		Vector3 temp = end - start;
		
		// Step per segment, e.g. a 6-unit span with 12 segments gives 0.5.
		dist = temp.magnitude/noSegments;
		
		
		
		// A negative step makes x advance leftward when the end lies left of the start.
		if(start.x > end.x)
			dist *= -1;
		
		// Half the vertical gap: start y 0 and height y 2 give posRange 1.
		posRange = (vHeight.y - start.y)*0.5f;
		
		
		float xNew = 0;
		Vector3 pos = points[0];
		// yTemp holds the start x and xTemp the band centre y, 1 in the example, so y falls in 0
		// to 2.
		float yTemp = start.x;
		float xTemp = start.y + posRange;
		pos.x = yTemp;
		pos.y = xTemp + Random.Range(-posRange, posRange);
		lineRenderer.SetPosition (0, pos);
		
		float distRand = dist * 0.5f;
		// Interior vertices move by up to half a step on x either way.
		for(int i = 1; i < noSegments-1; i ++)
		{
			xNew = yTemp + dist * i + Random.Range(-distRand, distRand);
			pos = points[i];
			pos.x = xNew;
			pos.y = xTemp + Random.Range(-posRange, posRange);
			
			lineRenderer.SetPosition(i, pos);
		}
		
		// The last vertex is pinned exactly to end.x.
		pos.x = end.x;
		pos.y = xTemp + Random.Range(-posRange, posRange);
		lineRenderer.SetPosition (noSegments-1, pos);
	}
}
