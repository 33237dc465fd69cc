/*
 * Player-synced store of gift purchase records, keyed by transaction id. The singleton is loaded
 * from GamePrefs on first access. After a load it gets a sync-complete handler and
 * PostDeserialization is called. GiftShopPurchase creates a record before sending a gift, marks it
 * processed on success, and walks all records when retrying.
 */
using System;

using UnityEngine;

using Ixviro.V1_1;

public class GiftShopPurchaseData : SyncDataPlayerNamespace {
    private static GiftShopPurchaseData inst;

    public SyncDictData purchases = new SyncDictData();

    public static GiftShopPurchaseData Inst {
        get {
            if (inst == null) {
                // When the load leaves inst null, the getter returns null and skips the setup.
                GamePrefs.Load<GiftShopPurchaseData>(ref inst);

                if (inst != null) {
                    inst.onSyncServerDataComplete += inst.HandleonSyncServerDataComplete;
                    inst.PostDeserialization();
                }
            }
            return inst;
        }
    }

    private void HandleonSyncServerDataComplete() {
    }

    public GiftShopPurchaseInstanceData CreatePurchaseInstanceData(string clubId, string fullProductId, string transactionId) {
        GiftShopPurchaseInstanceData purchase = new GiftShopPurchaseInstanceData();
        purchase.clubId.Data = clubId;
        purchase.transactionId.Data = transactionId;
        purchase.fullProductId.Data = fullProductId;
        purchase.isProcessed.Data = false;
        // The date is kept as a string. IsPurchaseExpired parses it back when checking age.
        purchase.purchaseDate.Data = CurrentTime.Now().ToString();
        purchase.retries.Data = 0;

        // Indexed assignment, so a second record with the same transaction id replaces the first.
        purchases[transactionId] = purchase;
        return purchase;
    }

    public void MarkPurchaseAsProcessed(string transactionId) {
        // An unknown transaction id is ignored.
        if (purchases.Contains(transactionId)) {
            GiftShopPurchaseInstanceData purchase = purchases[transactionId] as GiftShopPurchaseInstanceData;
            purchase.isProcessed.Data = true;
        }
    }
}

public class GiftShopPurchaseInstanceData : SyncClassBaseData {
    public SyncPrimitiveData<string> transactionId = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> fullProductId = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<string> clubId = new SyncPrimitiveData<string>();
    public SyncPrimitiveData<bool> isProcessed = new SyncPrimitiveData<bool>();
    public SyncPrimitiveData<int> retries = new SyncPrimitiveData<int>();
    public SyncPrimitiveData<string> purchaseDate = new SyncPrimitiveData<string>();
}
