/*
 * Reports achievement progress to Unity's Social API and opens its achievement and leaderboard
 * screens for a signed-in user. Game skus map to platform ids read from the definitions, and the
 * map is filled on the first report if it is empty. `reported` keeps the highest percentage sent
 * for each id, so progress never goes back. A report the platform rejects is removed again, so a
 * later call can send it once more.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformScoreManager : MonoBehaviour
{
	private Dictionary<string, string> achievementIds = new Dictionary<string, string>();
	private Dictionary<string, double> reported = new Dictionary<string, double>();

	// Maps each achievement sku of the definitions to its platform id; loaded again once the definitions are ready.
	public void LoadAchievementsDefinitions()
	{
		achievementIds.Clear();
		if (DefinitionsManager.Instance == null || !DefinitionsManager.Instance.IsReady()) return;
		Dictionary<string, DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitions("achievements");
		if (defs == null) return;
		string field = StoreManager.GetStoreDefinitionsID();
		foreach (KeyValuePair<string, DefinitionNode> kv in defs)
		{
			string id = kv.Value.Get(field);
			// A sku whose store field is empty reports under the sku itself.
			achievementIds[kv.Key] = string.IsNullOrEmpty(id) ? kv.Key : id;
		}
	}

	// _progress goes from 0 to 1; the platform takes a percentage, and only forward.
	public void ReportAchievementProgress(string _sku, double _progress)
	{
		if (achievementIds.Count == 0) LoadAchievementsDefinitions();
		string id;
		if (!achievementIds.TryGetValue(_sku, out id)) id = _sku;
		// 0.456 gives 45.6, 1.3 is capped at 100, and -0.2 becomes 0.
		double percent = System.Math.Min(100.0, System.Math.Max(0.0, _progress * 100.0));
		double previous;
		// If 50 was sent, a later 50 or 40 is dropped.
		if (reported.TryGetValue(id, out previous) && previous >= percent) return;
		if (Social.localUser.authenticated)
		{
			// The value is recorded before the callback runs, so repeats are skipped while a
			// report is still pending.
			reported[id] = percent;
			Social.ReportProgress(id, percent, ok => { if (!ok) reported.Remove(id); });
		}
	}

	public void ShowAchievementsUI()
	{
		if (Social.localUser.authenticated) Social.ShowAchievementsUI();
	}

	public void ShowLeaderboardUI()
	{
		if (Social.localUser.authenticated) Social.ShowLeaderboardUI();
	}
}
