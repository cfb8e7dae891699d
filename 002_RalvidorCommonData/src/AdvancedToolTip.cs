/*
 * Wraps a WinForms ToolTip bound to one control, so callers show or hide it by setting Visible
 * instead of relying on hover timing. The constructor zeroes every delay and turns off animation
 * and fading. On the first show the cursor is nudged and put back. After that, Title and Text are
 * re-applied only when the text, the visibility or the cursor position calls for it, and each
 * refresh position goes into a three-slot history. Hiding clears Text, the history and every tip
 * on the ToolTip.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Ralvidor.CommonData
{
    public class AdvancedToolTip
    {
        #region Const

        /// <summary>
        /// Number of cursor positions kept in LastPoint.
        /// </summary>
        private const int LastPointCount = 3;
        
        #endregion

        #region Fields

        private ToolTip tip = new ToolTip();
        private Control control = null;
        /// <summary>
        /// Index 0 holds the oldest position and the last index the newest; every slot is
        /// Point.Empty after construction or after hiding.
        /// </summary>
        private Point[] LastPoint = new Point[LastPointCount];
        
        #endregion

        #region Public Fields

        public string Title = "";
        public string Text = "";

        private bool visible = false;

        #endregion

        #region Constructor

        public AdvancedToolTip(Control control)
        {
            this.control = control;
            
            tip.AutomaticDelay = 0;
            tip.AutoPopDelay = 0;
            tip.InitialDelay = 0;
            tip.ReshowDelay = 0;
            tip.ShowAlways = true;
            tip.UseAnimation = false;
            tip.UseFading = false;
        }

        #endregion

        #region Private Methods

        private void ClearLastPoints()
        {
            for (int i = 0; i < LastPointCount; i++)
                LastPoint[i] = Point.Empty;
        }

        /// <summary>
        /// Compares against the oldest slot, not the newest, so with history {A,B,C} this returns
        /// true unless the cursor is at A.
        /// </summary>
        private bool IsPositionChanged()
        {
            Point p = Cursor.Position;
            return LastPoint[0] != p;
        }

        /// <summary>
        /// Moves the cursor one pixel down and right, then straight back, so it ends where it
        /// started.
        /// </summary>
        private void Tilt()
        {
            Point p = Cursor.Position;
            p.X += 1;
            p.Y += 1;
            Cursor.Position = p;

            p.X--;
            p.Y--;
            Cursor.Position = p;
        }

        #endregion

        #region Public Properties

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (value)
                {
                    if (!visible) Tilt();

                    if (Text != tip.GetToolTip(control) || !visible || IsPositionChanged())
                    {
                        tip.ToolTipTitle = Title;
                        tip.SetToolTip(control, Text);

                        Point p = Cursor.Position;
                        // Shift left and append: history {A,B,C} becomes {B,C,p}.
                        for (int i = 0; i < (LastPointCount - 1); i++)
                            LastPoint[i] = LastPoint[i + 1];
                        LastPoint[LastPointCount - 1] = p;
                    }
                }
                else
                {
                    // Title is kept, so the next show reuses it unless the caller changes it.
                    Text = "";
                    ClearLastPoints();
                    tip.RemoveAll();
                }
                visible = value;
            }
        }
        #endregion

    }
}
