/*
 * Holds one reciprocal curve for a UID: GetY gives CorrectedPotential / x − RShift and GetX
 * inverts it, and a zero divisor returns 0.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    public struct ImpedanceFormulaParametric
    {
        public const double BasePotential = 400000.0f;

        public UID uid;
        public double CorrectedPotential;
        public double RShift;

        public ImpedanceFormulaParametric(UID uid, double RShift, double CorrectedPotential = 400000.0f)
        {
            this.uid = uid;
            this.RShift = RShift;
            this.CorrectedPotential = CorrectedPotential;
        }

        /// <summary>
        /// Example: CorrectedPotential 400000, RShift 10.15 and x 20000 give 20 − 10.15 = 9.85, and
        /// GetX(9.85) returns 20000.
        /// </summary>
        public double GetY(double x)
        {
            if (x == 0)
                return 0;
            return (CorrectedPotential / x) - RShift;
        }

        public double GetX(double y)
        {
            double divisor = RShift + y;
            if (divisor == 0)
                return 0;
            return CorrectedPotential / divisor;
        }
    }
}
