using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using bemitsar;
using Ralvidor.CommonData;
using Ralvidor.Essentials;
using Ralvidor.Hardware;
using Ralvidor.Hardware.Common;
using Xunit;

namespace bemitsar.Tests
{
	/// <summary>
	/// BERalvidor as an outside caller uses it, on the HAL's simulated EEG device (the first one
	/// listed: SmartBCI x24, version 100, 24 channels at 500 Hz).
	/// </summary>
	public class BERalvidorTests
	{
		// Polls as a caller's acquisition loop does, until a block of ticks is read.
		static int ReadBlock(BERalvidor b)
		{
			for (int i = 0; i < 60; i++)
			{
				Thread.Sleep(50);
				int ticks = b.readAvailable();
				if (ticks > 0)
					return ticks;
			}
			return 0;
		}

		static DeviceInput Device(BERalvidor b)
		{
			return (DeviceInput)typeof(BERalvidor).GetField("device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(b);
		}

		[Fact]
		public void Main_OpensAndClosesTheSimulatedDevice()
		{
			var output = new StringWriter();
			TextWriter stdout = Console.Out;
			Console.SetOut(output);
			new BERalvidor().setDebug(true);
			try
			{
				BERalvidor.Main(new string[0]);
			}
			finally
			{
				new BERalvidor().setDebug(false);
				Console.SetOut(stdout);
			}
			string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal("main now", lines.First());
			Assert.Equal("finished", lines.Last());
			Assert.Contains("Open returned OK", lines);
			Assert.Contains("Closing Ralvidor device", lines);
		}

		[Fact]
		public void SampleMode_ReadsInterleavedSamples_AndReportsTheDevice()
		{
			var b = new BERalvidor();
			Assert.Null(b.open());
			try
			{
				// A non-positive rate falls back to the nominal frequency.
				Assert.Null(b.start(BERalvidor.EARS_SEPARATED, 0, 0, 50));
				Assert.Equal(500, b.getSampleRate());
				int channels = b.getChannelCount();
				Assert.Equal(24, channels);
				Assert.Equal("SmartBCI x24", b.getDeviceName().Trim());
				Assert.Equal("SIMX", b.getSerialNumber());
				Assert.Equal(3, b.getBytesPerTick());

				int ticks = ReadBlock(b);
				Assert.InRange(ticks, 2, 50);
				var copy = new int[ticks * channels];
				b.getData(ref copy);
				int[] data = b.getData();
				Assert.Equal(copy, data.Take(ticks * channels).ToArray());
				// The simulator's 0.41 Hz sine of 100 uV at 0.0447 uV per unit: at most about 1118
				// units, rising through the first block.
				Assert.All(copy, v => Assert.InRange(v, -1120, 1120));
				Assert.True(data[(ticks - 1) * channels + 4] > data[4]);
				b.stop();

				// An explicit rate is used as given.
				Assert.Null(b.start(BERalvidor.EARS_DEFAULT, 1000, 0, 50));
				Assert.Equal(1000, b.getSampleRate());
			}
			finally
			{
				b.close();
			}
		}

		[Fact]
		public void Start_SetsTheEarReferenceOfEachEarsValue()
		{
			var b = new BERalvidor();
			Assert.Null(b.open());
			try
			{
				var expected = new[]
				{
					Tuple.Create(BERalvidor.EARS_SEPARATED, AAChannelsState.Separated),
					Tuple.Create(BERalvidor.EARS_JOINED, AAChannelsState.Joined),
					Tuple.Create(BERalvidor.EARS_SPLET, AAChannelsState.Splet),
					// The default leaves the state as it was.
					Tuple.Create(BERalvidor.EARS_DEFAULT, AAChannelsState.Splet),
				};
				foreach (var e in expected)
				{
					Assert.Null(b.start(e.Item1, 0, 0, 50));
					Assert.Equal(e.Item2, Device(b).ActiveDeviceDescription.AAState);
					b.stop();
				}
			}
			finally
			{
				b.close();
			}
		}

		[Fact]
		public void ImpedanceMode_ConvertsSamplesThroughTheDeviceImpedanceModel()
		{
			var b = new BERalvidor();
			Assert.Null(b.open());
			try
			{
				// Impedance mode always runs at the nominal frequency.
				Assert.Null(b.start(BERalvidor.EARS_JOINED, 300, 1, 50));
				Assert.Equal(500, b.getSampleRate());
				int channels = b.getChannelCount();
				// The simulated sine passes through zero, where every impedance is capped: read until
				// a block holds samples away from it.
				int[] raw;
				int tries = 0;
				do
				{
					int ticks = ReadBlock(b);
					Assert.True(ticks > 0);
					raw = new int[ticks * channels];
					b.getData(ref raw);
				} while (raw.All(v => Math.Abs(v) < 200) && ++tries < 40);
				int[] imp = b.getData();

				// Version 100 uses the parametric model, row 0: R = 400000 / |x| - 10.15 kOhm, in
				// tenths of kOhm and capped at 32767; the simulator has no calibration to apply.
				for (int i = 0; i < raw.Length; i++)
				{
					double r = raw[i] == 0 ? 0 : 400000.0 / Math.Abs(raw[i]) - 10.15f;
					Assert.InRange(imp[i], Math.Min(32767, r * 10) - 1, Math.Min(32767, r * 10) + 1);
				}
				Assert.Contains(imp.Take(raw.Length), v => v > 0 && v < 32767);
			}
			finally
			{
				b.close();
			}
		}

		[Fact]
		public void ImpedanceMode_ReadBeforeChannelCount_ConvertsEveryChannel()
		{
			var b = new BERalvidor();
			Assert.Null(b.open());
			try
			{
				Assert.Null(b.start(BERalvidor.EARS_JOINED, 0, 1, 50));
				// The first read comes before getChannelCount, while the count is still zero.
				Assert.True(ReadBlock(b) > 0);
				b.getData();
				int channels = b.getChannelCount();
				int ticks = ReadBlock(b);
				Assert.True(ticks > 0);
				Assert.All(b.getData().Take(ticks * channels), v => Assert.InRange(v, 0, 32767));
			}
			finally
			{
				b.close();
			}
		}

		[Fact]
		public void ChannelInfo_NotchAndStopStartAgain_ThenClose()
		{
			var b = new BERalvidor();
			Assert.Null(b.open());
			Assert.Null(b.start(BERalvidor.EARS_SEPARATED, -1, 0, 50));
			int channels = b.getChannelCount();

			Assert.Equal(0.044736, b.getUnitsPerSample(0), 6);
			Assert.Equal(b.getSampleRate(), b.getSampleRate(channels - 1));
			var names = Enumerable.Range(0, channels).Select(b.getChannelName).ToList();
			Assert.Equal(channels, names.Distinct().Count());
			Assert.DoesNotContain(UID.NOP.ToString(), names);
			// A channel the device does not have reads as NOP.
			Assert.Equal(UID.NOP.ToString(), b.getChannelName(channels));

			Assert.Equal(50, b.getHardNotch(1));
			b.setHardNotch(2, 60);
			Assert.Equal(60, b.getHardNotch(2));
			Assert.Equal(50, b.getHardNotch(1));

			// After stop the device is still open and starts again, here with another notch.
			b.stop();
			Assert.Equal("Device not started", b.getDeviceName());
			Assert.Equal(0, b.readAvailable());
			Assert.Null(b.start(BERalvidor.EARS_SEPARATED, 0, 0, 60));
			Assert.Equal(60, b.getHardNotch(1));
			Assert.True(ReadBlock(b) > 0);

			b.close();
			Assert.Equal("Device not opened", b.getDeviceName());
			Assert.Equal(-1, b.getChannelCount());
			Assert.Equal("Device not opened", b.start(BERalvidor.EARS_SEPARATED, 0, 0, 50));
		}

		[Fact]
		public void ErrorAnswers_BeforeOpenAndBeforeStart()
		{
			var b = new BERalvidor();
			Assert.Equal("Device not opened", b.start(BERalvidor.EARS_SEPARATED, 0, 0, 50));
			Assert.Equal(-2, b.getSampleRate());
			Assert.Equal(-1, b.getChannelCount());
			Assert.Equal("Device not opened", b.getDeviceName());
			Assert.Null(b.getSerialNumber());

			Assert.Null(b.open());
			try
			{
				Assert.Equal(-2, b.getSampleRate());
				Assert.Equal(-2, b.getChannelCount());
				Assert.Equal("Device not started", b.getDeviceName());
				Assert.Equal(0, b.readAvailable());
			}
			finally
			{
				b.close();
			}
		}

		[Fact]
		public void Open_AnswersWhenNoDeviceOrNoEegDeviceIsListed()
		{
			try
			{
				SimEnumerator.SimDescList = new List<SimulatorDescription>();
				Assert.Equal("Device not found", new BERalvidor().open());

				// A cap amplifier is listed with the EEG devices but is not the EEG class itself.
				SimEnumerator.SimDescList.Add(new SimulatorDescription(VendorID.Ralvidor, HardwareClassID.DEVICE_EEG_CAP, "cap", 97, "CAP"));
				Assert.Equal("EEG device not found", new BERalvidor().open());
			}
			finally
			{
				SimEnumerator.SimDescList = null;
			}
		}
	}
}
