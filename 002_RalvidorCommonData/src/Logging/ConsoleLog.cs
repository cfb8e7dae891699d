using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ralvidor.CommonData.Logging
{
	/// <summary>
	/// Logger that writes its lines to the console; the timing methods do nothing.
	/// Use ConsoleLog.Default to get the instance.
	/// </summary>
	public class ConsoleLog : ILogger
	{
		/// <summary>
		/// Set when Default first creates the instance, so ErpLogger picks NULLLogger until the
		/// program has taken the console log.
		/// </summary>
		public static bool Inited { get; private set; }

		static ConsoleLog log;
		
		// Timing the methods during run
		private static Stopwatch stopwatch = new Stopwatch();	// Declare default variables for stopwatch
		private static Dictionary<string, Stopwatch> stopwatches = new Dictionary<string, Stopwatch>();

		#region Timing methods

		/// <summary>Starts timer</summary>
		public void StartTimer() { }
		/// <summary>
		/// Method to run at the beginning of the method being timed.
		/// </summary>
		/// <param name="timer">Timer category to use. Multiple timers can be run simultaneously</param>
		public void StartTimer(string timer) { }		

		/// <param name="message">Message to output</param>
		/// <param name="restart">Use this parameter to restart the timer for next end timer call</param>
		public void WriteLineWithTime(string message, bool restart = true) { }

		/// <summary>
		/// Always returns 0
		/// </summary>
		/// <returns></returns>
		public double ElapsedMilliseconds()
		{
			return 0D;
		}

		/// <summary>
		/// Method to run at the end of the timed method
		/// </summary>
		/// <param name="message">Message to write in addition to the timing info</param>
		public void WriteLineWithTime(string message, string timer, bool restart = false) { }
		#endregion

		/// <summary>
		/// Public access method to obtain access to the Logger
		/// </summary>
		public static ConsoleLog Default
		{
			// Created on first access, without locking. The private constructor makes this the
			// only way to get an instance.
			get { return log ?? (log = new ConsoleLog()); }
		}

		/// <param name="message">This is the string that you want logged.</param>
		public void WriteLine(string message)
		{
			Console.WriteLine(message);
		}

		public void WriteLine(object obj)
		{
		}

		/// <param name="format"></param>
		/// <param name="args"></param>
		public void WriteLine(string _format, params object[] _args)
		{
			Console.WriteLine(_format, _args);
		}

		public static void Clear()
		{
		}
		#region ILogger Members
		public void WriteLine()
		{
		}

		public void WriteLineWithTime()
		{
			// Forwards with restart true, which is also a no-op in this class.
			WriteLineWithTime(string.Empty, true);
		}

		#endregion

		#region Private method


		/// <summary>
		/// Private so instances come only through Default.
		/// </summary>
		private ConsoleLog() { Inited = true; }
		#endregion
	}

}
