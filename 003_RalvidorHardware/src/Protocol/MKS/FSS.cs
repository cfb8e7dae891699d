/*
 * Binds the functions of the native FSS3.DLL library through P/Invoke and adds one wrapper that
 * turns failures into a bool. The library is loaded on the first call to any of these methods, so
 * a missing file or export shows up only then, as an exception from that call.
 */
using System;
using System.Runtime.InteropServices;

namespace Ralvidor.Hardware.Protocol.MKS
{
	internal class FSS
	{
#region Declaration

		/// <summary>
		/// Every import below names this file. The C# method names differ from the exported names,
		/// so the EntryPoint strings are what must match the library, and renaming a C# method does
		/// not change the binding.
		/// </summary>
		internal const string FSS3LibraryName = @"FSS3.DLL";
		
		/// <summary>
		/// None of these signatures pass strings, so CharSet does not change how arguments are
		/// marshaled.
		/// </summary>
		[DllImport(FSS3LibraryName, EntryPoint = "FSS_Create", CharSet = CharSet.Auto)]
		public static extern int Create();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS_CreateExt", CharSet = CharSet.Auto)]
		public static extern int CreateExt(int PortNumber);

		[DllImport(FSS3LibraryName, EntryPoint = "FSS_Done", CharSet = CharSet.Auto)]
		public static extern int Done();

		[DllImport(FSS3LibraryName, EntryPoint = "FSS_Start", CharSet = CharSet.Auto)]
		public static extern int Start(int Count);
		[DllImport(FSS3LibraryName, EntryPoint = "FSS_Stop", CharSet = CharSet.Auto)]
		public static extern int Stop();

		[DllImport(FSS3LibraryName, EntryPoint = "FSS_SetParametr", CharSet = CharSet.Auto)]
		public static extern int SetParameter(double Frequency, double InFill, double Brightness, int Pattern);

		[DllImport(FSS3LibraryName, EntryPoint = "FSS_SetAlternativParametr", CharSet = CharSet.Auto)]
		public static extern int SetAlternativeParameter(double FlashTime, double PauseTime, double Brightness, int Pattern);

		[DllImport(FSS3LibraryName, EntryPoint = "FSS_GetFrequency", CharSet = CharSet.Auto)]
		public static extern double GetFrequency();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS_GetInFill", CharSet = CharSet.Auto)]
		public static extern double GetInFill();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS_GetBrightness", CharSet = CharSet.Auto)]
		public static extern double GetBrightness();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS_GetPattern", CharSet = CharSet.Auto)]
		public static extern double GetPattern();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS3_SetCurrentDevNumber", CharSet = CharSet.Auto)]
		public static extern int SetCurrentDevNumber(int Index);
		[DllImport(FSS3LibraryName, EntryPoint = "FSS3_GetCurrentDevNumber", CharSet = CharSet.Auto)]
		public static extern int GetCurrentDevNumber();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS3_GetDllVer", CharSet = CharSet.Auto)]
		public static extern int GetDllVer();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS3_GetFirmWareVer", CharSet = CharSet.Auto)]
		public static extern int GetFirmWareVer();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS3_GetFSS3DevCount", CharSet = CharSet.Auto)]
		public static extern int GetDevCount();
		[DllImport(FSS3LibraryName, EntryPoint = "FSS_SetSyncInputEnable", CharSet = CharSet.Auto)]
		public static extern int SetSyncInputEnable(int Mode);
#endregion
		/// <summary>
		/// Maps true to 1 and false to 0 and ignores the native return value. It returns false only
		/// when the call throws, for example because the DLL or its export cannot be found.
		/// </summary>
		public static bool SetInputSyncState(bool State)
		{
			try
			{
				SetSyncInputEnable(State ? 1 : 0);
				return true;
			}
			catch(Exception) {  }
			return false;
		}
	}
}
