using System;
using System.Windows.Forms;
using MailClient.UI.Forms;

namespace MailClient.UI
{
    public static partial class UIUtils
    {
        /// <summary>
        /// The first open main window, or null before it is created or after it closed.
        /// </summary>
        public static formMain FindMainForm()
        {
            foreach (Form form in Application.OpenForms)
            {
                formMain main = form as formMain;
                if (main != null && !main.IsDisposed)
                {
                    return main;
                }
            }
            return null;
        }

        /// <summary>
        /// The window that stands for the program: the main window, else the first open one.
        /// </summary>
        public static Form FindTopLevelForm()
        {
            Form main = FindMainForm();
            if (main == null && Application.OpenForms.Count > 0)
            {
                main = Application.OpenForms[0];
            }
            return main;
        }
    }
}
