/*
 * Settings for text export, serialized under the XML type name 'ParamsText'. The parameterless
 * constructor, which XmlSerializer needs, sets DataType to Text. The header option is stored as
 * the 'Header' attribute.
 */
using Ralvidor.Essentials;
using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsText")]
    public class ExportTypeParametersText : ExportTypeParametersBaseEx
    {
        public ExportTypeParametersText() : base()
        {
            DataType = ForeignDataFileType.Text;
        }
        //-------------------
        //  SPECIFIC FIELDS
        //-------------------
        [XmlAttribute(AttributeName = "Header")]
        public bool HeaderEnabled = true;

        //-----------------------
        //  COMMON JOBS
        //-----------------------
        public ExportTypeParametersText(String DefaultExtention) : base(ForeignDataFileType.Text, DefaultExtention)
        {
        }

        public override SimpleExportMode GetSimpleExportMode()
        {
            // Text, channel and time choices are always offered. Input is added when raw data mode
            // is on and View otherwise; the two are never combined.
            SimpleExportMode result = SimpleExportMode.Text | SimpleExportMode.Channels | SimpleExportMode.Time;
            if (RawDataModeEnabled)
            {
                result |= SimpleExportMode.Input;
            }
            else
            {
                result |= SimpleExportMode.View;
            }
            return result;
        }
    }
}
