/*
 * Delays a gallery hover selection. A Windows Forms timer is started for the item passed in or,
 * when that item is null, for a reserved fallback item. On its first tick the timer stops and
 * raises EventHoverItemSelected once, with the selector and whether the item was a preview. Leash
 * must be called to connect the tick handler, and Unleash disconnects it.
 */
using System;
using System.Threading;

namespace Ralvidor.CommonData
{
    class HoverDelayTimer
    {
        #region Preview item

        object previewItem;
        bool previewItemAssigned = false;

        public bool PreviewItemAssigned
        {
            get { return this.previewItemAssigned; }
        }

        public void SetPreviewItem(object Item) { previewItem = Item; previewItemAssigned = true; }

        public object GetPreviewItem() { return this.previewItem; }

        public void ForgetPreviewItem() { this.previewItem = null; this.previewItemAssigned = false; }
        #endregion
        #region Reserved item

        object reservedItem;
        bool reservedItemAssigned = false;

        public bool ReservedItemAssigned
        {
            get { return reservedItemAssigned; }
        }


        public void SetReservedItem(object Item) { this.reservedItem = Item; this.reservedItemAssigned = true; }

        public void ForgetReservedItem() { this.reservedItem = null; this.reservedItemAssigned = false; }
        #endregion

        #region Constructor

        /// <summary>
        /// A Windows Forms timer, so ticks arrive on the thread that runs the message loop.
        /// </summary>
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        GallerySelectorID SelectorID = GallerySelectorID.NotchFilter;
        
        public HoverDelayTimer() {
            timer.Enabled = false;
            timer.Interval = 100;
        }


        public void Leash()
        { timer.Tick += new EventHandler(OnHoverDelayTimerTick); }

        public void Unleash()
        { timer.Tick -= new EventHandler(OnHoverDelayTimerTick); }

        #endregion

        public bool PreviewMode { get; private set; }

        /// <summary>
        /// A null item falls back to the reserved item in non-preview mode and does nothing if none
        /// is reserved; a real item is started in preview mode.
        /// </summary>
        public void SwitchGalleryItem( GallerySelectorID SelID, int Interval, object item )
        {
            SelectorID = SelID;

            if( item == null ) {
                this.previewItem = this.reservedItem;
                this.previewItemAssigned = this.reservedItemAssigned;
                if( previewItemAssigned ) Launch( false, Interval );
                else return;
            }
            else {
                previewItem = item;
                previewItemAssigned = true;
                Launch( true, Interval );
            }

        }

        /// <summary>
        /// Any pending tick is cancelled first; an Interval of 0 only records the mode and starts
        /// nothing.
        /// </summary>
        internal void Launch( bool PreviewMode, int Interval ) {
            timer.Stop();
            this.PreviewMode = PreviewMode;
            if( Interval != 0 ) {
                timer.Interval = Interval;
                timer.Tag = PreviewMode;
                timer.Start();
            }
        }

        void OnHoverDelayTimerTick( object sender, EventArgs e )
        {
            FireHoverItemSelected();
        }


        public bool Running()
        {
            return timer.Enabled;
        }


        public void Kill()
        {
            timer.Stop();
        }


        /// <summary>
        /// Stops the timer so the event fires once per launch. The preview flag comes from the
        /// timer Tag stored by Launch, not from PreviewMode.
        /// </summary>
        public void FireHoverItemSelected()
        {
            timer.Stop();
            if ( !previewItemAssigned )
            {
                return;
            }
            bool previewMode = (bool)timer.Tag;
            if ( EventHoverItemSelected != null )
            {
                EventHoverItemSelected( this, new HoverTimerEventArgs( this.SelectorID, previewMode ) );
            }
        }


        public event HoverTimerEventHandler EventHoverItemSelected;
    }
}
