using System;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Описывает программу звуковой стимуляции как совокупность звуковых стимулов
    /// </summary>
    [Serializable]
    public class AudioStimProgram : StimProgram
    {
        #region Константы
        /// <summary>
        /// Минимально возможное значение периода предъявления звуковых стимулов, мс
        /// </summary>
        [XmlIgnore]
        public const int PeriodMin = 1;

        /// <summary>
        /// Максимально возможное значение периода предъявления звуковых стимулов, мс
        /// </summary>
        [XmlIgnore]
        public const int PeriodMax = 600;
        #endregion
    }


}
