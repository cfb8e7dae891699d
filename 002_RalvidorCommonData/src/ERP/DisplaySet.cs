/*
 * Pairs a display device name with its DEVMODE. Equality and the hash both use only refresh
 * frequency, height and width, so two devices running the same mode compare equal.
 */
namespace Ralvidor.CommonData.ERP
{
    using Ralvidor.Win32API;

    internal class DisplaySet
    {
        public string DisplayDevice { get; set; }

        public Win32.DEVMODE DeviceMode { get; set; }

        public override string ToString() { return DisplayDevice + " " + DeviceMode.dmPelsHeight + " " + DeviceMode.dmPelsWidth + " " + DeviceMode.dmDisplayFrequency; }

        public override bool Equals(object obj)
        {
            var toCompare = obj as DisplaySet;

            if (toCompare == null)
            {
                return false;
            }

            // DisplayDevice is ignored, so the same mode on different monitors counts as equal.
            return toCompare.DeviceMode.dmDisplayFrequency == this.DeviceMode.dmDisplayFrequency && toCompare.DeviceMode.dmPelsHeight == this.DeviceMode.dmPelsHeight && toCompare.DeviceMode.dmPelsWidth == this.DeviceMode.dmPelsWidth;
        }

        public override int GetHashCode()
        {
            // XOR of the same three fields keeps equal objects on equal hashes.
            return DeviceMode.dmDisplayFrequency ^ DeviceMode.dmPelsHeight ^ DeviceMode.dmPelsWidth;
        }
    }
}
