namespace Ralvidor.CommonData
{
    /// <summary>
    /// структура описывает пути к запускаемым файлам и некоторые константы.
    /// </summary>
    public class LoretaConst
    {
        /// <summary>
        /// имя для работы через COM
        /// </summary>
        public const string LORETA_APPLICATION_NAME = "LORETA-KEY Viewer 04";

        public const string LORETA = "LORETA";
        /// <summary>
        /// Paths are relative, each joined to the tool's install folder; the file names must match
        /// what that tool ships.
        /// </summary>
        public const string ElCoord = @"030-ElCoord\TalElCM01.exe";
        public const string TransfMat = @"070-TransfMat\LORETAoperator1.exe";
        public const string Voltage2LORETA = @"081-Voltage2LORETA\Voltage2LORETA.exe";
        public const string LORETAviewer = @"091-LORETAviewer&3Dsurf\LORETA_KEY_Viewer02.exe";
        /// <summary>
        /// File extensions for the intermediate files passed between the tool's steps.
        /// </summary>
        public const string TalExt = ".xyz";
        public const string TMExt = ".tm";
        public const string ViewerExt = ".lor";
    }
}
