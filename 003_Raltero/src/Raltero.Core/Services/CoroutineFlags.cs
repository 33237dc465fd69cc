/*
 * Bit flags for coroutine options; None is zero, UnityCoroutine the single bit.
 */
namespace Raltero.Core.Services
{
    using System;

    [Flags]
    public enum CoroutineFlags
    {
        None            = 0,
        UnityCoroutine  = 1,
    }
}
