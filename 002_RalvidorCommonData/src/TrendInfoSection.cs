/*
 * Defines the drawable sections of a trend info panel. TrendInfoSectionBase holds the shared
 * state: title, scale factor, size, visibility, alarm mode, and the public Rect and TrendLayout
 * fields that Draw reads. Its Set methods report whether a value actually changed.
 * TrendInfoSectionText draws its text inside Rect with a TrendInfoFontParameters font.
 * TrendInfoSectionColorBoxText draws that text and then a scaled color square just left of Rect,
 * whose width GetXOffset reports, while TrendInfoSectionBandsHysto only switches its band-values
 * parent into percentage mode. Clone copies sections shallowly, except that the text section also
 * copies its font parameters.
 */
using System;
using System.Drawing;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{

    /// <summary>
    /// Draw does nothing here and GetXOffset returns 0, so a plain base section takes part in
    /// layout but paints nothing.
    /// </summary>
    public class TrendInfoSectionBase : ICloneable
    {
        /// <summary>
        /// Set only through the constructor or derived classes; every shown constructor defaults it
        /// to true.
        /// </summary>
        public bool Break { get; protected set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        /// <summary>
        /// Returns true only when the value actually changes, so a caller can tell whether the
        /// state changed; SetAlarmMode, SetText and SetBoxColor follow the same rule.
        /// </summary>
        public bool SetVisible(bool Visible)
        {
            if (this.Visible != Visible)
            {
                this.Visible = Visible;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any mode other than None turns the text red in TrendInfoSectionText.Draw, unless the
        /// section is disabled.
        /// </summary>
        protected ValueAlarmMode AlarmMode;

        public bool SetAlarmMode(ValueAlarmMode AlarmMode)
        {
            if (this.AlarmMode != AlarmMode)
            {
                this.AlarmMode = AlarmMode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Multiplies the base color box size; with 1.5 the 14-pixel box becomes 14 × 1.5 = 21
        /// before FloorDown is applied.
        /// </summary>
        protected double ScaleFactor = 1d;

        public string Title;

        /// <summary>
        /// Fixed at construction; the defaults are 50 by 20.
        /// </summary>
        public int Width { get; private set; }
        public int Height { get; private set; }

        public const int DefaultWidth = 50;
        public const int DefaultHeight = 20;

        /// <summary>
        /// Draw places everything relative to this rectangle; the constructor does not set it, so
        /// it stays empty until assigned.
        /// </summary>
        public Rectangle Rect;

        /// <summary>
        /// Only the band-values section reads this; it is null until assigned, and that section's
        /// Draw returns early on null.
        /// </summary>
        public TrendSlotLayout TrendLayout;

        public TrendInfoSectionBase(string Title, double ScaleFactor, int Width = DefaultWidth, int Height = DefaultHeight, bool Break = true)
        {
            this.Title = Title;
            this.ScaleFactor = ScaleFactor;

            this.Width = Width;
            this.Height = Height;

            this.Break = Break;

            AlarmMode = ValueAlarmMode.None;
        }

        public virtual int GetXOffset()
        {
            return 0;
        }

        public virtual void Draw(Graphics g, Rectangle ParentRect, StringFormat stringFormat)
        {

        }

        /// <summary>
        /// MemberwiseClone copies value fields such as Rect, but the clone shares the same
        /// TrendLayout object with the original.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class TrendInfoSectionColorBoxText : TrendInfoSectionText, ICloneable
    {
        /// <summary>
        /// Color.Empty suppresses the box entirely in Draw; the first constructor keeps this light
        /// gray default.
        /// </summary>
        public Color BoxColor = Color.LightGray;

        public bool SetBoxColor(Color BoxColor)
        {
            if (this.BoxColor != BoxColor)
            {
                this.BoxColor = BoxColor;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unscaled edge length of the square color box in pixels.
        /// </summary>
        private const int BaseColorBoxSize = 14;

        public TrendInfoSectionColorBoxText(string Title, string Text, double ScaleFactor,
            int Width = DefaultWidth, int Height = DefaultHeight, TrendInfoFontParameters FontPars = null, bool Break = true) :
            base(Title, Text, ScaleFactor, Width, Height, FontPars, Break)
        {

        }

        public TrendInfoSectionColorBoxText(string Title, string Text, double ScaleFactor, Color BoxColor,
            int Width = DefaultWidth, int Height = DefaultHeight, TrendInfoFontParameters FontPars = null, bool Break = true) :
            base(Title, Text, ScaleFactor, Width, Height, FontPars, Break)
        {
            SetBoxColor(BoxColor);
        }

        /// <summary>
        /// The text is drawn first, then the box is filled and outlined in black at Rect.Left minus
        /// its size, so it sits just outside Rect's left edge with its top aligned to Rect.Top.
        /// </summary>
        public override void Draw(Graphics g, Rectangle ParentRect, StringFormat stringFormat)
        {
            if (!Visible)
            {
                return;
            }
            base.Draw(g, ParentRect, stringFormat);

            if (!BoxColor.IsEmpty)
            {
                int BoxSize = CommonProc.FloorDown(BaseColorBoxSize * ScaleFactor);

                Rectangle ColorBoxRect = new Rectangle(Rect.Left - BoxSize, Rect.Top, BoxSize, BoxSize);

                using (SolidBrush brush = new SolidBrush(BoxColor))
                {
                    g.FillRectangle(brush, ColorBoxRect);
                }

                using (Pen pen = new Pen(Color.Black))
                {
                    g.DrawRectangle(pen, ColorBoxRect);
                }
            }
        }

        /// <summary>
        /// Returns the same scaled size Draw uses for the box, e.g. 14 at scale factor 1, which is
        /// the room the box takes to the left of Rect.
        /// </summary>
        public override int GetXOffset()
        {
            return CommonProc.FloorDown(BaseColorBoxSize * ScaleFactor);
        }

        public override object Clone()
        {
            return base.Clone() as TrendInfoSectionColorBoxText;
        }
    }

    // ============================================================================================================

    public class TrendInfoSectionBandsHysto : TrendInfoSectionBandsValues
    {
        /// <summary>
        /// The base constructor runs first and resets all three flags and the units, so these
        /// assignments are what switch this section to a vertically spread, percentage-based view
        /// in Percent units.
        /// </summary>
        public TrendInfoSectionBandsHysto(string Title, double ScaleFactor, int Width = DefaultWidth, int Height = DefaultHeight, TrendInfoFontParameters FontPars = null) :
            base(Title, ScaleFactor, Width, Height, FontPars)
        {
            DrawFrame = true;
            SpreadVertically = true;
            ValuePercentage = true;
            measureUnits = MeasureUnits.Percent;
        }

        public override object Clone()
        {
            return base.Clone() as TrendInfoSectionBandsHysto;
        }
    }

    // ============================================================================================================

    public class TrendInfoSectionText : TrendInfoSectionBase, ICloneable
    {
        /// <summary>
        /// Null is allowed; the band-values section passes null and never draws this text.
        /// </summary>
        protected string Text;

        public bool SetText(string Text)
        {
            if (this.Text != Text)
            {
                this.Text = Text;
                return true;
            }
            return false;
        }

        protected TrendInfoFontParameters FontPars;

        /// <summary>
        /// Stores the reference as given; Draw and Clone read the font parameters, so they expect a
        /// non-null value.
        /// </summary>
        public void SetFontParameters(TrendInfoFontParameters FontPars)
        {
            this.FontPars = FontPars;
        }

        private void SetDefaultTextStyle()
        {
            SetFontParameters(new TrendInfoFontParameters("Segoe UI", 8, Color.Black, FontStyle.Regular));
        }

        /// <summary>
        /// A null FontPars falls back to an 8-point regular black Segoe UI style, so a section
        /// built here always starts with font parameters.
        /// </summary>
        public TrendInfoSectionText(string Title, string Text, double ScaleFactor,
            int Width = DefaultWidth, int Height = DefaultHeight, TrendInfoFontParameters FontPars = null, bool Break = true) :
            base(Title, ScaleFactor, Width, Height, Break)
        {
            this.Text = Text;

            if (FontPars != null)
            {
                SetFontParameters(FontPars);
            }
            else
            {
                SetDefaultTextStyle();
            }

            this.Break = Break;
        }

        /// <summary>
        /// The color is chosen in order: the font's fore color, red for any alarm, then light gray
        /// when disabled, so disabled wins over alarm. The text height is measured at Rect's width,
        /// and the drawing rectangle is two pixels narrower than Rect.
        /// </summary>
        public override void Draw(Graphics g, Rectangle ParentRect, StringFormat stringFormat)
        {
            if (!Visible)
            {
                return;
            }

            using (Font TextFont = new Font(FontPars.Name, FontPars.Size, FontPars.Style))
            {
                Color TextColor = FontPars.ForeColor;
                if (AlarmMode != ValueAlarmMode.None)
                {
                    TextColor = Color.Red;
                }

                if (!Enabled)
                {
                    TextColor = Color.LightGray;
                }

                using (SolidBrush brush = new SolidBrush(TextColor))
                {
                    SizeF TextSize = g.MeasureString(Text, TextFont, Rect.Width, stringFormat);

                    Rectangle textrect = new Rectangle(Rect.Left, Rect.Top, Rect.Width - 2, (int)TextSize.Height);

                    g.DrawString(Text, TextFont, brush, (RectangleF)textrect, stringFormat);
                }
            }
        }

        /// <summary>
        /// Gives the copy its own TrendInfoFontParameters instead of sharing the original's object.
        /// </summary>
        public override object Clone()
        {
            TrendInfoSectionText trendinfosectiontext = base.Clone() as TrendInfoSectionText;
            trendinfosectiontext.FontPars = FontPars.Clone() as TrendInfoFontParameters;
            return trendinfosectiontext;
        }
    }

    // ============================================================================================================

    public class TrendInfoFontParameters : ICloneable
    {
        /// <summary>
        /// All values are fixed at construction; the private setters leave no way to change them
        /// afterwards.
        /// </summary>
        public FontStyle Style { get; private set; }
        public string Name { get; private set; }
        public int Size { get; private set; }
        public Color ForeColor { get; private set; }

        public TrendInfoFontParameters(string Name, int Size, Color ForeColor, FontStyle Style)
        {
            this.Name = Name;
            this.Size = Size;
            this.ForeColor = ForeColor;
            this.Style = Style;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

    }

}
