/*
 * Collects a text description of the local PC for reports. Static fields cache hardware names read
 * through WMI, and CPU and disk performance counters give live load figures. PreInit fills the
 * caches on a thread-pool thread so later calls return quickly. InitPerformanceCounters creates
 * the counters on a background task and sets SystemPerformanceCounterValid, which GetProcessesInfo
 * and GetPerformanceInfo check before reading them. ToString joins the cached values with fresh
 * memory, monitor, privilege, process-count and uptime data into one report aligned at 30 columns.
 * All state is static, so every instance and caller shares the same caches.
 */
namespace Ralvidor.CommonData.ERP
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Security.Principal;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Microsoft.VisualBasic.Devices;
    using Ralvidor.Win32API;

    public class ComputerInformation
    {
        private static string BoardManufacturer;
        /// <summary>
        /// Stays false until the task in InitPerformanceCounters has created both counters; the
        /// readers touch the counters only while it is true.
        /// </summary>
        private static bool SystemPerformanceCounterValid;

        /// <summary>
        /// CPU utilization.
        /// </summary>
        private static PerformanceCounter cpuCounter_;

        /// <summary>
        /// HDD utilization.
        /// </summary>
        private static PerformanceCounter hddCounter_;
        private static string CPUName;
        /// <summary>
        /// Non-null only between FillMonitorsInfo and ClearMonitorsInfo; ToString reuses it when
        /// set and otherwise builds a temporary copy and drops it.
        /// </summary>
        private static StringBuilder monitorInfo;
        private static string OperatingSystem;
        private static string SoundName;
        private static string SystemType;
        private static string VideoName;
        /// <summary>
        /// These two are refilled only while null, unlike the name caches, so an empty string from
        /// a failed query stays for the rest of the run.
        /// </summary>
        private static string audioDriver;
        private static string videoDriver;

        /// <summary>
        /// Инициализирует системные счетчики памяти и процессора.
        /// </summary>
        /// <param name="Enabled">true - инициализировать счетчики. false - не инициализировать.</param>
        public static void InitPerformanceCounters(bool Enabled)
        {
            // Disabling only clears the flag; counters created earlier are kept and reused if the
            // method is later called with true.
            if (!Enabled)
            {
                SystemPerformanceCounterValid = false;
                return;
            }

            // The counters are created on a separate task and the method returns at once; until
            // the task ends the flag keeps its previous value.
            var loadTask = new Task(() =>
                {
                    bool localCounter = true;
                    try
                    {
                        // Each counter is created at most once, so repeated calls with true do not
                        // rebuild it.
                        if (cpuCounter_ == null)
                        {
                            cpuCounter_ = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                            cpuCounter_.NextValue(); // remove first broken value.
                        }

                        if (hddCounter_ == null)
                        {
                            hddCounter_ = new PerformanceCounter("PhysicalDisk", "% Disk Time", "_Total");
                            hddCounter_.NextValue(); // remove first broken value.
                        }
                    }
                    catch (Exception)
                    {
                        // A failure while creating either counter marks both unusable, even if one
                        // of them was created.
                        localCounter = false;
                    }

                    if (localCounter)
                    {
                        SystemPerformanceCounterValid = cpuCounter_ != null && hddCounter_ != null;
                    }
                    else
                    {
                        SystemPerformanceCounterValid = false;
                    }
                });
            loadTask.Start();
        }

        public static void ClearMonitorsInfo() { monitorInfo = null; }

        public static void FillMonitorsInfo()
        {
            monitorInfo = new StringBuilder();
            Screen[] screens = Screen.AllScreens;
            // Each label is left-aligned in a 30-character field, so "Resolution: " is followed by
            // 18 spaces and the values line up in one column.
            monitorInfo.AppendLine($"{"Monitors: ",-30}");
            monitorInfo.AppendLine();
            // Monitors are numbered from 1, in the order Screen.AllScreens returns them.
            for (int i = 0; i < screens.Length; i++)
            {
                Screen screen = screens[i];
                monitorInfo.AppendLine($"Monitor {i + 1}: ");
                monitorInfo.Append($"{"RefreshRate: ",-30}");
                monitorInfo.AppendLine(Win32.GetDisplayRefreshRate(screen.DeviceName).ToString());
                monitorInfo.Append($"{"Resolution: ",-30}");
                monitorInfo.AppendLine(screen.Bounds.Width + " / " + screen.Bounds.Height);
                monitorInfo.Append($"{"Primary: ",-30}");
                monitorInfo.AppendLine(screen.Primary.ToString());
                monitorInfo.Append($"{"DeviceName: ",-30}");
                // Backslashes are removed from the device name before it is written.
                monitorInfo.AppendLine(screen.DeviceName.Replace("\\", string.Empty));
            }
        }

        public static string GetCPUName()
        {
            // An empty cached value counts as not yet read, so a failed or empty WMI query is run
            // again on the next call.
            if (!string.IsNullOrEmpty(CPUName))
            {
                return CPUName;
            }

            CPUName = string.Empty;
            try
            {
                var mos = new ManagementObjectSearcher("Select * from Win32_Processor");

                // When several processors are reported, the loop keeps the name of the last one.
                foreach (ManagementObject mo in mos.Get())
                {
                    CPUName = mo["name"].ToString();
                }
            }
            catch { }

            return CPUName;
        }

        public static string GetPhysicalMemory()
        {
            string result = "";
            try
            {
                var info = new ComputerInfo();
                // Byte counts go through integer division, so 17179869184 bytes become 16384 MB
                // and any remainder is dropped; on any exception the result is the empty string.
                result = (info.TotalPhysicalMemory / 1024 / 1024).ToString() + " MB / " + (info.AvailablePhysicalMemory / 1024 / 1024).ToString() + " MB free";
            }
            catch { }
            return result;
        }

        public static string GetPhysicalMemoryEx()
        {
            string result = "";
            try
            {
                // Same format as GetPhysicalMemory, but read through Win32.GlobalMemoryStatusEx;
                // the result stays empty if that call returns false.
                var memsta = new Win32.MEMORYSTATUSEX();
                if (Win32.GlobalMemoryStatusEx(memsta))
                {
                    result = (memsta.ullTotalPhys / 1024 / 1024).ToString() + " MB / " + (memsta.ullAvailPhys / 1024 / 1024).ToString() + " MB free";
                }
            }
            catch { }

            return result;
        }

        public static string GetProcessesInfo()
        {
            var res = new StringBuilder();

            // Processes are grouped by name and their private memory is summed in MB, each rounded
            // to 2 decimals. The list is sorted with the largest first. A process that ends while
            // it is read is left out.
            var processesByName = (from x in Process.GetProcesses().Select(ReadProcess).Where(x => x != null) group x by x.Item1 into g select new {
                Name = g.Key,
                MemoryUsage = g.Sum(y => Math.Round(y.Item2 / 1024.0 / 1024.0, 2)) }).OrderByDescending(x => x.MemoryUsage).ToArray();

            // A rate counter's NextValue compares against the previous sample, so the first call
            // starts a fresh interval and the second, a second later, gives the load over that
            // second; this blocks the caller for about one second.
            if (SystemPerformanceCounterValid)
            {
                cpuCounter_.NextValue();
                System.Threading.Thread.Sleep(1000);
                res.AppendLine($"CPU usage: {cpuCounter_.NextValue().ToString("0.##")}%");
            }

            res.AppendLine($"RAM: {GetPhysicalMemory()}");
            res.AppendLine();

            foreach (var processInfo in processesByName)
            {
                // Names are padded to 25 characters, and the rounded megabyte sum is printed in
                // the default number format.
                res.AppendLine($"{processInfo.Name,-25} {processInfo.MemoryUsage}Mb");
            }

            return res.ToString();
        }

        public static string GetPerformanceInfo()
        {
            string result = null;
            // Returns null while the counters are not ready; each value covers the time since the
            // previous NextValue call on that counter, including calls made by GetProcessesInfo.
            if (SystemPerformanceCounterValid && cpuCounter_ != null && hddCounter_ != null)
            {
                result = $"CPU: {cpuCounter_.NextValue():F1}% HDD: {hddCounter_.NextValue():F1}%";
            }

            return result;
        }

        public static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void PreInit()
        {
            // A getter called before this work finishes may run its query again, because the
            // caches are plain static fields with no locking.
            ThreadPool.QueueUserWorkItem(x =>
            {
                GetCPUName();
                GetBoardManufacturer();
                GetOperatingSystem();
                GetSoundName();
                GetSystemType();
                GetVideoName();
                // The results of these two class-GUID queries are what ToString prints as the
                // driver lines.
                audioDriver = getDeviceFromHWM("4D36E96C-E325-11CE-BFC1-08002BE10318");
                videoDriver = getDeviceFromHWM("4d36e968-e325-11ce-bfc1-08002be10318");
            });
        }

        public static string GetBoardManufacturer()
        {
            if (!string.IsNullOrEmpty(BoardManufacturer))
            {
                return BoardManufacturer;
            }

            BoardManufacturer = string.Empty;
            try
            {
                var query = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_BaseBoard"));
                // Only the first Win32_BaseBoard instance is read.
                var m = query.Get().GetEnumerator();
                m.MoveNext();
                BoardManufacturer = m.Current.GetPropertyValue("Manufacturer").ToString();
            }
            catch { }

            return BoardManufacturer;
        }

        public static string GetOperatingSystem()
        {
            if (!string.IsNullOrEmpty(OperatingSystem))
            {
                return OperatingSystem;
            }

            SystemType = string.Empty;
            try
            {
                var comp = new ManagementClass("Win32_OperatingSystem");
                // When several instances are returned, the Caption of the last one is kept.
                foreach (ManagementObject obj in comp.GetInstances())
                {
                    OperatingSystem = obj["Caption"].ToString();
                }
            }
            catch { }

            return OperatingSystem;
        }

        public static string GetSoundName()
        {
            if (!string.IsNullOrEmpty(SoundName))
            {
                return SoundName;
            }

            SoundName = string.Empty;
            try
            {
                var mos = new ManagementObjectSearcher("Select * from Win32_SoundDevice");

                foreach (ManagementObject mo in mos.Get())
                {
                    SoundName = mo["Name"].ToString();
                }
            }
            catch { }

            return SoundName;
        }

        public static string GetSystemType()
        {
            if (!string.IsNullOrEmpty(SystemType))
            {
                return SystemType;
            }

            SystemType = string.Empty;
            try
            {
                var comp = new ManagementClass("Win32_ComputerSystem");
                foreach (ManagementObject obj in comp.GetInstances())
                {
                    SystemType = obj["SystemType"].ToString();
                }
            }
            catch { }

            return SystemType;
        }

        public static string GetVideoName()
        {
            if (!string.IsNullOrEmpty(VideoName))
            {
                return VideoName;
            }

            VideoName = string.Empty;
            try
            {
                var mos = new ManagementObjectSearcher("Select * from Win32_VideoController");

                foreach (ManagementObject mo in mos.Get())
                {
                    VideoName = mo["Name"].ToString();
                }
            }
            catch { }

            return VideoName;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Each line pairs a 30-character label with a value; hardware names come from the
            // caches, while memory, monitors, administrator status, process count and uptime are
            // read anew on every call.
            sb.Append($"{"OS: ",-30}");
            sb.AppendLine(GetOperatingSystem());

            sb.Append($"{"CPU: ",-30}");
            sb.AppendLine(GetCPUName());

            sb.Append($"{"Motherboard manufacturer: ",-30}");
            sb.AppendLine(GetBoardManufacturer());

            sb.Append($"{"SystemType: ",-30}");
            sb.AppendLine(GetSystemType());

            sb.Append($"{"RAM: ",-30}");
            sb.AppendLine(GetPhysicalMemory());

            sb.Append($"{"VideoCard: ",-30}");
            sb.AppendLine(GetVideoName());

            sb.Append($"{"SoundCard ",-30}");
            sb.AppendLine(GetSoundName());

            sb.Append($"{"Driver version ",-30}");
            // The driver lines are queried here only if PreInit has not already set them.
            sb.AppendLine(audioDriver ?? (audioDriver = getDeviceFromHWM("4D36E96C-E325-11CE-BFC1-08002BE10318")));

            sb.Append($"{"Driver version ",-30}");
            sb.AppendLine(videoDriver ?? (videoDriver = getDeviceFromHWM("4d36e968-e325-11ce-bfc1-08002be10318")));
            // Text stored by an earlier FillMonitorsInfo call is reused even if the monitors have
            // changed since; otherwise the text is built and then cleared, so no cache is left
            // behind.
            if (monitorInfo != null)
            {
                sb.Append(monitorInfo.ToString());
            }
            else
            {
                FillMonitorsInfo();
                sb.Append(monitorInfo.ToString());
                ClearMonitorsInfo();
            }

            sb.Append($"{"Is user administrator: ",-30}");
            sb.AppendLine(IsAdministrator().ToString());

            sb.Append($"{"Process number: ",-30}");
            sb.AppendLine(Process.GetProcesses().Length.ToString());

            sb.Append($"{"Time from start: ",-30}");
            // Environment.TickCount is milliseconds since system start, shown as days.hh:mm:ss;
            // for example 90061000 ms prints as 1.01:01:01.
            sb.AppendLine(TimeSpan.FromMilliseconds(Environment.TickCount).ToString(@"d\.hh\:mm\:ss"));

            return sb.ToString();
        }
        #region HelperFunctions

        /// <summary>
        /// Name and private memory of a process; null when it has ended meanwhile.
        /// </summary>
        private static Tuple<string, long> ReadProcess(Process process)
        {
            try
            {
                // Reading a process that has already exited throws InvalidOperationException;
                // returning null lets GetProcessesInfo filter that process out.
                return Tuple.Create(process.ProcessName, process.PrivateMemorySize64);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        private static string getDeviceFromHWM(string deviceGuid)
        {
            string result = string.Empty;
            try
            {
                // The GUID is lowercased and wrapped in braces before it goes into the WQL filter
                // on ClassGuid.
                var mos = new ManagementObjectSearcher(@"\root\cimv2", "Select DeviceName, DriverVersion From Win32_PnPSignedDriver WHERE ClassGuid = '{" + deviceGuid.ToLower() + "}'");

                foreach (ManagementObject mo in mos.Get())
                {
                    // When several drivers match, only the last DeviceName----->DriverVersion pair
                    // is returned; with no match or an error the result is empty.
                    result = $"{mo["DeviceName"]}----->{mo["DriverVersion"]}";
                }
            }
            catch { }

            return result;
        }
        #endregion
    }
}
