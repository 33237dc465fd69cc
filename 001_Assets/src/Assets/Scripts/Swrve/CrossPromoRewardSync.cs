/*
 * Keeps a lazily loaded, persisted dictionary of per-game promo records keyed by game id. Inst
 * loads the saved instance on first access. UpdatePromoData creates or updates a record and
 * flushes only when something changed.
 */
using System;


public class CrossPromoRewardSync : SyncDataPlayerNamespace
{
	private static CrossPromoRewardSync inst;

	public SyncDictData games = new SyncDictData();

    /// <summary>
    /// Returns null if loading yields nothing. The handler hookup and PostDeserialization run once,
    /// on the first successful load, because inst is cached after that.
    /// </summary>
    public static CrossPromoRewardSync Inst
    {
        get
        {
            if(null == inst)
            {
                GamePrefs.Load<CrossPromoRewardSync>(ref inst);

                if (null != inst)
                {
                    inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
                    inst.PostDeserialization();
                }
            }

            return inst;
        }
    }

    private void HandleonSyncServerDataComplete()
    {

    }

    private CrossPromoPlayerData CreatePromoData(string gameId)
    {
        CrossPromoPlayerData d = new CrossPromoPlayerData(gameId);
        games.Add(gameId, d);
        return d;
    }

    public CrossPromoPlayerData UpdatePromoData(string gameId, int rewardCoins)
    {
        CrossPromoPlayerData playerData = null;
        bool serverDataUpdateRequired = false;

        if (!games.Contains(gameId))
        {
            playerData = CreatePromoData(gameId);
            serverDataUpdateRequired = true;
        }

        // Reads the entry back even when it was just created, so a key whose value isn't a
        // CrossPromoPlayerData gets a fresh record.
        playerData = games[gameId] as CrossPromoPlayerData;
        if (playerData == null)
        {
            playerData = CreatePromoData(gameId);
            serverDataUpdateRequired = true;
        }

        // Example: a known game with 500 stored and 500 incoming causes no flush; with 750
        // incoming, the value is updated and flushed.
        if (playerData.GetReward() != rewardCoins)
        {
            playerData.SetReward(rewardCoins);
            Flush();
        }
        else if (serverDataUpdateRequired)
        {
            Flush();
        }

        return playerData;
    }
}
