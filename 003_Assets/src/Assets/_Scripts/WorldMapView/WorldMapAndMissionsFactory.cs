/*
 * Builds the world map for a sector on first request and keeps its window matched to the screen
 * size. `Setup` must be called first, because `root2D` is used when the map is created.
 * `GetMapController` loads the sector prefab from Resources, parents the clone under this object,
 * sets up its `WorldMapView`, attaches a `WorldMapController` and forces one size push. Later
 * calls return that same controller, whatever sku they pass. Each frame, `Update` pushes a new
 * size only when the scaled screen size has changed.
 */
using UnityEngine;

public class WorldMapAndMissionsFactory : UIMonoBehaviour {

	#region constants
	private const string PREFAB_WORLD_MAPS_PREFIX = "Prefabs/WorldMapSectors/";
	#endregion

	#region enums
	private enum EPrefabType {
		None = 0,
		Editor
	}
	#endregion


	#region fields
	private Transform root2D;

	public MissionsLog missionsLog;

	private WorldMapController mapController;

	public GameObject sectorInfoRoot;

	private UIRoot uiRoot;
	private float rootScreenWidth;
	private float rootScreenHeight;

	#endregion

	#region editor fields
	public GameObject editorPrefab;
	#endregion


	public void Setup() {
		root2D = transform;
	}

	protected override void ExtendedOnDestroy() {
		root2D = null;
		missionsLog = null;
		mapController = null;
		sectorInfoRoot = null;
		editorPrefab = null;
		uiRoot = null;
	}

	#region missions log
	public MissionsLog GetMissionsLog() {
		return missionsLog;
	}
	#endregion

	#region world maps
	public WorldMapController GetMapController(string _sectorSku) {
		if(mapController == null) {
			string sku = _sectorSku;

			// The root is activated before the clone is parented under it.
			root2D.gameObject.SetActive(true);
			GameObject cameraObject = root2D.gameObject;
			GameObject prefab = GetSectorPrefab(sku);
			GameObject mapClone = Instantiate(prefab);
			mapClone.name = "WorldMapRoot";
			mapClone.SetActiveSelf(true);
			WorldMapView mapView = mapClone.GetComponentInChildren(typeof(WorldMapView)) as WorldMapView;
			NGUITools.SetParentToChild(cameraObject, mapClone, true);
			if(mapView != null) {
				mapView.Setup();
			}
			// The controller is created at run time on the map clone rather than taken from the
			// prefab.
			mapController = mapClone.AddComponent<WorldMapController>();
			mapController.SetView(mapView);
			UpdateMapViewWindow(true);
		}
		return mapController;
	}

	private void UpdateMapViewWindow(bool _forced) {
		if(mapController != null) {
			if(uiRoot == null) {
				uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
			}
			// Converts pixels to `UIRoot` units. For example, an `activeHeight` of 640 on a
			// 1280x720 screen gives a ratio of 0.8889, a width of ceil(1137.8) = 1138 and a height
			// of 640.
			float screenRatio = (float)uiRoot.activeHeight / (float)Screen.height;
			float rootScreenWidth = Mathf.Ceil(Screen.width * screenRatio);
			float rootScreenHeight = Mathf.Ceil(Screen.height * screenRatio);
			// The locals shadow the fields. The comparison is against the size last pushed to the
			// view.
			if(_forced || rootScreenWidth != this.rootScreenWidth || rootScreenHeight != this.rootScreenHeight) {
				this.rootScreenWidth = rootScreenWidth;
				this.rootScreenHeight = rootScreenHeight;
				// All margins are zero, so the usable area equals the full root size.
				float topBarMargin = 0f;
				float bottomBarMarging = 0f;
				float midBarMargin = 0f;
				mapController.GetView().SetWindowSize(
					rootScreenWidth, 
					rootScreenHeight, 
					topBarMargin, 
					bottomBarMarging, 
					rootScreenWidth - topBarMargin, 
					(rootScreenHeight - bottomBarMarging - midBarMargin), 
					screenRatio, 
					320f);
			}
		}
	}

	private void Update() {
		UpdateMapViewWindow(false);
	}

	public UILabel GetSectorNameLabel() {
		UILabel res = null;
		if(sectorInfoRoot != null) {
			Transform label = sectorInfoRoot.GetComponent<Transform>().FindChild("SectorTitle");
			if(label != null) {
				res = label.gameObject.GetComponent<UILabel>();
			}
		}

		return res;
	}
	#endregion

	#region prefabs
	/// <summary>
	/// Only `Editor` maps to a prefab. `None` returns null.
	/// </summary>
	private GameObject GetPrefab(EPrefabType _type) {
		GameObject res = null;
		switch(_type) {
			case EPrefabType.Editor:
				res = editorPrefab;
				break;
		}
		return res;
	}

	private GameObject GetSectorPrefab(string _sectorSku) {
		// The path combines the prefix with the asset name the manager gives for the sku. A failed
		// load is logged, and null is returned.
		string path = PREFAB_WORLD_MAPS_PREFIX + InstanceManager.WorldMapManager.GetSectorAssetName(_sectorSku);
		GameObject res = Resources.Load(path) as GameObject;
		if(res == null) {
			Debug.LogError("No prefab with name " + path + " found for sector sku " + _sectorSku);
		}
		return res;
	}
	#endregion
}
