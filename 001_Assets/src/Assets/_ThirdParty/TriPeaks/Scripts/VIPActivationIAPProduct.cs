using System.Collections;
using Raltero.Api;
using Raltero.Utils;
using UnityEngine;

// This class is created as an overlay attachment to the activation items to get the store price and cache it
public class VIPActivationIAPProduct : MonoBehaviour
{
	/// <summary>
	/// The id of the product to call
	/// </summary>
	private string productId;

	/// <summary>
	/// The storePrice of the product
	/// </summary>
	private string storePrice;

	/// <summary>
	/// Whether or not the product is being processed
	/// </summary>
	public bool isProcessing;

	/// <summary>
	/// The un-discounted price of the product
	/// </summary>
	private int defaultCents;

	/// <summary>
	/// The storePrice of the product in cents
	/// </summary>
	private int storePriceCents;

	/// <summary>
	/// Sets the product ID for the Raltero store call
	/// </summary>
	/// <param name="pid">product id of the activation item</param>
	public void SetIAPProductId(string pid)
	{
		productId = pid;
	}

	/// <summary>
	/// Call this from the Tickets iniitialize list to see if the store data is needed
	/// </summary>
	public IEnumerator ProcessProductPrice()
	{
		if (string.IsNullOrEmpty(productId))
		{
			yield break;
		}
		
		yield return UpdateMgr.Inst.StartSequence(ProcessIAPPriceFromStore());
	}

	/// <summary>
	/// Get the store price, which may return an empty string if the price cannot be retrieved
	/// </summary>
	/// <returns>formatted price (ex: $99.99) as a string for display</returns>
	public string GetStoreProductPrice()
	{
		if (!string.IsNullOrEmpty(storePrice))
		{
			return storePrice;
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Get the store product price in cents for store
	/// </summary>
	/// <returns>total cents value as an int</returns>
	public int GetProductCents()
	{
		if (storePriceCents > 0)
		{
			// Multiply by 100 a second time to the res. to show 99c instead of 0.
			return storePriceCents * 100;
		}

		// Fallback for $1.99 for now for the intro VIP add-on
		defaultCents = 199;
		return defaultCents;
	}

	/// <summary>
	/// AsyncResultHandler implementation to get the storePrice of the selected product
	/// </summary>
	private IEnumerator ProcessIAPPriceFromStore()
	{
		if (isProcessing)
		{
			yield break;
		}
		
		isProcessing = true;
		var store = RalteroApplication.Instance.GetService<IStoreService>();
		while (store == null)
		{
			store = RalteroApplication.Instance.GetService<IStoreService>();
			yield return null;
		}
		while (!TripeaksIAPManager.CanGetProduct)
		{
			yield return null;
		}

		// the AsyncResultHandler is guaranteed to be called even if !recieved 
		bool gotProduct = false;
		IRalteroProduct product = null;
        TripeaksIAPManager.GetProduct(store, productId, result =>
		{
			gotProduct = true;
			if(result.HasResult)
			{
				product = result.Result;
			}
		});
		
		while (!gotProduct)
		{
			yield return null;
		}

		if (product == null)
		{
			isProcessing = false;
			yield break;
		}
		
		var platformProduct = product.PlatformProduct;
		if (platformProduct != null)
		{
			var price = PriceHelper.GetPriceTextFromProduct(platformProduct);
			if (!string.IsNullOrEmpty(price))
			{
				storePrice = price;
				var decimalPrice = string.Empty;
				if (storePrice.Contains("$"))
				{
					decimalPrice = storePrice.Substring(1);
				}
				decimal parsedPrice;
				if (decimal.TryParse(decimalPrice, out parsedPrice))
				{
					decimal unrounded = parsedPrice * 100;
					storePriceCents = System.Convert.ToInt32(unrounded);
				}
			}
		}
		
		isProcessing = false;
		yield return null;
	}
}
