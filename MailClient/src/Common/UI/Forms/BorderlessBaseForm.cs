using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MailClient.Common.UI.Forms
{
    /// <summary>
    /// The base of the program's own dialogs: a BorderlessForm that can be brought back to the
    /// front.
    /// </summary>
    public class BorderlessBaseForm : BorderlessForm, ISupportInitialize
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

        /// <summary>
        /// The designer code of the dialogs brackets its work with BeginInit and EndInit; the
        /// form has nothing to put off until the end.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }
    }
}
