/*
 * Shows a world-space marker for one room slot, drone or ship, made of an icon, a health bar and
 * targeting brackets. One of SetRoom, SetDrone or SetShip fixes the mode, and the mode decides
 * which model GetObjectLife and GetObjectOwner read. Room selection and game events run through
 * CheckTargeting, which picks a context view, and SetState then tweens the widgets to match that
 * view. Update polls life, the red hit-flash fade, the enemy reveal distance and the targeting
 * animations every frame. The beating pulse is held in static fields, so every instance shares one
 * pulse state and one dummy transform.
 */
using UnityEngine;
using System;

public class ContextHUD : MonoBehaviour, EventListener
{
	/// <summary>
	/// Length in seconds of every alpha and scale tween used when switching between views.
	/// </summary>
	private const float TRANSFORM_DURATION = 0.2f;
	/// <summary>
	/// Length in seconds of the red hit flash. Update divides the time left by this value to get a
	/// blend factor that falls from 1 to 0.
	/// </summary>
	private const float HIT_EFFECT_TIME = 0.5f;

	public static UnityEngine.Color ELECTRIC_BLUE = MyUtils.HexToColor("4df39b");
	/// <summary>
	/// Default colour is ELECTRIC_BLUE. DARK_BLUE marks a dead enemy part, and UNTARGETABLE_COLOR
	/// marks a part on a cloaked ship.
	/// </summary>
	public static UnityEngine.Color DARK_BLUE = new UnityEngine.Color(0, 0.3568627f, 0.3764706f);
	public static UnityEngine.Color UNTARGETABLE_COLOR = new UnityEngine.Color(0.7058824f, 0.7058824f, 0.7058824f);
	
	/// <summary>
	/// Which of these references is set depends on the setter used, while ship is set by all three
	/// setters.
	/// </summary>
	[HideInInspector] public DroneView drone;
	[HideInInspector] public RoomView room;
	[HideInInspector] public ShipView shipView;
	[HideInInspector] public ShipModel ship;

	public enum EContextView: int{ NONE = 0, IDLE, INVISIBLE, TARGET};
	public enum EMode: int{ NONE = 0, DRONE, SLOT, SHIP};

	/// <summary>
	/// Last health value shown on the bar. Update calls SetLife whenever the polled life differs
	/// from this value.
	/// </summary>
	private float lastHP = -1;
	private float maxHealth = -1;
	/// <summary>
	/// When true, the next SetState reapplies its view tweens even if the state has not changed.
	/// </summary>
	private bool forceStateChange = true;
	private GameObject roomParentSlot;

	public GameObject iconParent;    
	public Vector2 iconSize;

	private GameObject roomIcon;
	private UIWidget[] roomIconWidgets;

	public GameObject targetTransform;
	public UISprite innerTarget;
	public UISprite outTarget;
	public UISprite sqTarget;
	public UISprite chargeTarget;

	/// <summary>
	/// An enemy marker stays hidden until the camera comes within this many units of the followed
	/// transform, or until the countdown finishes.
	/// </summary>
	private float minDistance = 20;
	public Transform lifeAndIconTransform;
	public UITexture healthBar;

	/// <summary>
	/// Seconds left in the hit flash. hitEffectStarted marks that the flash's first frame has
	/// already forced full red.
	/// </summary>
	private float hitEffect = 0;
	private bool hitEffectStarted = false;

	public GameObject roomStunnedGO;
	public UISprite roomStunnedIcon;
	public UILabel roomStunnedLabel;

	private bool isEnemy = false;

	public EContextView currentContextView = EContextView.NONE;
	public Transform anchor;

	private Follow3D follow3D;
	private Transform following;

	private bool activated = false;

	/// <summary>
	/// Targeting type copied from the selected room. It is NONE while no room is selected.
	/// </summary>
	RoomData.ETargetingType targeting = RoomData.ETargetingType.NONE;
	RoomView selectedRoom;

	public GameObject raisingTextPrefab;
	Transform cameraTransform;

	/// <summary>
	/// Room whose weapon charge turned on chargeTarget. Update hides the charge reticle once this
	/// room's chargeTime drops to zero.
	/// </summary>
	private RoomView aimingRoomView;

	public EMode mode = EMode.NONE;
	GameObject viewObject;
	public GameObject warningSignal;
	/// <summary>
	/// Gates the floating health-change numbers. StartFight and SetDrone set it to true, and
	/// EndFight sets it to false.
	/// </summary>
	bool allowSpawnChangeLife = false;
	/// <summary>
	/// Scale-in tween from SetToTargetView. While it is non-null, Update lets it run until the
	/// shared beating scale catches up with it.
	/// </summary>
	TweenScale targetTweenScale = null;
	public Transform untargetableAlert;

	void Awake()
	{
		// No setter has run yet, so isEnemy is false and every widget fades out.
		this.SetIdleView();
		if(warningSignal!=null){
			warningSignal.SetActive(false);
		}
		// Records sqTarget's starting scale so the untargetable alert can restore it later.
		UntargetableAlert_Start();
	}

	void Start(){
		// Each subscription here has a matching removal in OnDestroy.
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomButtonSelected, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.CountdownFinished, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipDamageImpact,this);
		EventManager.Instance.AddEventListener(EventManager.EventName.GameObjectDestroyed, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.BattleSavedCommand, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.DroneCommand, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.DroneDamageImpact, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.StartFight, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomActivated, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipStartCrashing, this);
		//recupera o angulo em graus que a mira interna deve rotacionar
		innerTarget.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0f,360f));
		outTarget.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0f,360f));
		
		roomStunnedGO.SetActive(false);
		roomStunnedLabel.text = string.Empty;

		// Activate tweens the anchor in only once. SetRoom for an enemy room later clears
		// activated and zeroes the anchor, leaving Update or CountdownFinished to activate it
		// again.
		this.Activate();
	}

	void OnDestroy()
	{
		// Unsubscribing is skipped when the event manager instance is already null.
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomButtonSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.CountdownFinished, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipDamageImpact,this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.GameObjectDestroyed, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.BattleSavedCommand, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneCommand, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneDamageImpact, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.StartFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomActivated, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipStartCrashing, this);
		}

		drone = null;
		room = null;
		shipView = null;
		ship = null;
		roomParentSlot = null;
		iconParent = null;
		roomIcon = null;
		targetTransform = null;
		innerTarget = null;
		outTarget = null;
		sqTarget = null;
		lifeAndIconTransform = null;
		healthBar = null;
		anchor = null;
		following = null;
		selectedRoom = null;
		raisingTextPrefab = null;
		cameraTransform = null;
		viewObject = null;
		warningSignal = null;
		untargetableAlert = null;
	}

	void Update()
	{
		// The camera transform is cached lazily, because Camera.main may be null during early
		// frames.
		if(cameraTransform == null && Camera.main != null) {
			cameraTransform = Camera.main.transform;
		}

		bool isShipCloaked = (ship != null && ship.Cloaked);

		// Reticles stop spinning while the owning ship is cloaked. Otherwise they turn in opposite
		// directions at 42 and 24 degrees per second.
		if (!isShipCloaked) {
			innerTarget.transform.Rotate(Vector3.forward, 42f * Time.deltaTime);
			outTarget.transform.Rotate(Vector3.forward, -24f * Time.deltaTime);
		}
		

		if(isEnemy){
			if(activated == false)
			{
				// An enemy marker stays inactive until the camera is within minDistance of the
				// transform it follows.
				var dist = following.position - cameraTransform.position;
				var mag = dist.magnitude;

				if(mag <= minDistance)
				{
					this.Activate();
				}
			}
			
			UpdateIfTargetMarkIsVisibleAndCollidable();
			
			if(this.mode == EMode.SLOT)
			{
				// Enemy slots show the stunned marker whenever the room model reports a stun.
				bool stunned = room.model.IsStunned();
				roomStunnedGO.SetActive(stunned);
			}
		}

		// Polling catches life changes that arrive without a damage event, such as healing.
		var curHP = GetObjectLife();
		if(lastHP != curHP)
		{
			this.SetLife(curHP);
		}

		// Example: hitEffect starts at 0.5, and 0.2 seconds later it is 0.3, so
		// SetToHitEffect(0.6) blends 60% toward red. Once it falls below zero, EndHitEffect
		// restores the view.
		if(hitEffect > 0)
		{
			hitEffect -= Time.deltaTime;
			if(hitEffect < 0)
			{
				EndHitEffect();
			}
			else
			{
				SetToHitEffect(hitEffect/HIT_EFFECT_TIME);
			}
		}
		else if(activated)
		{
			// Outside a flash, colours are reset each frame. Alpha is copied from the first icon
			// widget so running alpha tweens are not overwritten. Enemy icons stay white while
			// only their brackets take the state colour.
			var tempColor = this.GetStateColor();
			
			Color tempIconColor = tempColor;
			if(roomIconWidgets != null)
			{
				tempColor.a = roomIconWidgets[0].alpha;
				tempIconColor = tempColor;
				
				if(isEnemy){
					tempIconColor = Color.white;
					tempIconColor.a = roomIconWidgets[0].alpha;
				}
			}
			
			SetColor(tempColor, tempIconColor);
		}


		// While the untargetable alert plays, it owns the reticle and the targeting logic below is
		// skipped.
		if (UntargetableAlert_IsPlayingAnim()) {
			// Update UntargetableAlert, makes it so that it stops playing when the ship stops being cloaked
			UntargetableAlert_Update();
		}
		else {
			bool isTargeting = (currentContextView == EContextView.TARGET);

			if (isTargeting) {
				// With no selected room, any targeting type counts as targeting. With a selected
				// room, only being ShipControl.savedTarget counts.
				isTargeting = (targeting != RoomData.ETargetingType.NONE);
				if (selectedRoom != null) {
					isTargeting = (ShipControl.savedTarget != null && viewObject == ShipControl.savedTarget.gameObject);
					if (isTargeting) {
						// Brief visual-effect when re-targeting something that's already targeted
						float delta = 0;
						// Within one second of the selected room re-targeting this same object,
						// the outer ring is held full. The inner ring flickers toward its default
						// colour using sin(time*20) mapped into 0..1.
						if (selectedRoom.lastTarget == viewObject && Time.time <= selectedRoom.lastTargetTime + 1) {
							outTarget.transform.localScale = Vector3.one;
							outTarget.alpha = 1;
							Color defColor = ELECTRIC_BLUE;
							if (isEnemy) {
								defColor = Color.red;
							}
							innerTarget.color = Color.Lerp(innerTarget.color, defColor, (Mathf.Sin(Time.time * 20f) + 1) * 0.5f);
						}
						else {
							// Example: a delta cost of 0.25 gives the outer ring scale 1.75 and
							// alpha 0.25, and a delta of 1 gives scale 1 and alpha 1.
							delta = selectedRoom.model.GetDeltaCost();
							outTarget.transform.localScale = Vector3.one + Vector3.one * (1 - delta);
							outTarget.alpha = delta;
						}
					}
					else {
						outTarget.transform.localScale = Vector3.one;
						outTarget.alpha = 1;
					}
				}

				// The beating state is static, so every marker in TARGET view writes it each
				// frame.
				if (isTargeting) {
					TargetBeating_SetState( ETargetBeatingState.Targeting );
				}
				else {
					if (isShipCloaked) {
						TargetBeating_SetState( ETargetBeatingState.None );
					}
					else {
						TargetBeating_SetState( ETargetBeatingState.Beating );
					}
				}

				// The scale-in tween keeps the reticle until the pulsing dummy's scale reaches it.
				// After that, the dummy's scale, pulsing between 1 and 0.8, is copied directly.
				if (targetBeatingState == ETargetBeatingState.Beating && targetBeatingDummy != null) {
					float thisSize = targetBeatingDummy.localScale.x;
					
					Transform targetTransform = this.targetTransform.transform;
					float targetTransformScale = targetTransform.localScale.x;

					if (targetTweenScale != null) {
						if (thisSize >= targetTransformScale) {
							targetTweenScale.enabled = false;
							targetTweenScale = null;
						}
					}
					else {
						targetTransform.localScale = new Vector3(thisSize, thisSize, thisSize);
					}
				}
			}
		}

		switch(this.mode)
		{
			case EMode.SLOT:
				if(warningSignal != null && isEnemy){
					// The warning signal follows whether the enemy room is charging.
					warningSignal.SetActive(this.room.model.IsCharging());
				}
				break;
		}

		// The charge reticle is hidden once the aiming room's chargeTime has run out.
		if(chargeTarget.gameObject.activeInHierarchy && aimingRoomView != null && aimingRoomView.model.chargeTime <= 0)
		{
			chargeTarget.gameObject.SetActive(false);
			aimingRoomView = null;
		}
	}

	//  <<< FOLLOW3D >>>
	public Follow3D GetFollow3D()
	{
		// The Follow3D component is looked up once and then cached.
		if(this.follow3D == null)
		{
			this.follow3D = this.GetComponent<Follow3D>();
		}
		
		return this.follow3D;
	}

	// <<< LIFE >>>
	public float GetObjectLife()
	{
		// Returns 0 in NONE mode or when the drone is null, and zero life counts as dead in
		// GetStateColor and when hiding enemy markers.
		float life = 0;
		
		switch(mode)
		{
			case EMode.DRONE:
				if(drone != null)
					life = drone.model.currentHP;
				break;
			case EMode.SLOT:
				life = room.model.currentHP;
				break;
			case EMode.SHIP:
				life = ship.currentHP;
				break;
		}

		return life;
	}

	public long GetObjectOwner()
	{
		// In NONE mode, this initial value is what the method returns.
		long owner = -1234;

		switch(mode)
		{
			case EMode.SLOT:
				owner = room.model.owner;
				break;
			case EMode.DRONE:
				owner = drone.model.owner;
				break;
			case EMode.SHIP:
				owner = ship.owner;
				break;
		}

		return owner;
	}

	// <<< HIT EFFECT >>>
	private void SetToHitEffect(float delta)
	{
		//Faz o efeito de cor no bracket do slot
		if(!hitEffectStarted)
		{
			this.StopAllAlphaTweens();
			this.SetColor(Color.red, Color.red);
			hitEffectStarted = true;
		}
		else
		{
			var tempColor = Color.Lerp(GetStateColor(), Color.red, delta);
			var tempIconColor = tempColor;
			
			if(isEnemy){
				// Enemy icons fade back toward white instead of toward the state colour.
				tempIconColor = Color.Lerp(Color.white, Color.red, delta);
			}
			
			this.SetColor(tempColor, tempIconColor);
		}
	}

	private void EndHitEffect()
	{
		// hitEffectStarted is cleared first because SetState returns early while it is set.
		// forceStateChange then reapplies the view tweens the flash stopped.
		hitEffectStarted = false;
		forceStateChange = true;
		this.CheckTargeting();
	}

	// <<< ACTIVATION >>>
	private void Activate()
	{
		if(!activated)
		{
			// Scales the anchor in over 0.25 seconds, and only once until something clears
			// activated.
			TweenScale.Begin(this.anchor.gameObject, 0.25f, Vector3.one);
			activated = true;
		}
	}

	// <<< SETTINGS >>>
	public void SetRoom(RoomView r)
	{
		roomParentSlot = null;

		room = r;
		mode = EMode.SLOT;
		viewObject = room.gameObject;

		if (room != null)
		{
			// Stored so OnShipDestroyed can match the destroyed object against this slot's parent
			// ship.
			roomParentSlot = room.parentSlot.parentShip.gameObject;

			// The icon prefab is loaded by the name stored in the room definition. Config skips
			// the icon if loading returns null.
			var iconName = r.model.roomData.definition.Get("iconName");
			var prefab = InstanceManager.AssetLoader.Load(iconName) as GameObject;
			Config(prefab, room.model.GetMaxHP());
			if(InstanceManager.CurrentSceneManager.GetCurrentPlayerId() == r.model.owner){
				isEnemy = false;
			}else{
				// Enemy rooms start collapsed and inactive. Update reveals them by distance, using
				// the transform that Follow3D follows.
				isEnemy = true;
				anchor.localScale = Vector3.zero;
				following = this.GetFollow3D().follow;
				activated = false;
			}
			ship = r.parentSlot.parentShip.model;
			// Overwrites the maximum that Config stored, so the first Update poll does not spawn a
			// floating number for a room that is already damaged.
			this.lastHP = room.model.currentHP;
			this.SetState(EContextView.IDLE);
		}
	}	

	public void SetDrone(DroneView dr)
	{
		drone = dr;
		mode = EMode.DRONE;

		if (drone != null)
		{
			// Drones show health-change numbers right away, without waiting for StartFight.
			allowSpawnChangeLife = true;
			viewObject = dr.gameObject;

			var iconName = dr.model.definition.Get("iconName");
			var prefab = InstanceManager.AssetLoader.Load(iconName) as GameObject;
			if(prefab == null){
				Debug.Log(iconName);
			}
			Config(prefab, drone.model.droneData.droneHP);
			if(InstanceManager.CurrentSceneManager.GetCurrentPlayerId() == dr.model.owner){
				isEnemy = false;
			}else{
				isEnemy = true;
			}
			// The ship model is found through the drone owner's id.
			ship = InstanceManager.CurrentSceneManager.GetShipById(dr.model.owner).model;

			this.SetState(EContextView.IDLE);
		}
	}

	public void SetShip(ShipView s)
	{
		mode = EMode.SHIP;

		// Ships show no icon or health bar, and SetLife returns early for them.
		this.lifeAndIconTransform.gameObject.SetActive(false);

		innerTarget.color = ELECTRIC_BLUE;
		outTarget.color = ELECTRIC_BLUE;

		viewObject = s.gameObject;

		if(InstanceManager.CurrentSceneManager.GetCurrentPlayerId() == s.model.owner){
			isEnemy = false;
		}else{
			isEnemy = true;
		}

		shipView = s;
		ship = s.model;

		SetState(EContextView.IDLE);
	}

	private void Config(GameObject prefab, int _maxHealth)
	{
		if(prefab != null)
		{
			// The icon is instantiated under iconParent and scaled to fit iconSize along the axis
			// that overflows more. Example: a 100x50 rect with iconSize 40x40 gives spacing 60
			// against 10, so scale is 40/100 = 0.4.
			var go = NGUITools.AddChild(iconParent, prefab);
			Rect rect = MyUtils.GetContainerRect(go);
			float spacingWidth = rect.width - iconSize.x;
			float spacingHeight = rect.height - iconSize.y;
			float scale = 1;

			var position = Vector2.zero;
			position.y += rect.height;
			go.transform.localPosition = position;
			
			float rectWidth = rect.width;
			// A zero width or height is replaced by 1 so the scale division cannot divide by zero.
			if(rectWidth == 0) rectWidth = 1;
			float rectHeight = rect.height;
			if(rectHeight == 0) rectHeight = 1;
			if(spacingWidth > spacingHeight)
			{
				scale = iconSize.x/rectWidth;
			}
			else
			{
				scale = iconSize.y/rectHeight;
			}
			
			go.transform.localScale = Vector3.one*scale;

			MyUtils.AddDepth(go, 2);
			
			roomIcon = go;
			roomIconWidgets = go.GetComponentsInChildren<UIWidget>();
		}

		SetColorToRoomWidgets(ELECTRIC_BLUE);
		innerTarget.color = ELECTRIC_BLUE;
		outTarget.color = ELECTRIC_BLUE;
		// Both fields start at the maximum, and SetLife later fills the bar as life divided by
		// maxHealth.
		lastHP = _maxHealth;
		maxHealth = _maxHealth;
	}

	private void SetColorToRoomWidgets(Color c) {
		if (roomIconWidgets != null) {
			
			int roomIconWidgetsLength = roomIconWidgets.Length;
			for( int i = 0; i < roomIconWidgetsLength; ++i) {
				roomIconWidgets[i].color = c;
			}
		}
	}
	
	public void SetDistanceToSlot(int distanceToSlot)
	{
		// Forces the current view to be reapplied through CheckTargeting.
		forceStateChange = true;
		this.CheckTargeting();
	}

	public void SetLife(float l, bool isCritical = false)
	{
		if(mode == EMode.SHIP)
			return;
		
		// Recomputes enemy marker visibility and collider state first, since the new life may be
		// zero.
		if(mode != EMode.SHIP && isEnemy){
			UpdateIfTargetMarkIsVisibleAndCollidable();
		}
		
		// Recolours the icon and both rings to the state colour while keeping each widget's
		// current alpha.
		var color = GetStateColor();

		if(roomIconWidgets != null)
		{
			color.a = roomIconWidgets[0].alpha;
			SetColorToRoomWidgets(color);
		}

		color.a = innerTarget.color.a;
		innerTarget.color = color;
		
		color.a = outTarget.color.a;
		outTarget.color = color;

		// Both values are truncated before subtracting. Example: going from 40 to 37.9 gives 37 -
		// 40 = -3.
		int delta = (int)l - (int)lastHP;
		if(delta != 0 && allowSpawnChangeLife)
		{ 
			var go = NGUITools.AddChild(this.anchor.gameObject, raisingTextPrefab); 
			go.transform.localPosition = Vector3.up * 50; 
			var rt = go.GetComponent<RaisingText>(); 
			if(delta<0){
				// Only a loss can be shown as critical, while gains always use the normal
				// health-change mode.
				if(isCritical){
					rt.SetMode(RaisingText.Mode.CRITICAL_DAMAGE);
					rt.SetValue(delta);
				}else{
					rt.SetMode(RaisingText.Mode.HEALTH_CHANGE); 
					rt.SetValue(delta);
				}
			}else{
				rt.SetMode(RaisingText.Mode.HEALTH_CHANGE); 
				rt.SetValue(delta);
			}

			if(mode == EMode.DRONE){
				TweenScale ts = go.GetComponent<TweenScale>();
				if(ts != null){
					// For drones, the floating text's scale tween is set to end at scale one.
					ts.to = Vector3.one;
				}
			}
		}
		// Example: 30 life out of 120 sets the fill amount to 0.25.
		healthBar.fillAmount = l/maxHealth;
		lastHP = l;
	}

	private void SetColor(Color c, Color iconColor)
	{
		// The icon takes its own colour so enemy icons can stay white while the brackets are
		// tinted.
		SetColorToRoomWidgets(iconColor);
		innerTarget.color = c;
		outTarget.color = c;
		sqTarget.color = c;
	}

	// <<< COLORS >>>
	private Color GetStateColor()
	{
		// Grey for a cloaked ship, unless the marker is a drone's. Otherwise a dead part is dark
		// blue if it is an enemy and red if it is owned. White for the saved target overrides all
		// of these.
		Color color = ELECTRIC_BLUE;
		
		bool isTargetingDrone = drone != null;

		if (ship != null && ship.Cloaked && !isTargetingDrone) {
			color = UNTARGETABLE_COLOR;
		}
		else if(GetObjectLife() <= 0)
		{
			if(isEnemy){
				color = DARK_BLUE;
			}else{
				color = Color.red;
			}
		}

		if (ShipControl.savedTarget != null)
		{
			if(this.viewObject == ShipControl.savedTarget.gameObject) color = Color.white;
		}

		return color;
	}
	// <<< EVENTS >>>
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch(type){
			case EventManager.EventName.RoomActivated:
				RoomActivated activatedEvent = ev as RoomActivated;
				if(activatedEvent.target != null){
					bool isRoomActivated = false;
					// The activated target is matched against this marker by checking for a
					// RoomView, then a DroneView, then a ShipView.
					RoomView roomView = activatedEvent.target.GetComponentInChildren<RoomView>();
					if(roomView != null){
						isRoomActivated = roomView == this.room;
					}else{
						DroneView wtf = activatedEvent.target.GetComponentInChildren<DroneView>();
						if(wtf != null){
							isRoomActivated = wtf == this.drone;
						}else{
							ShipView shipView = activatedEvent.target.GetComponentInChildren<ShipView>();
							if(shipView != null){
								isRoomActivated = shipView == this.shipView;
							}
						}
					}
					if(activatedEvent.room.model.roomData.weapon != null){
						// The charge reticle opens only for weapons with a positive charge time,
						// and only when it is not already shown.
						if(!chargeTarget.gameObject.activeInHierarchy && activatedEvent.room.model.roomData.weapon.charge > 0
						   && isRoomActivated)
						{
							chargeTarget.gameObject.SetActive(true);
							aimingRoomView = activatedEvent.room;
						}
					}
				}
			break;
			case EventManager.EventName.RoomButtonSelected:
				var selectEvent = ev as RoomButtonSelected;
				this.OnRoomSelected(selectEvent.room);
				break;
			case EventManager.EventName.CountdownFinished:
				if(!activated)
				{
					this.Activate();
				}
				break;
			case EventManager.EventName.ShipDamageImpact:
				if(this.mode == EMode.SLOT)
				{
					// Handling the hit here passes the critical flag into SetLife. Updating lastHP
					// here also stops Update's poll from spawning a second number.
					var shipEvent = ev as ShipDamageImpact;
					if(shipEvent.to != null)
					{
						if(shipEvent.to.roomView == this.room)
						{
							hitEffect = HIT_EFFECT_TIME;
							
							var tempLife = GetObjectLife();
							if(lastHP != tempLife)
							{
								this.SetLife(tempLife, shipEvent.isCritical);
							}
						}
					}
				}
				break;
			case EventManager.EventName.ShipStartCrashing:
				ShipStartCrashing script = ev as ShipStartCrashing;
				// A crash start and an object destruction both remove slot markers that belong to
				// that ship.
				OnShipDestroyed(script.go);
			break;
			case EventManager.EventName.GameObjectDestroyed:
				GameObjectDestroyed script2 = ev as GameObjectDestroyed;
				OnShipDestroyed(script2.go);
				break;

			case EventManager.EventName.BattleSavedCommand:
				// Re-evaluates which reticle parts show against ShipControl.savedTarget.
				CheckTargetView();
				break;
			case EventManager.EventName.DroneCommand:
				if(this.mode == EMode.DRONE)
				{
					var droneEvent = ev as DroneCommand;
					if(droneEvent.drone == this.drone)
					{
						if(droneEvent.command == "destroy")
						{
							// The "destroy" command clears the drone and then destroys this
							// marker.
							SetDrone(null);
							NGUITools.Destroy(this.gameObject);
						}
					}
				}
				break;
			case EventManager.EventName.DroneDamageImpact:
				if(this.mode == EMode.DRONE)
				{
					var droneDmgEvent = ev as DroneDamageImpact;
					if(droneDmgEvent.to != null)
					{
						if(droneDmgEvent.to == drone)
						{
							hitEffect = HIT_EFFECT_TIME;
							
							var tempLife = GetObjectLife();
							if(lastHP != tempLife)
							{
								this.SetLife(tempLife, droneDmgEvent.isCritical);
							}
						}
					}
				}
				break;
			case EventManager.EventName.StartFight:
				allowSpawnChangeLife = true;
				break;
			case EventManager.EventName.EndFight:
				allowSpawnChangeLife = false;
				break;
		}
	}

	void OnShipDestroyed( GameObject _go ) {
		// Only slot markers are tied to a parent ship object.
		if(this.mode == EMode.SLOT ) {
			if(_go == roomParentSlot) {
				Destroy(this.gameObject);
			}
		}
	}
	
	public void OnRoomSelected(RoomView room)
	{
		selectedRoom = room;
		if (selectedRoom == null) {
			targeting = RoomData.ETargetingType.NONE;
		}
		else {
			// targeting becomes NONE only when the room is null, so a non-NONE targeting value
			// means selectedRoom is set.
			targeting = selectedRoom.model.roomData.targeting;
		}
		this.CheckTargeting();
	}

	public void CheckTargetView( ) {
		if (currentContextView == EContextView.TARGET) {
			// Only the TARGET view changes here. A cloaked, non-drone saved target plays the
			// untargetable alert instead.
			bool currentTarget = (ShipControl.savedTarget != null && viewObject == ShipControl.savedTarget.gameObject);

			bool isShipCloaked = (ship != null) && ship.Cloaked;
			if (isShipCloaked && currentTarget && drone == null) {
				UntargetableAlert_PlayAnim();
			}
			else if (!UntargetableAlert_IsPlayingAnim()) { // Only change things if the UntargetableAlert Animation isn't playing
				// The saved target shows the circles, and every other target shows the square.
				innerTarget.gameObject.SetActive(currentTarget);
				outTarget.gameObject.SetActive(currentTarget);
				sqTarget.gameObject.SetActive(!currentTarget);
			}
		}
	}
	
	public void CheckTargeting()
	{
		if (isEnemy) {
			if (mode == EMode.DRONE || mode == EMode.SLOT) {
				// For enemy slots and drones, OPPONENT_ALL or OPPONENT_GROUP gives TARGET, while
				// HULL or PLAYER_ROOM hides the marker. With any other type, drones hide and slots
				// go idle.
				if (targeting == RoomData.ETargetingType.OPPONENT_ALL || targeting == RoomData.ETargetingType.OPPONENT_GROUP) {
					SetState(EContextView.TARGET);
				} else if (targeting == RoomData.ETargetingType.OPPONENT_HULL || targeting == RoomData.ETargetingType.PLAYER_ROOM) {
					SetState (EContextView.INVISIBLE);
				} else {
					if (mode == EMode.DRONE) {
						SetState (EContextView.INVISIBLE);
					} else {
						SetState (EContextView.IDLE);
					}
				}
			} else if (mode == EMode.SHIP) {
				// Only hull targeting makes an enemy ship targetable.
				if (targeting == RoomData.ETargetingType.OPPONENT_HULL) {
					SetState (EContextView.TARGET);
				} else {
					SetState (EContextView.INVISIBLE);
				}
			}
		} else {
			if (mode == EMode.SLOT && targeting == RoomData.ETargetingType.PLAYER_ROOM) {
				bool canTarget = false;
				// PLAYER_ROOM implies selectedRoom is non-null. Both switch branches set canTarget
				// to true.
				switch (selectedRoom.model.roomData.type) {
					case RoomData.ERoomType.SUPPORT:
						canTarget = true;
						break;
					default:
						canTarget = true;
						break;
				}
				if (canTarget) {
					SetState (EContextView.TARGET);
				} else {
					SetState (EContextView.INVISIBLE);
				}
			} else if (mode == EMode.SHIP && targeting == RoomData.ETargetingType.PLAYER_SHIP) {
				SetState (EContextView.TARGET);
			} else {
				SetState (EContextView.INVISIBLE);
			}
		}
	}

	private void SetState(EContextView newState)
	{
		if(this.mode != EMode.SHIP)
		{
			// The collider is set before the hit-flash return so clicks follow the state right
			// away. For non-ship markers it is enabled only in TARGET, and enemies must also be
			// alive.
			this.GetComponent<Collider>().enabled = (newState == EContextView.TARGET && (!isEnemy || GetObjectLife() > 0 ));
		}else{
			this.GetComponent<Collider>().enabled = (newState == EContextView.TARGET);
		}

		// View changes wait while the flash runs, and EndHitEffect forces them to be reapplied
		// afterwards.
		if(hitEffectStarted) return;

		if(currentContextView != newState ||forceStateChange)
		{
			// Running alpha tweens are stopped so the new view's tweens do not fight them.
			this.StopAllAlphaTweens();
			
			forceStateChange = false;

			// Here we change the state from Current to New, if we need to do exclusive stuff between transition, it should be done here
			switch(currentContextView)
			{
				case EContextView.TARGET:
					// Leaving TARGET stops the shared beating pulse, drops the scale-in tween and
					// stops any alert.
					TargetBeating_SetState(ETargetBeatingState.None);
					if (targetTweenScale != null) {
						targetTweenScale = null;
					}
					if (UntargetableAlert_IsPlayingAnim()) {
						UntargetableAlert_StopAnim();
					}
					break;
			}

			// Now we finish the transition
			currentContextView = newState;

			// And apply some effects for the current State
			switch(currentContextView)
			{
				case EContextView.IDLE:
					this.SetIdleView();
					break;
				case EContextView.TARGET:
					this.SetToTargetView();
					break;
				case EContextView.INVISIBLE:
					this.SetToInvisibleView();
					break;
			}
			
		}
	}
	
	// ### VIEW STATES ### //	
	private void SetIdleView()
	{
		// Enemy idle markers keep the icon and health bar visible. Owned idle markers fade
		// everything, just like the invisible view. Both collapse the reticle.
		if(isEnemy){
			TweenAlpha.Begin(this.innerTarget.gameObject, TRANSFORM_DURATION, 0.0f);
			TweenAlpha.Begin(this.outTarget.gameObject, TRANSFORM_DURATION, 0.0f);
			if(roomIcon != null) TweenAlpha.Begin(roomIcon, TRANSFORM_DURATION, 1.0f);
			TweenScale.Begin(this.targetTransform, TRANSFORM_DURATION, Vector3.zero);
			TweenAlpha.Begin(this.healthBar.gameObject, TRANSFORM_DURATION, 1.0f);
		}else{
			TweenAlpha.Begin(this.innerTarget.gameObject, TRANSFORM_DURATION, 0.0f);
			TweenAlpha.Begin(this.outTarget.gameObject, TRANSFORM_DURATION, 0.0f);
			if(roomIcon != null) TweenAlpha.Begin(roomIcon, TRANSFORM_DURATION, 0.0f);
			TweenScale.Begin(this.targetTransform, TRANSFORM_DURATION, Vector3.zero);
			TweenAlpha.Begin(this.healthBar.gameObject, TRANSFORM_DURATION, 0.0f);
		}
	}

	private void SetToInvisibleView()
	{
		TweenAlpha.Begin(this.innerTarget.gameObject, TRANSFORM_DURATION, 0.0f);
		TweenAlpha.Begin(this.outTarget.gameObject, TRANSFORM_DURATION, 0.0f);
		if(roomIcon != null) TweenAlpha.Begin(roomIcon, TRANSFORM_DURATION, 0.0f);
		TweenScale.Begin(this.targetTransform, TRANSFORM_DURATION, Vector3.zero);
		TweenAlpha.Begin(this.healthBar.gameObject, TRANSFORM_DURATION, 0.0f);
	}

	private void SetToTargetView()
	{
		TweenAlpha.Begin(this.innerTarget.gameObject, TRANSFORM_DURATION, 1.0f);
		TweenAlpha.Begin(this.outTarget.gameObject, TRANSFORM_DURATION, 0.5f);
		if(roomIcon != null) TweenAlpha.Begin(roomIcon, TRANSFORM_DURATION, 1.0f);
		// When the scale-in finishes with no targeting type set, the shared pulse takes over.
		targetTweenScale = TweenScale.Begin(this.targetTransform, TRANSFORM_DURATION, Vector3.one);
		targetTweenScale.SetOnFinished (
			delegate {
				if (targeting == RoomData.ETargetingType.NONE) {
					TargetBeating_SetState( ETargetBeatingState.Beating );
				}
			}
		);
		TweenAlpha.Begin(this.healthBar.gameObject, TRANSFORM_DURATION, 1.0f);
	}

	void StopAllAlphaTweens() {
		// Only TweenAlpha components are disabled, and scale tweens keep running.
		var allTweenAlphas = new System.Collections.Generic.List<TweenAlpha>();
		
		allTweenAlphas.AddRange(innerTarget.gameObject.GetComponents<TweenAlpha>());
		allTweenAlphas.AddRange(outTarget.gameObject.GetComponents<TweenAlpha>());
		if (roomIcon != null) {
			allTweenAlphas.AddRange(roomIcon.GetComponents<TweenAlpha>());
		}
		allTweenAlphas.AddRange(targetTransform.GetComponents<TweenAlpha>());
		allTweenAlphas.AddRange(healthBar.gameObject.GetComponents<TweenAlpha>());

		foreach (UITweener tw in allTweenAlphas) {
			tw.enabled = false;
		}
	}

	void UpdateIfTargetMarkIsVisibleAndCollidable() {
		//have to check if the room is repairing, and if it is, we have to disable the target mark
		if (GetObjectLife() <= 0 ||
		    (room != null && ship.isRoomRepairingByDrone(room.model.roomId))) {
			anchor.gameObject.SetActive (false);
			GetComponent<Collider>().enabled = false;
		}
		else {
			anchor.gameObject.SetActive (true);
			GetComponent<Collider>().enabled = (currentContextView == EContextView.TARGET);
		}
	}

	//  <<< SPECIAL EFFECTS >>>
	private float UNTARGETABLE_ALERT_ANIM_TIME = 3;
	/// <summary>
	/// A value of -1 means the alert is stopped, and any positive value is the number of seconds of
	/// alert left.
	/// </summary>
	private float untargetableAlertPlayingAnimTimer = -1;
	
	Vector3 sqrTargetOrigLocalScale;
	void UntargetableAlert_Start() {
		if (untargetableAlert != null) {
			untargetableAlert.gameObject.SetActive (false);
		}
		if (sqTarget != null)
			sqrTargetOrigLocalScale = sqTarget.transform.localScale;
	}
	
	float UntargetableAlertPlayingAnimTimer {
		set { untargetableAlertPlayingAnimTimer = value; }
		get { return untargetableAlertPlayingAnimTimer; }
	}
	/// <summary>
	/// Sets up targeting by hand: grey full-size circles, a shrinking square and the alert popping
	/// in.
	/// </summary>
	void UntargetableAlert_PlayAnim() {
		UntargetableAlertPlayingAnimTimer = UNTARGETABLE_ALERT_ANIM_TIME;

		// Let's do things manually, simulating a Targeting without one
		innerTarget.color = UNTARGETABLE_COLOR;
		outTarget.color = UNTARGETABLE_COLOR;
		outTarget.transform.localScale = Vector3.one;
		outTarget.alpha = 1;
		innerTarget.gameObject.SetActive (true);
		outTarget.gameObject.SetActive (true);

		// target square should go away, the targeting-circle taking over
		TweenScale.Begin(sqTarget.gameObject, TRANSFORM_DURATION, Vector3.zero);

		// Show off the TargetUntargetable
		if (untargetableAlert != null) {
			untargetableAlert.gameObject.SetActive(true);
			untargetableAlert.localScale = Vector3.zero;
			TweenScale.Begin(untargetableAlert.gameObject, TRANSFORM_DURATION, Vector3.one);
		}
	}
	
	/// <summary>
	/// The circles are hidden, the square is tweened back to its recorded scale, and the alert
	/// shrinks to zero while staying active.
	/// </summary>
	void UntargetableAlert_StopAnim() {
		UntargetableAlertPlayingAnimTimer = -1;
		
		innerTarget.gameObject.SetActive (false);
		outTarget.gameObject.SetActive (false);

		TweenScale.Begin(sqTarget.gameObject, TRANSFORM_DURATION, sqrTargetOrigLocalScale);
		
		if (untargetableAlert != null) {
			TweenScale.Begin(untargetableAlert.gameObject, TRANSFORM_DURATION, Vector3.zero);
		}
	}
	
	bool UntargetableAlert_IsPlayingAnim() {
		return UntargetableAlertPlayingAnimTimer > 0;
	}
	
	/// <summary>
	/// The alert stops when the timer runs out or as soon as the ship is no longer cloaked.
	/// </summary>
	void UntargetableAlert_Update () {
		if (UntargetableAlert_IsPlayingAnim()) {
			UntargetableAlertPlayingAnimTimer -= Time.deltaTime;
			
			// Stop when the time is up, or when the ship is no longer cloaked
			if (!UntargetableAlert_IsPlayingAnim () || (ship != null && ship.Cloaked == false)) {
				UntargetableAlert_StopAnim ();
			}
		}
	}
	
	// Target Beating Effect
	
	static float targetBeatingMaxScale = 0.8f;
	/// <summary>
	/// The pulse runs between scale 1 and this 0.8 scale.
	/// </summary>
	static Vector3 targetBeatingTo = new Vector3(targetBeatingMaxScale, targetBeatingMaxScale, targetBeatingMaxScale);
	
	enum ETargetBeatingState {
		None,
		Beating,
		Targeting
	}
	/// <summary>
	/// Static, so every ContextHUD shares one pulse state, dummy and tween.
	/// </summary>
	static ETargetBeatingState targetBeatingState = ETargetBeatingState.None;
	static Transform targetBeatingDummy;
	static TweenScale targetBeatingTween;
	/// <summary>
	/// None and Targeting only record the value, which Update checks before copying the dummy's
	/// scale.
	/// </summary>
	static void TargetBeating_SetState( ETargetBeatingState value ) {
		if (targetBeatingState != value) {
			targetBeatingState = value;
			
			switch (targetBeatingState) {
				case ETargetBeatingState.Beating:
					if (targetBeatingDummy == null) {
						// One dummy GameObject is created once and then reused by every instance.
						targetBeatingDummy = new GameObject().transform; targetBeatingDummy.gameObject.name = "Static - ContextHUD";
					}
					targetBeatingDummy.localScale = Vector2.one;
					if (targetBeatingTween == null) {
						// The first pulse starts a 0.4-second ping-pong from scale 1 to 0.8. Later
						// pulses rewind the same tween and play it again.
						targetBeatingTween = TweenScale.Begin( targetBeatingDummy.gameObject, 0.4f, targetBeatingTo);
						targetBeatingTween.style = UITweener.Style.PingPong;
					}
					else {
						targetBeatingTween.tweenFactor = 0;
						targetBeatingTween.PlayForward();
					}
					break;
			}
		}
	}
}
