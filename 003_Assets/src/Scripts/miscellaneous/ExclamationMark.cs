using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tracks the skus currently marked as new, each with a category. Every change that alters the set
/// refreshes all exclamation mark views.
/// </summary>
public class ExclamationMark
{
    private Dictionary<string, string> newItems = new Dictionary<string, string>();
    private List<SkuTimeLeft> removeSkuWithDelayMap = new List<SkuTimeLeft>();

    private struct SkuTimeLeft
    {
        public string sku;
        public float timeLeft;
    }

    /// <summary>
    /// Returns the visibility of the exclamation mark in the item
    /// </summary>
    /// <param name="sku"></param>
    /// <returns></returns>
    public bool ShowNewItemExclamationMark(string sku)
    {
        // Dictionary.ContainsKey throws on a null key, so null and empty skus are reported as not
        // new instead.
        if (string.IsNullOrEmpty(sku))
            return false;

        return this.newItems.ContainsKey(sku);
    }

    /// <summary>
    /// Resets the items that had the exclamation mark as new
    /// </summary>
    public void ResetNewItemsList()
    {
        this.newItems.Clear();
        this.NotifyAllControllers();
    }

    /// <summary>
    /// Resets the items marked as new that belong to the given category
    /// </summary>
    /// <param name="category"></param>
    public void ResetNewItemsListOfCategory(string category = "default")
    {
        // Keys cannot be removed while the dictionary is being enumerated, so matches are
        // collected first and removed in a second pass.
        var toRemove = new List<string>();
        foreach (var sku in this.newItems.Keys)
        {
            if (this.newItems[sku].Equals(category))
            {
                toRemove.Add(sku);
            }
        }

        foreach (var sku in toRemove)
        {
            this.newItems.Remove(sku);
        }

        // All views are refreshed even when no sku matched the category.
        this.NotifyAllControllers();
    }

    /// <summary>
    /// Registers a new item to display exclamation mark for
    /// </summary>
    /// <param name="sku"></param>
    public void AddedNewItem(string sku, string category = "default")
    {
        // Adding a sku twice keeps its first category and does not refresh the views again.
        if (!this.newItems.ContainsKey(sku))
        {

            this.newItems.Add(sku, category);
            this.NotifyAllControllers();
        }
    }

    public void UpdateMissions()
    {
        // Only these two location views are refreshed. The new-item set is not touched.
        this.NotifyLocationControllers(ExclamationMarkController.ELocation.HANGAR_GO_TO_CITY_BUTTON);
        this.NotifyLocationControllers(ExclamationMarkController.ELocation.GO_TO_MAP_BUTTON);
    }

    /// <summary>
    /// Removes one item from the list
    /// </summary>
    /// <param name="sku"></param>
    public void RemoveItem(string sku)
    {
        // Views are refreshed only when a sku was actually removed.
        if (this.newItems.ContainsKey(sku))
        {
            this.newItems.Remove(sku);
            this.NotifyAllControllers();
        }
    }

    /// <summary>
    /// Removes an item from the list after 5 seconds, inside the LogicUpdate function.
    /// </summary>
    /// <param name="sku"></param>
    public void RemoveItemAfterDelay(string sku)
    {
        // Only skus currently marked new are scheduled. A sku that is already pending keeps its
        // running countdown rather than restarting at 5 seconds.
        if (!string.IsNullOrEmpty(sku) && this.newItems.ContainsKey(sku))
        {
            var wasAlreadyAdded = false;
            for (int i = 0; i < this.removeSkuWithDelayMap.Count; i++)
            {
                if (sku.Equals(removeSkuWithDelayMap[i].sku))
                {
                    wasAlreadyAdded = true;
                    break;
                }
            }

            if (!wasAlreadyAdded)
            {
                SkuTimeLeft timeLeft;
                timeLeft = new SkuTimeLeft();
                timeLeft.sku = sku;
                timeLeft.timeLeft = 5f;
                this.removeSkuWithDelayMap.Add(timeLeft);
            }
        }
    }

    /// <summary>
    /// Removes all the items after 5 seconds that belong to a certain category.
    /// Inside the LogicUpdate function.
    /// </summary>
    /// <param name="category"></param>
    public void RemoveItemsFromCategoryAfterDelay(string category)
    {
        // Iterating Keys directly works because RemoveItemAfterDelay never changes newItems. It
        // only appends to the pending list.
        foreach (var sku in this.newItems.Keys)
        {
            if (this.newItems[sku].Equals(category))
            {
                this.RemoveItemAfterDelay(sku);
            }
        }
    }

    /// <summary>
    /// Should be Invoked inside the MenusManager logic update loop
    /// </summary>
    public void LogicUpdate()
    {
        // Each call advances every countdown by the frame time. At 60 fps the 5-second delay
        // expires after about 300 calls.
        for (int sku_deley = 0; sku_deley < removeSkuWithDelayMap.Count; sku_deley++)
        {
            var data = removeSkuWithDelayMap[sku_deley];
            data.timeLeft -= Time.deltaTime;
            // SkuTimeLeft is a struct, so the changed copy must be written back or the countdown
            // never advances.
            removeSkuWithDelayMap[sku_deley] = data;
            if (removeSkuWithDelayMap[sku_deley].timeLeft <= 0f)
            {
                // If the sku was already cleared by a reset, RemoveItem does nothing and the entry
                // is only dropped from the pending list.
                RemoveItem(removeSkuWithDelayMap[sku_deley].sku);
                removeSkuWithDelayMap.RemoveAt(sku_deley);
                // After RemoveAt the next entry shifts into this index, so the index steps back to
                // visit it.
                sku_deley--;
            }
        }
    }

    public bool HasNewItems()
    {
        return this.newItems.Count > 0;
    }

    /// <summary>
    /// The default category matches the default used by AddedNewItem.
    /// </summary>
    public bool HasNewItemsOfCategory(string category = "default")
    {
        foreach (var sku in this.newItems.Keys)
        {
            if (this.newItems[sku].Equals(category))
            {
                return true;
            }
        }

        return false;
    }

    private void NotifyAllControllers()
    {
        ExclamationMarkController.UpdateAllExclamationsMarkViews();
    }

    private void NotifyLocationControllers(ExclamationMarkController.ELocation location)
    {
        ExclamationMarkController.UpdateLocationExclamationsMarkViews(location);
    }

    /// <summary>
    /// Register a sku with the exclamation mark prefab and sets the visibility of the exclamation mark
    /// </summary>
    /// <param name="exclamationMarkGO"></param>
    /// <param name="sku"></param>
    public void RegisterSkuWithExclamationMarkGO(GameObject exclamationMarkGO, string sku)
    {
        ExclamationMarkController controller = exclamationMarkGO.GetComponent<ExclamationMarkController>();
        // GameObjects without an ExclamationMarkController are ignored.
        if (controller != null)
        {
            controller.sku = sku;
            controller.SetIsVisible(this.ShowNewItemExclamationMark(sku));
        }
    }

    /// <summary>
    /// Unregisters a exclamation mark view, this will set visibility of notification to false and clears
    /// sku reference to avoid changes
    /// </summary>
    /// <param name="exclamationMarkGO"></param>
    public void UnRegisterSkuWithExclamationMarkGO(GameObject exclamationMarkGO)
    {
        // Setting game object to false will clear the GameObjectActivationLogic from the exclamation mark controller
        // this way when we reposition these views we don't have the risk of having the wrong visibility
        exclamationMarkGO.SetActive(false);
        ExclamationMarkController controller = exclamationMarkGO.GetComponent<ExclamationMarkController>();
        if (controller != null)
        {
            // The cleared sku keeps this view from being matched to a sku after it is reused.
            controller.sku = null;
        }
    }

    public void Dump()
    {
        foreach (var sku in this.newItems.Keys)
        {
            Debug.Log(sku + " : " + this.newItems[sku]);
        }
    }
}
