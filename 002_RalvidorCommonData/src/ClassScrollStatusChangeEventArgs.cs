using System;
using System.Linq;

namespace Ralvidor.CommonData
{
    /// <summary>
    /// Точки старта прокрутки
    /// </summary>
    public class ScrollStatusChangeEventArgs : System.EventArgs
    {
        /// <summary>
        /// Single-position form; Begin and End stay 0 here.
        /// </summary>
        public ScrollStatusChangeEventArgs(Double Position, Double Page, Double Overall, ScrollStatus Status = ScrollStatus.Single) : base()
        {
            this.CurrentPosition = Position;
            this.Page = Page;
            this.Overall = Overall;
            this.Status = Status;
        }
        /// <summary>
        /// Two-bound form; CurrentPosition stays 0 here.
        /// </summary>
        public ScrollStatusChangeEventArgs(ScrollPositionBoundsDual Bounds, ScrollStatus Status = ScrollStatus.Single) : base()
        {
            this.Begin = Bounds.Begin;
            this.End = Bounds.End;
            this.Page = Bounds.Page;
            this.Overall = Bounds.Overall;
            this.Status = Status;
        }
        /// <summary>
        /// Position only: Page and Overall stay 0, and Status is the enum's zero value, not
        /// ScrollStatus.Single.
        /// </summary>
        public ScrollStatusChangeEventArgs(Double Position) : base()
        {
            this.CurrentPosition = Position;
        }

        /// <summary>
        /// Step position (for step status) or position change
        /// </summary>
        public Double CurrentPosition;

        /// <summary>
        /// Page length (for first movement)
        /// </summary>
        public Double Page;

        /// <summary>
        /// Range length
        /// </summary>
        public Double Overall;


        /// <summary>
        /// left bound e.g., x coordinate
        /// </summary>
        public Double Begin;

        /// <summary>
        /// right bound e.g., x coordinate + width
        /// </summary>
        public Double End;


        /// <summary>
        /// Movement status for summary refresh, actual or draft
        /// </summary>
        public ScrollStatus Status;


        public override string ToString()
        {
            return "left = " + this.Begin + " Right = " + this.End +" Overall " + this.Overall;
        }
    }

    public static class ScrollStatusChangeEventArgsExtentions
    {
        /// <summary>
        /// Все процессы, связанные с прокруткой
        /// </summary>
        /// <returns>true, если прокрутка находится в процессе</returns>
        public static bool InProgress(this ScrollStatus status)
        {
            return (status & ScrollStatus.AnyProcess) > 0;
        }

    }
}
