/*
 * Settings for MDFX export, with a saved sampling-rate override and a media flag. Unlike the other
 * formats, the mode is fixed at Raw and View whatever RawDataModeEnabled says.
 */
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsMDFX")]
    public class ExportTypeParametersMDFX : ExportTypeParametersBase
    {
        // === Properties & Fields ===

        [XmlAttribute(AttributeName = "OverrideSamplingRate")]
        public int OverideSamplingRate = 0;

        public override SimpleExportMode GetSimpleExportMode()
        {
            return SimpleExportMode.Raw | SimpleExportMode.View;
        }

        [XmlAttribute(AttributeName = "MediaEnabled")]
        public bool MediaExportEnabled = true;

        public ExportTypeParametersMDFX()
        {
            DataType = ForeignDataFileType.MDFX;
            return;
        }

        public ExportTypeParametersMDFX(string DefaultExtention)
            : base(ForeignDataFileType.MDFX, DefaultExtention)
        {
        }
    }
}
