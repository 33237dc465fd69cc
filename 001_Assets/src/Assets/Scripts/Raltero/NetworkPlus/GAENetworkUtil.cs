// The game's sync state with the game server: the player sync (PlayerNetwork) and whether it is done.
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

    public bool IsSynced { get; private set; }
    public bool SyncFailed { get; private set; }
    public bool SyncInProgress { get; private set; }
    public bool SyncedPlayerOnce { get; private set; }

    // The player's leaderboard event comes with the player sync.
    public bool IsLeaderboardSynced
    {
        get { return IsSynced; }
    }

    public void Sync()
    {
        if (SyncInProgress)
        {
            return;
        }

        SyncInProgress = true;
        SyncFailed = false;
        IsSynced = false;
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
        SyncFailed = !success;
        if (success)
        {
            SyncedPlayerOnce = true;
        }
    }
}
