/*
 * Weight value for a contiguous UID range that holds one integer weight per UID from FromUID to
 * ToUID inclusive; Clone gives the copy its own weight array.
 */
using System.Xml.Serialization;

using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
	public class WRangeValue : WValue
	{
		[XmlIgnore]
		public int Size;

		[XmlAttribute(AttributeName = "UIDFrom")]
		public UID FromUID = (UID)990;

		[XmlAttribute(AttributeName = "UIDTo")]
		public UID ToUID = (UID)990;

		[XmlAttribute(AttributeName = "Weights")]
		public int[] wvalue;

		public WRangeValue()
		{
			FromUID = (UID)990;
			ToUID = (UID)990;
			// The default 990..990 range gives Size 1; FromUID 10 and ToUID 14 would give 5.
			Size = ((int)ToUID - (int)FromUID) + 1;

			this.Clear();
		}

		public WRangeValue(UID FromUID, UID ToUID)
		{
			this.FromUID = FromUID;
			this.ToUID = ToUID;

			Size = ((int)ToUID - (int)FromUID) + 1;

			this.Clear();
		}

		public override void Clear()
		{
			// Allocates a new array sized from the current UIDs; a ToUID more than one below
			// FromUID makes the length negative and throws OverflowException.
			wvalue = new int[((int)ToUID - (int)FromUID) + 1];

			for (int i = 0; i < ((int)ToUID - (int)FromUID) + 1; i++)
			{
				wvalue[i] = 0;
			}
		}

		/// <summary>
		/// Copies the weights at their own length, which need not match the range; Size is left
		/// unchanged.
		/// </summary>
		public void Set(int[] weights)
		{
			wvalue = new int[weights.Length];

			for (int i = 0; i < weights.Length; i++)
			{
				wvalue[i] = weights[i];
			}
		}

		// on clone, create new values array
		public override object Clone()
		{
			WRangeValue r = (WRangeValue)this.MemberwiseClone();
				r.wvalue = (int[])this.wvalue.Clone();
			return r;
		}
	}
}
