/*
 * Presents the rooms of a reward pack one after another, then lets the player browse them. Setup
 * builds one hidden button per room id. OnOpenAnimationDone shows the first room. Each time
 * container3d reports a loaded 3D model, OnFinishLoad3D positions it and CheckSwapToNextPage
 * starts SwapPage, which waits a rarity-based delay and shows the next room. After the last room
 * the close button appears and the buttons become clickable through ChangeButton. Back or tap
 * during the presentation calls StopPresentation, which jumps straight to the last room.
 * roomIndex, currentIndex, lastProcess and hasToShowParticles carry the state between these steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupRewardsPack : Popup
{
	/// <summary>
	/// Seconds SwapPage waits before moving on: COMMON_DURATION after a common room, RARE_DURATION
	/// after a room of any other rarity.
	/// </summary>
	private const float COMMON_DURATION = 1.5f;
	private const float RARE_DURATION = 3.0f;

    public GameObject infoPrefab;
    public UILabel roomName;
    public UILabel roomType;
    public UITexture roomIcon;
    public UIAsset3DContainer container3d;
    public GameObject closeButton;	

	/// <summary>
	/// Local position for the 3D model's parent, keyed by the room data name; names missing from
	/// this table use the "default" entry.
	/// </summary>
	private Dictionary<string, Vector3> position3D = new Dictionary<string, Vector3>();

    private string[] roomsList;
    private int roomsCount;	
    /// <summary>
    /// Index of the next room to present during the sequence. SetInfo runs before it is
    /// incremented, so the color and rarity lookups read the room being shown. Once every room is
    /// shown it is rolled back to the last room and then tracks the selected button.
    /// </summary>
    private int roomIndex;
    /// <summary>
    /// Index of the room whose 3D model is on screen; OnFinishLoad3D uses it to pick the model
    /// position.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Icon instance made by SetInfo; each SetInfo call destroys the old one and replaces it.
    /// </summary>
    private GameObject realRoomIcon = null;			

    public RoomPropertiesHeader header;
    public DistributeArea roomsContainer;
    private RoomButton[] roomButtons;

	public UIWidget background1;
	public UIWidget background2;

	public UILabel rarityTitle;
	public UISprite rarityBack;

	public Color normalColor = Color.grey;
	public Color rareColor = Color.grey;
	public Color epicColor = Color.grey;
	public Color specificColor = Color.gray;

	private ParticleSystem particleCommon;
	private ParticleSystem particleRare;
	private ParticleSystem particleEpic;

	/// <summary>
	/// Stays true until StopPresentation runs or a model loads after lastProcess is set. While it
	/// is true, loaded models scale in, and back or tap skip the presentation.
	/// </summary>
	private bool hasToShowParticles = true;

	private Vector3 currentScale;

	/// <summary>
	/// Set once all rooms have been presented or the presentation was skipped. From then on SetInfo
	/// plays the other clip and no particles, and model loads no longer schedule a page swap.
	/// </summary>
	private bool lastProcess = false;

	/// <summary>
	/// The running coroutines are kept so StopPresentation and OnDestroy can stop them.
	/// </summary>
	private IEnumerator courutineDoScale = null; 
	private IEnumerator courutineSwapPage = null;

	/// <summary>
	/// Delay before the next SwapPage, set by SetDuration from the room just shown.
	/// </summary>
	private float swapPageDuration = 0;

	private bool needsToShowArrowOnCloseButton;
	private float timeToShowArrowOnCloseButton;
	/// <summary>
	/// Counts down in Update while it is zero or more; -1 means no countdown is running.
	/// </summary>
	private float timeLeftToShowArrowOnCloseButton;

    protected override void Start ()
    {	        
        base.Start ();

		position3D.Add("default", new Vector3(36f, -91f, -72f));

		position3D.Add("plasma", new Vector3(36f, -91f, -72f));
		position3D.Add("cannon", new Vector3(51f, -20f, -213f));
		position3D.Add("blaster", new Vector3(27f, -165f, 126f));
		position3D.Add("rockets",new Vector3(-38.8f, -274.3f, 446f));
		position3D.Add("flare", new Vector3(-9f, 56f, 346f));
		position3D.Add("shield", new Vector3(2.3f, 44.6f, 331.9f));
		position3D.Add("laser", new Vector3(24f, -160f, 155f));
		position3D.Add("machinegun", new Vector3(24f, -64f, 95f));
		position3D.Add("stun", new Vector3(30f, 127f, -85f));
		position3D.Add("tesla",new Vector3(6f, -282f, 360f));
		position3D.Add("sonic", new Vector3(-20f, -283f, 350f));
		position3D.Add("attack drone", new Vector3(11f, -45f, 92f));
		position3D.Add("repair", new Vector3(50f, 41f, -68f));
		position3D.Add("napalm", new Vector3(-6f, -168f, 272f));
		position3D.Add("shotgun", new Vector3(0f, -216f, 272f));
		position3D.Add("sniper", new Vector3(-6f, -168f, 272f));
		position3D.Add("luckyCat", new Vector3(-28.3f, -319.22f, 565.3f));
		position3D.Add("piercing drone", new Vector3(11f, -45f, 92f));	
		position3D.Add("flame drone", new Vector3(11f, -70.6f, 386.7f));

        // Subscribe to events sent by Container3D for good synchronization
        container3d.OnRoomObjectLoaded = OnFinishLoad3D;                        

        // The close button stays hidden until ActiveCloseButton runs, either at the end of the
        // presentation or when it is skipped.
        closeButton.SetActive(false);

		// All three particle systems are created up front; SetInfo picks one by rarity.
		particleCommon = LoadParticle("Prefabs/Particles/particle_explosion_plunder");
		particleRare = LoadParticle("Prefabs/Particles/particle_explosion_plunder_rare");
		particleEpic = LoadParticle("Prefabs/Particles/particle_explosion_plunder_epic");
    }
				

	/// <summary>
	/// Instantiates the prefab as a child of the popup and returns its ParticleSystem. The layer
	/// and position are applied half a second later by ChangeLayer, not here.
	/// </summary>
	private ParticleSystem LoadParticle(string particleName)
	{	
		GameObject particlePrefab = Resources.Load<GameObject> (particleName);
		GameObject particleGO = NGUITools.AddChild (gameObject, particlePrefab);	

		ParticleSystem particle = particleGO.GetComponent<ParticleSystem>();
		StartCoroutine(ChangeLayer(particle.gameObject));

		return particle;
	}

	/// <summary>
	/// After 0.5 s, moves the object to the "Over2D" layer through NGUITools.SetLayer and places it
	/// at local position (70, 70, -300).
	/// </summary>
	private IEnumerator ChangeLayer(GameObject go)
	{
		yield return new WaitForSeconds(0.5f);

		NGUITools.SetLayer(go, LayerMask.NameToLayer("Over2D"));	
		go.transform.localPosition = new Vector3(70.0f, 70.0f, -300f);	
	}
    
    /// <summary>
    /// Stores the room ids and the arrow options, then builds one RoomButton per id under
    /// roomsContainer. All buttons are in EDIT mode with normal view except the first, which is
    /// selected. _timeToShowArrowOnCloseButton defaults to -1, which leaves the arrow countdown
    /// idle once the close button appears.
    /// </summary>
    public void Setup(string[] _roomsList, bool _needsToShowArrowOnCloseButton, float _timeToShowArrowOnCloseButton = -1)
    {
        roomsList = _roomsList;
		roomsCount = roomsList.Length;
        roomIndex = 0;

        needsToShowArrowOnCloseButton   = _needsToShowArrowOnCloseButton;
        // -1 keeps Update's countdown off until ActiveCloseButton starts it.
        timeLeftToShowArrowOnCloseButton= -1;
        timeToShowArrowOnCloseButton    = _timeToShowArrowOnCloseButton;

        GameObject prefab = Resources.Load("Prefabs/UI/Battle/RoomButton") as GameObject;

        if (prefab != null)
        {	
			roomButtons = new RoomButton[roomsCount];

            for (int i = 0; i < roomsCount; i++)
            {
                GameObject go = NGUITools.AddChild(roomsContainer.gameObject, prefab);
				MyUtils.AddDepth(go, 4);
                RoomButton btnRoom = go.GetComponent<RoomButton>();
                btnRoom.SetRoomData(RoomData.CreateRoomData(roomsList[i]));
                btnRoom.SetMode(RoomButton.EButtonMode.EDIT);	

				btnRoom.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
                		
                roomButtons[i] = btnRoom;
            }

			roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
			

            // The buttons are laid out while all are active and then hidden; each one is activated
            // when its room is presented.
            roomsContainer.Distribute();          

            // Hide NGUI BC To m akes particles with layer 3d change correctly...
            for (int i = 0; i < roomsCount; i++)
            {
                roomButtons[i].gameObject.SetActive(false);
            }
        }

        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.RoomPackOpened);
    }
    	
	/// <summary>
	/// Called by container3d when a room model finishes loading. During the presentation each load
	/// schedules the next page; after lastProcess it only turns off the scale-in animation. The
	/// model parent is then placed from position3D, using the name of the button at currentIndex.
	/// </summary>
	private void OnFinishLoad3D(GameObject asset3D)
	{	
		// Don't show particle effects because item has already been created by default.
		if (lastProcess)
		{
			hasToShowParticles = false;
		}
		else
		{
			CheckSwapToNextPage();			
		}

		Transform asset3DParent = container3d.transform.FindChild("Asset3DParent");

		if (asset3DParent != null)
		{
			string key = roomButtons[currentIndex].data.name;

			// In the case that the key doesn't not exist 
			if (!position3D.ContainsKey(key))
			{
				Debug.LogWarning("You should set the correct position for " + key + " room");
				// An unknown name logs a warning and falls back to the default position; for
				// example, a room named "foo" is placed at (36, -91, -72).
				key = "default";
			}

			asset3DParent.localPosition = position3D[key];
			
			// Don't show particle effects because item has already been created by default.
			if (hasToShowParticles)
			{
				// The loaded scale is saved so DoScale can tween from zero back to it.
				currentScale = asset3DParent.localScale;

				// Set to zero. Then make an animation to currentScale
				asset3DParent.localScale = Vector3.zero;

				courutineDoScale = DoScale();
				StartCoroutine(courutineDoScale);
			}
		}
	}
	
	/// <summary>
	/// Waits 0.5 s, then tweens the model parent from zero to the saved scale. It adds a TweenScale
	/// component if none is present, and the tween length is the base popup's
	/// DEFAULT_ANIM_DURATION.
	/// </summary>
	private IEnumerator DoScale()
	{		
		yield return new WaitForSeconds(0.5f);

		Transform asset3DParent = container3d.transform.FindChild("Asset3DParent");

		if (asset3DParent != null)
		{
			TweenScale ts = asset3DParent.GetComponent<TweenScale>();

			if (ts == null)
			{
				ts = asset3DParent.gameObject.AddComponent<TweenScale>();
			}
		
			ts.duration = DEFAULT_ANIM_DURATION;
			ts.from = Vector3.zero;
			ts.to = currentScale;
			ts.PlayForward();
		}
	}
		
    /// <summary>
    /// Click handler, attached only once the presentation has ended. Clicks on a button that is not
    /// in roomButtons, or on the one already selected, do nothing. Otherwise the old model is
    /// removed and the old button deselected, and roomIndex is updated before SetInfo so the color
    /// and rarity lookups read the clicked room.
    /// </summary>
    void ChangeButton(GameObject go)
    {
        RoomButton btnRoom = go.GetComponent<RoomButton>();

        if (btnRoom != null)
		{
			// The item clicked is different from the other
			int tempIndex = System.Array.IndexOf<RoomButton> (roomButtons, btnRoom);

			if (tempIndex > -1 && tempIndex != roomIndex)
			{
				container3d.Remove3DObject();
				DisableBox(roomIndex);

				roomIndex = tempIndex;							
				roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
				SetInfo(roomButtons[roomIndex].data.definition);  
				currentIndex = roomIndex;              
			}
		}
    }

    /// <summary>
    /// Starts the presentation with the room at roomIndex, which is 0 after Setup. Afterwards
    /// roomIndex points at the next room while currentIndex keeps the one shown. Nothing happens
    /// for an empty list.
    /// </summary>
    protected override void OnOpenAnimationDone ()
    {
        base.OnOpenAnimationDone ();

        if (roomsCount > 0)
        {        	        	
			// Use current room 		
			DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomsList[roomIndex]);        	
			SetInfo(def);    
			// SetDuration sets how long this room stays before SwapPage moves on.
			SetDuration (def);    

			roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
			roomButtons[roomIndex].gameObject.SetActive(true);		
			currentIndex = roomIndex;		
			roomIndex++;
        }
    }

	/// <summary>
	/// Returns a button to normal view; indices out of range, such as -1, are ignored.
	/// </summary>
	private void DisableBox(int index)
	{
		if (index > -1 && index < roomButtons.Length)
		{
			roomButtons[index].SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
		}
	}

	/// <summary>
	/// Only "common" gives 1.5 s; every other rarity value, including a missing one, gives 3 s.
	/// </summary>
	private void SetDuration(DefinitionNode def)
	{
		string rarity = def.Get("rarity");
		if (rarity == "common")
		{
			swapPageDuration = COMMON_DURATION;
		}
		else
		{
			swapPageDuration = RARE_DURATION;
		}
	}
			
	/// <summary>
	/// Waits swapPageDuration, then shows the room at roomIndex. The previous button (roomIndex-1)
	/// is deselected, the new one is selected and activated, and roomIndex advances. Example with 3
	/// rooms: after the first room roomIndex is 1, so this shows room 1 and leaves roomIndex at 2.
	/// </summary>
	private IEnumerator SwapPage()
	{
		yield return new WaitForSeconds(swapPageDuration);

		// Avoid to show model when still running
		container3d.Remove3DObject ();   	
		DisableBox(roomIndex-1);
		roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);

		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomsList[roomIndex]);
		SetInfo(def);
		SetDuration (def);    

		currentIndex = roomIndex;			
		roomButtons[roomIndex].gameObject.SetActive(true);		
		roomIndex++;	
	}

	/// <summary>
	/// Schedules SwapPage while rooms remain. When roomIndex has reached roomsCount, every room has
	/// been shown. roomIndex then steps back to the last room so the color lookups and later clicks
	/// use a valid index. lastProcess is set, the close button appears and every button gets the
	/// ChangeButton handler. The close button widgets take the last room's color, with the one
	/// named "Ex" darkened.
	/// </summary>
	private void CheckSwapToNextPage()
	{
		if (roomIndex < roomsCount)
		{
			courutineSwapPage = SwapPage();
			StartCoroutine(courutineSwapPage);	
		}
		else
		{
			// Roll back and allow to be chosen
			roomIndex--;
			lastProcess = true;		
			ActiveCloseButton();
			for (int i = 0; i < roomsCount; i++)
			{
				UIEventListener.Get(roomButtons[i].gameObject).onClick += ChangeButton;	
			}

			UIWidget[] widgets = closeButton.GetComponentsInChildren<UIWidget>();

			if (widgets != null)
			{
				for (int i = 0; i < widgets.Length; i++)
				{
					UIWidget w = widgets[i];	

					if (w.gameObject.name == "Ex")
					{
						w.color = MyUtils.Darken(GetBackgroundColor(), 0.6f);
					}
					else
					{
						w.color = GetBackgroundColor();
					}
				}
			}
		}		
	}

    /// <summary>
    /// Removes the 3D model before closing.
    /// </summary>
    public void OnClosePopup()
    {
		container3d.Remove3DObject();
        Close();
    }
   
    /// <summary>
    /// Hides the tutorial arrow when the countdown is not running (below zero) and clears the flag
    /// so Update cannot show the arrow again. It then reports the close to the tutorial funnel.
    /// </summary>
    protected override void ExtendedClose ()
    {
        // Hide arrow
		if (needsToShowArrowOnCloseButton && timeLeftToShowArrowOnCloseButton < 0 && UISceneController.Instance != null)
        {
            UISceneController.Instance.HideTutorialArrow();
        }

        needsToShowArrowOnCloseButton = false;
        
        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.RoomPackPopupClosed);
    }

    /// <summary>
    /// Shows one room. It plays a sound that differs once lastProcess is set and asks container3d
    /// to create the model, whose load later calls OnFinishLoad3D. It sets the name and type
    /// labels, then replaces the icon. Colors and rarity come from roomButtons[roomIndex], so
    /// callers set roomIndex first. If the icon prefab does not load, the colors, header, rarity
    /// badge and particles are left as they were.
    /// </summary>
    void SetInfo(DefinitionNode def)
    {	            	    		
		if (lastProcess)
		{
			InstanceManager.AudioManager.PlayClip("sfx/Buy Weapon_A");
		}
		else
		{			
			InstanceManager.AudioManager.PlayClip("sfx/Plunder_Battle");
		}

		// sku
		string sku = def.Get("sku");
		container3d.Create3DRoomObject(sku, false);

		RoomData data = RoomData.CreateRoomData(sku);
       	
		roomName.Tid = def.Get("tidName");
        // Any category other than ATTACK is labelled as support.
        roomType.Tid = data.category == RoomData.ERoomCategory.ATTACK ? "TID_UI_POPUP_ROOM_ATTACK" : "TID_UI_POPUP_ROOM_SUPPORT";

		// Remove older instance
		if (realRoomIcon != null)
		{
            DestroyImmediate(realRoomIcon);
		}			

		// Need to instance pre-fab since you cannot use the same pre-fab multiple times in the UI
		string iconName = def.Get("iconName");

        GameObject widgetPrefab = InstanceManager.AssetLoader.Load(iconName) as GameObject;

        if (widgetPrefab != null)
        {
			GameObject go = GameObject.Instantiate(widgetPrefab) as GameObject;

			// Set scale
			Rect containerRect = MyUtils.GetContainerRect(go, false);
					
			// The icon is fitted to roomIcon along the axis where the instance exceeds it more.
			// Example: a 200x100 instance in a 100x100 roomIcon gives increments of 100 and 0, so
			// scale = 100/200 = 0.5.
			float incrementWidth = containerRect.width - roomIcon.width;
			float incrementHeight = containerRect.height - roomIcon.height;
			float scale = 1.0f;

			float widthTemp = containerRect.width;
			float heightTemp = containerRect.height;

			// Maybe have asset broken and returned a null container ... 
			if (widthTemp == 0.0f)
			{
				// Zero sizes become 1 so the scale division below never divides by zero.
				widthTemp = 1.0f;
			}

			if (heightTemp == 0.0f)
			{
				heightTemp = 1.0f;
			}

			if ( incrementWidth > incrementHeight)
			{
				scale = roomIcon.width/widthTemp;
			}
			else
			{
				scale = roomIcon.height/heightTemp;
			}

			go.transform.localScale = Vector3.one * scale;
			MyUtils.AddDepth(go, roomIcon.depth);

			widgetPrefab = null;
			realRoomIcon = go;

            Vector3 originalPosition = roomIcon.transform.localPosition;
			// The instance takes roomIcon's parent and position, and roomIcon itself is disabled
			// so only the instance shows.
			NGUITools.SetParentToChild(roomIcon.transform.parent.gameObject, go);
			go.transform.localPosition = originalPosition;
			roomIcon.enabled = false;

			header.PopulateRoomProperties(infoPrefab, data);

			// Set backcolor
			Color backgroundColor = GetBackgroundColor();
			background1.color = backgroundColor;

			Color back2Color = MyUtils.UnDarken(backgroundColor, 0.6f);	// 0.6 for alpha			
			background2.color = back2Color;

			UIWidget[] widgets = closeButton.GetComponentsInChildren<UIWidget>();

			if (widgets != null)
			{
				for (int i = 0; i < widgets.Length; i++)
				{
					UIWidget w = widgets[i];	

					if (w.gameObject.name == "Ex")
					{
						w.color = MyUtils.Darken(backgroundColor, 0.6f);
					}
					else
					{
						w.color = backgroundColor;
					}
				}
			}
				
			string rarityStr = GetRarityText();

			if (rarityStr != null)
			{
				rarityTitle.gameObject.SetActive(true);
				rarityBack.gameObject.SetActive(true);

				rarityTitle.Tid = rarityStr;	
				rarityBack.color = backgroundColor;

				// The badge height follows the label width plus 25.
				rarityBack.height = rarityTitle.width + 25;
			}
			else 
			{
				rarityTitle.gameObject.SetActive(false);
				rarityBack.gameObject.SetActive(false);
			}

			// Particles play only during the presentation. The RARE and EPIC texts pick their own
			// effect; every other case, including no rarity text, plays the common one.
			if (!lastProcess)
			{
				if (rarityStr == "TID_UI_ROOM_RARE")
				{
					particleRare.Play();
				}
				else if (rarityStr == "TID_UI_ROOM_EPIC")
				{
					particleEpic.Play();
				}
				else 
				{
					particleCommon.Play();
				}
			}
        }			
    }

	/// <summary>
	/// Skips the rest of the presentation. It stops the pending scale and swap coroutines, jumps
	/// roomIndex to the last room and shows that room. lastProcess and hasToShowParticles are set
	/// first, so no particles or scale-in play and later back presses go to the base handler.
	/// EnableBoxEvents enables the buttons half a second later.
	/// </summary>
	private void StopPresentation()
	{
		if (courutineDoScale != null)
		{			
			StopCoroutine(courutineDoScale);
		}

		if (courutineSwapPage != null)
		{
			StopCoroutine(courutineSwapPage);
		}
			
		container3d.Remove3DObject();	

		hasToShowParticles = false;
		lastProcess = true;
		roomIndex = roomsCount-1;
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomsList[roomIndex]);       
		ActiveCloseButton();

		SetInfo(def);    
		currentIndex = roomIndex;

		StartCoroutine(EnableBoxEvents());
	}

	/// <summary>
	/// After 0.5 s, activates every button, including rooms that were never presented, and attaches
	/// ChangeButton. Only the last room is left selected.
	/// </summary>
	private IEnumerator EnableBoxEvents()
	{
		yield return new WaitForSeconds(0.5f);

		for (int i = 0; i < roomsCount; i++)
		{
			DisableBox(i);
			roomButtons[i].gameObject.SetActive(true);	
			UIEventListener.Get(roomButtons[i].gameObject).onClick += ChangeButton;	
		}

		roomIndex = roomsCount-1;
		roomButtons[roomIndex].SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED);
	}

	/// <summary>
	/// While hasToShowParticles is true, back skips the presentation instead of reaching the base
	/// handler.
	/// </summary>
	public override void OnBackPressed ()
	{			
		if (hasToShowParticles)
		{
			StopPresentation();
		}
		else
		{
			base.OnBackPressed ();
		}
	}

	/// <summary>
	/// Tap handler that skips the presentation like back does; once hasToShowParticles is false it
	/// does nothing.
	/// </summary>
	public void OnTapToContinue()
	{
		// If click over the button, don't do anything
		if (hasToShowParticles)
		{
			StopPresentation();
		}
	}

	/// <summary>
	/// Maps the rarity of roomButtons[roomIndex] to a color. RARE and EPIC have their own colors,
	/// COMMON is split by whether the room has a ship type requirement, and any other value gives
	/// white.
	/// </summary>
	private Color GetBackgroundColor()
	{
		RoomButton btn = roomButtons[roomIndex];
		string rarity = btn.data.definition.Get("rarity");

		RoomData.ERarity rarityEnum = RoomData.GetRarityFromString(rarity);

		switch(rarityEnum)
		{
		case RoomData.ERarity.RARE:			
			return rareColor;
		case RoomData.ERarity.EPIC:			
			return epicColor;
		case RoomData.ERarity.COMMON:			
			if (string.IsNullOrEmpty(btn.data.shipTypeRequirement))
			{			
				return normalColor;
			}
			else
			{			
				return specificColor;
			}
		default:
			return Color.white;
		}
	}

	/// <summary>
	/// Returns the text id for the rarity badge. It returns null for a plain common room or an
	/// unknown rarity, and SetInfo then hides the badge.
	/// </summary>
	private string GetRarityText()
	{
		RoomButton btn = roomButtons[roomIndex];
		string rarity = btn.data.definition.Get("rarity");

		RoomData.ERarity rarityEnum = RoomData.GetRarityFromString(rarity);

		switch(rarityEnum)
		{
		case RoomData.ERarity.RARE:			
			return "TID_UI_ROOM_RARE";
		case RoomData.ERarity.EPIC:			
			return "TID_UI_ROOM_EPIC";
		case RoomData.ERarity.COMMON:	
			if (string.IsNullOrEmpty(btn.data.shipTypeRequirement))
			{			
				return null;
			}
			else
			{			
				return "TID_UI_ROOM_SHIP_SPECIFIC";
			}
		default:
			return null;
		}
	}

    /// <summary>
    /// Detaches the click handlers and removes the model. It calls the shop's OnFinishBuyProcess
    /// with null when one is set, and stops any running coroutines before the base cleanup.
    /// </summary>
    public override void OnDestroy()
    {        
        roomName = null;
        roomType = null;
        roomIcon = null;
        roomsList = null;
		for (int i = 0; i < roomsCount; i++)
		{
			UIEventListener.Get(roomButtons[i].gameObject).onClick -= ChangeButton;	
		}
		container3d.Remove3DObject();
        infoPrefab = null;		

		// Restore energy button
		if (InstanceManager.ShopManager != null && InstanceManager.ShopManager.OnFinishBuyProcess != null)
		{
			InstanceManager.ShopManager.OnFinishBuyProcess(null);
		}

		particleEpic = null;
		particleRare = null;
		particleCommon = null;

		if (courutineDoScale != null)
		{			
			StopCoroutine(courutineDoScale);
		}

		if (courutineSwapPage != null)
		{
			StopCoroutine(courutineSwapPage);
		}

        base.OnDestroy();
    }

	/// <summary>
	/// Shows the close button. If an arrow is wanted, it also starts the countdown that Update
	/// runs; a negative timeToShow leaves the countdown idle.
	/// </summary>
	private void ActiveCloseButton()
	{
		// Allow close
		if (closeButton != null)
		{
			closeButton.SetActive (true);
			if (needsToShowArrowOnCloseButton)
			{
				timeLeftToShowArrowOnCloseButton = timeToShowArrowOnCloseButton;
			}
		}
	}


    /// <summary>
    /// Counts the arrow delay down each frame. When it reaches zero the arrow is shown at the close
    /// button, anchored to the button's VALLARAButton arrowAnchor when there is one. The timer is
    /// then set to -1 so this happens only once. Example: a delay of 2 shows the arrow about 2 s
    /// after the close button appears.
    /// </summary>
    protected override void Update()
    {
	    base.Update();

        if (closeButton != null && needsToShowArrowOnCloseButton && timeLeftToShowArrowOnCloseButton >= 0.0f)
        {
            timeLeftToShowArrowOnCloseButton -= Time.deltaTime;

            if (timeLeftToShowArrowOnCloseButton <= 0.0f)
            {
                if (UISceneController.Instance != null)
                {
                    UISceneController.Instance.ShowTutorialArrow();
                    Transform arrowAnchor = null;
                    VALLARAButton vallaraButton = closeButton.GetComponent<VALLARAButton>();
                    if (vallaraButton != null)
                    {
                        arrowAnchor = vallaraButton.arrowAnchor;
                    }
                    UISceneController.Instance.SetTutorialArrowAtWorldPosition(closeButton.transform.position, arrowAnchor);
                }
                timeLeftToShowArrowOnCloseButton = -1;
            }
        }
    }    	
}
