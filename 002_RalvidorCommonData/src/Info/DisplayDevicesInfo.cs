namespace Ralvidor.CommonData.Info
{
	using System;
	using System.Runtime.InteropServices;
	using Ralvidor.Win32API;

	/// <summary>
	/// Physical facts about the display devices.
	/// </summary>
	public static class DisplayDevicesInfo
	{
		private const int HORZSIZE = 4;
		private const int VERTSIZE = 6;
		private const int HORZRES = 8;
		private const int VERTRES = 10;

		[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateDC(string driver, string device, string output, IntPtr initData);

		[DllImport("gdi32.dll")]
		private static extern bool DeleteDC(IntPtr dc);

		/// <summary>
		/// Pixels per millimetre of the named display, from its reported physical size. False where
		/// the size is not known (off Windows, or a display that reports none).
		/// </summary>
		public static bool GetPixelsInMillimeter(string deviceName, out double pixelsInMmX, out double pixelsInMmY)
		{
			pixelsInMmX = pixelsInMmY = 0;
			if (!Win32.IsWindows)
				return false;
			IntPtr dc = CreateDC("DISPLAY", deviceName, null, IntPtr.Zero);
			if (dc == IntPtr.Zero)
				return false;
			int widthMm = Win32.GetDeviceCaps(dc, HORZSIZE), heightMm = Win32.GetDeviceCaps(dc, VERTSIZE);
			if (widthMm > 0 && heightMm > 0)
			{
				pixelsInMmX = Win32.GetDeviceCaps(dc, HORZRES) / (double)widthMm;
				pixelsInMmY = Win32.GetDeviceCaps(dc, VERTRES) / (double)heightMm;
			}
			DeleteDC(dc);
			return pixelsInMmX > 0;
		}
	}
}
