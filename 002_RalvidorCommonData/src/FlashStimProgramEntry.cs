/*
 * A stimulation program entry that adds mode, power, pattern and a frequency to the base entry.
 * The frequency is exposed to generic code through the FactorValue overrides. Validate runs the
 * base checks first and then clamps Freq to 0..FlashStimProgram.FrequencyMax.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;

    using Ralvidor.Essentials;

    [Serializable]
    public class FlashStimProgramEntry : StimProgramEntry
    {
        [XmlAttribute(AttributeName = "Mode")]
        public StimMode Mode = StimMode.LIFA;

        [XmlAttribute(AttributeName = "Power")]
        public StimPower Power = StimPower.Power3;

        [XmlAttribute(AttributeName = "Mask")]
        public StimPattern Pattern = StimPattern.frPROGRAM;

        [XmlAttribute(AttributeName = "Frequency")]
        public int Freq;

        /// <summary>
        /// Reads and writes Freq directly, so the range is enforced only in Validate.
        /// </summary>
        [XmlIgnore]
        public override int FactorValue
        {
            get
            {
                return this.Freq;
            }

            set
            {
                this.Freq = value;
            }
        }

        public override int FactorValueMin
        {
            get
            {
                return 1;
            }
        }

        public override int FactorValueMax
        {
            get
            {
                return FlashStimProgram.FrequencyMax;
            }
        }

        public override void Validate()
        {
            base.Validate();
            if (this.Freq < 0)
            {
                this.Freq = 0;
            }

            if (this.Freq > FlashStimProgram.FrequencyMax)
            {
                this.Freq = FlashStimProgram.FrequencyMax;
            }
        }

        public FlashStimProgramEntry()
            : base()
        {
        }

        /// <summary>
        /// Shallow copy through MemberwiseClone.
        /// </summary>
        public override object Clone()
        {
            return (FlashStimProgramEntry)this.MemberwiseClone();
        }

        public override string ToString()
        {
            // Prints frequency and duration separated by a space, e.g. "10 500".
            return "" + "" + Freq.ToString() + " " + Duration.ToString();
        }
    }
}
