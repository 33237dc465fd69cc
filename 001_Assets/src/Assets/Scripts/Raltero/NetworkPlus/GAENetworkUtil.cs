// The game's sync state with the game server: the player sync (PlayerNetwork) and whether it is done.
using UnityEngine;

public class GAENetworkUtil
{
    private static GAENetworkUtil inst;
    public static GAENetworkUtil Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new GAENetworkUtil();
            }

            return inst;
        }

        set
        {
            inst = value;
        }
    }

    // Seconds the login waits longer than its timeout (e.g. while the player answers a Facebook dialog).
    public static float loginTimeoutExtension = 0f;

    // Seconds the player sync has to answer: PlayerNetwork.Get ends on a player's error without calling back.
    private static readonly float syncTimeout = 15f;
    private float syncStartTime;
    private bool syncFailed;

    public bool IsSynced { get; private set; }
    public bool SyncInProgress { get; private set; }

    public bool SyncFailed
    {
        get { return syncFailed || (SyncInProgress && Time.time - syncStartTime > syncTimeout + loginTimeoutExtension); }
    }

    public bool SyncedPlayerOnce { get; private set; }

    // The player's leaderboard event comes with the player sync.
    public bool IsLeaderboardSynced
    {
        get { return IsSynced; }
    }

    public void Sync()
    {
        if (SyncInProgress && !SyncFailed)
        {
            return;
        }

        SyncInProgress = true;
        syncFailed = false;
        IsSynced = false;
        syncStartTime = Time.time;
        PlayerNetwork.Inst.Get(OnPlayerSynced);
    }

    // The player's saved data (inventory, flags, quests, VIP …) follows the player.
    private void OnPlayerSynced(bool success)
    {
        if (success)
        {
            TripeaksSyncNamespaces.SyncAll(OnSyncDataSynced);
            return;
        }
        OnSyncDataSynced(false, null);
    }

    private void OnSyncDataSynced(bool success, string error)
    {
        SyncInProgress = false;
        IsSynced = success;
        syncFailed = !success;
        if (success)
        {
            SyncedPlayerOnce = true;
        }
    }
}
