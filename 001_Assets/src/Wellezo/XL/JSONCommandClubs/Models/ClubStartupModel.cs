/*
 * Carries a club and two perk models, alongside three raw JSON strings.
 */
using UnityEngine;

public class ClubStartupModel : GAEMetaDataModel
{
    public string clubJson;
    public string perksJson;
    public string rewardJson;
    public ClubModel club;
    public ClubPerksModel perks;
    public ClubPerksModel prePerks;
};
