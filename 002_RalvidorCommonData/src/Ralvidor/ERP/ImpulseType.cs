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
    }
    #endregion ImpulseType
}
