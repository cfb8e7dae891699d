/*
 * Holds fixed count limits; the private one is visible only within this partial class.
 */
namespace Ralvidor.Hardware
{
    internal static partial class VersionResource
    {
        public const int CHANNELS_MAX = 80;
        public const int TABLE_ENTRIES_MAX = 80;
        private const int HARDWARECODE_TABLES_MAX = 11;
    }
}
