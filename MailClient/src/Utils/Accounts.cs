using MailClient.Accounts;
using MailClient.Storage;
using MailClient.Storage.Application;

namespace MailClient.Utils
{
	/// <summary>
	/// Helpers that relate accounts to their mail identity and to their folders.
	/// </summary>
	public static class Accounts
	{
		/// <summary>
		/// Returns the mail account that the account belongs to: the account itself when it is a
		/// mail account, else its binding account when that is one, else null.
		/// </summary>
		public static MailAccount GetBindingMailAccount(this IAccount account)
		{
			MailAccount mailAccount = account as MailAccount;
			if (mailAccount != null)
				return mailAccount;

			IBindableAccount bindable = account as IBindableAccount;
			return bindable == null ? null : bindable.BindingAccount as MailAccount;
		}

		/// <summary>
		/// Finds the account bound to the mail account that keeps events, if any.
		/// </summary>
		public static bool IsCalendaringAccount(MailAccount mailAccount, out IAccountWithFolder folderAccount)
		{
			foreach (IBindableAccount account in mailAccount.Accounts)
			{
				folderAccount = account as IAccountWithFolder;
				if (folderAccount != null && account.Enabled && (folderAccount.AllowedFolderTypes & FolderType.Event) != 0)
					return true;
			}
			folderAccount = null;
			return false;
		}

		/// <summary>
		/// Returns the folder at the path, creating it (of the given type) below its parent when
		/// it does not exist yet. The parent must exist.
		/// </summary>
		/// <param name="path">Full local path, e.g. "/ACCOUNT:3/Inbox".</param>
		/// <param name="delimiter">The delimiter of the path.</param>
		/// <param name="type">The item types of a new folder.</param>
		public static Folder CreateSpecialFolder(string path, char delimiter, FolderType type)
		{
			Folder folder = Folder.GetFolder(path);
			if (folder != null)
				return folder;

			int split = path.LastIndexOf(delimiter);
			Folder parent = split <= 0 ? Folder.TopFolder : Folder.GetFolder(path.Substring(0, split));
			if (parent == null)
				return null;
			return parent.CreateFolder(new Folder(type, path.Substring(split + 1), delimiter, FolderFlags.None));
		}
	}
}
