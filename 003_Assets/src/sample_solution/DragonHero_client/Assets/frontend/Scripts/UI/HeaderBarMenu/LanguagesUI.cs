/*
 * A popup that lists the available languages as flag entries built from a prefab into a grid.
 * Tapping a flag highlights it and applies its language right away through SettingsManager. The
 * sku that was active in Awake is kept so that OnClosePopup notifies the server only if the
 * language has changed. A dictionary filled in Start maps each flag object to its sku, and
 * m_CurrentFlag tracks the highlighted flag so the previous one can be reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class LanguagesUI : Popup
{
	public GameObject flagPrefab;
	public UIGrid languagesTable;
	
	private GameObject m_CurrentFlag;
	/// <summary>
	/// These selected and unselected colors go to each flag's Background, Image and Label children,
	/// both in Start and in selectFlag/unselectFlag.
	/// </summary>
	private Color m_LanguageSelectedBackgroundColor = MyUtils.RGBAColor(49, 70, 67, 255);
	private Color m_LanguageSelectedImageColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private Color m_LanguageSelectedTextColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	private Color m_LanguageUnSelectedBackgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.7372549f);
	private Color m_LanguageUnSelectedImageColor = new Color(0.47058824f, 0.47058824f, 0.47058824f, 1.0f);
	private Color m_LanguageUnSelectedTextColor = new Color(0.84705883f, 0.6392157f, 0.16862746f, 1.0f);
	
	/// <summary>
	/// Filled in Start; OnFlagTap changes the language only for objects found here.
	/// </summary>
	private Dictionary<GameObject, string> linkGameObjectWithLanguageSku = new Dictionary<GameObject, string>();
	
	private string languageSkuWhenOpening;
	
	protected override void Awake()
	{
		base.Awake();

		// Captured in Awake, before Start builds the list and before any tap, as the baseline
		// OnClosePopup compares against.
		languageSkuWhenOpening = InstanceManager.SettingsManager.GetCurrentLanguage();
	}

	protected override void OnCloseAnimationDone()
	{
		base.OnCloseAnimationDone();
	}

	public void OnClosePopup()
	{
		// This compares sku strings, so picking another language and then going back to the first
		// one sends nothing.
		if(languageSkuWhenOpening != InstanceManager.SettingsManager.GetCurrentLanguage())
		{
			InstanceManager.SettingsManager.NotifyCurrentLanguageToServer();
		}
		
		Close(false);
	}

	public void selectFlag(GameObject flag)
	{
		Transform tTransform = flag.GetComponent<Transform>();
		// The prefab must have children named Background, Image and Label; if FindChild finds
		// none, the .gameObject access fails.
		UISprite tBackground = tTransform.FindChild("Background").gameObject.GetComponent<UISprite>();
		UISprite tImage = tTransform.FindChild("Image").gameObject.GetComponent<UISprite>();
		UILabel tLabel = tTransform.FindChild("Label").gameObject.GetComponent<UILabel>();
		
		tBackground.color = m_LanguageSelectedBackgroundColor;
		tImage.color = m_LanguageSelectedImageColor;
		tLabel.color = m_LanguageSelectedTextColor;
	}

	public void unselectFlag(GameObject flag)
	{
		Transform tTransform = flag.GetComponent<Transform>();
		UISprite tBackground = tTransform.FindChild("Background").gameObject.GetComponent<UISprite>();
		UISprite tImage = tTransform.FindChild("Image").gameObject.GetComponent<UISprite>();
		UILabel tLabel = tTransform.FindChild("Label").gameObject.GetComponent<UILabel>();
		
		tBackground.color = m_LanguageUnSelectedBackgroundColor;
		tImage.color = m_LanguageUnSelectedImageColor;
		tLabel.color = m_LanguageUnSelectedTextColor;
	}

	public void OnFlagTap(GameObject flag)
	{
		// Tapping the flag that is already selected unselects it, selects it again and sets the
		// same language again.
		if(m_CurrentFlag != null)
		{
			unselectFlag(m_CurrentFlag);
		}
		
		selectFlag(flag);
		m_CurrentFlag = flag;
		
		if(linkGameObjectWithLanguageSku.ContainsKey(flag))
		{
			InstanceManager.SettingsManager.SetCurrentLanguage(linkGameObjectWithLanguageSku[flag]);
		}
	}

	protected override void Start()
	{
		base.Start();

		SettingsManager tSettingsManager = InstanceManager.SettingsManager;
		string tCurrentLanguage = tSettingsManager.GetCurrentLanguage();
		
		List<string> languagesAvailable = tSettingsManager.GetLanguagesAvailable();
		
		for(int nIndex = 0; nIndex < languagesAvailable.Count; ++nIndex)
		{
			GameObject tFlag = NGUITools.AddChild(languagesTable.gameObject, flagPrefab);
			UIEventTrigger tTrigger = tFlag.GetComponent<UIEventTrigger>();
			Transform tTransform = tFlag.GetComponent<Transform>();
			UISprite tBackground = tTransform.FindChild("Background").gameObject.GetComponent<UISprite>();
			UISprite tImage = tTransform.FindChild("Image").gameObject.GetComponent<UISprite>();
			UILabel tLabel = tTransform.FindChild("Label").gameObject.GetComponent<UILabel>();
			
			// The delegate binds OnFlagTap by name and passes this flag as the "flag" argument, so
			// each handler gets its own instance.
			EventDelegate tEventDelegate = new EventDelegate(this, "OnFlagTap");
			tEventDelegate.parameters[0] = new EventDelegate.Parameter(tFlag, "flag");
			
			tTrigger.onClick.Add(tEventDelegate);

            tImage.spriteName = Rules.GetLocalizationDef(languagesAvailable[nIndex]).iconName;
            tLabel.text = Localization.Get(Rules.GetLocalizationDef(languagesAvailable[nIndex]).tidName);

            // If the current sku is not among the available ones, no flag starts highlighted and
            // m_CurrentFlag stays null until a tap.
            if (languagesAvailable[nIndex] == tCurrentLanguage)
			{			
				tBackground.color = m_LanguageSelectedBackgroundColor;
				tImage.color = m_LanguageSelectedImageColor;
				tLabel.color = m_LanguageSelectedTextColor;
				
				m_CurrentFlag = tFlag;
			} 
			else
			{
				tBackground.color = m_LanguageUnSelectedBackgroundColor;
				tImage.color = m_LanguageUnSelectedImageColor;
				tLabel.color = m_LanguageUnSelectedTextColor;
			}
			
			linkGameObjectWithLanguageSku[tFlag] = languagesAvailable[nIndex];
		}
		
		// Lays out the grid once, after all flags have been added as children.
		languagesTable.Reposition();
	}
}
