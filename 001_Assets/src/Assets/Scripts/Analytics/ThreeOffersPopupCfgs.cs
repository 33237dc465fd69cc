/*
 * Finds a three-offers popup config by id in the global list. A null or empty id returns null
 * without scanning; otherwise the first exact match wins.
 */
using UnityEngine;

public class ThreeOffersPopupCfgs : ScriptableObject {
  public ThreeOffersPopupCfg[] threeOffersPopupCfgs; 

  public static ThreeOffersPopupCfgs Inst {
    get {
      return TripeaksGlobals.Inst.threeOffersPopupCfgs;
    }
  }

  public ThreeOffersPopupCfg GetPopupCfgById(string popupId) {
    if (string.IsNullOrEmpty(popupId)) return null;

    foreach (ThreeOffersPopupCfg cfg in threeOffersPopupCfgs) {
      if (string.Equals(cfg.popupId, popupId)) return cfg;
    }
    return null;
  }
}
