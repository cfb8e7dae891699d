/*
 * Holds one measurement result: its identifier, display units, current value, visibility, and
 * optional expression and variable strings. SetDefaults prepares an item for accumulation by
 * choosing units and a starting value from its identifier. Clone copies the item, and CompareTo
 * orders items by identifier alone.
 */
using System;
using System.Linq;
using System.Text;
using Ralvidor.CommonData;

namespace Ralvidor.CommonData
{
    public class MeasureItem : ICloneable, IComparable
    {
        public MeasureID ID;
        public MeasureUnits UnitsOverride;
        public float Value;
        public Boolean Visible;
        public string ExpressionStr;
        public string VariableID;

        /// <summary>
        /// Units are set only for the listed frequency, count and time identifiers; any other
        /// identifier keeps its current UnitsOverride.
        /// </summary>
        public void SetDefaults()
        {
            switch (ID)
            {
                case MeasureID.SamplingFreq:
                case MeasureID.AverageFreq:
                case MeasureID.DominationFreq:
                    UnitsOverride = MeasureUnits.Hz;
                    break;
                case MeasureID.Count:
                case MeasureID.ZeroCount:
                case MeasureID.FreqCount:
                    UnitsOverride = MeasureUnits.Items;
                    break;
                case MeasureID.NearestForwardExtrTime:
                case MeasureID.NearestBackwardExtrTime:
                case MeasureID.NearestExtrTime:
                case MeasureID.ExtrTime:
                case MeasureID.CrossBackwardTime:
                case MeasureID.CrossForwardTime:
                case MeasureID.CrossDiffTime:
                    UnitsOverride = MeasureUnits.Mks;
                    break;
            }
            switch (ID)
            {
                // Min starts at float.MaxValue, the largest finite float, and Max and MaxExtAmp
                // start at float.MinValue, the most negative finite float, not the smallest
                // positive one. Any finite sample therefore lies between these starting values.
                case MeasureID.Min:
                    Value = float.MaxValue;
                    break;
                case MeasureID.Max :
                    Value = float.MinValue;
                    break;
                case MeasureID.MaxExtAmp:
                    Value = float.MinValue;
                    break;
                case MeasureID.AvgExtAmp:
                    Value = 0;
                    break;
                // SamplingFreq keeps whatever Value it already had. Every identifier not listed
                // above restarts at 0.
                case MeasureID.SamplingFreq:
                    break;
                default:
                    Value = 0;
                    break;
            }
        }

        public MeasureItem(MeasureID ID)
        {
            this.ID = ID;
            UnitsOverride = 0;
            Value = 0;
            Visible = false;
            ExpressionStr = null;
            VariableID = null;
        }
        public MeasureItem(MeasureID ID, Boolean Visible)
        {
            this.ID = ID;
            UnitsOverride = 0;
            Value = 0;
            this.Visible = Visible;
            ExpressionStr = null;
            VariableID = null;
        }
        public MeasureItem(MeasureID ID, MeasureUnits UnitsOverride, float Value, Boolean Visible)
        {
            this.ID = ID;
            this.UnitsOverride = UnitsOverride;
            this.Value = Value;
            this.Visible = Visible;
            ExpressionStr = null;
            VariableID = null;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ID.ToString());
            sb.Append(" ");
            sb.Append(Value.ToString());
            sb.Append(" ");
            sb.Append(Visible.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Returns a shallow memberwise copy of all fields, including both strings.
        /// </summary>
        public object Clone()
        {
            return (MeasureItem)this.MemberwiseClone();
        }

        /// <summary>
        /// Orders by ID only, so items with equal IDs compare as 0 whatever their values. obj must
        /// be a MeasureItem: any other argument becomes null through as, and reading its ID then
        /// throws NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            MeasureItem object2 = obj as MeasureItem;
            if (ID < object2.ID)
                return -1;
            if (ID > object2.ID)
                return 1;
            return 0;
        }


    }
}
