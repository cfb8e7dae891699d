/*
 * Draws a two-channel 16-bit waveform into an off-screen bitmap and then shows that bitmap on
 * paint. Render sizes the bitmap to the control, clears it to white and draws three grid lines. It
 * then draws one trace per enabled channel, but only when Valid is set and Sound's first Imp entry
 * is present, active and of a shape other than None. A null Sound gives a red cross instead.
 * OnPaint only stretches the finished bitmap onto the control, so changes to public fields such as
 * colours, shifts or Sound show only after the next Render call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using Ralvidor.CommonData.Audio;

namespace Ralvidor.CommonData.Audio
{
    public class AggregateWaveView : UserControl
    {
        /// <summary>
        /// Recreates the backing bitmap by passing the field by ref to
        /// GraphicUtility.CreateBitmapDelicate in 32-bit ARGB. A zero or negative dimension sets
        /// the bitmap to null, after which Render and OnPaint draw nothing.
        /// </summary>
        public void SetBitmapSize(Size size)
        {
            if (size.Width > 0 && size.Height > 0)
                GraphicUtility.CreateBitmapDelicate(ref WaveBmp, size.Width, size.Height, PixelFormat.Format32bppArgb, false);
            else
                WaveBmp = null;
        }

        /// <summary>
        /// Off-screen image that Render draws into and OnPaint copies to the screen; it stays null
        /// until the first Render with a positive size.
        /// </summary>
        private Bitmap WaveBmp;

        /// <summary>
        /// When false, Render stops after the grid and draws no trace.
        /// </summary>
        public bool Valid = false;

        /// <summary>
        /// Per-channel switches; a disabled channel is skipped before any of its samples are read.
        /// </summary>
        public bool DrawLeftEnabled = true;
        public bool DrawRightEnabled = true;

        /// <summary>
        /// Source of the sample bytes; Render reads Sound.wave and Sound.Imp from it, and draws a
        /// red cross when this is null.
        /// </summary>
        public AggregateSound Sound;

        /// <summary>
        /// Margins in pixels, each taken off both sides, so the drawing area is the bitmap size
        /// minus one minus twice the shift.
        /// </summary>
        public int HorizonalShift = 0;
        public int VerticalShift = 0;

        /// <summary>
        /// When 1, channel 1 is drawn first and channel 0 is drawn over it; any other value draws
        /// channel 0 first.
        /// </summary>
        public int TopChannel = 0;

        /// <summary>
        /// Grid lines use GridColor; channel 1 is traced in BottomColor and channel 0 in TopColor.
        /// </summary>
        public Color GridColor = Color.LightGray;
        public Color BottomColor = Color.Orange;
        public Color TopColor = Color.SkyBlue;

	    /// <summary>
	    /// True reads samples from Sound.wave.byWaveDataEnveloped, false from byWaveDataOriginal.
	    /// </summary>
	    public bool DrawEnveloped = true;

        public AggregateWaveView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reversed swaps which 2-byte half of every frame is read for each channel, while colour
        /// and the enable switches still follow the channel number. Each return in this method,
        /// including the null-bitmap one, also skips the Refresh at the end.
        /// </summary>
        public void Render(bool Reversed)
        {
            this.SetBitmapSize(new Size(Width, Height));

            if (WaveBmp == null) return;

            using (Graphics g = Graphics.FromImage(WaveBmp))
            {
                g.Clear(Color.White);

                if (Sound != null)
                {
                    // Example: a 300x201 bitmap with both shifts at 10 gives w = 279 and h = 180.
                    var w = WaveBmp.Width - 1 - HorizonalShift * 2;
                    var h = WaveBmp.Height - 1 - VerticalShift * 2;
                    if (w <= 0 || h <= 0) return;

                    int gridwidth = 0;

                    // Vertical centre of the whole bitmap; both channels are drawn around this
                    // same line, and VerticalShift is not added to it.
                    int _2pi = (WaveBmp.Height - 1) / 2;

                    //draw horiz lines
                    using (Pen p = new Pen(GridColor))
                    {
                        // Three lines at a quarter, half and three quarters of h, each one pixel
                        // lower; with h = 200 and no shift they land at y = 51, 101 and 151.
                        // gridwidth is 0, so every line starts at HorizonalShift.
                        for (int i = 1; i < 4; i++)
                        {
                            var yy = (h) * i / 4 + VerticalShift;
                            g.DrawLine(p, HorizonalShift + (i != 2 ? gridwidth : 0), yy + 1, w + HorizonalShift, yy + 1);
                        }
                    }

                    if (Valid)
                    {
                        if (w <= 0) return;

                        if (Sound.Imp == null)
                            return;

                        if (Sound.Imp[0] == null)
                            return;

                        if (Sound.Imp[0].Shape == Ralvidor.ERP.ImpulseType.None)
                            return;

                        if (!Sound.Imp[0].Active)
                            return;

                        // Each frame takes 4 bytes, holding two little-endian 16-bit samples, one
                        // per channel, as the reads below assume.
                        var datasize = (Sound.wave.SoundDataSize / 4);
                        if (datasize == 0) return;
                        // Scales 65536 sample steps onto h - 1 pixels; the 0.75 factor below
                        // narrows this, so full scale 32767 sits about 0.375 * (h - 1) pixels from
                        // centre. Example: h = 201 gives y_extension 327.68 and a peak offset of
                        // about 75 pixels.
                        double y_extension = 65536.0 / (h - 1);
                        // Pixels per frame; with w = 279 and 1000 frames this is about 0.279,
                        // which selects the reducing branch below.
                        double x_factor = (double)w / (datasize - 1);
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                        var drawbetters = DrawEnveloped ? Sound.wave.byWaveDataEnveloped : Sound.wave.byWaveDataOriginal;
                        int block_count = 2;
                        for (int block = 0; block < block_count; block++)
                        {
                            int channel = block;

                            if (TopChannel == 1)
                            {
                                if (block == 0)
                                {
                                    channel = 1; //right channel on top
                                }
                                else
                                {
                                    channel = 0;
                                }
                            }

                            if (channel == 0 && !DrawLeftEnabled) continue;
                            if (channel == 1 && !DrawRightEnabled) continue;

                            // Selects which 2-byte sample of a frame is read: 0 for the first, 1
                            // for the second.
                            var shift_down = channel;

                            if (Reversed) //Reverse Right and Left Channels
                            {
                                if (block_count == 2)
                                    shift_down = 1 - channel;
                            }

                            using (var pen = new Pen(channel == 1 ? BottomColor : TopColor))
                            {
                                // Above 0.5 pixels per frame there are fewer than two frames per
                                // pixel, so every frame becomes a vertex of one polyline.
                                if (x_factor > 0.5)
                                {
                                    //слишком много данных -- рисуем разреженные
                                    var poines = new PointF[datasize];
                                    for (int j = 0; j < datasize; j++)
                                    {
                                        // Byte position of a sample: skip 44 bytes, then 4 bytes
                                        // per frame, plus 2 for the second sample. Example: j = 10
                                        // and shift_down = 1 give 40 + 44 + 2 = 86.
                                        var offset = ((uint)(j * 4 + 44 + shift_down * 2));
                                        // Low byte plus the high byte shifted by 8, cast to short
                                        // so that sums above 32767 become negative.
                                        var val = (short)(drawbetters[offset] + (drawbetters[offset + 1] << 8));
                                        float y = (float)(_2pi - (0.75f * val / y_extension));
                                        var x = (float)(HorizonalShift + j * x_factor);
                                        poines[j] = new PointF(x, y);
                                    }
                                    g.DrawLines(pen, poines);
                                }
                                else //reducing method
                                {
                                    //normalised data
                                    // рисуем сконцентрированные и сокращенные данные
                                    var gp = new GraphicsPath();
                                    // Sized for the frames of one pixel column, about 1 / x_factor
                                    // of them plus a margin.
                                    var normalpoints = new PointF[(int)Math.Ceiling(1.0 / x_factor) + 5];
                                    int index = 0;

                                    // For each pixel column i, index is advanced until index *
                                    // x_factor reaches i + 1, so the column holds frames upside
                                    // through index - 1. Example: w = 100 and 1000 frames give
                                    // x_factor = 100/999 ≈ 0.1001; column 0 stops at index 10 and
                                    // takes frames 0 to 9.
                                    for (int i = 0; i < w - 1; i++)
                                    {
                                        int upside = index;
                                        do { index++; }
                                        while (index * x_factor < i + 1);

                                        int max = index - 1;
                                        // is the last point is after of first point we need stop other
                                        if (max > datasize - 1)
                                            max = datasize - 1;
                                        
                                        int count = max - upside + 1;

                                        // From here on, max is the last position within
                                        // normalpoints rather than a frame number.
                                        max = count - 1;

                                        //выполняем выбор min и max точки из исследуемого
                                        float minPointY = float.PositiveInfinity;
                                        float maxPointY = float.NegativeInfinity;
                                        int pickMin = 0;
                                        int pickMax = 0;

                                        // Larger y is lower on screen, so maxPointY belongs to the
                                        // most negative sample and minPointY to the most positive;
                                        // of equal values, only the first is picked.
                                        for (var j = 0; j < count; ++j)
                                        {
                                            var offset = ((uint)((upside + j) * 4 + 44 + shift_down * 2));
                                            var val = (short)(drawbetters[offset] + (drawbetters[offset + 1] << 8));

                                            //calculate in pixel coordinates
                                            float y = (float)(_2pi - (0.75f * val / y_extension));

                                            normalpoints[j] = new PointF((float)((upside + j) * x_factor), y);

                                            if (y > maxPointY)
                                            {
                                                maxPointY = y;
                                                pickMax = j;
                                            }

                                            if (y < minPointY)
                                            {
                                                minPointY = y;
                                                pickMin = j;
                                            }
                                        }

                                        // One to three frames are drawn as they are. More frames
                                        // are cut to at most four vertices, so the path grows with
                                        // the width rather than with the data.
                                        if (count == 1)                                    
                                            gp.AddLine(normalpoints[0], normalpoints[0]);
                                        else if (count == 2)                                    
                                            gp.AddLine(normalpoints[0], normalpoints[1]);
                                        else if (count == 3)                                    
                                            gp.AddLines(new PointF[]{normalpoints[0], normalpoints[1], normalpoints[2]});
                                        else                                    
                                        {
									        // simply connect first, minpoint, maxpoint, and last point
									        // quite right if between two adjacent points Y(x) monotonically increasing or decreasing (if we ignore curves from lowpass filter)
									        var minchanged = Math.Min(pickMin, pickMax);
									        var maxchanged = Math.Max(pickMin, pickMax);
									        // With more than three frames, equal picks occur only
									        // when all values match, since both picks then stay at
									        // 0; one line from the first frame to the last is
									        // enough.
									        if (minchanged == maxchanged) {
										        gp.AddLine(normalpoints[0],	normalpoints[max]);
									        } else {
										        // Segments with coinciding ends are left out: there
										        // is no lead-in when the earlier extreme is the
										        // first frame, and no tail when the later extreme is
										        // the last.
										        if (minchanged != 0)
											        gp.AddLine(normalpoints[0],	normalpoints[minchanged]);
										        gp.AddLine(normalpoints[minchanged], normalpoints[maxchanged]);
										        if (max != maxchanged)
											        gp.AddLine(normalpoints[maxchanged], normalpoints[max]);
									        }
								        }
                                    }
                                    // The path gathers every column of the channel, so each
                                    // channel is stroked with a single call.
                                    g.DrawPath(pen, gp);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Draw Invalidating Cross
                    g.DrawLine(new Pen(Color.Red), new Point(0, 0), new Point(WaveBmp.Width - 1, WaveBmp.Height - 1));
                    g.DrawLine(new Pen(Color.Red), new Point(0, WaveBmp.Height - 1), new Point(WaveBmp.Width - 1, 0));
                }
            }

            // Repaints the control at once so that OnPaint copies the new bitmap.
            this.Refresh();
        }

        /// <summary>
        /// Stretches the whole bitmap over the client size, so after a resize the old image is
        /// scaled until the next Render.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (WaveBmp != null)
                e.Graphics.DrawImage(WaveBmp, new Rectangle(0, 0, this.Width, this.Height), new Rectangle(0, 0, WaveBmp.Width, WaveBmp.Height), GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Left empty, so a resize triggers no drawing of its own; Render has to be called again to
        /// get an image at the new size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
        }

        /// <summary>
        /// Empty, so the background is never erased before OnPaint; the stretched bitmap covers the
        /// whole control anyway.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AggregateWaveView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "AggregateWaveView";
            this.Size = new System.Drawing.Size(531, 280);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
