/*
 * A wait step whose duration is stored in the Exposition TimeSpan; the XML Exposition attribute
 * and ExpositionInTicks both read and write it, while ExpositionSum is separate.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Ralvidor.ERP.Data.Commands
{
	[Serializable]
	[DebuggerDisplay("{CommandType}, {Exposition.TotalMilliseconds}")]
	public class WaitCommand: ProtocolCommand, IPropertyExposition
	{
		[XmlAttribute(AttributeName = "Exposition")]
		public double ExpositionInMilliseconds { get { return Exposition.TotalMilliseconds; }
			// Milliseconds convert through ticks with truncation, so 1.23456 ms becomes 12345
			// ticks.
			set { Exposition = TimeSpan.FromTicks((long)(value * TimeSpan.TicksPerMillisecond)); } }

		#region IPropertyExposition
		[XmlIgnore]
		public long ExpositionInTicks { get { return Exposition.Ticks; }
			set { Exposition = TimeSpan.FromTicks(value); } }

		#region IExposition
		[XmlIgnore]
		public long ExpositionSum { get; set; }
		#endregion

		[XmlIgnore]
		public TimeSpan Exposition { get; set; }
		#endregion
	}
}
