/*
 * Shows a faction's rank progress. The fill bar combines the whole rank levels with the fraction
 * of the way to the next level.
 */
using UnityEngine;

public class FactionRankWidget : FactionWidget
{
    public UILabel factionRankLabel;

    protected virtual void ExtendedOnDestroy()
    {
        this.factionRankLabel = null;
    }

    public void SetupRank(string _sku, long _score, long _maxScore, string _tidRank)
    {
        RulesManager rules = RulesManager.Instance;

        int playerRank = rules.FactionRanks_GetRankLevel(_score);
        int rankCount = rules.FactionRanks_GetRankLevelsAmount();
        // Passes the rank as the score and the last level index as the maximum, so the base fill
        // is rank / (count - 1). At the top rank that is 1 and is kept.
        this.Setup(_sku, playerRank, rankCount - 1, false, null);

        if (playerRank < rankCount - 1 && this.fillbar != null) {
            long fromLevelScore = rules.FactionRanks_GetScoreRequiredByLevelId(playerRank);
            long toLevelScore = rules.FactionRanks_GetScoreRequiredByLevelId(playerRank + 1);
            float delta = (float)(_score - fromLevelScore) / (float)(toLevelScore - fromLevelScore);
            // For example, at rank 2 of 5 levels with the score halfway to level 3, delta is 0.5
            // and the fill is 2.5 / 4 = 0.625.
            this.fillbar.fillAmount = (playerRank + delta) / (float)(rankCount - 1);
        }

        if (this.factionRankLabel != null && !string.IsNullOrEmpty(_tidRank)) {
            this.factionRankLabel.Tid = _tidRank;
        }
    }
}
