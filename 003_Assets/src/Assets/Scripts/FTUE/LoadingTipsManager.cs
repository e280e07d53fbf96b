using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each sku lives in only one collection at a time: locked ones wait in skuRequirementMap, unlocked
/// ones sit in skusToShow until drawn, then move to skusAlreadyShowed.
/// </summary>
public class LoadingTipsManager
{

    private bool init = false;
    private Dictionary<string,string> skuTidMap = new Dictionary<string, string>();
    private Dictionary<string,string> skuRequirementMap = new Dictionary<string, string>();
    private List<string> skusToShow = new List<string>();
    private List<string> skusAlreadyShowed = new List<string>();



    // Initialize Definitions dictionary
    public void Init()
    {
        Dictionary<string, DefinitionNode> loadingTipsDefs = DefinitionsManager.Instance.GetDefinitions("loadingTips");
        foreach (string tipSku in loadingTipsDefs.Keys)
        {
            skuTidMap[tipSku] = loadingTipsDefs[tipSku].Get("tidName");
            string requirement = loadingTipsDefs[tipSku].Get("requirement");
            if(!string.IsNullOrEmpty(requirement))
            {
                skuRequirementMap[tipSku] = requirement;
            }
            else    //tips that do not have a requirement are automatically added to list of tips that can be shown
            {
                skusToShow.Add(tipSku);
            }
        }
        init = true;
    }

    public string GetTip()
    {
        //init if needed, we might include Loadingtips definitions window on loading resources
        if(!init)
        {
            Init();
        }

        UnlockNewTips();


        //if the list to show is already empty, refilled it with already showed tips
        if(skusToShow.Count == 0)
        {
            if(skusAlreadyShowed.Count > 0)
            {
                // Starts a new round with every shown tip, so no tip repeats until all unlocked
                // tips have been shown once.
                skusToShow = new List<string>(skusAlreadyShowed);
                skusAlreadyShowed.Clear();
            }
            else   //fail safe, we got not tips at all.  Display empty string. 
            {
                return string.Empty;
            }
        }

        //get a random sku from the list.  NOTE: Random.Range overload(int min, int max) returns int with max EXCLUDED
        string sku = skusToShow[UnityEngine.Random.Range(0, skusToShow.Count)];

        // Moving the drawn sku out of the pool is what stops repeats within a round.
        skusToShow.Remove(sku);
        skusAlreadyShowed.Add(sku);

        // Every sku read in Init has an entry here, so this lookup finds it.
        return skuTidMap[sku];
    }

    private void UnlockNewTips()
    {
        List<string> skusToShowNow = new List<string>();

        //search for skus that meet the requirements to show
        foreach(string sku in skuRequirementMap.Keys)
        {
            if(VerifyUnlock(skuRequirementMap[sku]))
            {
                skusToShowNow.Add(sku);
            }
        }

        //show all the unlocked tips
        for (int i = 0; i < skusToShowNow.Count; ++i)
        {
            string skuToShow = skusToShowNow[i];
            // Removal happens here rather than in the scan above, because changing the dictionary
            // while enumerating its Keys throws. Once removed, a tip is never checked or added
            // again.
            skuRequirementMap.Remove(skuToShow);
            skusToShow.Add(skuToShow);
        }
    }


    private bool VerifyUnlock(string requirement)
    {
        //tips that does not define a requirement can be shown anytime 
        if (String.IsNullOrEmpty(requirement))
        {
            return true;
        }

        // Without user data the tip stays locked and is checked again on the next GetTip.
        if (InstanceManager.MyUserData != null)
        {
            return InstanceManager.MyUserData.MeetsRequirement(requirement);
        }
        else
        {
            return false;
        }
    }
}
