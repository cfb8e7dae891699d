/*
 * A test element that names a media file through Path, stored as an XML attribute.
 */
using Ralvidor.Essentials.Audio;
using System;
using System.Xml;
using System.Xml.Serialization;
using Ralvidor.CommonData;

namespace Ralvidor.ERP.Data
{
	[Serializable]
	public class FileStimulus : TestElement
	{
		[XmlAttribute]
		public string Path { get; set; }
	}
}
