/*
 * Logger contract that writes a line from either a plain string or a format string with arguments.
 */
namespace Ralvidor.CommonData.Logging
{
	public interface ILogger
	{
		void WriteLine(string str);

		void WriteLine(string format, params object[] arg);
	}
}
