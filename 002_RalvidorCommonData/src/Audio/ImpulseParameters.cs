/*
 * Holds one impulse's settings for XML storage and copying, converting the amplitude between
 * percent and decibels. AmplitudeLevel itself is not serialized; the AmpDB property carries it as
 * a dB attribute, so reading XML goes through dBToPercent and writing goes through PercentTodB.
 * Validate clamps frequency and levels into their ranges, Clone deep-copies the slope nodes, and
 * Equals compares values field by field.
 */
namespace Ralvidor.CommonData.Audio
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class ImpulseParameters : ICloneable
    {
        [XmlAttribute(AttributeName="Form")]
        public ImpulseType Form;
        [XmlIgnore]
        public const double LengthMax = 1000.0;
        [XmlAttribute(AttributeName="Length")]
        public double Length;
        [XmlIgnore]
        public const double FrequencyMin = 1E-05;
        [XmlIgnore]
        public const double FrequencyMax = 100000.0;
        [XmlAttribute(AttributeName="Freq")]
        public double Frequency;
        [XmlAttribute(AttributeName="Plato")]
        public double Plato;
        [XmlIgnore]
        public const byte NoiseLevelMin = 0;
        [XmlIgnore]
        public const byte NoiseLevelMax = 100;
        [XmlAttribute(AttributeName="Noise")]
        public byte NoiseLevel;
        [XmlElement(ElementName="SlopeNode")]
        public List<SlopeNode> SlopeNodes = new List<SlopeNode>();
        [XmlIgnore]
        public int ActiveSlopeNode = 0;
        [XmlIgnore]
        public const byte AmplitudeLevelMin = 0;
        [XmlIgnore]
        public const byte AmplitudeLevelMax = 100;
        [XmlIgnore]
        public byte AmplitudeLevel;
        [XmlIgnore]
        internal double Period;

        /// <summary>
        /// Converts a power ratio in dB to a percent of full level, capped at 100 for 0 dB and
        /// above. Example: -3 dB gives 10^(-0.3)*100, about 50.1.
        /// </summary>
        public static double dBToPercent(double dB)
        {
            if (dB >= 0.0)
            {
                return 100.0;
            }
            return (Math.Pow(10.0, dB / 10.0) * 100.0);
        }

        /// <summary>
        /// Compares form, levels, frequency, length, Plato and each slope node's Pos and Value;
        /// Period and ActiveSlopeNode are not compared. This overload takes ImpulseParameters and
        /// does not override object.Equals.
        /// </summary>
        public bool Equals(ImpulseParameters Imp)
        {
            if (Imp == null)
            {
                return false;
            }
            if (this.Form != Imp.Form)
            {
                return false;
            }
            if (this.AmplitudeLevel != Imp.AmplitudeLevel)
            {
                return false;
            }
            if (this.Frequency != Imp.Frequency)
            {
                return false;
            }
            if (this.Length != Imp.Length)
            {
                return false;
            }
            if (this.NoiseLevel != Imp.NoiseLevel)
            {
                return false;
            }
            if (this.Plato != Imp.Plato)
            {
                return false;
            }
            if (this.Form != Imp.Form)
            {
                return false;
            }
            if (this.SlopeNodes.Count != Imp.SlopeNodes.Count)
            {
                return false;
            }
            for (int i = 0; i < SlopeNodes.Count; i++)
            {
                if (this.SlopeNodes[i].Pos != Imp.SlopeNodes[i].Pos)
                {
                    return false;
                }
                if (this.SlopeNodes[i].Value != Imp.SlopeNodes[i].Value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Inverse of dBToPercent: 50 percent gives about -3.01 dB, 100 gives 0, and 0 gives
        /// negative infinity from Math.Log10.
        /// </summary>
        public static double PercentTodB(double Percent)
        {
            return (10.0 * Math.Log10(Percent / 100.0));
        }

        /// <summary>
        /// Clamps Frequency into FrequencyMin..FrequencyMax and both levels to at most 100; Length
        /// and Plato are left as they are.
        /// </summary>
        public void Validate()
        {
            if (Frequency < FrequencyMin)
            {
                Frequency = FrequencyMin;
            }
            if (Frequency > FrequencyMax)
            {
                Frequency = FrequencyMax;
            }
            if (AmplitudeLevel < 0)
            {
                AmplitudeLevel = 0;
            }
            if (AmplitudeLevel > 100)
            {
                AmplitudeLevel = 100;
            }
            if (NoiseLevel < 0)
            {
                NoiseLevel = 0;
            }
            if (NoiseLevel > 100)
            {
               NoiseLevel = 100;
            }
        }

        /// <summary>
        /// Serializes AmplitudeLevel in dB. Setting -3 stores Math.Round(50.1) = 50 in the byte,
        /// and reading it back gives about -3.01, so values round-trip only to the nearest whole
        /// percent.
        /// </summary>
        [XmlAttribute(AttributeName="AmpDB")]
        public double AmpDB
        {
            get
            {
                return PercentTodB((double) this.AmplitudeLevel);
            }
            set
            {
                this.AmplitudeLevel = (byte) Math.Round(dBToPercent(value));
            }
        }

        /// <summary>
        /// Defaults to no impulse form, full amplitude (100 percent, which is 0 dB), no noise and
        /// no slope nodes.
        /// </summary>
        public ImpulseParameters()
        {
            Form = ImpulseType.None;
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
        /// MemberwiseClone alone would share the SlopeNodes list, so a new list of cloned nodes is
        /// built to keep edits to the copy from reaching the original.
        /// </summary>
        public object Clone()
        {
            ImpulseParameters target = (ImpulseParameters) base.MemberwiseClone();
            target.SlopeNodes = new List<SlopeNode>();
            foreach (SlopeNode node in SlopeNodes)
            {
                target.SlopeNodes.Add((SlopeNode)node.Clone());
            }
            return target;
        }

        public override string ToString()
        {
            string Res = "";
            Res = Res + " Form = " + Form.ToString();
            Res = Res + " Leng = " + Length.ToString();
            Res = Res + " Freq = " + Frequency.ToString();
            Res = Res + " Noise = " + NoiseLevel.ToString();
            return Res;
        }
    }
}
