/*
 * Lets another process reach the running client through .NET Remoting, since the class derives
 * from MarshalByRefObject and callers get a proxy. NewMessage and OpenMessage look up the main
 * form and pass the request to it. If no main form is found they do nothing. Activate hands off to
 * the tray icon singleton, and GetExecutablePath reads the application object built in the
 * constructor.
 */
using System;
using System.Windows.Forms;

namespace MailClient
{
    /// <summary>
    /// This class represents public shared object
    /// accessible through Remoting
    /// </summary>
    public class zaltaVik : MarshalByRefObject
    {
        zaltaVikApplication application;
        public zaltaVikApplication Application
        {
            get { return application; }
        }

        /// <summary>
        /// Each instance creates its own zaltaVikApplication, which GetExecutablePath reads.
        /// </summary>
        public zaltaVik()
        {
            this.application = new zaltaVikApplication();
        }

        public void NewMessage(string mailto)
        {
            var form = UI.UIUtils.FindMainForm();
            if (form != null)
            {
                // Remoting calls do not run on the form's UI thread, so the form method is wrapped
                // in a MethodInvoker and handed to SafeInvoke with the form as target.
                UI.Marshaling.SafeInvoke(
                    form,
                    new MethodInvoker(() => form.ShowNewMessage(mailto))
                );
            }
        }

        public void OpenMessage(string filename)
        {
            UI.Forms.formMain form = UI.UIUtils.FindMainForm();
            if (form != null)
            {
                UI.Marshaling.SafeInvoke(
                    form,
                    new MethodInvoker(() => form.OpenMessage(filename))
                );
            }
        }

        public void Activate()
        {
            UI.GUITrayIcon.Instance.ActivateApplication();
        }

        public string GetExecutablePath()
        {
            return this.Application.ExecutablePath;
        }
    }
}
