using System;
using Ralvidor.CommonData;

namespace Ralvidor.Calibration
{
	/// <summary>
	/// Calibration of one input, identified by UID: data are corrected as (x + Offset) * Gain and
	/// impedance-test data as (x - ITOffset) * ITGain. A new entry is the identity. Entries sort by
	/// UID.
	/// </summary>
	[Serializable]
	public class CalEntry : IComparable<CalEntry>
	{
		public UID UID;
		public float Gain = 1;
		public float Offset = 0;
		public float ITGain = 1;
		public float ITOffset = 0;

		public CalEntry(UID UID)
		{
			this.UID = UID;
		}

		/// <summary>
		/// For XML serialization of calibration files.
		/// </summary>
		public CalEntry()
		{
		}

		public int CompareTo(CalEntry other)
		{
			if (other == null)
				return 1;
			return ((int)UID).CompareTo((int)other.UID);
		}

		public override string ToString()
		{
			return string.Format("{0} G={1} O={2} ITG={3} ITO={4}", UID, Gain, Offset, ITGain, ITOffset);
		}
	}
}
