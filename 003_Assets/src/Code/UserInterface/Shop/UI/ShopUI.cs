/*
 * Builds a paged shop popup. On first open it creates one tab per active shop category. Each
 * category opening reads that category's comma-separated item list, filters it against the
 * player's unlocks, and lays out item boxes as grid pages inside a scroll view. Arrow buttons,
 * page dots and drag release all page through SetPage, which clamps the page, repositions boxes
 * and springs the panel. An item click either opens a ship info popup or starts a purchase, and a
 * busy flag blocks further clicks until the close callback clears it. An optional tutorial state
 * machine, ticked from Update, focuses one configured item and later closes the shop.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShopUI : Popup
{
	/// <summary>
	/// Only_Currencies makes GetShopCategories keep just the currency category; Whole keeps every
	/// category that passes HasToCreateTab.
	/// </summary>
	public enum ShopType
	{
		Only_Currencies,
		Whole
	}

	public const string CATEGORY_CURRENCY = "shop_category_1";
	public const string CATEGORY_SHIPS = "shop_category_5";
	public const string CATEGORY_PACKS = "shop_category_6";

	/// <summary>
	/// Category opened when OpenShopCategory receives null; GetShopCategories switches it to the
	/// packs category whenever that category is active.
	/// </summary>
	private string DEFAULT_CATEGORY = CATEGORY_CURRENCY;

	public ShopType shopType = ShopType.Whole;
	public GameObject itemButton;
	public GameObject currencyItemButtonPrefab;
	public GameObject packShopButtonPrefab;
	public GameObject tabButtonPrefab;
	
	private UIToggle[] tabButtons;
	private UIToggle currentTabButton;
	public Transform tabButtonsTransform;

	public Transform itemsContainer;

	public GameObject closeButton;

	/// <summary>
	/// Comma-separated sku list read from the current category's "items" field and parsed by
	/// GetItemsNodesToShow.
	/// </summary>
	private string itemsLisInTab;
	/// <summary>
	/// Per-category cache of filtered definitions; once a category is filled it is served from here
	/// for the life of the popup, so unlocks made afterwards do not change its list.
	/// </summary>
	private Dictionary<string, DefinitionNode[]> itemsInTab;
	private string[] categories;
	private string currentCategory;
	
	/// <summary>
	/// Boxes for at most three pages; RefreshItems reassigns them to the window of pages around the
	/// current one.
	/// </summary>
	private List<GameObject> itemBoxes;

	private DefinitionNode[] itemsNodes;
	private bool tabsCreated;

	private int currentPage;
	private int totalPages;
	
	public RoomData.ERoomCategory roomTypeSelected = RoomData.ERoomCategory.ANY;

	/// <summary>
	/// rows, cols and itemsPerPage are overwritten by OpenShopCategory for each category.
	/// </summary>
	private int rows = 2;
	private int cols = 3;

	private int itemsPerPage = 6;

	/// <summary>
	/// Updated only when SetPage is called for page 0; gates the currency scroll metric in
	/// OnDragFinished.
	/// </summary>
	private bool isCurrencyTab = false;
	
	public GameObject dotPrefab;
	public GameObject dotsRoot;
	private PoolGameObjects dotsPool;
	private List<PageDot> dots = new List<PageDot>();
	
	/// <summary>
	/// Screen width in UI units, derived in Awake from the UIRoot height and the screen aspect
	/// ratio.
	/// </summary>
	private int screenWidth;

	/// <summary>
	/// pageWidth plus pagesOffset is the horizontal stride between pages used by RefreshItems,
	/// RefreshDots, SpringToPage and GetPageFromPosition.
	/// </summary>
	private float pageWidth;
	private float pageHeight;

	//This is the offset between the center of the panel and the edges, this offset can be adjusted to decrease/increase the margin around the drag area
	public float pagesOffset = 180.0f;

	UIPanel pagePanel;

	public UIScrollView scrollPanel;

	/// <summary>
	/// Set on an item click and cleared only by onCloseInfo, so buy and info clicks cannot overlap.
	/// </summary>
	private bool actionIsInProgress = false;
	
	private Popup infoPopup;
	
	private Camera camera3D;


	//=====================
	// TUTORIAL
	//=====================

	private enum ETutorialFocusStep  
	{
		None,
		UnlockRoom,
		PointRoom
	}
	private enum ETutorialStep  
	{
		None,
		WaitingForTheShopToBeOpen,
		ShowFocusOnRoomInfoBtn,
		BuyRoom,
		WaitForFastNotificationToBeDone,
		ClickOnCloseBtn,
	}
	/// <summary>
	/// Current tutorial step and its countdown; the countdown is reset by SetTutorialStep and
	/// ticked by TutorialUpdate.
	/// </summary>
	ETutorialStep tutorialStep = ETutorialStep.None;
	float tutorialTimer = 0f;

	ETutorialFocusStep tutorialFocusStep = ETutorialFocusStep.None;

	//======================


	protected override void Awake()
	{
		base.Awake();

		minDepth = 4;

		itemBoxes = new List<GameObject>();

		UIRoot root = FindObjectOfType(typeof(UIRoot)) as UIRoot;
		// Example: activeHeight 640 on a 1920x1080 screen gives 640 * 1.777 = 1137 UI units.
		screenWidth = (int)(root.activeHeight * (Screen.width / (float)Screen.height));
		
		SetTabsPosition(screenWidth);

		// Dots come from the pool through CreateDotObject; the template is hidden because it stays
		// in the scene only to be cloned.
		dotsPool = gameObject.AddComponent<PoolGameObjects>();
		dotsPool.SetCreateCallback(CreateDotObject);

		dotPrefab.SetActive(false);
	}


	/// <summary>
	/// Needs at least one box, so it must run after CreateBoxes; with no boxes it returns and the
	/// previous pageWidth stays.
	/// </summary>
	void CalculatePageWidth()
	{
		if (itemBoxes.Count == 0)
			return;

		BoxCollider boxCollider = itemBoxes[0].GetComponent<BoxCollider>();
		float w = boxCollider.size.x;
		float gridW = w * cols;

		float sideMargin = screenWidth - gridW;

		// Example: screenWidth 1137, box width 200, 3 columns: gridW 600, sideMargin 537,
		// marginPerGrid 134.25, truncated to 134, so pageWidth is 1137 - 268 = 869.
		float marginPerGrid = sideMargin / (float)(cols + 1);

		pageWidth = screenWidth - ((int)marginPerGrid * 2);

		pagePanel = scrollPanel.GetComponent<UIPanel>();

		if (pagePanel != null)
		{
			// Clipping the scroll panel to one page width hides the neighbouring pages that
			// RefreshItems lays out beside it.
			pagePanel.baseClipRegion = new Vector4(0.0f, 0.0f, pageWidth, pagePanel.height);
			pageHeight = pagePanel.height;
		}
	}

	/// <summary>
	/// Depends on itemsNodes and currentCategory being set first, since CreateItem chooses the
	/// prefab by category.
	/// </summary>
	void CreateBoxes()
	{
		GameObject newBox;

		// Example: 6 per page with 20 items gives 18 boxes; with 4 items only 4 are made.
		int n = itemsPerPage * 3;		//MAXIMUM 3 PAGES;

		if (n > itemsNodes.Length)
			n = itemsNodes.Length;

		for (int i = 0; i < n; i++)
		{
			newBox = CreateItem();

			itemBoxes.Add(newBox);
		}
	}

	protected override void Start()
	{
		base.Start();

		// Drag release drives page snapping; the handler is removed again in OnDestroy.
		scrollPanel.onDragFinished += OnDragFinished;
	}

	protected override void Update()
	{
		base.Update();
		TutorialUpdate();
	}

	void SetTabsPosition(int widthSize)
	{
		Vector3 pos = tabButtonsTransform.localPosition;
		// Puts the tab column 70 units in from the left edge; a width of 1137 gives x = -498.5.
		pos.x = -widthSize / 2f + 70f;
		tabButtonsTransform.localPosition = pos;
	}

	/// <summary>
	/// The tutorial is started before the close handler is hooked; during the tutorial
	/// OnCloseClicked ignores clicks until the ClickOnCloseBtn step.
	/// </summary>
	public void Init(bool playTutorial)
	{
		if (playTutorial)
		{
			StartTutorial();
		}

		UIEventListener.Get(closeButton).onClick += OnCloseClicked;
	}

	void OnCloseClicked(GameObject go)
	{
		// Closing is allowed only outside the tutorial or at its final step; that step is reset to
		// None first so IsPlayingTutorial reports false.
		if (tutorialStep == ETutorialStep.None
			|| tutorialStep == ETutorialStep.ClickOnCloseBtn)
		{
			if (tutorialStep == ETutorialStep.ClickOnCloseBtn)
			{
				SetTutorialStep(ETutorialStep.None);
			}

			OnCloseShop();
		}
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();

		UIEventListener.Get(closeButton).onClick -= OnCloseClicked;

		scrollPanel.onDragFinished -= OnDragFinished;

		itemButton = null;
		currencyItemButtonPrefab = null;
		tabButtonPrefab = null;
		tabButtons = null;
		currentTabButton = null;
		tabButtonsTransform = null;
		itemsContainer = null;
		closeButton = null;
		itemsInTab = null;
		categories = null;
		itemBoxes = null;
		itemsNodes = null;
		dotPrefab = null;
		dotsRoot = null;
		dots = null;

		if (dotsPool != null)
			dotsPool = null;

		pagePanel = null;
		scrollPanel = null;
		infoPopup = null;
		camera3D = null;
	}

	public override void OnBackPressed()
	{
		if (m_bCanBeClosedWIthBackButton)
		{
			OnCloseShop();
		}
	}

	/// <summary>
	/// Re-enables the 3D camera that OnOpenAnimationDone disabled, reports whichever store metric
	/// is open, then closes and signals the hangar to unlock its UI.
	/// </summary>
	public void OnCloseShop()
	{
		if (camera3D != null)
		{
			camera3D.enabled = true;
		}

		if (InstanceManager.MetricsManager.parameters.mPrimaryStoreIsNowOpened)
		{
			InstanceManager.MetricsManager.ShopClosed();
		}

		if (InstanceManager.MetricsManager.parameters.mSecondaryStoreIsNowOpened)
		{
			InstanceManager.MetricsManager.parameters.SecondaryStoreClosed();
		}

		Close();

		EventManager.Instance.DispatchEvent(EventManager.EventName.HangarUnlockUI);
	}

	GameObject CreateDotObject()
	{
		GameObject go = NGUITools.AddChild (dotsRoot, dotPrefab);

		return go;
	}

	/// <summary>
	/// All current dots go back to the pool before one dot per page is taken, so the count always
	/// matches totalPages.
	/// </summary>
	void RefreshDots()
	{
		for (int i = 0, l = dots.Count; i < l; i++)
		{
			dots[i].gameObject.SetActive(false);
			dotsPool.ReturnToPool(dots[i].gameObject);
		}

		dots.Clear();

		int padding = 40;

		// Centers the row: with 3 pages and 40 padding the start x is -60, giving dots at -60, -20
		// and 20.
		Vector3 startPoint = Vector3.left * ((float)totalPages / 2F) * (float)padding;
		startPoint.y = -230f;

		Vector3 pageOffset = Vector3.right * (pageWidth + pagesOffset);

		for (int i = 0; i < totalPages; i++)
		{
			GameObject go = dotsPool.GetFromPool();
			
			// A single page shows no dots.
			go.SetActive(totalPages > 1);
			go.transform.localPosition = startPoint + Vector3.right * i * padding;

			PageDot dotButton = go.GetComponent<PageDot>();
			// Each dot stores the scroll distance of its page, the same stride SpringToPage uses.
			dotButton.offset = pageOffset * i;

			dots.Add(dotButton);
		}
	}

	public void OnPageDotsClicked(PageDot dot)
	{
		for (int i = 0; i < dots.Count; i++)
		{
			// Dot index equals page index because RefreshDots adds dots in page order;
			// isCurrencyTab is passed back so a jump to page 0 keeps the flag.
			if (dots[i] == dot)
			{
				SetPage(i, isCurrencyTab);
				break;
			}
		}
	}

	public void OnLeftClicked()
	{
		// Ignored while dragging so drag release and arrows do not fight; SetPage clamps
		// out-of-range pages.
		if (!scrollPanel.isDragging)
			SetPage(currentPage - 1);
	}

	public void OnRightClicked()
	{
		if (!scrollPanel.isDragging)
			SetPage(currentPage + 1);
	}

	DefinitionNode[] GetItemsNodesToShow()
	{
		List<DefinitionNode> l = null;

		if (itemsInTab == null)
		{
			itemsInTab = new Dictionary<string, DefinitionNode[]>();
		}

		// A cached category is returned without re-filtering.
		if (itemsInTab.ContainsKey(currentCategory))
		{
			return itemsInTab[currentCategory];
		}

		string[] skuItems = itemsLisInTab.Split(',');

		int n = skuItems.Length;
		l = new List<DefinitionNode>();

		DefinitionNode tmp;
		Dictionary<string, DefinitionNode> itemsDef = DefinitionsManager.Instance.GetDefinitions("items");
		Dictionary<string, DefinitionNode> currenciesDef = DefinitionsManager.Instance.GetDefinitions("credits");

		UserData userData = InstanceManager.MyUserData;

		for (int i = 0; i < n; i++)
		{
			tmp = null;

			// Each sku is looked up in "items" first and in "credits" only when not found there;
			// skus in neither are dropped, and list order is kept.
			if (itemsDef.ContainsKey(skuItems[i]))
			{
				tmp = itemsDef[skuItems[i]];
			}

			if (tmp != null)
			{
				string type = tmp.Get("type");
				string sku = tmp.Get("sku");

				// Room packs appear only once unlocked; other items appear when unlocked, unlocked
				// by the next mission, or of type "ship".
				if (type == "roomPack")
				{
					if (userData.IsItemUnlocked(sku))
					{
						l.Add(tmp);
					}
				}
				else if (userData.IsItemUnlocked(sku) || userData.IsItemUnlockedWithTheNextMission(sku) || type == "ship")
				{
					l.Add(tmp);
				}
			}
			else
			{
				if (currenciesDef.ContainsKey(skuItems[i]))
				{
					tmp = currenciesDef[skuItems[i]];
				}

				if (tmp != null)
				{
					l.Add(tmp);
				}
			}
		}

		// In the packs category only the last entry with sequenceContext "room_pack_1" stays, and
		// the "room_pack_2" entry is removed. Example: room_pack_1 entries A, B, C leave just C.
		if (currentCategory == CATEGORY_PACKS)
		{
			List<DefinitionNode> listAux = new List<DefinitionNode>();

			string sequenceContext;
			string packToShowSku = "room_pack_2";
			DefinitionNode roomPackToShow = null;

			foreach (DefinitionNode item in l)
			{
				sequenceContext = item.Get("sequenceContext");
				if (sequenceContext == "room_pack_1")
				{
					listAux.Add(item);
				}
				else if (sequenceContext == packToShowSku)
				{
					roomPackToShow = item;
				}
			}

			for (int i = 0; i < listAux.Count - 1; ++i)
			{
				l.Remove(listAux[i]);
			}

			if (packToShowSku != null)
			{
				l.Remove(roomPackToShow);
			}
		}

		// Cache and return value are separate arrays built from the same list.
		itemsInTab[currentCategory] = l.ToArray();

		return l.ToArray();
	}

	GameObject CreateItem()
	{
		GameObject go;
		GameObject objectItemPrefab = null;

		// Currency and packs categories use their own prefabs; every other category uses the
		// generic item prefab.
		if (currentCategory == CATEGORY_CURRENCY)
		{
			objectItemPrefab = currencyItemButtonPrefab;
		}
		else if (currentCategory == CATEGORY_PACKS)
		{
			objectItemPrefab = packShopButtonPrefab;
		}
		else
		{	
			// This is a ship item, standard or ability
			objectItemPrefab = itemButton;
		}

		go = NGUITools.AddChild(itemsContainer.gameObject, objectItemPrefab);
		// The click handler is detached again in RemoveBoxes before the box is destroyed.
		UIEventListener.Get(go).onClick += OnClickBuyButton;
			
		go.tag = "ShopItemButton";

		return go;
	}

	void RemoveBoxes()
	{
		int n = itemBoxes.Count;
		
		if (n > 0)
		{
			for (int i = 0; i < n; i++)
			{
				UIEventListener.Get(itemBoxes[i]).onClick -= OnClickBuyButton;
				NGUITools.Destroy(itemBoxes[i]);
			}

			itemBoxes.Clear();
		}
	}
	/// <summary>
	/// Tells whether a shop category is active and needs a tab.
	/// </summary>
	/// <returns><c>true</c>, if the category has no "active" flag or it is set, <c>false</c> otherwise.</returns>
	private bool HasToCreateTab(DefinitionNode def)
	{
		// A category with an "active" value counts only when it reads as integer 1 or boolean
		// true.
		return
		(
			!def.Has("active") ||
			(
				def.Has("active")
				&&
				(
					def.GetAsInt("active", 0) == 1
					||
					def.GetAsBool("active",false)
				)
			)
		);
	}

	/// <summary>
	/// CreateTabs builds its index tables from one call and OpenShopCategory indexes a fresh call,
	/// so both calls must list categories in the same dictionary order.
	/// </summary>
	DefinitionNode[] GetShopCategories()
	{
		Dictionary<string, DefinitionNode> deff = DefinitionsManager.Instance.GetDefinitions("shopCategories");
		List<DefinitionNode> categories = new List<DefinitionNode>();
		DefinitionNode[] tabCategories;
		if (shopType == ShopType.Only_Currencies)
		{
			foreach (KeyValuePair<string, DefinitionNode> item in deff)
			{
				if (item.Key == CATEGORY_CURRENCY)
					categories.Add(item.Value);
			}
			tabCategories = categories.ToArray();
		}
		else
		{
			foreach (KeyValuePair<string, DefinitionNode> item in deff)
			{
				if (HasToCreateTab(item.Value))
				{
					// Side effect: an active packs category becomes the default opened with no
					// argument.
					if (item.Key == CATEGORY_PACKS)
						DEFAULT_CATEGORY = CATEGORY_PACKS;
					
					categories.Add(item.Value);
				}
			}
			tabCategories = categories.ToArray();
		}

		return tabCategories;

	}

	/// <summary>
	/// Runs once, guarded by tabsCreated, because the tab template is destroyed after cloning;
	/// tabButtons[i] and categories[i] share indexes.
	/// </summary>
	void CreateTabs()
	{
		DefinitionNode[] tabCategories = GetShopCategories();
		
		int n = tabCategories.Length;
		
		int extraDepth = 5;
		tabButtons = new UIToggle[n];
		categories = new string[n];

		Transform buttonsParent = tabButtonPrefab.transform.parent;

		GameObject tabButton;

		for (int i = 0; i < n; i++)
		{
			tabButton = NGUITools.AddChild(buttonsParent.gameObject, tabButtonPrefab);
			DefinitionNode item = tabCategories[i];

			UILocalize uiLocalize = tabButton.GetComponentInChildren<UILocalize>();

			if (uiLocalize != null)
				uiLocalize.Key = item.Get("tidName");

			categories[i] = item.Get("sku");
			tabButtons[i] = tabButton.GetComponentInChildren<UIToggle>();

			UITabBehavior tabBehavior = tabButton.GetComponent<UITabBehavior>();

			if (tabBehavior != null)
			{
				// Earlier tabs draw above later ones, and a selected tab rises by extraDepth. With
				// n = 3, tab 0 back is 15 off and 20 on, tab 2 back is 13 off and 18 on, and text
				// is one above its back.
				tabBehavior.backSettings.depthOff = 13 + n - 1 - i;
				tabBehavior.backSettings.depthOn = (13 + n - 1 - i) + extraDepth;
				tabBehavior.textSettings.depthOff = 14 + n - 1 - i;
				tabBehavior.textSettings.depthOn = (14 + n - 1 - i) + extraDepth;
				tabBehavior.ApplyBehavior();
			}

			string setSku = item.Get("sku");

			if (setSku != null)
			{
				ExclamationMarkController exMark = tabButton.GetComponentInChildren<ExclamationMarkController>();

				if (exMark != null)
				{
					// Only the ships tab keeps its exclamation mark; the others are hidden.
					if (setSku.Equals(CATEGORY_SHIPS))
					{
						exMark.location = ExclamationMarkController.ELocation.SHOP_TAB_SHIP;
					}
					else
					{
						exMark.gameObject.SetActive(false);
					}
				}
			}
		}

		Destroy(tabButtonPrefab);

		UIGrid grid = buttonsParent.GetComponent<UIGrid>();

		// The grid is re-laid out after the tabs are added.
		if (grid != null)
			grid.Reposition();

		tabsCreated = true;
	}
	
	/// <summary>
	/// The order matters: old boxes are removed, items filtered, pages counted, boxes created,
	/// width measured from the boxes, dots placed using that width, then the page is set and the
	/// items are laid out.
	/// </summary>
	public void OpenShopCategory(string category = null)
	{
		if (!tabsCreated)
		{
			CreateTabs();
		}

		DefinitionNode[] tabCategories = GetShopCategories();

		if (category == null)
		{
			category = DEFAULT_CATEGORY;
		}

		int index = GetCategoryIndex(category);

		currentCategory = category;

		DefinitionNode item = tabCategories[index];
		
		//construct the list of elements it can show in the UI itemboxes
		itemsLisInTab = item.Get("items");

		roomTypeSelected = RoomData.ERoomCategory.ANY;

		
		// Grid shape per category: currency 1x5, packs 1x4, others 2x3.
		if (currentCategory == CATEGORY_CURRENCY)
		{
			rows = 1;
			cols = 5;
		}
		else if (currentCategory == CATEGORY_PACKS)
		{
			rows = 1;
			cols = 4;
		}
		else
		{
			rows = 2;
			cols = 3;
		}

		itemsPerPage = rows * cols;
			
		RemoveBoxes();

		itemsNodes = GetItemsNodesToShow();

		int n = itemsNodes.Length;

		// Example: 14 items at 6 per page gives ceil(2.33) = 3 pages.
		totalPages = Mathf.CeilToInt((float)n / (float)itemsPerPage);

		CreateBoxes();
		CalculatePageWidth();
		RefreshDots();

		// currentPage is reset before SetPage(0), so SetPage sees no change and skips its refresh;
		// RefreshItems is called explicitly afterwards.
		currentPage = 0;

		SetPage(0, currentCategory == CATEGORY_CURRENCY);

		RefreshItems();

		// On the currency tab, shop opened and page 0 are reported only when PrimaryStoreOpened
		// returns true; other tabs report the secondary store.
		if (currentCategory == CATEGORY_CURRENCY)
		{
			if (InstanceManager.MetricsManager.parameters.PrimaryStoreOpened())
			{
				InstanceManager.MetricsManager.ShopOpened();
				InstanceManager.MetricsManager.parameters.SetStorePageVisited(0);
			}
		}
		else
		{
			InstanceManager.MetricsManager.parameters.SecondaryStoreOpened();
		}

		// currentTabButton is assigned before the toggle is set, so CategoryTab, if the toggle
		// change calls it, matches the current button and does not reopen the category.
		currentTabButton = tabButtons[index];
		currentTabButton.value = true;

		ExclamationMarkController.shopIsVisible = true;
	}

	public void SetPage(int page, bool _isCurrencyTab = false)
	{
		// isCurrencyTab changes only on page 0 calls; other pages keep the flag.
		if (page == 0)
		{
			isCurrencyTab = _isCurrencyTab;
		}

		// Example with 3 pages: 5 becomes 2 and -1 becomes 0.
		page = Mathf.Clamp(page, 0, totalPages - 1);
		
		if (currentPage != page)
		{
			currentPage = page;

			RefreshItems();
		}

		// The spring always runs, so a short drag that stays on the same page snaps back.
		SpringToPage();

		FocusOnNewPageCallBack(page);
	}

	
	void SpringToPage()
	{
		// Example: stride 869 + 180 = 1049, so page 2 targets x = -2098, at spring strength 8.
		SpringPanel.Begin(scrollPanel.gameObject, Vector3.left * currentPage * (pageWidth + pagesOffset), 8f);
	}

	void RefreshItems()
	{
		float separationX = 40f;

		Vector3 localPosition = Vector3.zero;
		
		// The box window starts one page before the current one. Example at 6 per page on page 2:
		// index 6, maxIndex 24, so items 6 to 23 go into boxes 0 to 17.
		int pm1 = currentPage - 1;
		if (pm1 < 0) pm1 = 0;

		int index = itemsPerPage * pm1;
		int maxIndex = index + itemsPerPage * 3;		//MAXIMUM 3 PAGES;

		int n = itemsNodes.Length;

		//ADAPTING THE ITEMS position to simulate an invinite horizontal scroll
		if (itemBoxes.Count == 0)
			return;

		BoxCollider box = itemBoxes[0].GetComponent<BoxCollider>();
		float w = box.size.x;
		float h = box.size.y;
		float gridW = w * cols;
		
		// The column margin here also subtracts separationX, so it is smaller than the one
		// CalculatePageWidth uses.
		float sideMargin = screenWidth - separationX - gridW;
		
		float marginPerGrid = sideMargin / (float)(cols + 1);
		
		gridW = h * rows;

		sideMargin = (pageHeight) - gridW;
		
		float marginHeight = sideMargin / (float)(rows + 1);

		float initX = (-pageWidth + separationX) / 2f;
		// With one row initY is 0, so that row sits at the panel's vertical center.
		float initY = ((-pageHeight + h) / 2f) * (rows - 1);
		
		ShopBox shopBox;
		GameObject itemBox;
		for (int i = index; i < n && i < maxIndex; i++)
		{
			DefinitionNode item = itemsNodes[i];

			itemBox = itemBoxes[i - index];
			itemBox.SetActive(true);

			shopBox = itemBox.GetComponent<ShopBox>();
			shopBox.SetInfo(item);

			int page = i / itemsPerPage;

			// Example: initX = (-869 + 40) / 2 = -414.5 and marginPerGrid = (1137 - 40 - 600) / 4
			// = 124.25, so item 7 (page 1, column 1) lands at -414.5 + 100 + 324.25 + 1049 =
			// 1058.75.
			localPosition.x = initX + (w / 2f) + (marginPerGrid + w) * (i % cols) + (pageWidth + pagesOffset) * page;

			localPosition.y = initY + (marginHeight + h) * ((i / cols) % rows);

			// The expression reduces to -y, so higher rows are placed lower on screen.
			localPosition.y = (pageHeight - localPosition.y) - pageHeight;

			itemBox.transform.localPosition = localPosition;

			//If the page is the current and the item is a ship, we should notify the exclamationMark to remove this item
			if (i >= currentPage * itemsPerPage && i < (currentPage + 1) * itemsPerPage && item.Get("type") == "ship")
			{
				InstanceManager.ShopManager.exclamationMark.RemoveItemAfterDelay(item.Get("useAction"));
			}
		}

		for (int i = n; i < itemBoxes.Count; i++)
		{
			itemBoxes[i - index].SetActive(false);
		}
	}

	void OnDragFinished()
	{
		// Positive momentum moves back a page and negative moves forward; below 0.001 either way,
		// the page nearest the panel position is used.
		if (scrollPanel.currentMomentum.x > 0.001f)
		{
			SetPage(currentPage - 1);
		}
		else if (scrollPanel.currentMomentum.x < -0.001f)
		{
			SetPage(currentPage + 1);
		}
		else
		{
			SetPage(GetPageFromPosition());
		}

		// The currency scroll metric is reported only when paging lands past the first page.
		if (isCurrencyTab && currentPage > 0)
		{
			InstanceManager.MetricsManager.parameters.PrimaryStore_scrollDone();
		}
	}

	int GetPageFromPosition()
	{
		int pageWidthRound = (int)(pageWidth + pagesOffset);
		// Rounds to the nearest page. With stride 1049 (half 524), x = -600 gives 1124 / 1049 =
		// 1.07, page 1; x = -500 gives 0.976, page 0.
		int page = (int)(-((scrollPanel.transform.localPosition.x - (pageWidthRound / 2)) / pageWidthRound));

		page = Mathf.Clamp(page, 0, totalPages - 1);

		return page;
	}

	/// <summary>
	/// Returns -1 when the value is not among the created tabs.
	/// </summary>
	int GetCategoryIndex(string value)
	{
		int n = 0;
		foreach (string category in categories)
		{
			if (category == value)
			{
				return n;
			}

			n++;
		}

		return -1;
	}
	
	 /// <summary>
	 /// The busy flag is set before branching; it is cleared only by onCloseInfo, as the info
	 /// popup's close handler or as the shop manager's finish callback.
	 /// </summary>
	 void OnClickBuyButton(GameObject button)
	{
		if (actionIsInProgress)
		{
			return;
		}

		actionIsInProgress = true;

		ShopBox shopBox = button.GetComponentInParent<ShopBox>();
		string sku = shopBox.Definition.Get("sku");
		string type = shopBox.Definition.Get("type");

		// Ships open an info popup for the ship named by the item's useAction instead of buying.
		if (type == "ship")
		{
			ShopBox shopB = button.GetComponentInParent<ShopBox>();
			if (shopB != null)
			{
				DefinitionNode n = DefinitionsManager.Instance.GetDefinitionFromCategory("items", shopB.Definition.Get("sku"));
				if(n != null)
				{
					ShipData sd = ShipData.GetShipDataBySku(n.Get("useAction"));

					infoPopup = InstanceManager.PopupManager.OpenPopupInfoShip(sd);

					if (infoPopup != null)
						infoPopup.onClosed += onCloseInfo;
				}
			}
		}
		else
		{
			// In the tutorial, the room pack click reports both funnel steps, persists the
			// tutorial as finished, moves to BuyRoom and closes before the purchase starts.
			if (type == "roomPack" && tutorialStep == ETutorialStep.ShowFocusOnRoomInfoBtn)
			{
				InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickInfoBuyRoom);
				InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.BuyRoom);
				InstanceManager.FlowManager.PersistFinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
				SetTutorialStep(ETutorialStep.BuyRoom);
				Close();
			}

			// onCloseInfo is registered as the finish callback before buying so the busy flag is
			// released when the purchase flow ends.
			InstanceManager.ShopManager.OnFinishBuyProcess = onCloseInfo;
			InstanceManager.ShopManager.BuyItem(sku, true);
		}
	}

	public void CloseInfoPopup()
	{
		// The popup's onClosed handler, onCloseInfo, then clears the reference and the busy flag.
		if (infoPopup != null)
		{
			infoPopup.Close();
		}
	}

	private void onCloseInfo(Popup p)
	{
		infoPopup = null;
		actionIsInProgress = false;

		// p can be null when called without a popup; the handler is detached only when one is
		// given.
		if (p != null)
			p.onClosed -= onCloseInfo;
	}

	protected override void OnOpenAnimationDone()
	{
		//if we are coming from the tutorial, the camera should not be disabled
		if (tutorialStep == ETutorialStep.WaitingForTheShopToBeOpen)
		{
			SetTutorialStep(ETutorialStep.ShowFocusOnRoomInfoBtn);
		}
		else
		{
			camera3D = Camera.main;

			if (camera3D != null)
			{
				camera3D.enabled = false;
			}
		}

		// Tabs are positioned again once the open animation is done.
		SetTabsPosition(screenWidth);

		base.OnOpenAnimationDone();
	} 

	public void CategoryTab()
	{
		// Ignores the event raised when a toggle turns off; only the newly active toggle counts.
		if (!UIToggle.current.value)
			return;


		int n = tabButtons.Length;

		bool enc = false;

		for (int i = 0; i < n && !enc; i++)
		{
			UIToggle button = tabButtons[i];

			// Reopening happens only when the active toggle differs from the current one, which
			// also stops OpenShopCategory's own toggle change from looping.
			if (button == UIToggle.current && currentTabButton != UIToggle.current)
			{
				currentTabButton = UIToggle.current;
				
				enc = true;
				//CLEANING the data before created the new category
				OpenShopCategory
				(
					currentCategory = GetTabCategory(currentTabButton)
				);

				InstanceManager.AudioManager.PlayClip("sfx/Click_B", 1f);
			}
		}
	}
	
	/// <summary>
	/// Gets the tab category.
	/// </summary>
	/// <returns>The tab category.</returns>
	/// <param name="button">Button.</param>
	private string GetTabCategory(UIToggle button)
	{
		int n = tabButtons.Length;

		for (int i = 0; i < n; i++)
		{
			UIToggle item = tabButtons[i];
			if (item == button)
			{
				// categories[i] is the sku of tabButtons[i], as CreateTabs filled both in the same
				// loop.
				return categories[i];
			}
		}

		return null;
	}
	
	/// <summary>
	/// Reports the visited page to the store metrics, currently only for the currency tab.
	/// </summary>
	/// <param name="pageNumber">Page number.</param>
	private void FocusOnNewPageCallBack(int pageNumber)
	{
		if (currentCategory == CATEGORY_CURRENCY)
			InstanceManager.MetricsManager.parameters.SetStorePageVisited(pageNumber);
	}

	private void StartTutorial()
	{
		if (scrollPanel != null)
		{
			// Dragging is disabled for the tutorial; the first step waits for OnOpenAnimationDone.
			scrollPanel.enabled = false;
		}

		SetTutorialStep(ETutorialStep.WaitingForTheShopToBeOpen);
	}

	public bool IsPlayingTutorial()
	{ 
		return tutorialStep != ETutorialStep.None; 
	}

	/// <summary>
	/// Only created boxes are searched, up to three pages; a box matches when RulesManager.GetSku
	/// of its definition equals the configured tutorial sku.
	/// </summary>
	GameObject GetRoomShopButtonToClickOnTutorial()
	{
		if (itemBoxes != null
			&& itemBoxes.Count > 0)
		{	
			RulesManager rulesMngr = RulesManager.Instance;
			string tutorialItemSku = rulesMngr.GetSettingsShopTutorialItemSku();

			for (int i = 0; i < itemBoxes.Count; i++)
			{
				GameObject iGO = itemBoxes[i];

				if (iGO != null)
				{
					ShopBox iBox = iGO.GetComponent<ShopBox>();

					if (iBox.Definition != null)
					{
						if (rulesMngr.GetSku(iBox.Definition) == tutorialItemSku)
						{
							return iGO;
						}
					}
				}
			}
		}

		return null;
	}

	
	//=========================
	// TUTORIAL METHODS
	//=========================

	void SetTutorialStep(ETutorialStep _value)
	{
		UISceneController uiController = UISceneController.Instance;
		// The first switch undoes what the outgoing step set up, such as curtain, unlocked
		// objects, arrow and UI lock; the second sets up the incoming step.
		switch (tutorialStep)
		{
		case ETutorialStep.ShowFocusOnRoomInfoBtn:
			uiController.HideTutorialCurtain();
			uiController.UndoUnlockAllGOs();
			uiController.HideTutorialArrow();
			uiController.UnlockUI();
			SetTutorialFocusStep(ETutorialFocusStep.None);
			break;
		case ETutorialStep.ClickOnCloseBtn:
			uiController.UnlockUI();
			break;
		}

		tutorialStep = _value;
		tutorialTimer = 0f;
		switch (tutorialStep)
		{
		case ETutorialStep.ShowFocusOnRoomInfoBtn:
		{
			// The countdown matches the focus open animation, and TutorialUpdate moves on to
			// pointing at the room when it expires.
			tutorialTimer = UISceneController.Instance.TutorialFocusOpenAnimDefault;

			GameObject firstRoomShopButton = GetRoomShopButtonToClickOnTutorial();

			if (firstRoomShopButton == null)
			{
				string tutorialItemSku = RulesManager.Instance.GetSettingsShopTutorialItemSku();
				Debug.LogError("ERROR: Item with sku " + tutorialItemSku + " needed for shop tutorial not found");
			}
			else
			{
				uiController.ShowTutorialCurtain();
				uiController.LockUI();

				float maxScreenSizeX = 180f;
				float maxScreenSizeY = 180f;
				// The focus area is 180 by 180 by default and 140 by 310 for the room packages
				// tutorial.
				if (RulesManager.Instance.Shop_GetTutorialType() == RulesManager.EShopTutorialType.RoomsPackages)
				{
					maxScreenSizeX = 140f;
					maxScreenSizeY = 310f;
				}

				uiController.ShowTutorialFocusInWorldPos(firstRoomShopButton.transform.position, maxScreenSizeX, maxScreenSizeY, tutorialTimer);
				SetTutorialFocusStep(ETutorialFocusStep.UnlockRoom);
			}
		}
		break;
		case ETutorialStep.WaitForFastNotificationToBeDone:
			// Waits 3 seconds with the UI locked before moving to the close step.
			tutorialTimer = 3f;
			uiController.LockUI();
			break;
		case ETutorialStep.ClickOnCloseBtn:
			// OnCloseClicked then sees ClickOnCloseBtn, resets the step to None, which unlocks the
			// UI, and runs the close path.
			Close();
			OnCloseClicked(null);
			break;
		}
	}
	
	void OnTutorialStepDone()
	{
		switch (tutorialStep)
		{
		// After BuyRoom it waits for the notification and persists the tutorial as finished again.
		case ETutorialStep.BuyRoom:
			SetTutorialStep(ETutorialStep.WaitForFastNotificationToBeDone);
			
			InstanceManager.FlowManager.PersistFinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
			break;
		}
	}
	
	void SetTutorialFocusStep(ETutorialFocusStep step)
	{
		UISceneController uiController = UISceneController.Instance;
		tutorialFocusStep = step;
		if (uiController != null)
		{
			//focus step
			switch (tutorialFocusStep)
			{
			// UnlockRoom lets the target button receive input through the curtain; PointRoom shows
			// an arrow on it.
			case ETutorialFocusStep.UnlockRoom:
			{
				GameObject firstRoomShopButton = GetRoomShopButtonToClickOnTutorial();
				if (firstRoomShopButton == null)
				{
					string tutorialItemSku = RulesManager.Instance.GetSettingsShopTutorialItemSku();
					Debug.LogError("ERROR: Item with sku " + tutorialItemSku + " needed for shop tutorial not found");
				}
				else
				{	
					uiController.UnlockGO(firstRoomShopButton);
				}
			}
			break;
			case ETutorialFocusStep.PointRoom:
			{
				GameObject firstRoomShopButton = GetRoomShopButtonToClickOnTutorial();
				if (firstRoomShopButton == null)
				{
					string tutorialItemSku = RulesManager.Instance.GetSettingsShopTutorialItemSku();
					Debug.LogError("ERROR: Item with sku " + tutorialItemSku + " needed for shop tutorial not found");
				}
				else
				{
					uiController.ShowTutorialArrow();
					Transform arrowAnchor = null;
					VALLARAButton vallaraButtonShopButton = firstRoomShopButton.GetComponent<VALLARAButton>();
					if (vallaraButtonShopButton != null)
					{
						arrowAnchor = vallaraButtonShopButton.arrowAnchor;
						// The anchor's world position is written back as its local position in the
						// button's space before the arrow is placed.
						Vector3 arrowAnchorLocalPos = firstRoomShopButton.transform.InverseTransformPoint(arrowAnchor.position);
						arrowAnchor.localPosition = arrowAnchorLocalPos;
					}
					
					uiController.SetTutorialArrowAtWorldPosition(firstRoomShopButton.transform.position, arrowAnchor, true);
				}
			}
			break;
			}
		}
	}

	void TutorialUpdate()
	{
		if (tutorialStep != ETutorialStep.None)
		{
			//timers tick
			bool timerEnded = false;
			// The countdown raises timerEnded for exactly one frame when it reaches zero; a timer
			// of 0 never fires.
			if (tutorialTimer > 0f)
			{
				tutorialTimer -= Time.deltaTime;
				if (tutorialTimer <= 0f)
				{
					tutorialTimer = 0f;
					timerEnded = true;
				}
			}
			
			switch (tutorialStep)
			{
			case ETutorialStep.WaitForFastNotificationToBeDone:
				if (timerEnded)
				{
					SetTutorialStep(ETutorialStep.ClickOnCloseBtn);
				}
				break;
			case ETutorialStep.ShowFocusOnRoomInfoBtn:
				switch (tutorialFocusStep)
				{
				// Focus starts on the first tick of the step if it is not already set, and the
				// arrow appears only after the focus animation timer ends.
				case ETutorialFocusStep.None:
					SetTutorialFocusStep(ETutorialFocusStep.UnlockRoom);
					break;
				case ETutorialFocusStep.UnlockRoom:
					if (timerEnded)
					{
						SetTutorialFocusStep(ETutorialFocusStep.PointRoom);
					}
					break;
				}
				break;
			}
		}
	}
}
