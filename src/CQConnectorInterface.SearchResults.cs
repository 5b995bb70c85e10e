/*
 * Turns repository JSON into XML "node" elements carrying name, path, type, version and checkout
 * attributes. createSearchResult reads a saved query answer, builds one element per distinct
 * non-folder hit, and writes the document to a new file under TEMP, returning its path. parseJson
 * walks a node's JSON recursively with getArray: child objects become child elements, and scalar
 * keys set the attributes of the element being filled. The walk reads shared state:
 * m_RepositoryIsCQ (set by RepositoryIsCQ), m_SortChildren, m_ShowDamFilesOnly and the per-session
 * custom-package cache that CQIsCustomPackageInstalled fills.
 */
using System;
using System.Collections.Generic;


using java.util;
using java.io;
using java.nio.file;
using javax.xml.parsers;
using sun.io;
using javax.xml.transform.dom;

using org.json.simple;
using org.json.simple.parser;
using org.w3c.dom;
using javax.xml.transform;
using javax.xml.transform.stream;
using java.text;

public partial class CQConnectorInterface : java.lang.Object
    {
        /// <summary>
        /// Gives the written XML file's path, or null when the answer reports no hits or any step
        /// throws. A missing or non-numeric "total" also ends in the catch and gives null.
        /// </summary>
        private String createSearchResult(String cmsSession, String jsonName)
        {
            try
            {

               
                JSONParser parser = new JSONParser();
                String jsonStr = readJsonFile(jsonName);
                JSONObject jsonObj = (JSONObject)parser.parse(jsonStr);

                long total = ((java.lang.Long)jsonObj.get("total")).longValue();
               
                // A zero or negative total returns before any XML or TEMP file is made.
                if (total <= 0)
                {
                    return null;
                }



                java.io.File uniqueXMLFile = null;

                DocumentBuilderFactory documentFactory = DocumentBuilderFactory.newInstance();
                DocumentBuilder documentBuilder = documentFactory.newDocumentBuilder();
                Document doc = documentBuilder.newDocument();
                Element root = doc.createElement("root");
                doc.appendChild(root);


                String userId = MyHttpClient.GetUserID(cmsSession);

                JSONArray hits = (JSONArray)(jsonObj.get("hits"));
                // Holds every jcr:path already emitted, so a path appearing twice among the hits
                // yields one element.
                HashSet visited = new HashSet();
                for (Iterator iterator = hits.iterator(); iterator.hasNext(); )
                {
                    JSONObject hit = (JSONObject)iterator.next();
                    String jcrPath = (String)hit.get("jcr:path");


                    CQNode node = new CQNode(cmsSession, null, jcrPath, userId);

                    // Each hit costs server reads through CQNode; hits that no longer exist or
                    // that are folders are left out of the list.
                    if (node.exists())  
                    {

                        if (nodeIsFolder(cmsSession, node))
                        {
                            continue;
                        }
                        if (visited.add(jcrPath))
                        {
                     
                            Element nodeElement = null;
                            {
                                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Path", jcrPath);
                                String nodePath = node.getPath();
                                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Path", jcrPath, true);
                                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Name", jcrPath);
                                String nodeName = node.getName();
                                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Name", jcrPath, true);
                                nodeElement = doc.createElement("node");
                                nodeElement.setAttribute("name", nodeName);
                                nodeElement.setAttribute("serverpath", nodePath);

                                // Versionable nodes are marked "latest" because the element always
                                // describes the head node, never a past version.
                                if (node.isVersionable())
                                {
                                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Base Version", jcrPath);
                                    nodeElement.setAttribute("version", "latest");
                                    CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get Base Version", jcrPath, true);
                                }
                                else
                                {
                                    nodeElement.setAttribute("version", "");
                                }

                                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get jcr:created", jcrPath);
                                nodeElement.setAttribute("createdon", node.getCreated());
                                CQConnectorUtil.WriteStringToLog("  {createSearchResult} Get jcr:created", jcrPath, true);
                              
                                if (node.isCheckedOut())
                                {
                                    nodeElement.setAttribute("ischeckedout", "True");
                                }
                                else
                                {
                                    nodeElement.setAttribute("ischeckedout", "False");
                                }
                                // The file type is the text after the last dot. "report.pdf" gives
                                // "pdf"; a name with no dot gives index -1, so the whole name is
                                // used.
                                int index = nodeName.LastIndexOf(".");
                                String filetype = nodeName.Substring(index + 1);
                                nodeElement.setAttribute("filetype", filetype);

                                if (node.isCheckedOutByCurrentUser())
                                {
                                    nodeElement.setAttribute("isCheckedOutByCurrentUser", "True"); 
                                }
                                else
                                {
                                    nodeElement.setAttribute("isCheckedOutByCurrentUser", "False"); ;
                                }
                                // Set unconditionally, since every element was built from the live
                                // node.
                                nodeElement.setAttribute("isLatestVersion", "True");
                                root.appendChild(nodeElement);
                            }
                        }
                    }
                   
                }

                TransformerFactory transformerFactory = TransformerFactory.newInstance();
                Transformer transformer = transformerFactory.newTransformer();
                transformer.setOutputProperty(OutputKeys.ENCODING, "utf-8");
                transformer.setOutputProperty(OutputKeys.OMIT_XML_DECLARATION, "no");
                transformer.setOutputProperty(OutputKeys.INDENT, "yes");
                transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
                transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
                DOMSource source = new DOMSource(doc);

                // The document goes to a fresh name from generateUniqueXmlFileName in the TEMP
                // folder, so earlier results are not overwritten.
                uniqueXMLFile = new File(generateUniqueXmlFileName(Environment.GetEnvironmentVariable("TEMP")));
              
                StreamResult resultXml = new StreamResult(uniqueXMLFile);
                transformer.transform(source, resultXml);

                return uniqueXMLFile.ToString();

            }
            catch (System.Exception ex)
            {
                // Parse, cast, server and transform errors all land here; they are logged and the
                // caller receives null.
                CQConnectorUtil.WriteStackToLog(ex);
            }

            return null;

        }
       
        /// <summary>
        /// Fills root's attributes from jsonObject and adds child elements for its child objects.
        /// Gives false when root is null, or when only DAM files are shown and the node fails
        /// isDamFolder; otherwise true. Only DOMException is caught here.
        /// </summary>
        private bool parseJson(string cmsSession, JSONObject jsonObject, Element root, Document document, String parentNodePath, String userId, String nodeType, bool isFile, bool nested)
        {
            try
              { 
                CQConnectorUtil.WriteStringToLog("{parseJson} parentNodePath " + parentNodePath);

                Element propNode = null;
                string lockOwner = null;
                int checkedOut = 0;
                int isMyContent = 0;

                // Without an element to fill nothing can be recorded, so the caller treats this as
                // "do not attach".
                if (root == null)
                    return false;

                Set keys = jsonObject.keySet();
 
                foreach (Object key in keys)
                {

                    // Arrays are handed to getArray, which parses object entries into this same
                    // element and checks mixin values.
                    if (jsonObject.get(key) is JSONArray)
                    {
                        getArray(cmsSession, key.ToString(), jsonObject.get(key), root, document, parentNodePath, userId, nodeType, isFile);

                    }
                    else if (jsonObject.get(key) is JSONObject)
                    {

                        string objStr = key.ToString();
                        // The jcr:content child holds the file's data, not a listed child, so it
                        // gets no element of its own.
                        if (objStr.Equals(JCR_CONTENT))
                        {
                            continue;
                        }

                        String nodePath;
                        // Avoids a double slash: parent "/" and child "a" give "/a", while parent
                        // "/content" and child "a" give "/content/a".
                        if (parentNodePath.Equals("/"))
                            nodePath = parentNodePath + objStr;
                        else
                            nodePath = parentNodePath + "/" + objStr;

                        CQConnectorUtil.WriteStringToLog("{parseJson} nodePath " + nodePath);


                        propNode = document.createElement("node");

                        propNode.setAttribute("name", objStr);
                        propNode.setAttribute("serverpath", nodePath);
                        JSONObject json = (JSONObject)jsonObject.get(key);

                        // An empty object means the listing held no depth for this child, so its
                        // own properties are fetched with "<path>.0.json". On failure the child
                        // stays empty and the message goes to the task messages.
                        if (json.isEmpty())
                        {
                            try
                            {

                                string str = MyHttpClient.GetMetaDataInfoAsString(cmsSession, nodePath + ".0.json");
                                CQConnectorUtil.WriteStringToLog("parse json GetMetaDataInfoAsString result " + str);
                                JSONParser pagePropParser = new JSONParser();
                                if (str != null && str.Length != 0)
                                {
                                    Object propObj = pagePropParser.parse(str);
                                    json = (JSONObject)propObj;
                                }
                            }
                            catch (System.Exception e2)
                            {
                                CQConnectorUtil.WriteStackToLog(e2);
                                SetErrorMessage("(" + e2.Message + ")");
                            }
                        }

                        // The child inherits the nodeType and isFile values current when its key
                        // is reached; its own jcr:primaryType, if present, replaces the type.
                        if (parseJson(cmsSession, json, propNode, document, nodePath, userId, nodeType, isFile, true))
                        {

                            // Only a call with nested false attaches its children to root; in a
                            // nested call the child element is built but appended nowhere.
                            if (nested == false)
                            {
                                Element nodeToInsertBefore = findNodeToInsertBefore(root, objStr);
                                if (nodeToInsertBefore == null)
                                {
                                    root.appendChild(propNode);
                                }
                                else
                                {
                                    root.insertBefore(propNode, nodeToInsertBefore);
                                }
                            }
                        }
                        continue;
                    }

                    // These keys are read in the key set's iteration order. Because each branch
                    // only assigns, a later key cannot undo an earlier one.
                    if (key.ToString().Equals("jcr:primaryType"))
                    {

                        nodeType = jsonObject.get(key).ToString();


                    }
                    else if (key.ToString().Equals("jcr:isCheckedOut"))
                    {

                        String isOut = jsonObject.get(key).ToString();

                        if (isOut.Equals("true"))
                        {
                            checkedOut = 1;
                        }
                    }
                    else if (key.ToString().Equals("jcr:lockOwner"))
                    {

                        lockOwner = jsonObject.get(key).ToString();

                    }

                }
                String[] values;
                String fileUser = CQConnectorUtil.EMPTYSTRING;
                String strCheckedOut = CQConnectorUtil.EMPTYSTRING;
                // With the custom package installed, the server's owner-and-status answer
                // overrides what the JSON said about checkout.
                if (CQIsCustomPackageInstalled(cmsSession))
                {
                    String ownerStatus = MyHttpClient.GetOwnerAndFileStatus(cmsSession, parentNodePath);

                    CQConnectorUtil.WriteStringToLog("{parseJson} ownerStatus " + ownerStatus);

                    values = java.lang.String.instancehelper_split(ownerStatus, CQConnectorUtil.OWNERSTATUSSEPARATOR);

                    // The answer counts only when it splits into exactly two parts, neither equal
                    // to NULLSTRING and the owner not empty. Otherwise the JSON values stand.
                    if ((values != null) && (values.Length == 2) && (!values[0].Equals(CQConnectorUtil.NULLSTRING))
                        && (!values[1].Equals(CQConnectorUtil.NULLSTRING)) &&
                        (!values[0].Equals(CQConnectorUtil.EMPTYSTRING) && (values[0] != null)
                        && (values[1] != null)))
                    {
                        fileUser = values[0];
                        strCheckedOut = values[1];

                        // A locked status marks the node checked out and makes the reported user
                        // the lock owner for the checks below.
                        if (strCheckedOut.Equals(CQConnectorUtil.FILELOCKEDSTRING))
                        {
                            CQConnectorUtil.WriteStringToLog("{parseJson} ownerStatus file is checked out and owner is " + fileUser);
                            checkedOut = 1;
                            lockOwner = fileUser;
                        }
                        CQConnectorUtil.WriteStringToLog("{parseJson} inside loop ownerStatus fileUser" + fileUser + " strCheckedOut " + strCheckedOut + " values[0] " + values[0] + " values[1] " + values[1]);
                    }

                    CQConnectorUtil.WriteStringToLog("{parseJson} outside loop ownerStatus fileUser" + fileUser + " strCheckedOut " + strCheckedOut + " values[0] " + values[0] + " values[1] " + (values.Length > 1 ? values[1] : null));

                }

                // For DAM assets, checkout is decided by the lock owner alone: any owner means
                // checked out, and no owner resets the jcr:isCheckedOut value to zero.
                if (IsNodeDamAsset(nodeType))
                {

                    if (lockOwner != null)
                    {
                        if (lockOwner.Equals(userId))
                        {
                            isMyContent = 1;
                        }
                        checkedOut = 1;
                    }
                    else
                    {
                        checkedOut = 0;
                    }
                }
                else
                {
                    // For other nodes, checkedOut comes from jcr:isCheckedOut or the package
                    // status. The node counts as the user's only if the lock owner also matches
                    // userId.
                    if (checkedOut == 1)
                    {
                        if (lockOwner != null && lockOwner.Equals(userId))
                        {
                            isMyContent = 1;
                        }
                    }
                }

                // A file type sets isFile, but a false result never clears an isFile passed in by
                // the caller.
                if (IsValidFileNodeType(nodeType))
                {
                    isFile = true;
                }

                if (checkedOut != 0)
                {
                    root.setAttribute("ischeckedout", "True");
                }
                else
                {
                    root.setAttribute("ischeckedout", "False");
                }

                if (isFile == false)
                {
                    root.setAttribute("iscontainer", "True");
                }
                else
                {
                    root.setAttribute("iscontainer", "False");
                }

                // The type attribute is "File" for files and "Folder" for the four folder node
                // types. Anything else, including a null type, is "General".
                if (isFile)
                    root.setAttribute("type", "File");
                else
                    if ((nodeType != null) && (nodeType.Equals("rep:AuthorizableFolder") || nodeType.Equals(NT_FOLDER)
                            || nodeType.Equals(SLING_FOLDER) || nodeType.Equals(SLING_ORDERED_FOLDER))) {
                        root.setAttribute("type", "Folder");
                    } else
                        root.setAttribute("type", "General");

                // The extension comes from this node's own path. For example, "/content/dam/a.pdf"
                // gives "pdf".
                if (isFile)
                {
                    int index = parentNodePath.LastIndexOf(".");
                    String filetype = parentNodePath.Substring(index + 1);
                    root.setAttribute("filetype", filetype);
                }
                else
                {
                    root.setAttribute("filetype", "General");
                }

                if (isMyContent != 0)
                {
                    root.setAttribute("isCheckedOutByCurrentUser", "True");
                }
                else
                {
                    root.setAttribute("isCheckedOutByCurrentUser", "False");
                }

                CQConnectorUtil.WriteStringToLog("{parseJson} isFile " + (isFile ? "true" : "false") + " isCheckedOutByCurrentUser  " + (isMyContent != 0 ? "true" : "false"));


                // Only a file checked out by this user can offer the download-dependents menu, and
                // only when its FM dependents list is non-empty; checking that costs one more
                // CQNode read.
                if (isFile && (checkedOut != 0) && (isMyContent != 0))
                {
                    CQNode node = new CQNode(cmsSession, null, parentNodePath, userId);

                    if ((node.getFmDependents() != null) && (node.getFmDependents().size() > 0))
                    {
                        root.setAttribute("showDownloadDepMenu", "True");
                    }
                    else
                    {
                        root.setAttribute("showDownloadDepMenu", "False");
                    }

                }
                else
                {
                    root.setAttribute("showDownloadDepMenu", "False");
                }

                // The attributes are already set at this point, but returning false keeps the
                // caller from attaching this element.
                if (showDamFileOnly())
                {
                    if (!isDamFolder(parentNodePath, nodeType, isFile))
                    {
                        return false;
                    }
                }
              
            }
            catch (DOMException ex)
            {
                CQConnectorUtil.WriteStringToLog(ex.Message);
            }
            return true;
        }
    
        /// <summary>
        /// Walks one array property. Object entries are parsed into element with nested false, so
        /// their child objects attach under element. Plain values matter only for the
        /// jcr:mixinTypes check. Errors are logged, not thrown.
        /// </summary>
        private void getArray(String cmsSession, String propName, Object value, Element element, Document document, String parentNodePath, String userId, String nodeType, bool isFile)
        {
            try
            {

                JSONArray arr = (JSONArray)value;

                for (int i = 0; i < arr.size(); i++)
                {
                    if (arr.get(i) is JSONObject)
                    {
                        parseJson(cmsSession, (JSONObject)arr.get(i), element, document, parentNodePath, userId, nodeType, isFile, false);
                    }
                    else
                    {
                        // The mix:versionable mixin is what marks the element's version as
                        // "Latest".
                        if ((propName.Equals("jcr:mixinTypes")) && (arr.get(i).ToString().Equals(MIX_VERSIONABLE)))
                        {

                            element.setAttribute("version", "Latest");
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
            }

        }

        /// <summary>
        /// Returns the element before which a child named name keeps the list in case-insensitive
        /// order, or null to append.
        /// </summary>
        private Element findNodeToInsertBefore(Element root, String name)
        {

            try
            {

                // With sorting off, every child is appended in the order the keys are walked.
                if (!m_SortChildren)
                {
                    return null;
                }


                // getElementsByTagName scans all descendant "node" elements in document order, not
                // only direct children.
                NodeList children = root.getElementsByTagName("node");
                for (int i = 0; i < children.getLength(); i++)
                {
                    Element child = (Element)children.item(i);
                    String childName = child.getAttributes().getNamedItem("name").getNodeValue();
                    // The first name that sorts after the new one is the insertion point. With
                    // existing "b" and "d", a new "C" goes before "d". A child without a name
                    // attribute throws; the error is logged and null means append.
                    if (String.Compare(childName, name, StringComparison.OrdinalIgnoreCase) > 0)
                        return child;
                }


            }
            catch (System.Exception e)
            {
                CQConnectorUtil.WriteStackToLog(e);
            }

            return null;


        }

        /// <summary>
        /// Answers once per session from the server, then serves later calls for that session from
        /// the shared map without another request.
        /// </summary>
        public static bool CQIsCustomPackageInstalled(String cmsSession)
        {
            HashMap sessionCustomPackageInstalledMap = CQConnectorUtil.m_sessionCustomPackageInstalledMap;
            if (sessionCustomPackageInstalledMap.containsKey(cmsSession))
            {
                return ((java.lang.Boolean)sessionCustomPackageInstalledMap.get(cmsSession)).booleanValue();

            }
            bool isCustomPackageInstalled = MyHttpClient.IsCustomPackageInstalled(cmsSession);
            sessionCustomPackageInstalledMap.put(cmsSession, java.lang.Boolean.valueOf(isCustomPackageInstalled));

            return isCustomPackageInstalled;

        }

        public static bool IsNodeDamAsset(String nodeType)
        {

            try
            {
                // False both for other types and while m_RepositoryIsCQ is unset, so the DAM lock
                // rules in parseJson apply only after RepositoryIsCQ has found a DAM root.
                if ((m_RepositoryIsCQ == true) && (nodeType != null) && (nodeType.Equals(DAM_ASSET) == true))
                {
                    return true;
                }

            }
            catch (System.Exception e)
            {

                CQConnectorUtil.WriteStackToLog(getStackTrace(e));

            }

            return false;

        }

        private bool IsValidFileNodeType(String nodeType)
        {

            try
            {
                // In a CQ repository both nt:file-style and DAM-asset types count as files;
                // elsewhere only NT_FILE does.
                if ((m_RepositoryIsCQ == true) && (nodeType != null))
                {
                    if ((nodeType.Equals(NT_FILE) == true) || (nodeType.Equals(DAM_ASSET) == true))
                    {
                        return true;
                    }

                }
                else if ((nodeType != null) && (nodeType.Equals(NT_FILE) == true))
                {

                    return true;
                }
            }
            catch (System.Exception e)
            {

                CQConnectorUtil.WriteStackToLog(getStackTrace(e));

            }
            return false;
        }

        /// <summary>
        /// Reads the flag that makes parseJson reject nodes failing isDamFolder.
        /// </summary>
        private bool showDamFileOnly()
        {
            return m_ShowDamFilesOnly;
        }

    }
