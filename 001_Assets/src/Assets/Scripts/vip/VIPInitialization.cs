/*
 * Polls in an UpdateMgr sequence until the VIP level config has loaded, network state is synced
 * and VIP is available, then activates the first child and, once the VIP main controller exists,
 * sets up the VIP entry.
 */
using System.Collections;
using UnityEngine;

public class VIPInitialization : MonoBehaviour
{
    void Start() {
        UpdateMgr.Inst.StartSequence(gameObject, DoVIPInitialization(), SequenceType.Normal, true, false);
    }

    IEnumerator DoVIPInitialization() {
        while (VIPLevelupCfgDB.Inst.MAX_VIP_LEVELS == 0) {
            yield return 1f;
        }

        while (!GAENetworkUtil.Inst.IsSynced) {
            yield return 1f;
        }

        while (!VIPManager.IsVIPAvailable()) {
            yield return 1f;
        }

        gameObject.transform.GetChild(0).gameObject.SetActive(true);

        while (VIPMainController.Inst == null) {
            yield return 1f;
        }

        VIPManager.SetupVIPEntry();
        
    }
}
