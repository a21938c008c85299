using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.UI.Forms;

namespace MailClient.Accounts
{
	public partial class MailAccount
	{
		/// <summary>
		/// Asks the user for the calendar that the invitations of the mail account are filed in;
		/// cancelling leaves the setting as it was.
		/// </summary>
		public static void AskForDefaultSchedulingFolder(MailAccount account)
		{
			using (formSelectFolder form = new formSelectFolder(null, FolderType.Event, false, false))
			{
				if (form.ShowDialog() == DialogResult.OK && form.SelectedFolder != null)
					account.MailConfiguration.DefaultSchedulingFolder = form.SelectedFolder;
			}
		}
	}
}
