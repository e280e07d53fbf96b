// Stand-in for the Unity player: the scenes of BuildSettings.scenes, each with the root scripts the game's code shows it holds.
using System;
using UnityEngine;

public static class SceneList
{
    static readonly Type[] flowScene = { typeof(MainCamera), typeof(UISceneController) };
    static readonly Type[] worldMap = { typeof(MainCamera), typeof(UISceneController), typeof(WorldMapAndNavigationController), typeof(PvPFightManager) };
    static readonly Type[] tavern = { typeof(MainCamera), typeof(UISceneController), typeof(TavernUI) };
    static readonly Type[] city = { typeof(CityMainCamera), typeof(UISceneController), typeof(CityUI), typeof(NewHangarUI) };

    // The scene's main camera (tagged MainCamera, as Camera.main looks for).
    public class MainCamera : MonoBehaviour
    {
        void Awake()
        {
            gameObject.tag = "MainCamera";
            gameObject.AddComponent<Camera>();
        }
    }

    // The city's main camera is the CityCamera.
    [RequireComponent(typeof(Camera))]
    public class CityMainCamera : CityCamera
    {
        void OnEnable() { gameObject.tag = "MainCamera"; }
    }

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
            case "LoadingScene": return new[] { typeof(LoadingScene) };
            case "LoginScene": return new[] { typeof(LoginUI) };
            case "MoviePlayer": return new[] { typeof(MainCamera), typeof(UISceneController), typeof(MoviePlayer) };
            case "Empty": return new[] { typeof(EmptyScene) };
            case "PvPLoading": return flowScene;
            case "Profiler": return new[] { typeof(ProfilerSceneManager) };
        }
        if (path.Contains("/WorldMap/")) return worldMap;
        if (path.Contains("/Taverns/")) return tavern;
        return city;
    }
}
