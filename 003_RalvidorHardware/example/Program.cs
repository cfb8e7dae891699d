// Example: a library caller enumerates the HAL's simulated pulse oximeters and streams the first.
using System;
using System.Collections.Generic;
using System.Threading;
using Ralvidor.CommonData;
using Ralvidor.Hardware;

namespace Ralvidor.Hardware.Example
{
	static class Program
	{
		static int Main()
		{
			var device = new DeviceInput();
			var list = new List<DeviceDescription>();
			// Enumerate reporting failure and finding no device both end the run with exit code 1
			// and the HAL error code.
			if (!device.Enumerate(VendorID.Ralvidor, HardwareClassID.DEVICE_ANY_PULSE, ProtocolClassID.PROTOCOL_SIMULATOR, ref list) || list.Count == 0)
			{
				Console.WriteLine("no device: " + device.HALError.Code);
				return 1;
			}
			foreach (var d in list)
				Console.WriteLine("found {0} ({1}, version {2})", d.DriverName, d.HardwareClass, d.Resource.ReservedVersion);

			// The && chain runs the steps in the order Start needs, since Start refuses an
			// unopened or unpowered device; the first failing step stops the chain, and HALError
			// then holds its code.
			if (!(device.Open(list[0]) && device.PowerOn() && device.Identify() && device.Start()))
			{
				Console.WriteLine("cannot start: " + device.HALError.Code);
				return 1;
			}
			// The cast holds because Start refuses any resource that is not multichannel.
			var r = (Resource_MultiChannel)device.ActiveDeviceDescription.Resource;
			Console.WriteLine("streaming {0} {1} at {2} Hz", r.GetDeviceName(), r.SerialNumber, r.CarrierSamplingFrequency);
			int nc = r.InputHardwareChannelCountExternal;
			int chr = r.EmitterFactory.GetHardwareIndex(UID.CHR), sat = r.EmitterFactory.GetHardwareIndex(UID.SAT);
			for (int batches = 0; batches < 5; )
			{
				Thread.Sleep(200);
				if (device.Scan() && device.Grab())
				{
					// The index reads DataOut as ticks of nc values each; with 10 ticks and 4
					// channels, the last tick starts at 36, and the emitter's hardware index picks
					// the channel.
					int last = (r.DataBuffer.TicksReceived - 1) * nc;
					Console.WriteLine("{0} ticks, pulse {1}/min, SpO2 {2}%", r.DataBuffer.TicksReceived, r.DataBuffer.DataOut[last + chr], r.DataBuffer.DataOut[last + sat]);
					batches++;
				}
			}
			// Shutdown runs the start-up steps in reverse.
			device.Stop();
			device.PowerOff();
			device.Close();
			Console.WriteLine("closed");
			return 0;
		}
	}
}
