/*
 * XML-serializable profile that names a set of encoder descriptions and can be copied deeply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    public class MediaProfileDescription : ICloneable
    {
        [XmlAttribute(AttributeName = "Id")] public string Id;//optinal
        [XmlAttribute(AttributeName = "Name")] public string Name;//обязательно для редактора профилей
        [XmlElement(ElementName = "Encoder")] public List<MediaEncoderDescription> EncoderList = new List<MediaEncoderDescription>();

        public MediaProfileDescription() : base()
        {
        }
        /// <summary>
        /// MemberwiseClone copies Id and Name, then the list is rebuilt from each encoder's own
        /// Clone, which keeps the runtime subclass. The copy therefore shares no encoder objects
        /// with the source, and a null list stays null.
        /// </summary>
        public object Clone()
        {
            MediaProfileDescription clone = this.MemberwiseClone() as MediaProfileDescription;
            if (EncoderList != null)
            {
                clone.EncoderList = new List<MediaEncoderDescription>();
                foreach (MediaEncoderDescription desc in EncoderList)
                {
                    clone.EncoderList.Add(desc.Clone() as MediaEncoderDescription); ;
                }
            }
            else
            {
                clone.EncoderList = null;
            }
            return clone;
        }
    }
}
