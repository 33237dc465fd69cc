namespace Raltero.Core
{
    using System;
    using Raltero.Utils;
    using Raltero.Utils.Services;

    public delegate bool AcceptableResult(AsyncCallResult result, out TimeSpan? retryWaitTime);

    /// <summary>
    /// Specifies a delegate taking a <see cref="AsyncResultHandler"/> delegate as an argument.
    /// </summary>
    /// <param name="resultHandler">
    /// A <see cref="AsyncResultHandler"/> delegate that is to be evaluated.
    /// </param>
    public delegate void RetryableTask(AsyncResultHandler resultHandler, params Object[] args);
}
