/*
 * Settings for WinEEG export, serialized under the XML type name 'ParamsWinEEG'; both constructors
 * set DataType to WinEEG. The export mode is a fixed set of flags: Input and View, time, and both
 * baseline options. Text and channel selection are left out.
 */
using Ralvidor.Essentials;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsWinEEG")]
    public class ExportTypeParametersWinEEG : ExportTypeParametersBase
    {
        public ExportTypeParametersWinEEG() : base()
        {
            DataType = ForeignDataFileType.WinEEG;
        }
        //-----------------------
        //  COMMON JOBS
        //-----------------------
        public ExportTypeParametersWinEEG(string DefaultExtention) : base(ForeignDataFileType.WinEEG, DefaultExtention)
        {
        }

        public override SimpleExportMode GetSimpleExportMode()
        {
            const SimpleExportMode flags =
                // Enable multiple states
                SimpleExportMode.Input |
                SimpleExportMode.View |
                // Disable text and channels selection
                // Enable others
                SimpleExportMode.Time |
                SimpleExportMode.ExcludeBaseLine |
                SimpleExportMode.IncludeSignalBaseLine;

            return flags;
        }
    }
}
