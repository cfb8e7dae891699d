/*
 * Runs a stimulus window that first loads the test's images, texts and sounds into dictionaries
 * keyed by stimulus ID. It then plays a calibration run and the main test by walking their command
 * lists on each update. Timing is counted in frames: the test and calibration timers gain
 * refreshRateInTicks per update rather than following wall-clock time. Progress is driven by
 * controller.State.ERPState. The first Resume leads to Starting after one second, the second
 * Resume leads to PreCalibration, and the end of calibration leads to PreTestEnding and then
 * TestEnding. From there, pause commands or key presses drop back to OnPause or Init. Sounds for
 * each trial are handed to audioEntity with absolute start times when that trial begins.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Ralvidor.CommonData;
using Ralvidor.CommonData.ERP;
using Ralvidor.ERP.Data;
using Ralvidor.ERP.Data.Commands;
using Ralvidor.ERP.ErrorHandling;
using Ralvidor.ERP.Services;
using Ralvidor.Win32API;
using NAudio.Wave.SampleProviders;
using SystemEvents = Ralvidor.CommonData.EventServices.EventRiser;
using ErpService = Ralvidor.ERP.Services.ErpService;
using Test = Ralvidor.ERP.Data.Test;
using Trial = Ralvidor.ERP.Data.Trial;

namespace Ralvidor.ERP
{
	public class XnaWindow : WindowBase
	{
		#region Constructors

		public XnaWindow()
			: base(ErpModuleController.Instance)
		{
			stopWatch = new Stopwatch();
		}

		#endregion

		#region Methods

		public void Log()
		{
		}

		/// <summary>
		/// OnPause takes effect at once and stops both timers. Any other state only sets waitPause,
		/// so RealUpdate pauses at the start of the next trial instead of cutting the current one
		/// short.
		/// </summary>
		public void Pause(ERPState state = ERPState.Init)
		{
			if (state == ERPState.OnPause)
			{
				controller.State.ERPState = state;
				testTimer.Stop();
				trialTimer.Stop();
			}
			else
			{
				waitPause = true;
			}
		}

		/// <summary>
		/// Restarts the audio thread each time, because every path that leaves a paused or waiting
		/// state goes through here.
		/// </summary>
		public void RealResume(ERPState state = ERPState.TestEnding)
		{
			controller.State.ERPState = state;
			audioEntity.StartAudioThread();
		}

		/// <summary>
		/// The first call schedules Starting after one second, and the second call enters
		/// calibration. Each call after that resumes the main test.
		/// </summary>
		public void Resume()
		{
			if (FirstTime)
			{
				audioEntity.StartAudioThread();
				SystemEvents.StartLater(TimeSpan.FromMilliseconds(1000), () =>
				{
					controller.State.ERPState = ERPState.Starting;

				});
				FirstTime = false;
				return;
			}
			if (SecondTime)
			{
				SecondTime = false;
				controller.State.ERPState = ERPState.PreCalibration;
				return;
			}

			RealResume(ERPState.TestEnding);
		}

		#endregion

		/// <summary>
		/// Unlike Pause, this resets the state and stops both timers directly, without waiting for
		/// a trial boundary.
		/// </summary>
		public void Init()
		{
			controller.State.ERPState = ERPState.Init;
			testTimer.Stop();
			trialTimer.Stop();
			audioEntity.StartAudioThread();
		}

		// Methods

		#region Protected Methods

		protected override void LoadContent()
		{
			try
			{
				// With neither sound nor visual stimuli there is nothing to present, so the window
				// exits.
				if (!controller.Test.UseSound && !controller.Test.UseVisual)
					Exit();

				Win32.SetCurrentThreadPriority(Win32.ThreadPriority.HighestPriority);
				Win32.SetCurrentProcessPriority(Win32.PriorityClass.HighPriority);

				// total counts every stimulus so that OnLoading can report a fraction. loaded is
				// passed before it is incremented, so each report lags by one until the final call
				// after the loops.
				int total = controller.Test.Images.Count + controller.Test.Sounds.Count +
					controller.Test.Texts.Count;
				int loaded = 0;

				controller.State.ERPState = ERPState.BeforeWarmup;
				FileInfo info = string.IsNullOrEmpty(controller.Params.FileName) ? null : new FileInfo(controller.Params.FileName);
				// RealTest is deep-copied and adapted before the demonstration trials and pauses
				// below are added to Test.
				controller.RealTest = CloneService.DeepCopy(controller.Test);
				ErpService.AdaptTest(controller.RealTest, refreshRate, refreshRateInTicks);

				//test builder:
				if (controller.Params.Scenario == Scenario.Demonstration &&
					controller.Test.TestType != Test.TestTypes.CheckerboardPattern)
				{
					// The demonstration build needs at least two trials. It prepends
					// TestTrialAmount random copies, each followed by a 100 ms wait, then adds a
					// pause after those practice trials and another at the midpoint of the real
					// trials. With 20 original trials and TestTrialAmount 5, there are 25 trials:
					// the first pause goes before index 5 and the second before index 5 + 20/2 =
					// 15.
					List<StartTrialCommand> testList = controller.Test.Commands.OfType<StartTrialCommand>().ToList();
					if (testList.Count > 1)
					{
						List<ProtocolCommand> newList = new List<ProtocolCommand>();
						for (int i = 0; i < controller.Params.TestTrialAmount; i++)
						{
							newList.Add(CloneService.DeepCopy(testList.GetRandomFromList()));
							newList.Add(new WaitCommand { ExpositionInMilliseconds = 100 });
						}
						controller.Test.Commands.InsertRange(controller.Test.Commands.IndexOf(testList.First()),
															 newList);
						testList = controller.Test.Commands.OfType<StartTrialCommand>().ToList();
						// testList is re-read after the insertion, so index TestTrialAmount is the
						// first original trial. Because the originals number more than one, that
						// index always exists.
						controller.Test.Commands.Insert(controller.Test.Commands.IndexOf(testList[controller.Params.TestTrialAmount]),
															new PauseCommand());

						int halfIndex =
							controller.Params.TestTrialAmount + (testList.Count - controller.Params.TestTrialAmount) / 2;
						controller.Test.Commands.Insert(controller.Test.Commands.IndexOf(testList[halfIndex]),
															new PauseCommand());
					}
				}

				//baking sounds:
				if (controller.Test.UseSound)
				{
					// This generated sound is the one all calibration trials play, whatever sound
					// IDs those trials list.
					this.sounds_new["AudioTestName"] = TestBuilder.BuildTestSoundWasap(SoundService.GetMatrix());
				}


				//..... Then the rest
				foreach (var soundStimulus in controller.Test.Sounds)
				{
					// Stimulus paths are resolved relative to the directory of the test file named
					// in Params.FileName.
					this.sounds_new[soundStimulus.ID] = TestBuilder.BuildWasap(Path.Combine(info.DirectoryName, soundStimulus.Path));
					OnLoading(loaded, total);
					loaded++;
				}
				foreach (var textStimulus in controller.Test.Texts)
				{
					this.texts[textStimulus.ID] = TestBuilder.BuildText(GraphicsDevice, textStimulus.String,
																		textStimulus.Font, textStimulus.Color);
					OnLoading(loaded, total);
					loaded++;
				}
				foreach (var fileImage in controller.Test.Images)
				{
					this.images[fileImage.ID] = TestBuilder.BuildImage(this.GraphicsDevice, Path.Combine(info.DirectoryName, fileImage.Path));
					OnLoading(loaded, total);
					loaded++;
				}

				// The calibration test is built only now, with the same sound and visual flags,
				// and is adapted to the same refresh rate as the main test.
				controller.СalibrationTest = ErpService.CreateCalibrationTest(controller.Test.UseSound, controller.Test.UseVisual, controller.Params.CountCalibrationStimuls);
				ErpService.AdaptTest(controller.СalibrationTest, refreshRate, refreshRateInTicks);
				ErpService.AdaptTest(controller.Test, refreshRate, refreshRateInTicks);

				// Both fills run after AdaptTest, so they work on the adapted commands.
				ErpService.FillCommandsExposition(controller.Test);
				ErpService.FillCommandsExposition(controller.СalibrationTest);

				if (controller.Test.Commands[0] is ShowImageCommand)
				{
					Task = this.images[(controller.Test.Commands[0] as ShowImageCommand).ID];
				}

				OnLoading(loaded, total);

				// The test folder is removed only after every stimulus has been built.
				if (controller.SeparatePC)
				{
					controller.ManagerService.DeleteTestFolder();
				}
				base.LoadContent();
			}
			catch (Exception e)
			{
				// Errors are passed to the error manager rather than thrown, so loading stops at
				// the failing step.
				ErpErrorManager.ProcessUnknownError(e.Message, e.StackTrace);
			}
		}

		#endregion
		protected override void PostUpdate()
		{
			try
			{
				// This is the real time since the previous PostUpdate minus one nominal frame. For
				// a 16.667 ms frame, an interval of 19.0 ms gives 2.333 and is marked BAD, because
				// only deviations up to 2 ms pass.
				double delayInMS =
					intervalTimer.Elapsed.TotalMilliseconds - TimeSpan.FromTicks(refreshRateInTicks).TotalMilliseconds;
				controller.DelayInfo.WriteLine("update delay : {0:0.###} : {1} {2}", delayInMS, string.Format("tr {0}: Ntr {1}", trialCounter, upadateInTrialCounter), Math.Abs(delayInMS) > 2.0 ? ": +++BAD+++" : string.Empty);
				if (testTimer.IsRunning)
				{
					controller.DelayInfo.WriteLine("phase delay : {0:0.###}", CalcService.CalculateDelay(testTimer.Ticks, refreshRateInTicks));
				}
				// The interval timer restarts here, so RealUpdate's read of intervalTimer measures
				// from the previous PostUpdate.
				intervalTimer.Restart();


			}
			catch (Exception e)
			{
				ErpErrorManager.ProcessUnknownError(e.Message, e.StackTrace);
			}

		}

		protected override void PreRealUpdate()
		{
			try
			{
				KeyboardState keyboardState = Keyboard.GetState();

				// Keyboard control is active only when the run is not managed from a separate PC.
				if (!ErpModuleController.Instance.SeparatePC)
				{
					if (keyboardState.IsKeyDown(Keys.Escape))
						Exit();
					else
					{

						if (controller.State.ERPState == ERPState.Init || controller.State.ERPState == ERPState.OnPause)
						{

							if (keyboardState.IsKeyDown(Keys.V) || keyboardState.IsKeyDown(Keys.Space))
							{
								// A one-second debounce keeps a held key from firing Resume or
								// Pause on every update.
								if (DateTime.Now - pressedTime > TimeSpan.FromSeconds(1))
								{
									pressedTime = DateTime.Now;
									Resume();
								}


							}
						}
						if (controller.State.ERPState == ERPState.TestEnding)
						{
							if (keyboardState.IsKeyDown(Keys.V) || keyboardState.IsKeyDown(Keys.Space))
							{
								if (DateTime.Now - pressedTime > TimeSpan.FromSeconds(1))
								{
									pressedTime = DateTime.Now;
									Pause(ERPState.Init);

								}

							}
						}



					}
				}


				// On the very first update the controller timer restarts and the first Resume
				// starts the audio thread.
				if (firstFrame)
				{
					firstFrame = false;
					controller.Timer.Restart();
					Resume();
				}

				// Scale is reset every update, and RealUpdate clears it only on frames that show
				// text.
				Scale = true;

				// The window closes once the frame-counted test time reaches the test's total
				// exposition.
				if (testTimer.Elapsed >= controller.Test.Exposition)
				{
					Log();

					controller.Window.Exit();
				}

				if (controller.State.ERPState == ERPState.Init && Background == null)
					Background = GetBackground(controller.Test.Commands);
				// Calibration ends when its frame-counted time reaches the calibration test's
				// exposition. The timer is reset so that it is not running if the state returns
				// here.
				if (controller.State.ERPState == ERPState.PreCalibration && calibrationTimer.Elapsed >= controller.СalibrationTest.Exposition)
				{
					calibrationTimer.Reset();
					RealResume(ERPState.PreTestEnding);
				}
				if (controller.State.ERPState == ERPState.PreTestEnding)
				{
					WaitCanStart();
				}

				// Before the test timer starts, pauseBefore counts refreshRate / 2 updates, for
				// example 30 when refreshRate is 60. Calibration uses the same counter and is
				// handled below.
				if (!testTimer.IsRunning && controller.State.ERPState == ERPState.TestEnding)
				{
					if (++pauseBefore == refreshRate / 2)
					{
						pauseBefore = 0;
						testTimer.Start();
					}
				}
				if (!calibrationTimer.IsRunning && controller.State.ERPState == ERPState.PreCalibration)
				{
					if (++pauseBefore == refreshRate / 2)
					{
						pauseBefore = 0;
						calibrationTimer.Restart();
					}
				}
			}
			catch (Exception e)
			{
				ErpErrorManager.ProcessUnknownError(e.Message, e.StackTrace);
			}

		}

		protected override void RealUpdate()
		{
			// Each update adds exactly one frame, so timer values are frame counts times
			// refreshRateInTicks, whatever the real time between updates.
			if (testTimer.IsRunning)
				testTimer.Ticks += refreshRateInTicks;
			if (calibrationTimer.IsRunning)
				calibrationTimer.Ticks += refreshRateInTicks;

			// Captured once per update, this is the base that each trial's sound start offsets are
			// added to.
			long theoreticalTime = ErpService.GetNow();
			upadateInTrialCounter++;
			try
			{
				// Read before the trial timer may be restarted below, so on a trial's first update
				// this still holds the previous trial's elapsed ticks.
				long elapsedTicks = trialTimer.Ticks;

				if (calibrationTimer.IsRunning && controller.State.ERPState == ERPState.PreCalibration)
				{
					UpdateCurrentCommand(controller.СalibrationTest.Commands, calibrationTimer.Ticks, ref CalibrationCurrentCommandIndex, out NonZeroExposition, out Background, out currentTrialCommand);

					// A trial is treated as new when the command differs from the one seen last
					// update, and that is when its sounds are queued.
					if (lastTrialCommand != currentTrialCommand && currentTrialCommand != null)
					{
						upadateInTrialCounter = 0;

						//Timer
						trialTimer.Restart();


						Trial currentTrial = controller.СalibrationTest.Trials.FirstOrDefault(x => x.ID == currentTrialCommand.ID);

						IEnumerable<SoundTuple> sounds = currentTrial.Sounds.Select
							(sound => new SoundTuple(ErpService.AddTime(theoreticalTime, sound.StartTimeInMilliseconds),
													(int)sound.ExpositionInMilliseconds,
													this.sounds_new["AudioTestName"]));

						audioEntity.AddSounds(sounds);
					}

					if (currentTrialCommand != null)
					{

						Trial currentTrial = controller.СalibrationTest.Trials.FirstOrDefault(x => x.ID == currentTrialCommand.ID);



						//image control
						SEID image = currentTrial.Images.GetCurrent(elapsedTicks + halfRefreshRateInTicks);
						if (image != null)
						{
							ZeroExposition = null;
						}
						if (image != null)
						{
							ShowServiceSignal = true;
							if (image.Exposition == TimeSpan.Zero)
								ZeroExposition = CalibrationTexture;
							else
								NonZeroExposition = CalibrationTexture;
						}


					}
					lastTrialCommand = currentTrialCommand;
				}

				if (testTimer.IsRunning && controller.State.ERPState == ERPState.TestEnding)
				{
					UpdateCurrentCommand(controller.Test.Commands, testTimer.Ticks, ref TestCurrentCommandIndex, out NonZeroExposition, out Background, out currentTrialCommand);

					if (lastTrialCommand != currentTrialCommand && currentTrialCommand != null)
					{
						// Returning here leaves lastTrialCommand unchanged. After a resume, the
						// same trial is detected as new again and starts in full.
						if (waitPause)
						{
							OnPause();
							return;
						}

						upadateInTrialCounter = 0;
						controller.TimerAccuracyInfo.WriteLine("start {0}", ++trialCounter);
						debugSWstorage.Add(intervalTimer.Elapsed.TotalMilliseconds - TimeSpan.FromTicks(halfRefreshRateInTicks).TotalMilliseconds * 2);
						//Timer
						trialTimer.Restart();


						Trial currentTrial = controller.Test.Trials.FirstOrDefault(x => x.ID == currentTrialCommand.ID);

						IEnumerable<SoundTuple> sounds = currentTrial.Sounds.Select
							(sound => new SoundTuple(ErpService.AddTime(theoreticalTime, sound.StartTimeInMilliseconds - controller.Params.SoundDelay),
													(int)sound.ExpositionInMilliseconds,
													this.sounds_new[sound.ID]));

						audioEntity.AddSounds(sounds);

						controller.State.ShownTrials.Add(new DateTime(MyStopWatch.GetTimestamp()));
					}

					if (currentTrialCommand != null)
					{

						Trial currentTrial = controller.Test.Trials.FirstOrDefault(x => x.ID == currentTrialCommand.ID);

						//image control
						bool haveExposition;
						SEID image = currentTrial.Images.GetCurrent(elapsedTicks + halfRefreshRateInTicks, out haveExposition);
						if (haveExposition)
						{
							ZeroExposition = null;
							ShowServiceSignal = true;
						}
						//text
						SEID text = currentTrial.Texts.GetCurrent(elapsedTicks + halfRefreshRateInTicks, out haveExposition);
						if (haveExposition)
						{
							ZeroExposition = null;
							ShowServiceSignal = true;
						}
						//sounds
						SEID sound = currentTrial.Sounds.GetCurrent(elapsedTicks);

						// A zero-exposition image goes to ZeroExposition, and any other image goes
						// to NonZeroExposition and is remembered. In a checkerboard test, a frame
						// without an image keeps the last shown image as the background.
						if (image != null)
						{
							ShowServiceSignal = true;
							if (image.Exposition == TimeSpan.Zero)
								ZeroExposition = images[image.ID];
							else
							{
								NonZeroExposition = images[image.ID];
								lastShowedImage = NonZeroExposition;
							}
						}
						else if (controller.Test.TestType == Test.TestTypes.CheckerboardPattern)
						{
							Background = this.lastShowedImage;
						}
						// Text is handled after the image, so on a frame with both, the text wins
						// the matching exposition slot. It is drawn unscaled.
						if (text != null)
						{
							ShowServiceSignal = true;
							if (text.Exposition == TimeSpan.Zero)
								ZeroExposition = texts[text.ID];
							else
								NonZeroExposition = texts[text.ID];

							Scale = false;
						}

					}
					lastTrialCommand = currentTrialCommand;
				}
			}
			catch (Exception e)
			{
				ErpErrorManager.ProcessUnknownError(e.Message, e.StackTrace);
			}
		}

		#region Private Methods

		private void OnLoading(int loaded, int total)
		{
			// The fraction uses float division, so it reaches 1.0 on the final call. With zero
			// stimuli, 0/0f gives NaN.
			controller.State.LoadingPercentage = loaded / (float)total;
		}

		private void OnPause()
		{
			waitPause = false;
			controller.State.ERPState = ERPState.Init;
			testTimer.Stop();
			trialTimer.Stop();
		}

		private Texture2D GetBackground(IList<ProtocolCommand> _commands)
		{
			// The last SetBackgroundCommand in the list wins, and it yields null when the list has
			// none.
			SetBackgroundCommand backgroundCommand =
				_commands.LastOrDefault(c => c is SetBackgroundCommand) as SetBackgroundCommand;
			return backgroundCommand != null ? images[backgroundCommand.ID] : null;
		}

		/// <summary>
		/// Finds the trial that covers currentTicks by scanning from one command before the saved
		/// index. Each command's ExpositionSum is treated as its end time. With a half-frame value
		/// of 5, trial A ending at 1000 and trial B at 2000, currentTicks 1003 gives A because 1005
		/// &gt;= 1003. currentTicks 1010 moves past A and gives B. The index is written back
		/// through ref so that later calls resume the scan from there.
		/// </summary>
		private void UpdateCurrentCommand(IList<ProtocolCommand> _commands, long currentTicks, ref int _currentCommandIndex, out Texture2D _nonZeroExposition, out Texture2D _background, out StartTrialCommand _currentTrialCommand)
		{
			_currentTrialCommand = null;
			_nonZeroExposition = null;
			_background = null;
			long ticks = 0;
			int currentCommandIndex = _currentCommandIndex;


			// Only image and background commands up to the saved index count, so the displayed
			// image is the last ShowImageCommand already reached.
			IEnumerable<ProtocolCommand> backGroundCommands = _commands.Where((c, i) => (c is ShowImageCommand || c is SetBackgroundCommand) && i <= currentCommandIndex);
			var currImage_ = backGroundCommands.LastOrDefault(c => c is ShowImageCommand) as ShowImageCommand;

			if (currImage_ != null)
			{
				_nonZeroExposition = images[currImage_.ID];
				currentTrialCommand = null;
			}
			_background = GetBackground(_commands);

			// Before the scan has moved, the background stands in as the displayed image.
			if (_currentCommandIndex == 0)
			{
				_nonZeroExposition = _background;
			}

			for (int i = _currentCommandIndex == 0 ? 0 : _currentCommandIndex - 1; i < _commands.Count && ticks < currentTicks; i++)
			{
				ProtocolCommand c = _commands[i];
				_currentCommandIndex = _commands.IndexOf(c);

				if (c is StartTrialCommand)
				{
					// Reaching a trial clears the carried-over image, because the trial's own
					// images take over.
					_nonZeroExposition = null;
					StartTrialCommand trial = c as StartTrialCommand;
					if (trial.ExpositionSum + halfRefreshRateInTicks >= currentTicks)
					{
						_currentTrialCommand = trial;
						break;
					}
					ticks = trial.ExpositionSum;
				}
				else if (c is WaitCommand)
				{
					WaitCommand wc = c as WaitCommand;
					currentTrialCommand = null;
					ticks = wc.ExpositionSum;
				}
				else if (c is PauseCommand)
				{
					// The pause command is removed after it fires, so it fires only once. The
					// saved index then points at the command that followed it.
					Pause(ERPState.OnPause);
					_commands.Remove(c);
					break;
				}
			}
		}

		/// <summary>
		/// A single countdown shared by the calibration and test start delays. It is reset to zero
		/// whenever either delay completes.
		/// </summary>
		int pauseBefore = 0;
		private Stopwatch stopWatch;

		/// <summary>
		/// Saved scan positions, one per command list, passed by ref to UpdateCurrentCommand.
		/// </summary>
		int CalibrationCurrentCommandIndex = 0;
		int TestCurrentCommandIndex = 0;

		private StartTrialCommand currentTrialCommand;
		/// <summary>
		/// Holds the trial seen on the previous update. Comparing against it tells RealUpdate when
		/// a new trial begins.
		/// </summary>
		private StartTrialCommand lastTrialCommand;
		private Texture2D lastShowedImage;

		//for calculation the persentage of consistences
		int trialCounter = 0;
		int upadateInTrialCounter = 0;

		/// <summary>
		/// Set by Pause for non-immediate states, and consumed and cleared by OnPause at the next
		/// trial start.
		/// </summary>
		bool waitPause = false;

		internal AudioEntity audioEntity = new AudioEntity();
		private StopWatchOwn calibrationTimer = new StopWatchOwn();
		private bool firstFrame = true;
		private Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();
		private DateTime pressedTime = DateTime.Now;
		private bool SecondTime = true;
		/// <summary>
		/// Sound samples keyed by stimulus ID, plus the generated calibration sound under
		/// "AudioTestName".
		/// </summary>
		private Dictionary<string, ChannelVolumeSampleProvider> sounds_new = new Dictionary<string, ChannelVolumeSampleProvider>();
		private Dictionary<long, SoundEffect> sounds_to_Play = new Dictionary<long, SoundEffect>();
		private StopWatchOwn testTimer = new StopWatchOwn();
		[XmlIgnore]
		private Dictionary<string, Texture2D> texts = new Dictionary<string, Texture2D>();
		/// <summary>
		/// Restarted at each trial start. Image and text lookups are timed by its ticks.
		/// </summary>
		private MyStopWatch trialTimer = new MyStopWatch();
		public List<double> debugSWstorage = new List<double>();
		private Stopwatch intervalTimer = new Stopwatch();
		private Stopwatch sw = new Stopwatch();


		/// <summary>
		/// Called on every update in PreTestEnding, so the test starts on the first update where
		/// canStart is true.
		/// </summary>
		private void WaitCanStart()
		{
			if (canStart)
				RealResume(ERPState.TestEnding);
		}
		#endregion
	}
}
