using UnityEngine;

[ExecuteInEditMode]
public class OneTimeBlur : MonoBehaviour {
	
	RenderTexture				finalTexture;
	bool disableCamera;

	public Shader greyScaleShader;
	public Texture textureRamp;
	public float rampOffset;

	Material greyScaleMaterial;

	public Shader edgeShader;
	Material edgeDetectMaterial;
	
	public float edgeExp = 0.38f;
	public float sampleDist = 1.24f;
	public float edgesOnly = 0.268f;
	public Color edgesOnlyBgColor = Color.white;
	private	float lumThreshhold = 0.2f;

    public OneTimeBlur()
    {
    }
	/**
	 * 
	 * 	We don't want to copy the entferned texture in the blur script
	 * 
	 */
	public void CopyFrom(OneTimeBlur _from)
	{
		// Values copied after Start do not reach the materials outside the editor until
		// SetParameters runs again.
		this.greyScaleShader = 	_from.greyScaleShader;
		this.textureRamp = 		_from.textureRamp;
		this.rampOffset =		_from.rampOffset;
		this.edgeExp = 			_from.edgeExp;
		this.sampleDist = 		_from.sampleDist;
		this.edgesOnly = 		_from.edgesOnly;
		this.edgesOnlyBgColor =	_from.edgesOnlyBgColor;
		this.edgeShader = 		_from.edgeShader;
	}
	
	/**
	 * 
	 * 	On start, we create the materials an shit forthe effects. This should be done only once.
	 * 
	 */
	void Start ()
	{
		SetParameters();
	}

	void SetParameters ()
	{
		//Greyscale
		greyScaleMaterial = new Material(greyScaleShader);
		greyScaleMaterial.SetTexture ("_RampTex", textureRamp);
		greyScaleMaterial.SetFloat("_RampOffset", rampOffset);

		//Blur
		edgeDetectMaterial = new Material(edgeShader);
		
		Vector2 sens = new Vector2();
		sens.x = 1f;
		sens.y = 1f;
		edgeDetectMaterial.SetVector("_Sensitivity", new Vector4(sens.x, sens.y, 1.0f, sens.y));
		edgeDetectMaterial.SetFloat("_BgFade", edgesOnly);
		edgeDetectMaterial.SetFloat("_SampleDistance", sampleDist);
		edgeDetectMaterial.SetVector("_BgColor", edgesOnlyBgColor);
		edgeDetectMaterial.SetFloat("_Exponent", edgeExp);
		edgeDetectMaterial.SetFloat("_Threshold", lumThreshhold);
	}
	/**
	 * 
	 * 	Update the source using the shader of the effect used to bliur things.
	 * 
	 */
	void OnRenderImage (RenderTexture source, RenderTexture dest)
	{
		// In the editor, materials are rebuilt every render so inspector edits show up. Elsewhere
		// they are built only in Start.
		if(Application.isEditor)
		{
			SetParameters();
		}
		
		// finalTexture exists only after GetTexture has been called; before that, a render writes
		// nothing but still disables the script.
		if(finalTexture != null)
		{
			RenderTexture toBlurt = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
			Graphics.Blit (source, toBlurt, greyScaleMaterial);
			finalTexture.DiscardContents();
			Graphics.Blit (toBlurt, finalTexture, edgeDetectMaterial, 3);
			RenderTexture.ReleaseTemporary(toBlurt);
		}
		// Turns itself off after one frame, so each UpdateTexture call produces exactly one render
		// into finalTexture.
		enabled = false;

		if(disableCamera)
		{
			GetComponent<Camera>().enabled = false;
		}
	}
	
	/**
	 * 
	 * 	Activate the script to make it render a new texture id needed. 
	 * 
	 */
	public void UpdateTexture(bool _disableCamera = true)
	{
		enabled = true;
		disableCamera = _disableCamera;
	}
	
	/**
	 * 
	 * 	Enable the camera to see ourselves
	 * 
	 */
	public void EnableCamera()
	{
		GetComponent<Camera>().enabled = true;
	}
	
	/**
	 * 
	 * 	Ceate or return the texture. If there is any to the script panel, the texture will be used to  modify that texture.
	 * 
	 */
	public Texture GetTexture()
	{
		if(finalTexture == null)
		{
			//Create a texture to render all the blur stuff
			finalTexture = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.RGB565);
		}
		
		return finalTexture;
	}
}
