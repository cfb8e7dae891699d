/*
 * Forwards log lines to a replaceable inner logger, which starts as the console log if that was
 * already created and otherwise as the do-nothing logger. Flush writes the buffered text to
 * fileName only when SetLogger installed a StringBuilderLogger.
 */
using System.IO;

namespace Ralvidor.CommonData.Logging
{
	public class ErpLogger : ILogger
	{
		public string fileName { get; set; }
		public void SetLogger(ILogger logger, string fileName)
		{
			this.logger = logger;
			this.fileName = fileName;
		}
		public ErpLogger()
		{
			logger = ConsoleLog.Inited ? (ILogger)ConsoleLog.Default : NULLLogger.Instance;
		}
		private ILogger logger;
		public void WriteLine(string str)
		{
			logger.WriteLine(str);
		}

		public void WriteLine(string format, params object[] arg)
		{
			logger.WriteLine(format,arg);
		}

		public void Flush()
		{
			try
			{
				if (logger as StringBuilderLogger != null) Flush((StringBuilderLogger)logger);
			}
			catch
			{

			}
		}
		private void Flush(StringBuilderLogger log)
		{
			// FileMode.Create replaces the file, so each flush writes the whole buffer anew.
			using (StreamWriter writer = new StreamWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write)))
			{
				writer.Write(log.Container.ToString());
			}
		}
	}
}
