/*
 * Represents one repository item addressed by path and loads its metadata lazily over HTTP as
 * JSON. The constructor stores the session, JCR node, path and user, sets defaults and normalizes
 * the path. Getters that need loaded state call ensureInit, which runs getNodeInfo once;
 * getNodeInfo fetches the item with one level of children and passes the parsed object to
 * parseJson, which fills the lock, check-out, type, version, preference, dependent and child
 * fields. forceInit empties the accumulated lists and flags, then loads again. Dependents come
 * from CheckandGetFMDependants when it reports success, and from the JSON otherwise.
 */
using System.Runtime.CompilerServices;
using IKVM.Runtime;
using java.lang;
using java.text;
using java.util;
using javax.jcr;
using org.apache.commons.io;
using org.json.simple;
using org.json.simple.parser;
	public class CQNode : Object
	{
		private Node node;
		private bool checkedOut;
		private bool checkedOutByCurrentUser;
		/// <summary>
		/// Set once the first load has been attempted, whether or not it succeeded, so a failed
		/// load is not retried until forceInit.
		/// </summary>
		private bool init;
		private bool lockable;
		private bool versionable;
		private List fmDependents;
		private List children;
		private string lockOwner;
		private string userId;
		private string nodeType;
		/// <summary>
		/// Passed unchanged to every HTTP and dependents call, so it must stay valid for the
		/// object's lifetime.
		/// </summary>
		private readonly string cmsSession;
		private string nodePath;
		private string created;
		private string lastModified;
		/// <summary>
		/// True only when the fetch returned non-empty JSON and parsing did not throw.
		/// </summary>
		private bool exist;
		private List fmPreference;
		private bool isDam;
		private string baseVersion;
		private string versionHistory;
		private string uuid;
		private string comment;
		/// <summary>
		/// True when the dependents list came from CheckandGetFMDependants rather than from the
		/// fmDependents property under jcr:content.
		/// </summary>
		private bool usedApiForDependats;

		public CQNode(string cmsSession, Node node, string nodePath, string userId)
		{
			this.cmsSession = cmsSession;
			this.node = node;
			this.nodePath = nodePath;
			this.userId = userId;
			checkedOutByCurrentUser = false;
			checkedOut = false;
			lockOwner = null;
			usedApiForDependats = false;
			fmDependents = new ArrayList();
			init = false;
			setLockable(false);
			setNodeType(null);
			children = new ArrayList();
			versionable = false;
			setCreated(null);
			exist = false;
			fmPreference = new ArrayList();
			isDam = false;
			baseVersion = null;
			versionHistory = null;
			uuid = null;
			// Must run after nodePath is assigned, because it rewrites that field in place.
			updatePathToAbsolutePath();
		}

		public virtual bool exists()
		{
			ensureInit();
			return exist;
		}

		public virtual void setComment(string comment)
		{
			this.comment = comment;
		}

		public virtual bool isCheckedOutByCurrentUser()
		{
			ensureInit();
			return checkedOutByCurrentUser;
		}

		public virtual string getPath()
		{
			return nodePath;
		}

		public virtual bool isCheckedOut()
		{
			ensureInit();
			return checkedOut;
		}

		public virtual string getName()
		{
			// The test is greater than zero, so a path whose only slash is at index 0 comes back
			// whole: "/content/dam/a.pdf" gives "a.pdf", but "/content" gives "/content".
			if (nodePath.LastIndexOf("/") > 0)
			{
				return nodePath.Substring(nodePath.LastIndexOf("/") + 1);
			}
			return nodePath;
		}

		/// <summary>
		/// This queries dependents again on every call; when the call reports success, its list
		/// replaces the one filled during loading.
		/// </summary>
		public virtual List getFmDependents()
		{
			ensureInit();
			CustomPair dependentsFromApi = CQConnectorInterface.CheckandGetFMDependants(cmsSession, nodePath);
			List value = dependentsFromApi.value;
			// On failure the list filled during loading is kept, and usedApiForDependats is left
			// as loading set it; callers get the internal list itself, not a copy.
			if (dependentsFromApi.key)
			{
				usedApiForDependats = true;
				fmDependents.clear();
				for (int i = 0; i < value.size(); i++)
				{
					fmDependents.add(value.get(i));
				}
			}
			return fmDependents;
		}

		public virtual bool isDamAsset()
		{
			ensureInit();
			// nodeType is null when loading failed or the JSON had no primary type, so the check
			// falls back to the JCR node and then to its parent.
			if (nodeType == null)
			{
				if (node == null)
				{
					CQConnectorUtil.AlwaysWriteStringToLog("!!! Node is NULL !!!", nodePath);
					return false;
				}
				try
				{
					if (isNodeDamType(node))
					{
						return true;
					}
				}
				catch (RepositoryException)
				{
					CQConnectorUtil.AlwaysWriteStringToLog("!!! COULD NOT DETERMINE NODE TYPE !!!", nodePath);
					return false;
				}
				try
				{
					// An item counts as DAM when its direct parent is one of the DAM or folder
					// types, even if its own type is not.
					Node parent = node.getParent();
					if (parent == null)
					{
						return false;
					}
					if (isNodeDamType(parent))
					{
						return true;
					}
				}
				catch (RepositoryException)
				{
					CQConnectorUtil.AlwaysWriteStringToLog("!!! COULD NOT DETERMINE NODE TYPE !!!", nodePath);
					return false;
				}
				return false;
			}
			return isStringDamType(nodeType);
		}

		public virtual string getBaseVersion()
		{
			ensureInit();
			return baseVersion;
		}

		public virtual string getNodeType()
		{
			ensureInit();
			return nodeType;
		}

		public virtual List getChildren()
		{
			ensureInit();
			return children;
		}

		public virtual string getCreated()
		{
			ensureInit();
			return created;
		}

		public virtual string getUUID()
		{
			ensureInit();
			return uuid;
		}

		public virtual string getUserID()
		{
			return userId;
		}

		public virtual string getComment()
		{
			return comment;
		}

		public virtual void setCheckOut(bool value)
		{
			checkedOut = value;
		}

		public virtual void setCheckedOutByCurrentUser(bool value)
		{
			checkedOutByCurrentUser = value;
		}

		public virtual bool isLockable()
		{
			ensureInit();
			return lockable;
		}

		public virtual string getLockOwner()
		{
			ensureInit();
			return lockOwner;
		}

		public virtual bool isusedApiForDependats()
		{
			ensureInit();
			return usedApiForDependats;
		}

		public virtual Date getLastModified()
		{
			ensureInit();
			// Day and month names are parsed with the default locale, which the connector's
			// constructor sets to English (en-US) for the whole process.
			DateFormat format = new SimpleDateFormat("EEE MMM dd yyyy HH:mm:ss 'GMT'z", Locale.getDefault());
			try
			{
				Date result = format.parse(lastModified);
				if (result != null)
				{
					return result;
				}
			}
			catch (System.Exception x)
			{
				// Foreign exceptions are mapped to Java exceptions; those that do not map are
				// rethrown, while parse errors, including a null lastModified, fall through to the
				// log line below.
				Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
				if (ex == null)
				{
					throw;
				}
			}
			CQConnectorUtil.AlwaysWriteStringToLog("!!! DATE NOT IN STANDARD FORMAT " + lastModified + "!!!", nodePath);
			// Falls back to the current time, so callers cannot tell a real modification time from
			// a missing or unparseable one.
			return new Date();
		}

		public virtual bool isVersionable()
		{
			ensureInit();
			return versionable;
		}

		public virtual bool supportDam()
		{
			ensureInit();
			return isDam;
		}

		public virtual List getFmPreference()
		{
			return fmPreference;
		}

		private void setLockable(bool lockable)
		{
			this.lockable = lockable;
		}

		public virtual void setNodeType(string nodeType)
		{
			this.nodeType = nodeType;
		}

		public virtual void setCreated(string created)
		{
			this.created = created;
		}

		private void updatePathToAbsolutePath()
		{
			try
			{
				CQConnectorUtil.WriteStringToLog("{Pre updatePathToAbsolutePath}", nodePath);
				// normalize resolves "." and ".." segments, for example "/content/./dam/../a"
				// becomes "/content/a", and it may switch separators to the platform's.
				nodePath = FilenameUtils.normalize(nodePath);
				// The regex matches a single backslash, so every backslash becomes a forward slash
				// and the path keeps repository form.
				nodePath = String.instancehelper_replaceAll(nodePath, "\\\\", "/");
				CQConnectorUtil.WriteStringToLog("{Post updatePathToAbsolutePath}", nodePath);
			}
			catch (System.Exception x)
			{
				Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
				if (ex == null)
				{
					throw;
				}
				// On a mapped failure the path keeps whatever value it had reached, and
				// construction carries on.
				CQConnectorUtil.WriteStackToLog(ex);
			}
		}

		private void ensureInit()
		{
			if (!init)
			{
				getNodeInfo();
			}
			// init is set even when getNodeInfo failed, so later getters return defaults without
			// refetching.
			init = true;
		}

		private void parseJson(JSONObject jsonObject, string path)
		{
			lockOwner = getStringProperty(jsonObject, "jcr:lockOwner");
			string primaryType = getStringProperty(jsonObject, "jcr:primaryType");
			string isCheckedOutProperty = getStringProperty(jsonObject, "jcr:isCheckedOut");
			// Only the text "true", in any letter case, marks the item checked out; a missing
			// property means not checked out.
			checkedOut = (isCheckedOutProperty != null) ? String.instancehelper_equalsIgnoreCase(isCheckedOutProperty, "true") : false;
			nodeType = getStringProperty(jsonObject, CQConnectorInterface.JCR_PRIMARY_TYPE);
			setCreated(getStringProperty(jsonObject, CQConnectorInterface.JCR_CREATED));
			string resourceType = getStringProperty(jsonObject, CQConnectorInterface.SLING_REOURCE_TYPE);
			// isDam is true only when the resource type is exactly "sling:redirect".
			isDam = resourceType != null && !String.instancehelper_isEmpty(resourceType) && String.instancehelper_equals(resourceType, "sling:redirect");
			versionHistory = getStringProperty(jsonObject, CQConnectorInterface.JCR_VERSION_HISTORY);
			baseVersion = getStringProperty(jsonObject, CQConnectorInterface.JCR_BASE_VERSION);
			uuid = getStringProperty(jsonObject, CQConnectorInterface.JCR_UUID);
			if (jsonObject.containsKey("fmPreference"))
			{
				object preference = jsonObject.get("fmPreference");
				if (preference is JSONArray)
				{
					Iterator iterator = ((JSONArray)preference).iterator();
					while (iterator.hasNext())
					{
						// Each array element is cast to string, while a scalar value is stored
						// through toString unless it is exactly a newline.
						fmPreference.add((string)iterator.next());
					}
				}
				else if (!Object.instancehelper_equals(preference, "\n"))
				{
					fmPreference.add(Object.instancehelper_toString(preference));
				}
			}
			if (jsonObject.containsKey("jcr:mixinTypes"))
			{
				CQConnectorUtil.WriteStringToLog("Found MIXIN", path);
				// A mixin value that is not an array throws here, and getNodeInfo catches it and
				// marks the item as missing.
				JSONArray mixinTypes = (JSONArray)jsonObject.get("jcr:mixinTypes");
				if (mixinTypes.contains(CQConnectorInterface.MIX_LOCKABLE))
				{
					CQConnectorUtil.WriteStringToLog("Node is lockable", path);
					setLockable(true);
				}
				else
				{
					CQConnectorUtil.WriteStringToLog("Node is NOT lockable", path);
				}
				if (mixinTypes.contains(CQConnectorInterface.MIX_VERSIONABLE))
				{
					CQConnectorUtil.WriteStringToLog("Node is versionable", path);
					versionable = true;
				}
				else
				{
					CQConnectorUtil.WriteStringToLog("Node is NOT versionable", path);
				}
			}
			else
			{
				CQConnectorUtil.WriteStringToLog("Did NOT find MIXIN", path);
			}
			if (jsonObject.containsKey("jcr:content"))
			{
				JSONObject content = (JSONObject)jsonObject.get("jcr:content");
				// Nothing clears fmDependents before this point, so repeated parsing adds to the
				// list; forceInit clears it before reloading.
				CustomPair dependentsFromApi = CQConnectorInterface.CheckandGetFMDependants(cmsSession, path);
				List value = dependentsFromApi.value;
				if (dependentsFromApi.key)
				{
					usedApiForDependats = true;
					for (int i = 0; i < value.size(); i++)
					{
						fmDependents.add(value.get(i));
					}
				}
				else
				{
					usedApiForDependats = false;
					if (content.containsKey("fmDependents"))
					{
						object dependents = content.get("fmDependents");
						if (dependents is JSONArray)
						{
							Iterator iterator = ((JSONArray)dependents).iterator();
							while (iterator.hasNext())
							{
								fmDependents.add((string)iterator.next());
							}
						}
						else
						{
							fmDependents.add(Object.instancehelper_toString(dependents));
						}
					}
				}
				// lastModified is read only from jcr:content, so an item without that child keeps
				// null and getLastModified returns the current time.
				lastModified = getStringProperty(content, CQConnectorInterface.JCR_LASTMODIFIED);
			}
			string fileStatus = CQConnectorUtil.EMPTYSTRING;
			string owner = CQConnectorUtil.EMPTYSTRING;
			if (CQConnectorInterface.CQIsCustomPackageInstalled(cmsSession))
			{
				string ownerAndFileStatus = MyHttpClient.GetOwnerAndFileStatus(cmsSession, path);
				// The split is by regular expression, and the pair is accepted only with exactly
				// two parts, neither one the null marker, and a non-empty owner.
				string[] parts = String.instancehelper_split(ownerAndFileStatus, CQConnectorUtil.OWNERSTATUSSEPARATOR);
				if (parts != null && parts.Length == 2 && !String.instancehelper_equals(parts[0], CQConnectorUtil.NULLSTRING) && !String.instancehelper_equals(parts[1], CQConnectorUtil.NULLSTRING) && !String.instancehelper_equals(parts[0], CQConnectorUtil.EMPTYSTRING) && parts[0] != null && parts[1] != null)
				{
					owner = parts[0];
					fileStatus = parts[1];
					if (String.instancehelper_equals(fileStatus, CQConnectorUtil.FILELOCKEDSTRING))
					{
						checkedOut = true;
						// When the package reports the file as locked, its owner replaces any lock
						// owner read from the JSON.
						lockOwner = owner;
					}
				}
			}
			// For DAM and folder types, check-out depends only on whether a lock owner exists,
			// which overrides the jcr:isCheckedOut value and the package status.
			if (isStringDamType(primaryType))
			{
				if (lockOwner != null)
				{
					if (String.instancehelper_equals(lockOwner, userId))
					{
						checkedOutByCurrentUser = true;
					}
					checkedOut = true;
				}
				else
				{
					checkedOut = false;
				}
			}
			else if (checkedOut && lockOwner != null && String.instancehelper_equals(lockOwner, userId))
			{
				// For other types, the current user owns the check-out only when the item is
				// checked out and the lock owner equals userId.
				checkedOutByCurrentUser = true;
			}
			Iterator keys = jsonObject.keySet().iterator();
			while (keys.hasNext())
			{
				object key = keys.next();
				// Every key whose value is a JSON object, apart from jcr:content, is taken as a
				// child name; {"a.pdf":{…},"jcr:content":{…}} gives children ["a.pdf"].
				if (jsonObject.get(key) is JSONObject && !String.instancehelper_equals(Object.instancehelper_toString(key), "jcr:content"))
				{
					children.add(Object.instancehelper_toString(key));
				}
			}
		}

		private void getNodeInfo()
		{
			try
			{
				// The ".1.json" suffix requests the item with one level of children, which
				// parseJson reads child names from.
				string json = MyHttpClient.GetMetaDataInfoAsString(cmsSession, nodePath + ".1.json");
				if (json == null || String.instancehelper_isEmpty(json))
				{
					// An empty response means the item does not exist; no fields are parsed and
					// all of them keep their defaults.
					exist = false;
					return;
				}
				exist = true;
				JSONObject jsonObject = (JSONObject)new JSONParser().parse(json);
				parseJson(jsonObject, nodePath);
			}
			catch (System.Exception x)
			{
				Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
				if (ex == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStackToLog(ex, nodePath);
				// Fields that parseJson set before the exception keep their values even though
				// exist is now false.
				exist = false;
			}
		}

		private string getStringProperty(JSONObject jsonObject, string property)
		{
			try
			{
				// A missing key gives null; any failure while reading the value is logged and also
				// gives null.
				return (!jsonObject.containsKey(property)) ? null : Object.instancehelper_toString(jsonObject.get(property));
			}
			catch (System.Exception x)
			{
				Exception ex = ByteCodeHelper.MapException<Exception>(x, ByteCodeHelper.MapFlags.None);
				if (ex == null)
				{
					throw;
				}
				CQConnectorUtil.WriteStringToLog(Throwable.instancehelper_getMessage(ex));
				return null;
			}
		}

		private bool isStringDamType(string typeName)
		{
			// The comparison ignores case and accepts four types: DAM asset, ordered folder, Sling
			// folder and nt:folder.
			if (!String.instancehelper_equalsIgnoreCase(typeName, CQConnectorInterface.DAM_ASSET) && !String.instancehelper_equalsIgnoreCase(typeName, CQConnectorInterface.SLING_ORDERED_FOLDER) && !String.instancehelper_equalsIgnoreCase(typeName, CQConnectorInterface.SLING_FOLDER) && !String.instancehelper_equalsIgnoreCase(typeName, CQConnectorInterface.NT_FOLDER))
			{
				return false;
			}
			return true;
		}

		private bool isNodeDamType(Node node)
		{
			// JCR's isNodeType also matches subtypes and mixins, so this can accept more nodes
			// than the string check above; it may throw RepositoryException, which isDamAsset
			// handles.
			if (!node.isNodeType(CQConnectorInterface.DAM_ASSET) && !node.isNodeType(CQConnectorInterface.SLING_ORDERED_FOLDER) && !node.isNodeType(CQConnectorInterface.SLING_FOLDER) && !node.isNodeType(CQConnectorInterface.NT_FOLDER))
			{
				return false;
			}
			return true;
		}

		public virtual string getSession()
		{
			return cmsSession;
		}

		/// <summary>
		/// Reloads the item: children, dependents and preferences are read afresh, and the flags that
		/// loading only ever sets start from false again.
		/// </summary>
		public virtual void forceInit()
		{
			children.clear();
			fmDependents.clear();
			fmPreference.clear();
			checkedOutByCurrentUser = false;
			setLockable(false);
			versionable = false;
			// checkedOut, lockOwner and exist are not reset here; getNodeInfo overwrites exist,
			// and parseJson overwrites lockOwner and checkedOut only on a successful parse.
			getNodeInfo();
			init = true;
		}

		public virtual Node getNode()
		{
			return node;
		}

		public virtual void setNode(Node newNode)
		{
			node = newNode;
		}

		public virtual bool hasNode(string folderName)
		{
			ensureInit();
			Iterator iterator = getChildren().iterator();
			while (iterator.hasNext())
			{
				string childName = (string)iterator.next();
				// The comparison is exact and case-sensitive against the child names collected
				// during loading.
				if (String.instancehelper_equals(childName, folderName))
				{
					return true;
				}
			}
			return false;
		}

		public virtual string getVersionHistory()
		{
			ensureInit();
			return versionHistory;
		}
	}
