/*
 * Carries the settings of an ERP stimulation session as public properties and moves them to and
 * from XML text through the serializer returned by XmlSerializerService; Parse and ToString are
 * the two ends of that round trip.
 */
using Ralvidor.CommonData.XmlSerialization;
using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;


namespace Ralvidor.CommonData
{
    [Serializable]
    public class ERPSessionParameters
    {
        private Scenario _Scenario;
        public string DisplayName { get; set; }
        public int DrawingSensorSignalAreaDurationInMilliseconds { get; set; }
        public bool DrawSensorSignalAreaWithEveryVisualStimulus { get; set; }
        public string FileName { get; set; }
        public RectangleF ImageArea { get; set; }
        public int ImageDelay { get; set; }
        public double ImageScaling { get; set; }
        public bool AudioExclusiveModeEnabled { get; set; }
        public PhotoSensor PhotoSensorSettings { get; set; }
        public ushort TestTrialAmount { get; set; }
        public Scenario Scenario { get { return _Scenario; } set { _Scenario = value; } }
        public RectangleF SensorSignalArea { get; set; }
        public int SoundDelay { get; set; }
        public int WindowHeight { get; set; }
        public int WindowWidth { get; set; }
        /// <summary>
        /// StringReader throws on null text and the serializer throws on malformed XML; nothing is
        /// caught here.
        /// </summary>
        public static ERPSessionParameters Parse(string xml)
        {
            ERPSessionParameters result = null;
            using (System.IO.StringReader stringReader = new StringReader(xml))
            {
                result = (ERPSessionParameters)XmlSerializerService.GetXmlSerializer<ERPSessionParameters>().Deserialize(stringReader);
            }
            return result;
        }

        /// <summary>
        /// Returns the whole object as XML rather than a display text, so its output is what Parse
        /// expects as input.
        /// </summary>
        public override string ToString()
        {
            string result = null;
            using (System.IO.StringWriter stringWriter = new StringWriter())
            {
                XmlSerializerService.GetXmlSerializer<ERPSessionParameters>().Serialize(stringWriter, this);
                result = stringWriter.ToString();
            }
            return result;
        }


        public bool SaveErpLog { get; set; }
        public int CountCalibrationStimuls { get; set; }
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object during
        /// Parse.
        /// </summary>
        public ERPSessionParameters() { }
        public bool UseFixedSoundDelay { get; set; }
        public string LogFileName { get; set; }
        public bool SeparatePC { get; set; }
        public string SeparateIP { get; set; }
    }
}
