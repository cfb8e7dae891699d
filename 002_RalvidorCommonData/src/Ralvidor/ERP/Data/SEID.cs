/*
 * A SID that adds a display duration, stored once as a TimeSpan. It is saved to XML as
 * milliseconds and can also be read or set as ticks. ExpositionSum always reads as zero and
 * ignores writes.
 */
using System;
using System.Xml.Serialization;
using Ralvidor.ERP.Data;

namespace Ralvidor.ERP.Data
{
    [Serializable]
	[System.Diagnostics.DebuggerDisplay("Exposition: {Exposition.TotalMilliseconds}, StartTime: {StartTime.TotalMilliseconds}")]
    public class SEID : SID, IPropertyExposition, IExposition
	{
        [XmlAttribute(AttributeName = "Exposition")]
        public double ExpositionInMilliseconds
        {
            get { return Exposition.TotalMilliseconds; }
            // Milliseconds become ticks with truncation, so 12.34567 ms gives 123456 ticks.
            set { Exposition = TimeSpan.FromTicks((long)(value * TimeSpan.TicksPerMillisecond)); }
        }

        [XmlIgnore]
        public long ExpositionInTicks 
        {
            get { return Exposition.Ticks; }
            set { Exposition  = TimeSpan.FromTicks(value); } 
        }
        
        [XmlIgnore]
        public TimeSpan Exposition { get; set; }

		[XmlIgnore]
		public TimeSpan ExpositionSum { get { return TimeSpan.Zero; } set { } }

		[XmlIgnore]
		long IExposition.ExpositionSum { get { return 0; } set { } }
	}
}
