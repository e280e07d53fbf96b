using System;
using UnityEngine;

public class TvNoise : MonoBehaviour
{
	// Public variables
	public UITexture texture;	// Texture to modify
	public float manualTime = 1.0f; // The noise time interval (seconds) to use when manual update checkbox is checked.
	public float frequency = 24.0f; // How frequently the texture is changed (divide by 1/60 if you need to update every frame)
	public float offsetX = 0.1f;	// Scroll offset 
	public float offsetY = 0.1f;	

	// Privates
	private Rect uvRect;          // uvRect to modify from the texture
	private Rect uvOrigRect;      // Original uv-rect
	private float timer;				// Time tracking

	
	 
	void Start() {
		uvOrigRect = texture.uvRect;
		uvRect = new Rect();
		uvRect.width = uvOrigRect.width;
		uvRect.height = uvOrigRect.height;
	}
	
	
	
	void Update()
	{	
		// timer starts at 0, so the first Update already shifts the texture.
		timer -= Time.deltaTime;
		
		if (timer <= 0)
		{
			// With the defaults, 1 / 24 gives a new offset about every 0.042 s.
			timer = manualTime / frequency; // Wait...

			// Float Range includes both ends, so x moves by 0 to offsetX from the original.
			uvRect.x = uvOrigRect.x + UnityEngine.Random.Range(0, offsetX);
			uvRect.y = uvOrigRect.y + UnityEngine.Random.Range(0, offsetY);

			texture.uvRect = uvRect;
		}
	}
}
