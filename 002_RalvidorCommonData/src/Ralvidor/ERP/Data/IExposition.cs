using System;
using System.Xml.Serialization;

namespace Ralvidor.ERP.Data
{
    ///<summary>
    ///Supports exposition.
    ///</summary>
    public interface IExposition
    {
        /// <summary>
        /// Получает или устанавливает сумму экспозиций погружаемых объектов.
        /// </summary>
        /// <value>The exposition sum.</value>
        [XmlIgnore]
        long ExpositionSum { get; set; }
        /// <summary>
        /// Получает или устанавливает экспозицию в тиках.
        /// </summary>
        /// <value>The exposition as ticks.</value>
        long ExpositionInTicks { get; set; }
    }

    ///<summary>
    ///Supports exposition.
    ///</summary>
    public interface IPropertyExposition : IExposition
    {
        /// <summary>
        /// Получает или устанавливает экспозицию элемента.
        /// </summary>
        /// <value>The exposition.</value>
        TimeSpan Exposition { get; set; }
        /// <summary>
        /// Получает или устанавливает экспозицию в миллисекундах.
        /// </summary>
        /// <value>The exposition in milliseconds.</value>
        double ExpositionInMilliseconds { get; set; }
    }

    /// <summary>
    /// Exposes a start offset as a time span, separate from the exposition duration.
    /// </summary>
    public interface IPropertyStartTime
    {
        TimeSpan StartTime { get; set; }
    }

    /// <summary>
    /// The identifier is a string, and nothing here requires it to be unique or non-null.
    /// </summary>
    public interface IPropertyID
    {
        string ID { get; set; }
    }
}
