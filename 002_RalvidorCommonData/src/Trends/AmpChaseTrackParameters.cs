/*
 * Settings for one amplitude track: method, window length, upper and lower maximum and minimum
 * bounds, delay-line length and a mean difference, with XML attribute names on the main fields.
 * SetDefaults writes fixed values plus a random ID and MeanDiff from CommonProc.GetRandom, and
 * Clone is a MemberwiseClone.
 */
using System;
using System.Text;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData.Trends
{
    public class AmpChaseTrackParameters : ICloneable
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Method")]
        public MinMaxMethod Method;
        [System.Xml.Serialization.XmlAttribute(AttributeName = "WindowLength")]
        public double WindowLength;
        public int DelayLineLength = 100;
        [System.Xml.Serialization.XmlAttribute(AttributeName = "UpperMax")]
        public double UpperMax;
        [System.Xml.Serialization.XmlAttribute(AttributeName = "UpperMin")]
        public double UpperMin;
        [System.Xml.Serialization.XmlAttribute(AttributeName = "LowerMax")]
        public double LowerMax;
        [System.Xml.Serialization.XmlAttribute(AttributeName = "LowerMin")]
        public double LowerMin;
        public double MeanDiff;
        /// <summary>
        /// Private, so XML serialisation does not store it; it only appears in ToString, and each
        /// SetDefaults draws a new value.
        /// </summary>
        int ID;

        public AmpChaseTrackParameters()
        {
        }

        public void SetDefaults()
        {
            Method = MinMaxMethod.AbsThreshold;
            WindowLength = 100;
            UpperMax = 1000;
            UpperMin = 500;
            LowerMax = 100;
            LowerMin = 0;
            ID = CommonProc.GetRandom(121212);
            MeanDiff = CommonProc.GetRandom(10000) + 500;
            DelayLineLength = 100;
        }

        public void Validate()
        {
        }

        public object Clone()
        {
            return this.MemberwiseClone() as AmpChaseTrackParameters;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("TRACKING ID=" + ID.ToString());
            return sb.ToString();
        }
    }
}
