/*
 * Turns a control's redrawing off and back on by sending it the WM_SETREDRAW message.
 */
using System.Windows.Forms;
using Ralvidor.Win32API;

namespace Ralvidor.CommonData
{
    public class DrawingControl
    {
        public static void SuspendDrawing(Control ctrl)
        {
            Win32.SendMessage(ctrl.Handle, Win32.WM_SETREDRAW, 0, 0);
        }

        public static void ResumeDrawing(Control ctrl)
        {
            Win32.SendMessage(ctrl.Handle, Win32.WM_SETREDRAW, 1, 0);
            // Forces the repaint that was skipped while redrawing was off.
            ctrl.Refresh();
        }
    }
}
