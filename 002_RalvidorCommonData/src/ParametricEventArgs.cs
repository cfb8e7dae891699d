using System;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Event data for parametric operations
    /// </summary>
    public class ParametricEventArgs : System.EventArgs
    {
        /// <summary>
        /// A single 64-bit argument whose meaning depends on the event.
        /// </summary>
        public ParametricEventArgs(Int64 Param) : base()
        {
            this.Param = Param;
        }

        public System.Int64 Param;
    }
}
