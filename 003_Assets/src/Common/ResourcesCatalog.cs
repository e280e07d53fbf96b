/*
 * Central helper for UI assets: maps reward currency codes to sprite names and fills reward icon
 * and amount widgets. It resolves faction icons and colors from content definitions through
 * RulesManager, and instantiates UI prefabs from Resources. When a definition, prefab or widget is
 * missing, the helpers leave the widget unchanged or return null, logging with the DEBUG_TAG
 * prefix.
 */
using System;
using UnityEngine;

public class ResourcesCatalog
{
	private const string DEBUG_TAG = "[ResourcesCatalog] ";

	// Sprites
	public string GetRewardSCSpriteName()
	{
		return "icon_coins";
	}

	public string GetRewardPCSpriteName()
	{
		return "icon_currency";
	}

	public string GetRewardR1SpriteName()
	{
		return "resources_1";
	}

	public string GetRewardR2SpriteName()
	{
		return "resources_2";
	}

	public string GetRewardR3SpriteName()
	{
		return "resources_3";
	}

	public void SetRewardIcon(UISprite _sprite, string _currency)
	{
		if (_sprite != null)
		{
			// A currency code other than these five leaves the sprite as it was.
			switch (_currency)
			{
				case "sc":
					_sprite.spriteName = GetRewardSCSpriteName();
					break;

				case "pc":
					_sprite.spriteName = GetRewardPCSpriteName();
					break;

				case "r1":
					_sprite.spriteName = GetRewardR1SpriteName();
					break;

				case "r2":
					_sprite.spriteName = GetRewardR2SpriteName();
					break;

				case "r3":
					_sprite.spriteName = GetRewardR3SpriteName();
					break;
			}
		}
	}

	public void SetRewardAmount(UILabel _amountLabel, string _amount)
	{
		if (_amountLabel != null)
		{
			_amountLabel.SetText(_amount, true);
		}
	}

	/// <summary>
	/// The raw string carries both currency and amount, which the Transaction helpers extract;
	/// either widget may be null and is then skipped.
	/// </summary>
	public void SetReward(UISprite _icon, UILabel _amountLabel, string _rawCurrency)
	{
		// Icon
		if (_icon != null)
		{
			string currency = Transaction.GetCurrencyInRawTransaction(_rawCurrency);
			SetRewardIcon(_icon, currency);
		}

		// Amount
		if (_amountLabel != null)
		{
			string amount = Transaction.GetAmountInRawTransaction(_rawCurrency);
			SetRewardAmount(_amountLabel, amount);
		}
	}

	// Factions
	public void Factions_SetIcon(UISprite _icon, string _factionSku)
	{
		// Get faction definition
		DefinitionNode factionDef = DefinitionsManager.Instance.GetDefinitionFromCategory("factions", _factionSku);
		// A missing faction logs an error and leaves the icon untouched.
		if (factionDef == null)
		{
			LogError("No definition found for faction sku " + _factionSku);
			return;
		}

		// Get sprite name
		string spriteName = RulesManager.Instance.Factions_GetIconName(factionDef);

		// Set
		SetSprite(_icon, spriteName);
	}

	public void Factions_SetNameColor(string _factionSku, UILabel _label)
	{
		if (_label != null)
		{
			string colorHex = Factions_GetColorHex(_factionSku);

			// A null or empty hex, including the case of an unknown faction, leaves the label
			// color as it was.
			if (!string.IsNullOrEmpty(colorHex))
			{
				Color color = MyUtils.HexToColor(colorHex);
				// The converted color is passed through MyUtils.UnDarken with 0.3 before it is
				// applied.
				color = MyUtils.UnDarken(color, 0.3f);

				_label.color = color;
			}
		}
	}

	public string Factions_GetColorHex(string _factionSku)
	{
		string colorHex = null;

		DefinitionNode factionDef = DefinitionsManager.Instance.GetDefinitionFromCategory("factions", _factionSku);
		if (factionDef == null)
		{
			// Logs through FactionsManager's logger and returns null for an unknown sku.
			FactionsManager.LogError("No faction with sku " + _factionSku + " found in content");
			return colorHex;
		}

		colorHex = RulesManager.Instance.Factions_GetColorHex(factionDef);

		return colorHex;
	}

	// Generic
	private void SetSprite(UISprite _sprite, string _spriteName)
	{
		if (_sprite == null)
		{
			LogError("Sprite is null");
			return;
		}

		if (string.IsNullOrEmpty(_spriteName))
		{
			LogError("Empty or null sprite name can't be set");
			return;
		}

		// Reached only with a non-null sprite and a non-empty name.
		_sprite.spriteName = _spriteName;
	}

	public GameObject CreateRoomButton()
	{
		const string ROOM_PATH = "Prefabs/UI/Battle/RoomButton";
		return InstantiatePrefab(ROOM_PATH);
	}

	private GameObject InstantiatePrefab(string _name)
	{
		GameObject instance = null;

		// The name is a Resources path; a missing prefab is logged and null is returned, so
		// callers must check the result.
		UnityEngine.Object loadedGO = Resources.Load(_name);
		if (loadedGO == null)
		{
			Debug.LogError("Prefab " + _name + " not found.");
		}
		else
		{
			instance = MonoBehaviour.Instantiate(loadedGO) as GameObject;
		}
		return instance;
	}

	private GameObject CreateWorldMapSignal(string _iconName, bool _showClickableEffect, bool _showFullMode, WorldMapSignal.OnClickDelegate _onClicked)
	{
		const string WORLD_MAP_SIGNAL_PATH = "Prefabs/UI/WorldMap/WorldMapSignal";

		GameObject instance = InstantiatePrefab(WORLD_MAP_SIGNAL_PATH);

		if (instance != null)
		{
			WorldMapSignal instanceWMS = instance.GetComponent<WorldMapSignal>();
			// Setup runs only when the prefab carries a WorldMapSignal; otherwise the instance is
			// returned without it.
			if (instanceWMS != null)
			{
				instanceWMS.Setup(_iconName, _showClickableEffect, _showFullMode, _onClicked);
			}
		}

		return instance;
	}

	public GameObject CreateWorldMapHazardSignal(string _hazardSku, bool _showClickableEffect, bool _showFullMode = false, WorldMapSignal.OnClickDelegate _onClicked = null)
	{
		GameObject result = null;

		DefinitionNode hazardDef = DefinitionsManager.Instance.GetDefinitionFromCategory("hazards", _hazardSku);
		// An unknown hazard sku returns null and creates nothing.
		if (hazardDef != null)
		{
			string iconName = RulesManager.Instance.GetHazardIconName(hazardDef);
			result = CreateWorldMapSignal(iconName, _showClickableEffect, _showFullMode, _onClicked);
		}

		return result;
	}

	public static void Log(string _msg)
	{
		Debug.Log(DEBUG_TAG + _msg);
	}

	public static void LogError(string _msg)
	{
		Debug.LogError(DEBUG_TAG + _msg);
	}

	public static void LogWarning(string _msg)
	{
		Debug.LogWarning(DEBUG_TAG + _msg);
	}
}
