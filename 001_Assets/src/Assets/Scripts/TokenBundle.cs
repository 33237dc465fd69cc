/*
 * Shows one purchasable bundle slot in the store UI. SetBundleInformation fills the description
 * and price labels from a store product and records its product ID; outside debug builds it hides
 * the slot when the product can't be shown. OnClick starts the platform activity indicator and
 * asks the store service to buy the recorded ID. HandleHandleAsyncResultHandlerclientHandler
 * receives the result, stops the indicator and turns failures into messages. StartActivity and
 * StopActivity are paired: a synchronous throw stops the indicator inside OnClick, and otherwise
 * the result handler stops it.
 */
using UnityEngine;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

/// <summary>
/// Class to hold all the state related to a single Token Bundle
/// </summary>
public class TokenBundle : MonoBehaviour {
    public UILabel priceLabel;
    public UILabel descriptionLabel;
    /// <summary>
    /// Passed to PurchaseProduct with every purchase; TokenBundleManager overwrites it with its own
    /// Context on the bundles it instantiates.
    /// </summary>
    public string context = "Unknown";

    /// <summary>
    /// Null until the first SetBundleInformation call, so a click before that passes null to
    /// PurchaseProduct. It is assigned before the PlatformProduct check, so even a debug-mode
    /// bundle without a platform product buys this ID.
    /// </summary>
    private string bundleProductID;

    /// <summary>
    /// Keeps the phone rescale in SetBundleInformation to at most once per instance, so repeated
    /// product updates don't multiply the scale again.
    /// </summary>
    private bool descriptionRescaled = false;
    
    /// <summary>
    /// Wiring up for the button click in the Editor
    /// </summary>
    private void OnClick() {
        string message = string.Format("Purchasing product {0}", bundleProductID);
        RalteroApplication.Instance.LeaveBreadcrumb(message);

        IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
        // With no store service the click is dropped silently, before the activity indicator
        // starts, so there is nothing to stop.
        if (store == null) {
            return;
        }
        // The indicator must already be running when PurchaseProduct is called, because the result
        // handler stops it unconditionally.
        RalteroApplication.Instance.PlatformProvider.StartActivity();
        try {
            store.PurchaseProduct(bundleProductID, RalteroApplication.Instance.GameService.ActiveGame, context, HandleHandleAsyncResultHandlerclientHandler);
        }
        catch(PurchaseInProgressException e) {
            
            // This catch comes ahead of the general one, so an in-progress purchase gets its own
            // message and is not written to the error log.
            message = string.Format("Purchase attempt failed with error: {0}", e.Message);
            RalteroApplication.Instance.LeaveBreadcrumb(message);

            RalteroApplication.Instance.PlatformProvider.StopActivity();

            RalteroApplication.Instance.GetService<IMessageService>().ShowMessage("Purchase In Progress", "We are still processing your last purchase. We should be done shortly.");
        }
        catch (System.Exception e) {
        
            message = string.Format("Purchase attempt failed with error: {0}", e.Message);
            RalteroApplication.Instance.LeaveBreadcrumb (message);

            RalteroApplication.Instance.PlatformProvider.StopActivity();

            RalteroApplication.LogError(e);

            RalteroApplication.Instance.GetService<IMessageService>().ShowMessage("Purchasing Not Available", "Purchasing is currently not available. Please try again later.");
        }
    }

    /// <summary>
    /// Set up the text for this bundle from an IRalteroProduct.
    /// </summary>
    /// <param name='ralteroProduct'>
    /// Raltero product from the current StoreService
    /// </param>
    public void SetBundleInformation(IRalteroProduct ralteroProduct) {
        try {
            if (descriptionLabel != null) {
                string description = ralteroProduct.Description;
                // The replacement is case-sensitive and applies to every occurrence: "500 Tokens"
                // becomes "500 Coins", but "tokens" is kept.
                description = description.Replace("Tokens", "Coins");

                descriptionLabel.text = description;

                if(RalteroApplication.Instance.IsPhone && !descriptionRescaled) {
                    float scaleRatio = 1.0f;
                    descriptionLabel.transform.localScale = new Vector3(scaleRatio * descriptionLabel.transform.localScale.x, scaleRatio * descriptionLabel.transform.localScale.y, scaleRatio * descriptionLabel.transform.localScale.z);
                    descriptionRescaled = true;
                }
            }
            
            bundleProductID = ralteroProduct.ProductId;
            IPlatformProduct pp = ralteroProduct.PlatformProduct;
            if(pp != null) {
                // Re-enabled here because an earlier call in a non-debug build may have hidden
                // this slot.
                gameObject.SetActive(true);

                priceLabel.text = PriceHelper.GetPriceTextFromProduct(pp);
            } else {
                string msg = ralteroProduct.ProductId + " has no PlatformProduct.";
                if (RalteroApplication.Instance.IsDebug) {
                    // Debug builds keep the slot visible with a fallback price and mark the
                    // problem in the description. For example, a Price of 4.99 formatted with
                    // "0.00" shows "$4.99".
                    priceLabel.text = "$" + ralteroProduct.Price.ToString("0.00");
                    descriptionLabel.text += "\nERROR: no PlatformProduct";

                    // The error dialog is skipped while a modal is up; the label text above still
                    // marks the problem.
                    if(!RalteroApplication.Instance.IsModal) {
                        RalteroApplication.Instance.GetRequiredService<IMessageService>().ShowError("TokenBundle.error", msg);
                    }
                
                } else {
                    // Non-debug builds blank both labels and hide the whole slot instead.
                    descriptionLabel.text = string.Empty;
                    priceLabel.text = string.Empty;
                    gameObject.SetActive(false);
                }
                
            }
        }
        catch(System.Exception e) {
            // Any exception while filling the labels follows the same debug/release split as a
            // missing PlatformProduct, but the exception's type name is appended.
            if (RalteroApplication.Instance.IsDebug) {
                priceLabel.text = "$" + ralteroProduct.Price.ToString("0.00");
                descriptionLabel.text += "\nERROR: " + e.GetType().Name;

                if(!RalteroApplication.Instance.IsModal) {
                    RalteroApplication.Instance.GetRequiredService<IMessageService>().ShowError("TokenBundle.error", e);
                }
            
            } else {
                descriptionLabel.text = string.Empty;
                priceLabel.text = string.Empty;
                gameObject.SetActive(false);
            }
        }
    }

    //Initialize the bundle with the first product from Store if the StoreService exists
    public void InitializeForFirstProduct() {
        // Only the first product is used. With no application instance, no store service or an
        // empty product list, the labels are left as they are.
        if (RalteroApplication.Instance == null) {
            return;
        }

        IStoreService store = RalteroApplication.Instance.GetService<IStoreService>();
        if (store == null) {
            return;
        }

        
        IEnumerator<IRalteroProduct> productEnumerator = store.GetProducts().GetEnumerator();
        if(!productEnumerator.MoveNext()) {
           return;
        }

        IRalteroProduct product = productEnumerator.Current;
        SetBundleInformation(product);
    }

    /// <summary>
    /// Handles the result from starting the purchase of a product
    /// </summary>
    public void HandleHandleAsyncResultHandlerclientHandler(AsyncCallResult result) {
        // Stopped first, whatever the result, to close the StartActivity made in OnClick.
        RalteroApplication.Instance.PlatformProvider.StopActivity();
        bool purchaseSuccessful = false;

        try {
            // Exceptions thrown by GetResult land in the catch blocks below, which pick the
            // message by exception type.
            purchaseSuccessful = result.GetResult<bool>();
            if (!purchaseSuccessful) {
                RalteroApplication.Instance.LeaveBreadcrumb("Purchase not successful");

                // A plain false result only leaves a breadcrumb and closes any open dialogue; no
                // message is shown.
                RalteroDialogue d = RalteroDialogue.InstanceIfOpen;
                if (d != null) {
                    d.close();
                }
            }
        } catch(StoreServiceTimeoutException e) {
            string msg = string.Format("Purchase failed with error: {0}", e.Message);
            RalteroApplication.Instance.LeaveBreadcrumb(msg);
            // Timeouts get a connection hint through ShowError, while PurchaseFailedException gets
            // the generic unavailable message.
            RalteroApplication.Instance.GetService<IMessageService>().ShowError("Unable to Connect", "Don't worry, we'll try to fix this!\nCheck your Internet connection.");
        } catch(PurchaseFailedException e) {
            string msg = string.Format("Purchase failed with error: {0}", e.Message);
            RalteroApplication.Instance.LeaveBreadcrumb(msg);
            RalteroApplication.Instance.GetService<IMessageService>().ShowMessage("Purchasing Not Available", "Purchasing is currently not available. Please try again later.");
        } catch (System.Exception e) {
            // Any other failure is only recorded as a breadcrumb, with no message to the player.
            string msg = string.Format("Purchase failed with error: {0}", e.Message);
            RalteroApplication.Instance.LeaveBreadcrumb(msg);
        }
    }
}
