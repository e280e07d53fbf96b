/*
 * Runs the ship tuning screen: switching between a skins page and a pieces page, previewing items
 * on the ship view, and keeping or reverting them when leaving. A page change runs in order: the
 * visible panel tweens down, its tween end calls LoadItems, the page's load ends in a
 * TuningItemLoaded event, and that event's ShowNewPage tweens the new panel up. Previews only
 * change the working sku fields. On leaving a page or pressing OK, the Check methods keep a
 * preview only if it is owned and allowed at the ship's level, and otherwise restore the value
 * captured by SetShip. SetShip must run before any preview or check, because those read shipData
 * and shipView.
 */
using System.Collections;
using UnityEngine;

public class CustomizationUI : MonoBehaviour, EventListener
{
	private const float IN_DURATION = 0.5f;
	
	/// <summary>
	/// Invoked by OnButtonOkClicked once the tuning has been committed.
	/// </summary>
	public CustomizationUI.OnAcceptTunningDoneDelegate OnAcceptTunningDone;
	
	[Separator("Pages", 40f)]
	public CustomizationSkinsPage skinsPage;
	
	public CustomizationPiecesPage piecesPage;
	
	[Separator("Common Buttons", 40f)]
	public VALLARAButton buttonSkins;
	
	public VALLARAButton buttonPieces;
	
	public VALLARAButton buttonBuy;
	
	public VALLARAButton buttonOk;
	
	public GameObject commonButtonsContainer;
	
	[Separator("Scroll View", 40f)]
	public CustomizationScroll scrollView;
	
	[Separator("Ship info", 40f)]
	public UILabel shipName;
	
	public UILabel shipLevel;
	
	/// <summary>
	/// The panel now shown; set by ShowNewPage and tweened out by MoveOut.
	/// </summary>
	private GameObject currentPage;
	
	[HideInInspector]
	public CustomizationUI.ECustomizationPage currentCustomizationPage = CustomizationUI.ECustomizationPage.None;
	
	[HideInInspector]
	public ShipViewCamera shipViewCamera;
	
	[HideInInspector]
	public bool allowDragShip;
	
	private ShipData shipData;
	
	private ShipView shipView;
	
	/// <summary>
	/// Working skus being previewed. They may differ from the originals until validated.
	/// </summary>
	private string skinSku;
	
	private string frontSku;
	
	private string cabinSku;
	
	private string lateralSku;
	
	private string engineSku;
	
	private string backWingSku;
	
	/// <summary>
	/// Captured once in SetShip, and written back when a preview is not owned or the ship's level
	/// is too low.
	/// </summary>
	private string originalSkinSku;
	
	private string originalFrontSku;
	
	private string originalCabinSku;
	
	private string originalLateralSku;
	
	private string originalEngineSku;
	
	private string originalBackWingSku;
	
	/// <summary>
	/// Set only when a validated preview differs from the original. OK uses it to decide whether to
	/// call SaveTuningShip.
	/// </summary>
	private bool aspectChanged;
	
	/// <summary>
	/// Slot index from the last SetPart; PartLoaded checks this slot.
	/// </summary>
	private int lastLoadedPart = -1;
	
	/// <summary>
	/// Page-change phase: PanelDown, then Loading, then PanelUp, then back to None when the new
	/// panel finishes moving in.
	/// </summary>
	private CustomizationUI.EAnimationState animationState = CustomizationUI.EAnimationState.None;
	
	/// <summary>
	/// While true, page switches, OK and further buys are ignored. FinishBuyProcess clears it.
	/// </summary>
	private bool isBuying;
	
	/// <summary>
	/// Set by MoveOut, so that the outgoing panel's tween end deactivates the whole UI object.
	/// </summary>
	private bool finishing;
	
	/// <summary>
	/// A non-null value means a preview load is in progress, and SetPart or SetSkin ignore new
	/// requests.
	/// </summary>
	private IEnumerator loadPartProcess;
	
	private IEnumerator loadSkinProcess;
	
	[HideInInspector]
	public bool isMoveIn;
	
	private void Awake()
	{
		this.buttonBuy.gameObject.SetActive(false);
	}
	
	private void Start()
	{
		this.skinsPage.gameObject.SetActive(false);
		this.piecesPage.gameObject.SetActive(false);
		// Both pages start 1024 units below, the same spot MoveOutPanel tweens to, so MoveInPanel
		// can slide them up to zero.
		Vector3 vector = Vector3.down * 1024f;
		this.skinsPage.transform.localPosition = vector;
		this.piecesPage.transform.localPosition = vector;
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarBackFromTuning, this, false);
		EventManager.Instance.AddEventListener(EventManager.EventName.TuningItemLoaded, this, false);
	}
	
	private void OnDestroy()
	{
		this.scrollView.DestroyBoxes();
		this.scrollView = null;
		// During teardown the EventManager may already be gone, so removal is guarded.
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarBackFromTuning, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.TuningItemLoaded, this);
		}
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
		case EventManager.EventName.TuningItemLoaded:
			// Raised by SkinLoaded or PartLoaded once a preview finishes, and brings in the
			// pending page.
			this.ShowNewPage();
			break;
		case EventManager.EventName.HangarBackFromTuning:
			// Leaving tuning from the hangar commits exactly as the OK button does.
			this.OnButtonOkClicked();
			break;
		}
	}
	
	public void ChangePage(CustomizationUI.ECustomizationPage newPage)
	{
		// Choosing the page already open does nothing.
		if (newPage == this.currentCustomizationPage)
		{
			return;
		}
		CustomizationUI.ECustomizationPage ecustomizationPage = this.currentCustomizationPage;
		// Coming from None, as on first entry, the new page loads at once. From Skins or Pieces,
		// the old panel tweens out first and its previews are validated. The new page is stored at
		// the end, so LoadItems, called at the tween's end, reads it.
		if (ecustomizationPage != CustomizationUI.ECustomizationPage.Skins)
		{
			if (ecustomizationPage != CustomizationUI.ECustomizationPage.Pieces)
			{
				this.currentCustomizationPage = newPage;
				this.LoadItems();
			}
			else
			{
				this.MoveOutPanel(this.piecesPage.gameObject);
				// Only the part on the open tab is validated.
				this.CheckPiecesCanBeAssigned(this.piecesPage.TabIndex);
				this.animationState = CustomizationUI.EAnimationState.PanelDown;
			}
		}
		else
		{
			this.MoveOutPanel(this.skinsPage.gameObject);
			this.CheckSkinCanBeAssigned();
			this.animationState = CustomizationUI.EAnimationState.PanelDown;
		}
		this.currentCustomizationPage = newPage;
	}
	
	private void LoadItems()
	{
		switch (this.currentCustomizationPage)
		{
		case CustomizationUI.ECustomizationPage.Skins:
			this.skinsPage.LoadItems();
			break;
		case CustomizationUI.ECustomizationPage.Pieces:
			this.piecesPage.LoadItems();
			break;
		}
		// Stays Loading until TuningItemLoaded runs ShowNewPage.
		this.animationState = CustomizationUI.EAnimationState.Loading;
	}
	
	private void ShowNewPage()
	{
		switch (this.currentCustomizationPage)
		{
		case CustomizationUI.ECustomizationPage.Skins:
			// Skins use a camera without lerp and allow dragging the ship; Pieces lerp the camera
			// and disable dragging. The open page's button is disabled so it can't be chosen
			// again.
			this.shipViewCamera.SetUseLerp(false);
			this.MoveInPanel(this.skinsPage.gameObject);
			this.buttonSkins.isEnabled = false;
			this.buttonPieces.isEnabled = true;
			this.currentPage = this.skinsPage.gameObject;
			this.allowDragShip = true;
			break;
		case CustomizationUI.ECustomizationPage.Pieces:
			this.shipViewCamera.SetUseLerp(true);
			this.MoveInPanel(this.piecesPage.gameObject);
			this.buttonPieces.isEnabled = false;
			this.buttonSkins.isEnabled = true;
			this.currentPage = this.piecesPage.gameObject;
			this.allowDragShip = false;
			break;
		}
		// Scene touch input follows allowDragShip.
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(this.allowDragShip);
		this.animationState = CustomizationUI.EAnimationState.PanelUp;
	}
	
	public void OnButtonSkinsClicked()
	{
		if (this.isBuying)
		{
			return;
		}
		this.ChangePage(CustomizationUI.ECustomizationPage.Skins);
	}
	
	public void OnButtonPiecesClicked()
	{
		if (this.isBuying)
		{
			return;
		}
		this.ChangePage(CustomizationUI.ECustomizationPage.Pieces);
	}
	
	public void OnButtonOkClicked()
	{
		if (this.isBuying)
		{
			return;
		}
		this.scrollView.DestroyBoxes();
		this.currentCustomizationPage = CustomizationUI.ECustomizationPage.None;
		this.commonButtonsContainer.SetActive(false);
		// Validation must come before the aspectChanged check, because validation is what sets the
		// flag.
		this.CheckSkinCanBeAssigned();
		this.CheckPiecesCanBeAssigned(this.piecesPage.TabIndex);
		if (this.aspectChanged)
		{
			InstanceManager.RequestNetwork.SaveTuningShip(this.shipData);
		}
		if (this.OnAcceptTunningDone != null)
		{
			this.OnAcceptTunningDone();
		}
		// Clears the shared new-items list now that the player has left the screen.
		InstanceManager.TuningManager.exclamationMark.ResetNewItemsList();
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);
	}
	
	public void OnButtonBuyClicked()
	{
		if (this.isBuying)
		{
			return;
		}
		this.isBuying = true;
		// Buys the selected box's sku. FinishBuyProcess is registered first so it can clear
		// isBuying and refresh the view.
		CustomizationItemBox component = this.scrollView.selectedBox.GetComponent<CustomizationItemBox>();
		InstanceManager.ShopManager.OnFinishBuyProcess = new ShopManager.FinishBuyProcessDelegate(this.FinishBuyProcess);
		InstanceManager.ShopManager.BuyItem(component.GetSku(), true, false);
	}
	
	public void FinishBuyProcess(Popup p)
	{
		this.isBuying = false;
		if (this.scrollView != null)
		{
			this.scrollView.RelocateItemBoxes(false);
		}
		CustomizationItemBox component = this.scrollView.selectedBox.GetComponent<CustomizationItemBox>();
		// The buy button shows again only if the selected item is still unowned but unlocked.
		this.SetBuyButton(!component.IsOwned() && component.IsUnlocked(), component.Definition);
	}
	
	/// <summary>
	/// Soft-currency price (priceSC, coin icon) takes precedence over premium price (pricePC). A
	/// definition with neither price hides the button again.
	/// </summary>
	public void SetBuyButton(bool active, DefinitionNode def)
	{
		this.buttonBuy.gameObject.SetActive(active);
		if (active)
		{
			Transform transform = this.buttonBuy.transform.FindChild("Content");
			UILabel component = transform.FindChild("Label").GetComponent<UILabel>();
			UISprite component2 = transform.FindChild("Icon").GetComponent<UISprite>();
			if (def.Has("priceSC"))
			{
				component.text = def.Get("priceSC");
				component2.spriteName = "icon_coins";
			}
			else if (def.Has("pricePC"))
			{
				component.text = def.Get("pricePC");
				component2.spriteName = "icon_currency";
			}
			else
			{
				this.buttonBuy.gameObject.SetActive(false);
			}
			// Recentres the label and icon after the text changes width.
			CenterWidgets component3 = transform.GetComponent<CenterWidgets>();
			if (component3 != null)
			{
				component3.DoCenterWidgets();
			}
		}
	}
	
	private void CheckSkinCanBeAssigned()
	{
		// An unchanged skin needs no check. Otherwise the preview is kept only if the inventory
		// holds at least one and tierRequirement is no higher than the ship level. For example,
		// tierRequirement 3 on a level-2 ship reverts to the original.
		if (this.skinSku == this.originalSkinSku)
		{
			return;
		}
		string sku;
		DefinitionNode definitionFromCategory = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_skins", this.skinSku);
		int asInt = definitionFromCategory.GetAsInt("tierRequirement", 0);
		if (InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount(this.skinSku) > 0L && asInt <= this.shipData.level)
		{
			sku = this.skinSku;
			this.aspectChanged = true;
		}
		else
		{
			sku = this.originalSkinSku;
		}
		// Cancels any preview load still running before the final load.
		if (this.loadSkinProcess != null)
		{
			base.StopCoroutine(this.loadSkinProcess);
			this.loadSkinProcess = null;
		}
		this.shipData.SetSkin(sku);
		// Loaded with no callback and not stored in loadSkinProcess, so it raises no
		// TuningItemLoaded.
		base.StartCoroutine(this.shipView.LoadSkinAsync(sku, null));
		this.skinSku = sku;
	}
	
	/// <summary>
	/// Index 0 to 4 maps front, engine, lateral, cabin, back, the same order SetShip reads with
	/// GetPartSku.
	/// </summary>
	public void CheckPiecesCanBeAssigned(int currentIndex)
	{
		switch (currentIndex)
		{
		case 0:
			this.frontSku = this.CheckPieceCanBeAssigned(this.frontSku, this.originalFrontSku, 0);
			break;
		case 1:
			this.engineSku = this.CheckPieceCanBeAssigned(this.engineSku, this.originalEngineSku, 1);
			break;
		case 2:
			this.lateralSku = this.CheckPieceCanBeAssigned(this.lateralSku, this.originalLateralSku, 2);
			break;
		case 3:
			this.cabinSku = this.CheckPieceCanBeAssigned(this.cabinSku, this.originalCabinSku, 3);
			break;
		case 4:
			this.backWingSku = this.CheckPieceCanBeAssigned(this.backWingSku, this.originalBackWingSku, 4);
			break;
		}
	}
	
	/// <summary>
	/// Returns the sku the slot ends up with. If the ship had no original part there, any previewed
	/// part is removed and the empty original is returned. An unchanged sku, or one with no
	/// definition, returns the original without touching the view.
	/// </summary>
	public string CheckPieceCanBeAssigned(string pieceSku, string originalPieceSku, int partIndex)
	{
		if (string.IsNullOrEmpty(originalPieceSku))
		{
			this.shipView.RemovePartAt(partIndex);
			return originalPieceSku;
		}
		string text = originalPieceSku;
		if (pieceSku != originalPieceSku)
		{
			DefinitionNode definitionFromCategory = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", pieceSku);
			if (definitionFromCategory != null)
			{
				int asInt = definitionFromCategory.GetAsInt("tierRequirement", 0);
				if (InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount(pieceSku) > 0L && asInt <= this.shipData.level)
				{
					text = pieceSku;
					this.aspectChanged = true;
				}
				else
				{
					text = originalPieceSku;
				}
				// Converts the 1-based partType to the 0-based slot used by ShipData and ShipView.
				int num = definitionFromCategory.GetAsInt("partType", 0) - 1;
				if (this.loadPartProcess != null)
				{
					base.StopCoroutine(this.loadPartProcess);
					this.loadPartProcess = null;
				}
				this.shipData.SetPartSku(num, text);
				base.StartCoroutine(this.shipView.LoadPartAsync(num, text, null));
			}
		}
		return text;
	}
	
	/// <summary>
	/// Captures the original skus used for reverting, and shares the view with the TuningManager.
	/// </summary>
	public void SetShip(ShipData ship, ShipView view)
	{
		this.shipData = ship;
		this.shipView = view;
		InstanceManager.TuningManager.shipView = view;
		this.skinSku = this.shipData.GetSkin();
		this.frontSku = this.shipData.GetPartSku(0);
		this.engineSku = this.shipData.GetPartSku(1);
		this.lateralSku = this.shipData.GetPartSku(2);
		this.cabinSku = this.shipData.GetPartSku(3);
		this.backWingSku = this.shipData.GetPartSku(4);
		this.originalSkinSku = this.skinSku;
		this.originalFrontSku = this.frontSku;
		this.originalEngineSku = this.engineSku;
		this.originalLateralSku = this.lateralSku;
		this.originalCabinSku = this.cabinSku;
		this.originalBackWingSku = this.backWingSku;
		this.shipName.Tid = this.shipData.shipDefinition.Get("tidName");
		this.shipLevel.Tid = "TID_HANGAR_SHIP_LEVEL";
		// Fills the level label's parameter with the ship definition's levelId.
		this.shipLevel.SetUParamText(0, this.shipData.shipDefinition.Get("levelId"), true);
		this.shipLevel.MarkAsChanged();
	}
	
	/// <summary>
	/// Ignored while a skin load is running. A null or empty sku is recorded but nothing loads.
	/// </summary>
	public void SetSkin(string sku)
	{
		if (this.loadSkinProcess != null)
		{
			return;
		}
		this.skinSku = sku;
		if (!string.IsNullOrEmpty(sku))
		{
			// Stops the player picking another item mid-load; SkinLoaded turns it back on.
			this.scrollView.SetCollisionEnabled(false);
			this.loadSkinProcess = this.shipView.LoadSkinAsync(this.skinSku, new ShipView.Callback(this.SkinLoaded));
			base.StartCoroutine(this.loadSkinProcess);
		}
	}
	
	private void SkinLoaded(GameObject go)
	{
		// A callback arriving after the player left the skins page does nothing.
		if (this.currentCustomizationPage != CustomizationUI.ECustomizationPage.Skins)
		{
			return;
		}
		// Only once the view reports the skin loaded does it clear the in-flight marker, restore
		// input and raise TuningItemLoaded.
		if (this.shipView.IsSkinLoaded())
		{
			this.scrollView.ElementLoaded();
			this.loadSkinProcess = null;
			this.scrollView.SetCollisionEnabled(true);
			EventManager.Instance.DispatchEvent(EventManager.EventName.TuningItemLoaded);
		}
	}
	
	public void SetPart(string sku, int id)
	{
		if (this.loadPartProcess != null)
		{
			return;
		}
		// Remembered so PartLoaded checks the slot that was requested.
		this.lastLoadedPart = id;
		switch (id)
		{
		case 0:
			this.frontSku = sku;
			break;
		case 1:
			this.engineSku = sku;
			break;
		case 2:
			this.lateralSku = sku;
			break;
		case 3:
			this.cabinSku = sku;
			break;
		case 4:
			this.backWingSku = sku;
			break;
		}
		if (!string.IsNullOrEmpty(sku))
		{
			this.scrollView.SetCollisionEnabled(false);
			this.loadPartProcess = this.shipView.LoadPartAsync(id, sku, new ShipView.Callback(this.PartLoaded));
			base.StartCoroutine(this.loadPartProcess);
		}
	}
	
	private void PartLoaded(GameObject go)
	{
		if (this.currentCustomizationPage != CustomizationUI.ECustomizationPage.Pieces)
		{
			return;
		}
		if (this.shipView.IsPartLoaded(this.lastLoadedPart))
		{
			this.loadPartProcess = null;
			this.scrollView.SetCollisionEnabled(true);
			this.scrollView.ElementLoaded();
			EventManager.Instance.DispatchEvent(EventManager.EventName.TuningItemLoaded);
		}
	}
	
	public string GetSkin()
	{
		return this.skinSku;
	}
	
	/// <summary>
	/// Indexes outside 0 to 4 return null.
	/// </summary>
	public string GetPart(int id)
	{
		switch (id)
		{
		case 0:
			return this.frontSku;
		case 1:
			return this.engineSku;
		case 2:
			return this.lateralSku;
		case 3:
			return this.cabinSku;
		case 4:
			return this.backWingSku;
		default:
			return null;
		}
	}
	
	public string GetShipName()
	{
		return this.shipData.shipDefinition.Get("shipName");
	}
	
	public void SetCameraPosition(CustomizationUI.CameraPosition position)
	{
		if (this.shipViewCamera != null)
		{
			// Target coordinates are cast to int. wheelpos is synced to the new target distance.
			this.shipViewCamera.SetPosition((int)position.targetX, (int)position.targetY);
			this.shipViewCamera.upDisplacement = position.upDisplacement;
			this.shipViewCamera.targetDistance = position.targetDistance;
			this.shipViewCamera.wheelpos = this.shipViewCamera.targetDistance;
		}
	}
	
	/// <summary>
	/// isMoveIn stays true until the tween ends. The onFinished handler is added as one-shot, so it
	/// fires once per tween.
	/// </summary>
	private void MoveInPanel(GameObject panel)
	{
		this.isMoveIn = true;
		panel.SetActive(true);
		TweenPosition tweenPosition = TweenPosition.Begin(panel, 0.5f, Vector3.zero);
		EventDelegate.Add(tweenPosition.onFinished, delegate()
		{
			this.OnMoveInDone();
		}, true);
		switch (this.currentCustomizationPage)
		{
		case CustomizationUI.ECustomizationPage.Skins:
			this.skinsPage.MoveCamera();
			break;
		case CustomizationUI.ECustomizationPage.Pieces:
			this.piecesPage.MoveCamera();
			break;
		}
	}
	
	private void OnMoveInDone()
	{
		this.isMoveIn = false;
		this.scrollView.gameObject.SetActive(true);
		this.commonButtonsContainer.SetActive(true);
		this.animationState = CustomizationUI.EAnimationState.None;
	}
	
	/// <summary>
	/// The scroll view and common buttons hide at once, before the panel tweens 1024 units down.
	/// </summary>
	private void MoveOutPanel(GameObject panel)
	{
		this.commonButtonsContainer.SetActive(false);
		this.scrollView.gameObject.SetActive(false);
		TweenPosition tweenPosition = TweenPosition.Begin(panel, 0.5f, Vector3.down * 1024f);
		EventDelegate.Add(tweenPosition.onFinished, delegate()
		{
			this.OnMoveOutDone(panel);
		}, true);
	}
	
	private void OnMoveOutDone(GameObject panel)
	{
		panel.SetActive(false);
		if (this.finishing)
		{
			base.gameObject.SetActive(false);
		}
		// Always loads the current page when the panel finishes tweening out.
		this.LoadItems();
	}
	
	public void MoveIn(NewHangarUI hangarUI)
	{
		this.finishing = false;
		base.StartCoroutine(this.MoveInCheck(hangarUI));
		ExclamationMarkController.tuningIsVisible = true;
	}
	
	/// <summary>
	/// Polls each frame until the hangar's selected ship is loaded, then binds it and opens the
	/// Pieces page.
	/// </summary>
	private IEnumerator MoveInCheck(NewHangarUI hangarUI)
	{
		bool loaded = false;
		while (!loaded)
		{
			loaded = hangarUI.IsLastSelectedShipLoaded();
			yield return null;
		}
		ShipView currentShipView = hangarUI.shipTemplate.GetComponentInChildren<ShipView>();
		// Zero amplitude holds the ship still while tuning; MoveOut restores it.
		currentShipView.SetMovementAmplitude(0f);
		ShipData currentShip = InstanceManager.MyUserData.currentShip;
		this.SetShip(currentShip, currentShipView);
		this.scrollView.SetupScroll();
		// The current page is None here, so Pieces loads at once without a tween.
		this.ChangePage(CustomizationUI.ECustomizationPage.Pieces);
		this.shipViewCamera.movementSpeed = 5f;
		// Kept hidden until OnMoveInDone.
		this.commonButtonsContainer.SetActive(false);
		this.scrollView.gameObject.SetActive(false);
		yield break;
	}
	
	public void MoveOut()
	{
		this.shipView.SetOriginalMovementAmplitude();
		this.MoveOutPanel(this.currentPage);
		this.scrollView.DestroyBoxes();
		// Camera speed returns to 10, against the 5 set for tuning.
		this.shipViewCamera.movementSpeed = 10f;
		this.finishing = true;
		ExclamationMarkController.tuningIsVisible = false;
	}
	
	public enum ECustomizationPage
	{
		/// <summary>
		/// None is -1, so Skins is 0 and Pieces is 1.
		/// </summary>
		None = -1,
		Skins,
		Pieces
	}
	
	private enum EAnimationState
	{
		None = -1,
		PanelDown,
		Loading,
		PanelUp
	}
	
	public struct CameraPosition
	{
		public float targetX;
		
		public float targetY;
		
		public float targetDistance;
		
		public Vector3 upDisplacement;
		
		public CameraPosition(float tx, float ty, float td, Vector3 up)
		{
			this.targetX = tx;
			this.targetY = ty;
			this.targetDistance = td;
			this.upDisplacement = up;
		}
	}
	
	public delegate void OnAcceptTunningDoneDelegate();
}
