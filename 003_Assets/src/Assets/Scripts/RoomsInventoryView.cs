/*
 * Shows the player's owned rooms as a horizontally paged strip of buttons for the hangar ship
 * editor, filtered by the attack/defense tab. RefreshRooms groups held rooms by tier into priority
 * queues, GenerateFilteredRooms flattens them into filteredRooms from the highest tier down, and
 * UpdateFilteredRooms recomputes the page count, page dots and button layout. Only three pages'
 * worth of buttons exist; UpdateButtonsPos slides that window around the current page and fills
 * the slots past the last room with empty placeholders. Paging comes from arrow clicks, page dots
 * or drag momentum, and each ends in SetPage, which springs the scroll panel to the chosen page.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomsInventoryView : MonoBehaviour, EventListener
{
	public GameObject roomButtonPrefab;
	public GameObject buttonsRoot;
	List<RoomButton> buttons = new List<RoomButton>();
	
	public GameObject dotPrefab;
	public GameObject dotsRoot;
	
	/// <summary>
	/// Keyed by room tierReq; each queue holds that tier's filtered rooms with the negated rating
	/// as priority.
	/// </summary>
	Dictionary<int, PriorityQueue<RoomData>> sortedRooms;
	/// <summary>
	/// Must be assigned before Start runs, because CreatePoolObject subscribes the buttons to its
	/// handlers.
	/// </summary>
	public EditShipUI editShipUI;

	int currentPage;
	int maxPage = 10;
	int itemsPerPage = 4;
	
	int xRoomDistance = 140;
	
	List<PageDot> dots = new List<PageDot>();
	PoolGameObjects dotsPool;
	
	InventoryData userInventory;
	int pageSeparation = 150;
	
	int pageSize;
	
	int xRoomInit;
	
	public UIToggle attackTab;
	public UIToggle defenseTab;
	
	/// <summary>
	/// Last page viewed in each category, swapped in and out by CategoryTab.
	/// </summary>
	int attackPage;
	int defensePage;
	
	RoomData.ERoomCategory selectedCategory = RoomData.ERoomCategory.ANY;
	
	public UIScrollView inventoryPanel;
	public UIPanel roomsPanel;
	public BoxCollider backDetector;
	
	int numRows = 1;
	
	List<RoomData> filteredRooms = new List<RoomData>();
	
	ShipData referenceShip;
	
	RoomsInventoryCategory selectCategoryEvent = new RoomsInventoryCategory();
	
	/// <summary>
	/// Placeholder rooms created on first need and reused for every empty slot.
	/// </summary>
	RoomData emptyAttackRoom;
	RoomData emptyDefenseRoom;
	
	bool blablaFilter = false;
	
	void Start()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarRefreshRoomsInventory, this);
		
		dotPrefab.SetActive(false);
		
		dotsPool = gameObject.AddComponent<PoolGameObjects>();
		dotsPool.SetCreateCallback(CreateDotObject);
		
		userInventory = InstanceManager.MyUserData.inventoryData;

		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);

		// Width in UI units at the root's active height; for example, 640 high on a 1136x640
		// screen gives 1136.
		int width = (int)(uiRoot.activeHeight * ((float)Screen.width/((float)Screen.height)));
		AdaptWidth(width + 70);
		
		pageSize = (int)(width * 0.85f);
		
		// Evaluated left to right as (pageSize / xRoomDistance) * numRows; with pageSize 965 this
		// is 965 / 140 = 6 buttons per page.
		itemsPerPage =(int) pageSize / xRoomDistance * numRows;
		
		// Centres the row in the page: half a slot plus half the leftover width; with pageSize 965
		// the leftover is 125, so the first button sits at 70 + 62 = 132.
		xRoomInit = xRoomDistance/2 + (pageSize % xRoomDistance)/2;
		
		buttonsRoot.transform.localPosition = Vector3.left * pageSize/2;
		
		inventoryPanel.onDragFinished += PanelDragFinished;
		
		// Three pages of buttons (previous, current, next) are created once and reused by
		// UpdateButtonsPos.
		for(int i = 0; i < itemsPerPage * 3; i++)
		{
			GameObject go = CreatePoolObject();
			RoomButton rb = go.GetComponent<RoomButton>();
			buttons.Add(rb);
		}
	}
	
	/// <summary>
	/// Page arrows are ignored while the panel is being dragged, so a click cannot fight the drag.
	/// </summary>
	public void OnLeftClicked()
	{
		if(inventoryPanel.isDragging)
		{
			return;	
		}
		SetPage(currentPage-1);
	}

	public void OnRightClicked()
	{
		if(inventoryPanel.isDragging)
		{
			return;	
		}
		SetPage(currentPage+1);
	}

	/// <summary>
	/// Unhooks the event listener, destroys the button children after removing their editShipUI
	/// handlers, returns dots to the pool and drops references.
	/// </summary>
	void OnDestroy()
	{
		if(EventManager.Instance != null)
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarRefreshRoomsInventory, this);
		
		if(buttonsRoot != null)
		{
			Transform tBtnsRoot = buttonsRoot.transform;
			for(int i = 0; i < tBtnsRoot.childCount; i++)
			{
				Transform tChild = tBtnsRoot.GetChild(i);
				if(tChild != null)
				{
					DestroyPoolObject(tChild.gameObject);
				}
			}
			buttonsRoot = null;
		}
		
		roomButtonPrefab = null;
		dotPrefab = null;
		dotsRoot = null;
		buttons = null;
		
		filteredRooms = null;
		
		editShipUI = null;

		if(dotsPool != null)
		{
			if(dots != null)
			{
				for(int i = 0, iCount = dots.Count; i < iCount; i++)
				{
					dotsPool.ReturnToPool(dots[i].gameObject);
				}
			}
			dotsPool = null;
		}
		
		dots = null;
		
		userInventory = null;
		
		selectCategoryEvent = null;
		
		attackTab = null;
		defenseTab = null;
		
		inventoryPanel = null;
		roomsPanel = null;
		backDetector = null;
		
		referenceShip = null;
	}
	
	/// <summary>
	/// Sizes both the drag-catching collider and the panel clip region to 85% of the given width;
	/// Start passes the screen width plus 70.
	/// </summary>
	void AdaptWidth(int widthSize)
	{
		Vector3 datectorSize = backDetector.size;
		datectorSize.x = widthSize * 0.85f;
		backDetector.size = datectorSize;
		
		Vector4 panelClipRegion = roomsPanel.baseClipRegion;
		panelClipRegion.z = widthSize * 0.85f;
		roomsPanel.baseClipRegion = panelClipRegion;
	}
	
	GameObject CreatePoolObject()
	{
		// Each button is set to inventory mode and routes click, drag and press to editShipUI.
		GameObject go = NGUITools.AddChild(buttonsRoot, roomButtonPrefab);
		go.transform.parent = buttonsRoot.transform;
		
		RoomButton rb = go.GetComponent<RoomButton>();
		rb.SetMode(RoomButton.EButtonMode.INVENTORY);
		rb.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
		rb.editShipUI = editShipUI;

		UIEventListener eventListener = UIEventListener.Get(go);
		eventListener.onClick += editShipUI.OnRoomButtonInventory;
		eventListener.onDrag += editShipUI.OnDragRoomButtonFromInventory;
		eventListener.onPress += editShipUI.OnPressRoomButtonFromInventory;

		// With the drag-scroll component off, dragging a button does not scroll the inventory
		// panel.
		UIDragScrollView dragScroll = go.GetComponent<UIDragScrollView>();
		if(dragScroll != null)
		{
			dragScroll.enabled=false;
		}

		return go;
	}
	
	void DestroyPoolObject(GameObject go)
	{
		if(go != null)
		{
 			UIEventListener eventListener = UIEventListener.Get(go);
			if(eventListener != null)
			{
				eventListener.onClick -= editShipUI.OnRoomButtonInventory;
				eventListener.onDrag -= editShipUI.OnDragRoomButtonFromInventory;
				eventListener.onPress -= editShipUI.OnPressRoomButtonFromInventory;
			}
			
			Destroy(go);
		}
	}

	public void SetScrollIsEnabled(bool _value)
	{
		if(inventoryPanel != null)
		{
			inventoryPanel.enabled = _value;
		}
	}
	
	GameObject CreateDotObject()
	{
		GameObject go = NGUITools.AddChild(dotsRoot, dotPrefab);
		return go;
	}

	public void SetEditShipUIRef(EditShipUI edit)
	{
		editShipUI = edit;
	}
	
	/// <summary>
	/// Rebuilds the tier queues from inventory amounts, counting only skus with a positive amount
	/// that pass the current category filter, then repaginates. Does nothing if Start has not yet
	/// loaded the inventory.
	/// </summary>
	public void RefreshRooms()
	{
		if(userInventory != null)
		{
			Dictionary<string, long> roomsHeld = userInventory.GetItems(InventoryData.EItemType.ROOM);
			if(sortedRooms == null)
			{
				sortedRooms = new Dictionary<int, PriorityQueue<RoomData>>();
			}
			else
			{
				foreach(PriorityQueue<RoomData> pq in sortedRooms.Values)
				{
					pq.Clear();
				}
				sortedRooms.Clear();
			}
			PriorityQueue<RoomData> q;
			
			foreach(KeyValuePair<string, long> pair in roomsHeld)
			{
				if(pair.Value > 0)
				{
					RoomData rd = RoomData.CreateRoomData(pair.Key);
					if(FitsFilter(rd))
					{
						int level = (int)rd.tierReq;
						
						
						if(sortedRooms.ContainsKey(level))
						{
							q = sortedRooms[level];
						}
						else
						{
							q = new PriorityQueue<RoomData>();
							sortedRooms.Add(level, q);
						}
						sortedRooms[level].Enqueue(-rd.rating, rd);
					}
				}
			}
			GenerateFilteredRooms();
			UpdateFilteredRooms();
		}
	}
	
	/// <summary>
	/// Walks tiers from the highest key down to 1, so keys of 0 or below are never listed; within a
	/// tier, rooms are taken in the queue's GetAt index order.
	/// </summary>
	void GenerateFilteredRooms()
	{
		filteredRooms.Clear();
		int maxLvl = 0;
		foreach(int key in sortedRooms.Keys)
		{
			if(maxLvl < key)
			{
				maxLvl = key;
			}
		}
		PriorityQueue<RoomData> q;
		int count;
		int i;
		for(int level = maxLvl; level >= 1; level--)
		{
			if(sortedRooms.ContainsKey(level))
			{
				q = sortedRooms[level];
				count = q.size();
				for(i = 0; i < count; i++)
				{
					filteredRooms.Add(q.GetAt(i));
				}
			}
		}
	}
	
	/// <summary>
	/// Page count is ceil(rooms / itemsPerPage), at least 1; for example, 10 rooms at 4 per page
	/// give 3 pages. UpdateButtonsPos is called again because SetPage only lays out when the page
	/// actually changes.
	/// </summary>
	void UpdateFilteredRooms()
	{
		maxPage = Mathf.CeilToInt((float)filteredRooms.Count / (float)itemsPerPage);
		if(maxPage == 0)
		{
			maxPage = 1;
		}
		
		RefreshDots();
		SetPage(currentPage);
		UpdateButtonsPos();
	}
	
	/// <summary>
	/// Returns the page of the first listed room whose tier is within shipLevel, or 0 if none is;
	/// for example, a first match at index 9 with 4 per page gives page 2.
	/// </summary>
	public int GetPageByShipLevel(int shipLevel)
	{
		int page = 0;
		if(filteredRooms != null)
		{
			int count = filteredRooms.Count;
			RoomData rd;
			for(int i = 0; i < count; i++)
			{
				rd = filteredRooms[i];
				if(rd.tierReq <= shipLevel)
				{
					page = Mathf.CeilToInt( (float)(i / itemsPerPage) );
					break;
				}
			}
		}
		return page;
	}
	
	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch(type)
		{
			case EventManager.EventName.HangarRefreshRoomsInventory:
				RefreshRooms();
				break;
		}
		
	}

	
	/// <summary>
	/// Dots are centred on x = 0, 40 apart; for 3 pages the origin is -60, so dots sit at -60, -20
	/// and 20. Each dot's offset is its page's scroll position.
	/// </summary>
	void RefreshDots()
	{
		for(int i = 0, iCount = dots.Count; i < iCount; i++)
		{
			dots[i].gameObject.SetActive(false);
		
			dotsPool.ReturnToPool(dots[i].gameObject);
		}
		dots.Clear();
		int dotsSeparation = 40;
		
		Vector3 dotsOrigin = (Vector3.left * (maxPage / 2f) * dotsSeparation);
		dotsOrigin.y = -180f;
		
		Vector3 temp = (Vector3.right * (pageSize + pageSeparation));
		
		for(int i = 0; i < maxPage; i++ )
		{
			GameObject dotGo = dotsPool.GetFromPool();
			dotGo.SetActive(true);
			dotGo.transform.localPosition = dotsOrigin + (Vector3.right * i * dotsSeparation);
			
			PageDot pd = dotGo.GetComponent<PageDot>();
			
			pd.offset = temp * i;
			
			dots.Add(pd);
		}
	}
	
	public void OnPageDotSelected(PageDot dot)
	{
		for(int i = 0; i < dots.Count; i++)
		{
			if(dots[i] == dot)
			{
				SetPage(i);
				break;
			}
		}
	}
	
	/// <summary>
	/// Takes one copy out of inventory. When the last copy goes, the room leaves its tier queue and
	/// the list and pages are recomputed; otherwise only the visible button's count label changes.
	/// Logs an error if none is held.
	/// </summary>
	public void RemoveRoom(RoomData roomData)
	{
		if(userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku) > 0)
		{
			userInventory.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, -1, true);
			RoomButton rb = SearchButton(roomData.sku);
			if(userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku) <= 0)
			{
				if(sortedRooms != null)
				{
					PriorityQueue<RoomData> q = sortedRooms[roomData.tierReq];
					if(q != null)
					{
						q.Remove(roomData);
						filteredRooms.Remove(roomData);
						UpdateFilteredRooms();
					}
				}
			}
			else if(rb != null)
			{
				rb.SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku));
			}
		}
		else
		{
			Debug.LogError("ERROR " + roomData.sku);
		}
	}
	
	/// <summary>
	/// A room already held only gets its count bumped and its label updated; a new sku also enters
	/// its tier queue when it passes the filter, and the list is rebuilt.
	/// </summary>
	public void AddRoom(RoomData roomData)
	{
		if(userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku) > 0)
		{
			userInventory.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, 1, true);
			RoomButton rb = SearchButton(roomData.sku);
			if(rb != null)
			{
				rb.SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, roomData.sku));
			}
		}
		else
		{
			userInventory.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, 1, true);
			if(FitsFilter(roomData))
			{
				if(sortedRooms != null)
				{
					PriorityQueue<RoomData> q;
					int level = roomData.tierReq;
					if(sortedRooms.ContainsKey(level))
					{
						q = sortedRooms[level];
						q.Enqueue(-roomData.rating, roomData);
						sortedRooms[level] = q;
					}
					else
					{
						q = new PriorityQueue<RoomData>();
						q.Enqueue(-roomData.rating, roomData);
						sortedRooms.Add(level, q);
					}
					GenerateFilteredRooms();
					UpdateFilteredRooms();
				}
			}

		}
	}
	
	/// <summary>
	/// Returns the first button whose room sku matches, or null; only rooms inside the current
	/// three-page window have buttons.
	/// </summary>
	public RoomButton SearchButton(string sku)
	{
		RoomButton info = null;
		for(int i = 0; i < buttons.Count && info == null; i++)
		{
			if(buttons[i].data != null && buttons[i].data.sku == sku)
			{
				info = buttons[i];
			}
		}
		return info;
	}
	
	public List<RoomButton> GetRoomButtons()
	{
		return buttons;
	}
	
	/// <summary>
	/// ANY accepts every room; any other category accepts only rooms of that category.
	/// </summary>
	bool FitsFilter(RoomData roomData)
	{
		if(selectedCategory != RoomData.ERoomCategory.ANY)
		{
			if(roomData.category != selectedCategory)
				return false;

			switch(selectedCategory)
			{
			case RoomData.ERoomCategory.ATTACK:
				if(blablaFilter)
				{
				}
				break;
			case RoomData.ERoomCategory.DEFENSE:
				break;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Lays out the window starting one page before the current one. With 4 per page and page 2 the
	/// window is indices 4 to 15; if only 10 rooms exist, it is moved to end at maxPage * 4 = 12
	/// and start at 0. Forced lays out from the start of the list; the real page is restored at the
	/// end.
	/// </summary>
	public void UpdateButtonsPos(bool forced = false)
	{
		Vector3 pos = Vector3.zero;
		int realCurrentPage = currentPage;
		
		if(forced)
		{
			currentPage = 0;
			if(realCurrentPage == 0)
			{
				currentPage = 1;
			}
		}
		
		int beforePage = currentPage-1;
		if(beforePage < 0)
		{
			beforePage = 0;
		}
		
		int startPageIndex = itemsPerPage * beforePage;
		int endPageIndex = startPageIndex + (itemsPerPage * 3);
		int count = filteredRooms.Count;
		
		if(endPageIndex > count)
		{
			endPageIndex = itemsPerPage * maxPage;
			startPageIndex = endPageIndex - (itemsPerPage * 3);
			if(startPageIndex < 0)
			{
				startPageIndex = 0;
			}
		}
		
		for(int i = startPageIndex; i < endPageIndex; i++)
		{
			RoomData rd = null;
			if(i < count)
			{
				rd = filteredRooms[i];
			}
			
			// The button index is the offset inside the window, which stays below itemsPerPage *
			// 3, the number of pooled buttons.
			RoomButton rb = buttons[i - startPageIndex];
			
			rb.gameObject.SetActive(true);
			
			int page = (i/itemsPerPage);
			int xOffsetPage = page * (pageSize + pageSeparation);
			
			int posInPage = i - (page * itemsPerPage);
			// x is the slot within the page times the slot distance, plus the page's offset and
			// the centring margin.
			pos.x = ((posInPage/numRows) * xRoomDistance ) + xOffsetPage + xRoomInit;
			pos.y = 0f;
			
			rb.transform.localPosition = pos;
			
			if(rd != null && !rd.IsEmpty())
			{
				rb.SetRoomData(rd);
				
				if(referenceShip != null && !rd.MeetsRequierements(referenceShip))
				{
					rb.SetViewMode(RoomButton.EButtonViewMode.EDIT_DISABLED, true);
				} 
				else
				{
					rb.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, true);
				} 
				

				rb.SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, rd.sku));
				
				InstanceManager.MyUserData.inventoryData.exclamationMark.RegisterSkuWithExclamationMarkGO(rb.exclamationMark, rd.sku);

				
				// Exclamation marks are cleared only for rooms on the current page, not the
				// neighbouring pages.
				if(i >= currentPage*itemsPerPage
				   && i < (currentPage+1)*itemsPerPage)
				{
					InstanceManager.MyUserData.inventoryData.exclamationMark.RemoveItemAfterDelay(rd.sku);
				}
				
				rb.ShowUpgradeDots();
				
			}
			else
			{
				if(selectedCategory == RoomData.ERoomCategory.ATTACK)
				{
					if(emptyAttackRoom == null)
					{
						emptyAttackRoom = RoomData.CreateRoomData(RoomData.EmptyRoomSKUAttack);
					}
					
					rb.SetRoomData(emptyAttackRoom);
				}
				else
				{
					
					if(emptyDefenseRoom == null)
					{
						emptyDefenseRoom = RoomData.CreateRoomData(RoomData.EmptyRoomSKUDefense);
					}
					rb.SetRoomData(emptyDefenseRoom);
				}
				rb.SetViewMode(RoomButton.EButtonViewMode.EDIT_EMPTY, true);
				
					
				rb.HideUpgradeDots();
				InstanceManager.MyUserData.inventoryData.exclamationMark.UnRegisterSkuWithExclamationMarkGO(rb.exclamationMark);
			}

			rb.SetFlip(editShipUI.roomsFlipped);
		}
		
		// Buttons beyond the window's end are hidden.
		for(int i = endPageIndex; i < buttons.Count;i++)
		{
			buttons[i].gameObject.SetActive(false);
		}
		
		currentPage = realCurrentPage;
	}
	
	public int GetPageByInventoryIndex(int _index)
	{
		return _index/itemsPerPage;
	}
	
	public int GetPage()
	{
		return currentPage;
	}
	
	public void SetReferenceShip(ShipData _ship)
	{
		referenceShip = _ship;
	}
	
	/// <summary>
	/// Clamps to 0..maxPage-1. The spring runs even when the page is unchanged, so a short drag
	/// snaps back to the current page.
	/// </summary>
	public void SetPage(int page)
	{
		page = Mathf.Clamp(page, 0, maxPage - 1);
		
		if(currentPage != page)
		{
			currentPage = page;
			UpdateButtonsPos();
			
			editShipUI.RoomButtonShortCut_Clean();
		}
		
		SpringToPage();
	}
	
	int GetPageFromPosition()
	{
		int pgSize = pageSize + pageSeparation;
		// The panel sits at -page * pgSize, so subtracting half a page and truncating rounds to
		// the nearest page; for example, with pgSize 1115, x = -1700 gives 2257 / 1115, which
		// truncates to 2.
		int page = (int)(-(inventoryPanel.transform.localPosition.x - pgSize/2)/pgSize);
		
		page = Mathf.Clamp(page, 0, maxPage - 1);
		
		return page;
	}
	
	void PanelDragFinished()
	{
		// Momentum to the right moves to the previous page and to the left to the next; near-zero
		// momentum picks the page nearest the panel position.
		if(inventoryPanel.currentMomentum.x > 1E-3)
		{
			SetPage(currentPage - 1);
		}
		else if(inventoryPanel.currentMomentum.x < -1E-3)
		{
			SetPage(currentPage + 1);
		}
		else
		{
			SetPage(GetPageFromPosition());
		}
	}
	
	void SpringToPage()
	{
		SpringPanel.Begin(inventoryPanel.gameObject, 
		                  				Vector3.left * currentPage * (pageSize + pageSeparation), 
		                  				8);
	}
	
	public void Dump()
	{
		Debug.Log("============");
		Dictionary<string, long> roomsHeld = userInventory.GetItems(InventoryData.EItemType.ROOM);
		foreach(KeyValuePair<string, long> pair in roomsHeld)
		{
			Debug.Log(pair.Key + " " + pair.Value);
		}
		Debug.Log("============");
	}
	
	/// <summary>
	/// While rd is being added, every other non-empty button is shown as not useful unless it is
	/// disabled. Rd's own button shows its count minus the copy in use, or hides when that copy is
	/// the last one.
	/// </summary>
	public void ViewAdding(RoomData rd)
	{
		for(int i = 0, count = buttons.Count; i < count; i++)
		{
			if(buttons[i].currentViewMode != RoomButton.EButtonViewMode.EDIT_EMPTY)	
			{
				if(buttons[i].data != rd)
				{
					if(buttons[i].data == null)
					{
						buttons[i].SetRoomData(rd);
						buttons[i].SetViewMode(RoomButton.EButtonViewMode.EDIT_NOT_USEFUL);
					}
					else if(buttons[i].currentViewMode != RoomButton.EButtonViewMode.EDIT_DISABLED)
					{
						buttons[i].SetViewMode(RoomButton.EButtonViewMode.EDIT_NOT_USEFUL);
					}
				}
				else
				{
					if(userInventory.GetAmount(InventoryData.EItemType.ROOM, rd.sku) > 1)
					{
						if(buttons[i].currentViewMode != RoomButton.EButtonViewMode.EDIT_DISABLED)
						{
							buttons[i].SetViewMode(RoomButton.EButtonViewMode.EDIT_NOT_USEFUL);
						}
						buttons[i].SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, rd.sku)-1);
					}
					else
					{
						Debug.Log("RoomButton.EButtonViewMode.EDIT_INVISIBLE");
						buttons[i].SetViewMode(RoomButton.EButtonViewMode.EDIT_INVISIBLE);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Restores each non-empty button to normal or disabled by the reference ship's requirements,
	/// and refreshes rd's count label.
	/// </summary>
	public void ViewNormal(RoomData rd)
	{
		for(int i = 0, count = buttons.Count; i < count; i++)
		{
			if(buttons[i].currentViewMode != RoomButton.EButtonViewMode.EDIT_EMPTY)	
			{
				RoomButton rButton = buttons[i];
				if(rButton.data != null)
				{
					if(referenceShip != null
					   && !rButton.data.MeetsRequierements(referenceShip))
					{
						rButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_DISABLED);
					}
					else
					{
						rButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
					}

					if(rButton.data.sku == rd.sku)
					{
						rButton.SetNameQuantity((int)userInventory.GetAmount(InventoryData.EItemType.ROOM, rd.sku));
					}
				}
			}
		}
	}
	
	
	public void SetViewMode(RoomButton.EButtonViewMode mode)
	{
		for(int i = 0, count = buttons.Count; i < count; i++)
		{
			buttons[i].SetViewMode(mode);
		}
	}
	
	/// <summary>
	/// Reacts only to a toggle turning on, and saves the current page of the category being left
	/// while restoring the page of the one entered.
	/// </summary>
	public void CategoryTab()
	{
		if(!UIToggle.current.value)
			return;

		if(UIToggle.current == attackTab)
		{
			if(selectedCategory != RoomData.ERoomCategory.ATTACK)
			{
				if(selectedCategory == RoomData.ERoomCategory.DEFENSE)
				{
					defensePage = currentPage;
					currentPage = attackPage;
				}
				
				SetCategoryTab(RoomData.ERoomCategory.ATTACK);
				InstanceManager.AudioManager.PlayClip("sfx/Click_B", 1f);
			
				editShipUI.RoomButtonShortCut_Clean();
			}
		}
		else if(UIToggle.current == defenseTab)
		{
			if(selectedCategory != RoomData.ERoomCategory.DEFENSE)
			{
				if(selectedCategory == RoomData.ERoomCategory.ATTACK)
				{
					attackPage = currentPage;
					currentPage = defensePage;
				}
				
				SetCategoryTab(RoomData.ERoomCategory.DEFENSE);
				InstanceManager.AudioManager.PlayClip("sfx/Click_B", 1f);
			
				editShipUI.RoomButtonShortCut_Clean();
			}
		}
	}

	public void SendSelectedCat()
	{
		selectCategoryEvent.selectedCategory = selectedCategory;
		selectCategoryEvent.flipped =  editShipUI.roomsFlipped;
		
		EventManager.Instance.DispatchEvent(selectCategoryEvent);
	}
	
	public void OnFilterChangeEvent()
	{
		switch(UIToggle.current.name)
		{
		case "blabla":
			blablaFilter = UIToggle.current.value;
			break;
		}
		

		Transform check = UIToggle.current.transform.FindChild("check");
		if(check != null)	
		{
		check.gameObject.SetActive(UIToggle.current.value);
		}
		RefreshRooms();
	}
	
	public void SetTabsAreEnabled(bool _value)
	{
		SetAttackTabEnabled(_value);
		SetDefenseTabEnabled(_value);
	}
	
	public void SetAttackTabEnabled(bool _value)
	{
		if(attackTab != null)
		{
			BoxCollider attackCollider = attackTab.gameObject.GetComponent<BoxCollider>();
			if(attackCollider != null)
			{
				attackCollider.enabled = _value;
			}
			
			UITabBehavior attackTabBehavior = attackTab.GetComponent<UITabBehavior>();
			if(attackTabBehavior != null)
			{
				attackTabBehavior.IsEnabled = _value;
			}
		}
	}
	
	public void SetDefenseTabEnabled(bool _value)
	{
		if(defenseTab != null)
		{
			BoxCollider defenseCollider = defenseTab.gameObject.GetComponent<BoxCollider>();
			if(defenseCollider != null)
			{
				defenseCollider.enabled = _value;
			}
			
			UITabBehavior defenseTabBehavior = defenseTab.GetComponent<UITabBehavior>();
			if(defenseTabBehavior != null)
			{
				defenseTabBehavior.IsEnabled = _value;
			}
		}
	}
	
	/// <summary>
	/// Counts distinct skus with a positive amount whose definition has this category, so holding
	/// three copies of one room counts as one.
	/// </summary>
	public int GetRoomsAmountInCategory(RoomData.ERoomCategory category)
	{
		int amount = 0;
		
		Dictionary<string, long> roomsHeld = userInventory.GetItems(InventoryData.EItemType.ROOM);
		DefinitionsManager defManager = DefinitionsManager.Instance;
		DefinitionNode definition;
		foreach(KeyValuePair<string, long> pair in roomsHeld)
		{
			if(pair.Value > 0)
			{
				definition = defManager.GetDefinitionFromCategory("rooms", pair.Key);
				if(definition != null)
				{
					if(RoomData.GetCategoryFromString(definition.Get("category")) == category)
					{
						amount++;
					}
				}
			}
		}
		
		return amount;
	}
	
	/// <summary>
	/// The category is stored before RefreshRooms because FitsFilter reads it. The view then jumps
	/// to the first page holding a room within the current ship's level, announces the category and
	/// refreshes the ship's rooms.
	/// </summary>
	public void SetCategoryTab(RoomData.ERoomCategory category)
	{
		if(selectedCategory != category)
		{
			switch(category)
			{
			case RoomData.ERoomCategory.ATTACK:
				attackTab.value = true;
				defenseTab.value = false;
				break;
			case RoomData.ERoomCategory.DEFENSE:
				attackTab.value = false;
				defenseTab.value = true;
				break;
			}
			
			selectedCategory = category;
			
			RefreshRooms();
			SetPage(GetPageByShipLevel(InstanceManager.MyUserData.currentShip.level));
			// dispatch event
			SendSelectedCat();
			editShipUI.RefreshShipRooms();
		}
	}
	
	public RoomData.ERoomCategory GetCategoryTab()
	{
		return selectedCategory;
	}
}
