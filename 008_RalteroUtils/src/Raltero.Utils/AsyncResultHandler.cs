namespace Raltero.Utils
{
    public delegate void AsyncResultHandler(AsyncCallResult result);

    public delegate void AsyncResultHandler<T>(AsyncCallResult<T> result);

    public delegate void AsyncResultHandler<T1, T2>(AsyncCallResult<T1> result, T2 userData);

    public delegate void AsyncResultHandlerEx(AsyncCallResult result, object userData);

    /// <summary>
    /// Stands between an asynchronous call and the client's handler.
    /// </summary>
    public class AsyncResultHandlerProxy
    {
        private readonly AsyncResultHandler clientHandler;

        public AsyncResultHandlerProxy(AsyncResultHandler clientHandler)
        {
            this.clientHandler = clientHandler;
        }

        public virtual void Cancel()
        {
        }

        public virtual void CallbackProxy(AsyncCallResult result)
        {
            if (clientHandler != null)
            {
                clientHandler(result);
            }
        }
    }

    /// <summary>
    /// Stands between a typed asynchronous call and the client's handler.
    /// </summary>
    public class AsyncResultHandlerProxy<T>
    {
        private readonly AsyncResultHandler<T> clientHandler;

        public AsyncResultHandlerProxy(AsyncResultHandler<T> clientHandler)
        {
            this.clientHandler = clientHandler;
        }

        public virtual void CallbackProxy(AsyncCallResult<T> result)
        {
            if (clientHandler != null)
            {
                clientHandler(result);
            }
        }
    }

    /// <summary>
    /// Calls a handler of its own with the result first, then the client's handler.
    /// </summary>
    public class AsyncResultHandlerChain : AsyncResultHandlerProxy
    {
        private readonly AsyncResultHandler firstHandler;

        public AsyncResultHandlerChain(AsyncResultHandler clientHandler, AsyncResultHandler firstHandler)
            : base(clientHandler)
        {
            this.firstHandler = firstHandler;
        }

        public override void CallbackProxy(AsyncCallResult result)
        {
            try
            {
                if (firstHandler != null)
                {
                    firstHandler(result);
                }
            }
            finally
            {
                base.CallbackProxy(result);
            }
        }
    }
}
