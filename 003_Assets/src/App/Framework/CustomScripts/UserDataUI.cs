/*
 * Each Update, once Setup has been called and IsEnabled is true, empties the TUNING entries of the
 * controller's InventoryData. For each positive amount it looks up the SKU's category and
 * definition, launches a purchase notification for ship skins or ship parts, then adds back the
 * negated amount. Other categories get no notification.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserDataUI 
{
    #region Publics

    public void Destroy()
    {
        userDataController = null;
    }

    public bool IsEnabled { set; get; }

    public void Setup( UserDataController _userDataController )
    {
        userDataController = _userDataController;
    }

    public void Update()
    {
        if ( IsEnabled && userDataController != null )
        {
            //Inventory

            InventoryData inv = userDataController.InventoryData;

            if( inv != null )
            {
                InventoryData.EItemType itemType = InventoryData.EItemType.TUNING;
                Dictionary<string, long> items = inv.GetItems( itemType );

                if ( items != null )
                {
                    foreach( KeyValuePair<string, long> pair in items )
                    {
                        if ( pair.Value > 0 )
                        {
                            string theSKU = pair.Key;
                            string category = DefinitionsManager.Instance.GetCategoryForSku( theSKU );
                            DefinitionNode node = DefinitionsManager.Instance.GetDefinitionFromCategory( category, theSKU );
                            
                            switch ( category )
                            {
                                case "ship_skins": InstanceManager.FastNotificationsManager.Launch_ShipSkin_Purchased( node ); break;
                                case "ship_parts": InstanceManager.FastNotificationsManager.Launch_ShipPart_Purchased ( node ); break;
                            }
                            
                            // The amount is negated, e.g. 3 becomes -3, so the stored count for
                            // this SKU drops by the amount just announced.
                            inv.AddAmount( itemType, theSKU, -pair.Value, true );
                        }
                    }
                    // Clearing waits until the foreach has finished, because changing a Dictionary
                    // while it is being enumerated makes the enumerator throw.
                    items.Clear();
                }
            }
        }
    }

    #endregion

    #region Privates

    private UserDataController userDataController;

   static private Dictionary<string, int> vc;    

    #endregion
}
