/*
 * Checks how library, language and media paths are built under a temporary root and parsed back,
 * and how an installed folder is found from an uninstall registry entry. Each path test makes a
 * unique root that ends in a separator and deletes it at the end. LanguageData keeps the current
 * language folder in static state, so each test sets it before resolving.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Ralvidor.CommonData;
using Xunit;

namespace CommonData.Tests
{
	public class PathTests
	{
		static readonly string Sep = Path.DirectorySeparatorChar.ToString();

		static string NewRoot()
		{
			return Path.Combine(Path.GetTempPath(), "ralvidor-paths-" + Guid.NewGuid().ToString("N")) + Sep;
		}

		[Fact]
		public void Paths_LanguageLibraryAndMediaFilesResolveUnderRoots()
		{
			string root = NewRoot();
			// Culture uk-UA resolves to the folder uk, and passing true creates it.
			LanguageData.UpdateExtraFolderName("uk-UA");
			string native = LanguageData.GetLibraryExtraPath(root, true);
			Assert.Equal(root + "uk" + Sep, native);
			Assert.True(Directory.Exists(native));

			var item = new BandSet { BaseLibraryPath = native };
			// The compact name is the path relative to the base folder, without its extension;
			// GetFullFileName reverses it.
			item.Parameters.CompactFileName = item.ExtractLocalCompactFileName(Path.Combine(native, "bands", "alpha.xml"), ".xml");
			Assert.Equal(Path.Combine("bands", "alpha"), item.Parameters.CompactFileName);
			Assert.Equal(Path.Combine(native, "bands", "alpha.xml"), item.GetFullFileName(".xml"));

			var media = new MediaPath(root, Path.Combine("NI02", "P7"), null);
			// The generated name joins prefix, number and time with dashes, then adds the four
			// characters after T_ in the last argument, and places the file under root plus
			// subpath.
			Assert.True(media.GenerateFileName("VID", 3, "120000", ".avi", "T_9C3Dxx.tmp"));
			Assert.Equal(Path.Combine(root, "NI02", "P7", "VID-3-120000-9C3D.avi"), media.FullFileName);
			MediaPath parsed = MediaPath.Parse(media.FullFileName);
			Assert.Equal(media.FullFileName, parsed.FullFileName);
			// Parsing keeps the full name but reports only the last folder, P7, as SubPath.
			Assert.Equal("P7", parsed.SubPath);
			Directory.Delete(root, true);
		}

		[Fact]
		public void Paths_FallbacksCollisionsAndRejectedNames()
		{
			string root = NewRoot();
			LanguageData.UpdateExtraFolderName("bg-BG");
			// bg-BG has no folder and creation is off, so the result is null; the longer overload,
			// with the flags shown, falls back to ru and reports that name in folder.
			Assert.Null(LanguageData.GetLibraryExtraPath(root, false));
			string folder = null;
			Assert.Equal(root + "ru" + Sep, LanguageData.GetLibraryExtraPath(root, ref folder, false, true, true));
			Assert.Equal("ru", folder);
			LanguageData.UpdateExtraFolderName("de-DE");
			Assert.Null(LanguageData.GetLibraryExtraPath(root, false, false, true));

			var item = new BandSet { BaseLibraryPath = root };
			// A file outside the base path, or one with another extension, gives no compact name.
			Assert.Null(item.ExtractLocalCompactFileName(Path.Combine(Path.GetTempPath(), "alpha.xml"), ".xml"));
			Assert.Null(item.ExtractLocalCompactFileName(root + "alpha.txt", ".xml"));
			item.Parameters.Name = " al\u0001pha ";
			// Preparing for serialization trims the name and removes the control character.
			item.CheckBeforeSerialization();
			Assert.Equal("alpha", item.Parameters.Name);
			item.Parameters.Name = null;
			// The first check after deserialization marks the item Modified; run again, it reports
			// Unchanged.
			item.CheckAfterDeserialization();
			Assert.Equal(LibraryItemStatus.Modified, item.Parameters.Status);
			item.CheckAfterDeserialization();
			Assert.Equal(LibraryItemStatus.Unchanged, item.Parameters.Status);

			var first = new MediaPath(root, null, null);
			// With no prefix, number or time, the name is just the four characters and the
			// extension.
			first.GenerateFileName(null, -1, null, ".wav", "T_9C3Dxx");
			Assert.Equal("9C3D.wav", first.CompactFileName);
			File.WriteAllText(first.FullFileName, "");
			var second = new MediaPath(root, null, null);
			second.GenerateFileName(null, -1, null, ".wav", "T_9C3Dxx");
			// Once that file exists, a second call picks another four-digit hex name instead of
			// reusing it.
			Assert.Matches("^[0-9A-F]{4}\\.wav$", second.CompactFileName);
			Assert.NotEqual(first.CompactFileName, second.CompactFileName);
			MediaPath spawned = MediaPath.Parse(first.FullFileName).GenerateSpawnedFileName(true).GenerateSpawnedFileName(true);
			// A spawned name adds an underscore and eight hex digits to the base and uses .tmp,
			// and spawning twice still leaves a single suffix.
			Assert.Matches("^9C3D_[0-9A-F]{8}\\.tmp$", spawned.CompactFileName);
			// The empty media path cannot generate a name, and a bare file name parses to an empty
			// path.
			Assert.False(MediaPath.Empty.GenerateFileName("VID", 1, null, ".avi", null));
			Assert.True(MediaPath.Parse("alpha.avi").IsEmpty);

			var loreta = new ExportTypeParametersLoreta();
			// The plugin path is accepted only inside a folder named exactly LORETA, which then
			// becomes PluginPath and clears FindPluginPath; LORETAX is rejected.
			Assert.False(loreta.SetPluginPath_(Path.Combine(root, "LORETAX", "plugin.dll")));
			Assert.True(loreta.FindPluginPath);
			Assert.True(loreta.SetPluginPath_(Path.Combine(root, "LORETA", "bin", "plugin.dll")));
			Assert.Equal(Path.Combine(root, "LORETA"), loreta.PluginPath);
			Assert.False(loreta.FindPluginPath);
			Directory.Delete(root, true);
		}

		[Fact]
		public void AppService_FindsInstalledDirectoryFromUninstallEntry()
		{
			const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
			// Mono keeps registry key names in lower case, so the entry is named in lower case.
			string name = "ralvidor-test-" + Guid.NewGuid().ToString("N");
			string dir = Path.Combine(Path.GetTempPath(), "Ralvidor Suite");
			// FindAppDirectory is reached by reflection, and its second parameter is read back
			// from the args array after the call.
			MethodInfo find = typeof(LibraryItem).Assembly.GetType("Ralvidor.CommonData.AppService").GetMethod("FindAppDirectory");
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(uninstall + name))
				key.SetValue("UninstallString", "\"" + Path.Combine(dir, "uninstall.exe") + "\"");
			try
			{
				object[] args = { name, null };
				// The directory is the quoted UninstallString with the quotes and file name
				// removed; an absent entry returns false and an empty string.
				Assert.True((bool)find.Invoke(null, args));
				Assert.Equal(dir, args[1]);
				args = new object[] { name + "-absent", null };
				Assert.False((bool)find.Invoke(null, args));
				Assert.Equal("", args[1]);
			}
			finally
			{
				Registry.CurrentUser.DeleteSubKeyTree(uninstall + name);
			}
		}
	}
}
