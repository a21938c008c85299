using System.Windows.Forms;
using MailClient.Resources.Settings.Options;
using MailClient.Storage.Application;
using MailClient.UI.Forms;

namespace MailClient.CalDav
{
	public partial class CalDavAccount
	{
		/// <summary>
		/// Asks the user for the account's default calendar: one of its own event folders, or
		/// none. The choice is kept as set by the user.
		/// </summary>
		public static void AskForDefaultCalendarFolder(CalDavAccount account)
		{
			using (var select = new formSelectFolder(account.GetSpecialFolder(SpecialFolderType.DefaultCalendar), FolderType.Event, false, false))
			{
				while (select.ShowDialog() == DialogResult.OK)
				{
					if (select.SelectedFolder != null &&
						(select.SelectedFolder.AccountFolder == null || select.SelectedFolder.AccountFolder.Account != account ||
						(select.SelectedFolder.Type & FolderType.Event) == 0))
					{
						MessageBox.Show(CalDav_base.TheFolderYouSelectedDoesnt, CalDav_base.Error, MessageBoxButtons.OK,
										MessageBoxIcon.Exclamation);
						continue;
					}
					account.UpdateDefaultPath(SpecialFolderType.DefaultCalendar, DefaultFolderPriority.UserSet,
						select.SelectedFolder == null ? null : select.SelectedFolder.Path);
					break;
				}
			}
		}
	}
}
