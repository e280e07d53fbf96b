/*
 * Stretches a line widget to cover its background widget, then keeps its Animator off until a
 * random wait of 0 to 9 whole seconds has passed, so buttons don't start their line animations in
 * sync.
 */
using UnityEngine;

public class ButtonLineAnimation : MonoBehaviour 
{
	
	private const string LINE_DIAGONAL_ANIMATION = "linemovement2";
	private const string LINE_RECTANGLE_ANIMATION = "lineMovementRectangle";

	public UIWidget bkg;
	private UIWidget widget;
	private Animator animator;
	private float timeToPlay;
	private float timer;
	
	private void Start () 
	{
		timeToPlay = Random.Range(0, 10);
		timer = 0f;
		widget = GetComponent<UIWidget>();
		float scaleX = 1f;
		float scaleY = 1f;
		if(bkg != null)
		{
			// Example: a 200x50 background over a 100x50 line gives scale (2, 1).
			scaleX = (float)bkg.width/(float)widget.width;
			scaleY = (float)bkg.height/(float)widget.height;
		}
		
		transform.localScale = new Vector3(scaleX, scaleY, 1f);
		
		animator = GetComponent<Animator>();
		if(animator != null)
		{
			animator.enabled = false;
		}
	}
	
	
	
	private void Update () 
	{
		if(animator != null && !animator.enabled)
		{
			timer += Time.deltaTime;
			if(timer >= timeToPlay)
			{
				animator.enabled = true;
			}
		}
	}
}
