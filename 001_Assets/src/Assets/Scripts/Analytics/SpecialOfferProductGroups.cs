/*
 * Looks up product groups in the global list, either by group id or by the full prefixed product
 * id that store purchases report. Each lookup returns the first match, or null.
 */
using UnityEngine;

public class SpecialOfferProductGroups : ScriptableObject {
  public SpecialOfferProductGroup[] productGroups;

  public static SpecialOfferProductGroups Inst {
    get {
      return TripeaksGlobals.Inst.specialOfferProductGroups;
    }
  }

  public SpecialOfferProductGroup GetProductGroupById(string productGroupId) {
    foreach (SpecialOfferProductGroup g in productGroups) {
      if (g.specialOfferGroupId == productGroupId) return g;
    }
    return null;
  }

  public SpecialOfferProductGroup GetProductGroup(string fullProductId) {
    foreach (SpecialOfferProductGroup g in productGroups) {
      if (g.GetFullProductId() == fullProductId) return g;
    }
    return null;
  }
}
