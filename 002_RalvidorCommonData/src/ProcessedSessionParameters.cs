/*
 * Bundles the processing settings of a session: speed and gain codes, three software filters, a
 * FIR specification, and montage identification.
 */
using System;
using Ralvidor.CommonData;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
    public class ProcessedSessionParameters : ICloneable
    {
        public string MontageCompactFileName;
        
        public SpeedCode SpeedCode;		//скорость
        public GainCode Gain;		//чувствительность

        public SoftFilter LowCut;
        public SoftFilter HighCut;
        public SoftFilter Notch;
        public FirSpecification FirSpec;
        public UInt32 MontageConrolSum;
        public ProcessedSessionParameters()
        {
        }


        /// <summary>
        /// Makes a memberwise copy with FirSpec replaced by its own clone when present; any other
        /// reference fields stay shared with the original.
        /// </summary>
        public object Clone()
        {
            ProcessedSessionParameters NewClone = this.MemberwiseClone() as ProcessedSessionParameters;
            if (FirSpec != null)
            {
                NewClone.FirSpec = FirSpec.Clone() as FirSpecification;
            }
            else
            {
                NewClone.FirSpec = null;
            }
            return NewClone;
        }
    }
}
