using System.Windows.Forms;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// Defines a <see cref="FlowLayoutPanel"/> that does not activate when clicked or navigated via mouse.
	/// </summary>
	public class NOACTIVATE_FlowLayoutPanel : FlowLayoutPanel
	{
		/// <summary>
		/// Answering WM_MOUSEACTIVATE with MA_NOACTIVATE lets clicks reach the panel without taking
		/// focus from the active window.
		/// </summary>
		protected override void DefWndProc(ref Message m)
		{
			if (m.Msg == 0x21) // WM_MOUSEACTIVATE
				m.Result = (System.IntPtr)3; // MA_NOACTIVATE
			else
				base.DefWndProc(ref m);
		}
	}
}
