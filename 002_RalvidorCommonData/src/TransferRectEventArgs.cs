using System;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Оповещение о передаче прямоугольника.
    /// </summary>
    public  class TransferRectEventArgs : EventArgs
    {
        /// <summary>
        /// Rect is in absolute screen coordinates.
        /// </summary>
        public TransferRectEventArgs(System.Drawing.Rectangle Rect) : base()
        {
            this.Rect = Rect;
        }

        /// <summary>
        /// Абсолютный прямоугольник экрана
        /// </summary>
        public System.Drawing.Rectangle Rect;
    }
}
