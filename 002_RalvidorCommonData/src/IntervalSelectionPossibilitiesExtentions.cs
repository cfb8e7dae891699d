/*
 * Interprets IntervalSelectionPossibilities values: whether a fixed interval is imposed, whether
 * the user may choose, and which selection mode a fixed value implies.
 */
namespace Ralvidor.CommonData
{
    public static class IntervalSelectionPossibilitiesExtentions
    {
        public static bool IsMandatory(this IntervalSelectionPossibilities mode)
        {
            // The value is mandatory when any bit of MandatoryMask is set.
            return ((ushort)mode & (ushort)IntervalSelectionPossibilities.MandatoryMask) > 0;
        }

        public static bool IsSomethingSelectable(this IntervalSelectionPossibilities mode)
        {
            // This is true only when no mandatory bit is set and the value is not None.
            return ((mode & IntervalSelectionPossibilities.MandatoryMask) == 0 && mode != IntervalSelectionPossibilities.None);
        }

        public static IntervalSelectionMode GetIntervalSelectionMode(this IntervalSelectionPossibilities mode)
        {
            // Only the three exact mandatory values map to a mode. Every other value, such as
            // Single or Multiple, gives None.
            switch (mode)
            {
                case IntervalSelectionPossibilities.MandatoryEntire:
                    return IntervalSelectionMode.Entire;
                case IntervalSelectionPossibilities.MandatoryScreen:
                    return IntervalSelectionMode.Screen;
                case IntervalSelectionPossibilities.MandatoryInterval:
                    return IntervalSelectionMode.Markers;
            }
            return IntervalSelectionMode.None;
        }
    }
}
