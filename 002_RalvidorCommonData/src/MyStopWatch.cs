/*
 * Two stopwatch-like classes measure in DateTime ticks of 100 ns, which is why Frequency reports
 * 10,000,000 per second. MyStopWatch reads DateTime.Now at Start and Stop and accumulates the
 * spans. StopWatchOwn never reads the clock: its count changes only through the Ticks setter,
 * Restart and Reset, and Start and Stop only toggle IsRunning.
 */
using System;

namespace Ralvidor.CommonData
{
    public class MyStopWatch
    {
        private long elapsed;
        private long start;
        public bool IsRunning;

        public static long Frequency
        {
            get { return 10000000;
            }
        }

        public TimeSpan Elapsed
        {
            // While running, adds the span since the last Start to the stored total. The reading
            // comes from local wall-clock time, so a clock adjustment during a run shifts the
            // result.
            get { return TimeSpan.FromTicks(IsRunning && true ? elapsed + GetTimestamp() - start : elapsed); }
        }

        public long Ticks
        {
            get { return Elapsed.Ticks;}
            // Sets only the stored total; while running, the getter still adds the span since
            // Start.
            set { elapsed = value;}
        }

        public void Start()
        {
            if (!IsRunning)
            {
                start = GetTimestamp();
                IsRunning = true;
            }
        }

        public void Restart()
        {
            elapsed = 0;
            start = GetTimestamp();
            IsRunning = true;
        }

        public void Stop()
        {
            if (IsRunning)
            {
                elapsed += GetTimestamp() - start;
                IsRunning = false;
            }
        }

        public void Reset()
        {
            elapsed = 0;
            IsRunning = false;
        }

        public static long GetTimestamp()
        {
            return DateTime.Now.Ticks ;
        }
    }
    public class StopWatchOwn
    {
        private long elapsed;
        public bool IsRunning;

        public TimeSpan Elapsed
        {
            get { return TimeSpan.FromTicks(elapsed); }
        }

        public long Ticks
        {
            get { return elapsed; }
            set { elapsed = value; }
        }

        public void Start()
        {
            if (!IsRunning)
            {
                IsRunning = true;
            }
        }

        public void Restart()
        {
            elapsed = 0;
            IsRunning = true;
        }

        public void Stop()
        {
            if (IsRunning)
            {
                IsRunning = false;
            }
        }

        public void Reset()
        {
            elapsed = 0;
            IsRunning = false;
        }

        public static long GetTimestamp()
        {
            return DateTime.Now.Ticks;
        }
    }
}
