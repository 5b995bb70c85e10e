/*
 * Checks a local file into the repository, or uploads it when no repository node exists yet at its
 * path relative to curDirPath. RunInternal turns the local path into a '/'-separated repository
 * path. A missing node leads to creating the parent folders and uploading the file under its last
 * path segment. An existing node gets its content updated with the version label, dependents and
 * lock tokens when the current user holds it or the lock/unlock menu is enabled. Failures are
 * reported through SetErrorMessage or AddToMissingFile instead of leaving RunInternal.
 */
using System;
using java.net;

public class CheckinOrUploadTask : CQTask
{
    string cmsSession;
    string versionLabel;
    CQFileNode fileNode;
    string userId;
    string curDirPath;
    bool isDAM;
    bool ignoreLockTokens;
    /// <summary>
    /// Used only on the check-in path, where it is passed to updateContentOfNode together with
    /// ignoreLockTokens.
    /// </summary>
    java.util.List lockTokenInfos; 
    public CheckinOrUploadTask(string cmsSession,
                CQFileNode fileNode,
                string versionLabel,
                string userId,
                string curDirPath,
                bool isDAM,
                java.util.List lockTokenInfos,
                bool ignoreLockTokens) : base("CheckinOrUploadTask")
    {
        this.cmsSession = cmsSession;
        this.fileNode = fileNode;
        this.versionLabel = versionLabel;
        this.userId = userId;
        this.curDirPath = curDirPath;
        this.isDAM = isDAM;
        this.lockTokenInfos = lockTokenInfos;
        this.ignoreLockTokens = ignoreLockTokens;
    }

    public override void RunInternal()
    {
        String relativeFilePath = null;
        String localFilePath = null;
        try
        {
            // Escapes '%' before '+' so the '%' of "%2b" is not escaped again; "a+b%c" becomes
            // "a%2bb%25c", which URLDecoder.decode turns back before upload or check-in.
            localFilePath = this.fileNode.getFile().Replace("%","%25").Replace("+","%2b");
            CQConnectorUtil.WriteStringToLog("localFilePath: " + localFilePath);
            relativeFilePath = CQConnectorUtil.getRelativePath(localFilePath, this.curDirPath, "\\");
            CQConnectorUtil.WriteStringToLog("CHECKIN getRelativePath: " + relativeFilePath);
            // A relative path that is empty or starts with ".." lies outside curDirPath, so no
            // repository node can be addressed from it and the file is reported as missing.
            if (relativeFilePath == null || relativeFilePath.Length == 0 || relativeFilePath.StartsWith("..", StringComparison.Ordinal))
            {
                CQConnectorUtil.WriteStringToLog("CHECKIN nodePath empty: ");
                CQConnectorInterface.AddToMissingFile("Checkin failed (Cannot resolve node): " + localFilePath);
                return;
            }
            // Repository paths use '/', while the relative path was built with '\\', and name
            // the file as it is, so the escapes are turned back.
            relativeFilePath = URLDecoder.decode(relativeFilePath, "UTF-8").Replace('\\', '/');
            CQNode checkinNode = new CQNode(cmsSession, null, relativeFilePath, this.userId);
            CQConnectorUtil.WriteStringToLog("CHECKIN got cq node: ");
            if (checkinNode.exists() == false)
            {
                CQConnectorUtil.WriteStringToLog("CHECKIN got cq node: this is upload");
                // The parent is everything before the last '/', so "a/b/c.txt" gives "a/b"; a path
                // without '/' makes LastIndexOf return -1, Substring throws
                // ArgumentOutOfRangeException, and the catch at the end reports the file as
                // unresolvable.
                String parentPath = CQConnectorInterface.EnsureExist(cmsSession, this.isDAM, relativeFilePath.Substring(0, relativeFilePath.LastIndexOf('/')));
                CQConnectorUtil.WriteStringToLog("CHECKIN got cq node: this is parent" + parentPath);
                // When EnsureExist returns null, no upload happens and no message is set.
                if (parentPath != null)
                {
                    checkinNode.setComment(this.versionLabel);
                    CQNode parentNode = new CQNode(cmsSession, null, parentPath, this.userId);
                    // Takes the segment after the last '/', so "a/b/c.txt" uploads as "c.txt"
                    // under the parent node.
                    String fileName = relativeFilePath.Substring(relativeFilePath.LastIndexOf('/') + 1);
                    // The escaped form was only needed for decoding the relative path; the upload
                    // reads the file from disk, so the real name is restored here.
                    localFilePath = URLDecoder.decode(localFilePath, "UTF-8");
                    CQConnectorUtil.WriteStringToLog("  {uploadAllNodesContent} upload single file", localFilePath);
                    CQConnectorInterface.uploadSingleNode(this.cmsSession, parentNode, localFilePath, fileName, null, this.userId, false, null);
                    CQConnectorUtil.WriteStringToLog("  {uploadAllNodesContent} upload single file", localFilePath, true);
                }
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("CHECKIN got cq node: this is checkin");
                // Content is written when the user holds the check-out, or when the lock/unlock
                // menu is enabled, whatever the check-out state.
                if (checkinNode.isCheckedOutByCurrentUser() || CQConnectorUtil.IsLockUnLockMenuEnabled())
                {
                    // The dependent names are copied into a string array sized to the dependents
                    // list, in the form updateContentOfNode takes.
                    String[] selectedDependentNodeNames = (string[])fileNode.getDependents().toArray(new string[fileNode.getDependents().size()]);
                    localFilePath = URLDecoder.decode(localFilePath, "UTF-8");
                    CQConnectorUtil.WriteStringToLog("  {uploadAllNodesContent} Upload Content", relativeFilePath);
                    // A failed check-in is logged and its message set, and the task still writes
                    // the closing log entry.
                    try
                    {
                        CQConnectorInterface.updateContentOfNode(this.cmsSession, checkinNode, localFilePath, checkinNode.getPath(), this.versionLabel, selectedDependentNodeNames, this.lockTokenInfos, this.ignoreLockTokens);
                    }catch(Exception checkinEx)
                    {
                        CQConnectorUtil.WriteStackToLog(checkinEx);
                        CQConnectorInterface.SetErrorMessage(checkinEx.Message);
                    }
                    CQConnectorUtil.WriteStringToLog("  {uploadAllNodesContent} Upload Content", relativeFilePath, true);
                }
                else
                {
                    if (checkinNode.isCheckedOut())
                    {
                        // A node checked out by someone else is only logged, and is recorded as
                        // missing only when check-in with dependents is enabled.
                        CQConnectorUtil.WriteStringToLog(" user is not the owner add to missing file", localFilePath);
                        if (CQConnectorUtil.GetCheckInWithDep())
                        {
                            CQConnectorInterface.AddToMissingFile(localFilePath);
                        }
                    }
                    else if(!checkinNode.isCheckedOut())
                    {
                        // A node that is no longer checked out is treated the same way: logged,
                        // and recorded as missing only with check-in with dependents enabled.
                        CQConnectorUtil.WriteStringToLog("File is not checked out anymore", localFilePath);
                        if (CQConnectorUtil.GetCheckInWithDep())
                        {
                            CQConnectorInterface.AddToMissingFile(localFilePath);
                        }
                    }
                }
            }
        }catch(System.Exception e) when (e is java.lang.StringIndexOutOfBoundsException || e is ArgumentOutOfRangeException)
        {
            // String index errors from either runtime come from cutting the path apart, so they
            // are reported as an unresolvable file; localFilePath may still be in its escaped form
            // if decoding had not yet happened.
            CQConnectorInterface.SetErrorMessage(localFilePath + " cannot be resolved.");
        }
        catch(System.Exception e)
        {
            // Any other failure is logged with its stack, and its message becomes the error
            // message.
            CQConnectorUtil.WriteStackToLog(e);
            CQConnectorInterface.SetErrorMessage(e.Message);
        }
    }
}
