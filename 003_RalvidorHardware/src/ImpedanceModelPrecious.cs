/*
 * Converts between a measured value and impedance through rows of ImpedanceFormulaParametric
 * entries, one row per method index. Both directions take the row for MethodIndex and use the
 * first entry whose UID matches, else the row's first entry. They return 0 when MethodIndex is
 * outside the table. ImpedanceModelHD reads the same table directly, and GetK is a separate static
 * helper.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    public class ImpedanceModelPrecious : ImpedanceModelBase
    {
        public ImpedanceModelPrecious(int ModelIndex, int MethodIndex) : base(ModelIndex, MethodIndex) { }

        /// <summary>
        /// Computes Acorr × (10 + GND) × 2 / 400000 in float, with GND 12.15 for REF and 14.15
        /// otherwise; Acorr 400000 for a non-REF UID gives 24.15 × 2 = 48.3.
        /// </summary>
        public static float GetK(float Acorr, UID uid)
        {
            float GND = 14.15f;
            if (uid == UID.REF)
                GND = 12.15f;
            return Acorr * (10.0f + GND) * 2 / 400000.0f;
        }

        public override double ValueToImpedance(UID uid, double XValue)
        {
            if ((this.MethodIndex >= 0) && (this.MethodIndex < ImpedanceModelPrecious.Formula.Length))
            {
                ImpedanceFormulaParametric[] TargetSwitch = ImpedanceModelPrecious.Formula[this.MethodIndex];
                // UID.None skips the search and uses the row's first entry directly.
                if (uid != UID.None)
                    for (int k = 0; k < TargetSwitch.Length; k++)
                        if (TargetSwitch[k].uid == uid)
                            return TargetSwitch[k].GetY(XValue);
                return (TargetSwitch[0]).GetY(XValue);
            }
            return 0;
        }
        /// <summary>
        /// Inverse of ValueToImpedance, through the matched entry's GetX.
        /// </summary>
        public override double ImpedanceToValue(UID uid, double YValue)
        {
            if ((this.MethodIndex >= 0) && (this.MethodIndex < ImpedanceModelPrecious.Formula.Length))
            {
                ImpedanceFormulaParametric[] TargetSwitch = ImpedanceModelPrecious.Formula[this.MethodIndex];
                if (uid != UID.None)
                    for (int k = 0; k < TargetSwitch.Length; k++)
                        if (TargetSwitch[k].uid == uid)
                            return TargetSwitch[k].GetX(YValue);
                return (TargetSwitch[0]).GetX(YValue);
            }
            return 0;
        }

        /// <summary>
        /// Ten rows, indexed by MethodIndex 0 to 9; each row starts with a UID.None default
        /// followed by a REF entry. The field is static and shared, so changing an entry affects
        /// every model instance and ImpedanceModelHD.
        /// </summary>
        internal static ImpedanceFormulaParametric[][] Formula  = new ImpedanceFormulaParametric[][] 
        {
            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 10.15f, 400000),
            new ImpedanceFormulaParametric(UID.REF, 10.15f, 400000)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 10, 16750),
            new ImpedanceFormulaParametric(UID.REF, 10, 16750)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 11, 70525),
            new ImpedanceFormulaParametric(UID.REF, 10, 70525)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 14.15f, 320000),
            new ImpedanceFormulaParametric(UID.REF, 12.15f, 296000)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 14.15f, 338400),
            new ImpedanceFormulaParametric(UID.REF, 12.15f, 338400)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 14.15f, 338400),
            new ImpedanceFormulaParametric(UID.REF, 12.15f, 338400)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 21, 40000),
            new ImpedanceFormulaParametric(UID.REF, 15, 40000)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 14.15f, 300000),
            new ImpedanceFormulaParametric(UID.REF, 12.15f, 259999.984375)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 14.15f, 338400),
            new ImpedanceFormulaParametric(UID.REF, 12.15f, 338400)
            },

            new ImpedanceFormulaParametric[]
            {
            new ImpedanceFormulaParametric(UID.None, 14.15f, 430000),
            new ImpedanceFormulaParametric(UID.REF, 6.075f, 156000)
            },
        };
    }
}
