/// <summary>
/// Holds the owner id, hit points and master-or-slave mode for game models; ResetValues sets slave
/// mode, owner -1 and zero HP.
/// </summary>
public class BaseModel
{
    public long owner = 0;
    public int currentHP = 0;
    public ModelMode workingMode = ModelMode.SLAVE;
    public BaseModel()
    {
    }
    public virtual void ResetValues()
    {
        workingMode = ModelMode.SLAVE;
        owner = -1;
        currentHP = 0;
    }
    public enum ModelMode
    {
        MASTER,
        SLAVE,
        SERVER = MASTER
    };
}
