/*
 * Settings for sLoreta export with no fields of its own. It reports Output and Hidden, plus Input
 * when raw data mode is on or View otherwise. Only the typed constructor runs the base per-format
 * defaults.
 */
using System.Xml.Serialization;
using Ralvidor.Extensions;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsSLoreta")]
    public class ExportTypeParametersSLoreta : ExportTypeParametersBase
    {
        // === Properties & Fields ===

        // === Methods ===

        public override SimpleExportMode GetSimpleExportMode()
        {
            SimpleExportMode mode = SimpleExportMode.Output | SimpleExportMode.Hidden;
            if (RawDataModeEnabled)
                mode |= SimpleExportMode.Input;
            else
                mode |= SimpleExportMode.View;
            return mode;
        }

        public ExportTypeParametersSLoreta()
        {
            DataType = ForeignDataFileType.sLoreta;
            return;
        }

        public ExportTypeParametersSLoreta(string DefaultExtention)
            : base(ForeignDataFileType.sLoreta, DefaultExtention)
        {
            return;
        }
    }
}
