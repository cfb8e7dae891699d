/*
 * A panel that answers WM_NCHITTEST with HTTRANSPARENT, so mouse input passes to the window
 * beneath it in the same thread; it is opaque, repaints on resize and cannot be selected.
 */
using System.Windows.Forms;

namespace Ralvidor.CommonData
{
	public class HTTRANSPARENT_Panel : Panel
	{
		private const int WM_NCHITTEST = 0x84;
		private const int HTTRANSPARENT = (-1);

		public HTTRANSPARENT_Panel()
			: base()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Selectable, false);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_NCHITTEST)
			{
				m.Result = (System.IntPtr)(HTTRANSPARENT);
			}
			else
				base.WndProc(ref m);
		}
	}
}
