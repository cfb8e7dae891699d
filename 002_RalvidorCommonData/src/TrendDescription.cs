/*
 * Serializable library item that names a trend slot: SlotTitle is written as the Title attribute
 * and Kind as the TrendKind element, which defaults to the kind converted from
 * TrendBaseDataType.None. Building from a TrendBaseDataType alone pairs it with 0 in a new
 * TrendKind, ToString shows the kind, and nothing is checked after deserialization.
 */
using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [Serializable]
    public class TrendDescription : LibraryItem
    {
        [XmlAttribute(AttributeName = "Title")]
        public string SlotTitle;

        [XmlElement(ElementName = "TrendKind")]
        public TrendKind Kind = (TrendKind)TrendBaseDataType.None;

        public TrendDescription() { }

        public TrendDescription(TrendKind Kind)
        {
            this.Kind = Kind;
        }

        public TrendDescription(TrendBaseDataType DataType)
        {
            this.Kind = new TrendKind(DataType, 0);
        }

        public override void CheckAfterDeserialization()
        {
        }

        public override string ToString()
        {
            return this.Kind.ToString();
        }
    }
}
