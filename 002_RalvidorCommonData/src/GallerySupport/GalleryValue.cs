/*
 * Base item for gallery lists, with a caption, thumbnail, tooltip, category, progress and a Flags
 * bit field. Enabled, Default and Accented test bits 0x01, 0x02 and 0x10 of Flags cast to a byte.
 * Their setters set or clear the matching GalleryValueFlags member. GetValue returns null here,
 * and the Populate helpers dispose its result when it is IDisposable.
 */
using System;
using System.Drawing;

namespace Ralvidor.CommonData.GallerySupport
{
     public class GalleryValue
    {
        public string Category { get; private set; }

        public Image Thumbnail
        {
            get;
            set;
        }

        public string UserValue
        {
            get;
            set;
        }

        public string ToolTip
        {
            get;
            set;
        }

        public GalleryValueFlags Flags { get; set; }

        public bool Enabled
        {
            get { return ((byte)Flags & 1) > 0; }
            set
            {
                if (value)
                {
                    Flags |= GalleryValueFlags.Enabled;
                }
                else Flags &= ~GalleryValueFlags.Enabled;
            }
        }

        public bool Accented
        {
            get { return ((byte)Flags & 0x10) > 0; }
            set
            {
                if (value)
                {
                    Flags |= GalleryValueFlags.Accented;
                }
                else Flags &= ~GalleryValueFlags.Accented;
            }
        }

        public bool Default
        {
            get
            {
                return ((byte)Flags & 0x02) > 0;
            }
            set
            {
                if (value)
                {
                    Flags |= GalleryValueFlags.Default;
                }
                else Flags &= ~GalleryValueFlags.Default;
            }
        }

        public int Progress { get; set; }

        public virtual object GetValue()
        {
           return null;
        }


        /// <summary>
        /// Category can only be set here. A null tooltip falls back to the user value, and Progress
        /// starts at -1.
        /// </summary>
        public GalleryValue(string user_value, Image Thumbnail, string category, string ToolTip, GalleryValueFlags flags)
        {
            this.UserValue = user_value;
            this.Thumbnail = Thumbnail;
            this.ToolTip = ToolTip;
            if (ToolTip == null) this.ToolTip = user_value;
            this.Category = category;
            this.Flags = flags;
            Progress = -1;
        }

        public override string ToString()
        {
            return this.UserValue;
        }
    }
}
