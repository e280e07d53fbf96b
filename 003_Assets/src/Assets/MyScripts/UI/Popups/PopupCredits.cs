/*
 * Builds a scrolling credits popup from the txt/credits text resource. Each heading line or
 * paragraph block becomes a cloned label, stacked down the page below a logo chosen by country
 * code. Start hides the three label prefabs and runs the layout coroutine on InstanceManager. The
 * coroutine re-enables the prefabs while cloning, so the clones come out active, then hides them
 * again, mutes effects, remembers the playing clip and crossfades to the credits music. Once text
 * has loaded, Update scrolls the labels upward and closes the popup when the end marker has stayed
 * high enough for END_TIME seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class PopupCredits : Popup
{
	public GameObject closeButton;
    public GameObject t1FieldPrefab;
    public GameObject t2FieldPrefab;
    public GameObject paragraphFieldPrefab;
	public GameObject labelsParent;
	public UITexture logo;
	public AudioClip creditsMusic;
	
	// Credits logos by country code
	[Serializable]
    public class LogoConfig
    {
        public string countryCode;
        public string image;
    }
	/// <summary>
	/// Texture name under Textures/UI used when no imagesByCountry entry matches.
	/// </summary>
	public string defaultBackground = string.Empty;
	/// <summary>
	/// Entries are compared with the upper-cased country code; if several match, the last one wins.
	/// </summary>
	public List<LogoConfig> imagesByCountry = new List<LogoConfig>();
	
	private AudioClip oldClip;
    
    /// <summary>
    /// Gates Update; it stays false when the credits resource is missing, so the popup then neither
    /// scrolls nor closes itself.
    /// </summary>
    private bool textLoaded;
    
    /// <summary>
    /// Seconds the end marker must stay above the threshold before the popup closes.
    /// </summary>
    const float END_TIME = 5f;
    
	public UIScrollView scroller;
    
    /// <summary>
    /// Empty object placed just below the last label; Update uses its position to detect the end of
    /// the credits.
    /// </summary>
    private GameObject endMark;
    private float endTimer;
    
	protected override void Awake()
	{
        base.Awake();
		
		// Configure close button
        UIRoot root = FindObjectOfType<UIRoot>();
        if(root != null)
        {
            // Only a direct child named Camera is found; the close button's anchor is then tied to
            // it.
            Transform cameraTransform = root.transform.FindChild("Camera");
            if(cameraTransform != null)
            {
				Camera cam = cameraTransform.GetComponent<Camera>();
                UIAnchor uiAnchor = closeButton.GetComponent<UIAnchor>();
                if(uiAnchor != null)
                {
                    uiAnchor.uiCamera = cam;
                }
            }
        }
		
		// Stays hidden until the open animation finishes.
		closeButton.SetActive(false);
		
		scroller = labelsParent.GetComponent<UIScrollView>();
	}

    protected override void Start()
    {
        base.Start();

        textLoaded = false;
        t1FieldPrefab.gameObject.SetActive(false);
        t2FieldPrefab.gameObject.SetActive(false);
        paragraphFieldPrefab.gameObject.SetActive(false);
        
        InstanceManager.Instance.StartCoroutine(LoadText());
    }
	
	protected override void OnOpenAnimationDone ()
	{
		closeButton.SetActive(true);
		base.OnOpenAnimationDone ();
	}
    
    IEnumerator LoadText()
    {
        // Layout waits one frame.
        yield return null;
        
        t1FieldPrefab.gameObject.SetActive(true);
        t2FieldPrefab.gameObject.SetActive(true);
        paragraphFieldPrefab.gameObject.SetActive(true);
        
        // t1 label height is used as the spacing for empty lines
        
        TextAsset textField = Resources.Load("txt/credits") as TextAsset;
        // Fallback line spacing when the t1 prefab has no UILabel.
        float offsetY = 20f;
        
        UILabel t1Label = t1FieldPrefab.GetComponent<UILabel>();
        if(t1Label != null)
        {
           offsetY = t1Label.height;
        }
        
        if(textField != null)
        {
            Vector3 pos = Vector3.zero;
            
            string[] lines =  textField.text.Split('\n');
            
            bool paragraph = false;
            string paragraphText = string.Empty;
            int linesCount = lines.Length;
            string currentLine = string.Empty;
            
			// Set logo by country code
			if(logo != null)
			{
				string countryCode = PlatformUtils.Instance.GetCountryCode().ToUpper();
				string image = defaultBackground;
				foreach(LogoConfig itemConfig in imagesByCountry)
				{
					if(itemConfig.countryCode == countryCode)
					{
						image = itemConfig.image;
					}
				}
				logo.mainTexture = Resources.Load("Textures/UI/" + image) as Texture2D;
				pos = logo.transform.localPosition;
				// Layout starts half the logo's height below its centre: a logo at y=100 with
				// height 200 starts the first label at y=0. Without a logo it starts at zero.
				pos.y -= logo.height/2f;
			}
			
            
            for(int i=0; 
                i<linesCount; 
                i++)
            {
                currentLine = lines[i];
                
                // A blank line, or one holding a literal backslash-n, adds one t1 height of space.
                // Inside an open paragraph it also falls through below and adds an empty line to
                // the paragraph text.
                if(string.IsNullOrEmpty(currentLine) || currentLine.Contains("\\n"))
                {
                    pos.y -= offsetY;
                }
                else if(!paragraph)
                {
                    // Tags are checked in the order t1, t2, p. A tag anywhere on the line counts,
                    // and the rest of the line is kept as text.
                    if(currentLine.Contains("<t1>"))
                    {
                        string finalText = currentLine.Replace("<t1>", string.Empty);
                        finalText = finalText.Replace("</t1>", string.Empty);
                        finalText = finalText.Replace("\n", string.Empty);
                        
                        GameObject go = NGUITools.AddChild(labelsParent,t1FieldPrefab);
                        UILabel label = go.GetComponent<UILabel>();
                        label.text = finalText;
                        go.transform.localPosition = pos;
                        // Each label moves the cursor down by its own height, so labels stack with
                        // no extra gap.
                        pos.y -= label.height;
                    }
                    else if(currentLine.Contains("<t2>"))
                    {
                        string finalText = currentLine.Replace("<t2>", string.Empty);
                        finalText = finalText.Replace("</t2>", string.Empty);
                        finalText = finalText.Replace("\n", string.Empty);
                        
                        GameObject go = NGUITools.AddChild(labelsParent,t2FieldPrefab);
                        UILabel label = go.GetComponent<UILabel>();
                        label.text = finalText;
                        go.transform.localPosition = pos;
                        pos.y -= label.height;
                    }
                    else if(currentLine.Contains("<p>"))
                    {
                        // The opening line also falls into the paragraph block below, so text
                        // after <p> is kept, and a one-line paragraph closes at once.
                        paragraph = true;
                        paragraphText = string.Empty;
                    }
                }
                
                if(paragraph)
                {
                    string finalText = currentLine.Replace("<p>", string.Empty);
                    finalText = finalText.Replace("</p>", string.Empty);
                    paragraphText += finalText + "\n";
                    if(currentLine.Contains("</p>"))
                    {
                        // Lines gathered since <p> become one label. If </p> never appears, no
                        // paragraph label is created.
                        paragraphText = paragraphText.TrimEnd('\r', '\n');
                        GameObject go = NGUITools.AddChild(labelsParent, paragraphFieldPrefab);
                        UILabel label = go.GetComponent<UILabel>();
                        label.text = paragraphText;
                        go.transform.localPosition = pos;
                        pos.y -= label.height;
                        paragraph = false;
                    }
                }
            }
            
            this.endMark = new GameObject();
            this.endMark.transform.parent = this.labelsParent.transform;
            this.endMark.transform.localPosition = pos;
            
            textLoaded = true;
        }
        
        t1FieldPrefab.gameObject.SetActive(false);
        t2FieldPrefab.gameObject.SetActive(false);
        paragraphFieldPrefab.gameObject.SetActive(false);
        
        // stop sounds and music
        InstanceManager.AudioManager.MuteSfx();
        // Captured before the crossfade so ExtendedClose can restore it.
        oldClip = InstanceManager.AudioManager.GetComponent<AudioSource>().clip;
        InstanceManager.AudioManager.MusicCrossFade(creditsMusic, 0.1f);
    }
    
    protected override void Update()
    {
        if(textLoaded)
        {
            base.Update();
            // Scrolls at 0.225 units per second regardless of frame rate.
            labelsParent.transform.Translate(Vector3.up * 0.225f * Time.deltaTime);
            
            // Compares the marker's height in root-local space with half the screen height in
            // pixels; the timer restarts whenever the marker falls back below.
            if(this.root.transform.InverseTransformPoint(this.endMark.transform.position).y > Screen.height/2)
            {
                this.endTimer += Time.deltaTime;
                if(this.endTimer > END_TIME)
                {
                    this.Close();
                }
            }
            else
            {
                endTimer = 0f;
            }
        }
    }

    public override void OnDestroy ()
    {
        base.OnDestroy ();
		creditsMusic = null;
        oldClip = null;
        if(logo != null)
        {
            logo.mainTexture = null;
        }
    }
	
	protected override void ExtendedClose ()
	{
		// Null when LoadText never reached its end, so the music is left untouched then.
		if(oldClip != null)
		{
			InstanceManager.AudioManager.MusicCrossFade(oldClip, 0.1f);
		}
		
		// Effects are unmuted only if settings allow sound, which keeps a user's mute.
		if(InstanceManager.SettingsManager.IsSoundEnabled())
		{
			InstanceManager.AudioManager.UnMuteSfx();
		}
	}
    
    public void OnClose()
    {
        Close();
    }
}
