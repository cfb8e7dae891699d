/*
 * Settings for the Test format with no fields of its own. It reports Intervals and Hidden, plus
 * Input or View, according to raw data mode. The base capability rules give Test the widest
 * options, including several intervals.
 */
using System.Xml.Serialization;
using Ralvidor.Extensions;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsTest")]
    public class ExportTypeParametersTest : ExportTypeParametersBase
    {
        // === Properties & Fields ===

        // === Methods ===

        public override SimpleExportMode GetSimpleExportMode()
        {
            SimpleExportMode mode = SimpleExportMode.Intervals | SimpleExportMode.Hidden;
            if (RawDataModeEnabled)
                mode |= SimpleExportMode.Input;
            else
                mode |= SimpleExportMode.View;
            return mode;
        }


        public ExportTypeParametersTest()
        {
            DataType = ForeignDataFileType.Test;
            return;
        }

        public ExportTypeParametersTest(string DefaultExtention)
            : base(ForeignDataFileType.Test, DefaultExtention)
        {
            return;
        }
    }
}
