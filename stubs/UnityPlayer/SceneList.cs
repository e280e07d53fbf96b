// Stand-in for the Unity player: the scenes of BuildSettings.scenes, each with the root scripts the game's code shows it holds.
using System;
using UnityEngine;

public static class SceneList
{
    static readonly Type[] flowScene = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI) };
    static readonly Type[] worldMap = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(WorldMapScene), typeof(PvPFightManager), typeof(NavigationController), typeof(DefaultTraveler), typeof(WorldMapAndNavigationController) };
    static readonly Type[] tavern = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI), typeof(TavernScene), typeof(TavernUI) };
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
        }
    }

    // The world map scene's map-and-missions prefab field holds the game's prefab.
    public class WorldMapScene : MonoBehaviour
    {
        public WorldMapAndNavigationController map;

        void Awake()
        {
            map.mapAndMissionsPrefab = Resources.Load("WorldMapAndMissionsController") as GameObject;
        }
    }

    // The tavern's table button prefab field holds the game's prefab.
    public class TavernScene : MonoBehaviour
    {
        public TavernUI tavern;

        void Awake()
        {
            tavern.tableButtonPrefab = Resources.Load("TableButton") as GameObject;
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
        Host.PrefabScripts["WaitingCircle"] = typeof(Popup);
        Host.PrefabScripts["PackRoom"] = typeof(PopupRewardsPack);
        Host.PrefabScripts["PopInfoShip"] = typeof(PopupInfoShip);
        Host.PrefabScripts["PopInfoLeagues"] = typeof(PopupInfoLeagues);
        Host.BlankContent[typeof(ShipView)] = ShipSlots;
        Host.BlankContent[typeof(CustomizationUI)] = CustomizationLinks;
        foreach (string path in BuildSettings.scenes)
        {
            string name = BuildSettings.GetSceneNameFromFullPath(path);
            Host.SceneNames.Add(name);
            Host.RegisterScene(name, RootScripts(name, path));
        }
    }

    // A ship's view holds the slots ShipData.GetValidSlots takes: a special one, and attack and defense ones as many as a ship of the rules has.
    static void ShipSlots(Component _view)
    {
        ShipView view = (ShipView)_view;
        int attack = 0, defense = 0;
        foreach (DefinitionNode d in DefinitionsManager.Instance.GetDefinitions("ships").Values)
        {
            attack = Math.Max(attack, d.GetAsInt("maxAttackRooms", 0));
            defense = Math.Max(defense, d.GetAsInt("maxDefenseRooms", 0));
        }
        for (int i = 0; i < 1 + attack + defense; i++)
        {
            SlotView slot = new GameObject("slot" + i) { transform = { parent = view.transform } }.AddComponent<SlotView>();
            slot.slotType = i == 0 ? SlotView.ESlotType.SPECIAL : i <= attack ? SlotView.ESlotType.ATTACK : SlotView.ESlotType.DEFENSE;
            view.slots.Add(slot);
        }
    }

    // The tuning screen's pages and scroll point back at it, and the pieces page scrolls the screen's scroll.
    static void CustomizationLinks(Component _ui)
    {
        CustomizationUI ui = (CustomizationUI)_ui;
        if (ui.scrollView == null || ui.scrollView.customizationUI == null) return;
        foreach (CustomizationUI other in new[] { ui.scrollView.customizationUI, ui.skinsPage.customizationUI, ui.piecesPage.customizationUI }) UnityEngine.Object.DestroyImmediate(other.gameObject);
        UnityEngine.Object.DestroyImmediate(ui.piecesPage.scrollPanel.gameObject);
        ui.scrollView.customizationUI = ui.skinsPage.customizationUI = ui.piecesPage.customizationUI = ui;
        ui.piecesPage.scrollPanel = ui.scrollView;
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
