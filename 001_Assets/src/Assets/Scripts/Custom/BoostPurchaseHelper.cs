/*
 * Chooses which dialogs appear around a boost purchase: a confirmation before it, a success alert
 * after it, and an error alert when it fails. Each Show method leaves a breadcrumb, then shows a
 * dialog or skips it, and then gives the client handler a result. ShowConfirmation passes the
 * handler into the dialogue, so the button the user presses decides the result. ShowSuccess and
 * ShowError call the handler themselves, always with Cancel. ShouldShowSuccessDialog decides
 * whether the success alert appears.
 */
using System;
using Raltero.Api;
using Raltero.Utils;

using UnityEngine;

/// <summary>
/// A class that helps determine how we want to display our boosts 
/// by controlling the dialog confirmation and vip warning displays
/// </summary>
public class BoostPurchaseHelper : IBoostPurchaseHelper
{
    private const string ConfirmationPrefabName = "Boost_Confirm";
    public bool ShouldShowSuccessDialog(IRalteroProduct product)
    {
        // The checks use case-sensitive substring matches, so a product id such as
        // "boost_world2_pack" or any "clubgift" id skips the alert. The alert is also skipped
        // whenever VIP is available, whatever the product.
        if (product.PurchasedMessage.Contains("Wildcards")
                || product.ProductId.Contains("world2")
                || product.ProductId.Contains("world3")
                || product.ProductId.Contains("specialoffer")
                || product.ProductId.Contains("clubgift")
                || VIPManager.IsVIPAvailable())
        {
            return false;
        }
        
        return true;
    }

    public void ShowConfirmation(string title, IRalteroProduct product, Texture2D texture, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
    {
        RalteroApplication.Instance.LeaveBreadcrumb(String.Format("Confirming purchase of boost {0}", product.ProductId));

		try
		{
			// The price text comes from the platform product and is passed to Launch just ahead of
			// "No Thanks".
			string cancelText = PriceHelper.GetPriceTextFromProduct(product.PlatformProduct);
			RalteroDialogue.Instance.Launch(title, product.PlatformProduct.Description,
				texture, cancelText, "No Thanks",
				confirmButtonPrefab: ConfirmationPrefabName,
				responseHandler: clientHandler,
				warningCopy: product.WarningCopy);
		}
		catch (Exception)
		{
			// If building the price text or launching the dialogue throws, the caller still gets
			// an answer, and that answer is Cancel. So a broken dialog can never count as a
			// confirmed purchase.
			clientHandler(new AsyncCallResult<RalteroDialogue.DialogueResult>(RalteroDialogue.DialogueResult.Cancel));
		}
    }


    public void ShowSuccess(string title, IRalteroProduct product, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
    {
        RalteroApplication.Instance.LeaveBreadcrumb(String.Format("Boost {0} purchased", product.ProductId));

        if (ShouldShowSuccessDialog(product))
        {
            GenericDialog.Inst.Alert(
                "succesful_purchase_title",
                "succesful_purchase_msg",
                "OK",
                callback_: null);
        }

        // The handler is called right away with Cancel, whether or not the alert was shown. The
        // alert has no callback, so nothing waits for its OK button.
        clientHandler(new AsyncCallResult<RalteroDialogue.DialogueResult>(RalteroDialogue.DialogueResult.Cancel));
    }

    public void ShowError(string title, IRalteroProduct product, Exception exception, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
    {
        RalteroApplication.Instance.LeaveBreadcrumb(String.Format("Boost failed with error {0}", exception.Message));

        // A purchase the user cancelled shows no alert. An unknown failure uses the generic
        // localisation keys. Any other exception shows its own message under the caller's title.
        if (!(exception is PurchaseCancelledException))
        {
            if (exception is UnknownPurchaseFailureException)
            {
                GenericDialog.Inst.Alert(
                    "purchase_fail_title",
                    "purchase_fail_msg",
                    "OK",
                    callback_: null);
            }
            else
            {
                GenericDialog.Inst.Alert(
                    title,
                    exception.Message,
                    "OK",
                    callback_: null);
            }
        }

        // Every error path ends here with Cancel, including user cancellation.
        clientHandler(new AsyncCallResult<RalteroDialogue.DialogueResult>(RalteroDialogue.DialogueResult.Cancel));
    }
}
