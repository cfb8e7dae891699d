/*
 * Adds a start time to a test element. StartTime is the one stored value: XML sees it as
 * milliseconds, others can use ticks, and the millisecond setter drops fractions of a tick.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace Ralvidor.ERP.Data
{
	[Serializable]
	public class SID : TestElement, IPropertyStartTime
	{
        [XmlAttribute(AttributeName = "StartTime")]
        public double StartTimeInMilliseconds
        {
            get { return StartTime.TotalMilliseconds; }
            set { StartTime = TimeSpan.FromTicks((long)(value * TimeSpan.TicksPerMillisecond)); }
        }

        [XmlIgnore]
        public long StartTimeInTicks
        {
            get { return StartTime.Ticks; }
            set { StartTime = TimeSpan.FromTicks(value); }
        }

        [XmlIgnore]
        public TimeSpan StartTime { get; set; }
	}
}
