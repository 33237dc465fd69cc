/*
 * Star counts and world-unlock checks for players. For the local player, the star count comes from
 * IslandManager; for any other id, the profile is fetched and every set bit in its level tracks is
 * counted.
 */
using System;
using System.Collections;

public class PlayerInfoUtil
{
    public static CoroutineHandle GetPlayerStarCount(string playerID, Delegates.Action<int> handle = null, float timeOut = 5)
    {
        // The caller's callback is wrapped in a null check, so the coroutine always receives a
        // non-null handler.
        return UpdateMgr.Inst.StartSequence(DoGetPlayerStarCount(playerID, (starCount) =>
        {
            if (handle != null)
            {
                handle(starCount);
            }
        }, timeOut));
    }

    private static IEnumerator DoGetPlayerStarCount(string playerID, Delegates.Action<int> handle = null, float timeOut = 5)
    {
        PlayerData playerData = PlayerData.GetPlayerData();
        // The local player's count is delivered without a network request.
        if (playerData != null && playerData.userId == playerID)
        {
            handle(GetGoldStarCount());
            yield break;
        }

        // The profile fetch runs as its own sequence; a null profile reports -1.
        UpdateMgr.Inst.StartSequence(ProfilePageNetwork.Inst.GetInfoByPlayerId(playerID, (pModel) =>
        {
            if (handle != null)
            {
                if (pModel != null)
                {
                    handle(GetGoldStarCount(pModel));
                }
                else
                {
                    handle(-1);
                }
            }
        }));
    }

    public static int GetGoldStarCount()
    {
        int starCount = 0;

        // Returns 0 when no IslandManager exists.
        if (IslandManager.Inst)
        {
            foreach (IslandManager.IslandInfo info in IslandManager.Inst.islandInfos)
            {
                starCount += info.GoldStarCount;
            }
        }

        return starCount;
    }

    public static int GetGoldStarCount(PlayerModel playerModel)
    {
        int starCount = 0;

        if (playerModel == null)
        {
            return 0;
        }

        PlayerModelLevelTrack[] levelTracks = playerModel.levelData;
        if (levelTracks != null)
        {
            foreach (PlayerModelLevelTrack track in levelTracks)
            {
                if (track != null)
                {
                    starCount += PlayerData.GetStarCount(track);
                }
            }
        }

        return starCount;
    }

    public static bool IsTikiSkiesUnlocked()
    {
        FlagInventory flagInventory = FlagInventory.Inst;
        // Once set, the flag is returned directly; otherwise it is derived from saved data and
        // stored in FlagInventory as a side effect.
        if (flagInventory.World2Unlock)
        {
            return true;
        }

        // Loads saved level data on demand when it has not been loaded yet.
        if (TriPeaks.savedData == null)
        {
            GamePrefs.Load(ref TriPeaks.savedData);
        }

        // Completing level 1 of the track unlocks it, as does completing the free-unlock level
        // named in the world purchase config.
        TriPeaks.LevelStatusData status = TriPeaks.savedData.GetExistingLevelStatus(PlayfieldDataDB.TIKISKIES_TRACK_ID, 1);
        if (status != null && status.completed == true)
        {
            flagInventory.World2Unlock = true;
        }

        /*The World Purchase mechanic in Sky allows for world purchases once certain level requirements are unlocked */
        TriPeaksWorldPurchaseConfig purchaseConfig = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(PlayfieldDataDB.TIKISKIES_TRACK_ID);
        if (purchaseConfig != null)
        {
            status = TriPeaks.savedData.GetExistingLevelStatus(purchaseConfig.worldUnlockedForFreeTrackId, purchaseConfig.worldUnlockedForFreeLevel);
            if (status != null && status.completed == true)
            {
                flagInventory.World2Unlock = true;
            }
        }

        return flagInventory.World2Unlock;
    }

    public static bool IsTikiSeasUnlocked()
    {
        // Same rules as IsTikiSkiesUnlocked, applied to the TIKISEAS track and World3Unlock.
        FlagInventory flagInventory = FlagInventory.Inst;
        if (flagInventory.World3Unlock)
        {
            return true;
        }

        if (TriPeaks.savedData == null)
        {
            GamePrefs.Load(ref TriPeaks.savedData);
        }

        TriPeaks.LevelStatusData status = TriPeaks.savedData.GetExistingLevelStatus(PlayfieldDataDB.TIKISEAS_TRACK_ID, 1);
        if (status != null && status.completed == true)
        {
            flagInventory.World3Unlock = true;
        }

        TriPeaksWorldPurchaseConfig purchaseConfig = TriPeaksWorldPurchaseConfigDB.Inst.GetWorldPurchaseConfigByTrack(PlayfieldDataDB.TIKISEAS_TRACK_ID);
        if (purchaseConfig != null)
        {
            status = TriPeaks.savedData.GetExistingLevelStatus(purchaseConfig.worldUnlockedForFreeTrackId, purchaseConfig.worldUnlockedForFreeLevel);
            if (status != null && status.completed == true)
            {
                flagInventory.World3Unlock = true;
            }
        }

        return flagInventory.World3Unlock;
    }
}
