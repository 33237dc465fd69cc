/*
 * Modal dialog that lists the current club perks as treasure reward rows and shows a countdown
 * driven by ClubPerkVolcanoTimer. The static Inst is set by the first instance in Awake, and the
 * two loader helpers hand it to their callers once PrefabInstance has the prefab ready. Showing
 * the dialog asks ClubsOperationManager for the current perks and builds one row per perk under
 * content. Hiding it destroys those rows, so every show starts from an empty list.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Ixviro;
using Ixviro.V1_1;

[CanUnloadPrefabInstance]
public class TreasureRewardsOpenUIController : UIBaseModalDialogController
{
    public GameObject treasureRewardListItem;
    public Transform content;
    public UnityEngine.UI.Text timerText;
    public static TreasureRewardsOpenUIController Inst;

    /// <summary>
    /// Hands Inst to action once the prefab load finishes. callOnFailure and activityIndicator are
    /// passed straight through to PrefabInstance.UseType.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<TreasureRewardsOpenUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        PrefabInstance.UseType<TreasureRewardsOpenUIController>(
            delegate ()
            {
                return Inst;
            },
            delegate
            {
                action(Inst);
            },
            callOnFailure,
            activityIndicator
        );
    }

    /// <summary>
    /// Coroutine form of LoadAndCall: it waits until the load callback has run, then yields the
    /// CoroutineHandle that action returned, or null when action was skipped.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, TreasureRewardsOpenUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;

        PrefabInstance.UseType<TreasureRewardsOpenUIController>(
            delegate ()
            {
                return Inst;
            },
            delegate
            {
                loaded = true;
                // action runs when Inst exists, or with a null Inst when the caller asked for
                // callOnFailure. loaded is set in either case, so the wait loop below ends.
                if (Inst || callOnFailure)
                {
                    result = action(Inst);
                }
            },
            true,
            activityIndicator
        );

        while (!loaded)
        {
            yield return null;
        }

        yield return result;
    }

    void Awake()
    {
        // Only the first instance becomes Inst. Any later one logs an error and destroys itself,
        // so the static refers to a single dialog.
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of TreasureRewardsOpenUIController ...");
            Destroy(gameObject);
            return;
        }
        Inst = this;

        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    void Start()
    {
        if(ClubPerkVolcanoTimer.Inst != null)
        {  
            // Subscribed here and removed in OnDestroy, so the timer event does not keep calling a
            // destroyed dialog.
            ClubPerkVolcanoTimer.Inst.onCurEventOngoing += UpdateCurTimer;
        }
    }

    void OnDestroy()
    {
        if (ClubPerkVolcanoTimer.Inst != null)
        {
            ClubPerkVolcanoTimer.Inst.onCurEventOngoing -= UpdateCurTimer;
        }
    }

    void UpdateCurTimer(System.TimeSpan interval)
    {
        timerText.text = TimeUtils.GetTimeString(interval);
    }

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
        // Uses the locally cached club id, so no extra request is made before the perk request.
        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        ClubsOperationManager.Inst.GetCurrentPerk(clubId, (perksModel, perkError) =>
        {
            // The dialog may be destroyed before the reply arrives; Unity's destroyed-object check
            // stops the handler from touching it.
            if (!this)
            {
                return;
            }

            if (perkError == null)
            {
                foreach (PerkModel perk in perksModel.perksInfo)
                {
                    CreateAndSetRewardListItem(perk);
                }
            }
            else if (perkError.code != ClubsOperationError.CLUB_NO_EVENT_ERROR)
            {
                // CLUB_NO_EVENT_ERROR is passed over silently and leaves the list empty; every
                // other error is shown as an alert.
                GenericDialog.Inst.Alert(perkError.alertTitle, perkError.alertMessage, "OK");
            }
        }, false);
    }

    void CreateAndSetRewardListItem(PerkModel perk)
    {
        GameObject item = Instantiate(treasureRewardListItem);
        // SetParent keeps the world position by default, so the local position and scale are reset
        // afterwards to place the row at the container origin at unit scale.
        item.transform.SetParent(content);
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;
        TreasureRewardListItemController controller = item.GetComponent<TreasureRewardListItemController>();
        controller.Initialize(perk);
    }

    protected override void OnDidStartHide()
    {
        base.OnDidStartHide();
        // Rows are removed on hide because the next show adds them again; without this the list
        // would hold duplicates.
        DestroyRewardListItem();
    }

    void DestroyRewardListItem()
    {
        foreach (Transform child in content)
        {
            // Destroy is deferred to the end of the frame, so destroying children while iterating
            // content does not disturb the loop.
            Destroy(child.gameObject);
        }
    }
}
