/*
 * Finds the newest copy of a driver package in the Windows driver store and uses it to restore a
 * library into the system folder. GetRecentINFPath lists the FileRepository subfolders that match
 * a wildcard. For each one it reads the package's INF DriverVer entry through InfFile, which calls
 * the kernel32 profile-string API, and it keeps the folder with the greatest version string.
 * ReallocateFTDILibrary copies a file out of that folder. Failures return null or false instead of
 * throwing.
 */
namespace Ralvidor.Hardware
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    internal class DriverStoreManager
    {
        private const string DriverStoreFolder = @"DriverStore\FileRepository";
        public static string GetRecentINFPath(string BaseNamePattern, string InfFileName)
        {
            // If any part of the store path is missing, the search ends with null.
            string FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            if (string.IsNullOrEmpty(FolderPath))
                return null;
            string DriverStordePath = Path.Combine(FolderPath, DriverStoreFolder);
            if (string.IsNullOrEmpty(DriverStordePath))
                return null;
            if (!Directory.Exists(DriverStordePath))
                return null;
            List<DriverStoreLocation> HostControllerLocations = new List<DriverStoreLocation>();
            DirectoryInfo DriverStorageDirectory = new DirectoryInfo(DriverStordePath);
            string DirectorySearchInExpression = BaseNamePattern;
            // BaseNamePattern is a GetDirectories wildcard, such as "ftdibus*" from
            // ReallocateFTDILibrary. A matching folder counts only if it contains InfFileName.
            foreach (DirectoryInfo DriverStoreItemDirectory in DriverStorageDirectory.GetDirectories(DirectorySearchInExpression))
            {
                string InIFullPath = Path.Combine(DriverStoreItemDirectory.FullName, InfFileName);
                if (File.Exists(InIFullPath))
                    try
                    {
                        InfFile HostControllerInfFile = new InfFile(InIFullPath);
                        // DriverVer holds date and version separated by a comma; part 0 becomes
                        // Date and part 1 becomes Version. A missing key reads as an empty string,
                        // which splits into one element and is skipped. Unreadable INF files are
                        // dropped by the catch.
                        string[] DriverVersionValue = HostControllerInfFile.ReadValue("Version", "DriverVer").Split(new char[] { ',' });
                        if (DriverVersionValue.Length > 1)
                        {
                            DriverStoreLocation driver = new DriverStoreLocation(DriverStoreItemDirectory.FullName, DriverVersionValue[0], DriverVersionValue[1]);
                            HostControllerLocations.Add(driver);
                        }
                    }
                    catch (Exception) { }
            }
            if (HostControllerLocations != null)
            {
                DriverStoreLocation TopLocation = null;
                string Version = "";
                // Picks the greatest version by invariant, case-insensitive string comparison, not
                // numeric. Starting from an empty string, any non-empty version beats it. Because
                // the test is strictly greater, equal versions keep the first folder seen.
                foreach (DriverStoreLocation l in HostControllerLocations)
                    if (string.Compare(l.Version, Version, StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        TopLocation = l;
                        Version = l.Version;
                    }
                if (TopLocation != null)
                    return TopLocation.Path;
            }
            return null;
        }
        public static bool ReallocateFTDILibrary()
        {
            // The target is the system folder and the source is the i386 subfolder of the newest
            // ftdibus package. An existing target is overwritten.
            string DriverDLLName = "FTD2XX.dll";
            string FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string ApplicationFullPath = Path.Combine(FolderPath, DriverDLLName);
            if (string.IsNullOrEmpty(ApplicationFullPath)) return false;
            string SourceFolderPath = GetRecentINFPath("ftdibus*", "ftdibus.inf");
            if (string.IsNullOrEmpty(SourceFolderPath)) return false;
            string SourceFilePath = Path.Combine(SourceFolderPath, "i386", DriverDLLName);
            if (string.IsNullOrEmpty(SourceFilePath)) return false;
            try
            {
                File.Copy(SourceFilePath, ApplicationFullPath, true);
                return true;
            }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Reads and writes INF files through the INI profile API, which works because they share
        /// the same section and key layout.
        /// </summary>
        public class InfFile
        {
            public string path;
            public InfFile(string INIPath)
            {
                path = INIPath;
            }
            [DllImport("kernel32")]
            private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
            [DllImport("kernel32")]
            private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
            public void WriteValue(string Section, string Key, string Value)
            {
                WritePrivateProfileString(Section, Key, Value, this.path);
            }
            public string ReadValue(string Section, string Key)
            {
                // Values longer than the 255-character buffer come back cut short, and a missing
                // key gives the empty default.
                StringBuilder temp = new StringBuilder(255);
                GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
                return temp.ToString();
            }
        }
        /// <summary>
        /// Holds one candidate package: its folder and the two parts of its DriverVer entry.
        /// </summary>
        private class DriverStoreLocation
        {
            public string Path;
            public string Date;
            public string Version;
            public DriverStoreLocation(string Path, string Date, string Version)
            {
                this.Path = Path;
                this.Date = Date;
                this.Version = Version;
            }
            public override string ToString()
            {
                // Formats the location as date, version, then path, separated by spaces.
                return Date + " " + Version + " " + Path;
            }
        }
    }
}
