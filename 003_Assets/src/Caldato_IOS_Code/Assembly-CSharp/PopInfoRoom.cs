/*
 * Shows one room's details (rating, ship-type and tier requirement, rarity colours, properties,
 * extras and how many the player owns) in a popup, and lets the player unbolt the room or upgrade
 * it to its next sku. SetRoom fills the info view from a RoomData, and SetOrigin then picks which
 * buttons appear; SetBoxOrigin, if called before Open, makes the popup grow out of a source box
 * instead of playing the base animation. A first press of the upgrade button switches to an
 * upgrade view with costs and before/after values; a second press submits a transaction. On
 * success, the callback swaps roomData to the upgraded room, and Update animates the rating and
 * properties from the old values to the new ones over two seconds. Update also keeps an
 * exclamation mark and glow on the upgrade buttons in step with whether the next upgrade is
 * affordable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopInfoRoom : Popup
{
	public ButtonSupport backButton;

	public GameObject tierInfoGO;

	public GameObject upgradeDescriptionGO;

	public GameObject extrasGO;

	public GameObject descriptionGO;

	public GameObject unboltButtonGO;

	public GameObject upgradeButtonGO;

	public GameObject upgrade2ButtonGO;

	public UILabel title;

	public UILabel typeText;

	public UILabel description;

	public UILabel tierTitle;

	public UILabel powerfull;

	public UILabel tierValue;

	public UISprite tierBox;

	/// <summary>
	/// Captured in Awake before any tinting, so SetRoom can restore the label colour before
	/// deciding again whether the tier requirement is met.
	/// </summary>
	private Color tierOriginalColor;

	public UITexture roomTexture;

	public UILabel powerfullValue;

	public UILabel typeRequired;

	public UILabel roomsAmountTitle;

	public UILabel roomsAmount;

	public UISprite amountBackground;

	public GameObject roomPropertiesLineGO;

	public UIGrid roomPropertiesGrid;

	public GameObject roomTierUpgradeTypeGO;

	public UISprite upgradeResourcesBackgroundSprite;

	/// <summary>
	/// Indices 0, 1 and 2 receive the player's R1, R2 and R3 balances in OnUpgradeButton, so at
	/// least three anchors are needed.
	/// </summary>
	public GameObject[] upgradeResourcesStatusAnchorGO;

	/// <summary>
	/// Indices 0 to 2 show the R1, R2 and R3 prices and index 3 shows the soft-currency price, so
	/// at least four anchors are needed.
	/// </summary>
	public GameObject[] upgradeResourcesPriceAnchorGO;

	public UILabel upgradeRoomNameLabel;

	public UIAsset3DContainer container;

	public GameObject property;

	public DistributeArea propertiesGrid;

	public GameObject extrasContainer;

	public UILabel extrasDescription;

	public GameObject extraIconsPrefab;

	public UISprite extrasBackground;

	public GameObject extrasDescriptionsAnchor;

	public UILabel rareText;

	public UISprite rareBackgroundSprite;

	public UISprite shineInside;

	public UISprite closeButtonBackground;

	public UISprite closeButtonEx;

	public UISprite popupBackground;

	/// <summary>
	/// Applied to a price label in OnUpgradeButton when the player's balance is below that price.
	/// </summary>
	public Color colorNoMoneyEnough = Color.red;

	public Color normalColor = Color.grey;

	public Color rareColor = Color.grey;

	public Color epicColor = Color.grey;

	public Color specificColor = Color.grey;

	/// <summary>
	/// Flipped between INFO and UPGRADE by OnUpgradeButton, so consecutive presses alternate
	/// between opening the upgrade view and submitting the upgrade.
	/// </summary>
	private PopInfoRoom.EState state;

	public GameObject anchor;

	public GameObject MainInfoOrBuyAnchorGO;

	public GameObject MainUpgradeAnchorGO;

	public Camera camOver2D;

	private RoomData roomData;

	/// <summary>
	/// Set by SetOrigin; it decides the visible buttons, and whether an upgrade replaces a room on
	/// the current ship or swaps inventory items.
	/// </summary>
	private PopInfoRoom.EOrigin roomOrigin;

	/// <summary>
	/// The room as it was before the last successful upgrade; it is the start point of the rating
	/// and property transition.
	/// </summary>
	private RoomData upgradedFromRoomData;

	/// <summary>
	/// While true, Update advances upgradingTimer and redraws the transition values; it is set when
	/// an upgrade succeeds and cleared when the timer finishes.
	/// </summary>
	private bool upgrading;

	private FakeTimer upgradingTimer = new FakeTimer();

	private VALLARAButton upgradeVallaraButton;

	private VALLARAButton upgradeVallaraButton2;

	/// <summary>
	/// When set, Open and PlayOpenAnimation tween the popup out of this object's position instead
	/// of using the base animation.
	/// </summary>
	private GameObject boxOrigin;

	/// <summary>
	/// Start scale for the box-origin animation, derived in SetBoxOrigin from the box collider's
	/// size.
	/// </summary>
	private Vector3 scaleOrigin;

	private GameObject blackCurtain;

	/// <summary>
	/// Sum of matching rooms fitted on the current ship and in the inventory, recomputed by
	/// UpdateRoomAmount.
	/// </summary>
	private long roomAmount;

	private EditShipUI editShipUI;

	/// <summary>
	/// Tints the tier value, tier title and tier box when the room's tierReq exceeds the current
	/// ship's level, and the ship-type label when the required type differs from the current
	/// ship's.
	/// </summary>
	private Color COLOR_NO_LEVEL_ENOUGH = new Color(0.7058824f, 0.16078432f, 0.14901961f);

	/// <summary>
	/// Captured together with the next field the first time the upgrade view is laid out, so every
	/// later resize starts from the sprite's original position.
	/// </summary>
	private Vector3 upgradeResourcesBackgroundSpritePosition;

	/// <summary>
	/// Holds the sprite's width, not its height; zero means no value has been captured yet.
	/// </summary>
	private int upgradeResourcesBackgroundSpriteHeight;

	public GameObject upgradeBar;

	/// <summary>
	/// Upgrade-level indicators; SetUpgradeBars lights the first roomOrder of them.
	/// </summary>
	public UISprite[] squares;

	private RoomPropertiesHeader header;

	/// <summary>
	/// Stored by PlayTutorialBuyRoom and invoked at most once by FinishTutorialBuyRoom, which then
	/// clears it.
	/// </summary>
	private EventDelegate.Callback tutorialOnDone;

	/// <summary>
	/// Filled by the second press of OnUpgradeButton before the transaction starts, and read back
	/// in OnLackOfResourcesResponse_roomUpgrade, which runs later as a callback.
	/// </summary>
	private PopInfoRoom.BackupData_roomUpgrade backupData_roomUpgrade;

	/// <summary>
	/// This field and the three below are looked up lazily in EncourageUpgrade_ResetCheck and then
	/// reused.
	/// </summary>
	private GameObject exclamationMarkUpgradeButton;

	private GameObject exclamationMarkUpgradeButton2;

	private ButtonShopGlow upgradeButtonGlow;

	private ButtonShopGlow upgradeButton2Glow;

	/// <summary>
	/// Cached per room by the encourage check; EncourageUpgrade_ResetCheck clears the next
	/// definition and the transaction so that they are rebuilt for a newly set room.
	/// </summary>
	private DefinitionNode encourageCurrentDefinition;

	private DefinitionNode encourageNextDefinition;

	private Transaction encourageTransaction;

	/// <summary>
	/// Starts true, so the first EncourageUpgrade_EnableEffects(false) passes its change check and
	/// actually hides the marks and glows.
	/// </summary>
	private bool encourageUpgrade_IsEffectOn = true;

	protected override void Awake()
	{
		this.tierOriginalColor = this.tierValue.color;
		// Sets the overlay camera's viewport before the base popup initialises.
		this.CalculaterOver2DViewport();
		base.Awake();
		// The popup starts in the info view; OnUpgradeButton and the upgrade callback swap these
		// two anchors.
		this.MainInfoOrBuyAnchorGO.SetActive(true);
		this.MainUpgradeAnchorGO.SetActive(false);
		// The property row acts as a template: AddRoomProperty clones it and activates each clone,
		// so the original stays hidden.
		this.roomPropertiesLineGO.SetActive(false);
		// The header component that fills and animates property rows lives on propertiesGrid.
		this.header = this.propertiesGrid.GetComponent<RoomPropertiesHeader>();
		// Both button components are cached here because SetupUpgradeButton, OnUpgradeButton and
		// the encourage effects read or toggle isEnabled on them.
		this.upgradeVallaraButton = this.upgradeButtonGO.GetComponentInChildren<VALLARAButton>();
		this.upgradeVallaraButton2 = this.upgrade2ButtonGO.GetComponentInChildren<VALLARAButton>();
	}

	public override void OnDestroy()
	{
		// Releases the 3D room model created by Load3DAsset before the base teardown.
		this.container.Remove3DObject();
		base.OnDestroy();
	}

	/// <summary>
	/// Lights squares by the definition's roomOrder: with roomOrder 3 and five squares, the first
	/// three get alpha 1 and the last two get alpha 0.1; a missing key gives 0 and dims all of
	/// them.
	/// </summary>
	private void SetUpgradeBars(DefinitionNode def)
	{
		int asInt = def.GetAsInt("roomOrder", 0);
		for (int i = 0; i < this.squares.Length; i++)
		{
			if (i < asInt)
			{
				this.squares[i].alpha = 1f;
			}
			else
			{
				this.squares[i].alpha = 0.1f;
			}
		}
	}

	public override void Open()
	{
		// Without a box origin the base open path runs; otherwise the root is placed at the box's
		// position and scale, so that PlayOpenAnimation can tween it to the centre at full size.
		if (this.boxOrigin == null)
		{
			base.Open();
		}
		else
		{
			this.executeOpenAnimation = true;
			base.enabled = true;
			this.root.transform.position = this.boxOrigin.transform.position;
			this.root.transform.localScale = this.scaleOrigin;
			// Kept so the box-origin animation can hide the curtain while it runs, and
			// OnOpenAnimationDone can show it afterwards.
			Transform transform = base.transform.FindChild("BlackCurtain");
			if (transform != null)
			{
				this.blackCurtain = transform.gameObject;
			}
		}
		this.tierInfoGO.SetActive(true);
		TopUI topUI = UISceneController.Instance.GetTopUI();
		if (topUI != null)
		{
			// Raises the currency bar's depth while the popup is open; OnBack restores the
			// original depth.
			topUI.SetCurrencyDepth(7);
		}
	}

	protected override void Update()
	{
		base.Update();
		if (this.upgrading)
		{
			// While an upgrade result is animating, each frame moves the timer and redraws the
			// interpolated values; when the timer finishes, the upgrade button is rebuilt for the
			// new room's next sku.
			this.upgradingTimer.Update(Time.deltaTime);
			this.UpdateUpgradingValues();
			if (this.upgradingTimer.HasFinished())
			{
				this.upgrading = false;
				this.SetupUpgradeButton();
			}
		}
		// Runs every frame so that the exclamation mark and glow follow affordability changes
		// while the popup is open.
		this.EncourageUpgrade_CheckShowUpgradeExclamationMark();
	}

	/// <summary>
	/// Interpolates the displayed rating from the old room's to the new room's: from 100 to 150 at
	/// a delta of 0.5 gives 125, and the int cast truncates any fraction. The header animates the
	/// property rows with the same delta.
	/// </summary>
	private void UpdateUpgradingValues()
	{
		float delta = this.upgradingTimer.GetDelta();
		int newValue = (int)Mathf.Lerp((float)this.upgradedFromRoomData.GetRoomRating(), (float)this.roomData.GetRoomRating(), delta);
		this.SetRoomRating(newValue);
		this.header.PropertyTransition(this.upgradedFromRoomData, this.roomData, delta);
	}

	public void OnBack()
	{
		// Restores the currency panel depth raised in Open before closing.
		TopUI topUI = UISceneController.Instance.GetTopUI();
		if (topUI != null)
		{
			topUI.SetCurrencyDepth(UISceneController.Instance.GetOriginalCurrenciesPanelDepth());
		}
		base.Close(false);
	}

	/// <summary>
	/// Fills the info view for a room: icon, texts, rarity colours, tier data, properties, extras,
	/// the owned count and the encourage-upgrade cache. SetOrigin is expected to follow to set up
	/// the buttons.
	/// </summary>
	public void SetRoom(RoomData room)
	{
		this.roomData = room;
		// The icon is loaded by the definition's iconName; if the asset is a GameObject, it is
		// instantiated next to roomTexture and scaled to fit in its place.
		object asset = InstanceManager.AssetLoader.Load(this.roomData.definition.Get("iconName"));
		GameObject gameObject = asset as GameObject;
		if (gameObject != null)
		{
			Vector2 a = new Vector2((float)this.roomTexture.width, (float)this.roomTexture.height);
			GameObject gameObject2 = NGUITools.AddChild(this.roomTexture.transform.parent.gameObject, gameObject);
			gameObject2.transform.localPosition = this.roomTexture.transform.localPosition;
			Rect containerRect = MyUtils.GetContainerRect(gameObject2, false);
			// The scale follows the axis that overflows most. With a 200x100 texture and a 400x150
			// prefab, the excess is 200 against 50, so the scale is 200/400 = 0.5 and the prefab
			// becomes 200x75.
			float num = containerRect.width - a.x;
			float num2 = containerRect.height - a.y;
			float num3 = 1f;
			if (num > num2)
			{
				num3 = a.x / containerRect.width;
			}
			else
			{
				num3 = a.y / containerRect.height;
			}
			gameObject2.transform.localScale = Vector3.one * num3;
			MyUtils.AddDepth(gameObject2, this.roomTexture.depth, true);
			gameObject = null;
			// The static texture is hidden so only the instantiated prefab shows.
			this.roomTexture.enabled = false;
		}
		this.SetUpgradeBars(this.roomData.definition);
		this.title.SetText(Localization.Get(this.roomData.modelName), true);
		// Any category other than ATTACK gets the support caption.
		this.typeText.Tid = ((room.category != RoomData.ERoomCategory.ATTACK) ? "TID_UI_POPUP_ROOM_SUPPORT" : "TID_UI_POPUP_ROOM_ATTACK");
		this.description.SetText(Localization.Get(room.modelDescription), true);
		this.PopulateRarityValuesAndColors();
		this.PopulateTierData();
		this.header.PopulateRoomProperties(this.property, this.roomData);
		this.PopulateExtras();
		// The colour is reset first so that a previous room's red tint does not carry over. The
		// red for an unmet tier has to come after PopulateRarityValuesAndColors, which also
		// recolours tierTitle and tierBox.
		this.tierValue.SetText(room.tierReq.ToString(), true);
		this.tierValue.color = this.tierOriginalColor;
		if (room.tierReq > InstanceManager.MyUserData.currentShip.level)
		{
			this.tierValue.color = this.COLOR_NO_LEVEL_ENOUGH;
			this.tierTitle.color = this.COLOR_NO_LEVEL_ENOUGH;
			this.tierBox.color = this.COLOR_NO_LEVEL_ENOUGH;
		}
		this.UpdateRoomAmount();
		this.EncourageUpgrade_ResetCheck();
	}

	/// <summary>
	/// Shows the room rating and the required ship type. An empty requirement shows the all-types
	/// text; otherwise the tidName of the first ship definition with that type is shown, in red if
	/// it differs from the current ship's type. If no such definition is found, the label is left
	/// empty.
	/// </summary>
	private void PopulateTierData()
	{
		this.SetRoomRating(this.roomData.definition.GetAsInt("roomRating", 0));
		if (string.IsNullOrEmpty(this.roomData.shipTypeRequirement))
		{
			this.typeRequired.Tid = "TID_GEN_ALL";
		}
		else
		{
			this.typeRequired.Tid = string.Empty;
			List<DefinitionNode> definitionsWithType = DefinitionsManager.Instance.GetDefinitionsWithType("ships", this.roomData.shipTypeRequirement);
			if (definitionsWithType != null && definitionsWithType.Count > 0 && definitionsWithType[0] != null)
			{
				this.typeRequired.Tid = definitionsWithType[0].Get("tidName");
				if (this.roomData.shipTypeRequirement != InstanceManager.MyUserData.currentShip.type)
				{
					this.typeRequired.color = this.COLOR_NO_LEVEL_ENOUGH;
				}
			}
		}
	}

	private void SetRoomRating(int rating)
	{
		this.powerfullValue.SetText(rating.ToString(), true);
	}

	/// <summary>
	/// Picks one rarity colour and spreads it, plain or darkened or lightened, across the popup's
	/// rarity-dependent widgets. A rarity outside COMMON, RARE and EPIC leaves the colour at
	/// default(Color), which is all zeros, transparent black.
	/// </summary>
	private void PopulateRarityValuesAndColors()
	{
		RoomData.ERarity rarityFromString = RoomData.GetRarityFromString(this.roomData.definition.Get("rarity"));
		Color value = default(Color);
		switch (rarityFromString)
		{
		case RoomData.ERarity.COMMON:
			// A common room tied to a ship type is labelled as ship-specific; a plain common room
			// hides the badge's parent entirely.
			if (!string.IsNullOrEmpty(this.roomData.shipTypeRequirement))
			{
				value = this.specificColor;
				this.rareText.Tid = "TID_UI_ROOM_SHIP_SPECIFIC";
			}
			else
			{
				value = this.normalColor;
				this.rareText.transform.parent.gameObject.SetActive(false);
			}
			break;
		case RoomData.ERarity.RARE:
			value = this.rareColor;
			this.rareText.Tid = "TID_UI_ROOM_RARE";
			break;
		case RoomData.ERarity.EPIC:
			value = this.epicColor;
			this.rareText.Tid = "TID_UI_ROOM_EPIC";
			break;
		}
		this.rareText.color = value;
		this.rareBackgroundSprite.color = value;
		this.tierTitle.color = value;
		this.powerfull.color = value;
		this.popupBackground.color = value;
		this.tierBox.color = MyUtils.Darken(value, 0.1f);
		this.extrasBackground.color = MyUtils.Darken(value, 0.1f);
		this.shineInside.color = MyUtils.UnDarken(value, 0.6f);
		this.amountBackground.color = value;
		this.roomsAmount.color = MyUtils.Darken(value, 0.3f);
		this.closeButtonBackground.color = value;
		// The amount title copies the darkened colour computed for the amount value.
		this.roomsAmountTitle.color = this.roomsAmount.color;
	}

	/// <summary>
	/// Builds the extras block for ATTACK rooms: piercing and blockable become icon rows stacked
	/// downward, and the other traits are joined into one comma-separated description placed under
	/// the last icon. Old icon rows are destroyed first so that repeated calls do not pile up.
	/// </summary>
	private void PopulateExtras()
	{
		bool flag = false;
		string text = string.Empty;
		// The template is activated so that its clones come out active, and it is deactivated
		// again after the last icon is added.
		this.extraIconsPrefab.SetActive(true);
		NGUITools.DestroyAllChildren(this.extrasDescriptionsAnchor.transform, true);
		// Running position for stacking; each SetExtraIcon call returns it moved down by the
		// label's height.
		Vector3 localPosition = this.extraIconsPrefab.transform.localPosition;
		if (this.roomData.category == RoomData.ERoomCategory.ATTACK)
		{
			if (this.roomData.definition.GetAsBool("piercing", false))
			{
				localPosition = this.SetExtraIcon(Localization.Get(this.header.GetValueFromDefAndVariable("piercing", "variableTID")), "icon_piercing", localPosition);
				flag = true;
			}
			string text2 = string.Empty;
			if (this.roomData.definition.GetAsInt("chargingTime", 0) > 0)
			{
				// Each trait appends its text plus ", ". For example, chargingTime 3, damageToHull
				// false and damageToRoom true give the charge text, then the damageToRoom text,
				// and the trailing ", " is trimmed below.
				text2 = text2 + Localization.ReplaceParameters(this.header.GetValueFromDefAndVariable("charge", "variableTID"), new string[]
				{
					this.roomData.definition.Get("chargingTime")
				}) + ", ";
			}
			// A room that does not damage the hull gets the damageToRoom text, and a room that
			// does not damage rooms gets the damageToHull text.
			if (!this.roomData.definition.GetAsBool("damageToHull", false))
			{
				text2 = text2 + Localization.Get(this.header.GetValueFromDefAndVariable("damageToRoom", "variableTID")) + ", ";
			}
			if (!this.roomData.definition.GetAsBool("damageToRoom", false))
			{
				text2 = text2 + Localization.Get(this.header.GetValueFromDefAndVariable("damageToHull", "variableTID")) + ", ";
			}
			if (this.roomData.definition.GetAsFloat("tesla", 0f) > 0f)
			{
				text2 = text2 + Localization.Get(this.header.GetValueFromDefAndVariable("tesla", "variableTID")) + ", ";
			}
			if (this.roomData.definition.GetAsFloat("damageRandomShot", 0f) > 0f)
			{
				text2 = text2 + Localization.Get(this.header.GetValueFromDefAndVariable("damageRandomShot", "variableTID")) + ", ";
			}
			if (!string.IsNullOrEmpty(text2))
			{
				text = text2;
			}
		}
		if (this.roomData.category == RoomData.ERoomCategory.ATTACK)
		{
			if (this.roomData.definition.GetAsBool("blockable", false))
			{
				localPosition = this.SetExtraIcon(Localization.Get(this.header.GetValueFromDefAndVariable("blockable", "variableTID")), "icon_blockable", localPosition);
				flag = true;
			}
			this.extraIconsPrefab.SetActive(false);
			if (this.roomData.definition.GetAsFloat("stunDuration", 0f) > 0f)
			{
				text = text + Localization.Get(this.header.GetValueFromDefAndVariable("stunDuration", "variableTID")) + ", ";
			}
			if (this.roomData.definition.GetAsFloat("burnTotalDamage", 0f) > 0f)
			{
				text = text + Localization.Get(this.header.GetValueFromDefAndVariable("burnTotalDamage", "variableTID")) + ", ";
			}
			if (this.roomData.definition.GetAsFloat("energyDischarge", 0f) > 0f)
			{
				text = text + Localization.Get(this.header.GetValueFromDefAndVariable("energyDischarge", "variableTID")) + ", ";
			}
			if (this.roomData.definition.GetAsBool("overload", false))
			{
				// Overload is appended without a separator, so the trailing-comma trim only
				// matters when overload is absent.
				text += Localization.Get(this.header.GetValueFromDefAndVariable("overload", "variableTID"));
			}
		}
		// With no description text, the container stays visible only if an icon row was added.
		if (!string.IsNullOrEmpty(text))
		{
			if (text.EndsWith(", "))
			{
				text = text.Substring(0, text.Length - 2);
			}
			this.extrasDescription.SetText(text, true);
			this.extrasDescription.transform.localPosition = localPosition;
		}
		else
		{
			this.extrasContainer.SetActive(flag);
			this.extrasDescription.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides both buttons and then re-enables them by origin: ship origins get only the upgrade
	/// button, BattleResult gets neither, and every other origin gets unbolt and upgrade.
	/// </summary>
	public void SetOrigin(PopInfoRoom.EOrigin _origin)
	{
		this.roomOrigin = _origin;
		this.unboltButtonGO.SetActive(false);
		this.upgradeButtonGO.SetActive(false);
		switch (this.roomOrigin)
		{
		case PopInfoRoom.EOrigin.CurrentShip:
		case PopInfoRoom.EOrigin.CurrentShipUpgradeable:
			this.SetupUpgradeButton();
			break;
		case PopInfoRoom.EOrigin.BattleResult:
			this.unboltButtonGO.SetActive(false);
			this.upgradeButtonGO.SetActive(false);
			break;
		default:
			this.unboltButtonGO.SetActive(true);
			this.SetupUpgradeButton();
			break;
		}
	}

	/// <summary>
	/// Shows the upgrade button and enables it when the room has a next upgrade sku; with none, the
	/// button reads as maxed, is disabled and loses its encourage effects.
	/// </summary>
	private void SetupUpgradeButton()
	{
		this.upgradeButtonGO.SetActive(true);
		string value = RulesManager.Instance.Rooms_GetNextUpgradeSku(this.roomData.sku);
		if (string.IsNullOrEmpty(value))
		{
			this.upgradeButtonGO.GetComponentInChildren<UILabel>().Tid = "TID_HANGAR_UPGRADE_MAX";
			this.upgradeVallaraButton.isEnabled = false;
			this.EncourageUpgrade_EnableEffects(false);
		}
		else
		{
			this.upgradeButtonGO.GetComponentInChildren<UILabel>().Tid = "TID_HANGAR_UPGRADE_SHIP";
			this.upgradeVallaraButton.isEnabled = true;
		}
	}

	/// <summary>
	/// Stores the box the popup should grow from and derives its start scale. A null box clears the
	/// origin and keeps the previous scale.
	/// </summary>
	public void SetBoxOrigin(GameObject _boxOrigin)
	{
		this.boxOrigin = _boxOrigin;
		if (_boxOrigin == null)
		{
			return;
		}
		// The collider size is divided by these constants to get the start scale: a 188x141.6
		// collider gives a scale of 0.2 on both axes. Without a collider, the scale stays at 1.
		float num = 940f;
		float num2 = 708f;
		float x = 1f;
		float y = 1f;
		BoxCollider component = this.boxOrigin.GetComponent<BoxCollider>();
		if (component != null)
		{
			x = component.size.x / num;
			y = component.size.y / num2;
		}
		this.scaleOrigin = new Vector3(x, y, 1f);
	}

	public void SetEditShipUI(EditShipUI editShipUI)
	{
		this.editShipUI = editShipUI;
	}

	/// <summary>
	/// Counts every fitted room on the current ship with the same sku and adds the inventory stock:
	/// two fitted and three in inventory give 5.
	/// </summary>
	private void UpdateRoomAmount()
	{
		this.roomAmount = 0L;
		List<RoomData> rooms = InstanceManager.MyUserData.currentShip.rooms;
		foreach (RoomData current in rooms)
		{
			if (this.roomData.sku == current.sku)
			{
				this.roomAmount += 1L;
			}
		}
		this.roomAmount += InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, this.roomData.sku);
		this.roomsAmount.text = this.roomAmount.ToString();
	}

	/// <summary>
	/// Used as the "no" answer of the unbolt confirmation; it shows the 3D model again and ends the
	/// unbolt process.
	/// </summary>
	private void CloseConfirmPopup()
	{
		this.container.gameObject.SetActive(true);
		InstanceManager.PopupFactory.FinishUnboltProcess();
	}

	/// <summary>
	/// For a box origin, tweens the root to the centre at unit scale and returns null.
	/// OnOpenAnimationDone is then triggered by the scale tween's finish callback rather than by
	/// the base class.
	/// </summary>
	protected override UITweener PlayOpenAnimation()
	{
		if (this.boxOrigin == null)
		{
			return base.PlayOpenAnimation();
		}
		if (this.blackCurtain != null)
		{
			this.blackCurtain.SetActive(false);
		}
		float time = DEFAULT_ANIM_DURATION;
		TweenPosition.Begin(this.root, time, Vector3.zero);
		TweenScale tweenScale = TweenScale.Begin(this.root, time, Vector3.one);
		tweenScale.AddOnFinished(new EventDelegate.Callback(this.OnOpenAnimationDone));
		return null;
	}

	/// <summary>
	/// Reverses whichever tweens exist on the root. SetOnFinished replaces the open-done callback
	/// on the scale tween, so reversing it ends in OnCloseAnimationDone instead of reopening.
	/// </summary>
	protected override void PlayCloseAnimation()
	{
		if (this.blackCurtain != null)
		{
			this.blackCurtain.SetActive(false);
		}
		// The 3D model is removed before the tweens start so it does not stay drawn while the
		// popup shrinks.
		this.container.Remove3DObject();
		TweenPosition component = this.root.GetComponent<TweenPosition>();
		if (component != null)
		{
			component.PlayReverse();
		}
		TweenScale component2 = this.root.GetComponent<TweenScale>();
		if (component2 != null)
		{
			component2.SetOnFinished(new EventDelegate.Callback(this.OnCloseAnimationDone));
			component2.PlayReverse();
		}
		TweenAlpha component3 = this.root.GetComponent<TweenAlpha>();
		if (component3 != null)
		{
			component3.PlayReverse();
		}
	}

	protected override void OnCloseAnimationDone()
	{
		if (this.blackCurtain != null)
		{
			this.blackCurtain.SetActive(false);
		}
		base.OnCloseAnimationDone();
	}

	/// <summary>
	/// The 3D room model is created only once the popup is fully open, then popup depths are
	/// re-sorted and the curtain is shown again.
	/// </summary>
	protected override void OnOpenAnimationDone()
	{
		base.OnOpenAnimationDone();
		this.Load3DAsset();
		InstanceManager.PopupManager.SortPopupsByDepth();
		if (this.blackCurtain != null)
		{
			this.blackCurtain.SetActive(true);
		}
	}

	public void PlayTutorialBuyRoom(EventDelegate.Callback onDone = null)
	{
		this.tutorialOnDone = onDone;
	}

	private void FinishTutorialBuyRoom()
	{
		UISceneController.Instance.HideTutorialArrow();
		if (this.tutorialOnDone != null)
		{
			this.tutorialOnDone();
			this.tutorialOnDone = null;
		}
	}

	/// <summary>
	/// Asks for confirmation; yes goes to OnDoUnbolt, no goes to CloseConfirmPopup.
	/// </summary>
	public void OnUnboltButton()
	{
		InstanceManager.PopupFactory.GetConfirmUnbolt(this.roomData, new PopupMessage.ResponseYes(this.OnDoUnbolt), new PopupMessage.ResponseNo(this.CloseConfirmPopup));
	}

	private void OnDoUnbolt()
	{
		// The 3D model is hidden while the unbolt message is up; both its yes answer and its
		// closing lead to OnUnboltPopupDone, which decides whether to show the model again.
		this.container.gameObject.SetActive(false);
		PopupMessage popupMessage = InstanceManager.PopupFactory.DoUnboltRoom();
		popupMessage.onResponseYes += new PopupMessage.ResponseYes(this.OnUnboltPopupDone);
		popupMessage.onClosed += new Popup.OnClosed(this.OnUnboltPopupClose);
	}

	private void OnUnboltPopupClose(Popup popup = null)
	{
		this.OnUnboltPopupDone();
	}

	/// <summary>
	/// Recounts copies after unbolting. If the inventory still holds this sku, the model is shown
	/// again; otherwise the popup closes. In both cases the unbolt process is finished.
	/// </summary>
	private void OnUnboltPopupDone()
	{
		this.UpdateRoomAmount();
		long amount = InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, this.roomData.sku);
		if (amount > 0L)
		{
			this.container.gameObject.SetActive(true);
		}
		else
		{
			this.OnBack();
		}
		InstanceManager.PopupFactory.FinishUnboltProcess();
	}

	/// <summary>
	/// Two-press flow: the first press fills and shows the upgrade view, and the second submits the
	/// upgrade transaction. The views are swapped back only after a successful upgrade in the
	/// callback.
	/// </summary>
	public void OnUpgradeButton()
	{
		RulesManager instance = RulesManager.Instance;
		if (this.state != PopInfoRoom.EState.UPGRADE)
		{
			this.state = PopInfoRoom.EState.UPGRADE;
			this.MainInfoOrBuyAnchorGO.SetActive(false);
			this.MainUpgradeAnchorGO.SetActive(true);
			this.upgradeResourcesStatusAnchorGO[0].GetComponentInChildren<UILabel>().SetText(string.Empty + InstanceManager.MyUserData.R1, true);
			this.upgradeResourcesStatusAnchorGO[1].GetComponentInChildren<UILabel>().SetText(string.Empty + InstanceManager.MyUserData.R2, true);
			this.upgradeResourcesStatusAnchorGO[2].GetComponentInChildren<UILabel>().SetText(string.Empty + InstanceManager.MyUserData.R3, true);
			string text = instance.Rooms_GetNextUpgradeSku(this.roomData.sku);
			if (!string.IsNullOrEmpty(text))
			{
				DefinitionNode definitionFromCategory = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", this.roomData.sku);
				DefinitionNode definitionFromCategory2 = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", text);
				int num = instance.Rooms_GetUpgradePriceR1(definitionFromCategory2);
				int num2 = instance.Rooms_GetUpgradePriceR2(definitionFromCategory2);
				int num3 = instance.Rooms_GetUpgradePriceR3(definitionFromCategory2);
				int num4 = instance.Rooms_GetUpgradePriceSC(definitionFromCategory2);
				this.upgradeResourcesPriceAnchorGO[0].GetComponentInChildren<UILabel>().SetText(string.Empty + num, true);
				this.upgradeResourcesPriceAnchorGO[1].GetComponentInChildren<UILabel>().SetText(string.Empty + num2, true);
				this.upgradeResourcesPriceAnchorGO[2].GetComponentInChildren<UILabel>().SetText(string.Empty + num3, true);
				this.upgradeResourcesPriceAnchorGO[3].GetComponentInChildren<UILabel>().SetText(string.Empty + num4, true);
				// Each price that exceeds the matching balance is tinted red.
				if (InstanceManager.MyUserData.R1 < num)
				{
					this.upgradeResourcesPriceAnchorGO[0].GetComponentInChildren<UILabel>().color = this.colorNoMoneyEnough;
				}
				if (InstanceManager.MyUserData.R2 < num2)
				{
					this.upgradeResourcesPriceAnchorGO[1].GetComponentInChildren<UILabel>().color = this.colorNoMoneyEnough;
				}
				if (InstanceManager.MyUserData.R3 < num3)
				{
					this.upgradeResourcesPriceAnchorGO[2].GetComponentInChildren<UILabel>().color = this.colorNoMoneyEnough;
				}
				if (InstanceManager.MyUserData.softCurrency < num4)
				{
					this.upgradeResourcesPriceAnchorGO[3].GetComponentInChildren<UILabel>().color = this.colorNoMoneyEnough;
				}
				this.ClearRoomProperties();
				// Counts rows left out (the drone row, the charge row and the damage row) so that
				// the background below can shrink to match.
				int num5 = 0;
				// Only the rating row uses the iconScaleTo100 flag; the rows passed lastOneLine
				// true hide their separator sprite.
				this.AddRoomProperty("icon_rating", "TID_GEN_ROOM_POWER", definitionFromCategory.GetAsInt("roomRating", 0), definitionFromCategory2.GetAsInt("roomRating", 0), false, true);
				this.AddRoomProperty("icon_life", this.header.GetDefForVariableName("HP").Get("variableTID"), definitionFromCategory.GetAsInt("HP", 0), definitionFromCategory2.GetAsInt("HP", 0), false, false);
				if (this.roomData.type == RoomData.ERoomType.DRONE)
				{
					this.AddRoomProperty("icon_drone", this.header.GetDefForVariableName("droneDPS").Get("variableTID"), definitionFromCategory.GetAsInt("droneHP", 0), definitionFromCategory2.GetAsInt("droneHP", 0), false, false);
				}
				else
				{
					num5++;
				}
				this.AddRoomProperty("icon_energy", this.header.GetDefForVariableName("costEnergy").Get("variableTID"), definitionFromCategory.GetAsInt("costEnergy", 0), definitionFromCategory2.GetAsInt("costEnergy", 0), false, false);
				float asFloat = definitionFromCategory.GetAsFloat("chargeTime", 0f);
				if (this.roomData.category == RoomData.ERoomCategory.ATTACK && asFloat > 0f)
				{
					this.AddRoomProperty(string.Empty, "TID_UI_POPUP_INFO_VARIABLE_CHARGE_NAME_UPGRADE", definitionFromCategory.GetAsInt("chargeTime", 0), definitionFromCategory2.GetAsInt("chargeTime", 0), false, false);
				}
				else
				{
					num5++;
				}
				if (this.roomData.category == RoomData.ERoomCategory.ATTACK)
				{
					if (this.roomData.type != RoomData.ERoomType.DRONE)
					{
						this.AddRoomProperty("icon_attack", this.header.GetDefForVariableName("damage").Get("variableTID"), instance.Rooms_GetDamageAsInt(definitionFromCategory), instance.Rooms_GetDamageAsInt(definitionFromCategory2), true, false);
					}
					else
					{
						num5++;
					}
				}
				else
				{
					int num6 = 0;
					int num7 = 0;
					// Support rooms show shield, stun and flare rows only when the key exists and
					// its value changes with the upgrade; these rows do not add to num5.
					if (definitionFromCategory.Has("shield"))
					{
						num6 = definitionFromCategory.GetAsInt("shield", 0);
						num7 = definitionFromCategory2.GetAsInt("shield", 0);
						if (num6 != num7)
						{
							this.AddRoomProperty("icon_defense", this.header.GetDefForVariableName("shield").Get("variableTID"), num6, num7, true, false);
						}
					}
					if (definitionFromCategory.Has("stunDuration"))
					{
						num6 = definitionFromCategory.GetAsInt("stunDuration", 0);
						num7 = definitionFromCategory2.GetAsInt("stunDuration", 0);
						if (num6 != num7)
						{
							this.AddRoomProperty("icon_stun", this.header.GetDefForVariableName("stunDuration").Get("variableTID"), num6, num7, true, false);
						}
					}
					if (definitionFromCategory.Has("flare"))
					{
						num6 = definitionFromCategory.GetAsInt("flare", 0);
						num7 = definitionFromCategory2.GetAsInt("flare", 0);
						if (num6 != num7)
						{
							this.AddRoomProperty("icon_flare", this.header.GetDefForVariableName("flare").Get("variableTID"), num6, num7, true, false);
						}
					}
				}
				this.roomPropertiesGrid.Reposition();
				// The original width and position are captured once, so repeated visits compute
				// from them rather than from an already shrunk sprite.
				if (this.upgradeResourcesBackgroundSpriteHeight == 0)
				{
					this.upgradeResourcesBackgroundSpritePosition = this.upgradeResourcesBackgroundSprite.transform.localPosition;
					this.upgradeResourcesBackgroundSpriteHeight = this.upgradeResourcesBackgroundSprite.width;
				}
				int width = this.upgradeResourcesBackgroundSpriteHeight;
				// Each missing row removes a sixth of the width, and half of that is added to y.
				// With width 600 and num5 2: 600 - 100*2 = 400, and y moves up by 50*2 = 100. The
				// division happens before the multiplication.
				int num8 = width - width / 6 * num5;
				this.upgradeResourcesBackgroundSprite.width = num8;
				Vector3 localPosition = this.upgradeResourcesBackgroundSpritePosition;
				localPosition.y += (float)(width / 12 * num5);
				this.upgradeResourcesBackgroundSprite.transform.localPosition = localPosition;
				string text2 = definitionFromCategory.Get("rarity");
				string text3 = definitionFromCategory2.Get("rarity");
				// The rarity-change badge appears only when the upgrade changes rarity; label 0
				// shows the current rarity and label 1 the next one, both coloured to match.
				if (text2.Equals(text3))
				{
					this.roomTierUpgradeTypeGO.SetActive(false);
				}
				else
				{
					this.roomTierUpgradeTypeGO.SetActive(true);
					UILabel[] componentsInChildren = this.roomTierUpgradeTypeGO.GetComponentsInChildren<UILabel>();
					if (text2 == "rare")
					{
						componentsInChildren[0].Tid = "TID_UI_ROOM_RARE_SHORT";
						componentsInChildren[0].color = this.rareColor;
						this.upgradeResourcesBackgroundSprite.color = this.rareColor;
						this.roomTierUpgradeTypeGO.transform.FindChild("Bg").GetComponent<UISprite>().color = this.rareColor;
					}
					else if (text2 == "epic")
					{
						componentsInChildren[0].Tid = "TID_UI_ROOM_EPIC_SHORT";
						componentsInChildren[0].color = this.epicColor;
						this.upgradeResourcesBackgroundSprite.color = this.epicColor;
						this.roomTierUpgradeTypeGO.transform.FindChild("Bg").GetComponent<UISprite>().color = this.epicColor;
					}
					else
					{
						componentsInChildren[0].color = this.normalColor;
						componentsInChildren[0].Tid = "TID_UI_ROOM_COMMON_SHORT";
					}
					if (text3 == "rare")
					{
						componentsInChildren[1].Tid = "TID_UI_ROOM_RARE_SHORT";
						componentsInChildren[1].color = this.rareColor;
					}
					else if (text3 == "epic")
					{
						componentsInChildren[1].Tid = "TID_UI_ROOM_EPIC_SHORT";
						componentsInChildren[1].color = this.epicColor;
					}
					else
					{
						componentsInChildren[1].color = this.normalColor;
						componentsInChildren[1].Tid = "TID_UI_ROOM_COMMON_SHORT";
					}
				}
				this.upgradeRoomNameLabel.Tid = definitionFromCategory2.Get("tidName");
			}
			else
			{
				this.upgrade2ButtonGO.GetComponentInChildren<UILabel>().Tid = "TID_HANGAR_UPGRADE_MAX";
				this.upgradeVallaraButton2.isEnabled = false;
				this.EncourageUpgrade_EnableEffects(false);
			}
		}
		else if (this.state == PopInfoRoom.EState.UPGRADE)
		{
			this.state = PopInfoRoom.EState.INFO;
			// Second press: finds the next sku and builds its upgrade transaction.
			string text4 = RulesManager.Instance.Rooms_GetNextUpgradeSku(this.roomData.sku);
			if (!string.IsNullOrEmpty(text4))
			{
				DefinitionNode definitionFromCategory3 = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", text4);
				Transaction transaction = instance.Rooms_GetUpgradeToTransaction(definitionFromCategory3);
				if (this.roomOrigin == PopInfoRoom.EOrigin.CurrentShip || this.roomOrigin == PopInfoRoom.EOrigin.CurrentShipUpgradeable)
				{
					int sid = InstanceManager.MyUserData.currentShip.sid;
					int num9 = 0;
					List<RoomData> rooms = InstanceManager.MyUserData.currentShip.rooms;
					// For ship origins, the index of the first fitted room with this sku is stored
					// along with the ship's sid; if none matches, the index stays 0.
					for (int i = 0; i < rooms.Count; i++)
					{
						if (rooms[i] != null && rooms[i].sku == this.roomData.sku)
						{
							num9 = i;
							break;
						}
					}
					this.backupData_roomUpgrade.shipSid = sid;
					this.backupData_roomUpgrade.roomIndex = num9;
				}
				this.backupData_roomUpgrade.upgradedRoomSku = text4;
				transaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.craft, text4);
				// The outcome arrives in OnLackOfResourcesResponse_roomUpgrade; nothing further
				// happens here.
				InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, new LackOfResourcesController.OnProcessDone(this.OnLackOfResourcesResponse_roomUpgrade), MetricsManager.ESpentCurrency.craft, text4);
			}
		}
	}

	/// <summary>
	/// Does nothing on failure. On success, it records the upgrade on the server and locally,
	/// performs the transaction, switches the popup to the upgraded room and starts the two-second
	/// value transition, then reports metrics.
	/// </summary>
	public void OnLackOfResourcesResponse_roomUpgrade(Transaction tr, bool success)
	{
		if (success)
		{
			InstanceManager.RequestNetwork.SaveEditShip(InstanceManager.MyUserData.currentShip);
			if (this.roomOrigin == PopInfoRoom.EOrigin.CurrentShip || this.roomOrigin == PopInfoRoom.EOrigin.CurrentShipUpgradeable)
			{
				InstanceManager.RequestNetwork.RoomSystemUpgrade(this.backupData_roomUpgrade.shipSid, this.backupData_roomUpgrade.roomIndex - 1, this.roomData.sku, this.backupData_roomUpgrade.upgradedRoomSku, tr);
				// For ship origins, the fitted room is replaced in place; for other origins, one
				// copy of the old sku is moved to the new sku in the inventory and the hangar is
				// told to refresh.
				this.editShipUI.ReplaceRoomInCurrentShip(this.backupData_roomUpgrade.roomIndex, this.backupData_roomUpgrade.upgradedRoomSku);
			}
			else
			{
				InstanceManager.RequestNetwork.RoomSystemUpgrade(this.roomData.sku, this.backupData_roomUpgrade.upgradedRoomSku, tr);
				InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, this.roomData.sku, -1L, true);
				InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, this.backupData_roomUpgrade.upgradedRoomSku, 1L, true);
				EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);
			}
			tr.Perform(true);
			this.upgrading = true;
			this.container.ShowUpgradedParticle();
			// The old room must be captured before roomData is replaced, because the transition
			// interpolates from it to the new room.
			this.upgradedFromRoomData = this.roomData;
			this.upgradingTimer.Start(2f);
			this.roomData = RoomData.CreateRoomData(this.backupData_roomUpgrade.upgradedRoomSku);
			this.MainUpgradeAnchorGO.SetActive(false);
			this.MainInfoOrBuyAnchorGO.SetActive(true);
			this.PopulateTierData();
			this.header.PopulateRoomProperties(this.property, this.roomData);
			this.PopulateExtras();
			this.PopulateRarityValuesAndColors();
			// Re-running SetOrigin rebuilds the buttons for the new room's next sku.
			this.SetOrigin(this.roomOrigin);
			InstanceManager.FastNotificationsManager.Launch_Room_Upgraded(this.roomData.definition);
			InstanceManager.MetricsManager.PlayerGainOrLostItem(this.roomData.sku, MetricsManager.EItemAction.crafted);
			if (InstanceManager.MyUserData != null && InstanceManager.MyUserData.featManager != null)
			{
				InstanceManager.MyUserData.featManager.NotifyUpgradeRoom(this.backupData_roomUpgrade.upgradedRoomSku);
			}
			// Conversion amounts are reported as purchased resources only when premium currency
			// was spent on the conversion.
			if (tr.GetConversionPremiumCurrency() < 0L)
			{
				if (tr.GetConversionR1Currency() > 0L)
				{
					InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R1, tr.GetConversionR1Currency(), MetricsManager.EGainCurrency.purchased);
				}
				if (tr.GetConversionR2Currency() > 0L)
				{
					InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R2, tr.GetConversionR2Currency(), MetricsManager.EGainCurrency.purchased);
				}
				if (tr.GetConversionR3Currency() > 0L)
				{
					InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R3, tr.GetConversionR3Currency(), MetricsManager.EGainCurrency.purchased);
				}
				if (tr.GetConversionSoftCurrency() > 0L)
				{
					InstanceManager.MetricsManager.PlayerGainCurrency(false, tr.GetConversionSoftCurrency(), MetricsManager.EGainCurrency.purchased);
				}
			}
			// Spent amounts are negative in the transaction, so they are negated to report
			// positive spending.
			if (tr.GetOriginalR1Currency() < 0L)
			{
				InstanceManager.MetricsManager.PlayerSpentResources(MetricsManager.EResource.R1, -tr.GetOriginalR1Currency(), this.roomData.sku, MetricsManager.ESpentCurrency.craft);
			}
			if (tr.GetOriginalR2Currency() < 0L)
			{
				InstanceManager.MetricsManager.PlayerSpentResources(MetricsManager.EResource.R2, -tr.GetOriginalR2Currency(), this.roomData.sku, MetricsManager.ESpentCurrency.craft);
			}
			if (tr.GetOriginalR3Currency() < 0L)
			{
				InstanceManager.MetricsManager.PlayerSpentResources(MetricsManager.EResource.R3, -tr.GetOriginalR3Currency(), this.roomData.sku, MetricsManager.ESpentCurrency.craft);
			}
			if (tr.GetOriginalSoftCurrency() < 0L)
			{
				InstanceManager.MetricsManager.PlayerSpentCurrency(false, -tr.GetOriginalSoftCurrency(), this.roomData.sku, MetricsManager.ESpentCurrency.craft);
			}
			this.SetUpgradeBars(this.roomData.definition);
			// Draws the transition's starting values at once, and keeps the upgrade button
			// disabled until Update sees the timer finish and calls SetupUpgradeButton.
			this.UpdateUpgradingValues();
			this.upgradeVallaraButton.isEnabled = false;
			this.EncourageUpgrade_EnableEffects(false);
		}
	}

	private void ClearRoomProperties()
	{
		NGUITools.DestroyAllChildren(this.roomPropertiesGrid.transform, true);
		this.roomPropertiesGrid.Reposition();
	}

	/// <summary>
	/// Clones the template row into the grid. Amount shows the current value and Sum shows the
	/// change: 10 to 15 gives "+5", while a change of zero or less is shown without a plus, as "0"
	/// or "-5".
	/// </summary>
	private GameObject AddRoomProperty(string spriteName, string nameTid, int amount, int newAmount, bool lastOneLine = false, bool iconScaleTo100 = false)
	{
		int num = newAmount - amount;
		GameObject gameObject = NGUITools.AddChild(this.roomPropertiesGrid.gameObject, this.roomPropertiesLineGO);
		gameObject.SetActive(true);
		gameObject.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = spriteName;
		gameObject.transform.FindChild("Name").GetComponent<UILabel>().Tid = nameTid;
		gameObject.transform.FindChild("Amount").GetComponent<UILabel>().SetText(string.Empty + amount, true);
		gameObject.transform.FindChild("Sum").GetComponent<UILabel>().SetText(((num <= 0) ? string.Empty : "+") + num, true);
		if (lastOneLine)
		{
			gameObject.transform.FindChild("Sprite").GetComponent<UISprite>().enabled = false;
		}
		if (iconScaleTo100)
		{
			gameObject.transform.FindChild("Icon").GetComponent<UISprite>().transform.localScale = new Vector3(1f, 1f, 1f);
		}
		return gameObject;
	}

	/// <summary>
	/// Ends with the overlay camera drawing over the whole viewport.
	/// </summary>
	private void CalculaterOver2DViewport()
	{
		float num = this.camOver2D.rect.width;
		float num2 = 1.7777778f;
		float num3 = (float)Screen.width / (float)Screen.height;
		num = num * num2 / num3;
		this.camOver2D.rect = new Rect(0f, 0f, 1f, 1f);
	}

	/// <summary>
	/// Creates the 3D model for the current sku; drone and support models are lowered by 50 units.
	/// Each call subtracts from the current position, so the offset adds up if this runs again
	/// without a reset.
	/// </summary>
	private void Load3DAsset()
	{
		this.container.Create3DRoomObject(this.roomData.sku, false);
		if (this.roomData.type == RoomData.ERoomType.DRONE || this.roomData.type == RoomData.ERoomType.SUPPORT)
		{
			Vector3 localPosition = this.container.transform.localPosition;
			localPosition.y -= 50f;
			this.container.transform.localPosition = localPosition;
		}
	}

	/// <summary>
	/// Adds one icon row at pos and returns pos moved down by the row's label height, so the caller
	/// can stack the next row or the description beneath it.
	/// </summary>
	private Vector3 SetExtraIcon(string text, string icon, Vector3 pos)
	{
		GameObject gameObject = NGUITools.AddChild(this.extrasDescriptionsAnchor, this.extraIconsPrefab);
		if (gameObject != null)
		{
			gameObject.transform.localPosition = pos;
			UILabel componentInChildren = gameObject.GetComponentInChildren<UILabel>();
			if (componentInChildren != null)
			{
				componentInChildren.text = text;
				pos.y -= (float)componentInChildren.height;
			}
			UISprite componentInChildren2 = gameObject.GetComponentInChildren<UISprite>();
			if (componentInChildren2 != null)
			{
				componentInChildren2.spriteName = icon;
			}
		}
		return pos;
	}

	/// <summary>
	/// Points the encourage check at the current room and drops the cached next definition and
	/// transaction, so they are rebuilt for this room on the next Update.
	/// </summary>
	private void EncourageUpgrade_ResetCheck()
	{
		this.encourageCurrentDefinition = this.roomData.definition;
		this.encourageNextDefinition = null;
		this.encourageTransaction = null;
		if (this.exclamationMarkUpgradeButton == null)
		{
			this.exclamationMarkUpgradeButton = this.upgradeButtonGO.transform.Find("ExclamationMark").gameObject;
		}
		if (this.exclamationMarkUpgradeButton2 == null)
		{
			this.exclamationMarkUpgradeButton2 = this.upgrade2ButtonGO.transform.Find("ExclamationMark").gameObject;
		}
		if (this.upgradeButtonGlow == null)
		{
			this.upgradeButtonGlow = this.upgradeButtonGO.GetComponentInChildren<ButtonShopGlow>();
		}
		if (this.upgradeButton2Glow == null)
		{
			this.upgradeButton2Glow = this.upgrade2ButtonGO.GetComponentInChildren<ButtonShopGlow>();
		}
	}

	/// <summary>
	/// Only rooms opened from the current ship as upgradeable, and with a next sku, can show the
	/// encourage effects. The transaction is built once with premium-currency conversion
	/// disallowed, so only resources the player actually holds count.
	/// </summary>
	private void EncourageUpgrade_CheckShowUpgradeExclamationMark()
	{
		if (this.roomOrigin == PopInfoRoom.EOrigin.CurrentShipUpgradeable && this.roomData.nextUpgradeSku != null)
		{
			bool flag = false;
			if (this.encourageNextDefinition == null)
			{
				this.encourageNextDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", this.roomData.nextUpgradeSku);
			}
			if (this.encourageTransaction == null)
			{
				this.encourageTransaction = RulesManager.Instance.Rooms_GetUpgradeToTransaction(this.encourageNextDefinition);
				this.encourageTransaction.IsConversionWithPCAllowed = false;
			}
			flag = this.encourageTransaction.HasEnoughResources();
			// Effects are toggled only when affordability differs from the current state, rather
			// than every frame.
			if (flag != this.encourageUpgrade_IsEffectOn)
			{
				this.EncourageUpgrade_EnableEffects(flag);
			}
		}
		else
		{
			this.EncourageUpgrade_EnableEffects(false);
		}
	}

	/// <summary>
	/// Turning effects on needs both upgrade buttons enabled before the state flag changes; turning
	/// them off hides both marks and glows unconditionally.
	/// </summary>
	private void EncourageUpgrade_EnableEffects(bool value)
	{
		if (this.encourageUpgrade_IsEffectOn != value)
		{
			if (value)
			{
				if (this.upgradeVallaraButton.isEnabled)
				{
					this.exclamationMarkUpgradeButton.SetActive(value);
					this.upgradeButtonGlow.Enable = value;
					if (this.upgradeVallaraButton2.isEnabled)
					{
						this.exclamationMarkUpgradeButton2.SetActive(value);
						this.upgradeButton2Glow.Enable = value;
						this.encourageUpgrade_IsEffectOn = value;
					}
				}
			}
			else
			{
				this.exclamationMarkUpgradeButton.SetActive(value);
				this.exclamationMarkUpgradeButton2.SetActive(value);
				this.upgradeButtonGlow.Enable = value;
				this.upgradeButton2Glow.Enable = value;
				this.encourageUpgrade_IsEffectOn = value;
			}
		}
	}

	/// <summary>
	/// Holds the data the upgrade callback needs: which ship and room slot to replace, and the sku
	/// being upgraded to.
	/// </summary>
	private struct BackupData_roomUpgrade
	{
		public int shipSid;

		public int roomIndex;

		public string upgradedRoomSku;
	}

	/// <summary>
	/// Where the popup was opened from; SetOrigin and the upgrade flow branch on it.
	/// </summary>
	public enum EOrigin
	{
		Inventory,
		CurrentShip,
		CurrentShipUpgradeable,
		Shop,
		BattleResult
	}

	private enum EState
	{
		INFO,
		UNBOLT,
		UPGRADE
	}
}
