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
		/// <summary>
		/// Used as the user area whenever createCRXApplicationDir gets an empty userArea and
		/// SetUserArea has not replaced it.
		/// </summary>
		private static string userAreaDir = Environment.GetEnvironmentVariable("APPDATA") + "\\Adobe\\FrameMaker\\CQ";

		public static Stack dateStack = new Stack();

		public static bool m_enableLogging;

		public static bool m_enableExplicitLockUnlockMenus;

		internal static HashMap m_sessionConnNameMap;

		internal static HashMap m_sessionUserAreaList;

		internal static HashMap m_sessionCustomPackageInstalledMap;

		internal static HashMap m_sessionIgnoreLockTokensMap;

		private static string m_msgNodeIsLocked;

		private static string m_msgNodeNameHasInvalidChars;

		private static string m_CurrentDate;

		/// <summary>
		/// The three log names and logFile are set at the end of the static constructor, not here.
		/// </summary>
		private static string fileNameNew;

		private static string fileNameOld;

		private static string filenameToUse;

		private static File logFile;

		public static string FILELOCKEDSTRING;

		public static string FILEUNLOCKEDSTRING;

		public static string NULLSTRING;

		public static string OWNERSTATUSSEPARATOR;

		public static string EMPTYSTRING;

		public static bool DEBUGLOGGING;

		public static bool ResolveOneLevelDepOn;

		public static bool CheckinWithDep;

		public static List TraverserExtension;

		public CQConnectorUtil()
		{
		}

		public static void bs()
		{
		}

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


		public static bool IsLockUnLockMenuDisabled()
		{
			return CQConnectorUtil.m_enableExplicitLockUnlockMenus;
		}


		/// <summary>
		/// Writes one timed entry. With end false it pushes the current time and logs a start; with
		/// end true it pops the newest time and logs the elapsed ms. The stack is static and
		/// shared, so starts and ends must nest in LIFO order across threads.
		/// </summary>
		public static void WriteStringToLogImpl(string message, string nodePath, bool end, bool always)
		{
			bool debug = !end;
			// always bypasses m_enableLogging; the WriteStringToLog wrappers also require
			// DEBUGLOGGING.
			if (CQConnectorUtil.m_enableLogging || always)
			{
				try
				{
					SimpleDateFormat dateFormat = new SimpleDateFormat("HH:mm:ss");
					SimpleDateFormat dateFormatFull = new SimpleDateFormat("dd/MM/yyyy HH:mm:ss");
					java.util.Date date = new Date();
					string dateUsed = dateFormatFull.format((Date)date);
					java.util.Date localTime = CQConnectorUtil.GetLocalTime();
					string path = "";
					string msg = "[AEM]";
					msg = msg + " [Thread = " + Thread.currentThread().getId() + "]";
					if (!String.instancehelper_isEmpty(nodePath))
					{
						path = " [" + nodePath + "]";
					}
					// Each entry is preceded by a separator line in the log.
					CQConnectorUtil.writeStringToFile(CQConnectorUtil.filenameToUse, "=======================================================================================================================================================================================================\n");
					if (debug)
					{
						CQConnectorUtil.writeStringToFile(CQConnectorUtil.filenameToUse, msg + path + message + " start = (" + dateUsed + ") \n");
						CQConnectorUtil.dateStack.push(localTime);
					}
					else
					{
						// Popping with no matching start throws. The exception is swallowed below,
						// so no end line appears.
						Date val = (Date)CQConnectorUtil.dateStack.pop();
						// Example: a start at 10:00:00.250 and an end at 10:00:01.000 log
						// "duration = (750 ms))".
						CQConnectorUtil.writeStringToFile(CQConnectorUtil.filenameToUse, msg + path + message + " end = (" + dateUsed + "), duration = (" + (localTime.getTime() - val.getTime()) + " ms)) \n");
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
		/// Registers the session's connection name and user area before creating userArea\Name. An
		/// empty userArea falls back to the default area.
		/// </summary>
		public static void createCRXApplicationDir(string cmsSession, string userArea, string Name)
		{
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
			CQConnectorUtil.m_sessionConnNameMap.put(cmsSession, Name);
			CQConnectorUtil.m_sessionUserAreaList.put(cmsSession, localUserArea);
			if (!applicationDir.exists())
			{
				applicationDir.mkdirs();
			}
		}


		/// <summary>
		/// The session must already be registered by createCRXApplicationDir, since both path parts
		/// are looked up per session.
		/// </summary>
		public static File getWorkingApplicationDir(string cmsSession)
		{
			string appDataDir = ((string)CQConnectorUtil.m_sessionUserAreaList.get(cmsSession)) + "\\" + ((string)CQConnectorUtil.m_sessionConnNameMap.get(cmsSession));
			File applicationDir = new File(appDataDir);
			return applicationDir;
		}


		/// <summary>
		/// Same path as the working folder with "_viewOnly" appended.
		/// </summary>
		public static File getViewOnlyApplicationDir(string cmsSession)
		{
			string appDataDir = ((string)CQConnectorUtil.m_sessionUserAreaList.get(cmsSession)) + "\\" + ((string)CQConnectorUtil.m_sessionConnNameMap.get(cmsSession)) + "_viewOnly";
			File applicationDir = new File(appDataDir);
			return applicationDir;
		}


		/// <summary>
		/// java.io.File.delete removes only empty directories, so a non-empty view-only folder
		/// stays, and nothing is reported.
		/// </summary>
		public static void cleanUp(string cmsSession)
		{
			string viewOnlyFolder = ((string)CQConnectorUtil.m_sessionUserAreaList.get(cmsSession)) + "\\" + ((string)CQConnectorUtil.m_sessionConnNameMap.get(cmsSession)) + "_viewOnly";
			File f = new File(viewOnlyFolder);
			if (f.exists())
			{
				f.delete();
			}
		}


		static CQConnectorUtil()
		{
			CQConnectorUtil.m_enableLogging = true;
			CQConnectorUtil.m_enableExplicitLockUnlockMenus = false;
			CQConnectorUtil.m_sessionConnNameMap = new HashMap();
			CQConnectorUtil.m_sessionUserAreaList = new HashMap();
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
			CQConnectorUtil.TraverserExtension = new ArrayList(Arrays.asList(new string[]
			{
				"ditamap",
				"dita",
				"xml",
				"ditaval",
				"bookmap"
			}));

			// The undated log file is used until the first write calls SetCurrentDateandDate.
			CQConnectorUtil.fileNameOld = Environment.GetEnvironmentVariable("APPDATA") + "\\Adobe\\FrameMaker\\CQ\\cqconnectorj.log";
			CQConnectorUtil.filenameToUse = CQConnectorUtil.fileNameOld;
			CQConnectorUtil.logFile = new File(CQConnectorUtil.filenameToUse);

			// m_CurrentDate is still unset here, so the date part stays empty until
			// SetCurrentDateandDate rebuilds the name.
			CQConnectorUtil.fileNameNew = Environment.GetEnvironmentVariable("APPDATA") + "\\Adobe\\FrameMaker\\CQ\\cqconnectorj_" + CQConnectorUtil.m_CurrentDate + ".log";

		}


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


		/// <summary>
		/// Writes the trace through the start path, so a time is pushed that no end call pops.
		/// ClearLogStack empties the stack.
		/// </summary>
		public static void WriteStackToLog(Exception t)
		{
			// exception tracker record
			CQConnectorUtil.WriteStackToLog(t, "");
		}


		public static void WriteStackToLog(string message)
		{
			CQConnectorUtil.WriteStringToLogStack(CQConnectorUtil.filenameToUse, message);
		}


		public static void WriteStackToLog(Exception t, string nodePath)
		{
			// exception tracker record
			string trace = CQConnectorUtil.getStackTrace(t);
			CQConnectorUtil.WriteStringToLogStack(trace, nodePath);
		}


		/// <summary>
		/// Builds the path of targetPath as seen from basePath, with "/" or "\" only. Returns null
		/// for any other separator, when there are no common leading parts, or on any exception.
		/// Example: target C:\a\b\c.txt and base C:\a\d\e.txt give ..\b\c.txt.
		/// </summary>
		public static string getRelativePath(string targetPath, string basePath, string pathSeparator)
		{
			try
			{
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
				string[] baseParts = String.instancehelper_split(normalizedBasePath, java.util.regex.Pattern.quote(pathSeparator));
				string[] targetParts = String.instancehelper_split(normalizedTargetPath, java.util.regex.Pattern.quote(pathSeparator));
				StringBuffer common = new StringBuffer();
				int commonIndex = 0;
				// Parts are compared ignoring case, so differently cased drive or folder names
				// still match.
				while (commonIndex < targetParts.Length && commonIndex < baseParts.Length && String.instancehelper_equalsIgnoreCase(targetParts[commonIndex], baseParts[commonIndex]))
				{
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
				// An existing base is checked on disk. A missing one counts as a directory only if
				// basePath ends with the separator.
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
					// A file base is not climbed out of itself, so it needs one fewer "..". In the
					// example, 4 base parts minus 2 common minus 1 gives one "..\".
					int numDirsUp = baseIsFile ? baseParts.Length - commonIndex - 1 : baseParts.Length - commonIndex;
					for (int i = 0; i < numDirsUp; i++)
					{
						relative.append(".." + pathSeparator);
					}
				}
				relative.append(String.instancehelper_substring(normalizedTargetPath, common.length()));
				return relative.toString();
			}
			catch (Exception)
			{
				return null;
			}
		}


		public static void ClearLogStack()
		{
			CQConnectorUtil.dateStack.clear();
		}


		/// <summary>
		/// Each item is followed by a tab; an empty list gives "". A non-string item is logged, and
		/// "" is returned.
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
		/// Every item must be a CQFileNode, and the output is its getFile value.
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
					CQFileNode line = (CQFileNode)iterator.next();
					stringBuffer.append(line.getFile());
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
		/// Runs before every log write, so the log name tracks the current day as yyyy-MM-dd. The
		/// two names always differ, so the name and File object are rebuilt on each call.
		/// </summary>
		public static void SetCurrentDateandDate()
		{
			SimpleDateFormat dateFormatFull = new SimpleDateFormat("yyyy-MM-dd");
			string format = ((DateFormat)dateFormatFull).format(Calendar.getInstance().getTime());
			CQConnectorUtil.m_CurrentDate = format;
			if (!String.instancehelper_equals(CQConnectorUtil.fileNameOld, CQConnectorUtil.fileNameNew))
			{
				CQConnectorUtil.fileNameNew = Environment.GetEnvironmentVariable("APPDATA") + "\\Adobe\\FrameMaker\\CQ\\cqconnectorj_" + CQConnectorUtil.m_CurrentDate + ".log";
				CQConnectorUtil.filenameToUse = CQConnectorUtil.fileNameNew;
				CQConnectorUtil.logFile = new File(CQConnectorUtil.filenameToUse);
			}
		}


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

		private static string getStackTrace(Exception t)
		{
			StringWriter stringWriter = new StringWriter();
			Throwable.instancehelper_printStackTrace(t, new PrintWriter(stringWriter));
			return stringWriter.toString();
		}


		/// <summary>
		/// FileUtils.forceDelete also removes a directory with its contents. The failure line needs
		/// debug logging, but the trace is always written.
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
		/// Only schedules deletion for when the JVM exits; the file stays on disk until then.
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
		/// Maps the whole file and decodes it with the platform default charset. Returns null on
		/// any error.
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


		/// <summary>
		/// Appends to any file, creating it first if needed. All errors are swallowed.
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
				bw.write(data);
				bw.close();
				fw.close();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Ignores fileName and always appends to logFile, refreshed for today's date just before
		/// the lock is taken.
		/// </summary>
		private static void writeStringToFile(string fileName, string data)
		{
			CQConnectorUtil.SetCurrentDateandDate();
			lock (CQConnectorUtil.logFile)
			{
				try
				{
					if (!CQConnectorUtil.logFile.exists())
					{
						CQConnectorUtil.logFile.createNewFile();
					}
					FileWriter fw = new FileWriter(CQConnectorUtil.logFile.getAbsoluteFile(), true);
					BufferedWriter bw = new BufferedWriter(fw);
					bw.write(data);
					bw.close();
					fw.close();
				}
				catch (Exception)
				{
				}
			}
		}


		/// <summary>
		/// Null or empty input is ignored. mkdir creates only the last level, and the area is
		/// switched even if that fails.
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


		[System.Serializable]
		internal class NoCommonPathFoundException : RuntimeException
	    {
	        internal NoCommonPathFoundException(string msg) : base(msg)
	        {
	        }
	        protected NoCommonPathFoundException(System.Runtime.Serialization.SerializationInfo b, System.Runtime.Serialization.StreamingContext c) : base(b, c)
	        {
	        }
	    }
}
