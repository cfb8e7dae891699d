/*
 * Alignment and format choices for RTFFile pictures. Only Center and Right change the alignment
 * from left, and only Jpeg is written as anything other than PNG.
 */
using System.Drawing.Imaging;
using System.Windows.Forms;
using Ralvidor.Essentials;

namespace Ralvidor.CommonData.RtfExport
{
	//===========================================================================
	public enum TextAlign
	{
		Unknown,
		Left,
		Center,
		Right
	}

	//===========================================================================
	public enum RTFImageFormat
	{
		Wmf,
		Jpeg,
		Png,
	}
}
