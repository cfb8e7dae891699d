using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData.RtfExport
{
	//***************************************************************************
	public enum RTFFileError
	{
		/// <summary>
		/// OK is zero; the later codes follow as 1 to 4.
		/// </summary>
		OK = 0,
		OpenError,
		CloseError,
		WriteError,
		NotEnoughSpace,
	}
	//***************************************************************************
	public delegate StringBuilder GetRTFFileCellContext(RTFFile ftf, string Text, int Col, int Row);

	//***************************************************************************
	/// <summary>
	/// Writes an RTF document: Open starts the file, each Write_Picture adds a paragraph holding
	/// one picture embedded as hexadecimal PNG (\pngblip) or JPEG (\jpegblip) data, and Close ends
	/// the document. Methods return RTFFileError.OK or the error met.
	/// </summary>
	public class RTFFile
	{
		StreamWriter writer;

		public RTFFileError Open(string FileName)
		{
			if (writer != null)
				Close();
			try
			{
				writer = new StreamWriter(FileName, false, Encoding.ASCII);
				writer.Write("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\viewkind4\\uc1\\f0\\fs20\n");
				return RTFFileError.OK;
			}
			catch (Exception)
			{
				writer = null;
				return RTFFileError.OpenError;
			}
		}

		public RTFFileError Close()
		{
			if (writer == null)
				return RTFFileError.CloseError;
			try
			{
				writer.Write("}\n");
				writer.Close();
				return RTFFileError.OK;
			}
			catch (IOException e)
			{
				return IsDiskFull(e) ? RTFFileError.NotEnoughSpace : RTFFileError.CloseError;
			}
			finally
			{
				writer = null;
			}
		}

		/// <summary>
		/// Adds Bmp as a paragraph aligned by Align. The picture is laid on Back (which shows
		/// through transparent pixels), turned a quarter clockwise when Rotated, and sized from its
		/// pixels at 96 dpi times Zoom divided by SystemScale, the screen's scale factor. Wmf is
		/// written as PNG. Pictures after the first (PictureIndex above 0) are preceded by an empty
		/// paragraph.
		/// </summary>
		public RTFFileError Write_Picture(Bitmap Bmp, Color Back, float SystemScale, float Zoom, int PictureIndex, bool Rotated, TextAlign Align, RTFImageFormat Format)
		{
			if (writer == null)
				return RTFFileError.WriteError;
			if (SystemScale <= 0)
				SystemScale = 1;
			if (Zoom <= 0)
				Zoom = 1;
			try
			{
				byte[] data;
				int width = Rotated ? Bmp.Height : Bmp.Width;
				int height = Rotated ? Bmp.Width : Bmp.Height;
				using (Bitmap pic = new Bitmap(width, height, PixelFormat.Format24bppRgb))
				{
					using (Graphics g = Graphics.FromImage(pic))
					{
						g.Clear(Back);
						if (Rotated)
						{
							// A quarter turn clockwise: (x, y) goes to (width - y, x).
							g.TranslateTransform(width, 0);
							g.RotateTransform(90);
						}
						g.DrawImage(Bmp, 0, 0, Bmp.Width, Bmp.Height);
					}
					using (MemoryStream ms = new MemoryStream())
					{
						pic.Save(ms, Format == RTFImageFormat.Jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
						data = ms.ToArray();
					}
				}
				// Twips: 1440 per inch, pictures are taken at 96 pixels per inch.
				int widthGoal = (int)Math.Round(width * 15.0 * Zoom / SystemScale);
				int heightGoal = (int)Math.Round(height * 15.0 * Zoom / SystemScale);
				StringBuilder sb = new StringBuilder(data.Length * 2 + 256);
				if (PictureIndex > 0)
					sb.Append("\\par\n");
				sb.Append("{\\pard");
				sb.Append(Align == TextAlign.Center ? "\\qc" : Align == TextAlign.Right ? "\\qr" : "\\ql");
				sb.AppendFormat("{{\\pict{0}\\picw{1}\\pich{2}\\picwgoal{3}\\pichgoal{4}\n",
					Format == RTFImageFormat.Jpeg ? "\\jpegblip" : "\\pngblip", width, height, widthGoal, heightGoal);
				for (int i = 0; i < data.Length; i++)
				{
					sb.Append(data[i].ToString("x2"));
					if (i % 64 == 63)
						sb.Append('\n');
				}
				sb.Append("}\\par}\n");
				writer.Write(sb.ToString());
				return RTFFileError.OK;
			}
			catch (IOException e)
			{
				return IsDiskFull(e) ? RTFFileError.NotEnoughSpace : RTFFileError.WriteError;
			}
		}

		static bool IsDiskFull(IOException e)
		{
			// ERROR_DISK_FULL and ERROR_HANDLE_DISK_FULL.
			int code = e.HResult & 0xFFFF;
			return code == 0x70 || code == 0x27;
		}
	}
}
