/*
 * A button view for one ship room that, in battle mode, polls the room every frame and turns its
 * loading state into a view mode, an icon color, bar and glow fill amounts, and a particle
 * climbing the bar. SetInfo must run first: it stores ship and room, caches the textures for the
 * ship's specials and applies the room's data, and Update does nothing while room is null. Select,
 * OneSelect and Deselect tween scale and position around the position stored in Start, saving the
 * view mode to restore in oldMode. SetViewMode undoes the previous mode's collider, darkening and
 * bar changes before applying the new one.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomButtonSpecial :MonoBehaviour,EventListener  {
	bool selected;
	public GameObject anchor;

	ShipModel ship;
	[HideInInspector]public RoomModel room;
	[HideInInspector]public RoomData data;

	public UITexture icon;
	private Transform iconTransform;
	public Color iconColorReadyOrSelected = Color.white;
	public Color iconColorNoEnergy = Color.grey;
	public Vector2 iconSize = Vector2.zero;
	/// <summary>
	/// Texture cache keyed by icon name, rebuilt by LoadSpecialIcons; SetIcon reads it before
	/// falling back to the asset loader.
	/// </summary>
	private Dictionary<string, Texture2D> icons = new Dictionary<string, Texture2D>();

	public GameObject loadingParticle;
	public GameObject loadedEffect;
	public UISprite loadingBar;
	public UITexture loadingGlow;
	/// <summary>
	/// Layout position captured in Start, before any tween moves the button; every selection tween
	/// starts from or returns to it.
	/// </summary>
	private Vector3 startPosition;

	public Transform aimingAnchor;

	[HideInInspector]public bool readyToBeActivated;

	/// <summary>
	/// Keys of icons as an array, cycled by SetRandomIcon through randomIndex; null until
	/// LoadSpecialIcons runs.
	/// </summary>
	string[] iconNames;
	/// <summary>
	/// True while cycling icons; UpdateBattleMode clears it when it restores the room's own icon.
	/// </summary>
	bool showingRandomIcon;

	//CurrentMode
	public enum EButtonMode
	{
		BATTLE,
		EDIT,
		INVENTORY,
		PLUNDER_REWARD,
		BATTLE_ENEMY

	}
	public EButtonMode currentMode;

	//View mode
	public enum EButtonViewMode
	{
		NONE,
		READY,
		NOT_READY,
		BATTLE_SELECTED,
		SPECIAL_DISABLED,
		CANT_BE_TRIGGERED,
		BASIC

	}
	public EButtonViewMode currentViewMode;
	public Transform arrowAnchor;
	public Transform tutorialFocusAnchor;
	

	void Awake()
	{
	}

	void Start()
	{
		startPosition = transform.localPosition;
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipDamageImpact, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomActivated, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.SpecialReplaced, this);

		if (loadingParticle != null) {
			loadingParticle.SetActive(false);
		}
	}

	void OnDestroy()
	{
		// Instance may already be gone during shutdown, so unsubscribing is skipped then.
		if (EventManager.Instance != null) {
			EventManager.Instance.RemoveEventListener (EventManager.EventName.ShipDamageImpact, this);
			EventManager.Instance.RemoveEventListener (EventManager.EventName.RoomActivated, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpecialReplaced, this);
		}

		anchor = null;
		ship = null;
		room = null;
		data = null;
		icon = null;
		iconTransform = null;
		loadingParticle = null;
		loadedEffect = null;
		loadingBar = null;
		loadingGlow = null;
		aimingAnchor = null;
		arrowAnchor = null;
		tutorialFocusAnchor = null;
		icons.Clear();
		icons = null;
	}

	Transform IconTransform
	{
		get
		{
			// Cached on first read; stays null while icon is unassigned, so later reads try again.
			if (iconTransform == null && icon != null)
				iconTransform = icon.transform;
			return iconTransform;
		}
	}

	void Update()
	{
		if (room == null)
			return;

		switch (currentMode)
		{
			case EButtonMode.BATTLE:
				UpdateBattleMode();
				break;
			case EButtonMode.EDIT:
				break;
		}
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
			case EventManager.EventName.RoomActivated:
				break;

			case EventManager.EventName.ShipDamageImpact:
				ShipDamageImpact data = ev as ShipDamageImpact;
				if (data.to != null && data.to.roomView.model == room)
				{
				}
				break;

			case EventManager.EventName.SpecialReplaced:
				SpecialReplaced sr = ev as SpecialReplaced;
				// Reference comparison: only a replacement in this button's room reloads its icon
				// and data.
				if (sr.room == room)
					SetRoomData(room.roomData);
				break;
		}
	}

	/// <summary>
	/// While not selected, the view mode comes from the ship: CanShootRoom false gives
	/// CANT_BE_TRIGGERED, otherwise IsRoomReady picks READY or NOT_READY; a selected button keeps
	/// BATTLE_SELECTED.
	/// </summary>
	public void UpdateBattleMode()
	{
		// A room at zero or less HP is deselected and the rest is skipped, so bar and particle
		// keep their last values.
		if (room.currentHP <= 0) {
			Deselect ();
			return;
		}

		if (!selected) {
			if (ship.CanShootRoom (room)) {
				if (ship.IsRoomReady (room))
					SetViewMode (EButtonViewMode.READY);
				else
					SetViewMode (EButtonViewMode.NOT_READY);
			} else {
				SetViewMode (EButtonViewMode.CANT_BE_TRIGGERED);
			}
			SetIconColor (GetIconColor ());
		}

		float loading = 0;
		bool particleAndBarVisible = (currentViewMode != EButtonViewMode.CANT_BE_TRIGGERED);
		if (room.IsActivated()) {
			if (!room.IsCharging ()) {
				// An activated room drains the bar, e.g. unloading 0.25 shows 0.75; while it is
				// still charging the bar stays at 0.
				loading = 1f - room.GetUnloading ();
			}
			loadedEffect.SetActive (particleAndBarVisible);
		} else {
			loading = room.GetLoading ();
			// An idle room shows the loaded effect only once loading reaches 1.
			loadedEffect.SetActive (particleAndBarVisible && loading>=1f);
		}

		loadingBar.fillAmount = loading;
		if (loadingGlow != null)
			loadingGlow.fillAmount = loading;

		if (loadingParticle != null) {
			if (loading < 1f) {
				loadingParticle.SetActive (particleAndBarVisible);

				Vector3 particlePos = Vector3.zero;
				// The particle rides the top of the fill: loading 0.5 on a bar 200 high puts it at
				// y 100.
				particlePos.y = loading * loadingBar.height;
				loadingParticle.transform.localPosition = particlePos;
			} else {
				loadingParticle.SetActive (false);
			}
		}

		//Random Icon
		if (loading < 0.2f && !room.IsActivated()) {
			// Below 20% loading on an idle room, every frame switches to the next cached special
			// icon.
			SetRandomIcon ();
		} else if (showingRandomIcon) {
			// With more than one name, a 0.1 s pop to 1.5x scale and back marks the return to the
			// real icon; the scale is captured before the tween so it returns to it.
			if (iconNames.Length > 1) {
				Vector3 originalScale = icon.transform.localScale;
				TweenScale ts = TweenScale.Begin (icon.gameObject, 0.1f, originalScale * 1.5f);
				ts.AddOnFinished (delegate {
					TweenScale.Begin (icon.gameObject, 0.1f, originalScale);
				});
			}
			SetIcon (data.definition.Get ("iconName"));
			showingRandomIcon = false;
		}
	}

	public bool IsPlayingRandomAnimation()
	{
		return showingRandomIcon;
	}

	void SetRandomIcon()
	{
		// Incremented before use and wrapped, so with three names the icons go 1, 2, 0, 1.
		randomIndex++;
		if (randomIndex >= iconNames.Length)
			randomIndex = 0;
		SetIcon (iconNames [randomIndex]);
		showingRandomIcon = true;
	}

	void RefreshRoomDataIcon()
	{
	}

	void SetIconColor(Color color)
	{
		if (icon != null) {
			icon.color = color;
		}
	}

	//Interface
	public void SetInfo(ShipModel s, RoomModel r)
	{
		// Ship and room must be set before the calls below, which read them, and before Update can
		// act.
		ship = s;
		room = r;

		LoadSpecialIcons(s);
		SetRoomData(room.roomData);
	}

	void LoadSpecialIcons(ShipModel s)
	{
		// Duplicate names are loaded once; names whose texture fails to load are left out of icons
		// and so of iconNames.
		icons.Clear();
		iconNames = null;
		foreach (KeyValuePair<string, ShipData.SpecialConfig> d in s.shipData.specials) {
			string name = d.Value.room.definition.Get ("iconName");
			if (!icons.ContainsKey (name)) {
				Texture2D tex = InstanceManager.AssetLoader.Load (name) as Texture2D;
				if (tex != null)
					icons.Add (name, tex);
			}
		}

		iconNames = new List<string>(icons.Keys).ToArray ();
	}

	public void SetRoomData(RoomData roomData)
	{
		data = roomData;
		// The icon is set even for empty rooms and then hidden below.
		string iconName = roomData.definition.Get("iconName");
		SetIcon(iconName);

		//Disable icon for empty rooms
		if (data.IsEmpty()) {
			if (icon != null) {
				icon.gameObject.SetActive (false);//Disable the icon
			}
		} else {
			if (icon != null) {//Enable
				icon.gameObject.SetActive (true);
			}
		}
	}

	void SetIcon(string iconName)
	{
		// Cached textures are assigned directly; other names are loaded and applied through
		// MyUtils.LoadTexture.
		if (icons.ContainsKey (iconName)) {
			icon.mainTexture = icons [iconName];
		} else {
			Texture2D tex = InstanceManager.AssetLoader.Load (iconName) as Texture2D;
			MyUtils.LoadTexture (tex, icon);
		}

		// Resets to native size first; a positive iconSize.x then rescales to iconSize, while the
		// zero default keeps native size.
		icon.MakePixelPerfect ();
		//Optimize scale
		if (iconSize.x > 0) {
			MyUtils.OptimizeImageScale (icon, iconSize);
		}
	}

	/// <summary>
	/// Only BATTLE shows the loading bar, and Update animates only in BATTLE; BATTLE_ENEMY also
	/// hides the loaded effect.
	/// </summary>
	public void SetMode(EButtonMode newMode)
	{
		currentMode = newMode;

		switch (newMode) {
			case EButtonMode.EDIT:
				if (loadingBar != null) {
					loadingBar.gameObject.SetActive (false);
				}
				break;
			case EButtonMode.INVENTORY:
				if (loadingBar != null) {
					loadingBar.gameObject.SetActive (false);
				}
				break;
			case EButtonMode.BATTLE:
				if (loadingBar != null) {
					loadingBar.gameObject.SetActive (true);
				}
				break;
			case EButtonMode.PLUNDER_REWARD:
				if (loadingBar != null) {
					loadingBar.gameObject.SetActive (false);
				}
				break;
			case EButtonMode.BATTLE_ENEMY:
				if (loadingBar != null) {
					loadingBar.gameObject.SetActive (false);
				}
				if (loadedEffect != null) {
					loadedEffect.SetActive (false);
				}
				break;
		}
	}

	public void SetViewMode(EButtonViewMode newMode, bool forced = false)
	{
		// forced reapplies the current mode, e.g. after the room data changed.
		if (currentViewMode != newMode || forced) {

			// Undarkening first keeps darkening from stacking, since SetDarken does nothing while
			// already darkened.
			SetUndarken ();

			//Case previous view mode
			switch (currentViewMode) {
			    case EButtonViewMode.CANT_BE_TRIGGERED:
				case EButtonViewMode.SPECIAL_DISABLED:
					// Only SPECIAL_DISABLED turns the collider off, so only it turns it back on.
					if (currentViewMode == EButtonViewMode.SPECIAL_DISABLED) {
						BoxCollider bc = GetComponent<BoxCollider> ();
						if (bc != null)
							bc.enabled = true;//enable input
					}

					// Restores the bar and loaded effect that the two modes hid.
					loadedEffect.SetActive (room.GetLoading() >= 1f);
					loadingBar.enabled = true;

					break;
				case EButtonViewMode.BATTLE_SELECTED:
					break;
			}

			currentViewMode = newMode;


			//set icon color
			SetIconColor(GetIconColor());

			//Case current view mode
			switch (currentViewMode) {
				
			    case EButtonViewMode.NOT_READY:
					SetAlpha (0.5f);
					break;
				case EButtonViewMode.READY:
					SetAlpha (1f);
					break;
				case EButtonViewMode.BATTLE_SELECTED:
					break;
				case EButtonViewMode.SPECIAL_DISABLED:
				case EButtonViewMode.CANT_BE_TRIGGERED:
					// Non-empty rooms stay fully opaque with a darkened icon and no bar or loaded
					// effect; empty rooms just go half transparent.
					if (data != null && !data.IsEmpty()) {
						SetAlpha (1f);
						loadedEffect.SetActive(false);
						loadingBar.enabled = false;
						if (currentViewMode == EButtonViewMode.SPECIAL_DISABLED) {//disable input
							if (gameObject.GetComponent<Collider>() != null) {
								gameObject.GetComponent<Collider> ().enabled = false;
							}
							BoxCollider bc = GetComponent<BoxCollider> ();
							if (bc != null)
								bc.enabled = false;

						}
						SetDarken ();
					} else {
						SetAlpha (0.5f);
					}
					break;
				case EButtonViewMode.BASIC:
					//Disable inputs
					BoxCollider bc1 = GetComponent<BoxCollider> ();
					if (bc1 != null)
						bc1.enabled = false;
					
					SetAlpha (1f);
					break;
			}

		}
	}

	/// <summary>
	/// CANT_BE_TRIGGERED, BASIC and NONE fall through to white.
	/// </summary>
	Color GetIconColor()
	{
		switch (currentViewMode) {
		    case EButtonViewMode.NOT_READY:
			case EButtonViewMode.SPECIAL_DISABLED:
				return iconColorNoEnergy;
			case EButtonViewMode.READY:
				return iconColorReadyOrSelected;

			case EButtonViewMode.BATTLE_SELECTED:
				return iconColorReadyOrSelected;
		
		}
		return Color.white;
	}

	/// <summary>
	/// Snaps to the start position at scale one, then grows to 1.1x over 0.1 s; repeat calls while
	/// selected are ignored.
	/// </summary>
	public void Select()
	{
		if(!selected)
		{
			
			selected=true;
			Vector3 targetPos=startPosition;
			transform.localScale = Vector3.one;
			transform.localPosition = targetPos;

			transform.localScale = Vector3.one;
			Go.to(transform,.1f,new TweenConfig()
				.scale(1.1f,false)
				.localPosition(targetPos, false)
			);

			oldMode = currentViewMode;
			SetViewMode(EButtonViewMode.BATTLE_SELECTED);
		}
	}

	/// <summary>
	/// The two-iteration ping-pong grows to 1.1x and back; non-special rooms also rise 20 units and
	/// return. selected stays true until the completion handler clears it, so UpdateBattleMode
	/// leaves the view mode alone meanwhile.
	/// </summary>
	public void PlayOnClickEffect()
	{
		selected=true;
		Vector3 targetPos=startPosition;

		transform.localScale = Vector3.one;
		transform.localPosition = targetPos;
		//Raise up all btn to avoid hidden
		if (!data.IsSpecial ()) {
			targetPos.y += 20f;
		}
		Tween tween = Go.to(transform,.1f,new TweenConfig()
			.scale(1.1f,false)
			.setIterations(2, LoopType.PingPong)
			.localPosition(targetPos, false)
		);
		tween.setOnCompleteHandler (delegate(AbstractTween obj) {
			onCompletedOneSelect();
		});
	}

	public void OneSelect()
	{

		PlayOnClickEffect ();

		// Once the effect completes, selected is false and the next UpdateBattleMode recomputes
		// the view mode.
		oldMode = currentViewMode;
		SetViewMode(EButtonViewMode.BATTLE_SELECTED);	
	}

	public void onCompletedOneSelect()
	{
		selected=false;
	}

	public void Deselect()
	{
		if(selected)
		{
			readyToBeActivated = false;
			selected=false;
			// Stops the select tween so it cannot fight the return tween.
			Go.killAllTweensWithTarget(transform);
	
			Go.to(transform,.1f,new TweenConfig()
                .scale(1f,false)
			    .localPosition(startPosition, false)
			);

			SetViewMode(oldMode);
		}
	}


	/// <summary>
	/// Shifts every child widget, inactive ones included, by one offset so the smallest depth
	/// becomes d: depths 5, 7, 9 with d 20 give 20, 22, 24, keeping their order.
	/// </summary>
	public void SetMinViewDepth(int d)
	{
		//Refresh all depth
		UIWidget[] ws = base.gameObject.GetComponentsInChildren<UIWidget>(true);
		int minDepth = int.MaxValue;
		int count = ws.Length;
		for (int i = 0; i < count; i++) {
			if (ws [i].depth <minDepth)
					minDepth = ws [i].depth;
		}

		int offset = d - minDepth;
		//move to desired depth
		for (int i = 0; i < count; i++) {
			ws[i].depth += offset;
		}
	}

	//internal logic
	private int randomIndex;
	public void SetAlpha(float alpha)
	{
		// Covers inactive children too, but skips the loading bar, widgets without a parent and
		// those under an object named ExclamationMark.
		UIWidget[] ws = base.gameObject.GetComponentsInChildren<UIWidget>(true);
		int count = ws.Length;
		for (int i = 0; i < count; i++) {
			Transform parent = ws [i].transform.parent;
			if (ws [i] != loadingBar && parent!=null && parent.name!="ExclamationMark") {
				ws [i].alpha = alpha;
			}
		}
	}

	private EButtonViewMode oldMode;
	/// <summary>
	/// Keeps SetDarken and SetUndarken paired so the icon color is changed at most once each way.
	/// </summary>
	private bool darkened;
	public void SetDarken()
	{
		if (!darkened) {

			// The same 0.6 factor is passed to MyUtils.UnDarken in SetUndarken.
			float dark = 0.6f;
			if (icon != null) {
				SetIconColor (MyUtils.Darken (icon.color, dark));
			}
			darkened = true;
		}
	}

	public void SetUndarken()
	{
		if (darkened) {

			float dark = 0.6f;
			if (icon != null) {
				SetIconColor (MyUtils.UnDarken (icon.color, dark));
			}
			darkened = false;
		}
	}
}
