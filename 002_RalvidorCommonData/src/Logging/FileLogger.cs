/*
 * Appends lines to a text file, either the fixed Log\Log.txt beside the executing assembly or a
 * path the caller gives, creating the folder and file when missing. It can also delete the fixed
 * file, or open a file with the program the shell associates with it.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Ralvidor.CommonData.Logging
{
	public class FileLogger
	{
		private static string filePath;
		private static string pathToFolder;

		public static string FilePath
		{
			get
			{
				// Built on first access; pathToFolder is set only here, so code that uses it must
				// read FilePath first.
				if (filePath == null)
				{
					pathToFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Log");
					filePath = Path.Combine(pathToFolder, "Log.txt");
				}
				return filePath;
			}
		}

		public static void Log(params object[] strings)
		{
			// The check does nothing itself but reads FilePath, which sets pathToFolder before
			// Directory.Exists uses it.
			if (File.Exists(FilePath))
			{

			}
			FileMode fileMode = FileMode.Append;
			if (!Directory.Exists(pathToFolder))
			{
				Directory.CreateDirectory(pathToFolder);
			}
			if (!File.Exists(FilePath))
			{
				fileMode = FileMode.Create;
			}
			StreamWriter streamWriter = new StreamWriter(new FileStream(FilePath, fileMode));

			foreach (var line in strings)
			{
				streamWriter.WriteLine(line);
			}
			streamWriter.Flush();
			streamWriter.Close();
		}

		public static void Start()
		{
			if (File.Exists(FilePath))
			{
				Process.Start(FilePath);
			}
		}

		public static void Clear()
		{
			if (File.Exists(FilePath))
			{
				File.Delete(FilePath);
			}
		}

		public static void LogTo(string path, params object[] strings)
		{
			FileMode fileMode = FileMode.Append;
			// When ExtractPath yields no folder, nothing is written.
			var folder = CommonProc.ExtractPath(path, true);
			if (string.IsNullOrEmpty(folder))
			{
				return;
			}
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			if (!File.Exists(path))
			{
				fileMode = FileMode.Create;
			}
			StreamWriter streamWriter = new StreamWriter(new FileStream(path, fileMode));

			foreach (var line in strings)
			{
				streamWriter.WriteLine(line);
			}
			streamWriter.Flush();
			streamWriter.Close();
		}

		public static void Start(string path)
		{
			if (File.Exists(path))
			{
				Process.Start(path);
			}
		}
	}
}
