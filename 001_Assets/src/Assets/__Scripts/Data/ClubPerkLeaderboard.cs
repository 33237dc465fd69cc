/*
 * Data holder pairing a club's perk rank with its member list.
 */
using UnityEngine;

public class ClubPerkLeaderboardRankModel : GAEMetaDataModel
{
    public ClubPerkRankModel rank;
    public ClubMemberModel[] members;
}
