/*
 * Settings for EDF export: whether annotations are written and which format mode is used, with
 * Plus as the default. It reports Auto and Hidden plus Input or View, according to raw data mode.
 */
using System.Xml.Serialization;
using Ralvidor.Extensions;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsEDF")]
    public class ExportTypeParametersEDF : ExportTypeParametersBaseEx
    {
        // === Properties & Fields ===

        [XmlAttribute(AttributeName = "Annotations")]
        public bool AnnotationsEnabled = true;

        [XmlAttribute(AttributeName = "Mode")]
        public EDFFormatMode FormatMode = EDFFormatMode.Plus;

        // === Methods ===

        public override SimpleExportMode GetSimpleExportMode()
        {
            SimpleExportMode mode = SimpleExportMode.Auto | SimpleExportMode.Hidden;
            if (RawDataModeEnabled)
                mode |= SimpleExportMode.Input;
            else
                mode |= SimpleExportMode.View;
            return mode;
        }

        public ExportTypeParametersEDF()
        {
            DataType = ForeignDataFileType.EDF;
            return;
        }

        public ExportTypeParametersEDF(string DefaultExtention)
            : base(ForeignDataFileType.EDF, DefaultExtention)
        {
            return;
        }

        /// <summary>
        /// Does not call base.SetDefaults, so ADCDataMode and DecodeADChannels keep their current
        /// values. Unlike the base class, it leaves the extra-high filter off, at 2000.
        /// </summary>
        public override void SetDefaults()
        {
            AnnotationsEnabled = true;
            FormatMode = EDFFormatMode.Plus;
            ExtraHighFilterValue = 2000;
            ExtraHighFilterEnabled = false;
            return;
        }
    }
}
