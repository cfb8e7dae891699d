using System;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// Scroll position over a virtual area of length Overall: the visible page runs from Begin to
	/// End, and Page is its length, End - Begin.
	/// </summary>
	public class ScrollPositionBoundsDual : ICloneable
	{
		/// <summary>
		/// Length of the virtual area that ResetForVirtual sets up; only proportions of it matter.
		/// </summary>
		public const double VirtualOverall = 10000;

		public double Begin;
		public double End;
		public double Overall;

		public double Page
		{
			get { return End - Begin; }
		}

		/// <summary>
		/// A virtual area of VirtualOverall with the page covering all of it.
		/// </summary>
		public void ResetForVirtual()
		{
			Overall = VirtualOverall;
			Begin = 0;
			End = Overall;
		}

		/// <summary>
		/// Sets the page to begin..end and keeps it inside 0..Overall without changing its length
		/// (a page longer than Overall becomes the whole area). The side whose correction flag is set
		/// is the one moved back inside: with EndCorrection the page keeps Begin if it can and slides
		/// left when End passes Overall; with BeginCorrection it keeps End if it can and slides right
		/// when Begin falls below 0. With neither flag both ends are clamped.
		/// </summary>
		public void SetParameters_(double begin, bool BeginCorrection, double end, bool EndCorrection)
		{
			double page = Math.Max(0, end - begin);
			if (page > Overall)
				page = Overall;
			if (EndCorrection)
			{
				Begin = Math.Max(0, begin);
				End = Begin + page;
				if (End > Overall)
				{
					End = Overall;
					Begin = End - page;
				}
			}
			else if (BeginCorrection)
			{
				End = Math.Min(Overall, end);
				Begin = End - page;
				if (Begin < 0)
				{
					Begin = 0;
					End = page;
				}
			}
			else
			{
				Begin = Math.Max(0, begin);
				End = Math.Min(Overall, end);
			}
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
