/*
 * Settings for Loreta export: a plugin directory located at runtime and a label flag, none of
 * which is saved. The mode is Output and Hidden plus Input or View. SetPluginPath_ moves the
 * object from searching for a plugin to a found path.
 */
using System.Xml.Serialization;
using Ralvidor.Extensions;

namespace Ralvidor.CommonData
{
    [XmlType("ParamsLoreta")]
    public class ExportTypeParametersLoreta : ExportTypeParametersBase
    {
        // === Properties & Fields ===

        [XmlIgnore]
        public bool FindPluginPath = true;

        [XmlIgnore]
        public string PluginPath;

        [XmlIgnore]
        public bool ExportLables = false;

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


        public ExportTypeParametersLoreta()
        {
            DataType = ForeignDataFileType.Loreta;
            return;
        }

        public ExportTypeParametersLoreta(string DefaultExtention)
            : base(ForeignDataFileType.Loreta, DefaultExtention)
        {
            return;
        }

        /// <summary>
        /// PluginPath is an out argument, so it is overwritten even when the lookup fails. Only on
        /// success are FindPluginPath cleared and label export switched on.
        /// </summary>
        public bool SetPluginPath_(string _pluginPath)
        {
            if (!AppService.GetChildDirectory(_pluginPath, "LORETA", out PluginPath))
                return false;
            FindPluginPath = false;
            ExportLables = true;
            return true;
        }
    }
}
