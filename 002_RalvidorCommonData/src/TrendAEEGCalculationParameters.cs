/*
 * Extends the shredder settings with an envelope mode, a FIR mode and a list of envelope
 * specifications saved as Envelope elements. SetDefaults always rebuilds that list with the
 * Average, RMS, Min and Max envelopes, while Validate does so only when the list is missing or
 * empty. GetEnvelope finds the specification for a mode, and ToString uses it to show the current
 * EnvMode.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml.Serialization;

    [XmlType("TrendCalcAEEG")]
    public class TrendAEEGCalculationParameters : TrendShredderCalculationParameters
    {
        [XmlIgnore]
        public EnvelopeMode EnvMode = EnvelopeMode.Average;

        /// <summary>
        /// EnvMode is persisted as an integer and passes through a byte cast in both directions.
        /// </summary>
        [XmlAttribute(AttributeName = "EnvMode")]
        public int _EnvMode
        {
            get
            {
                return (byte)this.EnvMode;
            }
            set
            {
                this.EnvMode = (EnvelopeMode)(byte)value;
            }
        }

        [XmlAttribute(AttributeName = "FIRMode")]
        public Int32 FIRMode;

        [XmlElement(ElementName = "Envelope")]
        public List<EnvelopeSpecification> EnvSpecList;

        public TrendAEEGCalculationParameters()
        {
        }

        public TrendAEEGCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();

            // Replaces the base portion of 100 ms (or 10 ms) with 3000 ms. base.SetDefaults runs
            // first, so these values win.
            this.ShredderPortionMilliseconds = 3000;
            this.FIRMode = 0;
            this.EnvMode = EnvelopeMode.Arbitary;
            this.SetEnvelopeDefatults();
        }

        public override void Validate()
        {
            if(this.EnvSpecList == null)
                this.EnvSpecList = new List<EnvelopeSpecification>();

            if(this.EnvSpecList.Count == 0)
            {
                this.SetEnvelopeDefatults();
            }
        }

        /// <summary>
        /// Each default envelope gets its own SetDefaults and Validate before it is added. No None
        /// entry is created.
        /// </summary>
        private void SetEnvelopeDefatults()
        {
            if(this.EnvSpecList == null)
            {
                this.EnvSpecList = new List<EnvelopeSpecification>();
            }

            this.EnvSpecList.Clear();

            List<EnvelopeMode> EnvModes = new List<EnvelopeMode>();
            EnvModes.Add(EnvelopeMode.Average);
            EnvModes.Add(EnvelopeMode.RMS);
            EnvModes.Add(EnvelopeMode.Min);
            EnvModes.Add(EnvelopeMode.Max);

            foreach(EnvelopeMode md in EnvModes)
            {
                EnvelopeSpecification Item = new EnvelopeSpecification(md);
                Item.SetDefaults();
                Item.Validate();
                this.EnvSpecList.Add(Item);
            }
        }

        // Получить конфигурацию огибающих по её режиму
        public EnvelopeSpecification GetEnvelope(EnvelopeMode Mode)
        {
            // Returns the first entry with the requested mode. A missing mode falls back to a None
            // entry; the defaults contain none, so the result is then null unless the list was
            // loaded with one. A request for None itself stops the fallback, so the recursion runs
            // at most once.
            if(this.EnvSpecList != null)
            {
                foreach(EnvelopeSpecification o in this.EnvSpecList)
                {
                    if(o.Mode == Mode)
                        return o;
                }
            }

            if(Mode == EnvelopeMode.None)
                return null;

            // Не нашли, вернём огибающую NONE - пустую, для обработки
            return this.GetEnvelope(EnvelopeMode.None);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(this.Kind.ToString());
            sb.AppendLine("FirMode: " + this.FIRMode.ToString());

            EnvelopeSpecification e = this.GetEnvelope(this.EnvMode);

            if(e != null)
            {
                sb.AppendLine(e.ToString());
            }
            else
            {
                sb.AppendLine("ENV. NULL");
            }

            sb.AppendLine("SHR PORTION: " + this.ShredderPortionMilliseconds.ToString());

            return sb.ToString();
        }
    }
}
