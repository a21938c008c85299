/*
 * Exposes application actions (executable path, exit, new message, activate, product version) on
 * an object deriving from MarshalByRefObject, so callers in another application domain reach this
 * instance by reference. NewMessage runs on the main form's UI thread.
 */
using System;
using System.Windows.Forms;
using MailClient.UI;
using MailClient.UI.Forms;

namespace MailClient
{
	public class zaltaVikApplication : MarshalByRefObject
	{
		public zaltaVikApplication()
			: base()
		{
		}

		public string ExecutablePath
		{
			get { return Application.ExecutablePath; }
		}

		public void Exit()
		{
			UIUtils.SafeExit();
		}

		public void NewMessage(string mailto)
		{
			formMain mainForm = UIUtils.FindMainForm();
			if (mainForm != null)
			{
				// Calls from another thread are marshalled onto the form's thread with Invoke.
				// Without a main form the call does nothing.
				if (mainForm.InvokeRequired)
					mainForm.Invoke((MethodInvoker)delegate { mainForm.ShowNewMessage(mailto); });
				else
					mainForm.ShowNewMessage(mailto);
			}
		}

		public void Activate()
		{
			GUITrayIcon.Instance.ActivateApplication();
		}

		public string Version
		{
			get { return Application.ProductVersion; }
		}
	}
}
