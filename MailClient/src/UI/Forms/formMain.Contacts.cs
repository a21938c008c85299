using System.Collections.Generic;
using System.Windows.Forms;
using MailClient.Storage.Application;
using MailClient.UI.Controls;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The contact pane of the main window: the contact grid of the selected contact folder, or
	/// its business cards, as View, Business cards chooses.
	/// </summary>
	public partial class formMain
	{
		private ControlContacts contacts;
		private ControlContactBusinessCards businessCards;
		private ToolStripMenuItem menuItem_BusinessCards;

		partial void InitializeContactsPane()
		{
			contacts = new ControlContacts();
			contacts.Name = "contacts";
			paneDeletes[contacts] = contacts.Delete;
			businessCards = new ControlContactBusinessCards();
			businessCards.Name = "businessCards";
			paneDeletes[businessCards] = businessCards.Delete;

			menuItem_BusinessCards = paneCommand("&Business cards", new Dictionary<Control, MethodInvoker> { { contacts, showContactView }, { businessCards, showContactView } });
			menuItem_BusinessCards.CheckOnClick = true;
			ToolStripMenuItem menuItem_View = new ToolStripMenuItem("&View");
			menuItem_View.Name = "menuItem_View";
			menuItem_View.DropDownItems.Add(menuItem_BusinessCards);
			menuStrip.Items.Insert(1, menuItem_View);
		}

		/// <summary>
		/// Shows the contact folder again, in the view chosen.
		/// </summary>
		private void showContactView()
		{
			showFolder(selectedFolder);
		}

		partial void ShowContactFolder(Folder folder, ref Control pane)
		{
			if (menuItem_BusinessCards.Checked)
			{
				businessCards.Folder = folder;
				pane = businessCards;
			}
			else
			{
				contacts.Folder = folder;
				pane = contacts;
			}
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
