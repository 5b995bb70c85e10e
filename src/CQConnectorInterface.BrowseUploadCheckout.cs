/*
 * Browses, creates folders in, uploads to, opens read-only from and checks out nodes of a content
 * repository, reaching it through MyHttpClient with a session string. Most public operations first
 * reset per-operation state with ClearOperationState. They report failure by returning null or
 * false, usually after recording a message with SetErrorMessage, rather than by throwing.
 * Transfers are bracketed by initExecutor and exitExecutor. Upload results come back through the
 * shared fields m_uploadMainNodePath and m_propertyMap, and downloads target the directory held in
 * m_currentDir. Browsing turns a node's JSON listing into an XML file under TEMP and hands back
 * that file's path.
 */
using System;
using java.io;
using java.util;
using javax.xml.parsers;
using javax.xml.transform;
using javax.xml.transform.dom;
using javax.xml.transform.stream;
using org.json.simple;
using org.json.simple.parser;
using org.w3c.dom;

    public partial class CQConnectorInterface : java.lang.Object
    {
        /// <summary>
        /// Fetches the children listing of parentNodePath as JSON and has parseJson build a DOM
        /// under a single "root" element. It writes that DOM as indented UTF-8 XML to a uniquely
        /// named file in the TEMP directory and returns the file's path. The file is not deleted
        /// here, so whoever receives the path owns it. A null server response or any exception
        /// gives null, with an error message that wraps the cause in parentheses.
        /// </summary>
        public virtual String GetChildrenNode(String cmsSession, String parentNodePath)
        {
            CQConnectorUtil.WriteStringToLog("{GetChildrenNode} cmsSession " + cmsSession + " parentNodePath  " + parentNodePath);
            ClearOperationState();
            try
            {
                // The request path is parentNodePath with ".1.json" appended, for example
                // "/content/a" becomes "/content/a.1.json".
                String result = MyHttpClient.GetMetaDataInfoAsString(cmsSession, parentNodePath + ".1.json");
                File xmlFile = null;
                CQConnectorUtil.WriteStringToLog("GetChildrenNode GetMetaDataInfoAsString result " + result);
                DocumentBuilderFactory docFactory = DocumentBuilderFactory.newInstance();
                DocumentBuilder docBuilder = docFactory.newDocumentBuilder();
                Document doc = docBuilder.newDocument();
                Element rootElement = doc.createElement("root");
                doc.appendChild(rootElement);
                // With strict error checking off, the DOM implementation may skip some of its
                // checks while parseJson adds nodes to this document.
                doc.setStrictErrorChecking(false);
                String userID = MyHttpClient.GetUserID(cmsSession);
                JSONParser parser = new JSONParser();
                // A null response skips parsing and leads to the else branch. A response that
                // parses to something other than a JSON object fails the cast below and lands in
                // the catch block.
                Object parsed = result == null ? null : parser.parse(result);
                if (parsed != null)
                {
                    JSONObject jsonObject = (JSONObject) parsed;
                    // parseJson fills rootElement from the JSON, given the parent path and the
                    // user ID fetched above.
                    parseJson(cmsSession, jsonObject, rootElement, doc, parentNodePath, userID, null, false, false);
                    TransformerFactory transformerFactory = TransformerFactory.newInstance();
                    Transformer transformer = transformerFactory.newTransformer();
                    transformer.setOutputProperty("encoding", "utf-8");
                    transformer.setOutputProperty("omit-xml-declaration", "no");
                    transformer.setOutputProperty("standalone", "no");
                    transformer.setOutputProperty("indent", "yes");
                    // The indent width is given under two namespaced keys, one for each processor
                    // family, so a width of 2 applies whichever one serves the factory.
                    transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
                    transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
                    DOMSource source = new DOMSource(doc);
                    xmlFile = new File(generateUniqueXmlFileName(java.lang.System.getenv("TEMP")));
                    StreamResult streamResult = new StreamResult(xmlFile);
                    transformer.transform(source, streamResult);
                    CQConnectorUtil.WriteStringToLog("GetChildrenNode xmlFile " + xmlFile.ToString());
                    // The caller receives the path of the written XML file, not the XML text
                    // itself.
                    return xmlFile.ToString();
                }
                else
                {
                    CQConnectorUtil.WriteStringToLog("GetChildrenNode GetMetaDataInfoAsString result empty and object null");
                    SetErrorMessage("(" + parentNodePath + " could not be read from the server)");
                }
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex);
                SetErrorMessage("(" + java.lang.Throwable.instancehelper_getMessage(ex) + ")");
            }
            // Reached after the null-response branch or after a caught exception.
            return null;
        }

        /// <summary>
        /// Logs the session out over HTTP, then lets CQConnectorUtil.cleanUp release what it holds
        /// for that session. If the logout throws, cleanUp is skipped and the exception message
        /// becomes the error message.
        /// </summary>
        public virtual void CRXSessionLogout(String cmsSession)
        {
            CQConnectorUtil.WriteStringToLog("CRXSessionLogout cmsSession " + cmsSession);
            ClearOperationState();
            try
            {
                MyHttpClient.LogoutHttpClient(cmsSession);
                CQConnectorUtil.cleanUp(cmsSession);
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex, "!!! COULD NOT LOGOUT GRACEFULLY !!!");
                SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
            }
        }

        /// <summary>
        /// Returns the repository path of folderName under nodePath, creating the folder through
        /// addFolderName when it is missing. The result is null when the name fails validation,
        /// when the parent node does not exist, when the folder already exists and
        /// alreadyExistAsError is true, or when creation yields no path.
        /// </summary>
        public virtual String CRXAddFolder(String cmsSession, String nodePath, String folderName, bool alreadyExistAsError)
        {
            CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: Add Folder");
            ClearOperationState();
            try
            {
                // The second argument selects the validation mode used for folder names. A
                // rejected name records its error through nodeInternalError instead of
                // SetErrorMessage.
                if (!checkIfNodeNameIsValid(folderName, false))
                {
                    CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: Name invallid");
                    nodeInternalError();
                    return null;
                }
                String userID = MyHttpClient.GetUserID(cmsSession);
                CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: userid " + userID);
                CQNode rootNode = new CQNode(cmsSession, null, nodePath, userID);
                CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: cqroot " + rootNode.getPath());
                if (rootNode.exists())
                {
                    // Percent and plus signs are escaped before decoding so they come back as
                    // literal characters. For example, "a+b%c" becomes "a%2bb%25c" and decodes
                    // back to "a+b%c". Without this step, the decoder would turn "+" into a space
                    // and fail on a lone "%".
                    folderName = java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_replaceAll(folderName, "%", "%25"), "\\+", "%2b");
                    folderName = java.net.URLDecoder.decode(folderName, "UTF-8");
                    CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: foldername " + folderName);
                    CQNode folderNode = new CQNode(cmsSession, null, nodePath + "/" + folderName, userID);
                    CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: folderNode " + folderNode.getPath());
                    // An existing folder counts as success and its path is returned, unless the
                    // caller asked for duplicates to be treated as errors.
                    if (folderNode.exists())
                    {
                        if (alreadyExistAsError)
                        {
                            CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: folder already exists");
                            SetErrorMessage("Folder already exists");
                            return null;
                        }
                        CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: return value" + folderNode.getPath());
                        return folderNode.getPath();
                    }
                    // Creation runs against the parent node object. A null result falls through to
                    // the final return null without an error message of its own.
                    String folderNodePath = addFolderName(cmsSession, rootNode, folderName, alreadyExistAsError);
                    CQConnectorUtil.WriteStringToLog("{CRXAddFolder}: folderNodePath" + folderNodePath);
                    if (folderNodePath != null)
                    {
                        return folderNodePath;
                    }
                }
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex, nodePath);
                SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
            }
            // Also reached when the parent node does not exist, in which case no error message is
            // set.
            return null;
        }

        /// <summary>
        /// Reads the list of files to upload from the XML file xmlFileName and uploads them under
        /// nodePath inside one executor session. It then applies the collected properties to
        /// nodePath and returns m_uploadMainNodePath. This method only reads that field and never
        /// assigns it. A missing target node or a null field yields null.
        /// </summary>
        public virtual String CRXUploadFile(String cmsSession, String nodePath, String xmlFileName)
        {
            CQConnectorUtil.WriteStringToLog("CRXUploadFile cmsSession " + cmsSession + " nodePath " + nodePath + " xmlFileName " + xmlFileName);
            ClearOperationState(false);
            try
            {
                CQConnectorUtil.WriteStringToLog("{Pre Upload}", nodePath);
                CQNode cqrootNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
                if (cqrootNode.exists())
                {
                    ArrayList nodeList = CQXmlParser.parseXML(xmlFileName);
                    CQConnectorUtil.WriteStringToLog("{Upload} list of files " + CQConnectorUtil.ArrayListToStringNode(nodeList));
                    CQConnectorUtil.WriteStringToLog("{Upload} files list");
                    // This loop only logs the entries; it changes nothing that the upload uses.
                    if (nodeList != null && nodeList.size() > 0)
                    {
                        foreach (CQFileNode cqFile in nodeList)
                        {
                            CQConnectorUtil.WriteStringToLog("{Upload} files list" + cqFile.getFile() + "\n");
                        }
                    }
                    CQConnectorUtil.WriteStringToLog("{Upload}", nodePath);
                    CQConnectorUtil.WriteStringToLog("{Upload} init executor");
                    initExecutor();
                    CQConnectorUtil.WriteStringToLog("{Upload} upload all nodes");
                    // The last argument is null here, whereas the folder upload passes the first
                    // file of each group.
                    uploadAllNodes(cmsSession, cqrootNode, nodeList, null);
                    CQConnectorUtil.WriteStringToLog("{Upload} upload all nodes endd");
                    // The executor is shut down before properties are updated, so the property
                    // update follows the uploads. An exception from uploadAllNodes jumps straight
                    // to the catch block, so exitExecutor and the property update do not run.
                    exitExecutor();
                    CQConnectorUtil.WriteStringToLog("{Upload} exist executor");
                    CQConnectorUtil.WriteStringToLog("{Upload}", nodePath,true);
                    CQConnectorUtil.WriteStringToLog("{Upload}: Update Properties");
                    // m_propertyMap holds the properties gathered for this operation, and they are
                    // written onto the upload target nodePath.
                    updateProperties(cmsSession, nodePath, m_propertyMap);
                    CQConnectorUtil.WriteStringToLog("{Upload} printing property map");
                    printStringPropertyMap(m_propertyMap);
                    if (m_uploadMainNodePath != null)
                    {
                        CQConnectorUtil.WriteStringToLog("{Upload} return value " + m_uploadMainNodePath);
                        return m_uploadMainNodePath;
                    }
                }
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex, nodePath);
                SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
                return null;
            }
            return null;
        }

        /// <summary>
        /// Uploads several groups of files, one group per target node path read from the folder
        /// XML, all within a single executor session. Groups whose target node does not exist are
        /// skipped silently. Properties are then applied to the first group's path, and the result
        /// is m_uploadMainNodePath, or null.
        /// </summary>
        public virtual String CRXUploadFolder(String cmsSession, String xmlFileName)
        {
            CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} clear state");
            CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} xml filename " + xmlFileName);
            ClearOperationState(false);
            String uploadMainNodePath = "";
            try
            {
                // Each entry of the list maps a node path to an ArrayList of CQFileNode. Entries
                // are processed in list order.
                List depList = CQXmlParser.parseFolderXML(xmlFileName);
                CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} dependency list");
                printStringOfFolderDependency(depList);
                CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} init executor");
                initExecutor();
                foreach (Map.Entry mapEntry in depList)
                {
                    String nodePath = (String)mapEntry.getKey();
                    CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} current node path " + nodePath);
                    // Only the first path seen is kept. For example, entries "/a" then "/a/b"
                    // leave uploadMainNodePath as "/a".
                    if (java.lang.String.instancehelper_isEmpty(uploadMainNodePath))
                    {
                        uploadMainNodePath = nodePath;
                    }
                    ArrayList nodeList = (ArrayList)mapEntry.getValue();
                    CQConnectorUtil.WriteStringToLog("{Upload}", nodePath);
                    CQConnectorUtil.WriteStringToLog("{Upload} list of files", CQConnectorUtil.ArrayListToStringNode(nodeList));
                    CQNode cqrootNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
                    CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} rootNode " + cqrootNode.getPath());
                    if (cqrootNode.exists())
                    {
                        // get(0) requires every group to hold at least one file. An empty group
                        // throws, and that exception lands in the catch block, which returns null.
                        CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} start uploading all files" + ((CQFileNode)nodeList.get(0)).getFile());
                        uploadAllNodes(cmsSession, cqrootNode, nodeList, ((CQFileNode)nodeList.get(0)).getFile());
                        CQConnectorUtil.WriteStringToLog("{Upload}", nodePath, true);
                    }
                }
                CQConnectorUtil.WriteStringToLog("{CRXUploadFolder} exit executor");
                exitExecutor();
                CQConnectorUtil.WriteStringToLog("{CRXUploadFolder}: Update Properties");
                // If the list was empty, uploadMainNodePath is still the empty string at this
                // point, and that is what goes to updateProperties.
                updateProperties(cmsSession, uploadMainNodePath, m_propertyMap);
                printStringPropertyMap(m_propertyMap);
                if (m_uploadMainNodePath != null)
                {
                    return m_uploadMainNodePath;
                }
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex, uploadMainNodePath);
                SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
                return null;
            }
            return null;
        }

        /// <summary>
        /// Answers whether the node at nodePath has a non-empty FM dependents collection. It
        /// neither clears operation state nor sets an error message. Any exception is logged and
        /// reported as false.
        /// </summary>
        public virtual bool CRXNodeContainsFMDependents(String cmsSession, String nodePath)
        {
            try
            {
                CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get content node", nodePath);
                CQNode rootNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
                CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get content node", nodePath, true);
                CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get FM_DEPENDENTS property", nodePath);
                // A null collection and an empty collection both count as having no dependents.
                bool result = rootNode.getFmDependents() != null && rootNode.getFmDependents().size() > 0;
                CQConnectorUtil.WriteStringToLog("{NodeContainsFMDependents} Get FM_DEPENDENTS property", nodePath, true);
                return result;
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex, nodePath);
            }
            return false;
        }

        /// <summary>
        /// Downloads the node at nodePath and its dependents into either the view-only or the
        /// working application directory. It returns the local path only if that file exists on
        /// disk. A missing node returns null without an error message.
        /// </summary>
        public virtual String CRXNodeOpenReadOnly(String cmsSession, String nodePath, bool viewOnlyDir)
        {
            CQConnectorUtil.WriteStringToLog("{CRXNodeOpenReadOnly} nodePath " + nodePath + " viewOnlyDir" + viewOnlyDir);
            ClearOperationState();
            // The target directory is stored in the shared m_currentDir before the try block and
            // stays set after this call returns.
            m_currentDir = viewOnlyDir ? CQConnectorUtil.getViewOnlyApplicationDir(cmsSession) :
                CQConnectorUtil.getWorkingApplicationDir(cmsSession);
            String localFilePath = null;
            try
            {
                // Backslashes are normalised to forward slashes, so "a\b" becomes "a/b". A null
                // nodePath throws here and is caught below.
                nodePath = nodePath.Replace('\\', '/');
                String userID = MyHttpClient.GetUserID(cmsSession);
                CQNode rootNode = new CQNode(cmsSession, null, nodePath, userID);
                if (rootNode.exists())
                {
                    CQConnectorUtil.WriteStringToLog("{OpenReadOnly} Download file(s)", nodePath);
                    initExecutor();
                    localFilePath = downloadNodeAndDependents(cmsSession, rootNode, nodePath, viewOnlyDir);
                    // The cyclic-dependency map is cleared after the download, while the executor
                    // is still running. Checkout instead clears it before starting.
                    ClearCyclicDependancyMap();
                    exitExecutor();
                    CQConnectorUtil.WriteStringToLog("{OpenReadOnly} Download file(s)", nodePath,true);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex,nodePath);
                SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
            }
            // The path is only returned if the file really landed on disk, so a failed or
            // partial download yields null even without an exception.
            if (localFilePath != null && new File(localFilePath).exists())
            {
                return localFilePath;
            }
            return null;
        }

        /// <summary>
        /// Empties m_nodePathSet. None of the other methods shown here clears that set.
        /// </summary>
        public virtual void ClearProcessedCacheForConnector()
        {
            m_nodePathSet.clear();
        }

        /// <summary>
        /// Checks out the node at nodePath, optionally with its dependents and optionally
        /// downloading its content, into the working application directory. It writes lock-token
        /// information unless the lock-token cache is to be ignored for this node. It returns the
        /// path from checkoutFiles, or null if the node is missing or the executor recorded
        /// nodePath itself as missing.
        /// </summary>
        public virtual String CRXNodeCheckout(String cmsSession, String nodePath, bool checkoutWithDependents, bool downloadcontent)
        {
            CQConnectorUtil.WriteStringToLog("{NodeCheckout} clearing operation state");
            CQConnectorUtil.WriteStringToLog("{NodeCheckout} clearing operation state");
            // The state-clearing flag is the inverse of downloadcontent, so a checkout without
            // content download calls ClearOperationState(true).
            ClearOperationState(!downloadcontent);
            ClearCyclicDependancyMap();
            m_currentDir = CQConnectorUtil.getWorkingApplicationDir(cmsSession);
            CQConnectorUtil.WriteStringToLog("{NodeCheckout} appdir " + m_currentDir);
            String path = null;
            try
            {
                String userID = MyHttpClient.GetUserID(cmsSession);
                CQConnectorUtil.WriteStringToLog("{NodeCheckout} userid " + userID);
                // This decision is made once, before the checkout, and is used twice: it goes into
                // checkoutFiles and it decides whether WriteTokenInfo runs afterwards.
                bool ignoreCacheLockTokens = CQShouldIgnoreLockTokens(cmsSession, nodePath);
                CQNode rootNode = new CQNode(cmsSession, null, nodePath, userID);
                CQConnectorUtil.WriteStringToLog("{NodeCheckout} rootnode " + rootNode.getName() + " " + rootNode.getPath());
                if (rootNode.exists())
                {
                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} rootnode exists");
                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath);
                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} starting executor");
                    initExecutor();
                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} calling checkout files");
                    path = checkoutFiles(cmsSession, rootNode, nodePath, false, userID, checkoutWithDependents, ignoreCacheLockTokens, downloadcontent);
                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} finidhed checkout files");
                    exitExecutor();
                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} exit executror");
                    CQConnectorUtil.WriteStringToLog("{NodeCheckout} Download file(s)", nodePath, true);
                    if (!ignoreCacheLockTokens)
                    {
                        CQConnectorUtil.WriteStringToLog("{NodeCheckout} writing token info");
                        WriteTokenInfo(cmsSession, userID);
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex, nodePath);
                SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
            }
            // This check runs even after an exception was caught above, and a hit overrides
            // whatever path was obtained.
            if (m_executor.GetMissingFileList().Contains(nodePath))
            {
                CQConnectorUtil.AlwaysWriteStringToLog("{NodeCheckout} contains missing files");
                return null;
            }
            CQConnectorUtil.WriteStringToLog("{NodeCheckout} return value"+ path);
            try
            {
                CQConnectorUtil.WriteStringToLog("{NodeCheckout} Getting lock node status" + nodePath);
                // The owner and status reply is only logged; it does not change the returned path.
                // A failure here sets the error message, but the path is still returned.
                String result = MyHttpClient.GetOwnerAndFileStatus(cmsSession, nodePath);
                CQConnectorUtil.WriteStringToLog("{NodeCheckout} Getting lock node status " + result);
            }
            catch (Exception ex)
            {
                CQConnectorUtil.WriteStackToLog(ex,nodePath);
                SetErrorMessage(java.lang.Throwable.instancehelper_getMessage(ex));
            }
            // Can be null when checkoutFiles returned null or when an exception interrupted the
            // checkout.
            return path;
        }
    }
