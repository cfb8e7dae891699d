using System;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// View change event data
    /// For ICA dashboard only
    /// </summary>
    public class ICAOperationEventArgs : System.EventArgs
    {
        /// <summary>
        /// ComponentIndex names the ICA component to jump to.
        /// </summary>
        public ICAOperationEventArgs(ICAOperation Command, int ComponentIndex) : base()
        {
            Operation = Command;
            this.ComponentIndex = ComponentIndex;
        }
        public ICAOperation Operation;

        /// <summary>
        /// Используется, чтобы пометить ICA компонент,
        /// по  которому нужно перескочить
        /// </summary>
        public int ComponentIndex;

    }
}
