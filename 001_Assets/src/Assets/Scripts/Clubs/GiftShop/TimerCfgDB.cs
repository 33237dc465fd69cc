using UnityEngine;

[System.Serializable]
public class TimerCfgDB : ScriptableObject {
	public TimerCfg[] timerCfgs;

	public static TimerCfgDB Inst {
		get {
			return TripeaksGlobals.Inst.timerCfgDB;
		}
	}

	public TimerCfg GetTimerCfgById(string id){
		foreach (TimerCfg timerCfg in timerCfgs){
			if (timerCfg.id == id){
				return timerCfg;
			}
		}
		return null;
	}
}

[System.Serializable]
public class TimerCfg {
	public string id;
	// minutes
	public int duration;
}
