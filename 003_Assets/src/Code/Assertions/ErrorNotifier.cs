/*
 * Reports specific gameplay and customizer errors. Each reporting method writes an error log
 * through Unity. When the config enables error metrics, it also builds a fresh string map of its
 * arguments and sends it to the metrics manager under a fixed error id. CanAnErrorBeCorrected only
 * reports whether the build targets the production environment.
 */
using System.Collections.Generic;
using UnityEngine;

public class ErrorNotifier
{
	private const string ERROR_PVE_JUMP_EVENT_TYPE_NULL = "PveJumpEventTypeNull";
	private const string ERROR_PVE_NO_BATTLE_ENEMY_FOUND = "PveNoBattleEnemyFound";
	private const string ERROR_CUSTOMIZER_DEFINITION_NOT_FOUND = "CustomizerDefinitionNotFound";
	private const string ERROR_CUSTOMIZER_ATTRIBUTE_NOT_FOUND = "CustomizerAttributeNotFound";

	#region API

	public bool CanAnErrorBeCorrected()
	{
		return BuildSettings.TARGET_ENVIRONMENT == BuildSettings.ETargetEnvironment.PROD;
	}

	#endregion

	#region ERRORS

	public void Pve_onJumpEventTypeIsNull(string _nodeFromSku, string _nodeToSku)
	{
		Log("Pve: Event type shouldn't be null in edge " + _nodeFromSku + " to " + _nodeToSku);
		if (InstanceManager.Config.UseErrorMetrics())
		{
			Dictionary<string, string> map = GetMap();
			AddParamToMap(map, "nodeFromSku", _nodeFromSku);
			AddParamToMap(map, "nodeToSku", _nodeToSku);
			InstanceManager.MetricsManager.DebugNotifyError(ERROR_PVE_JUMP_EVENT_TYPE_NULL, map);
		}
	}

	public void Pve_onNoBattleEnemyFound(string _enemyShipSku, string _enemyLabel, int _ratingRef, string _missionSku, bool _checkRequirements)
	{
		Log("Pve: No enemy found for battle. EnemyShipSku = " + _enemyShipSku + " enemy label = " + _enemyLabel + " rating ref = " + _ratingRef + " mission sku = " + _missionSku + " checkRequirements = " + _checkRequirements);
		if (InstanceManager.Config.UseErrorMetrics())
		{
			Dictionary<string, string> map = GetMap();
			AddParamToMap(map, "enemyShipSku", _enemyShipSku);
			AddParamToMap(map, "enemyLabel", _enemyLabel);
			// Concatenating with an empty string turns numbers and booleans into text, so 42
			// becomes "42" and true becomes "True".
			AddParamToMap(map, "ratingRef", _ratingRef + string.Empty);
			AddParamToMap(map, "missionSku", _missionSku);
			AddParamToMap(map, "checkRequirements", _checkRequirements + string.Empty);
			InstanceManager.MetricsManager.DebugNotifyError(ERROR_PVE_NO_BATTLE_ENEMY_FOUND, map);
		}
	}

	public void Customizer_NoDefinitionFound(string _sku)
	{
		Log("Customizer: No definition found for sku " + _sku);
		if (InstanceManager.Config.UseErrorMetrics())
		{
			Dictionary<string, string> map = GetMap();
			AddParamToMap(map, "sku", _sku);
			InstanceManager.MetricsManager.DebugNotifyError(ERROR_CUSTOMIZER_DEFINITION_NOT_FOUND, map);
		}
	}

	public void Customizer_NoAttributeFound(string _sku, string _attribute)
	{
		Log("Customizer: No attribute " + _attribute + " found in definition sku " + _sku);
		if (InstanceManager.Config.UseErrorMetrics())
		{
			Dictionary<string, string> map = GetMap();
			AddParamToMap(map, "sku", _sku);
			AddParamToMap(map, "attribute", _attribute);
			InstanceManager.MetricsManager.DebugNotifyError(ERROR_CUSTOMIZER_ATTRIBUTE_NOT_FOUND, map);
		}
	}

	#endregion

	#region ERROR METRICS

	private void Log(string _str)
	{
		// The log is written whether or not error metrics are enabled.
		Debug.LogError(_str);
	}

	private Dictionary<string, string> GetMap()
	{
		// A new map is made for each report, so parameters from separate reports never mix.
		return new Dictionary<string, string>();
	}

	private void AddParamToMap(Dictionary<string, string> _map, string _key, string _value)
	{
		// A null map or key is skipped without notice. A null value is still recorded, as the text
		// "null".
		if (_map != null && _key != null)
		{
			if (_value == null)
			{
				_value = "null";
			}
			// Dictionary.Add throws on a duplicate key, so each report must use distinct key
			// names, as every caller here does.
			_map.Add(_key, _value);
		}
	}

	#endregion
}
