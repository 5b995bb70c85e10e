using System;
using System.Collections.Generic;
using System.Text;
using org.apache.jackrabbit.commons.query;
using System.Security.Policy;
using System.Collections.Concurrent;
using System.Security.Principal;
using org.apache.jackrabbit.jcr2dav;
using System.Threading;

  using java.io;
  using java.net;
  using java.security;
  using java.util;

  using javax.jcr;
  using javax.jcr.nodetype;
  using javax.jcr.query;
  using javax.jcr.version;

  using org.apache.commons.httpclient;
  using org.apache.jackrabbit.webdav.client.methods;
  using org.apache.jackrabbit.webdav.version.report;
  using javax.jcr.@lock;
  using System.Linq;
  using org.apache.jackrabbit.webdav.version;

  public partial class CQConnectorInterface : java.lang.Object
  {             
    /**
     * Reads the Search Type And Tag information from the XML
     * @param doc
     * @param queryString
     * @param index
     */
    private void readSearchTypeAndTagSection(org.w3c.dom.Document doc, java.lang.StringBuilder queryString, int index)
    {
      // Any exception is logged and swallowed, and the method returns normally. queryString keeps
      // whatever was appended before the failure.
      try
      {               
        // Order matters: all file-type sections must be appended before the group property and the
        // index increment below, or they would end up in the tag group.
        readSection (doc, "FmDocuments", m_SearchFileTypeFmDocumentsMap, queryString, index);                
        readSection(doc, "Images", m_SearchFileTypeImagesMap, queryString, index);                
        readSection(doc, "Multimedia", m_SearchFileTypeMultimediaMap, queryString, index);                
        readSection(doc, "Documents", m_SearchFileTypeDocumentsMap, queryString, index);                
        readOtherSection(doc, "Others", m_SearchFileTypeOthersMap, queryString, index);

        // Closes the file-type group: every file-type condition appended above under this index is
        // matched against the metadata format property, and p.or makes any one of them enough.
        queryString.append(index + "_group.property=" + "jcr:content/metadata/dc:format" + "&");
        queryString.append(index + "_group.p.or=true" + "&");                                   
        // The tag group must use a fresh index so its conditions do not merge into the file-type
        // group; the caller's own index is a value copy and is not advanced by this.
        ++index;
        // Switched before the tag sections are read, so tag conditions are numbered with a
        // different prefix from the file-type ones read above.
        m_propertyIndex = 1;

        // With index 1 on entry, the file-type group closed above ends in
        // "1_group.property=jcr:content/metadata/dc:format&1_group.p.or=true&". Every tag
        // condition from here on is written under 2.
        readSection (doc, "Business", m_SearchTagBusinessMap, queryString, index);
        readSection (doc, "Industry", m_SearchTagIndustryMap, queryString, index);
        readSection (doc, "LifeStyle", m_SearchTagLifeStyleMap, queryString, index);
        readSection (doc, "Nature", m_SearchTagNatureMap, queryString, index );                
        readSection (doc, "Vectors", m_SearchTagVectorsMap, queryString, index);                
        readOtherSection(doc, "OtherTags", m_SearchTagOtherMap, queryString, index);

        // Closes the tag group the same way: any one matching tag under the tags property is
        // enough.
        queryString.append(index + "_group.property=" + "jcr:content/metadata/cq:tags" + "&");
        queryString.append(index + "_group.p.or=true" + "&");                
      }
      catch (java.lang.Exception e)
      {
        CQConnectorUtil.WriteStackToLog(getStackTrace(e));
      }
    }

    /**
     * checks if the node is a folder
     * @param session
     * @param node
     * @return
     */
    private bool nodeIsFolder(String session, CQNode node)
    {
      Boolean bRetVal = false;
      try
      {
        String type = node.getNodeType ();                
        // Only these four node types count as folders; any other type, or an exception while
        // reading it, yields false.
        if (type.Equals("rep:AuthorizableFolder") == true || type.Equals(NT_FOLDER) == true || type.Equals(SLING_FOLDER) == true || type.Equals(SLING_ORDERED_FOLDER) == true)                                 			                                                         
          bRetVal = true;                
        else
          bRetVal = false;				
      }
      catch (java.lang.Exception e)
      {
        CQConnectorUtil.WriteStackToLog(getStackTrace(e));
      }
      return bRetVal;
    }

    /**
     * This will ensure that some pref stored once by any user in root everyone do not get overwritten
     * by another user using the same pref.
     * 
     * Preference is first looked up at the path stored for the session, then one by one
     * at the following locations below the user area folder:
     * 
     * a/admin/CRX_Preference.xml
     * a/ad/admin/CRX_Preference.xml
     * a/ad/adm/admin/CRX_Preference.xml
     * 
     * @param userId
     * @return
     */
    private static CQNode userPrefNode(String cmsSession, String userId)
    {
      // An empty userId makes userId[0] throw before any candidate path is checked. The exception
      // is logged and null is returned, the same result as when no file exists.
      try
      {
        // The path saved for the session at login is tried first; the sharded user-area paths
        // below are only the fallback.
        String pathFromSession = (String) m_SessionUserPrefNodeMap.get(cmsSession);

        if (pathFromSession != null)
        {
          CQNode node = new CQNode(cmsSession, null, pathFromSession + "/" + COMMON_PREFERENCE_FILE, userId);

          if (node != null && node.exists())
          {
            return node;
          }
        }

        // Will check if the user's preference file is present or not? If not, we will then use a common one.
        // So we will first see if user specific file exists or not?

        //Will check if the file exsts at <user area>/a/admin/CRX_Preference.xml
        CQNode node1 = new CQNode(cmsSession, null, USER_AREA_FOLDER + userId[0] + "/" + userId + "/" + COMMON_PREFERENCE_FILE, userId);

        // USER_AREA_FOLDER is joined to the first letter with no separator, so it must end in "/".
        // For userId "admin" this first candidate is <user area>a/admin/ followed by the
        // preference file name.
        if (node1.exists())
        {
          return node1;
        }


        //Will check if the file exsts at <user area>/a/ad/admin/CRX_Preference.xml
        if (userId.Length > 2)
        {
          // Only reached for ids of three or more characters. For "admin" the candidate is <user
          // area>a/ad/admin/ followed by the preference file name.
          node1 = new CQNode(cmsSession, null, USER_AREA_FOLDER + userId[0] + "/" + userId[0] + userId[1] + "/" + userId + "/" + COMMON_PREFERENCE_FILE, userId);

          if (node1.exists())
          {
            return node1;
          }
        }

        //Will check if the file exsts at <user area>/a/ad/adm/admin/CRX_Preference.xml
        if (userId.Length > 3)
        {
          // Only reached for ids of four or more characters. For "admin" the candidate is <user
          // area>a/ad/adm/admin/ followed by the preference file name.
          node1 = new CQNode(cmsSession, null, USER_AREA_FOLDER + userId[0] + "/" + userId[0] + userId[1] + "/" + userId[0] + userId[1] + userId[2]  + "/" + userId + "/" + COMMON_PREFERENCE_FILE, userId);

          if (node1.exists())
          {
            return node1;
          }
        }
      }
      catch (Exception e)
      {
        CQConnectorUtil.WriteStackToLog(e);
      }

      // Null means no preference file was found, or the lookup failed; callers fall back to the
      // shared everyone folder.
      return null;
    }

    private static void setLockTockenInfo(String cmsSession, String userId, List lockTokenList)
    {
      try
      {        
        // userPrefNode also returns null when its own lookup throws. In that case the tokens are
        // written to the common everyone file rather than skipped.
        CQNode userNode = userPrefNode(cmsSession, userId);

        CQConnectorUtil.WriteStringToLog("Set Lock TOKEN preference");
        // With a user-specific file the tokens are written there; otherwise they go to the common
        // file under the everyone folder, keyed by userId so one user's entry does not overwrite
        // another's.
        if (userNode != null && userNode.exists())
        {
          MyHttpClient.SetUserFMPreferneceInfo(cmsSession, userNode.getPath(), lockTokenList);
        }
        else
        {
          CQNode comNode = new CQNode(cmsSession, null, COMMON_EVERYONE_FOLDER + "/" + COMMON_PREFERENCE_FILE, userId);
          MyHttpClient.SetUserFMPreferneceInfo(cmsSession, comNode.getPath(), userId, lockTokenList);
        }
      }
      catch (Exception e)
      {
        CQConnectorUtil.WriteStackToLog(e);
      }
    }

    private static List readTokenInfo(String cmsSession, String userId)
    {              
      return getLockTokenInfo(cmsSession, userId);
    }

    /**
     * This method is used to lock node in the Repo
     */
    private static String lockNode(String cmsSession, String nodePath, String userId, Boolean ignoreLockTokens)
    {
      // When lock tokens are ignored, a non-null but empty token still counts as success;
      // otherwise an empty token is treated as failure and returned as null.
      CQConnectorUtil.WriteStringToLog("lockNode : Trying to lock node" , nodePath);
      String token = MyHttpClient.LockNode(cmsSession, nodePath, userId, ignoreLockTokens);
      CQConnectorUtil.WriteStringToLog("lockNode :: " + token);
      if (!ignoreLockTokens)
      {
        if (token != null && !String.IsNullOrEmpty(token))
        {
          CQConnectorUtil.WriteStringToLog("Lock Succeded with token: " + token, nodePath);
        }
        else
        {
          CQConnectorUtil.AlwaysWriteStringToLog("Lock Failed", nodePath);
          token = null;
        }
      }
      else
      {
        if (token != null)
        {
          CQConnectorUtil.WriteStringToLog("Lock Succeded without token", nodePath);
        }
        else
        {
          CQConnectorUtil.WriteStringToLog("Lock Failed", nodePath);
          token = null;
        }
      }
      // Null always means the lock failed; callers must check for it.
      return token;
    }

    /**
     * Translates a file path into a CQ path
     * @param cmsSession
     * @param filePath
     * @return
     */
    private String getCmsFilePathFromFilePath(String cmsSession, String filePath)
    {                        
      // The path must begin with this session's user area; any other path maps to an empty string
      // rather than a repository path.
      if (filePath.StartsWith((String) CQConnectorUtil.m_sessionUserAreaMap.get(cmsSession), StringComparison.Ordinal))
      {                
        // The prefix test is ordinal, so the user area must match in case and separator style
        // exactly. The substring then removes exactly that many characters before the separators
        // are normalised.
        String cmsPath = filePath.Substring(((String) CQConnectorUtil.m_sessionUserAreaMap.get(cmsSession)).Length);
        cmsPath = cmsPath.Replace('\\', '/');

        string[] parts = null;
        // A trailing separator is trimmed so it does not produce an empty last segment.
        parts = cmsPath.TrimEnd('/').Split('/');                
        // Reused as the result. When nothing follows the working folder, as for "C:\cq\s1" itself,
        // the loop adds no segment and the empty string comes back. That is the same value as for
        // a path outside the user area.
        cmsPath = "";

        // The first two segments after the user area, the empty one before the leading separator
        // and the session's working folder, are dropped. For example, with the user area "C:\cq"
        // the file "C:\cq\s1\content\a.fm" becomes "/s1/content/a.fm" after the replace, giving
        // the segments "", "s1", "content", "a.fm", and the result "/content/a.fm".
        for (int i=2 ; i < parts.Length; ++i)
        {                  
          cmsPath = cmsPath + "/";                                  
          cmsPath = cmsPath + parts[i];                  
        }

        return cmsPath;                
      }
      return "";
    }
    /****************************************************************************************/
    /*          JNI Interface Operations                                                    */
    /****************************************************************************************/

    public CQConnectorInterface()
    {
      // Sets the default locale for the whole Java runtime in this process, not just this
      // instance, so number and text formatting does not depend on the user's machine.
      Locale.setDefault(new Locale("en", "US"));
    }


    /**
     *  Returns the CQ Application Data Diretory
     *  @return
     */
    public virtual String GetCQApplicationDataDir(String session)
    {
      CQConnectorUtil.WriteStringToLog("{GetCQApplicationDataDir} : key" + CQConnectorUtil.getWorkingApplicationDir(session).getPath());            
      return CQConnectorUtil.getWorkingApplicationDir(session).getPath();			
    }

    /**
     * Connects with the CRX repository
     * @param server: 
     * @param userName:
     * @param password:
     * @param workSpace:
     * @param isDebugLogOn
     * @return
     */
    public virtual Boolean CreateCRXSession(String name, String server,
      String userName, String password, String workSpace, String userArea,
      Boolean isDebugLogOn, Boolean isResolveOneLevelDepOn,
      Boolean isCheckinWithDep)
    {      
      CQConnectorUtil.AlwaysWriteStringToLog("{CreateCRXSession} :");
      // Clears any error left over from an earlier operation so a failure here reports its own
      // message.
      ClearOperationState();
      try
      {            
        CQConnectorUtil.SetDebugLogOnOrOff(isDebugLogOn);
        CQConnectorUtil.SetResolveOneLevelDepOnOrOf(isResolveOneLevelDepOn);        
        CQConnectorUtil.SetCheckInWithDep(isCheckinWithDep);

        CQConnectorUtil.WriteStringToLog("{CreateSession} Login");
        String cmsSessionName = name;
        CQConnectorUtil.WriteStringToLog("{CreateSession} Login", true);

        CQConnectorUtil.WriteStringToLog("{CreateSession} : cmsSession" + name);
        // Creates this session's local working folder before any network work, using the
        // lower-cased session name.
        CQConnectorUtil.createCRXApplicationDir(cmsSessionName, userArea, name.ToLower());
        CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} : createCRXApplicationDir " + userArea + " " + name.ToLower());

        // A malformed server string throws here and lands in the catch below. That catch clears
        // the connection fields, records the message and returns false.
        java.net.URL url = new java.net.URL(server);
        // getPort returns -1 when the URL has no explicit port, which gives a server string ending
        // in ":-1"; InitHttpClient reads that back as port -1, the scheme's default port.
        int port = url.getPort();

        // Keeps only the protocol, host and port; any path or query in the given server URL is
        // dropped.
        m_server = url.getProtocol() + "://" + url.getHost() + ":" + java.lang.Integer.toString(port);            

        CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} : server " + m_server);

        CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} Init HttpClient");

        // On failure here m_server is left set, unlike the exception path below, which clears it.
        if (MyHttpClient.InitHttpClient(cmsSessionName, m_server, userName, password, workSpace) == false)
        {          
          CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} Init HttpClient", true);
          return false;
        }

        CQConnectorUtil.WriteStringToLog("{CreateSession} Init HttpClient", true);
        CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} Repository is CQ");
        RepositoryIsCQ (cmsSessionName);
        CQConnectorUtil.AlwaysWriteStringToLog("{CreateSession} Repository is CQ", true);

        // setup class members for multi-session support
        m_rep = null;            
        // Unlike the preference map below, which is keyed by session name, these fields hold one
        // value shared by every session on this instance.
        m_SortChildren = false;

        // Stores the preference path for this session so userPrefNode can look it up first.
        m_SessionUserPrefNodeMap.put(cmsSessionName, MyHttpClient.GetPreferenceNodePath(cmsSessionName, userName));

        return true;
      }
      catch (java.lang.Exception e)
      {
        // Clears the shared connection fields so a failed login leaves no half-set server behind.
        m_rep = null;
        m_server = null;
        SetErrorMessage(e.getMessage());
        CQConnectorUtil.WriteStackToLog(e);
      }
      return false;
    }

    /**
     * Use this method to check if server path is cq server, just default code
     * executes code assuming server to be cq
     * @param server
     * @return
     */
    public virtual Boolean CheckIfServerIsRunning (String server)
    {
      try
      {
        // Any failure to build or reach the repository is logged and reported as false, never
        // rethrown.
        Jcr2davRepositoryFactory factory = new Jcr2davRepositoryFactory();
        HashMap parameters = new HashMap();

        parameters.put("org.apache.jackrabbit.repository.uri", server);
        CQConnectorUtil.WriteStringToLog("{Get Repository}");
        // Stores the repository in the shared field as a side effect; CreateCRXSession later
        // resets it to null.
        m_rep = factory.getRepository(parameters);
        CQConnectorUtil.WriteStringToLog("{Get Repository}", true);
        return m_rep != null ? true : false;
      }
      catch (java.lang.Exception e)
      {
        CQConnectorUtil.WriteStackToLog(e);
      }
      return false;
    }

    public virtual Boolean CRXNodeRefresh(String cmsSession, String nodePath)
    {
      try
      {
        CQConnectorUtil.WriteStringToLog("{CRXNodeRefresh}"+ cmsSession + " " + nodePath);
        // The node is looked up as the user tied to this session, not as a user chosen by the
        // caller.
        CQNode  cqNode = new CQNode(cmsSession, null, nodePath, MyHttpClient.GetUserID(cmsSession));
        CQConnectorUtil.WriteStringToLog("{CRXNodeRefresh} cq node is " + cqNode.getName() + " " + cqNode.getPath());

        if(cqNode.exists() == true)
        {
          CQConnectorUtil.WriteStringToLog("{CRXNodeRefresh} cq node is exsists" + cqNode.getName() + " " + cqNode.getPath());
          return true;
        }
      }
      catch (java.lang.Exception e)
      {                
        CQConnectorUtil.WriteStackToLog(e, nodePath);
        // If checking the node throws, the session is refreshed instead and its result is
        // returned, so true can mean the session recovered rather than that the node exists.
        return CRXSessionRefresh(cmsSession);
      }
      // Reached when the node is absent without an exception. The session is not refreshed in that
      // case.
      return false;
    }

    public virtual void setResolveLevelOneDep(Boolean newval)
    {
      CQConnectorUtil.SetResolveOneLevelDepOnOrOf(newval);
    }

    public virtual Boolean CRXIsNode(String cmsSession, String nodePath)
    {      
      try
      {
        // PathExists is called twice, once for the log and once for the result, so the logged
        // value may differ from the one returned.
        CQConnectorUtil.WriteStringToLog("{CRXIsNode} : nodePath " + nodePath + " PathExists" + MyHttpClient.PathExists(cmsSession, nodePath));
        return MyHttpClient.PathExists(cmsSession, nodePath) ;                
      }
      catch (java.lang.Exception e)
      {
        CQConnectorUtil.WriteStackToLog(e, nodePath);
      }
      return false;
    }    

    public virtual Boolean CQReadPreference (String prefFileName, String appDataPrefFile)
    {
      try
      {
        // Cached preference document state is cleared first so a failed read cannot leave an older
        // document in use.
        m_document = null;
        m_element = null;

        CQConnectorUtil.WriteStringToLog("{Read Preference}" + appDataPrefFile + " " + prefFileName);
        bool preferenceRead = readPreference(prefFileName, appDataPrefFile);
        CQConnectorUtil.WriteStringToLog("{Read Preference}", true);
        return preferenceRead;                
      }
      catch (java.lang.Exception e)
      {
        CQConnectorUtil.WriteStackToLog(e);
        SetErrorMessage(e.getMessage());
      }
      return false;
    }
    
    /**
     * Builds the advanced search query from the query file, executes it
     * and returns the search result.
     * @param cmsSession
     * @param queryFile
     * @return
     */
    public virtual String CQAdvanceSearchQueryExec(String cmsSession, String queryFile)
    {
      // Clears the previous error so that a message set by the catch below belongs to this search
      // alone.
      ClearOperationState();
      try
      {
        CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Builder");
        java.lang.StringBuilder queryString = buildQuery(queryFile);
        CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Builder", true);

        // An empty query means the query file gave nothing to search for; null is returned without
        // calling the server.
        if (queryString == null || queryString.length() == 0)
        {
          return null;
        }

        CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Execute");
        String nodeList = executeQuery(cmsSession, queryString);
        CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query Execute", true);

        // An empty or null result list also returns null, the same as a failure, though no error
        // message is set in that case.
        if (!String.IsNullOrEmpty(nodeList))
        {
          CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query - Search Result");
          String searchResult = createSearchResult(cmsSession, nodeList);
          CQConnectorUtil.WriteStringToLog("{AdvanceSearch} Query - Search Result", true);
          return searchResult;
        }
      }
      catch (java.lang.Exception e)
      {
        CQConnectorUtil.WriteStackToLog(e);
        SetErrorMessage(e.getMessage());
      }
      return null;
    }

    public virtual String GetRootNode(String cmsSession)
    {
      CQConnectorUtil.WriteStringToLog ("{GetRootNode}");
      ClearOperationState();
      // A fixed root marker is returned; no server call is made.
      return "/:/";			
    }
  }
