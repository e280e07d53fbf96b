// Stand-in for the Unity player: the scenes of BuildSettings.scenes, each with the root scripts the game's code shows it holds.
using System;
using UnityEngine;

public static class SceneList
{
    static readonly Type[] flowScene = { typeof(UISceneController) };
    static readonly Type[] worldMap = { typeof(UISceneController), typeof(WorldMapAndNavigationController), typeof(PvPFightManager) };
    static readonly Type[] tavern = { typeof(UISceneController), typeof(TavernUI) };
    static readonly Type[] city = { typeof(UISceneController), typeof(CityUI), typeof(NewHangarUI), typeof(CityCamera) };

    public static void Register()
    {
        Host.SceneNames.Clear();
        foreach (string path in BuildSettings.scenes)
        {
            string name = BuildSettings.GetSceneNameFromFullPath(path);
            Host.SceneNames.Add(name);
            Host.RegisterScene(name, RootScripts(name, path));
        }
    }

    static Type[] RootScripts(string name, string path)
    {
        switch (name)
        {
            case "LaunchScene": return new[] { typeof(LaunchPermissionController) };
            case FlowManager.SCENE_LOADING: return new[] { typeof(LoadingScene) };
            case FlowManager.SCENE_LOGIN: return new[] { typeof(LoginUI) };
            case FlowManager.SCENE_MOVIE: return new[] { typeof(UISceneController), typeof(MoviePlayer) };
            case FlowManager.SCENE_EMPTY: return new[] { typeof(EmptyScene) };
            case FlowManager.SCENE_PVP_LOADING: return flowScene;
            case "Profiler": return new[] { typeof(ProfilerSceneManager) };
        }
        if (path.Contains("/WorldMap/")) return worldMap;
        if (path.Contains("/Taverns/")) return tavern;
        return city;
    }
}
