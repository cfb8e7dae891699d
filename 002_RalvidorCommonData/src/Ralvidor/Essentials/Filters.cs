using System;

namespace Ralvidor.Essentials
{
	/// <summary>
	/// Either of the low-pass filters below, as BFBFilter holds them.
	/// </summary>
	public interface IFilter
	{
	}

	/// <summary>
	/// Frustrated is 0: a new or recomputed filter has no valid history until its owner seeds it
	/// and sets Running.
	/// </summary>
	public enum FilterState
	{
		Frustrated = 0,
		Running = 1,
	}

	/// <summary>
	/// Response of the second-order low-pass; Normal is Butterworth (maximally flat).
	/// </summary>
	public enum LowPassCoefficientMode
	{
		Normal = 0,
	}

	/// <summary>
	/// Second-order IIR low-pass in double precision, bilinear transform with prewarping. The
	/// recurrence is y = C0*x + C1*x1 + C2*x2 + D1*y1 + D2*y2: the feedback coefficients are
	/// stored already negated. Example: cut-off 1 Hz at 1000 Hz gives C0 ≈ 9.8e-6.
	/// </summary>
	public class LowPassSecondOrderFilter_double : IFilter
	{
		public double m_C0, m_C1, m_C2, m_D1, m_D2;
		public double m_PrevX1, m_PrevX2, m_PrevY1, m_PrevY2;

		readonly double SamplingFrequency;
		FilterState State = FilterState.Frustrated;

		public LowPassSecondOrderFilter_double(double SamplingFrequency, LowPassCoefficientMode Mode)
		{
			this.SamplingFrequency = SamplingFrequency;
		}

		/// <summary>
		/// Outside the open interval (0, Nyquist) every coefficient is zero, so the output is 0.
		/// The history is cleared and the filter becomes Frustrated.
		/// </summary>
		public void Compute(double Freq)
		{
			m_C0 = m_C1 = m_C2 = m_D1 = m_D2 = 0;
			if (Freq > 0 && Freq < SamplingFrequency / 2)
			{
				double K = Math.Tan(Math.PI * Freq / SamplingFrequency);
				double Q = 1.0 / Math.Sqrt(2.0);	// LowPassCoefficientMode.Normal
				double norm = 1.0 / (1.0 + K / Q + K * K);
				m_C0 = K * K * norm;
				m_C1 = 2.0 * m_C0;
				m_C2 = m_C0;
				m_D1 = -2.0 * (K * K - 1.0) * norm;
				m_D2 = -(1.0 - K / Q + K * K) * norm;
			}
			m_PrevX1 = m_PrevX2 = m_PrevY1 = m_PrevY2 = 0;
			State = FilterState.Frustrated;
		}

		public bool IsFrustrated()
		{
			return State == FilterState.Frustrated;
		}

		public void SetState(FilterState State)
		{
			this.State = State;
		}

		/// <summary>
		/// Filters one sample. The first sample after Compute fills the history, so the output
		/// starts at the input level instead of rising from zero.
		/// </summary>
		public double Apply(double X)
		{
			if (State == FilterState.Frustrated)
			{
				m_PrevX1 = m_PrevX2 = m_PrevY1 = m_PrevY2 = X;
				State = FilterState.Running;
			}
			double Y = X * m_C0 + m_PrevX1 * m_C1 + m_PrevX2 * m_C2 + m_PrevY1 * m_D1 + m_PrevY2 * m_D2;
			m_PrevX2 = m_PrevX1;
			m_PrevX1 = X;
			m_PrevY2 = m_PrevY1;
			m_PrevY1 = Y;
			return Y;
		}

		/// <summary>
		/// Filters one single-precision sample.
		/// </summary>
		public float Apply(float X)
		{
			return (float)Apply((double)X);
		}
	}

	/// <summary>
	/// Butterworth low-pass of any order, built from Order/2 second-order sections and, for an odd
	/// order, one first-order section, all by the bilinear transform with prewarping.
	/// </summary>
	public class ArbitaryOrderFilter : IFilter
	{
		readonly double SamplingFrequency;
		readonly int Order;
		// Per section: b0, b1, b2, a1, a2 (y = b0*x + b1*x1 + b2*x2 - a1*y1 - a2*y2) and history.
		double[,] Coef;
		double[,] History;
		bool Started;

		public ArbitaryOrderFilter(double SamplingFrequency, int Order)
		{
			this.SamplingFrequency = SamplingFrequency;
			this.Order = Math.Max(1, Order);
		}

		/// <summary>
		/// A cut-off outside (0, Nyquist) leaves no sections, and Apply then passes samples through.
		/// </summary>
		public void Compute(double Freq)
		{
			Started = false;
			Coef = null;
			if (!(Freq > 0 && Freq < SamplingFrequency / 2))
				return;
			int sections = (Order + 1) / 2;
			Coef = new double[sections, 5];
			History = new double[sections, 4];
			double K = Math.Tan(Math.PI * Freq / SamplingFrequency);
			for (int s = 0; s < Order / 2; s++)
			{
				// Pole pair s of the normalised Butterworth polynomial.
				double Q = 1.0 / (2.0 * Math.Cos(Math.PI * (2 * s + 1) / (2.0 * Order)));
				double norm = 1.0 / (1.0 + K / Q + K * K);
				Coef[s, 0] = K * K * norm;
				Coef[s, 1] = 2.0 * Coef[s, 0];
				Coef[s, 2] = Coef[s, 0];
				Coef[s, 3] = 2.0 * (K * K - 1.0) * norm;
				Coef[s, 4] = (1.0 - K / Q + K * K) * norm;
			}
			if (Order % 2 == 1)
			{
				int s = sections - 1;
				double norm = 1.0 / (1.0 + K);
				Coef[s, 0] = K * norm;
				Coef[s, 1] = K * norm;
				Coef[s, 3] = (K - 1.0) * norm;
			}
		}

		/// <summary>
		/// Filters one sample through every section in turn. The first sample seeds all histories
		/// with its own value, so a constant input gives a constant output from the start.
		/// </summary>
		public double Apply(float Value)
		{
			double x = Value;
			if (Coef == null)
				return x;
			int sections = Coef.GetLength(0);
			for (int s = 0; s < sections; s++)
			{
				if (!Started)
				{
					History[s, 0] = History[s, 1] = History[s, 2] = History[s, 3] = x;
				}
				double y = Coef[s, 0] * x + Coef[s, 1] * History[s, 0] + Coef[s, 2] * History[s, 1]
					- Coef[s, 3] * History[s, 2] - Coef[s, 4] * History[s, 3];
				History[s, 1] = History[s, 0];
				History[s, 0] = x;
				History[s, 3] = History[s, 2];
				History[s, 2] = y;
				x = y;
			}
			Started = true;
			return x;
		}
	}
}
