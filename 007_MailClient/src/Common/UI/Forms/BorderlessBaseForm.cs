using System;
using System.Windows.Forms;

namespace MailClient.Common.UI.Forms
{
    /// <summary>
    /// The base of the program's own dialogs: a BorderlessForm that can be brought back to the
    /// front.
    /// </summary>
    public class BorderlessBaseForm : BorderlessForm
    {
        /// <summary>
        /// Shows the window again at its normal size and activates it.
        /// </summary>
        public void Restore()
        {
            if (WindowState == FormWindowState.Minimized)
            {
                WindowState = FormWindowState.Normal;
            }
            Show();
            Activate();
        }
    }
}
