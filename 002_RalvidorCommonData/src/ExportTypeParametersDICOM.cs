/*
 * Settings for DICOM export. Image size is saved as Width and Height, and patient name and
 * descriptions are runtime only. SetDefaults and Validate just delegate, so the base capability
 * rules, such as MandatoryScreen intervals, apply unchanged.
 */
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{

    [XmlType("ParamsDicom")]
    public class ExportTypeParametersDICOM : ExportTypeParametersBase
    {
        // === Properties & Fields ===

        [XmlAttribute(AttributeName = "Width")]
        public int ImageWidth { get; set; } = 1280;

        [XmlAttribute(AttributeName = "Height")]
        public int ImageHeight { get; set; } = 720;

        [XmlIgnore]
        public string PatientName { get; set; } = "";

        [XmlIgnore]
        public string Descriptions { get; set; } = "";


        public ExportTypeParametersDICOM(string DefaultExtention)
            : base(ForeignDataFileType.Dicom, DefaultExtention)
        {
        }

        public ExportTypeParametersDICOM()
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
        }

        public override void Validate()
        {
            base.Validate();
        }
    }
}
