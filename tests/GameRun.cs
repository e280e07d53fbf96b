extern alias server;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Runs the program as the player does: a fresh data folder, the server stand-in on 127.0.0.1 when online, scene 0, frames.
public static class GameRun
{
    static server::GameServer gameServer;
    static string serverUrl;
    public static string DataPath;

    // sameServer: a second device, with its own data folder, against the server already running.
    public static void Start(bool online, string serverResources = null, bool sameServer = false)
    {
        // Each start gets a new server, unless this is a second device against the one already
        // running.
        if (gameServer != null && !sameServer) gameServer.Stop();
        gameServer = sameServer ? gameServer : null;
        // A new folder for every start, so that no start reads another's data.
        DataPath = Path.Combine(Path.GetTempPath(), "sandstorm-test-" + Guid.NewGuid().ToString("N"));
        // Two free ports of the system, the HTTP API's and the PvP socket's.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0), probePvP = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        probePvP.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port, pvpPort = ((IPEndPoint)probePvP.LocalEndpoint).Port;
        // The probes are stopped at once so that the server can bind those ports.
        probe.Stop();
        probePvP.Stop();
        // Offline, no server runs, but the URL is still built from the probed port.
        if (online && gameServer == null)
        {
            gameServer = new server::GameServer(port, pvpPort, serverResources ?? Program.ResourcesRoot());
            gameServer.Start();
        }
        // With sameServer, the running server's port is used, not the one just probed.
        serverUrl = "http://127.0.0.1:" + (gameServer == null ? port : gameServer.Port);
        Restart(online);
    }

    // The player starts the program again, on the same data folder and server.
    public static void Restart(bool online)
    {
        NewProcess();
        Program.Start(DataPath, !online, serverUrl);
    }

    // The previous run quits (Host.Reset sends OnApplicationQuit); a new process starts with its shutdown flags down.
    static void NewProcess()
    {
        Host.Reset();
        // The quit just sent leaves these static flags raised. Left up, the new run would act as
        // if it were still quitting.
        foreach (Type t in new[] { typeof(InstanceManager), typeof(RealTimeNetwork), typeof(DebugConsole) })
            t.GetField("isShuttingDown", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, false);
        // The singletons are dropped so that the new run builds them afresh.
        foreach (Type t in new[] { typeof(EventManager), typeof(Session), typeof(DefinitionsManager) })
            t.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        // The language is chosen again at start.
        Localization.language = null;
        // A tutorial left before the energy bar starts leaves the player's energy switch off; a new process has it on.
        ShipController.loadManaPlayer = true;
        // The social platforms manager (kept across the game's own restarts) and the sign-in record start afresh.
        typeof(InstanceManager).GetField("socialPlatformsManager", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Facebook.Unity.FB.Calls.Clear();
    }

    // The served data, with a file written over it or beside it (the server's answers customizer.json, config.json).
    public static string ServedWith(string _file, string _json)
    {
        // The files are served from a copy, so the shared resources are never written.
        string copy = Path.Combine(Path.GetTempPath(), "sandstorm-served-" + Guid.NewGuid().ToString("N"));
        foreach (string f in Directory.GetFiles(Program.ResourcesRoot(), "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(copy, Path.GetRelativePath(Program.ResourcesRoot(), f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        // This writes over the copied file of that name, or beside the copied files when no such
        // file exists.
        File.WriteAllText(Path.Combine(copy, _file), _json);
        return copy;
    }

    /// <summary>
    /// Ticks until done holds, at most maxFrames. The result is one last read, so a condition met
    /// on the last frame still counts.
    /// </summary>
    public static bool TickUntil(Func<bool> done, int maxFrames = 20000)
    {
        // A frame takes at least a millisecond, so that answers of real HTTP come within a number of frames. The condition, which may read the
        // server's state, is read while the server answers no request.
        Func<bool> read = () => { lock (gameServer?.Sync ?? new object()) return done(); };
        for (int i = 0; i < maxFrames && !read(); i++)
        {
            Host.Tick();
            System.Threading.Thread.Sleep(1);
        }
        return read();
    }

    // The player starts the program and lands.
    public static void Land(bool online, string serverResources = null)
    {
        Start(online, serverResources);
        Assert.True(TickUntil(() => Landed, 30000), "the user did not land");
    }

    // The player starts the program again, on the same data folder and server, and lands.
    public static void LandAgain(bool online)
    {
        Restart(online);
        Assert.True(TickUntil(() => Landed, 30000), "the user did not land again");
    }

    // The server stand-in the game plays against, and the player it keeps for the game's user.
    internal static server::GameServer Server
    {
        get { return gameServer; }
    }

    internal static server::GameServer.Player ServerPlayer
    {
        // The server keeps players by the uid the game got from it.
        get { return gameServer.GetPlayer(InstanceManager.RequestNetwork.uid); }
    }

    // The player's state (the user, the flags) as the server keeps it, or offline as the game's offline network keeps it on the device, changed
    // by change before the player's next start.
    public static void ChangeState(bool online, Action<JsonObject, JsonObject> change)
    {
        if (online)
        {
            // Online, the server's objects are changed in place; the game sees the change at its
            // next start.
            change(ServerPlayer.User, ServerPlayer.Flags);
            return;
        }
        // Offline, the state is JSON kept under "offlineUniverse"; it is parsed, changed and
        // written back.
        JsonObject state = JsonNode.Parse(PlayerPrefs.GetString("offlineUniverse")).AsObject();
        change(state["user"].AsObject(), state["flags"].AsObject());
        PlayerPrefs.SetString("offlineUniverse", state.ToJsonString());
    }

    // What the game logs (its Debug output goes to the standard output) while _run runs.
    public static string Logged(Action _run)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            _run();
        }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    public static bool Landed
    {
        get { return InstanceManager.FlowManager != null && InstanceManager.FlowManager.IsReady && Session.Instance.loadingLevel == null && UISceneController.Instance != null; }
    }
}
