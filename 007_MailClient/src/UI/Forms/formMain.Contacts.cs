using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The contact pane of the main window: the contact grid of the selected contact folder.
	/// </summary>
	public partial class formMain
	{
		private ControlContacts contacts;

		partial void InitializeContactsPane()
		{
			contacts = new ControlContacts();
			contacts.Name = "contacts";
			paneDeletes[contacts] = contacts.Delete;
		}

		partial void ShowContactFolder(Folder folder, ref Control pane)
		{
			contacts.Folder = folder;
			pane = contacts;
		}

		/// <summary>
		/// Opens the form of a new contact in the contact folder shown, else in the default one.
		/// </summary>
		public void ShowNewContact()
		{
			Folder folder = SelectedFolder;
			if (folder == null || (folder.Type & FolderType.Contact) == 0)
				folder = Program.AccountManager.DefaultLocalAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
			formContact.ShowContactForm(folder);
		}
	}
}
