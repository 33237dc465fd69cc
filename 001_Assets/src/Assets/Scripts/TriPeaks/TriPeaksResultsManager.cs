/*
 * Snapshots club perk state before a game and receives the after-game state, so the results screen
 * can compare the two. CachePregamePerkStatus clears everything when no event is active. Otherwise
 * it stores the current perk model without a network call and asynchronously fetches the player's
 * club member to pick the helping perk id. CacheAfterGamePerkStatus stores the after-game model
 * and clears waitAfterPerk. GetCachedHelpingPerk and CachedVolcanoProgress read only from the
 * pregame snapshot.
 */
using UnityEngine;

public class TriPeaksResultsManager {
    private static TriPeaksResultsManager inst;
    public ClubPerksModel cachedPerk = null;
    public ClubPerksModel cachedAfterPerk = null;

    public string helpingPerkId;

    //For weekend event, the current totems are pushed and refershed right 
    //before the game result shows up. We need to wait for it to complete 
    //in order to evaluate the after properly.
    public bool waitAfterPerk = true;

    public static TriPeaksResultsManager Inst {
        get {
            if (inst == null) {
                inst = new TriPeaksResultsManager();
            }

            return inst;
        }
    }

    public void CachePregamePerkStatus() {
        var eventState = ClubPerksCfgManager.Inst.CurrentEvent;

        if (eventState == null) {
            this.cachedPerk = null;
            helpingPerkId = null;
            cachedAfterPerk = null;
            waitAfterPerk = true;
            return;
        }

        cachedPerk = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();

        // The member arrives in a callback, so helpingPerkId may still hold its previous value
        // when it is read. On any error the callback returns early and leaves it unchanged; only
        // errors other than NOT_FOUND are logged.
        ClubsOperationManager.Inst.GetMember(PlayerData.GetPlayerData().userId, false, true, delegate(ClubMemberModel member, ClubsOperationError error) {
            if (error != null) {
                if (error.code != GAENetworkError.NOT_FOUND) {
                    TPL.Error("Getting club member error " + error.message, TPL.Topic.CLUBS);
                }
                return;
            }
            helpingPerkId = member.helpPerkId;

            // If the member's chosen perk is already complete, the default help perk replaces it.
            if (cachedPerk != null) {
                var perk = cachedPerk.GetPerkModelById(helpingPerkId, false);
                if (perk != null && perk.IsComplete) {
                    helpingPerkId = cachedPerk.DefaultHelpPerkId;
                }
            }

            // A member with no chosen perk also gets the default, but only when a pregame perk
            // model exists.
            if (helpingPerkId == null && cachedPerk != null) {
                helpingPerkId = cachedPerk.DefaultHelpPerkId;
            }
        }, false);
    }

    public void CacheAfterGamePerkStatus(ClubPerksModel perks) {
        waitAfterPerk = false;
        cachedAfterPerk = perks;
    }

	public PerkModel GetCachedHelpingPerk() {
		if (cachedPerk == null) {
			return null;
		}
		return cachedPerk.GetPerkModelById(helpingPerkId, true);
	}

	public float CachedVolcanoProgress{
		get{ 
			// Returns 0 when no pregame snapshot was taken.
			return cachedPerk != null? cachedPerk.VolcanoProgressInPercentage : 0f;
		}
	}
}
