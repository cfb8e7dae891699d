/*
 * Base for test items, giving each an ID saved as an XML attribute.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace Ralvidor.ERP.Data
{
	[Serializable]
	public class TestElement : IPropertyID
	{
		[XmlAttribute]
		public string ID { get; set; }
    }
}
