/*
 * Ring buffer of int samples whose Start and Stop are running counts, reduced modulo the array
 * length only when indexing, so Stop minus Start is the number of unread values.
 */
using System.Text;

namespace Ralvidor.Hardware.Protocol.MKS
{
	internal class EMGFIFOBuffer
	{
		protected long Start;
		protected long Stop;

		protected int[] FIFO;
		protected int Length;

		internal long ScanStart
		{
			get { return Start; }
			set { Start = value; }
		}

		internal long ScanStop
		{
			get { return Stop; }
			set { Stop = value; }
		}

		public EMGFIFOBuffer(int Length)
		{
			// Length is rounded down to a multiple of 16, so 1000 becomes 992.
			this.Length = Length / 16 * 16;
			FIFO = new int[this.Length];
			Start = 0;
			Stop = 0;
		}

		/// <summary>
		/// Averages every slot of the array, not just the unread range.
		/// </summary>
		public double GetMean()
		{
			double sum = 0;
			for(int i = 0; i < FIFO.Length; i ++)
			{
				sum = sum + FIFO[i];
			}
			return sum / FIFO.Length;
		}

		/// <summary>
		/// Only the counters reset; stored values stay in the array.
		/// </summary>
		public void Clear()
		{
			Start = 0;
			Stop = 0;
		}

		public int GetValue(long pos)
		{
			long p = pos % FIFO.Length;
			return FIFO[p];
		}

		/// <summary>
		/// Data is always written, even over unread values. The method returns false when the new
		/// Stop is more than one full length ahead of Start.
		/// </summary>
		public bool Write(int[] data, int BytesCount)
		{
			// E.g. with length 16, Start 0 and Stop 10, writing 8 values gives a new Stop of 18;
			// 18 minus 0 exceeds 16, so slots 10–15 and 0–1 are written and false is returned.
			bool res = false;
			long n = Stop + BytesCount;
			if (n - Start > FIFO.Length) res = true;
			for (int i = 0; i < BytesCount; i++)
			{
				int pos = (int)((Stop + i) % FIFO.Length);
				FIFO[pos] = data[i];
			}
			Stop = Stop + BytesCount;
			if (res) return false;
			return true;
		}

		public long AvailableValues
		{
			get
			{
				return Stop - Start;
			}
		}

		public override string ToString()
		{
			StringBuilder tmp_sb = new StringBuilder();
			tmp_sb.Append(Start);
			tmp_sb.Append(" - ");
			tmp_sb.Append(Stop);
			tmp_sb.Append(" = ");
			tmp_sb.Append(Stop - Start);
			tmp_sb.Append(" TOTAL: ");
			tmp_sb.Append(FIFO.Length);
			return tmp_sb.ToString();
		}
	}
}
