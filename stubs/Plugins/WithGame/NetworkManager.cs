// Stand-in for the native HTTP upload plug-in (NetworkManager.SharedInstance) that InstanceManager.RequestWWW and the metrics hand their packets to: sends each packet with WWW and answers through the game's callback.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkManager : MonoBehaviour
{
    static NetworkManager instance;

    public static NetworkManager SharedInstance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("NetworkManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<NetworkManager>();
            }
            return instance;
        }
    }

    public void UploadPacket(string url, byte[] body, ref Dictionary<string, string> headers, bool compress, bool encrypt,
        InstanceManager.OnResquestWWWResponse onResponse, object objectX = null)
    {
        if (headers == null) headers = new Dictionary<string, string>();
        StartCoroutine(Send(url, body, new Dictionary<string, string>(headers), onResponse, objectX));
    }

    IEnumerator Send(string url, byte[] body, Dictionary<string, string> headers, InstanceManager.OnResquestWWWResponse onResponse, object objectX)
    {
        WWW www = new WWW(url, body != null && body.Length > 0 ? body : null, headers);
        yield return www;
        if (onResponse == null) yield break;
        InstanceManager.WWWResponse r = new InstanceManager.WWWResponse();
        r.www = www;
        r.objectX = objectX;
        if (string.IsNullOrEmpty(www.error))
        {
            r.success = true;
            r.body = www.text;
            r.responseCode = 200;
            string status;
            if (www.responseHeaders != null && www.responseHeaders.TryGetValue("STATUS", out status))
            {
                string[] parts = status.Split(' ');
                int code;
                if (parts.Length >= 2 && int.TryParse(parts[1], out code)) r.responseCode = code;
            }
        }
        else
        {
            r.success = false;
            r.errorMessage = www.error;
            string[] tokens = www.error.Trim().Split(':', ' ');
            if (!int.TryParse(tokens[0], out r.responseCode)) r.responseCode = 404;
        }
        onResponse(r);
    }
}
