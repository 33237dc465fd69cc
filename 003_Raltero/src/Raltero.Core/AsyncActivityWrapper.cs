/*
 * Wraps an async result handler so that an activity indicator is shown from the wrapper's
 * construction until the result is delivered or the call is cancelled. Each wrapper creates its
 * own indicator when it is built. Cancel disposes it and nulls the field, so repeated calls after
 * the first do nothing.
 */
using Raltero.Utils;

namespace Raltero.Core
{
    public class AsyncActivityWrapper : AsyncResultHandlerProxy
    {
        private ActivityIndicator activityIndicator;

        public AsyncActivityWrapper(AsyncResultHandler clientHandler)
            : base(clientHandler)
        {
            activityIndicator = new ActivityIndicator();
        }

		/// <summary>
		/// Cancel is also reached from CallbackProxy, so the null check keeps a second call from
		/// disposing the indicator twice.
		/// </summary>
		public override void Cancel()
		{
            if (activityIndicator != null) activityIndicator.Dispose();
            activityIndicator = null;
		}

		public override void CallbackProxy (AsyncCallResult result)
		{
            // The finally block stops the indicator even if the client's handler throws while
            // handling the result.
            try {
                base.CallbackProxy(result);
            } finally {
                Cancel();
            }
		}
    }

    public class AsyncActivityWrapper<T> : AsyncResultHandlerProxy<T>
    {
        private ActivityIndicator activityIndicator;

        public AsyncActivityWrapper(AsyncResultHandler<T> clientHandler)
            : base(clientHandler)
        {
            activityIndicator = new ActivityIndicator();
        }

		public void Cancel()
		{
            if (activityIndicator != null) activityIndicator.Dispose();
            activityIndicator = null;
		}

		public override void CallbackProxy (AsyncCallResult<T> result)
		{
            try {
                base.CallbackProxy(result);
            } finally {
                Cancel();
            }
		}
    }
}
