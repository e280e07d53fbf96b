/*
 * Stores player settings in PlayerPrefs, with flags kept as ints where 0 means off, and works out
 * which language is active. GetCurrentLanguage uses Localization.language if it is set. Otherwise
 * it tries the saved sku, then a mapping from the device language, then the default, and writes
 * the result through SetCurrentLanguage to both PlayerPrefs and Localization.language.
 * GetLanguagesAvailable builds its list once and caches it: each listed sku whose text file is
 * named in a bundled resource or exists as a downloaded .txt file. NotifyCurrentLanguageToServer
 * turns the current sku into its ISO code before sending it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
	private const string KEY_SETTINGS_LANGUAGE = "SETTINGS_LANGUAGE";		
	private const string SETTINGS_LANGUAGE_DEFAULT = "lang_english";
	
	private const string KEY_SETTINGS_MUSIC = "SETTINGS_MUSIC";
	private const string KEY_SETTINGS_SOUND = "SETTINGS_SOUND";
	private const string KEY_SETTINGS_AUTOFIRE = "SETTINGS_AUTOFIRE";
    private const string KEY_SETTINGS_FACEBOOK = "SETTINGS_FACEBOOB";
	private const string KEY_SETTINGS_POLICY_VERSION = "SETTINGS_POLICY_VERSION";
	
    private const string KEY_TARGET_ENVIRONMENT_IS_PROD = "targetEnvironmentIsPROD";
	
	private List<string> mLanguagesAvailable;

	public bool IsMusicEnabled()
	{
		// A missing key reads as 1, so flags start enabled, and any nonzero stored value counts as
		// true.
		int tValue = PlayerPrefs.GetInt(KEY_SETTINGS_MUSIC, 1);
		return tValue != 0;
	}

	public void SetMusicEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(KEY_SETTINGS_MUSIC, (enabled ? 1 : 0));
    }

	public bool IsSoundEnabled()
	{
		int tValue = PlayerPrefs.GetInt(KEY_SETTINGS_SOUND, 1);
		return tValue != 0;

    }

	public void SetSoundEnabled(bool enabled)
	{
		PlayerPrefs.SetInt(KEY_SETTINGS_SOUND, (enabled ? 1 : 0));
    }

    public bool IsAutofireEnabled()
    {
        int tValue = PlayerPrefs.GetInt(KEY_SETTINGS_AUTOFIRE, 1);
        return tValue != 0;

    }

    public void SetAutofireEnabled(bool enabled)
    {
        PlayerPrefs.SetInt(KEY_SETTINGS_AUTOFIRE, (enabled ? 1 : 0));
    }
	
	public string GetCurrentLanguage()
	{
		// The saved and device languages are checked only when this value is null or empty.
		string tLanguage = Localization.language;
		
		if(string.IsNullOrEmpty(tLanguage))
		{
			tLanguage = PlayerPrefs.GetString(KEY_SETTINGS_LANGUAGE);
			
			// A saved sku that is missing from LocalizationDef's sku list is dropped and replaced
			// by the device-language mapping.
			if(string.IsNullOrEmpty(tLanguage) || !LocalizationDef.GetSkuList().Contains(tLanguage))
        	{
				switch (Application.systemLanguage)
				{
				case SystemLanguage.French:
					tLanguage = "lang_french";
					break;
					
				case SystemLanguage.German:
					tLanguage = "lang_german";
					break;
					
				case SystemLanguage.Italian:
					tLanguage = "lang_italian";
					break;
					
				case SystemLanguage.Spanish:
					tLanguage = "lang_spanish";
					break;

				// Catalan devices get the Spanish sku, and Portuguese devices below get
				// lang_brazilian.
				case SystemLanguage.Catalan:
					tLanguage = "lang_spanish";
					break;

				case SystemLanguage.Portuguese:
					tLanguage = "lang_brazilian";
					break;
					
				case SystemLanguage.Russian:
					tLanguage = "lang_russian";
					break;
					
				case SystemLanguage.Japanese:
					tLanguage = "lang_japanese";
					break;
					
				case SystemLanguage.Chinese:
					tLanguage = "lang_chinese";
					break;

				case SystemLanguage.Korean:
					tLanguage = "lang_korean";
					break;
				
				default:
					tLanguage = SETTINGS_LANGUAGE_DEFAULT;
					break;
				}
			}
			
			// The device mapping can name a sku that is not in the list, so it is checked again;
			// only a listed sku or the default gets past this point.
			if(!LocalizationDef.GetSkuList().Contains(tLanguage))
			{
				tLanguage = SETTINGS_LANGUAGE_DEFAULT;   
			}
			
			SetCurrentLanguage(tLanguage);
		}

		return tLanguage;
	}
	
	public void SetCurrentLanguage(string language)
	{
		PlayerPrefs.SetString(KEY_SETTINGS_LANGUAGE, language);
		Localization.language = language;
	}
	
	public void NotifyCurrentLanguageToServer()
	{
		var tCurrentLanguageSku = GetCurrentLanguage();
		
		// This stays null when there is no sku or no localization def, and then the error is
		// logged instead of sending a request.
		string p_LanguageIsoCode = null;
		if(!string.IsNullOrEmpty(tCurrentLanguageSku))
		{
			var tLocalizationDef = Rules.GetLocalizationDef(tCurrentLanguageSku);
			if(tLocalizationDef != null)
			{
				p_LanguageIsoCode = tLocalizationDef.isoCode;
			}
		}
		
		if(string.IsNullOrEmpty(p_LanguageIsoCode))
		{
			Debug.LogError("Not valid language iso code " + p_LanguageIsoCode + " for language sku " + tCurrentLanguageSku + " after login.");
		}
		else
		{
			InstanceManager.RequestNetwork.SetLanguage(p_LanguageIsoCode);
		}
	}
	
	public List<string> GetLanguagesAvailable()
	{
		// The list is built on the first call only, so files downloaded after that are not picked
		// up by later calls.
		if(mLanguagesAvailable == null)
		{
			List<string> includedLanguageSkuList = new List<string>();
			TextAsset tRes = Resources.Load("localization/included_languages") as TextAsset;
			if(tRes != null)
			{
				// The resource holds one file name per line; Trim removes any '\r' from CRLF line
				// endings, and blank lines are skipped.
				string[] tNames = tRes.text.Split('\n');
				for(int nIndex = 0; nIndex < tNames.Length; ++nIndex)
				{
					string tLang = tNames[nIndex];
					tLang = tLang.Trim();

					if(!string.IsNullOrEmpty(tLang))
					{
						includedLanguageSkuList.Add(tLang);
					}
				}
			}

			tRes = null;
			
			List<string> tDownloadedLanguageSkuList = GetTxTFileNames(Application.persistentDataPath + "/localization/");
			
			List<string> skuAvailableList = LocalizationDef.GetSkuList();

			mLanguagesAvailable = new List<string>();
			
			foreach(string tlocalizationDefSku in skuAvailableList)
			{
				// Whether a sku qualifies depends on its def's txtName, but the list stores the
				// sku itself, in the order GetSkuList returns them.
				string tFileName = Rules.GetLocalizationDef(tlocalizationDefSku).txtName;
				if(!mLanguagesAvailable.Contains(tFileName))
				{
					if(includedLanguageSkuList.Contains(tFileName) || tDownloadedLanguageSkuList.Contains(tFileName))
					{
						mLanguagesAvailable.Add(tlocalizationDefSku);
					}
				}
			}
		}
		
		return mLanguagesAvailable;
	}
	
	public List<string> GetTxTFileNames(string path)
	{
		List<string> toReturn = new List<string>();
		
		try
		{
			DirectoryInfo tInfo = new DirectoryInfo(path);
			
			FileInfo[] tFiles = tInfo.GetFiles("*.txt");
			
			for(int nIndex = 0; nIndex < tFiles.Length; ++nIndex)
			{
				string tName = tFiles[nIndex].Name;
				// This strips the extension, so "english.txt" becomes "english".
				tName = tName.Substring(0, tName.Length - ".txt".Length);
				toReturn.Add(tName);
			}
		}
		catch(Exception tException)
		{
			print(tException.Message);
		}

		return toReturn;
	}

    public bool IsFacebookEnabled()
    {
        int tValue = PlayerPrefs.GetInt(KEY_SETTINGS_FACEBOOK, 1);
        return tValue != 0;
    }


    public void SetFacebookEnabled(bool enabled)
    {
        PlayerPrefs.SetInt(KEY_SETTINGS_FACEBOOK, (enabled ? 1 : 0));
    }

    public void SetTargetEnvironmentToProductionForever()
    {
        PlayerPrefs.SetInt(KEY_TARGET_ENVIRONMENT_IS_PROD, 1);
    }
    
    public bool IsTargetEnvironmentAssignedToProductionForever()
    {
        // Defaults to false, and no code here sets it back to 0 once it has been set.
        return PlayerPrefs.GetInt(KEY_TARGET_ENVIRONMENT_IS_PROD, 0) != 0;
    }
	
	public bool HasToShowNewPolicy()
	{
		// Reads 0 if no policy was ever accepted; for example, a stored 2 against a rules version
		// of 3 returns true until PolicyAccepted(3).
		return PlayerPrefs.GetInt(KEY_SETTINGS_POLICY_VERSION, 0) < RulesManager.Instance.GetPolicyVersion();
	}
	
	public void PolicyAccepted(int version)
	{
		// The version passed in is stored as is, so a value below the rules version keeps
		// HasToShowNewPolicy returning true.
		PlayerPrefs.SetInt(KEY_SETTINGS_POLICY_VERSION, version);
	}
}
