/*
 * Animates a jittering line between startPosition and endPosition. Every vibrato seconds it
 * rebuilds the LineRenderer with one vertex per step of length and random sideways offsets on the
 * inner vertices. Meanwhile, the alpha fades each frame and occasionally flashes back to a random
 * level.
 */
using UnityEngine;


public class Lightning : MonoBehaviour {
	public UnityEngine.LineRenderer line;
	public float currentTime;
	public float step = 0.5f;
	public float amplitude = 0.5f;
	public float startW = 0.1f;
	public float endW = 0.1f;
	private float vibrato = 0.05f;
	public Vector3 startPosition;
	public Vector3 endPosition;
	public float currentAlpha = 0.0f;
	// Use this for initialization
	void Start () {
		currentAlpha = 1.0f;
	}
	
	// Update is called once per frame
	void Update () {
		currentTime-=Time.deltaTime;
		if(currentTime<=0){
			Vector3 dif = endPosition - startPosition;
			// Vertex count is the length divided by step, truncated: a length of 5 with step 0.5
			// gives 10 vertices, and the first and last are pinned to the endpoints.
			int count = (int)(dif.magnitude/step);
			this.line.SetVertexCount(count);
			this.line.SetWidth(startW,endW);
			
			this.line.SetPosition(0,startPosition);
			Vector3 interDif = dif.normalized*step;
			// Crossing with Vector3.forward gives a direction perpendicular to the line within the
			// XY plane, so the jitter stays in that plane.
			Vector3 perpen = Vector3.Cross(interDif,Vector3.forward);
			perpen.Normalize();
			for(int i=1;i<count-1;++i){
				Vector3 randomVect = new Vector3(perpen.x*UnityEngine.Random.Range(-amplitude,amplitude),perpen.y*UnityEngine.Random.Range(-amplitude,amplitude),perpen.z*UnityEngine.Random.Range(-amplitude,amplitude));
				this.line.SetPosition(i,startPosition+interDif*i+randomVect);
			}
			line.SetPosition(count-1,endPosition);
			// Adding vibrato rather than assigning it carries any overshoot into the next
			// interval.
			currentTime+=vibrato;
		}
		// Once nearly faded, each frame has about a 5% chance to jump back to a random alpha,
		// which produces the flicker.
		if(currentAlpha<=0.1f && UnityEngine.Random.Range(0.0f,1.0f)>0.95f){
			currentAlpha = UnityEngine.Random.Range(0.0f,1.0f);
		}
		currentAlpha-=Time.deltaTime;
		Color currentColor = Color.white;
		currentColor.a = currentAlpha;
		line.SetColors(currentColor,currentColor);
	}
}
