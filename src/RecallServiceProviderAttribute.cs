using System;

namespace Pelvevel.Messaging.RecallService {
    /// <summary>
    /// Names an app type whose recall URLs the marked provider serves; a provider may name several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RecallServiceProviderAttribute : Attribute {
        public RecallServiceProviderAttribute(int appType) {
            AppType = appType;
        }

        public int AppType { get; }
    }

    /// <summary>
    /// App types, as the "at" key of a recall URL gives them.
    /// </summary>
    public static class RecallServiceConstants {
        public const int SHAREPOINT_APPTYPE = 78;
        public const int CLOUDAPPS_GENERIC_APPTYPE = 1341;
        public const int O365_APPTYPE = 1342;
        public const int ONEDRIVE_APPTYPE = 1343;
    }
}
