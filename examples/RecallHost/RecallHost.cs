/*
 * Runs a command-line host that reads the app type from the "at" key of a recall URL's query. It
 * then creates the first class in the IRecallService assembly whose RecallServiceProviderAttribute
 * names that type, and calls Restore or Retrieve on it. Exit code 2 means bad arguments, 1 means
 * no provider or a thrown exception, and 0 means success.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using Pelvevel.Messaging.RecallService;

namespace RecallHost {
    /// <summary>
    /// The recall service's part: picks the provider whose attributes name a recall URL's app type and calls it.
    /// </summary>
    public static class RecallHost {
        /// <summary>
        /// Creates the provider in the provider's assembly that serves the app type; null when none does.
        /// </summary>
        public static IRecallService FindProvider(int appType) {
            // When several providers name the same app type, the first one in GetTypes order wins.
            Type provider = typeof(IRecallService).Assembly.GetTypes().FirstOrDefault(type => typeof(IRecallService).IsAssignableFrom(type)
                && type.GetCustomAttributes<RecallServiceProviderAttribute>().Any(attribute => attribute.AppType == appType));
            return provider == null ? null : (IRecallService)Activator.CreateInstance(provider);
        }

        public static int Main(string[] args) {
            // Retrieve needs exactly four arguments, restore needs at least two and ignores any
            // extras, and every other verb fails.
            if (args.Length < 2 || (args[0] == "retrieve" ? args.Length != 4 : args[0] != "restore")) {
                Console.Error.WriteLine("usage: RecallHost retrieve <recall URL> <recall location> <user token> | restore <parameters>");
                return 2;
            }
            try {
                // Without a '?', IndexOf gives -1, so the whole argument is parsed as the query;
                // "x?at=78" gives 78.
                int appType = int.Parse(HttpUtility.ParseQueryString(args[1].Substring(args[1].IndexOf('?') + 1))["at"]);
                IRecallService service = FindProvider(appType);
                if (service == null) {
                    Console.Error.WriteLine("No recall service provider for app type " + appType);
                    return 1;
                }
                if (args[0] == "restore") {
                    service.Restore(args[1]);
                    return 0;
                }
                IRetrieveResult result = service.Retrieve(args[1], args[2], args[3]);
                Console.WriteLine(result.ContentType + " " + result.RecallPath);
                return 0;
            } catch (Exception ex) {
                // Concatenating a null Data entry prints nothing after "ErrorCode".
                Console.Error.WriteLine(ex.Message + " (ErrorCode " + ex.Data["ErrorCode"] + ")");
                return 1;
            }
        }
    }
}
