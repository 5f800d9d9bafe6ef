/*
 * Drives the cloud-apps generic provider through FindProvider, which maps an app type to its
 * provider. The tests cover parsing from a full URL or a bare query, retrieval into a recall
 * folder, the errors for a missing item, and the refusal to restore. Encode and Query build the
 * input so every encoded key uses the same unpadded URL-safe Base64, and the retrieve tests work
 * on real files in a new temporary folder.
 */
using System;
using System.IO;
using System.Text;
using Pelvevel.Messaging.RecallService;
using Xunit;
using static RecallHost.RecallHost;

public class RecallServiceTests {
    /// <summary>
    /// Standard Base64 made URL-safe: padding is stripped, '+' becomes '-' and '/' becomes '_',
    /// which is what a nonzero ec asks the provider to decode.
    /// </summary>
    private static string Encode(string value) {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// ec=1 marks si and op as encoded; the second colon field of si, here 2, is read as the comm
    /// cell number.
    /// </summary>
    private static string Query(int appType, string originalPath) {
        return "at=" + appType + "&ec=1&si=" + Encode("x:2:1:5:100:0") + "&op=" + Encode(originalPath);
    }

    [Fact]
    public void ParseParameterReadsEveryKeyOfAUrlOrABareQuery() {
        string query = "at=78&ec=1&si=" + Encode("x:3:1:5:100:0") + "&op=" + Encode(@"C:\docs/sub\report.txt")
            + "&ag=" + Encode("app-guid") + "&appid=7&sil=1";
        // Both forms must parse alike, so whatever precedes '?' plays no part.
        foreach (string recallParameters in new[] { "https://host/recall?" + query, query }) {
            var parameter = (CloudAppsGenericRecallParameter)FindProvider(78).ParseParameter(recallParameters);
            Assert.Equal(78, parameter.DataType);
            Assert.Equal("x:3:1:5:100:0", parameter.SourcePath);
            Assert.Equal(3, parameter.CommCellNumber);
            Assert.Equal(@"C:\docs/sub\report.txt", parameter.OriginalPath);
            Assert.Equal("report.txt", parameter.OriginalFileName);
            Assert.Equal("app-guid", parameter.AppGuid);
            Assert.Equal(7, parameter.AppId);
            Assert.Equal(1, parameter.SkipIndexLookup);
        }
    }

    [Fact]
    public void ParseParameterFallsBackOrThrowsAsTheSourcePathAllows() {
        IRecallService service = FindProvider(1341);
        // A non-numeric comm cell field still yields 2, and without op the original file name is
        // empty rather than null.
        var parameter = (CloudAppsGenericRecallParameter)service.ParseParameter("si=x:abc:1:5:100");
        Assert.Equal(2, parameter.CommCellNumber);
        Assert.Equal("", parameter.OriginalFileName);
        // Three colon fields are too few and throw, as does a non-numeric app type.
        Assert.Throws<IndexOutOfRangeException>(() => service.ParseParameter("si=x:2:1"));
        Assert.Throws<FormatException>(() => service.ParseParameter("at=sharepoint"));
    }

    [Fact]
    public void RetrieveRecallsEachItemOnceUnderItsCleanedName() {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string recallFolder = Path.Combine(folder, "recall");
        // ':' and '?' are dropped from the stored name, so "a:b?.txt" lands as "ab.txt", while
        // accented letters stay.
        foreach (var (name, storedName) in new[] { ("a:b?.txt", "ab.txt"), ("résumé.txt", "résumé.txt") }) {
            string archived = Path.Combine(folder, name);
            File.WriteAllText(archived, "content of " + name);
            IRetrieveResult result = FindProvider(1341).Retrieve(Query(1341, archived), recallFolder, "token");
            Assert.Equal("application/octet-stream", result.ContentType);
            Assert.Equal(Path.Combine(recallFolder, storedName), result.RecallPath);
            Assert.Equal("content of " + name, File.ReadAllText(result.RecallPath));
            File.Delete(archived);
            // With the source deleted, a second retrieve still succeeds and returns the same path,
            // so an item already recalled is not recalled anew.
            Assert.Equal(result.RecallPath, FindProvider(1341).Retrieve(Query(1341, archived), recallFolder, "token").RecallPath);
        }
    }

    [Fact]
    public void RetrieveOfAMissingItemThrowsWithErrorCodeAndItsAppType() {
        string missing = Path.Combine(Directory.CreateTempSubdirectory().FullName, "missing.txt");
        string recallFolder = Path.GetDirectoryName(missing);
        // The message names the app type as 1341 for O365 even though the query sends 1342.
        foreach (var (appType, sentAppType) in new[] { (78, 78), (RecallServiceConstants.O365_APPTYPE, 1341) }) {
            var ex = Assert.Throws<InvalidOperationException>(() => FindProvider(appType).Retrieve(Query(appType, missing), recallFolder, "token"));
            Assert.Equal(-1, ex.Data["ErrorCode"]);
            Assert.Contains("[" + missing + "] of app type " + sentAppType, ex.Message);
        }
    }

    [Fact]
    public void RestoreIsNotSupported() {
        Assert.Throws<NotSupportedException>(() => FindProvider(1341).Restore(Query(1341, "item.txt")));
    }

    [Fact]
    public void ProviderIsFoundForItsFourAppTypesOnly() {
        foreach (int appType in new[] { 1341, RecallServiceConstants.O365_APPTYPE, RecallServiceConstants.ONEDRIVE_APPTYPE, 78 }) {
            Assert.IsType<CloudAppsGenericRecallServiceProvider>(FindProvider(appType));
        }
        // App type 1 has no provider, so the lookup returns null.
        Assert.Null(FindProvider(1));
    }
}
