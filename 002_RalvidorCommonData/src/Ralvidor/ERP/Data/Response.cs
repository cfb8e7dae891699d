/*
 * Describes an expected response. Every scalar is an XML attribute and Label is an XML array, and
 * Test.GetTestDescription copies each field unchanged into the common-data response.
 */
using System;
using System.Xml.Serialization;
using Ralvidor.CommonData;
using Ralvidor.CommonData.ERP;

namespace Ralvidor.ERP.Data
{
	[Serializable]
	public class Response
	{
		[XmlAttribute]
		public string Name { get; set; }
		[XmlAttribute]
		public short AfterStimulus { get; set; }
		[XmlAttribute]
		public short MinDuration { get; set; }
		[XmlAttribute]
		public short MaxDuration { get; set; }
		[XmlAttribute]
		public string Key1 { get; set; }
		[XmlAttribute]
		public ResponseType Type1 { get; set; }
		[XmlAttribute]
		public string Key2 { get; set; }
		[XmlAttribute]
		public ResponseType Type2 { get; set; }
		[XmlArray]
		public short[] Label { get; set; }
	}
}
