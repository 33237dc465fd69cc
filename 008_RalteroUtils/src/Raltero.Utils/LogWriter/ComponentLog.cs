/*
 * Holds one process-wide log writer, set under a lock on the class type, with a per-name cache of
 * proxy writers tied to it.
 */
using System;
using System.Collections.Generic;

namespace Raltero.Utils.LogWriter
{
    public static class ComponentLog
    {
        private static ILogWriter logWriter;

        /// <summary>
        /// Keys compare case-insensitively in invariant culture, so "Net" and "NET" share one
        /// entry.
        /// </summary>
        private static Dictionary<string, ILogWriter> proxyLogWriters =
            new Dictionary<string, ILogWriter>(StringComparer.InvariantCultureIgnoreCase);

        public static ILogWriter ComponentLogWriter
        {
            set
            {
                lock (typeof(ComponentLog))
                {
                    // Setting the writer already held does nothing; replacing a held writer first
                    // empties the proxy cache, then closes the old writer, so no cached entry
                    // stays mapped to the closed one.
                    if (logWriter != value)
                    {
                        if (logWriter != null)
                        {
                            proxyLogWriters.Clear();
                            logWriter.Close();
                        }

                        logWriter = value;
                    }
                }
            }
        }
    }
}
