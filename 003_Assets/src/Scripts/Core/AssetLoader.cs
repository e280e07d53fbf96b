/*
 * Resolves resource ids to Unity objects, either through Resources for entries flagged isLocal or
 * out of the asset bundle named in the entry. Initialize must run first: it reads the resources
 * definitions and the manifest, taking them from the persistent cache when the config allows it
 * and the file exists, and otherwise, in the editor, from the project's AssetBundles folder.
 * ResourcesChecker then adds local entries derived from game definitions. Load works
 * synchronously, while LoadAsync runs a coroutine and reports through a callback. Bundles are
 * shared through a reference-counted dictionary: every get raises a count, every return lowers it,
 * and a bundle is unloaded at zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AssetLoader : MonoBehaviour
{
	/// <summary>
	/// Shared entry for one bundle in loadedBundles. count is how many callers currently hold it,
	/// and assetBundle stays null while an asynchronous load is still in flight.
	/// </summary>
	public class AssetBundleRef
	{
		public string name = string.Empty;

		public AssetBundle assetBundle;

		public int count;

		public bool IsLoaded()
		{
			return assetBundle != null;
		}
	}

	/// <summary>
	/// Receives the loaded object, which is null if the id is unknown or loading failed, together
	/// with the id that LoadAsync returned.
	/// </summary>
	public delegate void Callback(UnityEngine.Object go, int id);

	private delegate void BundleAsyncCallback(AssetBundleRef bundle);

	private Dictionary<string, DefinitionNode> resourcesDef;

	private int nextAssetId;

	private AssetBundleManifest manifest;

	private string platformFolder = string.Empty;

	private Dictionary<string, AssetBundleRef> loadedBundles = new Dictionary<string, AssetBundleRef>();

	private static string CHANNNEL_LOG = "[AssetLoader] ";

	private bool IsEditor()
	{
		return Application.isEditor;
	}

	public void Initialize()
	{
		string assetLoaderPlatform = GetAssetLoaderPlatform();
		// Editor bundles are read from dataPath plus /AssetBundles/android/, since
		// GetAssetLoaderPlatform returns android.
		platformFolder = "/AssetBundles/" + assetLoaderPlatform + "/";
		nextAssetId = 0;
		resourcesDef = DefinitionsManager.Instance.GetDefinitions("resources");
		// A missing definitions table becomes an empty dictionary, so lookups and ResourcesChecker
		// can use it without null checks.
		if (resourcesDef == null)
		{
			resourcesDef = new Dictionary<string, DefinitionNode>();
		}
		manifest = null;
		// The manifest bundle is named after the platform, so its cache path is persistentDataPath
		// plus /android/android.
		string text = GetBundleCacheLocation() + assetLoaderPlatform;
		byte[] array = null;
		Log("Initialize " + text + " fileInCache = " + File.Exists(text) + " config.BundlesFromCache = " + InstanceManager.Config.getBundlesFromCache());
		if (File.Exists(text) && InstanceManager.Config.getBundlesFromCache())
		{
			array = File.ReadAllBytes(text);
		}
		else if (IsEditor())
		{
			string text2 = Application.dataPath + platformFolder + assetLoaderPlatform;
			Log("editorPath = " + text2);
			if (File.Exists(text2))
			{
				array = File.ReadAllBytes(text2);
			}
		}
		if (array != null)
		{
			Log("memo is not null");
			AssetBundle assetBundle = AssetBundle.LoadFromMemory(array);
			if (assetBundle != null)
			{
				manifest = (assetBundle.LoadAsset("AssetBundleManifest") as AssetBundleManifest);
				// Unload(false) frees the bundle but keeps the manifest object already loaded from
				// it.
				assetBundle.Unload(false);
			}
			else if (BuildSettings.TARGET_ENVIRONMENT != 0)
			{
				LogError("I can not open BINARY DATA of assetBundle: '" + text + "'");
			}
		}
	}

	public static string GetAssetLoaderPlatform()
	{
		string result = string.Empty;
		result = "android";
		return result;
	}

	public static string GetBundleCacheLocation()
	{
		return Application.persistentDataPath + "/" + GetAssetLoaderPlatform() + "/";
	}

	/// <summary>
	/// Registers a local Resources path for each asset named by the ships, rooms, characters,
	/// ship_parts, ship_skins and factions definitions that is not already in resourcesDef, so
	/// existing entries win over derived ones. The first three tables are used without null checks,
	/// while the last three are skipped when absent.
	/// </summary>
	public void ResourcesChecker()
	{
		string text = string.Empty;
		Dictionary<string, DefinitionNode> definitions = DefinitionsManager.Instance.GetDefinitions("ships");
		foreach (KeyValuePair<string, DefinitionNode> item3 in definitions)
		{
			text = item3.Value.Get("assetName");
			if (!resourcesDef.ContainsKey(text))
			{
				DefinitionNode definitionNode = new DefinitionNode();
				definitionNode.SetValue("AssetName", "Prefabs/Ships/" + text);
				definitionNode.SetValue("isLocal", "true");
				resourcesDef.Add(text, definitionNode);
			}
		}
		Dictionary<string, DefinitionNode> definitions2 = DefinitionsManager.Instance.GetDefinitions("rooms");
		foreach (KeyValuePair<string, DefinitionNode> item4 in definitions2)
		{
			text = item4.Value.Get("assetName");
			if (!resourcesDef.ContainsKey(text))
			{
				DefinitionNode definitionNode2 = new DefinitionNode();
				definitionNode2.SetValue("AssetName", "Prefabs/Rooms/" + text);
				definitionNode2.SetValue("isLocal", "true");
				resourcesDef.Add(text, definitionNode2);
			}
			text = item4.Value.Get("iconName");
			if (!resourcesDef.ContainsKey(text))
			{
				DefinitionNode definitionNode3 = new DefinitionNode();
				// Rooms marked special take their icon from Textures instead of the UI prefab
				// folder.
				if (!item4.Value.GetAsBool("special", false))
				{
					definitionNode3.SetValue("AssetName", "Prefabs/UI/RoomIcons/" + text);
				}
				else
				{
					definitionNode3.SetValue("AssetName", "Textures/RoomIcons/" + text);
				}
				definitionNode3.SetValue("isLocal", "true");
				resourcesDef.Add(text, definitionNode3);
			}
		}
		Dictionary<string, DefinitionNode> definitions3 = DefinitionsManager.Instance.GetDefinitions("characters");
		foreach (KeyValuePair<string, DefinitionNode> item5 in definitions3)
		{
			text = item5.Value.Get("prefab");
			if (!resourcesDef.ContainsKey(text))
			{
				DefinitionNode definitionNode4 = new DefinitionNode();
				definitionNode4.SetValue("AssetName", "Prefabs/Characters/" + text);
				definitionNode4.SetValue("isLocal", "true");
				resourcesDef.Add(text, definitionNode4);
			}
		}
		Dictionary<string, DefinitionNode> definitions4 = DefinitionsManager.Instance.GetDefinitions("ship_parts");
		if (definitions4 != null)
		{
			foreach (KeyValuePair<string, DefinitionNode> item6 in definitions4)
			{
				text = item6.Value.Get("assetName");
				if (!resourcesDef.ContainsKey(text))
				{
					DefinitionNode definitionNode5 = new DefinitionNode();
					definitionNode5.SetValue("AssetName", "Prefabs/Ships/parts/" + text);
					definitionNode5.SetValue("isLocal", "true");
					resourcesDef.Add(text, definitionNode5);
				}
				text = item6.Value.Get("iconName");
				if (!resourcesDef.ContainsKey(text))
				{
					DefinitionNode definitionNode6 = new DefinitionNode();
					definitionNode6.SetValue("AssetName", "Textures/ShipParts/" + text);
					definitionNode6.SetValue("isLocal", "true");
					resourcesDef.Add(text, definitionNode6);
				}
			}
		}
		Dictionary<string, DefinitionNode> definitions5 = DefinitionsManager.Instance.GetDefinitions("ship_skins");
		if (definitions5 != null)
		{
			foreach (KeyValuePair<string, DefinitionNode> item7 in definitions5)
			{
				string text2 = item7.Value.Get("materials");
				string text3 = item7.Value.Get("path");
				// A skin lists comma-separated materials, and each one becomes its own entry under
				// the skin's path; for example, materials "a,b" with path "red/" give
				// Prefabs/Ships/skins/red/a and Prefabs/Ships/skins/red/b.
				string[] array = text2.Split(',');
				for (int i = 0; i < array.Length; i++)
				{
					text = array[i];
					if (!resourcesDef.ContainsKey(text))
					{
						DefinitionNode definitionNode7 = new DefinitionNode();
						definitionNode7.SetValue("AssetName", "Prefabs/Ships/skins/" + text3 + text);
						definitionNode7.SetValue("isLocal", "true");
						resourcesDef.Add(text, definitionNode7);
					}
				}
				text = item7.Value.Get("iconName");
				if (!resourcesDef.ContainsKey(text))
				{
					DefinitionNode definitionNode8 = new DefinitionNode();
					definitionNode8.SetValue("AssetName", "Textures/ShipParts/" + text);
					definitionNode8.SetValue("isLocal", "true");
					resourcesDef.Add(text, definitionNode8);
				}
			}
		}
		Dictionary<string, DefinitionNode> definitions6 = DefinitionsManager.Instance.GetDefinitions("factions");
		if (definitions6 == null)
		{
			return;
		}
		foreach (KeyValuePair<string, DefinitionNode> item8 in definitions6)
		{
			text = item8.Value.Get("character");
			if (!resourcesDef.ContainsKey(text))
			{
				DefinitionNode definitionNode9 = new DefinitionNode();
				definitionNode9.SetValue("AssetName", "Textures/UI/Factions/" + text);
				definitionNode9.SetValue("isLocal", "true");
				resourcesDef.Add(text, definitionNode9);
			}
		}
	}

	/// <summary>
	/// Returns null for unknown ids. For bundle entries it gets the bundle and all of its manifest
	/// dependencies, which raises each one's count. It then loads the asset and returns every
	/// bundle it took, so bundles nobody else holds unload again.
	/// </summary>
	public UnityEngine.Object Load(string resourceId)
	{
		UnityEngine.Object result = null;
		DefinitionNode value = null;
		if (resourcesDef.TryGetValue(resourceId, out value))
		{
			if (value.GetAsBool("isLocal", false))
			{
				result = Resources.Load(value.Get("AssetName"));
			}
			else
			{
				string bundleName = value.Get("BundleName");
				AssetBundleRef bundleSync = GetBundleSync(bundleName);
				if (bundleSync != null)
				{
					// A registered entry with no AssetBundle yet is still being loaded by a
					// coroutine, so the synchronous path gives up and releases the reference it
					// just took.
					if (!bundleSync.IsLoaded())
					{
						ReturnBundleSync(bundleSync);
						return result;
					}
					string[] directDependencies = manifest.GetDirectDependencies(bundleSync.assetBundle.name);
					directDependencies = manifest.GetAllDependencies(bundleName);
					List<AssetBundleRef> list = new List<AssetBundleRef>();
					for (int i = 0; i < directDependencies.Length; i++)
					{
						AssetBundleRef bundleSync2 = GetBundleSync(directDependencies[i]);
						if (bundleSync2 != null)
						{
							list.Add(bundleSync2);
						}
					}
					result = bundleSync.assetBundle.LoadAsset(value.Get("AssetName"), typeof(UnityEngine.Object));
					ReturnBundleSync(bundleSync);
					for (int j = 0; j < list.Count; j++)
					{
						ReturnBundleSync(list[j]);
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the id that the callback will receive, so callers can match results from overlapping
	/// requests; for example, the first two calls after Initialize return 0 and 1.
	/// </summary>
	public int LoadAsync(string resourceId, Callback _callback)
	{
		StartCoroutine(LoadAsyncCoroutine(resourceId, _callback, nextAssetId));
		nextAssetId++;
		return nextAssetId - 1;
	}

	private IEnumerator LoadAsyncCoroutine(string _resourceId, Callback _callback, int assetId)
	{
		// Waiting one frame means the callback never fires before LoadAsync has returned its id.
		yield return null;
		UnityEngine.Object go = null;
		DefinitionNode def ;
		if (resourcesDef.TryGetValue(_resourceId, out def))
		{
			if (def.GetAsBool("isLocal", false))
			{
				ResourceRequest request = Resources.LoadAsync(def.Get("AssetName"));
				yield return request;
				go = request.asset;
			}
			else
			{
				AssetBundleRef bundleRef = null;
				string bundleName = def.Get("BundleName");
				// Yielding the nested coroutine resumes here only after GetBundleAsync finishes,
				// and the delegate copies its result into a local.
				yield return StartCoroutine(GetBundleAsync(bundleName, delegate(AssetBundleRef bundle)
				{
					bundleRef = bundle;
				}));
				if (bundleRef != null)
				{
					// Dependencies are fetched one after another, each waiting for the previous
					// load to finish.
					string[] dependencies = manifest.GetAllDependencies(bundleRef.assetBundle.name);
					List<AssetBundleRef> dependenciesBundle = new List<AssetBundleRef>();
					for (int i = 0; i < dependencies.Length; i++)
					{
						AssetBundleRef dependenceBundleRef = null;
						yield return StartCoroutine(GetBundleAsync(dependencies[i], delegate(AssetBundleRef bundle)
						{
							dependenceBundleRef = bundle;
						}));
						if (dependenceBundleRef != null)
						{
							dependenciesBundle.Add(dependenceBundleRef);
						}
					}
					AssetBundleRequest request = bundleRef.assetBundle.LoadAssetAsync(def.Get("AssetName"), typeof(UnityEngine.Object));
					yield return request;
					go = request.asset;
					ReturnBundleAsync(bundleRef);
					for (int j = 0; j < dependenciesBundle.Count; j++)
					{
						ReturnBundleAsync(dependenciesBundle[j]);
					}
				}
			}
		}
		// The callback runs even for unknown ids or failed bundle loads, in which case it gets a
		// null object.
		if (_callback != null)
		{
			_callback(go, assetId);
		}
	}

	/// <summary>
	/// Returns the shared entry with its count raised. It tries, in order, the loaded dictionary,
	/// then the persistent cache when enabled, then the project folder in the editor, and returns
	/// null if none yields a bundle. A new entry starts at count 1 through AddAssetBundleRef, so
	/// each non-null result must be matched by one ReturnBundleSync.
	/// </summary>
	private AssetBundleRef GetBundleSync(string bundleName)
	{
		AssetBundleRef assetBundleRef = null;
		if (loadedBundles.ContainsKey(bundleName))
		{
			assetBundleRef = loadedBundles[bundleName];
			IncreaseAssetBundleRef(bundleName);
		}
		if (assetBundleRef == null && InstanceManager.Config.getBundlesFromCache())
		{
			string text = GetBundleCacheLocation() + bundleName;
			if (File.Exists(text))
			{
				byte[] array = File.ReadAllBytes(text);
				AssetBundle assetBundle = AssetBundle.LoadFromMemory(array);
				if (assetBundle != null)
				{
					AddAssetBundleRef(bundleName, assetBundle);
					assetBundleRef = loadedBundles[bundleName];
				}
			}
		}
		if (assetBundleRef == null && IsEditor())
		{
			string text2 = Application.dataPath + platformFolder + bundleName;
			if (File.Exists(text2))
			{
				byte[] array2 = File.ReadAllBytes(text2);
				AssetBundle assetBundle2 = AssetBundle.LoadFromMemory(array2);
				if (assetBundle2 != null)
				{
					AddAssetBundleRef(bundleName, assetBundle2);
					assetBundleRef = loadedBundles[bundleName];
				}
			}
		}
		return assetBundleRef;
	}

	private void ReturnBundleSync(AssetBundleRef bundleRef)
	{
		DecreaseAssetBundleRef(bundleRef.name);
	}

	/// <summary>
	/// Coroutine version of GetBundleSync that hands its result, or null, to the callback. A
	/// placeholder entry with a null bundle is registered before the file load is awaited, so
	/// concurrent requests for the same bundle share it instead of loading it twice.
	/// </summary>
	private IEnumerator GetBundleAsync(string bundleName, BundleAsyncCallback callback)
	{
		AssetBundleRef assetBundleRef = null;
		if (loadedBundles.ContainsKey(bundleName))
		{
			assetBundleRef = loadedBundles[bundleName];
			IncreaseAssetBundleRef(bundleName);
			// Waits while another coroutine loads this bundle. The loop also stops if that load
			// failed and removed the entry; the lookup then falls through to the file sources.
			while (!assetBundleRef.IsLoaded() && loadedBundles.ContainsValue(assetBundleRef))
			{
				yield return null;
			}
			if (!assetBundleRef.IsLoaded())
			{
				assetBundleRef = null;
			}
		}
		if (assetBundleRef == null && InstanceManager.Config.getBundlesFromCache())
		{
			string cachePath = GetBundleCacheLocation() + bundleName;
			if (File.Exists(cachePath))
			{
				AddAssetBundleRef(bundleName, null);
				WWW www = new WWW("file://" + cachePath);
				yield return www;
				AssetBundle bundle = www.assetBundle;
				assetBundleRef = loadedBundles[bundleName];
				assetBundleRef.assetBundle = bundle;
				if (bundle == null)
				{
					loadedBundles.Remove(bundleName);
					assetBundleRef = null;
				}
			}
		}
		if (assetBundleRef == null && IsEditor())
		{
			string cachePath = Application.dataPath + platformFolder + bundleName;
			if (File.Exists(cachePath))
			{
				AddAssetBundleRef(bundleName, null);
				WWW www = new WWW("file://" + cachePath);
				yield return www;
				AssetBundle bundle = www.assetBundle;
				assetBundleRef = loadedBundles[bundleName];
				assetBundleRef.assetBundle = bundle;
				if (bundle == null)
				{
					loadedBundles.Remove(bundleName);
					assetBundleRef = null;
				}
			}
		}
		if (callback != null)
		{
			callback(assetBundleRef);
		}
	}

	private void ReturnBundleAsync(AssetBundleRef assetBundleRef)
	{
		DecreaseAssetBundleRef(assetBundleRef.name);
	}

	private void IncreaseAssetBundleRef(string _bundleName)
	{
		if (loadedBundles.ContainsKey(_bundleName))
		{
			loadedBundles[_bundleName].count++;
		}
	}

	private void AddAssetBundleRef(string _bundleName, AssetBundle _bundle)
	{
		if (!loadedBundles.ContainsKey(_bundleName))
		{
			AssetBundleRef assetBundleRef = new AssetBundleRef();
			assetBundleRef.name = _bundleName;
			assetBundleRef.assetBundle = _bundle;
			assetBundleRef.count = 1;
			loadedBundles.Add(_bundleName, assetBundleRef);
		}
	}

	/// <summary>
	/// Lowers the count and, by default, unloads the bundle once no holder is left; for example, a
	/// bundle held by two loads goes 2, 1, 0 and is unloaded on the second return.
	/// </summary>
	private void DecreaseAssetBundleRef(string _bundleName, bool unloadIfZero = true)
	{
		if (loadedBundles.ContainsKey(_bundleName))
		{
			loadedBundles[_bundleName].count--;
			if (unloadIfZero && loadedBundles[_bundleName].count <= 0)
			{
				RemoveAssetBundleRef(_bundleName);
			}
		}
	}

	/// <summary>
	/// Acts only when the count is exactly zero. The entry leaves the dictionary before its bundle
	/// is unloaded with Unload(false), which keeps assets already taken from it alive.
	/// </summary>
	private void RemoveAssetBundleRef(string _bundleName)
	{
		if (loadedBundles.ContainsKey(_bundleName) && loadedBundles[_bundleName].count == 0)
		{
			AssetBundleRef assetBundleRef = loadedBundles[_bundleName];
			loadedBundles.Remove(_bundleName);
			assetBundleRef.assetBundle.Unload(false);
		}
	}

	private void Log(string msg)
	{
		Debug.Log(CHANNNEL_LOG + msg);
	}

	private void LogError(string msg)
	{
		Debug.LogError(CHANNNEL_LOG + msg);
	}
}
