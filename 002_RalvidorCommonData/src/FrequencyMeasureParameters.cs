/*
 * Finds alternating maxima and minima in samples fed in segment by segment, ignoring swings no
 * larger than a sensitivity. The slope and the current extremum candidate persist between
 * LocateInflection calls. The callback fires on each confirmed reversal, with that extremum's tick
 * readable through Tick, and Reset restores the first-call state.
 */
using System;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
    public class FrequencyMeasureParameters
    {
        long iExtTick = -1;
        long iLastExtTick = -1;
        bool GlobalStarted = true;
        bool LocalStarted = true;
        int iSlope = 0;
        float fExtValue;
        public long Tick { get { return iExtTick; } }
        /// <summary>
        /// Returns the tick gap to the extremum seen at the previous call and records the current
        /// one. After Reset the first call gives 0, so extrema at ticks 100 then 140 give 0 then
        /// 40.
        /// </summary>
        public long GetRecentDistance()
        {
            long res = 0;
            if (iLastExtTick != -1)
            {
                res = (int)(iExtTick - iLastExtTick);
            }
            iLastExtTick = iExtTick;
            return res;
        }
        public void Reset()
        {
            iSlope = 0;
            iExtTick = -1;
            iLastExtTick = -1;
            fExtValue = 0;
            GlobalStarted = true;
            LocalStarted = true;
        }

        /// <summary>
        /// Example with sensitivity 1, Start 0, first call on 0,2,5,3,6: 2 exceeds 0+1, so the
        /// slope turns rising and 5 becomes the maximum. 3 drops below 5-1, so the callback sees
        /// Tick 2 and the flipped pass takes 3 as the minimum. 6 exceeds 3+1, so the callback sees
        /// Tick 3, and 6 is carried into the next call.
        /// </summary>
        public void LocateInflection(TickInterval interval, float[] segment, double fSensivity, Action action)
        {
            long Length = interval.Length;
            if (segment.Length < interval.Length)
                Length = segment.Length;
            int l = 0; ;
            LocalStarted = true;
            Boolean bSeek = false;

            while (true)
            {
                // Only the first call after construction or Reset seeds the reference from
                // segment[0]. This read and the do-while, which tests Length only after its body,
                // both need at least one sample.
                if (GlobalStarted)
                {
                    iSlope = 0;
                    fExtValue = (float)segment[0];
                    GlobalStarted = false;
                }
                if (LocalStarted)
                {
                    LocalStarted = false;
                }
                else
                {
                    // A later pass always follows a confirmed reversal, so the direction flips.
                    // The break did not advance l, so the sample that triggered the reversal
                    // becomes the first candidate of the new direction.
                    iSlope = -iSlope;
                }

                bSeek = false;
                do
                {
                    var v = segment[l];
                    if (iSlope == 1)
                    {
                        if (v >= fExtValue)
                        {
                            iExtTick = l + interval.Start;
                            fExtValue = (float)v;
                        }
                        else
                            if (v < fExtValue - fSensivity)
                            {
                                bSeek = true;
                                break;
                            }
                    }
                    if (iSlope == -1)
                    {
                        if (v <= fExtValue)
                        {
                            iExtTick = l + interval.Start;
                            fExtValue = (float)v;
                        }
                        else
                            if (v > fExtValue + fSensivity)
                            {
                                bSeek = true;
                                break;
                            }
                    }
                    if (iSlope == 0)
                    {
                        if (v > fExtValue + fSensivity)
                        {
                            iSlope = 1;
                            iExtTick = l + interval.Start;
                            fExtValue = (float)v;
                        }
                        if (v < fExtValue - fSensivity)
                        {
                            iSlope = -1;
                            iExtTick = l + interval.Start;
                            fExtValue = (float)v;
                        }
                    }

                    l++;
                } while (l < Length);
                if (!bSeek)
                    break;
                if (action != null)
                    action.Invoke();

            }
        }

    }
}
