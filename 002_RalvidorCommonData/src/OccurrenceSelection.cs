/*
 * Holds one text occurrence with its type and a start and stop offset, either as a range or as a
 * single point.
 */
namespace Ralvidor.CommonData
{
    public struct OccurrenceSelection
    {
        public GlobalOccurrenceType GlobalType;
        public string Text;
        public long ExpandedOffsetStart;
        public long ExpandedOffsetStop;

        public OccurrenceSelection(GlobalOccurrenceType GlobalType, string Text, long ExpandedOffsetStart, long ExpandedOffsetStop)
        {
            this.GlobalType = GlobalType;
            this.Text = Text;
            this.ExpandedOffsetStart = ExpandedOffsetStart;
            this.ExpandedOffsetStop = ExpandedOffsetStop;
        }
        /// <summary>
        /// Point form: the stop offset is set to 0, so a stop of 0 is what this constructor
        /// produces.
        /// </summary>
        public OccurrenceSelection(GlobalOccurrenceType OccType, string Text, long ExpandedOffset)
        {
            this.GlobalType = OccType;
            this.Text = Text;
            this.ExpandedOffsetStart = ExpandedOffset;
            this.ExpandedOffsetStop = 0;
        }
        public override string ToString()
        {
            return GlobalType.ToString() + " " + Text + " " + ExpandedOffsetStart.ToString() + " " + ExpandedOffsetStop.ToString();
        }
    }
}
