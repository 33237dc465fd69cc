using System;

namespace Raltero.Utils
{
    /// <summary>
    /// The outcome of an asynchronous call: either a result or the exception that ended it.
    /// </summary>
    public class AsyncCallResult
    {
        public static readonly AsyncCallResult True = new AsyncCallResult(true);
        public static readonly AsyncCallResult False = new AsyncCallResult(false);

        public AsyncCallResult(object result)
        {
            Result = result;
        }

        public AsyncCallResult(Exception exception)
        {
            Exception = exception;
        }

        public object Result { get; private set; }

        public Exception Exception { get; private set; }

        public bool HasException
        {
            get { return Exception != null; }
        }

        public bool HasResult
        {
            get { return Exception == null; }
        }

        /// <summary>
        /// Gets the result as <typeparamref name="T"/>; rethrows the exception of a failed call.
        /// </summary>
        public T GetResult<T>()
        {
            if (HasException)
            {
                throw Exception;
            }
            return (T)Result;
        }
    }

    /// <summary>
    /// The typed outcome of an asynchronous call.
    /// </summary>
    public class AsyncCallResult<T> : AsyncCallResult
    {
        public AsyncCallResult(T result)
            : base(result)
        {
        }

        public AsyncCallResult(Exception exception)
            : base(exception)
        {
        }

        public static new AsyncCallResult<T> True
        {
            get { return new AsyncCallResult<T>((T)(object)true); }
        }

        /// <summary>
        /// Gets the result; rethrows the exception of a failed call.
        /// </summary>
        public new T Result
        {
            get { return GetResult<T>(); }
        }

        public static implicit operator T(AsyncCallResult<T> result)
        {
            return result.Result;
        }
    }
}
