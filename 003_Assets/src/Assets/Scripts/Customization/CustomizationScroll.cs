/*
 * Shows a horizontally paged strip of item boxes for a definitions list. It keeps one page dot per
 * page and snaps to a page after drags, arrow clicks or dot clicks. At most three pages of boxes
 * exist at once, and RelocateItemBoxes slides that window to span the page before, the current
 * page and the page after, refilling each box from the definitions. SetupScroll must run before
 * SetItemsDefinitionsList, which builds the boxes, page count and dots. SetBoxSelected then jumps
 * to a sku's page and selects its box, and box clicks report the chosen sku to CustomizationUI as
 * a skin or a part.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomizationScroll : MonoBehaviour
{
	public CustomizationUI customizationUI;
	public GameObject itemsContainer;
	public GameObject dotPrefab;
	public GameObject dotsRoot;

	/// <summary>
	/// Gap in UI units between pages; one page step is panelWidth plus this.
	/// </summary>
	private int pageSeparation = 140;
	/// <summary>
	/// Holds the number of pages, not the last index. It is recomputed for each list and is never
	/// below 1.
	/// </summary>
	private int maxPage = 10;
	
	private PoolGameObjects dotsPool;
	private List<PageDot> dots = new List<PageDot>();
	private UIPanel panel;
	private float panelWidth;
	private UIScrollView scrollPanel;
	
	/// <summary>
	/// Boxes for a window of pages: box k shows definition k plus itemsPerPage times the window's
	/// first page.
	/// </summary>
	private CustomizationItemBox[] itemBoxes;
	private int itemsPerPage;
	private int totalPages;
	private int itemsCountToDraw;
	
	/// <summary>
	/// -1 means no page is shown yet, so the next SetPage always relocates.
	/// </summary>
	private int currentPage;
	private float XInit;
	/// <summary>
	/// Horizontal step between neighbouring boxes on one page: gap plus box width.
	/// </summary>
	private float itemBoxesOffsetX;
	[HideInInspector]
	public GameObject selectedBox;
	
	private List<DefinitionNode> definitionsList;
	
	
	private void Awake() { //Precalculate panel size on awake
		UIRoot ui = NGUITools.FindInParents<UIRoot>(this.gameObject);
		int h = ui.activeHeight;
		float aspect = Screen.width * 1.0f / Screen.height;
		int w = (int)(h * aspect);
		this.panel = GetComponent<UIPanel>();
		Vector4 region = this.panel.baseClipRegion;
		// Clip width is 90% of the screen width in UI units. With activeHeight 768 on a 1920x1080
		// screen, w = (int)(768 × 1.777…) = 1365, so panelWidth = 1228.5. Every page step and box
		// spacing below derives from this.
		this.panelWidth = w * 0.9f;
		region.z = this.panelWidth;
		this.panel.baseClipRegion = region;
	}

	public void SetupScroll() {
		currentPage = -1;
		
		scrollPanel = GetComponent<UIScrollView>();
		scrollPanel.onDragFinished = PanelDragFinished;
		this.scrollPanel.transform.localPosition = Vector3.zero;
		this.scrollPanel.panel.clipOffset = new Vector2(0.0f, 188.05f);
		this.dotPrefab.SetActive(false);
		// The pool builds dots through CreateDotObject. dotPrefab is disabled first so copies
		// start hidden until RefreshDots activates them.
		this.dotsPool = gameObject.AddComponent<PoolGameObjects>();
		this.dotsPool.SetCreateCallback(CreateDotObject);
	}

	private void OnDestroy() {
		if(dotsPool != null) {
			if(dots != null) {
				int length = dots.Count;
				for(int i=0;i<length;i++) {
					dotsPool.ReturnToPool(dots[i].gameObject);
				}
			}
			dotsPool = null;
		}
		if(scrollPanel!=null) {
			scrollPanel.onDragFinished = null;
		}
		
		
		DestroyBoxes();
		
		if(definitionsList!=null) {
			definitionsList.Clear();
			definitionsList = null;
		}
	}

	public void SetItemsDefinitionsList(List<DefinitionNode> list) {
		this.definitionsList = list;
		this.currentPage = -1;
		
		// DestroyBoxes must run before LoadItemBoxes. It loops up to itemsCountToDraw, which
		// LoadItemBoxes overwrites for the new list.
		DestroyBoxes();
		
		LoadItemBoxes();
		
		// The page count needs the itemsPerPage set by LoadItemBoxes. 13 definitions at 5 per page
		// give 3 pages, and an empty list still gets one page.
		maxPage = Mathf.CeilToInt( definitionsList.Count * 1.0f / itemsPerPage  );
		if(maxPage == 0) { maxPage = 1; }
		this.RefreshDots();
		selectedBox = null;
	}

	private void PanelDragFinished(){
		// Momentum decides the direction. A rightward fling (positive x) goes back a page, a
		// leftward one goes forward, and a near-still release snaps to the nearest page.
		if(scrollPanel.currentMomentum.x > 0.001){
			SetPage(currentPage-1);
		}
		else if (scrollPanel.currentMomentum.x < -0.001){
			SetPage(currentPage+1);
		}else{
			int page = GetPageFromPosition();
			SetPage(page);
		}
		// Undoes OnStartDrag, but turns scene touch on unconditionally rather than by
		// allowDragShip.
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);
	}

	private int GetPageFromPosition() {
		float pSize = panelWidth+pageSeparation;
		// Rounds the scrolled distance to the nearest page. With a page step of 1000 and x =
		// -1400, -(-1400 - 500)/1000 = 1.9 truncates to 1, while x = -1600 gives 2.1, page 2. The
		// clamp bounds results before page 0 or past the last page.
		int maxPages = (int)(-((transform.localPosition.x-(pSize/2.0f))/pSize));
		maxPages = Mathf.Clamp(maxPages, 0, maxPage-1);
		return maxPages;
	}

	private void AddEventsToItemBox(GameObject go) {
		UIEventTrigger trigger = go.AddComponent<UIEventTrigger>();
		UIEventListener.Get (go).onClick += OnSelectBox;
		// EventDelegate looks up OnStartDrag and OnStopDrag by name, so those methods must keep
		// their names and stay public.
		trigger.onHoverOver.Add(new EventDelegate(this, "OnStartDrag"));
		trigger.onHoverOut.Add(new EventDelegate(this, "OnStopDrag"));
	}
	
	private void RemoveEventFromItemBox(GameObject go) {
		UIEventListener.Get(go).onClick -= OnSelectBox;

		UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
		// Removes the first delegate in each list, relying on the trigger holding only the one
		// added in AddEventsToItemBox.
		trigger.onHoverOver.RemoveAt(0);
		trigger.onHoverOut.RemoveAt(0);
		GameObject.DestroyImmediate(trigger);
	}

	private void LoadItemBoxes()
	{		
		GameObject boxRes = Resources.Load<GameObject>("Prefabs/UI/Customization/CustomizationItemBox");
		GameObject item;
		// This first box is the width sample and is kept as itemBoxes[0] rather than thrown away.
		item = NGUITools.AddChild(itemsContainer, boxRes);
		item.transform.SetParent(null);
		UIWidget widget = item.GetComponent<UIWidget>();
		float itemWidth = widget.width;
		item.transform.SetParent(itemsContainer.transform);
		
		int containerWidth = (int)(panelWidth-20);
		// Counts whole boxes that fit in the container: 1208 wide with 200-wide boxes gives 6 per
		// page.
		itemsPerPage = Mathf.FloorToInt(containerWidth / itemWidth);
		itemsCountToDraw = itemsPerPage * 3;
		
		if(definitionsList.Count < itemsCountToDraw) {
			// With fewer definitions than three pages, only whole pages of boxes are made, at
			// least one page. For example, 7 definitions at 5 per page give 10 boxes, and 0
			// definitions give 5.
			itemsCountToDraw = Mathf.CeilToInt(Mathf.Max(1, definitionsList.Count)*1.0f/itemsPerPage)*itemsPerPage;
		}
		
		itemBoxes = new CustomizationItemBox[itemsCountToDraw];
		itemBoxes[0] = item.GetComponent<CustomizationItemBox>();
		AddEventsToItemBox(item);
		
		for(int i=1; i < itemsCountToDraw; i++)
		{
			item = (NGUITools.AddChild(itemsContainer, boxRes));
			AddEventsToItemBox(item);
			itemBoxes[i] = item.GetComponent<CustomizationItemBox>();
		}
		
		
		// Boxes on the first page: a full page, or all definitions if they fill less than a page.
		int itL = itemsPerPage;
		if(itemsPerPage > definitionsList.Count) { 
			itL = definitionsList.Count;
		}
		
		float totalCase = containerWidth - itemWidth * itL;
		// A full page spreads the leftover width into gaps between boxes only: 1208 - 6×200 = 8
		// over 5 gaps, floored to 1.
		float space = Mathf.FloorToInt(totalCase / (itL-1));
		
		// A partly filled page also adds a gap at each end and starts one gap in. With 3 boxes,
		// space = (1208 - 600)/4 = 152 and XInit = -599 + 100 + 152 = -347, so the boxes sit at
		// -347, 5 and 357.
		if(itemsPerPage > itL) {
			space = Mathf.FloorToInt(totalCase / (itL+1));
			XInit = - (containerWidth-10) * 0.5f + itemWidth * 0.5f + space;
		}else {
			XInit = - (containerWidth-10) * 0.5f + itemWidth * 0.5f;
		}
		itemBoxesOffsetX = space + itemWidth;
		
		boxRes = null;
	}
	
	public void DestroyBoxes() { //Clean all item boxes
		if(itemBoxes!=null) {
			GameObject go;
			for (int i=0; i < itemsCountToDraw; i++) {
				go = this.itemBoxes[i].gameObject;
				RemoveEventFromItemBox(go);
				this.itemBoxes[i].iconId = -1;
				GameObject.Destroy(this.itemBoxes[i].gameObject);
				this.itemBoxes[i] = null;
			}
			itemBoxes = null;
		}
	}
	
	private void OnSelectBox(GameObject box)
	{	
	 	// Clicking the box that is already selected does nothing, so its skin or part is not
	 	// applied twice.
	 	if (box != selectedBox)
		{
			if(this.selectedBox != null) {
				CustomizationItemBox lastBox = this.selectedBox.GetComponent<CustomizationItemBox>();
				lastBox.SetSelected(false);
			}
			
			this.selectedBox = box;
			CustomizationItemBox selectedBox = this.selectedBox.GetComponent<CustomizationItemBox>();
			selectedBox.SetSelected(true);
			
			// The sku goes to a skin or a part depending on which CustomizationUI page is open.
			// For parts, the slot is the pieces page's current tab.
			if (customizationUI.currentCustomizationPage == CustomizationUI.ECustomizationPage.Skins) {
				customizationUI.SetSkin (selectedBox.GetSku ());
			}else if(customizationUI.currentCustomizationPage == CustomizationUI.ECustomizationPage.Pieces) {
				customizationUI.SetPart(selectedBox.GetSku(), customizationUI.piecesPage.TabIndex);
			}
			
			// The buy button shows only for an item that is unlocked but not yet owned.
			customizationUI.SetBuyButton(!selectedBox.IsOwned() && selectedBox.IsUnlocked(), selectedBox.Definition);
		}
	}

	/// <summary>
	/// Clears the loading indicator on the selected box only; the other boxes are cleared by
	/// StopLoadAllBoxes.
	/// </summary>
	public void ElementLoaded() {
		if(this.selectedBox != null){
			CustomizationItemBox itemBox = this.selectedBox.GetComponent<CustomizationItemBox>();
			if(itemBox != null) {
				itemBox.ShowLoading(false);
				itemBox.elementLoaded = true;
			}
		}
	}

	public void SetCollisionEnabled(bool value) {
		int length = this.itemBoxes.Length;
		for(int i=0;i<length;i++){
			if(this.itemBoxes[i] != null && this.itemBoxes[i].boxCollider != null)  {
				this.itemBoxes[i].boxCollider.enabled = value;
			}
		}
	}

	public void StopLoadAllBoxes()
	{
		int length = this.itemBoxes.Length;
		for(int i=0;i<length;i++)
		{
			if(this.itemBoxes[i] != null) {
				this.itemBoxes[i].ShowLoading(false);
			}
		}
	}
	
	public void RelocateItemBoxes(bool forced=false)//Reload sprites and update items positions
	{
		if(itemBoxes==null || (itemBoxes != null && itemBoxes.Length==0)){ return; }
		
		Vector3 iPos = Vector3.zero;

		// forced temporarily sets a page that makes the window start at page 0; a current value of
		// 0 or 1 both give firstPage 0. The real page is restored at the end.
		int cPage = currentPage;
		if(forced) {
			currentPage = 0;
			if(cPage==0) { currentPage = 1; }
		}

		int firstPage = this.currentPage-1;
		if(firstPage<0) {
			firstPage = 0;
		}
		// The window starts one page before the current page. At 5 per page on page 3, box 0 shows
		// definition 10 and the window runs to definition 24.
		int pageInitId = this.itemsPerPage*firstPage;
		int pageEndId = pageInitId + this.itemsPerPage * 3;
		
		// Caps the window to the boxes that exist. This only shortens it when fewer than three
		// pages of boxes were made; for example, 10 boxes cover definitions 0 to 9.
		if(pageEndId > itemsCountToDraw) {
			pageEndId = pageInitId+itemsCountToDraw;
		}
		int i = pageInitId;
		for(; i<pageEndId; i++)
		{
			CustomizationItemBox item = itemBoxes[i-pageInitId];
			item.gameObject.SetActive(true);
			//Get page
			int page = (int)(i / itemsPerPage);
			int numPage = (int)(page*(panelWidth+pageSeparation));
			int posID = i - page*itemsPerPage;
			// x is the slot on its page times the box step, plus the page's offset, plus XInit.
			// With 5 per page and a page step of 1000, definition 12 is page 2, slot 2, so x = 2 ×
			// step + 2000 + XInit.
			iPos.x = posID * itemBoxesOffsetX + numPage + XInit;
			iPos.y = 0;

			item.transform.localPosition = iPos;

			if(i < definitionsList.Count) {
				item.SetInfo( definitionsList[i] );
			}else {
				item.gameObject.SetActive(false);
			}
		}
		for(;i<itemBoxes.Length; i++) {
			itemBoxes[i].gameObject.SetActive(false);
		}
		
		currentPage = cPage;

	}

	public void SetPage(int page)
	{
		// Clamps to 0..maxPage-1. Boxes are relocated only on a real page change, but the spring
		// always runs, so a drag ending mid-page snaps back.
		page= Mathf.Clamp( page, 0, maxPage-1);

		if(this.currentPage != page) {
			this.currentPage = page;
			RelocateItemBoxes();
		}

		SpringToPage();
	}

	private void SpringToPage()
	{
		// Scrolls so page n sits at x = -n × (panelWidth + pageSeparation) with spring strength 8;
		// GetPageFromPosition reverses this mapping.
		SpringPanel.Begin(this.gameObject, Vector3.left * (currentPage* (panelWidth + pageSeparation) ), 8);
	}
	
	private void RefreshDots()
	{
		//Disable and refresh pool
		int length = dots.Count;
		// All previous dots go back to the pool before maxPage new ones are taken.
		for(int i=0;i<length;i++) {
			dots[i].gameObject.SetActive(false);
			this.dotsPool.ReturnToPool(dots[i].gameObject);
		}
		
		dots.Clear();
		
		int dSeparation = 40;
		// Dots are placed 40 apart starting at -maxPage × 20, so 3 pages put them at -60, -20 and
		// 20.
		Vector3 initPos = Vector3.left * maxPage * 0.5f * dSeparation;
		Vector3 posOffset = Vector3.right * (panelWidth+pageSeparation);

		for(int i=0;i<maxPage;i++)
		{
			GameObject go = dotsPool.GetFromPool() as GameObject;
			go.SetActive(true);
			go.transform.localPosition = initPos + Vector3.right * i * dSeparation;
			PageDot dot = go.GetComponent<PageDot>();
			// Each dot stores its page's offset: page i times the page step, as a positive x.
			dot.offset = (posOffset*i);
			dots.Add(dot);
		}
	}
	
	public void OnPageDotClicked(PageDot dot)
	{
		int length = dots.Count;
		for(int i=0;i<length;i++)
		{
			if(dots[i] == dot) {
				SetPage(i);
				break;
			}
		}
	}

	public void SetBoxSelected(string sku) {
		int length = definitionsList.Count;
		DefinitionNode node;
		// A sku that is not in the list falls back to definition 0.
		int nId = 0;
		for(int i=0;i<length;i++)
		{
			node = definitionsList[i];
			if(node.Get("sku") == sku) { nId = i; break; }
		}

		length = this.itemBoxes.Length;
		for(int i=0;i<length;i++) {
			this.itemBoxes[i].SetSelected(false, false);
			this.itemBoxes[i].SetFlipped(false);
		}
		this.selectedBox = null;
		// An empty list has no box to select, so only page 0 is shown and the buy button is
		// hidden.
		if(definitionsList.Count == 0) {
			SetPage(0);
			customizationUI.SetBuyButton(false, null);
			return;
		}

		// inPageId indexes the box window, which RelocateItemBoxes starts one page before the
		// target. At 5 per page, definition 12 is on page 2 and the window starts at definition 5,
		// so box 7 holds it. Definitions on page 0 use their own index.
		int page = Mathf.FloorToInt(nId / (itemsPerPage));
		int inPageId = nId - itemsPerPage*Mathf.Max(page-1, 0);

		// SetPage runs first so the boxes already show the target window when the box is selected.
		// Selecting also applies the sku through OnSelectBox.
		SetPage(page);
		OnSelectBox(this.itemBoxes[inPageId].gameObject);
	}
		
	public GameObject CreateDotObject() {
		GameObject go = NGUITools.AddChild(dotsRoot, dotPrefab);
		return go;
	}

	public void OnStartDrag() {
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(false);
	}

	public void OnStopDrag() {
		// Hover out restores scene touch to what CustomizationUI allows.
		UISceneController.Instance.SetSceneTouchControllerIsEnabled(customizationUI.allowDragShip);
	}

	public void OnLeftClick() {
		// Arrow clicks are ignored during a drag. SetPage clamps, so clicking past either end only
		// springs back.
		if(!this.scrollPanel.isDragging) {
			SetPage(currentPage-1);
		}
	}

	public void OnRightClick() {
		if(!this.scrollPanel.isDragging) {
			SetPage(currentPage+1);
		}
	}
}
