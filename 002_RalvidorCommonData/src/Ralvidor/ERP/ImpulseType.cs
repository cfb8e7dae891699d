using System.Xml.Serialization;

namespace Ralvidor.ERP
{
    #region ImpulseType
    ///<summary>Тип импульса массива отображения коллекции ERP</summary>
    public enum ImpulseType
    {
        /// <summary>
        /// None is minus one so that it stays apart from Silence, which takes zero as the default.
        /// </summary>
        None = -1,
        /// <summary>Silence (нет данных)</summary>
        Silence,
        /// <summary>Синус</summary>
        Sin,
        /// <summary>Квадрат</summary>
        Square,
        /// <summary>Треугольник</summary>
        Triangle,
        /// <summary>Сав</summary>
        Saw,
        /// <summary>Дельта - дельта-импульс (импульс смещения)</summary>
        Delta = 6,
        /// <summary>Волна</summary>
        Wave = 9,
        /// <summary>
        /// Meander: full-scale positive and negative half waves. The sound generators call it Pulse
        /// or Menadr.
        /// </summary>
        Pulse = 5,
        Menadr = Pulse,
        /// <summary>Names the sound generators use for the kinds above.</summary>
        Null = Silence,
        Raw = Silence,
        Sine = Sin,
        Rectangle = Square,
    }
    #endregion ImpulseType
}
