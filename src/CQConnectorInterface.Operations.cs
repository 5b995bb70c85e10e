using System;

/// <summary>
/// The one-argument forms of the state and error helpers, and the operations that the public
/// methods and the tasks hand their work to.
/// </summary>
public partial class CQConnectorInterface : java.lang.Object
{
    private void ClearOperationState()
    {
        ClearOperationState(true);
    }

    public static void SetErrorMessage(string errMsg)
    {
        m_executor.AddTaskMessage(errMsg);
    }

    public static void AddToMissingFile(string file)
    {
        m_executor.AddToMissingFileList(file + "\n");
    }

    /// <summary>
    /// A path not yet handled in this operation is recorded and gives false; a repeat gives true.
    /// </summary>
    private bool fileAlreadyProcessed(string path)
    {
        return !m_nodePathSet.add(path);
    }

    /// <summary>
    /// Runs the QueryBuilder query and returns the local JSON file holding its answer, or an empty
    /// string when the query failed.
    /// </summary>
    private string executeQuery(string cmsSession, java.lang.StringBuilder query)
    {
        CQConnectorUtil.WriteStringToLog("{executeQuery} " + query.toString());
        string jsonFile = MyHttpClient.GetMetaDataInfo(cmsSession, "/bin/querybuilder.json?" + query.toString(), "queryResult.json");
        return jsonFile == null ? "" : jsonFile;
    }

    /// <summary>
    /// Builds the advanced-search query from the query file. A file whose root holds no element
    /// asks for nothing and gives an empty query.
    /// </summary>
    private java.lang.StringBuilder buildQuery(string queryFile)
    {
        java.lang.StringBuilder queryString = new java.lang.StringBuilder();
        try
        {
            org.w3c.dom.Document doc = javax.xml.parsers.DocumentBuilderFactory.newInstance().newDocumentBuilder().parse(new java.io.File(queryFile));
            org.w3c.dom.NodeList children = doc.getDocumentElement().getChildNodes();
            bool asksSomething = false;
            for (int index = 0; index < children.getLength(); index++)
            {
                asksSomething |= children.item(index).getNodeType() == 1;
            }
            if (!asksSomething)
            {
                return queryString;
            }
            queryString.append("p.hitwriter=full&orderby=path&p.limit=-1&p.offset=0&");
            readNodeAttribute(doc, "Path", "path", "value", queryString);
            readNodeAttribute(doc, "Text", "fulltext", "value", queryString);
            readNodeAttribute(doc, "Name", "nodename", "value", queryString);
            readDateBetweenSection(doc, queryString, 1);
            readSearchTypeAndTagSection(doc, queryString, 2);
        }
        catch (System.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e, queryFile);
            SetErrorMessage(e.Message);
            return null;
        }
        return queryString;
    }

    /// <summary>
    /// Reads the file-type and tag sections of the preference file into the search maps and writes
    /// the preference document to appDataPrefFile. A file that cannot be read throws to the caller.
    /// </summary>
    private bool readPreference(string prefFileName, string appDataPrefFile)
    {
        javax.xml.parsers.DocumentBuilder docBuilder = javax.xml.parsers.DocumentBuilderFactory.newInstance().newDocumentBuilder();
        org.w3c.dom.Document doc = docBuilder.parse(new java.io.File(prefFileName));
        m_document = docBuilder.newDocument();
        m_element = m_document.createElement("Preferences");
        m_document.appendChild(m_element);
        bool result = readSection(doc, "FmDocuments", m_SearchFileTypeFmDocumentsMap)
            & readSection(doc, "Images", m_SearchFileTypeImagesMap)
            & readSection(doc, "Multimedia", m_SearchFileTypeMultimediaMap)
            & readSection(doc, "Documents", m_SearchFileTypeDocumentsMap)
            & readSection(doc, "Others", m_SearchFileTypeOthersMap)
            & readSection(doc, "Business", m_SearchTagBusinessMap)
            & readSection(doc, "Industry", m_SearchTagIndustryMap)
            & readSection(doc, "LifeStyle", m_SearchTagLifeStyleMap)
            & readSection(doc, "Nature", m_SearchTagNatureMap)
            & readSection(doc, "Vectors", m_SearchTagVectorsMap)
            & readSection(doc, "OtherTags", m_SearchTagOtherMap);
        javax.xml.transform.Transformer transformer = javax.xml.transform.TransformerFactory.newInstance().newTransformer();
        transformer.setOutputProperty("encoding", "utf-8");
        transformer.setOutputProperty("omit-xml-declaration", "no");
        transformer.setOutputProperty("indent", "yes");
        transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
        transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
        transformer.transform(new javax.xml.transform.dom.DOMSource(m_document), new javax.xml.transform.stream.StreamResult(new java.io.File(appDataPrefFile)));
        return result;
    }

    /// <summary>
    /// A repository with a DAM root is taken for CQ.
    /// </summary>
    private void RepositoryIsCQ(string cmsSession)
    {
        m_RepositoryIsCQ = MyHttpClient.PathExists(cmsSession, "/content/dam");
    }

    /// <summary>
    /// The session is usable again when the repository root answers as it did at login.
    /// </summary>
    public virtual bool CRXSessionRefresh(string cmsSession)
    {
        return MyHttpClient.GetMetaDataInfoAsString(cmsSession, "/.0.json") != null;
    }

    /// <summary>
    /// Resolves a dependent name, which may hold "./" and "../", against its parent folder, as
    /// CQNode normalises its paths. An absolute dependent is returned as it is.
    /// </summary>
    internal static string relativizeNodePath(string baseFolder, string dependent)
    {
        if (dependent.StartsWith("/", StringComparison.Ordinal))
        {
            return dependent;
        }
        return org.apache.commons.io.FilenameUtils.normalize(baseFolder + dependent).Replace('\\', '/');
    }

    /// <summary>
    /// Creates every missing folder along folderPath and returns it, or null when a folder could
    /// not be made.
    /// </summary>
    internal static string EnsureExist(string cmsSession, bool isDAM, string folderPath)
    {
        if (MyHttpClient.PathExists(cmsSession, folderPath))
        {
            return folderPath;
        }
        int slash = folderPath.LastIndexOf('/');
        if (slash <= 0)
        {
            return null;
        }
        string parentPath = EnsureExist(cmsSession, isDAM, folderPath.Substring(0, slash));
        if (parentPath == null || !MyHttpClient.CreateFolder(cmsSession, parentPath, folderPath.Substring(slash + 1), isDAM))
        {
            return null;
        }
        return folderPath;
    }

    /// <summary>
    /// Checks the file name and queues its upload; an invalid name is an internal error of that
    /// file.
    /// </summary>
    internal static bool uploadSingleNode(string session, CQNode parentNode, string localFilePath, string fileName, string[] dependents, string userId, bool isMainNode, string baseFilePath)
    {
        if (!checkIfNodeNameIsValid(fileName, true))
        {
            CQConnectorUtil.WriteStringToLog("{uploadSingleNode} invalid name " + fileName, localFilePath);
            SetErrorMessage(CQConnectorUtil.GetNodeNameHasInvalidCharsMsg() + " " + fileName, localFilePath);
            nodeInternalError(localFilePath);
            return false;
        }
        ExecuteTask(new UploadTask(session, parentNode, fileName, localFilePath, dependents, isMainNode, baseFilePath));
        return true;
    }

    /// <summary>
    /// Puts the file's content on the server, queues its mixins and dependents for the property
    /// update, and records the new node. A failed put is reported as a missing file.
    /// </summary>
    private static void uploadNode(string session, CQNode parentNode, string nodePath, string nodeName, string localFilePath, string[] dependency, bool isMainNode, string baseFilePath)
    {
        if (!MyHttpClient.PutNodeContent(session, nodePath, localFilePath, null, "upload"))
        {
            if (baseFilePath != null && baseFilePath.Length != 0)
            {
                AddToMissingFile(localFilePath, baseFilePath);
            }
            else
            {
                AddToMissingFile(localFilePath);
            }
            return;
        }
        enableLocking2(session, nodePath);
        CQNode node = new CQNode(session, null, nodePath, parentNode.getUserID());
        setFMDependentProperty(session, node, nodePath, dependency, parentNode.isDamAsset());
        m_newNodePathSet.add(nodePath);
    }

    /// <summary>
    /// Queues the checkout of the node (its dependents follow from the task) and returns its local
    /// path. A local file already reached in this checkout is not queued again, which ends a cycle
    /// of dependents; the keys are local paths, so they never stand for a download's node paths.
    /// </summary>
    private string checkoutFiles(string cmsSession, CQNode rootNode, string nodePath, bool curDirIsViewOnly, string userId, bool checkoutWithDependents, bool ignoreLockTokens, bool downloadContent)
    {
        string filePath = (m_currentDir + nodePath).Replace('/', '\\');
        if (m_nodePathMapCheckCylicDependancy.putIfAbsent(filePath, java.lang.Integer.valueOf(1)) == null)
        {
            ExecuteTask(new CQCheckoutTask(this, cmsSession, rootNode, rootNode.isDamAsset(), filePath, curDirIsViewOnly, downloadContent, checkoutWithDependents, ignoreLockTokens));
        }
        return filePath;
    }

    /// <summary>
    /// Locks one node for the user, keeps its token and fetches a writable local copy. With the
    /// explicit lock menus enabled no lock is taken. A failed lock is reported as missing.
    /// </summary>
    private bool checkoutSingleNode(string cmsSession, CQNode node, string nodePath, bool isNodeDamAsset, string userId, string filePath, bool ignoreLockTokens)
    {
        bool lockMenuEnabled = CQConnectorUtil.IsLockUnLockMenuEnabled();
        string token = lockNode(cmsSession, nodePath, userId, lockMenuEnabled, ignoreLockTokens);
        if (token == null && !lockMenuEnabled)
        {
            AddToMissingFile(nodePath);
            return false;
        }
        if (token != null && !ignoreLockTokens)
        {
            appendLockToken(nodePath, token, userId, filePath);
        }
        downloadContent2(cmsSession, node, nodePath, false, false);
        m_newNodePathSet.add(nodePath);
        return true;
    }

    /// <summary>
    /// Cancels the checkout of the node, then of its dependents held by the user when
    /// revertAllFile is set. Gives true when the user held the node and it was released;
    /// dependents are followed only from a released node, so a cycle ends.
    /// </summary>
    private bool cancelCheckoutFiles(string cmsSession, CQNode node, string nodePath, string userId, bool revertAllFile, bool revertUnchangedFile, java.util.List tokens, bool ignoreLockTokens)
    {
        if (!node.isCheckedOutByCurrentUser())
        {
            return false;
        }
        executeCancelCheckout(cmsSession, node, nodePath, revertUnchangedFile, userId, tokens, ignoreLockTokens);
        bool released = !new CQNode(cmsSession, null, nodePath, userId).isCheckedOutByCurrentUser();
        if (revertAllFile && released)
        {
            string parentFolder = nodePath.Substring(0, nodePath.LastIndexOf('/') + 1);
            java.util.Iterator it = node.getFmDependents().iterator();
            while (it.hasNext())
            {
                string dependentPath = relativizeNodePath(parentFolder, (string)it.next());
                cancelCheckoutFiles(cmsSession, new CQNode(cmsSession, null, dependentPath, userId), dependentPath, userId, revertAllFile, revertUnchangedFile, tokens, ignoreLockTokens);
            }
        }
        return released;
    }

    /// <summary>
    /// Collects the node (and its dependents when asked) into m_nodePathSet for deletion. A node
    /// that is checked out stops the delete.
    /// </summary>
    private void removeFilesFromCQ(string cmsSession, CQNode node, bool includeDependents, java.util.concurrent.atomic.AtomicBoolean success)
    {
        if (!node.exists() || fileAlreadyProcessed(node.getPath()))
        {
            return;
        }
        if (node.isCheckedOut())
        {
            success.set(false);
            AddToMissingFile(node.getPath() + CQConnectorUtil.GetNodeIsLockedMessage());
            return;
        }
        if (!includeDependents)
        {
            return;
        }
        string parentFolder = node.getPath().Substring(0, node.getPath().LastIndexOf('/') + 1);
        java.util.Iterator it = node.getFmDependents().iterator();
        while (it.hasNext())
        {
            ExecuteTask(new DeleteDependentTask(this, relativizeNodePath(parentFolder, (string)it.next()), cmsSession, node, includeDependents, success));
        }
    }

    /// <summary>
    /// Records the node in the show-dependents cycle map and as processed, so that it is not listed
    /// among its own dependents, and queues a task for each dependent.
    /// </summary>
    private void getDependencyData(CQNode node, string cmsSession, org.w3c.dom.Document doc, bool allDependents, ConcurrentHashSet elements)
    {
        m_nodePathMapCheckCylicDependancyDep.putIfAbsent(node.getPath(), java.lang.Integer.valueOf(1));
        fileAlreadyProcessed(node.getPath());
        java.util.Iterator it = node.getFmDependents().iterator();
        while (it.hasNext())
        {
            ExecuteTask(new DependencyTask(this, (string)it.next(), node.getPath(), cmsSession, node, doc, elements, allDependents));
        }
    }

    /// <summary>
    /// With the version package the label goes through its HTTP call, otherwise through WebDAV.
    /// </summary>
    public virtual void addVersionLabel(string cmsSession, string nodePath, string versionLabel, bool ignoreLockTokens)
    {
        if (ignoreLockTokens)
        {
            addVersionLabelHttp(cmsSession, nodePath, versionLabel);
        }
        else
        {
            addVersionLabelWebdav(cmsSession, nodePath, versionLabel);
        }
    }
}
