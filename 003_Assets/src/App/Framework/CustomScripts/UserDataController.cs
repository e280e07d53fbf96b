/// <summary>
/// Keeps a separate InventoryData that collects the inventory gains of the current UserData that
/// are flagged for the UI. Assigning UserData moves the AddItem handler from the old inventory's
/// onAmountAdded event to the new one. AddItem creates InventoryData on first use.
/// </summary>
public class UserDataController 
{
    #region Publics

    public UserData UserData
    { 
        get
        {
            return this.userData;
        }
        set
        { 
            // The handler is unhooked before the field is replaced, so the dropped inventory no
            // longer calls AddItem.
            if ( this.userData != null ) 
            {
                // release old UserData
                userData.inventoryData.onAmountAdded -= new InventoryData.OnAmountAdded( AddItem );
            }

            this.userData = value; 

            if ( this.userData != null ) 
            { 
                // new UserData
                userData.inventoryData.onAmountAdded += new InventoryData.OnAmountAdded( AddItem );
            }
        } 
    }
    
    public InventoryData InventoryData { private set; get; }

    public void Destroy()
    {
        // Going through the setter, not the field, unhooks AddItem from the current inventory.
        UserData = null;
        InventoryData = null;
    }

    #endregion

    #region Privates

    private UserData userData;

    private void AddItem( InventoryData.EItemType _type, string _sku, long _off, bool _notifyUI )
    {
        if ( _notifyUI )
        {
            if ( this.InventoryData == null ) 
            { 
                this.InventoryData = new InventoryData(false); 
            }
            
            this.InventoryData.AddAmount( _type, _sku, _off, true );
        }
    }

    #endregion
}
