/*
 * Holds the settings of one impulse: Form, Frequency, Length, Plato, noise and amplitude, plus
 * slope nodes, saved under XML attribute names that differ from the field names. Amplitude is kept
 * as a percentage in AmplitudeLevel and exposed to XML in decibels through AmpDB, so a saved value
 * is kept only to the nearest whole percent. Clone gives the copy its own slope-node list, Equals
 * compares the waveform-defining fields, and Validate clamps frequency, amplitude and noise into
 * range.
 */
using System;
using System.Collections.Generic;
using Ralvidor.CommonData.Audio;
using System.Xml.Serialization;

namespace Ralvidor.ERP
{
    public class ImpulseParameters : ICloneable
    {
        /// <summary>
        /// Not saved to XML, and reset to 0 by the constructor.
        /// </summary>
        [XmlIgnore]
        public int ActiveSlopeNode;
        [XmlIgnore]
        public byte AmplitudeLevel = (byte)100;
        /// <summary>
        /// Reading converts the stored percentage to decibels, and writing converts back and
        /// rounds. Setting -3 dB stores 50 (10^-0.3 × 100 ≈ 50.12), which reads back as about -3.01
        /// dB. Any value of 0 dB or more stores 100, and a level of 0 reads as negative infinity.
        /// </summary>
        [XmlAttribute(AttributeName = "AmpDB")]
        public double AmpDB
        {
            set
            {
                AmplitudeLevel = (byte)Math.Round(dBToPercent(value));
            }
            get
            {
                return ImpulseParameters.PercentTodB((double)AmplitudeLevel);
            }
        }
        [XmlIgnore]
        public const byte AmplitudeLevelMax = 100;
        [XmlIgnore]
        public const byte AmplitudeLevelMin = 0;
        [XmlAttribute(AttributeName = "Form")]
        public ImpulseType Form = ImpulseType.None;
        [XmlAttribute(AttributeName = "Freq")]
        public double Frequency;
        [XmlAttribute(AttributeName = "Length")]
        public double Length;
        [XmlIgnore]
        public const double FrequencyMax = 100000;
        [XmlIgnore]
        public const double FrequencyMin = 0.00001;
        [XmlIgnore]
        public const double LengthMax = 1000;
        [XmlAttribute(AttributeName = "Noise")]
        public byte NoiseLevel;
        [XmlIgnore]
        public const byte NoiseLevelMax = 100;
        [XmlIgnore]
        public const byte NoiseLevelMin = 0;
        [XmlAttribute(AttributeName = "Plato")]
        public double Plato;
        [XmlIgnore]
        public int SamplesCount;
        [XmlIgnore]
        public double Period;
        [XmlElement(ElementName = "SlopeNode")]
        public List<SlopeNode> SlopeNodes = new List<SlopeNode>();

        /// <summary>
        /// XmlSerializer uses this constructor, so these are the values for attributes missing from
        /// the XML: Form 0, Length 0, Frequency 1000 (the value of LengthMax), Plato 10, full
        /// amplitude and no slope nodes.
        /// </summary>
        public ImpulseParameters()
        {
            Form = 0;
            Length = 0;
            Frequency = LengthMax;
            Plato = 10;
            NoiseLevel = 0;
            AmplitudeLevel = 100;
            Period = 0;
            SlopeNodes.Clear();
            ActiveSlopeNode = 0;
        }

        /// <summary>
        /// Starts from the defaults with the given waveform.
        /// </summary>
        public ImpulseParameters(ImpulseType Shape) : this()
        {
            Form = Shape;
        }

        /// <summary>
        /// The waveform under the name the sound generator uses; it is the same value as Form.
        /// </summary>
        [XmlIgnore]
        public ImpulseType Shape
        {
            get { return Form; }
            set { Form = value; }
        }

        /// <summary>
        /// An inactive impulse is neither previewed nor generated as a channel of its own.
        /// </summary>
        [XmlAttribute(AttributeName = "Active"), System.ComponentModel.DefaultValue(true)]
        public bool Active = true;

        /// <summary>
        /// Treats dB as a power ratio of 10 dB per decade against 100 percent, capped at 100 for
        /// non-negative input. So -10 dB gives 10 and -20 dB gives 1.
        /// </summary>
        public static double dBToPercent(double dB)
        {
            if (dB >= 0)
                return 100;
            return Math.Pow(10, dB / 10) * 100;
        }
        /// <summary>
        /// Inverse of dBToPercent for levels up to 100: 100 gives 0 dB and 10 gives -10 dB.
        /// </summary>
        public static double PercentTodB(double Percent)
        {
            return 10 * Math.Log10(Percent / 100);
        }
        /// <summary>
        /// MemberwiseClone copies every field. The slope-node list is then replaced with a new list
        /// of each node's own Clone, so changing the copy's list leaves this instance's list alone.
        /// </summary>
        public object Clone()
        {
            ImpulseParameters Im = (ImpulseParameters)this.MemberwiseClone();
            Im.SlopeNodes = new List<SlopeNode>();
            foreach (SlopeNode s in SlopeNodes)
            {
                Im.SlopeNodes.Add((SlopeNode)s.Clone());
            }
            return Im;
        }
        /// <summary>
        /// This is an overload, not an override of object.Equals, so object.Equals and collections
        /// still compare references. Active, Period, SamplesCount and ActiveSlopeNode are not
        /// compared, and slope nodes must match pairwise, in order, by Pos and Value.
        /// </summary>
        public bool Equals(ImpulseParameters Imp)
        {
            if (Imp == null)
                return false;
            if (Form != Imp.Form)
                return false;
            if (AmplitudeLevel != Imp.AmplitudeLevel)
                return false;
            if (Frequency != Imp.Frequency)
                return false;
            if (Length != Imp.Length)
                return false;
            if (NoiseLevel != Imp.NoiseLevel)
                return false;
            if (Plato != Imp.Plato)
                return false;
            if (Form != Imp.Form)
                return false;
            if (SlopeNodes.Count != Imp.SlopeNodes.Count)
                return false;
            for (int i = 0; i < SlopeNodes.Count; i++)
            {
                if (SlopeNodes[i].Pos != Imp.SlopeNodes[i].Pos)
                    return false;
                if (SlopeNodes[i].Value != Imp.SlopeNodes[i].Value)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Shows only Form, Length, Frequency and noise level, starting with a space.
        /// </summary>
        public override string ToString()
        {
            string str =
                "" +
                " Form = " + Form.ToString() +
                " Leng = " + Length.ToString() +
                " Freq = " + Frequency.ToString() +
                " Noise = " + NoiseLevel.ToString();
            return str;
        }
        /// <summary>
        /// Clamps Frequency to FrequencyMin..FrequencyMax and keeps AmplitudeLevel and NoiseLevel
        /// at 100 or below; Length and Plato are left as they are.
        /// </summary>
        public void Validate()
        {
            if (Frequency < FrequencyMin)
                Frequency = FrequencyMin;
            if (Frequency > FrequencyMax)
                Frequency = FrequencyMax;
            if (AmplitudeLevel < 0)
                AmplitudeLevel = 0;
            if (AmplitudeLevel > AmplitudeLevelMax)
                AmplitudeLevel = AmplitudeLevelMax;
            if (NoiseLevel < 0)
                NoiseLevel = NoiseLevelMin;
            if (NoiseLevel > NoiseLevelMax)
                NoiseLevel = NoiseLevelMax;
        }
    }
}
