/*
 * Holds the chosen publish options, together with Flags that decide which of those options are
 * shown: titles, vertical layout, hiding private data, band file, unit placement, zoom and image
 * format. Flags and zoom have XML-only proxy properties. Flags is written as a string through
 * CommonProc, and the float zoom as a scaled integer. Clone is a shallow MemberwiseClone, which
 * copies every field here because each is a value type or a string.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;

    using Ralvidor.CommonData.RtfExport;

    public class PublishParametersItem : ICloneable
    {
        public const int ZoomFactorMax = 200;

        [XmlAttribute(AttributeName = "Title")]
        public bool TitleEnabled;

        [XmlAttribute(AttributeName = "Vertical")]
        public bool VerticalEnabled;

        [XmlAttribute(AttributeName = "HidePrivate")]
        public bool HidePrivateDataEnabled;

        [XmlAttribute(AttributeName = "Bands")]
        public string BandsCompactFilename;

        [XmlAttribute(AttributeName = "UnitsInColRTF")]
        public bool MeasureUnitsInColumnForRTF;

        /// <summary>
        /// A percentage rather than a factor: 100 means unscaled, and PublishDump divides it by
        /// 100.
        /// </summary>
        [XmlIgnore]
        public float ZoomFactor = 100f;

        [XmlAttribute(AttributeName = "Type")]
        public PublishParametersType SetType { get; set; }
        
        [XmlIgnore]
        public PublishParametersFlags Flags { get; set; }

        /// <summary>
        /// XML proxy for Flags. Get and set convert through CommonProc.DWORDToStr and StrToDWORD
        /// with the argument 16, so the enum itself is not written.
        /// </summary>
        [XmlAttribute(AttributeName = "Flags")]
        public string __Flags
        {
            get
            {
                return CommonProc.DWORDToStr((UInt32)this.Flags, 16);
            }

            set
            {
                this.Flags = (PublishParametersFlags)CommonProc.StrToDWORD(value, 16);
            }
        }

        /// <summary>
        /// XML proxy that stores ZoomFactor times 100 as an integer, e.g. 100 is written as 10000
        /// and read back as 100. The cast truncates, so 33.337 is written as 3333 and reads back as
        /// 33.33.
        /// </summary>
        [XmlAttribute(AttributeName = "Zoom")]
        public int _ZoomFactor
        {
            get
            {
                return (int)(this.ZoomFactor * 100f);
            }

            set
            {
                this.ZoomFactor = value / 100f;
            }
        }

        [XmlAttribute(AttributeName = "Description")]
        public bool DescriptionEnabled = true;

        [XmlAttribute(AttributeName = "SubTitle")]
        public bool TrendSubTitleEnabled = true;

        [XmlAttribute(AttributeName = "Interval")]
        public bool IntervalEnabled = true;

        [XmlAttribute(AttributeName = "UnitsInColBuffer")]
        public bool MeasureUnitsInColumnForClipboard = true;

        [XmlAttribute(AttributeName = "ImageFormat")]
        public RTFImageFormat ImageFormat = RTFImageFormat.Jpeg;

        /// <summary>
        /// Clipboard has its own setting; every other target shares the RTF setting.
        /// </summary>
        public bool GetMeasureUnitsInColumn(PublishTarget Target)
        {
            if (Target == PublishTarget.Clipboard)
            {
                return this.MeasureUnitsInColumnForClipboard;
            }
            else
            {
                return this.MeasureUnitsInColumnForRTF;
            }
        }

        /// <summary>
        /// Writes the same setting that GetMeasureUnitsInColumn reads for this target.
        /// </summary>
        public void SetMeasureUnitsInColumn(PublishTarget Target, bool State)
        {
            if (Target == PublishTarget.Clipboard)
            {
                this.MeasureUnitsInColumnForClipboard = State;
            }
            else
            {
                this.MeasureUnitsInColumnForRTF = State;
            }
        }

        /// <summary>
        /// Each Visible property below tests one flag in Flags, so an option's value and whether it
        /// is shown are stored independently.
        /// </summary>
        [XmlIgnore]
        public bool ZoomVisible
        {
            get
            {
                return (this.Flags & PublishParametersFlags.ZoomOptionsVisible) != 0;
            }
        }

        [XmlIgnore]
        public bool TitleVisible
        {
            get
            {
                return (this.Flags & PublishParametersFlags.TitleOptionsVisible) != 0;
            }
        }

        [XmlIgnore]
        public bool VerticalLayoutVisible
        {
            get
            {
                return (this.Flags & PublishParametersFlags.VerticalVisible) != 0;
            }
        }

        [XmlIgnore]
        public bool BandsVisible
        {
            get
            {
                return (this.Flags & PublishParametersFlags.BandsOverrideVisibile) != 0;
            }
        }
        
        [XmlIgnore]
        public bool HidePrivateDataVisible
        {
            get
            {
                return (this.Flags & PublishParametersFlags.HidePrivateDataVisible) != 0;
            }
        }
        
        [XmlIgnore]
        public bool MeasureUnitsInColumnVisible
        {
            get
            {
                return (this.Flags & PublishParametersFlags.MeasureUnitsInColumnVisible) != 0;
            }
        }
        
        public PublishParametersItem()
        {
        }

        public PublishParametersItem(PublishParametersType SetType)
        {
            this.SetType = SetType;
        }
        
        /// <summary>
        /// Clamps ZoomFactor to 1..200: values at or below 0 become 1, and values above
        /// ZoomFactorMax become 200. Other fields are not checked.
        /// </summary>
        public void Validate()
        {
            if (this.ZoomFactor <= 0)
            {
                this.ZoomFactor = 1;
            }

            if (this.ZoomFactor > ZoomFactorMax)
            {
                this.ZoomFactor = ZoomFactorMax;
            }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
