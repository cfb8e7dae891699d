/*
 * A trial-start step whose ID is serialized as an attribute; its two IExposition values are plain
 * in-memory properties and are never written to XML.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Ralvidor.ERP.Data.Commands
{
	[Serializable]
	[DebuggerDisplay("{CommandType}, ID: {ID}")]
	public class StartTrialCommand: ProtocolCommand, IExposition
	{
		[XmlAttribute]
		public string ID { get; set; }

		#region IExposition
		[XmlIgnore]
		public long ExpositionSum { get; set; }

		[XmlIgnore]
		public long ExpositionInTicks { get; set; }
		#endregion
	}
}
