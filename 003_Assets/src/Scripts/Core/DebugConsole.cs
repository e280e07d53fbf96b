/// <summary>
/// Lazily created singleton holding debug flags and a LogPing value; its log and PvP methods do
/// nothing, and no new instance is made once isShuttingDown is set.
/// </summary>
public class DebugConsole
{
	public static bool isShuttingDown = false;
	public static bool debugEnergyFill = false;

	private static DebugConsole instance;

	public static DebugConsole Instance
	{
		get
		{
			if (instance == null && !isShuttingDown)
			{
				instance = new DebugConsole();
			}
			return instance;
		}
	}

	public long LogPing { get; set; }

	public void Log(string _message)
	{
	}

	public void UpdatePvpData(int _player, string _info)
	{
	}
}
