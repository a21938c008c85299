using System;
using System.Windows.Forms;
using MailClient.UI.Controls;

namespace MailClient.UI
{
	/// <summary>
	/// Tells the user about the background work (server alerts, errors) on the status bar of the
	/// open window that has one. Any thread may call it; nothing is shown while no window has a
	/// status bar.
	/// </summary>
	public class GUIStatus
	{
		private static readonly GUIStatus instance = new GUIStatus();

		public static GUIStatus Instance
		{
			get { return instance; }
		}

		private GUIStatus()
		{
		}

		/// <summary>
		/// Shows a message of the background work, such as a server's alert, as "action: detail".
		/// It stays until the next progress of the work replaces it.
		/// </summary>
		public void AddAction(string action, string detail)
		{
			ReportException(new Exception(String.IsNullOrEmpty(detail) ? action : action + ": " + detail));
		}

		/// <summary>
		/// Shows the error's message until the next progress of the work replaces it.
		/// </summary>
		public void ReportException(Exception e)
		{
			controlStatus status = findStatusBar();
			if (status != null)
				Marshaling.SafeBeginInvoke(status, new MethodInvoker(delegate { status.ReportException(e); }));
		}

		private static controlStatus findStatusBar()
		{
			foreach (Form form in Application.OpenForms)
			{
				foreach (Control control in form.Controls)
				{
					if (control is controlStatus)
						return (controlStatus)control;
				}
			}

			return null;
		}
	}
}
