/*
 * Debounces a stream of items. Add stores an item under a lock and wakes a long-running worker
 * task through an AutoResetEvent. The worker waits until additions stop, keeps only the newest
 * item, discards the rest and passes that item to the callback. Start must run first, because it
 * creates both the list and the task. Stop sets the volatile terminated flag, wakes the worker and
 * spins until the task completes. Add, the worker and the sleep helper share SleepRequested to
 * detect activity during a pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralvidor.CommonData
{
    public class DelayedQueue<T>
    {
        public delegate void DelayedQueueCallBackFunction(T e);
        private DelayedQueueCallBackFunction CallBack;

        private List<T> Queue { get; set; }
        private volatile bool terminated = false;
        private bool ThreadInitialized = false;
        private Task qtask = null;
        private volatile bool SleepRequested = false;

        private int DetectSleepValue = 10;
        private int AccumulateSleepValue = 250;

        private AutoResetEvent resetEvent = new AutoResetEvent(false);
        private object quelocker = new object();
        /// <summary>
        /// The default AccumulateSleepValue of 0 replaces the field initializer of 250, so unless a
        /// caller passes a value the second pause is skipped.
        /// </summary>
        public DelayedQueue(DelayedQueueCallBackFunction CallBack = null, int DetectSleepValue = 10, int AccumulateSleepValue = 0)
        {
            this.CallBack = CallBack;
            this.DetectSleepValue = DetectSleepValue;
            this.AccumulateSleepValue = AccumulateSleepValue;
        }
        public void Start()
        {
            Queue = new List<T>();
            ThreadInitialized = false;
            terminated = false;
            try
            {
                // If creating the task throws, the exception is swallowed and ThreadInitialized
                // stays false, so Add keeps queuing but never signals the worker.
                qtask = Task.Factory.StartNew<bool>(() => { return Process(); }, TaskCreationOptions.PreferFairness | TaskCreationOptions.LongRunning);
                ThreadInitialized = true;
            }
            catch (Exception)
            {
            }
        }
        public void Stop()
        {
            if (qtask != null)
            {
                terminated = true;
                resetEvent.Set();
                // Spins with 1 ms sleeps instead of waiting on the task; the worker only sees
                // terminated once its current sleep or callback ends.
                while (!qtask.IsCompleted)
                {
                    Thread.Sleep(1);
                }
            }
        }
        public void Clear()
        {
            lock (quelocker)
            {
                Queue.Clear();
            }
        }
        public void Add(T element)
        {
            lock (quelocker)
            {
                SleepRequested = true;
                Queue.Add(element);
            }
            // AutoResetEvent does not count signals, so several Adds made before the worker waits
            // wake it only once, and the worker then handles them together.
            if (ThreadInitialized) resetEvent.Set();
        }
        private void Process_()
        {
            Process();
        }
        private void CautiousSleep(int value)
        { 
            if (value == 0) return;
            SleepRequested = false;
            Thread.Sleep(value);
            // Any Add during the sleep sets the flag, so the sleep starts again. With value 10 and
            // adds every 5 ms, the loop only exits after a full 10 ms pass with no Add.
            if (SleepRequested)
            {
                CautiousSleep(value);
            }
        }
        private bool Process()
        {
            do 
	        {   
                CautiousSleep(DetectSleepValue);
                if (Queue.Count > 0 && !terminated)
	            {
                    bool cleared = false;
                    T element;
                    lock (quelocker)
                    {
                        // Only the newest item survives and earlier ones are dropped by Clear.
                        // Items added later, during the accumulate pause or the callback, stay for
                        // the next round, because the event is then already set.
                        element = Queue.Last();
                        cleared = true;
                        Queue.Clear();
                    }
                    CautiousSleep(AccumulateSleepValue);
                    if (!terminated)
		            {
                        if (cleared && CallBack != null)
                        {
                            CallBack.Invoke(element);
                        }
		            }
	            }
                if (terminated) break;
                resetEvent.WaitOne();
            } while (!terminated);
            return true;
        }
    }
}
