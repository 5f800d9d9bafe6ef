namespace Pelvevel.Messaging.RecallService {
    /// <summary>
    /// What the recall service calls on the provider that its attributes name for an app type.
    /// </summary>
    public interface IRecallService {
        IRetrieveResult Retrieve(string retrieveParameters, string retrieveLocation, string userGUID);

        IRestoreResult Restore(string restoreParameters);

        RecallParameter ParseParameter(string recallParameters);
    }

    /// <summary>
    /// What a retrieve hands back to the recall service.
    /// </summary>
    public interface IRetrieveResult {
        string ContentType { get; }
        string PathForResultReporting { get; }
        string RecallPath { get; }
        string ErrorCode { get; }
    }

    /// <summary>
    /// What a restore hands back to the recall service.
    /// </summary>
    public interface IRestoreResult {
    }

    public class RetrieveResult : IRetrieveResult {
        public RetrieveResult(string contentType, string pathForResultReporting, string recallPath, string errorCode) {
            ContentType = contentType;
            PathForResultReporting = pathForResultReporting;
            RecallPath = recallPath;
            ErrorCode = errorCode;
        }

        public string ContentType { get; }
        public string PathForResultReporting { get; }
        public string RecallPath { get; }
        public string ErrorCode { get; }
    }
}
