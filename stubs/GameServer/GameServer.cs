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
    private long nextUid = 1000;
    private readonly List<string> metrics = new List<string>();
    public long ClockOffset; // seconds the server's clock is ahead of this machine's
    private long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockOffset; } }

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
        if (path == "metrics")
        {
            // The game's metrics events come with no uid or token: each is kept as sent, in the order it came.
            lock (sync) metrics.Add(body);
            Reply(_ctx, 200, Encoding.UTF8.GetBytes("{}"));
            return;
        }
        JsonObject data = (string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject) ?? new JsonObject();
        JsonObject res;
        lock (sync)
        {
            res = Handle(path, data);
        }
        res["serverTime"] = Now;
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

    // A category of the rules, joined from all their files as the game's definitions are.
    private JsonObject Category(string _category)
    {
        JsonObject all = new JsonObject();
        foreach (string f in Directory.GetFiles(Path.Combine(root, "rules"), "*.json"))
            foreach (var kv in (Rules(Path.GetFileName(f))[_category] as JsonObject) ?? new JsonObject()) all[kv.Key] = kv.Value?.DeepClone();
        return all;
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
            ships.Add(NewShip(skus[0], 1));
            u["currentShip"] = 1;
        }
        u["ships"] = ships;
        List<string> main = Skus("missions.json", "mainMissions");
        if (main.Count > 0) u["missions"] = new JsonObject { ["mainMission"] = new JsonObject { ["sku"] = main[0], ["state"] = "UNLOCKED" } };
        return u;
    }

    // A ship of the rules as it is made: at full hp, idle, with the rooms of its default distribution.
    private JsonObject NewShip(string _sku, long _sid)
    {
        JsonObject ships = Rules("ships.json");
        string rooms = ships["distributions"]?[ships["ships"]?[_sku]?["defaultDistribution"]?.ToString() ?? ""]?["defaultDistribution"]?.ToString() ?? "";
        return new JsonObject { ["sid"] = _sid, ["sku"] = _sku, ["hp"] = -1, ["state"] = "IDLE", ["rooms"] = new JsonArray(rooms.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(r => (JsonNode)r).ToArray()) };
    }

    // The metrics events received so far, each its JSON as sent.
    public List<string> Metrics { get { lock (sync) return new List<string>(metrics); } }

    // The lock held while a request is answered: a reader of the players' state on another thread takes it too.
    public object Sync { get { return sync; } }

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
            // The game's config: daily missions on, and a Facebook app id, so that the sign-in stand-in is used; config.json beside the served data adds to it.
            JsonObject config = new JsonObject { ["dailyMissionsEnabled"] = "true", ["facebookAppId"] = "1000000000" };
            string configFile = Path.Combine(root, "config.json");
            if (File.Exists(configFile))
                foreach (KeyValuePair<string, JsonNode> kv in JsonNode.Parse(File.ReadAllText(configFile)).AsObject())
                    config[kv.Key] = kv.Value.ToString();
            res["config"] = config;
            res["customizer"] = Customizer();
            return res;
        }
        if (_action == "device/settings")
        {
            // The graphics settings the rules give the device's model; asked before signing in.
            foreach (var kv in (Rules("misc2.json")["deviceSettings"]?[S(_d, "model") ?? ""] as JsonObject) ?? new JsonObject()) res[kv.Key] = kv.Value?.DeepClone();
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
            // What the player lacks is paid in premium currency at the settings' rates, as the client converts it.
            JsonNode rates = Rules("settings.json")["settings"]?["gameSettings"];
            foreach (var c in new[] { ("softCurrency", "softPerPC"), ("R1", "r1PerPC"), ("R2", "r2PerPC"), ("R3", "r3PerPC") })
            {
                long lack = -L(u[c.Item1]);
                double per = rates?[c.Item2] == null ? 1 : (double)rates[c.Item2];
                if (lack <= 0 || per <= 0) continue;
                u[c.Item1] = 0;
                u["premiumCurrency"] = L(u["premiumCurrency"]) - (long)Math.Ceiling(lack / per);
            }
        }
        if (_action.StartsWith("factions/")) return Factions(_action, _d, u);
        if (_action.StartsWith("daily/"))
        {
            Daily(_action, _d, u);
            foreach (var kv in (u["daily"] as JsonObject) ?? new JsonObject { ["status"] = "EMPTY" }) res[kv.Key] = kv.Value?.DeepClone();
            return res;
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
                        me.User = (JsonObject)other.User.DeepClone();
                        me.Flags = (JsonObject)other.Flags.DeepClone();
                    }
                    byLogin[ext] = me;
                    res["key"] = me.Key;
                }
                break;
            case "universe":
                res["user"] = u.DeepClone();
                // The feats the game sent, by path, nested as the game loads its featLog (FeatLogData: a node's own amount under "legacy").
                JsonObject featLog = new JsonObject();
                foreach (var kv in (u["feats"] as JsonObject) ?? new JsonObject())
                {
                    JsonObject n = featLog;
                    string[] path = kv.Key.Split('/');
                    foreach (string step in path.Take(path.Length - 1)) n = n[step] as JsonObject ?? (JsonObject)(n[step] = n[step] == null ? new JsonObject() : new JsonObject { ["legacy"] = L(n[step]) });
                    if (n[path[^1]] is JsonObject parent) parent["legacy"] = L(kv.Value); else n[path[^1]] = L(kv.Value);
                }
                res["user"]["featLog"] = featLog;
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
            case "api/social/add":
                byLogin[S(_d, "platform") + ":" + S(_d, "id")] = me;
                break;
            case "api/social/mappings":
                // Each platform's given friend ids mapped to the uids of the players signed in with them.
                foreach (var kv in (_d["ids"] as JsonObject) ?? new JsonObject())
                    res[kv.Key] = new JsonArray(((kv.Value as JsonArray) ?? new JsonArray()).Select(x => byLogin.TryGetValue(kv.Key + ":" + x, out Player f) ? f.Uid : null).Where(x => x != null).Select(x => (JsonNode)x).ToArray());
                break;
            case "user/name":
                u["userName"] = S(_d, "name");
                break;
            case "user/language":
                u["language"] = S(_d, "language");
                break;
            case "ship/select":
                u["currentShip"] = L(_d["sid"]);
                break;
            case "ship/edit":
                // The rooms that the edit put in the ship leave the inventory; those it took out go back to it.
                JsonObject edited = Clone(_d["ship"]) as JsonObject;
                List<string> before = Rooms(FindShip(u, L(edited?["sid"]))), after = Rooms(edited);
                foreach (string r in after.ToList()) if (before.Remove(r)) after.Remove(r);
                foreach (string r in before) AddToInventory(u, r, 1);
                foreach (string r in after) AddToInventory(u, r, -1);
                if (edited != null) PutShip(u, edited);
                break;
            case "room/upgrade":
                JsonArray shipRooms = FindShip(u, L(_d["sid"]))?["rooms"] as JsonArray;
                int at = (int)L(_d["index"]);
                if (_d["sid"] == null)
                {
                    AddToInventory(u, S(_d, "sku"), -1);
                    AddToInventory(u, S(_d, "upgraded"), 1);
                }
                else if (shipRooms != null && at < shipRooms.Count) shipRooms[at] = S(_d, "upgraded");
                break;
            case "room/unbolt":
                AddToInventory(u, S(_d, "sku"), -1);
                break;
            case "ship/update":
            case "ship/tuning":
                JsonObject ship = Clone(_d["ship"]) as JsonObject;
                if (ship != null) PutShip(u, ship);
                break;
            case "purchase/ship":
                // The bought ship (the game sends its sku) is made with the next sid, which the answer gives.
                JsonObject bought = NewShip(S(_d, "reference"), ((JsonArray)u["ships"]).Select(x => L(x["sid"])).DefaultIfEmpty(0).Max() + 1);
                ((JsonArray)u["ships"]).Add(bought);
                AddDefaultTuning(u, S(bought, "sku"));
                res["sid"] = bought["sid"].DeepClone();
                res["sku"] = S(bought, "sku");
                break;
            case "ship/repair":
            case "ship/speedUpRepair":
                JsonObject s = FindShip(u, L(_d["sid"]));
                if (s != null) s["hp"] = L(_d["hp"]);
                break;
            case "ship/upgrade/start":
            case "ship/upgrade/instant":
            case "ship/upgrade/speedUp":
            case "ship/upgrade/done":
            case "ship/upgrade/cancel":
                JsonObject up = FindShip(u, L(_d["sid"]));
                if (up == null) break;
                if (_action.EndsWith("start")) { up["state"] = "UPGRADING"; up["startUpgradeTime"] = Now * 1000; up["upgradeSku"] = S(_d, "sku"); break; }
                // Upgraded (at once, sped up or done) the ship is the upgrade's, repaired; cancelled it stays as it was.
                if (!_action.EndsWith("cancel")) { up["sku"] = S(_d, "sku") ?? S(up, "upgradeSku"); up["hp"] = -1; AddDefaultTuning(u, S(up, "sku")); }
                up["state"] = "IDLE";
                break;
            case "missions/main/unlock":
            case "missions/main/accept":
            case "missions/main/run":
            case "missions/main/complete":
            case "missions/side/accept":
            case "missions/side/run":
            case "missions/side/complete":
            case "missions/side/cancel":
                KeepMissions(u, _action.Substring(9), _d);
                break;
            case "purchase/tuning":
                AddToInventory(u, S(_d, "sku"), 1, "tuning");
                break;
            case "purchase/roompack":
                // The free pack taken: its time (ms), which the universe gives back.
                if (S(_d, "sku") == Rules("settings.json")["settings"]?["gameSettings"]?["freePackSku"]?.ToString()) u["lastFreeRoomPack"] = Now * 1000;
                break;
            case "roompack/open":
                // A room for each element of the pack's context, into the inventory; in the shop's tutorial the first is the room it teaches to install.
                JsonObject items = Category("items");
                string context = (items[S(_d, "sku") ?? ""] as JsonObject)?["sequenceContext"]?.ToString();
                List<string> rooms = Category("roomPackElementDefinitions").Select(kv => kv.Value).Where(e => e?["context"]?.ToString() == context).Select(e => items[e["itemSku"]?.ToString() ?? ""]?["useAction"]?.ToString()).Where(r => r != null).ToList();
                if (S(_d, "tutorial") == "true" && rooms.Count > 0) rooms[0] = Rules("settings.json")["settings"]?["gameSettings"]?["shopTutorialRoomSku"]?.ToString() ?? rooms[0];
                foreach (string r in rooms) AddToInventory(u, r, 1);
                // A held pack opened (at load) is used up; a pack bought in the shop was never held.
                if (L(u["inventory"]?["item"]?[S(_d, "sku") ?? ""]) > 0) AddToInventory(u, S(_d, "sku"), -1, "item");
                res["rooms"] = string.Join(",", rooms);
                break;
            case "purchase/junkyard":
                // The plunder's price was taken as its transaction; its rewards' currencies are given.
                foreach (JsonNode reward in (_d["rewards"] as JsonArray) ?? new JsonArray())
                    foreach (var c in new[] { ("sc", "softCurrency"), ("pc", "premiumCurrency"), ("R1", "R1"), ("R2", "R2"), ("R3", "R3") })
                        if (reward?[c.Item1] != null) u[c.Item2] = L(u[c.Item2]) + L(reward[c.Item1]);
                break;
            case "purchase/verify":
                // A paid receipt grants the premium currency of its credits pack.
                string product = S(JsonNode.Parse(S(_d, "receipt")) as JsonObject ?? new JsonObject(), "productId");
                JsonObject pack = (Rules("items.json")["credits"] as JsonObject)?.Select(kv => kv.Value as JsonObject).FirstOrDefault(c => S(c, "googleID") == product);
                if (pack != null) u["premiumCurrency"] = L(u["premiumCurrency"]) + L(pack["useAction"]);
                // A starter pack's receipt grants its items' currencies.
                JsonObject starter = Category("starterPackDefinitions").Select(kv => kv.Value as JsonObject).FirstOrDefault(c => S(c, "googleID") == product);
                foreach (string sku in (starter?["itemList"]?.ToString() ?? "").Split(',').Where(x => x != ""))
                {
                    JsonNode item = Category("items")[sku];
                    string key = item?["type"]?.ToString() == "soft_currency" ? "softCurrency" : item?["type"]?.ToString() == "premium_currency" ? "premiumCurrency" : null;
                    if (key != null) u[key] = L(u[key]) + L(item["useAction"]);
                }
                break;
            case "fleet/accept":
                res["shipSku"] = S(_d, "shipSku");
                int slot = (int)L(_d["index"]);
                JsonNode fr = Rules("social.json")["fleetRewards"]?[S(_d, "sku")];
                res["lootSC"] = fr == null ? 0 : long.Parse(fr["lootSC"].ToString().Split(';')[slot]);
                long end = Now + (fr == null ? 0 : long.Parse(fr["timer"].ToString().Split(';')[slot]));
                if (!(u["fleet"] is JsonObject)) u["fleet"] = new JsonObject();
                u["fleet"][slot.ToString()] = new JsonObject { ["shipSku"] = S(_d, "shipSku"), ["fleetRewardsSku"] = S(_d, "sku"), ["timeOver"] = end * 1000, ["lootSC"] = res["lootSC"].DeepClone(), ["state"] = "RUNNING" };
                break;
            case "fleet/completed":
                JsonObject done = u["fleet"]?[S(_d, "index")] as JsonObject;
                if (done != null) done["state"] = "COMPLETED";
                break;
            case "fleet/cancel":
            case "fleet/collect":
                (u["fleet"] as JsonObject)?.Remove(S(_d, "index"));
                break;
            case "feats/sync":
                // The game sends each feat path before ("new") and after ("old") its progress; the server adds the difference.
                JsonObject feats = u["feats"] as JsonObject ?? new JsonObject();
                u["feats"] = feats;
                JsonObject log = new JsonObject();
                foreach (var kv in (Clone(_d["new"]) as JsonObject) ?? new JsonObject())
                {
                    feats[kv.Key] = (feats[kv.Key] == null ? L(kv.Value) : L(feats[kv.Key])) + L(_d["old"]?[kv.Key]) - L(kv.Value);
                    log[kv.Key] = feats[kv.Key].ToString();
                }
                res["featLog"] = log;
                break;
            case "pvp/match":
                res["host"] = "127.0.0.1";
                res["port"] = PvPPort;
                res["ticket"] = pvp.IssueTicket(me);
                break;
            case "leagues/get":
                res["seasonSku"] = "";
                res["seasonTimeLeft"] = 7L * 24 * 3600 * 1000;
                JsonObject bounds = new JsonObject();
                foreach (var kv in (Rules("social.json")["leagues"] as JsonObject) ?? new JsonObject()) bounds[kv.Key] = L(kv.Value["minScore"]);
                res["lowerBounds"] = bounds;
                res["league"] = League(u);
                res["current"] = new JsonArray(players.Values.Where(p => League(p.User) == League(u)).OrderByDescending(p => L(p.User["leagueScore"]))
                    .Select(p => (JsonNode)new JsonObject { ["uid"] = p.Uid, ["name"] = S(p.User, "userName"), ["score"] = L(p.User["leagueScore"]), ["win"] = L(p.User["totalWins"]), ["loss"] = L(p.User["totalLosses"]) }).ToArray());
                break;
            case "api/leaderboard/global":
            case "api/leaderboard/local":
            case "api/leaderboard/friends":
                // By elo: everyone, the player's country, or the player and the friends whose ids are given.
                List<string> ids = (_d["ids"] as JsonArray)?.Select(x => x.ToString()).ToList() ?? new List<string>();
                List<Player> board = players.Values.Where(p => _action.EndsWith("global") || (_action.EndsWith("local") ? S(p.User, "country") == S(u, "country") : p == me || ids.Contains(p.Uid)))
                    .OrderByDescending(x => L(x.User["elo"])).Take(50).ToList();
                res["current"] = new JsonArray(board.Select(p => (JsonNode)new JsonObject { ["uid"] = p.Uid, ["name"] = S(p.User, "userName"), ["score"] = L(p.User["elo"]), ["totalWin"] = L(p.User["totalWins"]), ["totalLoss"] = L(p.User["totalLosses"]), ["countryCode"] = S(p.User, "country") }).ToArray());
                res["starting"] = new JsonArray();
                res["rank"] = (board.IndexOf(me) + 1).ToString();
                break;
        }
        return res;
    }

    // The player's missions as the universe answer carries them (MissionData.LoadData).
    private static void KeepMissions(JsonObject _u, string _cmd, JsonObject _d)
    {
        JsonObject m = _u["missions"] as JsonObject;
        if (m == null) _u["missions"] = m = new JsonObject();
        JsonObject side = m["sideMissions"] as JsonObject;
        if (side == null) m["sideMissions"] = side = new JsonObject();
        string st = _cmd.EndsWith("unlock") ? "UNLOCKED" : _cmd.EndsWith("accept") ? "ACCEPTED" : _cmd.EndsWith("run") ? "RUNNING" : null;
        if (_cmd.StartsWith("main/"))
        {
            if (_cmd == "main/complete")
            {
                m["lastCompletedMainMissionSku"] = S(_d, "sku");
                JsonObject reward = Clone(_d["reward"]) as JsonObject;
                if (reward?["sc"] != null) _u["softCurrency"] = L(_u["softCurrency"]) + L(reward["sc"]);
                if (_d["score"] != null) m["playerMissionScore"] = S(_d, "score");
                if (m["mainMission"]?["sku"]?.ToString() == S(_d, "sku")) m.Remove("mainMission");
            }
            else if (_cmd == "main/unlock" || m["mainMission"] == null) m["mainMission"] = new JsonObject { ["sku"] = S(_d, "sku"), ["state"] = st };
            else m["mainMission"]["state"] = st;
            return;
        }
        string id = S(_d, "id");
        if (_cmd == "side/complete") _u["softCurrency"] = L(_u["softCurrency"]) + L(_d["reward"]);
        if (_cmd == "side/accept")
            side[id] = new JsonObject { ["missionId"] = id, ["sku"] = S(_d, "sku"), ["state"] = st, ["nodeDestinationSku"] = S(_d, "node"), ["stepsToGo"] = S(_d, "steps"), ["speechSku"] = S(_d, "speech"), ["rewardSc"] = S(_d, "reward") };
        else if (_cmd == "side/run" && side[id] != null) side[id]["state"] = st;
        else side.Remove(id);
    }

    // Faction wars: one war of the rules, running from the first time it is asked for; its factions' scores and members.
    private JsonObject war;
    public JsonObject War()
    {
        JsonObject wars = Rules("social.json")["factionWars"] as JsonObject;
        if (war == null && wars != null && wars.Count > 0)
        {
            var def = wars.First();
            war = new JsonObject { ["id"] = "1", ["sku"] = def.Key, ["timeOver"] = (Now + L(def.Value["duration"])) * 1000, ["participants"] = new JsonArray(def.Value["participants"].ToString().Split(';').Select(f => (JsonNode)new JsonObject { ["sku"] = f, ["score"] = 0, ["members"] = 0 }).ToArray()) };
        }
        return war;
    }

    private long GameSetting(string _key, long _default)
    {
        JsonNode n = Rules("settings.json")["settings"]?["gameSettings"]?[_key];
        return n == null ? _default : L(n);
    }

    private JsonObject Factions(string _action, JsonObject _d, JsonObject u)
    {
        JsonObject w = War();
        JsonObject mine = u["war"] as JsonObject;
        bool running = w != null && L(w["timeOver"]) / 1000 > Now;
        switch (_action)
        {
            case "factions/currentWar":
                return w == null ? new JsonObject() : (JsonObject)w.DeepClone();
            case "factions/join":
                JsonObject team = (w?["participants"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(x => S(x, "sku") == S(_d, "faction"));
                if (mine == null && team != null && S(_d, "warId") == S(w, "id") && L(w["timeOver"]) / 1000 - Now > GameSetting("factionTimeLeftToJoinWar", 3600))
                {
                    team["members"] = L(team["members"]) + 1;
                    u["war"] = mine = new JsonObject { ["factionSku"] = S(_d, "faction"), ["score"] = 0, ["scoreForFaction"] = 0 };
                }
                break;
            case "factions/collect":
                if (mine != null && !running)
                {
                    u.Remove("war");
                    foreach (string sku in (S(_d, "rewards") ?? "").Split(',').Where(x => x != ""))
                    {
                        JsonNode item = Rules("items.json")["items"]?[sku];
                        string key = item?["type"]?.ToString() == "soft_currency" ? "softCurrency" : item?["type"]?.ToString() == "premium_currency" ? "premiumCurrency" : null;
                        if (key != null) u[key] = L(u[key]) + L(item["useAction"]) * Math.Max(1, L(_d["multiplier"]));
                    }
                    return new JsonObject();
                }
                break;
        }
        if (mine == null || w == null) return new JsonObject();
        JsonObject res = (JsonObject)w.DeepClone();
        foreach (var kv in mine) res[kv.Key] = kv.Value?.DeepClone();
        return res;
    }

    // A PvP win scores for the player's faction in a running war.
    private void FactionWarWin(JsonObject u)
    {
        JsonObject w = War();
        JsonObject mine = u["war"] as JsonObject;
        if (mine == null || w == null || L(w["timeOver"]) / 1000 <= Now) return;
        JsonArray teams = (JsonArray)w["participants"];
        JsonObject team = teams.OfType<JsonObject>().First(x => S(x, "sku") == S(mine, "factionSku"));
        long perBattle = GameSetting("factionScorePerBattle", 10);
        long forFaction = (long)Math.Ceiling(perBattle * (double)teams.Max(x => L(x["members"])) / Math.Max(1, L(team["members"])));
        mine["score"] = L(mine["score"]) + perBattle;
        mine["scoreForFaction"] = L(mine["scoreForFaction"]) + forFaction;
        team["score"] = L(team["score"]) + forFaction;
        if (!(u["factions"] is JsonArray)) u["factions"] = new JsonArray();
        JsonObject profile = u["factions"].AsArray().OfType<JsonObject>().FirstOrDefault(x => S(x, "sku") == S(mine, "factionSku"));
        if (profile == null) u["factions"].AsArray().Add(profile = new JsonObject { ["sku"] = S(mine, "factionSku"), ["score"] = 0 });
        profile["score"] = L(profile["score"]) + perBattle;
    }

    // Daily missions: the state the game gets, renews, syncs, rewards; PvP battles progress it here.
    private void Daily(string _action, JsonObject _d, JsonObject u)
    {
        switch (_action)
        {
            case "daily/renew":
                JsonArray dms = new JsonArray();
                foreach (string sku in Skus("social.json", "dailyMissions")) dms.Add(new JsonObject { ["sku"] = sku, ["status"] = "RUNNING", ["progress"] = "0" });
                u["daily"] = new JsonObject { ["status"] = "RUNNING", ["startingTime"] = Now * 1000, ["missions"] = dms };
                break;
            case "daily/sync":
                if (_d["missions"]?["missions"] is JsonArray synced && u["daily"] is JsonObject) u["daily"]["missions"] = synced.DeepClone();
                break;
            case "daily/expired":
                if (u["daily"] is JsonObject) u["daily"]["status"] = "EXPIRED";
                break;
            case "daily/rewarded":
                JsonObject dm = (u["daily"]?["missions"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(x => S(x, "sku") == S(_d, "sku"));
                if (dm != null && S(dm, "status") == "COMPLETED")
                {
                    dm["status"] = "COLLECTED";
                    string[] rw = (S(_d, "reward") ?? "").Split(':');
                    string key = rw[0] == "sc" ? "softCurrency" : rw[0] == "pc" ? "premiumCurrency" : rw[0];
                    if (rw.Length == 2 && u[key] != null) u[key] = L(u[key]) + L(JsonValue.Create(rw[1]));
                }
                break;
        }
    }

    private static JsonObject FindShip(JsonObject _u, long _sid)
    {
        JsonArray ships = _u["ships"] as JsonArray;
        return ships == null ? null : ships.OfType<JsonObject>().FirstOrDefault(x => L(x["sid"]) == _sid);
    }

    // The ship's rooms other than the empty ones.
    private List<string> Rooms(JsonObject _ship)
    {
        JsonObject defs = Rules("rooms.json")["rooms"] as JsonObject;
        return ((_ship?["rooms"] as JsonArray) ?? new JsonArray()).Select(r => r?.ToString()).Where(r => r != null && S(defs?[r] as JsonObject ?? new JsonObject(), "type") != "empty").ToList();
    }

    // What the game adds to the inventory when it gets or upgrades a ship: its default skin and the default parts its level (levelId) shows, part i from level 2i.
    private void AddDefaultTuning(JsonObject _u, string _shipSku)
    {
        JsonObject ships = Rules("ships.json");
        JsonNode ship = ships["ships"]?[_shipSku ?? ""];
        JsonObject defaults = (ships["shipDefaults"] as JsonObject ?? new JsonObject()).Select(kv => kv.Value as JsonObject).FirstOrDefault(d => S(d, "shipName") == ship?["shipName"]?.ToString()) ?? new JsonObject();
        List<string> tuning = new List<string> { S(defaults, "defaultSkin") };
        for (int i = 1; 2 * i <= L(ship?["levelId"]); i++) tuning.Add(S(defaults, "defaultPart" + i));
        foreach (string t in tuning.Where(t => t != null && L(_u["inventory"]?["tuning"]?[t]) == 0)) AddToInventory(_u, t, 1, "tuning");
    }

    // The user's inventory of rooms (or of the kind given), as the universe gives it to the game.
    private static void AddToInventory(JsonObject _u, string _sku, long _n, string _kind = "room")
    {
        JsonObject inv = _u["inventory"] as JsonObject;
        if (inv == null) _u["inventory"] = inv = new JsonObject { ["room"] = new JsonObject(), ["item"] = new JsonObject(), ["tuning"] = new JsonObject() };
        JsonObject ofKind = inv[_kind] as JsonObject;
        if (ofKind == null) inv[_kind] = ofKind = new JsonObject();
        ofKind[_sku] = L(ofKind[_sku]) + _n;
    }

    private static void PutShip(JsonObject _u, JsonObject _ship)
    {
        JsonArray ships = _u["ships"] as JsonArray;
        JsonObject old = FindShip(_u, L(_ship["sid"]));
        // The game's ship has no state (upgrade...): what it does not send stays.
        foreach (var kv in old ?? new JsonObject()) if (!_ship.ContainsKey(kv.Key)) _ship[kv.Key] = kv.Value?.DeepClone();
        if (old != null) ships.Remove(old);
        ships.Add(_ship);
    }

    // End of a PvP battle: elo and wins kept with the player.
    public int RecordBattle(Player _p, bool _won, int _deltaElo)
    {
        lock (sync)
        {
            _p.User["elo"] = L(_p.User["elo"]) + _deltaElo;
            string k = _won ? "totalWins" : "totalLosses";
            _p.User[k] = L(_p.User[k]) + 1;
            _p.User["leagueScore"] = Math.Max(0, L(_p.User["leagueScore"]) + _deltaElo);
            if (_won) FactionWarWin(_p.User);
            JsonArray dms = S(_p.User["daily"] as JsonObject ?? new JsonObject(), "status") == "RUNNING" ? _p.User["daily"]["missions"] as JsonArray : null;
            foreach (JsonObject m in dms?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
            {
                JsonNode def = Rules("social.json")["dailyMissions"]?[S(m, "sku")];
                string goal = def?["goal"]?.ToString();
                if (S(m, "status") != "RUNNING" || !(goal == "PvpFinish" || (_won && goal == "PvpWin"))) continue;
                m["progress"] = (L(m["progress"]) + 1).ToString();
                if (L(m["progress"]) >= L(def["goalAmount"])) m["status"] = "COMPLETED";
            }
            return (int)L(_p.User["elo"]);
        }
    }

    // In a league once the player has fought in PvP: the league of the highest lower bound the score reaches.
    private string League(JsonObject _u)
    {
        return L(_u["totalWins"]) + L(_u["totalLosses"]) == 0 ? "" : ((Rules("social.json")["leagues"] as JsonObject) ?? new JsonObject()).Where(b => L(b.Value["minScore"]) <= L(_u["leagueScore"])).OrderBy(b => L(b.Value["minScore"])).Select(b => b.Key).LastOrDefault();
    }

    // The player's league and league score.
    public string League(Player _p, out long _score)
    {
        lock (sync)
        {
            _score = L(_p.User["leagueScore"]);
            return League(_p.User);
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
