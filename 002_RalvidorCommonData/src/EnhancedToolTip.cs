/*
 * Shows a WinForms ToolTip for one control in one of two modes. Automatic mode attaches the text
 * to the control with standard delays and lets the ToolTip decide when to appear. Manual mode
 * shows the tip at once, 20 pixels below the given point, and shows it again whenever the text
 * changes or the cursor has moved. Activated and Text track what is on screen, and LastPoint keeps
 * recent points for the move test. A null text hides the tip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ralvidor.CommonData
    {
    public class EnhancedToolTip
        {

        private System.Windows.Forms.Control control;
        private System.Windows.Forms.ToolTip tip = new ToolTip();
        const int LastPointCount = 3;
        /// <summary>
        /// Works as a shift register: AddLastPoint drops index 0 and writes the newest point at the
        /// last index, so ActivateManual compares against LastPoint[2].
        /// </summary>
        private Point[] LastPoint = new Point[LastPointCount];
        private String Text;
        private int ManualTipYOffset = 20;

        public EnhancedToolTip(System.Windows.Forms.Control control)
            {
            this.control = control;
            }

        /// <summary>
        /// Once this has run, Activate and Hide must not be called, since both use control and tip.
        /// </summary>
        public void Destroy()
            {
            this.control = null;
            this.tip = null;
            }

        private void AddLastPoint(Point p)
            {

            for (int i = 0; i < LastPointCount - 1; i++)
                {
                LastPoint[i] = LastPoint[i + 1];
                }

            LastPoint[LastPointCount - 1] = p;
            }

        private void ClearLastPoints()
            {
            for (int i = 0; i < LastPointCount; i++)
                LastPoint[i] = Point.Empty;
            }

        private bool IsPositionChanged()
            {
            Point p = Cursor.Position;
            return LastPoint[0] != p;
            }

        public bool Activated { get; private set; }

        public void Activate(String TipText, String TipTitle, Point p, TipControlMode Mode)
            {
            this.tip.ToolTipTitle = TipTitle;

            if (Mode == TipControlMode.Automatic)
                {
                this.ActivateAutomatic(TipText, p);
                }

            else
                {
                this.ActivateManual(TipText, p);
                }

            }

        /// <summary>
        /// Uses the current cursor position, converted to the control's client coordinates, as the
        /// anchor point.
        /// </summary>
        public void Activate(String TipText, String TipTitle, TipControlMode Mode)
            {
            Point p = this.control.PointToClient(Cursor.Position);
            this.Activate(TipText, TipTitle, p, Mode);
            }

        private void SetManualModeParams(TipControlMode Mode)
            {
            if (Mode == TipControlMode.Manual)
                {
                this.tip.AutomaticDelay = 0;
                this.tip.AutoPopDelay = 0;
                this.tip.InitialDelay = 0;
                this.tip.ReshowDelay = 0;
                this.tip.ShowAlways = false;
                }
            else
                {
                // стандартные задержки перед появлением/отключением
                this.tip.AutomaticDelay = 5000;
                // These explicit values override what the AutomaticDelay assignment just derived
                // (AutoPopDelay 50000, InitialDelay 5000, ReshowDelay 1000), so they must stay
                // after it.
                this.tip.AutoPopDelay = 10000;
                this.tip.InitialDelay = 1200;
                this.tip.ReshowDelay = 1000;
                this.tip.ShowAlways = false;
                }

            this.tip.UseAnimation = false;
            this.tip.UseFading = false;
            }

        private void ActivateManual(String Text_, Point p)
            {

            if (Text_ != null)
                {
                Point p_ = this.control.PointToClient(Cursor.Position);
                // Compares the cursor now with the position stored at the last show, so a moved
                // cursor redraws the tip at the new anchor even when the text is unchanged.
                bool ChangedPoint = this.LastPoint[2] != p_;

                if (this.Text != Text_ || this.Activated == false || (this.Activated == true && ChangedPoint != false))
                    {
                    this.Text = Text_;

                    this.SetManualModeParams(TipControlMode.Manual);

                    // For example, p (50, 40) shows the tip at (50, 60).
                    p_ = new Point(p.X, p.Y + ManualTipYOffset);
                    this.tip.Show(this.Text, this.control, p_);
                    this.Activated = true;

                    Point c = this.control.PointToClient(Cursor.Position);
                    this.AddLastPoint(c);
                    }
                }
            else
                {
                if (this.Activated)
                    {
                    // сброс в дефолтное состояние
                    this.Text = null;
                    this.ClearLastPoints();
                    this.tip.RemoveAll();
                    this.Hide();
                    }
                }
            }

        private void ActivateAutomatic(String Text_, Point p)
            {
            if (Text_ != null)
                {
                // A different text while active hides first, which clears Activated so the block
                // below attaches the new text; the same text while active does nothing.
                if (this.Activated && this.Text != Text_)
                    {
                    this.Hide();
                    }

                if (this.Activated == false)
                    {
                    this.Text = Text_;
                    this.SetManualModeParams(TipControlMode.Automatic);

                    // перед SetToolTip()
                    this.Hide();

                    this.tip.SetToolTip(this.control, this.Text);
                    this.Activated = true;
                    this.AddLastPoint(p);
                    }
                }
            else
                {
                if (this.Activated)
                    {
                    this.Hide();
                    }
                }
            }

        public void Hide()
            {
            this.tip.SetToolTip(this.control, null);
            this.tip.Hide(this.control);
            this.Activated = false;
            }
        }

    }
