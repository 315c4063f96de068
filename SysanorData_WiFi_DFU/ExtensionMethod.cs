using System.Windows.Forms;

namespace SysanorData_WiFi_DFU
{
    static class ExtensionMethod
    {
        /// <summary>
        /// Runs the action on the form's UI thread, so a worker thread can update controls without
        /// a cross-thread exception.
        /// </summary>
        public static void InvokeIfRequired(this Form control, MethodInvoker action)
        {
            if (!control.IsHandleCreated)
            {
                // The user is currently closing the application, and the form window
                // handle has already been destroyed.
                return;
            }

            if (control.InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run the action.
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }


}
