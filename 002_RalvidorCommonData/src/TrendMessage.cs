/*
 * Extension checks for the trend time aperture mode, and a time aperture made of a mode plus a
 * length in seconds. The aperture XML-serializes through two integer attributes and also has a
 * compact mode_tenths text form. Encode and Decode carry the mode and tenths of a second, and
 * Custom is carried by neither form.
 */
using System;
using Ralvidor.Essentials;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    public static class TrendTimeApertureModeExtentions
    {
        public static bool IsFactor(this TrendTimeApertureMode factor)
        {
            // True when any bit of the upper nibble of the mode byte is set: 0x12 gives true, 0x02
            // gives false.
            return ((byte)factor & 0xF0) > 0;
        }
        public static bool IsSweep(this TrendTimeApertureMode factor)
        {
            return factor == TrendTimeApertureMode.Sweep;
        }
    }

    /// <summary>
    /// Временная апертура должна иметь возможность сериализации на wmp server, как в код внутри AnnotLayout/AnnotDesign.xml так и в любой другой формат
    /// </summary>
    [XmlType("TimeAperture")]
    public class TrendTimeAperture : ICloneable
    {
        [XmlIgnore]
        public TrendTimeApertureMode Mode = TrendTimeApertureMode.Sweep;

        [XmlIgnore]
        public double Seconds;

        [XmlIgnore]
        public bool Custom { get; private set; }

        [XmlIgnore] 
        private const double ValueStorageFactor = 1000.0;

        [XmlAttribute(AttributeName = "Mode")]       public int __Mode
        {
            get { return (byte)Mode; }
            set { Mode = (TrendTimeApertureMode)((byte)value); }
        }
        [XmlAttribute(AttributeName = "Seconds")]     public int __Seconds
        {
            // XML stores thousandths of a second as an integer, so 1.5 s is written as 1500 and
            // read back as 1.5; how any finer remainder is dropped is up to FloorDown.
            get { return CommonProc.FloorDown(Seconds * ValueStorageFactor); }
            set { Seconds = (double)value / ValueStorageFactor; }
        }
        public TrendTimeAperture() {}
        public TrendTimeAperture(TrendTimeApertureMode Mode, double Seconds, bool Custom = false)
        {
            this.Mode = Mode;
            this.Seconds = Seconds;
            this.Custom = Custom;
        }
        public string Encode() //StorageFormat
        {
            return Encode(this);
        }

        public override string ToString()//66.6 сек - для дебага/тестов
        {
            return Encode() + " Custom:" + Custom.ToString();
        }

        public object Clone()
        {
            // A shallow copy is enough here because every field is a value type.
            return this.MemberwiseClone();
        }

        public bool TheSameAs(TrendTimeAperture aperture)
        {
            if (aperture == null) return false;
            if (this.Mode != aperture.Mode) return false;
            // Two apertures count as equal within 0.01 s, a looser tolerance than the 0.0001 s of
            // the overload below.
            return CommonProc.AlmostEqual(this.Seconds, aperture.Seconds, 0.01);
        }
        public bool TheSameAs(TrendTimeApertureMode Mode, double Seconds)
        {
            if (this.Mode != Mode) return false;
            return CommonProc.AlmostEqual(this.Seconds, Seconds, 0.0001);
        }

        #region static members
        /// <summary>
        /// Mode 1 with 130 s encodes as "1_1300". Seconds are rounded to tenths, so 66.66 s becomes
        /// 667 and decodes as 66.7 s.
        /// </summary>
        public static string Encode(TrendTimeAperture aperture)
        {
            //Интовое значение явно лучше переносимо не зависимо от разделителей, плюс формат позволяет сократить код
            //1 1300/256 формат файла на сервере .c
            return string.Format("{0}_{1}", aperture.__Mode, (int)Math.Round(aperture.Seconds * 10.0));
        }
        public static TrendTimeAperture Decode(string desc)
        {
            if (!string.IsNullOrEmpty(desc))
            {
                string[] items = desc.Split('_');
                int Mode, Seconds;
                if ((items.Length == 2) && int.TryParse(items[0], out Mode) && int.TryParse(items[1], out Seconds))
                {
                    return new TrendTimeAperture((TrendTimeApertureMode)((byte)Mode), (double)Seconds/10.0, false);
                }
            }
            // Anything not of the form int_int, including null, gives mode byte 255 with 0 seconds
            // and Custom false.
            return new TrendTimeAperture((TrendTimeApertureMode)(byte.MaxValue), 0.0, false);
        }
        #endregion static members
    }
}
