/*
 * Works out whether the player earned a reward from the previous club event leaderboard, then
 * claims it. CheckClubLeaderboard fetches the club's event rank and members and reports through
 * one callback: whether the club placed, whether the player is among the top members, and the club
 * id, event id, club rank and member rank. The caller passes those values to ClaimClubLeaderboard.
 * It claims on the server first, then maps the club rank to a reward tier and grants that reward
 * locally.
 */
using System.Collections.Generic;
using System;

public class ClubLeaderboardManager
{
    public static void CheckClubLeaderboard(Delegates.Action<bool, bool, string, string, int, int> handle)
    {
        ClubsOperationManager.Inst.CheckPreEventRankReward((ClubPerkLeaderboardRankModel rankModel, ClubsOperationError error_) =>
        {
            if (error_ == null)
            {
                string eventId = rankModel.rank.perk.eventId;
                ClubPerksEventsCfg.EventData eventData = ClubPerksEventsCfg.Inst.GetEvent(eventId);
                if (eventData != null)
                {
                    int clubRank = rankModel.rank.rank;
                    // Club rank counts from 1, so 0 or less means unranked. With TopClubCount 10,
                    // ranks 1 through 10 qualify.
                    if (clubRank > 0 && clubRank <= eventData.TopClubCount)
                    {
                        ClubMemberModel[] members = rankModel.members;
                        // The sort reorders the fetched array in place, and the player's rank is
                        // their position in this order.
                        Array.Sort(members, ClubMemberModel.ClubMemberCompare);

                        // Stays -1 when the player is not among the members, so the second
                        // callback flag comes out false.
                        int rank = -1;
                        for (int i = 0; i < members.Length; i++)
                        {
                            if (members[i].userId == PlayerData.GetPlayerData().userId)
                            {
                                rank = i + 1;
                                break;
                            }
                        }

                        // With topMembers 5, a player at index 4 gets rank 5 and qualifies, while
                        // index 5 gives rank 6 and does not.
                        if (rank > 0 && rank <= eventData.topMembers)
                        {
                            if (handle != null)
                            {
                                handle(true, true, rankModel.rank.club.clubId, eventId, clubRank, rank);
                            }
                        }
                        else
                        {
                            if (handle != null)
                            {
                                handle(true, false, rankModel.rank.club.clubId, eventId, clubRank, rank);
                            }
                        }
                        // This return skips the failure callback below. A lookup error, an unknown
                        // event or an out-of-range club rank reaches that callback instead.
                        return;
                    }
                }
            }

            if (handle != null)
            {
                handle(false, false, null, null, -1, -1);
            }
        }, false);
    }

    public static void ClaimClubLeaderboard(string clubId, string eventId, int clubRank, Delegates.Action<List<RewardItem>> handle)
    {
        ClubsOperationManager.Inst.ClaimPreEventRankReward(clubId, (GAEMetaDataModel data, ClubsOperationError error) =>
        {
            if (error == null)
            {
                // If no tier matches, the handler gets null even though the server claim already
                // succeeded.
                string topClubRewardId = GetTopClubRewardId(eventId, clubRank);
                TopClubRewardCfg topclubReward = GetTopClubReward(topClubRewardId);
                if (topclubReward != null)
                {
                    List<RewardItem> rewards = RewardClaimCenter.ClaimReward(topclubReward.rewardId, "club_leaderboard", eventId);
                    if (handle != null)
                    {
                        handle(rewards);
                    }
                    return;
                }
            }

            if (handle != null)
            {
                handle(null);
            }
        });
    }

    public static string GetTopClubRewardId(string eventId, int clubRank)
    {
        ClubPerksEventsCfg.EventData eventData = ClubPerksEventsCfg.Inst.GetEvent(eventId);
        if (eventData != null)
        {
            TopClubRewardTier[] tiers = eventData.TopClubRewardTiers;
            if (tiers == null || tiers.Length == 0)
            {
                return null;
            }
            // The first tier whose IsInTier matches wins, so overlapping tiers resolve in array
            // order.
            foreach (TopClubRewardTier tier in tiers)
            {
                if (tier == null)
                {
                    continue;
                }
                if (tier.IsInTier(clubRank))
                {
                    return tier.rewardId;
                }
            }
        }

        return null;
    }
    public static TopClubRewardCfg GetTopClubReward(string topclubRewardId)
    {
        TopClubRewardCfg config = TopClubRewardCfgDB.Inst.GetTopClubRewardCfgById(topclubRewardId);
        return config;
    }
}
