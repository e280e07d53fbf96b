/*
 * Builds a shop definition from a DefinitionNode's string fields, and checks, through the shared
 * static table of all shop definitions, whether any item sold in any shop has a useAction equal to
 * a given sku. allDefs must be filled before that check runs.
 */
using System.Collections.Generic;
public class ShopDef
{
    public string sku;
    public int order;
    public string layouts;
    public string iconName;
    public string tidName;
    public List<string> items = new List<string>();
    public ShopDef (DefinitionNode defNode)
    {
        sku = defNode.Get ("sku");
        order = defNode.GetAsInt ("order", 0);
        layouts = defNode.Get ("layouts");
        iconName = defNode.Get ("iconName");
        tidName = defNode.Get ("tidName");
        // Items are split on commas without trimming, so "a, b" gives "a" and " b".
        string[] itemsS = defNode.Get ("items").Split (',');
        for (int i=0; i < itemsS.Length; i++) {
            items.Add (itemsS [i]);
        }
    }
    public static Dictionary<string, ShopDef> allDefs = null;
    public static bool IsPresentInAnyUseAction (string roomOrShipSku)
    {
        Dictionary<string, DefinitionNode> allDictionaries = DefinitionsManager.Instance.GetDefinitions ("items");
        foreach (string key in allDefs.Keys) {
            foreach (string itemSku in allDefs[key].items) {
                // Item skus with no entry in the "items" definitions are skipped.
                if (allDictionaries.ContainsKey (itemSku)) {
                    DefinitionNode itemNode = allDictionaries [itemSku];
                    // Matching is exact and case-sensitive; items without a useAction never match.
                    if (itemNode.Get ("useAction") != null && itemNode.Get ("useAction").Equals (roomOrShipSku)) {
                        return true;
                    }
                }
            }
        }
        return false;
    }
}
