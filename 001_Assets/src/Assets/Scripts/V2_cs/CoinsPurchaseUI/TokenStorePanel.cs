using UnityEngine;

// The coin store panel of CoinsPurchaseUI: its coin bundles and the loading cover shown until the store's
// products are in.
public class TokenStorePanel : MonoBehaviour
{
    public CoinBundleUI[] coinBundles;
    public GameObject loading;

    public virtual void ShowStore(string reason)
    {
        gameObject.SetActive(true);
    }

    public virtual void HideStore()
    {
        gameObject.SetActive(false);
    }
}
