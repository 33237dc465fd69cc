using UnityEngine;
using Json = Wellezo.Core.Util.HybridJson;
using Wellezo.Core.Util;

public class ClubStartupModel : GAEMetaDataModel
{
    public string clubJson;
    public string perksJson;
    public string rewardJson;
    public ClubModel club;
    public ClubPerksModel perks;
    public ClubPerksModel prePerks;
};
