/*
 * Settings for BrainLoc export with no fields of its own. It reports Intervals and Hidden, plus
 * Input when raw data mode is on or View otherwise. Only the typed constructor runs the base
 * per-format defaults.
 */
using System.Xml.Serialization;
using Ralvidor.Extensions;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsBrainLoc")]
    public class ExportTypeParametersBrainLoc : ExportTypeParametersBase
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


        public ExportTypeParametersBrainLoc()
        {
            DataType = ForeignDataFileType.BrainLoc;
            return;
        }

        public ExportTypeParametersBrainLoc(string DefaultExtention)
            : base(ForeignDataFileType.BrainLoc, DefaultExtention)
        {
            return;
        }
    }
}
