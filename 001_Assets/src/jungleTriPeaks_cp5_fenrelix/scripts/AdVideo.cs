using UnityEngine;

// Daily cap on rewarded videos: counts today's watched ads as the daily analytics tracker records them.
public class AdVideo : MonoBehaviour {

	public static AdVideo Inst;

	public int dailyAdLimit = 10;
	public string[] watchedCountKeys = { SSRewardVideoMgr.AD_WATCHED_COUNT_FREE_COINS_GAMIFICATION, SSRewardVideoMgr.AD_WATCHED_COUNT_INBOX };

	void Awake() {
		Inst = this;
	}

	void OnDestroy() {
		if (Inst == this) {
			Inst = null;
		}
	}

	public bool IsUserUnderAdLimit() {
		int watched = 0;
		foreach (string key in watchedCountKeys) {
			watched += FlagInventory.Inst.GetTotalNumEvents(key, 0, 0);
		}
		return watched < dailyAdLimit;
	}
}
