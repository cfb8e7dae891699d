using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Ralvidor.Win32API
{
	/// <summary>
	/// Windows API calls used by the Ralvidor programs. On Windows each member calls the system;
	/// on any other host (Environment.OSVersion.Platform != Win32NT) it answers from this machine
	/// instead: the screen's refresh rate is taken as DefaultRefreshRate, memory comes from
	/// /proc/meminfo, window messages are ignored, the one audio output is the stand-in device,
	/// priorities go through the runtime and the DPI comes from the screen.
	/// </summary>
	public static partial class Win32
	{
		public static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

		/// <summary>
		/// Refresh rate reported for a screen where the system cannot be asked.
		/// </summary>
		public const int DefaultRefreshRate = 60;

		public const int WM_SETREDRAW = 0x000B;

		const int ENUM_CURRENT_SETTINGS = -1;

		/// <summary>
		/// Windows virtual-key code (the values of System.Windows.Forms.Keys without modifiers);
		/// callers cast the codes they need.
		/// </summary>
		public enum VK : int
		{
		}

		/// <summary>
		/// Display mode of a screen (the display part of the Windows DEVMODE structure).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct DEVMODE
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmDeviceName;
			public short dmSpecVersion;
			public short dmDriverVersion;
			public short dmSize;
			public short dmDriverExtra;
			public int dmFields;
			public int dmPositionX;
			public int dmPositionY;
			public int dmDisplayOrientation;
			public int dmDisplayFixedOutput;
			public short dmColor;
			public short dmDuplex;
			public short dmYResolution;
			public short dmTTOption;
			public short dmCollate;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string dmFormName;
			public short dmLogPixels;
			public int dmBitsPerPel;
			public int dmPelsWidth;
			public int dmPelsHeight;
			public int dmDisplayFlags;
			public int dmDisplayFrequency;
			public int dmICMMethod;
			public int dmICMIntent;
			public int dmMediaType;
			public int dmDitherType;
			public int dmReserved1;
			public int dmReserved2;
			public int dmPanningWidth;
			public int dmPanningHeight;
		}

		/// <summary>
		/// Memory figures in bytes; dwLength is set by the constructor as Windows requires.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public class MEMORYSTATUSEX
		{
			public uint dwLength;
			public uint dwMemoryLoad;
			public ulong ullTotalPhys;
			public ulong ullAvailPhys;
			public ulong ullTotalPageFile;
			public ulong ullAvailPageFile;
			public ulong ullTotalVirtual;
			public ulong ullAvailVirtual;
			public ulong ullAvailExtendedVirtual;

			public MEMORYSTATUSEX()
			{
				dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
			}
		}

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		static extern IntPtr SendMessageNative(IntPtr hWnd, int Msg, int wParam, int lParam);

		[DllImport("user32.dll", EntryPoint = "EnumDisplaySettings", CharSet = CharSet.Ansi)]
		static extern bool EnumDisplaySettingsNative(string deviceName, int modeNum, ref DEVMODE devMode);

		[DllImport("kernel32.dll", EntryPoint = "GlobalMemoryStatusEx", CharSet = CharSet.Auto, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool GlobalMemoryStatusExNative([In, Out] MEMORYSTATUSEX lpBuffer);

		public static IntPtr SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam)
		{
			if (!IsWindows)
				return IntPtr.Zero;
			return SendMessageNative(hWnd, Msg, wParam, lParam);
		}

		/// <summary>
		/// Refresh rate in Hz of the named screen's current mode; DefaultRefreshRate where the
		/// system cannot tell.
		/// </summary>
		public static int GetDisplayRefreshRate(string deviceName)
		{
			if (IsWindows)
			{
				DEVMODE mode = new DEVMODE();
				mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
				if (EnumDisplaySettingsNative(deviceName, ENUM_CURRENT_SETTINGS, ref mode) && mode.dmDisplayFrequency > 1)
					return mode.dmDisplayFrequency;
			}
			return DefaultRefreshRate;
		}

		/// <summary>
		/// Fills in total and available physical memory. Off Windows they come from /proc/meminfo
		/// (MemTotal and MemAvailable); false when they cannot be read.
		/// </summary>
		public static bool GlobalMemoryStatusEx(MEMORYSTATUSEX lpBuffer)
		{
			if (IsWindows)
				return GlobalMemoryStatusExNative(lpBuffer);
			try
			{
				ulong total = 0, available = 0;
				foreach (string line in File.ReadAllLines("/proc/meminfo"))
				{
					string[] parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length < 2)
						continue;
					if (parts[0] == "MemTotal")
						total = ulong.Parse(parts[1]) * 1024;
					else if (parts[0] == "MemAvailable")
						available = ulong.Parse(parts[1]) * 1024;
				}
				if (total == 0)
					return false;
				lpBuffer.ullTotalPhys = total;
				lpBuffer.ullAvailPhys = available;
				lpBuffer.dwMemoryLoad = (uint)(100 - available * 100 / total);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Values of SetThreadPriority.
		/// </summary>
		public enum ThreadPriority
		{
			HighestPriority = 2,
			TIME_CRITICAL = 15
		}

		/// <summary>
		/// Values of SetPriorityClass.
		/// </summary>
		public enum PriorityClass : uint
		{
			HighPriority = 0x80
		}

		[DllImport("winmm.dll", EntryPoint = "waveOutGetNumDevs")]
		private static extern int WaveOutGetNumDevs();

		[DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
		private static extern uint TimeBeginPeriod(uint period);

		[DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
		private static extern uint TimeEndPeriod(uint period);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetCurrentThread();

		[DllImport("kernel32.dll")]
		private static extern bool SetThreadPriority(IntPtr thread, int priority);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32.dll")]
		private static extern bool SetPriorityClass(IntPtr process, uint priorityClass);

		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hwnd);

		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hwnd, IntPtr dc);

		[DllImport("gdi32.dll")]
		internal static extern int GetDeviceCaps(IntPtr dc, int index);

		private const int LOGPIXELSX = 88;
		private const int LOGPIXELSY = 90;

		/// <summary>
		/// Number of audio output devices; off Windows the one stand-in output device.
		/// </summary>
		public static int waveOutGetNumDevs()
		{
			return IsWindows ? WaveOutGetNumDevs() : 1;
		}

		/// <summary>
		/// Asks for a system timer resolution of the given milliseconds; off Windows the timers
		/// already have it, and 0 (no error) is returned.
		/// </summary>
		public static uint timeBeginPeriod(uint period)
		{
			return IsWindows ? TimeBeginPeriod(period) : 0;
		}

		public static uint timeEndPeriod(uint period)
		{
			return IsWindows ? TimeEndPeriod(period) : 0;
		}

		public static bool SetCurrentThreadPriority(ThreadPriority priority)
		{
			if (IsWindows)
				return SetThreadPriority(GetCurrentThread(), (int)priority);
			System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
			return true;
		}

		/// <summary>
		/// Off Windows the process priority is raised where the user may do so; false where not.
		/// </summary>
		public static bool SetCurrentProcessPriority(PriorityClass priorityClass)
		{
			if (IsWindows)
				return SetPriorityClass(GetCurrentProcess(), (uint)priorityClass);
			try
			{
				System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
				return true;
			}
			catch (System.ComponentModel.Win32Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Dots per inch of the screen.
		/// </summary>
		public static void RetrieveSystemDpi(ref double dpiX, ref double dpiY)
		{
			if (IsWindows)
			{
				IntPtr dc = GetDC(IntPtr.Zero);
				dpiX = GetDeviceCaps(dc, LOGPIXELSX);
				dpiY = GetDeviceCaps(dc, LOGPIXELSY);
				ReleaseDC(IntPtr.Zero, dc);
				return;
			}
			using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
			{
				dpiX = graphics.DpiX;
				dpiY = graphics.DpiY;
			}
		}
	}
}
