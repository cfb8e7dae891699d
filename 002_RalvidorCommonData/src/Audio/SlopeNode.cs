/*
 * Holds a position and a value that are clamped whenever they are set: Pos to 0 through PosMax
 * (1000) and Value to 0 through ValueMax (100). Both are serialized as the XML attributes "Pos"
 * and "Value", and the constants are marked XmlIgnore. Clone makes a shallow copy, which is fully
 * independent because the only fields are two doubles.
 */
using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData.Audio
{
    public class SlopeNode: ICloneable
    {
        [XmlAttributeAttribute(AttributeName = "Pos")]
        public double Pos {
            get { return this.pos_; }
            set { 
                // Out-of-range input is clamped, not rejected: -5 is stored as 0 and 1200 is
                // stored as 1000.
                if (value < 0.0)
                    value = 0.0;
                if (value > PosMax)
                    value = PosMax;
                pos_ = value; 
            } 
        }

        [XmlAttributeAttribute(AttributeName = "Value")]
        public double Value {
            get { return this.value_; }
            set { 
                if (value < 0.0)
                    value = 0.0;
                if (value > ValueMax)
                    value = ValueMax;
                value_ = value;
            }
        }

        [XmlIgnore] public const int Max = 30;
        [XmlIgnore] public const int PosMax = 1000;
        [XmlIgnore] public const int ValueMax = 100;

        private double pos_ = 0.0; // not normalyzed value
        private double value_ = 0.0;

        public SlopeNode()
        { }
        public SlopeNode(double Pos, double Value)
        {
            // Assigns through the properties rather than the fields, so the constructor applies
            // the same clamping as the setters.
            this.Pos = Pos;
            this.Value = Value;
        }

        #region ICloneable Members
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    } // class SlopeNode
} // namespace Ralvidor.CommonData.Audio
