/*
 * Fills one reward row of the top-club list from a config id: title, rank range label and the
 * first reward's amount multiplied by the number of rewarded members.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubRewardItemController : MonoBehaviour {

    public UnityEngine.UI.Text rank;
    public UnityEngine.UI.Text title;
    public UnityEngine.UI.Text amount;
    public Image icon;
    public void Initialize(string cfgId, int minRank, int maxRank, int topMemberCount)
    {
        TopClubRewardCfg cfg = TopClubRewardCfgDB.Inst.GetTopClubRewardCfgById(cfgId);
        if (cfg == null)
        {
            // An unknown config id leaves every label unchanged.
            return;
        }

        title.text = Text.Inst.TranslateIfContains(cfg.title);

        string rankString = null;
        if (minRank == maxRank)
        {
            rankString = minRank.ToString();
        }
        else
        {
            // For example, ranks 3 and 10 give "3 - 10", while equal ranks give one number.
            rankString = minRank + " - " + maxRank;
        }
        rank.text = Text.Inst.TranslateIfContains("rank") + " " + rankString;

        System.Collections.Generic.List<RewardItem> rewards = RewardCfgDB.Inst.GetRewards(cfg.rewardId);
        if (rewards != null && rewards.Count > 0)
        {
            RewardItem reward = rewards[0];
            // Only the first reward counts. For example, 500 per member with 10 top members shows
            // 5,000.
            long totalAmount = reward.amount * topMemberCount;

            amount.text = totalAmount.ToString("N0");
        }
    }
}
