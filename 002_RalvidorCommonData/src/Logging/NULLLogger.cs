/*
 * Singleton logger that discards every line; the static initializer creates it eagerly and the
 * private constructor keeps Instance the only object.
 */
namespace Ralvidor.CommonData.Logging
{
	/// <summary>
	/// Логгер, ничего не выводящий; единственный экземпляр
	/// </summary>
	public sealed class NULLLogger : ILogger
	{
		private NULLLogger() { }
		private static NULLLogger _instance = new NULLLogger();
		public static NULLLogger Instance
		{
			get
			{
				return _instance;
			}
		}
		public void WriteLine(string str)
		{
		}

		public void WriteLine(string format, params object[] arg)
		{
		}
	}
}
