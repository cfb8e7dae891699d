/*
 * Holds an adjustable scale value with its bounds, default and step. Change moves the value in one
 * of three modes: additive, multiplicative or reverse multiplicative. Change does not clamp;
 * Validate brings Value back into MinValue..MaxValue and reports whether it had to. The value can
 * also be read and written as an integer scaled by 10000 through __Value.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Text;
    using System.Xml.Serialization;

    public class ValueScaleAdjustBound : ICloneable
    {
        private const double StoreFactor = 10000d;

        /// <summary>
        /// Value times 10000, truncated: Value 10 gives 100000, and setting 25000 makes Value 2.5.
        /// </summary>
        [XmlIgnore]
        public int __Value
        {
            get
            {
                return (int)(this.Value * StoreFactor);
            }

            set
            {
                this.Value = value / StoreFactor;
            }
        }

        [XmlIgnore]
        public double MinValue;

        [XmlIgnore]
        public double Value = 10;

        [XmlIgnore]
        public double MaxValue = 1000;

        [XmlIgnore]
        public double DefaultValue = 5;

        [XmlIgnore]
        public double IncValue = 1;

        [XmlIgnore]
        public double SpreadValue = 1;
        
        [XmlIgnore]
        public ScaleAdjustMode Mode = ScaleAdjustMode.Additive;

        [XmlIgnore]
        public double MultiplicativeZeroEdge;

        /// <summary>
        /// Takes the scaled integer, so new ValueScaleAdjustBound(50000) starts with Value 5. The
        /// other settings keep their field defaults until SetParameters is called.
        /// </summary>
        public ValueScaleAdjustBound(int Value)
        {
            this.__Value = Value;
        }

        /// <summary>
        /// Returns true when Value was outside the range and has been clamped, and false when it
        /// was already within it.
        /// </summary>
        public bool Validate()
        {
            bool valid = false;

            if (this.Value < this.MinValue)
            {
                this.Value = this.MinValue;
                valid = true;
            }

            if (this.Value > this.MaxValue)
            {
                this.Value = this.MaxValue;
                valid = true;
            }

            return valid;
        }

        public void Change(int Dir)
        {
            // Additive steps are inverted: a positive Dir subtracts IncValue and a negative Dir
            // adds it. For example, 10 with inc 1 becomes 9 for Dir 1.
            if (this.Mode == ScaleAdjustMode.Additive)
            {
                if (Dir > 0)
                {
                    this.Value -= this.IncValue;
                }
                else if (Dir < 0)
                {
                    this.Value += this.IncValue;
                }
            }
            else if (this.Mode == ScaleAdjustMode.Multiplicative)
            {
                // Without a zero edge, a zero value becomes 0.1 before multiplying or dividing.
                if (this.Value == 0 && this.MultiplicativeZeroEdge == 0)
                {
                    Value = 0.1;
                }

                // A positive Dir divides by IncValue; with a zero edge set, a result below the
                // edge snaps to 0. Example with inc 2 and edge 0.5: 0.8 becomes 0.4, which snaps
                // to 0.
                if (Dir > 0)
                {
                    this.Value /= this.IncValue;
                    if (this.MultiplicativeZeroEdge != 0)
                    {
                        if (this.Value < this.MultiplicativeZeroEdge)
                        {
                            this.Value = 0;
                        }
                    }
                }
                else if (Dir < 0)
                {
                    // With an edge set, a negative Dir from 0 restarts at the edge before
                    // multiplying: 0 with edge 0.5 and inc 2 becomes 1.
                    if (this.MultiplicativeZeroEdge != 0)
                    {
                        if (this.Value == 0)
                        {
                            this.Value = this.MultiplicativeZeroEdge;
                        }
                    }

                    this.Value *= this.IncValue;
                }
            }
            else if (this.Mode == ScaleAdjustMode.ReverseMultiplicative)
            {
                // Same steps as the multiplicative mode with the directions swapped: a positive
                // Dir multiplies and a negative Dir divides.
                if (this.Value == 0 && this.MultiplicativeZeroEdge == 0)
                {
                    Value = 0.1;
                }

                if (Dir > 0)
                {
                    if (this.MultiplicativeZeroEdge != 0)
                    {
                        if (this.Value == 0)
                        {
                            this.Value = this.MultiplicativeZeroEdge;
                        }
                    }

                    this.Value *= this.IncValue;
                }
                else if (Dir < 0)
                {
                    this.Value /= this.IncValue;
                    if (this.MultiplicativeZeroEdge != 0)
                    {
                        if (this.Value < this.MultiplicativeZeroEdge)
                        {
                            this.Value = 0;
                        }
                    }
                }
            }

            // Dir 0 resets Value to DefaultValue after the mode branch, in every mode.
            if (Dir == 0)
            {
                this.Value = this.DefaultValue;
            }
        }

        public void SetParameters(double MinValue, double MaxValue, double DefaultValue, double SpreadValue, ScaleAdjustMode ScaleMode, double IncValue)
        {
            this.MinValue = MinValue;
            this.MaxValue = MaxValue;
            this.DefaultValue = DefaultValue;
            this.SpreadValue = SpreadValue;
            this.Mode = ScaleMode;

            this.IncValue = IncValue;
        }

        /// <summary>
        /// Leaves MinValue, MaxValue and SpreadValue unchanged.
        /// </summary>
        public void SetParameters(double DefaultValue, ScaleAdjustMode ScaleMode, double IncValue)
        {
            this.DefaultValue = DefaultValue;
            this.Mode = ScaleMode;

            this.IncValue = IncValue;
        }

        /// <summary>
        /// Shows value, range, step and mode, but not the default or the zero edge.
        /// </summary>
        public override string ToString()
        {
           StringBuilder sb = new StringBuilder();
           sb.Append("Value=");
           sb.Append(this.Value);
           sb.Append(" [");
           sb.Append(this.MinValue);
           sb.Append(", ");
           sb.Append(this.MaxValue);
           sb.Append("]");
           sb.Append(" inc=");
           sb.Append(this.IncValue);
           sb.Append(" mode=");
           sb.Append(this.Mode);
           return sb.ToString();
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }  
}
