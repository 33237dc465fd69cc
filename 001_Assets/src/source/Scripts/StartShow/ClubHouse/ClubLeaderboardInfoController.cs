/*
 * Shows the top-club reward screen for the current club perks event, together with the player's
 * own club entry. The instance is obtained through LoadAndCall or DoLoadAndCall. When the show
 * starts, the player's club row is filled from a club lookup followed by a rank lookup. Once the
 * show finishes, the loading object is hidden and one reward item is built per configured tier.
 * Both lookups are asynchronous and write into the first child of myClubInfo_PI when they return.
 */
using System.Collections;
using Ixviro.V1_1;
using UnityEngine;
using UnityEngine.UI;

public class ClubLeaderboardInfoController : UIBaseController
{
   

    /// <summary>
    /// Set by the first Awake; a later instance destroys its whole GameObject and leaves Inst
    /// unchanged.
    /// </summary>
    public static ClubLeaderboardInfoController Inst;
    

    public GameObject loadingObj;
    public GameObject clubRewardPrefab;
    public Transform content;

    /// <summary>
    /// Parent whose first child should hold the ClubEntryV2UI row for the player's club; without a
    /// child the row is not filled.
    /// </summary>
    public Transform myClubInfo_PI;

    static Delegates.ActionWithReturn<bool> s_IsLoadedFunc; // not to create new every time

    /// <summary>
    /// The loaded test is created once, cached in s_IsLoadedFunc and reused on every call, rather
    /// than built anew like the lambda in DoLoadAndCall.
    /// </summary>
    public static void LoadAndCall(Delegates.Action<ClubLeaderboardInfoController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        if (s_IsLoadedFunc == null)
        {
            s_IsLoadedFunc = () => {
                return (bool)Inst;
            };
        }

        PrefabInstance.UseType(s_IsLoadedFunc, () =>
        {
            action(Inst);
        }, callOnFailure, activityIndicator);
    }

    /// <summary>
    /// Asks UseType to call back even on failure so the wait loop can end, runs the action only if
    /// Inst exists or callOnFailure is set, and yields its handle last.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, ClubLeaderboardInfoController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;

        PrefabInstance.UseType(() =>
        {
            return (bool)Inst;
        }, () =>
        {
            loaded = true;
            if (Inst || callOnFailure)
            {
                result = action(Inst);
            }
        }, true, activityIndicator);

        while (!loaded)
        {
            yield return null;
        }

        yield return result;
    }

    private void Awake()
    {
        if (Inst != null) {
            Debug.LogError("Multiple instance of ClubLeaderboardInfoController ...");
            Destroy(gameObject);
            return;
        }

        Inst = this;
        // Binds the canvas to the main camera; this requires a Canvas on the same object.
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
        SetMyClubInfo();
    }

    protected override void OnDidFinishShow()
    {
        base.OnDidFinishShow();
        loadingObj.SetActive(false);
        GenerateRankListItems();
    }

    /// <summary>
    /// Appends one reward item under content for each tier of the current event, passing its rank
    /// range and the event's topMembers. Tiers that are null, or whose reward id has no config, are
    /// skipped. Nothing is built when there is no event or no tier list.
    /// </summary>
    void GenerateRankListItems()
    {
        var evtInfo = ClubPerksCfgManager.Inst.CurrentEvent;

        if (evtInfo == null)
        {
            return;
        }

        var rewardTiers = evtInfo.TopClubRewardTiers;
        if (rewardTiers == null)
        {
            return;
        }

        foreach (var rewardTier in rewardTiers)
        {

            if (rewardTier == null)
            {
                continue;
            }

            var rewardcfg = TopClubRewardCfgDB.Inst.GetTopClubRewardCfgById(rewardTier.rewardId);
            if (rewardcfg == null)
            {
                continue;
            }

            var go = Instantiate(clubRewardPrefab);
            go.transform.SetParent(content);
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            var rewardComp = go.GetComponent<ClubRewardItemController>();
            rewardComp.Initialize(rewardcfg.id, rewardTier.minRank, rewardTier.maxRank, evtInfo.topMembers);
        }
    }

    /// <summary>
    /// Perks are read from cached data, without a network call, before the lookups start. A failed
    /// club lookup leaves the row untouched, while a failed rank lookup still fills it, with rank
    /// -1.
    /// </summary>
    void SetMyClubInfo()
    {
        var perks = ClubsOperationManager.Inst.GetCurrentPerkWithoutNetworkCall();
        // query my Club details
        ClubsOperationManager.Inst.GetClubByUserId(PlayerData.GetPlayerData().userId, (club, error) =>
                                                            {
                                                                if (error != null)
                                                                {
                                                                    return;
                                                                }

                                                                ClubsOperationManager.Inst.GetClubRank(club.clubId, null, (rankModel, rankError) =>
                                                            {
                                                                // Exits when the controller was destroyed before the
                                                                // rank reply arrived.
                                                                if (!this)
                                                                    return;

                                                                int rank = -1;
                                                                if (rankError == null)
                                                                {
                                                                    rank = rankModel.rank;
                                                                }

                                                                if (myClubInfo_PI.childCount > 0)
                                                                {
                                                                    ClubEntryV2UI entry = myClubInfo_PI.GetChild(0).GetComponent<ClubEntryV2UI>();
                                                                    if (entry)
                                                                    {
                                                                        entry.SetClub(club, perks, rank, "-", "top_club_info");
                                                                    }
                                                                }

                                                            }); //Get rank

                                                                
                                                    });//Get club

    }

    public void OnClickClose()
    {
        Hide();
    }
}
