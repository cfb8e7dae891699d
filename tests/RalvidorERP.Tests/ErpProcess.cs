namespace Ralvidor.ERP.Tests
{
	using System;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.ServiceModel;
	using System.Threading;
	using System.Windows.Forms;
	using Ralvidor.CommonData;
	using Ralvidor.CommonData.ERP;

	/// <summary>
	/// RalvidorERP.exe started as its host starts it, with the session XML as argument, and the
	/// embedded control service connected once the window has made its first Resume; or, separate,
	/// with no argument, and the session and the protocol's files handed over by UploadTest on TCP.
	/// </summary>
	sealed class ErpProcess : IDisposable
	{
		static readonly string Folder = Path.GetDirectoryName(typeof(ErpProcess).Assembly.Location);
		public static readonly string Protocol = Path.Combine(Folder, "protocol", "protocol.xml");

		// The service port is fixed, so test runs on one machine at the same time would drive each
		// other's program; holding a listener on the next port makes them take turns.
		readonly TcpListener turn = Until(() =>
		{
			var listener = new TcpListener(IPAddress.Loopback, 8001);
			listener.Start();
			return listener;
		});

		public readonly Process Process;
		public readonly IManagerService Service;

		public ErpProcess(string protocol, Scenario scenario = Scenario.None, bool separate = false)
		{
			var parameters = new ERPSessionParameters
			{
				DisplayName = Screen.PrimaryScreen.DeviceName,
				FileName = protocol,
				WindowWidth = 800,
				WindowHeight = 600,
				PhotoSensorSettings = new PhotoSensor { IndentX = 5, IndentY = 5, SensorSize = new Size(15, 15) },
				CountCalibrationStimuls = 2,
				Scenario = scenario,
				TestTrialAmount = 1
			};
			string exe = "\"" + Path.Combine(Folder, "RalvidorERP.exe") + "\"";
			string xml = "\"" + parameters.ToString().Replace("\"", "\\\"") + "\"";
			Process = Process.Start(new ProcessStartInfo("mono", separate ? exe : exe + " " + xml) { UseShellExecute = false });
			try
			{
				Service = Until(() => separate ? Upload(parameters, protocol)
					: ServiceControl.ConnectService<IManagerService>(ServiceControl.BindingType.Embedded, TimeSpan.FromSeconds(30)));
				Until(() => Service.State == ERPState.Starting);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		/// <summary>
		/// The service at the program's ListenAddress setting (127.0.0.1), once it has taken the
		/// session and every file of the protocol's folder.
		/// </summary>
		static IManagerService Upload(ERPSessionParameters parameters, string protocol)
		{
			var service = ServiceControl.ConnectService<IManagerService>(ServiceControl.BindingType.Tcp, TimeSpan.FromSeconds(30), "127.0.0.1");
			string[] files = Directory.GetFiles(Path.GetDirectoryName(protocol));
			service.UploadTest(parameters, files.Select(Path.GetFileName).ToArray(), files.Select(File.ReadAllBytes).ToArray());
			return service;
		}

		/// <summary>
		/// The probe's first value that is not default (true for a condition), retried while the
		/// service is not reachable yet, for at most 30 s.
		/// </summary>
		public static T Until<T>(Func<T> probe)
		{
			var clock = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					T value = probe();
					if (!Equals(value, default(T)))
						return value;
				}
				catch (Exception e) when (e is CommunicationException || e is SocketException)
				{
				}
				if (clock.Elapsed > TimeSpan.FromSeconds(30))
					throw new TimeoutException();
				Thread.Sleep(50);
			}
		}

		public static Color PixelAt(int x, int y)
		{
			using (var bitmap = new Bitmap(1, 1))
			{
				using (var graphics = Graphics.FromImage(bitmap))
					graphics.CopyFromScreen(x, y, 0, 0, new Size(1, 1));
				return bitmap.GetPixel(0, 0);
			}
		}

		/// <summary>
		/// Presses and releases a key (an X keysym) on the display, over the window.
		/// </summary>
		public static void PressKey(int keysym)
		{
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			XWarpPointer(display, IntPtr.Zero, XDefaultRootWindow(display), 0, 0, 0, 0, 100, 100);
			uint code = XKeysymToKeycode(display, (IntPtr)keysym);
			XTestFakeKeyEvent(display, code, true, IntPtr.Zero);
			XFlush(display);
			Thread.Sleep(150);
			XTestFakeKeyEvent(display, code, false, IntPtr.Zero);
			XCloseDisplay(display);
		}

		public void Dispose()
		{
			if (!Process.WaitForExit(15000))
				Process.Kill();
			turn.Stop();
		}

		[DllImport("libX11.so.6")]
		static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11.so.6")]
		static extern IntPtr XDefaultRootWindow(IntPtr display);

		[DllImport("libX11.so.6")]
		static extern int XWarpPointer(IntPtr display, IntPtr source, IntPtr destination, int sourceX, int sourceY, uint sourceWidth, uint sourceHeight, int x, int y);

		[DllImport("libX11.so.6")]
		static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

		[DllImport("libXtst.so.6")]
		static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, IntPtr delay);

		[DllImport("libX11.so.6")]
		static extern int XFlush(IntPtr display);

		[DllImport("libX11.so.6")]
		static extern int XCloseDisplay(IntPtr display);
	}
}
