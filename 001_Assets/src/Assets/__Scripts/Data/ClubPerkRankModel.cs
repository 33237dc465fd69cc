/*
 * Data holder linking a club and its perk state to a rank.
 */
using UnityEngine;

public class ClubPerkRankModel : GAEMetaDataModel
{
    public ClubModel club;
    public ClubPerksModel perk;
    public int rank;
}
