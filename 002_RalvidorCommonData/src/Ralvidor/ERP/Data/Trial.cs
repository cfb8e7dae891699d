/*
 * A timed trial listing image, sound and text element references, serialized as XML with its
 * duration in milliseconds. Exposition is the only stored duration; the milliseconds attribute and
 * ExpositionInTicks both read and write it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Ralvidor.ERP.Data
{
	[Serializable]
	[DebuggerDisplay("{ID}, {Exposition.TotalMilliseconds}, " +
		"Images: {Images.Count}, Texts: {Texts.Count}, Sounds: {Sounds.Count}")]
	public class Trial: TestElement, IPropertyExposition
	{
		[XmlAttribute(AttributeName = "Exposition")]
		public double ExpositionInMilliseconds { get { return Exposition.TotalMilliseconds; }
			set { Exposition = TimeSpan.FromTicks((long)(value * TimeSpan.TicksPerMillisecond)); } }

		[XmlIgnore]
		public long ExpositionInTicks { get { return Exposition.Ticks; }
			set { Exposition = TimeSpan.FromTicks(value); } }

		/// <summary>
		/// Items are written as Image elements; Sounds and Texts follow the same pattern with Sound
		/// and Text.
		/// </summary>
		[XmlArrayItem(ElementName = "Image")]
		public List<SEID> Images { get; set; }

		[XmlArrayItem(ElementName = "Sound")]
		public List<SEID> Sounds { get; set; }

		[XmlArrayItem(ElementName = "Text")]
		public List<SEID> Texts { get; set; }

		[XmlAttribute]
		public short Label { get; set; }

		#region IPropertyExposition
		[XmlIgnore]
		public TimeSpan Exposition { get; set; }
		#endregion

		#region IExposition
		/// <summary>
		/// Explicit implementation that always reads 0 and ignores writes.
		/// </summary>
		[XmlIgnore]
		long IExposition.ExpositionSum { get { return 0; } set { } }
		#endregion
	}
}
