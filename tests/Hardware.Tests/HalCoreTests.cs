/*
 * Tests that drive the HAL through DeviceInput, DeviceAux and DeviceStim against the simulator
 * protocol, plus the depository, calibration files, the PnP port list, the FIFO buffer, the kill
 * timer and impedance conversion. The helpers fix the call order the devices need: enumerate,
 * Open, PowerOn, Identify, Start, then Scan and Grab until data arrives, and finally Stop,
 * PowerOff and Close. Each test builds its own device objects, so no state is shared between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ralvidor.CommonData;
using Ralvidor.Essentials;
using Ralvidor.Hardware;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// The HAL core as its callers drive it: enumeration routing, the simulated devices through
	/// DeviceInput, calibration linking and impedance conversion.
	/// </summary>
	public class HalCoreTests
	{
		/// <summary>
		/// Asserts that enumeration succeeds, then returns the first listed description whose class
		/// equals hw exactly; First throws if the list holds only other classes.
		/// </summary>
		static DeviceDescription FirstSimulated(DeviceBase device, HardwareClassID hw)
		{
			var l = new List<DeviceDescription>();
			Assert.True(device.Enumerate(VendorID.Ralvidor, hw, ProtocolClassID.PROTOCOL_SIMULATOR, ref l));
			// The simulator opens a listed device by its exact class.
			return l.First(d => d.HardwareClass == hw);
		}

		// Scans and grabs until data arrives, as HALTEST's worker does.
		static void Stream(DeviceInput device, Resource_MultiChannel r)
		{
			// Polls for at most 5000 ms with 10 ms pauses. The && chain calls Grab only after Scan
			// succeeds, and it returns once the buffer has at least one tick.
			var sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < 5000)
			{
				if (device.Scan() && device.Grab() && r.DataBuffer.TicksReceived > 0)
					return;
				System.Threading.Thread.Sleep(10);
			}
			// Fails the test with a message instead of returning silently after the deadline.
			Assert.True(false, "no data from the simulator");
		}

		/// <summary>
		/// The resource is read only after Identify and cast to the multichannel type, so a
		/// non-multichannel resource throws here. A failed Start reports the HAL error code as its
		/// message.
		/// </summary>
		static Resource_MultiChannel OpenAndStart(DeviceInput device, DeviceDescription d)
		{
			Assert.True(device.Open(d));
			Assert.True(device.PowerOn());
			Assert.True(device.Identify());
			var r = (Resource_MultiChannel)device.ActiveDeviceDescription.Resource;
			Assert.True(device.Start(), device.HALError.Code.ToString());
			return r;
		}

		/// <summary>
		/// Undoes OpenAndStart in reverse order and checks that the device reports itself closed.
		/// </summary>
		static void StopAndClose(DeviceInput device)
		{
			Assert.True(device.Stop());
			Assert.True(device.PowerOff());
			Assert.True(device.Close());
			Assert.False(device.IsOpened);
		}

		[Fact]
		public void SimulatedEEG_EnumerateOpenPowerIdentifyStartScanGrabStopClose()
		{
			var device = new DeviceInput();
			int v = 0, vv = 0;
			device.GetHALVersion(ref v, ref vv);
			// Only the first number returned by GetHALVersion is checked.
			Assert.Equal(17, v);
			var l = new List<DeviceDescription>();
			// The return value of this enumeration is not asserted; only the EEG entry picked from
			// the list matters.
			device.Enumerate(ProtocolClassID.LPT, ref l);
			var r = OpenAndStart(device, l.First(d => d.HardwareClass == HardwareClassID.EEG));

			Assert.Equal(100, r.Version);
			Assert.Equal("SIMX", r.SerialNumber);
			Assert.Equal("SmartBCI x24", r.GetDeviceName());
			Assert.Equal(500, r.CarrierSamplingFrequency);
			Assert.Equal(24, r.InputHardwareChannelCountExternal);
			Assert.Equal(3, r.DataBuffer.BytesPerTick);
			// FP1 and FP2 take the test signal on the left and on the right.
			Assert.Equal(new[] { 1, 2 }, new[] { r.EmitterList.GetEmitterDescription(0).Align, r.EmitterList.GetEmitterDescription(1).Align });

			Stream(device, r);
			int nc = r.InputHardwareChannelCountExternal;
			// DataOut holds ticks one after another, nc values each, as the indexing i * nc +
			// index in these tests shows. Skipping nc values reads the second tick: with 24
			// channels, values 24 to 47.
			int[] tick = r.DataBuffer.DataOut.Skip(nc).Take(nc).ToArray();
			// Every channel carries the 50 uV sine in counts of the interface.
			double amplitude = 50 / r.EmitterList.GetEmitterDescription(0).UnitsPerSample;
			Assert.All(tick, x => Assert.InRange(Math.Abs(x), 1, amplitude + 1));
			Assert.Equal(HALErrorCode.OK, device.HALError.Code);
			StopAndClose(device);
		}

		[Fact]
		public void SimulatedPolyAndPulse_StreamGeneratedData()
		{
			var poly = new DeviceInput();
			var pr = OpenAndStart(poly, FirstSimulated(poly, HardwareClassID.DEVICE_ANY_POLY));
			Assert.True(pr is Resource_Poly);
			Stream(poly, pr);
			Assert.Equal(UID.BIO1, pr.EmitterList.GetEmitterDescription(0).UID);
			StopAndClose(poly);

			var pulse = new DeviceInput();
			var d = FirstSimulated(pulse, HardwareClassID.DEVICE_ANY_PULSE);
			Assert.Equal("pulseA", d.DriverName);
			var r = OpenAndStart(pulse, d);
			Stream(pulse, r);
			int nc = r.InputHardwareChannelCountExternal;
			// nc plus a hardware index addresses that channel in the second tick. The simulated
			// pulse values must fall within 67–73 and saturation within 94–100.
			Assert.InRange(r.DataBuffer.DataOut[nc + r.EmitterFactory.GetHardwareIndex(UID.CHR)], 67, 73);
			Assert.InRange(r.DataBuffer.DataOut[nc + r.EmitterFactory.GetHardwareIndex(UID.SAT)], 94, 100);
			StopAndClose(pulse);
		}

		[Fact]
		public void StartedDevice_LinksItsCalibrationToTheEmitters()
		{
			var device = new DeviceInput();
			var l = new List<DeviceDescription>();
			device.Enumerate(ProtocolClassID.PROTOCOL_SIMULATOR, ref l);
			// The description with ReservedVersion 73 is the one whose resource supports device
			// memory.
			Assert.True(device.Open(l.First(d => d.Resource.ReservedVersion == 73)));
			device.PowerOn();
			device.Identify();
			var desc = device.ActiveDeviceDescription;
			var r = (Resource_MultiChannel)desc.Resource;
			Assert.True(r.IsROMSupported());

			// A memory image: gains stored as reciprocals, offsets, impedance gains and offsets.
			var ms = new System.IO.MemoryStream();
			var w = new System.IO.BinaryWriter(ms);
			// Layout: a short and a float header, 33 bytes, then four 33-entry blocks: reciprocal
			// gains, offsets, impedance gains, and short values. A short, a float and 4 bytes
			// follow.
			w.Write((short)0); w.Write(1f); w.Write(new byte[33]);
			// Entry 0 stores 0.5, so FP1 must read back with gain 1 / 0.5 = 2.
			for (int j = 0; j < 33; j++) w.Write(j == 0 ? 0.5f : 1f);
			for (int j = 0; j < 33; j++) w.Write(j == 0 ? 10f : 0f);
			for (int j = 0; j < 33; j++) w.Write(1f);
			for (int j = 0; j < 33; j++) w.Write((short)0);
			w.Write((short)0); w.Write(1f); w.Write(new byte[4]);
			// Size check: 2+4+33+3×132+66+2+4+4 = 511 bytes, plus the checksum byte makes 512,
			// which must equal the ROM BufferLength.
			byte[] memory = ms.ToArray().Concat(new byte[1]).ToArray();
			// The checksum is the int sum of all preceding bytes cast to byte, so only its low 8
			// bits are kept.
			memory[memory.Length - 1] = (byte)memory.Take(memory.Length - 1).Sum(b => b);
			Assert.Equal(r.GetROMParameters().BufferLength, memory.Length);
			// A return of 0 means the image was accepted; HalLibraryTests shows 1 for no image and
			// 2 for a bad checksum.
			Assert.Equal(0, CalibrationProfile.Read(ref desc.Calibration, r, memory));
			// The profile read from memory is saved and read back as a calibration file.
			string file = System.IO.Path.GetTempFileName() + ".calx";
			Assert.True(CalibrationFile.WriteXML(desc.Calibration, file));
			var saved = new CalibrationFile();
			Assert.True(CalibrationFile.Read(ref saved, file));
			System.IO.File.Delete(file);
			Assert.Equal(2f, saved.GetCalEntry(UID.FP1).Gain);

			// Start links each emitter to its calibration entry, so the values read from memory
			// become visible through CalEntryLink.
			Assert.True(device.Start());
			var fp1 = r.EmitterList.GetEmitterDescription(0);
			Assert.Equal(UID.FP1, fp1.UID);
			Assert.Equal(2f, fp1.CalEntryLink.Gain);
			Assert.Equal(10f, fp1.CalEntryLink.Offset);
			StopAndClose(device);
		}

		[Fact]
		public void SimulatedAuxiliaryAndStimulatorDevices_OpenThroughDeviceAuxAndDeviceStim_ButDoNotStartAsInputs()
		{
			// The phono and sensor simulators answer the audio and smart auxiliary classes.
			foreach (var hw in new[] { HardwareClassID.DEVICE_RALVIDOR_AUDIO_FTDI, HardwareClassID.DEVICE_RALVIDOR_SMART_AUX })
			{
				var aux = new DeviceAux();
				var d = FirstSimulated(aux, hw);
				Assert.True(aux.Open(d) && aux.PowerOn() && aux.Identify());
				// Play succeeds even though the simulator has no player, while the volume and
				// memory calls below are refused.
				Assert.True(aux.Play(1));
				// The simulator has neither a player nor device memory.
				Assert.False(aux.SetVolume(100, 100));
				Assert.False(aux.WriteMemory(new byte[4], 4, 0));
				Assert.True(aux.Close());
			}

			var settings = new StimulationSettings(StimulationAuxType.Flash, StimMode.InfiniteBursts, StimPower.HighPower, StimPattern.Both, 10);
			// A DeviceStim that was never opened refuses stimulation.
			Assert.False(new DeviceStim().SetStimulation(settings));

			// The stimulator simulator lists flash, phono and MCS devices and opens each of them.
			var l = new List<DeviceDescription>();
			Assert.True(new DeviceStim().Enumerate(VendorID.Ralvidor, HardwareClassID.SIMULATION, ProtocolClassID.PROTOCOL_SIMULATOR, ref l));
			// The simulator lists seven descriptions in this fixed order, three flash, three phono
			// and one MCS, so the indices 0, 3 and 6 below pick one of each kind.
			Assert.Equal(new[] { HardwareClassID.SIMULATION, HardwareClassID.SIMULATION, HardwareClassID.SIMULATION,
				HardwareClassID.PHONO, HardwareClassID.PHONO, HardwareClassID.PHONO, HardwareClassID.MCS }, l.Select(x => x.HardwareClass).ToArray());
			foreach (var d in new[] { l[0], l[3], l[6] })
			{
				var stim = new DeviceStim();
				Assert.True(stim.Open(d) && stim.PowerOn() && stim.Identify());
				// Identify fills Version, which must match the ReservedVersion the listing
				// carried.
				Assert.Equal(d.Resource.ReservedVersion, d.Resource.Version);
				Assert.Equal("SIMX", d.Resource.SerialNumber);
				Assert.True(stim.SetStimulation(settings));
				// No player: Play does nothing and reports success, the volume is refused.
				Assert.True(stim.Play(0));
				Assert.False(stim.SetVolume(1, 1));
				Assert.True(stim.Close());
			}
			Assert.True(l[0].Resource is Resource_Flash);
			Assert.Equal("RALVIDOR-PHONO", l[3].Resource.GetDeviceName());
			// An EEG amplifier without a stimulator refuses stimulation.
			var eeg = new DeviceInput();
			// The && makes SetStimulation run only when Open succeeded.
			Assert.True(eeg.Open(FirstSimulated(eeg, HardwareClassID.EEG)) && !eeg.SetStimulation(settings));
			eeg.Close();

			// Neither a stimulator nor an auxiliary device has channels to stream.
			foreach (var hw in new[] { HardwareClassID.SIMULATION, HardwareClassID.DEVICE_RALVIDOR_SMART_AUX })
			{
				var input = new DeviceInput();
				Assert.True(input.Open(FirstSimulated(input, hw)) && input.PowerOn() && input.Identify());
				// Start must fail with StartFail, because these resources have no input channels.
				Assert.False(input.Start());
				Assert.Equal(HALErrorCode.StartFail, input.HALError.Code);
				Assert.True(input.Close());
			}
		}

		[Fact]
		public void Depository_KeepsFindsUpdatesExtractsAndRemovesDescriptions()
		{
			var dep = new DeviceDescriptionDepository();
			var d = new DeviceDescription(HardwareClassID.EEG, ProtocolClassID.net_LAN, ProtocolMode.ProtocolMode_N) { DriverSerialNumber = "123", Address = "127.0.0.1" };
			Assert.True(dep.AddNewDeviceDescription(d));
			// A clone counts as the same device, so the second add is refused.
			Assert.False(dep.AddNewDeviceDescription((DeviceDescription)d.Clone()));

			var update = (DeviceDescription)d.Clone();
			update.Resource.Version = 99;
			// The update is matched to the stored description and replaces its resource, as the
			// version 99 read back shows.
			dep.UpdateDeviceDescription(update);
			Assert.Equal(99, dep.GetDeviceDescription(d).Resource.Version);

			var xs = new System.Xml.Serialization.XmlSerializer(typeof(DeviceDescriptionDepository));
			var sw = new System.IO.StringWriter();
			xs.Serialize(sw, dep);
			// The XML round trip keeps the description equivalent and restores the concrete
			// Resource_EEG type.
			var back = (DeviceDescriptionDepository)xs.Deserialize(new System.IO.StringReader(sw.ToString()));
			var list = new List<DeviceDescription>();
			Assert.True(back.ExtractDevices(ProtocolClassID.net_LAN, ref list));
			Assert.True(list.Single().IsEquivalent(d, true));
			Assert.True(list.Single().Resource is Resource_EEG);

			Assert.True(dep.RemoveDeviceDescription(d));
			Assert.Empty(dep.List);
		}

		[Fact]
		public void CalibrationFile_ReadsBackWhatItWrote()
		{
			var cal = new CalibrationFile { Resource = new Resource_EEG(VendorID.Ralvidor, 73, "SN") };
			cal.GetCalEntry(UID.FP1, true).Gain = 2;
			string file = System.IO.Path.GetTempFileName() + ".calx";
			CalibrationFile.WriteXML(cal, file);
			// The device resource the profile is linked to is not part of the file.
			Assert.DoesNotContain("<Resource", System.IO.File.ReadAllText(file));
			var read = new CalibrationFile();
			Assert.True(CalibrationFile.Read(ref read, file));
			System.IO.File.Delete(file);
			Assert.Equal(2f, read.GetCalEntry(UID.FP1).Gain);
			// Reading from a file marks the profile LoadedFromFile.
			Assert.Equal(Ralvidor.Calibration.AcquiredState.LoadedFromFile, read.Parameters.State);
		}

		[Fact]
		public void PnpPortList_CdcPortDoesNotTurnALaterFarmedPortIntoACap()
		{
			var ports = new List<Ralvidor.Hardware.Common.PNPEnumerator.PNPPort>
			{
				new Ralvidor.Hardware.Common.PNPEnumerator.PNPPort { VIDPID = "VID_1FC9&PID_0094", PortName = "COM3" },
				new Ralvidor.Hardware.Common.PNPEnumerator.PNPPort { VIDPID = "VID_0483&PID_5740", PortName = "COM4" },
			};
			// The output keeps the input order. The first port becomes a cap in USB_SERIAL_NOWAIT
			// mode, and the second stays an electrode in the caller's Hybrid mode, unaffected by
			// the port before it.
			var l = Ralvidor.Hardware.Common.PNPEnumerator.PortListToDevicedescriptionList(ports, ProtocolClassID.EEG, ProtocolMode.Hybrid);
			Assert.Equal(new[] { HardwareClassID.DEVICE_EEG_CAP, HardwareClassID.DEVICE_EEG_ELECTRODE }, l.Select(d => d.HardwareClass).ToArray());
			Assert.Equal(new[] { ProtocolMode.USB_SERIAL_NOWAIT, ProtocolMode.Hybrid }, l.Select(d => d.ProtocolMode).ToArray());
		}

		[Fact]
		public void FifoBuffer_SecondFullWriteWithoutReading_ReportsTheOverwrite()
		{
			var fifo = new FIFOBuffer(16);
			// Exactly full loses nothing; a second full lap overwrites all 16 unread bytes.
			Assert.True(fifo.Write(new byte[16], 16));
			Assert.False(fifo.Write(new byte[16], 16));
		}

		[Fact]
		public void StockedCore_RestartedKillTimer_KillsOnceAtTheNewTime()
		{
			int kills = 0;
			var stocked = new StockedCoreObject(null);
			// The second StartKillTimer replaces the first. No kill by 600 ms shows the 100 ms
			// timer was dropped, and kills then reaches 1 at the new 1500 ms time.
			stocked.StartKillTimer(o => System.Threading.Interlocked.Increment(ref kills), 100);
			stocked.StartKillTimer(o => System.Threading.Interlocked.Increment(ref kills), 1500);
			System.Threading.Thread.Sleep(600);
			Assert.Equal(0, kills);
			// Interlocked is used because the callback runs off the test thread.
			Assert.True(System.Threading.SpinWait.SpinUntil(() => kills == 1, 5000));
			// Stops the timer so nothing fires after the test ends.
			stocked.PreventKillTimer();
		}

		class AmplitudeIsImpedance : ImpedanceModelBase
		{
			/// <summary>
			/// An identity model: the base gets zeros and the impedance equals the amplitude, so
			/// results show only the conversion rules.
			/// </summary>
			public AmplitudeIsImpedance() : base(0, 0) { }
			public override double ValueToImpedance(UID uid, double XValue) { return XValue; }
		}

		[Fact]
		public void Impedance_ReferentAboveTheCap_IsNotSubtractedFromTheOtherChannels()
		{
			var r = new Resource_EEG();
			r.EmitterFactory.ClearEmitters();
			var rf = new EmitterDescription(UID.ReferentCommon) { HardwareIndex = 0, AmplitudeValue = 5000 };
			var fp1 = new EmitterDescription(UID.FP1) { HardwareIndex = 1, AmplitudeValue = 20 };
			r.EmitterFactory.Add(rf);
			r.EmitterFactory.Add(fp1);
			// The referent's 5000 is reported as 9999. FP1 keeps 20, so the referent's value is
			// not subtracted from it.
			new AmplitudeIsImpedance().AmplitudesToImpedances(r);
			Assert.Equal(9999, rf.ImpedanceResultValue);
			Assert.Equal(20, fp1.ImpedanceResultValue);
		}
	}
}
