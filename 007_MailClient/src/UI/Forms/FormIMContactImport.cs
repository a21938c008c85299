using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using MailClient.Accounts;
using MailClient.Contact;
using MailClient.Jabber;
using MailClient.Storage.Application;
using MailClient.Storage.Application.Contact;
using ContactName = MailClient.Contact.ContactName;

namespace MailClient.UI.Forms
{
	/// <summary>
	/// Offered after a Jabber account's first connection: copies the chosen contacts of its
	/// contact list into the address book (the default contacts folder), each with its Jabber
	/// address bound to the account. Contacts the address book has already are not offered.
	/// </summary>
	public class FormIMContactImport : Form
	{
		private Label labelInfo;
		private CheckedListBox listContacts;
		private Button buttonImport;
		private Button buttonCancel;

		private readonly JabberAccount account;

		public FormIMContactImport(JabberAccount account)
		{
			InitializeComponent();
			this.account = account;

			Folder addressBook = addressBookFolder();
			foreach (jabber.protocol.iq.Item item in account.JabberManager.ContactList)
			{
				bool known = false;
				foreach (MailClient.Storage.Application.Contact.ContactIM im in ContactItem.FindContactIMBySpecificUin(item.JID.Bare))
				{
					if (im.parentItem.Folder == addressBook)
					{
						known = true;
						break;
					}
				}
				if (!known)
					this.listContacts.Items.Add(new Entry(item), true);
			}
			this.buttonImport.Enabled = addressBook != null && this.listContacts.Items.Count > 0;
		}

		private static Folder addressBookFolder()
		{
			MailAccount mailAccount = AccountManager.Instance.FallbackMailAccount;
			return mailAccount == null ? null : mailAccount.GetSpecialFolder(SpecialFolderType.DefaultContacts);
		}

		private void import()
		{
			Folder addressBook = addressBookFolder();
			foreach (Entry entry in this.listContacts.CheckedItems)
			{
				string bareJid = entry.Item.JID.Bare;
				string displayName = entry.ToString();

				IContactName contactName = new ContactName(string.Empty, string.Empty, string.Empty,
					string.Empty, string.Empty, string.Empty, displayName, string.Empty, string.Empty);

				ContactComposer contact = new ContactComposer(ContactType.Contact, Gender.Unknown, DateTime.MinValue,
					contactName, displayName, string.Empty, string.Empty, string.Empty, null, null, null,
					null, null, string.Empty, string.Empty, string.Empty, string.Empty, null, null,
					null, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
					string.Empty, DateTime.MinValue, string.Empty, string.Empty, DateTime.MinValue,
					DateTime.MinValue, string.Empty, string.Empty, string.Empty, MailClient.Schedule.ScheduleClass.None, null);

				contact.InstantMessengers.Add(new MailClient.Contact.ContactIM(displayName, MailClient.IM.Common.GuessIMType(bareJid), bareJid,
					string.Empty, bareJid, this.account, MailClient.IM.OnlineStatus.Unknown, string.Empty, string.Empty, null));

				addressBook.ContactItems.Add(new ContactItem(contact));
			}
		}

		private void InitializeComponent()
		{
			this.labelInfo = new Label();
			this.listContacts = new CheckedListBox();
			this.buttonImport = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelInfo.Location = new Point(12, 12);
			this.labelInfo.Size = new Size(336, 32);
			this.labelInfo.Text = "Choose the contacts to copy into your address book:";

			this.listContacts.CheckOnClick = true;
			this.listContacts.Location = new Point(12, 48);
			this.listContacts.Size = new Size(336, 184);

			this.buttonImport.Text = "Import";
			this.buttonImport.DialogResult = DialogResult.OK;
			this.buttonImport.Location = new Point(192, 242);
			this.buttonImport.Size = new Size(75, 23);
			this.buttonImport.Click += (sender, e) => import();

			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(273, 242);
			this.buttonCancel.Size = new Size(75, 23);

			this.AcceptButton = this.buttonImport;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new Size(360, 277);
			this.Controls.AddRange(new Control[] { this.labelInfo, this.listContacts, this.buttonImport, this.buttonCancel });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Import contacts";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// A contact of the contact list, shown by its nickname or address.
		/// </summary>
		private class Entry
		{
			public readonly jabber.protocol.iq.Item Item;

			public Entry(jabber.protocol.iq.Item item)
			{
				this.Item = item;
			}

			public override string ToString()
			{
				return string.IsNullOrEmpty(this.Item.Nickname) ? MailClient.IM.Common.GetDisplayName(this.Item.JID) : this.Item.Nickname;
			}
		}
	}
}
