using Ralvidor.Essentials;
using System.Collections.Generic;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Список границ спектра
    /// </summary>
    public class EdgeSet
    {
        /// <summary>
        /// Список границ спектра
        /// </summary>
        public List<EdgeParameters> Entries = new List<EdgeParameters>();

        /// <summary>
        /// Создание границ спектра
        /// </summary>
        public EdgeSet()
        {
        }

        /// <summary>
        /// Создание параметров границ спектра по умолчанию
        /// </summary>
        /// <returns></returns>
        public static EdgeParameters CreateDefaultEdgeParameters()
        {
            var edge = new EdgeParameters()
            {
                EnabledState = EnabledState.Enabled,
                EdgeFromValue = 1,
                WidenessFactor = 50,
            };
            // Color is set after the initializer because it is filled in place through Set with a
            // packed 32-bit value rather than assigned.
            edge.Color.Set(0xFF00FF00);
            return edge;
        }

        /// <summary>
        /// Создание копии объекта
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // MemberwiseClone alone would leave both objects sharing one Entries list, so the list
            // and each entry are replaced with copies and edits to the clone do not reach the
            // original.
            var clone = (EdgeSet)this.MemberwiseClone();
            clone.Entries = new List<EdgeParameters>();
            foreach (var entry in Entries)
            {
                clone.Entries.Add((EdgeParameters)entry.Clone());
            }
            return clone;
        }
    }
}
