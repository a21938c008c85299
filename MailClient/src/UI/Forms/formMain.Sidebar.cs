using System.Windows.Forms;
using MailClient.Storage.Application.Contact;
using MailClient.Storage.Application.Mail;
using MailClient.UI.Controls.ControlSidebar;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// The sidebar of the main window, at the right of the centre pane: its boxes show the sender
	/// of the selected message, as a contact when one has the sender's address.
	/// </summary>
	public partial class formMain
	{
		private ControlSidebar sidebar;

		partial void InitializeSidebar()
		{
			sidebar = new ControlSidebar();
			sidebar.Name = "sidebar";
			sidebar.Dock = DockStyle.Right;
			sidebar.Width = 240;
			sidebar.AddBox(new ControlSidebarBoxContactDetails());
			sidebar.AddBox(new ControlSidebarBoxContacts());
			sidebar.AddBox(new ControlSidebarBoxCommunicationHistory());
			sidebar.AddBox(new ControlSidebarBoxAttachmentHistory());
			splitMain.Panel2.Controls.Add(sidebar);
			// Docked last, the centre pane fills what the sidebar leaves.
			panelCenter.BringToFront();
		}

		partial void ShowSidebarContact(MailItem mail)
		{
			if (mail == null || mail.Envelope.From == null)
			{
				sidebar.Contact = null;
				return;
			}
			foreach (ContactItem contact in ContactItem.FindContactByEmail(mail.Envelope.From.Address))
			{
				sidebar.Contact = contact;
				return;
			}
			sidebar.MailAddress = mail.Envelope.From;
		}
	}
}
