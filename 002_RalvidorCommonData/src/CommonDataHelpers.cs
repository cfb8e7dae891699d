/*
 * Small value types and extension predicates used across the common data library. The value types
 * are disk space figures with a validity test, print side settings and named session info fields.
 * The predicates classify enum values of occurrence types, view operations, view modes, record
 * switch states and service modes. Most of them test bit masks, and the others compare against
 * fixed sets of values. The list helper picks an element through CommonProc's shared, locked
 * random generator.
 */
using System.Drawing;

namespace Ralvidor.CommonData 
{
    public struct DiskSpaceDescription 
    {
        public long TotalBytes;
        public long FreeBytes;

        public DiskSpaceDescription(long TotalBytes, long FreeBytes) {
            this.TotalBytes = TotalBytes;
            this.FreeBytes = FreeBytes;
        }

        /// <summary>
        /// Total must be positive and at least the free amount: (100, 40) is valid, while (40, 100)
        /// and Invalid's (0, 0) are not.
        /// </summary>
        public bool Valid { 
            get {
                return (TotalBytes >= FreeBytes) && (TotalBytes > 0);
            }
        }

        public static DiskSpaceDescription Invalid {
            get {
                return new DiskSpaceDescription(0, 0);
            }
        }
    }

    public static class OccurrenceTypeExtentions 
    {
        /// <summary>
        /// Only the seven listed types count as intervals, and any other value gives false.
        /// </summary>
        public static bool IsIntervalEntity(this GlobalOccurrenceType type) {
            switch (type) {
                case GlobalOccurrenceType.Artifact:
                case GlobalOccurrenceType.Epoch:
                case GlobalOccurrenceType.FilterZone:
                case GlobalOccurrenceType.Markers:
                case GlobalOccurrenceType.SleepStages:
				case GlobalOccurrenceType.MediaLayout:
				case GlobalOccurrenceType.VideoSync:
                return true;
            }
            return false;
        }

        public static bool IsSimpleLabel(this GlobalOccurrenceType type) {
            // Tests bits 0x10 through 0x80 of the numeric value: 0x12 gives true, while 0x05 and
            // 0x100 give false.
            return ((uint)type & 0xF0) != 0;
        }
    }

    public static class ViewOperationExtentions 
    {
        public static bool IsRepeatable(this ViewOperationEx viewOp) {
            // Each flag must be present with all of its bits, and either of the two move
            // operations is enough.
            return ((viewOp & (ViewOperationEx.DashboardMenuMoveByScreen)) == ViewOperationEx.DashboardMenuMoveByScreen) 
                || ((viewOp & (ViewOperationEx.DashboardMenuMoveBySecond)) == ViewOperationEx.DashboardMenuMoveBySecond);
        }
    }

    public struct PrintSideDescription 
    {
        public bool Enabled;
        public Rectangle Rect;
        public SideTextType PrimaryTextType;
        public SideTextType SecondaryTextType;

        /// <summary>
        /// A struct constructor must assign every field, so a side starts with an empty rectangle
        /// and no text types.
        /// </summary>
        public PrintSideDescription(bool Enabled) {
            this.Enabled = Enabled;
            Rect = Rectangle.Empty;
            PrimaryTextType = SideTextType.None;
            SecondaryTextType = SideTextType.None;
        }
    }

    public static class ParametersExtensions 
    {
        public static bool IsUnifiedPlots(this GlobalSubViewMode subviewmode) {
            // Either the vertical or the unified chart bit is enough.
            return (subviewmode & (GlobalSubViewMode.ChartsVertical | GlobalSubViewMode.ChartsUnified)) != 0;
        }

        public static bool IsCharts(this GlobalProcessingViewMode viewmode) {
            return (viewmode & GlobalProcessingViewMode.PlotsMask) != 0;
        }

        public static bool IsTopos(this GlobalProcessingViewMode viewmode) {
            return (viewmode & GlobalProcessingViewMode.ToposMask) != 0;
        }

        public static bool IsTables(this GlobalProcessingViewMode viewmode) {
            return (viewmode & GlobalProcessingViewMode.TablesMask) != 0;
        }

        public static bool IsCharts(this GlobalSubViewMode viewmode) {
            return (viewmode & GlobalSubViewMode.ChartsMask) != 0;
        }

        public static bool IsTopos(this GlobalSubViewMode viewmode) {
            return (viewmode & GlobalSubViewMode.ToposMask) != 0;
        }
    }

    public static class RecordSwitchStateExtentions 
    {
        public static bool IsRecording( this RecordSwitchState state ) {
            // The settled recording state and the switch into it both count.
            return ((state == RecordSwitchState.Recording) || (state == RecordSwitchState.SwitchedToRecording));
        }
    }

    public static class ConstExtensions 
    {
        public static bool IsInteractive(this ServiceOccurrenceMode Mode) 
        {
            switch (Mode) 
            {
                case ServiceOccurrenceMode.MeasureInterval:
                case ServiceOccurrenceMode.Comb:
                case ServiceOccurrenceMode.SelectedInterval:
                    return true;
                default:
                    return false;
            }
        }
    }

    public struct SessionInfoField 
    {
        public SessionInfoFieldID ID;
        public string Name;
        public string Value;

        public SessionInfoField(SessionInfoFieldID ID, string Name, string Value) {
            this.ID = ID;
            this.Name = Name;
            this.Value = Value;
        }

        /// <summary>
        /// Name and Value start as empty strings rather than null.
        /// </summary>
        public SessionInfoField(SessionInfoFieldID ID) {
            this.ID = ID;
            this.Name = "";
            this.Value = "";
        }
    }

    public static class ListExtensions
    {
        /// <summary>
        /// An element picked at random, each with the same chance.
        /// </summary>
        public static T GetRandomFromList<T>(this System.Collections.Generic.List<T> list)
        {
            // GetRandom returns an index in [0, Count) under a lock on the shared generator. An
            // empty list gets index 0, and the indexer throws.
            return list[CommonProc.GetRandom(list.Count)];
        }
    }
} // namespace Ralvidor.CommonData
