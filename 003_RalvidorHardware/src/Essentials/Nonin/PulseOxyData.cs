using System;

namespace Ralvidor.Essentials.Nonin
{
	/// <summary>
	/// A value that arrives as a high byte and then a low byte in successive frames of a block.
	/// </summary>
	public class SplitValue
	{
		private int high;
		private int low;

		public void SetHigh(byte Value)
		{
			high = Value;
		}

		public void SetLow(byte Value)
		{
			low = Value;
		}

		/// <summary>
		/// The two bytes joined, high byte first.
		/// </summary>
		public int Value
		{
			get { return (high << 8) | low; }
		}
	}

	/// <summary>
	/// A set of values collected over one frame block and published together: SetValue fills the
	/// pending set, Actualize makes it the active one that readers see.
	/// </summary>
	public class BunchValueShort
	{
		private short[] pending;
		private short[] active;

		public BunchValueShort(int Length)
		{
			pending = new short[Math.Max(1, Length)];
			active = new short[pending.Length];
		}

		public void SetValue(int Index, short Value)
		{
			if (Index >= 0 && Index < pending.Length)
			{
				pending[Index] = Value;
			}
		}

		public void Actualize()
		{
			Array.Copy(pending, active, pending.Length);
		}

		/// <summary>
		/// The published value at Index; indices past the end wrap around.
		/// </summary>
		public short GetActiveIntervalValue(int Index)
		{
			if (Index < 0)
			{
				return 0;
			}
			return active[Index % active.Length];
		}
	}

	/// <summary>
	/// Heart rate and saturation as a pulse oximeter sends them in its 25-frame blocks: standard,
	/// display (D), extended (E) and extended display (ED) averages, plus the timer.
	/// </summary>
	public class PulseOxyData
	{
		public SplitValue HR = new SplitValue();
		public SplitValue HR_D = new SplitValue();
		public SplitValue E_HR = new SplitValue();
		public SplitValue E_HR_D = new SplitValue();
		public SplitValue TMR = new SplitValue();

		public int BunchValueIndex = 0;
		public int BunchDValueIndex = 1;
		public int BunchEValueIndex = 2;
		public int BunchEDValueIndex = 3;

		private BunchValueShort chr = new BunchValueShort(4);
		private BunchValueShort sat = new BunchValueShort(4);

		/// <summary>
		/// Starts new heart-rate and saturation sets of the given lengths; every value reads 0
		/// until the first Actualize.
		/// </summary>
		public void ResetShort(int CHRLength, int SatLength, int FramePeriod)
		{
			chr = new BunchValueShort(CHRLength);
			sat = new BunchValueShort(SatLength);
		}

		public BunchValueShort GetCHRBunchValueShort()
		{
			return chr;
		}

		public BunchValueShort GetSatBunchValueShort()
		{
			return sat;
		}
	}
}
