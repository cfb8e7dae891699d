namespace Ralvidor.CommonData.ERP
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Корневой объект
    /// </summary>
    [Serializable]
    public class ERPRoot : RootObject
    {
        /// <summary>
        /// Использующиеся тесты
        /// </summary>
        public List<Test> Tests { get; set; }

        /// <summary>
        /// Starts with an empty list, so Tests is not null after construction.
        /// </summary>
        public ERPRoot() { Tests = new List<Test>(); }
    }
}
