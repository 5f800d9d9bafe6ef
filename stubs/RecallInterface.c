/* Stand-in for the native recall interface (RecallInterface.dll), which fetches archived items
 * from the backup servers. Here the item's path names the archived copy itself: it is copied to
 * the destination. Returns 1 on success; otherwise writes a reason and returns 0. */
#include <stdio.h>

int RecallInterface_Retrieve(const char *evMgrCClient, const char *userGUID, const char *inSourcePath,
                             const char *inDestinationPath, int inCommCellID, int inAppType,
                             const char *originalPath, int isGuid, const char *appGuid, int appId,
                             const char *clientName, char *outFailureReason, int bSkipIndexLookup,
                             int recallReqOptions) {
    FILE *in = originalPath ? fopen(originalPath, "rb") : NULL;
    FILE *out = in ? fopen(inDestinationPath, "wb") : NULL;
    char buffer[65536];
    size_t count;
    if (!out) {
        if (in) {
            fclose(in);
        }
        snprintf(outFailureReason, 2048, "Cannot recall [%s] of app type %d to [%s]",
                 originalPath ? originalPath : "", inAppType, inDestinationPath);
        return 0;
    }
    while ((count = fread(buffer, 1, sizeof buffer, in)) > 0) {
        fwrite(buffer, 1, count, out);
    }
    fclose(in);
    fclose(out);
    return 1;
}
