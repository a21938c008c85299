using System.ComponentModel;
using System.Windows.Forms;

namespace MailClient.UI
{
	/// <summary>
	/// The arguments of a popup cancel notification: the popup that is about to close; setting
	/// Cancel keeps it open.
	/// </summary>
	public class PopupCancelEventArgs : CancelEventArgs
	{
		public PopupCancelEventArgs(Control popup)
		{
			Popup = popup;
		}

		public Control Popup { get; }
	}
}
