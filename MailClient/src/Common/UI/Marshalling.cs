using System;
using System.Windows.Forms;
using MailClient.UI;

namespace MailClient.Common.UI
{
	/// <summary>
	/// Runs code on the thread of the program's windows, through Marshaling.
	/// </summary>
	public static class Marshalling
	{
		private static readonly Control invokeForm = new Control();

		/// <summary>
		/// The control to run code for when it belongs to no window in particular; it lives as
		/// long as the program.
		/// </summary>
		public static Control InvokeForm
		{
			get { return invokeForm; }
		}

		/// <summary>
		/// Runs the code on the windows' thread and waits for it; nothing runs once the control
		/// is disposed.
		/// </summary>
		public static object SafeInvoke(Control control, Delegate method)
		{
			return Marshaling.SafeInvoke(control, method);
		}

		/// <summary>
		/// Queues the code to run on the windows' thread.
		/// </summary>
		public static IAsyncResult SafeBeginInvoke(Control control, Delegate method)
		{
			return Marshaling.SafeBeginInvoke(control, method);
		}
	}
}
