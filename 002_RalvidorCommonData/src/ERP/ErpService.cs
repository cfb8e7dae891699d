/*
 * Static helpers for ERP test runs. They cover small pieces of signal math (delay smoothing,
 * peak-to-peak amplitude, the threshold split, the interval check and the high-pass mapping), pull
 * stimulus-to-stimulus delays out of a test protocol, and run actions on the UI thread. GetDelays
 * is the largest piece: it walks the protocol's trial and wait commands in order and carries the
 * tail time of one trial into the next. CallInUI depends on IsMainThread and on
 * UISynchronizationContext being set beforehand.
 */
namespace Ralvidor.CommonData.ERP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Ralvidor.CommonData.ERP.Data;
    using Ralvidor.CommonData.GallerySupport;
    using Ralvidor.ERP.Data;
    using Ralvidor.ERP.Data.Commands;
    using Ralvidor.Essentials;

    /// <summary>
    /// Реализация вспомогательных функций ERP.
    /// </summary>
    public class ErpService
    {
        /// <summary>
        /// Нижняя граница
        /// </summary>
        public const float LowThresholdForDerivative = 0.25f;

        /// <summary>
        /// Верхняя граница
        /// </summary>
        public const float HighThresholdForDerivative = 0.75f;

        /// <summary>
        /// На какую высоту порога классифицируем привышению нижней границы
        /// </summary>
        public const float LowTrashHoldLevel = 3.0f;

        /// <summary>
        /// На какую высоту порога классифицируем привышению верхней границы
        /// </summary>
        public const float HighTrashHoldLevel = 1.5f;

        /// <summary>
        /// Отбрасывает незначительные изменения (переходы проекционки между кадрами и т.п.)
        /// </summary>
        /// <param name="oldDelay"></param>
        /// <param name="newDelay"></param>
        /// <returns></returns>
        public static int GetDelay(int oldDelay, int newDelay)
        {
            // A change of 2 or less keeps the old value: old 100 with new 102 returns 100, while
            // new 103 returns 103.
            if (Math.Abs(oldDelay - newDelay) > 2)
            {
                return newDelay;
            }

            return oldDelay;
        }

        /// <summary>
        /// Вычисляет подходящий порог пойманной калибровкой
        /// </summary>
        /// <param name="calibrationData"></param>
        /// <returns></returns>
        public static float? GetAmplitude(IEnumerable<float> calibrationData)
        {
            // Null or empty data gives null; otherwise the result is the peak-to-peak range, so
            // {1, -2, 3} gives |-2 - 3| = 5. The sequence is enumerated up to three times.
            if ((calibrationData == null) || (calibrationData.Count() == 0))
            {
                return null;
            }

            return Math.Abs(calibrationData.Min() - calibrationData.Max());
        }

        /// <summary>
        /// Проверка прошедшего интервала
        /// </summary>
        /// <param name="real"></param>
        /// <param name="needInMs"></param>
        /// <returns></returns>
        public static bool IntervalReady(double real, int needInMs) { return real >= needInMs / 1000.0; }

        /// <summary>
        /// Выдирает из описания теста итоговые задержки
        /// </summary>
        /// <param name="test"></param>
        /// <param name="VisualDelays"></param>
        /// <param name="AudioDelays"></param>
        public static void GetDelays(Ralvidor.ERP.Data.Test test, out List<DelayTuple> VisualDelays, out List<DelayTuple> AudioDelays)
        {
            // Both lists are created before the try, so after an exception the caller gets
            // whatever delays were added up to that point.
            VisualDelays = new List<DelayTuple>();
            AudioDelays = new List<DelayTuple>();
            try
            {
                // Only trial-start and wait commands are kept, so walking back from a trial start
                // meets only the waits that separate it from the previous trial.
                var commands = test.Commands.Where(x => (x is StartTrialCommand) || (x is WaitCommand)).ToList();
                // TrialNum is the 1-based position of a trial's command within this list.
                var trialsCommands = test.Commands.OfType<StartTrialCommand>().ToList();
                // Time from the previous trial's last stimulus to the end of that trial's
                // exposition; it stays null until some earlier trial had a stimulus, so the first
                // such trial adds no stimulus-1 delay.
                TimeSpan? lastExF = null;

                foreach (var command in commands)
                {
                    if (command is StartTrialCommand)
                    {
                        var trialCommand = command as StartTrialCommand;
                        var trial = test.Trials.FirstOrDefault(x => x.ID == trialCommand.ID);
                        // Images come first, then texts, each in list order; the delays use this
                        // order as it stands, without sorting by StartTime.
                        var cnnStimulus = trial.Images.Concat(trial.Texts).ToList();

                        if (lastExF != null)
                        {
                            var indexOfCommand = commands.IndexOf(command);
                            var firstOfImage = cnnStimulus.FirstOrDefault();
                            var waitAccumulate = TimeSpan.Zero;
                            ProtocolCommand temp;

                            // The walk stops at the previous StartTrialCommand, which must exist
                            // because lastExF is set, so it adds up only the waits in between.
                            while ((IndexExist(commands, --indexOfCommand, out temp)) && (temp is WaitCommand))
                            {
                                waitAccumulate += (temp as WaitCommand).Exposition;
                            }

                            // A trial without visual stimuli adds its whole exposition and the
                            // waits before it to the carried gap, bridging it to the next trial
                            // that has stimuli.
                            if (firstOfImage == null)
                            {
                                lastExF += trial.Exposition + waitAccumulate; // wait this trial.
                                continue;
                            }

                            // Example: a previous trial of 1000 ms with its last stimulus at 800
                            // ms leaves 200 ms; with 300 ms of waits and a first stimulus at 50 ms
                            // the delay is 550 ms.
                            var ff = lastExF.Value + waitAccumulate + firstOfImage.StartTime;
                            VisualDelays.Add(new DelayTuple { Delay = (int)ff.TotalMilliseconds, StimulNum = 1, TrialNum = trialsCommands.IndexOf(trialCommand) + 1 });
                        }

                        var lastOf = cnnStimulus.LastOrDefault();

                        if (lastOf != null)
                        {
                            // Carries the exposition left after the last stimulus into the next
                            // trial.
                            lastExF = trial.Exposition - lastOf.StartTime;
                        }
                        else
                        {
                            lastExF = null;
                        }

                        // Each later stimulus in a trial gets the gap from the one before it:
                        // starts at 0, 250 and 600 ms give delays of 250 and 350 with StimulNum 2
                        // and 3.
                        for (var i = 0; i < cnnStimulus.Count - 1; i++)
                        {
                            var ff = cnnStimulus[i + 1].StartTime - cnnStimulus[i].StartTime;
                            VisualDelays.Add(new DelayTuple { Delay = (int)ff.TotalMilliseconds, StimulNum = i + 2, TrialNum = trialsCommands.IndexOf(trialCommand) + 1 });
                        }
                    }
                }

                // Reset so the audio pass starts its own chain and never carries gaps from visual
                // stimuli.
                lastExF = null;

                foreach (var command in commands)
                {
                    if (command is StartTrialCommand)
                    {
                        var trialCommand = command as StartTrialCommand;
                        var trial = test.Trials.FirstOrDefault(x => x.ID == trialCommand.ID);
                        // Same steps as the visual pass, using only the trial's sounds.
                        var cnnStimulus = trial.Sounds.ToList();

                        if (lastExF != null)
                        {
                            var indexOfCommand = commands.IndexOf(command);
                            var firstOfImage = cnnStimulus.FirstOrDefault();
                            var waitAccumulate = TimeSpan.Zero;
                            ProtocolCommand temp;
                            while ((IndexExist(commands, --indexOfCommand, out temp)) && (temp is WaitCommand))
                            {
                                waitAccumulate += (temp as WaitCommand).Exposition;
                            }

                            if (firstOfImage == null)
                            {
                                lastExF += trial.Exposition + waitAccumulate;
                                continue;
                            }

                            var ff = lastExF.Value + waitAccumulate + firstOfImage.StartTime;
                            AudioDelays.Add(new DelayTuple { Delay = (int)ff.TotalMilliseconds, StimulNum = 1, TrialNum = trialsCommands.IndexOf(trialCommand) + 1 });
                        }

                        var lastOf = cnnStimulus.LastOrDefault();

                        if (lastOf != null)
                        {
                            lastExF = trial.Exposition - lastOf.StartTime;
                        }
                        else
                        {
                            lastExF = null;
                        }

                        for (var i = 0; i < cnnStimulus.Count - 1; i++)
                        {
                            var ff = cnnStimulus[i + 1].StartTime - cnnStimulus[i].StartTime;
                            AudioDelays.Add(new DelayTuple { Delay = (int)ff.TotalMilliseconds, StimulNum = i + 2, TrialNum = trialsCommands.IndexOf(trialCommand) + 1 });
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Делает безопасную выборку за границы списка. При проверках делать выборку напрямую нельзя, т.к. возможен запуск, когда списка нет.
        /// </summary>
        /// <param name="list">Лист для исследования</param>
        /// <param name="index">Индекс</param>
        /// <param name="result">результат. если его нет, то тоже самое будет</param>
        /// <returns>Есть ли результат или нет</returns>
        private static bool IndexExist<T>(List<T> list, int index, out T result) where T : class
        {
            // The result is null whenever false is returned; true comes only when index is below
            // Count.
            result = null;
            if (list.Count > index)
            {
                result = list[index];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Указывает, выполняется ли текущий код в основном потоке.
        /// </summary>
        public static bool IsMainThread
        {
            get
            {
                // The thread must be a live foreground STA thread outside the pool, and the entry
                // assembly's entry point must appear on its stack.
                if ((Thread.CurrentThread.GetApartmentState() == ApartmentState.STA) && (Thread.CurrentThread.IsBackground == false) && (Thread.CurrentThread.IsThreadPoolThread == false)
                    && Thread.CurrentThread.IsAlive)
                {
                    var entryMethod = Assembly.GetEntryAssembly().EntryPoint;
                    var methods = new System.Diagnostics.StackTrace().GetFrames();
                    // Frames are scanned from the outermost one, where the entry point sits,
                    // toward the current method.
                    for (int i = methods.Length - 1; i >= 0; i--)
                    {
                        var methodInfo = methods[i].GetMethod();
                        if (entryMethod == methodInfo)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Как лучше выставить пороги, чтобы убрать основной шум.
        /// </summary>
        public static void GetTrashHold(float max, out float lowTrashHold, out float highTrashHold)
        {
            // Example: max 6 gives low 2 and high 4, so the high threshold is twice the low one
            // for the same max.
            lowTrashHold = max / LowTrashHoldLevel;
            highTrashHold = max / HighTrashHoldLevel;
        }

        /// <summary>
        /// The scheduler that CallInUI posts to from other threads; it must be set before such a
        /// call.
        /// </summary>
        public static TaskScheduler UISynchronizationContext { get; set; }

        /// <summary>
        /// Позволяет вызвать указанное действие в UI потоке, который не является основным (тесты должны запускаться доп. потоком).
        /// </summary>
        /// <param name="act"></param>
        public static void CallInUI(Action act)
        {
            // On the main thread the action runs at once; on any other thread it is queued to
            // UISynchronizationContext and the method returns without waiting, so an exception
            // from act stays inside that task.
            if (IsMainThread)
            {
                act.Invoke();
            }
            else
            {
                Task.Factory.StartNew(() => act.Invoke(), CancellationToken.None, TaskCreationOptions.None, UISynchronizationContext);
            }
        }

        /// <summary>
        /// Получает Гц, эквивалентные фильтру.
        /// </summary>
        /// <param name="channelHighPass"></param>
        /// <returns></returns>
        public static double ChannelHighPassTooHighPassValue(double channelHighPass)
        {
            // Matching uses exact double equality: 0.0 maps to 0.5; 2.0, 0.5, 0.3 and 1.0 map to
            // 1.0; any other input keeps 0.0 before the conversion by
            // Filtering.FilterManager.SecToHz.
            double otherness = 0.0;
            if (channelHighPass == 0.0)
            {
                otherness = 0.5;
            }
            else if (channelHighPass == 2.0)
            {
                otherness = 1.0;
            }
            else if (channelHighPass == 0.5)
            {
                otherness = 1.0;
            }
            else if (channelHighPass == 0.3)
            {
                otherness = 1.0;
            }
            else if (channelHighPass == 1.0)
            {
                otherness = 1.0;
            }

            return Filtering.FilterManager.SecToHz(otherness);
        }
    }
}
