// Stand-in helper shared by the logging stand-ins EvEventLogger and EvDebugDM2Wrapper; not part of the real logging libraries.
using System;

namespace ManagedLogging {
    /// <summary>
    /// Writes debug lines to standard error up to the level in RECALL_DEBUG_LEVEL; nothing when it is unset.
    /// </summary>
    internal static class DebugLog {
        private static readonly int _debugLevel = int.TryParse(Environment.GetEnvironmentVariable("RECALL_DEBUG_LEVEL"), out int level) ? level : -1;

        internal static void Write(int level, string method, string format, object[] args) {
            if (level <= _debugLevel) {
                Console.Error.WriteLine(method + ": " + string.Format(format, args));
            }
        }
    }
}
