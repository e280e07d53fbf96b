/*
 * Builds a catalog of prefabs under Resources/Prefabs, either from the path list in a "profiler"
 * TextAsset or by walking the Assets/Resources/Prefabs folders, and gives each prefab a type from
 * its folder. Room, ship and character definitions are then matched by path: a match attaches the
 * definition to the catalog entry, and a definition with no match goes into the missing list.
 * Room, Ship and Potato entries left without a definition form the not-used list. PrepareResources
 * builds all three lists once, and every public getter calls it first. Build followed by one
 * Update per frame loads each build scene in turn and then reloads the scene that was active.
 */
#define PROFILER
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System.IO;

public class SSProfiler
{
	/// <summary>
	/// Holds the set of enabled types without duplicates; None is never stored.
	/// </summary>
	public class PrefabTypeFilter
	{
		List<EPrefabType> typesOn = new List<EPrefabType>();

		public PrefabTypeFilter()
		{

		}

		public void SetAllTypes(bool _enabled)
		{
			// Loops over the indices of prefabsTypeMax, which has seven entries, one for each
			// EPrefabType value 0..6; index 0 (None) is dropped by IsAValidType.
			for(int i = 0; i < prefabsTypeMax.Count; i++)
			{
				SetType((EPrefabType)i, _enabled);
			}
		}

		public void SetType(EPrefabType _type, bool _enabled)
		{
			if(_enabled)
				AddType(_type);
			else
				RemoveType(_type);
		}

		bool IsAValidType(EPrefabType _type)
		{
			return _type != EPrefabType.None;
		}

		void AddType(EPrefabType _type)
		{
			if(IsAValidType(_type) && !typesOn.Contains(_type))
			{
				typesOn.Add(_type);
			}
		}

		void RemoveType(EPrefabType _type)
		{
			if(IsAValidType(_type) && typesOn.Contains(_type))
			{
				typesOn.Remove(_type);
			}
		}

		/// <summary>
		/// None is never added, so prefabs typed None never pass.
		/// </summary>
		public bool MeetsFilter(EPrefabType _type)
		{
			return typesOn.Contains(_type);
		}
	}


	/// <summary>
	/// The numeric values index prefabsTypeMax, so Room is 1 and Other is 6.
	/// </summary>
	public enum EPrefabType
	{
		None = 0,
		Room,
		Ship,
		Sector,
		Potato,
		Scenes,
		Other
	}

	public class Prefab
	{
		public string path;
		public string name;
		public EPrefabType type;
		public DefinitionNode def;

		/// <summary>
		/// Size in bytes; Setup resets it to 0.
		/// </summary>
		public uint bytes;

		// Constructor
		public Prefab()
		{
			
		}

		public void Setup(string _path, string _name, EPrefabType _type, DefinitionNode _def)
		{
			this.path = _path;
			this.name = _name;
			this.type = _type;
			this.def = _def;

			this.bytes = 0;
		}

		/// <summary>
		/// Worked example: 1,500,000 bytes / 1048576 = 1.4305..., rounded to 1.43.
		/// </summary>
		double GetMegabytes()
		{
			// Convert it to Megabytes.
			// 1 MB = 1048576,0 Bytes
			double value = bytes/1048576.0;
			value = System.Math.Round(value, 2); // Rounds to closest

			return value;
		}

		public JSONNode ToJSON()
		{
			JSONNode aux = new JSONClass();
			aux.Add("id", new JSONData(name));
			aux.Add("size", new JSONData(GetMegabytes()));
			aux.Add("type", new JSONData(type.ToString()));

			return aux;
		}

		public string FullPrefabName
		{
			// path already ends with "/", so "Prefabs/Ships/" + name gives the key that ProcessDef
			// and GetPrefabInCatalog compare against.
			get { return this.path + this.name; }
		}

		/// <summary>
		/// Only Room, Ship and Potato entries can be unused, and they count as used once ProcessDef
		/// attaches a definition.
		/// </summary>
		public bool IsUsed()
		{
			if(!CanTypeBeReportedAsNotUsed()) return true;

			return this.def != null;
		}

		bool CanTypeBeReportedAsNotUsed()
		{
			return type == SSProfiler.EPrefabType.Room ||
					type == SSProfiler.EPrefabType.Ship ||
					type == SSProfiler.EPrefabType.Potato;
		}

		/// <summary>
		/// Other entries are left out of the assets that SendReport posts.
		/// </summary>
		public bool IsCalculateSizeEnabled()
		{
			return type != SSProfiler.EPrefabType.Other;
		}
	}

	enum EMode
	{
		None = 0,
		GeneratingPrefabsFromScenes,
	}
	/// <summary>
	/// Only Build and Update change the mode, and NotifyLevelWasLoaded acts only while scenes are
	/// being generated.
	/// </summary>
	EMode mode = EMode.None;

	// Scene prefab generation
	int loadingScenesIndex = -1;
	/// <summary>
	/// NotifyLevelWasLoaded sets this flag, and the next Update clears it and advances
	/// loadingScenesIndex by one.
	/// </summary>
	bool loadingSceneIndexNeedsToAdvance = false;
	string profilerSceneName;

	// Flag checking if we should generate the assets file.
	bool isResourcesFileGenerated = false;

	// Resources
	List<Prefab> resourcesPrefabs = null;
	/// <summary>
	/// Both lists stay null until a getter triggers PrepareResources.
	/// </summary>
	List<Prefab> resourcesNotUsedPrefabs = null;
	List<Prefab> resourcesMissingPrefabs = null;

	const float SIZE_INFINITY = 10000;
	/// <summary>
	/// Has one entry per EPrefabType value; its count drives the type loops, and its values are
	/// sent as "max" rules.
	/// </summary>
	static List<float> prefabsTypeMax = new List<float> {0,0,0,0,0,0,0};

	static Dictionary<string, int> vn = null;

	// --------------- TOOLS to create prefabs from scenes ---------------------

	public void CreatePrefabFromScene(GameObject _go)
	{

	}

	public void NotifyProfilerSceneLoaded()
	{
		
	}

	public void NotifyProfilerSceneDestroyed()
	{
	}

	public void NotifyLevelWasLoaded()
	{
		if(mode == EMode.GeneratingPrefabsFromScenes)
		{
			loadingSceneIndexNeedsToAdvance = true;
		}
	}

	// TOOL!
	public void Build()
	{
		SetMode(EMode.GeneratingPrefabsFromScenes);
		profilerSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		// Starting at -1 and notifying right away means the next Update moves to index 0 and loads
		// the first build scene.
		loadingScenesIndex = -1;
		NotifyLevelWasLoaded();
	}

	void SetMode(EMode _value)
	{
		mode = _value;
	}

	// -------------------------------------------------------------------------

	public static int GetPrefabTypesCount()
	{
		return prefabsTypeMax.Count;
	}

	public bool IsResourcesFileGenerated
	{
		get { return isResourcesFileGenerated; }
	}

	public void SendReport()
	{
		JSONNode request = new JSONClass();

        JSONArray assets = new JSONArray();
		// The request takes the shape {"assets":[...],"rules":[{"type","max"}, ...]}.
		request.Add("assets", assets);

		// Add resources prefabs
		List<Prefab> resources = GetResourcesPrefabs();
		if(resources != null)
		{
			int count = resources.Count;
			for(int i = 0; i < count; ++i)
			{
				if(resources[i].IsCalculateSizeEnabled())
				{
					assets.Add(resources[i].ToJSON());
				}
			}
		}

		JSONArray rules = new JSONArray();
		request.Add("rules", rules);

		if(prefabsTypeMax != null)
		{
			int count = prefabsTypeMax.Count;
			for(int i = 0; i < count; i++)
			{
				EPrefabType type = (EPrefabType)i;
				// Skipping None leaves one rule for each of the six real types.
				if(type != EPrefabType.None)
				{
					JSONNode rule = new JSONClass();
					rule.Add("type", new JSONData(type.ToString()));
					rule.Add("max", new JSONData(prefabsTypeMax[i]));
					rules.Add(rule);
				}
			}
		}

		Debug.Log("report = " + request.ToString());
		// The cast holds because request was created as a JSONClass.
		InstanceManager.RequestNetwork.DebugMemoryMonitor((JSONClass)request);
	}
		
	void PrepareResources()
	{
		// The build runs once; ClearResources nulls only resourcesPrefabs, so the next call
		// rebuilds all three lists.
		if(resourcesPrefabs == null)
		{
			resourcesPrefabs = new List<Prefab>();

			// We will test if we have a resources file generated for better iteration time.
			bool trustResourcesFile = true;
			string resourcesFileName = "profiler";
			TextAsset asset = Resources.Load(resourcesFileName, typeof(TextAsset)) as TextAsset;
			// Each entry in the file's "assets" array is a path such as "Prefabs/Rooms/Name",
			// which PopulateResourcesPrefab parses the same way as paths found on disk.
			if(trustResourcesFile && asset != null)
			{
				isResourcesFileGenerated = true;

				Log("Assets read from " + resourcesFileName);
				JSONNode aux = JSON.Parse(asset.text);
				if(aux != null)
				{
					JSONArray paux = aux["assets"].AsArray;
					int count = paux.Count;
					for(int i = 0; i < count; i++)
					{
						PopulateResourcesPrefab(paux[i].Value);
					}
				}
			}
			else
			{
				Log("Assets read from directory");
				// An empty path starts the walk at Assets/Resources/Prefabs itself.
				PopulateResourcesPrefabFilesInDirectory(string.Empty);
			}

			// Populate prefabs missing.
			resourcesMissingPrefabs = new List<Prefab>();
			{
				string name, path;

				EPrefabType type;

				// Rooms
				Dictionary<string, DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitions("rooms");
				if(defs != null)
				{
					type = EPrefabType.Room;

					foreach(KeyValuePair<string, DefinitionNode> kp in defs)
					{
						// Rooms and ships take their prefab name from "assetName", characters from
						// "prefab".
						name = kp.Value.Get("assetName");
						path = "Prefabs/Rooms/";
						ProcessDef(kp.Value, path, name, type);
					}
				}

				// Ships
				defs = DefinitionsManager.Instance.GetDefinitions("ships");
				if(defs != null)
				{
					type = EPrefabType.Ship;

					foreach(KeyValuePair<string, DefinitionNode> kp in defs)
					{
						name = kp.Value.Get("assetName");
						path = "Prefabs/Ships/";
						ProcessDef(kp.Value, path, name, type);
					}
				}

				// Potatoes
				defs = DefinitionsManager.Instance.GetDefinitions("characters");
				if(defs != null)
				{
					type = EPrefabType.Potato;

					foreach(KeyValuePair<string, DefinitionNode> kp in defs)
					{
						name = kp.Value.Get("prefab");
						path = "Prefabs/Characters/";
						ProcessDef(kp.Value, path, name, type);
					}
				}
			}

			// Find out assets in Resources.Prefabs not used.
			resourcesNotUsedPrefabs = new List<Prefab>();
			int resourcesCount = resourcesPrefabs.Count;

			Log("Prefabs not used:");

			// This runs after every definition is attached; run earlier, it would report every
			// Room, Ship and Potato entry as unused.
			for(int i = 0; i < resourcesCount; ++i)
			{
				if(!resourcesPrefabs[i].IsUsed())
				{
					Log(resourcesPrefabs[i].FullPrefabName);
					if(!resourcesNotUsedPrefabs.Contains(resourcesPrefabs[i]))
					{
						resourcesNotUsedPrefabs.Add(resourcesPrefabs[i]);
					}
				}
			}
		}
	}

	void ClearResources()
	{
		resourcesPrefabs = null;
	}

	// --------------- TOOLS to create resources file ---------------------

	void GenerateResourcesFile()
	{
		
	}

	void ProcessDef(DefinitionNode _def, string _directoryName, string _prefabName, EPrefabType _type)
	{
		string prefabFullName = _directoryName + _prefabName;
		Prefab prefabInCatalog = GetPrefabInResourcesCatalog(prefabFullName);
		if(prefabInCatalog == null)
		{
			if(GetPrefabInCatalog(prefabFullName, resourcesMissingPrefabs) == null)
			{
				Prefab missingPrefab =  new Prefab();
				missingPrefab.Setup(_directoryName, _prefabName, _type, _def);

				// Add to the missing catalog.
				resourcesMissingPrefabs.Add(missingPrefab);
			}
		}
		else
		{
			// Attaching the definition marks the entry used; a later definition with the same full
			// name replaces it.
			prefabInCatalog.def = _def;
		}
	}

	void PopulateResourcesPrefabFilesInDirectory(string _directoryPath)
	{
		// _directoryPath is either empty or starts with "/", so "/Rooms" reads
		// Assets/Resources/Prefabs/Rooms and builds the prefix "Prefabs/Rooms/".
		string fullPath = "Assets/Resources/Prefabs" + _directoryPath;
		DirectoryInfo dir = new DirectoryInfo(fullPath);

		// Populate Files
		FileInfo[] fileInfo = dir.GetFiles("*");
		for(int i = 0; i < fileInfo.Length; ++i)
		{
			if(fileInfo[i].Extension == ".prefab")
			{
				// Keeps only the text before the first dot, so "a.b.prefab" becomes "a".
				string filePathname = fileInfo[i].Name.Split('.')[0];
				string prefabsDirectoryPath = "Prefabs" + _directoryPath + "/";
				
				PopulateResourcesPrefab(prefabsDirectoryPath + filePathname);
			}
		}

		// Populate Directory and Files recursively
		DirectoryInfo[] dirInfo = dir.GetDirectories();
		for(int i = 0; i < dirInfo.Length; ++i)
		{
			// Atlas folders are skipped at every depth.
			if(dirInfo[i].Name != "Atlas")
			{
				PopulateResourcesPrefabFilesInDirectory(_directoryPath + "/" + dirInfo[i].Name);
			}
		}
	}

	void PopulateResourcesPrefab(string _fullPath)
	{
		_fullPath = _fullPath.Split('.')[0]; // Cut extension .prefab
		string[] fullPathArray = _fullPath.Split('/');
		int i;
		int count = fullPathArray.Length;
		string prefabName = fullPathArray[count - 1];
		string directory = string.Empty;
		string pathWithoutPrefabName = string.Empty;

		// Trace for "Prefabs/Rooms/Lobby": prefabName is "Lobby", directory is "/Rooms" because
		// the first segment is skipped, and pathWithoutPrefabName is "Prefabs/Rooms/".
		for(i = 0; i < count - 1; i++)
		{
			if(i > 0)
				directory += "/" + fullPathArray[i];
			pathWithoutPrefabName += fullPathArray[i] + "/";
		}

		// The full path is compared with FullPrefabName, so a prefab listed twice is added only
		// once.
		if(!IsPrefabNameInResourcesCatalog(_fullPath))
		{
			EPrefabType type;
			// Only these exact single-level folders map to their types, so "/Rooms/Sub" becomes
			// Other, while any directory containing "/Characters" becomes Potato.
			switch(directory)
			{
				case "/Rooms": type = EPrefabType.Room; break;
				case "/Ships": type = EPrefabType.Ship; break;
				case "/WorldMapSectors": type = EPrefabType.Sector; break;
				case "/Temp": type = EPrefabType.Scenes; break;
				default:
					if(directory.Contains("/Characters"))
					{
						type = EPrefabType.Potato;
					}
					else
					{
						type = EPrefabType.Other;
					}
					break;
			}
			
			Prefab prefab = new Prefab();
			// The definition starts null; ProcessDef attaches it later.
			prefab.Setup(pathWithoutPrefabName, prefabName, type, null);
			resourcesPrefabs.Add(prefab);
		}
	}

	bool IsPrefabNameInResourcesCatalog(string _fullName)
	{
		return GetPrefabInResourcesCatalog(_fullName) != null;
	}

	Prefab GetPrefabInCatalog(string _name, List<Prefab> _list)
	{
		Prefab findItem = null;
		if(_list != null)
		{
			int count = _list.Count;
			// Linear scan that stops at the first entry whose full name matches; a null list gives
			// null.
			for(int i = 0; i < count && findItem == null; i++)
			{
				if(_name == _list[i].FullPrefabName)
				{
					findItem = _list[i];
				}
			}
		}
		return findItem;
	}

	Prefab GetPrefabInResourcesCatalog(string _name)
	{
		return GetPrefabInCatalog(_name, resourcesPrefabs);
	}

	public List<Prefab> GetResourcesPrefabs(PrefabTypeFilter _filter = null)
	{
		PrepareResources();

		// Each call returns a new list, but it holds the same Prefab objects as the catalog.
		List<Prefab> itemsWilMeetFilter = new List<Prefab>();

		int count = resourcesPrefabs.Count;
		for(int i = 0; i < count; ++i)
		{
			if(_filter == null || _filter.MeetsFilter(resourcesPrefabs[i].type))
			{
				itemsWilMeetFilter.Add(resourcesPrefabs[i]);
			}
		}

		return itemsWilMeetFilter;
	}

	public List<Prefab> GetResourcesNotUsedPrefabs()
	{
		PrepareResources();
		// Returns the internal list itself, not a copy.
		return resourcesNotUsedPrefabs;
	}

	public List<Prefab> GetResourcesMissingPrefabs()
	{
		PrepareResources();
		return resourcesMissingPrefabs;
	}

	public static void Log(string _value)
	{
		Debug.Log("[PROFILER] " + _value);
	}

	public void Update()
	{
		// We need a frame between checks because otherwise when unload scenes we get an extra error message "resource not found"
		if(loadingSceneIndexNeedsToAdvance)
		{
			loadingSceneIndexNeedsToAdvance = false;
			loadingScenesIndex++;

			// Once every build scene has been visited, it leaves generation mode, drops the
			// catalog and reloads the starting scene.
			if(loadingScenesIndex == BuildSettings.scenes.Length)
			{
				SetMode(EMode.None);
				ClearResources();

				GenerateResourcesFile();

				UnityEngine.SceneManagement.SceneManager.LoadScene(profilerSceneName);
			}
			else
			{
				string sceneName = BuildSettings.GetSceneByIndex(loadingScenesIndex, true);
				// The starting scene is not reloaded; it is re-flagged so the next Update moves
				// straight to the following index.
				if(sceneName == profilerSceneName)
				{
					NotifyLevelWasLoaded();
				}
				else
				{
					UnityEngine.SceneManagement.SceneManager.LoadScene(BuildSettings.GetSceneByIndex(loadingScenesIndex, true));
				}
			}
		}
	}
}
