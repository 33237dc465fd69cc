/*
 * Holds one in-app purchase record as a set of SyncPrimitiveData fields;
 * TripeaksIAPSyncNamespace.AddTransaction fills them and stores the record in its transactions
 * dictionary keyed by transactionId.
 */
using LitJson;

public class IAPTransactionSyncData : SyncClassBaseData
{
    public SyncPrimitiveData<string> transactionId = new SyncPrimitiveData<string> ();
    public SyncPrimitiveData<string> productId = new SyncPrimitiveData<string> ();
    public SyncPrimitiveData<string> purchaseTime = new SyncPrimitiveData<string> ();
    /// <summary>
    /// Price in hundredths of the currency unit; AddTransaction divides it by 100f before logging,
    /// so 499 becomes 4.99.
    /// </summary>
    public SyncPrimitiveData<int> cents = new SyncPrimitiveData<int> ();
    public SyncPrimitiveData<int> coinReward = new SyncPrimitiveData<int> ();
    public SyncPrimitiveData<int> wildReward = new SyncPrimitiveData<int> ();
    public SyncPrimitiveData<string> giftboxId = new SyncPrimitiveData<string> ();
    public SyncPrimitiveData<string> rewardId = new SyncPrimitiveData<string> ();
    /// <summary>
    /// Set only when a non-empty reward list is passed, holding the string from
    /// RewardCfgDB.GetListString.
    /// </summary>
    public SyncPrimitiveData<string> rewardInfo = new SyncPrimitiveData<string> ();
    public SyncPrimitiveData<int> alohaPoints = new SyncPrimitiveData<int> ();
}
