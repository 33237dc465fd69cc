using System.Diagnostics;

namespace Raltero.Api
{
    /// <summary>
    /// Custom Trace Listener implementation that discards all output
    /// </summary>
    public class RalteroTraceListener : TraceListener
    {
        /// <summary>
        /// Gets the singleton instance of <see cref="RalteroTraceListener"/>.
        /// </summary>
        public static RalteroTraceListener Instance { get { return instance; } }

        private RalteroTraceListener()
        { }

        private static readonly RalteroTraceListener instance = new RalteroTraceListener();

        /// <summary>
        /// Discards a line of trace information
        /// </summary>
        /// <param name="message">The message.</param>
        public override void WriteLine(string message)
        {
        }

        /// <summary>
        /// Discards trace information
        /// </summary>
        /// <param name="message">The message.</param>
        public override void Write(string message)
        {
        }
    }
}
