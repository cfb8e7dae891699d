/*
 * Settings for CSV export: a column divider and an optional decimal separator. The mode is Output
 * and Hidden plus Input or View, according to raw data mode. Only the typed constructor runs the
 * base per-format defaults.
 */
using System.Xml.Serialization;
using Ralvidor.Extensions;
using CommonTools;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsCSV")]
    public class ExportTypeParametersCSV : ExportTypeParametersBaseEx
    {
        // === Properties & Fields ===

        [XmlIgnore]
        public const string DecimalSeparatorDefault = ".";

        [XmlAttribute(AttributeName = "DecimalSeparator")]
        public string DecimalSepatorOverride = null;

        [XmlIgnore]
        public const string DividerDefault = ";";

        [XmlAttribute(AttributeName = "Divider")]
        public string Divider = DividerDefault;


        public override SimpleExportMode GetSimpleExportMode()
        {
            SimpleExportMode mode = SimpleExportMode.Output | SimpleExportMode.Hidden;
            if (RawDataModeEnabled)
                mode |= SimpleExportMode.Input;
            else
                mode |= SimpleExportMode.View;
            return mode;
        }

        public ExportTypeParametersCSV()
        {
            DataType = ForeignDataFileType.CSV;
            return;
        }

        public ExportTypeParametersCSV(string DefaultExtention)
            : base(ForeignDataFileType.CSV, DefaultExtention)
        {
        }
    }
}
