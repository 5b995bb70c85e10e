/*
 * Defines the repository's node-type, property and path names, the static state shared by all
 * connector work, and small task classes that each wrap one repository operation so it can run on
 * the shared CQExecutorService. Each task stores its constructor arguments and, in RunInternal,
 * calls the owning CQConnectorInterface or a static helper to label a version, delete a dependent
 * or a node, upload one file, or describe one dependent as an XML element. Tasks started for one
 * request share the objects their caller passes in: an AtomicBoolean success flag, a
 * ConcurrentHashSet of results, or one DOM document. All tasks also share the static concurrent
 * maps and sets. The upload and dependency tasks log any exception that maps to a Java exception
 * and end normally; they rethrow only when that mapping yields null.
 */
using IKVM.Runtime;
using org.apache.commons.httpclient;
using org.json.simple;
using org.json.simple.parser;
using org.xml.sax;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;

public partial class CQConnectorInterface : java.lang.Object
{
    /// <summary>
    /// JCR and Sling type names, property names and repository paths, assigned once in the static
    /// constructor and never reassigned in this file.
    /// </summary>
    internal static string FM_DEPENDENTS, CONTENT_METADATA_JSON, NT_FILE, NT_FOLDER, NT_UNSTRUCTURED, NT_VERSIONHISTORY,
        SLING_ORDERED_FOLDER, SLING_FOLDER, MIX_VERSIONABLE, MIX_LOCKABLE, DAM_ASSET, JCR_CONTENT, JCR_CREATED,
        JCR_LASTMODIFIED, JCR_PRIMARY_TYPE, COMMON_EVERYONE_FOLDER, USER_AREA_FOLDER, COMMON_PREFERENCE_FILE,
        SLING_REOURCE_TYPE, JCR_VERSION_STORAGE, JCR_VERSION_HISTORY, JCR_BASE_VERSION, JCR_VERSION_LABELS,
        JCR_VERSION_ROOT, JCR_UUID;
    internal static int m_propertyIndex;
    /// <summary>
    /// Search lookup maps created empty in the static constructor; they are plain HashMaps, so they
    /// are not guarded for concurrent writes the way the maps below are.
    /// </summary>
    internal static java.util.HashMap m_SearchFileTypeFmDocumentsMap, m_SearchFileTypeImagesMap, m_SearchFileTypeMultimediaMap,
        m_SearchFileTypeDocumentsMap, m_SearchFileTypeOthersMap, m_SearchTagBusinessMap, m_SearchTagIndustryMap,
        m_SearchTagLifeStyleMap, m_SearchTagNatureMap, m_SearchTagVectorsMap, m_SearchTagOtherMap;
    /// <summary>
    /// Concurrent maps, because executor tasks on several threads read and write them at once;
    /// m_nodePathMapCheckCylicDependancyDep maps a node path to a java.lang.Integer count of how
    /// often DependencyTask met that path again.
    /// </summary>
    internal static java.util.concurrent.ConcurrentHashMap m_SessionUserPrefNodeMap, m_markNodePathMap, m_propertyMap,
        m_nodePathMapCheckCylicDependancy, m_nodePathMapCheckCylicDependancyDep;
    internal static int MYTHREADS;
    internal static CQExecutorService m_executor;
    internal static string m_uploadMainNodePath;
    /// <summary>
    /// Concurrent path sets shared across tasks, created empty in the static constructor.
    /// </summary>
    internal static ConcurrentHashSet m_nodePathSet, m_newNodePathSet;
    internal static bool m_RepositoryIsCQ;
    internal static int m_iAllowedChar;
    internal static string m_allowedChars;
    internal static org.w3c.dom.Document m_document;
    internal static org.w3c.dom.Element m_element;
    internal static string m_missingFileMessage;
    private bool m_ShowDamFilesOnly;
    private string[] m_DamFolders;
    private bool m_SortChildren;
    private java.io.File m_currentDir;
    private string m_server;
    private javax.jcr.Repository m_rep;

    /// <summary>
    /// Runs once before the class is first used, so every task finds these maps, sets and the
    /// executor already created; m_iAllowedChar, m_allowedChars, m_document, m_element and
    /// m_missingFileMessage are not set here and keep their default values of zero or null.
    /// </summary>
    static CQConnectorInterface()
    {
        FM_DEPENDENTS = "fmDependents";
        CONTENT_METADATA_JSON = "/jcr:content/metadata.infinity.json";
        NT_FILE = "nt:file";
        NT_FOLDER = "nt:folder";
        NT_UNSTRUCTURED = "nt:unstructured";
        NT_VERSIONHISTORY = "nt:versionHistory";
        SLING_ORDERED_FOLDER = "sling:OrderedFolder";
        SLING_FOLDER = "sling:Folder";
        MIX_VERSIONABLE = "mix:versionable";
        MIX_LOCKABLE = "mix:lockable";
        DAM_ASSET = "dam:Asset";
        JCR_CONTENT = "jcr:content";
        JCR_CREATED = "jcr:created";
        JCR_LASTMODIFIED = "jcr:lastModified";
        JCR_PRIMARY_TYPE = "jcr:primaryType";
        COMMON_EVERYONE_FOLDER = "/home/groups/e/everyone";
        USER_AREA_FOLDER = "/home/users/";
        COMMON_PREFERENCE_FILE = "preferences";
        SLING_REOURCE_TYPE = "sling:resourceType";
        JCR_VERSION_STORAGE = "/jcr:system/jcr:versionStorage";
        JCR_VERSION_HISTORY = "jcr:versionHistory";
        JCR_BASE_VERSION = "jcr:baseVersion";
        JCR_VERSION_LABELS = "jcr:versionLabels";
        JCR_VERSION_ROOT = "jcr:rootVersion";
        JCR_UUID = "jcr:uuid";
        m_propertyIndex = 1;
        m_SearchFileTypeFmDocumentsMap = new java.util.HashMap();
        m_SearchFileTypeImagesMap = new java.util.HashMap();
        m_SearchFileTypeMultimediaMap = new java.util.HashMap();
        m_SearchFileTypeDocumentsMap = new java.util.HashMap();
        m_SearchFileTypeOthersMap = new java.util.HashMap();
        m_SearchTagBusinessMap = new java.util.HashMap();
        m_SearchTagIndustryMap = new java.util.HashMap();
        m_SearchTagLifeStyleMap = new java.util.HashMap();
        m_SearchTagNatureMap = new java.util.HashMap();
        m_SearchTagVectorsMap = new java.util.HashMap();
        m_SearchTagOtherMap = new java.util.HashMap();
        m_SessionUserPrefNodeMap = new java.util.concurrent.ConcurrentHashMap();
        // The value 40 is only stored here; it is not passed to the CQExecutorService constructor
        // below.
        MYTHREADS = 40;
        ///thread pool count
        m_executor = new CQExecutorService();
        // Starts with no main upload path until one is assigned.
        m_uploadMainNodePath = null;
        m_nodePathSet = new ConcurrentHashSet();
        m_newNodePathSet = new ConcurrentHashSet();
        m_markNodePathMap = new java.util.concurrent.ConcurrentHashMap();
        m_propertyMap = new java.util.concurrent.ConcurrentHashMap();
        m_nodePathMapCheckCylicDependancy = new java.util.concurrent.ConcurrentHashMap();
        m_nodePathMapCheckCylicDependancyDep = new java.util.concurrent.ConcurrentHashMap();
    }

    /// <summary>
    /// Defers a call to owner.addVersionLabel until the executor runs the task, with the label and
    /// the moveLabel flag passed through unchanged.
    /// </summary>
    internal class AddVersionLabelTask : CQTask
    {
        private string nodePath;
        internal string session;
        internal string versionLabel;
        internal bool moveLabel;
        internal CQConnectorInterface owner;

        internal AddVersionLabelTask(CQConnectorInterface owner, string nodePath, string session, string versionLabel, bool moveLabel)
                : base("AddVersionLabelTask")
        {
            this.owner = owner;
            this.session = session;
            this.versionLabel = versionLabel;
            this.moveLabel = moveLabel;
            this.nodePath = nodePath;
        }

        /// <summary>
        /// The constructor takes nodePath before session, but addVersionLabel takes session first,
        /// so the order is swapped here on purpose to match that signature.
        /// </summary>
        public override void RunInternal()
        {
            this.owner.addVersionLabel(this.session, this.nodePath, this.versionLabel, this.moveLabel);
        }
    }

    /// <summary>
    /// Deletes one dependent path by wrapping it in a CQNode and handing it to
    /// owner.removeFilesFromCQ, which may delete further dependents when deleteDependents is true.
    /// </summary>
    internal class DeleteDependentTask : CQTask
    {
        private string dependent;
        internal string session;
        internal CQNode parentNode;
        internal bool deleteDependents;
        internal java.util.concurrent.atomic.AtomicBoolean success;
        internal CQConnectorInterface owner;

        internal DeleteDependentTask(CQConnectorInterface owner, string dependent, string session, CQNode parentNode, bool deleteDependents,
                                java.util.concurrent.atomic.AtomicBoolean success)
                : base("CQDeleteDependentTask")
        {
            this.owner = owner;
            this.session = session;
            this.parentNode = parentNode;
            this.deleteDependents = deleteDependents;
            this.success = success;
            this.dependent = dependent;
        }

        public override void RunInternal()
        {
            global::CQConnectorUtil.WriteStringToLog("DELETE NODE: Trying to get absolute path", this.dependent);
            // The dependent is opened with the parent node's user ID, so it is resolved as the
            // same user who owns the parent, and the null second argument is passed as it stands.
            CQNode node = new CQNode(this.session, null, this.dependent, this.parentNode.getUserID());
            // removeFilesFromCQ receives the same success flag, so every dependent deleted through
            // it reports into one shared result.
            this.owner.removeFilesFromCQ(this.session, node, this.deleteDependents, this.success);
        }
    }

    /// <summary>
    /// Deletes one node over HTTP; many of these can run against one shared success flag, while
    /// only the main node decides that flag.
    /// </summary>
    internal class DeleteNodeTask : CQTask
    {
        private string nodePath;
        internal string session;
        internal string mainNodePath;
        internal java.util.concurrent.atomic.AtomicBoolean success;
        internal CQConnectorInterface owner;

        internal DeleteNodeTask(CQConnectorInterface owner, string nodePath, string session, string mainNodePath,
                                java.util.concurrent.atomic.AtomicBoolean success)
                : base("CQDeleteNodeTask")
        {
            this.owner = owner;
            this.session = session;
            this.mainNodePath = mainNodePath;
            this.success = success;
            this.nodePath = nodePath;
        }

        public override void RunInternal()
        {
            // Only a failure on the main node clears the shared flag. For example, with
            // mainNodePath "/a/main.fm", a failed delete of "/a/img.png" leaves success true and
            // only records the path as missing.
            if (!global::MyHttpClient.Delete(this.session, this.nodePath))
            {
                if (this.nodePath.Equals(this.mainNodePath))
                {
                    this.success.set(false);
                }
                // Every failed path is recorded as missing, the main node included, so the missing
                // list can be longer than the flag suggests.
                global::CQConnectorInterface.AddToMissingFile(this.nodePath);
            }
        }
    }

    /// <summary>
    /// Uploads one local file as a child of parentNode; unlike the other tasks it holds no owner
    /// and calls the static uploadNode.
    /// </summary>
    internal class UploadTask : CQTask
    {
        private string session;
        private CQNode parentNode;
        private string nodeName;
        private string localFilePath;
        private string[] dependency;
        private bool isMainNode;
        private string baseFilePath;

        internal UploadTask(string session, CQNode parentNode, string nodeName, string localFilePath,
                        string[] dependency, bool isMainNode, string baseFilePath)
                : base("CQUploadTask")
        {
            // The dependency array is logged through the Java toString of the array object, which
            // shows its identity rather than its contents, or "null" for the upload of a check-in.
            global::CQConnectorUtil.WriteStringToLog
                (new java.lang.StringBuilder().append("  {CQUploadTask} parentNode  nodeName localFilePath dependency baseFilePath ")
                                .append(parentNode).append(nodeName).append(localFilePath).append(dependency).append(baseFilePath).toString());
            this.session = session;
            this.parentNode = parentNode;
            this.nodeName = nodeName;
            this.localFilePath = localFilePath;
            this.dependency = dependency;
            this.isMainNode = isMainNode;
            this.baseFilePath = baseFilePath;
        }

        public override void RunInternal()
        {
            try
            {
                global::CQConnectorUtil.WriteStringToLog("  {RunInternal} CQUploadTask");
                // The node path is the parent path, a slash and the node name, for example
                // "/content/dam/docs" and "a.fm" give "/content/dam/docs/a.fm"; the bare name is
                // also passed separately.
                uploadNode(this.session, this.parentNode, string.Concat(new string[]
                {
                    this.parentNode.getPath(),
                    "/",
                    this.nodeName
                }), this.nodeName, this.localFilePath, this.dependency, this.isMainNode, this.baseFilePath);
            }
            catch (global::System.Exception ex)
            {
                // MapException turns the .NET exception into a Java exception; when that gives
                // null the original is rethrown, otherwise only its stack trace is logged and the
                // upload failure does not leave this method.
                java.lang.Exception exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (exception == null) throw;
                global::CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(exception));
            }
        }
    }

    /// <summary>
    /// Describes one dependent of parentNode as a "node" element in the shared document, adds it to
    /// the shared element set, and when recursive is true walks that dependent's own dependents
    /// through owner.getDependencyData.
    /// </summary>
    internal class DependencyTask : CQTask
    {
        private string dependent;
        internal string parentPath;
        internal string session;
        internal CQNode parentNode;
        internal org.w3c.dom.Document document;
        internal ConcurrentHashSet elements;
        internal bool recursive;
        internal CQConnectorInterface owner;

        internal DependencyTask(CQConnectorInterface owner, string dependent, string parentPath, string session, CQNode parentNode, org.w3c.dom.Document document,
                                ConcurrentHashSet elements, bool recursive)
                : base("DependencyTask")
        {
            this.owner = owner;
            this.parentPath = parentPath;
            this.session = session;
            this.parentNode = parentNode;
            this.document = document;
            this.elements = elements;
            this.recursive = recursive;
            this.dependent = dependent;
        }

        public override void RunInternal()
        {
            string childPath;
            CQNode childNode;
            org.w3c.dom.Element element;
            int dotIndex;
            string fileType;
            java.lang.Exception exception;
            try
            {

                // The parent's folder is its path up to and including the last slash, for example
                // "/content/dam/book/ch1.fm" gives "/content/dam/book/"; with no slash,
                // LastIndexOf gives -1 and the folder is the empty string.
                childPath = relativizeNodePath(
                        this.parentPath.Substring(0,
                                this.parentPath.LastIndexOf("/") + 1), this.dependent);
                global::CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Child Path", childPath);

                // Work is done only when fileAlreadyProcessed returns false for the resolved path;
                // otherwise no element is added and no recursion happens.
                if (!this.owner.fileAlreadyProcessed(childPath)){
                    childNode = new CQNode(this.session, null, childPath,
                        this.parentNode.getUserID());
                    element = this.document.createElement("node");
                    // The name is the last path segment when the resolved path has a slash,
                    // otherwise the dependent string exactly as given.
                    if (childPath.Contains("/"))
                    {
                        element.setAttribute(
                                "name",
                                childPath.Substring(childPath.LastIndexOf('/') + 1));
                    }
                    else
                    {
                        element.setAttribute("name", this.dependent);
                    }
                    // A dependent that does not exist still gets an element, but its serverpath
                    // holds m_missingFileMessage instead of a path.
                    if (childNode.exists())
                    {
                        element.setAttribute("serverpath", childPath);
                    }
                    else
                    {
                        element.setAttribute("serverpath", m_missingFileMessage);
                    }

                    // Both branches read createdon in the same way; the only difference is that
                    // versionable nodes get the version "Latest" and others an empty version.
                    if (childNode.isVersionable())
                    {
                        element.setAttribute("version", "Latest");
                        global::CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath);
                        element.setAttribute("createdon", childNode.getCreated());
                        global::CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath, true);
                    }
                    else
                    {
                        element.setAttribute("version", "");
                        global::CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath);
                        element.setAttribute("createdon", childNode.getCreated());
                        global::CQConnectorUtil.WriteStringToLog("  {getDependencyData} Get Version jcr:created", childPath, true);
                    }
                    if (childNode.isCheckedOut())
                    {
                        element.setAttribute("ischeckedout", "True");
                    }
                    else
                    {
                        element.setAttribute("ischeckedout", "False");
                    }
                    // The file type is the dependent's text after its last dot, for example
                    // "fig.png" gives "png"; with no dot, lastIndexOf returns -1 and the whole
                    // name is used, so "README" gives "README".
                    dotIndex = java.lang.String.instancehelper_lastIndexOf(this.dependent, ".");
                    fileType = java.lang.String.instancehelper_substring(this.dependent, dotIndex + 1,
                            java.lang.String.instancehelper_length(this.dependent));
                    // A missing node gets an empty filetype even though its extension was computed
                    // above.
                    if (childNode.exists())
                    {
                        element.setAttribute("filetype", fileType);
                    }
                    else
                    {
                        element.setAttribute("filetype", "");
                    }
                    if (childNode.isCheckedOutByCurrentUser())
                    {
                        element.setAttribute("isCheckedOutByCurrentUser", "True");
                    }
                    else
                    {
                        element.setAttribute("isCheckedOutByCurrentUser", "False");
                    }
                    // Every element is marked as the latest version, whatever its version
                    // attribute holds.
                    element.setAttribute("isLatestVersion", "True");
                    global::CQConnectorUtil.WriteStringToLog("  {getDependencyData} Add Elems", childPath);
                    // The set is shared by every DependencyTask of one request, so elements from
                    // parallel tasks and from deeper levels all gather here.
                    this.elements.add(element);
                    global::CQConnectorUtil.WriteStringToLog("  {getDependencyData} Add Elems", childPath, true);
                    // A path already in m_nodePathMapCheckCylicDependancyDep has its count raised by
                    // one and is not walked again, which keeps shared dependents from being expanded
                    // more than once. The get, add and put are separate calls, but
                    // fileAlreadyProcessed above lets one task per path through, so no two tasks
                    // count the same path.
                    if (m_nodePathMapCheckCylicDependancyDep.containsKey(childPath))
                    {
                        global::CQConnectorUtil
                                .WriteStringToLog(new java.lang.StringBuilder()
                                        .append("{downloadNodeAndDependents}keyy is already present in the map").append(childPath)
                                        .toString());
                        // Raises the stored count by one, for example from 1 to 2, and does not
                        // walk this path again.
                        m_nodePathMapCheckCylicDependancyDep.put(childPath, java.lang.Integer.valueOf(
                                ((java.lang.Integer)m_nodePathMapCheckCylicDependancyDep.@get(childPath)).intValue() + 1));
                        global::CQConnectorUtil
                                .WriteStringToLog(new java.lang.StringBuilder()
                                        .append("{downloadNodeAndDependents}")
                                        .append(m_nodePathMapCheckCylicDependancyDep.@get(childPath))
                                        .toString());
                    }
                    else if (this.recursive)
                    {
                        // Recursion passes the same document and element set, so nested dependents
                        // land in the same result; with recursive false only the first level is
                        // described.
                        this.owner.getDependencyData(childNode,
                                this.session, this.document,
                                this.recursive, this.elements);
                    }

                }
            }
            catch (global::System.Exception ex)
            {
                // Same handling as in UploadTask: mapped exceptions are logged and the task ends
                // normally, while an unmapped one is rethrown.
                exception = ByteCodeHelper.MapException<java.lang.Exception>(ex, ByteCodeHelper.MapFlags.None);
                if (exception == null) throw;
                global::CQConnectorUtil.WriteStackToLog(CQConnectorInterface.getStackTrace(exception));
            }
        }
    }

    internal partial class FileUploadWrapperTask : CQTask
    {
        /// <summary>
        /// Per-file upload context; uploadedPaths is a concurrent set shared with the caller, and
        /// parentNode, userId and baseFilePath carry the destination and the path used when
        /// recording missing files.
        /// </summary>
        private CQFileNode fileNode;
        internal string session;
        internal string parentPath;
        internal string localBasePath;
        internal ConcurrentHashSet uploadedPaths;
        internal string userId;
        internal CQNode parentNode;
        internal string baseFilePath;
        internal CQConnectorInterface owner;

        internal FileUploadWrapperTask(CQConnectorInterface owner, CQFileNode fileNode, string session, string parentPath, string localBasePath,
                                ConcurrentHashSet uploadedPaths, string userId, CQNode parentNode, string baseFilePath)
                : base("FileUploadWrapperTask")
        {
            this.owner = owner;
            this.session = session;
            this.parentPath = parentPath;
            this.localBasePath = localBasePath;
            this.uploadedPaths = uploadedPaths;
            this.userId = userId;
            this.parentNode = parentNode;
            this.baseFilePath = baseFilePath;
            this.fileNode = fileNode;
        }

        /// <summary>
        /// Picks the AddToMissingFile overload by basePath: a non-empty basePath is passed along
        /// with the local path, while a null or empty one, for example "", falls back to the
        /// single-argument form.
        /// </summary>
        internal virtual void AddToMissingFileWrapper(string localPath, string basePath)
        {
            if (basePath != null && !java.lang.String.instancehelper_isEmpty(basePath))
            {
                global::CQConnectorUtil
                        .WriteStringToLog(
                                new java.lang.StringBuilder().append("{uploadAllNodes}:AddToMissingFile ").append(localPath)
                                        .append(" ")
                                        .append(basePath).toString());
                CQConnectorInterface.AddToMissingFile(localPath, basePath);
            }
            else
            {
                global::CQConnectorUtil.WriteStringToLog(new java.lang.StringBuilder()
                        .append("{uploadAllNodes}:AddToMissingFile localPath").append(localPath).toString());
                CQConnectorInterface.AddToMissingFile(localPath);
            }
        }
    }
}
