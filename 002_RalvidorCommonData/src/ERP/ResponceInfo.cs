/*
 * Holds Average and Last values; Default lazily creates one shared instance on first access.
 */
namespace Ralvidor.CommonData.ERP
{
    using System;

    [Serializable]
    public class ResponceInfo
    {
        private static ResponceInfo def;

        public int Average { get; set; }

        public int Last { get; set; }


        public static ResponceInfo Default { get { return def ?? (def = new ResponceInfo()); } }
    }
}
