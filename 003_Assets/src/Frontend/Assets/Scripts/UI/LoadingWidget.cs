/*
 * Runs the loading screen. StartLoading fades the parent widget in, loads map and sprite-sheet art
 * from Resources, and highlights and centers the sector the ship is in. It also sets the sector
 * name and faction icon, and rotates loading tips every five seconds. EndLoading fades the widget
 * out and deactivates it. FixedUpdate spins the circle graphic, and OnDestroy drops the references
 * to loaded sprites and widgets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingWidget : MonoBehaviour {

	private const float TRANSITION_DURATION = 0.5f;
	private const int NUM_TERRITORIES = 6;

	private const string PATH = "Textures/Loadings/Loading map/";

	public UIWidget parentWidget;

	public UI2DSprite backMask1;
	public UI2DSprite backMask2;
	public UI2DSprite backMask3;
	public UI2DSprite dirt;
	public UI2DSprite hexagons;
	public UI2DSprite line;
	public UI2DSprite[] numbers;
	public UI2DSprite[] circleFore;
	public UI2DSprite[] decorations;
	public UI2DSprite[] terrains;
	public UI2DSprite[] filleds;
	public GameObject circle;
	public UILabel sectorName;
	public Transform loadingText;
	private Sprite[][] terrainsSprite;
	private Sprite[] spriteSheet;

	public UILabel loadingLabel;

	public UILabel loadingTips;

	public UI2DSprite playerAvatar;
	public UI2DSprite factionIcon;
	
	public Transform territories;
	public float rotationSpeed = 0.25f;
	
	private bool inited = false;
	
	/// <summary>
	/// Order of faction icons in the sprite sheet, starting at sheet index 8.
	/// </summary>
	private string[] iconsInSpriteSheet = new string[]{"loading_icon_avalon", "loading_icon_butchers", "loading_icon_clerics", "loading_icon_raiders", "loading_icon_tyrants", "loading_icon_scavengers"};
	/// <summary>
	/// Faction icon per zone index; every entry must be a name found in iconsInSpriteSheet.
	/// </summary>
	private string[] iconsOrder = 
	{
		"loading_icon_butchers",	//zone 1
		"loading_icon_scavengers",	//zone 2
		"loading_icon_scavengers",	//zone 3
		"loading_icon_butchers",	//zone 4
		"loading_icon_tyrants",	//zone 5
		"loading_icon_tyrants"	//zone 6
	};

	private Vector3 rotation = Vector3.zero;
	
	private string[] sectorsSku;
	
	void Awake()
	{
		// Hides the widget once; SetStillAtPercentage and StartLoading also set inited, so Awake
		// skips the hiding if either already ran.
		if(!this.inited)
		{
			this.inited = true;
			this.parentWidget.gameObject.SetActive(false);
		}	
	}

	void FixedUpdate()
	{
		if(circle != null)
		{
			// rotation.z is a running total that Rotate applies again each fixed step, so the
			// angle added per step grows over time. unscaledDeltaTime makes that growth ignore
			// Time.timeScale.
			rotation.z += rotationSpeed * Time.unscaledDeltaTime;

			circle.transform.Rotate (rotation);
		}
	}
	
	private void LoadSprites()
	{
		this.terrainsSprite = new Sprite[NUM_TERRITORIES][];
		for(int i = 0; i < NUM_TERRITORIES; i++)
		{
			// Each sector file, for example i = 2 loading "sector_03", gives the terrain at index
			// 0 and the filled highlight at index 1.
			this.terrainsSprite[i] = Resources.LoadAll<Sprite>(PATH + "sector_0" + (i+1));
			this.terrains[i].sprite2D = this.terrainsSprite[i][0];
			this.filleds[i].sprite2D = this.terrainsSprite[i][1];
		}

		// Sheet slots: 0 is back masks, 1 circle foregrounds, 2 decorations, 3 dirt, 4 hexagons, 5
		// line and 6 numbers. StartLoading later uses 7 for the avatar and 8 onward for faction
		// icons.
		this.spriteSheet = Resources.LoadAll<Sprite>(PATH + "loading_assets");
		if(spriteSheet != null)
		{
			if(this.backMask1 != null)
			{
				this.backMask1.sprite2D = spriteSheet[0];
			}
			if(this.backMask2 != null)
			{
				this.backMask2.sprite2D = spriteSheet[0];
			}
			if(this.backMask3 != null)
			{
				this.backMask3.sprite2D = spriteSheet[0];
			}

			for(int i = 0; i < circleFore.Length; i++)
			{
				if(this.circleFore[i] != null)
				{
					this.circleFore[i].sprite2D = spriteSheet[1];
				}
			}

			for(int i = 0; i < decorations.Length; i++)
			{
				if(this.decorations[i] != null)
				{
					this.decorations[i].sprite2D = spriteSheet[2];
				}
			}

			for(int i = 0; i < numbers.Length; i++)
			{
				if(this.numbers[i] != null)
				{
					this.numbers[i].sprite2D = spriteSheet[6];
				}
			}

			if(this.dirt != null)
			{
				this.dirt.sprite2D = spriteSheet[3];
			}

			if(this.hexagons != null)
			{
				this.hexagons.sprite2D = spriteSheet[4];
			}

			if(this.line != null)
			{
				this.line.sprite2D = spriteSheet[5];
			}

			if(this.playerAvatar != null)
			{    
				// Avatar and faction icon are cleared here and filled later by StartLoading.
				this.playerAvatar.sprite2D = null;
			}

			if(this.factionIcon != null)
			{  
				this.factionIcon.sprite2D = null;
			}
		}
		if(circle != null)
		{
			// update position according to screen size
			int screenWidth = Screen.width;
			int screenHeight = Screen.height;
			GameObject uiRoot = GameObject.Find("UI Root");
			if(uiRoot != null)
			{
				UIRoot root = uiRoot.GetComponent<UIRoot>();
				if(root != null)
				{
					// Converts to NGUI virtual pixels at the root's activeHeight; for example,
					// activeHeight 720 on a 1920x1080 screen gives 1280x720.
					screenWidth = (int)(root.activeHeight* ((float)Screen.width/(float)Screen.height));
					screenHeight  = root.activeHeight;
				}
			}
			Vector3 targetPos = Vector3.zero;
			// Places the circle 70 units in from the bottom-right corner, divided by the parent's
			// scale. With 1280x720 and scale 1 this gives (570, -290); the halving is integer
			// division.
			targetPos.x = (screenWidth/ 2 - 70) / circle.transform.parent.localScale.x;
			targetPos.y = (-screenHeight/ 2 + 70) / circle.transform.parent.localScale.y;
			circle.transform.localPosition = targetPos;

		}
	}
	
	void OnDestroy()
	{
		// Clears sprite2D on each widget and nulls the loaded sprite arrays and widget references.
		if(this.terrainsSprite != null)
		{
			for(int i = 0; i < this.terrainsSprite.Length; i++)
			{
				for(int j = 0; j < this.terrainsSprite[i].Length; j++)
				{
					this.terrainsSprite[i][j] = null;
				}
				this.terrainsSprite[i] = null;
				this.terrains[i] = null;
				this.filleds[i] = null;
			}
		}
		this.terrainsSprite = null;
		this.terrains = null;
		this.filleds = null;

		if(this.backMask1 != null)
		{
			this.backMask1.sprite2D = null;
		}

		if(this.backMask2 != null)
		{
			this.backMask2.sprite2D = null;
		}

		if(this.backMask3 != null)
		{
			this.backMask3.sprite2D = null;
		}

		if(this.circleFore != null)
		{
			for(int i = 0; i < this.circleFore.Length; i++)
			{
				if(this.circleFore[i] != null)
				{
					this.circleFore[i].sprite2D = null;
				}
				this.circleFore[i] = null;
			}
			this.circleFore = null;
		}

		if(this.decorations != null)
		{
			for(int i = 0; i < this.decorations.Length; i++)
			{
				if(this.decorations[i] != null)
				{
					this.decorations[i].sprite2D = null;
				}
				this.decorations[i] = null;
			}
			this.decorations = null;
		}

		if(this.numbers != null)
		{
			for(int i = 0; i < this.numbers.Length; i++)
			{
				if(this.numbers[i] != null)
				{
					this.numbers[i].sprite2D = null;
				}
				this.numbers[i] = null;
			}
			this.numbers = null;
		}

		if(this.dirt != null)
		{
			this.dirt.sprite2D = null;

		}
		this.dirt = null;

		if(this.hexagons != null)
		{
			this.hexagons.sprite2D = null;
		}
		this.hexagons = null;

		if(this.line != null)
		{
			this.line.sprite2D = null;
		}
		this.line = null;

		if(this.spriteSheet != null)
		{
			for(int i = 0; i < this.spriteSheet.Length; i++)
			{
				this.spriteSheet[i] = null;
			}
		}
		this.spriteSheet = null;
	}
	
	public void SetStillAtPercentage(int percent)
	{
		// Shows the widget at full alpha without loading sprites, positioning the map or starting
		// tips.
		this.parentWidget.alpha = 1;
		Activate(this.parentWidget.gameObject);
		this.inited = true;
	}
	
	public void StartLoading ()
	{	
		// Alpha 0 followed by Activate makes a fade in to 1 over TRANSITION_DURATION (0.5 s).
		this.parentWidget.alpha = 0;
		Activate(this.parentWidget.gameObject);
		this.inited = true;
		LoadSprites();
		
		// Sector skus are read once and cached; a sector's place in the dictionary's enumeration
		// order is the zone index used for overlays and icons.
		if (sectorsSku == null)
		{
			Dictionary<string, DefinitionNode> sectorsDefinitions = DefinitionsManager.Instance.GetDefinitions ("sectors");
			if (sectorsDefinitions != null)
			{
				sectorsSku = new string[sectorsDefinitions.Count];
				int i = 0;
				foreach (DefinitionNode sectorDefinition in sectorsDefinitions.Values)
				{
					sectorsSku[i] = sectorDefinition.Get ("sku");
					i++;
				}
			}
		}

		int iZoneIndex = -1;
		string sectorSKU = InstanceManager.WorldMapManager.GetShipCurrentSectorSku();

		if (sectorSKU == null)
		{
			Debug.LogError("Zone sku is null");
		}

		for (int i = 0; i < sectorsSku.Length; i++)
		{
			if (sectorsSku[i] == sectorSKU)
			{
				iZoneIndex = i;
				break;
			}
		}

		// If the current sector is not found, the method stops here: the widget stays shown with
		// art loaded, but with no highlight, name, icon or tips.
		if(iZoneIndex == -1)
		{
			Debug.LogError("Current zone " + sectorSKU + " can't be found");
			return;
		}

		int activeOne = iZoneIndex;

		Vector3 center = Vector3.zero;
		for(int i = 0; i < filleds.Length; i++)
		{
			if(this.filleds[i] != null)
			{
				this.filleds[i].gameObject.SetActive(activeOne == i);

				if(activeOne == i)
				{
					center = this.filleds[i].transform.localPosition;
				}
			}
		}

		// Shifts the territories opposite to the active overlay, scaled by their own scale; an
		// overlay at (100, -50) with scale 0.5 gives (-50, 25).
		center.x *= -1 * this.territories.localScale.x;
		center.y *= -1 * this.territories.localScale.y;

		if(this.territories != null)
		{	
			this.territories.localPosition = center;
		}

		string tid = InstanceManager.WorldMapManager.GetSectorTidName(sectorSKU);
		// Without a localization id, the raw sku is shown as the sector name.
		if (string.IsNullOrEmpty(tid))
		{
			this.sectorName.SetText(sectorSKU);
		}
		else
		{
			this.sectorName.Tid = tid;
		}
		
		if(this.loadingLabel != null)
		{
			this.loadingLabel.SetText(Localization.Get("TID_GENERAL_LOADING"));
		}
		this.loadingText.localPosition = Vector3.zero;
		
		if(this.iconsOrder == null || iZoneIndex < 0 || iZoneIndex >= this.iconsOrder.Length)
		{
			Debug.LogWarning("Icons order can't be indexed in LoadingWidget");
		}

		else
		{
			int index = iZoneIndex;
			if(iZoneIndex >= this.iconsOrder.Length)
			{
				index = this.iconsOrder.Length-1;
			}

			// Example: zone 1 maps to "loading_icon_scavengers", which is index 5 in
			// iconsInSpriteSheet, so the icon becomes spriteSheet[13].
			int indexIcon = System.Array.IndexOf(this.iconsInSpriteSheet, this.iconsOrder[index]);

			if(this.factionIcon != null)
			{
				this.factionIcon.sprite2D = spriteSheet[indexIcon + 8];
			}
		}

		// put the commander  and faction frame into the logo panel

		if(this.playerAvatar != null)
		{                
			this.playerAvatar.sprite2D = spriteSheet[7];
		}
		if(loadingTips != null)
		{
			loadingTips.Tid = InstanceManager.LoadingTipsManager.GetTip();
		}
		// ChangeTip restarts itself each round, so tips keep changing for as long as this
		// component's coroutines run.
		StartCoroutine (ChangeTip());

	}

	IEnumerator ChangeTip ()
	{
		// WaitForSeconds uses scaled time, so tip changes stall while Time.timeScale is 0.
		yield return new WaitForSeconds(5f);
		if(loadingTips != null)
		{
			loadingTips.Tid = InstanceManager.LoadingTipsManager.GetTip();
		}
		StartCoroutine (ChangeTip());
	}
	
	public void Activate(GameObject obj)
	{
		obj.SetActive(true);
		// Begin tweens from the object's current alpha up to 1.
		TweenAlpha.Begin(obj, TRANSITION_DURATION, 1);
	}
	
	public void EndLoading(EventDelegate.Callback callback = null)
	{
		// Fades the parent to alpha 0. OnLoadingEnd, added first, deactivates it, then the
		// optional caller callback runs; both fire once.
		TweenAlpha tweenAlpha = TweenAlpha.Begin(this.parentWidget.gameObject, TRANSITION_DURATION, 0);
		EventDelegate.Add(tweenAlpha.onFinished, OnLoadingEnd, true);
		if(callback != null)
		{
			EventDelegate.Add(tweenAlpha.onFinished, callback, true);
		} 
	}
	
	public void OnLoadingEnd()
	{
		this.parentWidget.gameObject.SetActive(false);
	}

}
