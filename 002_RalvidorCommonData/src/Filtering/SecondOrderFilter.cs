/*
 * Extends the first-order coefficient holder to second and fourth order by adding the coefficient
 * fields m_C1..m_C4 and m_D2..m_D4 and matching previous-value fields. At each level, Reset zeros
 * every coefficient that level holds and then calls ResetHistory, which zeros all the previous
 * values.
 */
namespace Ralvidor.CommonData.Filtering
{
    public class SecondOrderFilter : FirstOrderFilter
    {
        public SecondOrderFilter(double SamplingFrequency)
            : base(SamplingFrequency)
        {
        }

        public float m_C1;
        public float m_C2;
        public float m_D2;
        public float m_PrevX2;
        public float m_PrevY2;

        public override void Reset()
        {
            m_C0 = 0;
            m_C1 = 0;
            m_D1 = 0;
            m_C2 = 0;
            m_D2 = 0;
            ResetHistory();
        }

        public override void ResetHistory()
        {
            m_PrevX1 = 0;
            m_PrevY1 = 0;
            m_PrevX2 = 0;
            m_PrevY2 = 0;
        }

        /// <summary>
        /// Stores all five values; it is protected, so only subclasses call it.
        /// </summary>
        protected void SetCoefficients(float fC0, float fC1, float fC2, float fD1, float fD2)
        {
            m_C0 = fC0;
            m_C1 = fC1;
            m_C2 = fC2;
            m_D1 = fD1;
            m_D2 = fD2;
        }
    }

    class FourthOrderFilter : SecondOrderFilter
    {
        public float m_C3;
        public float m_D3;
        public float m_C4;
        public float m_D4;
        public float m_PrevX3;
        public float m_PrevY3;
        public float m_PrevX4;
        public float m_PrevY4;

        public FourthOrderFilter(double SamplingFrequency)
            : base(SamplingFrequency)
        {
        }

        /// <summary>
        /// Zeros all nine coefficients itself rather than calling base.Reset, then clears the eight
        /// previous values through ResetHistory.
        /// </summary>
        public override void Reset()
        {
            m_C0 = 0;
            m_C1 = 0;
            m_D1 = 0;
            m_C2 = 0;
            m_D2 = 0;
            m_C3 = 0;
            m_D3 = 0;
            m_C4 = 0;
            m_D4 = 0;
            ResetHistory();
        }

        public override void ResetHistory()
        {
            m_PrevX1 = 0;
            m_PrevY1 = 0;
            m_PrevX2 = 0;
            m_PrevY2 = 0;
            m_PrevX3 = 0;
            m_PrevY3 = 0;
            m_PrevX4 = 0;
            m_PrevY4 = 0;
        }

        /// <summary>
        /// Public, so NotchHighOrderFilter can load each cascade section from outside this class;
        /// the arguments are all the C values first, then all the D values.
        /// </summary>
        public void SetCoefficients(float fC0, float fC1, float fC2, float fC3, float fC4, float fD1, float fD2, float fD3, float fD4)
        {
            m_C0 = fC0;
            m_C1 = fC1;
            m_D1 = fD1;
            m_C2 = fC2;
            m_D2 = fD2;
            m_C3 = fC3;
            m_D3 = fD3;
            m_C4 = fC4;
            m_D4 = fD4;
        }

    }
}
