/*
 * Event data for a hover timer: the gallery selector it concerns and whether preview mode is on.
 */
using Ralvidor.Essentials;
using System;

namespace Ralvidor.CommonData
{
    public class HoverTimerEventArgs : EventArgs
    {
        public GallerySelectorID SelectorID;
        public bool PreviewMode;

        public HoverTimerEventArgs(GallerySelectorID SelectorID, bool PreviewMode) : base()
        {
            this.SelectorID = SelectorID;
            this.PreviewMode = PreviewMode;
        }
    }
}
