using System;
using MailClient.Commands;

namespace MailClient.UI
{
	/// <summary>
	/// Tells the user about the background work (server alerts, errors) through the worker status
	/// of the calling thread, whose events the status bar shows. Any thread may call it.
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
		/// Shows what the background work does or met, such as a server's alert.
		/// </summary>
		public void AddAction(string action, string detail)
		{
			current().UpdateStatus(action, detail);
		}

		/// <summary>
		/// Reports an error of the background work.
		/// </summary>
		public void ReportException(Exception e)
		{
			current().ReportException(e);
		}

		/// <summary>
		/// The status of the command running on this thread, or one of no account.
		/// </summary>
		private static WorkerStatus current()
		{
			return WorkerStatus.ThreadInstance ?? new WorkerStatus(null);
		}
	}
}
