/*
 * Holds the scroll bounds shared by line layout settings. The bounds are created lazily and reset
 * for virtual use when first needed, skipped by XML serialization, and copied separately on Clone.
 * Derived classes override Validate, Clone and GetVirtualBounds.
 */
namespace Ralvidor.CommonData
{
    using Ralvidor.CommonData.DrawingToolbox;
    using System;
    using System.Xml.Serialization;

    public class LineLayoutParameters : ICloneable
    {
        [XmlIgnore]
        protected ScrollPositionBoundsDual VirtualBounds;

        public LineLayoutParameters()
        {

        }

        protected void ValidateVirtualBounds()
        {
            if (VirtualBounds == null)
            {
                VirtualBounds = new ScrollPositionBoundsDual();
                VirtualBounds.ResetForVirtual();
            }
        }

        public virtual ScrollPositionBoundsDual GetVirtualBounds(
           bool RecalculateEnabled)
        {
            ValidateVirtualBounds();
            return this.VirtualBounds;
        }

        public virtual void Validate()
        {

        }

        /// <summary>
        /// MemberwiseClone copies only the reference to VirtualBounds, so the bounds are cloned
        /// here; otherwise scrolling the copy would move the source's bounds.
        /// </summary>
        public virtual object Clone()
        {
            LineLayoutParameters RV =
                this.MemberwiseClone() as LineLayoutParameters;
            if (this.VirtualBounds != null)
            {
                RV.VirtualBounds = this.VirtualBounds.Clone()
                  as ScrollPositionBoundsDual;
            }
            else
            {
                RV.VirtualBounds = null;
            }
            return RV;
        }
    }
}
