/*
 * Holds cross-scene state in one lazily created instance: data for the Empty scene, the running
 * asynchronous level load, a world map event, the current node, a pending jump's from and to
 * nodes, and the next battle's enemy. FlowManager writes NodeSku and reads it to choose which
 * scene to load. FlowManager also clears loadingLevel once loading ends, so a null value there
 * means no load is running.
 */
using UnityEngine;

public class Session
{
	private static Session instance;

	public static Session Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new Session();
			}
			return instance;
		}
	}

	public FlowManager.EEmptySceneData EmptySceneData;
	public AsyncOperation loadingLevel;
	public WorldMapEvent jumpEvent;

	private string nodeSkuFromJump;
	private string nodeSkuToJump;
	private string shipSku;
	private string aiSku;
	private bool isLoser;

	public string NodeSku
	{
		get; set;
	}

	public string NodeSkuFromJump
	{
		get { return nodeSkuFromJump; }
	}

	public string NodeSkuToJump
	{
		get { return nodeSkuToJump; }
	}

	public void SetupJump(string _nodeFromSku, string _nodeToSku)
	{
		nodeSkuFromJump = _nodeFromSku;
		nodeSkuToJump = _nodeToSku;
	}

	public void ResetJump()
	{
		nodeSkuFromJump = null;
		nodeSkuToJump = null;
	}

	public string ShipSku
	{
		get { return shipSku; }
	}

	public string AiSku
	{
		get { return aiSku; }
	}

	public bool IsLoser
	{
		get { return isLoser; }
	}

	public void SetupBattleEnemy(string _shipSku, string _aiSku, bool _isLoser)
	{
		shipSku = _shipSku;
		aiSku = _aiSku;
		isLoser = _isLoser;
	}
}
