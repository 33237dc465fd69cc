/*
 * Configures one three-offers popup. GetOfferByProductId maps a prefixed store product id back to
 * the item whose product group has that full id. It skips items whose group is missing and returns
 * null when nothing matches.
 */
using UnityEngine;

// 20202
[System.Serializable]
public class ThreeOffersPopupCfg : IDIPSPopupConfig {
  public string popupId;
  public string title;
  public ThreeOffersItemCfg[] itemCfgs;

  public IDIPSOfferItem GetOfferByProductId(string productId) {
    foreach (ThreeOffersItemCfg cfg in itemCfgs) {
      SpecialOfferProductGroup productGroup = cfg.GetSpecialOfferProductGroup();
      if (productGroup == null) {
        TPL.Warn("popupId {0} cannot find productGroup for itemCfg.specialOfferGroupId", TPL.Topic.DIPS);
        continue;
      }
      if (productGroup.GetFullProductId() == productId) return cfg;
    }
    return null;
  }
}
