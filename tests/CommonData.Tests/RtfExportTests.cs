/*
 * Checks that PublishDump writes pasted bitmap regions into an RTF file as embedded pictures.
 * Export opens a file, pastes each rectangle, closes the file and checks that the braces balance.
 * Picture decodes the hex block of a chosen picture back into a bitmap so that its pixel colours
 * can be checked.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ralvidor.CommonData;
using Ralvidor.CommonData.RtfExport;
using Xunit;

namespace CommonData.Tests
{
	public class RtfExportTests
	{
		static Bitmap HalfRedHalfBlue()
		{
			// A 40x30 bitmap with the left half red and the right half blue, so a crop's colours
			// show which part was taken and how it was turned.
			var bmp = new Bitmap(40, 30);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.FillRectangle(Brushes.Red, 0, 0, 20, 30);
				g.FillRectangle(Brushes.Blue, 20, 0, 20, 30);
			}
			return bmp;
		}

		static string Export(PublishDump dump, params Rectangle[] rects)
		{
			string file = Path.Combine(Path.GetTempPath(), "publish-" + Guid.NewGuid().ToString("N") + ".rtf");
			dump.rtf = new RTFFile();
			Assert.Equal(RTFFileError.OK, dump.rtf.Open(file));
			foreach (Rectangle r in rects)
				dump.OnPastePicture(null, new TransferRectEventArgs(r));
			Assert.Equal(RTFFileError.OK, dump.rtf.Close());
			string text = File.ReadAllText(file);
			File.Delete(file);
			Assert.StartsWith("{\\rtf1", text);
			Assert.Equal(text.Count(c => c == '{'), text.Count(c => c == '}'));
			Assert.EndsWith("}", text.TrimEnd());
			return text;
		}

		static Bitmap Picture(string text, int index)
		{
			// The hex data follows the pichgoal control word and a newline and runs up to the
			// closing brace; its line breaks are removed before decoding.
			Match m = Regex.Matches(text, @"\\pichgoal\d+\n([0-9a-f\n]+)\}")[index];
			string hex = m.Groups[1].Value.Replace("\n", "");
			byte[] data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
			return new Bitmap(new MemoryStream(data));
		}

		[Fact]
		public void PublishDump_PastesPictureIntoRtfFile()
		{
			var dump = new PublishDump(PublishTarget.RTFFile, PublishDataFormat.Picture, PublishFlags.Cropped, 1f) { Bmp = HalfRedHalfBlue() };
			string text = Export(dump, new Rectangle(10, 5, 20, 10));
			// A 20x10 crop from x=10 spans the red-blue boundary, and its goal size is 15 twips
			// per pixel, 300 by 150.
			Assert.Contains("{\\pard\\ql{\\pict\\jpegblip\\picw20\\pich10\\picwgoal300\\pichgoal150\n", text);
			using (Bitmap pic = Picture(text, 0))
			{
				// Pixel 3 of the crop is source column 13, in the red half, and pixel 16 is column
				// 26, in the blue half; JPEG is lossy, hence the loose thresholds.
				Assert.Equal(new Size(20, 10), pic.Size);
				Color left = pic.GetPixel(3, 5), right = pic.GetPixel(16, 5);
				Assert.True(left.R > 200 && left.B < 60, left.ToString());
				Assert.True(right.B > 200 && right.R < 60, right.ToString());
			}
		}

		[Fact]
		public void PublishDump_RotatesZoomsAndSeparatesPictures()
		{
			var dump = new PublishDump(PublishTarget.RTFFile, PublishDataFormat.Picture, PublishFlags.Cropped, 2f) { Bmp = HalfRedHalfBlue() };
			var pars = new PublishParametersItem { VerticalEnabled = true, ZoomFactor = 200, ImageFormat = RTFImageFormat.Png };
			dump.SetPublishParameters(pars);
			pars.ZoomFactor = 50;
			string text = Export(dump, new Rectangle(10, 5, 20, 10), Rectangle.Empty, new Rectangle(0, 0, 4, 4));
			// Vertical output turns the 20x10 crop into 10x20, right-aligns it and writes PNG. The
			// empty rectangle adds no picture, and consecutive pictures are separated by a
			// paragraph break.
			Assert.Contains("}\\par}\n\\par\n{\\pard\\qr{\\pict\\pngblip\\picw4\\pich4\\picwgoal60\\pichgoal60\n", text);
			Assert.StartsWith("{\\pard\\qr{\\pict\\pngblip\\picw10\\pich20\\picwgoal150\\pichgoal300\n", text.Substring(text.IndexOf("{\\pard")));
			Assert.Equal(2, Regex.Matches(text, @"\\pict").Count);
			using (Bitmap pic = Picture(text, 0))
			{
				// After rotation the red half is at the top and the blue half at the bottom,
				// matching exactly because PNG is lossless.
				Assert.Equal(Color.Red.ToArgb(), pic.GetPixel(5, 2).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), pic.GetPixel(5, 17).ToArgb());
			}

			dump.Bmp = null;
			// Without a bitmap no picture is written, yet Export's checks still find a well-formed
			// RTF file.
			Assert.DoesNotContain("\\pict", Export(dump, new Rectangle(0, 0, 4, 4)));
		}
	}
}
