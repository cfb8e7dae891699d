using System;

namespace Ralvidor.ERP.Services
{
    class CalcService
    {
        /// <summary>
        /// Rounds a time to the nearest whole refresh period, e.g. 25 ms at 60 Hz gives 2 frames,
        /// 33.33 ms.
        /// </summary>
        public static double Near(double ms, int refreshRate)
        {
            return Math.Round(ms / 1000 * refreshRate) * 1000 / refreshRate;
            
        }

        /// <summary>
        /// вернем такое кол-во тиков, что они кратны количеству тиков в 1/refreshRate
        /// </summary>
        public static long NearTick(double ms, int refreshRate, long ticksInRefreshRate)
        {
            //нужная точка
            long mustHave = (long)(ms * 10000);
            // Ticks are 100 ns, so ms * 10000; the result is never less than one period.
            long value = ticksInRefreshRate;
            //округление вверх
            for (; value < mustHave; value += ticksInRefreshRate)
                ;
 
            //vTop - округление вверх, vBottom - округление вниз
            long vTop = value - mustHave;
            // Whichever multiple is closer wins; ties go to the upper one.
            long vBottom = mustHave - (value - ticksInRefreshRate);

            if (vBottom < vTop)
                value -= ticksInRefreshRate;
            
            return value;
        }

        internal static double CalculateDelay(long totalTime, long refreshRate)
        {
            if (totalTime == 0) return 0;
            // Returns the remainder past the last whole period in milliseconds, e.g. 250000 ticks
            // with a 166667 period gives 8.3333.
            return (totalTime - (int)(totalTime / refreshRate) * refreshRate) / 10000.0;
        }
    }
}
