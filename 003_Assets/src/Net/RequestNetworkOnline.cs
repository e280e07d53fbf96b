/*
 * Sends the game's actions to an HTTP server as JSON POST bodies, and its asset request as a GET,
 * through Unity's WWW, one request at a time in the order they were made. The server address comes
 * from a comma-separated PlayerPrefs list, and SetNextServer moves to the next address and
 * remembers it. Each answer goes to Dispatch with an error flag; an answer that cannot be parsed
 * is replaced by a new object holding errorDesc.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UnityEngine;

public class RequestNetworkOnline : RequestNetwork
{
	// Setting: PlayerPrefs "serverUrl" (one or more addresses, comma separated); runs and tests point it at this machine.
	public const string KEY_SERVER_URL = "serverUrl";
	public const string DEFAULT_SERVER_URL = "http://localhost:7780";

	private List<string> servers;
	private int serverIndex;
	private bool connectionFailed;
	// The actions reach the server one after the other, in the order the game sent them.
	private int postsSent, postsDone;

	private void Awake()
	{
		// Empty entries are dropped; with none left the default address is used.
		servers = new List<string>(PlayerPrefs.GetString(KEY_SERVER_URL, DEFAULT_SERVER_URL).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
		if (servers.Count == 0) servers.Add(DEFAULT_SERVER_URL);
		// The saved index is clamped to the list, e.g. 5 with two servers becomes 1.
		serverIndex = Mathf.Clamp(PlayerPrefs.GetInt(KEY_SERVER_URL + "Index", 0), 0, servers.Count - 1);
		serverUrl = servers[serverIndex].TrimEnd('/');
	}

	public override bool IsOnline()
	{
		return true;
	}

	public override bool HasConnection()
	{
		return !connectionFailed;
	}

	public string GetServerName()
	{
		return serverUrl;
	}

	public void SetNextServer()
	{
		// Wraps around: with two servers, index 1 goes back to 0.
		serverIndex = (serverIndex + 1) % servers.Count;
		PlayerPrefs.SetInt(KEY_SERVER_URL + "Index", serverIndex);
		serverUrl = servers[serverIndex].TrimEnd('/');
	}

	public override void UpdateAssets(Action<string, string, string> _onDone)
	{
		StartCoroutine(Get("assets", _onDone));
	}

	private IEnumerator Get(string _cmd, Action<string, string, string> _onDone)
	{
		// Each request takes a turn number and waits until all earlier ones have finished;
		// postsDone grows after failed requests as well, so one failure does not stall the queue.
		int turn = postsSent++;
		while (postsDone < turn) yield return null;
		WWW www = new WWW(serverUrl + "/" + _cmd);
		yield return www;
		postsDone++;
		connectionFailed = !string.IsNullOrEmpty(www.error);
		_onDone(www.text, _cmd, connectionFailed ? www.error : "200");
	}

	protected override void Send(string _action, JSONClass _data, OnActionResponse _onDone = null)
	{
		StartCoroutine(Post(_action, _data, _onDone));
	}

	private IEnumerator Post(string _action, JSONClass _data, OnActionResponse _onDone)
	{
		int turn = postsSent++;
		while (postsDone < turn) yield return null;
		_data.Add("uid", uid ?? "");
		_data.Add("token", token ?? "");
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		WWW www = new WWW(serverUrl + "/" + _action.TrimStart('/'), Encoding.UTF8.GetBytes(_data.ToString()), headers);
		yield return www;
		postsDone++;
		// Only an error with no body counts as a lost connection; a server error that comes with a
		// body does not.
		connectionFailed = !string.IsNullOrEmpty(www.error) && string.IsNullOrEmpty(www.text);
		JSONNode res = null;
		try
		{
			// Text that fails to parse also ends up as null and gets an errorDesc object below.
			res = string.IsNullOrEmpty(www.text) ? null : JSON.Parse(www.text);
		}
		catch (Exception)
		{
			res = null;
		}
		if (res == null)
		{
			res = new JSONClass();
			res.Add("errorDesc", string.IsNullOrEmpty(www.error) ? "bad response" : www.error);
		}
		// An error is flagged on a transport error or on a non-empty "error" field in the answer.
		bool error = !string.IsNullOrEmpty(www.error) || (res["error"] != null && res["error"].Value != "");
		Dispatch(_action, res, error, _onDone);
	}
}
