using System.Windows.Forms;
using MailClient.UI;
using MailClient.Utils;
using MailClient.Storage.Containers;
using MailClient.Storage.Application.Mail;
using MailClient.Mail;

namespace MailClient.Utils
{
	/// <summary>
	/// Manager for changing culture of user interface
	/// </summary>
	internal class UICultureManager
	{
		/// <summary>
		/// Holds no state, and constructing it has no effect in the code shown.
		/// </summary>
		public UICultureManager()
		{
		}
	}
}
