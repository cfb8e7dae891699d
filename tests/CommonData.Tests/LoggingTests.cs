/*
 * Checks the static Logger, the file-only FileLogger and ErpLogger. Logger's settings are static,
 * so each test sets the path and the flag first and resets them in finally so later tests start
 * clean. Console output is captured by swapping Console.Out, which is restored even if the action
 * throws.
 */
using System;
using System.IO;
using System.Text;
using Ralvidor.CommonData;
using Ralvidor.CommonData.Logging;
using Xunit;

namespace CommonData.Tests
{
	public class LoggingTests
	{
		static string NewFolder()
		{
			// A unique folder per call that the test never creates, so the writes below rely on
			// the logger creating missing folders.
			return Path.Combine(Path.GetTempPath(), "ralvidor-log-" + Guid.NewGuid().ToString("N"));
		}

		static string CaptureConsole(Action action)
		{
			TextWriter saved = Console.Out;
			var sw = new StringWriter();
			Console.SetOut(sw);
			try { action(); }
			finally { Console.SetOut(saved); }
			return sw.ToString();
		}

		[Fact]
		public void Logger_WritesMessagesAndExceptionsToFileAndConsole()
		{
			string file = Path.Combine(NewFolder(), "logs", "session.log");
			Logger.LogFilePath = file;
			Logger.LoggerType = EnumLoggerType.LogFile;
			Logger.LoggingEnabled = true;
			try
			{
				// Surrounding spaces are trimmed in the record, which the check for "Text:
				// started" followed by a line end confirms.
				Assert.True(Logger.Write("  started  "));
				try { throw new InvalidOperationException("device lost"); }
				catch (Exception e) { Assert.True(Logger.Write(e)); }
				// A message sent with Output goes to the console only and never reaches the file.
				string console = CaptureConsole(() => Assert.True(Logger.Write("on screen", EnumLoggerType.Output)));

				string text = File.ReadAllText(file);
				Assert.Contains("Text: started" + Environment.NewLine, text);
				Assert.Contains("Error: device lost", text);
				// An exception record names the method that threw, here this test.
				Assert.Contains("Method: Logger_WritesMessagesAndExceptionsToFileAndConsole", text);
				Assert.EndsWith(" - on screen" + Environment.NewLine, console);
				Assert.DoesNotContain("on screen", text);
			}
			finally
			{
				Logger.LoggingEnabled = false;
				Logger.LogFilePath = string.Empty;
			}
		}

		[Fact]
		public void Logger_DisabledOrUnthrownExceptionWritesNothing()
		{
			string file = Path.Combine(NewFolder(), "off.log");
			Logger.LogFilePath = file;
			// With logging disabled, Write returns false and no file is created.
			Assert.False(Logger.Write("ignored", EnumLoggerType.LogFile));
			Assert.False(File.Exists(file));
			Logger.LoggingEnabled = true;
			try
			{
				// An exception that was never thrown makes Write return false for the console
				// target as well.
				CaptureConsole(() => Assert.False(Logger.Write(new Exception("never thrown"), EnumLoggerType.Output)));
				// A failed file record leaves the file free for the next one.
				Assert.False(Logger.Write(new Exception("never thrown"), EnumLoggerType.LogFile));
				Assert.True(Logger.Write("after", EnumLoggerType.LogFile));
				Assert.Contains("Text: after", File.ReadAllText(file));
			}
			finally
			{
				Logger.LoggingEnabled = false;
				Logger.LogFilePath = string.Empty;
			}
		}

		[Fact]
		public void FileLogger_AppendsLinesAndSkipsPathsWithoutFolder()
		{
			string file = Path.Combine(NewFolder(), "a", "trace.txt");
			// Each argument becomes its own line, and later calls append to the file.
			FileLogger.LogTo(file, "first", 2);
			FileLogger.LogTo(file, 3.5);
			Assert.Equal(new[] { "first", "2", "3.5" }, File.ReadAllLines(file));

			// A bare file name with no folder is skipped without throwing.
			FileLogger.LogTo("no-folder-" + Guid.NewGuid().ToString("N") + ".txt", "lost");

			FileLogger.Clear();
			FileLogger.Log("one", "two");
			// Log writes to Log/Log.txt beside the library's assembly, and Clear deletes that
			// file.
			Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(FileLogger).Assembly.Location), "Log", "Log.txt"), FileLogger.FilePath);
			Assert.Equal(new[] { "one", "two" }, File.ReadAllLines(FileLogger.FilePath));
			FileLogger.Clear();
			Assert.False(File.Exists(FileLogger.FilePath));
		}

		[Fact]
		public void ErpLogger_GoesToConsoleOnceInitedAndFlushesItsBuffer()
		{
			// Touching ConsoleLog.Default sets Inited, after which a new ErpLogger writes
			// formatted lines to the console.
			ConsoleLog log = ConsoleLog.Default;
			Assert.True(ConsoleLog.Inited);
			string console = CaptureConsole(() => new ErpLogger().WriteLine("errorCode {0}", 5));
			Assert.Equal("errorCode 5" + Environment.NewLine, console);

			string file = Path.Combine(Path.GetTempPath(), "erp-" + Guid.NewGuid().ToString("N") + ".log");
			var buffer = new StringBuilderLogger(new StringBuilder());
			var erp = new ErpLogger();
			// After SetLogger, lines go to the buffer, and each Flush moves what was buffered into
			// the file, so two flushes leave both lines in order.
			erp.SetLogger(buffer, file);
			erp.WriteLine("delay {0}", 12);
			erp.Flush();
			erp.WriteLine("done");
			erp.Flush();
			Assert.Equal(new[] { "delay 12", "done" }, File.ReadAllLines(file));
			// The buffer logger formats its arguments, so a placeholder index past them throws.
			Assert.Throws<FormatException>(() => buffer.WriteLine("{1}", 1));
			File.Delete(file);
		}
	}
}
