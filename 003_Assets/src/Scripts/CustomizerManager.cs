/*
 * Applies a customizer JSON sent by the server. It records which experiment groups the player is
 * in. For every entry in "experiments" and "customizations" it passes the entry's "content" on.
 * Rule overrides change definition properties through DefinitionsManager, and unknown ids or
 * properties are reported to ErrorNotifier. Popups become welcome popups or starter pack campaign
 * data. customizationCode and customizationPopupType are set while the entries are walked, and
 * reward buttons read them, so they carry the entry currently being processed. RulesManager
 * reloads rules after both arrays are done.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class CustomizerManager
{
	/// <summary>
	/// One per experiment entry, filled with placeholder values when the JSON omits a field.
	/// </summary>
	[System.Serializable]
	public struct Experiment
	{
		public string name;
		public long groupCode;
		public string groupName;
	}

	private const string DEBUG_TAG = "[CUSTOMIZER] ";
	private const bool DEBUG_ENABLED = false;

	/// <summary>
	/// Starts at -1. After processCustomizer it holds the code of the last entry processed.
	/// </summary>
	private long customizationCode = -1;
	private string customizationPopupType = string.Empty;

	private List<Experiment> experiments = new List<Experiment>();

	public CustomizerManager()
	{
	}

	/// <summary>
	/// With onlyPopups, rule overrides are skipped, but popups are still added and rules are still
	/// reloaded.
	/// </summary>
	public void processCustomizer(JSONNode customizerJson, bool onlyPopups = false)
	{
		Debug.Log (DEBUG_TAG + "JSON object received from Server:  " + customizerJson.ToString());
		// A new list on each call, so experiments from an earlier payload do not build up. Lists
		// already handed out by GetExperiments keep their old contents.
		experiments = new List<Experiment>();
		
		JSONArray experimentsJArr = customizerJson["experiments"].AsArray;
		if(experimentsJArr != null)
		{
			for(int i = 0; i < experimentsJArr.Count; i++)
			{
				var experimentJObj = experimentsJArr[i];
				
				if(experimentJObj != null)
				{
					Experiment e = new Experiment();
					e.name = "nonamedExp";
					e.groupName = "nonamedGroup";
					e.groupCode = -1;
					
					if(!string.IsNullOrEmpty(experimentJObj["name"]))
					{
						e.name = experimentJObj["name"];
					}
					if(!string.IsNullOrEmpty(experimentJObj["group"]))
					{
						e.groupCode = experimentJObj["group"].AsLong;
					}
					if(!string.IsNullOrEmpty(experimentJObj["groupName"]))
					{
						e.groupName = experimentJObj["groupName"];
					}
					experiments.Add(e);


					// Set before processContent so any reward button built for this entry records
					// this entry's code.
					customizationCode = experimentJObj["code"].AsLong;
					processContent(experimentJObj, onlyPopups);
				}
			}
		}

		JSONArray customizationsJArr = customizerJson["customizations"].AsArray;
		if(customizationsJArr != null)
		{
			for(int i = 0; i < customizationsJArr.Count; i++)
			{
				var customizationJObj = customizerJson["customizations"][i];
				
				if(customizationJObj != null)
				{
					customizationCode = customizationJObj["code"].AsLong;
					
					processContent(customizationJObj, onlyPopups);
				}
			}
		}

		// Runs after all overrides, so the reload sees every changed definition value.
		RulesManager.Instance.LoadRules();
	}
	
	void processContent(JSONNode bodyJObj, bool onlyPopups = false)
	{
		// An entry without "content" adds nothing.
		JSONNode contentJObj = bodyJObj["content"];
		if(contentJObj != null)
		{
			//Rules
			if(!onlyPopups)
			{
				JSONNode rulesJObj = contentJObj["rules"];
				if(rulesJObj != null)
				{
					AlterRulesFiles(rulesJObj);
				}
			}
			
			//Popups
			JSONNode popupsJObj = contentJObj["popups"];
			if(popupsJObj != null)
			{
				AddPopups(popupsJObj);
			}
		}
	}

	/// <summary>
	/// Expects rules as {group: {definitionId: {attribute: value}}}. The group key only nests the
	/// ids. Each attribute is changed only if the definition already has that property; otherwise
	/// the miss is reported.
	/// </summary>
	private void AlterRulesFiles(JSONNode rulesJObj)
	{
		foreach(string definitionKey in rulesJObj.AsObject.m_Dict.Keys)
		{
			JSONNode rulesPerJson = rulesJObj[definitionKey];
			if(rulesPerJson != null)
			{
				foreach(string definitionId in rulesPerJson.AsObject.m_Dict.Keys)
				{
					DefinitionNode d = DefinitionsManager.Instance.GetDefinition(definitionId);

					JSONNode rulesJson = rulesPerJson[definitionId];

					if(d == null) {
						InstanceManager.ErrorNotifier.Customizer_NoDefinitionFound(definitionId);
					} else if(rulesJson != null) {
						foreach(string attKey in rulesJson.AsObject.m_Dict.Keys)
						{
							// Check if the json asset contains the property
							if (d.ContainsProperty(attKey))
							{
								d.changeValueByCustomizer(attKey, rulesJson[attKey]);
							}
							else {
								InstanceManager.ErrorNotifier.Customizer_NoAttributeFound(definitionId, attKey);
							}
						}
					}
				}
			}
		}
	}

	private void AddPopups(JSONNode popupsJObj)
	{
		foreach(string popupType in popupsJObj.AsObject.m_Dict.Keys)
		{
			// Stored before AddPopup so reward buttons built inside record this popup type.
			customizationPopupType = popupType;
			JSONNode popupJObj = popupsJObj[popupType];
			AddPopup(popupType, popupJObj);
		}
	}

	/// <summary>
	/// "info"/"default" popups use one button, read from "button" or else "buttonAccept", for both
	/// accept and cancel. "query"/"url" popups try "buttonAccept" then "button" for accept, and
	/// only "buttonCancel" for cancel. Any other type is ignored.
	/// </summary>
	private void AddPopup(string popupType, JSONNode popupJObj)
	{

		if(popupType.Equals("info") || popupType.Equals("default"))
		{
			string title   = ParseText(popupJObj, "title");
			string message = ParseText(popupJObj, "message");
			WelcomePopupsManager.ButtonAction action  = ParseButton(popupJObj, "button", "buttonAccept");

			string pictureURL = ParseImageURL(popupJObj, "icon");

			InstanceManager.WelcomePopupsManager.AddWelcomePopup(title, message, action, action, pictureURL, ShowClosePopupButton(popupJObj));
		}
		else if(popupType.Equals("query") || popupType.Equals("url"))
		{
			string title   = ParseText(popupJObj, "title");
			string message = ParseText(popupJObj, "message");
			WelcomePopupsManager.ButtonAction actionQuery   = ParseButton(popupJObj, "buttonAccept", "button");
			WelcomePopupsManager.ButtonAction actionCancel  = ParseButton(popupJObj, "buttonCancel");
			
			string pictureURL = ParseImageURL(popupJObj, "icon");
			
			InstanceManager.WelcomePopupsManager.AddWelcomePopup(title, message, actionQuery, actionCancel, pictureURL, ShowClosePopupButton(popupJObj));
		}
		else if(popupType.Equals("starterPack")){

			// Defaults to 1 when the param is absent. A value that does not parse gives 0, because
			// float.TryParse writes 0 on failure.
			float duration = 1;
			string _duration = ParseParams(popupJObj, "duration");
			if(!string.IsNullOrEmpty(_duration))
			{
				float.TryParse(_duration, out duration);
			}

			string title = ParseText(popupJObj, "title");
			// Always exactly four A texts and four B texts; a missing key gives an empty string.
			List<string> textsA = new List<string>();

			textsA.Add(ParseText(popupJObj, "A1"));
			textsA.Add(ParseText(popupJObj, "A2"));
			textsA.Add(ParseText(popupJObj, "A3"));
			textsA.Add(ParseText(popupJObj, "A4"));
			List<string> textsB = new List<string>();
			textsB.Add(ParseText(popupJObj, "B1"));
			textsB.Add(ParseText(popupJObj, "B2"));
			textsB.Add(ParseText(popupJObj, "B3"));
			textsB.Add(ParseText(popupJObj, "B4"));

			string campaign  = ParseParams(popupJObj, "campaign");
			InstanceManager.StarterPackManager.SetCampaignData(campaign, duration, title, textsA, textsB);

			// The limit changes only for a valid integer. Otherwise StarterPackManager keeps its
			// current limit.
			string maxTimesShown  = ParseParams(popupJObj, "maxTimesShown");
			if(!string.IsNullOrEmpty(maxTimesShown))
			{
				int maxT = 0;
				if(int.TryParse(maxTimesShown, out maxT))
				{
					InstanceManager.StarterPackManager.SetMaxTimesToShowOffer(maxT);
				}
			}

			string maxTimesBought  = ParseParams(popupJObj, "maxTimesBought");
			if(!string.IsNullOrEmpty(maxTimesBought))
			{
				int maxT = 0;
				if(int.TryParse(maxTimesBought, out maxT))
				{
					InstanceManager.StarterPackManager.SetMaxTimesToBuyOffer(maxT);
				}
			}

		}
	}

	/// <summary>
	/// Shown unless the param equals "false" in any letter case: "FALSE" hides it, while "no" or an
	/// empty value shows it.
	/// </summary>
	bool ShowClosePopupButton(JSONNode paramsJObj) 
	{
		bool result = true;
		string param = ParseParams(paramsJObj, "closePopupButton");
		if(!string.IsNullOrEmpty(param))
		{
			result = !"false".Equals(param.ToLower());
		}
		return result;
	}

	/// <summary>
	/// Tries "texts"[key], then "texts"[otherKey]. It returns an empty string rather than null when
	/// neither is set.
	/// </summary>
	string ParseText(JSONNode popupJObj, string key, string otherKey = null)
	{
		JSONNode textsJObj = popupJObj["texts"];
		if(textsJObj != null) {
			string text = textsJObj[key];
			if(string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(otherKey))
			{
				text = textsJObj[otherKey];
			}
			if(string.IsNullOrEmpty(text))
			{
				text = string.Empty; // If not declared a key, the text will be empty
			}
			
			return text;
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Returns null when the popup has no "pictures" object.
	/// </summary>
	string ParseImageURL(JSONNode popupJObj, string key)
	{
		JSONNode picturesJObj = popupJObj["pictures"];
		if(picturesJObj != null) {
			return picturesJObj[key];
		}
		return null;
	}

	string ParseParams(JSONNode popupJObj, string key)
	{
		JSONNode picturesJObj = popupJObj["params"];
		if(picturesJObj != null) {
			return picturesJObj[key];
		}
		return null;
	}
	
	/// <summary>
	/// Finds the button under "buttons" by key, or else by otherKey, and maps its "action" to a
	/// ButtonAction. The label is looked up in "texts" with the same two keys. For "reward", the
	/// button's "param" names a key in the popup's "params", and that key's value is passed on.
	/// "buy", unknown actions and missing buttons fall through to a close action with an empty
	/// label.
	/// </summary>
	WelcomePopupsManager.ButtonAction ParseButton(JSONNode popupJObj, string key, string otherKey = null)
	{
		JSONNode buttonsJObj = popupJObj["buttons"];
		if(buttonsJObj != null) {
			JSONNode buttonJObj = buttonsJObj[key];
			if((buttonJObj == null) && !string.IsNullOrEmpty(otherKey)) {
				buttonJObj = buttonsJObj[otherKey];
			}
			if(buttonJObj != null) {
				string buttonAction = buttonJObj["action"];
				if(!string.IsNullOrEmpty(buttonAction)) {
					switch(buttonAction) {
					case "close":
						return WelcomePopupsManager.GetButtonAction_Close(ParseText(popupJObj, key, otherKey));
					case "buy":
						break;
					case "shop":
						return WelcomePopupsManager.GetButtonAction_OpenShop(ParseText(popupJObj, key, otherKey)); 
					case "url":
						return WelcomePopupsManager.GetButtonAction_OpenURL (ParseText(popupJObj, key, otherKey), buttonJObj["param"]);
					case "reward":
						return WelcomePopupsManager.GetButtonAction_Reward (ParseText(popupJObj, key, otherKey), ParseParams(popupJObj, buttonJObj["param"]), customizationCode, customizationPopupType);
					}
				}
			}
		}
		return WelcomePopupsManager.GetButtonAction_Close(string.Empty);
	}

	/// <summary>
	/// Returns the stored list itself, not a copy.
	/// </summary>
	public List<Experiment> GetExperiments()
	{
		return experiments;
	}

}
