/*
 * Smooths the squared signal and returns the square root, which gives a running level of the
 * input. Create builds either an arbitrary-order filter or a second-order low-pass from
 * FilterValue, run at four times SamplingFrequency. Apply sends each sample down the matching
 * path. Apply_E runs the second-order recursion inline on that filter's coefficient and history
 * fields.
 */
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
	public class BFBFilter
	{
		const int EnvelopeOrder = 3;

		bool UseEnvelopeFilter;
		IFilter _Filter;

		static LowPassSecondOrderFilter_double RecalculateValueFilterStandard(double FilterValue, double SamplingFrequency)
		{
			LowPassSecondOrderFilter_double LF = new LowPassSecondOrderFilter_double(SamplingFrequency * 4, LowPassCoefficientMode.Normal);
			LF.Compute(FilterValue);
			return LF;
		}

		static ArbitaryOrderFilter RecalculateValueFilterEnvelope(double FilterValue, double SamplingFrequency)
		{
			ArbitaryOrderFilter LF = new ArbitaryOrderFilter(SamplingFrequency * 4, EnvelopeOrder);
			LF.Compute(FilterValue);
			return LF;
		}

		public void Create(double FilterValue, double SamplingFrequency)
		{
			if (UseEnvelopeFilter)
			{
				_Filter = RecalculateValueFilterEnvelope(FilterValue, SamplingFrequency);
			}
			else
			{
				_Filter = RecalculateValueFilterStandard(FilterValue, SamplingFrequency); 
			}
		}

		public BFBFilter(double FilterValue, double SamplingFrequency)
		{
			Create(FilterValue, SamplingFrequency);
		}

		public double Apply(double V)
		{
			if (UseEnvelopeFilter)
			{
				var AOF = _Filter as ArbitaryOrderFilter;
				// Doubling the square means a sine of amplitude A averages A², since 2·A²·sin²
				// averages A²; the square root of the smoothed value then tracks A.
				double Val = V * V * 2.0;
				double Result = V;
				double VV = AOF.Apply((float)Val);
				if (VV >= 0)
				{
					Result = System.Math.Sqrt(VV);
				}
				else
				{
					Result = 0;
				}
				return Result;
			}
			else
			{
				return Apply_E(V);
			}

		}

		public double Apply_E(double V)
		{
			if (_Filter == null)
				return 0;

			var SecondOrderFilter = _Filter as LowPassSecondOrderFilter_double;

			// When the filter reports IsFrustrated, its input history is zeroed and its output
			// history is seeded with 0.75·V before it is set to Running.
			if (SecondOrderFilter.IsFrustrated())
			{
				SecondOrderFilter.m_PrevX2 = 0;
				SecondOrderFilter.m_PrevX1 = 0;

				SecondOrderFilter.m_PrevY2 = V * 0.75;
				SecondOrderFilter.m_PrevY1 = V * 0.75;

				SecondOrderFilter.SetState(FilterState.Running);
			}

			double Val = V * V * 2.0;

			// Direct-form recursion y = C0·x + C1·x₁ + C2·x₂ + D1·y₁ + D2·y₂, where the x terms
			// are the doubled squared inputs.
			double Y = (Val * SecondOrderFilter.m_C0 + SecondOrderFilter.m_PrevX1 * SecondOrderFilter.m_C1 + SecondOrderFilter.m_PrevX2 * SecondOrderFilter.m_C2 +
				SecondOrderFilter.m_PrevY1 * SecondOrderFilter.m_D1 + SecondOrderFilter.m_PrevY2 * SecondOrderFilter.m_D2);

			SecondOrderFilter.m_PrevX2 = SecondOrderFilter.m_PrevX1;
			SecondOrderFilter.m_PrevX1 = Val;

			SecondOrderFilter.m_PrevY2 = SecondOrderFilter.m_PrevY1;
			SecondOrderFilter.m_PrevY1 = Y;

			if (Y > 0)
			{
				return System.Math.Sqrt(Y);
			}
			return 0;
		}
	}
}
