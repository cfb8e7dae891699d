/*
 * Adds filter and ADC options shared by the binary, CSV and EDF formats. The constructors only
 * forward to the base, and SetDefaults resets just these four fields to their starting values,
 * except that it turns the filter on.
 */
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{

    [XmlType("ParamsBaseEx")]
    public class ExportTypeParametersBaseEx : ExportTypeParametersBase
    {
        // === Properties & Fields ===

        [XmlAttribute(AttributeName = "ExtraHighEnabled")]
        public bool ExtraHighFilterEnabled;

        /// <summary>
        /// Starts at 2000 with the filter off. SetDefaults keeps 2000 but enables the filter.
        /// </summary>
        [XmlAttribute(AttributeName = "ExtraHighValue")]
        public int ExtraHighFilterValue = 2000;

        [XmlAttribute(AttributeName = "ADCDataMode")]
        public bool ADCDataMode = false;

        [XmlAttribute(AttributeName = "DecodeADChannels")]
        public bool DecodeADChannels = true;


        public ExportTypeParametersBaseEx()
            : base()
        {
        }

        public ExportTypeParametersBaseEx(ForeignDataFileType DataType, string DefaultExtention)
            : base(DataType, DefaultExtention)
        {
        }

        public override void SetDefaults()
        {
            ExtraHighFilterValue = 2000;
            ExtraHighFilterEnabled = true;
            ADCDataMode = false;
            DecodeADChannels = true;
        }

    }
}
