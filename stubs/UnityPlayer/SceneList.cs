// Stand-in for the Unity player: the scenes of BuildSettings.scenes, each with the root scripts the game's code shows it holds.
using System;
using UnityEngine;

public static class SceneList
{
    static readonly Type[] flowScene = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI) };
    static readonly Type[] worldMap = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(WorldMapAndNavigationController), typeof(PvPFightManager), typeof(ExternalViewUI), typeof(NavigationController) };
    static readonly Type[] tavern = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI), typeof(TavernUI) };
    static readonly Type[] city = { typeof(CityMainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI), typeof(CityUI), typeof(NewHangarUI) };

    // The scene's main camera (tagged MainCamera, as Camera.main looks for).
    public class MainCamera : MonoBehaviour
    {
        void Awake()
        {
            gameObject.tag = "MainCamera";
            gameObject.AddComponent<Camera>();
        }
    }

    // The scene UI's pieces as UISceneController reads them: under a UIRoot with a UICamera, the popups curtain is a widget, the speech anchors are set, the tutorial arrow has a root.
    public class SceneUI : MonoBehaviour
    {
        void Awake()
        {
            UISceneController ui = UISceneController.Instance;
            if (NGUITools.FindInParents<UIRoot>(ui.gameObject) == null) ui.gameObject.AddComponent<UIRoot>();
            if (ui.popupsCurtainTop.GetComponent<UIWidget>() == null) ui.popupsCurtainTop.AddComponent<UISprite>();
            SpeechViewAnchors anchors = ui.speechPlayerMission.GetComponent<SpeechViewAnchors>() ?? ui.speechPlayerMission.gameObject.AddComponent<SpeechViewAnchors>();
            foreach (System.Reflection.FieldInfo f in typeof(SpeechViewAnchors).GetFields())
                if (f.FieldType == typeof(Transform) && f.GetValue(anchors) == null) f.SetValue(anchors, new GameObject(f.Name) { transform = { parent = anchors.transform } }.transform);
            if (ui.tutorialArrowPrefab.transform.childCount == 0) new GameObject("root").transform.parent = ui.tutorialArrowPrefab.transform;
            if (ui.GetComponent<UICamera>() == null) ui.gameObject.AddComponent<Camera>().gameObject.AddComponent<UICamera>();
        }

        // The scene's screens stand under the UI root and its camera.
        void OnLevelWasLoaded()
        {
            foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                if ((mb is UIMonoBehaviour || mb is TopUI) && mb.transform.parent == null) mb.transform.parent = UISceneController.Instance.transform;
            foreach (ExternalViewUI hud in Resources.FindObjectsOfTypeAll<ExternalViewUI>())
                if (hud.transform.parent == null && hud.gameObject.name == "ExternalViewUI") hud.transform.parent = UISceneController.Instance.transform;
            // The battle's player carries the player's commands.
            PvPFightManager fight = UnityEngine.Object.FindObjectOfType<PvPFightManager>();
            if (fight != null) fight.player1.GetComponent<ShipControl>();
        }
    }

    // The city's main camera is the CityCamera.
    [RequireComponent(typeof(Camera))]
    public class CityMainCamera : CityCamera
    {
        void OnEnable() { gameObject.tag = "MainCamera"; }
    }

    // A ship prefab: its ShipView below the root, with a special slot and slots for attack and defence rooms.
    static void ShipPrefab(GameObject root)
    {
        ShipView view = Host.PrefabChild<ShipView>(root, "ShipView");
        foreach (SlotView.ESlotType type in new[] { SlotView.ESlotType.SPECIAL, SlotView.ESlotType.ATTACK, SlotView.ESlotType.ATTACK, SlotView.ESlotType.ATTACK, SlotView.ESlotType.DEFENSE, SlotView.ESlotType.DEFENSE, SlotView.ESlotType.DEFENSE })
        {
            SlotView slot = Host.PrefabChild<SlotView>(view.gameObject, "slot");
            slot.slotType = type;
            slot.parentShip = view;
            view.slots.Add(slot);
        }
    }

    public static void Register()
    {
        Host.SceneNames.Clear();
        Host.PrefabScripts["WaitingCircle"] = typeof(Popup);
        Host.PrefabScripts["PackRoom"] = typeof(PopupRewardsPack);
        foreach (string ship in new[] { "ship_cruiser_1", "ship_fighter_1", "ship_fighter_2" }) Host.PrefabBuilders[ship] = ShipPrefab;
        Host.InactiveRoots.Add(typeof(ExternalViewUI));
        Host.PrefabScripts["empty_room"] = typeof(RoomView);
        Host.PrefabScripts["room_laser"] = typeof(WeaponRoomView);
        Host.PrefabScripts["room_shield"] = typeof(SupportRoomView);
        Host.PrefabScripts["room_special"] = typeof(SpecialRoomView);
        Host.PrefabScripts["room_drone"] = typeof(DroneRoomView);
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
            case "MoviePlayer": return new[] { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI), typeof(MoviePlayer) };
            case "Empty": return new[] { typeof(EmptyScene) };
            case "PvPLoading": return flowScene;
            case "Profiler": return new[] { typeof(ProfilerSceneManager) };
        }
        if (path.Contains("/WorldMap/")) return worldMap;
        if (path.Contains("/Taverns/")) return tavern;
        return city;
    }
}
