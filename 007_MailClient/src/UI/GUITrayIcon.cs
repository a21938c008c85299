using System;
using System.Windows.Forms;

namespace MailClient.UI
{
    /// <summary>
    /// The program's presence outside its windows: brings the program to the front when another
    /// start, the dock or a notification asks for it.
    /// </summary>
    public class GUITrayIcon
    {
        private static readonly GUITrayIcon instance = new GUITrayIcon();

        public static GUITrayIcon Instance
        {
            get { return instance; }
        }

        private GUITrayIcon()
        {
        }

        /// <summary>
        /// Shows the main window restored and active. Runs on the window's thread, so any thread
        /// may call it.
        /// </summary>
        public void ActivateApplication()
        {
            Form form = UIUtils.FindTopLevelForm();
            if (form == null || form.IsDisposed)
            {
                return;
            }

            if (form.InvokeRequired)
            {
                form.BeginInvoke(new MethodInvoker(ActivateApplication));
                return;
            }

            if (!form.Visible)
            {
                form.Show();
            }
            if (form.WindowState == FormWindowState.Minimized)
            {
                form.WindowState = FormWindowState.Normal;
            }
            form.Activate();
        }
    }
}
