/*
 * A protocol step carrying one ID, written as an XML attribute; its CommandType is SetBackground.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Ralvidor.ERP.Data.Commands
{
	[Serializable]
	[DebuggerDisplay("{CommandType}, ID: {ID}")]
	public class SetBackgroundCommand: ProtocolCommand
	{
		[XmlAttribute]
		public string ID { get; set; }
	}
}
