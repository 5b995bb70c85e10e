/*
 * Handles checkin, version labelling and search-query building for a content-server connector. On
 * checkin, updateContentOfNode looks up a lock token unless told to ignore tokens. It then sets
 * the dependents property, unlocks the node, uploads through checkinSingleNode and adds the path
 * to the static m_newNodePathSet. Version labels are set either over WebDAV, by climbing to the
 * version-history node and matching the base version's UUID among its children, or with a single
 * HTTP call. On the search side, XML sections are read into a DOM tree of Entry elements and a
 * label-to-mimetypes map, and query parameters are appended to a StringBuilder using the shared
 * static m_propertyIndex counter. Most methods log a mapped exception and return false, null or
 * nothing instead of propagating it.
 */
using java.lang;
using java.util;
using org.json.simple;
using org.json.simple.parser;

using FilenameUtils = org.apache.commons.io.FilenameUtils;
using Document = org.w3c.dom.Document;


/// <summary>
/// This is the class used to communicate with the content server in order to retrieve content.
/// </summary>
/// 
public partial class CQConnectorInterface : Object

{
    /// <summary>
    /// Counts visits per path in m_nodePathMapCheckCylicDependancy: the first visit stores 1 and
    /// each later visit adds 1, so a third visit leaves 3. Nothing is returned, so the count is
    /// only useful to code that reads the map afterwards.
    /// </summary>
    private void markNodeSeen(string path)
    {
        // An exception that MapException can map is dropped here without logging, and the count
        // may be left unchanged. Only an exception that maps to null is rethrown.
        try
        {
            if (m_nodePathMapCheckCylicDependancy.containsKey(path))
            {
                // The map holds boxed Integers, so the value is cast, incremented and boxed again
                // before being put back.
                m_nodePathMapCheckCylicDependancy.put(path, Integer.valueOf(((Integer)m_nodePathMapCheckCylicDependancy.get(path)).intValue() + 1));
            }
            else
            {
                m_nodePathMapCheckCylicDependancy.put(path, Integer.valueOf(1));
            }
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped == null)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Returns the local path for a node. If fileAlreadyProcessed reports the node's path, no
    /// download happens and the path is built from m_currentDir plus objectNodePath with '/' turned
    /// into '\', so "C:\work" and "/a/b.xml" give "C:\work\a\b.xml". A mapped failure is logged
    /// against the node path and stored as the error message, and null is returned, so callers must
    /// check for null.
    /// </summary>
    private string downloadNodeAndDependentsImpl(string cmsSession, CQNode node, string objectNodePath, bool curDirIsViewOnly)
    {
        if (fileAlreadyProcessed(node.getPath()))
            return String.instancehelper_replace(this.m_currentDir.ToString() + objectNodePath, '/', '\\');
        try
        {
            CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependentsImpl}downloading file" + objectNodePath);
            CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependentsImpl}downloading file" + objectNodePath);
            // Whatever downloadContent2 returns, including null, becomes this method's result
            // unchanged.
            string downloadedFilePath = downloadContent2(cmsSession, node, objectNodePath, true, curDirIsViewOnly);
            CQConnectorUtil.WriteStringToLog("{downloadNodeAndDependentsImpl}nodeDownloadedFilePath" + downloadedFilePath);
            return downloadedFilePath;
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped == null)
                throw;
            CQConnectorUtil.WriteStackToLog(mapped, node.getPath());
            SetErrorMessage(mapped.getMessage());
            return null;
        }
    }

    /**
   * Gets the ResolveLevelOneDep input field.
   * 
   * @returns The current value of ResolveLevelOneDep.
   */
    public virtual bool getResolveLevelOneDep()
    {
        // The value is read from CQConnectorUtil each time rather than from a field on this
        // instance.
        return CQConnectorUtil.GetResolveOneLevelDepOnOrOf();
    }


    /// <summary>
    /// Returns true only after the token step, the dependents property, the unlock and the upload
    /// all succeed, and only then is nodePath added to the static m_newNodePathSet. A failed step
    /// returns false. A mapped exception logs the stack, sets the error message and returns false.
    /// </summary>
    internal static bool updateContentOfNode(string cmsSession, CQNode cmsObjectNode, string localFilePath, string nodePath, string versionLabel, string[] dependency, List lockTokenInfos, bool ignoreLockTokens)
    {
        // When ignoreLockTokens is true, token lookup is skipped and lockToken stays null.
        try
        {
            string userId = cmsObjectNode.getUserID();
            string lockToken = null;
            if (!ignoreLockTokens)
            {
                CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Get Token Info", nodePath);
                lockToken = CQConnectorInterface.getTokenInfoFromList(cmsSession, nodePath, lockTokenInfos);
                CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Get Token Info", nodePath, true);
                // A missing token stops the checkin only when the lock/unlock menu is disabled.
                // When it is enabled, the method carries on with a null token.
                if (lockToken == null && !CQConnectorUtil.IsLockUnLockMenuEnabled())
                {
                    CQConnectorUtil.AlwaysWriteStringToLog("!!! Could not acquire token !!!", nodePath);
                    return false;
                }
            }
            CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Set FM_DEPENDENTS Property", nodePath);
            // The extension is lowercased before the lookup, so "Map.XML" is tested as "xml".
            // FM_DEPENDENTS is written only when that extension is not in TraverserExtension.
            if (!CQConnectorUtil.TraverserExtension.contains(String.instancehelper_toLowerCase(FilenameUtils.getExtension(nodePath))))
            {
                CQConnectorInterface.setFMDependentProperty(cmsSession, cmsObjectNode, nodePath, dependency, cmsObjectNode.isDamAsset());
            }
            CQConnectorUtil.WriteStringToLog("  {updateContentOfNode} Set FM_DEPENDENTS Property", nodePath, true);
            // The unlock runs before the upload. If it fails and the lock/unlock menu is enabled,
            // the upload still goes ahead. On a successful unlock with tokens in use, a
            // CQNodeToken with the path, token, user and local file is added to the global token
            // list.
            if (!CQConnectorInterface.unlockNode(cmsSession, nodePath, lockToken, ignoreLockTokens))
            {
                if (!CQConnectorUtil.IsLockUnLockMenuEnabled())
                    return false;
            }
            else if (!ignoreLockTokens)
                CQNodeToken.GetNodeTokenList().add(new CQNodeToken(nodePath, lockToken, userId, localFilePath));
            // versionLabel is passed on as the checkin comment. A failed upload returns false,
            // which leaves the path out of m_newNodePathSet.
            if (!CQConnectorInterface.checkinSingleNode(cmsSession, cmsObjectNode, nodePath, localFilePath, versionLabel))
                return false;
            CQConnectorInterface.m_newNodePathSet.add(nodePath);
            return true;
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(mapped));
                CQConnectorInterface.SetErrorMessage(mapped.getMessage());
                return false;
            }
            else
                throw;
        }
    }


    /// <summary>
    /// Returns quietly if the node does not exist or no version node path is found. Otherwise it
    /// climbs from that path by cutting off the last segment until a node of type NT_VERSIONHISTORY
    /// is reached, so "/x/h/v/f" becomes "/x/h/v" and then "/x/h". It then labels the child whose
    /// UUID equals the node's base version. Failures are logged and stored as the error message,
    /// not thrown.
    /// </summary>
    public virtual void addVersionLabelWebdav(string cmsSession, string nodePath, string versionLabel)
    {
        CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Setting verion to: " + versionLabel, nodePath);
        try
        {
            string userId = MyHttpClient.GetUserID(cmsSession);
            CQNode node = new CQNode(cmsSession, null, nodePath, userId);
            if (!node.exists())
                return;
            string anyVersionNodePath = MyHttpClient.GetAnyVersionNodePath(cmsSession, nodePath);
            if (anyVersionNodePath == null)
                return;
            CQNode versionHistoryNode = new CQNode(cmsSession, null, anyVersionNodePath, userId);
            // The climb also stops as soon as a parent does not exist, and the check after the
            // loop turns that case into an early return.
            while (versionHistoryNode.exists() && !String.instancehelper_equals(versionHistoryNode.getNodeType(), CQConnectorInterface.NT_VERSIONHISTORY))
                versionHistoryNode = new CQNode(cmsSession, null, String.instancehelper_substring(versionHistoryNode.getPath(), 0, String.instancehelper_lastIndexOf(versionHistoryNode.getPath(), "/")), userId);
            // A history node with no children has nothing to label, so the method stops here.
            if (!versionHistoryNode.exists() || versionHistoryNode.getChildren().isEmpty())
                return;
            CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath);
            string baseVersionNode = this.getBaseVersionNode(cmsSession, versionHistoryNode, node.getBaseVersion());
            if (baseVersionNode != null)
                MyHttpClient.SetNodeVersionLabelWebdav(cmsSession, baseVersionNode, versionLabel);
            CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath, true);
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(mapped);
                SetErrorMessage(mapped.getMessage());
            }
            else
                throw;
        }
    }


    /// <summary>
    /// Labels nodePath directly over HTTP, but only when CQIsCustomPackageInstalled returns false.
    /// Otherwise it only writes the log lines. A missing node and mapped exceptions are handled as
    /// in the WebDAV variant.
    /// </summary>
    public virtual void addVersionLabelHttp(string cmsSession, string nodePath, string versionLabel)
    {
        CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Setting verion to: " + versionLabel, nodePath);
        try
        {
            string userId = MyHttpClient.GetUserID(cmsSession);
            CQNode node = new CQNode(cmsSession, null, nodePath, userId);
            if (!node.exists())
                return;
            CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath);
            if (!CQIsCustomPackageInstalled(cmsSession))
                MyHttpClient.SetNodeVersionLabelHttp(cmsSession, nodePath, versionLabel);
            CQConnectorUtil.WriteStringToLog("  {addVersionLabel} Add Version Label", nodePath, true);
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(mapped);
                SetErrorMessage(mapped.getMessage());
            }
            else
                throw;
        }
    }

    /// <summary>
    /// Walks the child names of the version-history node, skips JCR_VERSION_LABELS, builds each
    /// child's path and returns the first existing child whose UUID equals baseVersion. Returns
    /// null when nothing matches or a mapped exception occurs; the exception is logged but no error
    /// message is set.
    /// </summary>
    private string getBaseVersionNode(string cmsSession, CQNode versionHistoryNode, string baseVersion)
    {
        try
        {
            string userId = MyHttpClient.GetUserID(cmsSession);
            Iterator iterator = versionHistoryNode.getChildren().iterator();
            while (iterator.hasNext())
            {
                string childName = (string)iterator.next();
                if (!String.instancehelper_equals(childName, CQConnectorInterface.JCR_VERSION_LABELS))
                {
                    CQNode versionNode = new CQNode(cmsSession, null, new StringBuilder().append(versionHistoryNode.getPath()).append("/").append(childName).toString(), userId);
                    if (versionNode.exists() && String.instancehelper_equals(versionNode.getUUID(), baseVersion))
                        return versionNode.getPath();
                }
            }
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(mapped);
            }
            else
                throw;
        }
        return null;
    }

    /// <summary>
    /// Uploads the local file to nodePath with the "checkin" operation and the given comment.
    /// Returns false when PutNodeContent reports failure or a mapped exception occurs. In the
    /// exception case the stack is logged against nodePath, but no error message is set here.
    /// </summary>
    private static bool checkinSingleNode(string cmsSession, CQNode cmsObjectNode, string nodePath, string localFilePath, string comment)
    {
        try
        {
            CQConnectorUtil.WriteStringToLog("  {checkinSingleNode} Upload Content", nodePath);
            if (!MyHttpClient.PutNodeContent(cmsSession, nodePath, localFilePath, comment, "checkin"))
            {
                CQConnectorUtil.WriteStringToLog("  {checkinSingleNode} Upload Content failed", nodePath, true);
                return false;
            }
            CQConnectorUtil.WriteStringToLog("  {checkinSingleNode} Upload Content", nodePath, true);
            return true;
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(mapped, nodePath);
            }
            else
                throw;
        }
        return false;
    }

    /// <summary>
    /// Parses the named JSON file and reads "total" as a Long, the type json-simple gives whole
    /// numbers. Returns false when total is 0 or less, when no hit qualifies, or when a mapped
    /// exception occurs, which includes a missing "total". Each hit must carry a "jcr:path" string,
    /// and checking it takes several server lookups.
    /// </summary>
    private bool checkSearchResultHasCheckedOutNodes(string cmsSession, string jsonName)
    {
        try
        {
            JSONParser jsonParser = new JSONParser();
            string jsonStr = readJsonFile(jsonName);
            JSONObject searchResult = (JSONObject)jsonParser.parse(jsonStr);
            long total = ((Long)searchResult.get("total")).longValue();
            if (total <= 0L)
                return false;
            string userId = MyHttpClient.GetUserID(cmsSession);
            JSONArray hits = (JSONArray)searchResult.get("hits");
            Iterator iterator = hits.iterator();
            while (iterator.hasNext())
            {
                JSONObject hit = (JSONObject)iterator.next();
                string path = (string)hit.get("jcr:path");
                CQNode cqNode = new CQNode(cmsSession, null, path, userId);
                // This check matches only hits that are not folders,
                // exist, and are checked out. The first such hit ends the scan.
                if (cqNode.exists() && !nodeIsFolder(cmsSession, cqNode) && cqNode.isCheckedOut())
                    return true;
            }
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(mapped);
            }
            else
                throw;
        }
        return false;
    }

    /// <summary>
    /// Adds one element named after the section under m_element in m_document on every call, even
    /// when doc has no such tag. For each element child that has both mimetypes and label, it adds
    /// an Entry with include="false" and maps the label to its mimetypes. A repeated label adds a
    /// second Entry but overwrites the map value. Returns true, or false after a mapped exception,
    /// leaving any partial output in place.
    /// </summary>
    private bool readSection(Document doc, string section, HashMap map)
    {
        try
        {
            org.w3c.dom.NodeList elementsByTagName = doc.getElementsByTagName(section);
            org.w3c.dom.Element sectionElement = CQConnectorInterface.m_document.createElement(section);
            CQConnectorInterface.m_element.appendChild(sectionElement);
            for (int index = 0; index < elementsByTagName.getLength(); ++index)
            {
                org.w3c.dom.Node node = elementsByTagName.item(index);
                for (org.w3c.dom.Node firstChild = node.getFirstChild(); firstChild != null; firstChild = firstChild.getNextSibling())
                {
                    // 1 is the DOM ELEMENT_NODE type, so text and comment children are skipped.
                    if (firstChild.getNodeType() == 1)
                    {
                        org.w3c.dom.Element childElement = (org.w3c.dom.Element)firstChild;
                        string mimeTypes = childElement.getAttribute("mimetypes");
                        string label = childElement.getAttribute("label");
                        if (!String.instancehelper_isEmpty(mimeTypes) && !String.instancehelper_isEmpty(label))
                        {
                            org.w3c.dom.Element entry = CQConnectorInterface.m_document.createElement("Entry");
                            entry.setAttribute("label", label);
                            entry.setAttribute("include", "false");
                            sectionElement.appendChild(entry);
                            map.put(label, mimeTypes);
                        }
                    }
                }
            }
            return true;
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(getStackTrace(mapped));
            }
            else
                throw;
        }
        return false;
    }

    /// <summary>
    /// Turns each labelled child of the section into property values under group_prefix, but only
    /// for labels already present in map. Empty or unknown labels add nothing. A mapped exception
    /// is logged, and any text already appended stays in queryString.
    /// </summary>
    private void readSection(Document doc, string section, HashMap map, StringBuilder queryString, int group_prefix)
    {
        try
        {
            org.w3c.dom.NodeList elementsByTagName = doc.getElementsByTagName(section);
            for (int index1 = 0; index1 < elementsByTagName.getLength(); ++index1)
            {
                org.w3c.dom.Node node = elementsByTagName.item(index1);
                for (org.w3c.dom.Node firstChild = node.getFirstChild(); firstChild != null; firstChild = firstChild.getNextSibling())
                {
                    if (firstChild.getNodeType() == 1)
                    {
                        org.w3c.dom.Element childElement = (org.w3c.dom.Element)firstChild;
                        string label = childElement.getAttribute("label");
                        if (!String.instancehelper_isEmpty(label) && map.containsKey(label))
                        {
                            string[] mimeTypes = String.instancehelper_split((string)map.get(label), ",");
                            for (int index2 = 0; index2 < mimeTypes.Length; ++index2)
                            {
                                string mimeType = mimeTypes[index2];
                                // Every property entry takes the next value of the shared m_propertyIndex
                                // counter, and readOtherSection draws from the same counter. The
                                // counter is never reset here, so indices keep rising across
                                // sections and calls. For example, with m_propertyIndex at 3 and mime
                                // types "a, b" under group 2, the output is
                                // "2_group.property.3_value=a&2_group.property.4_value=b&". Each
                                // value is trimmed, but an empty piece from a trailing comma is
                                // still appended as an empty value.
                                queryString.append(new StringBuilder().append(group_prefix).append("_group.property.").append(CQConnectorInterface.m_propertyIndex++).append("_value=").append(String.instancehelper_trim(mimeType)).append("&").toString());
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(getStackTrace(mapped));
            }
            else
                throw;
        }
    }

    /// <summary>
    /// Uses the mimetypes attribute on each matching element itself, not its children or the map.
    /// The values go into the same numbered property sequence, so mimetypes " x ,y" under group 3
    /// with the counter at 7 adds "3_group.property.7_value=x&amp;3_group.property.8_value=y&amp;".
    /// </summary>
    private void readOtherSection(Document doc, string section, HashMap map, StringBuilder queryString, int group_prefix)
    {
        try
        {
            org.w3c.dom.NodeList elementsByTagName = doc.getElementsByTagName(section);
            for (int index1 = 0; index1 < elementsByTagName.getLength(); ++index1)
            {
                org.w3c.dom.Node node = elementsByTagName.item(index1);
                if (node.getNodeType() == 1)
                {
                    // A missing attribute reads as "", and splitting "" yields one empty piece, so
                    // one empty value is still appended.
                    string[] mimeTypes = String.instancehelper_split(((org.w3c.dom.Element)node).getAttribute("mimetypes"), ",");
                    for (int index2 = 0; index2 < mimeTypes.Length; ++index2)
                    {
                        string mimeType = mimeTypes[index2];
                        queryString.append(new StringBuilder().append(group_prefix).append("_group.property.").append(CQConnectorInterface.m_propertyIndex++).append("_value=").append(String.instancehelper_trim(mimeType)).append("&").toString());
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(getStackTrace(mapped));
            }
            else
                throw;
        }
    }


    /// <summary>
    /// Appends "prefix=value&amp;" using the attribute of the first element with that tag. If no
    /// element has the tag, or the attribute is missing, it appends "prefix=&amp;". For example,
    /// prefix "path" with value "/content/dam" gives "path=/content/dam&amp;".
    /// </summary>
    private void readNodeAttribute(Document doc, string nodeName, string queryPrefix, string attribute, StringBuilder queryBuilder)
    {
        try
        {
            org.w3c.dom.NodeList elementsByTagName = doc.getElementsByTagName(nodeName);
            if (elementsByTagName.getLength() > 0)
            {
                // Only item(0) is read. Any later elements with the same tag are ignored.
                string value = ((org.w3c.dom.Element)elementsByTagName.item(0)).getAttribute(attribute);
                queryBuilder.append(new StringBuilder().append(queryPrefix).append("=").append(value).append("&").toString());
            }
            else
            {
                queryBuilder.append(new StringBuilder().append(queryPrefix).append("=&").toString());
            }
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(getStackTrace(mapped));
            }
            else
                throw;
        }
    }


    /// <summary>
    /// For each DateModified element, appends a lastModified date-range property with lower and
    /// upper bounds taken from its from and to attributes. Several DateModified elements all use
    /// the same index, so their keys repeat in the query. With index 4 and from "X", to "Y", the
    /// added text is
    /// "4_daterange.property=jcr:content/jcr:lastModified&amp;4_daterange.lowerBound=X&amp;4_daterange.upperBound=Y&amp;".
    /// </summary>
    private void readDateBetweenSection(Document doc, StringBuilder queryBuilder, int index)
    {
        try
        {
            org.w3c.dom.NodeList elementsByTagName = doc.getElementsByTagName("DateModified");
            for (int index1 = 0; index1 < elementsByTagName.getLength(); ++index1)
            {
                org.w3c.dom.Node node = elementsByTagName.item(index1);
                if (node.getNodeType() == 1)
                {
                    org.w3c.dom.Element element = (org.w3c.dom.Element)node;
                    string from = element.getAttribute("from");
                    string to = element.getAttribute("to");
                    queryBuilder.append(new StringBuilder().append(index).append("_daterange.property=jcr:content/jcr:lastModified&").toString());
                    queryBuilder.append(new StringBuilder().append(index).append("_daterange.lowerBound=").append(from).append("&").toString());
                    queryBuilder.append(new StringBuilder().append(index).append("_daterange.upperBound=").append(to).append("&").toString());
                }
            }
        }
        catch (System.Exception ex)
        {
            Exception mapped = global::IKVM.Runtime.ByteCodeHelper.MapException<Exception>(ex, global::IKVM.Runtime.ByteCodeHelper.MapFlags.None);
            if (mapped != null)
            {
                CQConnectorUtil.WriteStackToLog(getStackTrace(mapped));
            }
            else
                throw;
        }
    }
}
