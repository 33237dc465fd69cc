using System.Collections;
using UnityEngine;

// Collects club perk progress made on the club island (help points, tributes) into the player's club.
public class UIController
{
    private static UIController inst;
    public static UIController Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new UIController();
            }
            return inst;
        }
    }

    public IEnumerator DoCollectClubPoints(string helpPerkId, bool showFX)
    {
        yield return DoSyncClubPerks(helpPerkId, 0, false);
    }

    public IEnumerator DoCollectTributeModelsFromClubIslandUI(int tributeNum, Transform fromUI, bool showFX, bool tributesAvailable)
    {
        yield return DoSyncClubPerks(null, tributeNum, tributesAvailable);
    }

    IEnumerator DoSyncClubPerks(string helpPerkId, int tributeNum, bool tributesAvailable)
    {
        string clubId = ClubsOperationManager.Inst.GetMyCachedClubIdWithoutNetworkCall();
        if (clubId == null)
        {
            yield break;
        }

        bool done = false;
        ClubsOperationManager.Inst.SyncClubPerks(clubId, helpPerkId, (perks, error) => { done = true; }, tributeNum, 0L, tributesAvailable);
        while (!done)
        {
            yield return null;
        }
    }
}
