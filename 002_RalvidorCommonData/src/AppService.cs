/*
 * Finds an installed program's folder from the Windows uninstall registry entries, and finds an
 * enclosing folder by name along a path. FindAppDirectory tries the current user's key first, then
 * the machine key, then the 32-bit view under Wow6432Node. It stops at the first match, and any
 * exception ends the search with false.
 */
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Ralvidor.CommonData
{
	class AppService
	{
		const string software = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
		const string software64 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
		const string UninstallString = "UninstallString";

		public static bool GetChildDirectory(string _path, string _folderName, out string _needFolder)
		{// Функция получения наименования директории в указанном пути
			_needFolder = string.Empty;
			int read_index = 0;
			// The 255 cap ends the loop even if ExtractPath never returns an empty string; the
			// starting path is not tested, only ExtractPath's results.
			while ((_path != string.Empty) && (read_index++ < 255))
			{
				_path = CommonProc.ExtractPath(_path, false);
				if (_path.EndsWith(Path.DirectorySeparatorChar + _folderName))
				{
					_needFolder = _path;
					return true;
				}
			}
			return false;
		}
		static bool Search(RegistryKey key, string p_name, out string filePath)
		{
			filePath = string.Empty;
			if (key == null) return false;
			foreach (var subkeyName in key.GetSubKeyNames().Where(x => x == p_name))
			{
				object software = key.OpenSubKey(subkeyName).GetValue(UninstallString) as string;
				filePath = Path.GetDirectoryName(((string)software).Replace("\"", string.Empty));
				return true;
			}
			return false;
		}
		public static bool FindAppDirectory(string p_name, out string filePath)
		{
			filePath = string.Empty;
			try
			{
				if (Search(Registry.CurrentUser.OpenSubKey(software), p_name, out filePath))
					return true;
				if (Search(Registry.LocalMachine.OpenSubKey(software), p_name, out filePath))
					return true;
				if (Search(Registry.LocalMachine.OpenSubKey(software64), p_name, out filePath))
					return true;
			}
			catch { }
			return false;
		}

	}
}
