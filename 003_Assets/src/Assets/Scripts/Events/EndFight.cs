/// <summary>
/// End-of-fight event with winner id, reason code and both PvP players' info.
/// </summary>
public class EndFight : CustomEvent
{
	public long winner;
	public int reason;
	public SceneManager.PvPPlayerInfo pvpUserInfo;
	public SceneManager.PvPPlayerInfo pvpRivalInfo;

	public EndFight()
	{
		type = EventManager.EventName.EndFight;
	}
}
