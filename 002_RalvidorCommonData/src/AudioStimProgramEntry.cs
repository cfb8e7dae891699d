/*
 * Holds the audio stimulation settings of one stimulation program entry: optional left and right
 * impulse parameters, an external waveform file name and a period. The period also serves as the
 * entry's main factor through FactorValue, which has fixed limits of 1 and 600 that Validate
 * enforces by clamping after the base validation. GetImpulseParametersList and Clone hand out
 * clones of the impulse objects instead of the stored references.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvidor.ERP;

namespace Ralvidor.CommonData
{
    [Serializable]
    public class AudioStimProgramEntry : StimProgramEntry
    {
        /// <summary>left impulse parameters</summary>
        [XmlElement(ElementName="ImpulseLeft")]
        public ImpulseParameters ImpLeft;
        
        /// <summary>right impulse parameters</summary>
        [XmlElement(ElementName = "ImpulseRight")]
        public ImpulseParameters ImpRight;
        
        /// <summary>external waveform file</summary>
        [XmlAttribute(AttributeName = "File")]
        public string WaveFileName = "";

        /// <summary>stimulation period, referring to mid-sleep FPS, except for wake stage</summary>
        [XmlAttribute(AttributeName = "Period")]
        public int Period;

        /// <summary>
        /// Form the list of impulse parameters
        /// </summary>
        /// <returns></returns>
        public List<ImpulseParameters> GetImpulseParametersList()
        {
            // The list stays null until an impulse is found, so an entry with neither side set
            // returns null, not an empty list. With only ImpRight set, the result holds one
            // element.
            List<ImpulseParameters> impList = null;

            if (ImpLeft != null)
            {
                if (impList == null)
                {
                    impList = new List<ImpulseParameters>();
                }

                // Left is always added before right, so when both exist the left impulse is at
                // index 0.
                impList.Add(ImpLeft.Clone() as ImpulseParameters);
            }

            if (ImpRight != null)
            {
                if (impList == null)
                {
                    impList = new List<ImpulseParameters>();
                }

                impList.Add(ImpRight.Clone() as ImpulseParameters);
            }

            return impList;
        }

        /// <summary>main factor</summary>
        [XmlIgnore]
        public override int FactorValue
        {
            get
            {
                // XmlIgnore on this property keeps the value from being written twice, since
                // Period is already serialized as the Period attribute.
                return Period;
            }

            set
            {
                Period = value;
            }
        }

        /// <summary>factor limit</summary>
        public override int FactorValueMin
        {
            get
            {
                // Matches the lower clamp in Validate.
                return 1;
            }

        }

        /// <summary>factor limit</summary>
        public override int FactorValueMax
        {
            get
            {
                // Matches the upper clamp in Validate.
                return 600;
            }

        }

        /// <summary>validate factors</summary>
        public override void Validate()
        {
            // The base checks run first, then Period is clamped into 1..600. For example, 0
            // becomes 1 and 750 becomes 600.
            base.Validate();

            if (Period < 1)
            {
                Period = 1;
            }
            if (Period > 600)
            {
                Period = 600;
            }
        }

        /// <summary>deep copy</summary>
        /// <returns></returns>
        public override object Clone()
        {
            // MemberwiseClone copies Period and WaveFileName. The impulse references it also
            // copies are replaced below, so the copy does not share them with this entry.
            AudioStimProgramEntry newobj = (this.MemberwiseClone()) as AudioStimProgramEntry;

            if (ImpLeft != null)
            {
                newobj.ImpLeft = ImpLeft.Clone() as ImpulseParameters;
            }
            else
            {
                newobj.ImpLeft = null;
            }

            if (ImpRight != null)
            {
                newobj.ImpRight = ImpRight.Clone() as ImpulseParameters;
            }
            else
            {
                newobj.ImpRight = null;
            }

            return newobj;
        }

        /// <summary>debug helper</summary>
        /// <returns></returns>
        public override string ToString()
        {
            string result = "";

            // Only the left impulse is included in the debug text, followed by the file name.
            if (ImpLeft != null)
            {
                result += ImpLeft.ToString();
            }

            result += " File: " + WaveFileName;

            return result;
        }
    }
}
