/*
 * Range, default and step for a trend width setting, with checks for whether a width can still
 * grow or shrink.
 */
namespace Ralvidor.CommonData
{
    public struct TrendWidenessParams
    {
        public const int DefaultMin = 50;
        public const int DefaultMax = 500;
        public int ValueDefault;
        public int ValueMin;
        public int ValueMax;
        public int ValueInc;

        public bool CanUp(int wideness)
        {
            return wideness < ValueMax;
        }
        public bool CanDown(int wideness)
        {
            return wideness > ValueMin;
        }
        public TrendWidenessParams(int ValueDefault, int ValueMin = 0, int ValueMax = 0, int ValueInc = 0)
        {
            this.ValueDefault = ValueDefault;
            
            // Zero stands for the default bound, so 0 cannot be set as an actual minimum or
            // maximum.
            if (ValueMin == 0) this.ValueMin = TrendWidenessParams.DefaultMin;
            else this.ValueMin = ValueMin;
            
            if (ValueMax == 0) this.ValueMax = TrendWidenessParams.DefaultMax;
            else this.ValueMax = ValueMax;
            
            this.ValueInc = ValueInc;

            if (this.ValueInc == 0)
            {
                // The step defaults to a twentieth of the range: 50..500 gives 450 / 20 = 22 by
                // integer division. A range under 20 gives 0, which is raised to 1.
                this.ValueInc = (this.ValueMax - this.ValueMin) / 20;
                if (this.ValueInc < 1) this.ValueInc = 1;
            }
        }
        public override string ToString()
        {
            return ValueMin.ToString()+"-"+ValueMax.ToString();
        }
    }
    

}
