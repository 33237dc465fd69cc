/*
 * Receives purchase callbacks for payment, verification, completion and failure, with the
 * failure's exception.
 */
using System;

namespace Raltero.Api
{
    public interface IPurchaseObserver
    {
        void OnPayment();
        void OnVerify();
        void OnComplete();
        void OnFail(Exception failureException);

    }
}
