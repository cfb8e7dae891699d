/*
 * Bundles a UID with its type, subtype, name, the floats fPhi and fTheta, an order, a default
 * alignment and a measure unit. Every field is readonly and is set only by the constructor. Name
 * is internal, so it is visible only inside this assembly, while the others are public.
 */
using System;

namespace Ralvidor.CommonData
{
    public struct UIDDescriptionEx
    {
        public readonly UID uid;
        public readonly UTID Type;
        public readonly USTID SubType;
        internal readonly String Name;
        public readonly float fPhi;
        public readonly float fTheta;
        public readonly int Order;
        public readonly GenericAlign DefaultAlign;
        public readonly MeasureUnits MeasureUnit;

        public UIDDescriptionEx(UID uid, UTID Type, USTID SubType, String Name, float fPhi, float fTheta, int Order, GenericAlign DefaultAlign, MeasureUnits MeasureUnit)
        {
            this.uid = uid;
            this.Type = Type;
            this.SubType = SubType;
            this.Name = Name;
            this.fPhi = fPhi;
            this.fTheta = fTheta;
            this.Order = Order;
            this.DefaultAlign = DefaultAlign;
            this.MeasureUnit = MeasureUnit;
        }
    }
}
