/*
 * Settings for WinHRV export, serialized under 'ParamsWinHRV'; both constructors set DataType to
 * WinHRV. It returns the same fixed export flags as WinEEG. It also carries a UID, stored as the
 * 'UID' attribute, which it exposes through IUIDProvider.
 */
using Ralvidor.Essentials;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsWinHRV")]
    public class ExportTypeParametersWinHRV : ExportTypeParametersBase, IUIDProvider
    {
        public ExportTypeParametersWinHRV() : base()
        {
            DataType = ForeignDataFileType.WinHRV;
        }
        //-------------------
        //  SPECIFIC FIELDS
        //-------------------
        [XmlAttribute(AttributeName = "UID")]
        public UID uid = (UID)990;

        //-----------------------
        //  COMMON JOBS
        //-----------------------
        public ExportTypeParametersWinHRV(string DefaultExtention) : base(ForeignDataFileType.WinHRV, DefaultExtention)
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

        //-----------------------
        //  SPECIFIC PART
        //-----------------------
        public UID GetUID()
        {
            return uid;
        }

        public void SetUID(UID uid)
        {
            // Replaces the value that is serialized as the 'UID' attribute and that GetUID
            // returns.
            this.uid = uid;
        }

    }
}
