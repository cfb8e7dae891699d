/*
 * Event data for media playback control: a broadcast mode, a collapsed offset and a speed factor.
 * ToString shows the mode and the offset as 'Mode C=offset'.
 */
using System;

namespace Ralvidor.CommonData
{
    public class MediaBroadcastEventArgs : System.EventArgs
    {
        public MediaBroadcastEventArgs() : base()
        {
            BroadcastMode = MediaBroadcastMode.None;
            CollapsedOffset = 0;
            SpeedFactor = 1.0;
        }

        public MediaBroadcastEventArgs(MediaBroadcastMode BroadcastMode, Int64 CollapsedOffset) : base()
        {
            this.BroadcastMode = BroadcastMode;
            this.CollapsedOffset = CollapsedOffset;
            // This overrides the field initializer's 1.0, so events built with a mode and an
            // offset carry a speed factor of 0 unless the caller sets it.
            this.SpeedFactor = 0.0;
        }

        /// <summary>
        /// Media broadcast mode
        /// Плей, пауза, быстрая прокрутка, остановка
        /// </summary>
        public MediaBroadcastMode BroadcastMode;

        public long CollapsedOffset;

        public double SpeedFactor = 1.0;

        public override string ToString()
        {
            return BroadcastMode.ToString() + " C=" + CollapsedOffset.ToString();
        }
    }
}
