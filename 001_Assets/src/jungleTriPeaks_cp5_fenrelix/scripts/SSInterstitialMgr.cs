using UnityEngine;
using System.Collections;

//shows a Supersonic interstitial at a placement when one is ready; the loop flag stays on while it shows.
public class SSInterstitialMgr : MonoBehaviour {

	public static SSInterstitialMgr Inst;
	public bool interstitialLoopOn;

	void Awake() {
		if (Inst == null) Inst = this;
	}

	void OnDestroy() {
		if (Inst == this) Inst = null;
	}

	public IEnumerator TriggerInterstitialIfAvailable(string placement) {
		try {
			StartInterstitialFlow(placement);
		} catch (System.Exception ex) {
			AdLogger.Inst.ErrorLog("SSInterstitialMgr", "Unable to show interstitial", ex);
			interstitialLoopOn = false;
		}
		while (interstitialLoopOn) {
			yield return null;
		}
	}

	// the flag is cleared by SupersonicManager when the app comes back from the ad
	public void StartInterstitialFlow(string placement) {
		if (SupersonicManager.Inst == null || !SupersonicManager.Inst.interstitialOn || !Supersonic.Agent.isInterstitialReady()) {
			AdLogger.Inst.InfoLog("SSInterstitialMgr", "No interstitial available for {0}", placement);
			return;
		}
		interstitialLoopOn = true;
		Supersonic.Agent.showInterstitial(placement);
	}
}
