/// <summary>
/// The rewards of the club event that ended: checks whether the player still has them to claim, and claims them.
/// </summary>
public class EventEndManager
{
    private static EventEndManager inst;

    public static EventEndManager Inst {
        get { if (inst == null) {
                inst = new EventEndManager();
            }
            return inst;
        }
    }

    // checkOnly: only tells whether there are rewards (perks != null); else claims them
    public void CheckOrClaimPrevEventRewards(bool checkOnly, Delegates.Action<ClubPerksModel, ClubsOperationError> handler)
    {
        ClubsOperationManager.Inst.CheckPreEventReward(delegate (ClubPerksModel perks, ClubsOperationError error)
        {
            if (error != null || perks == null || checkOnly)
            {
                if (handler != null)
                    handler(perks, error);
                return;
            }

            ClubsOperationManager.Inst.ClaimPreEventReward(perks.clubId, delegate (ClubPerksModel claimed, ClubsOperationError claimError)
            {
                if (handler != null)
                    handler(claimError == null ? perks : null, claimError);
            });
        });
    }
}
