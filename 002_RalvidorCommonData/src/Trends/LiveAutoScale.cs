/*
 * Counts elapsed sample ticks to signal each step interval until a total interval has passed. The
 * constructor turns the millisecond intervals into ticks using the sampling frequency;
 * CheckInterval is fed the current tick count, records the first call as the start and then adds
 * up the tick deltas. Active turns false once more than the total has passed.
 */
namespace Ralvidor.CommonData.Trends
{
    public class LiveAutoScale
    {
        int TotalIntervalMilliSeconds;
        int StepIntervalMilliseconds;
        int SamplingFrequency;
        public bool active = false;

        int stepTicks;
        int totalTicks;
        int accumulatedTicks;
        long startTicks = -1;
        long lastTicks = -1;

        public LiveAutoScale(int TotalIntervalMilliSeconds, int StepIntervalMilliseconds, int SamplingFrequency)
        {
            this.TotalIntervalMilliSeconds = TotalIntervalMilliSeconds;
            this.StepIntervalMilliseconds = StepIntervalMilliseconds;
            this.SamplingFrequency = SamplingFrequency;
            Reset();
        }

        public bool Active
        {
            get
            {
                return active;
            }
        }

        private void Reset()
        {
            // Integer arithmetic truncates: 500 ms at 250 Hz gives 125 ticks, 10 ms at 250 Hz
            // gives 2.
            stepTicks = StepIntervalMilliseconds * SamplingFrequency / 1000;
            totalTicks = TotalIntervalMilliSeconds * SamplingFrequency / 1000;
            startTicks = -1;
            lastTicks = 0;
            accumulatedTicks = 0;
            active = true;
        }

        public bool CheckInterval(long TickStop)
        {
            bool result = false;
            if (startTicks == -1)
            {
                startTicks = (int)TickStop;
                lastTicks = (int)TickStop;
                accumulatedTicks = 0;
            }
            else
            {
                int DeltaTicks = (int)(TickStop - lastTicks);
                lastTicks = TickStop;
                accumulatedTicks += DeltaTicks;
                // Several steps passed in one call still yield a single true and the rest carries
                // over: with 125-tick steps, a delta of 300 gives true and leaves 50.
                while (accumulatedTicks >= stepTicks)
                {
                    accumulatedTicks -= stepTicks;
                    result = true;
                }
                if (TickStop - startTicks > totalTicks)
                {
                    active = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Active stays false afterwards, since only the constructor calls Reset.
        /// </summary>
        public void Cancel()
        {
            startTicks = -1;
            active = false;
        }
    }
}
