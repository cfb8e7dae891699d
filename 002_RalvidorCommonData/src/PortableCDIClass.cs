/*
 * Applies per-channel digital filters in place to sample buffers: first- and second-order
 * low-pass, first-order high-pass, notch filters of first or higher order, and FIR convolution. A
 * union type is included that lets one array reference be viewed as int, short, float or byte. A
 * FilterManager is sized by channels per tick (rows) and ticks per ring (columns), and
 * AllocateFilterGroups gives each channel its own FilterGroup; the static Compute methods build
 * filter objects from a sampling rate and a cutoff. The ProcessDataChannel overloads read and
 * update each filter's delay state, so calls on consecutive tick ranges continue one history; a
 * Flustrated filter is seeded from the data and switched to Adapted. Static tables map nominal
 * cutoff settings to substitute values per FSI row, and helpers convert between time constants in
 * seconds and frequencies in hertz.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ralvidor.CommonData.Filtering;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// All four array references sit at offset 0 and share one slot, so assigning any of them makes
	/// the other three refer to that same array object, letting one buffer be read as bytes,
	/// shorts, ints or floats.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	public struct UnionArray
	{
		[FieldOffset(0)]
		public int[] data_int;
		[FieldOffset(0)]
		public short[] data_short;
		[FieldOffset(0)]
		public float[] data_float;
		[FieldOffset(0)]
		public byte[] data_byte;

		/// <summary>
		/// SetLength
		/// </summary>
		/// <param name="ByteLength">ByteLength</param>
		public void SetLength(int ByteLength)
		{
			// Allocation goes through the byte view, so ByteLength counts bytes; the other three
			// fields then refer to this same object.
			data_byte = new byte[ByteLength];
		}
	}

}

namespace Ralvidor.CommonData.Filtering
{
	/// <summary>
	/// Класс FilterManager
	/// </summary>
	public class FilterManager
	{
		/// <summary>
		/// Рекомендованные значения ФНЧ
		/// </summary>
		static double[,] CertifiedLowPass =
			{
				{ 0,                15,   30,   50,   70,   150, -1 },
				{ 0,                17,   57,   0,    0,    -1,  -1 },
				{ 0,                17,   57,   0,    -1,   -1,  -1 },
				{ 0,                15.7, 38,   59,   0,    -1,  -1 },
				{ 0,                17,   57,   0,    -1,   -1,  -1 },
				{ 0,                15.7, 35,   57,   0,    -1,  -1 },
				{ 0,                17,   57,   0,    -1,   -1,  -1 },
				{ 0,                15.3, 33.3, 56,   0,    -1,  -1 },
				{ 0,                15.3, 33.3, 56,   0,    -1,  -1 },
				{ 0,                15,   30.5, 52,   74.5, 0,   -1 },
				{ 0,                15,   30.5, 52,   74.5, 0,   -1 },
				{ 0,                15,   30,   50,   70,   0,   -1 }
			};
		/// <summary>
		/// Рекомендованные значения ФВЧ
		/// </summary>
		static double[,] CertifiedHighPass =
			{
				{ 0,                0.03, 0.1, 0.3,  0.5, 1, 2,      1000, -1 },
				{ 0,                0.03, 0.1, 0,      -1,  -1, -1,   -1, -1},
				{ 0,                0.03, 0.1, 0.47,   0,  -1, -1,   -1, -1},
				{ 0,                0.03, 0.1, 0.4,    0,  -1, -1,   -1, -1},
				{ 0,                0.03, 0.1, 0.47,   0,  -1, -1,   -1, -1},
				{ 0,                0.03, 0.1, 0.4,    0,  -1, -1,   -1, -1},
				{ 0,                0.03, 0.1, 0.7,   0,  -1, -1,  -1, -1},
				{ 0,                0.03, 0.1, 0.32, 0.6,  0,  -1, -1, -1},
				{ 0,                0.03, 0.1, 0.32, 0.6,  0,  -1, -1, -1},
				{ 0,                0.03, 0.1, 0.3,  0.5, 1, 2,      0, -1},
				{ 0,                0.03, 0.1, 0.3,  0.5, 0,  -1,  -1, -1},
				{ 0,                0.03, 0.1, 0.3,  0.5, 1,    2, 0, -1},
			};

		/// <summary>
		/// Рекомендованные значения режекторного фильтра
		/// </summary>
		static SoftFilter[] CertifiedNotch =
			{
				new SoftFilter(0,   0,  FilterFlags.Order_Default),
				new SoftFilter(50,  5,  FilterFlags.Order_4),
				new SoftFilter(50,  10, FilterFlags.Order_4),
				new SoftFilter(50,  0,  FilterFlags.Order_1),
				new SoftFilter(60,  5,  FilterFlags.Order_4),
				new SoftFilter(60,  10, FilterFlags.Order_4),
				new SoftFilter(60,  0,  FilterFlags.Order_1),
				new SoftFilter(50,  5,  FilterFlags.Order_4 | FilterFlags.Double),
				new SoftFilter(50,  10, FilterFlags.Order_4 | FilterFlags.Double),
				new SoftFilter(60,  5,  FilterFlags.Order_4 | FilterFlags.Double),
				new SoftFilter(60,  10, FilterFlags.Order_4 | FilterFlags.Double)
			};

		/// <summary>
		/// Row 0 of each table holds the nominal settings, and each later row holds the value to
		/// use for that setting under one FSI, with -1 marking an unused slot. Index picks the
		/// column and FSI the row, e.g. GetCertifiedLowPass(2, 3) returns 38.
		/// </summary>
		public static double GetCertifiedLowPass(int Index, int FSI = 0)
		{
			return CertifiedLowPass[FSI, Index];
		}
		/// <summary>
		/// Entries in this table are time constants in seconds, which is why SubstituteHighPass
		/// goes through HzToSec; GetCertifiedHighPass(3, 2) returns 0.47.
		/// </summary>
		public static double GetCertifiedHighPass(int Index, int FSI = 0)
		{
			return CertifiedHighPass[FSI, Index];
		}
		/// <summary>
		/// Index picks one of the eleven preset notch settings, entry 0 being the all-zero one with
		/// Order_Default.
		/// </summary>
		public static SoftFilter GetCertifiedNotch(int Index)
		{
			return CertifiedNotch[Index];
		}
		/// <summary>
		/// LowPassCount and HighPassCount equal the column counts of the two tables and bound the
		/// Substitute searches.
		/// </summary>
		public const int LowPassCount  = 7;
		public const int HighPassCount = 9;
		private const FilterFlags DefaultOrder = FilterFlags.Order_4;
		public const int NotchCount    = 9;
		/// <summary>
		/// Finds Value in row 0 and returns row FSI of that column; a 0 or -1 entry gives 0, and a
		/// value missing from row 0 is returned unchanged. Examples: 30 with FSI 3 gives 38, 50
		/// with FSI 1 gives 0, 40 gives 40. Matching uses exact double equality.
		/// </summary>
		public static double SubstituteLowPass(double Value, int FSI)
		{
			// Row 0 maps 150 to itself, so without this check FSI 0 would return 150 instead of 0.
			if (FSI == 0 && Value == 150) return 0;
			for (int I = 0; I < LowPassCount; I++)
			{
				double X = CertifiedLowPass[0, I];

				if (X == Value)
				{
					double Y = CertifiedLowPass[FSI, I];
					
					if (Y > 0) return Y;
					return 0;
				}
			}
			return Value;
		}
		/// <summary>
		/// Takes a cutoff in hertz, turns it into a time constant to search row 0, then turns the
		/// substitute back into hertz. E.g. 0.53 Hz becomes 0.3 s (column 3); FSI 2 holds 0.47 s
		/// there, which SecToHz turns into 0.338 Hz. A 0 or -1 entry returns 0, and an unmatched
		/// value comes back unchanged, still in hertz.
		/// </summary>
		public static double SubstituteHighPass(double Value, int FSI)
		{
			double Val = HzToSec(Value);

			for (int I = 0; I < HighPassCount; I++)
			{
				double X = CertifiedHighPass[0, I];

				if (X == Val)
				{
					double Y = CertifiedHighPass[FSI, I];

					if (Y > 0) 
						return SecToHz(Y);
					return 0;
				}
			}
			return Value;
		}

		/// <summary>
		/// Converts a time constant τ in seconds to f = 1/(2πτ) in hertz. Common values come from
		/// fixed pairs rounded to two or three figures, and anything else is computed and truncated
		/// to three decimals. An input of 0 returns 0 instead of dividing by zero.
		/// </summary>
		public static double SecToHz(double Value)
		{
			if (Value == 0) return 0; 
			if (Value >= 1)
			{
				if (Value == 1  ) return 0.16;
				if (Value == 2	) return 0.08;
				if (Value == 3  ) return 0.053;
				if (Value == 5  ) return 0.032;
				if (Value == 10 ) return 0.016;
			}
			else
			{
				if (Value == 0.3) return 0.53;
				if (Value == 0.1) return 1.6;
				if (Value == 0.16) return 1;
				if (Value == 0.5) return 0.32;
				if (Value == 0.03) return 5.3;
				if (Value == 0.033) return 5.3;
			}
			// Dividing 1000 by 2πτ and truncating to int before dividing by 1000 keeps three
			// decimals, cut rather than rounded: τ = 0.2 gives 795.77, then 795, then 0.795.
			double Result = 1000 / (2*Math.PI*Value);
				   Result = (int)Result / 1000.0;

			return Result;
		}

		/// <summary>
		/// Applies the same 1/(2πf) formula in the other direction, with most of SecToHz's fixed
		/// pairs reversed, so 0.53 Hz maps back to exactly 0.3 s. Other inputs are truncated to
		/// three decimals, so 2 Hz gives 79.577, then 79, then 0.079 s.
		/// </summary>
		public static double HzToSec(double Value)
		{
			if (Value == 0) return 0; 
			if (Value == 5.3) return 0.03;
			if (Value == 1.6) return 0.1;
			if (Value == 0.53) return 0.3;
			if (Value == 0.32) return 0.5;
			if (Value == 0.16) return 1.0;
			if (Value == 0.08) return 2;
			if (Value == 0.053) return 3;
			if (Value == 0.032) return 5;
			if (Value == 0.016) return 10;

			double Result = 1000 / (2*Math.PI*Value);
					Result = (int)Result / 1000.0;

			return Result;
		}

		/// <summary>
		/// Ticks held in the ring. Samples are interleaved with WindowRows channels per tick, so
		/// channel d at tick t sits at t*WindowRows + d.
		/// </summary>
		long  WindowCols;
		int   WindowRows;
		/// <summary>
		/// Number of FilterGroups created by AllocateFilterGroups; Destroy resets it to 0.
		/// </summary>
		int   Channel_Count;
		/// <summary>
		/// Coefficients read by ProcessDataChannelFIR, which needs this set to an object with a
		/// non-empty Coef.
		/// </summary>
		public FirSpecification FirSpec = null;
		/// <summary>
		/// Holds the filter state for each channel and is indexed by ChannelIndex in the
		/// ProcessDataChannel overloads.
		/// </summary>
		public FilterGroup[] filterGroup = null;

		/// <summary>
		/// Leaves filterGroup null, so AllocateFilterGroups must run before any ProcessDataChannel
		/// overload.
		/// </summary>
		public FilterManager(int WindowRows, long WindowCols)
		{
			this.WindowRows = WindowRows;
			this.WindowCols = WindowCols;
		}
		/// <summary>
		/// A ring of ColCount ticks by RowCount interleaved channels, with FilterCount filter groups.
		/// </summary>
		public FilterManager(int FilterCount, int RowCount, long ColCount) : this(RowCount, ColCount)
		{
			AllocateFilterGroups(FilterCount);
		}
		public int RowCount { get { return WindowRows; } }
		public long ColCount { get { return WindowCols; } }
		/// <summary>
		/// Clears the groups and the FIR spec, so processing calls throw on the null references
		/// until both are set again.
		/// </summary>
		public virtual void Destroy()
		{
			filterGroup = null;
			Channel_Count = 0;
			FirSpec = null;
		}
		/// <summary>
		/// Replaces any existing groups with Count new FilterGroup objects, so all earlier filter
		/// state is discarded.
		/// </summary>
		public void AllocateFilterGroups(int Count)
		{
			Channel_Count = Count;
			filterGroup   = new FilterGroup[Count];
			for (int I=0; I < Channel_Count; I++)
			{
				filterGroup[I] = new FilterGroup();
			}
		}
		/// <summary>
		/// Builds the high-pass stage as a LowCutFilter. Returns null when Freq is not positive or
		/// exceeds half the sampling rate, e.g. Freq 300 at 500 Hz sampling.
		/// </summary>
		public static Filter ComputeHigh(double SamplingFrequency, double Freq)
		{
			if (Freq <= 0)              return null;
			if (Freq > SamplingFrequency/2)  return null;

			LowCutFilter Filter;
		
				Filter = new LowCutFilter(SamplingFrequency);
				Filter.Compute(Freq);

				return Filter;
		}
		/// <summary>
		/// Order 2 selects the second-order low-pass, and any other Order selects the first-order
		/// one. The null rules are the same as in ComputeHigh.
		/// </summary>
		public static Filter ComputeLow(double SamplingFrequency, double Freq, int Order)
		{
			if (Freq <= 0)              return null;
			if (Freq > SamplingFrequency/2)  return null;

			Filter Filter;
			switch (Order)
			{
				case 2:
					Filter = new HighCutSecondOrderFilter(SamplingFrequency);
					break;
				default:
					Filter = new HighCutFilter(SamplingFrequency);
					break;
			}
			Filter.Compute(Freq);

			return Filter;
		}

		/// <summary>
		/// Level 1 notches at Notch.Freq. Any other Level targets twice that frequency, and only
		/// when the Double flag is set; otherwise it returns null. E.g. 50 Hz with Double gives a
		/// 100 Hz notch at 250 Hz sampling, but null at 150 Hz sampling, since 100 exceeds 75.
		/// </summary>
		public static Filter ComputeNotch(double SamplingFrequency, SoftFilter Notch, int Level = 1)
		{
			double Freq;
			if (Level == 1)
			{
				Freq = Notch.Freq;
				if (Freq <= 0)              return null;
				if (Freq > SamplingFrequency/2)  return null;
			}
			else
			{
				if ((Notch.Flags & FilterFlags.Double) == 0) return null;
				Freq = Notch.Freq*2;
				if (Freq <= 0)              return null;
				if (Freq > SamplingFrequency/2)  return null;
			}

			if (Freq <= 0)              return null;
			if (Freq > SamplingFrequency/2)  return null;

			NotchFilter Filter;
			// The low byte of Flags gives the order. Above 1 it builds a cascade of Order/2
			// sections (a low byte of 4 gives 2); otherwise it builds a first-order notch.
			int Order = (int)Notch.Flags & 255;
			if (Order > 1)
				Filter = new NotchHighOrderFilter(SamplingFrequency, Notch.Delta, Order/2);
			else
				Filter = new NotchFirstOrderFilter(SamplingFrequency, Notch.Delta);

			Filter.Compute(Freq);

			return Filter;
		}
		/// <summary>
		/// Filters one channel of int samples in place for ticks StartTic to StopTic-1 at
		/// I*WindowRows + DataIndex, with no ring wrap. The high-pass stage runs before the
		/// low-pass stage, and notches and Inverted are ignored.
		/// </summary>
		public void ProcessDataChannel(int[] Data, int ChannelIndex, int DataIndex, long StartTic, long StopTic)
		{
			float  y;
			float  x;
			long   Index;

			for (long I = StartTic; I < StopTic; I++)
			{
				Index = I * WindowRows + DataIndex;
				x     = Data[Index];


				if (filterGroup[ChannelIndex].HighFilter != null)
				{
					LowCutFilter F = (LowCutFilter)filterGroup[ChannelIndex].HighFilter;

					// On first use the previous input is set to the current sample, so the first
					// output is 0 and a DC offset causes no step.
					if (F.State == FilterState.Flustrated)
					{
						F.m_PrevX1 = x;
						F.m_PrevY1 = 0;
						F.State     = FilterState.Adapted;
					}

					// First-order high-pass difference equation y = D1·y[n-1] + C0·(x − x[n-1]).
					y =  F.m_PrevY1*F.m_D1 ;
					y = (x - F.m_PrevX1) *F.m_C0 + y;

					F.m_PrevX1 = x;
					F.m_PrevY1 = y;

					x = y;
				}

				if (filterGroup[ChannelIndex].LowFilter != null)
				{
					HighCutFilter F     = (HighCutFilter)filterGroup[ChannelIndex].LowFilter;

					// Seeding both delays with half the first sample makes the first output
					// C0·1.5x + D1·0.5x rather than a start from zero.
					if (F.State == FilterState.Flustrated)
					{
						F.m_PrevX1 = x/2;
						F.m_PrevY1 = x/2;
						F.State     = FilterState.Adapted;
					}
					y = (x + F.m_PrevX1) * F.m_C0 + F.m_PrevY1 * F.m_D1;

					F.m_PrevX1 = x;
					F.m_PrevY1 = y;

					x = y;
				}
				if (x > +1e+11f) x = +1e+11f;
				if (x < -1e+11f) x = -1e+11f;
				Data[Index] = (int)x;
			}
		}
		/// <summary>
		/// Filters one channel in place over a ring of WindowCols ticks, stepping WindowRows slots
		/// per tick and subtracting Count when the index runs past the end. Per sample the stages
		/// run as low-pass, then notches, then high-pass, then a clamp and optional sign flip. A
		/// stage whose Enabled flag is false is never given a local filter reference, so its state
		/// is left untouched.
		/// </summary>
		public void ProcessDataChannel(float[] Data, int ChannelIndex, int DataIndex, long StartTic, long StopTic, bool LowEnabled, bool HighEnabled, bool NotchEnabled)
		{
			int			Count = (int)(WindowCols*WindowRows);
			// Example: WindowCols 1000, WindowRows 8, StartTic 2503 and DataIndex 3 give 503*8 + 3
			// = 4027.
			long		Index = (StartTic % WindowCols) *WindowRows + DataIndex;
			float		x = Data[Index], y;
			HighCutFilter			H		  = null;
			HighCutSecondOrderFilter HSO	  = null;
			LowCutFilter			L		  = null;
			NotchFirstOrderFilter[]	NFO	      = new NotchFirstOrderFilter[2];
			NotchHighOrderFilter[]	NHO       = new NotchHighOrderFilter[2];

			if (LowEnabled)
			{
				if (filterGroup[ChannelIndex].LowFilter != null)
				{
					// Mode decides which concrete type the cast expects: 1 is first-order and 2 is
					// second-order. On first use, input and output delays start at the first
					// sample instead of zero.
					if (filterGroup[ChannelIndex].LowFilter.Mode == 1)
					{	H = (HighCutFilter)filterGroup[ChannelIndex].LowFilter;
						if (H.State == FilterState.Flustrated)
						{	H.m_PrevX1	= x;
							H.m_PrevY1	= x;
							H.State		= FilterState.Adapted;
						}
					}
					else if (filterGroup[ChannelIndex].LowFilter.Mode == 2)
					{	HSO = (HighCutSecondOrderFilter)filterGroup[ChannelIndex].LowFilter;
						if (HSO.State == FilterState.Flustrated)
						{	HSO.m_PrevX1	= x;
							HSO.m_PrevX2	= x;
							HSO.m_PrevY1	= x;
							HSO.m_PrevY2	= x;
							HSO.State		= FilterState.Adapted;
						}
					}
				}
			}
			// Counts the non-null notch slots. The main loop visits slots 0 to NotchFilterCount-1,
			// and the count stays 0 when NotchEnabled is false.
			int NotchFilterCount = 0;
			if (NotchEnabled)
			{	for (int N =0; N < 2; N++)
				{	if (filterGroup[ChannelIndex].NotchFilter[N] != null)
					{	if (filterGroup[ChannelIndex].NotchFilter[N].Mode == 1)
						{	NFO[N] = (NotchFirstOrderFilter)filterGroup[ChannelIndex].NotchFilter[N];
							// On first use the recurrence runs up to 100 times on the sample at
							// ION, discarding outputs and writing nothing back, which primes the
							// state before real filtering.
							if (NFO[N].State == FilterState.Flustrated)
							{	long ION = Index;
								long StartON = StartTic;
								long StopON  = StartTic+100;
								if (StopON > StopTic)	StopON = StopTic;
								for (long I = StartON; I < StopON; I++)
								{	x		 = Data[ION];
									// In this first-order notch, m_PrevX1 and m_PrevY1 hold the
									// last two internal values c, not input and output: each step
									// moves PrevX1 into PrevY1 and stores the new c.
									double a = NFO[N].m_PrevX1*NFO[N].m_D1;
									double b = x       + a;
									double c = b + NFO[N].m_C0 * (b - NFO[N].m_PrevY1) / 16;
									y		 = (float)((NFO[N].m_PrevY1 + c - a*2)/2);
									NFO[N].m_PrevY1	= NFO[N].m_PrevX1;
									NFO[N].m_PrevX1	= (float)c;
								}
								NFO[N].State = FilterState.Adapted;
							}
						}
						else if (filterGroup[ChannelIndex].NotchFilter[N].Mode > 1)
						{	NHO[N] = (NotchHighOrderFilter)filterGroup[ChannelIndex].NotchFilter[N];
							// On first use up to 100 leading ticks are fed through every section's
							// delay lines, with ION advancing and wrapping, and the outputs are
							// discarded.
							if (NHO[N].State == FilterState.Flustrated)
							{	long ION = Index;
								long StartON = StartTic;
								long StopON  = StartTic+100;
								if (StopON > StopTic)	StopON = StopTic;
								for (long I = StartON; I < StopON; I++)
								{	x		 = Data[ION];
									for (int J = 0; J < NHO[N].Order; J++)
									{	FourthOrderFilter F = NHO[N].FilterArray[J];
										// Each section is a fourth-order recurrence with taps
										// C0..C4 on x and its four previous inputs and D1..D4 on
										// four previous outputs; afterwards both delay lines shift
										// by one.
										y		 = x * F.m_C0 + F.m_PrevX1 * F.m_C1 + F.m_PrevX2 * F.m_C2 + F.m_PrevX3 * F.m_C3 + F.m_PrevX4 * F.m_C4
													+ F.m_PrevY1 * F.m_D1 + F.m_PrevY2 * F.m_D2 + F.m_PrevY3 * F.m_D3 + F.m_PrevY4 * F.m_D4;
										F.m_PrevX4	= F.m_PrevX3;
										F.m_PrevX3	= F.m_PrevX2;
										F.m_PrevX2	= F.m_PrevX1;
										F.m_PrevX1	= x;
										F.m_PrevY4	= F.m_PrevY3;
										F.m_PrevY3	= F.m_PrevY2;
										F.m_PrevY2	= F.m_PrevY1;
										F.m_PrevY1	= y;
									}
									ION += WindowRows;
									if (ION >= Count) ION -= Count;
								}
								NHO[N].State = FilterState.Adapted;
							}
						}
						NotchFilterCount++;
					}
				}
			}
			if (HighEnabled)
			{	if (filterGroup[ChannelIndex].HighFilter != null)
				{	L = (LowCutFilter)filterGroup[ChannelIndex].HighFilter;
					// On first use the low-cut state starts at the mean of up to 200 leading
					// samples with zero output, so a DC offset does not produce a long initial
					// swing. A call with no samples leaves that to the next call.
					if (L.State == FilterState.Flustrated)
					{	long ION = Index;
						float S = 0;
						long StartON = StartTic;
						long StopON  = StartTic+200;
						if (StopON > StopTic)	StopON = StopTic;
						int IC = 0;
						for (long I = StartON; I < StopON; I++)
						{	S += Data[ION];
							ION += WindowRows;
							if (ION >= Count) ION -= Count;
							IC++;
						}
						if (IC > 0)
						{	L.m_PrevX1	= S/IC;
							L.m_PrevY1	= 0;
							L.State = FilterState.Adapted;
						}
					}
				}
			}
			for (long I = StartTic; I < StopTic; I++)
			{	x		 = Data[Index];

				if (filterGroup[ChannelIndex].LowFilter != null)
				{	if (H != null)
					{	y	   = (x + H.m_PrevX1) * H.m_C0 + H.m_PrevY1 * H.m_D1;
						H.m_PrevX1 = x;
						H.m_PrevY1 = y;
						x = y;
					}
					else if (HSO != null)
					{	y	   = x * HSO.m_C0 + HSO.m_PrevX1 * HSO.m_C1 + HSO.m_PrevX2 * HSO.m_C2
							         + HSO.m_PrevY1 * HSO.m_D1 + HSO.m_PrevY2 * HSO.m_D2;
						HSO.m_PrevX2 = HSO.m_PrevX1;
						HSO.m_PrevX1 = x;
						HSO.m_PrevY2 = HSO.m_PrevY1;
						HSO.m_PrevY1 = y;
						x = y;
					}
				}

				// Notches are cascaded: each slot's output is the next slot's input, and within a
				// high-order notch each section feeds the next.
				for (int N = 0; N < NotchFilterCount; N++)
				{
					if (filterGroup[ChannelIndex].NotchFilter[N] != null)
					{	if (NFO[N] != null)
						{	double a = NFO[N].m_PrevX1 * NFO[N].m_D1;
							double b = x       + a;
							double c = b + NFO[N].m_C0 * (b - NFO[N].m_PrevY1) / 16;
							y		 = (float)((NFO[N].m_PrevY1 + c - a*2)/2);
							NFO[N].m_PrevY1	= NFO[N].m_PrevX1;
							NFO[N].m_PrevX1	= (float)c;
							x = y;
						}
						else if (NHO[N] != null)
						{	for (int J = 0; J < NHO[N].Order; J++)
							{	FourthOrderFilter F = NHO[N].FilterArray[J];
								y		 = x * F.m_C0 + F.m_PrevX1 * F.m_C1 + F.m_PrevX2 * F.m_C2 + F.m_PrevX3 * F.m_C3 + F.m_PrevX4 * F.m_C4
								         + F.m_PrevY1 * F.m_D1 + F.m_PrevY2 * F.m_D2 + F.m_PrevY3 * F.m_D3 + F.m_PrevY4 * F.m_D4;
								F.m_PrevX4	= F.m_PrevX3;
								F.m_PrevX3	= F.m_PrevX2;
								F.m_PrevX2	= F.m_PrevX1;
								F.m_PrevX1	= x;
								F.m_PrevY4	= F.m_PrevY3;
								F.m_PrevY3	= F.m_PrevY2;
								F.m_PrevY2	= F.m_PrevY1;
								F.m_PrevY1	= y;
								x = y;
							}
						}
					}
				}

				// The high-pass stage runs last, after the notches, starting from the state seeded
				// by the leading-sample mean.
				if (L != null)
				{	y = L.m_PrevY1*L.m_D1 ;
					y = (x - L.m_PrevX1) *L.m_C0 + y;
					L.m_PrevX1 = x;
					L.m_PrevY1 = y;
					x = y;
				}

				if (x > +1e+11f) x  = +1e+11f;
				else if (x < -1e+11f) x  = -1e+11f;
				// Inverted flips only the stored value, while the filter states keep the
				// uninverted signal, so toggling it between calls leaves their history consistent.
				if (!filterGroup[ChannelIndex].Inverted)
					Data[Index] = x;
				else Data[Index] = -x;
				Index += WindowRows;
				if (Index >= Count) Index -= Count;
			}
		}
		/// <summary>
		/// Notch-only pass over a plain array indexed directly by tick, with no interleaving, ring
		/// wrap, Enabled flags or inversion.
		/// </summary>
		public void ProcessDataChannel(float[] Data, int ChannelIndex, long StartTic, long StopTic)
		{
			float		x = Data[StartTic], y;
			NotchFirstOrderFilter[] NFO = new NotchFirstOrderFilter[2];
			NotchHighOrderFilter[]	NHO = new NotchHighOrderFilter[2];
			int NotchFilterCount = 0;

			for (int N =0; N < 2; N++)
			{	if (filterGroup[ChannelIndex].NotchFilter[N] != null)
				{	if (filterGroup[ChannelIndex].NotchFilter[N].Mode == 1)
					{	NFO[N] = (NotchFirstOrderFilter)filterGroup[ChannelIndex].NotchFilter[N];
						if (NFO[N].State == FilterState.Flustrated)
						{	NFO[N].m_PrevX1	= x + x;
							NFO[N].m_PrevY1	= x;
							NFO[N].State = FilterState.Adapted;
						}
					}
					else if (filterGroup[ChannelIndex].NotchFilter[N].Mode > 1)
					{	NHO[N] = (NotchHighOrderFilter)filterGroup[ChannelIndex].NotchFilter[N];
					}
					NotchFilterCount++;
				}
			}
			for (long I = StartTic; I < StopTic; I++)
			{	x		 = Data[I];
				for (int N = 0; N < NotchFilterCount; N++)
				{	if (filterGroup[ChannelIndex].NotchFilter[N] != null)
					{	if (NFO[N] != null)
						{	double a = NFO[N].m_PrevX1 * NFO[N].m_D1;
							double b = x       + a;
							double c = b + NFO[N].m_C0 * (b - NFO[N].m_PrevY1) / 16;
							y		 = (float)((NFO[N].m_PrevY1 + c - a*2)/2);
							NFO[N].m_PrevY1	= NFO[N].m_PrevX1;
							NFO[N].m_PrevX1	= (float)c;
							x = y;
						}
						else if (NHO[N] != null)
						{	for (int J = 0; J < NHO[N].Order; J++)
							{	FourthOrderFilter F = NHO[N].FilterArray[J];
								y		 = x * F.m_C0 + F.m_PrevX1 * F.m_C1 + F.m_PrevX2 * F.m_C2 + F.m_PrevX3 * F.m_C3 + F.m_PrevX4 * F.m_C4
								         + F.m_PrevY1 * F.m_D1 + F.m_PrevY2 * F.m_D2 + F.m_PrevY3 * F.m_D3 + F.m_PrevY4 * F.m_D4;
								F.m_PrevX4	= F.m_PrevX3;
								F.m_PrevX3	= F.m_PrevX2;
								F.m_PrevX2	= F.m_PrevX1;
								F.m_PrevX1	= x;
								F.m_PrevY4	= F.m_PrevY3;
								F.m_PrevY3	= F.m_PrevY2;
								F.m_PrevY2	= F.m_PrevY1;
								F.m_PrevY1	= y;
								x = y;
							}
						}
					}
				}
				if (x > +1e+11f) x  = +1e+11f;
				else if (x < -1e+11f) x  = -1e+11f;
				Data[I] = x;
			}
		}

		/// <summary>
		/// Applies FirSpec.Coef as a centred FIR to one channel of the ring. The channel's whole
		/// ring, starting at StartTic, is first copied into ABuffer, so outputs can be written back
		/// into Data without overwriting inputs still needed.
		/// </summary>
		public unsafe void ProcessDataChannelFIR(float[] Data, int ChannelIndex, int DataIndex, long StartTic, long StopTic)
		{
			int		Count = (int)(WindowCols*WindowRows);
			int		Order = FirSpec.Coef.Length;
			long	ABufferSize = (long)(WindowCols+Order);
			float[]	ABuffer = new float[ABufferSize];
			int			Rp = (int)((StartTic % WindowCols)*WindowRows+DataIndex);
			int			Rn = Rp;
			int			Shift = Order / 2;
			int     I;

			// Copies all WindowCols ticks whatever StopTic is, so ABuffer[Shift + k] holds tick
			// StartTic + k, while the first Shift and last Order - Shift slots stay zero as
			// padding.
			for (I=0; I<WindowCols; I++)
			{	int Index = I + Shift;
				ABuffer[Index] = Data[Rp];
				Rp += WindowRows;
				if (Rp >= Count) Rp -= Count;
			}
			int		DataCount = (int)(StopTic - StartTic);

			fixed (float* pOutData = &Data[0], pInData = &ABuffer[0], pCoef = &FirSpec.Coef[0])
			{
				long Wp = Rn;
				int A;
				// The output for tick StartTic + J is Σ Coef[A]·ABuffer[J + A], which covers ticks
				// J − Shift to J − Shift + Order − 1. With Order 5 and Shift 2, tick 0 uses ticks
				// −2 to 2, and the negative ones read as zero. Pointer reads are unchecked, so
				// StopTic − StartTic must stay within WindowCols.
				for (long J=0; J<DataCount; J++)
				{
					pOutData[Wp] = (float)0;
					for (A=0; A < Order; A++)
					{
						*(pOutData+Wp) += pCoef[A] * (pInData+J)[A];
					}
					Wp += WindowRows;
					if (Wp >= Count) Wp -= Count;
				}
			}
		}

		/// <summary>
		/// Non-ring FIR: OutData[J] = Σ Coef[i]·InData[J + i − OrderShift] for J from OrderShift to
		/// InData.Length − OrderShift − 1, skipping input indices outside the array. With length 10
		/// and OrderShift 2, J runs from 2 to 7, and other OutData entries keep their old values.
		/// OutData is written through an unchecked pointer, so it must be at least that long and
		/// separate from InData, which later outputs still read.
		/// </summary>
		public unsafe static void ProcessDataChannelFIR_Straight(FirSpecification firspec, int OrderShift, float[] InData, float[] OutData)
		{
			int		Order = firspec.Coef.Length;
			int		Shift = OrderShift;
			int		Count = InData.Length-OrderShift;

			fixed (float* pOutData = &OutData[0], pInData = &InData[0], pCoef = &firspec.Coef[0])
			{
				int Index   = 0;
				int IIndex  = 0;
				for (int J=Shift; J<Count; J++)
				{
					pOutData[J] = (float)0;
					for (IIndex=0; IIndex < Order; IIndex++)
					{
						Index = J + IIndex - OrderShift;
						if (Index >= 0 && Index < InData.Length)
							*(pOutData+J) += pCoef[IIndex] * pInData[Index];
					}
				}
			}
		}
	}
}
