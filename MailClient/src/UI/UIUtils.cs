using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.UI
{
    /// <summary>
    /// Helpers that windows and controls share: the main form, delete confirmations, placing a
    /// form over another.
    /// </summary>
    public static partial class UIUtils
    {
        /// <summary>
        /// The kinds of item a delete confirmation names.
        /// </summary>
        public enum ItemTypes
        {
            Task,
            Contact,
            Calednar
        }

        /// <summary>
        /// True while a designer hosts the controls; they then skip work that needs the running
        /// program (settings, storage, accounts).
        /// </summary>
        public static bool DesignMode
        {
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }

        /// <summary>
        /// True while the Option key (Alt on other keyboards) is held down.
        /// </summary>
        public static bool IsOptionPressed
        {
            get { return (Control.ModifierKeys & Keys.Alt) != 0; }
        }

        /// <summary>
        /// Asks whether the items may be deleted. name is the single item's name, or null when
        /// several are deleted.
        /// </summary>
        public static bool AllowDelete(ItemTypes type, string name)
        {
            string question;
            switch (type)
            {
                case ItemTypes.Task:
                    question = name == null ? Resources.UI_base.AskremoveTasks : String.Format(Resources.UI_base.AskRemoveTask, name);
                    break;
                case ItemTypes.Contact:
                    question = name == null ? Resources.UI_base.AskRemoveContacts : String.Format(Resources.UI_base.AskRemoveContact, name);
                    break;
                default:
                    question = name == null ? Resources.UI_base.AskRemoveEvents : String.Format(Resources.UI_base.AskRemoveEvent, name);
                    break;
            }
            return Confirm(question);
        }

        private static bool Confirm(string question)
        {
            return MessageBox.Show(Form.ActiveForm, question, Resources.UI_base.DeleteConfirmation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Shows the form without blocking, centred over the window (or the screen when there is
        /// none) and owned by it.
        /// </summary>
        public static void ShowCenteredOn(Form form, IWin32Window parent)
        {
            Control owner = parent == null ? null : Control.FromHandle(parent.Handle);
            Rectangle area = owner == null ? Screen.PrimaryScreen.WorkingArea : owner.RectangleToScreen(owner.ClientRectangle);

            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(area.Left + (area.Width - form.Width) / 2, area.Top + (area.Height - form.Height) / 2);
            form.Show(parent);
        }

        /// <summary>
        /// Ends the program from any thread: the exit runs on the thread of the open windows.
        /// </summary>
        public static void SafeExit()
        {
            Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (form != null && form.InvokeRequired)
            {
                form.BeginInvoke(new MethodInvoker(Application.Exit));
            }
            else
            {
                Application.Exit();
            }
        }
    }
}
