/*
 * Drives a tribute button used on two screens, chosen by the context string set in the inspector.
 * On enable and on each heartbeat it asks the tribute manager to regenerate tribute locations if
 * due. It then shows a badge with the available tribute count, but only while a next location
 * exists. A click marks the tribute intro tutorial category finished and hands off to the perk
 * island or the results screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubPerkTributeButtonController : MonoBehaviour {

    public static readonly string CONTEXT_PERK_MAIN = "PerkMain";
    public static readonly string CONTEXT_RESULTS = "Results";


    public string context;

    public GameObject badgeGO;
    public UnityEngine.UI.Text badgeTextUI;

    private Button btn;

    void OnEnable() {
        RefreshButtonState();
    }

    public void RefreshButtonState() {

        // Without a manager, the badge keeps whatever state it already had.
        var inst = ClubPerkTributeManager.Inst;
        if (inst == null) {
            TPL.Error("no tribute manager?!", TPL.Topic.PERKS);
            return;
        }

        inst.GenerateNewTributeLocationsIfShould(false);
        bool hasNext = inst.NextTributeLocation != null;
        if (!hasNext) {
            badgeGO.SetActive(false);
        } else {


            // Do not show "!" any more
            badgeGO.SetActive(true);
            badgeTextUI.text = inst.AvailableTributeCount.ToString();

        }


    }

    public void SetClickable(bool clickable = true) {

        // The Button is cached on first use; if none is found, the call does nothing and the
        // search runs again next time.
        if (btn == null) {
            btn = gameObject.FastGetComponentInChildren<Button>();
        }
        if (btn) {
            btn.interactable = clickable;
        }
    }

    public CoroutineHandle OnClicked() {


        PerkFtueDataMgr.Inst.FinishCategory( PerkFtueCfgDB.Category.TRIBUTE_INTRO );
        // Any other context returns null, but only after the tutorial category has already been
        // finished.
        if (context == CONTEXT_PERK_MAIN) {
            return ClubPerkIslandUIController.Inst.OnTributeButtonClicked();
        } else if (context == CONTEXT_RESULTS) {
            return TriPeaksResults.Inst.OnFindTributeButtonClick();
        }

        return null;
    }

    public void OnHeartbeat() {
        RefreshButtonState();
    }


}
