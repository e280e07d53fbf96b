/*
 * Counts how many units of each sku are held, mapping each sku to a long amount. AddAmount
 * enforces two modes fixed at construction. A set allows at most one unit per sku, and unless
 * negatives are allowed a sku is dropped once its count reaches zero or below. LoadData and ToJSON
 * read and write the counts as a flat JSON object from sku to amount.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class ItemManager
{
	private Dictionary<string, long> items;
	private bool isSet;	// all items presents count as one
	
	public ItemManager(bool _isSet, bool _canBeNegative=false)
	{
		items = new Dictionary<string, long>();
		
		isSet = _isSet;
		CanBeNegative = _canBeNegative;
	}

	private bool CanBeNegative { get; set; }
	
	public void Clear()
	{
		items.Clear();
	}
	
	public void LoadData(JSONNode _data, bool chekPack = false)
	{
		if(_data != null)
		{
			JSONClass rooms = _data.AsObject;
            
            if(rooms != null) {
                foreach(System.Collections.Generic.KeyValuePair<string, JSONNode> kvp in rooms.m_Dict) {
                    string sku = kvp.Key;                
                    long amount = kvp.Value.AsLong;

                    // Loading goes through AddAmount, so loaded amounts add to current ones and
                    // follow the set and negative rules.
                    AddAmount(sku, amount);
                    
                    // If it's a pack, open it
                    
                    if(chekPack){
                        CheckIfItsPackAndOpenIt(sku, amount);
                    }

                }
            }
		}
	}

	// Checks if the room is a pack and opens it if positive
	private void CheckIfItsPackAndOpenIt(string _sku, long amount)
	{
		DefinitionNode itemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _sku);
		
		if(itemDef != null && itemDef.Get("type") == "roomPack")
		{
			// The pack is opened once per loaded unit, so an amount of 3 calls OpenPack three
			// times.
			for (long i = 0; i < amount; i++){
				InstanceManager.FlowManager.OpenPack(_sku, false);					
			}
			
		}		
	}	
	
	public JSONNode ToJSON()
	{
		JSONNode ret = null;

		ret = new JSONClass();
      
		foreach(KeyValuePair<string, long> item in items)
		{
			ret[item.Key] = item.Value.ToString();
		}

		return ret;
	}
	
	public long GetAmount(string _sku)
	{
		long ret = 0;
		
		if(items.ContainsKey(_sku))
		{
			ret = items[_sku];
		}
		
		return ret;
	}
	
	public bool HasItem(string _sku) 
	{
		return items.ContainsKey(_sku);
	}

	public void AddAmount(string _sku, long _off)
	{
		if(isSet)
		{
			long amount = GetAmount(_sku);
			// Only the resulting total is checked, so a negative _off always passes here. Holding
			// 1 and adding 1 gives 2, which is refused with an error.
			if(amount + _off > 1)
			{
				Debug.LogError("This item manager has been configured as a set, only one unit per sku is allowed");
				return;
			}
		}

		if(!items.ContainsKey(_sku))
		{						
			if(_off > 0 || CanBeNegative)
			{
				items.Add(_sku, _off);
			}
		}
		else
		{	
            long value = items[_sku];
            
            value += _off;							
            
            // Holding 2 and adding -3 gives -1, so the sku is removed and the warning reports -3
            // required with 2 available. Reaching exactly 0 removes the sku without a message.
            if(value <= 0 && !CanBeNegative)
            {
                items.Remove(_sku);
                if(value < 0)
                {
					Debug.LogError("[WARNING] Amount of item '"+_sku+"' required: "+_off+" but only available: "+(value - _off));
                }
            }
            else
            {
                items[_sku] = value;
            } 
        }
	}
	
	public void SetAmount(string _sku, long _amount)
	{
		// This writes directly, skipping the set limit and the removal of zero or negative counts.
		items[_sku] = _amount;
		
	}

	public long GetTotalAmount() 
	{
		long ret = 0;
		
		foreach(KeyValuePair<string, long> pair in items)
		{
			ret += pair.Value;
		}
		
		return ret;
	}
	
	public Dictionary<string, long> GetAllItems()
	{
		// A copy is returned, so callers can change it without touching the stored counts.
		Dictionary<string, long> itemsToReturn = new Dictionary<string, long>();

        foreach(KeyValuePair<string, long> pair in items)
		{
            itemsToReturn.Add(pair.Key, pair.Value);
		}

		return itemsToReturn;
	}
}
