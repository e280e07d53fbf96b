/*
 * Records which newly acquired ship parts and skins should carry a "new" exclamation mark, filing
 * each sku under a category on one shared ExclamationMark: one of five part names, or "skin". A
 * part's category comes from its definition's 1-based partType, and the part-removal path uses the
 * same array with a 0-based tab index. IsDefault checks a sku against the current ship's default
 * loadout.
 */
using UnityEngine;

public class TuningManager
{
	public const string PART_FRONT = "front";
	
	public const string PART_ENGINE = "engine";
	
	public const string PART_LATERAL = "lateral";
	
	public const string PART_CABIN = "cabin";
	
	public const string PART_BACK = "back";
	
	private const string EXCLAMATION_CATEGORY_SKIN = "skin";
	
	public ExclamationMark exclamationMark;
	
	public ShipView shipView;
	
	/// <summary>
	/// Index order is the part order: 0 front, 1 engine, 2 lateral, 3 cabin, 4 back. Both partType
	/// - 1 and the tab index in RemoveItemFromPart index into this array.
	/// </summary>
	private readonly string[] CustomizationPartsNames = new string[]
	{
		"front",
		"engine",
		"lateral",
		"cabin",
		"back"
	};
	
	public TuningManager()
	{
		this.exclamationMark = new ExclamationMark();
	}
	
	public void AddPartExclamation(string sku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", sku);
		this.AddPartExclamation(def);
	}
	
	public void AddPartExclamation(DefinitionNode def)
	{
		// An unknown sku gives a null definition, and then no mark is added.
		if (def != null)
		{
			// partType is 1-based in the definitions. For example, partType 3 gives index 2, which
			// is "lateral".
			int num = def.GetAsInt("partType", 0) - 1;
			string text = def.Get("sku");
			this.exclamationMark.AddedNewItem(text, this.CustomizationPartsNames[num]);
		}
	}
	
	public void AddSkinExclamation(string sku)
	{
		this.exclamationMark.AddedNewItem(sku, "skin");
	}
	
	public void RemoveItem(string sku)
	{
		this.exclamationMark.RemoveItemAfterDelay(sku);
	}
	
	public void RemoveItemFromPart(int tabIndex)
	{
		this.exclamationMark.RemoveItemsFromCategoryAfterDelay(this.CustomizationPartsNames[tabIndex]);
	}
	
	public void RegisterSku(GameObject mark, string sku)
	{
		this.exclamationMark.RegisterSkuWithExclamationMarkGO(mark, sku);
	}
	
	public void UnregisterSku(GameObject mark)
	{
		this.exclamationMark.UnRegisterSkuWithExclamationMarkGO(mark);
	}
	
	public void Destroy()
	{
		this.exclamationMark = null;
	}
	
	public bool IsDefault(string sku)
	{
		// Finds the shipDefaults entry whose shipName matches the current ship's shipName.
		DefinitionNode definitionByVariable = DefinitionsManager.Instance.GetDefinitionByVariable("shipDefaults", "shipName", InstanceManager.MyUserData.currentShip.shipDefinition.Get("shipName"));
		if (definitionByVariable != null)
		{
			// Checks defaultPart1 through defaultPart5, then defaultSkin; any match returns true.
			// If the ship has no defaults entry, the result is false.
			for (int i = 1; i <= 5; i++)
			{
				if (definitionByVariable.Get("defaultPart" + i) == sku)
				{
					return true;
				}
			}
			if (definitionByVariable.Get("defaultSkin") == sku)
			{
				return true;
			}
		}
		return false;
	}
}
