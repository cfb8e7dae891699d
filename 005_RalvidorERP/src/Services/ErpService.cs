/*
 * Provides timing helpers for running a test. AdaptTest converts millisecond timings on commands,
 * trials and stimuli into ticks via CalcService.NearTick, and FillCommandsExposition then builds
 * running totals from those ticks. The other methods convert between milliseconds and Stopwatch
 * timestamps, measure one interval through shared static state, build a calibration test in memory
 * and remove the list element preceding a given one.
 */
namespace Ralvidor.ERP.Services
{
    using System.Linq;
    using Ralvidor.CommonData.Logging;
    using Ralvidor.ERP.Data;
    using Ralvidor.ERP.Data.Commands;
    using System.Diagnostics;

    internal class ErpService
    {       
        /// <summary>
        /// Shared by StartWait and EndWait; being a single static value, it lets only one interval
        /// be measured at a time.
        /// </summary>
        private static long StartTime;

        /// <summary>
        /// Согласует моменты показа/прятания с частотой экрана
        /// </summary>
        internal static void AdaptTest(Test test, int refreshRate, long ticksInRefreshRate)
        {
            //Adaptation wait command
            var waitCommands = test.Commands.OfType<WaitCommand>();
            foreach (var waitCommand in waitCommands)
            {
                waitCommand.ExpositionInTicks = CalcService.NearTick(waitCommand.ExpositionInMilliseconds, refreshRate, ticksInRefreshRate);
            }

            //Adaptation trial
            foreach (var trial in test.Trials)
            {
                //Adaptation trial content
                trial.ExpositionInTicks = CalcService.NearTick(trial.ExpositionInMilliseconds, refreshRate, ticksInRefreshRate);
                foreach (var image in trial.Images)
                {
                    //Рассчитываем время в тиках и округляем его до частоты экрана
                    image.StartTimeInTicks = CalcService.NearTick(image.StartTimeInMilliseconds,refreshRate,ticksInRefreshRate);
                    // The end point is converted on its own and the converted start subtracted, so
                    // both edges are NearTick results; for example, start 200 ms and exposition
                    // 200 ms give NearTick(400) minus NearTick(200), clamped at zero.
                    image.ExpositionInTicks = System.Math.Max(0, CalcService.NearTick(image.StartTimeInMilliseconds + image.ExpositionInMilliseconds,refreshRate,ticksInRefreshRate) - image.StartTimeInTicks);

                }
                foreach (var text in trial.Texts)
                {
                    text.StartTimeInTicks = CalcService.NearTick(text.StartTimeInMilliseconds, refreshRate, ticksInRefreshRate);
                    text.ExpositionInTicks = System.Math.Max(0, CalcService.NearTick(text.StartTimeInMilliseconds + text.ExpositionInMilliseconds, refreshRate, ticksInRefreshRate) - text.StartTimeInTicks);
                }
                foreach (var sound in trial.Sounds)
                {
                    // Sounds get only a tick start time; no tick exposition is computed for them
                    // here.
                    sound.StartTimeInTicks = CalcService.NearTick(sound.StartTimeInMilliseconds,refreshRate,ticksInRefreshRate);
                }               
            }
        }

        internal static Test CreateCalibrationTest(bool useAudio, bool useVisual, int countCalibrationStimuls)
        {
            // Builds a 300 ms wait followed by countCalibrationStimuls StartTrialCommands, all
            // pointing to the single 800 ms trial with ID 1; a count of 0 leaves only the wait.
            var test = new Test { Commands = new System.Collections.Generic.List<ProtocolCommand>(), Trials = new System.Collections.Generic.List<Trial>() };
            test.Commands.Add(new WaitCommand { ExpositionInMilliseconds = 300 });
            for (int i = 0; i < countCalibrationStimuls; i++)
            { 
                test.Commands.Add(new StartTrialCommand { ID = "1" });
            }
            Trial trial;
            test.Trials.Add(trial = new Trial { ExpositionInMilliseconds = 800, ID = "1", Images = new System.Collections.Generic.List<SEID>(), Sounds = new System.Collections.Generic.List<SEID>(), Texts = new System.Collections.Generic.List<SEID>() });
            if (useVisual)
            {
                // The visual and audio stimuli share the same 200 ms start and 200 ms length, so
                // enabling both presents them together.
                trial.Images.Add(new SEID { ExpositionInMilliseconds = 200, StartTimeInMilliseconds = 200 });
            }
            if (useAudio)
            {
                trial.Sounds.Add(new SEID { ExpositionInMilliseconds = 200, StartTimeInMilliseconds = 200 });
            }
            return test;
        }

        internal static void StartWait()
        {
            StartTime = Stopwatch.GetTimestamp();
        }
        internal static double EndWait()
        {
            var finishTime = Stopwatch.GetTimestamp();
            var elapsedTime = finishTime - StartTime;
            // The timestamp difference divided by Frequency gives seconds; for example, 15,000,000
            // ticks at a Frequency of 10,000,000 is 1.5 s, returned as 1500.
            return System.Math.Round((elapsedTime * (1.0 / Stopwatch.Frequency) * 1000.0));
        }
        /// <summary>
        /// time is an absolute Stopwatch timestamp, such as one from AddMsToNow; the time remaining
        /// until it is rounded to whole milliseconds and slept.
        /// </summary>
        internal static int WaitTime(long time,ILogger logger=null)
        {
            var startTime = Stopwatch.GetTimestamp();
            var needSleep = (int)System.Math.Round(((time - Stopwatch.GetTimestamp()) * (1.0 / Stopwatch.Frequency) * 1000.0));
            // A deadline that has already passed gives a negative value, which skips the sleep and
            // is returned unchanged.
            if (needSleep >= 0)
            {
                System.Threading.Thread.Sleep(needSleep);
            }      
            var finishTime = Stopwatch.GetTimestamp();
            var elapsedTime = finishTime - startTime;
            double realSleep = elapsedTime * (1.0 / Stopwatch.Frequency) * 1000.0;
            if (logger != null)
            {
                // Logs the requested sleep against the measured one, since Thread.Sleep can run
                // past the requested time.
                logger.WriteLine("Need sleep: {0}, real sleep: {1}", needSleep, System.Math.Round(realSleep,2));
            }
            return needSleep;
        }
        internal static long AddMsToNow(double ms)
        {
            // Milliseconds become timestamp ticks as ms × Frequency / 1000, truncated; at
            // 10,000,000 ticks per second, 16.7 ms adds 167,000.
            return Stopwatch.GetTimestamp() + (long)(ms/(1.0/Stopwatch.Frequency * 1000.0));
        }
        internal static long GetNow()
        {
            return Stopwatch.GetTimestamp();
        }
        internal static long AddTime(long time, double ms)
        {
            // Same conversion as AddMsToNow, but added to a given timestamp instead of the current
            // one.
            return time + (long)(ms / (1.0 / Stopwatch.Frequency * 1000.0));
        }
        internal static void DeletePrevious<T>(System.Collections.Generic.List<T> Commands, T current, params System.Type[] exept)
        {
            // A current item that is first (index 0) or absent (index -1) leaves the list
            // unchanged.
            var currentIndex = Commands.IndexOf(current);
            if (currentIndex > 0)
            {
                var prev = Commands[currentIndex - 1];
                // Types in exept are compared exactly, so a subclass of an excepted type is still
                // removed.
                if (!exept.Any(p => prev.GetType() == p))
                {
                    Commands.RemoveAt(currentIndex - 1);                   
                }
            }
        }
        internal static void FillCommandsExposition(Test _test)
        {
            long sum = 0;
            // Visits IExposition commands in list order, so ExpositionSum is the running total
            // including the current item; AdaptTest must have filled the ticks first.
            foreach (var item in _test.Commands.OfType<IExposition>())
            {
                if (item is StartTrialCommand)
                {
                    var stc = (item as StartTrialCommand);
                    // Each StartTrialCommand ID must match a trial, whose ticks replace the
                    // command's own; for example, a 3-tick wait followed by two 8-tick trials
                    // gives sums of 3, 11 and 19.
                    var trial = _test.Trials.FirstOrDefault(x => x.ID == stc.ID);
                    item.ExpositionInTicks = trial.ExpositionInTicks;
                    item.ExpositionSum = sum += trial.ExpositionInTicks;
                }
                else
                {
                    item.ExpositionSum = sum += item.ExpositionInTicks;
                }

            }
        }
    }
}
