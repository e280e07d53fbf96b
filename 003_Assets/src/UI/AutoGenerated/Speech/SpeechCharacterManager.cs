/*
 * Turns a character definition id into the name text id, prefab name and skin name that SpeechView
 * hands to its character view.
 */
using UnityEngine;
using SimpleJSON;

public class SpeechCharacterManager
{
	public const string NPC_CHINESE_GIRL = "npc_mm_crew_tamiko";
	
	public SpeechCharacterManager()
	{
		
	}
	
	public void profileToData(string _sku, ref SSString _name, out string _prefabName, out string _skinName)
	{
		RulesManager rules = RulesManager.Instance;
		DefinitionNode characterDef = DefinitionsManager.Instance.GetDefinition(_sku);
		
		// An unknown id clears the name text and yields null prefab and skin names.
		if (characterDef != null)
		{
			string _nameTid = rules.GetCharacterTidName(characterDef);
			_name.Tid = _nameTid;
			_prefabName = rules.GetCharacterPrefabName(characterDef);
			_skinName = rules.GetCharacterSkinName(characterDef);
		}
		else
		{
			_name.Text = null;
			_prefabName = null;
			_skinName = null;
		}
	}
}
