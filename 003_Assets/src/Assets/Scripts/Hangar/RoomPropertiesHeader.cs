/*
 * Builds a header of up to three rows describing a room (health, energy cost, then either attack
 * damage or one defensive or support stat) by cloning a template row under this object, filling
 * its labels and icon, laying the row out, and finally letting the DistributeArea on this object
 * space the rows. PopulateRoomProperties must run first: it records each row in propertyObjects
 * under a key, and PropertyTransition later animates the numbers by finding those rows through
 * UpdatePropertyText. Titles and descriptions come from the "roomsUI" definitions, matched on
 * their "variableName" field and passed through Localization.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomPropertiesHeader : MonoBehaviour {
	
	private DistributeArea distributeArea;
	/// <summary>
	/// Loaded once in Awake and scanned linearly by GetDefForVariableName.
	/// </summary>
	private Dictionary<string, DefinitionNode> uiDefs;
	private Color HEALTH_COLOR_ICON = new Color(4f/255f, 238f/255f, 145f/255f);
	private Color ENERGY_COLOR_ICON = new Color(245f/255f, 138f/255f, 0f/255f);
	private Color DAMAGE_COLOR_ICON = new Color(28f/255f, 189f/255f, 157f/255f);
	private Color HEALTH_COLOR_TEXT	= new Color(4f/255f, 238f/255f, 145f/255f);
	private Color ENERGY_COLOR_TEXT	= new Color(254f/255f, 200f/255f, 115f/255f);
	private Color DAMAGE_COLOR_TEXT	= new Color(28f/255f, 189f/255f, 157f/255f);
	/// <summary>
	/// Rows built by the last PopulateRoomProperties call, keyed by "HP", "costEnergy", "damage",
	/// "repair", "shield", "flare" or "stunDuration"; a repairRate row is stored under "repair".
	/// </summary>
	private Dictionary<string, GameObject> propertyObjects = new Dictionary<string, GameObject>();
	
	void Awake()
	{
		uiDefs 		= DefinitionsManager.Instance.GetDefinitions("roomsUI");
		distributeArea = GetComponent<DistributeArea>();
	}
	
	public void PopulateRoomProperties(GameObject property, RoomData roomData)
	{
		// Cleared first because Dictionary.Add throws on a key left over from the previous call;
		// destroying the old children keeps rows from piling up.
		propertyObjects.Clear();
		// The template is switched on so its clones start active, and switched off again at the
		// end of the method.
		property.SetActive(true);
		NGUITools.DestroyAllChildren(transform);

		// 1st row: Health
		DefinitionNode node = GetDefForVariableName("HP");
		string varValue;
		GameObject propertyObject;
		
		propertyObject = NGUITools.AddChild(this.gameObject, property);
		propertyObjects.Add("HP", propertyObject);
		SetPropertyText(propertyObject, "Value1", roomData.hp.ToString(), HEALTH_COLOR_TEXT);
		// Drone rooms show the drone's own HP as a second value plus a description; other rooms
		// hide both fields.
		if (roomData.type == RoomData.ERoomType.DRONE)
		{
			SetPropertyText(propertyObject, "Value2", roomData.drone.droneHP.ToString(), HEALTH_COLOR_TEXT);
		}
		else
		{
			HideField(propertyObject, "Value2");
		}
		SetPropertyIcon(propertyObject, "icon_life", HEALTH_COLOR_ICON);
		varValue = Localization.Get(node.Get("variableTID"));
		SetPropertyText(propertyObject, "Title", varValue);
		if (roomData.type == RoomData.ERoomType.DRONE)
		{
			varValue = Localization.Get(GetValueFromDefAndVariable("droneHP","variableTID"));
			SetPropertyText(propertyObject, "Description", varValue);
		}
		else
		{
			HideField(propertyObject, "Description");
		}
		RepositionFields(propertyObject);
		
		// 2nd row: Cost
		node = GetDefForVariableName("costEnergy");
		propertyObject = NGUITools.AddChild(this.gameObject, property);
		propertyObjects.Add("costEnergy", propertyObject);
		SetPropertyText(propertyObject, "Value1", roomData.cost.ToString(), ENERGY_COLOR_TEXT);
		SetPropertyIcon(propertyObject, "icon_energy", ENERGY_COLOR_ICON);
		varValue = Localization.Get(node.Get("variableTID"));
		SetPropertyText(propertyObject, "Title", varValue);
		
		// chargeTime defaults to 0, so the charge description only appears for attack rooms with a
		// positive value; e.g. 2.5 is substituted as "2.5" into the localized charge text.
		float chargeTime = roomData.definition.GetAsFloat("chargeTime",0);
		
		if (roomData.category == RoomData.ERoomCategory.ATTACK && chargeTime > 0)
		{
			varValue = Localization.ReplaceParameters(GetValueFromDefAndVariable("charge", "variableTID"), new string[]{chargeTime.ToString()});
			SetPropertyText(propertyObject, "Description", varValue);
		}
		else
		{
			HideField(propertyObject, "Description");
		}
		HideField(propertyObject, "Value2");
		RepositionFields(propertyObject);	
		
		// 3rd row: Damage/other
		propertyObject = NGUITools.AddChild(this.gameObject, property);
		
		
		// The third row is cloned before its content is known and is destroyed below if no stat
		// applies.
		if (roomData.category == RoomData.ERoomCategory.ATTACK)
		{
			// ATTACK Rooms
			node = GetDefForVariableName("damage");
			propertyObjects.Add("damage", propertyObject);
			if (roomData.type == RoomData.ERoomType.DRONE)
			{
				SetPropertyText(propertyObject, "Value1", roomData.definition.Get("droneDPS"), DAMAGE_COLOR_TEXT);
				varValue = Localization.Get(GetValueFromDefAndVariable("droneDPS", "variableTID"));
				SetPropertyText(propertyObject, "Description", varValue);
			}
			else
			{
				SetPropertyText(propertyObject, "Value1", RulesManager.Instance.Rooms_GetDamageAsString(roomData.definition), DAMAGE_COLOR_TEXT);
				HideField(propertyObject, "Description");
			}
			SetPropertyIcon(propertyObject, "icon_attack", DAMAGE_COLOR_ICON);
		}
		else // DEFENCE, SUPPORT ROOMS
		{
			// Stats are tried in a fixed order (repair, shield, flare, repairRate, stunDuration)
			// and the first non-empty one wins; PropertyTransition walks the same order.
			bool found = false;
			
			string roomTag = roomData.definition.Get("repair");
			string icon = null;
			
			// Repair?
			if (!string.IsNullOrEmpty(roomTag))
			{
				node = GetDefForVariableName("repair");
				propertyObjects.Add("repair", propertyObject);
				SetPropertyText(propertyObject, "Value1", roomData.definition.Get("repair"), DAMAGE_COLOR_TEXT);
				
				icon = "icon_defense";
				found = true;
			}
			
			// Shield?
			if (!found)
			{
				roomTag = roomData.definition.Get("shield");
				if (!string.IsNullOrEmpty(roomTag))
				{
					node = GetDefForVariableName("shield");
					propertyObjects.Add("shield", propertyObject);
					SetPropertyText(propertyObject, "Value1", roomData.definition.Get("shield"), DAMAGE_COLOR_TEXT);
					found = true;
					icon = "icon_defense";
				}
			}
			
			// Flare?
			if (!found)
			{
				roomTag = roomData.definition.Get("flare");
				if (!string.IsNullOrEmpty(roomTag))
				{
					node = GetDefForVariableName("flare");
					propertyObjects.Add("flare", propertyObject);
					SetPropertyText(propertyObject, "Value1", roomData.definition.Get("flare"), DAMAGE_COLOR_TEXT);
					found = true;
					icon = "icon_flare";
				}
			}
			
			// Repair rate?
			if (!found)
			{
				// repairRate reuses the "repair" definition and row key but gets its own icon.
				roomTag = roomData.definition.Get("repairRate");
				if (!string.IsNullOrEmpty(roomTag))
				{
					node = GetDefForVariableName("repair");
					propertyObjects.Add("repair", propertyObject);
					SetPropertyText(propertyObject, "Value1", roomData.definition.Get("repairRate"), DAMAGE_COLOR_TEXT);
					found = true;
					icon = "icon_repair";
				}
			}
			
			// Stun duration
			if (!found)
			{
				roomTag = roomData.definition.Get("stunDuration");
				if (!string.IsNullOrEmpty(roomTag))
				{
					node = GetDefForVariableName("stunDuration");
					propertyObjects.Add("stunDuration", propertyObject);
					SetPropertyText(propertyObject, "Value1", roomData.definition.Get("stunDuration"), DAMAGE_COLOR_TEXT);
					found = true;
					icon = "icon_stun";
				}
			}
			
			if (found)
			{
				SetPropertyIcon(propertyObject, icon, DAMAGE_COLOR_ICON);
				HideField(propertyObject, "Description");
			}
			else
			{
				// DestroyImmediate removes the row from the hierarchy before Distribute runs, and
				// Unity's overloaded null check below then treats it as null, skipping the shared
				// title step.
				Object.DestroyImmediate(propertyObject);
			}
		}
		
		// node here is whichever definition the third-row branch picked.
		if (propertyObject != null)
		{
			varValue = Localization.Get(node.Get("variableTID"));
			SetPropertyText(propertyObject, "Title", varValue);
			HideField(propertyObject, "Value2");
			RepositionFields(propertyObject);
		}
		
		distributeArea.Distribute();
		
		property.SetActive(false);
	}
	
	/// <summary>
	/// Lerps every number shown by PopulateRoomProperties from original to target; Mathf.Lerp
	/// clamps delta to 0..1 and the int cast truncates, e.g. hp 100 to 150 at delta 0.33 gives
	/// 116.5, shown as 116.
	/// </summary>
	public void PropertyTransition(RoomData original, RoomData target, float delta)
	{
		// 1st row: Health
		int newValue = (int)Mathf.Lerp(original.hp, target.hp, delta);
		UpdatePropertyText("HP", newValue.ToString());
		if (original.type == RoomData.ERoomType.DRONE)
		{
			newValue = (int)Mathf.Lerp(original.drone.droneHP, target.drone.droneHP, delta);
			UpdatePropertyText("HP", newValue.ToString(), "Value2");
		}
		
		// 2nd row: Cost
		newValue = (int)Mathf.Lerp(original.cost, target.cost, delta);
		UpdatePropertyText("costEnergy", newValue.ToString());
		
		// 3rd row: Damage/other
		if (original.category == RoomData.ERoomCategory.ATTACK)
		{	
			if (original.type == RoomData.ERoomType.DRONE)
			{
				// droneDPS falls back to 1 when a definition lacks it.
				newValue = (int)Mathf.Lerp(original.definition.GetAsFloat("droneDPS", 1), target.definition.GetAsFloat("droneDPS", 1), delta);
				UpdatePropertyText("damage", newValue.ToString());
			}
			else
			{
				float originalDmg = RulesManager.Instance.Rooms_GetDamage(original.definition);
				float newDmg = RulesManager.Instance.Rooms_GetDamage(target.definition);
				
				newValue = (int)Mathf.Lerp(originalDmg, newDmg, delta);
				UpdatePropertyText("damage", newValue.ToString());
			}
		}
		else
		{
			// Parallel arrays: fields are definition keys and properties the row keys, so
			// repairRate maps to the "repair" row. The stat is picked from target, and original's
			// value defaults to 0, so a stat gained on the target animates up from 0.
			string[] fields = new string[]{"repair", "shield", "flare", "repairRate", "stunDuration"};
			string[] properties = new string[]{"repair", "shield", "flare", "repair", "stunDuration"};
	
			bool found = false;
			for (int i = 0; i < fields.Length && !found; ++i)
			{
				string roomTag = target.definition.Get(fields[i]);
				if (!string.IsNullOrEmpty(roomTag))
				{
					float originalValue = original.definition.GetAsFloat(fields[i],0);
					float newValue2 = target.definition.GetAsFloat(fields[i],0);
					int lerpValue = (int)Mathf.Lerp(originalValue, newValue2, delta);
					UpdatePropertyText(properties[i], lerpValue.ToString());
					found = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing when no row has that key, e.g. when the third row was destroyed; the label
	/// colour is left unchanged.
	/// </summary>
	public void UpdatePropertyText(string propertyName, string propertyText, string fieldName = "Value1")
	{
		if (propertyObjects.ContainsKey(propertyName))
		{
			SetPropertyText(propertyObjects[propertyName], fieldName, propertyText);
		}
	}
	
	/// <summary>
	/// Returns the first definition, in dictionary enumeration order, whose "variableName" equals
	/// name, or null if none does.
	/// </summary>
	public DefinitionNode GetDefForVariableName(string name)
	{
		foreach(KeyValuePair<string, DefinitionNode> item in uiDefs)
		{
			if (item.Value.Get("variableName") == name)
			{
				return item.Value;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns an empty string when no definition matches.
	/// </summary>
	public string GetValueFromDefAndVariable(string variableName, string fieldName)
	{
		DefinitionNode node = GetDefForVariableName(variableName);
		if (node != null)
		{
			return node.Get(fieldName);	
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Transform.Find looks up a child by name; a missing child or label is silently skipped.
	/// </summary>
	private void SetPropertyText(GameObject parent, string field, string value)
	{
		Transform trans = parent.transform.Find(field);
		
		if (trans != null)
		{
			UILabel label = trans.GetComponent<UILabel>();
			if (label != null)
			{
				label.SetText(value);
			}
		}
	}
	
	/// <summary>
	/// Same as above, but also tints the label.
	/// </summary>
	private void SetPropertyText(GameObject parent, string field, string value, Color color)
	{
		Transform trans = parent.transform.Find(field);
		if (trans != null)
		{
			UILabel label = trans.GetComponent<UILabel>();
			if (label != null)
			{
				label.SetText(value);
				label.color = color;
			}
		}
	}
	
	private void HideField(GameObject parent, string field)
	{
		Transform trans = parent.transform.Find(field);
		
		if (trans != null)
		{
			trans.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// The old size is captured before the sprite swap because MakePixelPerfect resizes to the new
	/// sprite's native size; the old size is then handed to OptimizeImageScale.
	/// </summary>
	private void SetPropertyIcon(GameObject parent, string iconName, Color color, bool isTexture = false)
	{
		Transform trans = parent.transform.Find("Icon");
		
		if (trans != null)
		{
			UISprite sprite = trans.GetComponent<UISprite>();
			if (sprite != null)
			{
				Vector2 sourceSize = new Vector2(sprite.width, sprite.height);
				sprite.spriteName = iconName;
				sprite.color = color;
				sprite.MakePixelPerfect();
				
				MyUtils.OptimizeImageScale(sprite, sourceSize);
			}
		}
	}
	
	/// <summary>
	/// Places Icon, Value1 and Title in a line centred on x = 0, puts Value2 under Value1 and
	/// Description under Title with left edges aligned, then shifts the whole row by the container
	/// offset. The Icon, Value1 and Title children must exist and be active.
	/// </summary>
	private void RepositionFields(GameObject parent)
	{
		Transform trans;
		trans = parent.transform.Find("Icon");
		
		UISprite iconSprite = trans.GetComponentInChildren<UISprite>();
		
		trans = parent.transform.Find("Value1");
		UILabel value1Label = trans.GetComponentInChildren<UILabel>();
		// Each label is shrunk to its rendered text width plus 2.
		value1Label.width = Mathf.RoundToInt(value1Label.printedSize.x) + 2;
		
		trans = parent.transform.Find("Title");
		UILabel titleLabel = trans.GetComponentInChildren<UILabel>();
		titleLabel.width = Mathf.RoundToInt(titleLabel.printedSize.x) + 2;
		
		trans = parent.transform.Find("Value2");
		UILabel value2Label = null;
		UILabel descLabel = null;
		
		// GetComponentInChildren skips inactive objects, so a field hidden by HideField yields
		// null and is left out of the layout.
		value2Label = trans.GetComponentInChildren<UILabel>();
		if (value2Label != null)
		{
			value2Label.width  = Mathf.RoundToInt(value2Label.printedSize.x) + 2;
		}
		
		trans = parent.transform.Find("Description");
		descLabel = trans.GetComponentInChildren<UILabel>();
		if (descLabel != null)
		{
			descLabel.width = Mathf.RoundToInt(descLabel.printedSize.x) + 2;
		}
		
		float padding = 5f;
		float maxXPos = 0;
		
		// Where the elements should be at
		float titleXPos = (iconSprite.width + value1Label.width + titleLabel.width + padding * 2) / 2;
		float value2XPos = 0;
		
		if (value2Label != null)
		{
			value2XPos += value2Label.width;
		}
		if (descLabel != null)
		{
			value2XPos += descLabel.width;
		}
		value2XPos /= 2;
		
		
		if (titleXPos > value2XPos)
		{
			maxXPos = titleXPos;
		}
		else
		{
			maxXPos = value2XPos;
		}
		
		Vector3 iconPos = iconSprite.transform.localPosition;
		// The icon's left edge lands on -maxXPos, and each later centre moves by half of both
		// neighbours' widths plus padding. With the numbers above: icon -45, Value1 -45+27.5 =
		// -17.5, Title -17.5+42.5 = 25.
		iconPos.x = -maxXPos + (iconSprite.width) / 2f;
		iconSprite.transform.localPosition = iconPos;
		
		iconPos.x += (iconSprite.width + value1Label.width + padding) / 2;
		value1Label.transform.localPosition = iconPos;
		
		iconPos.x += (value1Label.width + titleLabel.width + padding) / 2;
		titleLabel.transform.localPosition = iconPos;
		
		if (value2Label != null)
		{
			iconPos = value2Label.transform.localPosition;
			// The centre is placed so Value2's left edge matches Value1's left edge.
			iconPos.x = value1Label.transform.localPosition.x + (-value1Label.width + value2Label.width) / 2f;
			value2Label.transform.localPosition = iconPos;
			iconPos.x += value2Label.width / 2f;
		}

		if (descLabel != null)
		{
			iconPos = descLabel.transform.localPosition;
			iconPos.x = titleLabel.transform.localPosition.x + (-titleLabel.width + descLabel.width) / 2f;
			descLabel.transform.localPosition = iconPos;
		}
		
		Rect propertyContainerRect = MyUtils.GetContainerRect(parent, true);
		float halfWidth = propertyContainerRect.width / 2;
		float containerAbsPos = Mathf.Abs(propertyContainerRect.x);
		
		maxXPos = 0;
		// Both branches yield minus the gap between |x| and half the width, so every child moves
		// left by that gap; e.g. width 120 with x of -50 or -70 shifts all children by -10.
		if (containerAbsPos != halfWidth)
		{
			if (containerAbsPos < halfWidth)
			{
				maxXPos = (containerAbsPos - halfWidth);
			}
			else
			{
				maxXPos = (halfWidth - containerAbsPos);
			}
		}

		for (int i = 0; i < parent.transform.childCount; ++i)
		{
			trans = parent.transform.GetChild(i);
			iconPos = trans.transform.localPosition;
			iconPos.x += maxXPos;
			trans.transform.localPosition = iconPos;
		}
	}
}
