/// <summary>
/// Holds one cross-promoted game's synced record: its id, the coin reward offered and whether that
/// reward was granted. The string constructor sets only the id. The reward stays unset until
/// SetReward is called, and GiveReward only ever turns the rewarded flag on.
/// </summary>
public class CrossPromoPlayerData : SyncClassBaseData
{
    public SyncPrimitiveData<string> gameId = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<int> rewardCoins = new SyncPrimitiveData<int>();
    public SyncBoolData rewarded = new SyncBoolData();

    public CrossPromoPlayerData()
    {

    }

    public CrossPromoPlayerData(string gameId)
    {
        this.gameId.Data = gameId;
    }

    public int GetReward()
    {
        return rewardCoins.Data;
    }

    public void SetReward(int reward)
    {
        rewardCoins.Data = reward;
    }

    public void GiveReward()
    {
        rewarded.Enabled = true;
    }

    public bool IsRewarded()
    {
        return rewarded.Enabled;
    }
}
