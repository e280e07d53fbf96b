/*
 * Builds a world map from a prefab under a given parent and reuses it on later opens by
 * reactivating it. The map closes through CloseMap, through an enter-city event, or when Update
 * sees that the map's own missions view has closed. A go-to-node event stores the chosen node and,
 * after the optional readiness check supplied in Setup, starts the jump through the session, the
 * network request and the flow manager. Setup must run before OpenMap so that the prefab, the
 * parent and the event listeners are in place; OnDestroy removes the listeners and destroys the
 * map.
 */
using UnityEngine;

public class WorldMapLightController : EventListener
{
	public delegate void CheckIfShipIsReadyToSail(EventDelegate.Callback _onReady);

	/// <summary>
	/// Set by the constructor to the latest instance, and cleared in OnDestroy only while it still
	/// points at this one.
	/// </summary>
	public static WorldMapLightController _instance;

	private Transform parent;
	private GameObject prefab;
	private CheckIfShipIsReadyToSail checkIfShipIsReady;
	private WorldMapAndNavigationController.EMissionLogMode missionLogMode;
	private GameObject map;
	private WorldMapAndMissionsController mapAndMissions;
	private EventDelegate.Callback onClose;
	private bool isOpen;
	/// <summary>
	/// Becomes true once the missions view reports itself open. Update closes the map only after
	/// that, so the frames before the view opens do not close it.
	/// </summary>
	private bool wasShown;
	private string nodeToSku;

	public WorldMapLightController()
	{
		_instance = this;
	}

	public void Setup(Transform _parent, GameObject _prefab, CheckIfShipIsReadyToSail _checkIfShipIsReady, WorldMapAndNavigationController.EMissionLogMode _missionLogMode = WorldMapAndNavigationController.EMissionLogMode.Default)
	{
		parent = _parent;
		prefab = _prefab;
		checkIfShipIsReady = _checkIfShipIsReady;
		missionLogMode = _missionLogMode;
		EventManager.Instance.AddEventListener(EventManager.EventName.WorldMapGoToNode, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.WorldMapClickOnEnterCity, this);
	}

	public void OpenMap(EventDelegate.Callback _onClose)
	{
		onClose = _onClose;
		if (map == null)
		{
			map = Object.Instantiate(prefab) as GameObject;
			map.transform.parent = parent;
			WorldMapAndNavigationController navigation = map.GetComponentInChildren<WorldMapAndNavigationController>();
			if (navigation != null)
			{
				navigation.SetMissionLogModeByDefault(missionLogMode);
			}
		}
		else
		{
			map.SetActive(true);
			WorldMapAndNavigationController navigation = map.GetComponentInChildren<WorldMapAndNavigationController>();
			if (navigation != null)
			{
				navigation.OpenMap(missionLogMode);
			}
		}
		isOpen = true;
		wasShown = false;
	}

	public bool IsMapOpen()
	{
		return isOpen;
	}

	public void CloseMap()
	{
		// A second close does nothing, so the callback cannot run twice.
		if (!isOpen)
		{
			return;
		}
		// isOpen is cleared first, so a CloseMap reached again from navigation or from the
		// callback returns early.
		isOpen = false;
		if (map != null)
		{
			WorldMapAndNavigationController navigation = map.GetComponentInChildren<WorldMapAndNavigationController>();
			if (navigation != null)
			{
				navigation.CloseMap();
			}
			map.SetActive(false);
		}
		if (onClose != null)
		{
			// The callback is taken and cleared before it runs, so a new callback set by an
			// OpenMap inside it is not wiped out.
			EventDelegate.Callback cb = onClose;
			onClose = null;
			cb();
		}
	}

	// The map may also be closed from its own interface.
	public void Update()
	{
		if (!isOpen || map == null)
		{
			return;
		}
		if (mapAndMissions == null)
		{
			// Looked up lazily and kept, because the map may not contain the view at the moment it
			// is opened.
			mapAndMissions = map.GetComponentInChildren<WorldMapAndMissionsController>();
		}
		if (mapAndMissions != null)
		{
			if (mapAndMissions.IsOpen())
			{
				wasShown = true;
			}
			else if (wasShown)
			{
				CloseMap();
			}
		}
	}

	public void OnDestroy()
	{
		if (EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.WorldMapGoToNode, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.WorldMapClickOnEnterCity, this);
		}
		if (map != null)
		{
			Object.Destroy(map);
			map = null;
		}
		onClose = null;
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		// Events that arrive while the map is closed are ignored.
		if (!isOpen)
		{
			return;
		}
		switch (_type)
		{
			case EventManager.EventName.WorldMapClickOnEnterCity:
				CloseMap();
				break;
			case EventManager.EventName.WorldMapGoToNode:
				nodeToSku = (_ev as WorldMapGoToNode).nodeSku;
				if (checkIfShipIsReady != null)
				{
					// The check receives Sail as its callback and decides whether and when to call
					// it.
					checkIfShipIsReady(Sail);
				}
				else
				{
					Sail();
				}
				break;
		}
	}

	private void Sail()
	{
		string from = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
		// Nothing happens when no node was chosen or when the ship already sits on the chosen
		// node.
		if (string.IsNullOrEmpty(nodeToSku) || nodeToSku == from)
		{
			return;
		}
		Session.Instance.SetupJump(from, nodeToSku);
		InstanceManager.RequestNetwork.SaveWorldMapJumpStarted(from, nodeToSku);
		// The map closes before the flow moves to the navigation view, so onClose runs first.
		CloseMap();
		InstanceManager.FlowManager.GoToWorldMapAndNavigation();
	}
}
