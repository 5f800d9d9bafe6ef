// Stand-in for the DM2WebLib library's debug logger: only the members this project calls.
namespace DM2WebLib {
    /// <summary>
    /// The web library's debug logger; it takes the method before the level.
    /// </summary>
    public class EvDebugDM2Wrapper {
        public void DebugLvl(string method, int level, string format, params object[] args) {
            ManagedLogging.DebugLog.Write(level, method, format, args);
        }
    }
}

namespace DM2WebLib.Utils {
    public static class LogUtil {
        private static readonly EvDebugDM2Wrapper _logger = new EvDebugDM2Wrapper();

        public static EvDebugDM2Wrapper getLogger() {
            return _logger;
        }
    }
}
