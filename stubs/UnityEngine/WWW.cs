// Stand-in for the Unity engine (UnityEngine.dll): WWW, real HTTP (and file://) requests through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly string url;
        volatile bool done;
        byte[] data;
        string err;
        Dictionary<string, string> headersIn = new Dictionary<string, string>();
        Texture2D tex;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            task = Task.Run(() => Run(postData, headers));
        }

        Task task;

        // A frame of the player lasts real time: a poll waits a little for the answer, as a frame would.
        bool Done()
        {
            if (!done) task.Wait(20);
            return done;
        }

        async Task Run(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    data = File.ReadAllBytes(new Uri(url).LocalPath);
                    return;
                }
                HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        {
                            req.Content.Headers.Remove(h.Key);
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage resp = await client.SendAsync(req))
                {
                    data = await resp.Content.ReadAsByteArrayAsync();
                    Dictionary<string, string> hs = new Dictionary<string, string>();
                    hs["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Content.Headers) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    headersIn = hs;
                    if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            finally
            {
                done = true;
            }
        }

        public override bool keepWaiting
        {
            get { return !Done(); }
        }

        public bool isDone
        {
            get { return Done(); }
        }

        public string error
        {
            get { return done ? err : null; }
        }

        public byte[] bytes
        {
            get { return done && data != null ? data : new byte[0]; }
        }

        public string text
        {
            get { return done && data != null ? new StreamReader(new MemoryStream(data), System.Text.Encoding.UTF8, true).ReadToEnd() : ""; }
        }

        public int bytesDownloaded
        {
            get { return done && data != null ? data.Length : 0; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return done ? headersIn : new Dictionary<string, string>(); }
        }

        public Texture2D texture
        {
            get
            {
                if (tex == null)
                {
                    tex = (Texture2D)Resources.Blank(typeof(Texture2D));
                    tex.name = url;
                }
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get { return done && err == null ? AssetBundle.LoadFromMemory(data) : null; }
        }

        public void Dispose()
        {
        }
    }
}
