/*
 * Fills up to seven token bundle slots on the store screen from the store's product list and
 * switches between the normal and sale slot sets. Start shows the activity indicator, schedules
 * StopActivityIndicator as a 3-second fallback and subscribes to ProductsUpdated. Each update
 * hides the old slot set when the sale state changes, assigns products in order to the active
 * slots, shows the matching promo button and stops the indicator. OnDestroy unsubscribes and stops
 * the indicator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Raltero;
using Raltero.Api;

public class TokenBundleManagerBingo : MonoBehaviour {
    const int NUM_BUNDLES = 7;

    bool wasSale = false;
    /// <summary>
    /// -1 follows the store's sale state. 1 forces the sale layout, and any other value forces the
    /// normal one.
    /// </summary>
    int debugSaleOverride = -1;

	// Use this for initialization
	void Start () {
        // Started by name so HandleProductsUpdated can cancel it by name when products arrive
        // before the delay ends.
        StartCoroutine("StopActivityIndicator", 3f);
        RalteroApplication.Instance.PlatformProvider.StartActivity();
        IStoreService storeService = RalteroApplication.Instance.GetService<IStoreService>();
        if (storeService != null) {
            storeService.ProductsUpdated += HandleProductsUpdated;
        }
	}
    void OnDestroy() {
        IStoreService storeService = RalteroApplication.Instance.GetService<IStoreService>();
        if (storeService != null) {
            storeService.ProductsUpdated -= HandleProductsUpdated;
        }
        ((INativeInterface)RalteroApplication.Instance.PlatformProvider).StopActivity();
    }
    /// <summary>
    /// Hides slots of the layout named by wasSale, e.g. Bundle3 or BundleSale3 for i = 3, but only
    /// slots that contain a TokenBundle. Leaving a sale also hides SaleIcon.
    /// </summary>
    void RemovePreviousBundles() {
        for (int i = 1; i <= NUM_BUNDLES; i++) {
            Transform bundleT = transform.FindChild("Bundle" + (wasSale ? "Sale" : "") + i.ToString());
            if (bundleT == null) {
                continue;
            }
            TokenBundle tokenBundle = bundleT.gameObject.GetComponentInChildren<TokenBundle>();
            if (tokenBundle != null) {
                bundleT.gameObject.SetActive(false);
            }
        }
        if (wasSale) {
            Transform saleIconT = transform.FindChild("SaleIcon");
            if (saleIconT != null) {
                saleIconT.gameObject.SetActive(false);
            }
        }
    }
    void HandleProductsUpdated(object sender, System.EventArgs e) {
        StopCoroutine("StopActivityIndicator");
        StartCoroutine(StopActivityIndicator(1));
        IStoreService storeService = RalteroApplication.Instance.GetService<IStoreService>();
        IEnumerator<IRalteroProduct> productEnumerator = storeService.GetProducts().GetEnumerator();
        // Moves to the first product. productInfo advances only when a slot with a TokenBundle
        // takes it, so products fill those slots in enumeration order and slots without a
        // TokenBundle consume none.
        productEnumerator.MoveNext();

        Transform bundleTransform;
        bool isSale = storeService.IsSaleInProgress;
        TokenBundle tokenBundle;
        IRalteroProduct productInfo = productEnumerator.Current;
        if (debugSaleOverride != -1) {
            isSale = debugSaleOverride == 1 ? true : false;
        }
        if (isSale != wasSale) {
            RemovePreviousBundles();
        }
        wasSale = isSale;
        for (int i = 1; i <= NUM_BUNDLES; i++) {
            bundleTransform = transform.FindChild("Bundle" + (isSale ? "Sale" : "") + i.ToString());
            if (bundleTransform == null) {
                Debug.LogError("TokenBundleManager cannot find child Bundle" + (isSale ? "Sale" : "") + i.ToString());
                continue;
            }
            bundleTransform.gameObject.SetActive(true);
            tokenBundle = bundleTransform.gameObject.GetComponentInChildren<TokenBundle>();
            if (tokenBundle != null) {
                // Once the products run out and Current is null, the remaining slots stay shown
                // but keep whatever information they had.
                if (productInfo == null) {
                    continue;
                }
                tokenBundle.SetBundleInformation(productInfo);
                productEnumerator.MoveNext();
                productInfo = productEnumerator.Current;
            }
        }
        Transform bundlePromoT = base.gameObject.transform.FindChild("BundlePromo");
        if (bundlePromoT != null) {
            Transform spinTokensT = bundlePromoT.FindChild("Button - Promo");
            GameObject spinTokensButton = spinTokensT.gameObject;
            Transform noSpinTokensT = bundlePromoT.FindChild("Button - MoreGames");
            GameObject noSpinTokensButton = noSpinTokensT.gameObject;

            spinTokensButton.SetActive(false);
            noSpinTokensButton.SetActive(true);

            // Reads the store's sale state again, so debugSaleOverride does not affect which promo
            // button is shown or whether the sale icon is requested.
            bool isSale1 = storeService.IsSaleInProgress;
            if (spinTokensButton != null) {
                spinTokensButton.SetActive(isSale1);
                if (isSale1) {
                    storeService.GetSaleIcon(LoadSaleIcon);
                }
            }
            if (noSpinTokensButton != null) {
                noSpinTokensButton.SetActive(!isSale1);
            }
        }
        ((INativeInterface)RalteroApplication.Instance.PlatformProvider).StopActivity();
    }

    /// <summary>
    /// Stops the indicator after delay seconds, so it does not stay up if no product update arrives
    /// or the update is slow.
    /// </summary>
    IEnumerator StopActivityIndicator(float delay) {
        yield return new WaitForSeconds(delay);
        ((INativeInterface)RalteroApplication.Instance.PlatformProvider).StopActivity();
    }

    /// <summary>
    /// A null texture is ignored. Otherwise the icon is set on the TokenSalePromotion UITexture
    /// with an unlit transparent shader, and the component is enabled.
    /// </summary>
    void LoadSaleIcon(Raltero.Utils.AsyncCallResult<Texture2D> result) {
        Texture2D tex = result.Result;
        if (tex != null) {
            GameObject tokenSalePromoGameObject = UnityUtils.FindChild(gameObject, "TokenSalePromotion");
            if (tokenSalePromoGameObject != null) {
                UITexture uite = tokenSalePromoGameObject.GetComponent<UITexture>();
                if (uite != null) {
                    uite.mainTexture = tex;
                    uite.shader = Shader.Find("Unlit/Transparent Colored");
                    uite.enabled = true;
                }
            }
        }
    }
}
