using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Объект наследует задачу сортировки сложных типов объектов не реализующих интерфейс IComparable в курсе описания времени жизни объекта
    /// </summary>
    /// <typeparam name="T_">Тип сортируемых элементов списка</typeparam>
    public class UniversalOrdererBase<T_>
    {
        public virtual IOrderedEnumerable<T_> Sort(IList<T_> list, PropertyDescriptor property, PropertyDescriptor sortproperty, ListSortDirection direction)
        {
            return null;
        }
        protected delegate IOrderedEnumerable<T1> Orderer<T1, TKey>(Func<T1, TKey> keySelector, IComparer<TKey> comparer);
    }
    /// <summary>
    /// Объект наследует задачу сортировки сложных типов объектов не реализующих интерфейс IComparable в курсе описания времени жизни объекта
    /// </summary>
    /// <typeparam name="T">Тип сортируемых элементов списка</typeparam>
    /// <typeparam name="TKey">Тип по параметру которого будет производиться сортировка</typeparam>
    public class UniversalOrderer<T, TKey> : UniversalOrdererBase<T>, IComparer<TKey> where TKey : IComparable
    {
        public delegate int KeyComparerFunc(TKey x, TKey y);

        Func<T, TKey> _keySelector;
        KeyComparerFunc _keyComparer;

        public UniversalOrderer(KeyComparerFunc _keyComparer)
        {
            this._keyComparer = _keyComparer;
        }
        public int Compare(TKey x, TKey y)
        {
            return _keyComparer(x, y);
        }
    }
    /// <summary>
    /// Объект наследует задачу сортировки строковых значений в курсе описания времени жизни объекта
    /// </summary>
    /// <typeparam name="T">Тип сортируемых элементов списка</typeparam>
    public class StringOrderer<T> : UniversalOrderer<T, string>
    {
        public StringOrderer() : base(CompareFunc) { }
        /// <summary>
        /// Nulls sort after all non-null strings; string.CompareTo uses the current culture.
        /// </summary>
        static int CompareFunc(string x, string y)
        {
            if (x != null && y != null) return x.CompareTo(y);
            if (x == null && y == null) return 0;
            if (x == null) return 1;
            if (y == null) return -1;
            return 0;
        }
    }
    /// <summary>
    /// Объект наследует задачу сортировки целочисленных значений в курсе описания времени жизни объекта
    /// </summary>
    /// <typeparam name="T">Тип сортируемых элементов списка</typeparam>
    public class IntOrderer<T> : UniversalOrderer<T, int>
    {
        public IntOrderer() : base(CompareFunc) { }
        /// <summary>
        /// Subtraction comparison; the sign is only right while x - y does not overflow int.
        /// </summary>
        static int CompareFunc(int x, int y)
        {
            return x - y;
        }
    }
    /// <summary>
    /// Объект наследует задачу сортировки десятичных значений в курсе описания времени жизни объекта
    /// </summary>
    /// <typeparam name="T">Тип сортируемых элементов списка</typeparam>
    public class DecimalOrderer<T> : UniversalOrderer<T, decimal>
    {
        public DecimalOrderer() : base(CompareFunc) { }
        static int CompareFunc(decimal x, decimal y)
        {
            if (x > y) return 1;
            if (x < y) return -1;
            return 0;
        }
    }
    /// <summary>
    /// Объект наследует задачу сортировки вещественных значений в курсе описания времени жизни объекта
    /// </summary>
    /// <typeparam name="T">Тип сортируемых элементов списка</typeparam>
    public class FloatOrderer<T> : UniversalOrderer<T, float>
    {
        public FloatOrderer() : base(CompareFunc) { }
        /// <summary>
        /// NaN compares equal to everything here, which breaks ordering when NaN values are
        /// present.
        /// </summary>
        static int CompareFunc(float x, float y)
        {
            float dx = x - y;
            if (dx < 0) return -1;
            if (dx > 0) return 1;
            return 0;
        }
    }
    /// <summary>
    /// Объект наследует задачу сортировки вещественных значений в курсе описания времени жизни объекта
    /// </summary>
    /// <typeparam name="T">Тип сортируемых элементов списка</typeparam>
    public class DoubleOrderer<T> : UniversalOrderer<T, double>
    {
        public DoubleOrderer() : base(CompareFunc) { }
        static int CompareFunc(double x, double y)
        {
            double dx = x - y;
            if (dx < 0) return -1;
            if (dx > 0) return 1;
            return 0;
        }
    }
    /// <summary>
    /// Объект наследует задачу сортировки уникальных идентификаторов в курсе описания времени жизни объекта
    /// </summary>
    /// <typeparam name="T">Тип сортируемых элементов списка</typeparam>
    public class UIDOrderer<T> : UniversalOrderer<T, UID>
    {
        public UIDOrderer() : base(CompareFunc) { }
        static int CompareFunc(UID x, UID y)
        {
            return UIDDefaultsEx.Compare(x, y, UIDDefaultsEx.UIDOrderType.OrderTotalyEqualized);
        }

    }

}
