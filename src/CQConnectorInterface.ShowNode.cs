/*
 * These methods answer "show" requests about one repository node: its versions, its dependents,
 * its checked-out files, full-text search hits, metadata, properties and its parent. Most of them
 * get the session's user ID, wrap the path in a CQNode and build a DOM document under a "root"
 * element. A Transformer then writes that document as indented UTF-8 XML to a uniquely named file
 * under the TEMP directory, and the method returns the file's path. The reporting methods start
 * with ClearOperationState. On an exception they log the stack, store the message through
 * SetErrorMessage and return null, so a caller tells failure from success by the null result and
 * the stored message.
 */
using java.lang;
using java.util;
using System;
using java.io;
using org.apache.commons.io;

public partial class CQConnectorInterface {

	/// <summary>
	/// Writes one "node" element for the current node with version "latest", then one element per
	/// version found in the node's version history. Returns null without setting an error if the
	/// node does not exist.
	/// </summary>
	public virtual string CRXNodeShowVersion(string cmsSession, string nodePath) {
		ClearOperationState();
		File xmlFile = null;

		try {
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQNode serverNode = new CQNode(cmsSession, null, nodePath, userID);

			if (!serverNode.exists()) {
				return null;
			}

			javax.xml.parsers.DocumentBuilderFactory docFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
			javax.xml.parsers.DocumentBuilder docBuilder = docFactory.newDocumentBuilder();
			org.w3c.dom.Document doc = docBuilder.newDocument();
			org.w3c.dom.Element rootElement = doc.createElement("root");
			org.w3c.dom.Element child = null;
			doc.appendChild(rootElement);
			CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Name", nodePath);
			string name = serverNode.getName();
			CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Name", nodePath, true);
			CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Path", nodePath);
			string serverPath = serverNode.getPath();
			CQConnectorUtil.WriteStringToLog("{ShowVersion} Get Node Path", nodePath, true);
			// The file type is the text after the last dot, so "report.v2.pdf" gives "pdf". With
			// no dot, LastIndexOf returns -1, Substring(0) keeps the whole name, and "readme"
			// gives "readme".
			int fileTypeSeperator = name.LastIndexOf('.');
			string fileType = name.Substring(fileTypeSeperator + 1);
			string baseVersion = serverNode.getBaseVersion();
			child = doc.createElement("node");
			child.setAttribute("isLatestVersion", "True");
			child.setAttribute("serverpath", serverPath);
			child.setAttribute("name", name);

			if (serverNode.isCheckedOut()) {
				child.setAttribute("ischeckedout", "True");
			} else {
				child.setAttribute("ischeckedout", "False");
			}

			child.setAttribute("version", "latest");
			child.setAttribute("filetype", fileType);

			if (serverNode.isCheckedOutByCurrentUser()) {
				child.setAttribute("isCheckedOutByCurrentUser", "True");
			} else {
				child.setAttribute("isCheckedOutByCurrentUser", "False");
			}

			rootElement.appendChild(child);
			// When this lookup gives null, no history is read and the file holds only the "latest"
			// element.
			string anyVersionNodePath = MyHttpClient.GetAnyVersionNodePath(cmsSession, nodePath);
			List Comments = null;

			// With the custom package the labels come from the server call here. Without it they
			// are read from the version history node further down, once that node is found.
			if (CQIsCustomPackageInstalled(cmsSession)) {
				Comments = MyHttpClient.GetAnyVersionComments(cmsSession, nodePath);
			}

			if (anyVersionNodePath != null) {
				CQNode node = new CQNode(cmsSession, null, anyVersionNodePath, userID);
				// Walks up one path segment at a time, so /a/b/c becomes /a/b. It stops at the
				// first node whose type is NT_VERSIONHISTORY, or at a path that does not exist, in
				// which case no history entries are added.
				while (node.exists() && !(node.getNodeType() == CQConnectorInterface.NT_VERSIONHISTORY)) {
					node = new CQNode(cmsSession, null, node.getPath().Substring(0, node.getPath().LastIndexOf('/')), userID);
				}
				if (node.exists() && !node.getChildren().isEmpty()) {
					if (!CQIsCustomPackageInstalled(cmsSession)) {
						Comments = getAllVersionLabels(cmsSession, node);
					}
					Iterator itr = node.getChildren().iterator();
					while (itr.hasNext()) {
						string version = (string)itr.next();
						// The labels child and the root version child of the history node are
						// skipped. Every other child name is treated as a version name.
						if (!(version == CQConnectorInterface.JCR_VERSION_LABELS)) {
							if (version == CQConnectorInterface.JCR_VERSION_ROOT) {
								continue;
							}

							CQNode tempVersionNode = new CQNode(cmsSession, null, node.getPath() + "/" + version, userID);

							child = doc.createElement("node");
							child.setAttribute("isLatestVersion", "False");
							child.setAttribute("serverpath", serverPath);
							child.setAttribute("name", name);
							child.setAttribute("version", version);
							CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Property jcr:created", nodePath);
							child.setAttribute("createdon", tempVersionNode.getCreated());
							CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Property jcr:created", nodePath, true);

							// The checked-out flags on history entries are taken from the current
							// node, not from the version node, so all entries repeat the current
							// node's state.
							if (serverNode.isCheckedOut()) {
								child.setAttribute("ischeckedout", "True");
							} else {
								child.setAttribute("ischeckedout", "False");
							}

							// The label text is looked up in Comments by the version node's UUID,
							// so each version gets only the labels attached to that UUID.
							child.setAttribute("versionlabel", getVersionLabels(Comments, tempVersionNode.getUUID()));
							child.setAttribute("filetype", fileType);
							CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Is CheckedOut By Current User", nodePath);

							if (serverNode.isCheckedOutByCurrentUser()) {
								child.setAttribute("isCheckedOutByCurrentUser", "True");
							} else {
								child.setAttribute("isCheckedOutByCurrentUser", "False");
							}

							CQConnectorUtil.WriteStringToLog("{ShowVersion} Version Node Is CheckedOut By Current User", nodePath, true);
							rootElement.appendChild(child);
						}
					}
				}
			}

			javax.xml.transform.TransformerFactory transformerFactory = javax.xml.transform.TransformerFactory.newInstance();
			javax.xml.transform.Transformer transformer = transformerFactory.newTransformer();
			transformer.setOutputProperty("encoding", "utf-8");
			transformer.setOutputProperty("omit-xml-declaration", "no");
			transformer.setOutputProperty("indent", "yes");
			transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
			transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
			javax.xml.transform.dom.DOMSource source = new javax.xml.transform.dom.DOMSource(doc);
			// The output goes to a new file under the TEMP environment directory, and the caller
			// receives its path rather than the XML text.
			xmlFile = new File(generateUniqueXmlFileName(java.lang.System.getenv("TEMP")));
			javax.xml.transform.stream.StreamResult result = new javax.xml.transform.stream.StreamResult(xmlFile);
			transformer.transform(source, result);
			return xmlFile.ToString();
		} catch (System.Exception e) {
			CQConnectorUtil.WriteStackToLog(e, nodePath);
			SetErrorMessage(Throwable.instancehelper_getMessage(e));
			return null;
		}
	}

	/// <summary>
	/// Resolves dependants only when the custom package is installed and the lower-cased extension
	/// of the path is in TraverserExtension, so "Topic.XML" is checked as "xml".
	/// GetResolveOneLevelDepOnOrOf chooses the one-level search over the full breadth-first one. In
	/// every other case the pair holds an empty list and false.
	/// </summary>
	public static CustomPair CheckandGetFMDependants(string cmsSession, string parentNodePath) {
		List dependants = new ArrayList();
		bool isGetDependants = false;

		if (CQIsCustomPackageInstalled(cmsSession)) {
			string fileExtension = FilenameUtils.getExtension(parentNodePath).ToLower();
			bool isExtensionToTraverse = CQConnectorUtil.TraverserExtension.contains(fileExtension);

			if (isExtensionToTraverse) {
				if (CQConnectorUtil.GetResolveOneLevelDepOnOrOf()) {
					dependants = MyHttpClient.GetAllDependantsByBFSLevel1(cmsSession, parentNodePath);
				} else {
					dependants = MyHttpClient.GetAllDependantsByBFS(cmsSession, parentNodePath);
				}

				// A single entry is the node itself, so there is nothing to resolve.
				isGetDependants = dependants.size() > 1;
			}
		}

		CustomPair result = new CustomPair {
			value = dependants,
			key = isGetDependants
		};
		return result;
	}

	/// <summary>
	/// Does not check that the node exists before traversing. The elements collected by
	/// getDependencyData are appended under root only after the traversal has finished.
	/// </summary>
	public virtual string CRXNodeShowDependents(string cmsSession, string nodePath, bool allDependents) {
		CQConnectorUtil.WriteStringToLog("{CRXNodeShowDependents} nodePath " + nodePath);
		ClearOperationState();
		File xmlFile = null;

		try {
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQNode serverNode = new CQNode(cmsSession, null, nodePath, userID);

			javax.xml.parsers.DocumentBuilderFactory docFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
			javax.xml.parsers.DocumentBuilder docBuilder = docFactory.newDocumentBuilder();
			org.w3c.dom.Document doc = docBuilder.newDocument();
			org.w3c.dom.Element rootElement = doc.createElement("root");
			doc.appendChild(rootElement);
			CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Dependency Data", nodePath);
			// The set is passed into the traversal, which runs while the executor is active. It is
			// read here only after exitExecutor, so no traversal work is still adding to it when
			// the elements are appended.
			ConcurrentHashSet dependantsSet = new ConcurrentHashSet();
			// The executor is started before the traversal and shut down after it, also when it
			// throws. The cycle map is cleared so that the next call does not treat nodes already
			// seen here as cycles.
			initExecutor();
			try {
				getDependencyData(serverNode, cmsSession, doc, allDependents, dependantsSet);
			} finally {
				exitExecutor();
				ClearCyclicDependancyMapDep();
			}
			// The elements are created by getDependencyData on this same doc, which lets them be
			// appended to rootElement directly.
			Iterator itr = dependantsSet.iterator();

			while (itr.hasNext()) {
				org.w3c.dom.Element child = (org.w3c.dom.Element)itr.next();
				rootElement.appendChild(child);
			}

			CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Dependency Data", nodePath, true);
			javax.xml.transform.TransformerFactory transformerFactory = javax.xml.transform.TransformerFactory.newInstance();
			javax.xml.transform.Transformer transformer = transformerFactory.newTransformer();
			transformer.setOutputProperty("encoding", "utf-8");
			transformer.setOutputProperty("omit-xml-declaration", "no");
			transformer.setOutputProperty("indent", "yes");
			transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
			transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
			javax.xml.transform.dom.DOMSource source = new javax.xml.transform.dom.DOMSource(doc);
			xmlFile = new File(generateUniqueXmlFileName(java.lang.System.getenv("TEMP")));
			javax.xml.transform.stream.StreamResult result = new javax.xml.transform.stream.StreamResult(xmlFile);
			transformer.transform(source, result);
			return xmlFile.ToString();
		} catch (System.Exception e) {
			CQConnectorUtil.WriteStackToLog(e, nodePath);
			SetErrorMessage(Throwable.instancehelper_getMessage(e));
			return null;
		}
	}
	
	/// <summary>
	/// Returns null without an error when the node does not exist. Otherwise getCheckoutFiles
	/// appends its entries straight onto rootElement before the document is written out.
	/// </summary>
	public virtual string CRXNodeShowCheckout(string cmsSession, string nodePath) {
		CQConnectorUtil.WriteStringToLog("{CRXNodeShowCheckout} nodePath " + nodePath);
		ClearOperationState();
		File xmlFile = null;

		try {
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQNode serverNode = new CQNode(cmsSession, null, nodePath, userID);
			CQConnectorUtil.WriteStringToLog("{CRXNodeShowCheckout} cqRootNode " + serverNode.getPath());

			if (!serverNode.exists()) {
				return null;
			}

			javax.xml.parsers.DocumentBuilderFactory docFactory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
			javax.xml.parsers.DocumentBuilder docBuilder = docFactory.newDocumentBuilder();
			org.w3c.dom.Document doc = docBuilder.newDocument();
			org.w3c.dom.Element rootElement = doc.createElement("root");
			doc.appendChild(rootElement);
			CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Checked Out Files", nodePath);
			getCheckoutFiles(cmsSession, serverNode, doc, rootElement);
			CQConnectorUtil.WriteStringToLog("{ShowDependents} Get Checked Out Files", nodePath, true);
			javax.xml.transform.TransformerFactory transformerFactory = javax.xml.transform.TransformerFactory.newInstance();
			javax.xml.transform.Transformer transformer = transformerFactory.newTransformer();
			transformer.setOutputProperty("encoding", "utf-8");
			transformer.setOutputProperty("omit-xml-declaration", "no");
			transformer.setOutputProperty("indent", "yes");
			transformer.setOutputProperty("{http://xml.apache.org/xalan}indent-amount", "2");
			transformer.setOutputProperty("{http://xml.apache.org/xslt}indent-amount", "2");
			javax.xml.transform.dom.DOMSource source = new javax.xml.transform.dom.DOMSource(doc);
			xmlFile = new File(generateUniqueXmlFileName(java.lang.System.getenv("TEMP")));
			javax.xml.transform.stream.StreamResult result = new javax.xml.transform.stream.StreamResult(xmlFile);
			transformer.transform(source, result);
			CQConnectorUtil.WriteStringToLog("{CRXNodeShowCheckout} xmlFile " + xmlFile.ToString());
			return xmlFile.ToString();
		} catch (System.Exception e) {
			CQConnectorUtil.WriteStackToLog(e, nodePath);
			SetErrorMessage(Throwable.instancehelper_getMessage(e));
			return null;
		}
	}

	/// <summary>
	/// Runs a full-text search below a node and returns the XML built by createSearchResult. A null
	/// path or search string, a missing parent, or an empty result gives null without an error
	/// message.
	/// </summary>
	public virtual string CRXNodeShowResult(string cmsSession, string nodePath, string searchString) {
		ClearOperationState();
		try {
			if (nodePath == null || searchString == null) {
				return null;
			}

			StringBuilder queryBuilder = new StringBuilder();
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQNode serverNode = new CQNode(cmsSession, null, nodePath, userID);

			// A file-type node cannot serve as a search root, so the search moves to its parent
			// folder: /content/docs/a.pdf is searched from /content/docs.
			if (IsValidFileNodeType(serverNode.getNodeType())) {
				CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", nodePath);
				string parentNodePath = nodePath.Substring(0, nodePath.LastIndexOf('/'));
				CQNode parentNode = new CQNode(cmsSession, null, parentNodePath, userID);

				if (parentNode.exists()) {
					serverNode = parentNode;
				} else {
					return null;
				}

				CQConnectorUtil.WriteStringToLog("{ShowResult} Get Parent", nodePath, true);
			}

			// The parameters are joined with '&'. For a non-asset folder the result is
			// "p.hitwriter=full&orderby=path&path=/content/docs&fulltext=term&p.limit=-1&p.offset=0".
			// For a DAM asset, the mainasset and type parameters are placed after hitwriter.
			queryBuilder.append("p.hitwriter=full&");
			CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", nodePath);

			if (serverNode.isDamAsset()) {
				queryBuilder.append("mainasset=true&");
				queryBuilder.append("type=dam:Asset&");
			}

			CQConnectorUtil.WriteStringToLog("{ShowResult} Node allows DAM", nodePath, true);
			queryBuilder.append("orderby=path&");
			queryBuilder.append("path=" + serverNode.getPath() + "&");
			queryBuilder.append("fulltext=" + searchString + "&");
			queryBuilder.append("p.limit=-1&");
			queryBuilder.append("p.offset=0");
			CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", nodePath);
			string results = executeQuery(cmsSession, queryBuilder);
			CQConnectorUtil.WriteStringToLog("{ShowResult} Execute Query", nodePath, true);

			// A zero-length response means no hits, and the method falls through to the final
			// return null.
			if (results.Length != 0) {
				CQConnectorUtil.WriteStringToLog("{ShowResult} Create search result", nodePath);
				string xmlResult = createSearchResult(cmsSession, results);
				CQConnectorUtil.WriteStringToLog("{ShowResult} Create search result", nodePath, true);
				return xmlResult;
			}
		} catch (System.Exception e) {
			CQConnectorUtil.WriteStackToLog(e, nodePath);
			SetErrorMessage(Throwable.instancehelper_getMessage(e));
		}

		return null;
	}

	/// <summary>
	/// Metadata is fetched only for an existing DAM asset, using the node path plus
	/// CONTENT_METADATA_JSON. Any other node gives null without an error message.
	/// </summary>
	public virtual string CRXNodeShowMetadata(string cmsSession, string nodePath) {
		CQConnectorUtil.WriteStringToLog("{CRXNodeShowMetadata} nodePath " + nodePath);
		ClearOperationState();

		try {
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQNode serverNode = new CQNode(cmsSession, null, nodePath, userID);

			if (serverNode.exists() && serverNode.isDamAsset()) {
				CQConnectorUtil.WriteStringToLog("{ShowMetadata} Get Metadata Info", nodePath);
				string metadataString = MyHttpClient.GetMetaDataInfo(cmsSession, nodePath + CONTENT_METADATA_JSON, MyHttpClient._METADATA_);
				CQConnectorUtil.WriteStringToLog("{ShowMetadata} Get Metadata Info", nodePath, true);
				return metadataString;
			}
		} catch (System.Exception e) {
			CQConnectorUtil.WriteStackToLog(e, nodePath);
			SetErrorMessage(Throwable.instancehelper_getMessage(e));
		}

		return null;
	}
	
	/// <summary>
	/// Unlike the other reporting methods, this one has no exception handler, so a failure in
	/// GetMetaDataInfo reaches the caller. It requests the node path followed by ".0.json".
	/// </summary>
	public virtual string CRXNodeShowProperties(string cmsSession, string nodePath) {
		CQConnectorUtil.WriteStringToLog("{CRXNodeShowProperties} nodePath " + nodePath);
		ClearOperationState();
		return MyHttpClient.GetMetaDataInfo(cmsSession, nodePath + ".0.json", "nodeProperties.json");
	}

	public static object CRXGetNode(string cmsSession, string cmsObjectPath) {
		return null;
	}

	/// <summary>
	/// Returns false both for a node that is not a DAM asset and when any step throws; the log is
	/// the only way to tell the two apart.
	/// </summary>
	public virtual bool CQNodeSupportsDamAsset(string cmsSession, string nodePath) {
		try {
			string userID = MyHttpClient.GetUserID(cmsSession);
			CQNode serverNode = new CQNode(cmsSession, null, nodePath, userID);
			return serverNode.isDamAsset();
		} catch (System.Exception e) {
			CQConnectorUtil.WriteStackToLog(e, nodePath);
		}

		return false;
	}

	/// <summary>
	/// Returns the folder to use for a node. A folder that is not a DAM asset gives its own path,
	/// so /content/docs stays /content/docs. Any other node gives the path without its last
	/// segment, so /content/dam/pics/a.png gives /content/dam/pics. It returns null when that
	/// parent does not exist or when an exception occurs.
	/// </summary>
	public virtual string CQGetParentNode(string cmsSession, string nodePath) {
		try {
			string userID = MyHttpClient.GetUserID(cmsSession);
			string parentNodePath = null;
			CQNode serverNode = new CQNode(cmsSession, null, nodePath, userID);
			string nodeType = serverNode.getNodeType();
			// A node counts as a folder only when its type is one of these three. Every other
			// type, files included, goes the parent route.
			bool isFolder = nodeType == CQConnectorInterface.SLING_ORDERED_FOLDER || nodeType == CQConnectorInterface.NT_FOLDER || nodeType == "rep:AuthorizableFolder";
			CQConnectorUtil.WriteStringToLog("{GetParentNode} Get Parent", nodePath);

			// A DAM asset takes the parent route even when its type is one of the folder types.
			if (serverNode.isDamAsset() || !isFolder) {
				CQNode parentNode = new CQNode(cmsSession, null, nodePath.Substring(0, nodePath.LastIndexOf('/')), userID);

				if (parentNode.exists()) {
					parentNodePath = parentNode.getPath();
				}
			} else {
				parentNodePath = serverNode.getPath();
			}

			CQConnectorUtil.WriteStringToLog("{GetParentNode} Get Parent", nodePath, true);
			return parentNodePath;
		} catch (System.Exception e) {
			CQConnectorUtil.WriteStackToLog(e, nodePath);
		}

		return null;
	}
}
