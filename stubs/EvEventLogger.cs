// Stand-in for the ManagedLogging library's event logger: only the members this project calls.
namespace ManagedLogging {
    /// <summary>
    /// The managed event logger, one for the process.
    /// </summary>
    public class EvEventLogger {
        public static EvEventLogger Instance { get; } = new EvEventLogger();

        public void DebugLvl(int level, string method, string format, params object[] args) {
            DebugLog.Write(level, method, format, args);
        }
    }
}
