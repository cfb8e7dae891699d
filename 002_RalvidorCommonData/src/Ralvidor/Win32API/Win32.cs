using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Ralvidor.Win32API
{
	/// <summary>
	/// Windows API calls used by the Ralvidor programs. On Windows each member calls the system;
	/// on any other host (Environment.OSVersion.Platform != Win32NT) it answers from this machine
	/// instead: the screen's refresh rate is taken as DefaultRefreshRate, memory comes from
	/// /proc/meminfo, and window messages are ignored.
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
	}
}
