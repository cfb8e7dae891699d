/*
 * Settings for binary export. The reported mode is always Raw and Binary, plus Input when raw data
 * mode is on or View otherwise. The parameterless constructor only sets DataType; the typed one
 * also runs the per-format defaults.
 */
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsBinary")]
    public class ExportTypeParametersBinary : ExportTypeParametersBaseEx
    {
        public override SimpleExportMode GetSimpleExportMode()
        {
            SimpleExportMode mode = SimpleExportMode.Raw | SimpleExportMode.Binary;
            if (RawDataModeEnabled)
                mode |= SimpleExportMode.Input;
            else
                mode |= SimpleExportMode.View;
            return mode;
        }

        public ExportTypeParametersBinary()
        {
            DataType = ForeignDataFileType.Bin;
        }

        public ExportTypeParametersBinary(string DefaultExtention)
            : base(ForeignDataFileType.Bin, DefaultExtention)
        {
            return;
        }

    }
}
