/*
 * Converts between a measured value and impedance through rows of ImpedanceFormulaCanonical
 * entries, each built from a UID and three numbers, one row per method index. Both directions take
 * the row for MethodIndex and use the first entry whose UID matches, else the row's first entry.
 * They return 0 when MethodIndex is outside the table.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    public class ImpedanceModelThreePoint : ImpedanceModelBase
    {
        public ImpedanceModelThreePoint(int ModelIndex, int MethodIndex) : base(ModelIndex, MethodIndex) { }

        /// <summary>
        /// Uses the matched entry's GetY; UID.None goes straight to the row's first entry.
        /// </summary>
        public override double ValueToImpedance(UID uid, double XValue)
        {
            if ((this.MethodIndex >= 0) && (this.MethodIndex < ImpedanceModelThreePoint.Formula.Length))
            {
                ImpedanceFormulaCanonical[] TargetSwitch = ImpedanceModelThreePoint.Formula[this.MethodIndex];
                if (uid != UID.None)
                    for (int k = 0; k < TargetSwitch.Length; k++)
                        if (TargetSwitch[k].uid == uid)
                            return TargetSwitch[k].GetY(XValue);
                return TargetSwitch[0].GetY(XValue);
            }
            return 0;
        }
        /// <summary>
        /// Uses the matched entry's GetX, with the same fallback and the same 0 result for an
        /// out-of-range MethodIndex.
        /// </summary>
        public override double ImpedanceToValue(UID uid, double YValue)
        {
            if ((this.MethodIndex >= 0) && (this.MethodIndex < ImpedanceModelThreePoint.Formula.Length))
            {
                ImpedanceFormulaCanonical[] TargetSwitch = ImpedanceModelThreePoint.Formula[this.MethodIndex];
                if (uid != UID.None)
                    for (int k = 0; k < TargetSwitch.Length; k++)
                        if (TargetSwitch[k].uid == uid)
                            return TargetSwitch[k].GetX(YValue);
                return TargetSwitch[0].GetX(YValue);
            }
            return 0;

        }


        /// <summary>
        /// Nine rows for MethodIndex 0 to 8, each starting with a UID.None entry. Rows 0 and 1 have
        /// only that entry, so every UID falls back to it there. Row 8 alone adds a GND entry, and
        /// rows 5 and 8 share their None and REF values.
        /// </summary>
        internal static ImpedanceFormulaCanonical[][] Formula = new ImpedanceFormulaCanonical[][]
        {
            // Program = 0
            new ImpedanceFormulaCanonical[]
            { new ImpedanceFormulaCanonical(UID.None, 100, 10, 1)
            },

            // Program = 1
            new ImpedanceFormulaCanonical[]
            { new ImpedanceFormulaCanonical(UID.None, 1660, 836, 420)
            },

            // Program = 2
            new ImpedanceFormulaCanonical[]
            {
            new ImpedanceFormulaCanonical(UID.None, 6362, 3368, 1740),
            new ImpedanceFormulaCanonical(UID.REF, 6990, 3526, 1774)
            },

            // Program = 3
            new ImpedanceFormulaCanonical[]
            {
            new ImpedanceFormulaCanonical(UID.None, 10724, 6308, 3460),
            new ImpedanceFormulaCanonical(UID.REF, 11245, 6208, 3274)
            },
            
            // Program = 4
            new ImpedanceFormulaCanonical[]
            {
            new ImpedanceFormulaCanonical(UID.None, 23770, 13970, 7660),
            new ImpedanceFormulaCanonical(UID.REF, 23770, 13970, 7660)
            },

            // Program = 5
            new ImpedanceFormulaCanonical[]
            {
            new ImpedanceFormulaCanonical(UID.None, 11656, 6831, 3738),
            new ImpedanceFormulaCanonical(UID.REF, 12668, 7007, 3727)
            },
            // Program = 06
             new ImpedanceFormulaCanonical[]
            {
            new ImpedanceFormulaCanonical(UID.None, 4452, 2230, 1094),
            new ImpedanceFormulaCanonical(UID.REF, 6322, 3091, 1504)
            },
            // Program = 07
            new ImpedanceFormulaCanonical[]
            {
            new ImpedanceFormulaCanonical(UID.None, 11897, 6996, 3837),
            new ImpedanceFormulaCanonical(UID.REF, 13635, 7565, 3995)
            },
            // Program = 08
            new ImpedanceFormulaCanonical[]
            {
            new ImpedanceFormulaCanonical(UID.None, 11656, 6831, 3738),
            new ImpedanceFormulaCanonical(UID.REF, 12668, 7007, 3727),
            new ImpedanceFormulaCanonical(UID.GND, 11656, 7382, 5403)
            }
        };
    }
}
