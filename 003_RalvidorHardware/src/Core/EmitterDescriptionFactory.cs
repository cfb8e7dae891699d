using System;
using System.Collections.Generic;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Эмиттеры многоканального ресурса с общими параметрами ввода: частоты, опорный режим, коды
    /// усиления и дополнительные конфигурации каналов. Emitters sit in hardware-index order, so an
    /// emitter's position is also its hardware index.
    /// </summary>
    [Serializable]
    public class EmitterDescriptionFactory : EmitterDescriptionList
    {
        private readonly HashSet<ExtraChannelConfig> extraChannelConfig = new HashSet<ExtraChannelConfig>();

        /// <summary>
        /// Несущая частота дискретизации, Гц
        /// </summary>
        public int CarrierSamplingFrequency { get; set; }

        /// <summary>
        /// Результирующая частота дискретизации, Гц
        /// </summary>
        public double SamplingFrequency { get; set; }

        /// <summary>
        /// Электроды монтажа; null when no montage is attached
        /// </summary>
        public List<Electrode> ElectrodeList { get; set; }

        public byte GainCodeEEG { get; set; }
        public byte GainCodePoly { get; set; }
        public byte GainCodeREF { get; set; }
        public byte DataCompressionMode { get; set; }
        public byte ImpedanceProbingMode { get; set; }
        /// <summary>
        /// Компенсация потерянных отсчётов (DataCompensationModeExtentions)
        /// </summary>
        public byte DataCompensationMode { get; set; }

        public int EmitterCount
        {
            get { return Count; }
        }

        public void ClearEmitters()
        {
            Clear();
        }

        /// <summary>
        /// Позиция эмиттера с данным UID или -1
        /// </summary>
        public int GetEmitterDescriptionIndex(UID uid)
        {
            int i = 0;
            foreach (EmitterDescription ed in this)
            {
                if (ed.UID == uid)
                    return i;
                i++;
            }
            return -1;
        }

        public bool IsExtraChannelConfigFlagSet(ExtraChannelConfig Config)
        {
            return extraChannelConfig.Contains(Config);
        }

        public void SetExtraChannelConfigState(ExtraChannelConfig Config, bool State)
        {
            if (State)
                extraChannelConfig.Add(Config);
            else
                extraChannelConfig.Remove(Config);
        }
    }
}
