/*
 * Gives Elegant.Ui galleries a live preview: while a popup is open, each hovered item's value goes
 * to a hover delay timer, and when the timer reports a selection the value is pushed to the owner
 * through a registered setter. Galleries are keyed by the GallerySelectorID in their Tag, with one
 * getter/setter entry per ID. RegisterNew or RegisterExisting hooks the gallery events. Opening
 * the popup reserves the owner's current value, hovering arms the timer, and closing stops it.
 */
using System;
using System.Collections.Generic;
using Elegant.Ui;
using Ralvidor.CommonData.GallerySupport;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;


namespace Ralvidor.CommonData
    {
    public static class DynamicGallerySwitcherExtentions
        {
        /// <summary>
        /// A null gallery or a null Tag gives None; a Tag of any other type makes the unboxing cast
        /// throw InvalidCastException.
        /// </summary>
        public static GallerySelectorID GetSelectorID(this Gallery gallery)
            {
            if (gallery == null)
                {
                return GallerySelectorID.None;
                }
            // получить из тэга галереи её идентификатор
            return ((GallerySelectorID)(gallery.Tag ?? GallerySelectorID.None));
            }
        }

    public class DynamicGallerySwitcher
        {

        private class DynamicSwitchType
            {
            public GallerySelectorID ID;
            public GetDynamicCurrentItem GetCurrentItem;
            public SetDynamicCurrentItem SetCurrentItem;

            public DynamicSwitchType(GallerySelectorID ID)
                {
                this.ID = ID;
                }

            public void Destroy()
                {
                this.GetCurrentItem = null;
                this.SetCurrentItem = null;
                }
            }

        private HoverDelayTimer HoverTimer = null;
        private List<DynamicSwitchType> TypeList = null; // при получении нового тэга - будет добавлен новый объект,
        // но при возвращении к старому - будет найден старый объект

        public DynamicGallerySwitcher()
            {
            this.CreateHoverTimer();
            }

        /// <summary>
        /// Galleries keep their event subscriptions, so they must not raise popup or hover events
        /// after this: the handlers use HoverTimer, which becomes null.
        /// </summary>
        public void Destroy()
            {

            if (this.TypeList != null)
                {
                foreach (DynamicSwitchType d in this.TypeList)
                    {
                    d.Destroy();
                    }

                this.TypeList.Clear();
                }

            this.DestroyHoverTimer();
            }

        private void CreateHoverTimer()
            {
            this.HoverTimer = new HoverDelayTimer();
            this.HoverTimer.Leash();
            this.HoverTimer.EventHoverItemSelected +=
                new HoverTimerEventHandler(OnHoverItemSelected);
            }

        private void DestroyHoverTimer()
            {
            // Removing a fresh delegate works because delegate equality compares target and
            // method, so it matches the one added in CreateHoverTimer.
            this.HoverTimer.EventHoverItemSelected -=
                new HoverTimerEventHandler(OnHoverItemSelected);
            this.HoverTimer.Unleash();
            this.HoverTimer = null;
            }

        private void OnHoverItemSelected(object sender, HoverTimerEventArgs e)
            {
            // The timer supplies the ID it was armed with; an ID with no entry, or an entry
            // without a getter, is ignored.
            DynamicSwitchType dst = this.GetSwitchType(e.SelectorID, false);

            if (dst == null || dst.GetCurrentItem == null)
                {
                return;
                }

            // передадим выбранный объект
            object item = this.HoverTimer.GetPreviewItem();
            dst.SetCurrentItem(item);
            }

        public void OnGalleryIsPopupOpenChanged(object sender, EventArgs e)
            {

            Gallery gallery = sender as Gallery;

            if (gallery == null)
                {
                return;
                }

            if (gallery.IsPopupOpen == false)
                {
                this.HoverTimer.Kill();
                this.HoverTimer.ForgetReservedItem();
                this.HoverTimer.ForgetPreviewItem();
                return;
                }

            // получим идентификатор галереи
            GallerySelectorID GalleryID = gallery.GetSelectorID();

            DynamicSwitchType dst = this.GetSwitchType(GalleryID, false);

            if (dst == null || dst.GetCurrentItem == null)
                {
                return;
                }

            object item = dst.GetCurrentItem();
            // запомним текущее значение
            this.HoverTimer.SetReservedItem(item);
            }

        /// <summary>
        /// A hovered value (PreviewMode true) gets a delay of 100, 150 or 200 depending on the
        /// gallery, and a hover with no value always gets 75. For example, Speed with a value gives
        /// 200, Montage gives 150 and Sensitivity with no value gives 75; IDs not listed get 200 or
        /// 75.
        /// </summary>
        private int GetInterval(GallerySelectorID GalleryID, bool PreviewMode)
            {

            // интервал таймера в зависимости от типа галереи
            int timeout = 0;
            switch (GalleryID)
                {
                case GallerySelectorID.Sensitivity:
                case GallerySelectorID.LowPassFilter:
                case GallerySelectorID.HighPassFilter:
                case GallerySelectorID.NotchFilter:
                    {
                    timeout = (PreviewMode == true) ? 100 : 75;
                    break;
                    }
                case GallerySelectorID.Speed:
                case GallerySelectorID.ElectrodeGroup:
                    {
                    timeout = (PreviewMode == true) ? 200 : 75;
                    break;
                    }
                case GallerySelectorID.ProcBandSets:
                case GallerySelectorID.TrendBandSets:
                case GallerySelectorID.PairSets:
                    {
                    timeout = (PreviewMode == true) ? 150 : 75;
                    break;
                    }
                case GallerySelectorID.ICAModes:
                    {
                    timeout = (PreviewMode == true) ? 100 : 75;
                    break;
                    }
                case GallerySelectorID.Montage:
                case GallerySelectorID.DashboardLayouts:
                    {
                    timeout = (PreviewMode == true) ? 150 : 75;
                    break;
                    }
                default:
                    {
                    timeout = (PreviewMode == true) ? 200 : 75;
                    break;
                    }
                }

            return timeout;
            }

        public void OnGalleryHoveredItemChanged(object sender, GalleryHoveredItemChangedEventArgs e)
            {

            // Hovers are dropped until a popup opening has reserved the owner's current value in
            // the timer.
            if (this.HoverTimer.ReservedItemAssigned == false)
                {
                return;
                }

            // A non-Gallery sender gives null here, which GetSelectorID maps to None, so the
            // default delay applies.
            GallerySelectorID GalleryID = (sender as Gallery).GetSelectorID();
            // A NewValue that is not a GalleryValue leaves objValue null and selects the delay of
            // 75.
            GalleryValue gv = e.NewValue as GalleryValue;

            object objValue = null;

            if (gv != null)
                {
                objValue = gv.GetValue();
                }

            int interval = this.GetInterval(GalleryID, objValue != null);
            this.HoverTimer.SwitchGalleryItem(GalleryID, interval, objValue);
            }

        /// <summary>
        /// Returns the first entry with a matching ID. The list is created on first use, and
        /// CreateNewSwitchType relies on that because it adds to TypeList directly.
        /// </summary>
        private DynamicSwitchType GetSwitchType(GallerySelectorID ID, bool CreateIfAbsent)
            {

            if (this.TypeList == null)
                {
                this.TypeList = new List<DynamicSwitchType>();
                }

            foreach (DynamicSwitchType d in this.TypeList)
                {
                if (d.ID == ID)
                    return d;
                }

            if (CreateIfAbsent)
                return this.CreateNewSwitchType(ID);

            return null;
            }

        /// <summary>
        /// Adds without looking for an existing entry, so callers check for the ID first, as
        /// GetSwitchType and RegisterNew do.
        /// </summary>
        private DynamicSwitchType CreateNewSwitchType(GallerySelectorID ID)
            {

            DynamicSwitchType dst = new DynamicSwitchType(ID);
            this.TypeList.Add(dst);

            return dst;
            }

        /// <summary>
        /// An ID that is already registered returns early, keeping its old delegates and leaving
        /// this gallery unhooked. For a new ID the delegates are stored before RegisterExisting
        /// subscribes.
        /// </summary>
        public void RegisterNew(Gallery gallery, GetDynamicCurrentItem GetCurrentItem, SetDynamicCurrentItem SetCurrentItem)
            {

            GallerySelectorID ID = gallery.GetSelectorID();
            DynamicSwitchType dst = this.GetSwitchType(ID, false);

            if (dst != null)
                {
                return;
                }

            dst = this.CreateNewSwitchType(ID);

            if (dst != null)
                {
                dst.GetCurrentItem = GetCurrentItem;
                dst.SetCurrentItem = SetCurrentItem;

                this.RegisterExisting(gallery);
                }
            }

        /// <summary>
        /// Subscribes only if the ID already has an entry, so several galleries can share one pair
        /// of delegates. Each call adds the handlers again, so a second call for the same gallery
        /// makes them run twice.
        /// </summary>
        public void RegisterExisting(Gallery gallery)
            {

            GallerySelectorID ID = gallery.GetSelectorID();
            DynamicSwitchType dst = this.GetSwitchType(ID, false);

            if (dst != null)
                {
                gallery.IsPopupOpenChanged += this.OnGalleryIsPopupOpenChanged;
                gallery.HoveredItemChanged += this.OnGalleryHoveredItemChanged;
                }

            }
        }
    }
