/*
 * Holds one line of weights keyed by a UID: a list of single or range weight values that XML
 * serialization can write and read as either subtype. Clone copies the line deeply, so the copy's
 * values can change without touching the source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
	public class AverageMatrixLine : ICloneable
	{
		[XmlAttribute(AttributeName = "UID")]
		public UID UID;

		/// <summary>
		/// Declaring both subtypes here lets XmlSerializer write and read WSingleValue and
		/// WRangeValue items in this WValue list.
		/// </summary>
		[XmlArrayItem(Type = typeof(WSingleValue))]
		[XmlArrayItem(Type = typeof(WRangeValue))]

		public List<WValue> Values = new List<WValue>();

		public AverageMatrixLine()
		{
		}

		public AverageMatrixLine(UID UID)
		{
			this.UID = UID;
		}

		public AverageMatrixLine(UID UID, WRangeValue RangeValue, params int[] weights)
		{
			this.UID = UID;
			Values.Add(RangeValue);
		}
		public AverageMatrixLine(UID UID, WRangeValue RangeValue, List<int> weightlist)
		{
			this.UID = UID;
			Values.Add(RangeValue);
		}

		public object Clone()
		{
			AverageMatrixLine matrix = (AverageMatrixLine)this.MemberwiseClone();

				// Replaces the list that MemberwiseClone shares with the source, then clones each
				// value through its virtual Clone.
				matrix.Values = new List<WValue>();
			foreach(var w in this.Values)
			{
				matrix.Values.Add((WValue)w.Clone());
			}

			return matrix;
		}
	}
}
