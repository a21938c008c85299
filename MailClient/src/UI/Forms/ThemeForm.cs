using System;
using System.Windows.Forms;
using MailClient.UI.Themes;

namespace MailClient.UI.Forms
{
    /// <summary>
    /// A form that takes its colours from the active theme: setTheme runs when the form loads
    /// and again whenever the theme changes. Forms override it to colour their parts.
    /// </summary>
    public class ThemeForm : Form
    {
        public ThemeForm()
        {
            ThemeManager.Instance.ThemeChanged += ThemeManager_ThemeChanged;
        }

        /// <summary>
        /// Why the form is being closed, when the closer knows better than WinForms.
        /// </summary>
        public CloseReason CloseReason { get; set; }

        protected virtual void setTheme()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            setTheme();
            base.OnLoad(e);
        }

        private void ThemeManager_ThemeChanged(object sender, EventArgs e)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke(new MethodInvoker(setTheme));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ThemeManager.Instance.ThemeChanged -= ThemeManager_ThemeChanged;
            }
            base.Dispose(disposing);
        }
    }
}
