/*
 * Static helpers shared by the connector: a process-wide log that appends timed start and end
 * entries to a dated file under the user's APPDATA folder, per-session working and view-only
 * folders, a relative-path calculator, and small file and list utilities. Settings such as debug
 * logging, dependency handling and lock messages live in static fields that setters write and
 * getters read. Log calls flow from the WriteStringToLog and AlwaysWriteStringToLog overloads into
 * WriteStringToLogImpl, which pairs start and end entries through dateStack and appends through
 * writeStringToFile under logLock. The session folder getters and cleanUp depend on
 * createCRXApplicationDir having recorded the session first.
 */
using System;
using java.io;
using java.lang;
using java.nio;
using java.nio.channels;
using java.nio.charset;
using java.text;
using java.util;
using org.apache.commons.io;
using Exception = System.Exception;
using Object = java.lang.Object;
using String = java.lang.String;
using Thread = java.lang.Thread;

public class CQConnectorUtil : Object
{
	public CQConnectorUtil()
	{
	}

    /// <summary>
    /// The body is empty, but calling it references the class, so the static field initializers and
    /// static constructor run if they have not yet.
    /// </summary>
    public static void EnsureInitialized() { }

	public static bool GetDebugLogOnOrOff()
	{
		return CQConnectorUtil.DEBUGLOGGING;
	}

	public static bool GetResolveOneLevelDepOnOrOf()
	{
		return CQConnectorUtil.ResolveOneLevelDepOn;
	}

	public static bool GetCheckInWithDep()
	{
		return CQConnectorUtil.CheckinWithDep;
	}

	public static string GetNodeIsLockedMessage()
	{
		return CQConnectorUtil.m_msgNodeIsLocked;
	}

	public static string GetNodeNameHasInvalidCharsMsg()
	{
		return CQConnectorUtil.m_msgNodeNameHasInvalidChars;
	}

	public static string GetDefaultUserArea()
	{
		return CQConnectorUtil.userAreaDir;
	}

	public static bool IsLockUnLockMenuEnabled()
	{
		return CQConnectorUtil.m_enableExplicitLockUnlockMenus;
	}

    /// <summary>
    /// Writes a separator line and then either a start entry, pushing the current time, or an end
    /// entry, popping the newest pushed time to report a duration. Example: a start followed by an
    /// end 250 ms later writes "end = (...), duration = (250 ms))".
    /// </summary>
    public static void WriteStringToLogImpl(string message, string nodePath, bool end, bool always)
	{
		// The always flag bypasses m_enableLogging; the DEBUGLOGGING gate is applied earlier, by
		// the non-Always overloads.
		if (CQConnectorUtil.m_enableLogging || always)
		{
			// Every failure, including popping an empty dateStack, is swallowed, so logging never
			// throws to its caller.
			try
			{
				SimpleDateFormat dateFormatFull = new SimpleDateFormat("dd/MM/yyyy HH:mm:ss");
				java.util.Date date = new java.util.Date();
				string dateUsed = dateFormatFull.format(date);
				// date only feeds the printed text; localTime is the value pushed or subtracted
				// for the duration.
				java.util.Date localTime = CQConnectorUtil.GetLocalTime();
				string path = "";
				string msg = "[AEM]";
				msg = msg + " [Thread = " + Thread.currentThread().getId() + "]";
				if (!String.instancehelper_isEmpty(nodePath))
				{
					path = " [" + nodePath + "]";
				}
				// The separator is written before every entry, so an end with no matching start
				// still leaves this line in the log.
				CQConnectorUtil.writeStringToFile(CQConnectorUtil.filenameToUse, "=======================================================================================================================================================================================================\n");
				if (!end)
				{
					CQConnectorUtil.writeStringToFile(CQConnectorUtil.filenameToUse, msg + path + message + " start = (" + dateUsed + ") \n");
					CQConnectorUtil.dateStack.push(localTime);
				}
				else
				{
					// dateStack is last-in first-out and shared by all threads, so an end always
					// pairs with the newest unpopped start, whichever call pushed it.
					Date startTime = (Date)CQConnectorUtil.dateStack.pop();
					CQConnectorUtil.writeStringToFile(CQConnectorUtil.filenameToUse, msg + path + message + " end = (" + dateUsed + "), duration = (" + (localTime.getTime() - startTime.getTime()) + " ms)) \n");
				}
			}
			catch (Exception)
			{
			}
		}
	}

	public static void AlwaysWriteStringToLog(string message, string nodePath)
	{
		CQConnectorUtil.WriteStringToLogImpl(message, nodePath, false, true);
	}

	/// <summary>
	/// Records the session's folder name and user area before creating the folder, so the folder
	/// getters and cleanUp can rebuild the path from the session key alone.
	/// </summary>
	public static void createCRXApplicationDir(string cmsSession, string userArea, string Name)
	{
		// An empty userArea falls back to the current userAreaDir, which SetUserArea may have
		// changed.
		string localUserArea;
		if (!String.instancehelper_isEmpty(userArea))
		{
			localUserArea = userArea;
		}
		else
		{
			localUserArea = CQConnectorUtil.userAreaDir;
		}
		string appDataDir = localUserArea + "\\" + Name;
		File applicationDir = new File(appDataDir);
		// The map entries are stored even if mkdirs below fails.
		CQConnectorUtil.m_sessionConnNameMap.put(cmsSession, Name);
		CQConnectorUtil.m_sessionUserAreaMap.put(cmsSession, localUserArea);
		if (!applicationDir.exists())
		{
			applicationDir.mkdirs();
		}
	}

	public static File getWorkingApplicationDir(string cmsSession)
	{
		// For a session never registered, both lookups are null and C# concatenation treats them
		// as empty, so the path becomes a lone "\".
		string appDataDir = ((string)CQConnectorUtil.m_sessionUserAreaMap.get(cmsSession)) + "\\" + ((string)CQConnectorUtil.m_sessionConnNameMap.get(cmsSession));
		return new File(appDataDir);
	}

	public static File getViewOnlyApplicationDir(string cmsSession)
	{
		// The view-only folder is a sibling of the working folder, named with a "_viewOnly"
		// suffix.
		string appDataDir = ((string)CQConnectorUtil.m_sessionUserAreaMap.get(cmsSession)) + "\\" + ((string)CQConnectorUtil.m_sessionConnNameMap.get(cmsSession)) + "_viewOnly";
		return new File(appDataDir);
	}

	public static void cleanUp(string cmsSession)
	{
		string viewOnlyFolder = ((string)CQConnectorUtil.m_sessionUserAreaMap.get(cmsSession)) + "\\" + ((string)CQConnectorUtil.m_sessionConnNameMap.get(cmsSession)) + "_viewOnly";
		File f = new File(viewOnlyFolder);
		if (f.exists())
		{
			// File.delete removes a directory only when it is empty, and its result is ignored.
			f.delete();
		}
	}

	/// <summary>
	/// Runs after the field initializers below, which execute in textual order.
	/// </summary>
	static CQConnectorUtil()
	{
		// Logging starts enabled, but the WriteStringToLog overloads also need DEBUGLOGGING, which
		// starts false, so only the Always variants and stack writes log by default.
		CQConnectorUtil.m_enableLogging = true;
		CQConnectorUtil.m_enableExplicitLockUnlockMenus = false;
		CQConnectorUtil.m_sessionConnNameMap = new HashMap();
		CQConnectorUtil.m_sessionUserAreaMap = new HashMap();
		CQConnectorUtil.m_sessionCustomPackageInstalledMap = new HashMap();
		CQConnectorUtil.m_sessionIgnoreLockTokensMap = new HashMap();
		CQConnectorUtil.FILELOCKEDSTRING = "locked";
		CQConnectorUtil.FILEUNLOCKEDSTRING = "unlocked";
		CQConnectorUtil.NULLSTRING = "null";
		CQConnectorUtil.OWNERSTATUSSEPARATOR = ":";
		CQConnectorUtil.EMPTYSTRING = "";
		CQConnectorUtil.DEBUGLOGGING = false;
		CQConnectorUtil.ResolveOneLevelDepOn = false;
		CQConnectorUtil.CheckinWithDep = false;
		// Extensions are stored without a leading dot.
		CQConnectorUtil.TraverserExtension = new java.util.ArrayList(Arrays.asList(new string[]
		{
			"ditamap",
			"dita",
			"xml",
			"ditaval",
			"bookmap"
		}));
	}

	/// <summary>
	/// If APPDATA is unset, the null is concatenated as empty and the path starts with "\".
	/// </summary>
	private static string userAreaDir = System.Environment.GetEnvironmentVariable("APPDATA") + "\\Adobe\\FrameMaker\\CQ";

	/// <summary>
	/// Holds one start time per open start entry; ClearLogStack empties it.
	/// </summary>
	public static Stack dateStack = new Stack();

	public static bool m_enableLogging;

	public static bool m_enableExplicitLockUnlockMenus;

	/// <summary>
	/// Keyed by the session string passed to createCRXApplicationDir.
	/// </summary>
	internal static HashMap m_sessionConnNameMap;

	internal static HashMap m_sessionUserAreaMap;

	internal static HashMap m_sessionCustomPackageInstalledMap;

	internal static HashMap m_sessionIgnoreLockTokensMap;

	/// <summary>
	/// Null until SetNodeIsLockedMessage is called.
	/// </summary>
	private static string m_msgNodeIsLocked;

	private static string m_msgNodeNameHasInvalidChars;

	private static string m_CurrentDate;

	/// <summary>
	/// Built before any date is known, so the date part is empty until SetCurrentDateAndLogFile
	/// rebuilds this name.
	/// </summary>
	private static string fileNameNew = System.Environment.GetEnvironmentVariable("APPDATA") + "\\Adobe\\FrameMaker\\CQ\\cqconnectorj_" + CQConnectorUtil.m_CurrentDate + ".log";

	private static string fileNameOld = System.Environment.GetEnvironmentVariable("APPDATA") + "\\Adobe\\FrameMaker\\CQ\\cqconnectorj.log";

	/// <summary>
	/// The undated name is used only until the first log write, which calls
	/// SetCurrentDateAndLogFile.
	/// </summary>
	private static string filenameToUse = CQConnectorUtil.fileNameOld;

	/// <summary>
	/// Must stay below filenameToUse, because field initializers run in textual order and
	/// filenameToUse would otherwise still be null here.
	/// </summary>
	private static File logFile = new File(CQConnectorUtil.filenameToUse);

	/// <summary>
	/// Guards the log writes; logFile itself is replaced before each write.
	/// </summary>
	private static readonly Object logLock = new Object();

	public static string FILELOCKEDSTRING;

	public static string FILEUNLOCKEDSTRING;

	public static string NULLSTRING;

	public static string OWNERSTATUSSEPARATOR;

	public static string EMPTYSTRING;

	public static bool DEBUGLOGGING;

	public static bool ResolveOneLevelDepOn;

	public static bool CheckinWithDep;

	public static List TraverserExtension;

	[System.Serializable]
	internal class NoCommonPathFoundException : RuntimeException
    {
        internal NoCommonPathFoundException(string msg) : base(msg)
        {
        }

        protected NoCommonPathFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

	/// <summary>
	/// Writes a start entry only when DEBUGLOGGING is on, and then only if m_enableLogging is also
	/// on.
	/// </summary>
	public static void WriteStringToLog(string message)
	{
		if (CQConnectorUtil.DEBUGLOGGING)
		{
			CQConnectorUtil.WriteStringToLogImpl(message, "", false, false);
		}
	}

	public static void WriteStringToLog(string message, string nodePath)
	{
		if (CQConnectorUtil.DEBUGLOGGING)
		{
			CQConnectorUtil.WriteStringToLogImpl(message, nodePath, false, false);
		}
	}

	public static void WriteStringToLog(string message, bool end)
	{
		if (CQConnectorUtil.DEBUGLOGGING)
		{
			CQConnectorUtil.WriteStringToLogImpl(message, "", end, false);
		}
	}

	public static void WriteStringToLog(string message, string nodePath, bool end)
	{
		if (CQConnectorUtil.DEBUGLOGGING)
		{
			CQConnectorUtil.WriteStringToLogImpl(message, nodePath, end, false);
		}
	}

	/// <summary>
	/// Ignores DEBUGLOGGING; still writes a start entry, so it pushes onto dateStack.
	/// </summary>
	public static void AlwaysWriteStringToLog(string message)
	{
		CQConnectorUtil.WriteStringToLogImpl(message, "", false, true);
	}

	public static void AlwaysWriteStringToLog(string message, bool end)
	{
		CQConnectorUtil.WriteStringToLogImpl(message, "", end, true);
	}

	public static void AlwaysWriteStringToLog(string message, string nodePath, bool end)
	{
		CQConnectorUtil.WriteStringToLogImpl(message, nodePath, end, true);
	}

	public static void WriteStackToLog(Exception t)
	{
		CQConnectorUtil.WriteStackToLog(t, "");
	}

	public static void WriteStackToLog(string message)
	{
		CQConnectorUtil.WriteStringToLogStack(message, "");
	}

	/// <summary>
	/// The trace is logged as an always-written start entry, so each call also pushes a time onto
	/// dateStack.
	/// </summary>
	public static void WriteStackToLog(Exception t, string nodePath)
	{
		string trace = CQConnectorUtil.getStackTrace(t);
		CQConnectorUtil.WriteStringToLogStack(trace, nodePath);
	}

	/// <summary>
	/// Returns the path of targetPath as seen from basePath, using "/" or "\" only. Returns null
	/// for any other separator, when the first path parts differ, or on any exception. Example with
	/// "\": target C:\a\b\c.txt and base C:\a\d\e.txt share C:\a\; the base is a file, so one "..\"
	/// is added, giving ..\b\c.txt. A base that holds the target keeps the separator after it:
	/// base C:\w gives \content\a.dita for C:\w\content\a.dita, which check-in takes as the node path.
	/// </summary>
	public static string getRelativePath(string targetPath, string basePath, string pathSeparator)
	{
		try
		{
			// Collapses "." and ".." segments and drops any trailing separator before the parts
			// are compared.
			string normalizedTargetPath = FilenameUtils.normalizeNoEndSeparator(targetPath);
			string normalizedBasePath = FilenameUtils.normalizeNoEndSeparator(basePath);
			if (String.instancehelper_equals(pathSeparator, "/"))
			{
				normalizedTargetPath = FilenameUtils.separatorsToUnix(normalizedTargetPath);
				normalizedBasePath = FilenameUtils.separatorsToUnix(normalizedBasePath);
			}
			else if (String.instancehelper_equals(pathSeparator, "\\"))
			{
				normalizedTargetPath = FilenameUtils.separatorsToWindows(normalizedTargetPath);
				normalizedBasePath = FilenameUtils.separatorsToWindows(normalizedBasePath);
			}
			else
			{
				return null;
			}
			// The separator is quoted because split takes a regex, and a lone "\" is an incomplete
			// regex escape.
			string[] baseParts = String.instancehelper_split(normalizedBasePath, java.util.regex.Pattern.quote(pathSeparator));
			string[] targetParts = String.instancehelper_split(normalizedTargetPath, java.util.regex.Pattern.quote(pathSeparator));
			StringBuffer common = new StringBuffer();
			int commonIndex = 0;
			// Parts are compared without regard to case, so "C:\A" and "c:\a" share both parts.
			while (commonIndex < targetParts.Length && commonIndex < baseParts.Length && String.instancehelper_equalsIgnoreCase(targetParts[commonIndex], baseParts[commonIndex]))
			{
				// The final base part gets no trailing separator, which is why a base that holds
				// the target leaves the separator at the start of the result.
				if (commonIndex == baseParts.Length - 1)
				{
					common.append(targetParts[commonIndex]);
				}
				else
				{
					common.append(targetParts[commonIndex] + pathSeparator);
				}
				commonIndex++;
			}
			if (commonIndex == 0)
			{
				return null;
			}
			// A base that does not exist counts as a file unless the caller's basePath ends with
			// the separator.
			bool baseIsFile = true;
			File baseResource = new File(normalizedBasePath);
			if (baseResource.exists())
			{
				baseIsFile = baseResource.isFile();
			}
			else if (String.instancehelper_endsWith(basePath, pathSeparator))
			{
				baseIsFile = false;
			}
			StringBuffer relative = new StringBuffer();
			if (baseParts.Length != commonIndex)
			{
				// Example: base C:\a\d\e as an existing folder has 4 parts with 2 in common, so
				// two "..\" are added; as a file it would get one.
				int numDirsUp = baseIsFile ? baseParts.Length - commonIndex - 1 : baseParts.Length - commonIndex;
				for (int i = 0; i < numDirsUp; i++)
				{
					relative.append(".." + pathSeparator);
				}
			}
			// Everything in the normalized target after the common prefix's length is appended;
			// for C:\a\ that cuts 5 characters.
			relative.append(String.instancehelper_substring(normalizedTargetPath, common.length()));
			return relative.toString();
		}
		catch (Exception)
		{
			return null;
		}
	}

	/// <summary>
	/// Discards start times left by starts that never got an end.
	/// </summary>
	public static void ClearLogStack()
	{
		CQConnectorUtil.dateStack.clear();
	}

	/// <summary>
	/// Appends each element followed by a tab, including the last, so ["a", "b"] gives "a\tb\t" and
	/// an empty list gives "". A null list or a non-string element is logged with its stack trace
	/// and gives "".
	/// </summary>
	public static string ListToString(List @in)
	{
		string result;
		try
		{
			StringBuilder stringBuffer = new StringBuilder();
			Iterator iterator = @in.iterator();
			while (iterator.hasNext())
			{
				string line = (string)iterator.next();
				stringBuffer.append(line);
				stringBuffer.append("\t");
			}
			result = stringBuffer.toString();
		}
		catch (Exception t)
		{
			CQConnectorUtil.WriteStackToLog(t);
			result = "";
		}
		return result;
	}

	public static string ArrayListToString(ArrayList @in)
	{
		string result;
		try
		{
			StringBuilder stringBuffer = new StringBuilder();
			Iterator iterator = @in.iterator();
			while (iterator.hasNext())
			{
				string line = (string)iterator.next();
				stringBuffer.append(line);
				stringBuffer.append("\t");
			}
			result = stringBuffer.toString();
		}
		catch (Exception t)
		{
			CQConnectorUtil.WriteStackToLog(t);
			result = "";
		}
		return result;
	}

	/// <summary>
	/// Same as ArrayListToString, but each element must be a CQFileNode, and its getFile() value is
	/// what is written.
	/// </summary>
	public static string ArrayListToStringNode(ArrayList @in)
	{
		string result;
		try
		{
			StringBuilder stringBuffer = new StringBuilder();
			Iterator iterator = @in.iterator();
			while (iterator.hasNext())
			{
				CQFileNode node = (CQFileNode)iterator.next();
				stringBuffer.append(node.getFile());
				stringBuffer.append("\t");
			}
			result = stringBuffer.toString();
		}
		catch (Exception t)
		{
			CQConnectorUtil.WriteStackToLog(t);
			result = "";
		}
		return result;
	}

	public static void SetNodeNameHasInvalidCharsMsg(string message)
	{
		CQConnectorUtil.m_msgNodeNameHasInvalidChars = message;
	}

	public static void SetNodeIsLockedMessage(string message)
	{
		CQConnectorUtil.m_msgNodeIsLocked = message;
	}

	/// <summary>
	/// Rebuilds the log file name from today's date, as cqconnectorj_yyyy-MM-dd.log. The two names
	/// always differ by the underscore and date, so the branch runs on every call and each log
	/// write picks up a date change.
	/// </summary>
	public static void SetCurrentDateAndLogFile()
	{
		SimpleDateFormat dateFormatFull = new SimpleDateFormat("yyyy-MM-dd");
		CQConnectorUtil.m_CurrentDate = dateFormatFull.format(Calendar.getInstance().getTime());
		if (!String.instancehelper_equals(CQConnectorUtil.fileNameOld, CQConnectorUtil.fileNameNew))
		{
			CQConnectorUtil.fileNameNew = System.Environment.GetEnvironmentVariable("APPDATA") + "\\Adobe\\FrameMaker\\CQ\\cqconnectorj_" + CQConnectorUtil.m_CurrentDate + ".log";
			CQConnectorUtil.filenameToUse = CQConnectorUtil.fileNameNew;
			CQConnectorUtil.logFile = new File(CQConnectorUtil.filenameToUse);
		}
	}

	/// <summary>
	/// Writes as an always-logged start entry, so it pushes a time onto dateStack that a later end
	/// call would pop.
	/// </summary>
	public static void WriteStringToLogStack(string message, string nodePath)
	{
		CQConnectorUtil.WriteStringToLogImpl(message, nodePath, false, true);
	}

	private static java.util.Date GetLocalTime()
	{
		Calendar calendar = Calendar.getInstance();
		calendar.getTime();
		return calendar.getTime();
	}

	/// <summary>
	/// Renders the exception's full stack trace into a string.
	/// </summary>
	private static string getStackTrace(Exception t)
	{
		StringWriter stringWriter = new StringWriter();
		Throwable.instancehelper_printStackTrace(t, new PrintWriter(stringWriter));
		return stringWriter.toString();
	}

	/// <summary>
	/// FileUtils.forceDelete also removes directories with their contents. The failure message
	/// needs DEBUGLOGGING, but the stack trace is always written.
	/// </summary>
	public static void deleteLocalFile(string fileName)
	{
		try
		{
			File file = new File(fileName);
			if (file.exists())
			{
				FileUtils.forceDelete(file);
			}
		}
		catch (Exception t)
		{
			CQConnectorUtil.WriteStringToLog("  {deleteLocalFile} failed", fileName);
			CQConnectorUtil.WriteStackToLog(t);
		}
	}

	/// <summary>
	/// Deletion is deferred to the runtime's exit, not done now; failures are ignored.
	/// </summary>
	public static void deleteTempFile(string fileName)
	{
		try
		{
			File file = new File(fileName);
			if (file.exists())
			{
				file.deleteOnExit();
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// A failure is logged only when DEBUGLOGGING is on.
	/// </summary>
	public static void makeLocalFileReadOnly(string fileName)
	{
		try
		{
			File file = new File(fileName);
			if (file.exists())
			{
				file.setReadOnly();
			}
		}
		catch (Exception)
		{
			CQConnectorUtil.WriteStringToLog("  {makeLocalFileReadOnly} failed", fileName);
		}
	}

	/// <summary>
	/// Appends data to any named file, creating it first when absent, without taking logLock; all
	/// errors are swallowed.
	/// </summary>
	public static void WriteStringToFile(string fName, string data)
	{
		try
		{
			File file = new File(fName);
			if (!file.exists())
			{
				file.createNewFile();
			}
			FileWriter fw = new FileWriter(file.getAbsoluteFile(), true);
			BufferedWriter bw = new BufferedWriter(fw);
			try
			{
				bw.write(data);
			}
			finally
			{
				bw.close();
				fw.close();
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// The fileName argument is not read: the target is logFile, whose name is refreshed first from
	/// today's date.
	/// </summary>
	private static void writeStringToFile(string fileName, string data)
	{
		CQConnectorUtil.SetCurrentDateAndLogFile();
		try
		{
			// Serializes appends from threads that log at the same time, so their lines do not
			// interleave.
			lock (CQConnectorUtil.logLock)
			{
				if (!CQConnectorUtil.logFile.exists())
				{
					CQConnectorUtil.logFile.createNewFile();
				}
				FileWriter fw = new FileWriter(CQConnectorUtil.logFile.getAbsoluteFile(), true);
				BufferedWriter bw = new BufferedWriter(fw);
				try
				{
					bw.write(data);
				}
				finally
				{
					bw.close();
					fw.close();
				}
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// userAreaDir changes only for a non-empty folder that exists or, with createFolder, that this
	/// call tries to create. mkdir makes only the last level, and userAreaDir is set whether or not
	/// it succeeds.
	/// </summary>
	public static void SetUserArea(string folder, bool createFolder)
	{
		if (folder != null && !String.instancehelper_isEmpty(folder))
		{
			File f = new File(folder);
			if (f.exists())
			{
				CQConnectorUtil.userAreaDir = folder;
			}
			else
			{
				if (createFolder)
				{
					f.mkdir();
					CQConnectorUtil.userAreaDir = folder;
				}
			}
		}
	}

	public static void SetResolveOneLevelDepOnOrOf(bool settingval)
	{
		CQConnectorUtil.ResolveOneLevelDepOn = settingval;
	}

	public static void SetCheckInWithDep(bool settingval)
	{
		CQConnectorUtil.CheckinWithDep = settingval;
	}

	public static void SetDebugLogOnOrOff(bool settingval)
	{
		CQConnectorUtil.DEBUGLOGGING = settingval;
	}

	/// <summary>
	/// Maps the whole file read-only and decodes it with the platform default charset. Any failure,
	/// including a file too large for one mapping, gives null.
	/// </summary>
	internal static string ReadFile(string fileName)
	{
		try
		{
			FileInputStream f = new FileInputStream(new File(fileName));
			FileChannel fc = f.getChannel();
			MappedByteBuffer buffer = fc.map(FileChannel.MapMode.READ_ONLY, 0L, fc.size());
			string result = Charset.defaultCharset().decode((ByteBuffer)buffer).toString();
			f.close();
			return result;
		}
		catch (Exception)
		{
		}
		return null;
	}
}
