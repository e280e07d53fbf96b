/*
 * Renders one daily mission as a list row and reports a collect click to its owner. Setup maps the
 * mission's state and the expiry flag to a display state and shows only the child objects that
 * state needs: progress, reward, collect button, tick or state text. It enables the button only
 * for a completed mission and darkens the row once the mission is rewarded. Child objects are
 * looked up through a lazily built id dictionary. A click only sets a flag; Update handles it on
 * the next frame by calling the stored callback with the mission sku and playing the reward
 * currency animation, and Update also keeps the panel depth tied to the parent panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyMissionWidget : MonoBehaviour
{
	public delegate void OnClicked(string _sku);

	/// <summary>
	/// Display state. Expired is used only for a running mission when the caller reports that time
	/// is up.
	/// </summary>
	private enum EState
	{
		None,
		Running,
		Completed,
		Rewarded,
		Expired
	}
	private const string REWARD_ROOT_ID = "rewardRoot";
	private const string COLLECT_BTN_ID = "collectBtn";
	private const string TICK_ID = "tick";
	private const string PROGRESS_AMOUNT_ID = "progressAmount";
	private const string STATE_TEXT_ID = "stateText";
	public UILabel title;
	public SpriteFromAtlas icon;
	public GameObject rewardRoot;
	public UISprite rewardIcon;
	public UILabel rewardAmount;
	public GameObject collectBtn;
	public GameObject tick;
	public UILabel progressAmount;
	public UILabel stateText;
	private VALLARAButton vallaraButton;
	private Dictionary<string, GameObject> gameObjects;
	private DailyMission mission;
	private bool clicked;
	private OnClicked onClicked;
	private UIPanel panelParent;
	private UIPanel panel;
	private UIWidget[] widgets;
	private List<global::UnityEngine.Color> colorWidgets;
	private EState state;
	/// <summary>
	/// Built once, on first use, from the assigned references. A reference that is null at that
	/// moment is never added, and lookups for its id then return null.
	/// </summary>
	private Dictionary<string, GameObject> GameObjects
	{
		get
		{
			if (gameObjects == null)
			{
				gameObjects = new Dictionary<string, GameObject>();
				if (rewardRoot != null)
				{
					gameObjects.Add("rewardRoot", rewardRoot);
				}
				if (collectBtn != null)
				{
					gameObjects.Add("collectBtn", collectBtn);
				}
				if (tick != null)
				{
					gameObjects.Add("tick", tick);
				}
				if (progressAmount != null)
				{
					gameObjects.Add("progressAmount", progressAmount.gameObject);
				}
				if (stateText != null)
				{
					gameObjects.Add("stateText", stateText.gameObject);
				}
			}
			return gameObjects;
		}
	}

	private void Awake()
	{
		panel = GetComponent<UIPanel>();
	}

	private void OnDestroy()
	{
		title = null;
		icon = null;
		rewardRoot = null;
		rewardIcon = null;
		rewardAmount = null;
		collectBtn = null;
		tick = null;
		progressAmount = null;
		stateText = null;
		gameObjects = null;
		vallaraButton = null;
		mission = null;
		onClicked = null;
		panelParent = null;
		panel = null;
		widgets = null;
		colorWidgets = null;
	}

	/// <summary>
	/// Clears the per-mission data but leaves the visibility of view objects to ClearView.
	/// </summary>
	private void Reset()
	{
		mission = null;
		onClicked = null;
		state = EState.None;
	}

	private void ClearView()
	{
		Dictionary<string, GameObject> dictionary = GameObjects;
		if (dictionary != null)
		{
			foreach (KeyValuePair<string, GameObject> item in dictionary)
			{
				SetGameObjectIsVisible(item.Key, _value: false);
			}
		}
	}

	private VALLARAButton GetVallaraButton()
	{
		if (vallaraButton == null)
		{
			vallaraButton = GetComponent<VALLARAButton>();
		}
		return vallaraButton;
	}

	private GameObject GetGameObjectById(string _id)
	{
		GameObject result = null;
		Dictionary<string, GameObject> dictionary = GameObjects;
		if (dictionary != null && dictionary.ContainsKey(_id))
		{
			result = dictionary[_id];
		}
		return result;
	}

	private void SetGameObjectIsVisible(string _id, bool _value)
	{
		GameObject gameObjectById = GetGameObjectById(_id);
		if (gameObjectById != null)
		{
			NGUITools.SetActiveSelf(gameObjectById, _value);
		}
	}

	public void Setup(UIPanel _panelParent, DailyMission _mission, bool _hasExpired, OnClicked _onClicked)
	{
		panelParent = _panelParent;
		UpdatePanelDepth();
		EState eState = EState.None;
		// A mission in any other state leaves eState at None, so only the title and icon are
		// shown.
		switch (_mission.state)
		{
		case DailyMission.EState.running:
			eState = ((!_hasExpired) ? EState.Running : EState.Expired);
			break;
		case DailyMission.EState.completed:
			eState = EState.Completed;
			break;
		case DailyMission.EState.rewarded:
			eState = EState.Rewarded;
			break;
		}
		// Objects are hidden only when the display state changes. With the same state, the same
		// objects are shown again below, so nothing stale stays visible.
		if (eState != state)
		{
			ClearView();
		}
		Reset();
		mission = _mission;
		state = eState;
		onClicked = _onClicked;
		DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(_mission.sku);
		if (dailyMissionDef != null)
		{
			if (title != null)
			{
				title.ssString = dailyMissionDef.GetTitle();
			}
			if (icon != null)
			{
				icon.Setup(dailyMissionDef.iconName);
			}
		}
		bool flag = false;
		bool flag2 = false;
		switch (state)
		{
		case EState.Running:
			ShowMissionProgressAmount(_mission);
			ShowMissionReward(_mission);
			break;
		case EState.Completed:
			SetGameObjectIsVisible("collectBtn", _value: true);
			ShowMissionReward(_mission);
			flag = true;
			break;
		case EState.Rewarded:
			SetGameObjectIsVisible("tick", _value: true);
			ShowStateText("TID_GENERAL_COLLECTED");
			flag2 = true;
			break;
		case EState.Expired:
			ShowMissionProgressAmount(_mission);
			ShowStateText("TID_GENERAL_EXPIRED");
			break;
		}
		// The button is clickable only for a completed mission, and only a rewarded mission is
		// darkened.
		VALLARAButton vallaraButton = GetVallaraButton();
		if (vallaraButton != null)
		{
			vallaraButton.isEnabled = flag;
		}
		DarkenColor(flag2);
	}

	/// <summary>
	/// Only records the click; the callback runs from Update on the next frame.
	/// </summary>
	public void OnClick()
	{
		clicked = true;
	}

	private void ShowMissionProgressAmount(DailyMission _mission)
	{
		ShowProgressAmount(_mission.progressStep, _mission.progressTotalSteps);
	}

	private void ShowMissionReward(DailyMission _mission)
	{
		DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(_mission.sku);
		if (dailyMissionDef != null)
		{
			ShowReward(dailyMissionDef.rawReward);
		}
	}

	private void ShowProgressAmount(int _step, int _totalSteps)
	{
		if (progressAmount != null)
		{
			// Shows progress as step/total; for example, 3 and 5 give 3/5.
			progressAmount.SetText(_step + "/" + _totalSteps);
			SetGameObjectIsVisible("progressAmount", _value: true);
		}
	}

	private void ShowReward(string _rawReward)
	{
		SetGameObjectIsVisible("rewardRoot", _value: true);
		InstanceManager.ResourcesCatalog.SetReward(rewardIcon, rewardAmount, _rawReward);
	}

	private void ShowStateText(string _tid)
	{
		if (stateText != null)
		{
			stateText.Tid = _tid;
			SetGameObjectIsVisible("stateText", _value: true);
		}
	}

	private void UpdatePanelDepth()
	{
		if (panel != null && panelParent != null)
		{
			// Keeps this panel exactly three depth units above the parent panel, so parent depth
			// 10 gives 13. This is checked every frame because the parent's depth can change.
			int num = 3;
			if (panelParent.depth - panel.depth != num)
			{
				panel.depth = panelParent.depth + num;
			}
		}
	}

	private void Update()
	{
		UpdatePanelDepth();
		if (clicked)
		{
			clicked = false;
			// The callback receives null when no mission is set.
			string text = null;
			if (mission != null)
			{
				text = mission.sku;
			}
			if (onClicked != null)
			{
				onClicked(text);
			}
			DailyMissionDef dailyMissionDef = Rules.GetDailyMissionDef(mission.sku);
			// The currency animation starts at the reward amount label and uses the definition's
			// reward currency and amount.
			UISceneController.Instance.PlayCurrencies(dailyMissionDef.rewardCurrency, dailyMissionDef.rewardAmount, rewardAmount.transform.position, true);
		}
	}

	private void DarkenColor(bool _value)
	{
		// Original colours, including those of inactive children, are captured on the first call
		// only. Every later call starts from this copy, so darkening by 0.6 never compounds and
		// passing false restores the originals. Widgets added after the first call are not
		// tracked.
		if (widgets == null)
		{
			widgets = GetComponentsInChildren<UIWidget>(true);
			colorWidgets = new List<global::UnityEngine.Color>();
			for (int i = 0; i < widgets.Length; i++)
			{
				colorWidgets.Add(widgets[i].color);
			}
		}
		if (widgets == null)
		{
			return;
		}
		for (int j = 0; j < widgets.Length; j++)
		{
			global::UnityEngine.Color value = colorWidgets[j];
			if (_value)
			{
				value = MyUtils.Darken(value, 0.6f);
			}
			widgets[j].color = value;
		}
	}
}
