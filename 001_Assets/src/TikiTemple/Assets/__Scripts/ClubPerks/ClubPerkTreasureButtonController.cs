/*
 * Shows how many of the player's club perks are complete on the treasure button, and opens the
 * treasure rewards panel when clicked. The counter refreshes whenever the club operations manager
 * raises its perks-synced event, and also on enable, where passing null makes it fetch the current
 * perks for the cached club id.
 */
#region

using UnityEngine;
using UnityEngine.UI;

#endregion

public class ClubPerkTreasureButtonController : MonoBehaviour
{
    public UnityEngine.UI.Text counterTxt;

    private void Awake()
    {
        ClubsOperationManager.Inst.onClubPerksSynced += UpdateCounterText;
    }

    private void OnDestroy()
    {
        ClubsOperationManager.Inst.onClubPerksSynced -= UpdateCounterText;
    }


    public CoroutineHandle OnClicked()
    {
        // Loads the rewards UI and shows it from the load callback; no coroutine handle is
        // returned.
        TreasureRewardsOpenUIController.LoadAndCall(
            (TreasureRewardsOpenUIController inst) => { inst.Show(); }, false, true
        );
        return null;
    }

    // ReSharper disable once UnusedMember.Local
    private void OnEnable()
    {
        UpdateCounterText(null);
    }

    private void UpdateCounterText(ClubPerksModel perks)
    {
        if (perks == null)
        {
            string myClubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
            ClubsOperationManager.Inst.GetCurrentPerk(myClubId,
                (ClubPerksModel perksModel, ClubsOperationError perkError) =>
                {
                    // The fetch can answer after this component is destroyed, so the callback
                    // returns early in that case; an error keeps the old count.
                    if (!this) return;
                    if (perkError != null) return;
                    SetCounterText(perksModel);
                }, false
            );
        }
        else
        {
            SetCounterText(perks);
        }
    }

    private void SetCounterText(ClubPerksModel perksModel)
    {
        // Counts the complete entries of perksInfo; a null model shows 0.
        int count = 0;
        if (perksModel != null)
        {
            foreach (PerkModel perk in perksModel.perksInfo)
            {
                if (perk.IsComplete)
                {
                    count++;
                }
            }
        }

        counterTxt.text = count.ToString();
    }
}
