using Ralvidor.ERP.Data;
using System.Text.RegularExpressions;

namespace Ralvidor.EEG9
{
    /// <summary>
    /// Событие изменения данных в таблице
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void GridChangedEventHandler(object sender, GridChangedEventArgs e);
    /// <summary>
    /// Уровень программного вмешательства в таблицу
    /// </summary>
    public enum GlobalGridChangeLevel : uint
    {
        /// <summary>
        /// Выводить без проверки
        /// </summary>
        NOTHING = 0,
        /// <summary>
        /// Одна или несколько ячеек одной строки
        /// </summary>
        CELL = 1 << 0,
        /// <summary>
        /// Новый набор выделенных строк (выделение строк)
        /// </summary>
        SELECTION = 1 << 1,

        /// <summary>
        /// Новый набор выделенных строк 
        /// (в ответ на нажатие кнопки выделения ошибок)
        /// </summary>
        SELECTION_BY_ERROR_LIST = 1 << 2,

        /// <summary>
        /// Скелет таблицы изменился
        /// </summary>
        SET = 1 << 28,
        /// <summary>
        /// В скелет добавлены строки
        /// </summary>
        SET_ADD = 1 << 4 | SET,
        /// <summary>
        /// В скелет вставлены строки
        /// </summary>
        SET_INSERT = 1 << 5 | SET,
        /// <summary>
        /// В скелете удалены строки
        /// </summary>
        SET_DELETE = 1 << 6 | SET,
        /// <summary>
        /// Скелетная последовательность строк изменилась
        /// </summary>
        SET_ORDER = 1 << 7 | SET,
    }
    /// <summary>
    /// Тип - столбец таблицы
    /// </summary>
    public enum GridEditorColumnType : uint
    {
        /// <summary>
        /// Неопределённый тип ячейки таблицы
        /// </summary>
        Unknown = 0,
        // Маска столбца
        Using = 1 << 0,  // use
        /// <summary>
        /// Name is bit 1 of the low type field, so testing it with a single-bit mask also matches
        /// Group, which has bits 0 to 2 set.
        /// </summary>
        Name = 1 << 1,  // NAME
        Theta = 1 << 2,  // Theta
        /// <summary>
        /// Phi and Group reuse Theta's bit 2 with extra low bits, so a column type must be compared
        /// as a whole value, never by one bit.
        /// </summary>
        Phi = 1 << 2 | 1 << 0,  // Phi
        Group = 1 << 2 | 1 << 1 | 1 << 0,  // Group
        Color1 = 1 << 3,  // Color1
        Color2 = 1 << 3 | 1 << 0,  // Color2
        PrimaryUIDName = 1 << 4,  // PrimaryUIDName
        SecondaryUIDName = 1 << 5,  // SecondaryUIDName
        /// <summary>
        /// Values from bit 8 upward combine bits 8 to 11 into distinct codes, so Frequency (768) is
        /// not RangeFrom or RangeTo even though it shares their bits.
        /// </summary>
        RangeFrom = 1 << 8,// RangeFrom
        RangeTo = 1 << 9,// RangeTo
        Frequency = 1 << 8 | 1 << 9,// Freqs
        Duration = 1 << 10,// Duration
        MultiValue = 1 << 8 | 1 << 10,// Multivalue
        FlashMode = 1 << 9 | 1 << 10,// FlashMode
        FlashPower = 1 << 8 | 1 << 9 | 1 << 10,// FlashPower
        FlashPattern = 1 << 11,// FlashPattern
        LineWideness = 1 << 8 | 1 << 11,// LineWideness
        IDHex = 1 << 9 | 1 << 11,//IDHex
        FormulaItemRole = 1 << 8 | 1 << 9 | 1 << 11,// FormulaItemRole
        Letter = 1 << 10 | 1 << 11, //Letter
        /// <summary>
        /// All column type codes stay below 0x10000, so the type is recovered by masking a value
        /// with TypeMask and the upper 16 bits stay free for IndexMask.
        /// </summary>
        TypeMask = 0xFFFF,
        /// <summary>
        /// IndexMask covers the upper 16 bits, so an index stored there must fit in 0 to 65535 or
        /// it bleeds into nothing and is cut off.
        /// </summary>
        IndexMask = 0xFFFF0000,
    }
}
