// Stand-in for the Unity player: starts the game from scene 0 of BuildSettings.scenes and runs frames, printing the game's log.
// Usage: UnityPlayer [frames] [--offline] [--data <folder>] [--port <port>]
extern alias server;
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = 600;
        bool offline = false;
        int port = 7780;
        string data = Path.Combine(Path.GetTempPath(), "sandstorm-player");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--offline") offline = true;
            else if (args[i] == "--data") data = args[++i];
            else if (args[i] == "--port") port = int.Parse(args[++i]);
            else frames = int.Parse(args[i]);
        }
        server::GameServer gameServer = offline ? null : new server::GameServer(port, port + 1, ResourcesRoot());
        if (gameServer != null) gameServer.Start();
        // The loading scene's download ends with the game's own data callback, told in the "data" step.
        ResourceLoader.onDataUpdated += (error, type) => downloaded = error ? "download failed: the shipped data" : "assets table and data downloaded and saved";
        Start(data, offline, "http://127.0.0.1:" + port);
        // Frames at the player's pace: one every FrameDelta of real time.
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        // Runs only the given number of frames, 600 by default, then exits, where the Unity player
        // keeps running until the application quits.
        for (int i = 1; i <= frames; i++)
        {
            Host.Tick();
            LogStartSteps();
            int wait = (int)(i * Host.FrameDelta * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0) System.Threading.Thread.Sleep(wait);
        }
        Console.WriteLine("[UnityPlayer] " + Host.FrameCount + " frames, scene " + Host.ActiveScene);
        if (gameServer != null) gameServer.Stop();
        Environment.Exit(0);
        return 0;
    }

    // The steps of the start as they happen (the game's own log is silent in its release build).
    static readonly string[] steps = { "managers", "data", "definitions", "policy", "login", "universe", "landed" };
    static int step;
    static string downloaded;

    static void LogStartSteps()
    {
        while (step < steps.Length)
        {
            string line = Step(steps[step]);
            if (line == null) return;
            Console.WriteLine("[UnityPlayer] frame " + Host.FrameCount + ": " + line);
            step++;
        }
    }

    static string Step(string name)
    {
        RequestNetwork rn = InstanceManager.RequestNetwork;
        UserData user = InstanceManager.MyUserData;
        switch (name)
        {
            case "managers": return InstanceManager.FlowManager == null || rn == null ? null : "InstanceManager created its managers, network " + (rn.IsOnline() ? "online" : "offline");
            case "data": return !rn.IsOnline() ? "offline: the shipped data" : downloaded;
            case "definitions": return DefinitionsManager.Instance.IsReady() ? "definitions loaded, language " + Localization.language : null;
            case "policy": return InstanceManager.SettingsManager.HasToShowNewPolicy() ? null : "policy accepted";
            case "login": return rn.IsLogged() ? "logged in, user " + rn.i_uid : null;
            case "universe": return user.currentShip == null ? null : "universe: ship " + user.currentShip.sku + " of " + user.availableShips.Count + ", soft " + user.softCurrency + ", premium " + user.premiumCurrency;
            default: return InstanceManager.FlowManager.IsReady && Session.Instance.loadingLevel == null && UISceneController.Instance != null ? "landed in " + InstanceManager.FlowManager.GetCurrentScene() + " (" + Host.ActiveScene + ")" : null;
        }
    }

    // The game's shipped Resources folder, found upwards from the program.
    public static string ResourcesRoot()
    {
        for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string path = Path.Combine(dir.FullName, "003_Assets", "Resources");
            if (Directory.Exists(path)) return path;
        }
        throw new DirectoryNotFoundException("003_Assets/Resources");
    }

    // Loads scene 0 as the player does, with the game's server setting pointed at the given address.
    public static void Start(string dataPath, bool offline, string serverUrl)
    {
        Host.Reset();
        Host.ResourcesRoots.Clear();
        Host.ResourcesRoots.Add(ResourcesRoot());
        Host.PersistentDataPath = dataPath;
        Directory.CreateDirectory(dataPath);
        // The Unity player never writes this preference itself; here it is set before scene 0
        // loads.
        PlayerPrefs.SetString(RequestNetworkOnline.KEY_SERVER_URL, serverUrl);
        SceneList.Register();
        if (offline) InstanceManager.SetRequestNetwork(false);
        Host.LoadScene(BuildSettings.GetSceneByIndex(0));
    }
}
