/*
 * Turns measured emitter amplitudes into impedances using ImpedanceModelPrecious's parametric
 * formula table, row chosen by MethodIndex. Each used emitter first gets CorrectedPotential /
 * amplitude, and the REF emitter's value becomes the reference term. GetN then searches
 * numerically for a shared value from the other emitters' values and that reference. The final
 * pass clamps large values and subtracts that value and the formula shifts. Both passes skip
 * emitters with a negative hardware index and the A1 and A2 emitters.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    public class ImpedanceModelHD: ImpedanceModelPrecious
    {
        /// <summary>
        /// Marks out-of-range entries inside GetN. GetN also returns it when the reference lies
        /// outside (0, 1000), and the final pass checks for it to skip subtracting res.
        /// </summary>
        const double RVeryBig = 10000000;

        public ImpedanceModelHD(int ModelIndex, int MethodIndex) : base(ModelIndex, MethodIndex) { }

        /// <summary>
        /// Sums (vn − x) / (v[i] − x) over the first count entries; with x 0, v {4, 8} and vn 2 the
        /// result is 0.5 + 0.25 = 0.75.
        /// </summary>
        static double GetYSolution(double x, double[] v, double vn, int count)
        {
            double R = 0;
            for (int i = 0; i < count; i++)
                R += (vn - x) / (v[i] - x);
            return R;
        }

        /// <summary>
        /// Prepares r in place, then searches for the x where GetYSolution reaches 1. Entries
        /// outside (0, 1000) become RVeryBig. Entries below rn are marked −1 and later replaced by
        /// the mean of entries above rn, raised to at least rn. Entries equal to rn are raised by
        /// 0.01. validcount receives the number of in-range entries. With fewer than two, or a sum
        /// below 1 at x = 0, rn is returned unchanged.
        /// </summary>
        double GetN(double[] r, double rn, int vcount, ref int validcount)
        {
            bool canBreak = true;
            double NLoMax=1000.0, MinEleR=0;
            double Sum = 0; int count = 0;
            int validCounter = 0;
            if (rn <= 0 || rn >= NLoMax)
                rn = RVeryBig;
            int mirrorsCounter = 0;
            for (int i = 0; i < vcount; i++)
                if (r[i] > 0 && r[i] < NLoMax) // valid data only
                {
                    validCounter++;
                    if (r[i] < rn)
                    {
                        r[i] = -1; // negative impedance
                        mirrorsCounter++;
                    }
                    else
                    {
                        if (r[i] == rn)
                        {
                            // Raised entries count toward MinEleR but stay out of the mean used
                            // for replacing marked entries.
                            r[i] += 0.01f;
                            if (r[i] < MinEleR || MinEleR == 0)
                                MinEleR = r[i];
                        }
                        else
                            { 
                            if (r[i] < MinEleR || MinEleR == 0)
                                MinEleR = r[i];
                            Sum += r[i];
                            count++;
                        }
                    }
                }
                else
                       r[i] = RVeryBig;
            validcount = validCounter;
            if (mirrorsCounter > 0) // substitute negative
            {
                double xn;
                if (count > 0)
                    xn = Sum/count;
                else
                    xn = rn;
                if (xn < rn) // we must take it out
                    xn = rn;
                if (xn < MinEleR || MinEleR == 0)
                    MinEleR = xn;
                int negCount = 0;
                for (int i = 0; i < r.Length; i++)
                    if (r[i] == -1)
                    {
                        r[i] = xn;
                        negCount++;
                        if (negCount > mirrorsCounter)
                            break;
                    }
            }
            if (validCounter == 0)
            {
                    return rn;
            }
            if (validCounter == 1)
            {
                    return rn;
            }
            double check = GetYSolution(0, r, rn, vcount);
            if (check < 1)  // no solution
            {
                    return rn;
            }

            // fxx holds the target value 1; result stays rn when no step comes within 1 of it.
            double result = rn, xx = 0, fxx = 1;
            int iterCounter = 0;
            if (canBreak) // not exact, but quick
            {
                // Starts at half the smallest kept entry and halves the step on each iteration. x
                // moves down when the sum is below 1 and up otherwise, since for x below vn each
                // term with v[i] above vn falls as x grows. The loop stops when the sum is within
                // 0.01 of 1, the step drops below 1e-7, or after 100,001 iterations.
                double step = MinEleR / 2.0;
                xx = step*1;
                do
                {
                    double fxxx = GetYSolution(xx, r, rn, vcount);
                    double eps = fxxx > fxx ? fxxx - fxx : fxx - fxxx;
                    if(eps < 1)
                    {
                        result = xx;
                        if(eps < 0.01)
                            break;
                    }
                    if (fxxx < fxx)
                    {
                        step /= 2;
                        xx -= step;
                    }
                    else
                    {
                        step /= 2;
                        xx += step;
                    }
                    if (step < 0.0000001)
                        break;
                    iterCounter++;
                } while (iterCounter <= 100000);
            }
            else // slow & precious
            {
                if (MinEleR == 0)
                    MinEleR = 1000;
                double step = 0.01f;
                xx = 0;
                do // slow variant
                {
                    double fxxx = GetYSolution(xx, r, rn, vcount);
                    if (fxxx > fxx - step && fxxx < fxx + step)
                    {
                        result = xx;
                        break;
                    }
                    xx += 0.001f;
                    if (xx > MinEleR)
                        break;
                    iterCounter++;
                } while (iterCounter <= 100000);
            }
            return result;
        }

        /// <summary>
        /// Новый алгоритм для преобразования напряжений в импеданс
        /// </summary>
        /// <param name="Resource"></param>
        internal override void AmplitudesToImpedances(Resource_MultiChannel Resource)
        {
            // MethodIndex must be a valid index into the Formula table.
            var Formula = (ImpedanceModelPrecious.Formula[MethodIndex]);
            int counter = 0;
            // Sized to all emitters, but only the first counter entries are filled and passed to
            // GetN.
            double[] vals = new double[Resource.EmitterFactory.EmitterCount];
            double gnd = 0;
            double Aload = 0;
            double Afactor = 0;
            foreach (EmitterDescription Emitter in Resource.EmitterFactory)
            {
                if (Emitter.HardwareIndex < 0)
                    continue;
                if(Emitter.UID == UID.A2 || Emitter.UID == UID.A1)
                    continue;
                // Falls back to the row's first entry when no entry matches the emitter's UID.
                ImpedanceFormulaParametric formuladesc = Formula[0];
                for (int i = 0; i < Formula.Length; i++)
                    if (Formula[i].uid == Emitter.UID)
                    {
                        formuladesc = Formula[i];
                        break;
                    }
                // Zero amplitude leaves the reference term at 0, which GetN treats as out of
                // range; Aload keeps the REF entry's shift.
                if (Emitter.UID == UID.REF)
                {
                    if (Emitter.AmplitudeValue != 0)
                        gnd = formuladesc.CorrectedPotential / Emitter.AmplitudeValue;

                    Emitter.ImpedancePreliminaryValue =
                        Emitter.ImpedanceResultValue =
                            gnd;
                    Aload = formuladesc.RShift;
                    continue;
                }
                // A zero amplitude gives an infinite double here rather than an exception, and the
                // final pass clamps it to 9999.
                vals[counter] = formuladesc.CorrectedPotential / Emitter.AmplitudeValue;
                Emitter.ImpedancePreliminaryValue =
                    Emitter.ImpedanceResultValue =
                     vals[counter];
                // Emitters not affected by the neutral keep their own value but enter GetN as 0,
                // which GetN treats as out of range.
                if (Emitter.NeutralAffected == false)
                    vals[counter] = 0;
                // Afactor ends up as the shift of the last non-REF emitter processed, and is
                // applied to all of them.
                Afactor = formuladesc.RShift;
                counter++;
            }
            int vcounter = 0;
            double res = GetN(vals, gnd, counter, ref vcounter); // Special R for Load Noe
        
            foreach (EmitterDescription emitter in Resource.EmitterFactory)
            {
                if (emitter.HardwareIndex < 0)
                    continue;
                if(emitter.UID == UID.A2 || emitter.UID == UID.A1)
                    continue;
                // Values above 1000 become 9999 and then skip shift subtraction. Example:
                // preliminary 20, res 5, Afactor 14.15 and Aload 12.15 give 20 − 5 − 14.15 + 12.15
                // = 13.
                if (emitter.ImpedancePreliminaryValue > 1000)
                    emitter.ImpedancePreliminaryValue = 9999;
                emitter.ImpedanceResultValue = emitter.ImpedancePreliminaryValue;
                // With a single valid value GetN returned the reference term unchanged, so the
                // other emitters subtract only Afactor.
                if (vcounter == 1)
                {
                    if (emitter.UID == UID.REF)
                        emitter.ImpedanceResultValue = res - Aload;
                    else if (emitter.ImpedancePreliminaryValue != 9999)
                        emitter.ImpedanceResultValue = emitter.ImpedancePreliminaryValue - Afactor;
                }
                else
                {
                    if (emitter.UID == UID.REF)
                        emitter.ImpedanceResultValue = res - Aload;
                    else if (emitter.ImpedancePreliminaryValue != 9999 && res != RVeryBig)
                        emitter.ImpedanceResultValue = emitter.ImpedancePreliminaryValue - res - Afactor + Aload;
                }
            }
        }
    }
}
