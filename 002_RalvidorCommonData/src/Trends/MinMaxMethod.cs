using System.Windows;
using System.Xml.Serialization;

namespace Ralvidor.CommonData.Trends
{
    /// <summary>
    /// Тип нахождения Min и Max
    /// </summary>
    public enum MinMaxMethod
    {
        /// <summary>
        /// Нахождение min и max методом окна
        /// </summary>
        WindowMinMax = 0,
        /// <summary>
        /// Нахождение min и max по пороговому значению. Для Abs-тренда - это значение трашхолда, для Noise-тренда - в процентах.
        /// </summary>
        AbsThreshold = 1,
    }
}
