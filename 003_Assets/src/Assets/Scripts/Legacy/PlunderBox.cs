/*
 * Drives one plunder pack card through two phases. SetInfo styles it from a definition node as SC,
 * PC or free, depending on which price field is non-empty. SetCompleted then turns it into a
 * reward card for one entry of the plunder manager's reward list. After SetCompleted, Update steps
 * through the states set by ChangeState: the drone picture fades out over one second, then the
 * reward container fades in over two seconds. At the end the card is marked completed and either a
 * currency fly-out or a cross animation plays. GetPlunderType and UpdateDescription re-read the
 * stored definition, so the price text follows both the definition and the ad flag.
 */
using UnityEngine;

/// <summary>
/// Plunder box.
/// </summary>
public class PlunderBox : MonoBehaviour
{
	/// <summary>
	/// Currency a pack is bought with; GetPlunderType derives it from the stored definition, and
	/// None only means no definition has been set.
	/// </summary>
	public enum EPlunderType
	{
		None = 0,
		Free,
		Sc,
		Pc
	}

	public UIWidget background;
	public UIWidget backBar;
	public UILabel title;
	public UIGrid grid;
	public UILabel hire;
	public GameObject prizeContainer;
	public UILabel description;
	public UISprite icon;
	public GameObject rewardContainer;
	public UISprite rewardIcon;
	public UILabel rewardText;
	public UITexture rewardTexture;
	public GameObject droneTexture;
	public UILabel powerLabel;
	public UILabel plunderText;

	//Colors
	public Color backColorFreePlunder = Color.gray;
	public Color backColorSCPlunder = Color.gray;
	public Color backColorPCPlunder = Color.gray;

	/// <summary>
	/// Rarity colours applied by SetCompleted; gray there means no rarity colour, so leaving one of
	/// these at gray keeps the plain base background.
	/// </summary>
	public Color rareColor = Color.gray;
	public Color epicColor = Color.gray;
	public Color specificColor = Color.gray;

	public Transform particleParent;
	[HideInInspector]
	public ParticleSystem explosionParticle;
	[HideInInspector]
	public bool isCompleted = false;
	/// <summary>
	/// Reward index saved by PlayAnimation so Update can pass it to a delayed SetCompleted call.
	/// </summary>
	int indexToOpen;
	float currentAlpha = 0.0f;
	bool fading = false;
	/// <summary>
	/// Reward shown by this card, set in SetCompleted and then read by LoadExplosionParticle,
	/// PlayAnimation and ChangeState.
	/// </summary>
	PlunderManager.RewardData rewardData;
	bool isAnimating = false;
	public CrossAnim cross;
	private CurrencyParticlesController currencyController;
	/// <summary>
	/// Fade sequence, entered in the order OutFade, InFade, Completed.
	/// </summary>
	enum EState 
	{
		None,
		OutFade,
		InFade,
		Completed,
	}
	EState currentState;
	/// <summary>
	/// Seconds spent in the current fade state; ChangeState resets it to zero on every transition.
	/// </summary>
	float currentFadeTime;


	DefinitionNode definition;
	public GameObject adRoot;

	bool isAdEnabled;

	/// <summary>
	/// Sets the info.
	/// </summary>
	/// <param name="def">Def.</param>	
	public void SetInfo(DefinitionNode def)
	{
		// Stored first because UpdateDescription reads it through GetPlunderType.
		definition = def;

		rewardContainer.SetActive(false);
		string resPath = "Textures/UI/Plunder/plunder_drones_2";

		// SC styling is the default; an empty priceSC switches to PC, and an empty pricePC as well
		// switches to free. For example, priceSC "" with pricePC "50" gives the PC texture, colour
		// and button text.
		string prizeStr = def.Get("priceSC");
		if(background != null)
		{
			background.color = backColorSCPlunder;
		}
		plunderText.Tid = "TID_PLUNDER_PACK_SC_01_BUTTON";
		plunderText.color = backColorSCPlunder;

		if(string.IsNullOrEmpty(prizeStr))
		{
			prizeStr = def.Get("pricePC");
			resPath = "Textures/UI/Plunder/plunder_drones_concepts_3";
			if(background != null)
			{
				background.color = backColorPCPlunder;
			}
			plunderText.Tid = "TID_PLUNDER_PACK_PC_01_BUTTON";
			plunderText.color = backColorPCPlunder;
		}

		if(string.IsNullOrEmpty(prizeStr))
		{
			resPath = "Textures/UI/Plunder/plunder_drones_1";
			if(background != null)
			{
				background.color = backColorFreePlunder;
			}
			plunderText.Tid = "TID_PLUNDER_PACK_FREE_01_BUTTON";
			plunderText.color = backColorFreePlunder;
		}

		UpdateDescription();

		title.Tid = def.Get("tidName");

		// Recentres the price label and icon after UpdateDescription has changed their text and
		// icon.
		RepositionFields(prizeContainer);

		grid.Reposition();
		isCompleted = false;

		// The widget size before loading is kept so OptimizeImageScale can fit the texture back
		// into that box after MakePixelPerfect resizes it.
		UITexture texture = droneTexture.GetComponent<UITexture>();
		if(texture != null)
		{
			Vector2 sizeTransform = new Vector2(texture.width, texture.height);
			MyUtils.LoadTexture(resPath, texture);
			texture.MakePixelPerfect();
			MyUtils.OptimizeImageScale(texture, sizeTransform);	
		}
	}

	void LoadExplosionParticle()
	{
		// Base explosion prefab; only a given room reward whose room definition has rarity "epic"
		// or "rare" loads the suffixed prefab. For example, a given rare room loads
		// particle_explosion_plunder_rare.
		string resPath = "Prefabs/Particles/particle_explosion_plunder";
		if(rewardData.type == "room" || rewardData.type == "room_sku")
		{
			if(rewardData.given)
			{
				DefinitionNode room = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", rewardData.sku);
				if(room != null)
				{
					string rarity = room.Get("rarity");
					if(rarity == "epic")
					{
						resPath += "_epic";
					}
					else if(rarity == "rare")
					{
						resPath += "_rare";
					}
				}
			}
		}

		// If the prefab does not load, no child is added and explosionParticle keeps its previous
		// value.
		GameObject obj = Resources.Load(resPath) as GameObject;
		if(obj != null)
		{
			GameObject instance = NGUITools.AddChild(particleParent.gameObject, obj);
			explosionParticle = instance.GetComponentInChildren<ParticleSystem>();
		}
		obj = null;
	}

	void OnDestroy()
	{
		background = null;
		backBar = null;
		title = null;
		grid = null;
		hire = null;
		prizeContainer = null;
		description = null;
		icon = null;
		rewardContainer = null;
		rewardIcon = null;
		rewardText = null;
		rewardTexture = null;
		definition = null;

		// The UITexture component is destroyed at once, not at the end of the frame.
		if(droneTexture != null)
		{
			UITexture texture = droneTexture.GetComponent<UITexture>();
			DestroyImmediate(texture);
			droneTexture = null;
		}

		powerLabel = null;
		particleParent = null;
		explosionParticle = null;

		// The currency fly-out created in ChangeState belongs to this card and is destroyed with
		// it.
		if(currencyController != null)
		{
			Destroy(currencyController.gameObject);
		}

		adRoot = null;
	}

	public void PlayAnimation(int index)
	{
		// Kept for Update, which calls SetCompleted with it if no fade is running yet.
		indexToOpen = index;

		if(rewardData.given)
		{
			// For given rewards, looping is turned off on every child particle system so the
			// explosion plays once; explosionParticle must already be set by
			// LoadExplosionParticle.
			ParticleSystem[] particleSystems = explosionParticle.GetComponentsInChildren<ParticleSystem>();
			
			foreach(ParticleSystem system in particleSystems)
				system.loop = false;
			
			explosionParticle.Play();
		}
		
		// All per-frame work in Update is gated on this flag.
		isAnimating = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(isAnimating)
		{	
			// Animation running with no fade started: once the explosion has played 0.5 seconds,
			// SetCompleted is called, and it starts the fades.
			if(!isCompleted && !fading)
			{
				if(explosionParticle.time >= 0.5f)
				{
					SetCompleted (indexToOpen);
				}	
			}
			else if(fading)
			{
				// Both fades clamp the timer so the lerp reaches its end value exactly and the
				// equality test can move on. In OutFade, 0.25 s gives alpha 0.75; in InFade alpha
				// is time/2, so 1 s gives 0.5 and 2 s enters Completed.
				currentFadeTime += Time.deltaTime;
				
				switch(currentState)
				{
				case EState.OutFade:
					if(currentFadeTime > 1.0f)
					{
						currentFadeTime = 1.0f;
					}
					
					currentAlpha = Mathf.Lerp(1.0f, 0.0f, currentFadeTime);
					SetAlpha(droneTexture, currentAlpha);
					
					if(currentFadeTime == 1.0f)
					{
						ChangeState(EState.InFade);
					}	
					break;
				case EState.InFade:
					if(currentFadeTime > 2.0f)
					{
						currentFadeTime = 2.0f;
					}
					
					currentAlpha = Mathf.Lerp (0.0f, 1.0f, currentFadeTime / 2.0f);
					SetAlpha(rewardContainer, currentAlpha);
					
					if(currentFadeTime == 2.0f)
					{
						ChangeState(EState.Completed);
					}	
					break;
				}	
			}
		}
	}

	public void SetCompleted(int index)
	{
		// Turns off ad mode; the setter refreshes the description only when the flag changes and
		// adRoot is assigned.
		IsAdEnabled = false;

		rewardContainer.SetActive(true);

		// The index must be valid for the plunder manager's reward list.
		PlunderManager.RewardData data = InstanceManager.PlunderManager.rewardData[index];
		rewardData = data;

		// Must come after rewardData is set, because the prefab choice reads its type and given
		// flag.
		LoadExplosionParticle();

		if(data.given)
		{
			description.Tid = "TID_GENERAL_USED";
			description.color = MyUtils.RGBAColor(255, 146, 0, 255);
		}
		else
		{
			description.Tid = "TID_GENERAL_MISSED";
			description.color = MyUtils.RGBAColor(219, 101, 98, 255);

		}

		// The label is widened to a grid cell, centred, and its anchor target is cleared with a
		// null parent.
		description.width = (int)grid.cellWidth;
		description.alignment = NGUIText.Alignment.Center;
		
		GameObject parent = null;
		description.SetAnchor(parent);
		
		if(icon != null)
		{
			icon.gameObject.SetActive(false);
		}
		hire.gameObject.SetActive(false);
		
		RepositionFields(prizeContainer);
		grid.Reposition();
		
		SSString ssStringReward = SSString.GetSSStringTemp();

		powerLabel.gameObject.SetActive(false);

		// Gray is the "no rarity colour" marker tested further down; only epic, rare or
		// ship-specific rooms replace it.
		Color backgroundColor = Color.gray;

		rewardText.SetText(string.Empty,true);
		// Room rewards show the room name, rating and render. SC and PC rewards show amount and
		// currency and hide the texture, and r1 to r3 go through SetupResources. Any other type
		// leaves the reward string blank.
		switch(data.type)
		{
		case "room":
		case "room_sku":
			
			DefinitionNode room = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", data.sku);
			ssStringReward.Tid = room.Get("tidName");
			rewardIcon.gameObject.SetActive(false);

			powerLabel.gameObject.SetActive(true);
			string tid = room.Get("roomRating");
			powerLabel.text = tid;

			// Width is the printed width rounded plus 2 pixels, the same padding RepositionFields
			// uses.
			powerLabel.width = Mathf.RoundToInt(powerLabel.printedSize.x)+2;
			
			RoomData roomData = RoomData.CreateRoomData(data.sku);

			string rarity = room.Get("rarity");
			if(rarity == "epic")
			{
				rewardText.Tid = "TID_UI_ROOM_EPIC";
				backgroundColor = epicColor;
			}
			else if(rarity == "rare")
			{
				rewardText.Tid = "TID_UI_ROOM_RARE";
				backgroundColor = rareColor;
			}
			else if(!string.IsNullOrEmpty(roomData.shipTypeRequirement))
			{
				backgroundColor = specificColor;
				rewardText.Tid = "TID_UI_ROOM_SHIP_SPECIFIC";
			}

			if(rewardTexture != null)
			{
				Vector2 sizeTransform = new Vector2(rewardTexture.width, rewardTexture.height);
				// The room variable is reused for the items definition whose useAction equals the
				// sku; its assetName names the render texture.
				room = DefinitionsManager.Instance.GetDefinitionByVariable("items", "useAction", data.sku);
				
				MyUtils.LoadTexture("Textures/RoomRenders/" + room.Get("assetName"), rewardTexture);
				rewardTexture.MakePixelPerfect();
				
				MyUtils.OptimizeImageScale(rewardTexture, sizeTransform);

			}

			break;
		case "sc":
			ssStringReward.Tid = "TID_REWARD_AMOUNT_AND_ITEM";
			ssStringReward.SetUParamText(0, "" + data.amount);
			ssStringReward.SetUParamTid(1, "TID_GENERAL_SOFT_CURRENCY");
			rewardTexture.gameObject.SetActive(false);
			break;
		case "pc":
			ssStringReward.Tid = "TID_REWARD_AMOUNT_AND_ITEM";
			ssStringReward.SetUParamText(0, "" + data.amount);
			ssStringReward.SetUParamTid(1, "TID_GENERAL_PREMIUM_CURRENCY");
			rewardIcon.spriteName = "icon_pc_02";
			rewardTexture.gameObject.SetActive(false);
			break;
		case "r1":
			SetupResources(1, data.amount, ssStringReward);
			break;
		
		case "r2":
			SetupResources(2, data.amount, ssStringReward);	
			break;
			
		case "r3":
			SetupResources(3, data.amount, ssStringReward);
			break;
		}

		title.ssString = ssStringReward;

		Vector2 sizeT = new Vector2(rewardIcon.width, rewardIcon.height);
		
		rewardIcon.MakePixelPerfect();
		MyUtils.OptimizeImageScale(rewardIcon, sizeT);
		
		// Only when a background exists is the card greyed out of use: its button and collider are
		// disabled and the base colour is set. An epic room, for example, then gets epicColor and
		// a back bar darkened by 0.8.
		if (background != null)
		{	
			var uiButton = this.GetComponent<VALLARAButton>();
			if (uiButton != null)
			{
				uiButton.isEnabled = false;
			}
			Color baseColor = MyUtils.RGBAColor(29, 84, 80, 255);
			background.color = baseColor;
			
			if(backgroundColor != Color.gray)
			{
				background.color = backgroundColor;
				backBar.color = MyUtils.Darken(backgroundColor, 0.8f);
			}

			Collider col = this.GetComponent<Collider>();
			if (col != null)
				col.enabled = false;
		}


		// OutFade hides the reward container and starts fading. Missed rewards also darken the
		// whole card, and PlayAnimation makes Update begin the fade on the next frame.
		ChangeState(EState.OutFade);
		if(!data.given)
		{
			Darken();
		}

		PlayAnimation(index);
	}

	/// <summary>
	/// Fills the passed reward string in place with amount and resource name and loads
	/// plunder_resources_&lt;index&gt;. For example, index 2 gives TID_RESOURCES_R2_NAME and
	/// plunder_resources_2; any index other than 2 or 3 keeps the R1 name.
	/// </summary>
	void SetupResources(int index, int amount, SSString price)
	{
		price.Tid = "TID_REWARD_AMOUNT_AND_ITEM";
		price.SetUParamText(0, "" + amount);
		string resourceTid = "TID_RESOURCES_R1_NAME";
		if(index == 2)
		{
			resourceTid = "TID_RESOURCES_R2_NAME";
		}
		else if(index == 3)
		{
			resourceTid = "TID_RESOURCES_R3_NAME";
		}
		price.SetUParamTid(1, resourceTid);
		
		if(rewardIcon != null)
		{
			rewardIcon.gameObject.SetActive(false);
		}
		if(rewardTexture != null)
		{
			rewardTexture.gameObject.SetActive(true);
			Vector2 sizeT = new Vector2(rewardTexture.width, rewardTexture.height);
			
			MyUtils.LoadTexture("Textures/UI/Plunder/plunder_resources_" + index, rewardTexture);
			rewardTexture.MakePixelPerfect();
			
			MyUtils.OptimizeImageScale(rewardTexture, sizeT);
		}
	}


	void ChangeState(EState newState)
	{
		// OutFade hides the reward container and turns fading on. InFade hides the drone picture.
		// Completed fixes the final alpha and clears the flags so Update stops, then flies
		// currency from the reward texture for given pc or sc rewards, or plays the cross for
		// missed ones.
		currentFadeTime = 0.0f;
		switch(newState)
		{
		case EState.OutFade:
			currentAlpha = 1.0f;
			SetAlpha(rewardContainer, 0.0f);
			fading = true;
			break;
		case EState.InFade:
			currentAlpha = 0.0f;
			droneTexture.SetActive(false);
			break;
		case EState.Completed:
			SetAlpha(rewardContainer, 1.0f);
			droneTexture.SetActive(false);
			isCompleted = true;
			fading = false;
			isAnimating = false;

			if(rewardData.given)
			{
				if(rewardData.type == "pc" || rewardData.type == "sc")
				{
					currencyController = UISceneController.Instance.PlayCurrencies(rewardData.type, rewardData.amount, rewardTexture.transform.position, true, "Over2D", -1, null);
				}
			}
			else
			{
				if(!rewardData.given)
				{
					cross.Play();
				}
			}
			break;
		}
		// The new state is recorded only after its setup has run.
		currentState = newState;
	}

	void Darken()
	{
		// Every child widget, including this object's own, is passed through MyUtils.Darken with
		// 0.4, except widgets whose name contains "Stick".
		UIWidget[] ws = GetComponentsInChildren<UIWidget>();
		foreach(UIWidget w in ws)
		{
			if(!w.name.Contains("Stick"))
				w.color = MyUtils.Darken(w.color, 0.4f);
		}
	}
	
	public void SetAlpha(GameObject parent, float alpha)
	{
		// Changes alpha only, keeping RGB, on the parent's own widget and on its child widgets.
		UIWidget[] ws = parent.GetComponentsInChildren<UIWidget>();
		foreach(UIWidget w in ws)
		{
			Color c = w.color;
			c.a = alpha;
			w.color = c;
		}
	}

	/// <summary>
	/// Centres a label, with an optional icon, around x = 0. Label printed width 37.4 rounds to 37,
	/// plus 2 is 39; with a 20-wide icon the middle is 29.5, the icon goes to x -19.5 and the label
	/// to -9.5, taking the icon's y and z. Without an icon the label goes to x -19.5.
	/// </summary>
	void RepositionFields(GameObject child)
	{
		UILabel label = child.GetComponentInChildren<UILabel>();
		if(label != null)
		{
			UISprite icon = child.GetComponentInChildren<UISprite>();

			float xLabelWidth = Mathf.RoundToInt(label.printedSize.x)+2;
			label.width = (int)xLabelWidth;
			if(icon != null)
			{
				float xIconWidth = icon.width;
				float middleWidth = (xLabelWidth + xIconWidth) / 2.0f;
				
				Vector3 newPos = icon.transform.localPosition;
				newPos.x = -middleWidth;
				newPos.x += xIconWidth / 2.0f;
				
				icon.transform.localPosition = newPos;
				
				newPos.x += xIconWidth / 2.0f;
				
				label.transform.localPosition = newPos;
			}
			else
			{
				Vector3 newPos = label.transform.localPosition;
				newPos.x = -xLabelWidth / 2.0f;
				label.transform.localPosition = newPos;
			}
		}
	}

	public void SetActive(bool value)
    {
        NGUITools.SetActiveSelf(gameObject, value);
    }

	public void SetIsEnabled(bool value)
	{
		// Does nothing when the object has no VALLARAButton.
		VALLARAButton button = GetComponent<VALLARAButton>();
		if(button != null)
		{
			button.isEnabled = value;
		}
	}

	private Color GetBackgroundColor()
	{
		// Free is the default, so both Free and None return the free colour.
		Color color = backColorFreePlunder;
		switch (GetPlunderType())
		{
		case EPlunderType.Sc:
			color = backColorSCPlunder;
			break;
		case EPlunderType.Pc:
			color = backColorPCPlunder;
			break;
		};
		return color;
	}

	void UpdateDescription()
	{
		// Reads the price as an integer, 0 when the field is missing.
		EPlunderType plunderType = GetPlunderType();

		int price = 0;

		switch (plunderType)
		{
		case EPlunderType.Sc:
			if (definition != null && description != null)
			{
				price = definition.GetAsInt("priceSC", 0);
			}
			break;
		case EPlunderType.Pc:
			if (definition != null && description != null)
			{
				price = definition.GetAsInt("pricePC", 0);
			}
			break;
		};

		// Ad mode or a zero price shows the pack as free. For example, priceSC "0" shows
		// TID_GENERAL_FREE with the icon hidden; a card without a definition also ends up here.
		if (IsAdEnabled || price == 0)
		{
			plunderType = EPlunderType.Free;
		}

		switch (plunderType)
		{
		case EPlunderType.Free:
			if (description != null)
			{
				description.Tid = "TID_GENERAL_FREE";
			}
            if (icon != null)
            {
                NGUITools.SetActiveSelf(icon.gameObject, false);
            }
			break;
		case EPlunderType.Sc:
			if (definition != null && description != null)
			{
				description.SetText(price + "", true);
			}
			if (icon != null)
			{
				icon.spriteName = "icon_coins";
				NGUITools.SetActiveSelf(icon.gameObject, true);
			}
			break;
		case EPlunderType.Pc:
			if (definition != null && description != null)
			{
				icon.spriteName = "icon_currency";
				description.SetText(price + "", true);
			}
			if (icon != null)
			{
				NGUITools.SetActiveSelf(icon.gameObject, true);
			}
			break;
		};
	}

	public EPlunderType GetPlunderType()
	{
		// Same rule as SetInfo: a non-empty priceSC gives Sc, otherwise a non-empty pricePC gives
		// Pc, otherwise Free.
		EPlunderType plunderType = EPlunderType.None;

		if (definition != null)
		{
			plunderType = EPlunderType.Sc;
			string prizeStr = definition.Get("priceSC");
			if(string.IsNullOrEmpty(prizeStr))
			{
				prizeStr = definition.Get("pricePC");
				plunderType = EPlunderType.Pc;
			}

			if(string.IsNullOrEmpty(prizeStr))
			{
				plunderType = EPlunderType.Free;
			}
		}

		return plunderType;
	}

	/// <summary>
	/// The setter acts only on a change; adRoot is shown or hidden, and the description refreshed,
	/// only when adRoot is assigned.
	/// </summary>
	public bool IsAdEnabled
	{
		get
		{
			return isAdEnabled;
		}
		set
		{
			if (isAdEnabled != value)
			{
				isAdEnabled = value;
				if (adRoot != null)
				{
					NGUITools.SetActiveSelf(adRoot, isAdEnabled);
					UpdateDescription();
				}
			}
		}
	}
}
