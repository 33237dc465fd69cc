/*
 * Sets up editor Raltero services with a mock store and a boost purchase service. Two methods
 * request a boost using the success or failure test product id, a blank 100x100 texture and a
 * prompt, then log the result.
 */
using System;
using Raltero.Api;
using Raltero.Core.Services;
using Raltero.Utils;
using UnityEngine;

public class TestBoostPurchase : MonoBehaviour
{
	void Start()
	{
		UnityEditorUtils.SetupRalteroAPIServices();
		Raltero.Api.RalteroApplication.Instance.AddService(typeof(IStoreService), new MockStoreService());
		var boostPurchaseService = new BoostPurchaseService();
		// The helper is attached before the service is registered, so it is in place for any
		// purchase.
		boostPurchaseService.PurchaseHelper = new BoostPurchaseHelper();

		Raltero.Api.RalteroApplication.Instance.AddService(typeof(IBoostPurchaseService), boostPurchaseService);
	}

	private void PurchaseBoostSuccess()
	{
		Debug.Log(string.Format("Purchasing productId {0}", BoostPurchaseService.TestPurchaseSuccess));

		Raltero.Api.RalteroApplication.Instance.PurchaseBoost(BoostPurchaseService.TestPurchaseSuccess, "Purchase Boost?", new Texture2D(100, 100), HandleBoostPurchaseResult);

	}

	private void PurchaseBoostFailure()
	{
		Debug.Log(string.Format("Purchasing productId {0}", BoostPurchaseService.TestPurchaseFailure));

		Raltero.Api.RalteroApplication.Instance.PurchaseBoost(BoostPurchaseService.TestPurchaseFailure, "Purchase Boost?", new Texture2D(100, 100), HandleBoostPurchaseResult);

	}

	/// <summary>
	/// Reading Result sits inside try, so any exception it throws is logged as an error instead of
	/// escaping the callback.
	/// </summary>
	private void HandleBoostPurchaseResult(Raltero.Utils.AsyncCallResult<bool> result)
	{
		try
		{
			var success = result.Result;

			if (success)
			{
				Debug.Log("Succesfull boost purchase!");
			}
			else
			{
				Debug.Log("Failed boost purchase :(");
			}

		}
		catch (Exception exc)
		{
			Debug.LogError(exc);
		}
	}
}
