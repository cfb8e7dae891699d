using System;
using System.IO;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// A file stream for saving. With ReplaceOnClose set, the data go to a temporary file beside the
	/// target, which is moved over the target only when the stream is disposed, so the target is
	/// never seen half-written. Without it Stream is the target file itself.
	/// </summary>
	public sealed class SafeFileStream : IDisposable
	{
		readonly string path;
		readonly string tempPath;

		public Stream Stream { get; private set; }

		public SafeFileStream(string path, FileMode mode, FileAccess access, bool ReplaceOnClose)
		{
			this.path = path;
			if (ReplaceOnClose && access != FileAccess.Read)
			{
				tempPath = path + ".tmp";
				Stream = new FileStream(tempPath, FileMode.Create, access, FileShare.None);
			}
			else
			{
				Stream = new FileStream(path, mode, access);
			}
		}

		public void Dispose()
		{
			if (Stream == null)
				return;
			Stream.Flush();
			Stream.Dispose();
			Stream = null;
			if (tempPath != null)
			{
				if (File.Exists(path))
					File.Delete(path);
				File.Move(tempPath, path);
			}
		}
	}
}
