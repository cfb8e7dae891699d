/*
 * Encoder descriptions for XML: a base class with a codec name and an Enabled flag, plus video and
 * audio subclasses with their format fields. XmlInclude on the base lets a serializer handle a
 * list typed as the base that holds Video and Audio elements.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
     [XmlType("Video")]
    public class VideoEncoderDescription : MediaEncoderDescription
    {
        [XmlAttribute(AttributeName = "Width")]     public int ResolutionWidth;
        [XmlAttribute(AttributeName = "Height")]    public int ResolutionHeight;
        [XmlAttribute(AttributeName = "FrameRate")] public int FrameRate;//Frame per Second - множитель 1000 - 25 fps = 25000
        [XmlAttribute(AttributeName = "GOV")] public int GOV;
        [XmlAttribute(AttributeName = "Quality")] public int Quality;
        public VideoEncoderDescription() : base() { }
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // Gives codec and resolution, for example CodecName_1920x1080.
            str.Append(CodecName+"_" + ResolutionWidth.ToString() + "x" + ResolutionHeight.ToString());
            return str.ToString();
        }
    }
     [XmlType("Audio")]
     public class AudioEncoderDescription : MediaEncoderDescription
     {
         [XmlAttribute(AttributeName = "Channels")] public int Channels;//1,2
         [XmlAttribute(AttributeName = "SampleRate")] public int SampleRate;//8000,11025,12000,16000,22050,24000,32000,44100,48000
         public override string ToString()
         {
             StringBuilder str = new StringBuilder();
             // The sample rate is printed as stored, so 44100 with 2 channels gives
             // CodecName_44100kHz_2ch.
             str.Append(CodecName+"_" + SampleRate.ToString() + "kHz_" + Channels.ToString() + "ch");
             return str.ToString();
         }
         public AudioEncoderDescription() : base() { }
     }
    [XmlType("MBase")]
    [XmlInclude(typeof(VideoEncoderDescription))]
    [XmlInclude(typeof(AudioEncoderDescription))]
    public class MediaEncoderDescription : ICloneable
    {   
        [XmlAttribute(AttributeName = "Codec")] public string CodecName;
        /// <summary>
        /// Not serialized, so a deserialized description is always enabled; Clone does copy it.
        /// </summary>
        [XmlIgnore] public bool Enabled = true;
        public MediaEncoderDescription() : base()
        {
            // Every new description starts with this fixed codec name until XML or a caller
            // overrides it.
            CodecName = "Тыгыдым";
        }
        public object Clone() { return MemberwiseClone(); }
    }
}
