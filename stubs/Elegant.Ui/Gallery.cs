// Stand-in for Elegant.Ui (commercial ribbon controls): a plain WinForms gallery with only the members the project calls.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Elegant.Ui
{
    /// <summary>
    /// Ribbon gallery: a popup of items grouped in categories. Setting IsPopupOpen raises
    /// IsPopupOpenChanged, as opening the popup does; HoveredItemChanged is raised by the real control
    /// when the mouse moves over an item, which this stand-in never does.
    /// </summary>
    public class Gallery : Control
    {
        private bool isPopupOpen;
        private readonly Collection<GalleryItemCategory> itemCategories = new Collection<GalleryItemCategory>();

        public event EventHandler IsPopupOpenChanged;
        public event EventHandler<GalleryHoveredItemChangedEventArgs> HoveredItemChanged;

        public bool IsPopupOpen
        {
            get { return isPopupOpen; }
            set
            {
                if (isPopupOpen == value)
                    return;
                isPopupOpen = value;
                IsPopupOpenChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Collection<GalleryItemCategory> ItemCategories
        {
            get { return itemCategories; }
        }
    }

    public class GalleryHoveredItemChangedEventArgs : EventArgs
    {
        public object NewValue { get; private set; }
    }

    /// <summary>
    /// A named group of gallery items with a caption shown above them.
    /// </summary>
    public class GalleryItemCategory
    {
        public GalleryItemCategory(string name, string caption, bool expandable, bool expanded)
        {
            Name = name;
            Caption = caption;
        }

        public string Name { get; private set; }
        public string Caption { get; set; }
    }
}
