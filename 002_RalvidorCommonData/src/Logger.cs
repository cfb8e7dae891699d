using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// All settings are static, so they are shared by the whole process.
	/// </summary>
	public static class Logger
	{
		#region Data Members

		/// <summary>
		/// Store LoggerType
		/// </summary>
		private static EnumLoggerType loggerType = EnumLoggerType.LogFile;

		/// <summary>
		/// Store Log File Path
		/// </summary>
		private static string strLogFilePath = string.Empty;

		/// <summary>
		/// Store Logging Permission
		/// </summary>
		private static bool bLoggingEnabled = false;
		private static StreamWriter sw = null;
		#endregion
		#region Properties

		/// <summary>
		/// Set Log File Path property
		/// </summary>
		public static string LogFilePath
		{
			set { strLogFilePath = value; }
			get { return strLogFilePath; }
		}

		/// <summary>
		/// Set LoggerType Property
		/// </summary>
		public static EnumLoggerType LoggerType
		{
			get { return loggerType; }
			set { loggerType = value; }
		}

		/// <summary>
		/// Enable or disable logging
		/// </summary>
		public static bool LoggingEnabled
		{
			get { return bLoggingEnabled; }
			set { bLoggingEnabled = value; }
		}
		#endregion
		#region Method

		/// <summary>
		/// Write Exception Text on log
		/// </summary>
		public static bool Write(Exception objException, EnumLoggerType type = EnumLoggerType.Config)
		{
			// When logging is off, no sink is touched and the caller gets false.
			if (!Logger.bLoggingEnabled)
				return false;

			// Config means "use the configured LoggerType". If the configured type is itself
			// Config, no branch matches: nothing is written, yet true is returned.
			if (type == EnumLoggerType.Config)
				type = Logger.loggerType;

			// Any failure in a sink ends in the catch and returns false. An exception that was
			// never thrown has null TargetSite and StackTrace, so the file and console branches
			// fail on it.
			try
			{
				if (type == EnumLoggerType.WindowsEvent)
				{
					string logName = "EEG Studio Exception";
					// Create the source, if it does not already exist.
					if (!EventLog.SourceExists(logName))
						// An event log source should not be created and immediately
						//      used.There is a latency time to enable the source,
						//      it should be created prior to executing the application
						//      that uses the source.
						EventLog.CreateEventSource(logName, logName);
					// Create an EventLog instance and assign its source.
					EventLog eveLog = new EventLog();
					eveLog.Source = logName;
					// Write an entry to the event log.
					eveLog.WriteEntry(objException.Message, EventLogEntryType.Error);
				}

				if (type == EnumLoggerType.LogFile)
				{
					string strPathName = GetLogFilePath();
					if (strPathName != string.Empty)
					{
						// Opened in append mode on every call and closed right after the write, so
						// the file is not held between calls.
						using (sw = new StreamWriter(strPathName, true))
						{
							// Write a message to the file.
							sw.WriteLine("Source: " + objException.Source.ToString().Trim());
							sw.WriteLine("Method: " + objException.TargetSite.Name.ToString());
							sw.WriteLine("DateTime: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
							sw.WriteLine("Error: " + objException.Message.ToString().Trim());
							sw.WriteLine("Stack Trace: " + objException.StackTrace.ToString().Trim());
							sw.WriteLine("-------------------------------------------------------------------");
							// Close the stream
							sw.Flush();
							sw.Close();
						}

					}
				}

				if (type == EnumLoggerType.Output)
				{
					Console.WriteLine("-------------------------------------------------------------------");
					Console.WriteLine("Source: " + objException.Source.ToString().Trim());
					Console.WriteLine("Method: " + objException.TargetSite.Name.ToString());
					Console.WriteLine("Time: " + DateTime.Now.ToLongTimeString());
					Console.WriteLine("Error: " + objException.Message.ToString().Trim());
					Console.WriteLine("Stack Trace: " + objException.StackTrace.ToString().Trim());
					Console.WriteLine("-------------------------------------------------------------------");
				}
				// Also true when the log path came back empty and nothing was written.
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Write message on log
		/// </summary>
		public static bool Write(string text, EnumLoggerType type = EnumLoggerType.Config)
		{
			if (!Logger.bLoggingEnabled)
				return false;

			// Same fallback as above: Config resolves to the configured sink.
			if (type == EnumLoggerType.Config)
				type = Logger.loggerType;

			try
			{
				if (type == EnumLoggerType.WindowsEvent)
				{
					string logName = "EEG Studio Message";
					// Create the source, if it does not already exist.
					if (!EventLog.SourceExists(logName))
						// An event log source should not be created and immediately
						//      used.There is a latency time to enable the source,
						//      it should be created prior to executing the application
						//      that uses the source.
						EventLog.CreateEventSource(logName, logName);
					// Create an EventLog instance and assign its source.
					EventLog eveLog = new EventLog();
					eveLog.Source = logName;
					// Write an entry to the event log.
					eveLog.WriteEntry(text, EventLogEntryType.Information);
				}

				if (type == EnumLoggerType.LogFile)
				{
					string strPathName = GetLogFilePath();
					if (strPathName != string.Empty)
					{
						// Opened in append mode and closed after each message.
						sw = new StreamWriter(strPathName, true);

						// Write a message to the file.
						sw.WriteLine("DateTime: " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
						sw.WriteLine("Text: " + text.Trim());
						sw.WriteLine("-------------------------------------------------------------------");
						// Close the stream
						sw.Close();
					}
				}

				if (type == EnumLoggerType.Output)
				{
					// Console output is a single line prefixed only with the time.
					Console.WriteLine(DateTime.Now.ToLongTimeString() + " - " + text.Trim());
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// If file name is nor available or can't create then
		/// create file 'LogFile.txt' at application path
		/// </summary>
		private static string GetLogFilePath()
		{
			string strPathName = string.Empty;
			if (strLogFilePath.Equals(string.Empty))
			{   //Use base directory
				// A null RelativeSearchPath concatenates as empty. For example, base "C:\App\"
				// gives "C:\App\LogFile.txt".
				string strFolderPath = AppDomain.CurrentDomain.BaseDirectory + AppDomain.CurrentDomain.RelativeSearchPath;
				string strLogPath = strFolderPath + @"LogFile.txt";
				if (File.Exists(strLogPath))
					strPathName = strLogPath;
				else
				{
					if (!CheckDirectory(strLogPath))
						strPathName = string.Empty;
					else
						strPathName = strLogPath;

					FileStream fs = new FileStream(strLogPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
					fs.Close();
				}
			}
			else
			{	//If log file is not exist create it
				// Creates an empty file first, so the later append opens an existing file.
				if (!File.Exists(strLogFilePath))
				{
					if (!CheckDirectory(strLogFilePath))
						return string.Empty;

					FileStream fs = new FileStream(strLogFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
					fs.Close();
				}
				strPathName = strLogFilePath;

			}
			return strPathName;
		}

		/// <summary>
		/// Check for Directory exist or not
		/// </summary>
		private static bool CheckDirectory(string strLogPath)
		{
			try
			{
				// Splits at the last directory separator. A path without one gives -1, Substring
				// throws, and the catch returns false.
				int iFileNameLength = strLogPath.Trim().LastIndexOf(Path.DirectorySeparatorChar);
				string strFolderPath = strLogPath.Trim().Substring(0, iFileNameLength);
				//Check folder exist or not
				if (!Directory.Exists(strFolderPath))
					Directory.CreateDirectory(strFolderPath);

				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion

	}
}
