using System;
using System.Buffers.Text;
using System.Text;

namespace Pelvevel.Messaging.RecallService {
    /// <summary>
    /// Helpers shared by the recall service providers.
    /// </summary>
    public static class Utils {
        /// <summary>
        /// An item name that asks for the item to be recalled every time.
        /// </summary>
        public const string ALWAYSRECALL_PLACEHOLDER = "<ALWAYS_RECALL>";

        /// <summary>
        /// Decodes a recall URL value: encoding method 0 leaves it as it is, any other reads it as
        /// Base64 for URLs, padding optional, of UTF-8 text.
        /// </summary>
        public static string DecodeModifiedBase64Url(string value, int encodingMethod) {
            if (encodingMethod == 0) {
                return value;
            }
            return Encoding.UTF8.GetString(Base64Url.DecodeFromChars(value));
        }

        /// <summary>
        /// The last component of a path, after its last backslash or slash.
        /// </summary>
        public static string GetFileNameFromPath(string path) {
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// Splits a recall location "dir|relative\item" at its first '|'; without one, the whole
        /// location is the host folder and the relative item path is empty.
        /// </summary>
        public static void SplitRecallPathAndRestoredItemPath(string location, out string hostDir, out string relativeItemPath) {
            int index = location.IndexOf('|');
            hostDir = index < 0 ? location : location.Substring(0, index);
            relativeItemPath = index < 0 ? "" : location.Substring(index + 1);
        }

        /// <summary>
        /// The port of this machine's event manager client, from EVMGRC_PORT; 0 when unset.
        /// </summary>
        public static int GetEvmgrCPortNumber() {
            string port = Environment.GetEnvironmentVariable("EVMGRC_PORT");
            return String.IsNullOrEmpty(port) ? 0 : int.Parse(port);
        }

        /// <summary>
        /// The client name of this machine, from EVMGRC_CLIENT_NAME; the machine name when unset.
        /// </summary>
        public static string GetEvmgrCClientName() {
            return Environment.GetEnvironmentVariable("EVMGRC_CLIENT_NAME") ?? Environment.MachineName;
        }
    }
}
