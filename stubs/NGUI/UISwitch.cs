// Stand-in for the on/off switch of the game's NGUI build: a toggle that says whether it still waits for its start.
public class UISwitch : UIToggle
{
    public bool IsActive()
    {
        return !mStarted;
    }
}
