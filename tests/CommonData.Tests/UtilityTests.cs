/*
 * Tests small utilities: extremum detection over segmented samples, 80-bit float conversion, and
 * plugin loading from a folder built at run time. It also covers the EventRiser and DelayedQueue
 * timers, posting to a UI thread, and stepping through a scenario program. The timing tests wait
 * on events with generous limits instead of fixed sleeps.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.CSharp;
using Ralvidor.CommonData;
using Ralvidor.CommonData.EventServices;
using Ralvidor.CommonData.Extentions;
using Ralvidor.CommonData.MEFPlugin;
using Xunit;

namespace CommonData.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void LocateInflection_ReportsAlternatingExtremaAcrossSegments()
		{
			// This is a sine with a 40-sample period, peaking at 10, 50, 90 and dipping at 30, 70.
			// From Start 1000 that gives the extrema 1010, 1030, 1050, 1070, 1090. Each is 20
			// ticks after the last, and the first has no predecessor, so its distance is 0.
			float[] x = Enumerable.Range(0, 110).Select(i => (float)Math.Sin(2 * Math.PI * i / 40)).ToArray();
			var fm = new FrequencyMeasureParameters();
			var ticks = new List<long>();
			var distances = new List<long>();
			Action onTurn = () => { ticks.Add(fm.Tick); distances.Add(fm.GetRecentDistance()); };
			// Each segment holds ten samples more than its interval, which must not be scanned.
			fm.LocateInflection(new TickInterval { Start = 1000, Length = 50 }, x.Take(60).ToArray(), 0.5, onTurn);
			// The second segment starts at sample 50, the peak at tick 1050. That peak is reported
			// once, from this segment, although the first segment's extra samples also contain it.
			fm.LocateInflection(new TickInterval { Start = 1050, Length = 50 }, x.Skip(50).ToArray(), 0.5, onTurn);

			Assert.Equal(new long[] { 1010, 1030, 1050, 1070, 1090 }, ticks);
			Assert.Equal(new long[] { 0, 20, 20, 20, 20 }, distances);
		}

		[Fact]
		public void ExtendedFloatConverter_ConvertsEightyBitValues()
		{
			Assert.Equal(1.0, ExtendedFloatConverter.Convert(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0x80, 0xFF, 0x3F }));
			Assert.Equal(-2.5, ExtendedFloatConverter.Convert(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0xA0, 0x00, 0xC0 }));
			Assert.Equal(Math.PI, ExtendedFloatConverter.Convert(new byte[] { 0x35, 0xC2, 0x68, 0x21, 0xA2, 0xDA, 0x0F, 0xC9, 0x00, 0x40 }));
			// An all-zero value converts to 0, and a null array throws.
			Assert.Equal(0.0, ExtendedFloatConverter.Convert(new byte[10]));
			Assert.ThrowsAny<SystemException>(() => ExtendedFloatConverter.Convert((byte[])null));
		}

		[Fact]
		public void InstanceFactoryAndMefLoader_TakeThePluginFromItsFolder()
		{
			// The unique folder name keeps repeated or parallel runs apart.
			string dir = Path.Combine(Path.GetTempPath(), "plugins" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string Build(string name, string source)
			{
				// The composition assembly is referenced for the Export attribute the plugin uses.
				var options = new CompilerParameters(new[] { "System.dll", "System.ComponentModel.Composition.dll" }, Path.Combine(dir, name + ".dll"));
				Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(options, source).Errors);
				return options.OutputAssembly;
			}
			string plugin = Build("MefPlugin", "[assembly: System.Reflection.AssemblyVersion(\"1.2.3.0\")] " +
				"[System.ComponentModel.Composition.Export(typeof(System.ICloneable))] public class MefPlugin : System.ICloneable { public object Clone() { return \"plugin\"; } }");
			string helper = Build("MefHelper", "public class MefHelper { }");

			InstanceFactory.AssemblyPath = dir;
			// A requested version of 1.2.4 is refused for the 1.2.3 assembly, while 1.2.3 itself
			// registers.
			Assert.False(InstanceFactory.RegisterType<ICloneable>(plugin, new Version(1, 2, 4), false, false));
			Assert.True(InstanceFactory.RegisterType<ICloneable>(plugin, new Version(1, 2, 3), true, false));
			Assert.Equal("plugin", InstanceFactory.CreateInstance<ICloneable>().Clone());
			Assert.Equal("plugin", InstanceFactory.CreateInstance<ICloneable>("MefPlugin").Clone());
			// No type was registered for IFormattable, so the factory returns null.
			Assert.Null(InstanceFactory.CreateInstance<IFormattable>());
			// The folder is outside the probing path: a load by name goes through the factory's resolve handler.
			Assert.Equal(helper, Assembly.Load("MefHelper").Location);

			Assert.Equal("plugin", new GenericMEFPluginLoader<ICloneable>(dir).Plugins.Single().Clone());
			// A folder that does not exist yields a null Plugins list, not an empty one.
			Assert.Null(new GenericMEFPluginLoader<ICloneable>(Path.Combine(dir, "missing")).Plugins);
		}

		[Fact]
		public void EventRiser_FiresAfterTheDelayUnlessStopped()
		{
			var fired = new ManualResetEventSlim();
			var clock = Stopwatch.StartNew();
			EventRiser.StartLater(TimeSpan.FromMilliseconds(100), fired.Set);
			Assert.True(fired.Wait(5000));
			// The 90 ms floor allows for timer granularity on the 100 ms delay.
			Assert.InRange(clock.ElapsedMilliseconds, 90, 5000);

			var riser = new EventRiser();
			bool called = false;
			// Long enough that Stop always comes first, however slowly this thread runs.
			riser.Start(TimeSpan.FromSeconds(30), () => called = true);
			// Starting again while a run is pending throws.
			Assert.Throws<Exception>(() => riser.Start(TimeSpan.FromMilliseconds(10), () => { }));
			riser.Stop();
			Assert.True(SpinWait.SpinUntil(() => !riser.IsStarted, 5000));
			Assert.False(called);

			var initialised = new EventRiser();
			var later = new ManualResetEventSlim();
			// Init rejects a zero delay.
			Assert.Throws<ArgumentException>(() => initialised.Init(TimeSpan.Zero, later.Set));
			initialised.Init(TimeSpan.FromMilliseconds(50), later.Set);
			initialised.Start();
			Assert.True(later.Wait(5000));

			// A Stop with nothing pending does not cancel the next run.
			var idle = new EventRiser();
			idle.Stop();
			var next = new ManualResetEventSlim();
			idle.Start(TimeSpan.FromMilliseconds(50), next.Set);
			Assert.True(next.Wait(5000));
		}

		[Fact]
		public void DelayedQueue_DeliversOnlyTheLastOfABurst()
		{
			var got = new List<int>();
			var done = new ManualResetEventSlim();
			// Delivery waits for a quiet period this long, far longer than the burst takes.
			var queue = new DelayedQueue<int>(e => { lock (got) got.Add(e); done.Set(); }, 500);
			queue.Start();
			for (int i = 1; i <= 5; i++)
				queue.Add(i);
			Assert.True(done.Wait(5000));
			queue.Stop();
			Assert.Equal(new[] { 5 }, got);
			// A Stop right after Start ends the worker before it has run.
			for (int i = 0; i < 10; i++)
				Assert.True(System.Threading.Tasks.Task.Run(() => { queue.Start(); queue.Stop(); }).Wait(5000));
		}

		[Fact]
		public void InvokeOnUIThread_FromAWorkerThread_QueuesTheActionWithoutWaiting()
		{
			var control = new System.Windows.Forms.Control();
			// Creating the handle here makes the test thread the control's UI thread.
			control.CreateControl();
			bool ran = false;
			Assert.True(System.Threading.Tasks.Task.Run(() => control.InvokeOnUIThread(() => ran = true)).Wait(5000));
			// The worker returns before the action runs, which shows the action is posted.
			// DoEvents on the test thread then pumps it.
			Assert.False(ran);
			System.Windows.Forms.Application.DoEvents();
			Assert.True(ran);
			control.Dispose();
		}

		[Fact]
		public void ScenarioProgram_NextEntry_IsNullPastTheLastEntry()
		{
			var program = new ScenarioProgram();
			program.Entries.Add(new ScenarioProgramEntry { Name = "open" });
			program.Entries.Add(new ScenarioProgramEntry { Name = "closed" });
			// The first NextEntry call already returns the second entry, and a call past the last
			// entry gives null.
			Assert.Equal("closed", program.NextEntry().Name);
			Assert.Null(program.NextEntry());
		}
	}
}
