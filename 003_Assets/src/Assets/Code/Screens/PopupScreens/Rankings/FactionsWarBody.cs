/*
 * Base behaviour for one page of the factions-war popup. The container shows a page with a state
 * value, and SetBody records the previous and new state and passes both to the SwitchBody hook
 * that subclasses override. Faction widgets in the grid are pooled: rebuilding the grid moves the
 * old widgets into a queue for reuse, while hiding the page destroys them. A countdown label is
 * created once from a prefab, and Update refreshes it every frame from TimeOverAt minus server
 * time. The static Container lets every page call back into the popup that owns it.
 */
using UnityEngine;

public class FactionsWarBody : MonoBehaviour
{
	/// <summary>
	/// Current state of this page; Hide resets it to NONE, so subclass click handlers that test it
	/// ignore input while hidden, and the next Show reports NONE as the old state.
	/// </summary>
	protected FactionsWarBodyContainer.EBody body = FactionsWarBodyContainer.EBody.NONE;

    #region AvailableFactions
    /// <summary>
    /// Cached GameObject of factionOptionsGrid, resolved lazily by FactionOptionsGridParent.
    /// </summary>
    private GameObject  factionOptionsGridParent;
    public UIGrid       factionOptionsGrid;
    public GameObject   factionOptionWidgetPrefab;
    /// <summary>
    /// Pool of detached, inactive widgets, handed out first-in first-out by
    /// FactionOptions_GetWidget; created on first use.
    /// </summary>
    protected System.Collections.Generic.Queue<FactionWidget>       factionOptionWidgetsCache;
    /// <summary>
    /// Widgets currently parented under the grid, in the order the participants were given.
    /// </summary>
    protected System.Collections.Generic.List<FactionWidget>        factionOptionWidgetsInGrid;
    #endregion

    #region TIME
    /// <summary>
    /// Found by CreateTimer inside the timer prefab; while non-null, Update rewrites it every
    /// frame.
    /// </summary>
    protected UILabel       timeLeftLabel;
    public GameObject       timerAnchor;
    public GameObject       timerPrefab;
    private GameObject      timerBox;
    #endregion

    /// <summary>
    /// Static, so all FactionsWarBody instances share it; the container sets it in Init and clears
    /// it in its OnDestroy.
    /// </summary>
    static public FactionsWarBodyContainer Container { get; set; }

    public void SetBody(FactionsWarBodyContainer.EBody _value)
    {
        // Runs before SwitchBody so timerBox exists when a subclass calls SetTimeLeftVisible from
        // its switch logic.
        CreateTimer();

        // The old value is captured before it is overwritten so subclasses can react to the
        // transition, e.g. JoinFactionWarBody keeps its widgets when going from JOIN_WAR to
        // JOIN_WAR_NOT_ALLOWED.
        FactionsWarBodyContainer.EBody old = body;
        body = _value;
        SwitchBody(old, body);
    }

    protected virtual void SwitchBody(FactionsWarBodyContainer.EBody _oldBody, FactionsWarBodyContainer.EBody _newBody)
    {
        
    }

    void OnDestroy()
    {
        // Clearing the label stops Update from writing to it during teardown.
        timeLeftLabel = null;

        FactionOptions_Destroy();
        
        ExtendedOnDestroy();
    }

    protected virtual void ExtendedOnDestroy()
    {

    }

    /// <summary>
	/// called when showing this tab
	/// </summary>
    public void Show(FactionsWarBodyContainer.EBody _body)
    {
        // The page is activated first, then SetBody runs the subclass setup for the requested
        // state.
        NGUITools.SetActiveSelf(gameObject, true);
        SetBody(_body);
    }
    public virtual void Hide()
    {
        NGUITools.SetActiveSelf(gameObject, false);

        // Passes true down to FactionOptions_ClearWidgets, so the widgets in the grid are
        // destroyed rather than pooled, and then empties both collections.
        FactionOptions_Clear();

        body = FactionsWarBodyContainer.EBody.NONE;
    }

    public virtual bool OnBackPressed()
    {
        return false;
    }

    void Update()
    {
        if (timeLeftLabel != null)
        {
            // GetTimeLeft never goes below zero, so the label stops at a zero time once the war is
            // over.
            timeLeftLabel.SetText(MyUtils.formatTime((float)GetTimeLeft()), true);
        }
    }

    #region FACTIONS
    /// <summary>
    /// Only drops references; nothing is destroyed here.
    /// </summary>
    void FactionOptions_Destroy()
    {
        factionOptionsGridParent    = null;
        factionOptionsGrid          = null;
        factionOptionWidgetPrefab   = null;
        factionOptionWidgetsCache   = null;
        factionOptionWidgetsInGrid  = null;
    }

    protected GameObject FactionOptionsGridParent
    {
        get
        {
            // Resolved on first access and kept afterwards; stays null while no grid is assigned.
            if (factionOptionsGridParent == null && factionOptionsGrid != null)
            {
                factionOptionsGridParent = factionOptionsGrid.gameObject;
            }
            return factionOptionsGridParent;
        }
    }

    void FactionOptions_Clear()
    {
        FactionOptions_ClearWidgets(true);

        if (factionOptionWidgetsCache != null) factionOptionWidgetsCache.Clear();
        if (factionOptionWidgetsInGrid != null) factionOptionWidgetsInGrid.Clear();
    }

    protected void FactionOptions_ClearWidgets(bool _destroy = false)
    {
        if (factionOptionWidgetsInGrid != null)
        {
            // Always removes index 0, and each call shrinks the list by one while 0 < Count holds,
            // so the loop ends with an empty list.
            while (factionOptionWidgetsInGrid.Count > 0)
            {
                FactionOptions_ClearWidgetsByIndex(0, _destroy);
            }
        }
    }

    void FactionOptions_ClearWidgetsByIndex(int _index, bool _destroy = false)
    {
        if (factionOptionWidgetsInGrid != null && _index < factionOptionWidgetsInGrid.Count)
        {
            FactionWidget fw = factionOptionWidgetsInGrid[0];
            factionOptionWidgetsInGrid.RemoveAt(_index);
            // Detaching takes the widget out of the grid's layout; pooled widgets are also
            // deactivated by FactionOptions_AddWidgetToCache.
            fw.transform.parent = null;

            if (_destroy)
            {
                GameObject.Destroy(fw.gameObject);
            }
            else
            {
                FactionOptions_AddWidgetToCache(fw);
            }
        }
    }

    /// <summary>
    /// Rebuilds the grid from scratch: the current widgets go back to the pool, then one widget per
    /// participant is taken in list order. Example: with two pooled widgets and three participants,
    /// the first two reuse pooled widgets and the third is instantiated from the prefab.
    /// </summary>
    protected virtual void FactionOptions_SetParticipants(System.Collections.Generic.List<FactionsManager.War.Participant> _participants, long _maxScore)
    {
        FactionOptions_ClearWidgets();

        if (_participants != null)
        {
            int count = _participants.Count;
            for (int i = 0; i < count; ++i)
            {
                FactionWidget fw = FactionOptions_GetWidget();
                fw.name = "FactionOptionWidget_" + _participants[i].Sku;
                GameObject fwgo = fw.gameObject;
                NGUITools.SetActiveSelf(fwgo, true);
                NGUITools.SetParentToChild(FactionOptionsGridParent, fwgo);

                if (factionOptionWidgetsInGrid == null) factionOptionWidgetsInGrid = new System.Collections.Generic.List<FactionWidget>();
                factionOptionWidgetsInGrid.Add(fw);

                fw.Setup(_participants[i].Sku, _participants[i].Score, _maxScore, true, FactionOptions_OnOptionClicked);
            }

            if (factionOptionsGrid != null)
            {
                // Flags the NGUI grid to lay out its new children again.
                factionOptionsGrid.repositionNow = true;
            }
        }
    }

    /// <summary>
    /// Default ignores clicks; JoinFactionWarBody overrides it to request joining.
    /// </summary>
    protected virtual void FactionOptions_OnOptionClicked(string _sku) { }

    protected FactionWidget FactionOptions_GetWidget()
    {
        FactionWidget result = null;

        // The pool is used first; a new instance is made from the prefab only when the pool is
        // empty.
        if (factionOptionWidgetsCache != null && factionOptionWidgetsCache.Count > 0)
        {
            result = factionOptionWidgetsCache.Dequeue();
            if (result != null)
            {
                NGUITools.SetActiveSelf(result.gameObject, true);
            }
        }
        else
        {
            GameObject go = GameObject.Instantiate(factionOptionWidgetPrefab) as GameObject;
            if (go != null)
            {
                result = go.GetComponent<FactionWidget>();
            }
        }
        return result;
    }

    void FactionOptions_AddWidgetToCache(FactionWidget _value)
    {
        if (_value != null)
        {
            NGUITools.SetActiveSelf(_value.gameObject, false);
        }

        if (factionOptionWidgetsCache == null) factionOptionWidgetsCache = new System.Collections.Generic.Queue<FactionWidget>();
        // The Contains check keeps a widget from being queued twice, which would hand the same
        // widget to two grid slots.
        if (!factionOptionWidgetsCache.Contains(_value))
        {
            factionOptionWidgetsCache.Enqueue(_value);
        }
    }

    protected void FactionOptions_SetAllWidgetAreClickable(bool _value)
    {
        if (factionOptionWidgetsInGrid != null)
        {
            int count = factionOptionWidgetsInGrid.Count;
            for (int i = 0; i < count; ++i)
            {
                factionOptionWidgetsInGrid[i].IsClickable = _value;
            }
        }
    }
    #endregion

    #region TIME
    /// <summary>
    /// Set by subclasses from the war's TimeOverAt, in the same units as the server time it is
    /// compared with.
    /// </summary>
    protected double    TimeOverAt { get; set; }

    void CreateTimer()
    {
        // Runs once per page: timeLeftLabel stays set until OnDestroy, so later SetBody calls skip
        // creation.
        if (timerPrefab != null && timeLeftLabel == null)
        {
            GameObject box = NGUITools.AddChild(timerAnchor, timerPrefab);

            // Transform.Find with a plain name looks only among the box's direct children.
            Transform xLabel = box.transform.Find("TimeLeft");
            if (xLabel != null)
            {
                timeLeftLabel = xLabel.GetComponent<UILabel>();
            }
            timerBox = box;
        }
    }

    protected double GetTimeLeft()
    {
        // Example: TimeOverAt 1000 with server time 940 gives 60; with server time 1010 the result
        // of -10 is clamped to 0.
        double tl = TimeOverAt - InstanceManager.RequestNetwork.GetServerTime();
        if (tl < 0.0d) tl = 0.0d;
        return tl;
    }

    public void SetTimeLeftVisible(bool _value)
    {
        // Has no effect until CreateTimer has created the box.
        if (timerBox != null)
        {
            NGUITools.SetActiveSelf(timerBox, _value);
        }
    }
    #endregion
}
