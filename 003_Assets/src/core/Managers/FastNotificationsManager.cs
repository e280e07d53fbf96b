/*
 * Game-facing front for FastNotificationsEngine. Awake and Update pass straight through to
 * RenderInit and RenderUpdate. The Launch_ helpers turn game events into a localized title, a body
 * and optionally an icon before queueing them. Sprite icons are given as 'atlas path:sprite name',
 * room icons load as prefabs, and ship, skin and part icons load as textures. Nothing shows until
 * Awake has found a UIRoot and Update is called every frame.
 */
using UnityEngine;

public class FastNotificationsManager
{
	private readonly FastNotificationsEngine fastNotificationsEngine = new FastNotificationsEngine();
	
	public FastNotificationsManager ()
	{
	}
	
	/// <summary>
	/// Must run before Update can show anything. Items launched earlier stay queued until then.
	/// </summary>
	public void Awake (GameObject fastNotificationPrefab, GameObject parentGameObject)
	{
		fastNotificationsEngine.RenderInit(fastNotificationPrefab, parentGameObject);
	}
	
	/// <summary>
	/// Call once per frame; all timing and tween checks happen here.
	/// </summary>
	public void Update ()
	{
		fastNotificationsEngine.RenderUpdate();
	}
	
	public bool IsThereAnyNotificationPending ()
	{
		return fastNotificationsEngine.IsThereAnyNotificationPending();
	}

	public void Launch (string titleStr, string bodyStr)
	{
		fastNotificationsEngine.Launch(titleStr, bodyStr);
	}
	
	public void Launch (string titleStr, string bodyStr, string iconName, FastNotificationsEngine.EIconType iconType)
	{
		fastNotificationsEngine.Launch(titleStr, bodyStr, iconName, iconType);
	}
	
	public void Launch_NewMission (Mission mission)
	{
		Launch(Localization.Get("TID_UI_NOTIFICATION_MISSION_ACCEPTED"), mission.GetTitle().Text);
	}
	
	/// <summary>
	/// Looks the sku up in mainMissions, then in sideMissions. If neither holds it, no notification
	/// is queued. For an accumKill goal, the body gets the progress appended, for example 'Title
	/// (10/10)'.
	/// </summary>
	public void Launch_MissionCompleted (Mission mission)
	{
		// we need to check the mission type to know what type of data show
		string missionSku = mission.Sku;
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinitionFromCategory("mainMissions", missionSku);
		if (missionDef == null) {
			missionDef = DefinitionsManager.Instance.GetDefinitionFromCategory("sideMissions", missionSku);
		}
		
		if (missionDef != null) {
			if(missionDef.Get("goal") == "accumKill"){
				Launch(Localization.Get("TID_UI_NOTIFICATION_MISSION_COMPLETE"), mission.GetTitle().Text + " (" + mission.AccumCurrentAmount + "/" + mission.AccumTargetAmount + ")");
			}else{
				Launch(Localization.Get("TID_UI_NOTIFICATION_MISSION_COMPLETE"), mission.GetTitle().Text);
			}
		}
	}
	
	public void Launch_MissionProgress (Mission mission)
	{
		// Body example: 'Title (3/10)' for 3 of 10 kills.
		Launch(Localization.Get("TID_UI_NOTIFICATION_MISSION_PROGRESS_ACCUMKILL"), mission.GetTitle().Text + " (" + mission.AccumCurrentAmount + "/" + mission.AccumTargetAmount + ")");
	}
	
	public void Launch_SectorUnlocked ()
	{
	}
	
	/// <summary>
	/// An empty or null sku leaves the body empty; the title is still shown.
	/// </summary>
	public void Launch_ChapterCompleted (string chapterSku)
	{
		string chapterTidName = string.Empty;
		if(!string.IsNullOrEmpty(chapterSku))
		{
			string tidName = RulesManager.Instance.GetChapterTidNameBySku(chapterSku);
			chapterTidName = Localization.Get(tidName);
		}
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_CHAPTER_COMPLETE"), chapterTidName);
	}
	
	public void Launch_RoomsUnlocked (DefinitionNode def)
	{
	}
	
	public void Launch_ShipUnlocked (DefinitionNode def)
	{
	}

	public void Launch_FeatureUnlocked_Shop ()
	{
	}

	public void Launch_FeatureUnlocked_Arena ()
	{
		Launch(Localization.Get("TID_UI_NOTIFICATION_FEATURE_ARENA"), Localization.Get("TID_UI_NOTIFICATION_FEATURE_ARENA_DESC"));
	}
	
	public void Launch_FeatureUnlocked_Tavern ()
	{
		Launch(Localization.Get("TID_UI_NOTIFICATION_FEATURE_TAVERN"), Localization.Get("TID_UI_NOTIFICATION_FEATURE_TAVERN_DESC"));
	}

	public void Launch_ItemsPurchased_Ship (ShipData shipData)
	{
		// The ship's iconName goes to the asset loader as a texture, so the engine loads it
		// asynchronously.
		string iconResourceId = shipData.ItemDefiniton.Get("iconName");

		Launch(Localization.Get("TID_UI_NOTIFICATION_SHIP_BOUGHT"), Localization.Get(shipData.ItemDefiniton.Get("tidName")),
		       iconResourceId, FastNotificationsEngine.EIconType.RESOURCE_ID_TEXTURE);
	}
	
	public void Launch_ItemsPurchased_Room (DefinitionNode roomDef)
	{
		// Room icons load as prefabs, which the engine scales to fit the slot's icon texture.
		string iconResourceId = roomDef.Get("iconName");
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_ROOM_BOUGHT"), Localization.Get(roomDef.Get("tidName")),
		       iconResourceId, FastNotificationsEngine.EIconType.RESOURCE_ID_PREFAB);
	}
	

	public void Launch_Room_Upgraded (DefinitionNode roomDef)
	{
		string iconResourceId = roomDef.Get("iconName");
		
		Launch(Localization.Get("TID_SETTINGS_NOTIFICATION_ROOM_UPGRADED"), Localization.Get(roomDef.Get("tidName")),
		       iconResourceId, FastNotificationsEngine.EIconType.RESOURCE_ID_PREFAB);
	}
	
	public void Launch_ItemsPurchased_SC (DefinitionNode itemDef)
	{
		// useAction holds the amount, or 0 when missing. The body reads, for example, '500 '
		// followed by the localized soft-currency name.
		int amount = itemDef.GetAsInt("useAction", 0);
		// Builds a sprite id from the shop atlas and the item's iconName; the engine splits it on
		// ':'.
		string iconResourceId = "Prefabs/Atlas/ShopIcons/shop_icons_reference:" + itemDef.Get("iconName");
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_CURRENCY_BOUGHT"), amount + " " + Localization.Get("TID_GENERAL_SOFT_CURRENCY"), 
		       iconResourceId, FastNotificationsEngine.EIconType.SPRITE);
	}
	
	/// <summary>
	/// Same notification as the definition-based overload, but with a fixed coin sprite and an
	/// explicit amount.
	/// </summary>
	public void Launch_ItemsPurchased_SC (int amount)
	{
		string iconResourceId = "Prefabs/Atlas/generic_ui_new/generic_ui_reference:icon_coins";
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_CURRENCY_BOUGHT"), amount + " " + Localization.Get("TID_GENERAL_SOFT_CURRENCY"), 
		       iconResourceId, FastNotificationsEngine.EIconType.SPRITE);
	}
	
	public void Launch_ItemsPurchased_PC (int amount)
	{
		string iconResourceId = "Prefabs/Atlas/generic_ui_new/generic_ui_reference:icon_currency";
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_CURRENCY_BOUGHT"), amount + " " + Localization.Get("TID_GENERAL_PREMIUM_CURRENCY"), 
		       iconResourceId, FastNotificationsEngine.EIconType.SPRITE);
	}
	
	//Ship status
	public void Launch_ShipStatus_Upgraded (string sku)
	{
		// def is used without a null check, so sku must exist in ships.
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", sku);
		Launch(Localization.Get("TID_UI_NOTIFICATION_SHIP_UPGRADED"), Localization.Get(def.Get("tidName")));
	}
	
	public void Launch_ShipStatus_Repaired (string sku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", sku);
		Launch(Localization.Get("TID_UI_NOTIFICATION_SHIP_REPAIRED"), Localization.Get(def.Get("tidName")));
	}
	
	/// <summary>
	/// An unknown faction logs an error and queues nothing. The icon is a sprite from the city
	/// atlas chosen for the faction. The body fills the promotion text with the localized rank
	/// name.
	/// </summary>
	public void Launch_FactionsRankLevelUp (string factionSku, int rankLevel)
	{
		DefinitionNode factionDef = DefinitionsManager.Instance.GetDefinitionFromCategory("factions", factionSku);
		if (factionDef == null)
		{
			Debug.LogError(factionSku + " not defined");
			return;
		}
		
		RulesManager rulesManager = RulesManager.Instance;
		
		string resource = "Prefabs/Atlas/city/city_ui_reference";
		string iconNameFromRank = rulesManager.Factions_GetIconName(factionDef);
		string iconId = resource + ":" + iconNameFromRank;
		
		string rankTid = rulesManager.Factions_GetRankTid(factionDef, rankLevel);
		string body = Localization.ReplaceParameters("TID_FACTION_RANKING_PROMOTION_DESC", Localization.Get(rankTid));
		
		Launch(Localization.Get("TID_FACTION_RANKING_PROMOTION_TITLE"), body, iconId, FastNotificationsEngine.EIconType.SPRITE);
	}
	
	public void Launch_SocialNotifications ()
	{
	}
	
	public void Launch_Fleet_ExplorationCompleted()
	{
		// Uses a fixed sprite from the generic atlas and no data from the exploration itself.
		Launch(Localization.Get("TID_UI_NOTIFICATION_FLEET_NAME"), Localization.Get("TID_UI_NOTIFICATION_FLEET_DESC"), 
			   "Prefabs/Atlas/generic_ui_new/generic_ui_reference:icon_explore", FastNotificationsEngine.EIconType.SPRITE);	
	}
	
	public void Launch_ShipSkin_Purchased (DefinitionNode skinDef)
	{
		// Skin and part icons load as textures, like ship icons.
		string iconResourceId = skinDef.Get("iconName");
		Launch(Localization.Get("TID_UI_NOTIFICATION_SKIN_UNLOCKED_TITLE"), Localization.Get(skinDef.Get("tidName")),
		       iconResourceId, FastNotificationsEngine.EIconType.RESOURCE_ID_TEXTURE);
	}
	
	public void Launch_ShipPart_Purchased (DefinitionNode shipPartDef)
	{
		string iconResourceId = shipPartDef.Get("iconName");
		Launch(Localization.Get("TID_UI_NOTIFICATION_PART_UNLOCKED_TITLE"), Localization.Get(shipPartDef.Get("tidName")),
		       iconResourceId, FastNotificationsEngine.EIconType.RESOURCE_ID_TEXTURE);
	}
	
	//Resource obtained
	public void Launch_ResourceObtained_R1 (int amount)
	{
		// R1, R2 and R3 share the currency-bought title and differ only in the sprite; the body is
		// just the number.
		string iconResourceId = "Prefabs/Atlas/generic_ui_new/generic_ui_reference:resources_1";
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_CURRENCY_BOUGHT"), string.Empty + amount,
		       iconResourceId, FastNotificationsEngine.EIconType.SPRITE);
	}
	
	public void Launch_ResourceObtained_R2 (int amount)
	{	
		string iconResourceId = "Prefabs/Atlas/generic_ui_new/generic_ui_reference:resources_2";
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_CURRENCY_BOUGHT"), string.Empty + amount,
		       iconResourceId, FastNotificationsEngine.EIconType.SPRITE);
	}
	
	public void Launch_ResourceObtained_R3 (int amount)
	{	
		string iconResourceId = "Prefabs/Atlas/generic_ui_new/generic_ui_reference:resources_3";
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_CURRENCY_BOUGHT"), string.Empty + amount,
		       iconResourceId, FastNotificationsEngine.EIconType.SPRITE);
	}
	
	//Room Pack Voucher obtained
	public void Launch_RoomPackVoucherObtained (int amount)
	{	
		// The voucher count reuses the currency-bought title with the packs sprite.
		string iconResourceId = "Prefabs/Atlas/generic_ui_new/generic_ui_reference:icon_packs";
		
		Launch(Localization.Get("TID_UI_NOTIFICATION_CURRENCY_BOUGHT"), string.Empty + amount,
		       iconResourceId, FastNotificationsEngine.EIconType.SPRITE);
	}
}
