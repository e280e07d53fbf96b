// Stand-in for the game's servers on 127.0.0.1: the HTTP API RequestNetworkOnline talks to, and the real-time PvP socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public class GameServer
{
    public readonly int Port;
    public readonly int PvPPort;
    private readonly string root;
    private readonly HttpListener http = new HttpListener();
    private PvPServer pvp;
    private readonly object sync = new object();
    private readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
    private readonly Dictionary<string, Player> byLogin = new Dictionary<string, Player>();
    private readonly Random random = new Random();
    private long nextUid = 1000;

    public class Player
    {
        public string Uid;
        public string Key;
        public string Token;
        public JsonObject User;
        public JsonObject Flags = new JsonObject();
    }

    public GameServer(int _port, int _pvpPort, string _resourcesRoot)
    {
        Port = _port;
        PvPPort = _pvpPort;
        root = _resourcesRoot;
    }

    public static int Main(string[] args)
    {
        int port = 7780;
        string res = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--resources") res = args[i + 1];
        }
        res = res ?? FindResources(AppContext.BaseDirectory) ?? FindResources(Directory.GetCurrentDirectory());
        if (res == null)
        {
            Console.Error.WriteLine("003_Assets/Resources not found; pass --resources <dir>");
            return 1;
        }
        GameServer server = new GameServer(port, port + 1, res);
        server.Start();
        Console.WriteLine("GameServer on http://127.0.0.1:" + port + "/ and PvP 127.0.0.1:" + (port + 1) + ", data " + res);
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    private static string FindResources(string _dir)
    {
        for (DirectoryInfo d = new DirectoryInfo(_dir); d != null; d = d.Parent)
        {
            string p = Path.Combine(d.FullName, "003_Assets", "Resources");
            if (Directory.Exists(p)) return p;
        }
        return null;
    }

    public void Start()
    {
        http.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        http.Start();
        pvp = new PvPServer(this, PvPPort);
        pvp.Start();
        new Thread(Loop) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        http.Stop();
        pvp.Stop();
    }

    private void Loop()
    {
        while (http.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = http.GetContext(); }
            catch (Exception) { return; }
            try { Serve(ctx); }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: " + e);
                try { Reply(ctx, 500, Encoding.UTF8.GetBytes("{\"error\":\"server\"}")); } catch (Exception) { }
            }
        }
    }

    private static void Reply(HttpListenerContext _ctx, int _status, byte[] _body)
    {
        _ctx.Response.StatusCode = _status;
        _ctx.Response.ContentLength64 = _body.Length;
        _ctx.Response.OutputStream.Write(_body, 0, _body.Length);
        _ctx.Response.OutputStream.Close();
    }

    private void Serve(HttpListenerContext _ctx)
    {
        string path = _ctx.Request.Url.AbsolutePath.Trim('/');
        if (path == "assets")
        {
            Reply(_ctx, 200, Encoding.UTF8.GetBytes(AssetsTable()));
            return;
        }
        if (path.StartsWith("files/"))
        {
            ServeFile(_ctx, path.Substring(6));
            return;
        }
        string body = new StreamReader(_ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
        JsonObject data = (string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject) ?? new JsonObject();
        JsonObject res;
        lock (sync)
        {
            res = Handle(path, data);
        }
        res["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        Reply(_ctx, res.ContainsKey("error") ? 400 : 200, Encoding.UTF8.GetBytes(res.ToJsonString()));
    }

    // The shipped assets table, its files served from here.
    private string AssetsTable()
    {
        JsonObject lut = JsonNode.Parse(File.ReadAllText(Path.Combine(root, "assetsLUT.json"))) as JsonObject;
        JsonObject files = lut.First().Value.DeepClone() as JsonObject;
        // The server's data is one version newer than the data shipped with the game, so the game downloads it.
        foreach (KeyValuePair<string, JsonNode> file in files) file.Value["version"] = (int)file.Value["version"] + 1;
        JsonObject res = new JsonObject();
        res["http://127.0.0.1:" + Port + "/files/"] = files;
        return res.ToJsonString();
    }

    private void ServeFile(HttpListenerContext _ctx, string _versionAndPath)
    {
        int slash = _versionAndPath.IndexOf('/');
        string rel = slash < 0 ? "" : _versionAndPath.Substring(slash + 1);
        bool gz = rel.EndsWith(".gz");
        if (gz) rel = rel.Substring(0, rel.Length - 3);
        string full = Path.GetFullPath(Path.Combine(root, rel));
        if (!full.StartsWith(Path.GetFullPath(root)) || !File.Exists(full))
        {
            Reply(_ctx, 404, new byte[0]);
            return;
        }
        byte[] bytes = File.ReadAllBytes(full);
        if (gz)
        {
            MemoryStream ms = new MemoryStream();
            using (GZipStream z = new GZipStream(ms, CompressionLevel.Optimal, true)) z.Write(bytes, 0, bytes.Length);
            bytes = ms.ToArray();
        }
        Reply(_ctx, 200, bytes);
    }

    private JsonObject Rules(string _file)
    {
        string p = Path.Combine(root, "rules", _file);
        return File.Exists(p) ? JsonNode.Parse(File.ReadAllText(p)) as JsonObject : new JsonObject();
    }

    // The customizer's experiments and customizations (auth response), from customizer.json beside the served data when there is one.
    private JsonObject Customizer()
    {
        string p = Path.Combine(root, "customizer.json");
        return File.Exists(p) ? JsonNode.Parse(File.ReadAllText(p)) as JsonObject : new JsonObject();
    }

    private List<string> Skus(string _file, string _category)
    {
        JsonObject cat = Rules(_file)[_category] as JsonObject;
        return cat == null ? new List<string>() : cat.Select(kv => kv.Key).ToList();
    }

    private JsonObject NewUser()
    {
        JsonNode game = Rules("settings.json")["settings"]?["gameSettings"];
        long soft = game?["initialSoftCurrency"] == null ? 0 : (long)game["initialSoftCurrency"];
        long premium = game?["initialPremiumCurrency"] == null ? 0 : (long)game["initialPremiumCurrency"];
        JsonObject u = new JsonObject { ["userName"] = "", ["softCurrency"] = soft, ["premiumCurrency"] = premium, ["R1"] = 0, ["R2"] = 0, ["R3"] = 0, ["elo"] = 1000, ["totalWins"] = 0, ["totalLosses"] = 0 };
        JsonArray ships = new JsonArray();
        List<string> skus = Skus("ships.json", "ships");
        if (skus.Count > 0)
        {
            ships.Add(new JsonObject { ["sid"] = 1, ["sku"] = skus[0], ["hp"] = -1, ["state"] = "IDLE" });
            u["currentShip"] = 1;
        }
        u["ships"] = ships;
        return u;
    }

    public Player GetPlayer(string _uid)
    {
        lock (sync)
        {
            Player p;
            return _uid != null && players.TryGetValue(_uid, out p) ? p : null;
        }
    }

    private static string S(JsonObject _o, string _k)
    {
        JsonNode n = _o[_k];
        return n == null ? null : n.ToString();
    }

    private static long L(JsonNode _n)
    {
        long v;
        double d;
        if (_n == null) return 0;
        string s = _n.ToString();
        return long.TryParse(s, out v) ? v : double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (long)d : 0;
    }

    private static JsonNode Clone(JsonNode _n)
    {
        if (_n is JsonValue && _n.ToString().TrimStart().StartsWith("{")) return JsonNode.Parse(_n.ToString());
        return _n == null ? null : _n.DeepClone();
    }

    private JsonObject Handle(string _action, JsonObject _d)
    {
        JsonObject res = new JsonObject();
        if (_action == "auth")
        {
            string login = S(_d, "platform") + ":" + S(_d, "id");
            Player p;
            if (!byLogin.TryGetValue(login, out p))
            {
                p = new Player { Uid = (nextUid++).ToString(), Key = Guid.NewGuid().ToString("N"), User = NewUser() };
                players[p.Uid] = p;
                byLogin[login] = p;
                res["key"] = p.Key;
            }
            else if (S(_d, "platform") != "fakeAuth" && S(_d, "key") != p.Key)
            {
                res["error"] = "bad key";
                return res;
            }
            p.Token = Guid.NewGuid().ToString("N");
            res["uid"] = p.Uid;
            res["token"] = p.Token;
            res["config"] = new JsonObject();
            res["customizer"] = Customizer();
            return res;
        }
        Player me = GetPlayer(S(_d, "uid"));
        if (me == null || me.Token != S(_d, "token"))
        {
            res["error"] = "not authenticated";
            return res;
        }
        JsonObject u = me.User;
        JsonObject tr = _d["transaction"] as JsonObject;
        if (tr != null)
        {
            foreach (var c in new[] { ("sc", "softCurrency"), ("pc", "premiumCurrency"), ("R1", "R1"), ("R2", "R2"), ("R3", "R3") })
            {
                if (tr[c.Item1] != null) u[c.Item2] = L(u[c.Item2]) + L(tr[c.Item1]);
            }
        }
        switch (_action)
        {
            case "auth/merge":
                string ext = S(_d, "platform") + ":" + S(_d, "id");
                Player other;
                bool force = S(_d, "force") == "true";
                if (byLogin.TryGetValue(ext, out other) && other != me && !force)
                {
                    res["needsConfirmation"] = true;
                }
                else
                {
                    if (other != null && other != me && force)
                    {
                        me.User = other.User;
                        me.Flags = other.Flags;
                    }
                    byLogin[ext] = me;
                }
                break;
            case "universe":
                res["user"] = u.DeepClone();
                res["flags"] = me.Flags.DeepClone();
                break;
            case "flags/set":
                JsonObject cat = me.Flags[S(_d, "category")] as JsonObject;
                if (cat == null) me.Flags[S(_d, "category")] = cat = new JsonObject();
                cat[S(_d, "flag")] = S(_d, "value");
                break;
            case "flags/remove":
                (me.Flags[S(_d, "category")] as JsonObject)?.Remove(S(_d, "flag"));
                break;
            case "flags/removeCategory":
                me.Flags.Remove(S(_d, "category"));
                break;
            case "demo/reset":
                me.User = NewUser();
                me.Flags = new JsonObject();
                break;
            case "user/name":
                u["userName"] = S(_d, "name");
                break;
            case "ship/select":
                u["currentShip"] = L(_d["sid"]);
                break;
            case "ship/update":
            case "ship/edit":
            case "ship/tuning":
            case "purchase/ship":
                JsonObject ship = Clone(_d["ship"] ?? _d["reference"]) as JsonObject;
                if (ship != null) PutShip(u, ship);
                break;
            case "ship/repair":
            case "ship/speedUpRepair":
                JsonObject s = FindShip(u, L(_d["sid"]));
                if (s != null) s["hp"] = L(_d["hp"]);
                break;
            case "roompack/open":
                List<string> rooms = Skus("rooms.json", "rooms");
                res["rooms"] = string.Join(",", Enumerable.Range(0, rooms.Count > 0 ? 3 : 0).Select(i => rooms[random.Next(rooms.Count)]));
                break;
            case "fleet/accept":
                res["shipSku"] = S(_d, "shipSku");
                break;
            case "feats/sync":
                res["featLog"] = Clone(_d["new"]);
                break;
            case "pvp/match":
                res["host"] = "127.0.0.1";
                res["port"] = PvPPort;
                res["ticket"] = pvp.IssueTicket(me);
                break;
            case "leagues/get":
                res["seasonSku"] = "";
                res["seasonTimeLeft"] = 7L * 24 * 3600 * 1000;
                break;
            case "leaderboard/global":
            case "leaderboard/region":
            case "leaderboard/friends":
                JsonArray board = new JsonArray();
                foreach (Player p in players.Values.OrderByDescending(x => L(x.User["elo"])).Take(50))
                {
                    board.Add(new JsonObject { ["uid"] = p.Uid, ["name"] = S(p.User, "userName"), ["elo"] = L(p.User["elo"]) });
                }
                res["leaderboard"] = board;
                break;
        }
        return res;
    }

    private static JsonObject FindShip(JsonObject _u, long _sid)
    {
        JsonArray ships = _u["ships"] as JsonArray;
        return ships == null ? null : ships.OfType<JsonObject>().FirstOrDefault(x => L(x["sid"]) == _sid);
    }

    private static void PutShip(JsonObject _u, JsonObject _ship)
    {
        JsonArray ships = _u["ships"] as JsonArray;
        JsonObject old = FindShip(_u, L(_ship["sid"]));
        if (old != null) ships.Remove(old);
        ships.Add(_ship);
    }

    // End of a PvP battle: elo and wins kept with the player.
    public void RecordBattle(Player _p, bool _won, int _deltaElo)
    {
        lock (sync)
        {
            _p.User["elo"] = L(_p.User["elo"]) + _deltaElo;
            string k = _won ? "totalWins" : "totalLosses";
            _p.User[k] = L(_p.User[k]) + 1;
        }
    }

    public string CurrentShipJson(Player _p)
    {
        lock (sync)
        {
            JsonObject ship = FindShip(_p.User, L(_p.User["currentShip"]));
            return ship == null ? "{}" : ship.ToJsonString();
        }
    }
}
