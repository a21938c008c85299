using System;
using System.Windows.Forms;

namespace MailClient.UI
{
    /// <summary>
    /// The program's presence outside its windows: its icon in the tray, which shows the
    /// notifier's state, and brings the program to the front when another start, the tray icon
    /// or a notification asks for it.
    /// </summary>
    public class GUITrayIcon
    {
        private static readonly GUITrayIcon instance = new GUITrayIcon();

        private NotifyIcon notifyIcon;
        private MailClient.UI.Notifications.TrayIconShowInfo info;

        public static GUITrayIcon Instance
        {
            get { return instance; }
        }

        private GUITrayIcon()
        {
        }

        /// <summary>
        /// Shows the icon in the tray: the icon and text of the notifier's state (info) while one
        /// is to show, else the program's. Runs on the window's thread.
        /// </summary>
        public void ShowInfo(MailClient.UI.Notifications.TrayIconShowInfo info)
        {
            if (notifyIcon == null)
            {
                notifyIcon = new NotifyIcon();
                notifyIcon.Click += notifyIcon_Click;
            }
            this.info = info;
            bool shown = info != null && info.ShowIcon && info.Icon != null;
            notifyIcon.Icon = shown ? info.Icon : BrandingUtils.ApplicationIcon;
            notifyIcon.Text = shown ? info.Text : Application.ProductName;
            notifyIcon.Visible = true;
        }

        /// <summary>
        /// Takes the icon out of the tray.
        /// </summary>
        public void Hide()
        {
            if (notifyIcon != null)
            {
                notifyIcon.Dispose();
                notifyIcon = null;
            }
        }

        /// <summary>
        /// A click on the icon goes to the state shown, and brings the program to the front.
        /// </summary>
        private void notifyIcon_Click(object sender, EventArgs e)
        {
            if (info != null)
            {
                info.OnIconClick(e);
            }
            ActivateApplication();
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
