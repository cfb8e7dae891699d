using Ralvidor.CommonData;
using Ralvidor.Essentials;
using System;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Программа стимуляции Flash
    /// </summary>
    [Serializable]
    public class FlashStimProgram : StimProgram
    {
        /// <summary>
        /// Минимальная частота стимуляции, которая будет записана в файл
        /// Меньше, чем MinFrequency программы могут сохраняться, но неправильно читаются\записываются в файл
        /// </summary>
        [XmlIgnore]
        public const int FrequencyMin = 1;
        //Magic number - максимально возможная частота при текущей частоте МЭГа 500 Гц
        [XmlIgnore]
        public static int FrequencyMax = 50;

        /// <summary>
        /// Минимальная частота стимуляции, НЕ включая паузу = 0
        /// </summary>
        [XmlIgnore]
        public const int FrequencyPauseMin = 0;

        /// <summary>
        /// Программа стимуляции с типом Flash
        /// </summary>
        public FlashStimProgram()
            : base()
        {
        }

        /// <summary>
        /// The text comes only from Parameters.ToString(); nothing specific to Flash is added.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(Parameters.ToString());

            return builder.ToString();
        }
    }
}
