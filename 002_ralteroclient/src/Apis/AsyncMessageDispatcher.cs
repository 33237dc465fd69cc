/*
 * Queues result callbacks in a ThreadSafeList and runs them inside a coroutine started at
 * construction. Each Dispatch overload wraps a handler and its result into a private message type
 * whose Dispatch calls the handler. The coroutine pulls messages through GetNext and invokes them.
 * Stop only sets a flag: later Dispatch calls throw, while the coroutine keeps draining until the
 * list is empty and then ends.
 */
using System;
using System.Collections;
using Raltero.Utils;
using Raltero.Utils.Collections;

namespace Raltero.Api
{
    public class AsyncMessageDispatcher
    {
        private ThreadSafeList<IAsyncMessage> dispatchList;

        public AsyncMessageDispatcher(ICoroutineService coroutineService)
        {
            coroutineService.CheckNotNull("coroutineService");
            dispatchList = new ThreadSafeList<IAsyncMessage>();
            coroutineService.StartCoroutine("Async Message Dispatcher", "Dispatch Async Messages", DispatchMessages(dispatchList));
        }

        public void Dispatch(IAsyncMessage asyncMessage)
        {
            ValidateInsert();
            dispatchList.Add(asyncMessage);
        }

        public void Dispatch<T>(AsyncResultHandler<T> resultHandler, AsyncCallResult<T> callResult)
        {
            Dispatch(new AsyncMessage<T> { ResultHandler = resultHandler, CallResult = callResult });
        }

        public void Dispatch(AsyncResultHandler resultHandler, AsyncCallResult callResult)
        {
            Dispatch(new AsyncMessage { ResultHandler = resultHandler, CallResult = callResult });
        }

        public void Dispatch(AsyncResultHandlerEx resultHandler, AsyncCallResult callResult, object userData)
        {
            Dispatch(new AsyncMessageEx { ResultHandler = resultHandler, CallResult = callResult, UserData = userData });
        }

        public void Stop()
        {
            IsStopped = true;
        }

        public bool IsStopped { get; private set; }

        public bool IsActive
        {
            get { return !IsStopped; }
        }

        private void ValidateInsert()
        {
            if (IsStopped)
            {
                throw new InvalidOperationException(string.Format("{0} is not active and unable to dispatch", GetType().Name));
            }
        }

        private IEnumerator DispatchMessages(ThreadSafeList<IAsyncMessage> messages)
        {
            // The first yield defers the first poll to a later resumption, so no message runs
            // inside the constructor.
            yield return null;
            // The loop continues while the dispatcher is active, and after Stop until the list
            // count reaches zero; then the coroutine ends.
            do
            {
                var message = messages.GetNext();
                // A null from GetNext is skipped, and the loop yields before polling again.
                if (message != null)
                {
                    try
                    {
                        message.Dispatch();
                    }
                    catch (Exception ex)
                    {
                        // An exception from a handler, including a call through a null handler
                        // delegate, is logged as a warning so the loop keeps serving later
                        // messages.
                        RalteroApplication.LogWarning("Async Dispatch Exception: {0}", new object[] { ex });
                    }
                }
                // Yielding after every poll limits the loop to at most one message per resumption.
                yield return null;
            }
            while (IsActive || messages.Count > 0);
        }

        /// <summary>
        /// Each private message type adapts one handler signature to IAsyncMessage; AsyncMessageEx
        /// also forwards the caller's userData.
        /// </summary>
        private class AsyncMessage : IAsyncMessage
        {
            public AsyncResultHandler ResultHandler { get; set; }
            public AsyncCallResult CallResult { get; set; }

            public void Dispatch()
            {
                ResultHandler(CallResult);
            }
        }

        private class AsyncMessage<ResultType> : IAsyncMessage
        {
            public AsyncResultHandler<ResultType> ResultHandler { get; set; }
            public AsyncCallResult<ResultType> CallResult { get; set; }

            public void Dispatch()
            {
                ResultHandler(CallResult);
            }
        }

        private class AsyncMessageEx : IAsyncMessage
        {
            public AsyncResultHandlerEx ResultHandler { get; set; }
            public AsyncCallResult CallResult { get; set; }
            public object UserData { get; set; }

            public void Dispatch()
            {
                ResultHandler(CallResult, UserData);
            }
        }
    }
}
