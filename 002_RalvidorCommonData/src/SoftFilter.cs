using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// Settings of one software filter: cut-off or centre frequency, notch half-width Delta and the
	/// flags, whose low byte is the order. A value type, so copies never share settings; Freq 0
	/// means the filter is off. Two settings are equal when all three fields are.
	/// </summary>
	[Serializable]
	public struct SoftFilter : IEquatable<SoftFilter>
	{
		[XmlAttribute(AttributeName = "Freq")]
		public double Freq;

		[XmlAttribute(AttributeName = "Delta")]
		public double Delta;

		[XmlIgnore]
		public FilterFlags Flags;

		/// <summary>
		/// Stored as a hex code, since combinations such as Order_4 | Double are not enum names.
		/// </summary>
		[XmlAttribute(AttributeName = "Flags")]
		public string __Flags
		{
			get { return CommonProc.DWORDToStr((uint)Flags, 16); }
			set { Flags = (FilterFlags)CommonProc.StrToDWORD(value, 16); }
		}

		public SoftFilter(double Freq, double Delta, FilterFlags Flags)
		{
			this.Freq = Freq;
			this.Delta = Delta;
			this.Flags = Flags;
		}

		public void SetValues(double Freq, double Delta, int Flags)
		{
			this.Freq = Freq;
			this.Delta = Delta;
			this.Flags = (FilterFlags)Flags;
		}

		public bool Equals(SoftFilter other)
		{
			return Freq == other.Freq && Delta == other.Delta && Flags == other.Flags;
		}

		public override bool Equals(object obj)
		{
			return obj is SoftFilter && Equals((SoftFilter)obj);
		}

		public override int GetHashCode()
		{
			return Freq.GetHashCode() ^ (Delta.GetHashCode() * 31) ^ (int)Flags;
		}

		public static bool operator ==(SoftFilter a, SoftFilter b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(SoftFilter a, SoftFilter b)
		{
			return !a.Equals(b);
		}
	}
}
