// Stand-in for the Unity player: the scenes of BuildSettings.scenes, each with the root scripts the game's code shows it holds.
using System;
using System.Linq;
using UnityEngine;

public static class SceneList
{
    static readonly Type[] flowScene = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI) };
    static readonly Type[] worldMap = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(WorldMapScene), typeof(PvPFightManager), typeof(ExternalViewUI), typeof(NavigationController), typeof(DefaultTraveler), typeof(WorldMapAndNavigationController), typeof(OnlineBattleController) };
    static readonly Type[] tavern = { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI), typeof(TavernScene), typeof(TavernUI) };
    static readonly Type[] city = { typeof(CityMainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI), typeof(CityScene), typeof(CityUI), typeof(NewHangarUI) };

    // The scene's main camera (tagged MainCamera, as Camera.main looks for).
    public class MainCamera : MonoBehaviour
    {
        void Awake()
        {
            gameObject.tag = "MainCamera";
            gameObject.AddComponent<Camera>();
        }
    }

    // The scene UI's pieces as UISceneController reads them: under a UIRoot (and its panel) with a UICamera, the popups curtain is a widget, the speech players' anchors are set, the tutorial arrow has a root.
    public class SceneUI : MonoBehaviour
    {
        void Awake()
        {
            UISceneController ui = UISceneController.Instance;
            if (NGUITools.FindInParents<UIRoot>(ui.gameObject) == null) ui.gameObject.AddComponent<UIRoot>();
            if (ui.popupsCurtainTop.GetComponent<UIWidget>() == null) ui.popupsCurtainTop.AddComponent<UISprite>();
            foreach (SpeechPlayer player in new SpeechPlayer[] { ui.speechPlayerMission, ui.speechPlayerBattleFeedback })
            {
                SpeechViewAnchors anchors = player.GetComponent<SpeechViewAnchors>() ?? player.gameObject.AddComponent<SpeechViewAnchors>();
                foreach (System.Reflection.FieldInfo f in typeof(SpeechViewAnchors).GetFields())
                    if (f.FieldType == typeof(Transform) && f.GetValue(anchors) == null) f.SetValue(anchors, new GameObject(f.Name) { transform = { parent = anchors.transform } }.transform);
            }
            if (ui.tutorialArrowPrefab.transform.childCount == 0) new GameObject("root").transform.parent = ui.tutorialArrowPrefab.transform;
            ui.tutorialArrowPrefab.SetActive(false); // a template: only its copy is shown
            if (ui.GetComponent<UICamera>() == null) ui.gameObject.AddComponent<Camera>().gameObject.AddComponent<UICamera>().GetComponent<Camera>().orthographic = true;
            // The top bar's profile, shop and currency buttons are buttons, which the game switches off and on.
            TopUI top = UnityEngine.Object.FindObjectOfType<TopUI>();
            if (top != null)
                foreach (GameObject button in new[] { top.profileButton, top.shopBtn, top.softCurrency, top.pCurrency })
                    if (button.GetComponent<VALLARAButton>() == null) button.AddComponent<VALLARAButton>();
            if (top != null) AddTopBarUnlockMessages(top);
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
            // The PvP battle shows its HUD from the start (the map's controller, which hides it, is off).
            if (fight != null && InstanceManager.PvPFlowManager.State == PvPFlowManager.PvPFlowState.BATTLE)
                foreach (ExternalViewUI hud in Resources.FindObjectsOfTypeAll<ExternalViewUI>()) hud.gameObject.SetActive(true);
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

    // The tavern's table button prefab field holds the game's prefab, a table for each difficulty of side mission, and the map prefab;
    // its camera plays the entry pass and moves to a table tapped.
    public class TavernScene : MonoBehaviour
    {
        public TavernUI tavern;

        void Awake()
        {
            tavern.tableButtonPrefab = Resources.Load("TableButton") as GameObject;
            tavern.tablePositions = new[] { "easy", "mid", "hard" }.Select(d => new GameObject("Table_" + d) { transform = { parent = transform } }.transform).ToArray();
            Camera.main.gameObject.AddComponent<TweenPosition>();
            tavern.mapAndNavigationPrefab = Resources.Load("WorldMapAndNavigationController") as GameObject;
        }
    }

    // The city's map button opens the map prefab; its main buttons are the ones it shows, hides and switches on and off together. The city's
    // arena and tavern buttons (their speech's button), and the hangar's ship options and fleet button, tell what unlocks them.
    public class CityScene : MonoBehaviour
    {
        public CityUI city;
        public NewHangarUI hangar;

        void Awake()
        {
            city.mapAndNavigationPrefab = Resources.Load("WorldMapAndNavigationController") as GameObject;
            city.mainButtons.AddRange(new[] { city.arenaButton, city.hangarButton, city.tavernButton, city.mapButton });
            AddUnlockMessage(city.arenaButton.speechRoot.GetComponentInChildren<VALLARAButton>().gameObject, MessageToUnlock.ECustomMessages.ARENA);
            AddUnlockMessage(city.tavernButton.speechRoot.GetComponentInChildren<VALLARAButton>().gameObject, MessageToUnlock.ECustomMessages.TAVERN);
            ShipOptionButtons options = hangar.infoPanel.shipOptions;
            AddUnlockMessage(options.buyBtn, MessageToUnlock.ECustomMessages.SHIP_LOCKED);
            AddUnlockMessage(options.tunningBtn, MessageToUnlock.ECustomMessages.HANGAR_SHIP_CUSTOMIZATION);
            AddUnlockMessage(options.upgradeBtn, MessageToUnlock.ECustomMessages.HANGAR_SHIP_UPGRADE);
            AddUnlockMessage(options.editBtn, MessageToUnlock.ECustomMessages.HANGAR_SHIP_MANAGE);
            AddUnlockMessage(hangar.FleetManagementButtonGO, MessageToUnlock.ECustomMessages.FLEET_MANAGEMENT);
        }
    }

    // A button that the game greys tells, tapped, what unlocks it: its MessageToUnlock (a child, taking the button's collider's box) names its
    // case and shows its tooltip prefab, a label. One with _ownCollider keeps a collider of its own, always on (it shows nothing while the
    // button's is on).
    static void AddUnlockMessage(GameObject _button, MessageToUnlock.ECustomMessages _message, bool _ownCollider = false)
    {
        if (_button.GetComponentsInChildren<MessageToUnlock>(true).Length > 0) return;
        GameObject child = Host.PlainChild(_button, "MessageToUnlock");
        if (_ownCollider) child.AddComponent<BoxCollider>();
        MessageToUnlock unlock = child.AddComponent<MessageToUnlock>();
        unlock.customMessage = _message;
        unlock.messageToUnlockPrefab = Resources.Load("Prefabs/UI/TooltipUnlock") as GameObject;
    }

    // The top bar's shop and profile buttons tell what unlocks them.
    static void AddTopBarUnlockMessages(TopUI _top)
    {
        AddUnlockMessage(_top.shopBtn, MessageToUnlock.ECustomMessages.SHOP);
        AddUnlockMessage(_top.profileButton, MessageToUnlock.ECustomMessages.PROFILE);
    }

    // The city's main camera is the CityCamera; its view points stand in the scene, in front of the ship (at the origin).
    [RequireComponent(typeof(Camera))]
    public class CityMainCamera : CityCamera
    {
        void OnEnable()
        {
            gameObject.tag = "MainCamera";
            foreach (Transform t in new[] { mainPosition, hangarPosition, editPosition })
                if (t.parent == transform) { t.parent = null; t.position = new Vector3(0f, 0f, -20f); }
        }
    }

    public static void Register()
    {
        Host.SceneNames.Clear();
        Host.PrefabScripts["WaitingCircle"] = typeof(Popup);
        Host.PrefabScripts["PackRoom"] = typeof(PopupRewardsPack);
        Host.PrefabScripts["PopInfoShip"] = typeof(PopupInfoShip);
        Host.PrefabScripts["PopInfoLeagues"] = typeof(PopupInfoLeagues);
        Host.BlankContent[typeof(CustomizationUI)] = CustomizationLinks;
        Host.PrefabScripts["PopupUnboltDone"] = typeof(PopupMessage);
        // The battle's pause button opens the settings as the pause menu, which holds the surrender button.
        Host.PrefabScripts["PopupPause"] = typeof(SettingsUI);
        // The loading widget shows a terrain and its fill for each of the map's territories.
        Host.BlankContent[typeof(LoadingWidget)] = w => { ((LoadingWidget)w).terrains = Pieces<UI2DSprite>(w, "terrain", 6); ((LoadingWidget)w).filleds = Pieces<UI2DSprite>(w, "filled", 6); };
        Host.PrefabMade = PrefabContent;
        Host.BlankContent[typeof(UICamera)] = c => c.gameObject.AddComponent<Camera>().orthographic = true;
        // A button's line animation plays on its own sprite.
        Host.BlankContent[typeof(ButtonLineAnimation)] = c => c.gameObject.AddComponent<UISprite>();
        // A room's button has a row of three dots, each a square in its border, for the room's upgrade levels.
        Host.BlankContent[typeof(RoomButton)] = c => { ((RoomButton)c).roomOrderSquares = Pieces<UISprite>(c, "square", 3); ((RoomButton)c).roomOrderBorders = Pieces<UISprite>(c, "border", 3); };
        // The missions log's rows show a mission each; a side mission's row, a box as wide as the log, is swiped away to remove it.
        Host.BlankContent[typeof(MissionsLog)] = c =>
        {
            Host.PrefabScript<MissionInfoInLogView>(Apart(((MissionsLog)c).mainMissionInfoPrefab));
            Host.PrefabScript<MissionInfoInLogView>(Apart(((MissionsLog)c).sideMissionInfoPrefab)).m_DragToRemove = true;
            Host.PrefabScript<BoxCollider>(((MissionsLog)c).sideMissionInfoPrefab).size = new Vector3(512f, 128f, 1f);
        };
        // The jump's lightning spans its limits (start, end, height); the minimap draws its path with a line material.
        Host.BlankContent[typeof(LightningController)] = c => ((LightningController)c).limits = new[] { "start", "end", "height" }.Select(n => Host.PrefabChild(c.gameObject, n).transform).ToArray();
        Host.BlankContent[typeof(WorldMinimapController)] = c => ((WorldMinimapController)c).lineMaterial = new Material(Shader.Find("Sprites/Default"));
        // A mission's bookmark on the map plays its presentation with its tween, which tells it when it has played.
        Host.BlankContent[typeof(MapNodeBookmark)] = c => EventDelegate.Add(((MapNodeBookmark)c).animTween.onFinished, new EventDelegate((MapNodeBookmark)c, "OnBookmarkPresentationDone"));
        Host.RuntimeFields.Add("EditShipSlot.asignedButton");
        Host.RuntimeFields.Add("RoomButton.editShipUI");
        Host.InactiveRoots.Add(typeof(ExternalViewUI));
        Host.PrefabScripts["empty_room"] = typeof(RoomView);
        Host.PrefabScripts["room_laser"] = typeof(WeaponRoomView);
        Host.PrefabScripts["room_shield"] = typeof(SupportRoomView);
        Host.PrefabScripts["room_special"] = typeof(SpecialRoomView);
        Host.PrefabScripts["room_drone"] = typeof(DroneRoomView);
        // A ship part's prefab holds the piece that shows its level.
        foreach (string part in new[] { "part_fighter_1", "part_cruiser_1", "part_fighter_red" }) Host.PrefabScripts[part] = typeof(LevelPiece);
        foreach (string path in BuildSettings.scenes)
        {
            string name = BuildSettings.GetSceneNameFromFullPath(path);
            Host.SceneNames.Add(name);
            Host.RegisterScene(name, RootScripts(name, path));
        }
    }

    // What the game's code shows a prefab holds.
    static void PrefabContent(string path, GameObject go)
    {
        // The map that a settlement's map button opens shows the map-and-missions prefab.
        WorldMapAndNavigationController map = go.GetComponent<WorldMapAndNavigationController>();
        if (map != null)
        {
            map.mapAndMissionsPrefab = Resources.Load("WorldMapAndMissionsController") as GameObject;
            map.topPrefab = Resources.Load("TopUI") as GameObject;
        }
        // The top bar's profile, shop and currency buttons are buttons, which the game switches off and on.
        TopUI top = go.GetComponent<TopUI>();
        if (top != null)
        {
            foreach (GameObject button in new[] { top.profileButton, top.shopBtn, top.softCurrency, top.pCurrency }) Host.PrefabScript<VALLARAButton>(button);
            AddTopBarUnlockMessages(top);
        }
        if (go.name == "PopupPause") go.GetComponent<SettingsUI>().isPauseMenu = true;
        // The tooltip that tells what unlocks a greyed button shows a label.
        if (go.name == "TooltipUnlock") Host.PrefabScript<UILabel>(Host.PrefabChild(go, "Label"));
        // The coins' and gems' purchase popups show their prefabs' own titles.
        if (go.name == "PopupBuySC") Host.PrefabScript<UILocalize>(go.GetComponent<PopupBuySC>().m_title.gameObject).key = "TID_IU_POPUP_NOT_ENOUGH_SC_NAME";
        if (go.name == "PopupBuyPC") Host.PrefabScript<UILocalize>(go.GetComponent<PopupBuyPC>().m_title.gameObject).key = "TID_IU_POPUP_NOT_ENOUGH_PC_B_NAME";
        // The unbolt outcome shows each resource gained with its icon and amount.
        if (go.name == "PopupUnboltDone")
        {
            foreach (string n in new[] { "R1", "R2", "R3" })
            {
                GameObject r = Host.PrefabChild(go.GetComponent<PopupMessage>().resourcesAnchorGO, n);
                Host.PrefabScript<UISprite>(Host.PrefabChild(r, "Icon"));
                Host.PrefabScript<UILabel>(Host.PrefabChild(r, "Amount"));
            }
        }
        // A speech's character view and the background of its bodies slide in with their tweens, a reward body's currency scales in; the options
        // body's option view carries its script.
        if (go.name == "SpeechViewCharacterOnLeft")
        {
            Host.PrefabScript<SpeechEnterExitStrategy>(go);
            Host.PrefabScript<TweenPosition>(go);
        }
        SpeechBodyView body = go.GetComponent<SpeechBodyView>();
        if (body != null) Host.PrefabScript<TweenPosition>(body.background.gameObject);
        if (body is SpeechBodyOptionsSetView) Host.PrefabScript<SpeechBodyOptionView>(Apart(((SpeechBodyOptionsSetView)body).optionViewPrefab));
        if (body is SpeechBodyRewardView) Host.PrefabScript<TweenScale>(((SpeechBodyRewardView)body).currencyRoot);
        // A language's flag answers a tap and shows its background, image and name.
        LanguagesUI languages = go.GetComponent<LanguagesUI>();
        if (languages != null)
        {
            Host.PrefabScript<UIEventTrigger>(Apart(languages.flagPrefab));
            foreach (string n in new[] { "Background", "Image" }) Host.PrefabScript<UISprite>(Host.PrefabChild(languages.flagPrefab, n));
            Host.PrefabScript<UILabel>(Host.PrefabChild(languages.flagPrefab, "Label"));
        }
        // The notifications popup: its title and description under its root, a grid of items, each a label and a switch.
        NotificationsUI notifications = go.GetComponent<NotificationsUI>();
        if (notifications != null)
        {
            foreach (string n in new[] { "TitleLabel", "Description" }) Host.PrefabScript<UILabel>(Host.PrefabChild(Host.PrefabChild(go, "root"), n));
            Host.PrefabScript<UIGrid>(notifications.notificationsGrid);
            Host.PrefabScript<UILabel>(Host.PrefabChild(Apart(notifications.notificationItemPrefab), "Label"));
            Host.PrefabScript<NotificationItem>(notifications.notificationItemPrefab, false).notificationSwitch = Host.PrefabScript<UISwitch>(Host.PrefabChild(notifications.notificationItemPrefab, "Switch"));
        }
        // A sector's map holds a node view for each node of its sector (one for a link to another sector, named after it), each under its place.
        DefinitionNode sector = path.StartsWith("Prefabs/WorldMapSectors/") ? DefinitionsManager.Instance.GetDefinitionByVariable("sectors", "asset", go.name) : null;
        if (sector != null)
        {
            WorldMapView sectorView = Host.PrefabScript<WorldMap2DView>(go);
            foreach (Graph.Node n in InstanceManager.WorldMapManager.GetGraphBySector(sector.sku).GetNodes())
            {
                string name = n.Type == Graph.Node.EType.Link ? n.SectorSku : n.Sku;
                Host.PrefabScript<WorldMap2DNodeView>(Host.PrefabChild(Host.PrefabChild(sectorView.nodesRoot.gameObject, name), name));
            }
        }
        // The battle's feedback text carries its script and the tweens it plays.
        if (go.name == "MainFeedBackText")
        {
            Host.PrefabScript<MainFeedbackText>(go);
            Host.PrefabScript<TweenScale>(go);
            Host.PrefabScript<TweenAlpha>(go);
        }
        // The room popup's resources: R1, R2, R3 held, and their prices and the soft currency's; its rarity label in a box of its own.
        PopInfoRoom info = go.GetComponent<PopInfoRoom>();
        if (info != null)
        {
            info.upgradeResourcesStatusAnchorGO = new[] { "R1", "R2", "R3" }.Select(n => Host.PrefabChild(go, n)).ToArray();
            info.upgradeResourcesPriceAnchorGO = new[] { "R1", "R2", "R3", "SC" }.Select(n => Host.PrefabChild(go, n)).ToArray();
            info.rareText.transform.parent = Host.PrefabChild(go, "rarity").transform;
        }
        // The inbox's tabs are toggles of one group, each calling its tab's handler on a change; the daily missions' widget template carries its script, its icon's sprites an atlas.
        PopupInbox inbox = go.GetComponent<PopupInbox>();
        if (inbox != null)
        {
            foreach (var tab in new[] { (inbox.tabProfile, "OnTabProfileChange"), (inbox.tabCaptainLog, "OnTabCaptainLogChange"), (inbox.tabDailyMissions, "OnTabDailyMissionsChange") })
            {
                tab.Item1.group = 1;
                EventDelegate.Add(tab.Item1.onChange, new EventDelegate(inbox, tab.Item2));
            }
            DailyMissionWidget mission = Host.PrefabScript<DailyMissionWidget>(Apart(inbox.popupDailyMissionsBody.missionWidgetPrefab));
            foreach (UISprite icon in mission.icon.sprites) icon.atlas = Host.PrefabScript<UIAtlas>(Host.PrefabChild(icon.gameObject, "atlas"));
        }
        // The fleet popup's exploration template carries its widget, whose time label stands on its accept button.
        FleetUI fleet = go.GetComponent<FleetUI>();
        if (fleet != null)
        {
            FleetExploreWidget explore = Host.PrefabScript<FleetExploreWidget>(Apart(fleet.exploreWidgetGO));
            explore.Ready_MinutesLabel.transform.parent = explore.buttonAccept.transform;
        }
        // The arena's rankings popup: the leagues page is a prefab of its own, each league's icon three sprites; the factions tab has two bodies,
        // one to join a war (also shown once it is too late to join), one for the running war and its end, each with its widgets.
        RankingsPopup rankings = go.GetComponent<RankingsPopup>();
        if (rankings != null)
        {
            PopupLeagues leagues = Host.PrefabScript<PopupLeagues>(Apart(rankings.leaguesBody.popupLeaguesPrefab));
            leagues.mainMaintenanceGO.SetActive(false); // shown only by the maintenance page
            foreach (GameObject icon in new[] { leagues.league001Prefab, leagues.league002Prefab, leagues.league003Prefab }.Select(Apart))
                for (int i = 0; i < 3; i++) Host.PrefabScript<UISprite>(Host.PrefabChild(icon, "Sprite" + i));
            // The factions tab, greyed until the wars unlock, tells when. The arena greys it by its collider alone, which its MessageToUnlock
            // does not follow: that one has a collider of its own.
            AddUnlockMessage(rankings.factionsWarTab, MessageToUnlock.ECustomMessages.FACTIONS_WARS, true);
            FactionsWarBodyContainer war = rankings.factionsWarBody;
            war.joinWarBody = war.joinWarNotAllowedBody = WarBody<JoinFactionWarBody, FactionJoinOptionWidget>(war);
            RunningFactionWarBody running = WarBody<RunningFactionWarBody, FactionPositionWidget>(war);
            war.runningWarBody = war.warOverBody = war.warOverConfirmedBody = running;
            UserFrame frame = Host.PrefabScript<UserFrame>(Apart(running.userFramePrefab));
            foreach (string label in new[] { "Title", "Score" }) Host.PrefabScript<UILabel>(Host.PrefabChild(frame.warScoreGO, label));
            // The user frame's stamp of the faction's reward multiplier is a label.
            Host.PrefabScript<UILabel>(Host.PrefabChild(frame.infoRewardGO, "Multiplier"));
            // The top players' tab shows its Global and Region rankings by toggles of one group calling the leaderboard's handlers.
            foreach (var sub in new[] { ("Global", "OnGlobalTab"), ("Region", "OnRegionTab") })
            {
                UIToggle toggle = Host.PrefabScript<UIToggle>(Host.PrefabChild(rankings.leaderboardBody.topPlayerOptions, sub.Item1));
                toggle.group = 2;
                EventDelegate.Add(toggle.onChange, new EventDelegate(rankings.leaderboardBody, sub.Item2));
            }
        }
        // The shop's box of a pack is a PackShopButton, its voucher's circle in a box of its own; its tab button is a toggle of one group calling
        // the shop's CategoryTab.
        ShopUI shop = go.GetComponent<ShopUI>();
        if (shop != null)
        {
            Host.PrefabScript<PackShopButton>(Apart(shop.packShopButtonPrefab)).voucherCircle1Sprite.transform.parent = Host.PrefabChild(shop.packShopButtonPrefab, "voucher").transform;
            UIToggle tab = Host.PrefabScript<UIToggle>(shop.tabButtonPrefab);
            tab.group = 3;
            EventDelegate.Add(tab.onChange, new EventDelegate(shop, "CategoryTab"));
        }
        // A ship's prefab holds its ShipView with the slots of its rooms side by side: the special one, then as many attack and defense slots as its definition allows.
        DefinitionNode def = path.StartsWith("Prefabs/Ships/") ? DefinitionsManager.Instance.GetDefinitionByVariable("ships", "assetName", go.name) : null;
        if (def == null) return;
        ShipView view = Host.PrefabScript<ShipView>(Host.PrefabChild(go, "ShipView"));
        int attack = def.GetAsInt("maxAttackRooms", 0), defense = def.GetAsInt("maxDefenseRooms", 0);
        for (int i = 0; i < 1 + attack + defense; i++)
        {
            SlotView slot = Host.PrefabScript<SlotView>(Host.PrefabChild(view.gameObject, "slot_" + i), false);
            slot.slotType = i == 0 ? SlotView.ESlotType.SPECIAL : i <= attack ? SlotView.ESlotType.ATTACK : SlotView.ESlotType.DEFENSE;
            slot.transform.localPosition = new Vector3(i * 2f, 0f, 0f);
            slot.parentShip = view;
            view.slots.Add(slot);
        }
        // The ship's body is the target that another ship's strike collides with.
        Host.PrefabScript<ShipTarget>(view.shipBody);
        // A wrecked ship explodes over an area of its hull, with an explosion's particles.
        Host.PrefabChild(view.OnDestroyExplosionsRoot, "area");
        view.explosionParticles.Add(Resources.Load("Prefabs/Particles/ship_explosion") as GameObject);
    }

    // A body of the factions tab, its faction widget template carrying the widget's script.
    static T WarBody<T, W>(FactionsWarBodyContainer _war) where T : FactionsWarBody where W : FactionWidget
    {
        T body = Host.PrefabScript<T>(Host.PrefabChild(_war.gameObject, typeof(T).Name));
        Host.PrefabScript<W>(Apart(body.factionOptionWidgetPrefab));
        return body;
    }

    // A template that the code only instantiates is a prefab of its own, apart from the popup that holds it (not shown in it).
    static GameObject Apart(GameObject _template)
    {
        _template.transform.parent = null;
        return _template;
    }

    // A row of _count pieces of a widget, each a child named _name and its number.
    static T[] Pieces<T>(Component _widget, string _name, int _count) where T : Component
    {
        return Enumerable.Range(1, _count).Select(i => Host.PrefabScript<T>(Host.PrefabChild(_widget.gameObject, _name + i), false)).ToArray();
    }

    // The tuning screen's pages and scroll point back at it, and the pieces page scrolls the screen's scroll.
    static void CustomizationLinks(Component _ui)
    {
        CustomizationUI ui = (CustomizationUI)_ui;
        if (ui.scrollView == null || ui.piecesPage.scrollPanel == ui.scrollView) return;
        foreach (CustomizationUI other in new[] { ui.scrollView.customizationUI, ui.skinsPage.customizationUI, ui.piecesPage.customizationUI })
            if (other != null && other != ui) UnityEngine.Object.DestroyImmediate(other.gameObject);
        UnityEngine.Object.DestroyImmediate(ui.piecesPage.scrollPanel.gameObject);
        ui.scrollView.customizationUI = ui.skinsPage.customizationUI = ui.piecesPage.customizationUI = ui;
        ui.piecesPage.scrollPanel = ui.scrollView;
    }

    static Type[] RootScripts(string name, string path)
    {
        switch (name)
        {
            case "LaunchScene": return new[] { typeof(LaunchPermissionController) };
            case "LoadingScene": return new[] { typeof(UISceneController), typeof(SceneUI), typeof(LoadingScene) };
            case "LoginScene": return new[] { typeof(LoginUI) };
            case "MoviePlayer": return new[] { typeof(MainCamera), typeof(UISceneController), typeof(SceneUI), typeof(TopUI), typeof(MoviePlayer) };
            case "Empty": return new[] { typeof(UISceneController), typeof(SceneUI), typeof(EmptyScene) };
            case "PvPLoading": return flowScene;
            case "Profiler": return new[] { typeof(ProfilerSceneManager) };
        }
        if (path.Contains("/WorldMap/")) return worldMap;
        if (path.Contains("/Taverns/")) return tavern;
        return city;
    }
}
