/*
 * Holds one calibration profile's values, which XmlSerializer writes as the attributes Version,
 * Serial, LF and TSGC. State and CalFileOriginalPath stay out of the XML. Validate hands the two
 * correction factors, with their Min and Max constants, to CommonProc.Ensure; the gain and offset
 * limits are not used in this class. Clear restores the field defaults, and Clone returns a
 * shallow member copy.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Ralvidor.CommonData;

namespace Ralvidor.Calibration
{
    public class CalibrationProfileParameters : ICloneable
    {
        [XmlIgnore]
        public const float BandCorrectionLowPassMin = 10F;
        [XmlIgnore]
        public const float BandCorrectionLowPassMax = 1000F;
        [XmlIgnore]
        public const float TestSignalCorrectionGainMin = 0.001F;
        [XmlIgnore]
        public const float TestSignalCorrectionGainMax = 1000F;

        [XmlIgnore]
        public const float GainMin = -1000F;
        [XmlIgnore]
        public const float GainMax = 1000F;
        [XmlIgnore]
        public const float GainITMin = -1000F;
        [XmlIgnore]
        public const float GainITMax = 1000F;

        [XmlIgnore]
        public const float OffsetMin = -1000000F;
        [XmlIgnore]
        public const float OffsetMax = 1000000F;
        [XmlIgnore]
        public const float OffsetITMin = -1000000F;
        [XmlIgnore]
        public const float OffsetITMax = 1000000F;

        #region file data
        [XmlAttribute(AttributeName = "Version")]
        public int Version = 0;
        [XmlAttribute(AttributeName = "Serial")]
        public string FullSerialNumber = "";
        [XmlAttribute(AttributeName = "LF")]
        public float BandCorrectionLowPass = 1F;
        [XmlAttribute(AttributeName = "TSGC")]
        public float TestGainCorrection = 1F;
        #endregion

        [XmlIgnore]
        public AcquiredState State = AcquiredState.Empty;
        [XmlIgnore]
        public string CalFileOriginalPath = "";

        /// <summary>
        /// Only BandCorrectionLowPass and TestGainCorrection are checked; Version and
        /// FullSerialNumber pass through as they are.
        /// </summary>
        public void Validate()
        {
            CommonProc.Ensure(ref this.BandCorrectionLowPass, BandCorrectionLowPassMin, BandCorrectionLowPassMax);
            CommonProc.Ensure(ref this.TestGainCorrection, TestSignalCorrectionGainMin, TestSignalCorrectionGainMax);
        }
        /// <summary>
        /// CalFileOriginalPath is left unchanged, so a cleared profile still records where its file
        /// came from.
        /// </summary>
        public void Clear()
        {
            Version = 0;
            FullSerialNumber = "";
            BandCorrectionLowPass = 1F;
            TestGainCorrection = 1F;
            State = AcquiredState.Empty;
        }
        /// <summary>
        /// Copies each field directly, so the copy shares the same string instances.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
