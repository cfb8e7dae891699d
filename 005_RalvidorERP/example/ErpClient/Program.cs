namespace Ralvidor.ERP.Example
{
	using System;
	using System.Configuration;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.ServiceModel;
	using System.Threading;
	using System.Windows.Forms;
	using Ralvidor.CommonData;
	using Ralvidor.CommonData.ERP;
	using Ralvidor.CommonData.ERP.Data;

	/// <summary>
	/// The host's part of a session: starts RalvidorERP.exe with the session parameters, drives it
	/// through IManagerService until every trial is shown, prints the trials and the report, and
	/// stops it. With "separate" the program is started with no argument, as on a stimulus PC of
	/// its own, and gets the parameters and the protocol's folder through UploadTest over TCP at
	/// the ServiceAddress setting.
	/// Usage: ErpClient RalvidorERP.exe [protocol.xml] [demo] [separate]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string exe = Path.GetFullPath(args[0]);
			bool separate = args.Contains("separate");
			string protocol = args.Skip(1).FirstOrDefault(a => a != "demo" && a != "separate");
			var parameters = new ERPSessionParameters
			{
				DisplayName = Screen.PrimaryScreen.DeviceName,
				FileName = protocol == null ? null : Path.GetFullPath(protocol),
				WindowWidth = 800,
				WindowHeight = 600,
				PhotoSensorSettings = new PhotoSensor { IndentX = 5, IndentY = 5, SensorSize = new Size(15, 15) },
				CountCalibrationStimuls = 3,
				Scenario = args.Contains("demo") ? Scenario.Demonstration : Scenario.None,
				TestTrialAmount = 2
			};
			string xml = parameters.ToString().Replace("\"", "\\\"");
			bool mono = Type.GetType("Mono.Runtime") != null;
			string argument = separate ? "" : "\"" + xml + "\"";
			Process erp = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + argument) { UseShellExecute = false });

			IManagerService service = null;
			bool uploaded = !separate;
			// The window makes the first Resume itself once its content is loaded; Starting follows.
			while (service == null || !uploaded || Call(() => service.State, ERPState.None) != ERPState.Starting)
			{
				if (erp.HasExited)
					return erp.ExitCode;
				Thread.Sleep(200);
				service = service ?? Call(() => separate
					? ServiceControl.ConnectService<IManagerService>(ServiceControl.BindingType.Tcp, TimeSpan.FromSeconds(30), ConfigurationManager.AppSettings["ServiceAddress"])
					: ServiceControl.ConnectService<IManagerService>(ServiceControl.BindingType.Embedded, TimeSpan.FromSeconds(30)), null);
				if (service != null && !uploaded)
				{
					string[] files = Directory.GetFiles(Path.GetDirectoryName(parameters.FileName));
					uploaded = Call(() =>
					{
						service.UploadTest(parameters, files.Select(Path.GetFileName).ToArray(), files.Select(File.ReadAllBytes).ToArray());
						return true;
					}, false);
				}
			}
			service.Init();
			// The second Resume runs the calibration; the test follows it by itself.
			service.Resume();

			int total = service.GetTrialsCount(), shown = 0;
			while (shown < total)
			{
				ERPState state = service.State;
				if (state == ERPState.OnPause)
				{
					Console.WriteLine("pause: resuming");
					service.Resume();
				}
				for (int count = service.GetShownTrialsCount(); shown < count; shown++)
				{
					Response response = service.GetTrialResponse(shown);
					Console.WriteLine("trial {0}: {1}, label {2}, started {3:HH:mm:ss.fff}{4}", shown, service.GetTrialID(shown),
						service.GetTrialLabel(shown), service.GetTrialStartTime(shown), response == null ? "" : ", response " + response.Name);
				}
				Thread.Sleep(100);
			}

			Console.WriteLine("delays: " + string.Join(" ", service.GetTrialDelays().Select(d => d.ToString("0.0"))));
			Console.WriteLine("adapted test: " + (service.GetAdaptedTest() ?? "").Length + " characters");
			Ralvidor.CommonData.ERP.Test description = service.GetTestDescription();
			Console.WriteLine("test {0}: {1} trials", description.Name, description.Trials.Count);
			ReportCollector report = service.GetReport();
			Console.WriteLine("report:\n" + report.ComputerInformation + report.TimerAccuracyInfo);
			Call(() => { service.CheckError(); return 0; }, 0);
			Call(() => { service.Stop(); return 0; }, 0);
			erp.WaitForExit();
			return erp.ExitCode;
		}

		/// <summary>
		/// The call's answer; on a fault it is printed, and while the service is not up yet or has
		/// gone the fallback is returned.
		/// </summary>
		private static T Call<T>(Func<T> call, T fallback)
		{
			try
			{
				return call();
			}
			catch (FaultException e)
			{
				Console.WriteLine("fault: " + e.Message);
			}
			catch (CommunicationException)
			{
			}
			catch (System.Net.Sockets.SocketException)
			{
			}
			catch (TimeoutException)
			{
			}
			return fallback;
		}
	}
}
