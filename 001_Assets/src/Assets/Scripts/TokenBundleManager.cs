/*
 * Fills seven child slots with TokenBundle components and the store's products, then switches the
 * logo and sale icon on or off. Start subscribes to the store's ProductsUpdated event and
 * OnDestroy removes the handler, so all the work happens when the store reports new products. The
 * slots are Bundle1 to Bundle7, or Bundle1NewLayout and onward when the MobileTokenBundleLayout
 * feature is on. A slot without a TokenBundle gets one from a large or small prefab, and products
 * are then handed out in store order. When a sale is running, the sale icon is fetched
 * asynchronously and applied in UpdateSaleIcon.
 */
using UnityEngine;
using Raltero.Api;
using Raltero.Utils;


/// <summary>
/// The main manager for all Token Bundles. Fills in the children and wires up their data
/// </summary>
public class TokenBundleManager : MonoBehaviour {
    /// <summary>
    /// Slot count; children are looked up as "Bundle" followed by 1 up to this number.
    /// </summary>
    private const int NUM_BUNDLES = 7;
    private const string TokenSaleIcon = "TokenSaleIcon";
    
    public GameObject largeBundlePrefab, smallBundlePrefab, largeBundleNewLayoutPrefab, smallBundleNewLayoutPrefab;
    /// <summary>
    /// Slot numbers that take the large prefab in the old layout are Bundle1 and Bundle7; every
    /// other slot is small.
    /// </summary>
    int[] largeBundles = new int[] { 1, NUM_BUNDLES };
    /// <summary>
    /// Large slots in the new layout are Bundle3, Bundle4 and Bundle7; order doesn't matter because
    /// the lookup is a plain membership test.
    /// </summary>
    int[] largeBundlesNew = new int[] { 4, NUM_BUNDLES, 3 };
    /// <summary>
    /// Copied into each TokenBundle this manager instantiates; a bundle already present under a
    /// slot keeps its own context.
    /// </summary>
    public string Context { get; set; }
    
	void Start () {
        // Without the old-layout prefabs the manager never subscribes, so no slot is ever filled.
        if(largeBundlePrefab == null || smallBundlePrefab == null) {
            RalteroApplication.LogError("Missing Large/Small Bundle Prefabs for TokenBundleManager!");
            return;
        }

        if (RalteroApplication.Instance != null) {

            IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
            if(store != null) {
                store.ProductsUpdated += HandleProductsUpdated;
            }
        }
	}

    void OnDestroy() {
        if (RalteroApplication.Instance != null) {
            IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
            if (store != null) {
                // Remove the event handler so that the delegate can be garbage collected.
                store.ProductsUpdated -= HandleProductsUpdated;
            }
        }
    }

    /// <summary>
    /// Handler for when the store updates the products.
    /// </summary>
    /// <param name='sender'>
    /// The Store Service.
    /// </param>
    /// <param name='e'>
    /// The I EventArgs.
    /// </param>
    void HandleProductsUpdated (object sender, System.EventArgs e)
    {
        IStoreService store = RalteroApplication.Instance.GetService<IStoreService> ();
        System.Collections.Generic.IEnumerator<IRalteroProduct> productEnumerator = store.GetProducts ().GetEnumerator ();
        // Moves to the first product. Each slot that receives a product advances the enumerator
        // once more, so products go to slots in store order.
        productEnumerator.MoveNext ();
        bool isNewTokenBundleLayout = false;
        isNewTokenBundleLayout = RalteroApplication.Instance.IsFeatureEnabled("MobileTokenBundleLayout");
        //sets up each individual bundle
        for (int i = 1; i <= NUM_BUNDLES; ++i) {
            bool isLargeBundle = false;
            // For example, i = 3 gives "Bundle3", or "Bundle3NewLayout" with the new layout.
            string bundleName = "Bundle" + i + ((!isNewTokenBundleLayout)? string.Empty : "NewLayout");
            Transform node = transform.FindChild (bundleName);
            int[] existingBundleArray = isNewTokenBundleLayout ? largeBundlesNew : largeBundles;
            // The "Bundle[x] of the prefab determines whether or not this should be one of the
            // large (3 panel media) or small (2 panel media) slots. 
            for (int k = 0; k < existingBundleArray.Length; k++) {
                if (existingBundleArray [k] == i) {
                    isLargeBundle = true;
                    break;
                }
            }
            
            if (node == null) {
                // A missing slot does not consume a product, so if Bundle3 is absent the third
                // product goes to Bundle4.
                RalteroApplication.LogError (string.Concat ("TokenBundleManager cannot find child Bundle", i));
                continue;
            }
            
            TokenBundle bundle = node.gameObject.GetComponentInChildren<TokenBundle> ();
            // A TokenBundle already under the slot is reused. Instantiation happens only the first
            // time a slot is filled, so later product updates just refresh the labels.
            if (bundle == null) {
                GameObject newBun;
                if(isNewTokenBundleLayout) {
                    newBun = GameObject.Instantiate (isLargeBundle ? largeBundleNewLayoutPrefab : smallBundleNewLayoutPrefab) as GameObject;                
                } else {
                    newBun = GameObject.Instantiate (isLargeBundle ? largeBundlePrefab : smallBundlePrefab) as GameObject;
                }
                
                // The prefab is parented under the slot with zero local position and unit scale so
                // it sits at the slot's origin. It takes the manager's layer so it renders with
                // it.
                newBun.transform.parent = node;
                
                newBun.transform.localPosition = new Vector3 (0f, 0f, 0f);
                newBun.transform.localScale = new Vector3 (1f, 1f, 1f);
                newBun.layer = gameObject.layer;
                
                bundle = newBun.GetComponentInChildren<TokenBundle> ();
                bundle.context = Context;
            }
            
            if (bundle != null) {
                
                // A null Current leaves this slot's labels unchanged and does not advance the
                // enumerator.
                if (productEnumerator.Current == null) {
                    continue;
                }

                bundle.SetBundleInformation (productEnumerator.Current);
                productEnumerator.MoveNext ();
            }
        }
        bool saleInProgress = store.IsSaleInProgress;
        if (saleInProgress) {
            // The icon arrives later through UpdateSaleIcon; only the old layout also enables the
            // logo.
            store.GetSaleIcon (UpdateSaleIcon);
            if(isNewTokenBundleLayout == false)
            {
                UISprite logo = transform.FindChild("RALTEROLogo").GetComponent<UISprite>();
                logo.enabled = true;
            }
        }
        else {
            //defaults to any sale has ended
            string iconName = (isNewTokenBundleLayout == false) ? "RALTEROLogo" : "RALTEROLogoNewLayout";
            UISprite logo = transform.FindChild(iconName).GetComponent<UISprite>();
            logo.enabled = true;
            Transform saleIconNode = transform.FindChild("SaleIcon");
            if (saleIconNode != null) {
                UITexture saleIcon = saleIconNode.gameObject.GetComponent<UITexture>();
                if (saleIcon != null) {
                    saleIcon.mainTexture = null;
                    saleIcon.shader = null;
                    saleIcon.enabled = false;
                }
            }
        }
    }

    private void UpdateSaleIcon(AsyncCallResult<Texture2D> result) {
        Texture2D saleIconTexture = null;
        try {
            // Any failure reading the async result falls back to the generic sale texture from
            // Resources. If that load also yields null, the icon is left as it was.
            saleIconTexture = result.Result;
        }
        catch (System.Exception) {
            saleIconTexture = Resources.Load("token_sale_generic_token_page") as Texture2D;
        }

        if (saleIconTexture != null) {
            //find sale icon and update
            Transform iconNode = transform.FindChild("SaleIcon");
            if (iconNode != null) {
                UITexture uiIcon = iconNode.gameObject.GetComponent<UITexture>();
                if (uiIcon != null) {

                    uiIcon.mainTexture = saleIconTexture;
                    // UITexture uses a shader that causes white edges to have a halo.
                    // Changing the shader to this one fixes the problem.
                    uiIcon.shader = Shader.Find("Unlit/Transparent Colored");
                    uiIcon.enabled = true;
                }
            }
        }
    }
}
