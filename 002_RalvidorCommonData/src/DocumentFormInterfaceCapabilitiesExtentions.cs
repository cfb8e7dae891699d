/*
 * Extension predicates that each read part of a GlobalInterfaceCapabilities bit set, so callers
 * can ask about one mode or page without masking by hand. Every test except IsStandardMode is
 * nonzero against a single flag, so one value can answer true for several modes at once.
 */
namespace Ralvidor.CommonData 
{
    public static class DocumentFormInterfaceCapabilitiesExtentions 
    {
        /// <summary>
        /// If a flag spans several bits, any one of them makes the result true.
        /// </summary>
        public static bool IsViewerMode(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.ViewerMode) != 0;
        }

        public static bool IsBiofeedbackMode(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.BiofeedbackMode) != 0;
        }

        public static bool IsAmbulatoryMode(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.AmbulatoryMode) != 0;
        }

        public static bool IsPSGMode(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.PSGMode) != 0;
        }

        public static bool IsStandardMode(this GlobalInterfaceCapabilities caps) {
            // This is true only when none of the PSG, ambulatory and biofeedback bits is set.
            // Viewer mode and the page flags don't affect it, so a viewer-mode value can still be
            // standard.
            return (caps & (GlobalInterfaceCapabilities.PSGMode | GlobalInterfaceCapabilities.AmbulatoryMode | GlobalInterfaceCapabilities.BiofeedbackMode)) == 0;
        }

        public static bool IsAmbulatoryPageAvailable(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.AmbulatoryPageAvailable_) != 0;
        }

        public static bool IsVideoPageAvailable(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.VideoPageAvailable) != 0;
        }

        public static bool IsTrendsPageAvailable(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.TrendsPageAvailable) != 0;
        }

        public static bool IsComponentsPageAvailable(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.ComponentsPageAvailable) != 0;
        }

        public static bool IsVideoFunctionAvailable(this GlobalInterfaceCapabilities caps) {
            return (caps & GlobalInterfaceCapabilities.VideoFunctionAvailable) != 0;
        }

    }

} // namespace Ralvidor.CommonData
