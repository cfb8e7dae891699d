namespace Ralvidor.ERP.Tests
{
	using System;
	using System.IO;
	using System.Linq;
	using System.ServiceModel;
	using System.Text.RegularExpressions;
	using System.Threading;
	using Ralvidor.CommonData;
	using Ralvidor.CommonData.ERP;
	using Xunit;

	public class ErpTests
	{
		// Embedded start with no protocol file loads the built-in calibration protocol,
		// hosts the service and opens the window, and the run ends by itself.
		[Fact]
		public void EmbeddedStartWithoutProtocolFileRunsTheBuiltInCalibrationProtocol()
		{
			using (var erp = new ErpProcess(null))
			{
				IManagerService service = erp.Service;
				Assert.Equal("Calibration", service.GetTestDescription().Name);
				int total = service.GetTrialsCount();
				service.Init();
				service.Resume();
				ErpProcess.Until(() => service.GetShownTrialsCount() == total);
				Assert.True(erp.Process.WaitForExit(20000));
			}
		}

		// Calibration, then the trials in protocol order after the demonstration trial,
		// the two demonstration pauses, image and photo-sensor patch on screen, and every tone
		// played on the audio output.
		[Fact]
		public void RunDrawsTrialsPlaysSoundsAndInsertsDemonstrationTrialAndPauses()
		{
			using (var erp = new ErpProcess(ErpProcess.Protocol, Scenario.Demonstration))
			{
				IManagerService service = erp.Service;
				int total = service.GetTrialsCount(), pauses = 0;
				bool drawn = false;
				service.Init();
				service.Resume();
				for (int shown = 0; shown < total; shown = service.GetShownTrialsCount())
				{
					if (service.State == ERPState.OnPause)
					{
						pauses++;
						service.Resume();
					}
					// Trial 1 is the first real one, Circle: a red disc in the middle.
					if (shown == 2 && ErpProcess.PixelAt(47, 47).B > 200 && ErpProcess.PixelAt(400, 300).R > 150)
						drawn = true;
					Thread.Sleep(20);
				}
				Assert.Equal(5, total);
				Assert.Equal(2, pauses);
				Assert.Equal(new[] { "Circle", "SquareTone", "Word", "SquareTone" }, Enumerable.Range(1, 4).Select(service.GetTrialID));
				Assert.True(drawn);
				int tones = 2 + Enumerable.Range(0, total).Count(i => service.GetTrialID(i) == "SquareTone");
				Assert.Equal(tones, Regex.Matches(service.GetReport().TimerAccuracyInfo, "Need sleep").Count);
				service.Stop();
			}
		}

		// The control service's answers, and Pause taking effect at the next trial start.
		[Fact]
		public void ServiceAnswersTrialQueriesAndDefersPauseToTheNextTrial()
		{
			using (var erp = new ErpProcess(ErpProcess.Protocol))
			{
				IManagerService service = erp.Service;
				Assert.Equal(1f, service.GetLoadPercentage());
				service.Init();
				Assert.Equal(ERPState.Init, service.State);
				service.Resume();
				ErpProcess.Until(() => service.GetShownTrialsCount() == 1);
				service.Pause();
				Assert.Equal(ERPState.TestEnding, service.State);
				ErpProcess.Until(() => service.State == ERPState.Init);
				Assert.Equal(1, service.GetShownTrialsCount());
				service.Resume();
				ErpProcess.Until(() => service.GetShownTrialsCount() == 4);

				Assert.Equal(2, service.GetTrialLabel(1));
				Assert.Equal("Target", service.GetTrialResponse(1).Name);
				Assert.Null(service.GetTrialResponse(0));
				Assert.True(service.GetTrialStartTime(1) > service.GetTrialStartTime(0));
				Assert.Equal(4, service.GetTrialDelays().Count);
				Assert.Equal(3, service.GetTestDescription().Trials.Count);
				// Times are snapped to whole frames of the 60 Hz display.
				var adapted = Ralvidor.ERP.Data.Test.Parse(service.GetAdaptedTest());
				Assert.Equal(0, adapted.Trials[0].Images[0].StartTimeInTicks % (long)(10000 * (1000.0 / 60)));
				service.CheckError();
				service.Stop();
			}
		}

		[Fact]
		public void CheckErrorFaultsWhenTheProtocolsFilesAreMissing()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			string protocol = Path.Combine(folder, "protocol.xml");
			File.Copy(ErpProcess.Protocol, protocol);
			using (var erp = new ErpProcess(protocol))
			{
				var fault = Assert.Throws<FaultException<ErpErrorCode>>(() => erp.Service.CheckError());
				Assert.Equal(ErpErrorCode.UnknownError, fault.Detail);
				erp.Service.Stop();
			}
			Directory.Delete(folder, true);
		}

		// Space resumes from Init, V pauses at the next trial, Escape ends the window.
		[Fact]
		public void SpaceResumesVPausesAndEscapeEndsTheWindow()
		{
			const int Space = 0x20, V = 0x76, Escape = 0xff1b;
			using (var erp = new ErpProcess(ErpProcess.Protocol))
			{
				IManagerService service = erp.Service;
				service.Init();
				ErpProcess.PressKey(Space);
				ErpProcess.Until(() => service.State == ERPState.PreCalibration);
				ErpProcess.Until(() => service.State == ERPState.TestEnding);
				ErpProcess.PressKey(V);
				ErpProcess.Until(() => service.State == ERPState.Init);
				ErpProcess.PressKey(Escape);
				Assert.True(erp.Process.WaitForExit(10000));
			}
		}

		// Started with no argument, the program takes the session and the protocol's files
		// through UploadTest on TCP at 127.0.0.1 and runs them.
		[Fact]
		public void SeparatePcModeRunsTheProtocolUploadedOverTcp()
		{
			using (var erp = new ErpProcess(ErpProcess.Protocol, separate: true))
			{
				IManagerService service = erp.Service;
				Assert.Equal("Example", service.GetTestDescription().Name);
				service.Init();
				service.Resume();
				ErpProcess.Until(() => service.GetShownTrialsCount() == 4);
				service.Stop();
			}
		}

		[Fact]
		public void UploadTestRefusesAFileNameLeadingOutOfTheTestFolder()
		{
			var service = new ManagerService();
			service.SetController(ErpModuleController.Instance);
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ERP");
			int errors = ErpModuleController.Instance.ExceptionList.Count;
			service.UploadTest(new ERPSessionParameters(), new[] { "../escaped.xml" }, new[] { new byte[] { 1 } });
			Assert.False(File.Exists(Path.Combine(folder, "..", "escaped.xml")));
			Assert.Equal(errors + 1, ErpModuleController.Instance.ExceptionList.Count);
			service.DeleteTestFolder();
		}
	}
}
