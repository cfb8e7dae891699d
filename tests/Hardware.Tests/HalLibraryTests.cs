using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralvidor.CommonData;
using Ralvidor.Essentials;
using Ralvidor.Hardware;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// The HAL as a library: calibration files and the filters of a calibrated device, the device
	/// depository and its text packing.
	/// </summary>
	public class HalLibraryTests
	{
		static List<DeviceDescription> Simulated(DeviceBase device, HardwareClassID hw)
		{
			var l = new List<DeviceDescription>();
			Assert.True(device.Enumerate(VendorID.Ralvidor, hw, ProtocolClassID.PROTOCOL_SIMULATOR, ref l));
			return l;
		}

		[Fact]
		public void StimOperations_CommandCodes()
		{
			// Frequency word 0x40, clamped to 50 Hz.
			Assert.Equal(0x4A, StimOperations.GetStimFreqCode(10));
			Assert.Equal(0x72, StimOperations.GetStimFreqCode(60));
			// Power word 0x80: the level scaled by the sampling rate, at most 63.
			Assert.Equal(0x84, StimOperations.GetStimPowerCode(StimPower.LowPower, 125));
			Assert.Equal(0x8C, StimOperations.GetStimPowerCode(StimPower.MidPower, 200));
			Assert.Equal(0x98, StimOperations.GetStimPowerCode(StimPower.HighPower, 250));
			Assert.Equal(0xB0, StimOperations.GetStimPowerCode(StimPower.HighPower, 0));
			Assert.Equal(0xBF, StimOperations.GetStimPowerCode(StimPower.Auto, 0));
			// Mode word 0xC0.
			Assert.Equal(0xC3, StimOperations.GetStimModeCode(StimMode.InfiniteBursts));
			Assert.Equal(0xC2, StimOperations.GetStimModeCode(StimMode.FiniteBursts));
			Assert.Equal(0xC1, StimOperations.GetStimModeCode(StimMode.SingleBurst));
			Assert.Equal(0xC0, StimOperations.GetStimModeCode(StimMode.StimOff));
			// Eye bits 2..5; an empty selection lights both eyes.
			Assert.Equal(0x0C, StimOperations.GetStimPatternCode(StimPattern.RightEye));
			Assert.Equal(0x30, StimOperations.GetStimPatternCode(StimPattern.LeftEye));
			Assert.Equal(0x3C, StimOperations.GetStimPatternCode(StimPattern.Both));
			Assert.Equal(0x3C, StimOperations.ProcessPattern(0x83));
		}

		static string CalLine(string name, string gain, string itGain, string offset, int fields = 17)
		{
			var f = Enumerable.Repeat("0", fields).ToArray();
			f[0] = name; f[1] = gain; f[2] = itGain; f[9] = offset;
			if (fields > 19) f[19] = "7";
			return string.Join(" ", f);
		}

		static bool ReadCal(CalibrationFile cal, params string[] lines)
		{
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, lines);
			bool ok = CalibrationFile.Read(ref cal, file);
			File.Delete(file);
			return ok;
		}

		[Fact]
		public void CalibrationFile_TextAndMemoryReadersRules()
		{
			// Text lines: name, gain, impedance gain, offset in field 9; legacy BIOn count from
			// BIO1; a twentieth field replaces the impedance gain, a nineteenth does not; unknown
			// names are skipped.
			var cal = new CalibrationFile();
			Assert.True(ReadCal(cal, CalLine("FP1:", "2", "3", "-5"), CalLine("BIO0", "4", "1", "0"), CalLine("XYZ", "0", "0", "0"), CalLine("O2", "1", "3", "0", 20), CalLine("O1", "1", "3", "0", 19)));
			var fp1 = cal.GetCalEntry(UID.FP1);
			Assert.Equal(new[] { 2f, 3f, -5f }, new[] { fp1.Gain, fp1.ITGain, fp1.Offset });
			Assert.Equal(4f, cal.GetCalEntry(UID.BIO1).Gain);
			Assert.Equal(new[] { 7f, 3f }, new[] { cal.GetCalEntry(UID.O2).ITGain, cal.GetCalEntry(UID.O1).ITGain });
			Assert.Equal(4, cal.slices[0].entries.Count);
			// A short line, a zero gain or an offset out of range fails the file.
			Assert.False(ReadCal(new CalibrationFile(), "FP1 1 1"));
			Assert.False(ReadCal(new CalibrationFile(), CalLine("FP1", "0", "1", "0")));
			Assert.False(ReadCal(new CalibrationFile(), CalLine("FP1", "1", "1", "2000000")));

			// Memory images: none, or a wrong checksum, leave one empty slice.
			var mem = new CalibrationFile { Resource = new Resource_EEG(VendorID.Ralvidor, 73, "SN") };
			Assert.Equal(1, CalibrationFile.Read(ref mem, (byte[])null));
			var image = new byte[2 + 4 + 33 + 33 * 14 + 2 + 4 + 4 + 1];
			image[image.Length - 1] = 1;
			Assert.Equal(2, CalibrationFile.Read(ref mem, image));
			Assert.Empty(mem.slices.Single().entries);
			// A profile fits the device of its version and full serial number only.
			mem.Parameters.Version = 73;
			mem.Parameters.FullSerialNumber = "SN";
			Assert.True(mem.IsMatch());
			mem.Parameters.FullSerialNumber = "SN2";
			Assert.False(mem.IsMatch());
		}

		static Resource_MultiChannel StartFirstGrab(DeviceInput device, InputMode mode, CalibrationFile cal)
		{
			var d = Simulated(device, HardwareClassID.EEG).First(x => x.Resource.ReservedVersion == 100);
			Assert.True(device.Open(d) && device.PowerOn() && device.Identify());
			var r = (Resource_MultiChannel)d.Resource;
			r.Mode = mode;
			if (cal != null)
				d.Calibration = cal;
			Assert.True(device.Start());
			// Scan jitters each batch by up to 250 ms: wait past it so the first batch is a long one.
			System.Threading.Thread.Sleep(400);
			var sw = System.Diagnostics.Stopwatch.StartNew();
			while (!(device.Scan() && device.Grab()))
			{
				Assert.True(sw.ElapsedMilliseconds < 5000, "no data from the simulator");
				System.Threading.Thread.Sleep(10);
			}
			return r;
		}

		[Fact]
		public void StartedDevice_InDataMode_FiltersTheGrabbedSamplesByItsCalibration()
		{
			// The same simulated signal, raw and through the calibration's 5 Hz band correction.
			var cal = new CalibrationFile();
			cal.Parameters.BandCorrectionLowPass = 5;
			cal.GetCalEntry(UID.FP1, true).Gain = 2;
			var raw = new DeviceInput();
			var filtered = new DeviceInput();
			var rr = StartFirstGrab(raw, InputMode.Demand, null);
			var rf = StartFirstGrab(filtered, InputMode.Data, cal);

			var fp1 = rf.EmitterList.GetEmitterDescription(0);
			Assert.Same(cal.GetCalEntry(UID.FP1), fp1.CalEntryLink);
			int n = Math.Min(rr.DataBuffer.TicksReceived, rf.DataBuffer.TicksReceived), nc = rf.InputHardwareChannelCountExternal;
			int hr = rr.EmitterList.GetEmitterDescription(0).HardwareIndex, hf = fp1.HardwareIndex;
			Assert.True(n > 10);
			// The rising sine lags behind, below the raw values but rising with them.
			for (int i = 5; i < Math.Min(n, 100); i++)
				Assert.InRange(rf.DataBuffer.DataOut[i * nc + hf], rf.DataBuffer.DataOut[(i - 1) * nc + hf], rr.DataBuffer.DataOut[i * nc + hr] - 1);
			raw.Close();
			filtered.Close();
		}

		[Fact]
		public void Depository_AddsByProtocol_FindsBySerial_ExtractsWithoutDuplicates_RemovesByProtocol()
		{
			var dep = new DeviceDescriptionDepository();
			DeviceDescription Desc(ProtocolClassID pc, ProtocolMode mode, string sn) =>
				new DeviceDescription(HardwareClassID.EEG, pc, mode) { DriverSerialNumber = sn, Address = "127.0.0.1" };
			// Stored protocols only, their classes rebuilt: MCS-EMG is EMG, mode I is biofeedback.
			Assert.True(dep.AddDevices(new List<DeviceDescription> {
				Desc(ProtocolClassID.net_LAN, ProtocolMode.ProtocolMode_N, "1"), Desc(ProtocolClassID.MCS_EMG, ProtocolMode.ProtocolMode_I, "2"),
				Desc(ProtocolClassID.module_TCP, ProtocolMode.ProtocolMode_I, "3"), Desc(ProtocolClassID.PROTOCOL_SIMULATOR, ProtocolMode.ProtocolMode_N, "4") }));
			Assert.Equal(new[] { HardwareClassID.EEG, HardwareClassID.EMG, HardwareClassID.FBC }, dep.List.Select(d => d.HardwareClass).ToArray());
			Assert.Equal(new[] { "%RALVIDOR-%EEG LAN", "MCS-EMG", "SmartBFB" }, dep.List.Select(d => d.DriverName));

			// A second device at the same address is kept, found and removed by its serial number.
			var second = Desc(ProtocolClassID.net_LAN, ProtocolMode.ProtocolMode_N, "5");
			Assert.True(dep.AddNewDeviceDescription(second));
			Assert.Same(second, dep.GetDeviceDescription(Desc(ProtocolClassID.net_LAN, ProtocolMode.ProtocolMode_N, "5")));
			Assert.True(dep.RemoveDeviceDescription((DeviceDescription)second.Clone()));

			// Extraction drops stored duplicates, gives mode N its vendor and skips what the caller has.
			dep.List.Add((DeviceDescription)dep.List[0].Clone());
			var list = new List<DeviceDescription>();
			Assert.True(dep.ExtractDevices(ProtocolClassID.net_LAN, ref list));
			Assert.Equal(3, dep.List.Count);
			Assert.Equal(VendorID.RALVIDOR, list.Single().Resource.Vendor);
			Assert.False(dep.ExtractDevices(ProtocolClassID.net_LAN, ref list));
			Assert.False(dep.ExtractDevices(ProtocolClassID.PROTOCOL_SIMULATOR, ref list));

			var link = (DeviceDescription)list[0].Clone();
			link.Flags = DeviceDescriptionLinkFlags.Enroll;
			Assert.True(dep.RemoveAllDeviceDescriptions(new List<IDeviceDescriptionLink> { link }, ProtocolClassID.net_LAN));
			Assert.Equal((DeviceDescriptionLinkFlags)0, link.Flags);
			Assert.Equal(2, dep.List.Count);
		}

		[Fact]
		public void DescriptionPacker_RoundTrip_AndMalformedText()
		{
			var d = new DeviceDescription(HardwareClassID.ElectroPoint, ProtocolClassID.IPLProtocol__, ProtocolMode.ElectroPointMain_Wifi)
			{
				DriverName = "A", DriverSerialNumber = "123", Address = "127.0.0.1", Resource = new Resource_EEG(VendorID.RalvidorInc, 1910, "SN1"),
			};
			string packed = DeviceDescriptionPacker.Pack(d);
			Assert.Equal("ElectroPoint|IPL_W|A|123|M|1910|SN1|127.0.0.1", packed);
			Assert.Equal("A_SN1_1910", DeviceDescriptionPacker.PackToFolder(d));
			var back = DeviceDescriptionPacker.Unpack(packed);
			Assert.True(back.IsEquivalent(d, true));
			Assert.Equal(new object[] { VendorID.RalvidorInc, 1910, "SN1" }, new object[] { back.Resource.Vendor, back.Resource.Version, back.Resource.SerialNumber });

			// A bridge saved without a mode reads back in MI data mode; unknown vendors and versions are defaults.
			var bridge = DeviceDescriptionPacker.Unpack("EEG|BTL|B|1|?|x|");
			Assert.Equal(ProtocolClassID.FtdiBridge_, bridge.ProtocolClass);
			Assert.Equal(ProtocolMode.IntelliPoint9_MIData, bridge.ProtocolMode);
			Assert.Equal(0, bridge.Resource.Version);
			Assert.Equal("", DeviceDescriptionPacker.Pack(null));
			Assert.Null(DeviceDescriptionPacker.Unpack(" "));
			foreach (var bad in new[] { "EEG|SIM|a|b|M|1", "NoSuchClass|SIM|a|b|M|1|s", "EEG|XYZ_1|a|b|M|1|s" })
				Assert.Equal(HardwareClassID.UnspecifiedHardware, DeviceDescriptionPacker.Unpack(bad).HardwareClass);
		}
	}
}
