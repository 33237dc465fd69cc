/*
 * Holds the list of dialog configs reached through the global instance. Trigger finds the first
 * config whose popupId matches and passes the trigger type to it, and returns null when no entry
 * matches.
 */
using UnityEngine;

public class GenericDialogCfgDb : ScriptableObject {
  public GenericDialogCfg[] genericDialogCfgs;

  public static GenericDialogCfgDb Inst {
    get {
      return TripeaksGlobals.Inst.genericDialogCfg;
    }
  }

  public GenericDialogCfg GetCfg(string popupId) {
    foreach (GenericDialogCfg cfg in genericDialogCfgs) {
      if (cfg.popupId == popupId) return cfg;
    }
    return null;
  }

  public CoroutineHandle Trigger(string popupId, DIPSTriggerType triggerType = DIPSTriggerType.NONE) {
    GenericDialogCfg cfg = GetCfg(popupId);
    if (cfg == null) return null;
    return cfg.Trigger(triggerType);
  }
}
