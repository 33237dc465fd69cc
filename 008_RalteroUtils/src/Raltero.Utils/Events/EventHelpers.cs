using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Raltero.Utils.Events
{
    /// <summary>
    /// Raises events whose handler lists may be empty (null).
    /// </summary>
    public static class EventHelpers
    {
        public static void FireEvent(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public static void FireEvent<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Raises an event of any delegate type with the given arguments.
        /// </summary>
        public static void FireEvent(this Delegate handler, params object[] args)
        {
            if (handler == null)
            {
                return;
            }

            try
            {
                handler.DynamicInvoke(args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
    }
}
