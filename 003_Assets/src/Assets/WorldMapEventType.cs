/*
 * Describes one kind of jump event on the world map (type, power, weight, outcome transaction,
 * enemy and speech context) and builds the tasks that present it, run its battle and show its
 * outcome. Instances live in a static pool: every factory goes through Get, which pops or creates
 * an instance and resets all its fields, and ReturnWorldMapEventType pushes instances back. The
 * enemy ship is resolved lazily and cached. The speech sku is resolved from the speech context
 * through the definitions and the rules, so the task getters need both to be loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldMapEventType
{
	public enum EType { None, Battle, BattleOrPenalty, BattleAndReward, BattleOrBack, Explore }

	/// <summary>
	/// All instances share this pool. An instance must not be used after it is returned, because
	/// the next Get may overwrite it.
	/// </summary>
	private static Stack<WorldMapEventType> pool = new Stack<WorldMapEventType>();

	public string enemyShipSku;
	private string enemyShipSkuUsed;
	private string label;
	private string speechContext;

	public EType Type { get; private set; }
	public RulesManager.EPower Power { get; private set; }
	public int Weight { get; private set; }
	public int Dice { get; set; }
	public long MissionId { get; set; }
	public string OutcomeRawTransaction { get; private set; }
	public bool EnemyHasToLose { get; private set; }

	public string Label
	{
		get { return label; }
	}

	private static WorldMapEventType Get(EType _type, RulesManager.EPower _power, int _weight, string _outcome, string _enemyShipSku, string _label, string _speechContext)
	{
		// Every field is reset here, including Dice, MissionId (-1 means no mission) and the
		// cached enemy, so a reused instance keeps nothing from its earlier use.
		WorldMapEventType t = pool.Count > 0 ? pool.Pop() : new WorldMapEventType();
		t.Type = _type;
		t.Power = _power;
		t.Weight = _weight;
		t.Dice = 0;
		t.MissionId = -1;
		t.OutcomeRawTransaction = _outcome;
		t.enemyShipSku = _enemyShipSku;
		t.enemyShipSkuUsed = null;
		t.label = _label;
		t.speechContext = _speechContext;
		t.EnemyHasToLose = false;
		return t;
	}

	public static void ReturnWorldMapEventType(WorldMapEventType _value)
	{
		// The Contains check keeps an instance from being pushed twice, which would let two later
		// Gets share it. It scans the whole stack.
		if (_value != null && !pool.Contains(_value))
		{
			pool.Push(_value);
		}
	}

	public static WorldMapEventType GetNoneEventType(int _percent)
	{
		// The percent is stored as the event's weight.
		return Get(EType.None, RulesManager.EPower.None, _percent, null, null, null, null);
	}

	public static WorldMapEventType GetBattleEventType(RulesManager.EPower _power, int _percent, string _enemyShipSku, string _label, string _speechContext, bool _enemyHasToLose)
	{
		WorldMapEventType t = Get(EType.Battle, _power, _percent, null, _enemyShipSku, _label, _speechContext);
		t.EnemyHasToLose = _enemyHasToLose;
		return t;
	}

	public static WorldMapEventType GetBattleOrPenaltyEventType(RulesManager.EPower _power, int _percent, string _penaltyRawTransaction, string _enemyShipSku, string _label, string _speechContext)
	{
		return Get(EType.BattleOrPenalty, _power, _percent, _penaltyRawTransaction, _enemyShipSku, _label, _speechContext);
	}

	public static WorldMapEventType GetBattleAndRewardEventType(RulesManager.EPower _power, int _percent, string _rewardRawTransaction, string _enemyShipSku, string _label, string _speechContext)
	{
		return Get(EType.BattleAndReward, _power, _percent, _rewardRawTransaction, _enemyShipSku, _label, _speechContext);
	}

	public static WorldMapEventType GetBattleOrBackEventType(RulesManager.EPower _power, int _percent, string _enemyShipSku, string _label, string _speechContext)
	{
		return Get(EType.BattleOrBack, _power, _percent, null, _enemyShipSku, _label, _speechContext);
	}

	public static WorldMapEventType GetExploreEventType(RulesManager.EPower _power, int _percent, string _outcomeRawTransaction, string _speechContext, string _enemyShipSku)
	{
		return Get(EType.Explore, _power, _percent, _outcomeRawTransaction, _enemyShipSku, null, _speechContext);
	}

	public static string ETypeToSku(EType _value)
	{
		string s = _value.ToString();
		// Lowers only the first letter, so BattleOrPenalty becomes "battleOrPenalty".
		return char.ToLowerInvariant(s[0]) + s.Substring(1);
	}

	public static EType SkuToEType(string _sku)
	{
		EType t;
		// The match ignores case, so "battleOrPenalty" and "BATTLEORPENALTY" both parse. Unknown
		// skus give None.
		return Enum.TryParse(_sku, true, out t) ? t : EType.None;
	}

	public bool IsABattle()
	{
		// Every type except None and Explore counts as a battle, BattleOrBack included.
		return Type != EType.None && Type != EType.Explore;
	}

	// The enemy of the event: the one given, or one of the rules' enemy ships of the event's power.
	public string EnemyShipSkuUsed
	{
		get
		{
			// A non-battle returns whatever was cached or set, which may be null. Once a sku is
			// found, it stays fixed until Get resets it or the setter replaces it.
			if (string.IsNullOrEmpty(enemyShipSkuUsed) && IsABattle())
			{
				if (!string.IsNullOrEmpty(enemyShipSku))
				{
					enemyShipSkuUsed = enemyShipSku;
				}
				else
				{
					List<string> skus = new List<string>();
					Dictionary<string, DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitions("enemyShips");
					foreach (DefinitionNode def in defs.Values)
					{
						if (def.Get("power") == Power.ToString())
						{
							skus.Add(def.sku);
						}
					}
					// If no enemy ship has the event's power, any enemy ship may be picked.
					if (skus.Count == 0)
					{
						skus.AddRange(defs.Keys);
					}
					if (skus.Count > 0)
					{
						// The index comes from the network layer's world-map random generator,
						// with the list count as the upper bound.
						enemyShipSkuUsed = skus[InstanceManager.RequestNetwork.GetWorldMapRandomInRange(0, skus.Count)];
					}
				}
			}
			return enemyShipSkuUsed;
		}
		set { enemyShipSkuUsed = value; }
	}

	public Mission GetMission()
	{
		MissionData md = InstanceManager.MyUserData != null ? InstanceManager.MyUserData.missionData : null;
		// The result is null when there is no mission id, no user data, or the mission is not
		// unlocked.
		return MissionId >= 0 && md != null ? md.GetUnlockedMissionById(MissionId) : null;
	}

	// The speech of the event: the context may name a speech, else the first speech of that context.
	public string GetSpeechSku()
	{
		if (string.IsNullOrEmpty(speechContext))
		{
			return null;
		}
		if (DefinitionsManager.Instance.GetDefinitionFromCategory("speechs", speechContext) != null)
		{
			return speechContext;
		}
		Mission m = GetMission();
		return RulesManager.Instance.GetMissionSpeechSku(m != null ? m.Type : Mission.EType.None, speechContext);
	}

	private bool HasSpeechPage(RulesManager.ESpeechPage _page)
	{
		string sku = GetSpeechSku();
		// The def is fetched only to test that it exists and is handed back to its pool right
		// away.
		SpeechDef def = sku != null ? RulesManager.Instance.GetSpeechDef(sku, _page) : null;
		if (def != null)
		{
			SpeechDef.ReturnSpeechDef(def);
		}
		return def != null;
	}

	private Task GetSpeechTask(RulesManager.ESpeechPage _page)
	{
		// A null result means the event's speech has no such page.
		return HasSpeechPage(_page) ? InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(GetSpeechSku(), _page) : null;
	}

	// A battle with no speech to present it is announced with a short battle feedback.
	public bool UsePresentationSpeechBattleFeedback()
	{
		return IsABattle() && !HasSpeechPage(RulesManager.ESpeechPage.P1);
	}

	public Task GetPresentationTask()
	{
		return GetSpeechTask(RulesManager.ESpeechPage.P1);
	}

	public Task GetPresentationInfoTask()
	{
		return GetSpeechTask(RulesManager.ESpeechPage.P2);
	}

	public Task GetNoFundsTask()
	{
		return GetSpeechTask(RulesManager.ESpeechPage.Fail);
	}

	public Task GetPresentOutcomeTask()
	{
		if (!HasSpeechPage(RulesManager.ESpeechPage.Success))
		{
			return null;
		}
		Transaction outcome = null;
		// The reward transaction is optional. With no valid raw outcome, the task is built with
		// null.
		if (Transaction.IsAValidRawTransaction(OutcomeRawTransaction))
		{
			outcome = Transaction.GetTransaction();
			outcome.JoinRaw(OutcomeRawTransaction);
		}
		return InstanceManager.TaskManager.GetSpeechTaskEventRewardFromContent(SpeechStep.EBody.ShowMissionStepReward, GetSpeechSku(), RulesManager.ESpeechPage.Success, outcome, false);
	}

	public Task GetBattleTask(bool _logErrors)
	{
		string enemy = EnemyShipSkuUsed;
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", enemy);
		// An enemy that cannot be resolved gives a null task, and the error is logged only when
		// the caller asks for it.
		if (def == null)
		{
			if (_logErrors)
			{
				Debug.LogError("[WorldMapEventType] no enemy ship for a " + Type + " event: " + enemy);
			}
			return null;
		}
		return InstanceManager.TaskManager.GetBattleTask(enemy, RulesManager.Instance.GetEnemyShipAISku(def));
	}
}
