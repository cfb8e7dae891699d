/*
 * Serializable description of an expected response. Every scalar property, including both key/type
 * pairs, is written as an XML attribute, and Label is written as an XML array of shorts.
 * DataMember also marks each property for data-contract serialization.
 */
namespace Ralvidor.CommonData.ERP
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [Serializable]
    public class Response
    {
        [DataMember]
        [XmlAttribute]
        public string Name { get; set; }

        [DataMember]
        [XmlAttribute]
        public int AfterStimulus { get; set; }

        [DataMember]
        [XmlAttribute]
        public short MinDuration { get; set; }

        [DataMember]
        [XmlAttribute]
        public short MaxDuration { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Key1 { get; set; }

        [DataMember]
        [XmlAttribute]
        public ResponseType Type1 { get; set; }

        [DataMember]
        [XmlAttribute]
        public string Key2 { get; set; }

        [DataMember]
        [XmlAttribute]
        public ResponseType Type2 { get; set; }

        [DataMember]
        [XmlArray]
        public short[] Label { get; set; }
    }
}
