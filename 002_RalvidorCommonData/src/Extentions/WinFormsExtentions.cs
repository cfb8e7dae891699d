using System;
using System.Windows.Forms;

namespace Ralvidor.CommonData.Extentions
{
    public static class WinFormsExtentions
    {
        /// <summary>
        /// Executes the Action asynchronously on the UI thread, does not block execution on the calling thread.
        /// </summary>
        /// <param name="control">the control for which the update is required</param>
        /// <param name="action">action to be performed on the control</param>
        public static void InvokeOnUIThread(this Control control, Action action)
        {
            if (control == null) throw new ArgumentNullException("control");
            if (action == null) throw new ArgumentNullException("action");

            if (control.IsHandleCreated)
            {
                if (control.InvokeRequired)
                {
                    // BeginInvoke queues the action and returns at once; on the UI thread the
                    // action runs synchronously instead.
                    control.BeginInvoke(action);
                }
                else
                {
                    action();
                }
            }
        }
    }
}
