/*
 * Drives a profiler scene that measures how much memory resource prefabs use. Update runs a
 * half-second scheduler that lazily fetches the prefab list from InstanceManager.SSProfiler. It
 * also steps a footprint run, which loads each prefab, measures the used heap difference around
 * garbage collections and sends a report at the end, and it refreshes the heap label while a
 * prefab is on view. Clicking an item in the collection panel queues a prefab name; after a
 * countdown that prefab is loaded, placed by type and measured against a heap reading taken just
 * before loading. A footprint run, a pending load and a shown prefab exclude each other through
 * button and panel enable states.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProfilerSceneManager : MonoBehaviour
{
    /// <summary>
    /// Selects which root is shown: None hides both roots, and the other two values show either the
    /// footprint view or the prompt to generate the resources list.
    /// </summary>
    enum EViewType
    {
        None,
        Footprint,
        GenerateResourcesList
    }

    /// <summary>
    /// Used heap size captured just before a clicked prefab loads; the label shows the current heap
    /// minus this value.
    /// </summary>
    private uint refHeapSize = 0;
    /// <summary>
    /// Countdown in seconds, drained by frame time. The footprint step waits 10 between prefabs and
    /// a click waits 60 before loading. Both paths call OnSystemGC, which resets the scheduler, so
    /// the countdown is decremented every frame while they are active.
    /// </summary>
    private float timeToWaitBeforeLoading = 0f;
    /// <summary>
    /// Non-null while a clicked prefab waits to load; it blocks new clicks and the footprint and
    /// free-memory buttons, and it hides the prefabs panel.
    /// </summary>
    private string prefabNameToLoad = null;
    /// <summary>
    /// Seconds until the next periodic tick in Update; zero forces a tick on the next frame.
    /// </summary>
    private float schedulerTimer = 0f;

    public UILabel usedHeapSizeLabel;
    public UIButton freeMemoryBtn;
    public UIButton footprintBtn;
    public UIButton unloadPrefabBtn;

    private EViewType viewType = EViewType.None;

    /// <summary>
    /// Index of the prefab being measured, or -1 when no footprint run is active.
    /// </summary>
    private int footprintIndex = -1;
    /// <summary>
    /// Full prefab list fetched once; it stays null until SSProfiler is available, which makes
    /// Update retry PrepareFootprint on every tick.
    /// </summary>
    private List<SSProfiler.Prefab> footprintPrefabs = null;
    public GameObject generateResourcesFileRoot;
    
    public GameObject footprintViewRoot;
    public GameObject prefabsPanel;
    public GameObject panelItemPrefab;
    public GameObject panelGrid;
    public UIPanel panelScrollView;
    
    private GameObject prefabGO;
    public UILabel prefabNameLabel;
    /// <summary>
    /// Makes the HUD layer apply once per loaded prefab, on the first scheduler tick after it
    /// appears.
    /// </summary>
    private bool prefabGOLayerChanged = false;

    /// The following is used for Collection
    private SSProfiler.PrefabTypeFilter collectionFilter;
    /// <summary>
    /// Prefabs currently listed in the panel; clicks look up the item's name here, so this list
    /// must match the built items.
    /// </summary>
    private List<SSProfiler.Prefab> collectionPrefabs = null;
    /// <summary>
    /// Scroll view clip offset captured on the first build and restored on each rebuild to scroll
    /// back to the start.
    /// </summary>
    private Vector2 panelOriginalClipOffset;
    public GameObject filterGO;
    public UIGrid filtersGrid;
    /// <summary>
    /// One toggle per prefab type except None, followed by a Not used toggle and a Missing toggle;
    /// PrepareFiltersGrid builds them once.
    /// </summary>
    private List<UIToggle> filtersToggles;
    /// <summary>
    /// Set by filter changes and consumed once per frame in Update, so several changes within one
    /// frame cause a single rebuild.
    /// </summary>
    private bool collectionPanelIsDirty = false;

    private void Start()
    {
        InstanceManager.SSProfiler.NotifyProfilerSceneLoaded();

        // Hides both roots before the first tick picks a view based on whether the resources file
        // exists.
        SetView(EViewType.None);

        Log("Stats at beginning:");
        Log("Used heap size: " + BytesToString(GetUsedHeapSize()));
        Log("Used heap mono: " + BytesToString(Profiler.GetMonoUsedSize()));
        
        // Sums the runtime memory of the textures behind this scene's own sprites to log the UI's
        // cost.
        UISprite[] sprites = gameObject.GetComponentsInChildren<UISprite>();
        if (sprites != null)
        {
            int size = 0;
            for (int i = 0, max = sprites.Length; i < max; i++)
            {
                size += Profiler.GetRuntimeMemorySize(sprites[i].mainTexture);
            }
            Log("Panel " + BytesToString((uint)size));
        }

        // Forces the first Update to tick immediately, which fetches the prefab list and builds
        // the panel.
        ResetScheduler();
        UpdateUnloadPrefabBtn();
        ResetUsedHeapSize();
    }

    private void OnDestroy()
    {
        // Guards against the profiler instance already being gone when this scene is torn down.
        if (InstanceManager.SSProfiler != null)
        {
            InstanceManager.SSProfiler.NotifyProfilerSceneDestroyed();
        }
    }

    private void Update()
    {
        // Periodic work runs every 0.5 seconds; the prefab load and panel rebuild further down run
        // every frame.
        schedulerTimer -= Time.deltaTime;
        if (schedulerTimer <= 0f)
        {
            schedulerTimer = 0.5f;
            
            // Retried on every tick while the list is null, and the panel is marked dirty on each
            // attempt.
            if (footprintPrefabs == null)
            {
                PrepareFootprint();
                OnChangeCollectionFilter();
            }

            UpdateFootprint();
            
            if (prefabGO != null)
            {
                UpdateUsedHeapSize();

                // The layer change happens on the tick after instantiation, not in the same frame.
                if (prefabGOLayerChanged == false)
                {
                    NGUITools.SetLayer(prefabGO, LayerMask.NameToLayer("HUD"), true);
                    prefabGOLayerChanged = true;
                }
            }
        }
        
        if (prefabNameToLoad != null)
        {
            UpdateLoadPrefab();
        }
        
        if (collectionPanelIsDirty == true)
        {
            collectionPanelIsDirty = false;
            UpdateCollectionPanel();
        }
    }

    private void Log(string _value)
    {
        SSProfiler.Log(_value);
    }

    private uint GetUsedHeapSize()
    {
        uint free = Profiler.usedHeapSize;
        return free;
    }

    /// <summary>
    /// Scales by 1024 with two-decimal rounding into B, KB or MB: 500 gives "500B", 2048 gives
    /// "2KB" and 3145728 gives "3MB". The MB test compares the already-rounded value, so about
    /// 1.004 MB (1052770 bytes) prints as "1028.1KB".
    /// </summary>
    private string BytesToString(uint _bytes)
    {
        string text = null;

        double mb = (float)_bytes / 1024.0f;
        if (mb > 1)
        {
            double gb = mb / 1024.0f;
            gb = Math.Round(gb, 2);
            if (gb > 1)
            {
                text = gb + "MB";
            }
            else
            {
                mb = Math.Round(mb, 2);
                text = mb + "KB";
            }
        }
        else
        {
            text = Math.Round((double)_bytes, 2) + "B";
        }

        return text;
    }

    private int GetGameObjectBytes(GameObject _value)
    {
        int ret = 0;

        ret += MemoryOf<UITexture>(_value);

        return ret;
    }

    /// <summary>
    /// Sums Profiler runtime memory over every loaded object of type T, including assets outside
    /// any scene; the GameObject argument plays no part in the result.
    /// </summary>
    private int MemoryOf<T>(GameObject _parent) where T : UnityEngine.Object
    {
        T[] objects = Resources.FindObjectsOfTypeAll<T>();
        
        int size = 0;
        for (int i = 0, max = objects.Length; i < max; i++)
        {
            size += Profiler.GetRuntimeMemorySize(objects[i]);
        }

        return size;
    }

    /// <summary>
    /// Collects managed garbage, unloads unused assets and releases inactive NGUI draw calls.
    /// </summary>
    public void OnSystemGC()
    {
        GC.Collect();
        Resources.UnloadUnusedAssets();
        UIDrawCall.ReleaseInactive();
        // Because this resets the scheduler, any call made during a tick makes the next frame tick
        // too; a running footprint or pending load therefore ticks every frame.
        ResetScheduler();
    }

    private SSProfiler GetSSProfiler()
    {
        return InstanceManager.SSProfiler;
    }

    private void ResetScheduler()
    {
        schedulerTimer = 0f;
    }

    private void ResetUsedHeapSize()
    {
        if (usedHeapSizeLabel != null)
        {
            usedHeapSizeLabel.SetText("0.0MB");
        }
    }

    private void UpdateUsedHeapSize()
    {
        if (usedHeapSizeLabel != null)
        {
            // Subtracts as int so a heap below the reference gives a negative number, which is
            // clamped to zero; for example, 40MB now against a 42MB reference shows "0B".
            int usedHeapSize = (int)GetUsedHeapSize() - (int)refHeapSize;
            if (usedHeapSize < 0)
            {
                usedHeapSize = 0;
            }
            usedHeapSizeLabel.SetText(BytesToString((uint)usedHeapSize));
        }
    }

    private void UpdateFreeMemoryBtn()
    {
        if (freeMemoryBtn != null)
        {
            // Freeing memory stays disabled while a footprint runs or a clicked prefab is pending.
            freeMemoryBtn.isEnabled = IsFootprintRunning() == false && prefabNameToLoad == null;
        }
    }

    private void UpdateFootprintBtn()
    {
        if (footprintBtn != null)
        {
            footprintBtn.isEnabled = IsFootprintRunning() == false && prefabNameToLoad == null;
        }
    }

    private void UpdateUnloadPrefabBtn()
    {
        if (unloadPrefabBtn != null)
        {
            unloadPrefabBtn.isEnabled = prefabGO != null;
        }
    }
    
    private void UpdateView()
    {
        UpdateUnloadPrefabBtn();
        UpdateFootprintBtn();

        UpdatePrefabsPanelView();
        UpdateFreeMemoryBtn();
    }

    /// <summary>
    /// Hides the current view's root first, then shows the new one; None hides both roots whatever
    /// the old view was.
    /// </summary>
    private void SetView(EViewType _value)
    {
        switch (viewType)
        {
            case EViewType.Footprint:
                {
                    HideFootprintView();
                    break;
                }
            case EViewType.GenerateResourcesList:
                {
                    HideGenerateResourcesFileView();
                    break;
                }
        }

        viewType = _value;

        switch (viewType)
        {
            case EViewType.None:
                {
                    HideFootprintView();
                    HideGenerateResourcesFileView();
                    break;
                }
            case EViewType.Footprint:
                {
                    ShowFootprintView();
                    break;
                }
            case EViewType.GenerateResourcesList:
                {
                    ShowGenerateResourcesFileView();
                    break;
                }
        }
    }

    private void PrepareFootprint()
    {
        if (footprintPrefabs == null)
        {
            SSProfiler ssprofiler = GetSSProfiler();

            if (ssprofiler != null)
            {
                // The list is fetched with no filter; the chosen view then depends on whether the
                // resources file already exists.
                footprintPrefabs = ssprofiler.GetResourcesPrefabs(null);

                if (ssprofiler.IsResourcesFileGenerated == true)
                {
                    SetView(EViewType.Footprint);
                }
                else
                {
                    SetView(EViewType.GenerateResourcesList);
                }
            }
        }
    }

    /// <summary>
    /// Setting the index to 0 marks the run as active, which disables both buttons and hides the
    /// prefabs panel.
    /// </summary>
    private void TakeFootprint()
    {
        PrepareFootprint();
        footprintIndex = 0;
        
        UpdateFreeMemoryBtn();
        UpdateFootprintBtn();

        UpdatePrefabsPanelView();
    }

    /// <summary>
    /// Each call is one step: collect garbage, count down, then measure the current prefab as the
    /// heap after instantiating and collecting minus the heap before loading. For example, 120MB
    /// before and 123MB after stores 3MB, and a smaller after-reading stores 0 instead of wrapping.
    /// </summary>
    private void UpdateFootprint()
    {
        if (IsFootprintRunning() == true)
        {
            SSProfiler.Prefab prefab = footprintPrefabs[footprintIndex];
            OnSystemGC();

            timeToWaitBeforeLoading -= Time.deltaTime;
            if (timeToWaitBeforeLoading <= 0f)
            {
                if (prefab.IsCalculateSizeEnabled() == true)
                {
                    uint mem1 = GetUsedHeapSize();

                    UnityEngine.Object prefabLoaded = Resources.Load(prefab.FullPrefabName);
                    if (prefabLoaded == null)
                    {
                        Log("No prefab for " + prefab.FullPrefabName);
                    }
                    else
                    {
                        GameObject gameObject = Instantiate(prefabLoaded) as GameObject;
                        OnSystemGC();

                        uint mem2 = GetUsedHeapSize();
                        uint memDiff = mem2 > mem1 ? mem2 - mem1 : 0;
                        prefab.bytes = (uint)memDiff;

                        prefabLoaded = null;
                        // Destroy is deferred to the end of the frame, so the instance's memory is
                        // reclaimed by a later collection rather than this one.
                        Destroy(gameObject);
                        gameObject = null;
                        OnSystemGC();
                    }
                }

                // The next prefab waits 10 seconds of frame time before it is measured.
                timeToWaitBeforeLoading = 10f;

                // Calculate next index
                ++footprintIndex;
                // Past the last prefab the run ends: the buttons and panel come back, every result
                // is logged and the report is sent.
                if (footprintIndex >= footprintPrefabs.Count)
                {
                    footprintIndex = -1;

                    UpdateFreeMemoryBtn();
                    UpdateFootprintBtn();

                    UpdatePrefabsPanelView();
                    
                    int index = 0;
                    int size = footprintPrefabs.Count;
                    Log("FOOTPRINT: ");
                    while (index < size)
                    {
                        Log(footprintPrefabs[index].name + " = " + BytesToString(footprintPrefabs[index].bytes));
                        ++index;
                    }

                    SendFootprint();
                }
                else
                {
                    prefab = footprintPrefabs[footprintIndex];
                    // A prefab excluded from size calculation gets a zero wait, so the next step
                    // passes over it at once.
                    if (prefab.IsCalculateSizeEnabled() == false)
                    {
                        timeToWaitBeforeLoading = 0f;
                    }
                }
            }
        }
    }
    
    private bool IsFootprintRunning()
    {
        return footprintIndex > -1;
    }

    /// <summary>
    /// Ignored while a run is already in progress.
    /// </summary>
    public void OnFootprint()
    {
        if (IsFootprintRunning() == false)
        {
            TakeFootprint();
        }
    }

    private void SendFootprint()
    {
        SSProfiler ssprofiler = GetSSProfiler();
        if (ssprofiler != null)
        {
            ssprofiler.SendReport();
        }
    }

    private void ShowGenerateResourcesFileView()
    {
        if (generateResourcesFileRoot != null)
        {
            NGUITools.SetActiveSelf(generateResourcesFileRoot, true);
        }
    }

    private void HideGenerateResourcesFileView()
    {
        if (generateResourcesFileRoot != null)
        {
            NGUITools.SetActiveSelf(generateResourcesFileRoot, false);
        }
    }

    public void OnGenerateResourcesFile()
    {
        // Builds the resources file through SSProfiler and switches to the footprint view;
        // footprintPrefabs keeps the list that was fetched before this build.
        InstanceManager.SSProfiler.Build();
        SetView(EViewType.Footprint);
    }

    private void ShowFootprintView()
    {
        if (footprintViewRoot != null)
        {
            NGUITools.SetActiveSelf(footprintViewRoot, true);
        }
    }

    private void HideFootprintView()
    {
        if (footprintViewRoot != null)
        {
            NGUITools.SetActiveSelf(footprintViewRoot, false);
        }
    }

    /// <summary>
    /// Rebuilds the item row from scratch. On the first call it also creates the filter set to
    /// Room, selects that toggle and marks the panel dirty, so the panel is built a second time on
    /// the next frame; later calls scroll back to the start.
    /// </summary>
    private void UpdateCollectionPanel()
    {
        if (prefabsPanel != null)
        {
            NGUITools.SetActiveSelf(prefabsPanel, true);
            
            if (filtersToggles == null)
            {
                PrepareFiltersGrid();
            }

            if (panelGrid != null)
            {
                if (collectionFilter == null)
                {
                    panelOriginalClipOffset = panelScrollView.clipOffset;
                    collectionFilter = new SSProfiler.PrefabTypeFilter();
                    SSProfiler.EPrefabType type = SSProfiler.EPrefabType.Room;
                    collectionFilter.SetType(type, true);
                    // Room maps to toggle slot Room minus one because None has no toggle.
                    SelectToggle(EPrefabTypeToToggleIndex(type));
                    OnChangeCollectionFilter();
                }
                else
                {
                    panelScrollView.clipOffset = panelOriginalClipOffset;
                    Vector3 pos = panelScrollView.transform.localPosition;
                    pos.x = 0;
                    panelScrollView.transform.localPosition = pos;
                }

                ClearCollectionPanel();

                // The filter is rebuilt from whichever toggle is on, so the Room default lasts
                // only until another toggle is chosen.
                UpdateCollectionFilters();
                int index = GetSelectedToggleIndex();
                // With N prefab types counting None, toggle slots 0 to N-2 are types, N-1 is Not
                // used and N is Missing; for example, with 6 types, slot 5 lists unused prefabs
                // and slot 6 lists missing ones.
                if (index == SSProfiler.GetPrefabTypesCount())
                {
                    collectionPrefabs = GetSSProfiler().GetResourcesMissingPrefabs();
                }
                else if (index == SSProfiler.GetPrefabTypesCount() - 1)
                {
                    collectionPrefabs = GetSSProfiler().GetResourcesNotUsedPrefabs();
                }
                else
                {
                    collectionPrefabs = GetSSProfiler().GetResourcesPrefabs(collectionFilter);
                }

                // Items are placed by hand 150 units apart along x.
                for (int i = 0, max = collectionPrefabs.Count; i < max; ++i)
                {
                    GameObject item = NGUITools.AddChild(panelGrid, panelItemPrefab);
                    NGUITools.SetActiveSelf(item, true);
                    
                    ItemInGroup itemInGroup = item.GetComponent<ItemInGroup>();
                    if (itemInGroup != null)
                    {
                        itemInGroup.SetOnItemClicked(OnPrefabClicked);
                    }
                    
                    string s = collectionPrefabs[i].name;
                    UILabel label = item.transform.GetComponentInChildren<UILabel>();
                    if (label != null)
                    {
                        label.text = s;
                    }
                    // OnPrefabClicked finds the prefab again by this name, so duplicate names
                    // resolve to the first match.
                    item.name = s;

                    Vector3 pos = Vector3.zero;
                    pos.x = i * 150;
                    item.transform.localPosition = pos;
                }
            }
        }
        
        if (prefabNameLabel != null)
        {
            NGUITools.SetActiveSelf(prefabNameLabel.gameObject, false);
        }
    }

    /// <summary>
    /// Builds toggles from the filterGO template in the slot order that GetSelectedToggleIndex
    /// relies on: each type other than None, then Not used, then Missing. Each object name gets a
    /// numeric suffix.
    /// </summary>
    private void PrepareFiltersGrid()
    {
        if (filtersGrid != null && filterGO != null && filtersToggles == null)
        {
            filtersToggles = new List<UIToggle>();

            GameObject parent = filtersGrid.gameObject;
            int index = 0;
            int size = SSProfiler.GetPrefabTypesCount();
            SSProfiler.EPrefabType type;
            GameObject item;
            UILabel[] labels;
            UIToggle toggle;

            for (index = 0; index < size; ++index)
            {
                type = (SSProfiler.EPrefabType)index;
                if (type != SSProfiler.EPrefabType.None)
                {
                    item = NGUITools.AddChild(parent, filterGO);
                    NGUITools.SetActiveSelf(item, true);
                    item.name += index;

                    labels = item.GetComponentsInChildren<UILabel>(true);
                    if (labels != null && labels.Length > 0)
                    {
                        labels[0].text = type.ToString();
                    }

                    toggle = item.GetComponent<UIToggle>();
                    if (toggle != null)
                    {
                        filtersToggles.Add(toggle);
                    }
                }
            }

            // After the loop, index equals N, so the two extra toggles get suffixes N and N+1.
            int lastIndex = index++;
            item = NGUITools.AddChild(parent, filterGO);
            NGUITools.SetActiveSelf(item, true);
            item.name += lastIndex;
            labels = item.GetComponentsInChildren<UILabel>(true);
            if (labels != null && labels.Length > 0)
            {
                labels[0].text = "Not used";
            }
            toggle = item.GetComponent<UIToggle>();
            if (toggle != null)
            {
                filtersToggles.Add(toggle);
            }

            lastIndex = index++;
            item = NGUITools.AddChild(parent, filterGO);
            NGUITools.SetActiveSelf(item, true);
            item.name += lastIndex;
            labels = item.GetComponentsInChildren<UILabel>(true);
            if (labels != null && labels.Length > 0)
            {
                labels[0].text = "Missing";
            }
            toggle = item.GetComponent<UIToggle>();
            if (toggle != null)
            {
                filtersToggles.Add(toggle);
            }

            // Asks the grid to lay out the new toggles on its next update.
            filtersGrid.repositionNow = true;
            NGUITools.SetActiveSelf(parent, true);
        }
    }

    /// <summary>
    /// Maps an enum value to its toggle slot by subtracting one for the absent None toggle, so
    /// value 3 gives slot 2. Values of zero or below, or of N or above, give -1, as does calling
    /// this before the grid is built.
    /// </summary>
    private int EPrefabTypeToToggleIndex(SSProfiler.EPrefabType _type)
    {
        int index = -1;
        if (filtersToggles != null)
        {
            index = (int)_type;
            if (index > 0 && index < SSProfiler.GetPrefabTypesCount())
            {
                index = index - 1;
            }
            else
            {
                index = -1;
            }
        }
        return index;
    }

    private void SelectToggle(int _index)
    {
        if (filtersToggles != null && _index >= 0 && _index < filtersToggles.Count)
        {
            // Sets startsActive as well as value, so the choice also holds as the toggle's initial
            // state.
            filtersToggles[_index].startsActive = true;
            filtersToggles[_index].value = true;
            NGUITools.SetActiveSelf(filtersToggles[_index].gameObject, true);
        }
    }

    /// <summary>
    /// Returns the first toggle that is on, or -1 when none is.
    /// </summary>
    private int GetSelectedToggleIndex()
    {
        int index = -1;

        if (filtersToggles != null)
        {
            for (int i = 0, max = filtersToggles.Count; i < max && index == -1; ++i)
            {
                if (filtersToggles[i].value == true)
                {
                    index = i;
                }
            }
        }

        return index;
    }

    /// <summary>
    /// Clears every type, then enables only the type for the selected toggle; selecting Not used or
    /// Missing, or nothing at all, leaves every type off.
    /// </summary>
    private void UpdateCollectionFilters()
    {
        if (filtersToggles != null && collectionFilter != null)
        {
            collectionFilter.SetAllTypes(false);
            
            int max = filtersToggles.Count;
            int index = -1;
            for (int i = 0; i < max && index == -1; ++i)
            {
                if (filtersToggles[i].value == true)
                {
                    index = i;
                }
            }

            if (index > -1 && index < SSProfiler.GetPrefabTypesCount() - 1)
            {
                SSProfiler.EPrefabType type = (SSProfiler.EPrefabType)index + 1;
                collectionFilter.SetType(type, true);
            }
        }
    }

    public void OnChangeCollectionFilter()
    {
        // Only marks the panel dirty; the rebuild happens in the next Update.
        collectionPanelIsDirty = true;
    }

    private void ClearCollectionPanel()
    {
        if (panelGrid != null)
        {
            Transform panelTransform = panelGrid.transform;
            // Each child is detached before being destroyed because Destroy is deferred; without
            // that, childCount would not drop and the loop would not end.
            while (panelTransform.childCount > 0)
            {
                Transform itemTransform = panelTransform.GetChild(0);
                itemTransform.parent = null;
                Destroy(itemTransform.gameObject);
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first prefab with exactly this name, or null when the list is
    /// missing or has no match.
    /// </summary>
    private SSProfiler.Prefab GetCollectionPrefabByName(string _prefabName)
    {
        SSProfiler.Prefab prefab = null;

        if (collectionPrefabs != null)
        {
            int index = 0;
            int size = collectionPrefabs.Count;
            while (index < size && prefab == null)
            {
                if (collectionPrefabs[index].name == _prefabName)
                {
                    prefab = collectionPrefabs[index];
                }

                ++index;
            }
        }

        return prefab;
    }

    /// <summary>
    /// Hides the panel and queues the clicked item's name; UpdateLoadPrefab loads it after a 60
    /// second countdown.
    /// </summary>
    private void OnPrefabClicked(GameObject _value)
    {
        if (_value != null
            && prefabGO == null // Prevent loading another prefab while there is on view
            && prefabNameToLoad == null // Prevent loading another prefab while it is being loaded
            )
        {
            NGUITools.SetActiveSelf(prefabsPanel, false);
            prefabNameToLoad = _value.name;
            Log(prefabNameToLoad + " clicked " + GetUsedHeapSize());
            timeToWaitBeforeLoading = 60f;

            UpdateView();
        }
    }

    /// <summary>
    /// Runs every frame while a name is queued, collecting garbage each time. When the countdown
    /// ends it takes the reference heap size after one more collection, then loads, instantiates
    /// and places the prefab. The queued name is cleared whether or not the load worked, which
    /// re-enables the controls through UpdateView.
    /// </summary>
    private void UpdateLoadPrefab()
    {
        // Make sure there is no other prefab
        OnSystemGC();

        timeToWaitBeforeLoading -= Time.deltaTime;
        if (timeToWaitBeforeLoading <= 0f)
        {
            timeToWaitBeforeLoading = 0f;

            SSProfiler.Prefab prefab = GetCollectionPrefabByName(prefabNameToLoad);
            if (prefab != null)
            {
                OnSystemGC();
                // Read after collecting and before Resources.Load, so the label shows the growth
                // caused by the prefab and its assets.
                refHeapSize = GetUsedHeapSize();

                string prefabName = prefab.FullPrefabName;
                UnityEngine.Object prefabObject = Resources.Load(prefabName);
                if (prefabObject == null)
                {
                    Log("Error loading prefab " + prefabName);
                }
                else
                {
                    prefabGO = Instantiate(prefabObject) as GameObject;
                    // A loaded asset that is not a GameObject still goes through Instantiate, but
                    // the cast yields null and only the error is logged.
                    if (prefabGO == null)
                    {
                        Log("Error: prefab " + prefabName + " is not a GameObject");
                    }
                    else
                    {
                        Transform prefabTransform = prefabGO.transform;
                        prefabTransform.localPosition = Vector3.zero;
                        // Placement per type: rooms whose category is attack drop 0.6 units; ships
                        // turn 90 degrees and shrink to a tenth; sectors and Potato maps move
                        // under the panel's parent at 0.3 and 0.25 scale; scenes shrink to a
                        // hundredth. Any other type stays at the origin.
                        switch (prefab.type)
                        {
                            case SSProfiler.EPrefabType.Room:
                                if (prefab.def != null)
                                {
                                    float offset = prefab.def.Get("category") == "attack" ? -0.6f : 0.0f;
                                    prefabTransform.localPosition = new Vector3(0, offset, 0);
                                }
                                break;
                            case SSProfiler.EPrefabType.Ship:
                                prefabTransform.localRotation = Quaternion.Euler(0, 90, 0);
                                prefabTransform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                                prefabTransform.localPosition = new Vector3(0, -0.6f, 0);
                            break;
                            case SSProfiler.EPrefabType.Sector:
                                prefabTransform.parent = prefabsPanel.transform.parent;
                                float mapScale = 0.3f;
                                prefabTransform.localScale = new Vector3(mapScale, mapScale, mapScale);
                                prefabTransform.localPosition = new Vector3(-280, 0, 0);
                                break;
                            case SSProfiler.EPrefabType.Potato:
                                prefabTransform.parent = prefabsPanel.transform.parent;
                                float potatoMapScale = 0.25f;
                                prefabTransform.localScale = new Vector3(potatoMapScale, potatoMapScale, potatoMapScale);
                                prefabTransform.localPosition = new Vector3(-20, -215f, 0);
                                break;
                            case SSProfiler.EPrefabType.Scenes:
                                float sceneScale = 0.01f;
                                prefabTransform.localScale = new Vector3(sceneScale, sceneScale, sceneScale);
                                prefabTransform.localPosition = new Vector3(0, -0.4f, 0);
                                break;
                        }

                        if (prefabNameLabel != null)
                        {
                            NGUITools.SetActiveSelf(prefabNameLabel.gameObject, true);
                            prefabNameLabel.text = prefab.name;
                        }

                        // Reset so that the next scheduler tick moves the new instance onto the
                        // HUD layer.
                        prefabGOLayerChanged = false;
                    }
                }
            }

            prefabNameToLoad = null;

            UpdateView();
        }
    }

    /// <summary>
    /// Destroys the shown prefab, collects garbage, and restores the buttons, panel and heap label;
    /// does nothing when no prefab is shown.
    /// </summary>
    private void UnloadPrefabGameObject()
    {
        if (prefabGO != null)
        {
            Destroy(prefabGO);
            prefabGO = null;
            OnSystemGC();

            if (prefabNameLabel != null)
            {
                NGUITools.SetActiveSelf(prefabNameLabel.gameObject, false);
            }

            UpdateFootprintBtn();
            UpdateUnloadPrefabBtn();
            UpdatePrefabsPanelView();
            ResetUsedHeapSize();
        }
    }

    public void UpdatePrefabsPanelView()
    {
        if (prefabsPanel != null)
        {
            // The panel is visible only when no footprint runs, no load is pending and no prefab
            // is shown.
            NGUITools.SetActiveSelf(prefabsPanel, IsFootprintRunning() == false && prefabNameToLoad == null && prefabGO == null);
        }
    }

    public void OnUnloadPrefab()
    {
        UnloadPrefabGameObject();
    }
}
