using System.Collections.Generic;

public class DebugConsole
{
	private const int MAX_LINES = 200;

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

	private List<string> lines = new List<string>();
	private Dictionary<int, string> pvpData = new Dictionary<int, string>();

	public long LogPing { get; set; }

	public void Log(string _message)
	{
		lines.Add(_message);
		if (lines.Count > MAX_LINES)
		{
			lines.RemoveAt(0);
		}
	}

	public void UpdatePvpData(int _player, string _info)
	{
		pvpData[_player] = _info;
	}
}
