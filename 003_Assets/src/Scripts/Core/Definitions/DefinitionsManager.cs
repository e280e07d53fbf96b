/*
 * Holds the definitions by category and sku, built by LoadDefinitions from the rules files listed
 * in the shipped and saved asset tables. A file from a finished download is read from the
 * persistent data folder, and any other file from Resources. All files merge into the same
 * categories, and a later entry for a sku replaces an earlier one. Once loading is done, the rules
 * and the asset loader are set up from these definitions. The lookups read this table, and
 * GetDefinitions creates an empty category when asked for one that does not exist.
 */
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

public class DefinitionsManager
{
	private static DefinitionsManager instance;
	private Dictionary<string, Dictionary<string, DefinitionNode>> categories = new Dictionary<string, Dictionary<string, DefinitionNode>>();
	private bool ready;

	public static DefinitionsManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new DefinitionsManager();
			}
			return instance;
		}
	}

	public bool IsReady()
	{
		return ready;
	}

	public void LoadDefinitions()
	{
		// Reloading starts from an empty table, so categories created by lookups before this point
		// are dropped as well.
		categories.Clear();
		HashSet<string> downloaded = new HashSet<string>();
		foreach (string file in GetRulesFiles(downloaded))
		{
			string text = null;
			string path = Application.persistentDataPath + "/" + file;
			if (downloaded.Contains(file) && File.Exists(path))
			{
				text = File.ReadAllText(path);
			}
			else
			{
				// Resources paths carry no extension, e.g. "rules/ships.json" is loaded as
				// "rules/ships".
				string res = file.Contains(".") ? file.Substring(0, file.LastIndexOf('.')) : file;
				TextAsset asset = Resources.Load(res, typeof(TextAsset)) as TextAsset;
				if (asset != null)
				{
					text = asset.text;
				}
			}
			// A missing or empty file is logged and skipped, and loading goes on with the
			// remaining files.
			if (string.IsNullOrEmpty(text))
			{
				Debug.LogError("[DefinitionsManager] rules file not found: " + file);
				continue;
			}
			JSONClass json = JSON.Parse(text) as JSONClass;
			if (json == null)
			{
				Debug.LogError("[DefinitionsManager] rules file not valid: " + file);
				continue;
			}
			foreach (KeyValuePair<string, JSONNode> cat in json.m_Dict)
			{
				Dictionary<string, DefinitionNode> defs;
				if (!categories.TryGetValue(cat.Key, out defs))
				{
					defs = new Dictionary<string, DefinitionNode>();
					categories[cat.Key] = defs;
				}
				JSONClass skus = cat.Value.AsObject;
				if (skus == null)
				{
					continue;
				}
				foreach (KeyValuePair<string, JSONNode> def in skus.m_Dict)
				{
					DefinitionNode node = new DefinitionNode();
					node.category = cat.Key;
					node.SetValue("sku", def.Key);
					JSONClass props = def.Value.AsObject;
					if (props != null)
					{
						foreach (KeyValuePair<string, JSONNode> p in props.m_Dict)
						{
							node.SetValue(p.Key, p.Value.Value);
						}
					}
					// A sku seen again in a later file replaces the earlier node completely; its
					// properties are not merged.
					defs[def.Key] = node;
				}
			}
		}
		// ready turns true only after all files have been read, and before the rules and the asset
		// loader are built.
		ready = true;
		RulesManager.Instance.LoadRules();
		// The asset loader's table of local resources comes from the definitions.
		InstanceManager.AssetLoader.Initialize();
		InstanceManager.AssetLoader.ResourcesChecker();
	}

	// The rules files of the shipped and the saved assets tables; those of the saved one (a finished download) go into downloaded.
	private static List<string> GetRulesFiles(HashSet<string> downloaded)
	{
		List<string> files = new List<string>();
		List<string> luts = new List<string>();
		TextAsset shipped = Resources.Load("assetsLUT", typeof(TextAsset)) as TextAsset;
		if (shipped != null)
		{
			luts.Add(shipped.text);
		}
		string saved = ResourceLoader.GetSavedAssetsLUTsFilePath();
		if (File.Exists(saved))
		{
			luts.Add(File.ReadAllText(saved));
		}
		foreach (string lut in luts)
		{
			JSONClass json = JSON.Parse(lut) as JSONClass;
			if (json == null)
			{
				continue;
			}
			foreach (JSONNode server in json.m_Dict.Values)
			{
				JSONClass entries = server.AsObject;
				if (entries == null)
				{
					continue;
				}
				foreach (string key in entries.m_Dict.Keys)
				{
					// Each file is listed once, in first-seen order, with the shipped table read
					// first.
					if (key.StartsWith("rules/") && !files.Contains(key))
					{
						files.Add(key);
					}
					// Every key of the saved table is marked as downloaded, rules files or not.
					if (luts.Count > 1 && lut == luts[1])
					{
						downloaded.Add(key);
					}
				}
			}
		}
		return files;
	}

	public Dictionary<string, DefinitionNode> GetDefinitions(string category)
	{
		Dictionary<string, DefinitionNode> defs;
		if (!categories.TryGetValue(category, out defs))
		{
			// kept, so that what is added to it (the asset loader's resources table) stays
			categories[category] = defs = new Dictionary<string, DefinitionNode>();
		}
		return defs;
	}

	public DefinitionNode GetDefinitionFromCategory(string category, string sku)
	{
		DefinitionNode node = null;
		if (sku != null)
		{
			// A null sku gives null without touching the table.
			GetDefinitions(category).TryGetValue(sku, out node);
		}
		return node;
	}

	public DefinitionNode GetDefinition(string sku)
	{
		foreach (Dictionary<string, DefinitionNode> defs in categories.Values)
		{
			DefinitionNode node;
			// The first category holding the sku, in the table's order, wins; a null sku finds
			// nothing.
			if (sku != null && defs.TryGetValue(sku, out node))
			{
				return node;
			}
		}
		return null;
	}

	public string GetCategoryForSku(string sku)
	{
		DefinitionNode node = GetDefinition(sku);
		return node != null ? node.category : null;
	}

	public List<string> GetSkuList(string category)
	{
		// A new list on each call, so callers may change it freely.
		return new List<string>(GetDefinitions(category).Keys);
	}

	public List<DefinitionNode> GetDefinitionsListByVariable(string category, string variable, string value)
	{
		List<DefinitionNode> list = new List<DefinitionNode>();
		foreach (DefinitionNode node in GetDefinitions(category).Values)
		{
			// Matches on exact string equality; a missing property counts as the empty string.
			if (node.Get(variable) == value)
			{
				list.Add(node);
			}
		}
		return list;
	}

	public DefinitionNode GetDefinitionByVariable(string category, string variable, string value)
	{
		List<DefinitionNode> list = GetDefinitionsListByVariable(category, variable, value);
		return list.Count > 0 ? list[0] : null;
	}

	public List<DefinitionNode> GetDefinitionsWithType(string category, string type)
	{
		List<DefinitionNode> list = GetDefinitionsListByVariable(category, "type", type);
		List<DefinitionNode> sorted = new List<DefinitionNode>();
		foreach (DefinitionNode node in list)
		{
			int i = sorted.Count;
			// Insertion by levelId keeps equal levels in the order they were found, e.g. levels 3,
			// 1, 2 come out as 1, 2, 3.
			while (i > 0 && sorted[i - 1].GetAsInt("levelId") > node.GetAsInt("levelId"))
			{
				i--;
			}
			sorted.Insert(i, node);
		}
		return sorted;
	}

	public DefinitionNode GetMaxLevelByType(string category, string type)
	{
		List<DefinitionNode> list = GetDefinitionsWithType(category, type);
		// The last entry of the sorted list, so the one with the highest levelId; null when the
		// type has no entries.
		return list.Count > 0 ? list[list.Count - 1] : null;
	}
}
