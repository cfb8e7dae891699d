/*
 * Appends each logged line, with a line terminator, to a StringBuilder the caller supplies and
 * that Container returns as is, so ErpLogger.Flush or the caller can read the text later.
 */
using System.Text;

namespace Ralvidor.CommonData.Logging
{
	/// <summary>
	/// Логгер, складывающий строки в StringBuilder
	/// </summary>
	public sealed class StringBuilderLogger : ILogger
	{
		private StringBuilder container;

		public StringBuilderLogger(StringBuilder container)
		{
			this.container = container;
		}

		public StringBuilder Container
		{
			get { return container; }
		}

		public void ClearContainer()
		{
			container.Clear();
		}

		public void WriteLine(string line)
		{
			container.AppendLine(line);
		}


		public void WriteLine(string format, params object[] arg)
		{
			container.AppendLine(string.Format(format, arg));
		}

		public override string ToString()
		{
			return container != null ? container.ToString() : base.ToString();
		}
	}
}
