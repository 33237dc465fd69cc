/*
 * Serializable config for one offer tile: the reward amounts, plus the group id that links it to a
 * product group. GetOfferId also returns that group id.
 */
using UnityEngine;
using System;

// 20202
[Serializable]
public class ThreeOffersItemCfg : IDIPSOfferItem {
  public string specialOfferGroupId;
  public int wilds;
  public int coins;
  public int alohaPoints;

  public string GetOfferId() {
    return specialOfferGroupId;
  }

  public SpecialOfferProductGroup GetSpecialOfferProductGroup() {
    return SpecialOfferProductGroups.Inst.GetProductGroupById(specialOfferGroupId);
  }
}
