/*
 * Draws a bands section as a vertical stack of rows, one per band that the active band set reports
 * as trend-enabled for the layout's bands mode. PrepareBandValues checks that the layout is valid
 * and that the values array from SetValues has one entry per band, and Draw uses that result to
 * decide whether real values are shown. Each row paints a bar colored from the band color, then,
 * when the row is tall enough, the band letter and the formatted value beside it. In percentage
 * mode the values become shares of their absolute sum and the largest share spans the full width;
 * otherwise bars have the fixed base width.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData
{

    public class TrendInfoSectionBandsValues : TrendInfoSectionText
    {
        /// <summary>
        /// Units passed to UnitFactorConvert.ShowValue when the value text is formatted; the
        /// histogram subclass switches them to Percent.
        /// </summary>
        protected MeasureUnits measureUnits = MeasureUnits.PowerPercentage;

        protected bool DrawFrame = false;

        /// <summary>
        /// When true the rows split the available height evenly; when false each row is as tall as
        /// its measured letter text.
        /// </summary>
        protected bool SpreadVertically = false;

        /// <summary>
        /// When true each value is shown as its percentage of the sum of absolute values, and bar
        /// widths are scaled to the largest share.
        /// </summary>
        protected bool ValuePercentage = false;

        public TrendInfoSectionBandsValues(string Title, double ScaleFactor, int Width = DefaultWidth, int Height = DefaultHeight, TrendInfoFontParameters FontPars = null) :
            base(Title, null, ScaleFactor, Width, Height, FontPars)
        {
            DrawFrame = false;
            SpreadVertically = false;
            ValuePercentage = false;
            measureUnits = MeasureUnits.PowerPercentage;
        }

        public void SetMeasureUnits(MeasureUnits measureUnits)
        {
            this.measureUnits = measureUnits;
        }

        /// <summary>
        /// Indexed in the same order as the filtered band list; the array is stored by reference,
        /// so later changes made through that array show up in the next Draw.
        /// </summary>
        protected float[] values;
        public void SetValues(float[] values)
        {
            this.values = values;
        }

        /// <summary>
        /// Band count of the last filtered list, set by PrepareBandValues and used as the divisor
        /// for spread row heights.
        /// </summary>
        protected int TotalIndex = 0;

        protected const int BaseWidth = 12;
        protected const int Backgroundlpha = 160;

     
        /// <summary>
        /// Returns true only when the layout is valid, values is not null and its length equals the
        /// band count; it expects TrendLayout to be non-null. A null list counts as zero bands, and
        /// TotalIndex is updated on every call even when the result is false. Example: three bands
        /// with a four-element array give false, so Draw shows zero values.
        /// </summary>
        protected bool PrepareBandValues(List<Band> bandlist)
        {
            bool FValid = false;

            if (TrendLayout.Valid && values != null)
            {
                FValid = true;
            }

            TotalIndex = 0;
            if (bandlist != null)
            {
                TotalIndex = bandlist.Count;
            }

            if (FValid)
            {
                if (values.Length != TotalIndex)
                {
                    FValid = false;
                }
            }

            return FValid;
        }

        

        public override void Draw(Graphics g, Rectangle ParentRect, StringFormat stringFormat)
        {
            // These alignments are written into the caller's StringFormat object, so they remain
            // set after Draw returns.
            stringFormat.Alignment = StringAlignment.Near;
            stringFormat.LineAlignment = StringAlignment.Center;

            if (TrendLayout == null)
            {
                return;
            }

            RequiredBandsMode RBMode = TrendLayout.GetBandsMode();

            List<Band> filteredlist = null;
            if (TrendLayout.ActiveBands != null)
            {
                // With no active band set the list stays null and no rows are drawn.
                filteredlist = TrendLayout.ActiveBands.GetFilteredEntries(ColumnEnabledState.TrendEnabled, RBMode);
            }

            bool FValid = PrepareBandValues(filteredlist);

            // A zero Rect.Width means the full parent width is used; the height always comes from
            // the parent, and 3 pixels are kept free from both extents below.
            Rectangle A_Rect = new Rectangle(Rect.Left, Rect.Top, (Rect.Width == 0) ? ParentRect.Width : Rect.Width, ParentRect.Height);
            int maxheight = A_Rect.Height - 3;
            float maxwidth = A_Rect.Width - 3;

            Color TextColor = SystemColors.ControlText;
            Color TotalTextColor = SystemColors.ControlText;

            int horizontalshift = 2;
            int verticalshift = 2;

            string BandValue = null;
            int allocheight = 0;
            float totalvalue = 0;
            float maxvalue = float.MinValue;
            float maxvaluetotalpercentage = 0;
            if (filteredlist != null)
            {
                // First pass: sum the absolute values and find the largest. Example: values 1, -3
                // and 4 give a total of 8, a maximum of 4, and a largest share of 4 / 8 × 100 = 50
                // percent.
                if (ValuePercentage)
                {
                    int Index = 0;
                    if (FValid)
                    {
                        foreach (Band band in filteredlist)
                        {
                            if ((Index >= 0) && (Index < values.Length))
                            {
                                float bandvalue = (values[Index] >= 0) ? values[Index] : -values[Index];

                                totalvalue += bandvalue;
                                if (bandvalue > maxvalue)
                                {
                                    maxvalue = bandvalue;
                                }
                            }

                            Index++;
                        }
                    }
                    else
                    {
                        // Without valid values the largest share stays 0, which leaves every bar
                        // at its 4-pixel default width below.
                        maxvalue = 0;
                    }

                    if ((totalvalue > 0) && (maxvalue > 0))
                    {
                        maxvaluetotalpercentage = maxvalue / totalvalue * 100;
                    }
                }
                else
                {
                    totalvalue = 0;
                    maxvalue = 0;
                    maxvaluetotalpercentage = 0;
                }

                int Index2 = 0;
                foreach (Band band in filteredlist)
                {
                    using (Font font = new Font(FontPars.Name, FontPars.Size, FontPars.Style))
                    {
                        string StringLetter = band.GetLetter();
                        SizeF textsize = g.MeasureString(String.IsNullOrWhiteSpace(StringLetter) ? "0" : StringLetter, font, BaseWidth, stringFormat);

                        float Value = 0;
                        
                        if (FValid)
                        {
                            if ((Index2 >= 0) && (Index2 < values.Length))
                            {
                                if (ValuePercentage)
                                {
                                    if (totalvalue > 0)
                                    {
                                        // The signed value is divided by the absolute total, so
                                        // with the values above -3 becomes -37.5 percent, 1
                                        // becomes 12.5 and 4 becomes 50.
                                        Value = values[Index2] / totalvalue * 100;
                                    }
                                }
                                else
                                {
                                    Value = values[Index2];
                                }
                            }
                        }

                        int Elementheight = 0;
                        int ElemHeight2 = 1;
                        // Rows end at evenly spaced cumulative boundaries, and each row is one
                        // pixel shorter than its slot. Example: maxheight 97 with four bands gives
                        // boundaries 24, 48, 72 and 97 and row heights 23, 23, 23 and 24.
                        if (SpreadVertically)
                        {
                            if (TotalIndex != 0)
                            {
                                Elementheight = (Index2 + 1) * maxheight / TotalIndex;
                            }
                            ElemHeight2 = Elementheight - allocheight - 1;
                        }
                        else
                        {
                            // Unspread rows take the measured letter height, with "0" measured
                            // when the band has no letter.
                            int FixedHeight = (int)textsize.Height;
                            ElemHeight2 = FixedHeight - 1;
                            Elementheight = allocheight + FixedHeight;
                        }
                        bool Bandop = false;
                        // The letter and value are drawn only when the text height is at most 1.3
                        // times the row height; a 14-pixel text fits a row of 11 (14.3) but not a
                        // row of 10 (13).
                        Bandop = textsize.Height <= ElemHeight2 * 1.3;

                        int ybase = A_Rect.Top + allocheight + verticalshift;
                        // Once a row would reach past the bottom of the area, drawing stops for
                        // this and all later bands.
                        if (ybase > (A_Rect.Bottom - ElemHeight2))
                        {
                            return;
                        }

                        Rectangle BandRect = new Rectangle(A_Rect.Left + horizontalshift, ybase, BaseWidth, ElemHeight2);
                        Rectangle BandRect2 = Rectangle.Empty;
                        int BandRectwidth = 4;

                        if (TrendLayout.Valid)
                        {
                            BandValue = UnitFactorConvert.ShowValue(Value, measureUnits, -1, true, UnitFormatMode.FixedFloating1);

                            if (ValuePercentage)
                            {
                                // Full width goes to the band whose share equals the largest. A
                                // positive smaller share gets a proportional width of at least one
                                // pixel, so 12.5 against 50 gets about a quarter of maxwidth. Zero
                                // or negative shares get no bar.
                                if (maxvaluetotalpercentage != 0)
                                {
                                    if (Value == maxvaluetotalpercentage)
                                    {
                                        BandRectwidth = CommonProc.FloorDown(maxwidth);
                                    }
                                    else if (Value > 0)
                                    {
                                        BandRectwidth = CommonProc.FloorDown(Value * maxwidth / maxvaluetotalpercentage);
                                        if (BandRectwidth < 1)
                                        {
                                            BandRectwidth = 1;
                                        }
                                    }
                                    else
                                    {
                                        BandRectwidth = 0;
                                    }
                                }
                            }
                            else
                            {
                                BandRectwidth = BaseWidth;
                            }
                            // Only a positive width produces a bar rectangle; otherwise BandRect2
                            // stays Rectangle.Empty.
                            if (BandRectwidth > 
                                0)
                            {
                                BandRect2 = new Rectangle(A_Rect.Left + horizontalshift, ybase, BandRectwidth, ElemHeight2);
                            }
                        }
                        else
                        {
                            // An invalid layout shows a question mark and a base-width bar
                            // whatever the values are.
                            BandValue = "?";
                            BandRect2 = new Rectangle(A_Rect.Left + horizontalshift, ybase, BaseWidth, ElemHeight2);
                        }

                        // Both colors come from the band color, one combined by GetDissolveColor
                        // with opaque white and one with opaque black; the first fills the bar and
                        // the second draws its bottom edge line.
                        uint dwordfilter = GraphicUtility.GetDissolveColor(band.Color.ToUint(), uint.MaxValue, 80, true);
                        uint dwordvertical = GraphicUtility.GetDissolveColor(band.Color.ToUint(), 0xff000000, 80, true);

                        using (SolidBrush backbrush = new SolidBrush(Color.FromArgb((int)dwordfilter)))
                        {
                            g.FillRectangle(backbrush, BandRect2);
                        }

                        using (Pen pen = new Pen(Color.FromArgb((int)dwordvertical)))
                        {
                            g.DrawLine(pen, BandRect2.Left, BandRect2.Bottom - 1, BandRect2.Right - 1, BandRect2.Bottom - 1);
                        }
                        
                        if (Bandop)
                        {
                            if (!String.IsNullOrEmpty(StringLetter))
                            {
                                using (SolidBrush textbrush = new SolidBrush(TextColor))
                                {
                                    // The letter goes in the BaseWidth-wide box at the row's left
                                    // edge, not in the bar rectangle.
                                    g.DrawString(StringLetter, font, textbrush, (RectangleF)BandRect, stringFormat);
                                }
                            }

                            // The value text starts right after the letter box. Its width comes
                            // from the effective width, which is the parent width when Rect.Width
                            // is zero.
                            Rectangle valuerect = new Rectangle(BandRect.X + BaseWidth + 2, BandRect.Top, A_Rect.Width - BaseWidth, BandRect.Height);

                            using (SolidBrush textbrush = new SolidBrush(TotalTextColor))
                            {
                                g.DrawString(BandValue, font, textbrush, (RectangleF)valuerect, stringFormat);
                            }
                        }

                        Index2++;
                        // The next row starts where this row's slot ends, so spread rows stay on
                        // their cumulative boundaries.
                        allocheight = Elementheight;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the values array element by element so the clone does not share it with the
        /// original; the font parameters are copied by the text section's Clone.
        /// </summary>
        public override object Clone()
        {
            TrendInfoSectionBandsValues trendinfosectionbandsvalues = base.Clone() as TrendInfoSectionBandsValues;
            if (values != null)
            {
                trendinfosectionbandsvalues.values = new float[values.Length];
                values.CopyTo(trendinfosectionbandsvalues.values, 0);
            }
            else
            {
                trendinfosectionbandsvalues.values = null;
            }
            return trendinfosectionbandsvalues;
        }
    }

}
