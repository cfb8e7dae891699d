/*
 * Holds a list of ValueScaleAdjustBound values, persisted as one space-separated Values attribute.
 * With two bounds, index 0 is the upper and index 1 the lower. Validate keeps them a spread apart
 * through the mutually recursive ValidateAsHigh and ValidateAsLow. A single bound is only
 * validated on its own.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    public class ValueScaleAdjust : AdjustParameter
    {
        /// <summary>
        /// The getter joins each bound's __Value with single spaces, or returns null when there are
        /// no bounds so the attribute is omitted. The setter splits on single spaces and replaces
        /// the whole list. A token that does not parse, including the empty one left by a double
        /// space, becomes a bound of 0, and empty text gives an empty list.
        /// </summary>
        [XmlAttribute(AttributeName = "Values")]
        public string __Values
        {
            get
            {
                if(this.bounds != null && this.bounds.Count > 0)
                {
                    StringBuilder Value = new StringBuilder();

                    for(int i = 0; i < this.Dimensions; i++)
                    {
                        Value.Append(this.bounds[i].__Value);
                        if(i < this.Dimensions - 1)
                        {
                            Value.Append(" ");
                        }
                    }

                    return Value.ToString();
                }
                else
                {
                    return null;
                }
            }

            set
            {
                List<ValueScaleAdjustBound> Values = new List<ValueScaleAdjustBound>();

                if(!string.IsNullOrWhiteSpace(value))
                {
                    string[] v1 = value.Split(' ');

                    if(v1 != null)
                    {
                        for(int i = 0; i < v1.Length; i++)
                        {
                            int v;
                            int.TryParse(v1[i], out v);
                            Values.Add(new ValueScaleAdjustBound(v));
                        }
                    }
                }

                this.bounds = Values;
            }
        }

        [XmlIgnore]
        private List<ValueScaleAdjustBound> bounds;

        /// <summary>
        /// Setting it discards all existing bounds and creates that many zero bounds; zero or a
        /// negative count leaves an empty list.
        /// </summary>
        [XmlIgnore]
        public int Dimensions
        {
            get
            {
                if(this.bounds != null)
                    return this.bounds.Count;
                else
                    return 0;
            }

            set
            {
                this.bounds = new List<ValueScaleAdjustBound>();

                for(int i = 0; i < value; i++)
                {
                    this.bounds.Add(new ValueScaleAdjustBound(0));
                }
            }
        }

        /// <summary>
        /// Returns null for a missing list or an out-of-range index instead of throwing.
        /// </summary>
        [XmlIgnore]
        public ValueScaleAdjustBound this[int Index]
        {
            get
            {
                if(this.bounds != null)
                {
                    if(Index >= 0 && Index < this.bounds.Count)
                    {
                        return this.bounds[Index];
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Validates the upper bound on its own first. If that returns true, the lower bound is
        /// revalidated against it, which can in turn revalidate this one. The upper bound is then
        /// raised to at least the lower value plus its own spread: low 10, spread 5 and high 12
        /// give 15.
        /// </summary>
        public void ValidateAsHigh(ValueScaleAdjustBound ThisHighScale, ValueScaleAdjustBound LowScale)
        {
            bool FixFlag = ThisHighScale.Validate();

            if(LowScale != null)
            {
                if(FixFlag)
                {
                    this.ValidateAsLow(LowScale, ThisHighScale);
                }

                if(ThisHighScale.Value < LowScale.Value + ThisHighScale.SpreadValue)
                {
                    ThisHighScale.Value = LowScale.Value + ThisHighScale.SpreadValue;
                }
            }
        }

        /// <summary>
        /// Mirror of ValidateAsHigh. After its own check, the lower bound is reduced to at most the
        /// upper value minus its own spread: high 15, spread 5 and low 12 give 10.
        /// </summary>
        public void ValidateAsLow(ValueScaleAdjustBound ThisLowScale, ValueScaleAdjustBound HighScale)
        {
            bool FixFlag = ThisLowScale.Validate();

            if(HighScale != null)
            {
                if(FixFlag)
                {
                    this.ValidateAsHigh(HighScale, ThisLowScale);
                }

                if(ThisLowScale.Value > HighScale.Value - ThisLowScale.SpreadValue)
                {
                    ThisLowScale.Value = HighScale.Value - ThisLowScale.SpreadValue;
                }
            }
        }

        // Выполнить проверку параметра
        public void Validate()
        {
            // Only one or two bounds are checked. With two, the upper is fixed against the lower
            // first, then the lower against the result; other counts are left alone.
            if(this.Dimensions == 2)
            {
                this.ValidateAsHigh(this.bounds[0], this.bounds[1]);
                this.ValidateAsLow(this.bounds[1], this.bounds[0]);
            }
            else if(this.Dimensions == 1)
            {
                this.bounds[0].Validate();
            }
        }

        public override string ToString()
        {
            // Shows the ID, the count, at most the first two values and the hash code.
            StringBuilder sb = new StringBuilder();
            sb.Append("ID=");
            sb.Append(this.ID.ToString("X8"));

            if(this.bounds != null)
            {
                sb.Append(" COUNT= " + this.bounds.Count.ToString());

                if(this.bounds.Count > 0)
                {
                    sb.Append(" Value[0]=");
                    sb.Append(this.bounds[0].Value);
                }

                if(this.bounds.Count > 1)
                {
                    sb.Append(" Value[1]=");
                    sb.Append(this.bounds[1].Value);
                }
            }

            sb.Append(" HASH=");
            sb.Append(this.GetHashCode().ToString("X8"));
            return sb.ToString();
        }

        #region ICloneable Members

        public override object Clone()
        {
            // Bounds are cloned one by one, so the copy's bounds can change without affecting the
            // source.
            ValueScaleAdjust NewItem = base.Clone() as ValueScaleAdjust;
            if(this.bounds != null)
            {
                NewItem.bounds = new List<ValueScaleAdjustBound>();

                foreach(ValueScaleAdjustBound b in this.bounds)
                {
                    NewItem.bounds.Add(b.Clone() as ValueScaleAdjustBound);
                }
            }
            else
            {
                NewItem.bounds = null;
            }

            return NewItem;
        }

        #endregion ICloneable Members
    }
}
