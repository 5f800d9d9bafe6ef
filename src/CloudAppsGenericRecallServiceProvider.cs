/*
 * Turns a recall query string into a parameter object and uses it to have a native recall library
 * write one cloud-apps item to a local file. Retrieve splits the destination location, creates the
 * host directory, builds the parameters through ParseParameter, and strips unwanted characters
 * from the original file name to form the target path. The native RecallInterface_Retrieve call
 * runs only when that file is not already there, and any return other than 1 becomes an exception.
 * Apart from the static compiled regex, the provider shares no state between calls.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using ManagedLogging;

namespace Pelvevel.Messaging.RecallService {
    /// <summary>
    /// Parser to extract all the infomation needed to recall Generic Cloud Apps or Virtualization items from a recall path.
    /// </summary>
    public class CloudAppsGenericRecallParameter : RecallParameter {
        private string _sourcePath;
        /// <summary>
        /// Selects the decoding used for "si", "op" and "ag"; it stays 0 when the "ec" key is
        /// absent.
        /// </summary>
        private int _encodingMethod;
        private string _originalFileName;
        private int _skipIndexLookup;

        /// <summary>
        /// Constructor for the CloudAppsGenericRecallParameter class.
        /// </summary>
        /// <param name="recallParameters">The parameters that need to be parsed.</param>
        public CloudAppsGenericRecallParameter(string recallParameters) {
            string methodName = "CloudAppsGenericRecallParameter";
            var logger = EvEventLogger.Instance;
            logger.DebugLvl(4, methodName, "recallParameters [{0}]", recallParameters);

            //First get rid of the url
            int index = recallParameters.IndexOf('?');
            // IndexOf returns -1 when there is no '?', so Substring(0) parses the whole string as
            // the query.
            NameValueCollection allParameters = HttpUtility.ParseQueryString(recallParameters.Substring(index + 1));

            // application type
            if (allParameters["at"] != null) {
                // int.Parse throws FormatException on a non-numeric value, so a malformed "at"
                // aborts construction; when absent, DataType stays 0.
                DataType = int.Parse(allParameters["at"]);
            }
            // encoding used
            if (allParameters["ec"] != null) {
                // This must be read before the three decoded keys below, because each decode call
                // receives _encodingMethod.
                _encodingMethod = int.Parse(allParameters["ec"]);
            }

            // source path
            if (allParameters["si"] != null) {
                _sourcePath = Utils.DecodeModifiedBase64Url(allParameters["si"], _encodingMethod);
                // The decoded path is colon-separated; for "x:5:3:12:4096:y" the code takes
                // commcell 5, group 3, afile 12 and offset 4096.
                string[] sourcePathComponents = _sourcePath.Split(':');
                try {
                    // A non-numeric or missing second field falls into the catch below, which uses
                    // 2 instead of failing.
                    _commCellNumber = int.Parse(sourcePathComponents[1]);
                } catch (Exception ex) {
                    //Setting commcell id to 2 for -ve scenario as the 1st commcell id is always 2.
                    logger.DebugLvl(4, methodName, "Exception in converting commcellnumber to int. Details [{0}]", ex.Message);
                    _commCellNumber = 2;
                    logger.DebugLvl(1, methodName, "Setting the commcellnumber to 2.");
                }
                // Unlike the commcell field, these parses are not guarded, so a bad or missing
                // field throws out of the constructor.
                _groupNumber = int.Parse(sourcePathComponents[2]);
                _afileNumber = int.Parse(sourcePathComponents[3]);
                _afileOffset = long.Parse(sourcePathComponents[4]);
                //position 5 is ignored
            }
            // original source path
            if (allParameters["op"] != null) {
                // Also decides the original file name further down; when "op" is absent, the name
                // becomes "".
                _originalPath = Utils.DecodeModifiedBase64Url(allParameters["op"], _encodingMethod);
            }

            if (allParameters["ag"] != null) { //For contents other than the top app.
                _appGuid = Utils.DecodeModifiedBase64Url(allParameters["ag"], _encodingMethod);
            }

            // Application Id
            if (allParameters["appid"] != null) {
                // The presence check uses "appid" while the value is read with "appId".
                _appId = int.Parse(allParameters["appId"]);
            }
            // Skip Index Lookup
            if (allParameters["sil"] != null) {
                _skipIndexLookup = int.Parse(allParameters["sil"]);
            }
            // original file name from the original path
            if (_originalPath != null) {
                // Gives the name that Retrieve cleans and uses as the destination file name.
                _originalFileName = Utils.GetFileNameFromPath(_originalPath);
            } else {
                _originalFileName = "";
            }

            // Keeps the always-recall placeholder if the inherited item name already holds it;
            // otherwise the item name becomes the original file name.
            _itemName = _itemName == Utils.ALWAYSRECALL_PLACEHOLDER ? Utils.ALWAYSRECALL_PLACEHOLDER : _originalFileName;
            // The item key is fixed at -1, because this format carries no key.
            _itemKey = -1;
        }

        public string SourcePath {
            get { return _sourcePath; }
        }

        public string OriginalFileName {
            get { return _originalFileName; }
        }

        public int SkipIndexLookup {
            get { return _skipIndexLookup; }
        }

        /// <summary>
        /// Comes from "at"; Retrieve passes it through to the native call only when it equals the
        /// SharePoint type.
        /// </summary>
        public int DataType { get; private set; }
    }

    /// <summary>
    /// Recall/Restore Service Provider for Cloud Apps items.
    /// </summary>
    [RecallServiceProviderAttribute(RecallServiceConstants.CLOUDAPPS_GENERIC_APPTYPE)]
    [RecallServiceProviderAttribute(RecallServiceConstants.O365_APPTYPE)]
    [RecallServiceProviderAttribute(RecallServiceConstants.ONEDRIVE_APPTYPE)]
    [RecallServiceProviderAttribute(RecallServiceConstants.SHAREPOINT_APPTYPE)]
    public class CloudAppsGenericRecallServiceProvider : IRecallService {
        private readonly DM2WebLib.EvDebugDM2Wrapper logger = DM2WebLib.Utils.LogUtil.getLogger();

        private const string ERROR_CODE_KEY = "ErrorCode";
        /// <summary>
        /// A regex character class covering tab, double quote, asterisk, slash, colon, angle
        /// brackets, question mark, backslash, pipe, newline and carriage return.
        /// </summary>
        private const string INVALID_FILE_CHARS = "[\t\"*/:<>?\\|\n\r]";

        /// <summary>
        /// Native entry point; Retrieve treats a return value of 1 as success and reads the failure
        /// text from outFailureReason otherwise. Only the destination and original paths use the
        /// custom UTF-8 marshaler.
        /// </summary>
        [DllImport("RecallInterface.dll", EntryPoint = "RecallInterface_Retrieve")]
        static extern int RecallInterface_Retrieve(string evMgrCClient,
                                                String userGUID,
                                                string inSourcePath,
                                                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="Pelvevel.Messaging.RecallService.UTF8Marshaler, CVRecall.Messaging.RecallServiceCore, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")]string inDestinationPath,
                                                int inCommCellID,
                                                int inAppType,
                                                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Pelvevel.Messaging.RecallService.UTF8Marshaler, CVRecall.Messaging.RecallServiceCore, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null")]string originalPath,
                                                bool isGuid,
                                                string appGuid,
                                                int appId,
                                                string clientName_required_arg,
                                                StringBuilder outFailureReason,
                                                bool bSkipIndexLookup = false,
                                                int recallReqOptions = 0
                                               );

        /// <summary>
        /// Static and compiled, so one instance serves every call to Retrieve.
        /// </summary>
        private static Regex _invalidFileCharsRegex = new Regex(INVALID_FILE_CHARS, RegexOptions.Compiled);

        /// <summary>
        /// Retrieve the item specified by the parameters and save it to the speficied location.
        /// </summary>
        /// <param name="retrieveParameters">Parameters for the item to be retrieved.</param>
        /// <param name="retrieveLocation">The location where the item should be stored.</param>
        /// <param name="userGUID">SAML token</param>
        /// <returns>RetrieveResult</returns>
        public IRetrieveResult Retrieve(string retrieveParameters, string retrieveLocation, string userGUID) {
            string methodName = "CloudAppsGenericRecallServiceProvider::Retrieve";
            // Make sure the recallPath directory exists.
            string recallPathHostDirItem, recallPathRelativeForVirtualization;
            // Only the host directory part is used below to build the destination.
            Utils.SplitRecallPathAndRestoredItemPath(retrieveLocation, out recallPathHostDirItem, out recallPathRelativeForVirtualization);
            // Removes one trailing separator so that joining with the platform's separator below
            // gives a single one.
            if (recallPathHostDirItem.EndsWith(Path.DirectorySeparatorChar)) {
                recallPathHostDirItem = recallPathHostDirItem.Substring(0, recallPathHostDirItem.Length - 1);
            }
            if (!Directory.Exists(recallPathHostDirItem)) {
                // CreateDirectory also creates any missing parent directories.
                Directory.CreateDirectory(recallPathHostDirItem);
            }

            // The cast holds because ParseParameter always constructs a
            // CloudAppsGenericRecallParameter.
            CloudAppsGenericRecallParameter recallParameter = (CloudAppsGenericRecallParameter) ParseParameter(retrieveParameters);
            if (!String.IsNullOrEmpty(recallParameter.FileGuid)) {
                logger.DebugLvl(methodName, 4, "Recalling item of fileGuid [{0}]", recallParameter.FileGuid);
            }
            else if (!String.IsNullOrEmpty(recallParameter.OriginalPath)) {
                logger.DebugLvl(methodName, 4, "Recalling item of original path [{0}]", recallParameter.OriginalPath);
            }

            //Characters in both the OSDR filename invalid set and cloudapps invalid set are replaced by empty strings.
            string encodingReplacedFileName = _invalidFileCharsRegex.Replace(recallParameter.OriginalFileName, "");
            // For an original file name "a:b?.txt" the cleaned name is "ab.txt", giving
            // "<hostDir><sep>ab.txt"; an empty original file name leaves the path ending in the
            // separator.
            string recallPath = recallPathHostDirItem + Path.DirectorySeparatorChar + encodingReplacedFileName;

            // if the file already exists, then we don't need to recall
            if (!File.Exists(recallPath)) {
                // recall the item 
                var evMgrCClient = System.Environment.MachineName + "~" + Utils.GetEvmgrCPortNumber().ToString();
                // Both the "machine~port" string above and this client name identify the local
                // client to the native call.
                var clientName = Utils.GetEvmgrCClientName();
                // Capacity of 2048 characters for the failure text that the native call may write
                // back.
                StringBuilder failureReason = new StringBuilder(2048);
                // A non-empty file GUID takes priority over the original path, and isGuid tells
                // the native side which of the two path holds.
                bool isGuid = recallParameter.FileGuid != null && recallParameter.FileGuid != "";
                string path;
                if(isGuid)
                {
                    path = recallParameter.FileGuid;
                }
                else
                {
                    path = recallParameter.OriginalPath;
                }

                // Defaults to "" rather than null, so the native side always receives a string
                // even when "ag" was absent.
                string appGuid="";
                if (null != recallParameter.AppGuid && "" != recallParameter.AppGuid)
                {
                    appGuid = recallParameter.AppGuid;
                }

                // Any DataType other than SharePoint is sent as the generic cloud-apps type,
                // including the O365 and OneDrive types this provider is registered for. The
                // trailing true sets bSkipIndexLookup, and recallReqOptions keeps its default of
                // 0.
                int ret = RecallInterface_Retrieve(evMgrCClient,
                                                   userGUID,
                                                   recallParameter.SourcePath,
                                                   recallPath,
                                                   recallParameter.CommCellNumber,
                                                   recallParameter.DataType == RecallServiceConstants.SHAREPOINT_APPTYPE ? recallParameter.DataType : RecallServiceConstants.CLOUDAPPS_GENERIC_APPTYPE,
                                                   path,
                                                   isGuid,
                                                   appGuid,
                                                   recallParameter.AppId,
                                                   clientName,
                                                   failureReason,
                                                   true);

                // On failure no result is returned; callers get the native failure text as the
                // message and -1 under the "ErrorCode" data key.
                if (ret != 1) {
                    var result = new InvalidOperationException(failureReason.ToString());
                    result.Data[ERROR_CODE_KEY] = -1;
                    throw result;
                }
            }
            // Built the same way as recallPath, so it is the same string whether the file was just
            // recalled or already there.
            string recallPathForResultReporting = recallPathHostDirItem + Path.DirectorySeparatorChar + encodingReplacedFileName;
            if (!String.IsNullOrEmpty(recallParameter.FileGuid)) {
                logger.DebugLvl(methodName, 2, "Recall item of fileGuid [{0}] succeeded", recallParameter.FileGuid);
            }
            else if (!String.IsNullOrEmpty(recallParameter.OriginalPath)) {
                logger.DebugLvl(methodName, 2, "Recall item of original path [{0}] succeeded", recallParameter.OriginalPath);
            }

            // Always reports an octet-stream content type and "0", whatever the original file's
            // type.
            return new RetrieveResult("application/octet-stream", recallPathForResultReporting, recallPath, "0");
        }

        public IRestoreResult Restore(string restoreParameters) {
            // Restore is not provided by this provider, and every call throws.
            throw new NotSupportedException();
        }

        public RecallParameter ParseParameter(string recallParameters) {
            // Each call builds a new parameter object, so nothing is cached between requests.
            return new CloudAppsGenericRecallParameter(recallParameters);
        }
    }
}
