using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Ralvidor.Hardware;
using Ralvidor.Hardware.Common;
using Xunit;

namespace HALTEST.Tests
{
	/// <summary>
	/// HALTEST run through its own Main, with standard input and output redirected, on the HAL's
	/// simulated devices.
	/// </summary>
	public class ProgramTests
	{
		/// <summary>
		/// Standard input that types each command once two more data batches are printed, so the
		/// command before it has taken effect, and then ends. Marks holds the output length at each
		/// typed command and at the end.
		/// </summary>
		class TypedInput : TextReader
		{
			readonly StringWriter output;
			readonly Queue<string> commands;
			public readonly List<int> Marks = new List<int>();

			public TypedInput(StringWriter output, string[] commands)
			{
				this.output = output;
				this.commands = new Queue<string>(commands);
			}

			// Console.Out is the synchronized writer the worker thread prints through.
			string Text()
			{
				lock (Console.Out) return output.ToString();
			}

			static int Batches(string text) => Regex.Matches(text, "^DataTicksReceived", RegexOptions.Multiline).Count;

			public override string ReadLine()
			{
				int seen = Batches(Text());
				var sw = Stopwatch.StartNew();
				while (Batches(Text()) < seen + 2 && sw.ElapsedMilliseconds < 10000)
					Thread.Sleep(10);
				Marks.Add(Text().Length);
				return commands.Count > 0 ? commands.Dequeue() : null;
			}
		}

		static string Run(string[] args, string[] commands, out List<int> marks)
		{
			var output = new StringWriter();
			var input = new TypedInput(output, commands);
			TextWriter stdout = Console.Out;
			TextReader stdin = Console.In;
			Console.SetOut(output);
			Console.SetIn(input);
			try
			{
				Assembly.Load("HALTEST").EntryPoint.Invoke(null, new object[] { args });
			}
			finally
			{
				Console.SetOut(stdout);
				Console.SetIn(stdin);
			}
			marks = input.Marks;
			return output.ToString().Replace("\r", "");
		}

		// The XML document HALTEST prints before its input thread starts.
		static XElement Document(string output)
		{
			int start = output.IndexOf("<?xml"), end = output.IndexOf("</Ralvidor>") + "</Ralvidor>".Length;
			return XDocument.Parse(output.Substring(start, end - start)).Root;
		}

		[Fact]
		public void PrintsHalVersionAndSimulatedDeviceListAsXml()
		{
			XElement doc = Document(Run(new string[0], new[] { "EXIT" }, out _));
			Assert.Equal("17.88", (string)doc.Element("HAL").Element("Version"));
			var devices = doc.Element("Information").Element("Devices").Elements("Device").ToList();
			Assert.Equal(10, devices.Count);
			Assert.Equal("SmartBCI x24 v100", (string)devices[0].Element("Model"));
			Assert.Equal("sim093", (string)devices[0].Element("Name"));
			Assert.Matches("^AA[A-Y]{3}BB_1$", (string)devices[0].Element("SerialNumber"));
			Assert.All(devices, d => Assert.Equal("Detected", (string)d.Element("State")));
		}

		[Fact]
		public void NoDeviceFound_SaysSoInAWholeDocumentAndStops()
		{
			// A HAL caller that lists no simulators leaves enumeration nothing to find.
			SimEnumerator.SimDescList = new List<SimulatorDescription>();
			try
			{
				string output = Run(new string[0], new[] { "EXIT" }, out var marks);
				// The whole output is the document.
				XElement info = XDocument.Parse(output.Substring(output.IndexOf("<?xml"))).Root.Element("Information");
				Assert.Empty(info.Element("Devices").Elements());
				Assert.Equal("no devices. exitting", (string)info.Element("FAIL"));
				Assert.Empty(marks);
			}
			finally
			{
				SimEnumerator.SimDescList = null;
			}
		}

		[Fact]
		public void StartsFirstEEGDevice_PrintsDeviceEmittersAndConfiguration()
		{
			XElement doc = Document(Run(new string[0], new[] { "EXIT" }, out _));
			XElement info = doc.Element("Information");
			Assert.Equal("ON", (string)info.Element("Power"));
			Assert.Equal(new[] { "SmartBCI x24", "SIMX", "100" }, info.Element("CurrentDevice").Elements().Select(e => e.Value));
			// Version 100 has no ROM, so no calibration is read.
			Assert.Null(info.Element("Calibration"));

			var emitters = doc.Element("Emitters").Elements("Emitter").ToList();
			Assert.Equal(Enumerable.Range(0, 24).Select(i => i.ToString()), emitters.Select(e => (string)e.Element("Index")));
			// Each emitter is named for its electrode, not for a calibration code or an amplifier
			// input of the same number.
			string[] names = emitters.Select(e => (string)e.Attribute("UID")).ToArray();
			Assert.EndsWith("FP1", names[0]);
			Assert.Equal(new[] { "FP2", "F7", "F3", "FZ", "F4", "F8", "T3", "C3" }, names.Skip(1).Take(8));

			XElement conf = doc.Element("Configuration");
			Assert.Equal(new[] { "Demand", "500", "500", "1", "3", "2", "50", "24", "24" }, conf.Elements().Select(e => e.Value));
		}

		[Fact]
		public void DemandModePrintsOneDataLinePerTick_OneValuePerEmitter()
		{
			string[] lines = Run(new string[0], new string[0], out _).Split('\n');
			// The simulator's 50 uV sine in counts of 0.044736 uV.
			double amplitude = 50 / 0.044736;
			int batches = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				if (!lines[i].StartsWith("DataTicksReceived "))
					continue;
				int ticks = int.Parse(lines[i].Substring(18));
				Assert.InRange(ticks, 2, 50);
				Assert.Equal("Index " + string.Join(" ", Enumerable.Range(0, 24)), lines[i + 1]);
				for (int t = 0; t < ticks; t++)
				{
					string[] f = lines[i + 3 + t].Split(' ');
					Assert.Equal("DATA", f[0]);
					Assert.Equal(24, f.Length - 1);
					Assert.All(f.Skip(1), v => Assert.InRange(Math.Abs(int.Parse(v)), 0, amplitude + 1));
				}
				Assert.Equal("", lines[i + 3 + ticks]);
				batches++;
			}
			Assert.True(batches >= 2);
			Assert.DoesNotContain(lines, l => l.StartsWith("Power level") || l.StartsWith("<FAIL>"));
		}

		[Fact]
		public void TestModeCommandsSwitchTheTestSignal_OkChangesNothing_EndOfInputStops()
		{
			string output = Run(new[] { "TestMode" }, new[] { "TESTMODE 0", "OK", "TESTMODE 1" }, out var marks);
			string[] TestModeLines(int from, int to) => Regex.Matches(output.Substring(from, to - from), "^TestMode .*$", RegexOptions.Multiline)
				.Cast<Match>().Select(m => m.Value).ToArray();
			Assert.Equal(4, marks.Count);
			Assert.Equal("TestMode 1", TestModeLines(0, marks[0]).Last());
			Assert.Equal(new[] { "TestMode 0" }, TestModeLines(marks[0], marks[1]));
			Assert.Empty(TestModeLines(marks[1], marks[2]));
			Assert.Equal(new[] { "TestMode 1" }, TestModeLines(marks[2], marks[3]));
			Assert.Matches("<< Input thread\nPower state: \\w+\nStopped.\nPowered OFF\nClosed\n", output);
		}

		[Fact]
		public void StopCommandEndsTheRun_StoppedPoweredOffClosed()
		{
			string output = Run(new string[0], new[] { "EXIT", "TESTMODE 1" }, out var marks);
			// Nothing after the stop command is read.
			Assert.Single(marks);
			Assert.DoesNotContain("TestMode 1", output);
			Assert.Matches("<< Input thread\nPower state: \\w+\nStopped.\nPowered OFF\nClosed\n", output);
		}
	}
}
