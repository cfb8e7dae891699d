/*
 * Carries the state of one publish operation: target, data format, flags, a copy of the publish
 * parameters, an accumulating text buffer, an RTF writer and a source bitmap. Callers fill the
 * text through AddText. With Bmp and rtf set, rectangle events go to OnPastePicture, which crops
 * that region of Bmp and writes it to rtf with a running picture index. Zoom, rotation, unit
 * placement and image format fall back to fixed values while no parameters are set. DisposeAll
 * releases the bitmap and drops the buffers.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    using Ralvidor.CommonData.RtfExport;

    public class RTFTitles
    {
        public string Caption;
        public string Probes;
        public string Interval;
        public string MethodDescription;
        public string SessionDetails;
    }

    public class PublishDump
    {
        public PublishTarget Target { get; private set; }

        public PublishDataFormat DataFormat { get; set; }

        public PublishFlags Flags { get; private set; }

        /// <summary>
        /// Passed to Write_Picture with each pasted picture.
        /// </summary>
        public float SystemScaleFactor { get; private set; } = 1.0f;

        public SynchronizationContext Sync;
        public PublishErrorCode ErrorCode;

        public PublishParametersItem Params;

        public List<Color> CustomColorList;

        public RTFFile rtf;
        public StringBuilder WholeText;
        /// <summary>
        /// Sequence number for pasted pictures. It is incremented per picture and reset to 0 only
        /// by ResetPictureIndex.
        /// </summary>
        private int PictureIndex;

        public Bitmap Bmp;

        public List<PublishProcessingViewMode> ProcessingViewModeList;

        public bool TableHeaderEnabled = true;

        public PublishDump(PublishTarget Target, PublishDataFormat DataFormat, PublishFlags Flags, float SystemScaleFactor)
        {
            this.Target = Target;
            this.DataFormat = DataFormat;
            this.Flags = Flags;
            this.SystemScaleFactor = SystemScaleFactor;
            this.ClearText();
        }

        /// <summary>
        /// Disposes the bitmap and drops the RTF writer and text buffer. AddText still works
        /// afterwards because it recreates the buffer; HasText returns false until then.
        /// </summary>
        public void DisposeAll()
        {
            if (this.Bmp != null)
            {
                this.Bmp.Dispose();
                this.Bmp = null;
            }

            if (this.rtf != null)
            {
                this.rtf = null;
            }

            if (this.WholeText != null)
            {
                this.WholeText = null;
            }
        }

        /// <summary>
        /// Converts the percentage in Params to a factor, e.g. 150 gives 1.5; without parameters
        /// the factor is 1.
        /// </summary>
        public float ZoomFactor
        {
            get
            {
                if (this.Params != null)
                {
                    return this.Params.ZoomFactor / 100f;
                }
                else
                {
                    return 1f;
                }
            }
        }

        public bool Rotated
        {
            get
            {
                return this.Params != null ? this.Params.VerticalEnabled : false;
            }
        }

        public bool MeasureUnitsInColumn
        {
            get
            {
                return this.Params != null ? this.Params.GetMeasureUnitsInColumn(this.Target) : false;
            }
        }

        /// <summary>
        /// Stores a copy, so later changes to the caller's object do not affect this dump. Params
        /// must not be null.
        /// </summary>
        public void SetPublishParameters(PublishParametersItem Params)
        {
            this.Params = Params.Clone() as PublishParametersItem;
        }

        public RTFImageFormat ImageFormat
        {
            get
            {
                if (this.Params != null)
                {
                    return this.Params.ImageFormat;
                }
                else
                {
                    return RTFImageFormat.Jpeg;
                }
            }
        }

        /// <summary>
        /// True only when a buffer exists and holds at least one character.
        /// </summary>
        public bool HasText
        {
            get
            {
                return this.WholeText != null && !string.IsNullOrEmpty(this.WholeText.ToString()) && this.WholeText.Length > 0;
            }
        }

        public void ClearText()
        {
            this.WholeText = new StringBuilder();
        }

        public void AddText(StringBuilder Text)
        {
            if (this.WholeText == null)
            {
                this.WholeText = new StringBuilder();
            }

            this.WholeText.Append(Text);
        }

        public void AddText(string Text)
        {
            if (this.WholeText == null)
            {
                this.WholeText = new StringBuilder();
            }

            this.WholeText.Append(Text);
        }

        public void ResetPictureIndex()
        {
            this.PictureIndex = 0;
        }

        /// <summary>
        /// Does nothing for an empty rectangle or when Bmp is null; otherwise rtf must be set. The
        /// region is copied pixel for pixel into a new 96-dpi bitmap of the same size. For example,
        /// Left 10, Top 20, Right 110, Bottom 70 yields a 100 x 50 image. The image is written
        /// right-aligned when Rotated and left-aligned otherwise.
        /// </summary>
        public void OnPastePicture(object sender, TransferRectEventArgs e)
        {
            if (!e.Rect.IsEmpty)
            {
                if (this.Bmp == null)
                {
                    return;
                }

                int fr_width = e.Rect.Right - e.Rect.Left;
                int fr_height = e.Rect.Bottom - e.Rect.Top;
                Color backColor = Color.Green;

                using (Bitmap bmp = new Bitmap(fr_width, fr_height))
                {
                    bmp.SetResolution(96, 96);

                    Graphics graphics = Graphics.FromImage(bmp);
                    graphics.DrawImage(
                        this.Bmp,
                        new Rectangle(0, 0, fr_width, fr_height),
                        e.Rect,
                        GraphicsUnit.Pixel);
                    graphics.Dispose();

                    TextAlign align = TextAlign.Left;
                    if (this.Rotated)
                    {
                        align = TextAlign.Right;
                    }

                    // PictureIndex++ passes the current index and then advances it, so after a
                    // reset the first picture gets 0.
                    this.rtf.Write_Picture(
                        bmp,
                        backColor,
                        this.SystemScaleFactor,
                        this.ZoomFactor,
                        this.PictureIndex++,
                        this.Rotated,
                        align,
                        this.ImageFormat);
                }
            }
        }

        /// <summary>
        /// Replaces each exact Environment.NewLine sequence and each '|' with a space, e.g. "a|b"
        /// becomes "a b". Null or empty input returns an empty string.
        /// </summary>
        public string RemoveNewLine(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            text = text.Replace(Environment.NewLine, " ");
            text = text.Replace("|", " ");

            return text;
        }
    }
}
