/*
 * Receives store callbacks: an async result with the platform product list, an async purchase
 * completion result, and a purchase to verify.
 */
using System.Collections.Generic;
using Raltero.Utils;

namespace Raltero.Api
{
    public interface IStoreHelper
    {
        void OnGetProducts(AsyncCallResult<IEnumerable<IPlatformProduct>> result);
        
        void OnPurchaseComplete(AsyncCallResult<IPlatformPurchase> result);
        
        void OnVerifyPurchase(IPlatformPurchase purchase);
    }
}
