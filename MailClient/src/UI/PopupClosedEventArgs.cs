using System;
using System.Windows.Forms;

namespace MailClient.UI
{
	/// <summary>
	/// The arguments of a popup closed notification: the popup that closed.
	/// </summary>
	public class PopupClosedEventArgs : EventArgs
	{
		public PopupClosedEventArgs(Control popup)
		{
			Popup = popup;
		}

		public Control Popup { get; }
	}
}
