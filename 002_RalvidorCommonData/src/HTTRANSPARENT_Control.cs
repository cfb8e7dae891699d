/*
 * A custom-painted control that is invisible to mouse hit-testing. It answers WM_NCHITTEST with
 * HTTRANSPARENT, so Windows passes mouse input to the window beneath it in the same thread. It
 * paints itself opaquely with double buffering and cannot take focus.
 */
using System.Windows.Forms;

namespace Ralvidor.CommonData
{
	public class HTTRANSPARENT_Control : Control
	{
		private const int WM_NCHITTEST = 0x84;
		private const int HTTRANSPARENT = (-1);
		
		public HTTRANSPARENT_Control()
			: base()
		{
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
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
