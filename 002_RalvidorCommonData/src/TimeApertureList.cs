/*
 * Builds and holds, in shared static state, the list of time apertures offered for trend display.
 * SetTimeApertureMdoes stores which mode groups (Sweep, Factor, AEEGFactor) are wanted and whether
 * the extended entries are added. These flags take effect only when ValidateStandardApertures next
 * rebuilds the list, and GetList forces that rebuild on every call. Until modes are set, Modes is
 * None and a rebuild yields an empty list. Aperture seconds are written as products, e.g. 10 * 60
 * * 60 = 36000 s.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Список масштабов времени.
    /// </summary>
    public static class TimeApertureList
    {
        /// <summary>
        /// Only stores the flags. The existing Items are not rebuilt here, so call GetList or
        /// ValidateStandardApertures afterwards.
        /// </summary>
        public static void SetTimeApertureMdoes(TrendTimeApertureMode Modes,bool ExtendedModesEnabled)
        {
            TimeApertureList.Modes = Modes;
            TimeApertureList.ExtendedModesEnabled = ExtendedModesEnabled;
        }

        public static List<TrendTimeAperture> GetList()
        {
            ValidateStandardApertures(true);
            return Items;
        }

        /// <summary>
        /// Reads Items as last built, without rebuilding. An index outside 0..Count-1 yields null.
        /// </summary>
        public static TrendTimeAperture GetTimeAperture(int Index)
        {
            if (Index >= 0 && Index < Items.Count)
            {
                return Items[Index];
            }
            return null;
        }

        /// <summary>
        /// Rebuilds Items from Modes when ForceSetDefaultsEnabled is true or the list is null or
        /// empty; otherwise the current list is kept. TimeLineLayoutParameters passes false, so it
        /// sees the list as last built. Groups are appended in the order Sweep, Factor, AEEGFactor,
        /// each tested as a flag in Modes, so several groups can share one list.
        /// </summary>
        public static void ValidateStandardApertures(
          bool ForceSetDefaultsEnabled)
        {
            if (Items == null || Items.Count == 0 || ForceSetDefaultsEnabled)
            {
                // A new list object replaces the old one, so a caller still holding the previous
                // list keeps the old entries.
                Items = new List<TrendTimeAperture>();

                if ((Modes & TrendTimeApertureMode.Sweep)>0)
                { 
                    // The entries 0 and -1 are not timed values. TimeLineLayoutParameters widens a
                    // sweep request of zero or less to its total seconds, and skips -1 when
                    // matching requests against this list.
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 0, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, -1, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 10 * 60 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 5 * 60 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 2 * 60 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 1 * 60 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 30 * 60, false));
                // The extended sweep entries run from 10 minutes (600 s) down to 1 s.
                if (ExtendedModesEnabled)
                {
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 10 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 3 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 48, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 30, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 13, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 10, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 5, false));
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Sweep, 1, false));
                }
            }
                if ((Modes & TrendTimeApertureMode.Factor) > 0)
                {
                    // The Factor entries run from 1 hour (3600 s) down to 0.2 s. These ends equal
                    // ApertureFactorMax and ApertureFactorMin as set in
                    // TimeLineLayoutParameters.Validate.
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, -1, false));
                    if (ExtendedModesEnabled)
                    {
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 1 * 60 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 30 * 60, false));
                }
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 10 * 60, false));
                Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 4 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 2 * 60, false));
                    if (ExtendedModesEnabled)
                    {
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 1 * 60, false));
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 30, false));
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 10, false));
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 5, false));
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 3, false));
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 2, false));
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 1, false));
                        Items.Add(new TrendTimeAperture(TrendTimeApertureMode.Factor, 0.2, false));
                    }
                }
                if ((Modes & TrendTimeApertureMode.AEEGFactor) > 0)
                {
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.AEEGFactor, -1, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.AEEGFactor, 10 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.AEEGFactor, 4 * 60, false));
                    Items.Add(new TrendTimeAperture(TrendTimeApertureMode.AEEGFactor, 2 * 60, false));
                }
            }

            // Caps the list at 10 * 4 = 40 entries by dropping the tail. With every group and the
            // extended entries the list holds 16 sweep, 14 factor and 4 AEEGFactor entries, 34 in
            // all, so the cap does not trim the present entries.
            int Count = 10 * 4;

            if (Items.Count > 0)
            {
                if(Items.Count > Count)
                    Items.RemoveRange(Count, Items.Count-Count);
            }
        }

        /// <summary>
        /// Public and static, so all readers share one list. It stays null until the first rebuild.
        /// </summary>
        public static List<TrendTimeAperture> Items = null;

        private static TrendTimeApertureMode Modes = TrendTimeApertureMode.None;
        private static bool ExtendedModesEnabled = false;
    }
}
