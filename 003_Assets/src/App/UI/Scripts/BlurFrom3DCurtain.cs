/*
 * Drives an NGUI curtain that shows a blurred snapshot behind popups. Show finds a template
 * OneTimeBlur on this object or a parent and copies it onto a OneTimeBlur on the main camera,
 * adding one if needed. It then puts that blur's texture into backgroundTexture and layers the
 * curtain just above the last popup's depth. Hide re-enables the camera, and Clear destroys the
 * camera component and drops the texture. When the app regains focus or resumes, a coroutine waits
 * one frame, then hides, forgets the camera component and shows again.
 */
using UnityEngine;
using System.Collections;

public class BlurFrom3DCurtain : MonoBehaviour 
{
    #region Inspector

    public UISprite		stripeTop;
    public UISprite		stripeBottom;
    public UITexture	backgroundTexture;

    #endregion

    #region Privates

    private int               depth;
    private OneTimeBlur       oneTimeBlur;
    private bool              isOn;            
    /// <summary>
    /// Template whose settings Show copies onto the camera's blur. It is read through
    /// OneTimeBlurRef, which fills it on first use.
    /// </summary>
    public  OneTimeBlur       oneTimeBlurRef;

    #endregion

    #region Monobehaviour

    void OnDestroy()
	{
        // nulls
        oneTimeBlur     = null;
        oneTimeBlurRef  = null;
        backgroundTexture = null;
        stripeTop       = null;
        stripeBottom    = null;
	}

    void OnApplicationPause( bool pause )
    {   
        Debug.Log("[Curtain] OnApplicationPause() paused: " + pause);

        if ( !pause )
        {
            StartCoroutine( ShowDelayed() );
        }
    }

    void OnApplicationFocus( bool focus )
    {   
        Debug.Log("[Curtain] OnApplicationFocus() focus: " + focus);

        if ( focus )
        {
            StartCoroutine( ShowDelayed() );
        }
    }

    #endregion

    #region Getters & Setters

    public int Depth 
	{ 
        get 
		{
            return depth;
        }
        set 
		{
            depth = value;
            
            if ( backgroundTexture != null ) 
			{ 
                backgroundTexture.depth = depth; 
                // The background takes the given depth and both stripes sit one above it. For
                // example, setting 10 gives background 10 and stripes 11, and Depth then reads 11.
                // Without a background, the stripes take the value unchanged.
                depth++;
            }
            if( stripeTop != null ) 
			{
                stripeTop.depth = depth;
            }
            if( stripeBottom != null ) 
			{
                stripeBottom.depth = depth;
            }
        }
    }

    public void SetIsVisible( bool _value )
    {
        NGUITools.SetActiveSelf( gameObject, _value );
    }

    public void Clear()
    {
        if ( oneTimeBlur != null ) 
		{
            GameObject.Destroy( oneTimeBlur );
            oneTimeBlur = null;
        }
        
        if ( backgroundTexture != null ) 
		{
            backgroundTexture.mainTexture = null;
        }

        IsOn = false;
    }
    
    public OneTimeBlur OneTimeBlurRef 
	{ 
        get 
		{
            if ( oneTimeBlurRef == null ) 
			{
                oneTimeBlurRef = GetComponent<OneTimeBlur>();
                
                if ( oneTimeBlurRef == null ) 
				{
                    oneTimeBlurRef = GetComponentInParent<OneTimeBlur>();
                }
            }
            
            return oneTimeBlurRef; 
        }
        set 
		{ 
            oneTimeBlurRef = null;
        }
    }

    public void Show()
    {
        if ( !IsOn && backgroundTexture != null ) 
        {
            Camera mainCamera = Camera.main;
            
            if ( oneTimeBlur == null )
            {
                OneTimeBlur oneTimeBlurRef = this.OneTimeBlurRef;

                if ( oneTimeBlurRef != null && mainCamera != null )
                {
                    oneTimeBlur = mainCamera.GetComponent<OneTimeBlur>();
                    if ( oneTimeBlur == null ) {
                        oneTimeBlur = mainCamera.gameObject.AddComponent<OneTimeBlur>();
                    }
                    oneTimeBlur.CopyFrom( oneTimeBlurRef );
                }
            }

            if ( oneTimeBlur != null ) 
            {
                // Texture and depth are set only while the background has no texture; later calls
                // to Show just refresh the blurred image through UpdateTexture.
                if ( backgroundTexture.mainTexture == null )
                {
                    backgroundTexture.mainTexture = oneTimeBlur.GetTexture();                        

                    Depth = InstanceManager.PopupManager.GetLastPopupDepth() + 1;
                }
                
                oneTimeBlur.UpdateTexture( true );
                IsOn = true;
            }
        }
    }
    
    public void Hide()
    {
        if ( IsOn ) 
        {
            oneTimeBlur.EnableCamera();
            IsOn = false;
        }
    }

    #endregion

    #region Coroutines

    IEnumerator ShowDelayed()
    {
        yield return null;

        Debug.Log("[Curtain] ShowDelayed: running: " + running + " / oneTimeBlur: " + ( oneTimeBlur == null ? "null" : "notNull" ) + " / isON: " + isOn );

        if ( !running && oneTimeBlur != null && isOn )
        {
            running = true;

            while( Camera.main == null )
            {
                oneTimeBlur.EnableCamera();
            }
         
            Hide();

            // Dropping the reference makes the next Show look up the camera's OneTimeBlur again
            // and copy the template settings afresh.
            oneTimeBlur = null;

            Show();  

            running = false;
        }
    }

    #endregion

    #region HackFixFreezywater

    private bool running = false;

    public bool IsOn
    { 
        get 
        { 
            return isOn; 
        }
        set 
        { 
            isOn = value;
            // Setting IsOn also activates or deactivates the whole curtain GameObject, so both
            // Hide and Clear hide it.
            NGUITools.SetActiveSelf( gameObject, isOn );
        }
    }

    #endregion
}
