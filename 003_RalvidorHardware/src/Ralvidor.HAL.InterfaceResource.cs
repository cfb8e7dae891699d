/*
 * Holds static lookup tables that describe acquisition interfaces. InterfaceDesc gives each
 * interface id a sample bit width, a storage size, a scale per count, a band-pass row number and
 * two degrade values. GetIterfaceDescriptionIndex finds an entry's position from its id.
 * BandPass_Table holds, for each row, one or more BandPass entries keyed by sampling frequency,
 * each with low-pass, high-pass and notch values and a filter set number. The BandPassIndex values
 * used in InterfaceDesc run from 0 to 15, the same range as the table's rows.
 */
namespace Ralvidor.Hardware
{
    internal static class InterfaceResource
    {
        #region Band pass tables

        /// <summary>
        /// Rows 9, 10, 13, 14 and 15 list several entries with SamplingFrequency ascending from 0,
        /// while every other row has a single entry at 0. Row 0 is all zeros. The element type is
        /// nullable, although every entry here is set.
        /// </summary>
        public static BandPass?[][] BandPass_Table ={
            /*  0 */    new BandPass?[]{new BandPass(0,0,0,0,0)},
            /*  1 */    new BandPass?[]{new BandPass(0,35.0,0.3,0,4),},
            /*  2 */    new BandPass?[]{new BandPass(0,70.0,0.5,0,5)},
            /*  3 */    new BandPass?[]{new BandPass(0,35.0,0.3,0,6),},
            /*  4 */    new BandPass?[]{new BandPass(0,70.0,0.5,0,7)},
            /*  5 */    new BandPass?[]{new BandPass(0,70.0,1.0,0,8)},
            /*  6 */    new BandPass?[]{new BandPass(0,100.0,0,0,11)},
            /*  7 */    new BandPass?[]{new BandPass(0,150.0,0,0,9)},
            /*  8 */    new BandPass?[]{new BandPass(0,150.0,1.0,0,10)},
            /*  9 */    new BandPass?[]{new BandPass(0,175.0,0,0,12),new BandPass(2000,500.0,0,0,12),},
            /* 10 */    new BandPass?[]{new BandPass(0,150.0,0,0,13),new BandPass(1000,200.0,0,0,13),new BandPass(2000,500.0,0,0,13),},
            /* 11 */    new BandPass?[]{new BandPass(0,70.0,0,0,14)},
            /* 12 */    new BandPass?[]{new BandPass(0,70.0,0,0,0)},
            /* 13 */    new BandPass?[]{new BandPass(0,70.0,0,0,14),new BandPass(500,150.0,0,0,14),new BandPass(1000,200.0,0,0,14),new BandPass(2000,500.0,0,0,14),},
            /* 14 */    new BandPass?[]{new BandPass(0,500.0,0,0,0),new BandPass(1000,500.0,0,0,0),new BandPass(2000,500.0,0,0,0),new BandPass(5000,500.0,0,0,0),},
            /* 15 */    new BandPass?[]{new BandPass(0,70.0,0,0,15),new BandPass(500,150.0,0,0,15),new BandPass(2000,500.0,0,0,16),},
        };
        #endregion
        
        #region Interface description

        

        /// <summary>
        /// GetIterfaceDescriptionIndex returns positions in this array, so inserting or reordering
        /// entries changes the indices that callers hold. DegradeLow is non-zero only for the CT16
        /// pair, DT16 and the three L32 entries, and DegradeHigh is non-zero only for the CT16
        /// pair.
        /// </summary>
        internal static InterfaceDescription[] InterfaceDesc =
        {
            new InterfaceDescription(IID.A12,      12,2,0.25f,    1,  0,  0),
            new InterfaceDescription(IID.BT14,     14,2,0.0625f,  1,  0,  0),
            new InterfaceDescription(IID.BW14,     14,2,0.0625f,  2,  0,  0),
            new InterfaceDescription(IID.CT16,     16,2,0.0625f,  1, 39,0.9),
            new InterfaceDescription(IID.CW16,     16,2,0.0625f,  2,  0,  0),
            new InterfaceDescription(IID.DT16,     16,2,0.1f,     3, 42,  0),
            new InterfaceDescription(IID.DW16,     16,2,0.1f,     4,  0,  0),
            new InterfaceDescription(IID.DF16,     16,2,0.1f,     5,  0,  0),
            new InterfaceDescription(IID.EDC,      24,4,0.0325f,  7,  0,  0),
            new InterfaceDescription(IID.EAC,      24,4,0.0325f,  8,  0,  0),
            new InterfaceDescription(IID.L32,      32,4,0.065f,  10,150,  0),
            new InterfaceDescription(IID.E24,      24,3,0.01658f, 6,  0,  0),
            new InterfaceDescription(IID.NVX52,    24,3,1.0f,     9,  0,  0),
            new InterfaceDescription(IID.BCI,      24,3,0.044736f,11,  0,  0),
            new InterfaceDescription(IID.BCIHI,    24,3,0.044736f,13,  0,  0),
            new InterfaceDescription(IID.BCI64,    24,3,0.044736f,15,  0,  0),
    
            new InterfaceDescription(IID.A12_EX,   12,2,0.00125f,  1,  0,  0),
            new InterfaceDescription(IID.BT14_EX,  14,2,0.3125f,   1,  0,  0),
            new InterfaceDescription(IID.BW14_EX,  14,2,0.3125f,   2,  0,  0),
            new InterfaceDescription(IID.CT16_EX,  16,2,0.625f,    1, 39,0.9),
            new InterfaceDescription(IID.CW16_EX,  16,2,0.625f,    2,  0,  0),
            new InterfaceDescription(IID.DT16_EX,  16,2,0.1f,      3,  0,  0),
            new InterfaceDescription(IID.DW16_EX,  16,2,0.1f,      4,  0,  0),
            new InterfaceDescription(IID.DF16_EX,  16,2,0.1f,      5,  0,  0),
            new InterfaceDescription(IID.EDC_EX,   24,4,0.0325f,   7,  0,  0),
            new InterfaceDescription(IID.EAC_EX,   24,4,0.0325f,   8,  0,  0),
            new InterfaceDescription(IID.L32EX,    32,4,0.065f,   10,150,  0),
            new InterfaceDescription(IID.EAUX,     24,3,0.01658f,  6,  0,  0),
            new InterfaceDescription(IID.NVX52EX,  24,3,1f,        9,  0,  0),

            new InterfaceDescription(IID.R1,       16,2,0.0125f,   5,  0,  0),  
            new InterfaceDescription(IID.R1_D,     16,2,0.02625f,  5,  0,  0),  
            new InterfaceDescription(IID.R1_EX,    16,2,0.07625f,  5,  0,  0),  

            new InterfaceDescription(IID.CHR,      16,2,1.0f,  0,  0,  0),  
            new InterfaceDescription(IID.SAT,      16,2,1.0f,  0,  0,  0),  
            new InterfaceDescription(IID.PLETH,    16,2,1.0f, 12,  0,  0),  

            new InterfaceDescription(IID.CHR32,    32,4,1.0f,  0,  0,  0),  
            new InterfaceDescription(IID.SAT32,    32,4,1.0f,  0,  0,  0),  
            new InterfaceDescription(IID.PLETH32,  32,4,1.0f, 12,  0,  0),  

            new InterfaceDescription(IID.PLYEEG,     24,4,0.025f,   7,  0,  0),
            new InterfaceDescription(IID.PLYECG1,    24,4,0.05f,    7,  0,  0),
            new InterfaceDescription(IID.PLYECG2,    24,4,0.05f,    7,  0,  0),
            new InterfaceDescription(IID.PLYADC,     24,4,1f,       7,  0,  0),
            new InterfaceDescription(IID.L32EV,      32,4,0.065f,  10,150,  0),
            new InterfaceDescription(IID.MKSEMG,     32,4,0.11911f,14,  0,  0),
            new InterfaceDescription(IID.AD,      32,4,0.0f,         0,  0,  0),
                                                    
        };
        #endregion

        public struct BandPass
        {
            public int SamplingFrequency;
            public double LowPass;
            public double HighPass;
            public double Notch;
            public int FilterSetIndex;

            public BandPass(int SamplingFrequency, double LowPass, double HighPass, double Notch, int FilterSetIndex)
            {
                this.SamplingFrequency = SamplingFrequency;
                this.LowPass = LowPass;
                this.HighPass = HighPass;
                this.Notch = Notch;
                this.FilterSetIndex = FilterSetIndex;
            }

            /// <summary>
            /// Converts the numeric value of the current instance to its equivalent string representation by using the current culture's formatting conventions.
            /// </summary>
            /// <returns>SamplingFrequency LowPass HighPass FilterSetIndex</returns>
            public override string ToString()
            {
                // The doubles are formatted with the current culture, so a decimal-comma culture
                // prints 0.3 as "0,3". Row 1 gives "0 35 0.3 4" under the invariant culture.
                return SamplingFrequency.ToString() + " " + LowPass.ToString() + " " + HighPass.ToString() + " " + FilterSetIndex.ToString();
            }
        }

        internal struct InterfaceDescription
        {
            public IID iid;
            public int BitsPerSample;
            /// <summary>
            /// Storage size can exceed the bit width: 14 bits take 2 bytes, and 24 bits take 3 or 4
            /// bytes depending on the interface.
            /// </summary>
            public int BytesPerSample;
            /// <summary>
            /// Scale factor per raw count. Several entries use 1.0, and AD uses 0.
            /// </summary>
            public float UnitsPerSample;
            /// <summary>
            /// Row of BandPass_Table that belongs to this interface.
            /// </summary>
            public int BandPassIndex;
            public double DegradeLow;
            public double DegradeHigh;

            public InterfaceDescription(IID iid, int BitsPerSample, int BytesPerSample, float UnitsPerSample, int BandPassIndex, double DegradeLow, double DegradeHigh)
            {
                this.iid = iid;
                this.BitsPerSample = BitsPerSample;
                this.BytesPerSample = BytesPerSample;
                this.UnitsPerSample = UnitsPerSample;
                this.BandPassIndex = BandPassIndex;
                this.DegradeLow = DegradeLow;
                this.DegradeHigh = DegradeHigh;
             }
        }

        /// <summary>
        /// Searches linearly and returns the position of the first entry whose iid matches. It
        /// returns −1 for a null id or for an id not in the table; for example, IID.A12 gives 0 and
        /// IID.BT14 gives 1.
        /// </summary>
        public static int GetIterfaceDescriptionIndex(IID? iid)
        {
            if (iid == null)
                return -1;

            for (int i = 0; i < InterfaceDesc.Length; i++)
                if (InterfaceDesc[i].iid == iid) 
                    return i;

            return -1;
        }
    }
}
