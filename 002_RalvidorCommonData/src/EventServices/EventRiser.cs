/*
 * One-shot delayed callback: Init or Start(time, onEnd) stores an absolute deadline (now plus
 * time) and the callback, and Start queues a thread-pool worker that waits on the reset event
 * until that deadline. If Stop sets the event first, the worker returns without calling onEnd;
 * otherwise it calls onEnd. Either way the worker clears the flags, callback and deadline and
 * resets the event in its finally block, so the instance can be started again. The parameterless
 * Start needs a prior Init.
 */
using System;
using System.Threading;

namespace Ralvidor.CommonData.EventServices
{
    public sealed class EventRiser
    {
        ManualResetEventSlim resetEvent = new ManualResetEventSlim(false);
        private DateTimeOffset time;
        public bool IsStarted{ get; private set; }
        public bool IsInit
        {
            get;
            private set;
        }

        private Action onEnd;

        public void Init(TimeSpan time, Action onEnd)
        {
            if (IsStarted) throw new Exception("this.IsStarted");
            if (onEnd == null) throw new ArgumentException("onEnd");
            // Only zero is rejected; a negative span gives a deadline already past, so the worker
            // waits zero and onEnd runs at once unless Stop has set the event.
            if (time == TimeSpan.Zero) throw new ArgumentException("time != TimeSpan.Zero");
            IsInit = true;
            // The deadline is absolute, so time spent between Init and Start shortens the wait: a
            // 5 s span with Start called 2 s later waits about 3 s.
            this.time = DateTimeOffset.Now.AddTicks(time.Ticks);
            this.onEnd = onEnd;
        }

        public void Start()
        {
            if (IsStarted) throw new Exception("this.IsStarted");
            if (onEnd == null) throw new ArgumentException("onEnd");
            if (DateTimeOffset.Now.AddTicks(time.Ticks) - DateTimeOffset.Now <= TimeSpan.Zero) throw new ArgumentException("DateTimeOffset.Now.AddTicks(time.Ticks) - DateTimeOffset.Now <= TimeSpan.Zero");
            IsStarted = true;
            resetEvent.Reset();
            ThreadPool.QueueUserWorkItem(_ => Method(new Tuple<DateTimeOffset, Action>(time, onEnd)));            
        }

        public static void StartLater(TimeSpan time, Action onEnd)
        {
            new EventRiser().Start(time, onEnd);
        }

        public void Start(TimeSpan time, Action onEnd)
        {
            if (IsStarted) throw new Exception("this.IsStarted");
            if (onEnd == null) throw new ArgumentException("onEnd");
            if (time == TimeSpan.Zero) throw new ArgumentException("time != TimeSpan.Zero");
            IsStarted = true;
            IsInit = true;
            this.time = DateTimeOffset.Now.AddTicks(time.Ticks);
            this.onEnd = onEnd;
            resetEvent.Reset();
            ThreadPool.QueueUserWorkItem(_ => Method(new Tuple<DateTimeOffset, Action>(this.time, onEnd)));
        }
         

        private void Method(object state)
        {
            var action_param = state as Tuple<DateTimeOffset,Action> ;
            var endTime = action_param.Item1;
            var onEnd = action_param.Item2;
            try
            {
                // A past deadline is clamped to zero, which makes Wait only test the event; true
                // means Stop set it.
                if (resetEvent.Wait(endTime - DateTimeOffset.Now >TimeSpan.Zero?endTime - DateTimeOffset.Now :TimeSpan.Zero))
                {
                    return;
                }
                else
                {
                    onEnd();
                }
            }
            finally
            {
                Reset();
            }
        }

        public void Stop()
        {
            // Sets the event so the waiting worker returns without calling the callback; with
            // nothing waiting, the next Start clears it.
            resetEvent.Set();
        }

        private void Reset()
        {
            IsStarted = false;
            IsInit = false;
            onEnd = null;
            time = DateTimeOffset.MinValue;
            resetEvent.Reset();
        }
    }
}
