/*
 * Gathers the WASAPI output helpers. IsAvailable checks for OS major version 6 or later, Init
 * picks the first active render endpoint, and CreateDevice builds an output with the given share
 * mode and latency.
 */
namespace Ralvidor.ERP.Sound
{
	using System;
	using System.Linq;
	using NAudio.CoreAudioApi;
	using NAudio.Wave;
	using WasapiOut = NAudio.Output.WasapiOut;

	class WasapCreator
	{
		private static MMDevice MMDevice;
		public static bool IsAvailable
		{
			get { return Environment.OSVersion.Version.Major >= 6; }
		}

		public static void Init()
		{
			MMDeviceEnumerator MMdeviceEnum = new MMDeviceEnumerator();
			MMDeviceCollection MMDevices = MMdeviceEnum.EnumerateAudioEndPoints( DataFlow.Render, DeviceState.Active );
			// ElementAtOrDefault leaves the field null when there is no active render device, and
			// CreateDevice does not read it.
			MMDevice = MMDevices.ElementAtOrDefault( 0 );
		}

		public static WasapiOut CreateDevice(int latency, AudioClientShareMode ShareMode)
		{
			return new WasapiOut(ShareMode, false, latency );
		}
	}
}
