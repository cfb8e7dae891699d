/*
 * Event data for an external context request: the mode, the index of the target object, a channel
 * enumeration ID, a collapsed offset and an X, Y point.
 */
using System;

namespace Ralvidor.CommonData
{
    public class ExternalContextEventArgs : System.EventArgs
    {
        public ExternalContextEventArgs(ExternalContextMode Mode, int ObjectIndex, int ChannelEnumID, long CollapsedOffset, int X, int Y) : base()
        {
            this.Mode = Mode;
            this.ObjectIndex = ObjectIndex;
            this.ChannelEnumID = ChannelEnumID;
            this.CollapsedOffset = CollapsedOffset;
            this.X = X;
            this.Y = Y;
        }

        public ExternalContextMode Mode;
        public int ObjectIndex;
        public int X;
        public int Y;
        public int ChannelEnumID;
        public long CollapsedOffset;
    }
}
