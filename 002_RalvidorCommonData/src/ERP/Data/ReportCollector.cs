/*
 * Five report strings, each marked both as an XML attribute and as a data member, so XmlSerializer
 * and DataContractSerializer carry the same fields.
 */
namespace Ralvidor.CommonData.ERP.Data
{
	using System;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	[Serializable]
	[DataContract]
	public class ReportCollector
	{
		[XmlAttribute]
		[DataMember]
		public string StartProcessesInfo { get; set; }

		[XmlAttribute]
		[DataMember]
		public string EndProcessesInfo { get; set; }

		[XmlAttribute]
		[DataMember]
		public string DelayInfo { get; set; }

		[XmlAttribute]
		[DataMember]
		public string TimerAccuracyInfo { get; set; }

		[XmlAttribute]
		[DataMember]
		public string ComputerInformation { get; set; }
	}
}
